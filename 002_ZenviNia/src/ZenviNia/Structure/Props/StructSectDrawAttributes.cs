/*
 * Holds drawing switches and values for each section, all defaulting to off or zero except
 * taperScale, which starts at 1, and draw, which starts as true.
 */
using Rhino.Geometry;

namespace ZenviNia.Structure.Props
{
    internal class StructSectDrawAttributes
    {
        internal Vector3d duplicateOffset;
        internal bool duplicate = false;
        internal bool loftBreak = false;
        internal bool loft = false;
        internal bool mitre1 = false;
        internal bool mitre2 = false;
        internal bool duplicateLocal = false;
        internal double extension1 = 0;
        internal double extension2 = 0;
        internal double taperScale = 1;
        internal bool unconnected = false;
        internal bool draw = true;
        internal StructSectDrawAttributes() { }
    }
}
