/*
 * Grasshopper component that builds truss axis geometry from a top chord curve and a bottom chord
 * curve, divided into a given number of bays. SolveInstance reads the two curves, the bay count,
 * the truss type and the invert flag, then passes them to FenraRix.genTruss. The four out lists
 * from genTruss go to the four outputs. Nothing is kept between solves, so each call works only on
 * the inputs it reads.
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
    public class trussCurves : GH_Component
    {
        public trussCurves()
          : base("Truss Generator Curves", "Truss", "Truss Generator from Curves", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }

        /// <summary>
        /// Tertiary exposure puts the component in the third group of its subcategory panel on the
        /// ribbon.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Top Chord", "Top", "Top Chord", GH_ParamAccess.item);
            pManager.AddCurveParameter("Bottom Chord", "Bot", "Bottom Chord", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Bays", "Bays", "Number of Bays to generate in Truss", GH_ParamAccess.item);
            // The TRUSSTYPE enum names are used for both the description text and the named values
            // of the Type input, but the input itself stays an integer with a default of 1.
            string[] names = Enum.GetNames(typeof(ZenviNia.Structure.Truss.TRUSSTYPE));
            pManager.AddIntegerParameter("Truss Type", "Type", "Truss Type\n" + ggGHBasic.JoinIndexed(names), GH_ParamAccess.item, 1);
            ggGHBasic.AddNamedValues(pManager[pManager.ParamCount - 1] as Param_Integer, names);
            pManager.AddBooleanParameter("Inverted (V only)", "Inv", "Only relevant for V Truss\nInvert the mesh such that chord ends are at centre of truss", GH_ParamAccess.item, false);
            // Makes the Type and Inverted inputs optional; both have defaults, so the component
            // can solve without them.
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
            try
            {
                Curve crvTop = null, crvBot = null;
                int iBays = 0;
                // The checks short-circuit: all three required inputs must be read and the bay
                // count must be above 1. Otherwise every output stays empty; for example, Bays = 1
                // gives no geometry.
                if (DA.GetData(0, ref crvTop) && DA.GetData(1, ref crvBot) && DA.GetData(2, ref iBays) && iBays > 1)
                {
                    int iType = 0;
                    ZenviNia.Structure.Truss.TRUSSTYPE eType = ZenviNia.Structure.Truss.TRUSSTYPE.WARREN;
                    DA.GetData(3, ref iType);
                    try
                    {
                        // This cast always runs, so eType becomes the integer read from input 3,
                        // or 0 when nothing was read, and the WARREN value set above is replaced.
                        eType = (ZenviNia.Structure.Truss.TRUSSTYPE)iType;
                    }
                    catch (Exception) { }
                    bool bInvert = false;
                    // bInvert stays false when no value is read; the input description says it
                    // only matters for V trusses.
                    DA.GetData(4, ref bInvert);
                    List<Curve> topBranches = new List<Curve>(), bottomBranches = new List<Curve>();
                    List<LineCurve> topChild = new List<LineCurve>(), bottomChild = new List<LineCurve>();


                    // genTruss fills chord curves for the top and bottom and a list of line
                    // members for each; when it returns false, no output is set.
                    if (FenraRix.genTruss(crvTop, crvBot, iBays, bInvert, eType, out topBranches, out bottomBranches, out topChild, out bottomChild))
                    {
                        // Each output is set only when its list has items, so an empty list leaves
                        // that output with no data.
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
            catch (Exception e)
            {
                // Builds a new plain Exception whose message contains the original message and
                // stack trace, so the component error shows where the failure started; the
                // original exception type is not kept.
                throw new Exception(e.Message + "\n" + e.StackTrace);
            }
        }
        /// <summary>
        /// Saved definitions find this component by this fixed GUID; changing it stops existing
        /// files from resolving it.
        /// </summary>
        public override System.Guid ComponentGuid => new Guid("b65bf034-60c5-4acb-a588-4c16f62e9b7c");

        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.Icon21;
    }
}
