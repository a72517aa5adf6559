/*
 * Models one structural element of an analysis model (a two-node line member, an area or a volume)
 * and works out its geometry from node ids, explicit end points or a stored axis curve.
 * GeometryCurve is the core path: it picks a source for the axis and adds the per-end offsets in
 * axes, and OrientationPlane, ComputeRotationAngle, GetScaledTransform and the Curve property all
 * build on it. Elements come from delimited text through Parse and initFromFields, or from
 * attribute holders through applyAttributes and ApplyTo. mOffsetVector and RotationStore are
 * shared state that feed CreatePlane, so ComputeRotationAngle sets and clears them in a fixed
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Rhino;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.Collections;
using Rhino.DocObjects;
using System.Security.Principal;
using ZenviNia.Geometry;
using ZenviNia.Ifc;

namespace ZenviNia.Structure.Elements
{
    /// <summary>
    /// Node ids, property id, axes (end offsets), releases, label and similar members come from
    /// StructElementBase; this class adds the element type, the orientation settings and the
    /// geometry logic.
    /// </summary>
    [Serializable]
    public class StructElem : StructElementBase, IStructElement
    {
        #region Fields
        /// <summary>
        /// Starts as a zero translation and is carried over by the copy constructor.
        /// </summary>
        protected Transform mSectTransform = Transform.Translation(0, 0, 0);
        #endregion
        /// <summary>
        /// Attribute set for a line element: one release and one offset for each of ends A and B,
        /// handed to applyAttributes.
        /// </summary>
        public new class StructCurveElemAtts : StructObj.StructAtts
        {
            internal StructElementRelease ReleaseA = new StructElementRelease(), ReleaseB = new StructElementRelease();
            internal Vector3d OffsetA = Vector3d.Zero, OffsetB = Vector3d.Zero;
            public bool GlobalOffset { get; set; } = true;
            public int mLowNodeID = 1;
            internal double CoincidenceTolerance = 0;
            /// <summary>
            /// Copy constructor that takes every curve-specific field from atts after the base
            /// copies the shared ones.
            /// </summary>
            public StructCurveElemAtts(StructElem.StructCurveElemAtts atts) : base(atts)
            {
                ReleaseA = atts.ReleaseA;
                ReleaseB = atts.ReleaseB;
                OffsetA = atts.OffsetA;
                OffsetB = atts.OffsetB;
                GlobalOffset = atts.GlobalOffset;
                mLowNodeID = atts.mLowNodeID;
                CoincidenceTolerance = atts.CoincidenceTolerance;
            }
            public StructCurveElemAtts() : base() { }
            public StructCurveElemAtts(int lowID, string name, System.Drawing.Color col, bool dummy, int lowNodeID, StructElementRelease rA, StructElementRelease rB, Vector3d offA, Vector3d offB, double coincTol)
                : base(lowID, name, 0, col, dummy)
            {
                mLowNodeID = lowNodeID;
                ReleaseA = rA;
                ReleaseB = rB;
                OffsetA = offA;
                OffsetB = offB;
                CoincidenceTolerance = coincTol;
            }
        }
        /// <summary>
        /// Attribute set for finite (area or volume) elements, with one release and one offset per
        /// segment instead of fixed A and B ends.
        /// </summary>
        public new class StructFiniteElemAtts : StructObj.StructAtts
        {
            internal StructElementRelease[] Releases = null;
            internal Vector3d[] Offsets = null;
            public int mLowNodeID = 1;
            public double mCoincTol = 0, mAngle = 0;
            internal bool Quadratic = false;
            public StructFiniteElemAtts() : base() { }
            public StructFiniteElemAtts(int lowID, string name, int group, System.Drawing.Color col, bool dummy, int lowNodeID, StructElementRelease[] releases, Vector3d[] offsets
                , double coincTol, double angle) : base(lowID, name, group, col, dummy)
            {
                mLowNodeID = lowNodeID;
                Releases = releases;
                Offsets = offsets;
                mCoincTol = coincTol;
                mAngle = angle;
            }
            public StructFiniteElemAtts(int lowID, string name, int group, System.Drawing.Color col, bool dummy, int lowNodeID, StructElementRelease[] releases, Vector3d[] offsets
                , double coincTol, double angle, bool quadraticElems) : base(lowID, name, group, col, dummy)
            {
                mLowNodeID = lowNodeID;
                Releases = releases;
                Offsets = offsets;
                mCoincTol = coincTol;
                mAngle = angle;
                Quadratic = quadraticElems;
            }

            /// <summary>
            /// Rebuilds elem.axes with exactly elem.SegmentCount entries and pads missing offsets
            /// with zero; for example, SegmentCount 3 with two offsets gives {Offsets[0],
            /// Offsets[1], Zero}. The Releases array is assigned as is, and a null Offsets or
            /// Releases leaves the element's current value.
            /// </summary>
            internal void ApplyTo(StructElem elem)
            {
                if (Offsets != null)
                {
                    elem.axes = new Vector3d[elem.SegmentCount];
                    for (int i = 0; i < elem.SegmentCount; i++)
                        elem.axes[i] = (i < Offsets.Length) ? Offsets[i] : Vector3d.Zero;
                }
                if (Releases != null)
                    elem.releases = Releases;
                elem.colour = Colour;
                elem.label = Name;
            }
        }
        #region Constructor
        public StructElem(int id) : base(id) { }
        /// <summary>
        /// The cast throws if elem is not a StructElementBase. Only NodeA and NodeB are taken, so
        /// the copy is always a two-node element.
        /// </summary>
        public StructElem(IStructElement elem) : base((StructElementBase)elem)
        {
            nodeIds = new int[2];
            nodeIds[0] = elem.NodeA;
            nodeIds[1] = elem.NodeB;
            propId = elem.PropID;
        }
        #endregion
        #region Properties
        public Mesh Face { get { return null; } }

        /// <summary>
        /// Coordinates are converted at this boundary: the getter returns a fresh curve moved into
        /// CAD space by mXformToCAD, and the setter stores a duplicate moved back by mXformFromCAD,
        /// so the caller's curve is never changed.
        /// </summary>
        public Curve Curve
        {
            get
            {
                Curve c = GeometryCurve;
                if (c == null)
                    return null;
                // GeometryCurve hands out a duplicate or a new curve, so this transform does not
                // touch mAxisCurve.
                c.Transform(SolviFen.SolviFen.mXformToCAD);
                return c;
            }
            set
            {
                mAxisCurve = (value == null ? null : value.DuplicateCurve());
                if (mAxisCurve != null)
                    mAxisCurve.Transform(SolviFen.SolviFen.mXformFromCAD);
            }
        }
        public Mesh MeshRep
        {
            // CreateMesh returns null at this level, so this is null unless a derived type builds
            // a mesh.
            get { Mesh m = CreateMesh(); if (m != null) m.Scale(SolviFen.SolviFen.mScaleToCAD); return m; }
        }
        /// <summary>
        /// When set, this model-space curve takes priority over end points and nodes in
        /// GeometryCurve and GetAxisLine.
        /// </summary>
        public Curve mAxisCurve { get; set; }

        internal bool IsCurve()
        {
            return ElementType == StructElem.ELEMTYPE.CURVE ? true : false;
        }
        internal bool isCurveElement() { return IsCurve(); }

        internal bool IsArea()
        {
            return ElementType == StructElem.ELEMTYPE.AREA ? true : false;
        }

        internal bool IsVolume()
        {
            return ElementType == StructElem.ELEMTYPE.VOLUME ? true : false;
        }
        public StructElem.ELEMTYPE Type
        {
            get { return ElementType; }
        }
        /// <summary>
        /// Setting this changes the third point that OrientationPlane passes to CreatePlane.
        /// </summary>
        internal Vector3d OffsetVector
        {
            get { return mOffsetVector; }
            set { mOffsetVector = value; }
        }

        #endregion
        #region Methods
        /// <summary>
        /// Copy constructor; the axis curve is duplicated so the two elements never share one curve
        /// object.
        /// </summary>
        internal StructElem(StructElem a) : base(a)
        {
            ElementType = a.ElementType;
            CardinalPoint = a.CardinalPoint;
            StartPoint = a.StartPoint;
            EndPoint = a.EndPoint;
            if (a.mAxisCurve != null)
                mAxisCurve = a.mAxisCurve.DuplicateCurve();
            Flags = a.Flags;
            mOrientionAxisWhenVertical = a.mOrientionAxisWhenVertical;
            mOrientationAxisWhenNonVertical = a.mOrientationAxisWhenNonVertical;
            mDefaultDirectionWhenVertical = a.mDefaultDirectionWhenVertical;
            mVerticalDirection = a.mVerticalDirection;
            mOffsetVector = a.mOffsetVector;
            Parameter = a.Parameter;
            mOffset = a.mOffset;
            SegmentCount = a.SegmentCount;
            mSectTransform = a.mSectTransform;
            Parameter = a.Parameter;
            mNorm = a.mNorm;
            mPos = a.mPos;
        }
        public StructElem() { }
        internal StructElem(int a, int b, int c, int d) : this(a, b, new int[] { c, d }) { }
        /// <summary>
        /// The element type follows the node count: exactly two ids make a CURVE and any other
        /// count makes an AREA.
        /// </summary>
        internal StructElem(int a, int b, int[] c) : base(a)
        {
            propId = b;
            nodeIds = c;
            ElementType = (c.Length == 2) ? ELEMTYPE.CURVE : ELEMTYPE.AREA;
        }
        /// <summary>
        /// Builds a line element with property id 1 and placeholder node ids -1 and -2.
        /// </summary>
        internal static StructElem createBeam(int id) { return new StructElem(id, 1, -1, -2); }
        internal static StructElem cwr(int id) { return createBeam(id); }
        /// <summary>
        /// Property id of the wire-frame members (the same default section as MemberType.Beam).
        /// </summary>
        internal static class eLineDist { internal const int Chord = global::MemberType.Beam; }

        /// <summary>
        /// Reads nodeIds[0] and nodeIds[1], so it needs at least two node ids.
        /// </summary>
        public override string ToString() { return "line=" + objectId.ToString() + ": " + nodeIds[0].ToString() + " to " + nodeIds[1].ToString(); }
        #region Static
        /// <summary>
        /// Returns null unless str starts with the element prefix; otherwise splits on the field
        /// delimiter and fills a new element through initFromFields.
        /// </summary>
        internal static StructElem Parse(string str, StructureAnalysisModel sm)
        {
            if (!str.StartsWith(ConstNames.Elem))
                return null;
            List<string> l = str.Split(ConstNames.cFieldDelim.ToCharArray()).ToList();
            StructElem e = new StructElem();
            e.initFromFields(l);
            return e;
        }
        #endregion
        /// <summary>
        /// Reads a fixed layout: [1] id, [2] optional GUID, [3] label, [4] comment and [5] dummy
        /// flag as 0 or 1, then three count-prefixed lists (node ids; then, after property id,
        /// group, flags, orientation and rotation, offset vectors and releases), then the cardinal
        /// point name. For example, "...,2,10,11,..." from index 6 gives nodeIds {10, 11}. A count
        /// of zero leaves that array at its current value.
        /// </summary>
        protected override void initFromFields(List<string> fields)
        {
            int count = 6;
            objectId = int.Parse(fields[1]);
            if (!string.IsNullOrEmpty(fields[2]))
            {
                // A GUID that does not parse is dropped and the Guid keeps its current value.
                try
                { Guid = new System.Guid(fields[2]); }
                catch (Exception) { }
            }
            label = fields[3];
            comment = fields[4];
            dummyFlag = Convert.ToBoolean(int.Parse(fields[5]));
            // Same counter reused for the three count-prefixed lists.
            int nodeCount = int.Parse(fields[count++]);
            if (nodeCount > 0)
            {
                nodeIds = new int[nodeCount];
                for (int i = 0; i < nodeCount; i++)
                    nodeIds[i] = int.Parse(fields[count++]);
            }
            propId = int.Parse(fields[count++]);
            group = int.Parse(fields[count++]);
            Flags = int.Parse(fields[count++]);
            orientation = int.Parse(fields[count++]);
            RotationStore = double.Parse(fields[count++]);
            nodeCount = int.Parse(fields[count++]);
            if (nodeCount > 0)
            {
                axes = new Vector3d[nodeCount];
                for (int i = 0; i < nodeCount; i++)
                    axes[i] = BasicOpenNurbs.VecFromString(fields[count++]);
            }
            nodeCount = int.Parse(fields[count++]);
            if (nodeCount > 0)
            {
                releases = new StructElementRelease[nodeCount];
                for (int i = 0; i < nodeCount; i++)
                {
                    releases[i] = new StructElementRelease();
                    // Each release is a code in which an 'R' at positions 0 to 5 releases x, y, z,
                    // xx, yy and zz in turn; any other character leaves that component fixed. The
                    // code needs at least six characters.
                    string rel = fields[count++];
                    if (rel[0] == 'R')
                        releases[i].x = true;
                    if (rel[1] == 'R')
                        releases[i].y = true;
                    if (rel[2] == 'R')
                        releases[i].z = true;
                    if (rel[3] == 'R')
                        releases[i].xx = true;
                    if (rel[4] == 'R')
                        releases[i].yy = true;
                    if (rel[5] == 'R')
                        releases[i].zz = true;
                }
            }
            // Enum.Parse throws if the last field is not an IfcCardinalPointReference name.
            CardinalPoint = (IfcCardinalPointReference)Enum.Parse(typeof(IfcCardinalPointReference), fields[count++]);
        }
        internal virtual bool IsCompound { get { return false; } }

        /// <summary>
        /// Linear scan of nodeIds; needs nodeIds to be set.
        /// </summary>
        internal bool ContainsNode(int id)
        {
            for (int i = 0; i < nodeIds.Length; i++)
                if (nodeIds[i] == id)
                    return true;
            return false;
        }
        internal virtual string[] GetFieldNames() { return null; }
        internal List<int> getConnectedNodes(int id) { return GetNeighbourNodes(id); }
        /// <summary>
        /// Returns the previous and next node around the element's outline, or the other end for a
        /// line element. Volumes and ids not on the element give null.
        /// </summary>
        internal List<int> GetNeighbourNodes(int id)
        {
            if (IsVolume())
                return null;
            if (IsArea())
            {
                if (nodeIds != null)
                {
                    // A three-node area or a four-node area whose last two ids match is treated as
                    // a triangle, so node 3 is never returned for it.
                    if (nodeIds.GetUpperBound(0) == 2 || nodeIds[2] == nodeIds[3])
                    {
                        if (nodeIds[0] == id)
                            return new List<int>(new int[] { nodeIds[2], nodeIds[1] });
                        if (nodeIds[1] == id)
                            return new List<int>(new int[] { nodeIds[0], nodeIds[2] });
                        if (nodeIds[2] == id)
                            return new List<int>(new int[] { nodeIds[1], nodeIds[0] });
                        return null;
                    }
                    // Quadrilateral: for node 0 of {a,b,c,d} the result is {d, b}, that is the
                    // previous node, then the next one.
                    if (nodeIds[0] == id)
                        return new List<int>(new int[] { nodeIds[3], nodeIds[1] });
                    if (nodeIds[1] == id)
                        return new List<int>(new int[] { nodeIds[0], nodeIds[2] });
                    if (nodeIds[2] == id)
                        return new List<int>(new int[] { nodeIds[1], nodeIds[3] });
                    if (nodeIds[3] == id)
                        return new List<int>(new int[] { nodeIds[2], nodeIds[0] });
                    return null;
                }
            }
            else
            {
                if (nodeIds != null)
                {
                    if (nodeIds[0] == id)
                        return new List<int>(new int[] { nodeIds[1] });
                    if (nodeIds[1] == id)
                        return new List<int>(new int[] { nodeIds[0] });
                }
            }
            return null;
        }

        /// <summary>
        /// Grows axes to at least Pos + 1 entries, keeping earlier offsets, then writes Offset at
        /// Pos; the return value is false in every case.
        /// </summary>
        public bool addOffsets(Vector3d Offset, int Pos)
        {
            if (axes == null)
                axes = new Vector3d[Pos + 1];
            else if (axes.GetUpperBound(0) < Pos)
            {
                Vector3d[] offsets = new Vector3d[Pos + 1];
                axes.CopyTo(offsets, 0);
                axes = offsets;
            }
            axes[Pos] = Offset;
            return false;
        }

        /// <summary>
        /// Reverses the node order while keeping node 0 in place: two nodes swap, three nodes swap
        /// 1 and 2, and more nodes reverse 1..max. For {0,1,2,3}, max is 3 and mid is 1, giving
        /// {0,3,2,1}. Volumes with more than three nodes are left unchanged and give false.
        /// </summary>
        public bool flipElem()
        {
            int max = nodeIds.GetUpperBound(0);
            if (max == 1)
            {
                int a = nodeIds[0];
                nodeIds[0] = nodeIds[1];
                nodeIds[1] = a;
                return true;
            }
            if (max == 2)
            {
                int a = nodeIds[1];
                nodeIds[1] = nodeIds[2];
                nodeIds[2] = a;
                return true;
            }
            if (IsVolume())
                return false;
            if (max > 2)
            {
                int mid = max / 2;
                for (int i = 0; i < mid; i++)
                {
                    int a = nodeIds[i + 1];
                    nodeIds[i + 1] = nodeIds[max - i];
                    nodeIds[max - i] = a;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sets the type to CURVE even when atts is null, then copies colour, group, dummy flag and
        /// a non-empty name.
        /// </summary>
        internal virtual void applyAttributes(StructCurveElemAtts atts)
        {
            ElementType = ELEMTYPE.CURVE;
            if (atts == null)
                return;

            colour = atts.Colour;
            group = atts.mGroup;
            if (!string.IsNullOrEmpty(atts.Name))
                label = atts.Name;
            dummyFlag = atts.mDummy;
            // Offsets shorter than 0.0005 on both ends are ignored. Otherwise they are added to
            // the existing axes, so calling this twice adds them twice.
            if (atts.OffsetA.Length > 0.0005 || atts.OffsetB.Length > 0.0005)
            {
                if (axes == null)
                    axes = new Vector3d[] { Vector3d.Zero, Vector3d.Zero };
                if (atts.OffsetA.IsValid)
                    axes[0] += atts.OffsetA;
                if (atts.OffsetB.IsValid)
                    axes[1] += atts.OffsetB;
            }
            // Releases are stored only if either end releases a component or has a non-NaN spring
            // value, so an element with all-fixed ends keeps releases as before.
            bool ok = false;
            StructElementRelease ra = atts.ReleaseA, rb = atts.ReleaseB;
            if (ra != null)
            {
                if (ra != null && (ra.x || ra.y || ra.z || ra.xx || ra.yy || ra.zz || !double.IsNaN(ra.Sx) || !double.IsNaN(ra.Sy) || !double.IsNaN(ra.Sz) || !double.IsNaN(ra.Sxx) || !double.IsNaN(ra.Syy) || !double.IsNaN(ra.Szz)))
                    ok = true;
            }
            if (!ok && rb != null)
            {
                if (rb != null && (rb.x || rb.y || rb.z || rb.xx || rb.yy || rb.zz || !double.IsNaN(rb.Sx) || !double.IsNaN(rb.Sy) || !double.IsNaN(rb.Sz) || !double.IsNaN(rb.Sxx) || !double.IsNaN(rb.Syy) || !double.IsNaN(rb.Szz)))
                    ok = true;
            }
            if (ok)
                releases = new StructElementRelease[] { (ra == null) ? new StructElementRelease() : ra, (rb == null) ? new StructElementRelease() : rb };
        }

        internal virtual string GetNamePrefix() { return ConstNames.Elem; }
        internal virtual string GetIfcTypeName() { return "Bullant.Elements.StructElem"; }
        /// <summary>
        /// Only the plane origin is scaled, not its axes. An invalid plane, such as Plane.Unset
        /// when there is no curve, gives the identity transform.
        /// </summary>
        internal Transform GetScaledTransform(double privatescaleTo)
        {
            Plane p = OrientationPlane();
            p.Origin = privatescaleTo * p.Origin;
            if (p.IsValid)
                return Transform.ChangeBasis(p, Plane.WorldXY);
            return Transform.Identity;
        }
        /// <summary>
        /// Clears orientation, RotationStore and the offset vector first, so p is the plane with no
        /// rotation or offset point. It then uses pt minus the curve start as the offset point to
        /// build p2, clears the offset again, and stores the radians-to-degrees angle plus offset.
        /// For example, 0.5 rad with offset 10 gives about 38.65. With no curve it returns 0 after
        /// the reset.
        /// </summary>
        internal double ComputeRotationAngle(Point3d pt, double offset)
        {
            orientation = 0;
            RotationStore = 0;
            mOffsetVector = Vector3d.Unset;
            Plane p = OrientationPlane();
            Curve c = GeometryCurve;
            if (c == null)
                return 0;
            Vector3d vec = pt - c.PointAtStart;
            OffsetVector = vec;
            Plane p2 = OrientationPlane();
            mOffsetVector = Vector3d.Unset;
            double angle = BasicOpenNurbs.calcAngleBetweenVectors(p2.XAxis, p.YAxis, p2.YAxis) * 180.0 / Math.PI;
            RotationAngle = 0;
            RotationStore = angle + (double.IsNaN(offset) ? 0 : offset);
            return RotationStore;
        }

        /// <summary>
        /// Builds a plane at parameter u from the curve point, that point plus the tangent, and pt.
        /// </summary>
        internal Plane CreatePlaneAtCurve(double u, Point3d pt, Curve axisCurve)
        {
            Vector3d tan = axisCurve.TangentAt(u);
            Point3d pt0 = axisCurve.PointAt(u);
            return CreatePlane(pt0, pt0 + tan, pt);
        }
        /// <summary>
        /// Passes the stored offset vector, rotation and vertical and non-vertical orientation
        /// settings to the shared plane builder, so results change whenever those fields change.
        /// </summary>
        internal Plane CreatePlane(Point3d pt0, Point3d pt1, Point3d pt2)
        {
            return PolylineGeometry.BuildPlaneFromPoints(pt0, pt1, pt2, mOffsetVector, RotationStore, mVerticalDirection, mDefaultDirectionWhenVertical, mOrientionAxisWhenVertical, mDefaultDirectionWhenNonVertical, mOrientationAxisWhenNonVertical, mParallelCosine);
        }

        /// <summary>
        /// Uses the curve start, the start plus the tangent at the domain minimum, and the start
        /// plus mOffsetVector when that is valid; otherwise the third point stays unset. No curve
        /// gives Plane.Unset.
        /// </summary>
        public virtual Plane OrientationPlane()
        {
            Point3d pt0 = Point3d.Unset, pt1 = Point3d.Unset, pt2 = Point3d.Unset;
            Curve c = GeometryCurve;
            if (c == null)
                return Plane.Unset;
            pt0 = c.PointAtStart;
            pt1 = pt0 + c.TangentAt(c.Domain.Min);
            if (mOffsetVector.IsValid)
                pt2 = pt0 + mOffsetVector;
            return CreatePlane(pt0, pt1, pt2);
        }

        /// <summary>
        /// Unlike GeometryCurve this never falls back to nodes: without mAxisCurve it needs both
        /// StartPoint and EndPoint. The stored axis curve is reduced to the chord between its ends,
        /// with no offsets applied.
        /// </summary>
        internal Line GetAxisLine()
        {
            if (mAxisCurve != null)
                return new Line(mAxisCurve.PointAtStart, mAxisCurve.PointAtEnd);
            if (IsArea() || IsVolume())
                return Line.Unset;
            Point3d pt0 = Point3d.Unset, pt1 = Point3d.Unset;
            if (StartPoint.IsValid)
            {
                pt0 = StartPoint;
                if (!EndPoint.IsValid)
                    return Line.Unset;
                pt1 = EndPoint;
            }
            else
                return Line.Unset;

            Point3d pt2 = pt0, pt3 = pt1;
            if (axes != null)
            {
                Vector3d v;
                // When isEnabled is true the offsets are global vectors. Otherwise they are read
                // as coordinates in the orientation plane; for example, (0, 0.2, 0) moves the end
                // 0.2 along the plane's Y axis.
                if (isEnabled)
                {
                    v = axes[0];
                    if (v != Vector3d.Unset)
                        pt2 = pt0 + v;
                    if (axes.GetUpperBound(0) > 0)
                    {
                        v = axes[1];
                        if (v != Vector3d.Unset)
                            pt3 = pt1 + v;
                    }
                }
                else
                {
                    Plane p = OrientationPlane();
                    Vector3d off = axes[0];

                    if (off != Vector3d.Unset)
                        pt2 = pt0 + off.X * p.XAxis + off.Y * p.YAxis + off.Z * p.ZAxis;
                    if (axes.GetUpperBound(0) > 0)
                    {
                        off = axes[1];
                        if (off != Vector3d.Unset)
                            pt3 = pt1 + off.X * p.XAxis + off.Y * p.YAxis + off.Z * p.ZAxis;
                    }
                }
            }
            return new Line(pt2, pt3);
        }

        internal virtual ZenviNia.Ifc.IfcCardinalPointReference CardinalPointReference { get { return CardinalPoint; } }
        internal virtual Mesh CreateMesh() { return null; }
        /// <summary>
        /// Looks up each node in the model database; if any node is missing the whole result is
        /// null, not a partial list.
        /// </summary>
        internal List<Point3d> GetNodePoints()
        {
            List<Point3d> pts = new List<Point3d>();
            for (int i = 0; i <= nodeIds.GetUpperBound(0); i++)
            {
                StructNode n = model.Database.mNodes[this.nodeIds[i]];
                if (n == null)
                    return null;
                pts.Add(n.Coordinates);
            }
            return pts;
        }
        /// <summary>
        /// Indexes beyond the last node give Point3d.Unset.
        /// </summary>
        internal Point3d GetNodePoint(int index)
        {
            if (index > nodeIds.GetUpperBound(0))
                return Point3d.Unset;
            return model.Database.mNodes[nodeIds[index]].Coordinates;
        }
        // Axis curve in model space, under its older name.
        internal Curve SweepAxis => GeometryCurve;
        /// <summary>
        /// Source order: a duplicate of mAxisCurve, then null for areas and volumes, then
        /// StartPoint and EndPoint when StartPoint is valid, then the coordinates of nodes 0 and 1.
        /// Offsets are added as global vectors: nodes at (0,0,0) and (5,0,0) with axes {(0,0,0.3),
        /// Unset} give a line from (0,0,0.3) to (5,0,0).
        /// </summary>
        internal virtual Curve GeometryCurve
        {
            get
            {
                if (mAxisCurve != null)
                    return mAxisCurve.DuplicateCurve();
                if (IsArea() || IsVolume())
                    return null;
                Point3d pt0 = Point3d.Unset, pt1 = Point3d.Unset;
                if (StartPoint.IsValid)
                {
                    pt0 = StartPoint;
                    if (EndPoint == Point3d.Unset)
                        return null;
                    pt1 = EndPoint;
                }
                else
                {
                    // Two equal node ids would give a zero-length line, so no curve is returned.
                    if (this.nodeIds[0] == nodeIds[1])
                        return null;
                    StructNode n0 = model.Database.mNodes[nodeIds[0]];
                    if (n0 == null)
                        return null;
                    pt0 = n0.Coordinates;
                    n0 = model.Database.mNodes[nodeIds[1]];
                    if (n0 == null)
                        return null;
                    pt1 = n0.Coordinates;
                }
                Point3d pt2 = pt0, pt3 = pt1;
                if (axes != null)
                {
                    Vector3d off0 = Vector3d.Unset, off1 = Vector3d.Unset;
                    off0 = axes[0];
                    if (axes.GetUpperBound(0) > 0)
                        off1 = axes[1];
                    if (off0 != Vector3d.Unset)
                    {
                        pt2 = pt0 + off0;
                    }
                    if (off1 != Vector3d.Unset)
                    {
                        pt3 = pt1 + off1;
                    }
                }
                LineCurve c = new LineCurve(new Line(pt2, pt3));
                return c;
            }
        }
        /// <summary>
        /// True only when the object attributes hold a non-empty user string under
        /// ModelState.BasePath.
        /// </summary>
        internal static bool HasGeometryTag(Rhino.DocObjects.ObjectAttributes atts)
        {
            string userStr = atts.GetUserString(ModelState.BasePath);
            if (userStr != null && userStr != "")
                return true;
            return false;
        }
        /// <summary>
        /// Reads an inclusive id range from parts 1 and 2 of the parent object's user string and
        /// returns every id in it except this element's own. For example, a range of 4 to 7 with
        /// objectId 5 gives {4, 6, 7}. No parent or fewer than three parts gives null; an empty
        /// string gives an empty list.
        /// </summary>
        internal List<int> GetSiblingIds(RhinoDoc doc)
        {
            List<int> list = new List<int>();
            RhinoObject o = doc.Objects.Find(parentGuid);
            if (o == null)
                return null;
            Rhino.DocObjects.ObjectAttributes atts = o.Attributes;
            string userStr = atts.GetUserString(ModelState.BasePath);
            if (userStr != null && userStr != "")
            {
                string[] sa = userStr.Split(ConstNames.cColonDelim.ToCharArray());
                if (sa.Length < 3)
                    return null;
                int min = int.Parse(sa[1]);
                int max = int.Parse(sa[2]);
                for (int i = min; i <= max; i++)
                {
                    if (i != objectId)
                        list.Add(i);
                }
            }
            return list;
        }
        /// <summary>
        /// Moves each side out by twice the box size on that axis, so an X range of 0..1 becomes
        /// -2..3, five times as wide. A box that is flat on one axis stays flat on it.
        /// </summary>
        internal BoundingBox GetInflatedBox(Brep brep)
        {
            BoundingBox bbox = brep.GetBoundingBox(false);
            Vector3d delta = new Vector3d((bbox.Max.X - bbox.Min.X) * 2, (bbox.Max.Y - bbox.Min.Y) * 2, (bbox.Max.Z - bbox.Min.Z) * 2);
            bbox = new BoundingBox(bbox.Min - delta, bbox.Max + delta);
            return bbox;
        }

        #region Override

        /// <summary>
        /// An empty label falls back to prefix, colon and id, for example "P:12" for prefix P and
        /// id 12.
        /// </summary>
        public override string genName()
        {
            return (string.IsNullOrEmpty(label)) ? GetNamePrefix() + ":" + objectId.ToString() : label;
        }

        internal bool RemoveHigher(RhinoDoc rhinoDoc)
        {
            return false;
        }
        /// <summary>
        /// RemoveHigher returns false and makes no changes here, so removeHigher does not change
        /// the outcome of the base delete.
        /// </summary>
        public override bool deleteObj(RhinoDoc rhinoDoc, bool removeHigher)
        {
            if (removeHigher)
                RemoveHigher(rhinoDoc);
            return base.deleteObj(rhinoDoc);
        }
        #endregion
        #endregion
        #region Fields
        protected static string mDefaultRelese = "FFFFFFFFFFFFFF";
        /// <summary>
        /// Decides which branches IsCurve, IsArea and IsVolume take, and so whether GeometryCurve
        /// uses end points and nodes.
        /// </summary>
        internal StructElem.ELEMTYPE ElementType = StructElem.ELEMTYPE.CURVE;
        internal int SegmentCount = 0;
        internal int Flags = 0;
        internal double Parameter = 0;
        internal IfcCardinalPointReference CardinalPoint = IfcCardinalPointReference.DEFAULT;
        protected double mOffset = 0;
        protected Vector3d mNorm = Vector3d.Unset;
        protected POS mPos = POS.CENT;
        protected OrientationAxis.AXIS mOrientionAxisWhenVertical = OrientationAxis.AXIS.Y;
        protected Vector3d mDefaultDirectionWhenNonVertical = Vector3d.ZAxis;
        protected Vector3d mVerticalDirection = Vector3d.ZAxis;
        protected Vector3d mDefaultDirectionWhenVertical = Vector3d.YAxis;
        protected OrientationAxis.AXIS mOrientationAxisWhenNonVertical = OrientationAxis.AXIS.Z;
        /// <summary>
        /// Unset means no offset point; ComputeRotationAngle sets it only for a moment, while it
        /// builds its second plane.
        /// </summary>
        private Vector3d mOffsetVector = Vector3d.Unset;
        /// <summary>
        /// StartPoint takes priority over the nodes in GeometryCurve when it is valid.
        /// </summary>
        internal Point3d StartPoint = Point3d.Unset, EndPoint = Point3d.Unset;
        /// <summary>
        /// Cosine limit passed to the plane builder through CreatePlane.
        /// </summary>
        private static double mParallelCosine = Math.Cos(0.01745329251994329488888889444444);
        #endregion
        /// <summary>
        /// Holds one axis direction parsed from text and writes it back as a unit-vector string.
        /// </summary>
        protected internal class OrientationAxis
        {
            internal OrientationAxis.AXIS mAxis = OrientationAxis.AXIS.NA;
            /// <summary>
            /// Comparison ignores case; any string other than the six listed leaves mAxis at NA.
            /// </summary>
            internal OrientationAxis(string str)
            {
                if (string.Compare("X", str, true) == 0)
                    mAxis = AXIS.X;
                if (string.Compare("Y", str, true) == 0)
                    mAxis = AXIS.Y;
                if (string.Compare("Z", str, true) == 0)
                    mAxis = AXIS.Z;
                if (string.Compare("-X", str, true) == 0)
                    mAxis = AXIS.NEGX;
                if (string.Compare("-Y", str, true) == 0)
                    mAxis = AXIS.NEGY;
                if (string.Compare("-Z", str, true) == 0)
                    mAxis = AXIS.NEGZ;
            }
            /// <summary>
            /// NA and other values fall through to the last return.
            /// </summary>
            public override string ToString()
            {
                if (mAxis == AXIS.X)
                    return "(1,0,0)";
                if (mAxis == AXIS.Y)
                    return "(0,1,0)";
                if (mAxis == AXIS.Z)
                    return "(0,0,1)";
                if (mAxis == AXIS.NEGX)
                    return "(-1,0,0)";
                if (mAxis == AXIS.NEGY)
                    return "(0,-1,0)";
                if (mAxis == AXIS.NEGZ)
                    return "(0,0,-1)";
                return "5";
            }
            public enum AXIS { X, Y, Z, NEGX, NEGY, NEGZ, NA }
        }
        /// <summary>
        /// Values and Extras start as null, so callers must create the lists before adding to them.
        /// </summary>
        internal class StringRecord
        {
            internal string Key;
            internal List<string> Values;
            internal List<string> Extras;
            internal StringRecord(string a) => Key = a;
        }
        /// <summary>
        /// Starts and Ends start as empty lists and are ready for use.
        /// </summary>
        internal class NumericRecord
        {
            internal int Index;
            internal List<double> Starts = new List<double>();
            internal List<double> Ends = new List<double>();
            internal NumericRecord(int a) => Index = a;
        }
        public enum ELEMTYPE
        {
            CURVE,
            AREA,
            VOLUME,
            MASS
        };
        protected enum POS { CENT, ABOV, BELO }
    }
}
