// Stand-in for the CAD program's SDK: curve, line, plane and sphere intersections (free-form curves on fine polylines, refined on the curves).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public enum IntersectionEventType
    {
        Point = 1,
        Overlap = 2
    }

    public enum LineSphereIntersection
    {
        None = 0,
        Single = 1,
        Multiple = 2
    }

    public enum SphereSphereIntersection
    {
        None = 0,
        Point = 1,
        Circle = 2,
        Overlap = 3
    }

    /// <summary>
    /// Only the first point and parameter on each curve, plus the overlap interval on curve A, are
    /// exposed here. The A2, B2 and b1 fields are filled but cannot be read from outside.
    /// RhinoCommon's IntersectionEvent also offers PointA2, PointB2 and OverlapB.
    /// </summary>
    public class IntersectionEvent
    {
        internal IntersectionEventType m_type = IntersectionEventType.Point;
        internal Point3d m_pA, m_pA2, m_pB, m_pB2;
        internal double m_a0, m_a1, m_b0, m_b1;

        public bool IsPoint
        {
            get { return m_type == IntersectionEventType.Point; }
        }

        public bool IsOverlap
        {
            get { return m_type == IntersectionEventType.Overlap; }
        }

        public Point3d PointA { get { return m_pA; } }
        public Point3d PointB { get { return m_pB; } }
        public double ParameterA { get { return m_a0; } }
        public double ParameterB { get { return m_b0; } }
        public Interval OverlapA { get { return new Interval(m_a0, m_a1); } }

        public override string ToString()
        {
            return IsPoint ? "Point " + m_pA : "Overlap " + OverlapA;
        }
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        readonly List<IntersectionEvent> m_events;

        internal CurveIntersections(List<IntersectionEvent> events)
        {
            m_events = events;
        }

        public int Count
        {
            get { return m_events.Count; }
        }

        public IntersectionEvent this[int index]
        {
            get { return m_events[index]; }
        }

        public IEnumerator<IntersectionEvent> GetEnumerator()
        {
            return m_events.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static partial class Intersection
    {
        // ----- lines and planes -----

        public static bool LineLine(Line lineA, Line lineB, out double a, out double b)
        {
            Vector3d u = lineA.Direction, v = lineB.Direction, w = lineA.From - lineB.From;
            double aa = u * u, bb = u * v, cc = v * v, dd = u * w, ee = v * w;
            double den = aa * cc - bb * bb;
            if (aa <= 0 || cc <= 0 || den <= 1e-24 * aa * cc)
            {
                a = b = 0;
                return false;
            }
            a = (bb * ee - cc * dd) / den;
            b = (aa * ee - bb * dd) / den;
            return true;
        }

        public static bool LineLine(Line lineA, Line lineB, out double a, out double b, double tolerance, bool finiteSegments)
        {
            if (finiteSegments)
            {
                SegmentSegment(lineA.From, lineA.To, lineB.From, lineB.To, out a, out b);
            }
            else if (!LineLine(lineA, lineB, out a, out b))
            {
                return false;
            }
            if (tolerance > 0)
            {
                return lineA.PointAt(a).DistanceTo(lineB.PointAt(b)) <= tolerance;
            }
            return true;
        }

        // Closest points of two finite segments (parameters in [0, 1]).
        internal static void SegmentSegment(Point3d p1, Point3d q1, Point3d p2, Point3d q2, out double s, out double t)
        {
            Vector3d d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            double a = d1 * d1, e = d2 * d2, f = d2 * r;
            if (a <= 1e-300 && e <= 1e-300)
            {
                s = t = 0;
                return;
            }
            if (a <= 1e-300)
            {
                s = 0;
                t = Clamp01(f / e);
                return;
            }
            double c = d1 * r;
            if (e <= 1e-300)
            {
                t = 0;
                s = Clamp01(-c / a);
                return;
            }
            double b = d1 * d2;
            double den = a * e - b * b;
            s = den > 1e-14 * a * e ? Clamp01((b * f - c * e) / den) : 0.0;
            t = (b * s + f) / e;
            if (t < 0)
            {
                t = 0;
                s = Clamp01(-c / a);
            }
            else if (t > 1)
            {
                t = 1;
                s = Clamp01((b - c) / a);
            }
        }

        static double Clamp01(double x)
        {
            return x < 0 ? 0 : (x > 1 ? 1 : x);
        }

        public static bool LinePlane(Line line, Plane plane, out double lineParameter)
        {
            Vector3d d = line.Direction;
            double den = d * plane.ZAxis;
            if (Math.Abs(den) <= 1e-14 * d.Length)
            {
                lineParameter = 0;
                return false;
            }
            lineParameter = ((plane.Origin - line.From) * plane.ZAxis) / den;
            return true;
        }

        // Line (taken as infinite) through a box: the parameter chord inside it.
        public static bool LineBox(Line line, BoundingBox box, double tolerance, out Interval lineParameters)
        {
            lineParameters = Interval.Unset;
            if (!box.IsValid)
            {
                return false;
            }
            box.Inflate(Math.Max(0, tolerance));
            double t0 = double.NegativeInfinity, t1 = double.PositiveInfinity;
            Vector3d d = line.Direction;
            for (int k = 0; k < 3; k++)
            {
                double o = line.From[k], dk = d[k], lo = box.Min[k], hi = box.Max[k];
                if (Math.Abs(dk) < 1e-300)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }
                double a = (lo - o) / dk, b = (hi - o) / dk;
                if (a > b)
                {
                    double x = a;
                    a = b;
                    b = x;
                }
                t0 = Math.Max(t0, a);
                t1 = Math.Min(t1, b);
                if (t0 > t1)
                {
                    return false;
                }
            }
            lineParameters = new Interval(t0, t1);
            return true;
        }

        public static LineSphereIntersection LineSphere(Line line, Sphere sphere, out Point3d intersectionPoint1, out Point3d intersectionPoint2)
        {
            intersectionPoint1 = intersectionPoint2 = Point3d.Unset;
            Vector3d d = line.Direction;
            Vector3d f = line.From - sphere.Center;
            double a = d * d, b = 2 * (f * d), c = f * f - sphere.Radius * sphere.Radius;
            if (a <= 0)
            {
                return LineSphereIntersection.None;
            }
            double disc = b * b - 4 * a * c;
            double eps = 1e-12 * Math.Max(1, b * b);
            if (disc < -eps)
            {
                // no hit: the nearest points
                double t = -b / (2 * a);
                intersectionPoint1 = line.PointAt(t);
                intersectionPoint2 = sphere.ClosestPoint(intersectionPoint1);
                return LineSphereIntersection.None;
            }
            if (Math.Abs(disc) <= eps)
            {
                intersectionPoint1 = intersectionPoint2 = line.PointAt(-b / (2 * a));
                return LineSphereIntersection.Single;
            }
            double sq = Math.Sqrt(disc);
            intersectionPoint1 = line.PointAt((-b - sq) / (2 * a));
            intersectionPoint2 = line.PointAt((-b + sq) / (2 * a));
            return LineSphereIntersection.Multiple;
        }

        public static SphereSphereIntersection SphereSphere(Sphere sphereA, Sphere sphereB, out Circle intersectionCircle)
        {
            intersectionCircle = Circle.Unset;
            Vector3d d = sphereB.Center - sphereA.Center;
            double dist = d.Length, ra = sphereA.Radius, rb = sphereB.Radius;
            if (dist <= RhinoMath.ZeroTolerance)
            {
                return Math.Abs(ra - rb) <= RhinoMath.ZeroTolerance ? SphereSphereIntersection.Overlap : SphereSphereIntersection.None;
            }
            if (dist > ra + rb + RhinoMath.ZeroTolerance || dist < Math.Abs(ra - rb) - RhinoMath.ZeroTolerance)
            {
                return SphereSphereIntersection.None;
            }
            double x = (dist * dist + ra * ra - rb * rb) / (2 * dist);
            double h2 = ra * ra - x * x;
            d.Unitize();
            Point3d c = sphereA.Center + d * x;
            if (h2 <= RhinoMath.ZeroTolerance * Math.Max(1, ra))
            {
                intersectionCircle = new Circle(new Plane(c, d), 0);
                return SphereSphereIntersection.Point;
            }
            intersectionCircle = new Circle(new Plane(c, d), Math.Sqrt(h2));
            return SphereSphereIntersection.Circle;
        }

        // ----- curves -----

        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            if (curveA == null || curveB == null)
            {
                return null;
            }
            // In this stub, overlapTolerance is never read, unlike RhinoCommon, which uses it to
            // judge overlap events. Here overlaps come only from collinear segments when both
            // curves are piecewise linear. Free-form curves that run together yield point events
            // at most.
            double tol = Math.Max(tolerance, RhinoMath.ZeroTolerance);
            List<double> ta = curveA.SampleParameters(), tb = curveB.SampleParameters();
            List<Point3d> pa = ta.Select(curveA.PointAt).ToList(), pb = tb.Select(curveB.PointAt).ToList();
            List<IntersectionEvent> events = new List<IntersectionEvent>();
            bool linear = curveA.IsPiecewiseLinear && curveB.IsPiecewiseLinear;
            for (int i = 0; i < pa.Count - 1; i++)
            {
                BoundingBox ba = new BoundingBox(new[] { pa[i], pa[i + 1] });
                double slackA = linear ? 0 : 0.25 * pa[i].DistanceTo(pa[i + 1]);
                ba.Inflate(tol + slackA);
                for (int j = 0; j < pb.Count - 1; j++)
                {
                    double slackB = linear ? 0 : 0.25 * pb[j].DistanceTo(pb[j + 1]);
                    if (!Overlaps(ba, pb[j], pb[j + 1], slackB))
                    {
                        continue;
                    }
                    AddSegmentEvents(curveA, curveB, ta, tb, pa, pb, i, j, tol, linear, slackA + slackB, events, false);
                }
            }
            return new CurveIntersections(Clean(curveA, events, tol));
        }

        public static CurveIntersections CurveSelf(Curve curve, double tolerance)
        {
            if (curve == null)
            {
                return null;
            }
            double tol = Math.Max(tolerance, RhinoMath.ZeroTolerance);
            List<double> ts = curve.SampleParameters();
            List<Point3d> ps = ts.Select(curve.PointAt).ToList();
            bool closed = curve.IsClosed;
            bool linear = curve.IsPiecewiseLinear;
            List<IntersectionEvent> events = new List<IntersectionEvent>();
            int n = ps.Count - 1;
            for (int i = 0; i < n; i++)
            {
                BoundingBox ba = new BoundingBox(new[] { ps[i], ps[i + 1] });
                ba.Inflate(tol);
                for (int j = i + 2; j < n; j++)
                {
                    if (closed && i == 0 && j == n - 1)
                    {
                        continue;
                    }
                    if (!Overlaps(ba, ps[j], ps[j + 1], 0))
                    {
                        continue;
                    }
                    AddSegmentEvents(curve, curve, ts, ts, ps, ps, i, j, tol, linear, 0, events, true);
                }
            }
            return new CurveIntersections(Clean(curve, events, tol));
        }

        public static CurveIntersections CurvePlane(Curve curve, Plane plane, double tolerance)
        {
            if (curve == null)
            {
                return null;
            }
            double tol = Math.Max(tolerance, RhinoMath.ZeroTolerance);
            List<double> ts = curve.SampleParameters();
            List<double> h = ts.Select(t => plane.DistanceTo(curve.PointAt(t))).ToList();
            List<IntersectionEvent> events = new List<IntersectionEvent>();
            for (int i = 0; i < ts.Count - 1; i++)
            {
                double h0 = h[i], h1 = h[i + 1];
                // This stub reports an overlap only for piecewise-linear curves. RhinoCommon also
                // reports overlaps for portions of free-form curves that lie in the plane.
                if (Math.Abs(h0) <= tol && Math.Abs(h1) <= tol && curve.IsPiecewiseLinear)
                {
                    IntersectionEvent e = new IntersectionEvent { m_type = IntersectionEventType.Overlap };
                    e.m_a0 = ts[i];
                    e.m_a1 = ts[i + 1];
                    e.m_pA = curve.PointAt(ts[i]);
                    e.m_pA2 = curve.PointAt(ts[i + 1]);
                    e.m_pB = plane.ClosestPoint(e.m_pA);
                    e.m_pB2 = plane.ClosestPoint(e.m_pA2);
                    events.Add(e);
                    continue;
                }
                double t;
                if (Math.Abs(h0) <= tol)
                {
                    t = ts[i];
                }
                else if ((h0 < 0) != (h1 < 0) || Math.Abs(h1) <= tol)
                {
                    if (Math.Abs(h1) <= tol && (h0 < 0) == (h1 < 0))
                    {
                        continue;
                    }
                    // bisection on the curve itself
                    double a = ts[i], b = ts[i + 1], fa = h0;
                    for (int k = 0; k < 100 && b - a > 1e-15 * Math.Max(1, Math.Abs(b)); k++)
                    {
                        double m = 0.5 * (a + b);
                        double fm = plane.DistanceTo(curve.PointAt(m));
                        if ((fm < 0) == (fa < 0))
                        {
                            a = m;
                            fa = fm;
                        }
                        else
                        {
                            b = m;
                        }
                    }
                    t = 0.5 * (a + b);
                }
                else
                {
                    continue;
                }
                events.Add(PlaneEvent(curve, plane, t));
            }
            if (Math.Abs(h[h.Count - 1]) <= tol)
            {
                events.Add(PlaneEvent(curve, plane, ts[ts.Count - 1]));
            }
            return new CurveIntersections(Clean(curve, events, tol));
        }

        static IntersectionEvent PlaneEvent(Curve curve, Plane plane, double t)
        {
            IntersectionEvent e = new IntersectionEvent();
            e.m_a0 = e.m_a1 = t;
            e.m_pA = e.m_pA2 = curve.PointAt(t);
            e.m_pB = e.m_pB2 = plane.ClosestPoint(e.m_pA);
            double u, v;
            plane.ClosestParameter(e.m_pA, out u, out v);
            e.m_b0 = u;
            e.m_b1 = v;
            return e;
        }

        static bool Overlaps(BoundingBox a, Point3d p, Point3d q, double slack)
        {
            return Math.Min(p.X, q.X) - slack <= a.Max.X && Math.Max(p.X, q.X) + slack >= a.Min.X
                && Math.Min(p.Y, q.Y) - slack <= a.Max.Y && Math.Max(p.Y, q.Y) + slack >= a.Min.Y
                && Math.Min(p.Z, q.Z) - slack <= a.Max.Z && Math.Max(p.Z, q.Z) + slack >= a.Min.Z;
        }

        static void AddSegmentEvents(Curve ca, Curve cb, List<double> ta, List<double> tb, List<Point3d> pa, List<Point3d> pb, int i, int j, double tol, bool linear, double slack, List<IntersectionEvent> events, bool self)
        {
            Point3d a0 = pa[i], a1 = pa[i + 1], b0 = pb[j], b1 = pb[j + 1];
            Vector3d da = a1 - a0, db = b1 - b0;
            if (linear && da.Length > 0 && db.Length > 0 && da.IsParallelTo(db, 1e-9) != 0)
            {
                Line la = new Line(a0, a1);
                if (la.DistanceTo(b0, false) <= tol && la.DistanceTo(b1, false) <= tol)
                {
                    // collinear pieces: overlap on A's segment
                    double s0 = Clamp01(la.ClosestParameter(b0)), s1 = Clamp01(la.ClosestParameter(b1));
                    double lo = Math.Min(s0, s1), hi = Math.Max(s0, s1);
                    if ((hi - lo) * da.Length > tol)
                    {
                        IntersectionEvent e = new IntersectionEvent { m_type = IntersectionEventType.Overlap };
                        e.m_a0 = ta[i] + lo * (ta[i + 1] - ta[i]);
                        e.m_a1 = ta[i] + hi * (ta[i + 1] - ta[i]);
                        e.m_pA = ca.PointAt(e.m_a0);
                        e.m_pA2 = ca.PointAt(e.m_a1);
                        Line lb = new Line(b0, b1);
                        double u0 = lb.ClosestParameter(e.m_pA), u1 = lb.ClosestParameter(e.m_pA2);
                        e.m_b0 = tb[j] + Clamp01(u0) * (tb[j + 1] - tb[j]);
                        e.m_b1 = tb[j] + Clamp01(u1) * (tb[j + 1] - tb[j]);
                        e.m_pB = cb.PointAt(e.m_b0);
                        e.m_pB2 = cb.PointAt(e.m_b1);
                        events.Add(e);
                        return;
                    }
                }
            }
            double s, t;
            SegmentSegment(a0, a1, b0, b1, out s, out t);
            Point3d qa = Point3d.Interpolate(a0, a1, s), qb = Point3d.Interpolate(b0, b1, t);
            if (qa.DistanceTo(qb) > tol + slack)
            {
                return;
            }
            double pA = ta[i] + s * (ta[i + 1] - ta[i]);
            double pB = tb[j] + t * (tb[j + 1] - tb[j]);
            if (!linear)
            {
                Refine(ca, cb, ref pA, ref pB, ta[Math.Max(0, i - 1)], ta[Math.Min(ta.Count - 1, i + 2)], tb[Math.Max(0, j - 1)], tb[Math.Min(tb.Count - 1, j + 2)]);
            }
            Point3d ra = ca.PointAt(pA), rb = cb.PointAt(pB);
            if (ra.DistanceTo(rb) > tol)
            {
                return;
            }
            if (self && Math.Abs(pA - pB) <= 1e-9 * Math.Max(1, ca.Domain.Length))
            {
                return;
            }
            IntersectionEvent ev = new IntersectionEvent();
            ev.m_a0 = ev.m_a1 = pA;
            ev.m_b0 = ev.m_b1 = pB;
            ev.m_pA = ev.m_pA2 = ra;
            ev.m_pB = ev.m_pB2 = rb;
            events.Add(ev);
        }

        // Gauss-Newton on |A(a) - B(b)|^2 inside the given parameter windows.
        static void Refine(Curve ca, Curve cb, ref double a, ref double b, double a0, double a1, double b0, double b1)
        {
            for (int it = 0; it < 40; it++)
            {
                Vector3d r = ca.PointAt(a) - cb.PointAt(b);
                if (r.Length < 1e-14)
                {
                    break;
                }
                Vector3d da = ca.DerivativeAt(a), db = -cb.DerivativeAt(b);
                double m11 = da * da, m12 = da * db, m22 = db * db;
                double g1 = da * r, g2 = db * r;
                double det = m11 * m22 - m12 * m12;
                double sa, sb;
                if (Math.Abs(det) < 1e-30 * Math.Max(1e-300, m11 * m22))
                {
                    // tangent: move along A only
                    if (m11 <= 0) break;
                    sa = -g1 / m11;
                    sb = 0;
                }
                else
                {
                    sa = -(m22 * g1 - m12 * g2) / det;
                    sb = -(m11 * g2 - m12 * g1) / det;
                }
                double na = Math.Max(a0, Math.Min(a1, a + sa)), nb = Math.Max(b0, Math.Min(b1, b + sb));
                if (Math.Abs(na - a) < 1e-16 * Math.Max(1, Math.Abs(a)) && Math.Abs(nb - b) < 1e-16 * Math.Max(1, Math.Abs(b)))
                {
                    break;
                }
                a = na;
                b = nb;
            }
        }

        // Sorts by parameter on A, merges duplicates and points lying inside overlaps.
        static List<IntersectionEvent> Clean(Curve ca, List<IntersectionEvent> events, double tol)
        {
            List<IntersectionEvent> overlaps = events.Where(e => e.IsOverlap).OrderBy(e => e.m_a0).ToList();
            List<IntersectionEvent> merged = new List<IntersectionEvent>();
            foreach (IntersectionEvent e in overlaps)
            {
                IntersectionEvent last = merged.Count > 0 ? merged[merged.Count - 1] : null;
                if (last != null && e.m_pA.DistanceTo(last.m_pA2) <= tol)
                {
                    last.m_a1 = e.m_a1;
                    last.m_pA2 = e.m_pA2;
                    last.m_b1 = e.m_b1;
                    last.m_pB2 = e.m_pB2;
                }
                else
                {
                    merged.Add(e);
                }
            }
            List<IntersectionEvent> points = new List<IntersectionEvent>();
            foreach (IntersectionEvent e in events.Where(x => x.IsPoint).OrderBy(x => x.m_a0))
            {
                if (merged.Any(o => e.m_a0 >= o.m_a0 - 1e-9 && e.m_a0 <= o.m_a1 + 1e-9))
                {
                    continue;
                }
                if (points.Any(p => p.m_pA.DistanceTo(e.m_pA) <= tol && p.m_pB.DistanceTo(e.m_pB) <= tol))
                {
                    continue;
                }
                points.Add(e);
            }
            List<IntersectionEvent> all = new List<IntersectionEvent>(points);
            all.AddRange(merged);
            return all.OrderBy(e => e.m_a0).ToList();
        }
    }
}
