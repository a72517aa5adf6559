/*
 * Grasshopper component that collects six relaxation settings and passes them unchanged, in input
 * order, to ZenviNia.Geometry.MeshRelaxParams. The result is emitted wrapped in
 * GH_MeshRelaxParams. Every input has a default, and a failed read of any one of them leaves the
 * output empty, with no message.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;

namespace ZenviNia.GH.BullAnt
{
    public class MeshRelaxParams : GH_Component
    {
        public MeshRelaxParams()
          : base("Relax Params", "RelaxParams",
              "Relax Parameters required for Mesh Relaxation",
              ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Min length defaults to the active document's absolute tolerance, or 0.001 when no
            // document is open. The value is evaluated once, when the inputs are registered.
            double defaultMinLength = (RhinoDoc.ActiveDoc != null) ? RhinoDoc.ActiveDoc.ModelAbsoluteTolerance : 0.001;
            pManager.AddNumberParameter("Min Length", "L", "Min Length", GH_ParamAccess.item, defaultMinLength);
            pManager.AddNumberParameter("Step", "S", "Step", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Mass", "Mass", "Vertex mass", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Damping", "S", "Coefficient of Damping", GH_ParamAccess.item, 0.95);
            pManager.AddIntegerParameter("Iterations", "Iter", "Default number of iterations", GH_ParamAccess.item, 20);
            pManager.AddBooleanParameter("Verify Results (Estimate)", "VerifyResults", "Verify Results (Estimate)", GH_ParamAccess.item, true);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Params", "Params", "Params", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Number l = null, s = null, m = null, d = null;
            GH_Integer i = null;
            GH_Boolean verify = null;
            // All six reads are chained with &&, so reading stops at the first failure and the
            // method returns before any object is built.
            if (!(DA.GetData(0, ref l) && DA.GetData(1, ref s) && DA.GetData(2, ref m) && DA.GetData(3, ref d) && DA.GetData(4, ref i) && DA.GetData(5, ref verify)))
                return; 

            // Argument order must match the MeshRelaxParams constructor: min length, step, mass,
            // damping, iterations, verify.
            ZenviNia.Geometry.MeshRelaxParams rp = new ZenviNia.Geometry.MeshRelaxParams(l.Value, s.Value, m.Value, d.Value, i.Value, verify.Value);
            DA.SetData(0, new GH_MeshRelaxParams(rp));
        }
        public override System.Guid ComponentGuid
        {
            get { return new System.Guid("08819862-7810-4554-a5ed-44dfded585f8"); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.Icon24; }
        }
    }
}
