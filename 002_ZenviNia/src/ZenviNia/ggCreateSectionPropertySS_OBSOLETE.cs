using System;
using System.Drawing;

using Grasshopper;
using Grasshopper.Kernel;

using Grasshopper.Kernel.Types;

using ZenviNia.GH.Structure;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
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

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			IGH_Goo goo = null;
			if (!DA.GetData(0, ref goo) || goo == null)
				return;
			string material = "", title = "NonHollow Thin";
			DA.GetData(1, ref material);
			DA.GetData(2, ref title);

			StructBaseProperties bp;
			if (goo is StructObjGoo og && og.Value is StructPropSec sec)
			{
				sec.initSection(false);
				bp = sec.sectionProperties;
				if (string.IsNullOrEmpty(material))
					material = sec.Description;
			}
			else
				bp = ggCreateSectionProperty.SectionShapeOf(goo);
			if (bp == null)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Section Property (" + goo.TypeName + ") not recognised");
				return;
			}
			if (bp is StructRHSProperties || bp is StructCHSProperties)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Section Property " + bp.Title + " is hollow");
				return;
			}
			if (string.IsNullOrEmpty(material))
				material = "Steel";
			if (bp.mGeom == null)
				bp.genGeomXSect(false, 0.0001);
			bp.computeAttributes();
			// Bending free: the shell carries membrane stress only, through the lesser (inner)
			// dimension of the section.
			double thickness = Math.Min(bp.getDepth(), bp.getWidth());
			if (!(thickness > 0))
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Section Property " + bp.Title + " has no thickness");
				return;
			}
			Struct2DProp prop = new Struct2DProp(0, title, StructMaterial.MapStandardName(material), thickness);
			prop.Type = Struct2DProp.PROP2DTYPE.STRESS;
			prop.IsMembrane = true;
			prop.IsShell = prop.IsPlate = prop.IsCurved = false;
			prop.Area = bp.CrossSectionArea;
			DA.SetData(0, new GH_StructProp(prop));
		}

		/// <summary>
		/// Provides an Icon for every component that will be visible in the User Interface.
		/// Icons need to be 24x24 pixels.
		/// </summary>
		public override Guid ComponentGuid { get => new Guid("5E75048D-85B8-4AD5-84BC-88AF810D7F85"); }
		protected override Bitmap Icon => Properties.Resources.Icon07;
	}
}
