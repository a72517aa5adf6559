/*
 * Models a two-dimensional structural member whose outline is stored as lists of node ids.
 * Topology2dMember holds an outer perimeter plus optional voids, lines and points, and writes them
 * out as one space-separated string. StructMember2dAtts carries the element kind, offsets,
 * analysis type and the mesh, fire and time parameters; ApplyAtts copies these onto the member,
 * mapping the kind through convert. Two static helpers read the outer and inner loops of a Rhino
 * Brep as joined curves.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Xml.Serialization;
using Rhino.Geometry;


namespace ZenviNia.Structure.Elements
{
    public class StructMember2d : StructMember
    {
        public class NodeList : List<StructNode>
        {
            internal string IdText = "";
            public NodeList(IEnumerable<StructNode> list)
            {
                AddRange(list);
                // IdText is built once from the list passed in, so nodes added to the list later
                // do not change what ToString returns.
                IdText = string.Join(" ", list.Select(x => x.ID));
            }
            public override string ToString()
            {
                return IdText;
            }
        }
        public class Topology2dMember

        {
            private List<int> mPerimeterIds = new List<int>();
            private List<List<int>> mVoidIds = new List<List<int>>();
            private List<List<int>> mLineIds = new List<List<int>>();
            private List<int> mPointIds = new List<int>();
            public Topology2dMember(List<StructNode> perimeter, List<NodeList> voids, List<NodeList> lines, List<StructNode> points)

            {
                // The perimeter is converted directly, so it must not be null. Null voids, lines
                // or points just leave their lists empty, and only node ids are kept, not the
                // nodes themselves.
                mPerimeterIds = perimeter.ConvertAll(x => x.ID);
                if (voids != null)
                {
                    foreach (List<StructNode> v in voids)
                        mVoidIds.Add(v.ConvertAll(x => x.ID));
                }
                if (lines != null)
                {
                    foreach (List<StructNode> li in lines)
                        mLineIds.Add(li.ConvertAll(x => x.ID));
                }
                if (points != null)
                    mPointIds = points.ConvertAll(x => x.ID);
            }
            public override string ToString()
            {
                // Example: perimeter 1 2 3 4, one void 5 6 and points 7 8 give "1 2 3 4 VOID 5 6
                // VOIDEND POINT 7 8 VOIDEND". Each line group is also closed with VOIDEND, and the
                // POINT group is written only when there are points.
                string str = string.Join(" ", mPerimeterIds);
                foreach (List<int> v in mVoidIds)
                    str += " VOID " + string.Join(" ", v) + " VOIDEND";
                foreach (List<int> li in mLineIds)
                    str += " LINE " + string.Join(" ", li) + " VOIDEND";
                if (mPointIds.Count > 0)
                    str += " POINT " + string.Join(" ", mPointIds) + " VOIDEND";
                return str;
            }

            /// <summary>
            /// Takes the 3D curves of every outer loop, joins them and returns the first joined
            /// curve. With no outer loop the joined array is empty, and indexing it throws.
            /// </summary>
            public static Rhino.Geometry.Curve GetPerimeterCurve(Rhino.Geometry.Brep brep)
            {
                List<Rhino.Geometry.Curve> perim = new List<Rhino.Geometry.Curve>();
                foreach (BrepLoop bloop in brep.Loops)
                {
                    if (bloop.LoopType == BrepLoopType.Outer)
                        perim.Add(bloop.To3dCurve());
                }
                return Rhino.Geometry.Curve.JoinCurves(perim)[0];
            }
            /// <summary>
            /// Walks the inner loops in the same way. Joining can merge loops that touch, and a
            /// Brep without inner loops gives an empty list.
            /// </summary>
            public static List<Rhino.Geometry.Curve> GetVoidCurves(Rhino.Geometry.Brep brep)
            {
                List<Rhino.Geometry.Curve> voids = new List<Rhino.Geometry.Curve>();
                foreach (BrepLoop bloop in brep.Loops)
                {
                    if (bloop.LoopType == BrepLoopType.Inner)
                        voids.Add(bloop.To3dCurve());
                }
                return Rhino.Geometry.Curve.JoinCurves(voids).ToList();
            }
        }

        public enum ELEM2DTYPE { SLAB, WALL, GENERIC_2D, VOID_CUTTER_2D }
        public enum ANALYSISTYPE { LINEAR, PARABOLIC, RIGID}

        public class StructMember2dAtts : StructObj.StructAtts
        {
            public ELEM2DTYPE mType = ELEM2DTYPE.GENERIC_2D;
            public bool mOffAutoInternal = true;
            public double mOffZ = 0;
            public ANALYSISTYPE mAnalysisType2d = ANALYSISTYPE.LINEAR;
            public MemberMeshParams mMeshParams = new MemberMeshParams();
            public MemberFireParams mFireParams = new MemberFireParams();
            public MemberTimeExposureParams mTimeExposureParams = new MemberTimeExposureParams();
            public StructMember2dAtts()
                : base()
            {
            }
            /// <summary>
            /// Copy constructor: the name is passed as empty, and the mesh, fire and time objects
            /// are shared with the source rather than copied.
            /// </summary>
            public StructMember2dAtts(StructMember2d.StructMember2dAtts atts)
                : base(atts.mLowID, "", atts.mGroup, atts.Colour, atts.mDummy)
            {
                mType = atts.mType; mOffAutoInternal = atts.mOffAutoInternal; mOffZ = atts.mOffZ; mAnalysisType2d = atts.mAnalysisType2d; mMeshParams = atts.mMeshParams;
                mFireParams = atts.mFireParams; mTimeExposureParams = atts.mTimeExposureParams;
            }
            public StructMember2dAtts(int lowID, string name, int group, Color col, bool dummy, double offset, bool autoInternalOffset, ELEM2DTYPE memberType, ANALYSISTYPE analysisType, 
                        MemberMeshParams meshParams, MemberFireParams fireParams, MemberTimeExposureParams timeParams)
                : base(lowID, name, group, col, dummy)
            {
                mType = memberType; mOffAutoInternal = autoInternalOffset; mOffZ = offset; mAnalysisType2d = analysisType; mMeshParams = meshParams;
                mFireParams = fireParams; mTimeExposureParams = timeParams;
            }
        }
        internal ANALYSISTYPE AnalysisType = ANALYSISTYPE.LINEAR;
        internal Topology2dMember Topology = null;
        internal bool OffsetAutoInternal = true;
        internal double OffsetZ = 0;

        public StructMember2d() : base() { }
        /// <summary>
        /// Passes the id to the base and sets the property id and the topology; all other settings
        /// keep their defaults until ApplyAtts runs.
        /// </summary>
        internal StructMember2d(int a, int b, Topology2dMember c) : base(a) { propId = b; Topology = c; }
        internal void ApplyAtts(StructMember2dAtts a)
        {
            // Only the label depends on the name check, so an empty Name keeps the existing label.
            // Group, colour, dummy flag and the later fields are always assigned.
            if(!string.IsNullOrEmpty(a.Name))
                label = a.Name; group = a.mGroup; colour = a.Colour; dummyFlag = a.mDummy;
            OffsetZ = a.mOffZ; OffsetAutoInternal = a.mOffAutoInternal; LimitingTemperature = a.mFireParams.mLimitingTemperature; FireResistance = a.mFireParams.mFireResistance; MeshSize = a.mMeshParams.mTargetMeshSize; IsIntersector = a.mMeshParams.mIsIntersector;
            // The time object is stored by reference, and convert turns the 2D kind into the
            // shared member type; for example, VOID_CUTTER_2D becomes MemberType.VOID_CUTTER_2D.
            ExposureScope = a.mTimeExposureParams.mExposure; TimeExposure = a.mTimeExposureParams; ElementType2 = convert(a.mType); AnalysisType = a.mAnalysisType2d;
        }
    }
}
