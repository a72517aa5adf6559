/*
 * Grasshopper component that inflates a mesh according to the height of its vertices relative to a
 * level or plane, optionally confined by boundary geometry, and reports the resulting maximum
 * height. Inputs are read in order, and the solve stops early if the mesh, height factor, level or
 * plane deviation cannot be read. All values go to the plane-based FenraRix.inflateMesh overload,
 * which returns the mesh and writes the maximum height through an out parameter. A null result
 * raises an error and leaves both outputs empty.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;

namespace ZenviNia.GH.BullAnt
{
    public class inflateMeshHeight : GH_Component
    {
        public inflateMeshHeight()
          : base("Inflate Height", "InflateH",
              "Inflates a Mesh with respect to a the vertical height of the Mesh vertices",
              ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Mesh to Inflate", GH_ParamAccess.item);
            pManager.AddNumberParameter("Height Factor", "HF", "Factor applied to vertical height for scaling of normal", GH_ParamAccess.item, 10);
            pManager.AddGeometryParameter("Boundaries", "Boundaries", "Optional Boundary Curves over which Mesh movement is confined", GH_ParamAccess.list);
            pManager.AddNumberParameter("Deviation", "Dev", "Sets the tolerance for how closely the Mesh follows Boundary Curves", GH_ParamAccess.item);
            pManager.AddNumberParameter("Level", "Level", "Sets the height of the plane for measuring vertical height", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "Plane", "Sets the reference Plane for measuring vertical height", GH_ParamAccess.item, Plane.Unset);
            pManager.AddNumberParameter("Plane Deviation", "PD", "Sets the tolerance for how closely the Mesh follows reference Plane", GH_ParamAccess.item, (RhinoDoc.ActiveDoc != null) ? RhinoDoc.ActiveDoc.ModelAbsoluteTolerance : 0.001);
            pManager.AddIntegerParameter("Boolean Vertices", "BV", "Maximum number of Mesh vertices separately measured relative to Level.  A value <= 0 will result in all vertices being measured together, and a value of 1 will cause each vertex to be measured individually.", GH_ParamAccess.item, 50);
            pManager.AddBooleanParameter("Bake Reference", "BakeRef", "Bake reference Geometry", GH_ParamAccess.item, false);
            // Boundaries, Deviation and Plane are optional. Level has no default and is not
            // optional, so SolveInstance returns without output until a level is supplied.
            pManager[2].Optional = pManager[3].Optional = pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Output inflated Mesh", GH_ParamAccess.item);
            pManager.AddNumberParameter("Max Height", "MH", "Maximum height of Mesh", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess da)
        {
            Mesh ghm = null;
            List<IGH_GeometricGoo> refs = new List<IGH_GeometricGoo>();
            double dThk = 0;
            if (!da.GetData(0, ref ghm))
                return;
            if (!da.GetData(1, ref dThk))
                return;
            da.GetDataList(2, refs);
            double dDev = 0;
            // With no deviation supplied, boundary following uses the document's absolute
            // tolerance, or 0.001 when no document is open.
            if (!da.GetData(3, ref dDev))
                dDev = RhinoDoc.ActiveDoc != null ? RhinoDoc.ActiveDoc.ModelAbsoluteTolerance : 0.001;
            double dLvl = 0;
            if (!da.GetData(4, ref dLvl))
                return;
            Plane p = Plane.Unset;
            // If no plane is read, p stays Plane.Unset and is passed on as is, together with the
            // level.
            da.GetData(5, ref p);
            // The 0.001 start value is never passed on: the input has a registered default, and a
            // failed read returns before the call.
            double dPlaneDev = 0.001;
            if (!da.GetData(6, ref dPlaneDev)) 
                return;
            // Boolean vertices keeps 50 if the read fails, which matches the registered default.
            int iBV = 50;
            da.GetData(7, ref iBV);
            bool bBake = false;
            da.GetData(8, ref bBake);
            double dMH = 0;
            List<GeometryBase> refs2 = GeometryConversion.ToGeometryBases(refs);
            // Argument order is mesh, plane, level, plane deviation, boolean vertices, height
            // factor, out max height, boundaries, boundary deviation, bake flag.
            Mesh ghm2 = ZenviNia.BullAnt.FenraRix.inflateMesh(ghm, p, dLvl, dPlaneDev, iBV, dThk, out dMH, refs2, dDev, bBake);
            // Null is the routine's failure signal, and the message points to the mesh and plane
            // intersection as the likely cause.
            if (ghm2 == null)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Inflation of Mesh failed - intersection of mesh with Plane may be wrong");
            else
            {
                // Both outputs are set together, so Max Height is only present alongside an
                // inflated mesh.
                da.SetData(0, new GH_Mesh(ghm2));
                da.SetData(1, new GH_Number(dMH));
            }
        }
        public override System.Guid ComponentGuid
        {
            get { return new System.Guid("532cd7d5-80ca-4930-9147-8ba19274177d"); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.Icon23; }
        }
    }
}
