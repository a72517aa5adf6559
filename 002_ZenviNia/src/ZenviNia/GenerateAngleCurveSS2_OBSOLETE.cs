/*
 * Hidden legacy component that builds an IFC L-shape profile from width, height and thickness,
 * plus optional fillet and edge radii, and outputs it wrapped in GH_IFCProfileDef. It has no label
 * input, so the profile label is always an empty string and the width is input 0. It derives from
 * GH_Component directly and passes ComponentIdentifiers values as its category and subcategory.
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
    public class GenerateAngleCurveSS2_OBSOLETE : GH_Component
    {
        public GenerateAngleCurveSS2_OBSOLETE() : base(StringTable.Get(40143), StringTable.Get(40175), StringTable.Get(40073), ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName)
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Hidden keeps the component off the toolbar. Documents that already contain it
                // can still load it through ComponentGuid.
                return GH_Exposure.hidden;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter(StringTable.Get(40084), StringTable.Get(40108), StringTable.Get(40110), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(40113), StringTable.Get(40009), StringTable.Get(40011), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(40016), StringTable.Get(40042), StringTable.Get(40016), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(40044), StringTable.Get(40058), StringTable.Get(40044), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(40060), StringTable.Get(39944), StringTable.Get(40060), GH_ParamAccess.item);
            // Only the fillet (3) and edge radius (4) inputs are optional. Width, height and
            // thickness must all be connected.
            pManager[3].Optional = pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter(StringTable.Get(39947), StringTable.Get(39961), StringTable.Get(39947), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double width = 0;
            // Each required read that fails ends the solve with no output.
            if (DA.GetData<double>(0, ref width) == false)
                return;
            double height = 0;
            if (DA.GetData<double>(1, ref height) == false)
                return;
            double thickness = 0;
            if (DA.GetData<double>(2, ref thickness) == false)
                return;
            double fillet = 0;
            // Unset optional radii keep their 0 defaults and are still assigned to the profile.
            DA.GetData<double>(3, ref fillet);
            double edgeRadius = 0;
            DA.GetData<double>(4, ref edgeRadius);

            // Height goes into the same constructor slot that GenerateAngle fills with depth, and
            // the label is fixed to an empty string.
            IfcLShapeProfileDef p = new IfcLShapeProfileDef(null, "", width, height, thickness) { FilletRadius = fillet, EdgeRadius = edgeRadius };
            if (p != null)
                DA.SetData(0, new GH_IFCProfileDef(p));
        }

        public override Guid ComponentGuid
        {
            // Saved documents find this component by this Guid, so the string-table entry must not
            // change.
            get { return new Guid(StringTable.Get(39963)); }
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
