/*
 * Defines section and 2D property types, plus a helper that builds a section. Section reads
 * nothing but its object id, and only from a record whose leading field matches a string-table
 * keyword. Struct2DProp holds a 2D property's type, flags, thickness factors and thickness. Its
 * nested Parameters groups a layer, type, axis choice, added mass and four modifiers, each paired
 * with a percent flag. SectionGeometry.BuildSection extrapolates a section between two properties
 * by a ratio and then generates its cross-section geometry.
 */
using Rhino.Geometry;
using Rhino.Geometry.Collections ;
using System;
using ZenviNia.Structure.Props ;
using System.Collections.Generic ;
namespace ZenviNia.Structure.Props { using ZenviNia.Structure.Elements; using System.Drawing;

	/// <summary>
	/// A section whose field parsing reads only its object id.
	/// </summary>
	public class Section : StructPropSec
	{
		/// <summary>
		/// Any record whose first field, after truncation at the marker, differs from the keyword
		/// (ignoring case) leaves the object unchanged.
		/// </summary>
		protected override void initFromFields(List<string> arrText)
		{
			switch (TextParser.TruncateAtMarker(arrText[0]))
			{
				case var expression when string.Compare(expression, StringTable.nqc(810), true) == 0:
					// This parses field 1, the field that follows the matched keyword.
					objectId = int.Parse(arrText[1]);
					break;
				default:
					return;
			}
		}
	}
    /// <summary>class StructProp2D</summary>
    public class Struct2DProp : StructProp
    {
        /// <summary>Flag for 2d property</summary>
        public enum PROP2DTYPE
        {
            /// <summary>fabric</summary>
            FABRIC,
            /// <summary>plate</summary>
            PLATE,
            /// <summary>shell</summary>
            SHELL,
            /// <summary>curved</summary>
            CURVED,
            /// <summary>wall</summary>
            WALL,
            /// <summary>membrane</summary>
            STRESS,
            /// <summary>plane strain</summary>
            STRAIN,
            /// <summary>axisymetric</summary>
            AXI,
            /// <summary>load area</summary>
            LOAD,
        };
        /// <summary>
        /// Type starts as SHELL, matching IsShell defaulting to true. These flags are separate
        /// fields, and nothing here keeps them in step with Type.
        /// </summary>
        internal PROP2DTYPE Type = PROP2DTYPE.SHELL;
        internal double Area;
        internal double Inertia;
        internal double Shear;
        /// <summary>Thickness</summary>
        public double mThickness;
        /// <summary>
        /// Both factors start at 100, the same starting value as the Bending, InPlane, Shear and
        /// Volume modifiers in Parameters.
        /// </summary>
        internal double ThicknessFactorX = 100;
        internal double ThicknessFactorY = 100;
        internal bool IsShell = true, IsCurved = false, IsMembrane = true, IsPlate = false, IsActive = true;
        /// <summary>class Struct2DPropModifiers</summary>
        public class Struct2DPropModifiers
        {
            /// <summary>constructor</summary>
            public Struct2DPropModifiers()
            { }
        }
        /// <summary>2d property parameters</summary>
        public class Parameters
        {
            /// <summary>
            /// The layer id starts at 1, not 0.
            /// </summary>
            internal int LayerId = 1;
            internal PROP2DTYPE Type = PROP2DTYPE.SHELL;
            /// <summary>
            /// Each flag tells how the matching value on the next line is read. By default every
            /// flag is true and every value is 100.
            /// </summary>
            internal bool UseGlobalAxis = true, BendingIsPercent = true, InPlaneIsPercent = true, ShearIsPercent = true, VolumeIsPercent = true;
            internal Color Color = Color.Empty;
            /// <summary>
            /// AddedMass starts at 0, and the four modifiers start at 100.
            /// </summary>
            internal double AddedMass = 0, Bending = 100, InPlane = 100, Shear = 100, Volume = 100;
            /// <summary>constructor</summary>
            public Parameters()
            { }
            /// <summary>constructor</summary>
            /// <param name="loid"></param>
            /// <param name="type"></param>
            /// <param name="globalAxis"></param>
            /// <param name="addMass"></param>
            /// <param name="bending">mBendingSf or mBendRatio</param>
            /// <param name="bendPercent"></param>
            /// <param name="inplane"></param>
            /// <param name="inPlnPercent"></param>
            /// <param name="shear">mShearFactor or mShearRatio</param>
            /// <param name="shearPercent"></param>
            /// <param name="volume"></param>
            /// <param name="volumePercent"></param>
            /// <param name="col"></param>
            public Parameters(int loid, PROP2DTYPE type, bool globalAxis, double addMass, double bending, bool bendPercent, double inplane, bool inPlnPercent, double shear, bool shearPercent, double volume, bool volumePercent, System.Drawing.Color col)
            {
                LayerId = loid;
                Type = type;
                UseGlobalAxis = globalAxis;
                AddedMass = addMass;
                // Values and flags are stored as given, and no range is checked, so any double is
                // kept.
                Bending = bending; BendingIsPercent = bendPercent;
                InPlane = inplane; InPlaneIsPercent = inPlnPercent;
                Shear = shear; ShearIsPercent = shearPercent;
                Volume = volume; VolumeIsPercent = volumePercent;
                Color = col;
            }
        }
        /// <summary>constructor</summary>
        public Struct2DProp()
        { }
        /// <summary>
        /// Passes only the id to the base, so the name is left to the base's handling.
        /// </summary>
        internal Struct2DProp(int id) : base(id)
        {
        }
        internal Struct2DProp(int id, string name) : base(id, name)
        {
        }
        /// <summary>constructor</summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="material"></param>
        /// <param name="thick">thickness</param>
        public Struct2DProp(int id, string name, string material, double thick) : base(id, name)
        {
            // Thickness and material name are stored unchanged. The material is kept as a string,
            // not resolved to an object.
            mThickness = thick;
            mStrMaterial = material;
        }
        /// <summary>
        /// Splits the text with getFields and hands the fields to CreateFromFields.
        /// </summary>
        internal static Struct2DProp Parse(StructureAnalysisModel m, string str)
        {
            return CreateFromFields(getFields(str));
        }
        internal static Struct2DProp CreateFromFields(List<string> arrText)
        {
            Struct2DProp p = null;
            return p;
        }
        /// <summary>3D layer index</summary>
        public int get3DLayer(Rhino.RhinoDoc doc)
        {
            return mInd3DLayer;
        }
    }
}
/// <summary>
/// A static helper that derives a section between two existing ones.
/// </summary>
internal static class SectionGeometry
{
    internal static ZenviNia.Structure.Props.StructBaseProperties BuildSection(ZenviNia.Structure.Props.StructBaseProperties start, ZenviNia.Structure.Props.StructBaseProperties end, double ratio, bool option, double tolerance)
    {
        // The end property is the receiver and the start is the argument, so swapping them changes
        // the result.
        ZenviNia.Structure.Props.StructBaseProperties section = end.extrapSect2d(start, ratio);
        // A failed extrapolation returns null here, so genGeomXSect is never called on a missing
        // section.
        if (section == null)
            return null;
        // Geometry is generated only after extrapolation succeeds, with option and tolerance
        // passed through unchanged.
        section.genGeomXSect(option, tolerance);
        return section;
    }
}
