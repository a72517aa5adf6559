/*
 * Hidden Grasshopper component that lays out truss lines between a top chord curve and a bottom
 * chord curve by module size instead of by bay count. It reads the chords, a module size, an
 * optional bay size, an optional bay count and optional fixed points, and fills in defaults for
 * the optional values. Everything is then passed, with a fixed tolerance, to
 * FenraRix.connectCurves. The lines it returns and its out point list go to the two outputs as
 * data trees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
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
    public class trussCurvesSS_OBSOLETE : GH_Component
    {
        public trussCurvesSS_OBSOLETE()
          : base("Truss Generator Curves", "Truss", "Truss Generator from Curves (SpaceStructures only)", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Top", "Top", "Top Chord", GH_ParamAccess.item);
            pManager.AddCurveParameter("Bottom", "Bot", "Bottom Chord", GH_ParamAccess.item);
            // This input is required and must be positive; it is also used as the bay size when no
            // usable bay size is given.
            pManager.AddNumberParameter("Module Size", "Module", "Module Size\nModule Size used in truss \\ reference / mid girder (0 mod is in truss centre)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Bay Size", "Bay", "Bay Size\nIf zero is provided, bay size is derived from module size requirement", GH_ParamAccess.item);
            // The registered default is 1, but SolveInstance replaces an unread value with 0.
            pManager.AddIntegerParameter("Bays", "Bays", "(Optional) Number of Full Bays in Truss\nOptional: If not specified, number of bays will be calculated based on module size and bay lengths", GH_ParamAccess.item, 1);
            pManager.AddPointParameter("Fixed Points", "Fixed", "Fixed Points (that hence not determined by Module Size/Bay Size or number of bays)", GH_ParamAccess.list);
            // Bay Size, Bays and Fixed Points are the three optional inputs.
            pManager[pManager.ParamCount - 1].Optional = pManager[pManager.ParamCount - 2].Optional = pManager[pManager.ParamCount - 3].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_LineParam("Top", "Chord", "Axis of Truss Top Chord Children (Linked to Branch of curveTopology)", GH_ParamAccess.list);
            // Filled from the out point list of connectCurves, named circle in SolveInstance.
            pManager.AddPointParameter("Angle", "Angle", "(Out) Points used to size Diagonals", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve crvTop = null, crvBot = null;
            Grasshopper.Kernel.Types.GH_Number gModule = null, gBay = null; GH_Integer gBays = null;
            // This fixed tolerance is passed to connectCurves; the model tolerance of the Rhino
            // document is not used.
            double tolerance = 1e-05;
            if (!DA.GetData(0, ref crvTop))
                return;
            // A missing bottom chord, a missing module size, or a module size of zero or less ends
            // the solve with no output.
            if (DA.GetData(1, ref crvBot) && DA.GetData(2, ref gModule) && gModule.Value > 0)
            {
                // Bay size falls back to the module size when it is unread or not positive: a
                // Module of 3 with a Bay of 0 passes 3 for both.
                if (!DA.GetData(3, ref gBay)) gBay = new Grasshopper.Kernel.Types.GH_Number(gModule.Value); else if (gBay.Value <= 0) gBay = new Grasshopper.Kernel.Types.GH_Number(gModule.Value);
                // An unread Bays input becomes 0; the input description says an unspecified count
                // is worked out from the module and bay lengths.
                if (!DA.GetData(4, ref gBays)) gBays = new GH_Integer(0);
                int iCount;
                List<GH_Point> gPoints = new List<GH_Point>();
                List<Point3d> intermediatePts = new List<Point3d>();
                // Null entries are skipped, so intermediatePts can be shorter than the input list,
                // and it stays empty when nothing is connected.
                if (DA.GetDataList(5, gPoints))
                {
                    iCount = gPoints.Count;
                    for (int i = 0; i < iCount; i++)
                        if (gPoints[i] != null)
                            intermediatePts.Add(gPoints[i].Value);
                }
                List<Point3d> circle = new List<Point3d>();
                // connectCurves returns the lines, or null, and sets circle through its out
                // parameter.
                List<Line> lineTopologies = FenraRix.connectCurves(crvTop, crvBot, gModule.Value, gBay.Value, gBays.Value, intermediatePts, tolerance, out circle);
                if (lineTopologies != null)
                {
                    // Lines are appended to a GH_Structure in the order returned, and the tree is
                    // set on an output that was registered with list access.
                    GH_Structure<GH_Line> tree = new GH_Structure<GH_Line>();
                    iCount = lineTopologies.Count;
                    for (int i = 0; i < iCount; i++)
                        tree.Append(new GH_Line(lineTopologies[i]));
                    DA.SetDataTree(0, tree);
                }
                // circle is checked separately from the lines, so points can be output even when
                // no lines came back.
                if (circle != null)
                {
                    GH_Structure<GH_Point> tree = new GH_Structure<GH_Point>();
                    iCount = circle.Count;
                    for (int i = 0; i < iCount; i++)
                        tree.Append(new GH_Point(circle[i]));
                    DA.SetDataTree(1, tree);
                }
            }
        }
        /// <summary>
        /// Saved definitions find this component by this fixed GUID; changing it stops existing
        /// files from resolving it.
        /// </summary>
        public override System.Guid ComponentGuid => new Guid("B1E33CE6-FED5-4A65-BB26-95C190D2AA34");
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.Icon21;
    }
}
