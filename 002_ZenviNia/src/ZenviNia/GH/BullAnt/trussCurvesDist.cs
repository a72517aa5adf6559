/*
 * Grasshopper component that builds truss axis geometry from a top chord curve and a bottom chord
 * curve, placing nodes by length instead of by bay count. It reads the curves, a nodal length, an
 * optional diagonal length and a truss type, and checks that both lengths are positive. It then
 * calls the length-based overload of FenraRix.genTruss and sends its four out lists to the four
 * outputs.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using System.Drawing;
using ZenviNia.Structure;
using ZenviNia.BullAnt;

namespace ZenviNia.GH.BullAnt
{
    public class trussCurvesDist : GH_Component
    {
        public trussCurvesDist()
          : base("Truss Generator Curves Distance", "Truss Dist", "Truss Generator from Curves with Distance between Nodes", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("TopChord", "Top", "Top Chord", GH_ParamAccess.item);
            pManager.AddCurveParameter("BottomChord", "Bot", "Bottom Chord", GH_ParamAccess.item);
            // This is input index 2 and it is required; a value of zero or less ends the solve
            // before any geometry is made.
            pManager.AddNumberParameter("Nodal Length", "Length", "Nodal Length\nModule Size used in truss \\ reference / mid girder (0 mod is in truss centre)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Diagonal Length", "Diag", "Nodal Length\nDiagonal Length", GH_ParamAccess.item);
            string[] names = Enum.GetNames(typeof(ZenviNia.Structure.Truss.TRUSSTYPE));
            pManager.AddIntegerParameter("Truss Type", "Type", "Truss Type\n" + ggGHBasic.JoinIndexed(names), GH_ParamAccess.item, 1);
            ggGHBasic.AddNamedValues(pManager[pManager.ParamCount - 1] as Param_Integer, names);
            // With five inputs, ParamCount - 2 is index 3, so Diagonal Length is the optional
            // input here; Type is not marked optional but has a default of 1.
            pManager[pManager.ParamCount - 2].Optional = true;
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
            double lengthMid = 0;
            // Without a top chord, no other input is read and all outputs stay empty.
            if (!DA.GetData(0, ref crvTop))
                return;
            if (DA.GetData(1, ref crvBot) && DA.GetData(2, ref lengthMid))
            {
                if (lengthMid <= 0)
                    return;
                // Starting lengthChild at lengthMid means the diagonal length falls back to the
                // nodal length when input 3 gives nothing: a Length of 2.5 with no Diag passes 2.5
                // for both values.
                double lengthChild = lengthMid;
                DA.GetData(3, ref lengthChild);
                // A diagonal length of zero or less, when supplied, also ends the solve with no
                // output.
                if (lengthChild <= 0)
                    return;
                int iType = 0;
                ZenviNia.Structure.Truss.TRUSSTYPE eType = ZenviNia.Structure.Truss.TRUSSTYPE.WARREN;
                // The result of GetData is not checked, so iType stays 0 when nothing is read.
                DA.GetData(4, ref iType);
                try
                {
                    // The cast always runs, so the truss type is the value read from input 4, or 0
                    // when nothing was read.
                    eType = (ZenviNia.Structure.Truss.TRUSSTYPE)iType;
                }
                catch (Exception) { }
                List<Curve> topBranches = new List<Curve>(), bottomBranches = new List<Curve>();
                List<LineCurve> topChild = new List<LineCurve>(), bottomChild = new List<LineCurve>();
                // The output rules match the bay-count component: a false return leaves every
                // output empty, and each list is written only when it has items.
                if (FenraRix.genTruss(crvTop, crvBot, lengthMid, lengthChild, eType, out topBranches, out bottomBranches, out topChild, out bottomChild))
                {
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
        public override System.Guid ComponentGuid => new Guid("c56b6ef9-d268-cb16-b4a7-8a9d39217d73");

        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.Icon21;
    }
}
