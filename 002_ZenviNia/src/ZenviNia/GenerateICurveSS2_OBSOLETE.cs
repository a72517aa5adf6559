/*
 * Hidden legacy component that builds a symmetric IFC I-shape profile from height, width and two
 * thicknesses, with an optional fillet, and outputs it wrapped in GH_IFCProfileDef. It has no
 * label input, so the profile label is always an empty string. It derives from GH_Component
 * directly and passes ComponentIdentifiers values as its category and subcategory.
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
    public class GenerateICurveSS2_OBSOLETE : GH_Component
    {
        public GenerateICurveSS2_OBSOLETE() : base(StringTable.Get(39519), StringTable.Get(39524), StringTable.Get(40910), ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName)
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Hidden keeps the component off the toolbar. Documents that already contain it
                // still load it through ComponentGuid.
                return GH_Exposure.hidden;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter(StringTable.Get(40952), StringTable.Get(40833), StringTable.Get(40856), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(40773), StringTable.Get(36273), StringTable.Get(45947), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(45875), StringTable.Get(45879), StringTable.Get(45770), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(45624), StringTable.Get(46987), StringTable.Get(46862), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(46786), StringTable.Get(46814), StringTable.Get(46786), GH_ParamAccess.item);
            // Only the fillet (4) is optional. All four dimensions are required.
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter(StringTable.Get(47441), StringTable.Get(47331), StringTable.Get(47333), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double height = 0;
            // Each missing required dimension returns early, leaving output 0 empty for this
            // iteration.
            if (DA.GetData<double>(0, ref height) == false)
                return;
            double width = 0;
            if (DA.GetData<double>(1, ref width) == false)
                return;
            double thickness = 0;
            if (DA.GetData<double>(2, ref thickness) == false)
                return;
            double thickness2 = 0;
            // thickness (input 2) and thickness2 (input 3) are passed in that order, after height
            // and width.
            if (DA.GetData<double>(3, ref thickness2) == false)
                return;
            double fillet = 0;
            // An unconnected fillet stays 0, and FilletRadius is assigned either way.
            DA.GetData<double>(4, ref fillet);
            // Height (the depth) comes before width, as in the input order and the constructor's
            // parameter order.
            IfcIShapeProfileDef p = new IfcIShapeProfileDef(null, "", height, width, thickness, thickness2) { FilletRadius = fillet };
            if (p != null)
                DA.SetData(0, new GH_IFCProfileDef(p));
        }

        public override Guid ComponentGuid
        {
            // Grasshopper matches this component in saved documents by this Guid.
            get { return new Guid(StringTable.Get(47244)); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon06;
            }
        }
    }
}
