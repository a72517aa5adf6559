/*
 * Base for section shapes described by a name text and a scale factor. Parse picks the subclass
 * from the name's fifth character.
 */
using Rhino.Geometry;
using ZenviNia.Ifc;

namespace ZenviNia.Structure.Props
{
    public abstract class StructGeomProperties : StructBaseProperties
    {
        public double mScaleFactor = 1;
        protected StructGeomProperties() { }
        protected StructGeomProperties(StructGeomProperties p) : base(p) { mScaleFactor = p.mScaleFactor; }
        protected StructGeomProperties(string denom, double ScaleFactor) { mName = denom; mScaleFactor = ScaleFactor; }
        internal static StructGeomProperties Parse(string denom, double scaleFactor)
        {
            // The name needs at least five characters. 'L' gives StructGeoAngle, 'F' gives
            // StructGeoCompound, and any other character gives StructGeoPerim.
            char c = denom[4];
            switch (c)
            {
                case 'L':
                    return new StructGeoAngle(denom,scaleFactor);
                case 'F':
                    return new StructGeoCompound(denom, scaleFactor);
                default:
                    return new StructGeoPerim(denom, scaleFactor);
            }
        }

        public override StructBaseProperties scale(double scale)
        {
            return null;
        }
    }
}
