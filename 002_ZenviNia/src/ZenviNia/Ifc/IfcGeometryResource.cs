// The project's own IFC geometry resources: points, directions, placements, curves, segments, point lists and face sets.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
    [Serializable]
    public class IfcCartesianPoint : IfcRepresentationItem
    {
        /// <summary>
        /// Parameterless construction gives a 3D origin; the 2D constructors give two coordinates
        /// and the Point3d constructor gives three.
        /// </summary>
        internal double[] mCoordinates = new double[] { 0, 0, 0 };
        internal IfcCartesianPoint() { }
        public IfcCartesianPoint(DatabaseIfc db, double x, double y) : base(db) { mCoordinates = new double[] { x, y }; }
        public IfcCartesianPoint(DatabaseIfc db, Point2d pt) : this(db, pt.X, pt.Y) { }
        public IfcCartesianPoint(DatabaseIfc db, Point3d pt) : base(db) { mCoordinates = new double[] { pt.X, pt.Y, pt.Z }; }
        /// <summary>
        /// A 2D point is placed at z = 0.
        /// </summary>
        public Point3d Location() { return new Point3d(mCoordinates[0], mCoordinates[1], mCoordinates.Length > 2 ? mCoordinates[2] : 0); }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",(" + string.Join(",", mCoordinates.Select(ParserSTEP.DoubleToString)) + ")"; }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            // Replaces the coordinates with however many numbers the field holds, so the file
            // decides whether the point is 2D or 3D.
            mCoordinates = ParserSTEP.ParseDoubleList(ParserSTEP.StripField(str, ref pos, length)).ToArray();
        }
        protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
        {
            base.setJSON(obj, host, options);
            obj["Coordinates"] = new JArray(mCoordinates);
        }
        internal override void parseJsonAttribute(JObject obj)
        {
            base.parseJsonAttribute(obj);
            JArray a = obj["Coordinates"] as JArray;
            // When "Coordinates" is missing, the current coordinates are kept.
            if (a != null)
                mCoordinates = a.Select(x => (double)x).ToArray();
        }
    }

    [Serializable]
    public class IfcDirection : IfcRepresentationItem
    {
        /// <summary>
        /// Defaults to the 2D x direction.
        /// </summary>
        internal double[] mDirectionRatios = new double[] { 1, 0 };
        internal IfcDirection() { }
        public IfcDirection(DatabaseIfc db, double x, double y) : base(db) { mDirectionRatios = new double[] { x, y }; }
        public Vector3d Vector()
        {
            // The ratios are scaled to unit length, so (3,4) gives (0.6, 0.8, 0); a missing third
            // ratio is taken as 0.
            Vector3d v = new Vector3d(mDirectionRatios[0], mDirectionRatios[1], mDirectionRatios.Length > 2 ? mDirectionRatios[2] : 0);
            v.Unitize();
            return v;
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",(" + string.Join(",", mDirectionRatios.Select(ParserSTEP.DoubleToString)) + ")"; }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mDirectionRatios = ParserSTEP.ParseDoubleList(ParserSTEP.StripField(str, ref pos, length)).ToArray();
        }
        protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
        {
            base.setJSON(obj, host, options);
            obj["DirectionRatios"] = new JArray(mDirectionRatios);
        }
        internal override void parseJsonAttribute(JObject obj)
        {
            base.parseJsonAttribute(obj);
            JArray a = obj["DirectionRatios"] as JArray;
            if (a != null)
                mDirectionRatios = a.Select(x => (double)x).ToArray();
        }
    }

    [Serializable]
    public class IfcVector : IfcRepresentationItem
    {
        /// <summary>
        /// Has only a parameterless constructor, and no attributes are read or written at this
        /// level.
        /// </summary>
        internal IfcVector() { }
    }

    [Serializable]
    public abstract class IfcPlacement : IfcRepresentationItem
    {
        /// <summary>
        /// Optional; Origin() falls back to the world origin when it is null.
        /// </summary>
        internal IfcCartesianPoint mLocation = null;
        public IfcCartesianPoint Location { get { return mLocation; } set { mLocation = value; } }
        protected IfcPlacement() { }
        /// <summary>
        /// The placement joins the database of its location point.
        /// </summary>
        protected IfcPlacement(IfcCartesianPoint location) : base(location.Database) { mLocation = location; }
        public abstract Plane Plane();
        protected Point3d Origin() { return mLocation == null ? Point3d.Origin : mLocation.Location(); }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + Ref(mLocation); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mLocation = Link<IfcCartesianPoint>(dict, ParserSTEP.StripLink(str, ref pos, length));
        }
        protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
        {
            base.setJSON(obj, host, options);
            if (mLocation != null)
                obj["Location"] = mLocation.getJson(this, options);
        }
        internal override void parseJsonAttribute(JObject obj)
        {
            base.parseJsonAttribute(obj);
            // A missing or unparsable "Location" keeps the current value.
            IfcCartesianPoint p = IfcSerializer.ParseJsonObject<IfcCartesianPoint>(obj["Location"] as JObject);
            if (p != null)
                mLocation = p;
        }
    }

    [Serializable]
    public class IfcAxis2Placement2D : IfcPlacement
    {
        internal IfcDirection mRefDirection = null;
        public IfcDirection RefDirection { get { return mRefDirection; } set { mRefDirection = value; } }
        internal IfcAxis2Placement2D() { }
        public IfcAxis2Placement2D(IfcCartesianPoint location) : base(location) { }
        /// <summary>
        /// The x axis comes from RefDirection (world X by default) and y = Z × x, which is x turned
        /// 90° anticlockwise: RefDirection (0,1) gives x (0,1,0) and y (-1,0,0).
        /// </summary>
        public override Plane Plane()
        {
            Vector3d x = mRefDirection == null ? Vector3d.XAxis : mRefDirection.Vector();
            return new Plane(Origin(), x, Vector3d.CrossProduct(Vector3d.ZAxis, x));
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + Ref(mRefDirection); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mRefDirection = Link<IfcDirection>(dict, ParserSTEP.StripLink(str, ref pos, length));
        }
        protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
        {
            base.setJSON(obj, host, options);
            if (mRefDirection != null)
                obj["RefDirection"] = mRefDirection.getJson(this, options);
        }
        internal override void parseJsonAttribute(JObject obj)
        {
            base.parseJsonAttribute(obj);
            // A missing "RefDirection" keeps the current value.
            mRefDirection = IfcSerializer.ParseJsonObject<IfcDirection>(obj["RefDirection"] as JObject) ?? mRefDirection;
        }
    }

    [Serializable]
    public class IfcAxis2Placement3D : IfcPlacement
    {
        internal IfcDirection mAxis = null, mRefDirection = null;
        internal IfcAxis2Placement3D() { }
        /// <summary>
        /// Z defaults to world Z and the reference direction to world X; y = z × x, and x is then
        /// rebuilt as y × z so it is square to z. Example: z (0,0,1) with reference (0.707,0,0.707)
        /// gives y (0,0.707,0) and x (0.707,0,0).
        /// </summary>
        public override Plane Plane()
        {
            Vector3d z = mAxis == null ? Vector3d.ZAxis : mAxis.Vector(), x = mRefDirection == null ? Vector3d.XAxis : mRefDirection.Vector();
            Vector3d y = Vector3d.CrossProduct(z, x);
            return new Plane(Origin(), Vector3d.CrossProduct(y, z), y);
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + Ref(mAxis) + "," + Ref(mRefDirection); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            // Axis is read before RefDirection, the order BuildStringSTEP writes them in.
            mAxis = Link<IfcDirection>(dict, ParserSTEP.StripLink(str, ref pos, length));
            mRefDirection = Link<IfcDirection>(dict, ParserSTEP.StripLink(str, ref pos, length));
        }
    }

    /// <summary>
    /// Maps (x, y) to LocalOrigin + Scale * (x * Axis1 + y * Axis2); a mirrored profile's derived operator maps x to -x.
    /// </summary>
    [Serializable]
    public class IfcCartesianTransformationOperator2D : IfcRepresentationItem
    {
        internal IfcDirection mAxis1 = null, mAxis2 = null;
        internal IfcCartesianPoint mLocalOrigin = null;
        /// <summary>
        /// NaN stands for no scale given; Transform then scales by 1.
        /// </summary>
        internal double mScale = double.NaN;
        internal bool mMirrorX = false;
        internal IfcCartesianTransformationOperator2D() { }
        /// <summary>
        /// The matrix product applies scale first, then the mirror, the rotation and the
        /// translation. With mMirrorX and no axes: a1 = -X, perp = -Y, a2 = +Y, so the mirror
        /// applies and the rotation is π; (1,2) goes to (1,-2) and then to (-1,2), which is x
        /// negated.
        /// </summary>
        public Rhino.Geometry.Transform Transform()
        {
            Vector3d a1 = mAxis1 == null ? (mMirrorX ? -Vector3d.XAxis : Vector3d.XAxis) : mAxis1.Vector();
            Vector3d perp = Vector3d.CrossProduct(Vector3d.ZAxis, a1);
            Vector3d a2 = mAxis2 == null ? (mMirrorX ? -perp : perp) : mAxis2.Vector();
            Point3d o = mLocalOrigin == null ? Point3d.Origin : mLocalOrigin.Location();
            Rhino.Geometry.Transform t = Rhino.Geometry.Transform.Translation(o - Point3d.Origin) * Rhino.Geometry.Transform.Rotation(Math.Atan2(a1.Y, a1.X), Vector3d.ZAxis, Point3d.Origin);
            // An Axis2 pointing against Z × Axis1 is a left-handed frame, produced by mirroring y
            // before the rotation.
            if (a2 * perp < 0)
                t = t * Rhino.Geometry.Transform.Mirror(Rhino.Geometry.Plane.WorldZX);
            return t * Rhino.Geometry.Transform.Scale(Point3d.Origin, double.IsNaN(mScale) ? 1 : mScale);
        }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            return base.BuildStringSTEP(release) + "," + Ref(mAxis1) + "," + Ref(mAxis2) + "," + Ref(mLocalOrigin) + "," + ParserSTEP.DoubleToString(mScale);
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mAxis1 = Link<IfcDirection>(dict, ParserSTEP.StripLink(str, ref pos, length));
            mAxis2 = Link<IfcDirection>(dict, ParserSTEP.StripLink(str, ref pos, length));
            mLocalOrigin = Link<IfcCartesianPoint>(dict, ParserSTEP.StripLink(str, ref pos, length));
            mScale = ParserSTEP.StripDouble(str, ref pos, length);
        }
    }

    [Serializable]
    public abstract class IfcCurve : IfcRepresentationItem
    {
        protected IfcCurve() { }
        protected IfcCurve(DatabaseIfc db) : base(db) { }
        protected IfcCurve(DatabaseIfc db, IfcCurve c, DuplicateOptions options) : base(db, c, options) { }
        /// <summary>
        /// Returns null at this level; curve kinds that do not override it yield no geometry.
        /// </summary>
        internal virtual Curve GenerateCurve(GeometryGenerateOptions options, IfcProduct.GeometryCache cache) { return null; }
        /// <summary>
        /// Frame at distance x along the curve: origin on the curve, x axis along its tangent, z up.
        /// </summary>
        internal Plane getPlane(double x, out Point3d pt, out Vector3d tangent, GeometryGenerateOptions options, IfcProduct.GeometryCache cache)
        {
            pt = Point3d.Unset;
            tangent = Vector3d.Unset;
            Curve c = cache == null ? null : cache.getCurve(this);
            if (c == null)
            {
                c = GenerateCurve(options, cache);
                if (c != null && cache != null)
                    cache.setCurve(this, c);
            }
            double t;
            if (c == null || !c.LengthParameter(x, out t))
                return Plane.Unset;
            pt = c.PointAt(t);
            tangent = c.TangentAt(t);
            // The y axis is Z × tangent, so a tangent (1,0,0) gives y (0,1,0) and a normal
            // pointing up.
            return new Plane(pt, tangent, Vector3d.CrossProduct(Vector3d.ZAxis, tangent));
        }
        /// <summary>
        /// The first product of the given kind whose shape models use this curve.
        /// </summary>
        internal T FindHost<T>() where T : IfcProduct
        {
            return Represents.SelectMany(x => x.OfProducts).OfType<T>().FirstOrDefault();
        }
    }
    [Serializable]
    public abstract class IfcBoundedCurve : IfcCurve
    {
        protected IfcBoundedCurve() { }
        protected IfcBoundedCurve(DatabaseIfc db) : base(db) { }
        protected IfcBoundedCurve(DatabaseIfc db, IfcBoundedCurve c, DuplicateOptions options) : base(db, c, options) { }
    }
    [Serializable]
    public class IfcLine : IfcCurve { internal IfcLine() { } }
    [Serializable]
    public class IfcCircle : IfcCurve { internal IfcCircle() { } }
    [Serializable]
    public class IfcClothoid : IfcCurve { internal IfcClothoid() { } }
    [Serializable]
    public class IfcTrimmedCurve : IfcBoundedCurve { internal IfcTrimmedCurve() { } }

    [Serializable]
    public class IfcPolyline : IfcBoundedCurve
    {
        internal List<IfcCartesianPoint> mPoints = new List<IfcCartesianPoint>();
        public List<IfcCartesianPoint> Points { get { return mPoints; } }
        internal IfcPolyline() { }
        /// <summary>
        /// The polyline joins the database of its first point.
        /// </summary>
        public IfcPolyline(List<IfcCartesianPoint> points) : base(points[0].Database) { mPoints.AddRange(points); }
        /// <summary>
        /// Each vertex becomes a new 2D point in the same database, so Z values are dropped.
        /// </summary>
        public IfcPolyline(DatabaseIfc db, Polyline polyline) : base(db) { mPoints.AddRange(polyline.Select(x => new IfcCartesianPoint(mDatabase, x.X, x.Y))); }
        internal override Curve GenerateCurve(GeometryGenerateOptions options, IfcProduct.GeometryCache cache)
        {
            // 2D points sit at z = 0 in the generated curve.
            return new PolylineCurve(new Polyline(mPoints.Select(x => x.Location())));
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + RefList(mPoints); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            // Links that do not resolve are dropped, so the list can be shorter than in the file.
            mPoints = ParserSTEP.StripListLink(str, ref pos, length).Select(x => Link<IfcCartesianPoint>(dict, x)).Where(x => x != null).ToList();
        }
    }

    [Serializable]
    public class IfcCompositeCurve : IfcBoundedCurve
    {
        private List<IfcSegment> mSegments = new List<IfcSegment>();
        internal bool mSelfIntersect = false;
        public List<IfcSegment> Segments { get { return mSegments; } }
        protected IfcCompositeCurve() { }
        protected IfcCompositeCurve(DatabaseIfc db, IfcCompositeCurve c, DuplicateOptions options) : base(db, c, options)
        {
            // Each segment goes through the factory with the same options, so a segment shared
            // elsewhere maps to one copy.
            mSegments.AddRange(c.mSegments.ConvertAll(x => db.Factory.Duplicate(x, options)));
            mSelfIntersect = c.mSelfIntersect;
        }
        protected IfcCompositeCurve(IEnumerable<IfcCurveSegment> segments) : base(segments.First().Database) { mSegments.AddRange(segments); }
        /// <summary>
        /// Segments that yield no curve are skipped, and the result is null when none yields a
        /// curve.
        /// </summary>
        internal override Curve GenerateCurve(GeometryGenerateOptions options, IfcProduct.GeometryCache cache)
        {
            PolyCurve result = new PolyCurve();
            foreach (IfcSegment segment in mSegments)
            {
                Curve c = segment.generateCurve(options, cache);
                if (c != null)
                    result.Append(c);
            }
            return result.SegmentCount == 0 ? null : result;
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + RefList(mSegments) + "," + (mSelfIntersect ? ".T." : ".F."); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            // Parsed segments are appended to the current list rather than replacing it.
            mSegments.AddRange(ParserSTEP.StripListLink(str, ref pos, length).Select(x => Link<IfcSegment>(dict, x)).Where(x => x != null));
            mSelfIntersect = ParserSTEP.StripBool(str, ref pos, length);
        }
    }

    [Serializable]
    public abstract class IfcSegment : IfcRepresentationItem
    {
        /// <summary>
        /// Written as the enumeration text between dots, for example .CONTINUOUS.
        /// </summary>
        internal string mTransition = "CONTINUOUS";
        protected IfcSegment() { }
        internal abstract Curve generateCurve(GeometryGenerateOptions options, IfcProduct.GeometryCache cache);
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",." + mTransition + "."; }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mTransition = ParserSTEP.StripEnum(str, ref pos, length);
        }
    }
    [Serializable]
    public class IfcCompositeCurveSegment : IfcSegment
    {
        internal bool mSameSense = true;
        internal IfcCurve mParentCurve = null;
        internal IfcCompositeCurveSegment() { }
        internal override Curve generateCurve(GeometryGenerateOptions options, IfcProduct.GeometryCache cache)
        {
            // Calls the parent's GenerateCurve directly rather than through the cache that
            // getPlane uses, and reverses the result when SameSense is false.
            Curve c = mParentCurve == null ? null : mParentCurve.GenerateCurve(options, cache);
            if (c != null && !mSameSense)
                c.Reverse();
            return c;
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + (mSameSense ? ".T." : ".F.") + "," + Ref(mParentCurve); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mSameSense = ParserSTEP.StripBool(str, ref pos, length);
            mParentCurve = Link<IfcCurve>(dict, ParserSTEP.StripLink(str, ref pos, length));
        }
    }
    /// <summary>
    /// The part of ParentCurve from SegmentStart over SegmentLength (by arc length), placed at Placement.
    /// </summary>
    [Serializable]
    public class IfcCurveSegment : IfcSegment
    {
        internal IfcPlacement mPlacement = null;
        internal double mSegmentStart = 0, mSegmentLength = 0;
        internal IfcCurve mParentCurve = null;
        public IfcPlacement Placement { get { return mPlacement; } }
        public IfcCurve ParentCurve { get { return mParentCurve; } }
        internal IfcCurveSegment() { }
        internal override Curve generateCurve(GeometryGenerateOptions options, IfcProduct.GeometryCache cache)
        {
            Curve c = mParentCurve == null ? null : mParentCurve.GenerateCurve(options, cache);
            if (c == null)
                return null;
            // A negative length is measured back from SegmentStart: start 10 with length -4 trims
            // arc length 6 to 10, and the curve is then reversed so that it runs from 10 toward 6.
            double start = Math.Min(mSegmentStart, mSegmentStart + mSegmentLength), end = Math.Max(mSegmentStart, mSegmentStart + mSegmentLength);
            double t0, t1;
            // When either length cannot be mapped, the length is zero, or trimming returns null,
            // the whole parent curve is kept.
            if (c.LengthParameter(start, out t0) && c.LengthParameter(end, out t1) && t1 > t0)
                c = c.Trim(t0, t1) ?? c;
            if (mSegmentLength < 0)
                c.Reverse();
            Point3d p0 = c.PointAtStart;
            // Moves the start point to the origin first, so both rotations turn the curve about
            // its own start.
            c.Translate(Point3d.Origin - p0);
            // Turns the start tangent onto +X; the placement's x axis then gives the final
            // heading, and its origin the final start point.
            c.Transform(Rhino.Geometry.Transform.Rotation(c.TangentAtStart, Vector3d.XAxis, Point3d.Origin));
            if (mPlacement != null)
            {
                Plane pl = mPlacement.Plane();
                c.Transform(Rhino.Geometry.Transform.Rotation(Vector3d.XAxis, pl.XAxis, Point3d.Origin));
                c.Translate(pl.Origin - Point3d.Origin);
            }
            return c;
        }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // The start and length are written wrapped as IFCLENGTHMEASURE(...) values.
            return base.BuildStringSTEP(release) + "," + Ref(mPlacement) + ",IFCLENGTHMEASURE(" + ParserSTEP.DoubleToString(mSegmentStart) + "),IFCLENGTHMEASURE(" + ParserSTEP.DoubleToString(mSegmentLength) + ")," + Ref(mParentCurve);
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mPlacement = Link<IfcPlacement>(dict, ParserSTEP.StripLink(str, ref pos, length));
            mSegmentStart = ParserSTEP.StripDouble(str, ref pos, length);
            mSegmentLength = ParserSTEP.StripDouble(str, ref pos, length);
            mParentCurve = Link<IfcCurve>(dict, ParserSTEP.StripLink(str, ref pos, length));
        }
    }

    [Serializable]
    public abstract class IfcCartesianPointList : IfcRepresentationItem
    {
        protected IfcCartesianPointList() { }
        protected IfcCartesianPointList(DatabaseIfc db) : base(db) { }
        public abstract List<Point3d> Points();
    }
    [Serializable]
    public class IfcCartesianPointList3D : IfcCartesianPointList
    {
        internal List<Point3d> mCoordList = new List<Point3d>();
        internal IfcCartesianPointList3D() { }
        public IfcCartesianPointList3D(DatabaseIfc db, List<Point3d> points) : base(db) { mCoordList.AddRange(points); }
        /// <summary>
        /// Returns a copy, so changes to the returned list do not reach the stored coordinates.
        /// </summary>
        public override List<Point3d> Points() { return new List<Point3d>(mCoordList); }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // Every point is written with three coordinates, z included.
            return base.BuildStringSTEP(release) + ",(" + string.Join(",", mCoordList.Select(p => "(" + ParserSTEP.DoubleToString(p.X) + "," + ParserSTEP.DoubleToString(p.Y) + "," + ParserSTEP.DoubleToString(p.Z) + ")")) + ")";
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mCoordList = ParserSTEP.SplitList(ParserSTEP.StripField(str, ref pos, length)).ConvertAll(x =>
            {
                List<double> c = ParserSTEP.ParseDoubleList(x);
                // A two-number entry is read as a point at z = 0.
                return new Point3d(c[0], c[1], c.Count > 2 ? c[2] : 0);
            });
        }
    }

    [Serializable]
    public abstract class IfcTessellatedFaceSet : IfcRepresentationItem
    {
        internal IfcCartesianPointList mCoordinates = null;
        internal bool mClosed = false;
        public IfcCartesianPointList Coordinates { get { return mCoordinates; } }
        public bool Closed { get { return mClosed; } set { mClosed = value; } }
        /// <summary>
        /// The database whose tolerance applies to this face set.
        /// </summary>
        public DatabaseIfc Precision { get { return mDatabase; } }
        protected IfcTessellatedFaceSet() { }
        /// <summary>
        /// The face set joins the database of its coordinate list.
        /// </summary>
        protected IfcTessellatedFaceSet(IfcCartesianPointList coordinates) : base(coordinates.Database) { mCoordinates = coordinates; }
    }
    [Serializable]
    public class IfcTriangulatedFaceSet : IfcTessellatedFaceSet
    {
        internal List<Tuple<int, int, int>> mCoordIndex = new List<Tuple<int, int, int>>();
        internal IfcTriangulatedFaceSet() { }
        public IfcTriangulatedFaceSet(IfcCartesianPointList3D coordinates, List<Tuple<int, int, int>> coordIndex) : base(coordinates) { mCoordIndex.AddRange(coordIndex); }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // The fields are Coordinates, an empty field, Closed, the index triples, and a final
            // empty field.
            return base.BuildStringSTEP(release) + "," + Ref(mCoordinates) + ",$," + (mClosed ? ".T." : ".F.") + ",(" + string.Join(",", mCoordIndex.Select(t => "(" + t.Item1 + "," + t.Item2 + "," + t.Item3 + ")")) + "),$";
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mCoordinates = Link<IfcCartesianPointList>(dict, ParserSTEP.StripLink(str, ref pos, length));
            // The field after Coordinates is read past without being stored, matching the empty
            // value the writer puts there.
            ParserSTEP.StripField(str, ref pos, length);
            mClosed = ParserSTEP.StripBool(str, ref pos, length);
            mCoordIndex = ParserSTEP.SplitList(ParserSTEP.StripField(str, ref pos, length)).ConvertAll(x =>
            {
                List<int> i = ParserSTEP.ParseIntList(x);
                // Indices are kept exactly as written, with no offset applied.
                return Tuple.Create(i[0], i[1], i[2]);
            });
        }
    }
    [Serializable]
    public class IfcPolygonalFaceSet : IfcTessellatedFaceSet
    {
        internal List<IfcIndexedPolygonalFace> mFaces = new List<IfcIndexedPolygonalFace>();
        public List<IfcIndexedPolygonalFace> Faces { get { return mFaces; } }
        internal IfcPolygonalFaceSet() { }
        public IfcPolygonalFaceSet(IfcCartesianPointList coordinates, List<IfcIndexedPolygonalFace> faces) : base(coordinates) { mFaces.AddRange(faces); }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // The fields are Coordinates, Closed, the face links, and a final empty field.
            return base.BuildStringSTEP(release) + "," + Ref(mCoordinates) + "," + (mClosed ? ".T." : ".F.") + "," + RefList(mFaces) + ",$";
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mCoordinates = Link<IfcCartesianPointList>(dict, ParserSTEP.StripLink(str, ref pos, length));
            mClosed = ParserSTEP.StripBool(str, ref pos, length);
            // Face links that do not resolve are dropped.
            mFaces = ParserSTEP.StripListLink(str, ref pos, length).Select(x => Link<IfcIndexedPolygonalFace>(dict, x)).Where(x => x != null).ToList();
        }
    }
    [Serializable]
    public class IfcIndexedPolygonalFace : IfcRepresentationItem
    {
        internal List<int> mCoordIndex = new List<int>();
        public List<int> CoordIndex { get { return mCoordIndex; } }
        internal IfcIndexedPolygonalFace() { }
        public IfcIndexedPolygonalFace(DatabaseIfc db, List<int> coordIndex) : base(db) { mCoordIndex.AddRange(coordIndex); }
        /// <summary>
        /// [1,2,3] becomes "(1,2,3)".
        /// </summary>
        protected static string IndexList(List<int> list) { return "(" + string.Join(",", list) + ")"; }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + IndexList(mCoordIndex); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mCoordIndex = ParserSTEP.ParseIntList(ParserSTEP.StripField(str, ref pos, length));
        }
    }
    [Serializable]
    public class IfcIndexedPolygonalFaceWithVoids : IfcIndexedPolygonalFace
    {
        internal List<List<int>> mInnerCoordIndices = new List<List<int>>();
        public List<List<int>> InnerCoordIndices { get { return mInnerCoordIndices; } }
        internal IfcIndexedPolygonalFaceWithVoids() { }
        public IfcIndexedPolygonalFaceWithVoids(DatabaseIfc db, List<int> coordIndex, List<List<int>> inner) : base(db, coordIndex) { mInnerCoordIndices.AddRange(inner); }
        /// <summary>
        /// Each inner loop gets its own parentheses: [[4,5,6],[7,8,9]] is written as
        /// ",((4,5,6),(7,8,9))".
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",(" + string.Join(",", mInnerCoordIndices.Select(IndexList)) + ")"; }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mInnerCoordIndices = ParserSTEP.SplitList(ParserSTEP.StripField(str, ref pos, length)).ConvertAll(ParserSTEP.ParseIntList);
        }
    }

    [Serializable]
    public class IfcPolyLoop : IfcRepresentationItem
    {
        internal List<IfcCartesianPoint> mPolygon = new List<IfcCartesianPoint>();
        internal IfcPolyLoop() { }
        /// <summary>
        /// The loop joins the database of its first point.
        /// </summary>
        public IfcPolyLoop(IEnumerable<IfcCartesianPoint> polygon) : base(polygon.First().Database) { mPolygon.AddRange(polygon); }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + RefList(mPolygon); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            // Point links that do not resolve are dropped.
            mPolygon = ParserSTEP.StripListLink(str, ref pos, length).Select(x => Link<IfcCartesianPoint>(dict, x)).Where(x => x != null).ToList();
        }
    }
    [Serializable]
    public class IfcFaceBound : IfcRepresentationItem
    {
        internal IfcPolyLoop mBound = null;
        internal bool mOrientation = true;
        internal IfcFaceBound() { }
        public IfcFaceBound(IfcPolyLoop bound, bool orientation) : base(bound.Database) { mBound = bound; mOrientation = orientation; }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + Ref(mBound) + "," + (mOrientation ? ".T." : ".F."); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mBound = Link<IfcPolyLoop>(dict, ParserSTEP.StripLink(str, ref pos, length));
            mOrientation = ParserSTEP.StripBool(str, ref pos, length);
        }
    }
    [Serializable]
    public class IfcFaceOuterBound : IfcFaceBound
    {
        /// <summary>
        /// Reads and writes the same fields as IfcFaceBound; only its type marks it as the outer
        /// boundary.
        /// </summary>
        internal IfcFaceOuterBound() { }
        public IfcFaceOuterBound(IfcPolyLoop bound, bool orientation) : base(bound, orientation) { }
    }
    [Serializable]
    public class IfcFace : IfcRepresentationItem
    {
        internal List<IfcFaceBound> mBounds = new List<IfcFaceBound>();
        public List<IfcFaceBound> Bounds { get { return mBounds; } }
        internal IfcFace() { }
        /// <summary>
        /// Starts with the outer bound only; further bounds are added through Bounds.
        /// </summary>
        public IfcFace(IfcFaceOuterBound outer) : base(outer.Database) { mBounds.Add(outer); }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + RefList(mBounds); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mBounds = ParserSTEP.StripListLink(str, ref pos, length).Select(x => Link<IfcFaceBound>(dict, x)).Where(x => x != null).ToList();
        }
    }
    /// <summary>
    /// Has only a parameterless constructor, and no attributes are read or written at this level.
    /// </summary>
    [Serializable]
    public class IfcConnectedFaceSet : IfcRepresentationItem { internal IfcConnectedFaceSet() { } }
}
