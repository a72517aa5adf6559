/*
 * Grasshopper component that reads a mesh plus five optional inputs, fills in hard-coded defaults
 * for any left unconnected, and passes them all to FenraRix.repelVerts, then outputs the mesh it
 * returns. Inputs are registered by position, and SolveInstance reads them by those same indices,
 * so the order of the Add calls and the GetData indices must always change together.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;



namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Grasshopper component wrapping FenraRix.repelVerts; only the mesh input is required, every
    /// other input falls back to a default here.
    /// </summary>
    public class meshRepel : GH_Component
    {
        /// <summary>
        /// Name, nickname and description are looked up in StringTable by numeric key, and the
        /// shared Category and SubCategory group it with the other components here.
        /// </summary>
        public meshRepel() : base(StringTable.Get(63106), StringTable.Get(63123), StringTable.Get(63145), ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter(StringTable.Get(63053), StringTable.Get(63042), StringTable.Get(63044), GH_ParamAccess.item);

            pManager.AddNumberParameter(StringTable.Get(63071), StringTable.Get(63080), StringTable.Get(63082), GH_ParamAccess.item);
            pManager.AddBooleanParameter(StringTable.Get(62985), StringTable.Get(63035), StringTable.Get(62926), GH_ParamAccess.item);
            pManager.AddBooleanParameter(StringTable.Get(62948), StringTable.Get(62802), StringTable.Get(62805), GH_ParamAccess.item);
            pManager.AddBrepParameter(StringTable.Get(62728), StringTable.Get(62733), StringTable.Get(62735), GH_ParamAccess.item);
            pManager.AddIntegerParameter(StringTable.Get(62762), StringTable.Get(62756), StringTable.Get(62758), GH_ParamAccess.item);
            // Inputs 1 to 5 are optional and have no registered defaults, so GetData returns false
            // for them when they are unconnected, and SolveInstance supplies their fallback
            // values.
            pManager[1].Optional = pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter(StringTable.Get(62658), StringTable.Get(62663), StringTable.Get(62681), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Mesh m = null;
            GH_Number dist = null;
            GH_Boolean keepMesh = null;
            GH_Boolean debug = null;
            GH_Brep brep = null;
            GH_Integer iters = null;
            Brep b = null;
            // Without a mesh the method returns before anything is set, so the output stays empty.
            if (!DA.GetData(0, ref m)) return;
            // Fallbacks applied when the inputs are empty: distance 0.3, keepMesh false, debug
            // false.
            if (!DA.GetData(1, ref dist)) dist = new GH_Number(0.3);
            if (!DA.GetData(2, ref keepMesh)) keepMesh = new GH_Boolean(false);
            if (!DA.GetData(3, ref debug)) debug = new GH_Boolean(false);

            // When input 4 is empty, b stays null and is passed to repelVerts as null.
            if (DA.GetData(4, ref brep)) b = brep.Value;
            if (!DA.GetData(5, ref iters)) iters = new GH_Integer(10);
            // The argument order differs from the input order, because iters (input 5) comes
            // before debug (input 3). With only a mesh connected, this call becomes
            // repelVerts(mesh, 0.3, false, 10, false, null).
            Mesh m2 = ZenviNia.BullAnt.FenraRix.repelVerts(m.Value, dist.Value, keepMesh.Value, iters.Value, debug.Value, b);
            // A null result sets nothing, so the output stays empty instead of holding a null
            // mesh.
            if (m2 != null) DA.SetData(0, new GH_Mesh(m2));
        }
        /// <summary>
        /// The GUID string comes from the table, and Grasshopper uses it to match saved definitions
        /// to this component, so changing the key changes that identity.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid(StringTable.Get(62678)); } }
        protected override Bitmap Icon { get { return Properties.Resources.Icon25; } }
    }
}
