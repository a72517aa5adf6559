/*
 * Holds two section property sets, FirstProperties and SecondProperties, in constructor order, and
 * adds no behaviour of its own.
 */
using Rhino.Geometry;

namespace ZenviNia.Structure.Props
{
    public class StructNonPrismaticProperties : StructBaseProperties
    {
        internal StructBaseProperties FirstProperties, SecondProperties;
        internal StructNonPrismaticProperties(StructBaseProperties a, StructBaseProperties b)
        {
            FirstProperties = a;
            SecondProperties = b;
        }
    }
}
