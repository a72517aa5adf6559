// Stand-in for the CAD program's SDK: the Curve base class, its enums and CurveProxy; free-form work runs on fine polylines.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;

namespace Rhino.Geometry
{
    public enum CurveEnd
    {
        None = 0,
        Start = 1,
        End = 2,
        Both = 3
    }

    public enum CurveExtensionStyle
    {
        Line = 0,
        Arc = 1,
        Smooth = 2
    }

    public enum CurveKnotStyle
    {
        Uniform = 0,
        Chord = 1,
        ChordSquareRoot = 2,
        UniformPeriodic = 3,
        ChordPeriodic = 4,
        ChordSquareRootPeriodic = 5
    }

    public enum CurveOffsetCornerStyle
    {
        None = 0,
        Sharp = 1,
        Round = 2,
        Smooth = 3,
        Chamfer = 4
    }

    public enum Continuity
    {
        None = 0,
        C0_continuous = 1,
        C1_continuous = 2,
        C2_continuous = 3,
        G1_continuous = 4,
        G2_continuous = 5,
        C0_locus_continuous = 6,
        C1_locus_continuous = 7,
        C2_locus_continuous = 8,
        G1_locus_continuous = 9,
        G2_locus_continuous = 10,
        Cinfinity_continuous = 11,
        Gsmooth_continuous = 12
    }

    [Flags]
    public enum CurveSimplifyOptions
    {
        None = 0,
        SplitAtFullyMultipleKnots = 1,
        RebuildLines = 2,
        RebuildArcs = 4,
        RebuildRationals = 8,
        AdjustG1 = 16,
        Merge = 32,
        All = 63
    }

    public abstract partial class Curve : GeometryBase
    {
        internal const double JoinTol = 1e-8;

        public abstract Interval Domain { get; set; }

        public abstract Point3d PointAt(double t);

        public abstract bool Reverse();

        // Parameters of a polyline that follows the curve closely (ends and kinks included, increasing).
        internal abstract List<double> SampleParameters();

        // Copy of the part [t0, t1] (t0 < t1, both inside the domain).
        internal abstract Curve TrimCore(double t0, double t1);

        // True when the curve is straight between consecutive sample parameters with a linear parameterization.
        internal virtual bool IsPiecewiseLinear
        {
            get { return false; }
        }

        // Interior parameters where the tangent jumps.
        internal virtual List<double> KinkParameters()
        {
            return new List<double>();
        }

        /// <summary>
        /// The base reports degree 3 for any subclass that does not override it, whatever the
        /// curve's real shape, unlike RhinoCommon, where Degree always gives the actual degree of
        /// the curve.
        /// </summary>
        public virtual int Degree
        {
            get { return 3; }
        }

        public virtual int SpanCount
        {
            get { return 1; }
        }

        public virtual bool IsPeriodic
        {
            get { return false; }
        }

        public virtual bool IsDeformable
        {
            get { return false; }
        }

        public virtual bool MakeDeformable()
        {
            // This only reports IsDeformable and never changes the curve, so the base always
            // answers false. In RhinoCommon, MakeDeformable converts a curve that is not
            // deformable into a deformable form and returns true when that works.
            return IsDeformable;
        }

        public override bool IsValid
        {
            get { return Domain.IsIncreasing && PointAtStart.IsValid && PointAtEnd.IsValid; }
        }

        public Point3d PointAtStart
        {
            get { return PointAt(Domain.T0); }
        }

        public Point3d PointAtEnd
        {
            get { return PointAt(Domain.T1); }
        }

        public Vector3d TangentAtStart
        {
            get { return TangentAt(Domain.T0); }
        }

        public Vector3d TangentAtEnd
        {
            get { return TangentAt(Domain.T1); }
        }

        public virtual bool IsClosed
        {
            get
            {
                if (PointAtStart.DistanceTo(PointAtEnd) > RhinoMath.ZeroTolerance)
                {
                    return false;
                }
                // a closed curve needs points away from its start
                List<Point3d> pts = SamplePoints();
                Point3d s = PointAtStart;
                double far = 0;
                foreach (Point3d p in pts)
                {
                    far = Math.Max(far, p.DistanceTo(s));
                }
                return far > RhinoMath.ZeroTolerance && pts.Count >= 3;
            }
        }

        // Unit tangent; from above except at the end of the domain.
        public virtual Vector3d TangentAt(double t)
        {
            Interval d = Domain;
            // The tangent here is a one-sided difference quotient with a step of 1e-7 of the
            // domain length, so it is only approximate. RhinoCommon evaluates the exact first
            // derivative of the curve.
            double h = Math.Max(1e-9, Math.Abs(d.Length) * 1e-7);
            Vector3d v;
            if (t + h <= d.T1)
            {
                v = PointAt(t + h) - PointAt(t);
            }
            else
            {
                v = PointAt(t) - PointAt(t - h);
            }
            v.Unitize();
            return v;
        }

        public virtual Vector3d DerivativeAt(double t)
        {
            Interval d = Domain;
            double h = Math.Max(1e-9, Math.Abs(d.Length) * 1e-6);
            double a = Math.Max(d.T0, t - h), b = Math.Min(d.T1, t + h);
            return (PointAt(b) - PointAt(a)) / (b - a);
        }

        public Vector3d CurvatureAt(double t)
        {
            Interval d = Domain;
            double h = Math.Max(1e-7, Math.Abs(d.Length) * 1e-4);
            double a = Math.Max(d.T0, t - h), b = Math.Min(d.T1, t + h);
            double m = 0.5 * (a + b);
            Vector3d d1 = (PointAt(b) - PointAt(a)) / (b - a);
            Vector3d d2 = (new Vector3d(PointAt(b)) - 2 * new Vector3d(PointAt(m)) + new Vector3d(PointAt(a))) / (0.25 * (b - a) * (b - a));
            double l2 = d1.SquareLength;
            if (l2 <= 0)
            {
                return Vector3d.Zero;
            }
            Vector3d tan = d1 / Math.Sqrt(l2);
            return (d2 - (d2 * tan) * tan) / l2;
        }

        public virtual Curve DuplicateCurve()
        {
            return (Curve)Duplicate();
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            // The accurate argument is ignored, and the box always encloses the sample points
            // only. RhinoCommon gives a tight box when accurate is true and may give a looser box,
            // for example from control points, when it is false.
            return new BoundingBox(SamplePoints());
        }

        public override BoundingBox GetBoundingBox(Plane plane)
        {
            Transform x = Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, plane);
            return new BoundingBox(SamplePoints().Select(p => x.Apply(p)));
        }

        internal List<Point3d> SamplePoints()
        {
            return SampleParameters().Select(PointAt).ToList();
        }

        // ----- length -----

        public virtual double GetLength()
        {
            return LengthOver(SampleParameters());
        }

        // Chord sum over the parameters; for curved pieces refined by Richardson extrapolation (chord error ~ h^2).
        internal double LengthOver(List<double> ts)
        {
            double coarse = ChordSum(ts);
            if (IsPiecewiseLinear)
            {
                return coarse;
            }
            double fine = ChordSum(Densify(ts, 2));
            return fine + (fine - coarse) / 3.0;
        }

        double ChordSum(List<double> ts)
        {
            double l = 0;
            Point3d prev = PointAt(ts[0]);
            for (int i = 1; i < ts.Count; i++)
            {
                Point3d p = PointAt(ts[i]);
                l += prev.DistanceTo(p);
                prev = p;
            }
            return l;
        }

        public double GetLength(Interval subdomain)
        {
            double a = Math.Max(Domain.T0, subdomain.Min), b = Math.Min(Domain.T1, subdomain.Max);
            if (b <= a)
            {
                return 0.0;
            }
            List<double> ts = new List<double> { a };
            ts.AddRange(SampleParameters().Where(t => t > a && t < b));
            ts.Add(b);
            return LengthOver(ts);
        }

        // Cumulative lengths over (densified) sample parameters, scaled to the refined total.
        internal void LengthTable(out List<double> ts, out List<double> lens)
        {
            ts = SampleParameters();
            if (!IsPiecewiseLinear)
            {
                ts = Densify(ts, 2);
            }
            lens = new List<double> { 0 };
            Point3d prev = PointAt(ts[0]);
            for (int i = 1; i < ts.Count; i++)
            {
                Point3d p = PointAt(ts[i]);
                lens.Add(lens[i - 1] + prev.DistanceTo(p));
                prev = p;
            }
            double total = lens[lens.Count - 1];
            double exact = GetLength();
            if (total > 0 && exact > 0 && Math.Abs(exact - total) > 0)
            {
                double f = exact / total;
                for (int i = 0; i < lens.Count; i++)
                {
                    lens[i] *= f;
                }
            }
        }

        internal static double ParameterAtLength(List<double> ts, List<double> lens, double s)
        {
            if (s <= 0)
            {
                return ts[0];
            }
            if (s >= lens[lens.Count - 1])
            {
                return ts[ts.Count - 1];
            }
            int lo = 0, hi = lens.Count - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (lens[mid] <= s) lo = mid;
                else hi = mid;
            }
            double seg = lens[hi] - lens[lo];
            double f = seg <= 0 ? 0 : (s - lens[lo]) / seg;
            return ts[lo] + f * (ts[hi] - ts[lo]);
        }

        public bool LengthParameter(double segmentLength, out double t)
        {
            List<double> ts, lens;
            LengthTable(out ts, out lens);
            t = ParameterAtLength(ts, lens, segmentLength);
            return segmentLength >= -RhinoMath.ZeroTolerance && segmentLength <= lens[lens.Count - 1] + RhinoMath.SqrtEpsilon;
        }

        public bool NormalizedLengthParameter(double s, out double t)
        {
            return LengthParameter(s * GetLength(), out t);
        }

        public Point3d PointAtLength(double length)
        {
            double t;
            LengthParameter(length, out t);
            return PointAt(t);
        }

        public Point3d PointAtNormalizedLength(double length)
        {
            double t;
            NormalizedLengthParameter(length, out t);
            return PointAt(t);
        }

        // ----- division -----

        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            Point3d[] pts;
            return DivideByCount(segmentCount, includeEnds, out pts);
        }

        public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
        {
            points = null;
            if (segmentCount < 1)
            {
                return null;
            }
            List<double> ts, lens;
            LengthTable(out ts, out lens);
            double total = lens[lens.Count - 1];
            bool closed = IsClosed;
            List<double> r = new List<double>();
            int last = closed ? segmentCount - 1 : segmentCount;
            for (int i = 0; i <= last; i++)
            {
                if (!includeEnds && (i == 0 || i == segmentCount))
                {
                    continue;
                }
                double t = i == 0 ? Domain.T0 : (i == segmentCount ? Domain.T1 : ParameterAtLength(ts, lens, total * i / segmentCount));
                r.Add(t);
            }
            points = r.Select(PointAt).ToArray();
            return r.ToArray();
        }

        public double[] DivideByLength(double segmentLength, bool includeEnds)
        {
            Point3d[] pts;
            return DivideByLength(segmentLength, includeEnds, false, out pts);
        }

        public double[] DivideByLength(double segmentLength, bool includeEnds, bool reverse)
        {
            Point3d[] pts;
            return DivideByLength(segmentLength, includeEnds, reverse, out pts);
        }

        public double[] DivideByLength(double segmentLength, bool includeEnds, bool reverse, out Point3d[] points)
        {
            points = null;
            if (!(segmentLength > 0))
            {
                return null;
            }
            Curve c = this;
            if (reverse)
            {
                c = DuplicateCurve();
                c.Reverse();
            }
            List<double> ts, lens;
            c.LengthTable(out ts, out lens);
            double total = lens[lens.Count - 1];
            if (total < segmentLength - RhinoMath.SqrtEpsilon)
            {
                return null;
            }
            List<double> r = new List<double>();
            int n = (int)Math.Floor(total / segmentLength + 1e-9);
            for (int i = includeEnds ? 0 : 1; i <= n; i++)
            {
                double s = i * segmentLength;
                if (i == n && Math.Abs(s - total) <= 1e-9 * Math.Max(1, total) && !includeEnds)
                {
                    continue;
                }
                r.Add(ParameterAtLength(ts, lens, Math.Min(s, total)));
            }
            if (reverse)
            {
                // parameters on this curve: the reversed copy runs over [-b, -a]
                r = r.Select(t => -t).ToList();
            }
            points = r.Select(PointAt).ToArray();
            return r.ToArray();
        }

        // ----- closest point -----

        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            return ClosestPoint(testPoint, out t, 0.0);
        }

        public virtual bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
        {
            List<double> ts = SampleParameters();
            List<Point3d> pts = ts.Select(PointAt).ToList();
            t = ts[0];
            double best = double.MaxValue;
            int bi = 0;
            if (pts.Count == 1)
            {
                best = pts[0].DistanceToSquared(testPoint);
            }
            for (int i = 0; i < pts.Count - 1; i++)
            {
                Line l = new Line(pts[i], pts[i + 1]);
                double f = Math.Max(0, Math.Min(1, l.ClosestParameter(testPoint)));
                double d = l.PointAt(f).DistanceToSquared(testPoint);
                if (d < best)
                {
                    best = d;
                    bi = i;
                    t = ts[i] + f * (ts[i + 1] - ts[i]);
                }
            }
            if (!IsPiecewiseLinear && pts.Count > 1)
            {
                double a = ts[Math.Max(0, bi - 1)], b = ts[Math.Min(ts.Count - 1, bi + 2)];
                t = RefineClosest(testPoint, a, b, t);
                best = PointAt(t).DistanceToSquared(testPoint);
            }
            if (maximumDistance > 0 && Math.Sqrt(best) > maximumDistance)
            {
                return false;
            }
            return true;
        }

        // Golden section search for the nearest point inside [a, b], starting from the guess t0.
        internal double RefineClosest(Point3d p, double a, double b, double t0)
        {
            double g = (Math.Sqrt(5) - 1) / 2;
            double bestT = t0, bestD = PointAt(t0).DistanceToSquared(p);
            double x1 = b - g * (b - a), x2 = a + g * (b - a);
            double f1 = PointAt(x1).DistanceToSquared(p), f2 = PointAt(x2).DistanceToSquared(p);
            for (int i = 0; i < 80 && b - a > 1e-15 * Math.Max(1, Math.Abs(b)); i++)
            {
                if (f1 < f2)
                {
                    b = x2;
                    x2 = x1;
                    f2 = f1;
                    x1 = b - g * (b - a);
                    f1 = PointAt(x1).DistanceToSquared(p);
                }
                else
                {
                    a = x1;
                    x1 = x2;
                    f1 = f2;
                    x2 = a + g * (b - a);
                    f2 = PointAt(x2).DistanceToSquared(p);
                }
            }
            double tm = 0.5 * (a + b);
            double dm = PointAt(tm).DistanceToSquared(p);
            return dm <= bestD ? tm : bestT;
        }

        // ----- shape queries -----

        public virtual bool TryGetPolyline(out Polyline polyline)
        {
            // The base never finds a polyline, so a curve type that does not override this reports
            // false even when it is straight between corners. RhinoCommon detects a polyline shape
            // on any curve type.
            polyline = null;
            return false;
        }

        public bool IsPolyline()
        {
            Polyline p;
            return TryGetPolyline(out p);
        }

        public bool IsLinear()
        {
            return IsLinear(RhinoMath.ZeroTolerance);
        }

        public virtual bool IsLinear(double tolerance)
        {
            Point3d a = PointAtStart, b = PointAtEnd;
            if (a.DistanceTo(b) <= tolerance)
            {
                return false;
            }
            Line l = new Line(a, b);
            foreach (Point3d p in SamplePoints())
            {
                if (l.DistanceTo(p, true) > tolerance)
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsPlanar()
        {
            return IsPlanar(RhinoMath.ZeroTolerance);
        }

        public bool IsPlanar(double tolerance)
        {
            Plane p;
            return TryGetPlane(out p, tolerance);
        }

        public bool TryGetPlane(out Plane plane)
        {
            return TryGetPlane(out plane, RhinoMath.ZeroTolerance);
        }

        // Plane through the start point; its normal prefers world +Z (then +Y, +X).
        public virtual bool TryGetPlane(out Plane plane, double tolerance)
        {
            List<Point3d> pts = SamplePoints();
            double dev;
            Plane fit;
            PlaneFitResult r = Plane.FitPlaneToPoints(pts, out fit, out dev);
            plane = Plane.Unset;
            if (r == PlaneFitResult.Failure)
            {
                return false;
            }
            Vector3d n = fit.ZAxis;
            if (r == PlaneFitResult.Inconclusive)
            {
                // straight: choose a plane containing the line, as flat to world XY as possible
                Vector3d dir = PointAtEnd - PointAtStart;
                if (!dir.Unitize())
                {
                    dir = fit.XAxis;
                }
                Vector3d side = Vector3d.CrossProduct(Vector3d.ZAxis, dir);
                if (!side.Unitize())
                {
                    side = Vector3d.CrossProduct(Vector3d.YAxis, dir);
                    side.Unitize();
                }
                n = Vector3d.CrossProduct(dir, side);
            }
            else if (dev > tolerance)
            {
                return false;
            }
            plane = OrientedPlane(PointAtStart, n);
            return true;
        }

        internal static Plane OrientedPlane(Point3d origin, Vector3d n)
        {
            n.Unitize();
            double z = n.Z, y = n.Y, x = n.X;
            if (z < -1e-12 || (Math.Abs(z) <= 1e-12 && (y < -1e-12 || (Math.Abs(y) <= 1e-12 && x < 0))))
            {
                n = -n;
            }
            Vector3d xa = Vector3d.XAxis - (Vector3d.XAxis * n) * n;
            if (xa.Length < 1e-9)
            {
                xa = Vector3d.YAxis - (Vector3d.YAxis * n) * n;
            }
            xa.Unitize();
            return new Plane(origin, xa, Vector3d.CrossProduct(n, xa));
        }

        public virtual bool TryGetArc(out Arc arc, double tolerance)
        {
            arc = Arc.Unset;
            Interval d = Domain;
            Arc a = new Arc(PointAtStart, PointAt(d.Mid), PointAtEnd);
            if (IsClosed)
            {
                Circle c;
                if (TryGetCircle(out c, tolerance))
                {
                    arc = new Arc(c, 2 * Math.PI);
                    return true;
                }
                return false;
            }
            if (!a.IsValid)
            {
                return false;
            }
            foreach (Point3d p in SamplePoints())
            {
                if (a.ClosestPoint(p).DistanceTo(p) > tolerance)
                {
                    return false;
                }
            }
            arc = a;
            return true;
        }

        public virtual bool TryGetCircle(out Circle circle, double tolerance)
        {
            circle = Circle.Unset;
            if (!IsClosed)
            {
                return false;
            }
            Interval d = Domain;
            Circle c = new Circle(PointAt(d.T0), PointAt(d.ParameterAt(1.0 / 3)), PointAt(d.ParameterAt(2.0 / 3)));
            if (!c.IsValid)
            {
                return false;
            }
            foreach (Point3d p in SamplePoints())
            {
                if (Math.Abs(c.Center.DistanceTo(p) - c.Radius) > tolerance || Math.Abs(c.Plane.DistanceTo(p)) > tolerance)
                {
                    return false;
                }
            }
            circle = c;
            return true;
        }

        public bool TryGetCircle(out Circle circle)
        {
            return TryGetCircle(out circle, RhinoMath.ZeroTolerance);
        }

        public bool IsArc(double tolerance)
        {
            Arc a;
            return TryGetArc(out a, tolerance);
        }

        public bool IsCircle(double tolerance)
        {
            Circle c;
            return TryGetCircle(out c, tolerance);
        }

        public PointContainment Contains(Point3d testPoint)
        {
            return Contains(testPoint, Plane.WorldXY, RhinoMath.ZeroTolerance);
        }

        public PointContainment Contains(Point3d testPoint, Plane plane)
        {
            return Contains(testPoint, plane, RhinoMath.ZeroTolerance);
        }

        // Point in closed planar curve, measured in the plane (crossing count on the fine polyline).
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed)
            {
                return PointContainment.Unset;
            }
            Transform x = Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, plane);
            List<Point3d> pts = SamplePoints().Select(p => x.Apply(p)).ToList();
            Point3d q = x.Apply(testPoint);
            q.Z = 0;
            bool inside = false;
            double tol = Math.Max(tolerance, RhinoMath.ZeroTolerance);
            for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
            {
                Point3d a = pts[i], b = pts[j];
                a.Z = 0;
                b.Z = 0;
                if (new Line(a, b).DistanceTo(q, true) <= tol)
                {
                    return PointContainment.Coincident;
                }
                if ((a.Y > q.Y) != (b.Y > q.Y))
                {
                    double xc = (b.X - a.X) * (q.Y - a.Y) / (b.Y - a.Y) + a.X;
                    if (q.X < xc)
                    {
                        inside = !inside;
                    }
                }
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }

        // ----- trimming and splitting -----

        public Curve Trim(Interval domain)
        {
            return Trim(domain.T0, domain.T1);
        }

        public Curve Trim(double t0, double t1)
        {
            Interval d = Domain;
            double eps = 1e-12 * Math.Max(1.0, Math.Abs(d.T0) + Math.Abs(d.T1));
            t0 = Math.Max(d.T0, Math.Min(d.T1, t0));
            t1 = Math.Max(d.T0, Math.Min(d.T1, t1));
            if (Math.Abs(t1 - t0) <= eps)
            {
                return null;
            }
            if (t0 < t1)
            {
                return TrimCore(t0, t1);
            }
            if (!IsClosed)
            {
                return null;
            }
            // wraps over the seam of a closed curve
            Curve a = t0 < d.T1 - eps ? TrimCore(t0, d.T1) : null;
            Curve b = t1 > d.T0 + eps ? TrimCore(d.T0, t1) : null;
            if (a == null) return b;
            if (b == null) return a;
            PolyCurve pc = new PolyCurve();
            pc.AppendSegment(a);
            pc.AppendSegment(b);
            return pc;
        }

        // ----- end points -----

        public virtual bool SetStartPoint(Point3d point)
        {
            // Both end-point setters in the base do nothing and return false, and MakeClosed
            // depends on SetEndPoint. RhinoCommon moves the end of most curve types and returns
            // true.
            return false;
        }

        public virtual bool SetEndPoint(Point3d point)
        {
            return false;
        }

        public bool IsClosable(double tolerance)
        {
            return IsClosable(tolerance, 0.0, 10.0);
        }

        public bool IsClosable(double tolerance, double minimumAbsoluteSize, double minimumRelativeSize)
        {
            if (IsClosed)
            {
                return false;
            }
            double gap = PointAtStart.DistanceTo(PointAtEnd);
            if (gap > tolerance)
            {
                return false;
            }
            Interval d = Domain;
            double chord = 0;
            Point3d prev = PointAt(d.T0);
            for (int i = 1; i <= 6; i++)
            {
                Point3d p = PointAt(d.ParameterAt(i / 6.0));
                chord += prev.DistanceTo(p);
                prev = p;
            }
            return chord > minimumAbsoluteSize && chord > minimumRelativeSize * gap;
        }

        public virtual bool MakeClosed(double tolerance)
        {
            if (IsClosed)
            {
                return true;
            }
            double gap = PointAtStart.DistanceTo(PointAtEnd);
            if (tolerance > 0 && gap > tolerance)
            {
                return false;
            }
            return SetEndPoint(PointAtStart);
        }

        public virtual bool ChangeClosedCurveSeam(double t)
        {
            // The base never moves the seam and returns false for every curve. RhinoCommon moves
            // the seam of a closed curve to t.
            return false;
        }

        // For a seam change at t: the closed curve's piece from t to its end (a), from its start to t (b), and its domain;
        // false when the curve is open or t is not inside the domain.
        internal bool SplitAtSeam(double t, out Curve a, out Curve b, out Interval d)
        {
            a = b = null;
            d = Interval.Unset;
            if (!IsClosed)
            {
                return false;
            }
            d = Domain;
            if (t <= d.T0 || t >= d.T1)
            {
                return false;
            }
            a = TrimCore(t, d.T1);
            b = TrimCore(d.T0, t);
            return true;
        }

        // ----- discontinuities -----

        public bool GetNextDiscontinuity(Continuity continuityType, double t0, double t1, out double t)
        {
            t = RhinoMath.UnsetValue;
            List<double> cand = new List<double>();
            bool locus = continuityType >= Continuity.C0_locus_continuous && continuityType <= Continuity.G2_locus_continuous;
            if (continuityType != Continuity.C0_continuous && continuityType != Continuity.C0_locus_continuous)
            {
                cand.AddRange(KinkParameters());
            }
            cand.AddRange(GapParameters());
            if (continuityType == Continuity.C2_continuous || continuityType == Continuity.C2_locus_continuous || continuityType == Continuity.G2_continuous || continuityType == Continuity.G2_locus_continuous)
            {
                cand.AddRange(CurvatureBreaks());
            }
            if (locus && !IsClosed)
            {
                cand.Add(Domain.T1);
            }
            double lo = Math.Min(t0, t1), hi = Math.Max(t0, t1);
            IEnumerable<double> hits = cand.Where(x => x > lo && x <= hi);
            if (t0 > t1)
            {
                hits = cand.Where(x => x >= lo && x < hi);
            }
            List<double> h = hits.ToList();
            if (h.Count == 0)
            {
                return false;
            }
            t = t0 <= t1 ? h.Min() : h.Max();
            return true;
        }

        internal virtual List<double> GapParameters()
        {
            return new List<double>();
        }

        internal virtual List<double> CurvatureBreaks()
        {
            return new List<double>();
        }

        // ----- conversion -----

        public virtual NurbsCurve ToNurbsCurve()
        {
            // The base gives NurbsCurve.FitThrough, a fit through the curve, not an exact
            // conversion. RhinoCommon returns an exact NURBS form of the curve.
            return NurbsCurve.FitThrough(this);
        }

        // Lines where the curve is straight, arcs where three-point arcs fit within tolerance.
        public PolyCurve ToArcsAndLines(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
        {
            // The minimumLength argument is never read. The greedy run from sample i grows only
            // while every sample in between stays within tolerance, and it stops at the first
            // failure or at a piece longer than maximumLength; a maximumLength of 0 sets no limit.
            // RhinoCommon also keeps pieces from being shorter than minimumLength.
            List<double> ts = SampleParameters();
            PolyCurve pc = new PolyCurve();
            int i = 0;
            while (i < ts.Count - 1)
            {
                int best = i + 1;
                Curve bestCurve = new LineCurve(PointAt(ts[i]), PointAt(ts[i + 1]));
                for (int j = i + 2; j < ts.Count; j++)
                {
                    Point3d a = PointAt(ts[i]), b = PointAt(ts[j]);
                    Curve cand = null;
                    bool ok = true;
                    Line l = new Line(a, b);
                    for (int k = i + 1; k < j && ok; k++)
                    {
                        ok = l.DistanceTo(PointAt(ts[k]), true) <= tolerance;
                    }
                    if (ok)
                    {
                        cand = new LineCurve(a, b);
                    }
                    else
                    {
                        Arc arc = new Arc(a, PointAt(0.5 * (ts[i] + ts[j])), b);
                        ok = arc.IsValid;
                        for (int k = i + 1; k < j && ok; k++)
                        {
                            Point3d p = PointAt(ts[k]);
                            ok = arc.ClosestPoint(p).DistanceTo(p) <= tolerance && TurnAngle(ts[k - 1], ts[k], ts[k + 1]) <= Math.Max(angleTolerance, RhinoMath.ToRadians(1));
                        }
                        if (ok)
                        {
                            cand = new ArcCurve(arc);
                        }
                    }
                    if (cand == null || (maximumLength > 0 && cand.GetLength() > maximumLength))
                    {
                        break;
                    }
                    best = j;
                    bestCurve = cand;
                }
                pc.Append(bestCurve);
                i = best;
            }
            return pc;
        }

        // Angle the curve turns through at t, between the directions just before and just after it (a kink gives its corner angle).
        private double TurnAngle(double tPrev, double t, double tNext)
        {
            double d = 1e-4 * Math.Min(t - tPrev, tNext - t);
            Point3d p = PointAt(t);
            Vector3d before = p - PointAt(t - d), after = PointAt(t + d) - p;
            return before.IsZero || after.IsZero ? 0 : Vector3d.VectorAngle(before, after);
        }

        // Merges straight runs into lines and arc-like runs into arcs.
        public Curve Simplify(CurveSimplifyOptions options, double distanceTolerance, double angleToleranceRadians)
        {
            // The options flags are ignored. The result comes only from ToArcsAndLines, with no
            // minimum length and no maximum length. One piece is returned as a copy of that
            // segment, all-straight pieces become a PolylineCurve, and anything else stays a
            // PolyCurve. RhinoCommon applies only the steps that the options select.
            PolyCurve pc = ToArcsAndLines(distanceTolerance, angleToleranceRadians, 0, 0);
            if (pc.SegmentCount == 1)
            {
                return pc.SegmentCurve(0).DuplicateCurve();
            }
            Polyline pl;
            if (pc.TryGetPolyline(out pl))
            {
                return new PolylineCurve(pl);
            }
            return pc;
        }

        // Least-squares style fit: a cubic (or given degree) interpolation through a thinned set of points on the curve.
        public Curve Fit(int degree, double fitTolerance, double angleTolerance)
        {
            // The fitTolerance and angleTolerance arguments are ignored. The curve interpolates n
            // points that are evenly spaced by length, so n, not the tolerance, sets how closely
            // it follows. For example, degree 3 with SpanCount 1 and at least 8 samples gives n =
            // 8.
            List<double> ts = SampleParameters();
            int n = Math.Max(degree + 1, Math.Min(ts.Count, 4 * SpanCount + degree + 1));
            List<Point3d> pts = new List<Point3d>();
            List<double> lts, lens;
            LengthTable(out lts, out lens);
            double total = lens[lens.Count - 1];
            for (int i = 0; i < n; i++)
            {
                pts.Add(PointAt(ParameterAtLength(lts, lens, total * i / (n - 1))));
            }
            return NurbsCurve.Interpolate(pts, Math.Max(1, degree), CurveKnotStyle.Chord, Vector3d.Unset, Vector3d.Unset);
        }
    }

    // A curve that stands for another one (edges and trims of a brep derive from it).
    public class CurveProxy : Curve
    {
        Curve m_curve;

        protected CurveProxy()
        {
        }

        protected CurveProxy(Curve curve)
        {
            m_curve = curve;
        }

        protected Curve ProxyCurve
        {
            get { return m_curve; }
            set { m_curve = value; }
        }

        public override Interval Domain
        {
            get { return m_curve == null ? Interval.Unset : m_curve.Domain; }
            set
            {
                if (m_curve != null)
                {
                    m_curve.Domain = value;
                }
            }
        }

        public override bool IsValid
        {
            get { return m_curve != null && m_curve.IsValid; }
        }

        public override int Degree
        {
            get { return m_curve.Degree; }
        }

        public override bool IsClosed
        {
            get { return m_curve != null && m_curve.IsClosed; }
        }

        public override Point3d PointAt(double t)
        {
            return m_curve.PointAt(t);
        }

        public override Vector3d TangentAt(double t)
        {
            return m_curve.TangentAt(t);
        }

        public override bool Reverse()
        {
            return m_curve.Reverse();
        }

        internal override List<double> SampleParameters()
        {
            return m_curve.SampleParameters();
        }

        internal override Curve TrimCore(double t0, double t1)
        {
            return m_curve.TrimCore(t0, t1);
        }

        internal override bool IsPiecewiseLinear
        {
            get { return m_curve.IsPiecewiseLinear; }
        }

        internal override List<double> KinkParameters()
        {
            return m_curve.KinkParameters();
        }

        public override double GetLength()
        {
            return m_curve.GetLength();
        }

        public override bool TryGetPolyline(out Polyline polyline)
        {
            return m_curve.TryGetPolyline(out polyline);
        }

        public override NurbsCurve ToNurbsCurve()
        {
            return m_curve.ToNurbsCurve();
        }

        public override Curve DuplicateCurve()
        {
            return m_curve.DuplicateCurve();
        }

        public override GeometryBase Duplicate()
        {
            return m_curve.DuplicateCurve();
        }

        public override bool Transform(Transform xform)
        {
            return m_curve.Transform(xform);
        }
    }
}
