/*
 * Extrapolates a new section from two existing ones and regenerates its geometric cross-section,
 * returning null when the extrapolation produces nothing.
 */
using Rhino.Geometry;

namespace ZenviNia.Structure.Props
{
    internal static class StructSections
    {
        internal static StructBaseProperties extrapolate(StructBaseProperties sp1, StructBaseProperties sp2, double scale, bool forceSecCentroid, double tol)
        {
            StructBaseProperties newSection = sp2.extrapSect2d(sp1, scale);
            if (newSection == null)
                return null;
            else
            {
                newSection.genGeomXSect(forceSecCentroid, tol);
                return newSection;
            }
            
        }
    }
}
