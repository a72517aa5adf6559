/*
 * Hidden Grasshopper component that inflates a mesh by a height factor, optionally confined by
 * boundary geometry, through FenraRix.inflateMesh. The stress, ratio and density slots receive the
 * fixed values 1000, 0.25 and 0, which are the InflateParams defaults. Mesh and height factor are
 * required, and a missing value for either leaves the output empty. Boundaries, deviation and the
 * two flags are optional, and each falls back to a local default when not supplied.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;

namespace ZenviNia.GH.BullAnt
{
    public class inflateMesh3_OBSOLETE : GH_Component
    {
        public inflateMesh3_OBSOLETE()
          : base("Inflate Mesh - Height", "InflateMH",
              "Inflates a Mesh with respect to a the vertical height of the Mesh vertices",
              ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, while definitions that already
        /// contain it can still load and solve it.
        /// </summary>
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
            pManager.AddNumberParameter("Height Factor", "HF", "Factor applied to vertical height for scaling of normal", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Boundaries", "Boundaries", "Optional Boundary Curves over which Mesh movement is confined", GH_ParamAccess.list);
            pManager.AddNumberParameter("Deviation", "Dev", "Sets the tolerance for how closely the Mesh follows Boundary Curves", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Option", "Opt", "Additional option, not applied to the inflation", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Bake Reference", "BakeRef", "Bake reference Geometry", GH_ParamAccess.item, false);
            // Inputs 2 to 5 are optional, so GetData on them can return false without stopping the
            // solve; each read below has a fallback.
            pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Output inflated Mesh", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Mesh ghMesh = null;
            List<IGH_GeometricGoo> geometry = new List<IGH_GeometricGoo>();
            if (!DA.GetData(0, ref ghMesh))
                return;
            GH_Number heightFactor = null;
            if (!DA.GetData(1, ref heightFactor))
                return;
            DA.GetDataList(2, geometry);
            GH_Number deviation = null;
            if (!DA.GetData(3, ref deviation))
                deviation = new GH_Number((RhinoDoc.ActiveDoc != null) ? RhinoDoc.ActiveDoc.ModelAbsoluteTolerance : 0.001);
            GH_Boolean ghBoo = new GH_Boolean(true);
            if (!DA.GetData(4, ref ghBoo))
                ghBoo = new GH_Boolean(false);
            // The Bake Reference flag starts false and is reset to false if the read fails, so the
            // routine always receives a definite value.
            GH_Boolean ghBoolean = new GH_Boolean(false);
            if (!DA.GetData(5, ref ghBoolean))
                ghBoolean = new GH_Boolean(false);

            // Boundary goo is converted to plain GeometryBase objects before being handed to the
            // inflation routine. With no boundaries connected, the list is empty.
            List<GeometryBase> geometry2 = GeometryConversion.ToGeometryBases(geometry);
            // The final argument is the Bake Reference flag. The three literals fill the stress,
            // ratio and density positions with the InflateParams defaults.
            Mesh output = ZenviNia.BullAnt.FenraRix.inflateMesh(ghMesh.Value, heightFactor.Value, 1000.0, 0.25, 0.0, geometry2, deviation.Value, ghBoolean.Value);
            // A null result leaves the output empty and raises no runtime message.
            if (output != null)
                DA.SetData(0, new GH_Mesh(output));
        }
        public override System.Guid ComponentGuid
        {
            get { return new System.Guid("41ec7fa2-7a74-436e-a770-dcc4b4a2cdfd"); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.Icon23; }
        }
    }
}
