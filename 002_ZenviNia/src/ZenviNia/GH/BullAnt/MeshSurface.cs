/*
 * Meshes a Brep toward a target edge length. SolveInstance reads the Brep and the target and takes
 * the model tolerance from the active Rhino document. It hands all three to FenraRix.meshBrep and
 * puts the result out as a GH_Mesh. The exposure is hidden, so the component is left off the
 * toolbar but can still be found by its Guid in existing definitions.
 */
using System;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;

using ZenviNia.BullAnt;

namespace ZenviNia.GH.BullAnt
{
    public class MeshSurface : GH_Component
    {
        public MeshSurface()
            : base("Mesh Paths", "MP", "Calculate Paths of least Curvature", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "Brep", "Brep to Analyze", GH_ParamAccess.item);
            pManager.AddNumberParameter("Edge Length", "Edge Length", "Target Mesh Edge Length", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Brep brep = null;
            if (!DA.GetData(0, ref brep)) return;
            // The 0.1 never reaches meshBrep, because a failed GetData returns first.
            GH_Number target = new GH_Number(0.1);
            if (!DA.GetData(1, ref target)) return;
            // When no document is open, for example when run headless, the fixed tolerance 0.00001
            // is used in place of ModelAbsoluteTolerance.
            double tolerance = RhinoDoc.ActiveDoc == null ? 0.00001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            Mesh mesh = ZenviNia.BullAnt.FenraRix.meshBrep(brep, target.Value, tolerance);
            // A null mesh leaves the output unset rather than emitting a null item.
            if (mesh != null)
                DA.SetData(0, new GH_Mesh(mesh));
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("81B4F89F-D9B9-468B-9EBC-F6873492A92E"); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon23;
            }
        }
    }
}
