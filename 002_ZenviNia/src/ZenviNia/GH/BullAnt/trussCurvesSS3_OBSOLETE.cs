/*
 * Hidden Grasshopper component that builds truss axis geometry from a top chord curve and a bottom
 * chord curve divided into a number of bays, with a custom ParameterTrussType input and an invert
 * flag. SolveInstance checks the inputs, chooses the truss type, calls FenraRix.genTruss and sends
 * its four out lists to the outputs. Its inputs match trussCurves except for the type parameter
 * class and the PRATT default.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using ZenviNia.Structure;
using ZenviNia.BullAnt;

namespace ZenviNia.GH.BullAnt
{
    public class trussCurvesSS3_OBSOLETE : GH_Component
    {
        public trussCurvesSS3_OBSOLETE()
          : base("Truss Generator Curves", "Truss", "Truss Generator from Curves (SpaceStructures only)", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }

        /// <summary>
        /// Hidden exposure keeps the component off the ribbon, while definitions that already
        /// contain it still load it by GUID.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Top Chord", "Top", "Top Chord", GH_ParamAccess.item);
            pManager.AddCurveParameter("Bottom Chord", "Bot", "Bottom Chord", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Bays", "Bays", "Number of Bays to generate in Truss", GH_ParamAccess.item);
            // The custom ParameterTrussType is read back as an int, and its named values are taken
            // from the TRUSSTYPE enum names.
            ParameterTrussType truss = new ParameterTrussType();
            pManager.AddParameter(truss, "Truss Type", "Type", "Truss Type", GH_ParamAccess.item);
            string[] names = Enum.GetNames(typeof(ZenviNia.Structure.Truss.TRUSSTYPE));
            ggGHBasic.AddNamedValues(truss, names);
            pManager.AddBooleanParameter("Inverted (V only)", "Inv", "Only relevant for V Truss\nInvert the mesh such that chord ends are at centre of truss", GH_ParamAccess.item, false);
            // Type and Inverted are the two optional inputs; Inverted defaults to false, and an
            // unread Type keeps PRATT.
            pManager[pManager.ParamCount - 1].Optional = pManager[pManager.ParamCount - 2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("TopAxis", "ChordAxis", "Axis of Top Chord(Linked to Curve Topology of topChild)", GH_ParamAccess.list);
            pManager.AddCurveParameter("BottomAxis", "ChordAxis", "Axis of Bottom Chord (Linked to Curve Topology of bottomChild)", GH_ParamAccess.list);
            pManager.Register_LineParam("TopChild", "ChildAxis", "Axis of Truss Top Chord Children (Linked to Branch of curveTopology)", GH_ParamAccess.list);
            pManager.Register_LineParam("BottomChild", "ChildAxis", "Axis of Truss Bottom Chord Children (Linked to Branch of curveTopology)", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve crvTop = null, crvBot = null;
            int iBays = 0;
            // Without a top chord, the solve ends before any other input is read.
            if (!DA.GetData(0, ref crvTop))
                return;
            // The bottom chord and bay count are required, and the count must be at least 2; for
            // example, Bays = 1 gives no output.
            if (DA.GetData(1, ref crvBot) && DA.GetData(2, ref iBays) && iBays > 1)
            {
                int iType = 0;
                ZenviNia.Structure.Truss.TRUSSTYPE eType = ZenviNia.Structure.Truss.TRUSSTYPE.PRATT;
                // The cast runs only when a type value was read, so PRATT stays the default when
                // Type is unconnected.
                if (DA.GetData(3, ref iType))
                {
                    try
                    {
                        eType = (ZenviNia.Structure.Truss.TRUSSTYPE)iType;
                    }
                    catch (Exception) { }
                }
                bool bInvert = false;
                // bInvert stays false when no value is read; the input description says it only
                // affects V trusses.
                DA.GetData(4, ref bInvert);
                List<Curve> topBranches = new List<Curve>(), bottomBranches = new List<Curve>();
                List<LineCurve> topChild = new List<LineCurve>(), bottomChild = new List<LineCurve>();
                // Argument order matches trussCurves: top curve, bottom curve, bays, invert and
                // type, followed by the four out lists.
                if (FenraRix.genTruss(crvTop, crvBot, iBays, bInvert, eType, out topBranches, out bottomBranches, out topChild, out bottomChild))
                {
                    // Each output is written only when its list has items, and a false return from
                    // genTruss leaves every output empty.
                    if (topBranches.Count > 0)
                        DA.SetDataList(0, topBranches);
                    if (bottomBranches.Count > 0)
                        DA.SetDataList(1, bottomBranches);
                    if (topChild.Count > 0)
                        DA.SetDataList(2, topChild);
                    if (bottomChild.Count > 0)
                        DA.SetDataList(3, bottomChild);
                }
            }
        }
        /// <summary>
        /// Saved definitions find this component by this fixed GUID; changing it stops existing
        /// files from resolving it.
        /// </summary>
        public override System.Guid ComponentGuid => new Guid("0B29991B-93AE-49CA-A0A3-A57C0638C010");
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.Icon21;
    }
}
