/*
 * Grasshopper component that passes a mesh, a number and an integer to FenraRix.resizeMesh and
 * outputs the mesh it returns. The nested GetData checks mean nothing is computed until both the
 * mesh and the number are present, and only the integer has a fallback.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;



namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Grasshopper component wrapping FenraRix.resizeMesh; mesh and size are required, divisions
    /// defaults to 1.
    /// </summary>
    public class meshResize : GH_Component
    {
        public meshResize() : base(StringTable.Get(52546), StringTable.Get(52413), StringTable.Get(52402), ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter(StringTable.Get(52302), StringTable.Get(52291), StringTable.Get(52293), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(52304), StringTable.Get(52309), StringTable.Get(64943), GH_ParamAccess.item);
            // Registered with a default of 1, so an unconnected input still yields 1.
            pManager.AddIntegerParameter(StringTable.Get(58150), StringTable.Get(58175), StringTable.Get(57959), GH_ParamAccess.item, 1);
            // Only input 2 is optional, and the mesh and number have no defaults.
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter(StringTable.Get(57768), StringTable.Get(57788), StringTable.Get(57790), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // GetData reads straight into Rhino types here, not into goo wrappers, so it performs
            // the conversion itself.
            Mesh m = null;
            if (DA.GetData(0, ref m))
            {
                double d = 0;
                if (DA.GetData(1, ref d))
                {
                    int divisions = 1;
                    // The return value is ignored, and divisions keeps its local 1 if nothing
                    // arrives, which matches the registered default.
                    DA.GetData(2, ref divisions);
                    Mesh m2 = ZenviNia.BullAnt.FenraRix.resizeMesh(m, d, divisions);
                    // When resizeMesh returns null, no output is set.
                    if (m2 != null) DA.SetData(0, new GH_Mesh(m2));
                }
            }
        }
        public override Guid ComponentGuid { get { return new Guid(StringTable.Get(59465)); } }
        protected override Bitmap Icon { get { return Properties.Resources.Icon26; } }
    }
}
