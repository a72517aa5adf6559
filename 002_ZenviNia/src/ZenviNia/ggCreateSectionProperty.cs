using System;
using System.Drawing;

using Grasshopper;
using Grasshopper.Kernel;

using Grasshopper.Kernel.Types;

using ZenviNia.Structure;
namespace ZenviNia
{
    /// <summary>
    /// Declares only inputs, outputs, icon and ID, with no solve step, so the component produces no
    /// output.
    /// </summary>
    public class ggCreateSectionProperty : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the ggCreateSectionProperty class.
        /// </summary>
        public ggCreateSectionProperty()
          : base("CreateSectionProperty", "SecProp",
              "Construct a Section Property.",
              ComponentIdentifiers.DefaultLabel, ComponentIdentifiers.AlternateLabel)
        {
        }
		/// <summary>
		/// The tertiary exposure places the component in the last group of its panel.
		/// </summary>
		public override GH_Exposure Exposure => GH_Exposure.tertiary;
		/// <summary>
		/// Registers all the input parameters for this component.
		/// </summary>
		protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
		    // This input is generic, so the shape type is not checked when the wire is connected.
		    pManager.AddGenericParameter("SectionShape", "sect", "MaterialShape, Profile (bullant or IFC) or SectionShape", GH_ParamAccess.item);
		    pManager.AddTextParameter("Material", "MAT", "Defining Material - Defaults to 2% steel", GH_ParamAccess.item);
            // Only Material is optional; Title has no default and is not marked optional.
            pManager[1].Optional = true;
            pManager.AddTextParameter("Title", "Title", "Unique Title, defaults to Material and SectionShape title", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Rigid Shape", "Rigid Shape", "If shape is rigid. If false it uses 85% of concrete stiffness", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("IsPad", "IsPad", "If isPad", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Show", "Show", "If shape is shown", GH_ParamAccess.item, true);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Section Property", "sect", "Section Property created", GH_ParamAccess.item);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
		public override Guid ComponentGuid { get => new Guid("6A51784E-5401-4F10-9738-BBCDC099DB75"); }
		protected override Bitmap Icon => Properties.Resources.Icon07;
    }
}
