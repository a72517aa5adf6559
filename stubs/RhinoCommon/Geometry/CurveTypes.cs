// Stand-in for the CAD program's SDK: LineCurve, PolylineCurve, ArcCurve and PolyCurve with exact evaluation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public class LineCurve : Curve
    {
        Line m_line;
        Interval m_t;

        public LineCurve(Line line)
        {
            m_line = line;
            double l = line.Length;
            m_t = new Interval(0, l > 0 ? l : 1.0);
        }

        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to))
        {
        }

        public LineCurve(Line line, double t0, double t1)
        {
            m_line = line;
            m_t = new Interval(t0, t1);
        }

        public LineCurve(LineCurve other)
        {
            m_line = other.m_line;
            m_t = other.m_t;
        }

        public Line Line
        {
            get { return m_line; }
            set { m_line = value; }
        }

        public override Interval Domain
        {
            get { return m_t; }
            set { m_t = value; }
        }

        public override int Degree
        {
            get { return 1; }
        }

        public override bool IsDeformable
        {
            get { return true; }
        }

        public override bool IsClosed
        {
            get { return false; }
        }

        public override bool IsValid
        {
            get { return m_line.IsValid && m_t.IsIncreasing; }
        }

        internal override bool IsPiecewiseLinear
        {
            get { return true; }
        }

        public override Point3d PointAt(double t)
        {
            return m_line.PointAt(m_t.NormalizedParameterAt(t));
        }

        public override Vector3d TangentAt(double t)
        {
            return m_line.UnitTangent;
        }

        public override double GetLength()
        {
            return m_line.Length;
        }

        internal override List<double> SampleParameters()
        {
            return new List<double> { m_t.T0, m_t.T1 };
        }

        internal override Curve TrimCore(double t0, double t1)
        {
            return new LineCurve(new Line(PointAt(t0), PointAt(t1)), t0, t1);
        }

        public override bool Reverse()
        {
            m_line.Flip();
            m_t = new Interval(-m_t.T1, -m_t.T0);
            return true;
        }

        public override bool Transform(Transform xform)
        {
            return m_line.Transform(xform);
        }

        public override GeometryBase Duplicate()
        {
            return new LineCurve(this);
        }

        public override bool SetStartPoint(Point3d point)
        {
            m_line.From = point;
            return true;
        }

        public override bool SetEndPoint(Point3d point)
        {
            m_line.To = point;
            return true;
        }

        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = new Polyline(new[] { m_line.From, m_line.To });
            return true;
        }

        public override bool IsLinear(double tolerance)
        {
            return m_line.Length > tolerance;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return m_line.BoundingBox;
        }

        public override NurbsCurve ToNurbsCurve()
        {
            NurbsCurve n = NurbsCurve.Create(false, 1, new[] { m_line.From, m_line.To });
            n.Domain = m_t;
            return n;
        }

        public override string ToString()
        {
            return "LineCurve " + m_line;
        }
    }

    public class PolylineCurve : Curve
    {
        List<Point3d> m_pts;
        List<double> m_t;

        public PolylineCurve(IEnumerable<Point3d> points)
        {
            m_pts = points.ToList();
            m_t = Enumerable.Range(0, m_pts.Count).Select(i => (double)i).ToList();
        }

        public PolylineCurve(IEnumerable<Point3d> points, IEnumerable<double> parameters)
        {
            m_pts = points.ToList();
            m_t = parameters.ToList();
        }

        public PolylineCurve(PolylineCurve other)
        {
            m_pts = new List<Point3d>(other.m_pts);
            m_t = new List<double>(other.m_t);
        }

        public int PointCount
        {
            get { return m_pts.Count; }
        }

        public Point3d Point(int index)
        {
            return m_pts[index];
        }

        public void SetPoint(int index, Point3d point)
        {
            m_pts[index] = point;
        }

        public Polyline ToPolyline()
        {
            return new Polyline(m_pts);
        }

        public override Interval Domain
        {
            get { return m_t.Count < 2 ? new Interval(0, 0) : new Interval(m_t[0], m_t[m_t.Count - 1]); }
            set
            {
                Interval old = Domain;
                for (int i = 0; i < m_t.Count; i++)
                {
                    m_t[i] = value.ParameterAt(old.NormalizedParameterAt(m_t[i]));
                }
            }
        }

        public override int Degree
        {
            get { return 1; }
        }

        public override int SpanCount
        {
            get { return Math.Max(0, m_pts.Count - 1); }
        }

        public override bool IsDeformable
        {
            get { return true; }
        }

        public override bool IsValid
        {
            get { return m_pts.Count >= 2 && m_pts.All(p => p.IsValid) && Domain.IsIncreasing; }
        }

        public override bool IsClosed
        {
            get { return m_pts.Count >= 4 && m_pts[0].DistanceTo(m_pts[m_pts.Count - 1]) <= RhinoMath.ZeroTolerance; }
        }

        internal override bool IsPiecewiseLinear
        {
            get { return true; }
        }

        int SegmentAt(double t)
        {
            int n = m_pts.Count;
            if (n < 2)
            {
                return 0;
            }
            int lo = 0, hi = n - 1;
            if (t <= m_t[0]) return 0;
            if (t >= m_t[n - 1]) return n - 2;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (m_t[mid] <= t) lo = mid;
                else hi = mid;
            }
            return lo;
        }

        public override Point3d PointAt(double t)
        {
            if (m_pts.Count == 0)
            {
                return Point3d.Unset;
            }
            if (m_pts.Count == 1)
            {
                return m_pts[0];
            }
            int i = SegmentAt(t);
            double l = m_t[i + 1] - m_t[i];
            double f = l == 0 ? 0 : (t - m_t[i]) / l;
            return Point3d.Interpolate(m_pts[i], m_pts[i + 1], f);
        }

        public override Vector3d TangentAt(double t)
        {
            if (m_pts.Count < 2)
            {
                return Vector3d.Unset;
            }
            int i = SegmentAt(t);
            if (t >= m_t[m_t.Count - 1])
            {
                i = m_pts.Count - 2;
            }
            Vector3d v = m_pts[i + 1] - m_pts[i];
            int k = i;
            while (v.IsZero && k + 1 < m_pts.Count - 1)
            {
                k++;
                v = m_pts[k + 1] - m_pts[k];
            }
            v.Unitize();
            return v;
        }

        internal override List<double> SampleParameters()
        {
            return new List<double>(m_t);
        }

        internal override List<double> KinkParameters()
        {
            List<double> r = new List<double>();
            for (int i = 1; i < m_pts.Count - 1; i++)
            {
                Vector3d a = m_pts[i] - m_pts[i - 1], b = m_pts[i + 1] - m_pts[i];
                if (a.IsParallelTo(b, 1e-8) != 1)
                {
                    r.Add(m_t[i]);
                }
            }
            return r;
        }

        internal override Curve TrimCore(double t0, double t1)
        {
            List<Point3d> pts = new List<Point3d> { PointAt(t0) };
            List<double> ts = new List<double> { t0 };
            double eps = 1e-12 * Math.Max(1, Math.Abs(t1 - t0));
            for (int i = 0; i < m_t.Count; i++)
            {
                if (m_t[i] > t0 + eps && m_t[i] < t1 - eps)
                {
                    pts.Add(m_pts[i]);
                    ts.Add(m_t[i]);
                }
            }
            pts.Add(PointAt(t1));
            ts.Add(t1);
            if (pts.Count == 2)
            {
                return new LineCurve(new Line(pts[0], pts[1]), t0, t1);
            }
            return new PolylineCurve(pts, ts);
        }

        public override bool Reverse()
        {
            m_pts.Reverse();
            m_t = m_t.Select(t => -t).Reverse().ToList();
            return true;
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < m_pts.Count; i++)
            {
                m_pts[i] = xform.Apply(m_pts[i]);
            }
            return true;
        }

        public override GeometryBase Duplicate()
        {
            return new PolylineCurve(this);
        }

        public override double GetLength()
        {
            double l = 0;
            for (int i = 1; i < m_pts.Count; i++)
            {
                l += m_pts[i - 1].DistanceTo(m_pts[i]);
            }
            return l;
        }

        public override bool SetStartPoint(Point3d point)
        {
            if (m_pts.Count == 0)
            {
                return false;
            }
            m_pts[0] = point;
            return true;
        }

        public override bool SetEndPoint(Point3d point)
        {
            if (m_pts.Count == 0)
            {
                return false;
            }
            m_pts[m_pts.Count - 1] = point;
            return true;
        }

        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = new Polyline(m_pts);
            return m_pts.Count >= 2;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return new BoundingBox(m_pts);
        }

        public override bool ChangeClosedCurveSeam(double t)
        {
            if (!SplitAtSeam(t, out Curve a, out Curve b, out Interval d))
            {
                return IsClosed; // open: false; t at an end: the seam stays
            }
            Polyline pa, pb;
            a.TryGetPolyline(out pa);
            b.TryGetPolyline(out pb);
            List<Point3d> pts = new List<Point3d>(pa);
            pts.AddRange(pb.Skip(1));
            List<double> ts = new List<double>();
            List<double> ta = a.SampleParameters(), tb = b.SampleParameters();
            ts.AddRange(ta);
            ts.AddRange(tb.Skip(1).Select(x => x + d.Length));
            m_pts = pts;
            m_t = ts;
            return true;
        }

        public override NurbsCurve ToNurbsCurve()
        {
            NurbsCurve n = NurbsCurve.Create(false, 1, m_pts);
            if (n != null)
            {
                // knots follow this curve's parameters
                for (int i = 0; i < m_t.Count; i++)
                {
                    n.Knots[i] = m_t[i];
                }
            }
            return n;
        }

        public override string ToString()
        {
            return "PolylineCurve " + m_pts.Count + " points";
        }
    }

    public class ArcCurve : Curve
    {
        Arc m_arc;
        Interval m_t;

        public ArcCurve(Arc arc)
        {
            m_arc = arc;
            m_t = new Interval(0, arc.Length > 0 ? arc.Length : 1.0);
        }

        public ArcCurve(Arc arc, double t0, double t1)
        {
            m_arc = arc;
            m_t = new Interval(t0, t1);
        }

        public ArcCurve(Circle circle) : this(new Arc(circle, 2 * Math.PI))
        {
        }

        public ArcCurve(ArcCurve other)
        {
            m_arc = other.m_arc;
            m_t = other.m_t;
        }

        public Arc Arc
        {
            get { return m_arc; }
        }

        public override Interval Domain
        {
            get { return m_t; }
            set { m_t = value; }
        }

        public override int Degree
        {
            get { return 2; }
        }

        public override bool IsValid
        {
            get { return m_arc.IsValid && m_t.IsIncreasing; }
        }

        public override bool IsClosed
        {
            get { return m_arc.IsCircle; }
        }

        double AngleAt(double t)
        {
            return m_arc.AngleDomain.ParameterAt(m_t.NormalizedParameterAt(t));
        }

        public override Point3d PointAt(double t)
        {
            return m_arc.PointAt(AngleAt(t));
        }

        public override Vector3d TangentAt(double t)
        {
            return m_arc.TangentAt(AngleAt(t));
        }

        public override double GetLength()
        {
            return m_arc.Length;
        }

        internal override List<double> SampleParameters()
        {
            int n = Math.Max(8, (int)Math.Ceiling(Math.Abs(m_arc.Angle) / (Math.PI / 180.0)));
            List<double> r = new List<double>();
            for (int i = 0; i <= n; i++)
            {
                r.Add(m_t.ParameterAt((double)i / n));
            }
            return r;
        }

        public override bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
        {
            double a = m_arc.ClosestParameter(testPoint);
            t = m_t.ParameterAt(m_arc.AngleDomain.NormalizedParameterAt(a));
            if (m_arc.IsCircle && t >= m_t.T1 - 1e-12 * Math.Max(1, Math.Abs(m_t.T1)))
            {
                t = m_t.T0;
            }
            return maximumDistance <= 0 || PointAt(t).DistanceTo(testPoint) <= maximumDistance;
        }

        internal override Curve TrimCore(double t0, double t1)
        {
            Arc a = m_arc;
            a.AngleDomain = new Interval(AngleAt(t0), AngleAt(t1));
            return new ArcCurve(a, t0, t1);
        }

        public override bool Reverse()
        {
            m_arc.Reverse();
            m_t = new Interval(-m_t.T1, -m_t.T0);
            return true;
        }

        public override bool Transform(Transform xform)
        {
            return m_arc.Transform(xform);
        }

        public override GeometryBase Duplicate()
        {
            return new ArcCurve(this);
        }

        public override bool TryGetArc(out Arc arc, double tolerance)
        {
            arc = m_arc;
            return true;
        }

        public override bool TryGetCircle(out Circle circle, double tolerance)
        {
            circle = new Circle(m_arc);
            return m_arc.IsCircle;
        }

        public override bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = m_arc.Plane;
            plane.Origin = m_arc.StartPoint;
            return true;
        }

        public override bool IsLinear(double tolerance)
        {
            return false;
        }

        public override bool SetStartPoint(Point3d point)
        {
            return SetArc(new Arc(point, m_arc.MidPoint, m_arc.EndPoint));
        }

        public override bool SetEndPoint(Point3d point)
        {
            return SetArc(new Arc(m_arc.StartPoint, m_arc.MidPoint, point));
        }

        // Takes the arc through the moved end when it is valid.
        private bool SetArc(Arc a)
        {
            if (!a.IsValid)
            {
                return false;
            }
            m_arc = a;
            return true;
        }

        public override bool ChangeClosedCurveSeam(double t)
        {
            if (!m_arc.IsCircle)
            {
                return false;
            }
            double a = AngleAt(t);
            m_arc.AngleDomain = new Interval(a, a + 2 * Math.PI);
            m_t = new Interval(t, t + m_t.Length);
            return true;
        }

        public override NurbsCurve ToNurbsCurve()
        {
            NurbsCurve n = m_arc.ToNurbsCurve();
            n.Domain = m_t;
            return n;
        }

        public override string ToString()
        {
            return "ArcCurve " + m_arc;
        }
    }

    public class PolyCurve : Curve
    {
        List<Curve> m_segs = new List<Curve>();
        List<double> m_t = new List<double>();

        public PolyCurve()
        {
        }

        public PolyCurve(PolyCurve other)
        {
            foreach (Curve c in other.m_segs)
            {
                m_segs.Add(c.DuplicateCurve());
            }
            m_t = new List<double>(other.m_t);
        }

        public int SegmentCount
        {
            get { return m_segs.Count; }
        }

        public bool IsNested
        {
            get { return m_segs.Any(s => s is PolyCurve); }
        }

        public Curve SegmentCurve(int index)
        {
            return index >= 0 && index < m_segs.Count ? m_segs[index] : null;
        }

        public Interval SegmentDomain(int segmentIndex)
        {
            return new Interval(m_t[segmentIndex], m_t[segmentIndex + 1]);
        }

        public override Interval Domain
        {
            get { return m_t.Count < 2 ? new Interval(0, 0) : new Interval(m_t[0], m_t[m_t.Count - 1]); }
            set
            {
                Interval old = Domain;
                for (int i = 0; i < m_t.Count; i++)
                {
                    m_t[i] = value.ParameterAt(old.NormalizedParameterAt(m_t[i]));
                }
            }
        }

        public override int Degree
        {
            get { return m_segs.Count == 0 ? 0 : m_segs.Max(s => s.Degree); }
        }

        public override int SpanCount
        {
            get { return m_segs.Sum(s => s.SpanCount); }
        }

        public override bool IsDeformable
        {
            get { return m_segs.All(s => s.IsDeformable); }
        }

        public override bool MakeDeformable()
        {
            for (int i = 0; i < m_segs.Count; i++)
            {
                if (!m_segs[i].IsDeformable && !m_segs[i].MakeDeformable())
                {
                    m_segs[i] = m_segs[i].ToNurbsCurve();
                }
            }
            return true;
        }

        public override bool IsValid
        {
            get { return m_segs.Count > 0 && m_segs.All(s => s.IsValid) && Domain.IsIncreasing; }
        }

        internal override bool IsPiecewiseLinear
        {
            get { return m_segs.All(s => s.IsPiecewiseLinear); }
        }

        int SegmentAt(double t)
        {
            int n = m_segs.Count;
            for (int i = 0; i < n - 1; i++)
            {
                if (t < m_t[i + 1])
                {
                    return i;
                }
            }
            return n - 1;
        }

        double ToSegment(int i, double t)
        {
            Interval sd = m_segs[i].Domain;
            double l = m_t[i + 1] - m_t[i];
            double f = l == 0 ? 0 : (t - m_t[i]) / l;
            return sd.ParameterAt(f);
        }

        double FromSegment(int i, double s)
        {
            Interval sd = m_segs[i].Domain;
            return m_t[i] + sd.NormalizedParameterAt(s) * (m_t[i + 1] - m_t[i]);
        }

        public override Point3d PointAt(double t)
        {
            if (m_segs.Count == 0)
            {
                return Point3d.Unset;
            }
            int i = SegmentAt(t);
            return m_segs[i].PointAt(ToSegment(i, t));
        }

        public override Vector3d TangentAt(double t)
        {
            if (m_segs.Count == 0)
            {
                return Vector3d.Unset;
            }
            int i = SegmentAt(t);
            return m_segs[i].TangentAt(ToSegment(i, t));
        }

        public override double GetLength()
        {
            return m_segs.Sum(s => s.GetLength());
        }

        internal override List<double> SampleParameters()
        {
            List<double> r = new List<double>();
            for (int i = 0; i < m_segs.Count; i++)
            {
                List<double> s = m_segs[i].SampleParameters();
                foreach (double x in s.Skip(i == 0 ? 0 : 1))
                {
                    r.Add(FromSegment(i, x));
                }
            }
            return r;
        }

        internal override List<double> KinkParameters()
        {
            List<double> r = new List<double>();
            for (int i = 0; i < m_segs.Count; i++)
            {
                foreach (double k in m_segs[i].KinkParameters())
                {
                    r.Add(FromSegment(i, k));
                }
                if (i > 0)
                {
                    Vector3d a = m_segs[i - 1].TangentAtEnd, b = m_segs[i].TangentAtStart;
                    if (a.IsParallelTo(b, 1e-8) != 1)
                    {
                        r.Add(m_t[i]);
                    }
                }
            }
            return r;
        }

        internal override List<double> GapParameters()
        {
            List<double> r = new List<double>();
            for (int i = 1; i < m_segs.Count; i++)
            {
                if (m_segs[i - 1].PointAtEnd.DistanceTo(m_segs[i].PointAtStart) > RhinoMath.ZeroTolerance)
                {
                    r.Add(m_t[i]);
                }
            }
            return r;
        }

        internal override List<double> CurvatureBreaks()
        {
            List<double> r = new List<double>();
            for (int i = 1; i < m_segs.Count; i++)
            {
                Curve a = m_segs[i - 1], b = m_segs[i];
                Vector3d ka = a.CurvatureAt(a.Domain.T1), kb = b.CurvatureAt(b.Domain.T0);
                if ((ka - kb).Length > 1e-6 * Math.Max(1, Math.Max(ka.Length, kb.Length)))
                {
                    r.Add(m_t[i]);
                }
            }
            return r;
        }

        // Appends without matching (used internally where the pieces already meet).
        internal void AppendSegment(Curve c)
        {
            if (m_segs.Count == 0)
            {
                m_t.Add(c.Domain.T0);
            }
            m_segs.Add(c);
            m_t.Add(m_t[m_t.Count - 1] + c.Domain.Length);
        }

        // Appends a copy of the curve whose start is moved onto the current end.
        public bool Append(Curve curve)
        {
            if (curve == null || !curve.IsValid)
            {
                return false;
            }
            if (m_segs.Count > 0 && IsClosed)
            {
                return false;
            }
            // A closed curve is still accepted here when segments already exist. Rhino's
            // PolyCurve.Append fails and returns false when SegmentCount > 0 and the new segment
            // is closed.
            Curve c = curve.DuplicateCurve();
            if (m_segs.Count > 0)
            {
                Point3d end = PointAtEnd;
                if (c.PointAtStart.DistanceTo(end) > 0)
                {
                    c.SetStartPoint(end);
                }
            }
            AppendSegment(c);
            return true;
        }

        public bool Append(Line line)
        {
            return Append(new LineCurve(line));
        }

        public bool Append(Arc arc)
        {
            return Append(new ArcCurve(arc));
        }

        public Curve[] Explode()
        {
            return m_segs.Select(s => s.DuplicateCurve()).ToArray();
        }

        public bool RemoveNesting()
        {
            if (!IsNested)
            {
                return false;
            }
            List<Curve> segs = new List<Curve>();
            List<double> ts = new List<double> { m_t[0] };
            for (int i = 0; i < m_segs.Count; i++)
            {
                PolyCurve pc = m_segs[i] as PolyCurve;
                if (pc == null)
                {
                    segs.Add(m_segs[i]);
                    ts.Add(m_t[i + 1]);
                    continue;
                }
                pc.RemoveNesting();
                for (int k = 0; k < pc.m_segs.Count; k++)
                {
                    segs.Add(pc.m_segs[k]);
                    ts.Add(FromSegment(i, pc.m_t[k + 1]));
                }
            }
            m_segs = segs;
            m_t = ts;
            return true;
        }

        public PolyCurve DuplicatePolyCurve()
        {
            return new PolyCurve(this);
        }

        internal override Curve TrimCore(double t0, double t1)
        {
            PolyCurve r = new PolyCurve();
            double eps = 1e-12 * Math.Max(1, Math.Abs(t1 - t0));
            int i0 = SegmentAt(t0), i1 = SegmentAt(t1);
            if (i1 > i0 && t1 <= m_t[i1] + eps)
            {
                i1--;
            }
            if (i0 < i1 && t0 >= m_t[i0 + 1] - eps)
            {
                i0++;
            }
            for (int i = i0; i <= i1; i++)
            {
                double a = Math.Max(t0, m_t[i]), b = Math.Min(t1, m_t[i + 1]);
                if (b - a <= eps)
                {
                    continue;
                }
                Curve s = m_segs[i];
                double sa = ToSegment(i, a), sb = ToSegment(i, b);
                Curve piece = (sa <= s.Domain.T0 && sb >= s.Domain.T1) ? s.DuplicateCurve() : s.TrimCore(sa, sb);
                if (piece == null)
                {
                    continue;
                }
                if (r.m_segs.Count == 0)
                {
                    r.m_t.Add(a);
                }
                r.m_segs.Add(piece);
                r.m_t.Add(b);
            }
            if (r.m_segs.Count == 0)
            {
                return null;
            }
            return r;
        }

        public override bool Reverse()
        {
            m_segs.Reverse();
            foreach (Curve s in m_segs)
            {
                s.Reverse();
            }
            m_t = m_t.Select(t => -t).Reverse().ToList();
            return true;
        }

        public override bool Transform(Transform xform)
        {
            bool ok = true;
            foreach (Curve s in m_segs)
            {
                ok &= s.Transform(xform);
            }
            return ok;
        }

        public override GeometryBase Duplicate()
        {
            return new PolyCurve(this);
        }

        public override bool SetStartPoint(Point3d point)
        {
            return m_segs.Count > 0 && m_segs[0].SetStartPoint(point);
        }

        public override bool SetEndPoint(Point3d point)
        {
            return m_segs.Count > 0 && m_segs[m_segs.Count - 1].SetEndPoint(point);
        }

        // Closes by moving the end when the gap is within tolerance, otherwise by appending a line.
        public override bool MakeClosed(double tolerance)
        {
            if (m_segs.Count == 0)
            {
                return false;
            }
            if (IsClosed)
            {
                return true;
            }
            double gap = PointAtStart.DistanceTo(PointAtEnd);
            if (gap <= tolerance || tolerance <= 0)
            {
                if (SetEndPoint(PointAtStart) && IsClosed)
                {
                    return true;
                }
            }
            AppendSegment(new LineCurve(PointAtEnd, PointAtStart));
            return true;
        }

        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = null;
            List<Point3d> pts = new List<Point3d>();
            foreach (Curve s in m_segs)
            {
                Polyline p;
                if (!s.TryGetPolyline(out p))
                {
                    return false;
                }
                pts.AddRange(pts.Count == 0 ? p : p.Skip(1));
            }
            polyline = new Polyline(pts);
            return pts.Count >= 2;
        }

        public override bool ChangeClosedCurveSeam(double t)
        {
            if (!SplitAtSeam(t, out Curve a, out Curve b, out Interval d))
            {
                return IsClosed; // open: false; t at an end: the seam stays
            }
            PolyCurve pa = a as PolyCurve, pb = b as PolyCurve;
            List<Curve> segs = new List<Curve>(pa.m_segs);
            segs.AddRange(pb.m_segs);
            List<double> ts = new List<double>(pa.m_t);
            ts.AddRange(pb.m_t.Skip(1).Select(x => x + d.Length));
            m_segs = segs;
            m_t = ts;
            return true;
        }

        public override NurbsCurve ToNurbsCurve()
        {
            List<NurbsCurve> parts = m_segs.Select(s => s.ToNurbsCurve()).Where(n => n != null).ToList();
            NurbsCurve r = NurbsCurve.Concatenate(parts);
            if (r != null)
            {
                r.Domain = Domain;
            }
            return r;
        }

        public override string ToString()
        {
            return "PolyCurve " + m_segs.Count + " segments";
        }
    }
}
