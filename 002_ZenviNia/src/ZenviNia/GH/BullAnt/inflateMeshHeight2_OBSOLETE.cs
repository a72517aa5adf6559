/*
 * Hidden Grasshopper component that inflates a mesh by a thickness measured from a level and
 * plane, optionally limited by boundary curves, Breps or meshes, and outputs the mesh with its
 * maximum height. It calls the same plane-based FenraRix.inflateMesh overload as the current
 * height component, but the boolean-vertex count is fixed at 50 with no input for it. If a
 * required value cannot be read, or inflation returns null, the solve ends silently with empty
 * outputs.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;

namespace ZenviNia.GH.BullAnt
{
    public class inflateMeshHeight2_OBSOLETE : GH_Component
    {
        public inflateMeshHeight2_OBSOLETE()
          : base("Inflate Mesh 2 - Height", "InflateH2",
              "Inflates a Mesh with respect to a the vertical height of the Mesh vertices",
              ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Mesh to Inflate", GH_ParamAccess.item);
            pManager.AddNumberParameter("Thickness", "Thk", "Thickness or Height to inflate", GH_ParamAccess.item, 10);
            pManager.AddGeometryParameter("Boundaries", "Curves", "Boundary Curves, Breps or Meshes to limit Mesh inside", GH_ParamAccess.list);
            pManager.AddNumberParameter("Deviation", "D", "Maximum deviation", GH_ParamAccess.item);
            pManager.AddNumberParameter("Level", "Lvl", "Height horizontal Plane to measure height", GH_ParamAccess.item);
            // Plane defaults to WorldXY here, whereas the current height component defaults to
            // Plane.Unset, so an unconnected plane input measures from the world XY plane.
            pManager.AddPlaneParameter("Plane", "Lvl", "Plane where Top height of the meash is measured from", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("Plane Deviation", "PD", "Deviation for intersection between Plane and Mesh", GH_ParamAccess.item, (RhinoDoc.ActiveDoc != null) ? RhinoDoc.ActiveDoc.ModelAbsoluteTolerance : 0.001);
            pManager.AddBooleanParameter("Bake Reference", "BakeRef", "Bake reference Geometry", GH_ParamAccess.item, false);
            pManager[2].Optional = pManager[3].Optional = pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Output inflated Mesh", GH_ParamAccess.item);
            pManager.AddNumberParameter("Max Height", "MH", "Maximum height of Mesh", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh owner = null;
            List<IGH_GeometricGoo> list = new List<IGH_GeometricGoo>();
            // the_value is the fallback for boundary deviation: the active document's absolute
            // tolerance, or 0.001 when no document is open.
            double the_value = (RhinoDoc.ActiveDoc != null) ? RhinoDoc.ActiveDoc.ModelAbsoluteTolerance : 0.001;
            double value8 = 0.001;
            double item = 0;
            double value = 0;
            double value3 = 0.001;
            bool flag2 = false;
            Plane unset = Plane.Unset;
            if (!DA.GetData(0, ref owner))
                return;
            if (!DA.GetData(1, ref item))
                return;
            DA.GetDataList(2, list);
            if (!DA.GetData(3, ref value8))
                value8 = the_value;
            if (!DA.GetData(4, ref value))
                return;
            // Although the plane is optional, a failed read returns here, so inflation needs a
            // plane value, which the WorldXY default normally provides.
            if (!DA.GetData(5, ref unset))
                return;
            // Inflation runs only when plane deviation is read successfully. Otherwise the method
            // ends with no output and no message.
            if (DA.GetData(6, ref value3))
            {
                // A failed read of the bake flag keeps it false.
                DA.GetData(7, ref flag2);
                double maxH = 0;
                List<GeometryBase> geometry = GeometryConversion.ToGeometryBases(list);
                // The literal 50 fills the boolean-vertices position. item is the thickness and
                // takes the slot where the current component passes its height factor.
                Mesh mesh = ZenviNia.BullAnt.FenraRix.inflateMesh(owner, unset, value, value3, 50, item, out maxH, geometry, value8, flag2);
                // A null mesh leaves both outputs empty, and no message is raised.
                if (mesh != null)
                {
                    DA.SetData(0, new GH_Mesh(mesh));
                    DA.SetData(1, new GH_Number(maxH));
                }
            }
        }
        public override System.Guid ComponentGuid
        {
            get { return new System.Guid("91c05639-07a9-4557-8dee-fdf40c18b85f"); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.Icon23; }
        }
    }
}
