using System;
using System.Drawing;

using Grasshopper;
using Grasshopper.Kernel;

using Grasshopper.Kernel.Types;

using Rhino.Geometry;

using ZenviNia.GH.IFC;
using ZenviNia.GH.Structure;
using ZenviNia.Ifc;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
namespace ZenviNia
{
    /// <summary>
    /// Builds a section property (StructPropSec) from a section shape: a section property to copy,
    /// a profile (catalogue/parametric or IFC), a section text or planar geometry. It carries the
    /// material, a title, the stiffness of a non-rigid shape and the show flag.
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
            // Material and Title are optional.
            pManager[1].Optional = true;
            pManager.AddTextParameter("Title", "Title", "Unique Title, defaults to Material and SectionShape title", GH_ParamAccess.item);
            pManager[2].Optional = true;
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

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo shape = null;
            if (!DA.GetData(0, ref shape) || shape == null)
                return;
            string material = "Steel", title = "";
            bool rigid = true, isPad = false, show = true;
            DA.GetData(1, ref material);
            DA.GetData(2, ref title);
            DA.GetData(3, ref rigid);
            DA.GetData(4, ref isPad);
            DA.GetData(5, ref show);
            if (string.IsNullOrEmpty(material))
                material = "Steel";

            StructPropSec sec = null;
            string shapeTitle = "";
            if (shape is StructObjGoo og && og.Value is StructPropSec existing)
            {
                // A section property is copied, so the upstream one keeps its own settings.
                sec = new StructPropSec(existing);
                shapeTitle = existing.Name;
            }
            else
            {
                StructBaseProperties prop = SectionShapeOf(shape);
                if (prop != null)
                {
                    // As FenraRix.allocateSection does for a catalogue text: the properties are kept
                    // as they are and the definition is not parsed again.
                    sec = new StructPropSec(0, prop.Title, material);
                    sec.sectionProperties = prop;
                    sec.parseDefinition = false;
                    sec.definition = prop.Title;
                    sec.Fillets = true;
                    shapeTitle = prop.Title;
                }
                else
                {
                    GeometryBase geo = null;
                    Curve crv = null;
                    Brep brep = null;
                    if (shape.CastTo(out brep))
                        geo = brep;
                    else if (shape.CastTo(out crv))
                        geo = crv;
                    if (geo != null)
                    {
                        sec = ZenviNia.BullAnt.FenraRix.allocateSectionDOC(geo, "", 0, material, true, false, true);
                        if (sec != null)
                            shapeTitle = sec.Definition;
                    }
                }
            }
            if (sec == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Section shape (" + shape.TypeName + ") not recognised");
                return;
            }

            sec.mMatIndex = MaterialIndex(material);
            sec.Description = StructMaterial.MapStandardName(material);
            sec.Name = string.IsNullOrEmpty(title) ? sec.Description + " " + shapeTitle : title;
            // A non-rigid shape keeps 85% of its stiffness (area, shear, torsion and bending); mass
            // and weight are unchanged.
            sec.analysis = rigid ? null : new StructPropSec.Section_Analysis(0.85, 0.85, 0.85, 0.85, 0.85, 0.85, 1, 1);
            sec.hasPlate = isPad;
            // A hidden section is a dummy: analysis models leave dummies out unless asked for hidden
            // objects.
            sec.Dummy = !show;
            DA.SetData(0, new StructPropSecGoo(sec));
        }

        /// <summary>
        /// The section properties a shape input carries: a profile goo, an IFC profile (read into SI
        /// through its database's length unit) or a section text; null for anything else.
        /// </summary>
        internal static StructBaseProperties SectionShapeOf(IGH_Goo goo)
        {
            if (goo is GH_StructProfile gp)
                return gp.Value;
            if (goo is GH_StructProfileShape gs)
                return gs.Value;
            if (goo is GH_IFCProfileDef gi)
                return StructBaseProperties.FromIfcProfile(gi.Value as IfcProfileDef);
            if (goo is GH_String str)
                return StructBaseProperties.Parse(str.Value);
            return null;
        }

        /// <summary>
        /// A number is a library material id; a name (full or short, e.g. "Structural Steel" or
        /// "Steel") gives the index of its material type.
        /// </summary>
        internal static int MaterialIndex(string material)
        {
            int id;
            if (int.TryParse(material, out id))
                return id;
            StructMaterial.MaterialTypes type;
            if (Enum.TryParse(StructMaterial.MapStandardName(material), true, out type))
                return (int)type;
            return (int)StructMaterial.MaterialTypes.UNDEF;
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
		public override Guid ComponentGuid { get => new Guid("6A51784E-5401-4F10-9738-BBCDC099DB75"); }
		protected override Bitmap Icon => Properties.Resources.Icon07;
    }
}
