// The project's own IFC profile definitions (parameterized, arbitrary, composite, derived) with their outline curves.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using ZenviNia.STEP;
using GeometryGenerateOptions = ZenviNia.Ifc.IfcRepresentationItem.GeometryGenerateOptions;

namespace ZenviNia.Ifc
{
    public interface IfcResourceObjectSelect
    {
        List<IfcExternalReferenceRelationship> HasExternalReference { get; }
    }

    [Serializable]
    public class IfcProfileDef : BaseClassIfc, IfcResourceObjectSelect
    {
        /// <summary>
        /// AREA by default. IfcOpenCrossProfileDef changes it to CURVE in its constructor, and
        /// IfcDerivedProfileDef copies it from the parent.
        /// </summary>
        internal string mProfileType = "AREA";
        internal List<IfcProfileProperties> mHasProperties = new List<IfcProfileProperties>();
        private List<IfcExternalReferenceRelationship> mHasExternalReference = new List<IfcExternalReferenceRelationship>();
        /// <summary>
        /// Another name for Name, which holds the STEP ProfileName attribute.
        /// </summary>
        public string ProfileName { get { return Name; } set { Name = value; } }
        public List<IfcProfileProperties> HasProperties { get { return mHasProperties; } }
        public List<IfcExternalReferenceRelationship> HasExternalReference { get { return mHasExternalReference; } }
        internal IfcProfileDef() { }
        public IfcProfileDef(DatabaseIfc db, string name) : base(db) { Name = name; }
        /// <summary>
        /// Returns the outer boundary when a subclass puts it first, or null when there are no
        /// curves.
        /// </summary>
        public Curve Curve(GeometryGenerateOptions options, IfcProduct.GeometryCache cache)
        {
            List<Curve> curves = Curves(options, cache);
            return curves.Count == 0 ? null : curves[0];
        }
        /// <summary>
        /// Outline curves of the profile, outer boundary first, in its own units and position.
        /// </summary>
        public virtual List<Curve> Curves(GeometryGenerateOptions options, IfcProduct.GeometryCache cache) { return new List<Curve>(); }
        /// <summary>
        /// ProfileType is written as a dotted enum before ProfileName, and ParseStep reads them
        /// back in the same order.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",." + mProfileType + ".," + ParserSTEP.Quote(Name); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mProfileType = ParserSTEP.StripEnum(str, ref pos, length);
            Name = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
        }
        protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
        {
            base.setJSON(obj, host, options);
            // ProfileType is stored under its own key. parseJsonAttribute reads that key back.
            obj["ProfileType"] = mProfileType;
        }
        internal override void parseJsonAttribute(JObject obj)
        {
            base.parseJsonAttribute(obj);
            // A missing key keeps the current profile type, AREA unless it was changed.
            JToken t = obj["ProfileType"];
            if (t != null)
                mProfileType = t.ToString();
        }

        /// <summary>
        /// Closed polyline through the (x, y) corners in plane pl; a corner with a positive radius is rounded by a
        /// tangent arc, in steps of at most 5 degrees.
        /// </summary>
        internal static Curve Outline(Plane pl, double[] xy, double[] radii, bool fillets)
        {
            // Number of corners. Integer division ignores a trailing odd value, and radii must
            // have at least n entries when it is not null.
            int n = xy.Length / 2;
            Polyline poly = new Polyline();
            for (int i = 0; i < n; i++)
            {
                double px = xy[2 * i], py = xy[2 * i + 1];
                // A corner is left sharp when no radii are given, when fillets are off, or when
                // its radius is NaN.
                double r = radii == null || !fillets || double.IsNaN(radii[i]) ? 0 : radii[i];
                if (r <= 0)
                {
                    poly.Add(pl.PointAt(px, py));
                    continue;
                }
                // Indexes of the previous and next corners, wrapping around. For corner 0 of a
                // rectangle, the previous corner is 3 and the next is 1.
                int ip = (i + n - 1) % n, inx = (i + 1) % n;
                double ux = xy[2 * ip] - px, uy = xy[2 * ip + 1] - py, vx = xy[2 * inx] - px, vy = xy[2 * inx + 1] - py;
                double lu = Math.Sqrt(ux * ux + uy * uy), lv = Math.Sqrt(vx * vx + vy * vy);
                // u and v become unit vectors from this corner toward its two neighbours.
                ux /= lu; uy /= lu; vx /= lv; vy /= lv;
                // The dot product is clamped to [-1, 1] because rounding can push it just outside
                // the range where Acos is defined.
                double angle = Math.Acos(Math.Max(-1, Math.Min(1, ux * vx + uy * vy)));
                // A corner that is almost straight or almost folded back is left as a single
                // point, because the tangent and sine terms below blow up there.
                if (angle < 1e-6 || angle > Math.PI - 1e-6)
                {
                    poly.Add(pl.PointAt(px, py));
                    continue;
                }
                // d is the distance from the corner to each tangent point. It is capped at half
                // the shorter edge so that fillets at both ends of an edge cannot overlap. At a
                // right angle with r = 10, tan 45° = 1 gives d = 10; if the edges are 12 long, d
                // is capped to 6.
                double d = Math.Min(r / Math.Tan(angle / 2), 0.5 * Math.Min(lu, lv));
                // The radius is recomputed from the possibly capped d, so the arc stays tangent to
                // both edges. In the example above r drops to 6.
                r = d * Math.Tan(angle / 2);
                // The centre lies along the bisector of u and v at a distance of r / sin(angle/2).
                // At a right angle with r = 10 that is about 14.14.
                double bx = ux + vx, by = uy + vy, lb = Math.Sqrt(bx * bx + by * by), dc = r / Math.Sin(angle / 2);
                double cx = px + bx / lb * dc, cy = py + by / lb * dc;
                // Polar angles of the two tangent points about the centre: a1 on the incoming
                // edge, a2 on the outgoing edge.
                double a1 = Math.Atan2(py + uy * d - cy, px + ux * d - cx), a2 = Math.Atan2(py + vy * d - cy, px + vx * d - cx);
                double sweep = a2 - a1;
                // The sweep is wrapped into the range between -π and π, so the arc takes the short
                // way round whatever the winding direction.
                while (sweep > Math.PI)
                    sweep -= 2 * Math.PI;
                while (sweep < -Math.PI)
                    sweep += 2 * Math.PI;
                // At least 2 segments, with each segment spanning at most π/36 (5°). A 90° fillet
                // gets 18 segments, which is 19 points including both tangent points.
                int steps = Math.Max(2, (int)Math.Ceiling(Math.Abs(sweep) / (Math.PI / 36)));
                for (int k = 0; k <= steps; k++)
                {
                    double a = a1 + sweep * k / steps;
                    poly.Add(pl.PointAt(cx + r * Math.Cos(a), cy + r * Math.Sin(a)));
                }
            }
            // Repeating the first point closes the polyline, so the curve is closed even when
            // corner 0 starts with arc points.
            poly.Add(poly[0]);
            return new PolylineCurve(poly);
        }
    }

    /// <summary>
    /// A profile given by its dimensions: Values are the attributes after Position, in STEP order (NaN = unset).
    /// </summary>
    [Serializable]
    public abstract class IfcParameterizedProfileDef : IfcProfileDef
    {
        /// <summary>
        /// When null, Curves uses the world XY plane in place of a placement.
        /// </summary>
        internal IfcAxis2Placement2D mPosition = null;
        public IfcAxis2Placement2D Position { get { return mPosition; } set { mPosition = value; } }
        protected IfcParameterizedProfileDef() { }
        protected IfcParameterizedProfileDef(DatabaseIfc db, string name) : base(db, name) { }
        /// <summary>
        /// Must line up index for index with Values; the names become JSON keys.
        /// </summary>
        internal abstract string[] ValueNames { get; }
        /// <summary>
        /// The getter builds a new array on each call, so writes to that array change nothing until
        /// it is passed back to the setter. Positions follow STEP order after Position, with slopes
        /// held as NaN.
        /// </summary>
        internal abstract double[] Values { get; set; }
        internal abstract List<Curve> Outlines(Plane pl, bool fillets);
        /// <summary>
        /// Turns NaN (unset) into 0. Setters apply it to optional radii so the outline code gets 0,
        /// which Outline treats as a sharp corner.
        /// </summary>
        protected static double Z(double v) { return double.IsNaN(v) ? 0 : v; }
        public override List<Curve> Curves(GeometryGenerateOptions options, IfcProduct.GeometryCache cache)
        {
            // Null options mean fillets are drawn. Without a position the profile is centred on
            // the world origin.
            return Outlines(mPosition == null ? Plane.WorldXY : mPosition.Plane(), options == null || options.ProfileFillets);
        }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // Each array slot becomes one STEP field after Position. The array order fixes the
            // attribute order, so Values must never be reordered.
            return base.BuildStringSTEP(release) + "," + Ref(mPosition) + string.Concat(Values.Select(v => "," + ParserSTEP.DoubleToString(v)));
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mPosition = Link<IfcAxis2Placement2D>(dict, ParserSTEP.StripLink(str, ref pos, length));
            // The length of the snapshot sets how many number fields are read. Writing them back
            // through the setter lets each subclass apply Z and skip slope entries.
            double[] values = Values;
            for (int i = 0; i < values.Length; i++)
                values[i] = ParserSTEP.StripDouble(str, ref pos, length);
            Values = values;
        }
        protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
        {
            base.setJSON(obj, host, options);
            // Position is nested as a JSON object and is left out when unset.
            if (mPosition != null)
                obj["Position"] = mPosition.getJson(this, options);
            double[] values = Values;
            // NaN entries, such as slopes and unset optional radii, are left out of the JSON.
            for (int i = 0; i < values.Length; i++)
                if (!double.IsNaN(values[i]))
                    obj[ValueNames[i]] = values[i];
        }
        internal override void parseJsonAttribute(JObject obj)
        {
            base.parseJsonAttribute(obj);
            // A missing or unparsable Position keeps the current one because of the ??.
            mPosition = IfcSerializer.ParseJsonObject<IfcAxis2Placement2D>(obj["Position"] as JObject) ?? mPosition;
            double[] values = Values;
            // Keys that are absent keep their current values, since the array starts as a snapshot
            // of Values.
            for (int i = 0; i < values.Length; i++)
                if (obj[ValueNames[i]] != null)
                    values[i] = (double)obj[ValueNames[i]];
            Values = values;
        }
    }

    [Serializable]
    public class IfcRectangleProfileDef : IfcParameterizedProfileDef
    {
        internal double mXDim = 0, mYDim = 0;
        internal IfcRectangleProfileDef() { }
        /// <summary>
        /// Depth goes to YDim and width to XDim, so the argument order is the reverse of the STEP
        /// order XDim, YDim.
        /// </summary>
        public IfcRectangleProfileDef(DatabaseIfc db, string name, double depth, double width) : base(db, name) { mXDim = width; mYDim = depth; }
        internal override string[] ValueNames { get { return new string[] { "XDim", "YDim" }; } }
        internal override double[] Values { get { return new double[] { mXDim, mYDim }; } set { mXDim = value[0]; mYDim = value[1]; } }
        /// <summary>
        /// Corners go counterclockwise from bottom-left, centred on the origin. With dx = 200 and
        /// dy = 100 they are (-100,-50), (100,-50), (100,50), (-100,50).
        /// </summary>
        internal double[] Corners(double dx, double dy) { return new double[] { -dx / 2, -dy / 2, dx / 2, -dy / 2, dx / 2, dy / 2, -dx / 2, dy / 2 }; }
        /// <summary>
        /// Passing null radii leaves every corner sharp, whatever the fillets flag says.
        /// </summary>
        internal override List<Curve> Outlines(Plane pl, bool fillets) { return new List<Curve>() { Outline(pl, Corners(mXDim, mYDim), null, fillets) }; }
    }
    [Serializable]
    public class IfcRoundedRectangleProfileDef : IfcRectangleProfileDef
    {
        internal double mRoundingRadius = 0;
        internal IfcRoundedRectangleProfileDef() { }
        internal override string[] ValueNames { get { return new string[] { "XDim", "YDim", "RoundingRadius" }; } }
        /// <summary>
        /// An unset RoundingRadius becomes 0, which gives a plain rectangle.
        /// </summary>
        internal override double[] Values { get { return new double[] { mXDim, mYDim, mRoundingRadius }; } set { mXDim = value[0]; mYDim = value[1]; mRoundingRadius = Z(value[2]); } }
        internal override List<Curve> Outlines(Plane pl, bool fillets)
        {
            // All four corners get the same radius. Outline reduces a radius too large for half of
            // the shorter edge.
            return new List<Curve>() { Outline(pl, Corners(mXDim, mYDim), Enumerable.Repeat(mRoundingRadius, 4).ToArray(), fillets) };
        }
    }
    [Serializable]
    public class IfcRectangleHollowProfileDef : IfcRectangleProfileDef
    {
        internal double mWallThickness = 0, mInnerFilletRadius = 0, mOuterFilletRadius = 0;
        public double InnerFilletRadius { get { return mInnerFilletRadius; } set { mInnerFilletRadius = value; } }
        public double OuterFilletRadius { get { return mOuterFilletRadius; } set { mOuterFilletRadius = value; } }
        internal IfcRectangleHollowProfileDef() { }
        public IfcRectangleHollowProfileDef(DatabaseIfc db, string name, double depth, double width, double wallThickness) : base(db, name, depth, width) { mWallThickness = wallThickness; }
        internal override string[] ValueNames { get { return new string[] { "XDim", "YDim", "WallThickness", "InnerFilletRadius", "OuterFilletRadius" }; } }
        internal override double[] Values
        {
            get { return new double[] { mXDim, mYDim, mWallThickness, mInnerFilletRadius, mOuterFilletRadius }; }
            set { mXDim = value[0]; mYDim = value[1]; mWallThickness = value[2]; mInnerFilletRadius = Z(value[3]); mOuterFilletRadius = Z(value[4]); }
        }
        internal override List<Curve> Outlines(Plane pl, bool fillets)
        {
            // The outer boundary comes first, so Curve returns it. The inner void is inset by the
            // wall on every side: 200 × 100 with a wall of 10 gives an inner outline of 180 × 80.
            return new List<Curve>()
            {
                Outline(pl, Corners(mXDim, mYDim), Enumerable.Repeat(mOuterFilletRadius, 4).ToArray(), fillets),
                Outline(pl, Corners(mXDim - 2 * mWallThickness, mYDim - 2 * mWallThickness), Enumerable.Repeat(mInnerFilletRadius, 4).ToArray(), fillets)
            };
        }
    }
    [Serializable]
    public class IfcCircleProfileDef : IfcParameterizedProfileDef
    {
        internal double mRadius = 0;
        internal IfcCircleProfileDef() { }
        public IfcCircleProfileDef(DatabaseIfc db, string name, double radius) : base(db, name) { mRadius = radius; }
        internal override string[] ValueNames { get { return new string[] { "Radius" }; } }
        internal override double[] Values { get { return new double[] { mRadius }; } set { mRadius = value[0]; } }
        /// <summary>
        /// A full circle centred on the origin of the placement plane. The fillets flag does not
        /// apply.
        /// </summary>
        internal override List<Curve> Outlines(Plane pl, bool fillets) { return new List<Curve>() { new ArcCurve(new Circle(pl, mRadius)) }; }
    }
    [Serializable]
    public class IfcCircleHollowProfileDef : IfcCircleProfileDef
    {
        internal double mWallThickness = 0;
        internal IfcCircleHollowProfileDef() { }
        public IfcCircleHollowProfileDef(DatabaseIfc db, string name, double radius, double wallThickness) : base(db, name, radius) { mWallThickness = wallThickness; }
        internal override string[] ValueNames { get { return new string[] { "Radius", "WallThickness" }; } }
        internal override double[] Values { get { return new double[] { mRadius, mWallThickness }; } set { mRadius = value[0]; mWallThickness = value[1]; } }
        internal override List<Curve> Outlines(Plane pl, bool fillets)
        {
            // The inner void has radius Radius − WallThickness. A radius of 50 with a wall of 5
            // gives 45.
            return new List<Curve>() { new ArcCurve(new Circle(pl, mRadius)), new ArcCurve(new Circle(pl, mRadius - mWallThickness)) };
        }
    }
    [Serializable]
    public class IfcEllipseProfileDef : IfcParameterizedProfileDef
    {
        internal double mSemiAxis1 = 0, mSemiAxis2 = 0;
        internal IfcEllipseProfileDef() { }
        public IfcEllipseProfileDef(DatabaseIfc db, string name, double semiAxis1, double semiAxis2) : base(db, name) { mSemiAxis1 = semiAxis1; mSemiAxis2 = semiAxis2; }
        internal override string[] ValueNames { get { return new string[] { "SemiAxis1", "SemiAxis2" }; } }
        internal override double[] Values { get { return new double[] { mSemiAxis1, mSemiAxis2 }; } set { mSemiAxis1 = value[0]; mSemiAxis2 = value[1]; } }
        /// <summary>
        /// SemiAxis1 lies along the plane's X axis and SemiAxis2 along its Y axis. The ellipse is
        /// returned as a NURBS curve.
        /// </summary>
        internal override List<Curve> Outlines(Plane pl, bool fillets) { return new List<Curve>() { new Ellipse(pl, mSemiAxis1, mSemiAxis2).ToNurbsCurve() }; }
    }
    [Serializable]
    public class IfcIShapeProfileDef : IfcParameterizedProfileDef
    {
        internal double mOverallWidth = 0, mOverallDepth = 0, mWebThickness = 0, mFlangeThickness = 0, mFilletRadius = 0, mFlangeEdgeRadius = 0;
        public double FilletRadius { get { return mFilletRadius; } set { mFilletRadius = value; } }
        public double FlangeEdgeRadius { get { return mFlangeEdgeRadius; } set { mFlangeEdgeRadius = value; } }
        internal IfcIShapeProfileDef() { }
        public IfcIShapeProfileDef(DatabaseIfc db, string name, double depth, double width, double webThickness, double flangeThickness) : base(db, name)
        {
            mOverallDepth = depth;
            mOverallWidth = width;
            mWebThickness = webThickness;
            mFlangeThickness = flangeThickness;
        }
        /// <summary>
        /// FlangeSlope is always written as unset because the getter puts NaN there. The setter
        /// ignores slope values.
        /// </summary>
        internal override string[] ValueNames { get { return new string[] { "OverallWidth", "OverallDepth", "WebThickness", "FlangeThickness", "FilletRadius", "FlangeEdgeRadius", "FlangeSlope" }; } }
        internal override double[] Values
        {
            get { return new double[] { mOverallWidth, mOverallDepth, mWebThickness, mFlangeThickness, mFilletRadius, mFlangeEdgeRadius, double.NaN }; }
            set { mOverallWidth = value[0]; mOverallDepth = value[1]; mWebThickness = value[2]; mFlangeThickness = value[3]; mFilletRadius = Z(value[4]); mFlangeEdgeRadius = Z(value[5]); }
        }
        internal override List<Curve> Outlines(Plane pl, bool fillets)
        {
            // The symmetric shape passes the same width, thickness, fillet and edge radius for
            // both flanges.
            return new List<Curve>() { IOutline(pl, mOverallWidth, mFlangeThickness, mOverallWidth, mFlangeThickness, mOverallDepth, mWebThickness, mFilletRadius, mFilletRadius, mFlangeEdgeRadius, mFlangeEdgeRadius, fillets) };
        }
        /// <summary>
        /// I outline centred on its bounding box: bottom flange wb x tb, top flange wt x tt, fillets rb/rt at the
        /// web, edge radii eb/et at the flange tips.
        /// </summary>
        internal static Curve IOutline(Plane pl, double wb, double tb, double wt, double tt, double d, double tw, double rb, double rt, double eb, double et, bool fillets)
        {
            // Twelve corners counterclockwise from the bottom-left flange tip. For d = 300, wb =
            // 150, tb = 10, tw = 8 the first four are (-75,-150), (75,-150), (75,-140), (4,-140).
            double[] xy = { -wb / 2, -d / 2, wb / 2, -d / 2, wb / 2, -d / 2 + tb, tw / 2, -d / 2 + tb, tw / 2, d / 2 - tt, wt / 2, d / 2 - tt, wt / 2, d / 2,
                -wt / 2, d / 2, -wt / 2, d / 2 - tt, -tw / 2, d / 2 - tt, -tw / 2, -d / 2 + tb, -wb / 2, -d / 2 + tb };
            // The radii match the corners in order. The outer flange corners stay sharp, edge
            // radii go on the inner flange tips, and fillets go on the four flange-to-web corners.
            return Outline(pl, xy, new double[] { 0, 0, eb, rb, rt, et, 0, 0, et, rt, rb, eb }, fillets);
        }
    }
    [Serializable]
    public class IfcAsymmetricIShapeProfileDef : IfcParameterizedProfileDef
    {
        /// <summary>
        /// Top flange values and all radii start as NaN, meaning unset. Outlines substitutes a
        /// fallback for each of them.
        /// </summary>
        internal double mBottomFlangeWidth = 0, mOverallDepth = 0, mWebThickness = 0, mBottomFlangeThickness = 0, mTopFlangeWidth = double.NaN, mTopFlangeThickness = double.NaN;
        internal double mBottomFlangeFilletRadius = double.NaN, mTopFlangeFilletRadius = double.NaN, mBottomFlangeEdgeRadius = double.NaN, mTopFlangeEdgeRadius = double.NaN;
        public double TopFlangeThickness { get { return mTopFlangeThickness; } set { mTopFlangeThickness = value; } }
        public double BottomFlangeFilletRadius { get { return mBottomFlangeFilletRadius; } set { mBottomFlangeFilletRadius = value; } }
        public double BottomFlangeEdgeRadius { get { return mBottomFlangeEdgeRadius; } set { mBottomFlangeEdgeRadius = value; } }
        public double TopFlangeFilletRadius { get { return mTopFlangeFilletRadius; } set { mTopFlangeFilletRadius = value; } }
        public double TopFlangeEdgeRadius { get { return mTopFlangeEdgeRadius; } set { mTopFlangeEdgeRadius = value; } }
        internal IfcAsymmetricIShapeProfileDef() { }
        public IfcAsymmetricIShapeProfileDef(DatabaseIfc db, string name, double bottomFlangeWidth, double overallDepth, double webThickness, double bottomFlangeThickness, double topFlangeWidth) : base(db, name)
        {
            mBottomFlangeWidth = bottomFlangeWidth;
            mOverallDepth = overallDepth;
            mWebThickness = webThickness;
            mBottomFlangeThickness = bottomFlangeThickness;
            mTopFlangeWidth = topFlangeWidth;
        }
        internal override string[] ValueNames
        {
            get
            {
                return new string[] { "BottomFlangeWidth", "OverallDepth", "WebThickness", "BottomFlangeThickness", "BottomFlangeFilletRadius", "TopFlangeWidth", "TopFlangeThickness",
                    "TopFlangeFilletRadius", "BottomFlangeEdgeRadius", "BottomFlangeSlope", "TopFlangeEdgeRadius", "TopFlangeSlope" };
            }
        }
        internal override double[] Values
        {
            // Slots 9 and 11 hold the flange slopes and are always NaN. The setter skips them, and
            // raw values including NaN are stored as given.
            get { return new double[] { mBottomFlangeWidth, mOverallDepth, mWebThickness, mBottomFlangeThickness, mBottomFlangeFilletRadius, mTopFlangeWidth, mTopFlangeThickness, mTopFlangeFilletRadius, mBottomFlangeEdgeRadius, double.NaN, mTopFlangeEdgeRadius, double.NaN }; }
            set
            {
                mBottomFlangeWidth = value[0]; mOverallDepth = value[1]; mWebThickness = value[2]; mBottomFlangeThickness = value[3]; mBottomFlangeFilletRadius = value[4];
                mTopFlangeWidth = value[5]; mTopFlangeThickness = value[6]; mTopFlangeFilletRadius = value[7]; mBottomFlangeEdgeRadius = value[8]; mTopFlangeEdgeRadius = value[10];
            }
        }
        internal override List<Curve> Outlines(Plane pl, bool fillets)
        {
            // An unset top flange width or thickness falls back to the bottom flange value, which
            // gives a symmetric I.
            double wt = double.IsNaN(mTopFlangeWidth) ? mBottomFlangeWidth : mTopFlangeWidth, tt = double.IsNaN(mTopFlangeThickness) ? mBottomFlangeThickness : mTopFlangeThickness;
            // An unset top fillet uses the bottom fillet. Unset fillet and edge radii become 0
            // through Z.
            return new List<Curve>() { IfcIShapeProfileDef.IOutline(pl, mBottomFlangeWidth, mBottomFlangeThickness, wt, tt, mOverallDepth, mWebThickness,
                Z(mBottomFlangeFilletRadius), double.IsNaN(mTopFlangeFilletRadius) ? Z(mBottomFlangeFilletRadius) : mTopFlangeFilletRadius, Z(mBottomFlangeEdgeRadius), Z(mTopFlangeEdgeRadius), fillets) };
        }
    }
    [Serializable]
    public class IfcLShapeProfileDef : IfcParameterizedProfileDef
    {
        internal double mDepth = 0, mWidth = 0, mThickness = 0, mFilletRadius = 0, mEdgeRadius = 0;
        public double FilletRadius { get { return mFilletRadius; } set { mFilletRadius = value; } }
        public double EdgeRadius { get { return mEdgeRadius; } set { mEdgeRadius = value; } }
        internal IfcLShapeProfileDef() { }
        public IfcLShapeProfileDef(DatabaseIfc db, string name, double depth, double width, double thickness) : base(db, name) { mDepth = depth; mWidth = width; mThickness = thickness; }
        internal override string[] ValueNames { get { return new string[] { "Depth", "Width", "Thickness", "FilletRadius", "EdgeRadius", "LegSlope" }; } }
        internal override double[] Values
        {
            get { return new double[] { mDepth, mWidth, mThickness, mFilletRadius, mEdgeRadius, double.NaN }; }
            // LegSlope in slot 5 is ignored. Unset radii become 0.
            set { mDepth = value[0]; mWidth = value[1]; mThickness = value[2]; mFilletRadius = Z(value[3]); mEdgeRadius = Z(value[4]); }
        }
        internal override List<Curve> Outlines(Plane pl, bool fillets)
        {
            double w = mWidth, d = mDepth, t = mThickness;
            // Six corners counterclockwise from bottom-left: the horizontal leg runs along the
            // bottom and the vertical leg along the left side, both of thickness t.
            double[] xy = { -w / 2, -d / 2, w / 2, -d / 2, w / 2, -d / 2 + t, -w / 2 + t, -d / 2 + t, -w / 2 + t, d / 2, -w / 2, d / 2 };
            // Edge radius on the two leg tips (corners 2 and 4) and the fillet on the inner corner
            // (3). The outer corners stay sharp.
            return new List<Curve>() { Outline(pl, xy, new double[] { 0, 0, mEdgeRadius, mFilletRadius, mEdgeRadius, 0 }, fillets) };
        }
    }
    [Serializable]
    public class IfcUShapeProfileDef : IfcParameterizedProfileDef
    {
        internal double mDepth = 0, mFlangeWidth = 0, mWebThickness = 0, mFlangeThickness = 0, mFilletRadius = 0, mEdgeRadius = 0;
        public double FilletRadius { get { return mFilletRadius; } set { mFilletRadius = value; } }
        public double EdgeRadius { get { return mEdgeRadius; } set { mEdgeRadius = value; } }
        internal IfcUShapeProfileDef() { }
        public IfcUShapeProfileDef(DatabaseIfc db, string name, double depth, double flangeWidth, double webThickness, double flangeThickness) : base(db, name)
        {
            mDepth = depth;
            mFlangeWidth = flangeWidth;
            mWebThickness = webThickness;
            mFlangeThickness = flangeThickness;
        }
        internal override string[] ValueNames { get { return new string[] { "Depth", "FlangeWidth", "WebThickness", "FlangeThickness", "FilletRadius", "EdgeRadius", "FlangeSlope" }; } }
        internal override double[] Values
        {
            get { return new double[] { mDepth, mFlangeWidth, mWebThickness, mFlangeThickness, mFilletRadius, mEdgeRadius, double.NaN }; }
            set { mDepth = value[0]; mFlangeWidth = value[1]; mWebThickness = value[2]; mFlangeThickness = value[3]; mFilletRadius = Z(value[4]); mEdgeRadius = Z(value[5]); }
        }
        internal override List<Curve> Outlines(Plane pl, bool fillets)
        {
            double b = mFlangeWidth, d = mDepth, tw = mWebThickness, tf = mFlangeThickness;
            // The web lies on the left, from -b/2 to -b/2 + tw, and the flanges open toward +x.
            // There are eight corners, counterclockwise from bottom-left.
            double[] xy = { -b / 2, -d / 2, b / 2, -d / 2, b / 2, -d / 2 + tf, -b / 2 + tw, -d / 2 + tf, -b / 2 + tw, d / 2 - tf, b / 2, d / 2 - tf, b / 2, d / 2, -b / 2, d / 2 };
            // Edge radius on the inner side of each flange tip (corners 2 and 5) and fillets where
            // the flanges meet the web (3 and 4).
            return new List<Curve>() { Outline(pl, xy, new double[] { 0, 0, mEdgeRadius, mFilletRadius, mFilletRadius, mEdgeRadius, 0, 0 }, fillets) };
        }
    }
    [Serializable]
    public class IfcCShapeProfileDef : IfcParameterizedProfileDef
    {
        public double Depth { get; set; }
        public double Width { get; set; }
        public double WallThickness { get; set; }
        public double Girth { get; set; }
        public double InternalFilletRadius { get; set; }
        internal IfcCShapeProfileDef() { }
        public IfcCShapeProfileDef(DatabaseIfc db, string name, double depth, double width, double wallThickness, double girth) : base(db, name)
        {
            Depth = depth;
            Width = width;
            WallThickness = wallThickness;
            Girth = girth;
        }
        internal override string[] ValueNames { get { return new string[] { "Depth", "Width", "WallThickness", "Girth", "InternalFilletRadius" }; } }
        internal override double[] Values
        {
            get { return new double[] { Depth, Width, WallThickness, Girth, InternalFilletRadius }; }
            // Only InternalFilletRadius is passed through Z. The other four are stored as read.
            set { Depth = value[0]; Width = value[1]; WallThickness = value[2]; Girth = value[3]; InternalFilletRadius = Z(value[4]); }
        }
        internal override List<Curve> Outlines(Plane pl, bool fillets)
        {
            // The outer radius ro is the inner radius plus the wall, so outer and inner bends
            // share a centre. With r = 2 and t = 3, ro is 5; with r = 0 every corner is sharp.
            double w = Width, d = Depth, t = WallThickness, g = Girth, r = InternalFilletRadius, ro = r > 0 ? r + t : 0;
            // Twelve corners counterclockwise from bottom-left. The lips of length Girth hang off
            // the right ends of the bottom and top flanges.
            double[] xy = { -w / 2, -d / 2, w / 2, -d / 2, w / 2, -d / 2 + g, w / 2 - t, -d / 2 + g, w / 2 - t, -d / 2 + t, -w / 2 + t, -d / 2 + t,
                -w / 2 + t, d / 2 - t, w / 2 - t, d / 2 - t, w / 2 - t, d / 2 - g, w / 2, d / 2 - g, w / 2, d / 2, -w / 2, d / 2 };
            // ro on the four outer corners, r on the four inner corners, and sharp corners at the
            // lip ends.
            return new List<Curve>() { Outline(pl, xy, new double[] { ro, ro, 0, 0, r, r, r, r, 0, 0, ro, ro }, fillets) };
        }
    }
    [Serializable]
    public class IfcTShapeProfileDef : IfcParameterizedProfileDef
    {
        internal double mDepth = 0, mFlangeWidth = 0, mWebThickness = 0, mFlangeThickness = 0, mFilletRadius = 0, mFlangeEdgeRadius = 0, mWebEdgeRadius = 0;
        internal IfcTShapeProfileDef() { }
        public IfcTShapeProfileDef(DatabaseIfc db, string name, double depth, double flangeWidth, double webThickness, double flangeThickness) : base(db, name)
        {
            mDepth = depth;
            mFlangeWidth = flangeWidth;
            mWebThickness = webThickness;
            mFlangeThickness = flangeThickness;
        }
        internal override string[] ValueNames { get { return new string[] { "Depth", "FlangeWidth", "WebThickness", "FlangeThickness", "FilletRadius", "FlangeEdgeRadius", "WebEdgeRadius", "WebSlope", "FlangeSlope" }; } }
        internal override double[] Values
        {
            get { return new double[] { mDepth, mFlangeWidth, mWebThickness, mFlangeThickness, mFilletRadius, mFlangeEdgeRadius, mWebEdgeRadius, double.NaN, double.NaN }; }
            set { mDepth = value[0]; mFlangeWidth = value[1]; mWebThickness = value[2]; mFlangeThickness = value[3]; mFilletRadius = Z(value[4]); mFlangeEdgeRadius = Z(value[5]); mWebEdgeRadius = Z(value[6]); }
        }
        internal override List<Curve> Outlines(Plane pl, bool fillets)
        {
            double b = mFlangeWidth, d = mDepth, tw = mWebThickness, tf = mFlangeThickness;
            // The web runs up from the bottom and the flange sits on top. There are eight corners,
            // counterclockwise from the web's bottom-left.
            double[] xy = { -tw / 2, -d / 2, tw / 2, -d / 2, tw / 2, d / 2 - tf, b / 2, d / 2 - tf, b / 2, d / 2, -b / 2, d / 2, -b / 2, d / 2 - tf, -tw / 2, d / 2 - tf };
            // Web edge radius at the web foot, fillets at the web-to-flange corners, flange edge
            // radius under the flange tips, and sharp top corners.
            return new List<Curve>() { Outline(pl, xy, new double[] { mWebEdgeRadius, mWebEdgeRadius, mFilletRadius, mFlangeEdgeRadius, 0, 0, mFlangeEdgeRadius, mFilletRadius }, fillets) };
        }
    }
    [Serializable]
    public class IfcZShapeProfileDef : IfcParameterizedProfileDef
    {
        internal double mDepth = 0, mFlangeWidth = 0, mWebThickness = 0, mFlangeThickness = 0, mFilletRadius = 0, mEdgeRadius = 0;
        internal IfcZShapeProfileDef() { }
        public IfcZShapeProfileDef(DatabaseIfc db, string name, double depth, double flangeWidth, double webThickness, double flangeThickness) : base(db, name)
        {
            mDepth = depth;
            mFlangeWidth = flangeWidth;
            mWebThickness = webThickness;
            mFlangeThickness = flangeThickness;
        }
        internal override string[] ValueNames { get { return new string[] { "Depth", "FlangeWidth", "WebThickness", "FlangeThickness", "FilletRadius", "EdgeRadius" }; } }
        internal override double[] Values
        {
            get { return new double[] { mDepth, mFlangeWidth, mWebThickness, mFlangeThickness, mFilletRadius, mEdgeRadius }; }
            set { mDepth = value[0]; mFlangeWidth = value[1]; mWebThickness = value[2]; mFlangeThickness = value[3]; mFilletRadius = Z(value[4]); mEdgeRadius = Z(value[5]); }
        }
        internal override List<Curve> Outlines(Plane pl, bool fillets)
        {
            double b = mFlangeWidth, d = mDepth, tw = mWebThickness, tf = mFlangeThickness;
            // The web is centred on x = 0. The bottom flange reaches left to tw/2 − b and the top
            // flange reaches right to b − tw/2.
            double[] xy = { tw / 2 - b, -d / 2, tw / 2, -d / 2, tw / 2, d / 2 - tf, b - tw / 2, d / 2 - tf, b - tw / 2, d / 2, -tw / 2, d / 2, -tw / 2, -d / 2 + tf, tw / 2 - b, -d / 2 + tf };
            // Fillets on the two web-to-flange corners and edge radii on the inner faces of the
            // two flange tips. The other corners stay sharp.
            return new List<Curve>() { Outline(pl, xy, new double[] { 0, 0, mFilletRadius, mEdgeRadius, 0, 0, mFilletRadius, mEdgeRadius }, fillets) };
        }
    }
    [Serializable]
    public class IfcTrapeziumProfileDef : IfcParameterizedProfileDef
    {
        internal double mBottomXDim = 0, mTopXDim = 0, mYDim = 0, mTopXOffset = 0;
        internal IfcTrapeziumProfileDef() { }
        internal override string[] ValueNames { get { return new string[] { "BottomXDim", "TopXDim", "YDim", "TopXOffset" }; } }
        internal override double[] Values { get { return new double[] { mBottomXDim, mTopXDim, mYDim, mTopXOffset }; } set { mBottomXDim = value[0]; mTopXDim = value[1]; mYDim = value[2]; mTopXOffset = value[3]; } }
        internal override List<Curve> Outlines(Plane pl, bool fillets)
        {
            // The bottom edge is centred, and the top edge starts TopXOffset from the bottom-left
            // corner. With bottom 100, top 60, offset 20 and YDim 50 the corners are (-50,-25),
            // (50,-25), (30,25), (-30,25).
            double[] xy = { -mBottomXDim / 2, -mYDim / 2, mBottomXDim / 2, -mYDim / 2, -mBottomXDim / 2 + mTopXOffset + mTopXDim, mYDim / 2, -mBottomXDim / 2 + mTopXOffset, mYDim / 2 };
            // Null radii, so all four corners stay sharp.
            return new List<Curve>() { Outline(pl, xy, null, fillets) };
        }
    }

    [Serializable]
    public class IfcArbitraryClosedProfileDef : IfcProfileDef
    {
        internal IfcCurve mOuterCurve = null;
        internal IfcArbitraryClosedProfileDef() { }
        /// <summary>
        /// The database comes from the outer curve, which therefore must not be null.
        /// </summary>
        public IfcArbitraryClosedProfileDef(string name, IfcPolyline outerCurve) : base(outerCurve.Database, name) { mOuterCurve = outerCurve; }
        public override List<Curve> Curves(GeometryGenerateOptions options, IfcProduct.GeometryCache cache)
        {
            List<Curve> curves = new List<Curve>();
            // The outline comes from the curve entity's GenerateCurve, and the cache is passed
            // along with it. A null result leaves the list empty.
            Curve c = mOuterCurve == null ? null : mOuterCurve.GenerateCurve(options, cache);
            if (c != null)
                curves.Add(c);
            return curves;
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + Ref(mOuterCurve); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mOuterCurve = Link<IfcCurve>(dict, ParserSTEP.StripLink(str, ref pos, length));
        }
    }
    [Serializable]
    public class IfcArbitraryProfileDefWithVoids : IfcArbitraryClosedProfileDef
    {
        internal List<IfcCurve> mInnerCurves = new List<IfcCurve>();
        internal IfcArbitraryProfileDefWithVoids() { }
        public IfcArbitraryProfileDefWithVoids(string name, IfcPolyline outerCurve, IEnumerable<IfcPolyline> innerCurves) : base(name, outerCurve) { mInnerCurves.AddRange(innerCurves); }
        public override List<Curve> Curves(GeometryGenerateOptions options, IfcProduct.GeometryCache cache)
        {
            List<Curve> curves = base.Curves(options, cache);
            // Voids follow the outer boundary, and voids that produce no curve are dropped. If the
            // outer curve fails, the first void takes its place at index 0.
            curves.AddRange(mInnerCurves.Select(x => x.GenerateCurve(options, cache)).Where(x => x != null));
            return curves;
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + RefList(mInnerCurves); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            // Inner curve links that do not resolve are dropped.
            mInnerCurves = ParserSTEP.StripListLink(str, ref pos, length).Select(x => Link<IfcCurve>(dict, x)).Where(x => x != null).ToList();
        }
    }
    [Serializable]
    public class IfcCompositeProfileDef : IfcProfileDef
    {
        internal List<IfcProfileDef> mProfiles = new List<IfcProfileDef>();
        internal string mLabel = "";
        internal IfcCompositeProfileDef() { }
        /// <summary>
        /// The database is taken from the first profile, so an empty sequence makes First throw
        /// InvalidOperationException.
        /// </summary>
        public IfcCompositeProfileDef(string name, IEnumerable<IfcProfileDef> profiles) : base(profiles.First().Database, name) { mProfiles.AddRange(profiles); }
        public IfcCompositeProfileDef(string name, params IfcProfileDef[] profiles) : this(name, (IEnumerable<IfcProfileDef>)profiles) { }
        public override List<Curve> Curves(GeometryGenerateOptions options, IfcProduct.GeometryCache cache)
        {
            // The curves of every member are concatenated in member order, so Curve returns the
            // first curve of the first member.
            return mProfiles.SelectMany(x => x.Curves(options, cache)).ToList();
        }
        /// <summary>
        /// The member list is followed by Label.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + RefList(mProfiles) + "," + ParserSTEP.Quote(mLabel); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mProfiles = ParserSTEP.StripListLink(str, ref pos, length).Select(x => Link<IfcProfileDef>(dict, x)).Where(x => x != null).ToList();
            mLabel = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
        }
    }
    [Serializable]
    public class IfcDerivedProfileDef : IfcProfileDef
    {
        internal IfcProfileDef mParentProfile = null;
        internal IfcCartesianTransformationOperator2D mOperator = null;
        internal string mLabel = "";
        public IfcProfileDef ParentProfile { get { return mParentProfile; } }
        public IfcCartesianTransformationOperator2D Operator { get { return mOperator; } }
        internal IfcDerivedProfileDef() { }
        /// <summary>
        /// The parent supplies the database and the profile type, so a derived profile is AREA or
        /// CURVE just as its parent is.
        /// </summary>
        protected IfcDerivedProfileDef(IfcProfileDef parent, string name) : base(parent.Database, name) { mParentProfile = parent; mProfileType = parent.mProfileType; }
        public override List<Curve> Curves(GeometryGenerateOptions options, IfcProduct.GeometryCache cache)
        {
            // The parent's curves are transformed in place and returned. Without an operator they
            // come back unchanged.
            List<Curve> curves = mParentProfile == null ? new List<Curve>() : mParentProfile.Curves(options, cache);
            if (mOperator != null)
            {
                Transform t = mOperator.Transform();
                foreach (Curve c in curves)
                    c.Transform(t);
            }
            return curves;
        }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // A mirrored profile writes its operator as *, since the mirror is fixed by the class;
            // other derived profiles write the operator link.
            return base.BuildStringSTEP(release) + "," + Ref(mParentProfile) + "," + (this is IfcMirroredProfileDef ? "*" : Ref(mOperator)) + "," + ParserSTEP.Quote(mLabel);
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mParentProfile = Link<IfcProfileDef>(dict, ParserSTEP.StripLink(str, ref pos, length));
            // The operator field is read as a link id, so * or $ yield no entity to link.
            int op = ParserSTEP.StripLink(str, ref pos, length);
            // Only a positive id replaces mOperator. Otherwise the mirror operator created by
            // IfcMirroredProfileDef's constructors is kept.
            if (op > 0)
                mOperator = Link<IfcCartesianTransformationOperator2D>(dict, op);
            mLabel = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
        }
    }
    /// <summary>
    /// The parent profile mirrored about its y axis (x becomes -x).
    /// </summary>
    [Serializable]
    public class IfcMirroredProfileDef : IfcDerivedProfileDef
    {
        /// <summary>
        /// The parse constructor also sets the mirror operator, because the file carries * in that
        /// position and ParseStep leaves the operator alone.
        /// </summary>
        internal IfcMirroredProfileDef() { mOperator = new IfcCartesianTransformationOperator2D() { mMirrorX = true }; }
        /// <summary>
        /// mMirrorX flips x, so every point (x, y) of the parent's curves becomes (-x, y).
        /// </summary>
        public IfcMirroredProfileDef(IfcProfileDef parent, string name) : base(parent, name) { mOperator = new IfcCartesianTransformationOperator2D() { mMirrorX = true }; }
    }
    [Serializable]
    public class IfcOpenCrossProfileDef : IfcProfileDef
    {
        /// <summary>
        /// The profile type is set to CURVE, so BuildStringSTEP writes .CURVE. unless a parsed file
        /// supplies another value.
        /// </summary>
        internal IfcOpenCrossProfileDef() { mProfileType = "CURVE"; }
    }
}
