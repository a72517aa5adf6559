/*
 * Builds a mesh-relaxation parameter object from five numeric inputs and outputs it wrapped as
 * GH_MeshRelaxParams, the type the minShapeMesh component reads on its last input. Every input has
 * a registered default, so SolveInstance normally gets all five values and passes them in input
 * order to the MeshRelaxParams constructor.
 */
using System;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;

using GH_IO.Serialization;

using GH_Number = Grasshopper.Kernel.Types.GH_Number;
using GH_Point = Grasshopper.Kernel.Types.GH_Point;
using GH_Box = Grasshopper.Kernel.Types.GH_Box;
using GH_Vector = Grasshopper.Kernel.Types.GH_Vector;
using GH_Plane = Grasshopper.Kernel.Types.GH_Plane;

namespace ZenviNia.GH.BullAnt
{
    public class MeshRelaxParamsSS_OBSOLETE : GH_Component
    {
        public MeshRelaxParamsSS_OBSOLETE() : base(StringTable.nqc(49743), StringTable.nqc(49677), StringTable.nqc(49668), ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar while saved definitions that contain
        /// it still load.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;

            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Read once at registration, so the default is the tolerance of the document open at
            // that moment, or 0.001 when none is active.
            double tol = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            pManager.AddNumberParameter(StringTable.nqc(49612), StringTable.nqc(49541), StringTable.nqc(49612), GH_ParamAccess.item, tol);
            pManager.AddNumberParameter(StringTable.nqc(52575), StringTable.nqc(52567), StringTable.nqc(52575), GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter(StringTable.nqc(52585), StringTable.nqc(52577), StringTable.nqc(52579), GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter(StringTable.nqc(52424), StringTable.nqc(52567), StringTable.nqc(52440), GH_ParamAccess.item, 0.95);
            pManager.AddIntegerParameter(StringTable.nqc(52473), StringTable.nqc(52378), StringTable.nqc(52380), GH_ParamAccess.item, 20);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(StringTable.nqc(52311), StringTable.nqc(52350), StringTable.nqc(52311), GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Number lengthGH_Number = null, tolGH_Number = null, areaEqualizationGH_Number = null, edgeLengthEqualizationGH_Number = null;
            GH_Integer iterationsGH_Integer = null;
            // Stops at the first input that yields no data, so later inputs are not read and the
            // output stays empty.
            if (!DA.GetData(0, ref lengthGH_Number) || !DA.GetData(1, ref tolGH_Number) || !DA.GetData(2, ref areaEqualizationGH_Number) || !DA.GetData(3, ref edgeLengthEqualizationGH_Number) || !DA.GetData(4, ref iterationsGH_Integer)) return;
            // Values go by position: input 0, whose default is the tolerance, becomes the first
            // argument whatever the local names say; the last argument is always true.
            ZenviNia.Geometry.MeshRelaxParams mrp = new ZenviNia.Geometry.MeshRelaxParams(lengthGH_Number.Value, tolGH_Number.Value, areaEqualizationGH_Number.Value, edgeLengthEqualizationGH_Number.Value, iterationsGH_Integer.Value, true);
            DA.SetData(0, new GH_MeshRelaxParams(mrp));
        }
        /// <summary>
        /// Grasshopper identifies the component in saved files by this Guid, so its source string
        /// must stay unchanged.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid(StringTable.nqc(52336)); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon24;
            }
        }
    }
}
