/*
 * Models a one-dimensional structural member between NodeA and NodeB, adding material, element
 * kind, end restraints, load height and reference, effective lengths and end offsets to
 * StructMember. StructMember1dAtts bundles these settings, and ApplyAtts copies them onto the
 * member in one step. In doing so it splits the mesh and fire parameters into the inherited fields
 * and stores the time object. The element kind comes from the StructElem type passed to ApplyAtts,
 * matched by enum name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace ZenviNia.Structure.Elements
{
    public class StructMember1d : StructMember, IStructBeam, IStructElement, IStructObj, ISerializable, IDisposable
    {
        public enum ELEM1DTYPE { BAR, BEAM, CABLE, LINK, SPACER, STRUT, TIE }
        public enum LOADREF {SHR_CENTRE, TOP_FLANGE, BOT_FLANGE }
        public enum MembMaterial { STEEL, CONCRETE, UNDEF }
        public class MemberEffectiveLength
        {
            public double mAboutY = 1;
            public double mAboutZ = 1;
            public double mLateralTorsion = 1;
            public MemberEffectiveLength(double aboutY, double aboutZ, double lateralTorsion)
            {
                mAboutY = aboutY; mAboutZ = aboutZ; mLateralTorsion = lateralTorsion;
            }
            /// <summary>
            /// Writes a USER tag followed by the three factors, each formatted with
            /// CurrentNumberFormat and ending in a tab, so the text ends with a trailing tab.
            /// </summary>
            public override string ToString()
            {
                return "USER\t" + mAboutY.ToString(valleBex.CurrentNumberFormat) + "\t" + mAboutZ.ToString(valleBex.CurrentNumberFormat) + "\t" + mLateralTorsion.ToString(valleBex.CurrentNumberFormat) + "\t";
            }
        }
        public class StructMember1dAtts
        {
            public StructMember.MemberType mType = MemberType.GENERIC_1D;
            public int mRestraintEnd1 = 0;
            public int mRestraintEnd2 = 0;
            public StructMemberEnd.Restraint mRestraint1 = StructMemberEnd.Restraint.Pinned;
            public StructMemberEnd.Restraint mRestraint2 = StructMemberEnd.Restraint.Pinned;

            /// <summary>
            /// Null by default, and ApplyAtts copies it as it is, null included, onto the member's
            /// EffectiveLength.
            /// </summary>
            public MemberEffectiveLength mEffectiveLength = null;
            public bool mAutoOffsetXEnd1 = false;
            public bool mAutoOffsetXEnd2 = false;
            public double mLoadHeight = 0;
            public LOADREF mLoadRef = LOADREF.SHR_CENTRE;
            /// <summary>
            /// These three objects start non-null, but the constructors replace them with the
            /// arguments as given. ApplyAtts reads their fields, so they must be non-null by then.
            /// </summary>
            public MemberMeshParams mMeshParams = new MemberMeshParams();
            public MemberFireParams mFireParams = new MemberFireParams();
            public MemberTimeExposureParams mTimeExposureParams = new MemberTimeExposureParams();
            public StructMember1dAtts() { }
            /// <summary>
            /// Both public constructors pass the shared settings to the private constructor and
            /// then set their own pair of end fields. The other pair keeps its default, either
            /// Pinned or 0.
            /// </summary>
            public StructMember1dAtts(StructMemberEnd.Restraint restraintEnd1, StructMemberEnd.Restraint restraintEnd2, MemberEffectiveLength effectiveLength, bool autoOffsetX1, bool autoOffsetX2, MemberType type,
                    double loadHeight, LOADREF loadRef, MemberMeshParams meshParams, MemberFireParams fireParams, MemberTimeExposureParams timeParams)
                : this(effectiveLength, autoOffsetX1, autoOffsetX2, type, loadHeight, loadRef, meshParams, fireParams, timeParams)
            {
                mRestraint1 = restraintEnd1; mRestraint2 = restraintEnd2;
            }
            [Obsolete("Superseded GSA10.1")]
            public StructMember1dAtts(int restraintEnd1, int restraintEnd2, MemberEffectiveLength effectiveLength, bool autoOffsetX1, bool autoOffsetX2, MemberType type,
                    double loadHeight, LOADREF loadRef, MemberMeshParams meshParams, MemberFireParams fireParams, MemberTimeExposureParams timeParams)
                : this(effectiveLength, autoOffsetX1, autoOffsetX2, type, loadHeight, loadRef, meshParams, fireParams, timeParams)
            {
                mRestraintEnd1 = restraintEnd1; mRestraintEnd2 = restraintEnd2;
            }
            /// <summary>
            /// Stores the nine shared settings in one place; its parameters follow the public
            /// constructors' order without the two end values.
            /// </summary>
            private StructMember1dAtts(MemberEffectiveLength a, bool b, bool c, MemberType d, double e, LOADREF f, MemberMeshParams g, MemberFireParams h, MemberTimeExposureParams i)
            {
                mType = d; mEffectiveLength = a; mAutoOffsetXEnd1 = b; mAutoOffsetXEnd2 = c; mLoadHeight = e; mLoadRef = f; mMeshParams = g; mFireParams = h; mTimeExposureParams = i;
            }
        }

        internal MembMaterial Material = MembMaterial.UNDEF;
        internal ELEM1DTYPE ElementType3 = ELEM1DTYPE.BAR;
        internal int Scale2 = 1;
        internal int Factor = 1;
        internal int Offset = 0;
        /// <summary>
        /// The member defaults to Free at both ends, while StructMember1dAtts defaults to Pinned.
        /// </summary>
        internal StructMemberEnd.Restraint Restraint1 = StructMemberEnd.Restraint.Free;
        internal StructMemberEnd.Restraint Restraint2 = StructMemberEnd.Restraint.Free;
        internal int RestraintEnd1 = 0;
        internal int RestraintEnd2 = 0;

        internal double LoadHeight = 0;
        internal LOADREF LoadRef = LOADREF.SHR_CENTRE;
        internal MemberEffectiveLength EffectiveLength = null;
        bool mFlag=true;
        /// <summary>
        /// The automatic X offsets default to true on the member but to false in
        /// StructMember1dAtts.
        /// </summary>
        internal bool AutoOffsetXEnd1 = true;
        internal bool AutoOffsetXEnd2 = true;

        internal double OffsetYEnd1 = 0;
        internal double OffsetZEnd1 = 0;
        internal double OffsetYEnd2 = 0;
        internal double OffsetZEnd2 = 0;

        public StructMember1d() : base() { }
        internal StructMember1d(int a) : base(a) { }
        /// <summary>
        /// Passes the id to the base, then sets the property id, the member type and the two end
        /// nodes.
        /// </summary>
        internal StructMember1d(int a, MemberType b, int c, int d, int e)
            : base(a)
        {
            propId = c; ElementType2 = b; NodeA = d; NodeB = e;
        }
        internal static StructMember1d Parse(string str, StructureAnalysisModel model)
        {
            return FromFields2(StructObj.getFields(str));
        }
        internal static StructMember1d FromFields2(List<string> a)
        {
            if (a == null)
                return null;
            int id = 0;
            string test = TextParser.ExtractSuffixNumber(a[0], ref id);
            if (string.Compare(test, "MEMB", true) != 0)
                return null;
            return null;
        }
        internal void ApplyAtts(StructMember1dAtts a,StructElem.ELEMTYPE b)
        {
            // Copies both the Restraint pair and the integer RestraintEnd pair, so attributes made
            // with either public constructor carry their end values across.
            RestraintEnd2 = a.mRestraintEnd2; RestraintEnd1 = a.mRestraintEnd1; EffectiveLength = a.mEffectiveLength; AutoOffsetXEnd1 = a.mAutoOffsetXEnd1; AutoOffsetXEnd2 = a.mAutoOffsetXEnd2; Restraint2 = a.mRestraint2; 
            Restraint1 = a.mRestraint1;  LoadHeight = a.mLoadHeight; LoadRef = a.mLoadRef; LimitingTemperature = a.mFireParams.mLimitingTemperature; FireResistance = a.mFireParams.mFireResistance; MeshSize = a.mMeshParams.mTargetMeshSize; IsIntersector = a.mMeshParams.mIsIntersector;
            ExposureScope = a.mTimeExposureParams.mExposure; TimeExposure = a.mTimeExposureParams; ElementType2 = a.mType;
            // Converts by name. An ELEMTYPE whose text matches an ELEM1DTYPE name, such as BEAM,
            // is parsed into that value. If no name matches, TryParse fails and sets ElementType3
            // to its default, BAR.
            Enum.TryParse(b.ToString(), out ElementType3);
        }
    }
}
