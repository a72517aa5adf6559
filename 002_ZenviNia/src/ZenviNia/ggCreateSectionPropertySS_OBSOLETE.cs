using System;
using System.Drawing;

using Grasshopper;
using Grasshopper.Kernel;

using Grasshopper.Kernel.Types;

using ZenviNia.Structure;
namespace ZenviNia
{
	/// <summary>
	/// The hidden exposure keeps this component off the toolbar, but documents that already contain
	/// it still load it through its GUID.
	/// </summary>
	public class ggCreateSectionPropertySS_OBSOLETE : GH_Component
	{
		/// <summary>
		/// Initializes a new instance of the ggCreateSectionPropertySS_OBSOLETE class.
		/// </summary>
		public ggCreateSectionPropertySS_OBSOLETE()
		  : base("Section Property to Stress Shell", "Stress",
			  "Converts a non-Hollow Section Property to a Stress Property on a Stress Shell with a Bending Free Formulation. The Thickness is set to the inner dimension when a bending free formulation is used.",
			  ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
		{
		}
		public override GH_Exposure Exposure => GH_Exposure.hidden;
		/// <summary>
		/// Registers all the input parameters for this component.
		/// </summary>
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddGenericParameter("Section Property", "sect", "The Section Property to convert.", GH_ParamAccess.item);
			// The index returned by the add call is used so the optional flag lands on Material
			// even if inputs are reordered.
			int i = pManager.AddTextParameter("Material", "Material", "The Material to use.", GH_ParamAccess.item);
			pManager[i].Optional = true;

			// When Title is left unconnected it defaults to "NonHollow Thin".
			pManager.AddTextParameter("Title", "Title", "Title of returned Section Property", GH_ParamAccess.item, "NonHollow Thin");

		}

		/// <summary>
		/// Registers all the output parameters for this component.
		/// </summary>
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter("Section Property", "sect", "SectionProperty created.", GH_ParamAccess.item);
		}

		/// <summary>
		/// Provides an Icon for every component that will be visible in the User Interface.
		/// Icons need to be 24x24 pixels.
		/// </summary>
		public override Guid ComponentGuid { get => new Guid("5E75048D-85B8-4AD5-84BC-88AF810D7F85"); }
		protected override Bitmap Icon => Properties.Resources.Icon07;
	}
}
