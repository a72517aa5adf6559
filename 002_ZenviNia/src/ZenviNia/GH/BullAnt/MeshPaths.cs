/*
 * Wraps a mesh analysis call for Grasshopper. SolveInstance reads a mesh and an angle threshold
 * and passes both to FenraRix.meshPaths. It then turns each returned Polyline into a PolylineCurve
 * for the single output. Registration fixes the input order, so index 0 is the mesh and index 1
 * the angle in SolveInstance. When meshPaths returns null no output is set, and the output stays
 * empty for that solve.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using ZenviNia.BullAnt;

namespace ZenviNia.GH.BullAnt
{
    public class MeshPaths : GH_Component
    {
        public MeshPaths()
            : base("Mesh Curves", "MC", "Calculate Curves of least Curvature from Mesh, datumn are edges", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Mesh to Analyze", GH_ParamAccess.item);
            // The default Math.PI / 6 is about 0.5236 radians, or 30 degrees, and it reaches
            // meshPaths as a raw number with no unit conversion in this component.
            pManager.AddNumberParameter("Minimum Angle", "Minimum Angle", "Don't Generate Curve Segments through this Angle", GH_ParamAccess.item, Math.PI / 6);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "Curves", "Curves", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh)) return;
            // The 0.1 is only a starting value: GetData either overwrites it or the method returns
            // before it is used.
            GH_Number min = new GH_Number(0.1);
            if (!DA.GetData(1, ref min)) return;
            List<Polyline> surfacePaths = FenraRix.meshPaths(mesh, min.Value);
            if (surfacePaths != null)
            {
                // The capacity equals the polyline count because each polyline maps to exactly one
                // curve, in the same order.
                List<GH_Curve> crvs = new List<GH_Curve>(surfacePaths.Count);
                for (int i = 0; i < surfacePaths.Count; i++)
                    crvs.Add(new GH_Curve(new PolylineCurve(surfacePaths[i])));
                DA.SetDataList(0, crvs);
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("07475B69-2987-455F-B69A-FE1F79789F3A"); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon26;
            }
        }
    }
}
