/*
 * Hidden Grasshopper component that builds truss axis geometry from two curves and a bay count,
 * with the truss type read through a custom ParameterTrussType input. Inputs are read as
 * Grasshopper goo wrappers (GH_Curve, GH_Integer) and unwrapped through .Value for
 * FenraRix.genTruss, with the invert flag fixed at false. The four out lists from genTruss go to
 * the four outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using ZenviNia.Structure;
using ZenviNia.BullAnt;
using Grasshopper;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Expressions;
using Rhino.DocObjects.Tables;
using Rhino;
using System.Drawing.Drawing2D;
using Rhino.Geometry.Collections;
using Rhino.Runtime.InteropWrappers;

namespace ZenviNia.GH.BullAnt
{
    public class trussCurvesSS2_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Uses the same display name and nickname as trussCurves; only the GUID separates the two.
        /// </summary>
        public trussCurvesSS2_OBSOLETE()
          : base("Truss Generator Curves", "Truss", "Truss Generator from Curves\nRemap of trussCurvesSS_OBSOLETE so that Traverse is Zero off Mid Girder", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }

        /// <summary>
        /// Hidden exposure keeps the component off the ribbon, while definitions that already
        /// contain it still load it by GUID.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input 0 is labelled Bottom Child and input 1 Top Chord; their order decides which
            // curve goes into each curve argument of genTruss below.
            pManager.AddCurveParameter("Bottom Child", "Child", "Bottom Chord", GH_ParamAccess.item);
            pManager.AddCurveParameter("Top Chord", "Top", "Top Chord", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Bays", "Bays", "Number of Bays to generate in Truss", GH_ParamAccess.item);
            ParameterTrussType truss = new ParameterTrussType();
            // ParameterTrussType is read back as a plain int in SolveInstance, and its named
            // values come from the TRUSSTYPE enum names.
            pManager.AddParameter(truss, "Truss Type", "Type", "Truss Type", GH_ParamAccess.item);
            string[] names = Enum.GetNames(typeof(ZenviNia.Structure.Truss.TRUSSTYPE));
            ggGHBasic.AddNamedValues(truss, names);
            // Only the Type input is optional; both curves and the bay count are needed for any
            // output.
            pManager[pManager.ParamCount - 1].Optional = true;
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
            GH_Curve gcrvChild = null, gcrvMid = null;
            GH_Integer gint = null;
            if (!DA.GetData(0, ref gcrvChild))
                return;
            // gint.Value > 1 requires at least two bays; with 1 or fewer the solve ends with every
            // output empty.
            if (DA.GetData(1, ref gcrvMid) && DA.GetData(2, ref gint) && gint.Value > 1)
            {
                int iType = 0;
                ZenviNia.Structure.Truss.TRUSSTYPE eType = ZenviNia.Structure.Truss.TRUSSTYPE.PRATT;
                // The cast runs only when a type was read, so an unconnected Type input keeps the
                // PRATT default, unlike in trussCurves.
                if (DA.GetData(3, ref iType))
                {
                    try
                    {
                        eType = (ZenviNia.Structure.Truss.TRUSSTYPE)iType;
                    }
                    catch (Exception) { }
                }
                List<Curve> topBranches = new List<Curve>(), bottomBranches = new List<Curve>();
                List<LineCurve> topChild = new List<LineCurve>(), bottomChild = new List<LineCurve>();
                // The input 0 curve goes into the first curve argument of genTruss and the input 1
                // curve into the second; invert is always false because this component has no
                // invert input.
                if (FenraRix.genTruss(gcrvChild.Value, gcrvMid.Value, gint.Value, false, eType, out topBranches, out bottomBranches, out topChild, out bottomChild))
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
        public override System.Guid ComponentGuid => new Guid("3C2DCE91-F3A1-4F3B-8512-B92840E2898A");

        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.Icon21;
    }
}
