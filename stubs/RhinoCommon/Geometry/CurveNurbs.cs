// Stand-in for the CAD program's SDK: NurbsCurve (de Boor evaluation, knot insertion, interpolation) and its knot/point lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public class NurbsCurve : Curve
    {
        internal int m_degree;
        // Control points as homogeneous (wx, wy, wz, w).
        internal List<double[]> m_cv = new List<double[]>();
        // Knots without the two superfluous end knots: count = cv count + degree - 1.
        internal List<double> m_knots = new List<double>();

        internal NurbsCurve()
        {
        }

        public NurbsCurve(NurbsCurve other)
        {
            m_degree = other.m_degree;
            m_cv = other.m_cv.Select(c => (double[])c.Clone()).ToList();
            m_knots = new List<double>(other.m_knots);
        }

        internal NurbsCurve(int degree, bool rational, IList<ControlPoint> cps, IList<double> knots)
        {
            m_degree = degree;
            foreach (ControlPoint cp in cps)
            {
                m_cv.Add(new[] { cp.Location.X * cp.Weight, cp.Location.Y * cp.Weight, cp.Location.Z * cp.Weight, cp.Weight });
            }
            m_knots = new List<double>(knots);
        }

        public NurbsCurveKnotList Knots
        {
            get { return new NurbsCurveKnotList(this); }
        }

        public NurbsCurvePointList Points
        {
            get { return new NurbsCurvePointList(this); }
        }

        public override int Degree
        {
            get { return m_degree; }
        }

        public bool IsRational
        {
            // Rationality is decided here by looking for a weight that differs from 1. RhinoCommon
            // reports the curve's rational flag instead, so a rational curve whose weights are all
            // 1 reads as rational there but as non-rational in this stub.
            get { return m_cv.Any(c => Math.Abs(c[3] - 1.0) > 1e-14); }
        }

        public override int SpanCount
        {
            get
            {
                int n = 0;
                for (int i = m_degree - 1; i < m_cv.Count - 1; i++)
                {
                    if (m_knots[i + 1] > m_knots[i]) n++;
                }
                return n;
            }
        }

        public override bool IsDeformable
        {
            get { return true; }
        }

        public override bool IsPeriodic
        {
            get
            {
                int p = m_degree, n = m_cv.Count;
                if (n < 2 * p || p < 2)
                {
                    return false;
                }
                if (m_knots[0] == m_knots[p - 1])
                {
                    return false;
                }
                for (int i = 0; i < p; i++)
                {
                    double[] a = m_cv[i], b = m_cv[n - p + i];
                    for (int k = 0; k < 4; k++)
                    {
                        if (Math.Abs(a[k] - b[k]) > 1e-12 * Math.Max(1, Math.Abs(a[k]))) return false;
                    }
                }
                return true;
            }
        }

        public override bool IsValid
        {
            get { return m_cv.Count > m_degree && m_knots.Count == m_cv.Count + m_degree - 1 && Domain.IsIncreasing; }
        }

        public override Interval Domain
        {
            get { return new Interval(m_knots[m_degree - 1], m_knots[m_cv.Count - 1]); }
            // This setter remaps every knot with no check on the new interval, so a decreasing or
            // zero-length value still rewrites the knots. RhinoCommon's setter leaves the curve
            // unchanged unless the new interval is increasing.
            set
            {
                Interval old = Domain;
                for (int i = 0; i < m_knots.Count; i++)
                {
                    m_knots[i] = value.ParameterAt(old.NormalizedParameterAt(m_knots[i]));
                }
            }
        }

        internal List<double> FullKnots()
        {
            List<double> u = new List<double> { m_knots[0] };
            u.AddRange(m_knots);
            u.Add(m_knots[m_knots.Count - 1]);
            return u;
        }

        internal static int FindSpan(List<double> u, int n, int p, double t)
        {
            // largest k in [p, n-1] with u[k] <= t
            int k = p;
            while (k < n - 1 && u[k + 1] <= t)
            {
                k++;
            }
            return k;
        }

        internal double[] EvaluateHomogeneous(double t)
        {
            List<double> u = FullKnots();
            int p = m_degree, n = m_cv.Count;
            Interval d = Domain;
            // Parameters outside the domain are clamped here, so PointAt returns the end point for
            // them. RhinoCommon evaluates the end span's polynomial at the given parameter, so a
            // NURBS curve there extrapolates past its ends.
            t = Math.Max(d.T0, Math.Min(d.T1, t));
            int k = FindSpan(u, n, p, t);
            double[][] dd = new double[p + 1][];
            for (int j = 0; j <= p; j++)
            {
                dd[j] = (double[])m_cv[j + k - p].Clone();
            }
            for (int r = 1; r <= p; r++)
            {
                for (int j = p; j >= r; j--)
                {
                    double den = u[j + 1 + k - r] - u[j + k - p];
                    double a = den == 0 ? 0 : (t - u[j + k - p]) / den;
                    for (int c = 0; c < 4; c++)
                    {
                        dd[j][c] = (1 - a) * dd[j - 1][c] + a * dd[j][c];
                    }
                }
            }
            return dd[p];
        }

        public override Point3d PointAt(double t)
        {
            double[] h = EvaluateHomogeneous(t);
            double w = h[3] == 0 ? 1 : h[3];
            return new Point3d(h[0] / w, h[1] / w, h[2] / w);
        }

        internal override bool IsPiecewiseLinear
        {
            get { return m_degree == 1 && !IsRational; }
        }

        internal override List<double> SampleParameters()
        {
            List<double> r = new List<double>();
            int per = m_degree == 1 ? 1 : 48;
            Interval d = Domain;
            List<double> br = new List<double>();
            for (int i = m_degree - 1; i <= m_cv.Count - 1; i++)
            {
                if (br.Count == 0 || m_knots[i] > br[br.Count - 1])
                {
                    br.Add(m_knots[i]);
                }
            }
            for (int s = 0; s < br.Count - 1; s++)
            {
                for (int j = 0; j < per; j++)
                {
                    r.Add(br[s] + (br[s + 1] - br[s]) * j / per);
                }
            }
            r.Add(d.T1);
            return r;
        }

        internal override List<double> KinkParameters()
        {
            List<double> r = new List<double>();
            Interval d = Domain;
            for (int i = m_degree; i < m_cv.Count - 1; i++)
            {
                double t = m_knots[i - 1];
                if (t <= d.T0 || t >= d.T1 || (r.Count > 0 && r[r.Count - 1] == t))
                {
                    continue;
                }
                int mult = Knots.KnotMultiplicity(i - 1);
                if (mult >= m_degree)
                {
                    Vector3d a = TangentBelow(t), b = TangentAt(t);
                    if (a.IsParallelTo(b, 1e-8) != 1)
                    {
                        r.Add(t);
                    }
                }
            }
            return r;
        }

        internal override List<double> CurvatureBreaks()
        {
            List<double> r = new List<double>();
            Interval d = Domain;
            foreach (double t in m_knots.Distinct())
            {
                if (t > d.T0 && t < d.T1 && Knots.KnotMultiplicity(m_knots.IndexOf(t)) >= m_degree - 1)
                {
                    r.Add(t);
                }
            }
            return r;
        }

        Vector3d TangentBelow(double t)
        {
            double h = Math.Max(1e-9, Domain.Length * 1e-7);
            Vector3d v = PointAt(t) - PointAt(t - h);
            v.Unitize();
            return v;
        }

        // Inserts the knot t once (Boehm), in the full knot vector u.
        internal static void InsertKnot(List<double[]> cv, List<double> u, int p, double t)
        {
            int n = cv.Count;
            int k = FindSpan(u, n, p, t);
            List<double[]> q = new List<double[]>();
            for (int i = 0; i <= n; i++)
            {
                if (i <= k - p)
                {
                    q.Add((double[])cv[i].Clone());
                }
                else if (i >= k + 1)
                {
                    q.Add((double[])cv[i - 1].Clone());
                }
                else
                {
                    double den = u[i + p] - u[i];
                    double a = den == 0 ? 0 : (t - u[i]) / den;
                    double[] v = new double[4];
                    for (int c = 0; c < 4; c++)
                    {
                        v[c] = a * cv[i][c] + (1 - a) * cv[i - 1][c];
                    }
                    q.Add(v);
                }
            }
            u.Insert(k + 1, t);
            cv.Clear();
            cv.AddRange(q);
        }

        static int Multiplicity(List<double> u, double t)
        {
            return u.Count(x => x == t);
        }

        internal static NurbsCurve FromFull(int p, List<double[]> cv, List<double> u)
        {
            NurbsCurve r = new NurbsCurve();
            r.m_degree = p;
            r.m_cv = cv;
            r.m_knots = u.GetRange(1, u.Count - 2);
            return r;
        }

        internal override Curve TrimCore(double t0, double t1)
        {
            int p = m_degree;
            List<double> u = FullKnots();
            List<double[]> cv = m_cv.Select(c => (double[])c.Clone()).ToList();
            while (Multiplicity(u, t0) < p)
            {
                InsertKnot(cv, u, p, t0);
            }
            int last = u.LastIndexOf(t0);
            int start = last - p;
            cv = cv.GetRange(start, cv.Count - start);
            List<double> u2 = new List<double> { t0 };
            u2.AddRange(u.GetRange(last - p + 1, u.Count - (last - p + 1)));
            u = u2;
            while (Multiplicity(u, t1) < p)
            {
                InsertKnot(cv, u, p, t1);
            }
            int first = u.IndexOf(t1);
            cv = cv.GetRange(0, first);
            u = u.GetRange(0, first + p);
            u.Add(t1);
            return FromFull(p, cv, u);
        }

        public override bool Reverse()
        {
            m_cv.Reverse();
            m_knots = m_knots.Select(k => -k).Reverse().ToList();
            return true;
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < m_cv.Count; i++)
            {
                double[] c = m_cv[i];
                double w = c[3] == 0 ? 1 : c[3];
                // Each control point is dehomogenized, moved as a Euclidean point and then
                // re-weighted with its old weight, so weights never change. RhinoCommon applies
                // the 4x4 matrix to the homogeneous control points, so a projective transform can
                // change weights there. For affine transforms both give the same curve.
                Point3d p = xform.Apply(new Point3d(c[0] / w, c[1] / w, c[2] / w));
                m_cv[i] = new[] { p.X * w, p.Y * w, p.Z * w, w };
            }
            return true;
        }

        public override GeometryBase Duplicate()
        {
            return new NurbsCurve(this);
        }

        public override Curve DuplicateCurve()
        {
            return new NurbsCurve(this);
        }

        public override bool SetStartPoint(Point3d point)
        {
            if (IsPeriodic)
            {
                return false;
            }
            double w = m_cv[0][3];
            m_cv[0] = new[] { point.X * w, point.Y * w, point.Z * w, w };
            return true;
        }

        public override bool SetEndPoint(Point3d point)
        {
            if (IsPeriodic)
            {
                return false;
            }
            int i = m_cv.Count - 1;
            double w = m_cv[i][3];
            m_cv[i] = new[] { point.X * w, point.Y * w, point.Z * w, w };
            return true;
        }

        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = null;
            if (m_degree != 1)
            {
                return false;
            }
            polyline = new Polyline(Points.Select(c => c.Location));
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            if (!accurate)
            {
                return new BoundingBox(Points.Select(c => c.Location));
            }
            return base.GetBoundingBox(true);
        }

        public override bool ChangeClosedCurveSeam(double t)
        {
            if (!SplitAtSeam(t, out Curve a, out Curve b, out Interval d))
            {
                return IsClosed; // open: false; t at an end: the seam stays
            }
            NurbsCurve na = (NurbsCurve)a, nb = (NurbsCurve)b;
            nb.Domain = new Interval(d.T1, d.T1 + (t - d.T0));
            NurbsCurve j = Concatenate(new List<NurbsCurve> { na, nb });
            m_degree = j.m_degree;
            m_cv = j.m_cv;
            m_knots = j.m_knots;
            return true;
        }

        public override NurbsCurve ToNurbsCurve()
        {
            return new NurbsCurve(this);
        }

        // ----- construction -----

        public static NurbsCurve Create(bool periodic, int degree, IEnumerable<Point3d> points)
        {
            List<Point3d> pts = points.ToList();
            if (periodic && pts.Count > 2 && pts[0].DistanceTo(pts[pts.Count - 1]) <= RhinoMath.ZeroTolerance)
            {
                pts.RemoveAt(pts.Count - 1);
            }
            if (pts.Count < 2 || degree < 1)
            {
                return null;
            }
            NurbsCurve c = new NurbsCurve();
            if (!periodic || pts.Count < 3)
            {
                int p = Math.Min(degree, pts.Count - 1);
                c.m_degree = p;
                foreach (Point3d q in pts)
                {
                    c.m_cv.Add(new[] { q.X, q.Y, q.Z, 1.0 });
                }
                int n = pts.Count;
                for (int i = 0; i < n + p - 1; i++)
                {
                    c.m_knots.Add(Math.Max(0, Math.Min(n - p, i - p + 1)));
                }
                return c;
            }
            int pp = Math.Min(degree, pts.Count);
            c.m_degree = pp;
            List<Point3d> wrapped = new List<Point3d>(pts);
            for (int i = 0; i < pp; i++)
            {
                wrapped.Add(pts[i]);
            }
            foreach (Point3d q in wrapped)
            {
                c.m_cv.Add(new[] { q.X, q.Y, q.Z, 1.0 });
            }
            for (int i = 0; i < wrapped.Count + pp - 1; i++)
            {
                c.m_knots.Add(i - (pp - 1));
            }
            return c;
        }

        // Basis function values N[0..p] on span k at t (full knot vector u).
        internal static double[] BasisFuns(int k, double t, int p, IList<double> u)
        {
            double[] n = new double[p + 1];
            double[] left = new double[p + 1], right = new double[p + 1];
            n[0] = 1.0;
            for (int j = 1; j <= p; j++)
            {
                left[j] = t - u[k + 1 - j];
                right[j] = u[k + j] - t;
                double saved = 0.0;
                for (int r = 0; r < j; r++)
                {
                    double den = right[r + 1] + left[j - r];
                    double tmp = den == 0 ? 0 : n[r] / den;
                    n[r] = saved + right[r + 1] * tmp;
                    saved = left[j - r] * tmp;
                }
                n[j] = saved;
            }
            return n;
        }

        // Global interpolation through the points (chord, square-root chord or uniform parameters); optional end tangents.
        internal static NurbsCurve Interpolate(IList<Point3d> points, int degree, CurveKnotStyle style, Vector3d startTangent, Vector3d endTangent)
        {
            List<Point3d> q = new List<Point3d>();
            foreach (Point3d pt in points)
            {
                if (q.Count == 0 || q[q.Count - 1].DistanceTo(pt) > RhinoMath.ZeroTolerance)
                {
                    q.Add(pt);
                }
            }
            if (q.Count < 2)
            {
                return null;
            }
            if (q.Count == 2)
            {
                return Create(false, 1, q);
            }
            bool tan0 = startTangent.IsValid && !startTangent.IsTiny(), tan1 = endTangent.IsValid && !endTangent.IsTiny();
            int m = q.Count - 1;
            int cvCount = q.Count + (tan0 ? 1 : 0) + (tan1 ? 1 : 0);
            int p = Math.Max(1, Math.Min(degree, cvCount - 1));
            // parameters
            double[] ub = new double[q.Count];
            for (int i = 1; i <= m; i++)
            {
                double d = q[i].DistanceTo(q[i - 1]);
                if (style == CurveKnotStyle.Uniform || style == CurveKnotStyle.UniformPeriodic)
                {
                    d = 1.0;
                }
                else if (style == CurveKnotStyle.ChordSquareRoot || style == CurveKnotStyle.ChordSquareRootPeriodic)
                {
                    d = Math.Sqrt(d);
                }
                ub[i] = ub[i - 1] + d;
            }
            double total = ub[m];
            // knots (full vector)
            List<double> u = new List<double>();
            for (int i = 0; i <= p; i++) u.Add(ub[0]);
            int interior = cvCount - p - 1;
            if (!tan0 && !tan1)
            {
                for (int j = 1; j <= interior; j++)
                {
                    double s = 0;
                    for (int i = j; i < j + p; i++) s += ub[i];
                    u.Add(s / p);
                }
            }
            else
            {
                for (int j = 1; j <= interior; j++)
                {
                    double a = (double)j * m / (interior + 1);
                    int i = Math.Min(m - 1, (int)Math.Floor(a));
                    double f = a - i;
                    u.Add((1 - f) * ub[i] + f * ub[i + 1]);
                }
            }
            for (int i = 0; i <= p; i++) u.Add(total);
            // linear system
            double[,] a2 = new double[cvCount, cvCount];
            double[,] b = new double[cvCount, 3];
            int row = 0;
            for (int k = 0; k <= m; k++)
            {
                double t = ub[k];
                int span = FindSpan(u, cvCount, p, t);
                double[] nb = BasisFuns(span, t, p, u);
                for (int j = 0; j <= p; j++)
                {
                    a2[row, span - p + j] += nb[j];
                }
                b[row, 0] = q[k].X;
                b[row, 1] = q[k].Y;
                b[row, 2] = q[k].Z;
                row++;
                if (k == 0 && tan0)
                {
                    Vector3d d = startTangent;
                    d.Unitize();
                    d *= total;
                    double f = (u[p + 1] - u[1]) / p;
                    a2[row, 0] = -1;
                    a2[row, 1] = 1;
                    b[row, 0] = d.X * f;
                    b[row, 1] = d.Y * f;
                    b[row, 2] = d.Z * f;
                    row++;
                }
                if (k == m - 1 && tan1)
                {
                    // placed before the last point's row
                    Vector3d d = endTangent;
                    d.Unitize();
                    d *= total;
                    double f = (u[cvCount + p - 1] - u[cvCount - 1]) / p;
                    a2[row, cvCount - 2] = -1;
                    a2[row, cvCount - 1] = 1;
                    b[row, 0] = d.X * f;
                    b[row, 1] = d.Y * f;
                    b[row, 2] = d.Z * f;
                    row++;
                }
            }
            if (!LinAlg.Solve(a2, b))
            {
                return Create(false, Math.Min(degree, q.Count - 1), q);
            }
            List<double[]> cv = new List<double[]>();
            for (int i = 0; i < cvCount; i++)
            {
                cv.Add(new[] { b[i, 0], b[i, 1], b[i, 2], 1.0 });
            }
            return FromFull(p, cv, u);
        }

        // Cubic interpolation through the curve's fine polyline (used where no exact form exists).
        internal static NurbsCurve FitThrough(Curve c)
        {
            List<Point3d> pts = c.SamplePoints();
            NurbsCurve n = Interpolate(pts, 3, CurveKnotStyle.Chord, Vector3d.Unset, Vector3d.Unset);
            if (n != null)
            {
                n.Domain = c.Domain;
            }
            return n;
        }

        // Splits into Bezier pieces (each with p+1 control points).
        internal List<List<double[]>> BezierPieces(out List<Interval> spans)
        {
            int p = m_degree;
            List<double> u = FullKnots();
            List<double[]> cv = m_cv.Select(c => (double[])c.Clone()).ToList();
            Interval d = Domain;
            List<double> br = u.Where(x => x > d.T0 && x < d.T1).Distinct().ToList();
            foreach (double t in br)
            {
                while (Multiplicity(u, t) < p)
                {
                    InsertKnot(cv, u, p, t);
                }
            }
            // make the ends clamped too
            while (Multiplicity(u, d.T0) < p)
            {
                InsertKnot(cv, u, p, d.T0);
            }
            while (Multiplicity(u, d.T1) < p)
            {
                InsertKnot(cv, u, p, d.T1);
            }
            List<double> bounds = new List<double> { d.T0 };
            bounds.AddRange(br);
            bounds.Add(d.T1);
            spans = new List<Interval>();
            List<List<double[]>> pieces = new List<List<double[]>>();
            for (int s = 0; s < bounds.Count - 1; s++)
            {
                int last = u.LastIndexOf(bounds[s]);
                int start = last - p;
                if (start < 0 || start + p >= cv.Count)
                {
                    continue;
                }
                pieces.Add(cv.GetRange(start, p + 1).Select(c => (double[])c.Clone()).ToList());
                spans.Add(new Interval(bounds[s], bounds[s + 1]));
            }
            return pieces;
        }

        internal static List<double[]> ElevateBezier(List<double[]> b, int toDegree)
        {
            while (b.Count - 1 < toDegree)
            {
                int p = b.Count - 1;
                List<double[]> r = new List<double[]> { b[0] };
                for (int i = 1; i <= p; i++)
                {
                    double a = (double)i / (p + 1);
                    double[] v = new double[4];
                    for (int c = 0; c < 4; c++)
                    {
                        v[c] = a * b[i - 1][c] + (1 - a) * b[i][c];
                    }
                    r.Add(v);
                }
                r.Add(b[p]);
                b = r;
            }
            return b;
        }

        internal static NurbsCurve Concatenate(List<NurbsCurve> parts)
        {
            if (parts.Count == 0)
            {
                return null;
            }
            return Concatenate(parts, parts.Max(x => x.m_degree));
        }

        // Joins curves end to end as one NURBS curve of the given degree (Bezier pieces, degree raised as needed).
        internal static NurbsCurve Concatenate(List<NurbsCurve> parts, int degree)
        {
            int p = degree;
            List<double[]> cv = new List<double[]>();
            List<double> u = new List<double>();
            double t = 0;
            foreach (NurbsCurve part in parts)
            {
                List<Interval> spans;
                List<List<double[]>> pieces = part.BezierPieces(out spans);
                for (int s = 0; s < pieces.Count; s++)
                {
                    List<double[]> b = ElevateBezier(pieces[s], p);
                    if (cv.Count > 0)
                    {
                        // scale weights so the shared end point has one weight
                        double f = cv[cv.Count - 1][3] / b[0][3];
                        b = b.Select(x => x.Select(y => y * f).ToArray()).ToList();
                        cv.AddRange(b.Skip(1));
                    }
                    else
                    {
                        cv.AddRange(b);
                        for (int i = 0; i <= p; i++) u.Add(t);
                    }
                    t += Math.Abs(spans[s].Length);
                    for (int i = 0; i < p; i++) u.Add(t);
                }
            }
            if (cv.Count == 0)
            {
                return null;
            }
            u.Add(t);
            return FromFull(p, cv, u);
        }

        public override string ToString()
        {
            return "NurbsCurve degree " + m_degree + ", " + m_cv.Count + " points";
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public class NurbsCurveKnotList : IEnumerable<double>
    {
        readonly NurbsCurve m_curve;

        internal NurbsCurveKnotList(NurbsCurve curve)
        {
            m_curve = curve;
        }

        public int Count
        {
            get { return m_curve.m_knots.Count; }
        }

        public double this[int index]
        {
            get { return m_curve.m_knots[index]; }
            set { m_curve.m_knots[index] = value; }
        }

        public int KnotMultiplicity(int index)
        {
            double k = m_curve.m_knots[index];
            return m_curve.m_knots.Count(x => x == k);
        }

        public IEnumerator<double> GetEnumerator()
        {
            return m_curve.m_knots.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class NurbsCurvePointList : IEnumerable<ControlPoint>
    {
        readonly NurbsCurve m_curve;

        internal NurbsCurvePointList(NurbsCurve curve)
        {
            m_curve = curve;
        }

        public int Count
        {
            get { return m_curve.m_cv.Count; }
        }

        public ControlPoint this[int index]
        {
            get
            {
                double[] c = m_curve.m_cv[index];
                double w = c[3] == 0 ? 1 : c[3];
                return new ControlPoint(new Point3d(c[0] / w, c[1] / w, c[2] / w), c[3]);
            }
            set
            {
                double w = value.Weight;
                m_curve.m_cv[index] = new[] { value.Location.X * w, value.Location.Y * w, value.Location.Z * w, w };
            }
        }

        public IEnumerator<ControlPoint> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
