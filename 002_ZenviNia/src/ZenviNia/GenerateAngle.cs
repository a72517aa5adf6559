/*
 * Grasshopper component that takes a label, three required dimensions and two optional radii, and
 * outputs an IFC L-shape profile definition wrapped in GH_IFCProfileDef rather than Rhino
 * geometry. SolveInstance reads inputs by the indices that RegisterInputParams assigns, so adding,
 * removing or reordering inputs means changing both methods together.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

using ZenviNia.Ifc;
using ZenviNia.GH.IFC;

using Grasshopper.Kernel.Types;
using ZenviNia.Structure.Props;

namespace ZenviNia
{
    public class GenerateAngle : ggGH_ProfileComponent
    {
        public GenerateAngle() : base(StringTable.Get(40343), StringTable.Get(40358), StringTable.Get(40380))
        {
        }

        /// <summary>
        /// The flags are combined with bitwise OR, so the component is listed in the secondary
        /// toolbar section and is also marked obscure.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary | GH_Exposure.obscure;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(StringTable.Get(40263), StringTable.Get(40284), StringTable.Get(40263), GH_ParamAccess.item, "");
            pManager.AddNumberParameter(StringTable.Get(40286), StringTable.Get(40276), StringTable.Get(40278), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(40313), StringTable.Get(40305), StringTable.Get(40307), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(40216), StringTable.Get(40210), StringTable.Get(40216), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(40145), StringTable.Get(40106), StringTable.Get(40145), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(33127), StringTable.Get(36555), StringTable.Get(33127), GH_ParamAccess.item);
            // Chained assignment marks both radius inputs (4 and 5) optional. The label already
            // defaults to an empty string, so only inputs 1 to 3 must be connected.
            pManager[4].Optional = pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter(StringTable.Get(36558), StringTable.Get(36485), StringTable.Get(36558), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string dbLabel = "";
            // If the label cannot be read, it falls back to an empty string and the solve
            // continues.
            if (DA.GetData<string>(0, ref dbLabel) == false)
                dbLabel = "";
            double width = 0;
            // If any required dimension is missing, the method returns before SetData, so output 0
            // stays empty for this iteration.
            if (DA.GetData<double>(1, ref width) == false)
                return;
            double depth = 0;
            if (DA.GetData<double>(2, ref depth) == false)
                return;
            double thickness = 0;
            if (DA.GetData<double>(3, ref thickness) == false)
                return;
            double fillet = 0;
            double edgeRadius = 0;
            // Optional radii keep their 0 defaults when not supplied, so an unconnected fillet
            // input gives FilletRadius 0.
            DA.GetData<double>(4, ref fillet);
            DA.GetData<double>(5, ref edgeRadius);
            // Width and depth are passed in input order (1, then 2). Both radii are always
            // assigned, even when they are 0.
            IfcLShapeProfileDef p = new IfcLShapeProfileDef(null, dbLabel, width, depth, thickness) { FilletRadius = fillet, EdgeRadius = edgeRadius };
            if (p != null)
                DA.SetData(0, new GH_IFCProfileDef(p));
        }

        public override Guid ComponentGuid
        {
            // Grasshopper matches saved components to their class through this Guid, so the
            // string-table entry behind it must stay the same.
            get { return new Guid(StringTable.Get(36487)); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon02;
            }
        }
    }
}
