using System;
using Rhino.Geometry;

namespace ZenviNia.Structure.Elements
{
/// <summary>  End condition of <see cref="StructuralLineElement"/>  </summary>  
    public class StructMemberEnd : StructObj
    {
        /// <summary>  Enum definition of condition for release of degree of freedom </summary>  
        public enum Release { /// <summary>  No Release enforced  </summary>  
            /// <summary>
            /// Each trailing summary documents the member after it, not the one before.
            /// </summary>
            None,  /// <summary> Release X translation </summary>  
            x,  /// <summary> Release Y translation </summary>  
            y, /// <summary> Release Z translation </summary>  
            z,  /// <summary> Release X and Y translation </summary>  
            xy, /// <summary> Release Y and Z translation </summary>  
            yz,  /// <summary> Release X and Z translation </summary>  
            zx, /// <summary> Release all translation </summary>  
            All  }
        /// <summary>  Enum definition of degrees of freedom  </summary>  
        public enum Restraint { /// <summary>  Restraint X, Y & Z Translation and Z Rotation  </summary>  
            Pinned,   /// <summary>  Restraint X, Y & Z Translation and XX,YY & ZZ Rotation </summary>  
            Fixed,  /// <summary>  Restraint no DoFs </summary>  
            Free,
            FullRotational,
            PartialRotational,  /// <summary>  Restraint only lateral translation of upper member flange  </summary>  
            TopFlangeLateral }

        /// <summary>
        /// A new end defaults to pinned with no release at either start or end.
        /// </summary>
        internal Restraint RestraintEnd = Restraint.Pinned;
        internal Release ReleaseStart = Release.None;
        internal Release ReleaseEnd = Release.None;
        public StructMemberEnd() : base() { }
        internal StructMemberEnd(int id, string name, Restraint condition, Release included, Release excluded) : base(id, name)
        {
            // The included parameter sets ReleaseStart and excluded sets ReleaseEnd.
            RestraintEnd = condition;
            ReleaseStart = included;
            ReleaseEnd = excluded;
        }
        /// <summary>
        /// Pinned, Fixed and Free are written by their enum name; the other three become five-digit
        /// codes.
        /// </summary>
        private static string writeRestraint(Restraint t) { return (t == Restraint.FullRotational ? "01111" : (t == Restraint.PartialRotational ? "11111" : (t == Restraint.TopFlangeLateral ? "10111" : t.ToString()))); }
        private static string writeRelease(Release ae)
        {
            // Six digits for x, y, z, xx, yy, zz. The last three are always 0 because Release
            // covers translation only. All, and any unlisted value, fall through to "111000".
            return (ae == Release.None ? "000000" : (ae == Release.x ? "100000" : (ae == Release.y ? "010000" : (ae == Release.z ? "001000" : (ae == Release.xy ? "110000" : (ae == Release.yz ? "011000" : (ae == Release.zx ? "101000" : "111000")))))));
        }
    }
}
