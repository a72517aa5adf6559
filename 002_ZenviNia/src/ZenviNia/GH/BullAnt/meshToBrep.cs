/*
 * Grasshopper component that converts a mesh into a brep through
 * MeshBrepConverter.ConvertMeshToBrep, with two boolean switches and a tolerance as inputs. The
 * tolerance defaults to the active Rhino document's absolute tolerance, or 0.001 when no document
 * is open, and the angle tolerance is fixed at 30 degrees.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;


namespace ZenviNia.GH.BullAnt
{
    public class meshToBrep : GH_Component
    {
        public meshToBrep() : base(StringTable.Get(61219), StringTable.Get(61232), StringTable.Get(61238), ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter(StringTable.Get(61147), StringTable.Get(61136), StringTable.Get(61138), GH_ParamAccess.item);
            // Inputs 1 to 3 carry registration defaults (true, false and the tolerance below), so
            // they are never left without a value.
            pManager.AddBooleanParameter(StringTable.Get(61165), StringTable.Get(61158), StringTable.Get(61176), GH_ParamAccess.item, true);
            pManager.AddBooleanParameter(StringTable.Get(61175), StringTable.Get(61059), StringTable.Get(61175), GH_ParamAccess.item, false);
            // This is evaluated when the parameters are registered, so the default stored in input
            // 3 reflects whatever document is active at that moment.
            double tolerance = null != Rhino.RhinoDoc.ActiveDoc ? Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance : 0.001;
            pManager.AddNumberParameter(StringTable.Get(61061), StringTable.Get(61059), StringTable.Get(61061), GH_ParamAccess.item, tolerance);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter(StringTable.Get(61081), StringTable.Get(61086), StringTable.Get(61081), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh m = null;
            bool joinNakedEdges = true;
            bool trim = false;
            // Recomputed on every solve as the local fallback, and GetData on input 3 overwrites
            // it whenever that input yields a value.
            double tolerance = null != Rhino.RhinoDoc.ActiveDoc ? Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance : 0.001;
            if (!DA.GetData(0, ref m))
                return;
            // These return values are ignored, so each local keeps its initial value (true, false,
            // tolerance) when no data arrives.
            DA.GetData(1, ref joinNakedEdges);
            DA.GetData(2, ref trim);
            DA.GetData(3, ref tolerance);
            // 30 degrees converts to about 0.5236 radians.
            double angleTolerance = Rhino.RhinoMath.ToRadians(30.0); // in radians
            Brep b = MeshBrepConverter.ConvertMeshToBrep(m, joinNakedEdges, trim, tolerance, angleTolerance);
            // A null brep leaves the output empty.
            if (b != null)
                DA.SetData(0, new GH_Brep(b));

        }

        public override Guid ComponentGuid { get { return new Guid(StringTable.Get(61072)); } }
        protected override Bitmap Icon { get { return Properties.Resources.Icon12; } }
    }
}
