/*
 * Grasshopper component that pairs each seed point with a vector to form a line from the point to
 * the point plus the vector. It then hands those lines, a mesh and a number to
 * FenraRix.calcStreamLines and outputs the curves it returns. All four inputs must be present,
 * otherwise nothing is set.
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
    /// Traces stream lines over a mesh from seed points and their paired vectors, using
    /// FenraRix.calcStreamLines.
    /// </summary>
    public class vectorStreams : GH_Component
    {
        public vectorStreams() : base(StringTable.Get(63038), StringTable.Get(62959), StringTable.Get(62970), ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter(StringTable.Get(59210), StringTable.Get(60846), StringTable.Get(60832), GH_ParamAccess.list);
            pManager.AddVectorParameter(StringTable.Get(60853), StringTable.Get(60749), StringTable.Get(60853), GH_ParamAccess.list);
            pManager.AddMeshParameter(StringTable.Get(60442), StringTable.Get(60475), StringTable.Get(60442), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(60477), StringTable.Get(5083), StringTable.Get(60477), GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter(StringTable.Get(4992), StringTable.Get(4363), StringTable.Get(4992), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Point> pts = new List<GH_Point>();
            List<GH_Vector> vecs = new List<GH_Vector>();
            GH_Mesh mesh = null;
            GH_Number step = null;

            if (DA.GetDataList(0, pts))
            {
                if (DA.GetDataList(1, vecs))
                {
                    if (DA.GetData(2, ref mesh))
                    {
                        if (DA.GetData(3, ref step))
                        {
                            // Capacity is sized from the point count, but only as many lines are
                            // built as there are point-vector pairs.
                            List<Line> lines = new List<Line>(pts.Count);
                            // Extra points or vectors are ignored, so 5 points with 3 vectors give
                            // 3 lines, built from indices 0 to 2.
                            int looper = Math.Min(pts.Count, vecs.Count);
                            for (int i = 0; i < looper; i++)
                                lines.Add(new Line(pts[i].Value, pts[i].Value + vecs[i].Value));
                            // The step value is passed as given, so how zero or negative values
                            // behave depends on calcStreamLines.
                            List<Curve> linesOut = ZenviNia.BullAnt.FenraRix.calcStreamLines(lines, mesh.Value, step.Value);

                            // The returned list is set directly, and each curve becomes its own
                            // output item.
                            DA.SetDataList(0, linesOut);
                        }
                    }
                }
            }
        }
        public override Guid ComponentGuid { get { return new Guid(StringTable.Get(4365)); } }
        protected override Bitmap Icon { get { return Properties.Resources.Icon09; } }
    }
}
