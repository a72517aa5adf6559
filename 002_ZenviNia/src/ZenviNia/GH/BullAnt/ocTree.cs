/*
 * Grasshopper component that hands a point list, a depth and an optional plane, point and boolean
 * to FenraRix.ocTree. It then outputs the boxes that call returns and the integer list it fills
 * through a ref parameter. A missing plane or point is passed as Plane.Unset or Point3d.Unset, and
 * the tolerance comes from the active Rhino document when one exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;



namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Splits a point list into boxes through FenraRix.ocTree, outputting the boxes and a list of
    /// integers filled by that call.
    /// </summary>
    public class ocTree : GH_Component
    {
        public ocTree() : base(StringTable.Get(61795), StringTable.Get(61822), StringTable.Get(61811), ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter(StringTable.Get(61703), StringTable.Get(61753), StringTable.Get(61703), GH_ParamAccess.list);
            // The default of 20 matches the GH_Integer that SolveInstance starts with.
            pManager.AddIntegerParameter(StringTable.Get(61536), StringTable.Get(61556), StringTable.Get(61444), GH_ParamAccess.item, 20);
            pManager.AddPlaneParameter(StringTable.Get(61475), StringTable.Get(61502), StringTable.Get(61488), GH_ParamAccess.item);
            pManager.AddPointParameter(StringTable.Get(63442), StringTable.Get(63458), StringTable.Get(63460), GH_ParamAccess.item);
            // Plane and point are optional and have no default, so SolveInstance maps their
            // absence to the Unset values.
            pManager[2].Optional = pManager[3].Optional = true;

            // This input is added after the Optional line and is not flagged optional, but it
            // carries a default of true.
            pManager.AddBooleanParameter(StringTable.Get(63387), StringTable.Get(63407), StringTable.Get(63387), GH_ParamAccess.item, true);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Both outputs use item access but are filled with SetDataList, so each list element
            // becomes its own output item.
            pManager.Register_BoxParam(StringTable.Get(63395), StringTable.Get(63936), StringTable.Get(63395), GH_ParamAccess.item);
            pManager.AddIntegerParameter(StringTable.Get(63938), StringTable.Get(63973), StringTable.Get(63938), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> pts = new List<Point3d>();
            GH_Integer depth = new GH_Integer(20);
            GH_Plane plane = null;
            GH_Point point = null;
            GH_Boolean overLap = new GH_Boolean(true);

            // Nothing is output unless both the point list and the depth are retrieved.
            if (DA.GetDataList(0, pts))
            {
                if (DA.GetData(1, ref depth))
                {
                    // These return values are ignored, so plane and point stay null when
                    // unconnected and overLap keeps true.
                    DA.GetData(2, ref plane);
                    DA.GetData(3, ref point);
                    DA.GetData(4, ref overLap);

                    // The fallback tolerance of 0.00001 is used only when no Rhino document is
                    // active.
                    double tol = 0.00001;
                    var doc = Rhino.RhinoDoc.ActiveDoc;
                    if (doc != null)
                        tol = doc.ModelAbsoluteTolerance;
                    // FenraRix.ocTree fills this list through the ref argument, and this component
                    // only forwards its contents.
                    var output = new List<int>();
                    // With no plane or point connected, the call receives Plane.Unset,
                    // Point3d.Unset, depth 20 and overLap true.
                    List<Box> bboxes = ZenviNia.BullAnt.FenraRix.ocTree(pts, depth.Value, plane == null ? Plane.Unset : plane.Value, point == null ? Point3d.Unset : point.Value, overLap.Value, tol, ref output);

                    DA.SetDataList(0, bboxes);
                    DA.SetDataList(1, output);
                }
            }

        }
        public override Guid ComponentGuid { get { return new Guid(StringTable.Get(63993)); } }
        protected override Bitmap Icon { get { return Properties.Resources.Icon12; } }
    }
}
