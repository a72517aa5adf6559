/*
 * Section property types for shapes described by two dimensions, kept in LocalCentroidU (read back
 * as Depth) and LocalCentroidV (read back as Width). The perimeter subclass adds a web thickness
 * and a flange thickness stored in mtf. Copy constructors run the base copy first and then copy
 * these extra fields. Section matching compares each dimension within a tolerance. The perimeter
 * version also checks both thicknesses before handing over to the two-dimension check.
 */
using ZenviNia.Ifc;
using Rhino.Geometry;
using System;

namespace ZenviNia.Structure.Props
{
    public class StructBasePropertiesTyp : StructBaseProperties
    {
        public double Width { get { return LocalCentroidV; } }
        public double Depth { get { return LocalCentroidU; } }
        public StructBasePropertiesTyp(string name) : base(name)
        {

        }
        public StructBasePropertiesTyp(StructBasePropertiesTyp p) : base(p)
        {
            this.LocalCentroidU = p.LocalCentroidU;
            this.LocalCentroidV = p.LocalCentroidV;
        }
        /// <summary>
        /// h goes to LocalCentroidU and b goes to LocalCentroidV. The remaining section values pass
        /// straight through to the base constructor.
        /// </summary>
        internal StructBasePropertiesTyp(string name, double h, double b, double a, double Iyy, double Izz, double It, double Asx, double Asy) : base(name, a, Iyy, Izz, It, Asx, Asy)
        {
            LocalCentroidU = h;
            LocalCentroidV = b;
        }
        /// <summary>
        /// Only the two dimensions are compared, and the type of p2 is not checked. Each difference
        /// must be strictly below tol, so with tol 0.001 a depth of 10 matches 10.0005 but not
        /// 10.001.
        /// </summary>
        internal override bool MatchesSection(StructBaseProperties p2, double tol)
        {
            if (Math.Abs(LocalCentroidV - p2.LocalCentroidV) < tol && Math.Abs(LocalCentroidU - p2.LocalCentroidU) < tol)
                return true;
            return false;
        }
    }
    public class StructBasePropertiesTypPerim : StructBasePropertiesTyp
    {
        internal double WebThick;
        internal double mtf;
        public double FlangeThickness { get { return mtf; } }
        // The subclasses name the flange thickness field FlangeThick or cmd.
        internal double FlangeThick { get { return mtf; } set { mtf = value; } }
        internal double cmd { get { return mtf; } set { mtf = value; } }
        public double WebThickness { get { return WebThick; } }

        public StructBasePropertiesTypPerim(string name) : base(name) { }
        public StructBasePropertiesTypPerim(StructBasePropertiesTypPerim p) : base((StructBasePropertiesTyp)p)
        {
            this.WebThick = p.WebThick;
            this.mtf = p.mtf;
        }
        /// <summary>
        /// p2 must be a perimeter section whose web and flange thicknesses both lie within tol.
        /// Only then are the two outer dimensions compared by the base override. Any other kind of
        /// section returns false.
        /// </summary>
        internal override bool MatchesSection(StructBaseProperties p2, double tol)
        {
            StructBasePropertiesTypPerim p = p2 as StructBasePropertiesTypPerim;
            if (p != null && Math.Abs(WebThick - p.WebThick) < tol && Math.Abs(mtf - p.mtf) < tol)
                return base.MatchesSection(p2, tol);
            return false;
        }
    }
}
