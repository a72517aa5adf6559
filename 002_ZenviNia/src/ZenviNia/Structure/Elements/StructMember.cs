/*
 * Base type for structural members, adding mesh, fire, exposure and group settings to StructElem;
 * StructMember1d and StructMember2d fill these from their attribute objects. Three nested
 * parameter classes bundle the mesh size and intersector flag, the fire resistance and limiting
 * temperature, and four stage times with an exposure scope. The subclasses copy the mesh and fire
 * values into the member's own fields but keep the time object itself. Enums list member types,
 * mesh options and exposure sides, and convert maps the 2D element kinds onto the shared member
 * types.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace ZenviNia.Structure.Elements
{
    public class StructMember : StructElem
    {
        public enum Exposure { ALL, THREE, TOP_BOT, SIDES, ONE, NONE }
        public enum MeshOption { MESH, SELF, NONE}
        public enum MemberType { BEAM, COLUMN, GENERIC_1D, SLAB, WALL, GENERIC_2D, VOID_CUTTER_1D, VOID_CUTTER_2D}
        /// <summary>
        /// Maps SLAB, WALL and VOID_CUTTER_2D to the member types of the same name. Any other
        /// value, GENERIC_2D included, falls through to GENERIC_2D.
        /// </summary>
        protected static MemberType convert(StructMember2d.ELEM2DTYPE type)
        {
            if (type == StructMember2d.ELEM2DTYPE.SLAB)
                return MemberType.SLAB;
            if (type == StructMember2d.ELEM2DTYPE.WALL)
                return MemberType.WALL;
            if (type == StructMember2d.ELEM2DTYPE.VOID_CUTTER_2D)
                return MemberType.VOID_CUTTER_2D;
            return MemberType.GENERIC_2D;
        }
        public class MemberMeshParams
        {
            /// <summary>
            /// The defaults (zero size, intersector true) match the member's own MeshSize and
            /// IsIntersector defaults.
            /// </summary>
            internal double mTargetMeshSize = 0;
            internal bool mIsIntersector = true;
            public MemberMeshParams() { }
            public MemberMeshParams(double targetMeshSize, bool isIntersector)
            {
                mTargetMeshSize = targetMeshSize; mIsIntersector = isIntersector;
            }
        }
        public class MemberFireParams
        {
            internal double mFireResistance = 0; internal double mLimitingTemperature=0;
            public MemberFireParams() { }
            public MemberFireParams(double fireResistance, double limitingTemperature)
            {
                mFireResistance = fireResistance; mLimitingTemperature = limitingTemperature;
            }
        }
        public class MemberTimeExposureParams
        {
            public int Creation = 0;
            public int DryingStart = 0;
            public int LoadingStart = 0;
            public int Destroyed = 0;
            public Exposure mExposure = Exposure.ALL;
            public MemberTimeExposureParams() { }
            public MemberTimeExposureParams(int creation, int dryingStart, int loadingStart, int destroyed, Exposure exposure)
            {
                Creation = creation; DryingStart = dryingStart; LoadingStart = loadingStart; Destroyed = destroyed; mExposure = exposure;
            }
            /// <summary>
            /// Returns fixed placeholder text and is static, so it needs no instance.
            /// </summary>
            public static string NullString()
            {
                return "NONE";
            }
            public override string ToString()
            {
                // Writes only the four stage times, tab-separated in CurrentNumberFormat; the
                // exposure value is not part of the text.
                return Creation.ToString(valleBex.CurrentNumberFormat) + "\t" + DryingStart.ToString(valleBex.CurrentNumberFormat) + "\t" + LoadingStart.ToString(valleBex.CurrentNumberFormat) + "\t" + Destroyed.ToString(valleBex.CurrentNumberFormat);
            }
        }
        public int Group { get { return mGroup; } set { mGroup = value; } }
        internal double MeshSize = 0;
        internal bool IsIntersector = true;
        internal MeshOption MeshMode = MeshOption.MESH;
        /// <summary>
        /// Defaults to GENERIC_1D; the ApplyAtts of both the 1D and the 2D member overwrite it from
        /// their attributes.
        /// </summary>
        internal MemberType ElementType2 = MemberType.GENERIC_1D;
        internal double FireResistance = 0;
        internal double LimitingTemperature = 0;
        /// <summary>
        /// Stays null until an ApplyAtts call stores the attributes' time-exposure object. Because
        /// it is a class, that object is then shared by reference with the attributes.
        /// </summary>
        internal MemberTimeExposureParams TimeExposure = null;
        internal Exposure ExposureScope = Exposure.ALL;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int mGroup=1;
        public StructMember() : base() { }
        internal StructMember(int a) : base(a) { }
        internal static StructMember Parse(string str, StructureAnalysisModel model)
        {
            return FromFields(StructObj.getFields(str));
        }
        internal static StructMember FromFields(List<string> a)
        {
            if (a == null)
                return null;
            string id = TextParser.TruncateAtMarker(a[0]);
            if(string.Compare(id,"MEMB2",true)!=0)
                return null;
            return null;
        }
        /// <summary>
        /// Puts the dimension first for the generic kinds and the 2D opening: GENERIC_2D gives
        /// "2D_GENERIC", VOID_CUTTER_2D gives "2D_OPENING" and GENERIC_1D gives "1D_GENERIC".
        /// VOID_CUTTER_1D and all other kinds keep their enum names.
        /// </summary>
        internal string ToDisplayName(MemberType a)
        {
            if (a == MemberType.GENERIC_2D)
                return "2D_GENERIC";
            if (a == MemberType.VOID_CUTTER_2D)
                return "2D_OPENING";
            if(a == MemberType.GENERIC_1D)
                return "1D_GENERIC";
            return a.ToString();
        }
    }
}
