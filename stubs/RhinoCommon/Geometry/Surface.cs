// Stand-in for the CAD program's SDK: surfaces (NURBS with real tensor-product evaluation, plane, revolution, extrusion).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public abstract class Surface : GeometryBase
    {
        public abstract Interval Domain(int direction);

        public abstract Point3d PointAt(double u, double v);

        public abstract int Degree(int direction);

        public abstract NurbsSurface ToNurbsSurface();

        // Number of straight spans along a direction (0 when the direction is curved).
        internal virtual int LinearSpans(int direction)
        {
            return Degree(direction) == 1 ? 1 : 0;
        }

        internal void Derivatives(double u, double v, out Point3d p, out Vector3d du, out Vector3d dv)
        {
            Interval iu = Domain(0), iv = Domain(1);
            double hu = Math.Max(1e-9, (iu.Max - iu.Min) * 1e-6), hv = Math.Max(1e-9, (iv.Max - iv.Min) * 1e-6);
            double u0 = Math.Max(iu.Min, u - hu), u1 = Math.Min(iu.Max, u + hu);
            double v0 = Math.Max(iv.Min, v - hv), v1 = Math.Min(iv.Max, v + hv);
            p = PointAt(u, v);
            du = (PointAt(u1, v) - PointAt(u0, v)) / (u1 - u0);
            dv = (PointAt(u, v1) - PointAt(u, v0)) / (v1 - v0);
        }

        public virtual Vector3d NormalAt(double u, double v)
        {
            Derivatives(u, v, out Point3d _, out Vector3d du, out Vector3d dv);
            Vector3d n = FacetMath.Unit(FacetMath.Cross(du, dv));
            if (FacetMath.Dot(n, n) < 0.5)
            {
                Interval iu = Domain(0), iv = Domain(1);
                double uu = u + (iu.Mid - u) * 1e-3, vv = v + (iv.Mid - v) * 1e-3;
                Derivatives(uu, vv, out Point3d _, out du, out dv);
                n = FacetMath.Unit(FacetMath.Cross(du, dv));
            }
            return n;
        }

        public virtual Brep ToBrep()
        {
            return Brep.CreateFromSurface(this);
        }

        public virtual bool IsPlanar(double tolerance)
        {
            return TryGetPlane(out Plane _, tolerance);
        }

        public bool IsPlanar()
        {
            return IsPlanar(1e-9);
        }

        public virtual bool TryGetPlane(out Plane plane, double tolerance)
        {
            List<Point3d> pts = SampleGrid(8, 8).Cast<Point3d>().ToList();
            Interval iu = Domain(0), iv = Domain(1);
            Point3d c = PointAt(iu.Mid, iv.Mid);
            Vector3d n = NormalAt(iu.Mid, iv.Mid);
            plane = new Plane(c, n);
            if (FacetMath.MaxPlaneDeviation(pts, plane) <= Math.Max(tolerance, 1e-9))
                return true;
            plane = Plane.Unset;
            return false;
        }

        public bool TryGetPlane(out Plane plane)
        {
            return TryGetPlane(out plane, 1e-9);
        }

        internal Point3d[,] SampleGrid(int nu, int nv)
        {
            Interval iu = Domain(0), iv = Domain(1);
            Point3d[,] g = new Point3d[nu + 1, nv + 1];
            for (int i = 0; i <= nu; i++)
                for (int j = 0; j <= nv; j++)
                    g[i, j] = PointAt(iu.Min + (iu.Max - iu.Min) * i / nu, iv.Min + (iv.Max - iv.Min) * j / nv);
            return g;
        }

        // Closest surface parameters: coarse grid search followed by Newton steps.
        public virtual bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            Interval iu = Domain(0), iv = Domain(1);
            int n = 24;
            double best = double.MaxValue;
            u = iu.Min;
            v = iv.Min;
            for (int i = 0; i <= n; i++)
            {
                for (int j = 0; j <= n; j++)
                {
                    double uu = iu.Min + (iu.Max - iu.Min) * i / n, vv = iv.Min + (iv.Max - iv.Min) * j / n;
                    double d = PointAt(uu, vv).DistanceTo(testPoint);
                    if (d < best)
                    {
                        best = d;
                        u = uu;
                        v = vv;
                    }
                }
            }
            for (int it = 0; it < 30; it++)
            {
                Derivatives(u, v, out Point3d p, out Vector3d du, out Vector3d dv);
                Vector3d r = testPoint - p;
                double a = FacetMath.Dot(du, du), b = FacetMath.Dot(du, dv), c = FacetMath.Dot(dv, dv);
                double e = FacetMath.Dot(r, du), f = FacetMath.Dot(r, dv);
                double det = a * c - b * b;
                if (Math.Abs(det) < 1e-20)
                    break;
                double su = (e * c - f * b) / det, sv = (a * f - b * e) / det;
                double nu = Math.Max(iu.Min, Math.Min(iu.Max, u + su)), nv = Math.Max(iv.Min, Math.Min(iv.Max, v + sv));
                if (PointAt(nu, nv).DistanceTo(testPoint) > p.DistanceTo(testPoint) + 1e-12)
                    break;
                bool done = Math.Abs(nu - u) < 1e-12 * (1 + Math.Abs(u)) && Math.Abs(nv - v) < 1e-12 * (1 + Math.Abs(v));
                u = nu;
                v = nv;
                if (done)
                    break;
            }
            return true;
        }

        /// <summary>
        /// The accurate argument is ignored, and the box comes from a 17 by 17 grid of surface
        /// points, so bulges between samples can fall outside it; in RhinoCommon the box always
        /// encloses the surface, with accurate choosing only how tight it is.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return FacetMath.Bounds(SampleGrid(16, 16).Cast<Point3d>());
        }

        /// <summary>
        /// The profile is sampled into points and joined by a degree 1 net, so curved profiles
        /// become flat facets; RhinoCommon builds an exact extrusion surface that keeps the
        /// profile's own shape.
        /// </summary>
        public static Surface CreateExtrusion(Curve profile, Vector3d direction)
        {
            if (profile == null || direction.Length <= 0)
                return null;
            List<Point3d> pts = FacetMath.Sample(profile);
            Point3d[,] net = new Point3d[pts.Count, 2];
            for (int i = 0; i < pts.Count; i++)
            {
                net[i, 0] = pts[i];
                net[i, 1] = pts[i] + direction;
            }
            return NurbsSurface.FromGrid(net, 1, 1);
        }
    }

    public class NurbsSurface : Surface
    {
        internal int DegU;
        internal int DegV;
        internal Point3d[,] Pts;
        internal double[,] W;
        internal double[] KU;
        internal double[] KV;

        private NurbsSurface()
        {
        }

        /// <summary>
        /// Only the point counts against the degrees and the control points themselves are checked,
        /// while knots and weights are not; in RhinoCommon, validity also covers the knot vectors
        /// and the weights.
        /// </summary>
        public override bool IsValid => Pts.GetLength(0) > DegU && Pts.GetLength(1) > DegV && Pts.Cast<Point3d>().All(p => p.IsValid);

        public NurbsSurface(NurbsSurface other)
        {
            DegU = other.DegU;
            DegV = other.DegV;
            Pts = (Point3d[,])other.Pts.Clone();
            W = (double[,])other.W.Clone();
            KU = (double[])other.KU.Clone();
            KV = (double[])other.KV.Clone();
        }

        /// <summary>
        /// The dimension and isRational arguments are ignored, so every surface is
        /// three-dimensional and all weights start at 1; in RhinoCommon they set the point
        /// dimension and whether the surface is rational.
        /// </summary>
        public static NurbsSurface Create(int dimension, bool isRational, int orderU, int orderV, int controlPointCountU, int controlPointCountV)
        {
            NurbsSurface s = new NurbsSurface
            {
                DegU = orderU - 1,
                DegV = orderV - 1,
                Pts = new Point3d[controlPointCountU, controlPointCountV],
                W = new double[controlPointCountU, controlPointCountV],
                KU = ClampedKnots(orderU - 1, controlPointCountU),
                KV = ClampedKnots(orderV - 1, controlPointCountV)
            };
            for (int i = 0; i < controlPointCountU; i++)
                for (int j = 0; j < controlPointCountV; j++)
                    s.W[i, j] = 1;
            return s;
        }

        public static NurbsSurface CreateFromCorners(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4)
        {
            Point3d[,] net = new Point3d[2, 2];
            net[0, 0] = corner1;
            net[1, 0] = corner2;
            net[1, 1] = corner3;
            net[0, 1] = corner4;
            return FromGrid(net, 1, 1);
        }

        // Clamped uniform knots in the SDK's convention (count = degree + points - 1), domain 0..spans.
        internal static double[] ClampedKnots(int degree, int count)
        {
            int n = degree + count - 1;
            double[] k = new double[n];
            int spans = count - degree;
            for (int i = 0; i < n; i++)
                k[i] = Math.Max(0, Math.Min(spans, i - degree + 1));
            return k;
        }

        internal static NurbsSurface FromGrid(Point3d[,] net, int degU, int degV)
        {
            int cu = net.GetLength(0), cv = net.GetLength(1);
            degU = Math.Max(1, Math.Min(degU, cu - 1));
            degV = Math.Max(1, Math.Min(degV, cv - 1));
            NurbsSurface s = Create(3, false, degU + 1, degV + 1, cu, cv);
            s.Pts = (Point3d[,])net.Clone();
            return s;
        }

        public NurbsSurfacePointList Points => new NurbsSurfacePointList(this);
        public NurbsSurfaceKnotList KnotsU => new NurbsSurfaceKnotList(this, 0);
        public NurbsSurfaceKnotList KnotsV => new NurbsSurfaceKnotList(this, 1);
        public override int Degree(int direction)
        {
            return direction == 0 ? DegU : DegV;
        }

        public override Interval Domain(int direction)
        {
            double[] k = direction == 0 ? KU : KV;
            int d = direction == 0 ? DegU : DegV;
            return new Interval(k[d - 1], k[k.Length - d]);
        }

        internal override int LinearSpans(int direction)
        {
            if ((direction == 0 ? DegU : DegV) != 1)
                return 0;
            return (direction == 0 ? Pts.GetLength(0) : Pts.GetLength(1)) - 1;
        }

        // Distinct knot values inside the domain of a direction (span boundaries).
        internal double[] SpanParameters(int direction)
        {
            double[] k = direction == 0 ? KU : KV;
            Interval d = Domain(direction);
            List<double> r = new List<double>();
            foreach (double t in k)
            {
                if (t >= d.Min && t <= d.Max && (r.Count == 0 || t > r[r.Count - 1]))
                    r.Add(t);
            }
            return r.ToArray();
        }

        private static double[] FullKnots(double[] k)
        {
            double[] f = new double[k.Length + 2];
            f[0] = k[0];
            Array.Copy(k, 0, f, 1, k.Length);
            f[f.Length - 1] = k[k.Length - 1];
            return f;
        }

        // Cox-de Boor basis functions of the given degree at t (span index returned).
        internal static int Basis(double[] knots, int degree, int count, double t, double[] n)
        {
            double[] U = FullKnots(knots);
            int span = degree;
            if (t >= U[count])
                span = count - 1;
            else
            {
                while (span < count - 1 && t >= U[span + 1])
                    span++;
            }
            NurbsCurve.BasisFuns(span, t, degree, U).CopyTo(n, 0);
            return span;
        }

        public override Point3d PointAt(double u, double v)
        {
            int cu = Pts.GetLength(0), cv = Pts.GetLength(1);
            double[] nu = new double[DegU + 1], nv = new double[DegV + 1];
            int su = Basis(KU, DegU, cu, u, nu), sv = Basis(KV, DegV, cv, v, nv);
            double x = 0, y = 0, z = 0, w = 0;
            for (int i = 0; i <= DegU; i++)
            {
                for (int j = 0; j <= DegV; j++)
                {
                    int a = su - DegU + i, b = sv - DegV + j;
                    double bw = nu[i] * nv[j] * W[a, b];
                    x += Pts[a, b].X * bw;
                    y += Pts[a, b].Y * bw;
                    z += Pts[a, b].Z * bw;
                    w += bw;
                }
            }
            return w == 0 ? Point3d.Unset : new Point3d(x / w, y / w, z / w);
        }

        public override NurbsSurface ToNurbsSurface()
        {
            return new NurbsSurface(this);
        }

        public override GeometryBase Duplicate()
        {
            return new NurbsSurface(this);
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Pts.GetLength(0); i++)
                for (int j = 0; j < Pts.GetLength(1); j++)
                    Pts[i, j] = FacetMath.Apply(xform, Pts[i, j]);
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return accurate ? base.GetBoundingBox(true) : FacetMath.Bounds(Pts.Cast<Point3d>());
        }

        public override bool TryGetPlane(out Plane plane, double tolerance)
        {
            List<Point3d> pts = Pts.Cast<Point3d>().ToList();
            Interval iu = Domain(0), iv = Domain(1);
            plane = new Plane(PointAt(iu.Mid, iv.Mid), NormalAt(iu.Mid, iv.Mid));
            if (FacetMath.MaxPlaneDeviation(pts, plane) <= Math.Max(tolerance, 1e-9))
                return true;
            plane = Plane.Unset;
            return false;
        }

        // Greville abscissae of a knot vector in the SDK's convention.
        private static double[] Greville(double[] k, int degree, int count)
        {
            double[] g = new double[count];
            for (int i = 0; i < count; i++)
            {
                double s = 0;
                for (int j = 0; j < degree; j++)
                    s += k[i + j];
                g[i] = s / degree;
            }
            return g;
        }

        // Solves the collocation system of a direction: control points interpolating samples at the Greville points.
        private static Point3d[] Interpolate(double[] knots, int degree, double[] ts, Point3d[] samples)
        {
            int n = ts.Length;
            double[,] a = new double[n, n];
            double[] basis = new double[degree + 1];
            for (int i = 0; i < n; i++)
            {
                int span = Basis(knots, degree, n, ts[i], basis);
                for (int j = 0; j <= degree; j++)
                    a[i, span - degree + j] = basis[j];
            }
            double[,] rhs = new double[n, 3];
            for (int i = 0; i < n; i++)
            {
                rhs[i, 0] = samples[i].X;
                rhs[i, 1] = samples[i].Y;
                rhs[i, 2] = samples[i].Z;
            }
            for (int c = 0; c < n; c++)
            {
                int piv = c;
                for (int r = c + 1; r < n; r++)
                {
                    if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c]))
                        piv = r;
                }
                for (int k = 0; k < n; k++)
                {
                    double t = a[c, k];
                    a[c, k] = a[piv, k];
                    a[piv, k] = t;
                }
                for (int k = 0; k < 3; k++)
                {
                    double t = rhs[c, k];
                    rhs[c, k] = rhs[piv, k];
                    rhs[piv, k] = t;
                }
                double d = a[c, c];
                if (Math.Abs(d) < 1e-14)
                    return samples;
                for (int r = 0; r < n; r++)
                {
                    if (r == c || a[r, c] == 0)
                        continue;
                    double f = a[r, c] / d;
                    for (int k = c; k < n; k++)
                        a[r, k] -= f * a[c, k];
                    for (int k = 0; k < 3; k++)
                        rhs[r, k] -= f * rhs[c, k];
                }
            }
            Point3d[] res = new Point3d[n];
            for (int i = 0; i < n; i++)
                res[i] = new Point3d(rhs[i, 0] / a[i, i], rhs[i, 1] / a[i, i], rhs[i, 2] / a[i, i]);
            return res;
        }

        // New surface of the given degrees and point counts interpolating this one at the Greville points.
        public NurbsSurface Rebuild(int uDegree, int vDegree, int uPointCount, int vPointCount)
        {
            uDegree = Math.Max(1, Math.Min(uDegree, uPointCount - 1));
            vDegree = Math.Max(1, Math.Min(vDegree, vPointCount - 1));
            if (uPointCount < 2 || vPointCount < 2)
                return null;
            NurbsSurface r = Create(3, false, uDegree + 1, vDegree + 1, uPointCount, vPointCount);
            Interval iu = Domain(0), iv = Domain(1);
            double[] gu = Greville(r.KU, uDegree, uPointCount), gv = Greville(r.KV, vDegree, vPointCount);
            double su = uPointCount - uDegree, sv = vPointCount - vDegree;
            Point3d[,] samples = new Point3d[uPointCount, vPointCount];
            for (int i = 0; i < uPointCount; i++)
                for (int j = 0; j < vPointCount; j++)
                    samples[i, j] = PointAt(iu.Min + (iu.Max - iu.Min) * gu[i] / su, iv.Min + (iv.Max - iv.Min) * gv[j] / sv);
            Point3d[,] tmp = new Point3d[uPointCount, vPointCount];
            for (int j = 0; j < vPointCount; j++)
            {
                Point3d[] col = Interpolate(r.KU, uDegree, gu, Enumerable.Range(0, uPointCount).Select(i => samples[i, j]).ToArray());
                for (int i = 0; i < uPointCount; i++)
                    tmp[i, j] = col[i];
            }
            for (int i = 0; i < uPointCount; i++)
            {
                Point3d[] row = Interpolate(r.KV, vDegree, gv, Enumerable.Range(0, vPointCount).Select(j => tmp[i, j]).ToArray());
                for (int j = 0; j < vPointCount; j++)
                    r.Pts[i, j] = row[j];
            }
            return r;
        }
    }

    public class PlaneSurface : Surface
    {
        internal Plane Frame;
        internal Interval X;
        internal Interval Y;

        public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents)
        {
            Frame = plane;
            X = xExtents;
            Y = yExtents;
        }

        public override bool IsValid => Frame.IsValid && X.IsIncreasing && Y.IsIncreasing;

        public static PlaneSurface CreateThroughBox(Plane plane, BoundingBox box)
        {
            double x0 = double.MaxValue, x1 = double.MinValue, y0 = double.MaxValue, y1 = double.MinValue;
            foreach (Point3d c in box.GetCorners())
            {
                FacetMath.ToPlane(plane, c, out double x, out double y);
                x0 = Math.Min(x0, x);
                x1 = Math.Max(x1, x);
                y0 = Math.Min(y0, y);
                y1 = Math.Max(y1, y);
            }
            double pad = Math.Max(x1 - x0, y1 - y0) * 0.01 + 1e-6;
            return new PlaneSurface(plane, new Interval(x0 - pad, x1 + pad), new Interval(y0 - pad, y1 + pad));
        }

        public override Interval Domain(int direction)
        {
            return direction == 0 ? X : Y;
        }

        public override int Degree(int direction)
        {
            return 1;
        }

        public override Point3d PointAt(double u, double v)
        {
            return Frame.Origin + FacetMath.Unit(Frame.XAxis) * u + FacetMath.Unit(Frame.YAxis) * v;
        }

        public override Vector3d NormalAt(double u, double v)
        {
            return FacetMath.Unit(FacetMath.Cross(Frame.XAxis, Frame.YAxis));
        }

        public override bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = Frame;
            return true;
        }

        public override bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            FacetMath.ToPlane(Frame, testPoint, out u, out v);
            u = Math.Max(X.Min, Math.Min(X.Max, u));
            v = Math.Max(Y.Min, Math.Min(Y.Max, v));
            return true;
        }

        public override NurbsSurface ToNurbsSurface()
        {
            NurbsSurface s = NurbsSurface.FromGrid(new[,] { { PointAt(X.Min, Y.Min), PointAt(X.Min, Y.Max) }, { PointAt(X.Max, Y.Min), PointAt(X.Max, Y.Max) } }, 1, 1);
            s.KU = new[] { X.Min, X.Max };
            s.KV = new[] { Y.Min, Y.Max };
            return s;
        }

        public override GeometryBase Duplicate()
        {
            return new PlaneSurface(Frame, X, Y);
        }

        public override bool Transform(Transform xform)
        {
            Point3d o = FacetMath.Apply(xform, Frame.Origin);
            Vector3d x = FacetMath.ApplyVector(xform, FacetMath.Unit(Frame.XAxis));
            Vector3d y = FacetMath.ApplyVector(xform, FacetMath.Unit(Frame.YAxis));
            double sx = x.Length, sy = y.Length;
            Frame = new Plane(o, x, y);
            X = new Interval(X.Min * sx, X.Max * sx);
            Y = new Interval(Y.Min * sy, Y.Max * sy);
            return true;
        }
    }

    public class RevSurface : Surface
    {
        internal Curve Profile;
        internal Line Axis;
        internal Interval Angle;

        public static RevSurface Create(Curve revoluteCurve, Line axisOfRevolution, double startAngleRadians, double endAngleRadians)
        {
            if (revoluteCurve == null)
                return null;
            return new RevSurface { Profile = revoluteCurve.DuplicateCurve(), Axis = axisOfRevolution, Angle = new Interval(startAngleRadians, endAngleRadians) };
        }

        public override Interval Domain(int direction)
        {
            return direction == 0 ? Angle : Profile.Domain;
        }

        /// <summary>
        /// The degree along the profile is a fixed 3, whatever the profile curve's degree is; in
        /// RhinoCommon, that direction takes its degree from the profile curve.
        /// </summary>
        public override int Degree(int direction)
        {
            return direction == 0 ? 2 : 3;
        }

        public override Point3d PointAt(double u, double v)
        {
            Point3d p = Profile.PointAt(v);
            Vector3d k = FacetMath.Unit(Axis.To - Axis.From);
            Vector3d r = p - Axis.From;
            double cos = Math.Cos(u), sin = Math.Sin(u);
            Vector3d rot = r * cos + FacetMath.Cross(k, r) * sin + k * (FacetMath.Dot(k, r) * (1 - cos));
            return Axis.From + rot;
        }

        /// <summary>
        /// The result is a degree 1 net through a 33 by 33 grid of points on the surface, which
        /// only approximates the shape; RhinoCommon returns an exact rational NURBS form of the
        /// revolution.
        /// </summary>
        public override NurbsSurface ToNurbsSurface()
        {
            return NurbsSurface.FromGrid(SampleGrid(32, 32), 1, 1);
        }

        public override GeometryBase Duplicate()
        {
            return new RevSurface { Profile = Profile.DuplicateCurve(), Axis = Axis, Angle = Angle };
        }

        public override bool Transform(Transform xform)
        {
            Profile.Transform(xform);
            Axis = new Line(FacetMath.Apply(xform, Axis.From), FacetMath.Apply(xform, Axis.To));
            return true;
        }
    }

    public class Extrusion : Surface
    {
        private Curve outer;
        private readonly List<Curve> inner = new List<Curve>();
        private bool cap;
        private Point3d pathStart = Point3d.Origin;
        private Point3d pathEnd = new Point3d(0, 0, 1);
        private Vector3d up = new Vector3d(0, 1, 0);

        public Extrusion()
        {
        }

        public override bool IsValid => outer != null && pathStart.DistanceTo(pathEnd) > 0;
        public Vector3d PathTangent => FacetMath.Unit(pathEnd - pathStart);

        public bool SetOuterProfile(Curve outerProfile, bool cap)
        {
            if (outerProfile == null)
                return false;
            outer = outerProfile.DuplicateCurve();
            this.cap = cap && outerProfile.IsClosed;
            return true;
        }

        public bool AddInnerProfile(Curve innerProfile)
        {
            if (outer == null || innerProfile == null || !innerProfile.IsClosed)
                return false;
            inner.Add(innerProfile.DuplicateCurve());
            return true;
        }

        public bool SetPathAndUp(Point3d a, Point3d b, Vector3d up)
        {
            if (a.DistanceTo(b) <= 0)
                return false;
            pathStart = a;
            pathEnd = b;
            this.up = up;
            return true;
        }

        // The profile plane: origin at the path start, Z along the path, Y toward the up direction.
        internal Plane ProfilePlane()
        {
            Vector3d z = FacetMath.Unit(pathEnd - pathStart);
            Vector3d y = up - z * FacetMath.Dot(up, z);
            if (y.Length < 1e-12)
                y = FacetMath.Unit(FacetMath.Cross(z, Math.Abs(z.X) < 0.9 ? new Vector3d(1, 0, 0) : new Vector3d(0, 1, 0)));
            y = FacetMath.Unit(y);
            Vector3d x = FacetMath.Cross(y, z);
            return new Plane(pathStart, x, y);
        }

        internal Curve Profile3d(Curve c)
        {
            Curve d = c.DuplicateCurve();
            d.Transform(Rhino.Geometry.Transform.ChangeBasis(ProfilePlane(), Plane.WorldXY));
            return d;
        }

        public override Interval Domain(int direction)
        {
            return direction == 0 ? outer.Domain : new Interval(0, pathStart.DistanceTo(pathEnd));
        }

        public override int Degree(int direction)
        {
            return direction == 0 ? outer.Degree : 1;
        }

        public override Point3d PointAt(double u, double v)
        {
            Point3d p = FacetMath.Apply(Rhino.Geometry.Transform.ChangeBasis(ProfilePlane(), Plane.WorldXY), outer.PointAt(u));
            return p + PathTangent * v;
        }

        /// <summary>
        /// The result goes through CreateExtrusion, so a curved profile becomes a faceted degree 1
        /// surface; RhinoCommon gives an exact NURBS form of the extrusion.
        /// </summary>
        public override NurbsSurface ToNurbsSurface()
        {
            return CreateExtrusion(Profile3d(outer), pathEnd - pathStart) as NurbsSurface;
        }

        public override Brep ToBrep()
        {
            Brep result = ToBrep(false);
            // Caps meet curved sides only approximately: when they do not close the solid, the
            // profiles are taken as their fine polylines, whose sides and caps share edges.
            if (result != null && cap && !result.IsSolid)
                result = ToBrep(true) ?? result;
            return result;
        }

        private Brep ToBrep(bool faceted)
        {
            if (outer == null)
                return null;
            Vector3d dir = pathEnd - pathStart;
            List<Brep> parts = new List<Brep>();
            List<Curve> profiles = new List<Curve> { Profile3d(outer) };
            profiles.AddRange(inner.Select(Profile3d));
            if (faceted)
                profiles = profiles.Select(c => c.TryGetPolyline(out Polyline _) ? c : new PolylineCurve(FacetMath.Sample(c, 180))).ToList();
            foreach (Curve p in profiles)
                parts.Add(Brep.CreateFromSurface(CreateExtrusion(p, dir)));
            if (cap)
            {
                Brep[] bottom = Brep.CreatePlanarBreps(profiles, 1e-6);
                if (bottom != null)
                {
                    foreach (Brep b in bottom)
                    {
                        Brep top = b.DuplicateBrep();
                        top.Transform(Rhino.Geometry.Transform.Translation(dir));
                        parts.Add(b);
                        parts.Add(top);
                    }
                }
            }
            Brep[] joined = Brep.JoinBreps(parts, 1e-6);
            if (joined == null || joined.Length == 0)
                return null;
            Brep result = joined.Length == 1 ? joined[0] : Brep.MergeBreps(joined, 1e-6);
            result.OrientOutward();
            return result;
        }

        public override GeometryBase Duplicate()
        {
            Extrusion e = new Extrusion { outer = outer?.DuplicateCurve(), cap = cap, pathStart = pathStart, pathEnd = pathEnd, up = up };
            e.inner.AddRange(inner.Select(c => c.DuplicateCurve()));
            return e;
        }

        public override bool Transform(Transform xform)
        {
            Curve o = outer == null ? null : Profile3d(outer);
            List<Curve> ins = inner.Select(Profile3d).ToList();
            pathStart = FacetMath.Apply(xform, pathStart);
            pathEnd = FacetMath.Apply(xform, pathEnd);
            up = FacetMath.ApplyVector(xform, up);
            Transform toLocal = Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, ProfilePlane());
            inner.Clear();
            foreach (Curve c in ins)
            {
                c.Transform(xform);
                c.Transform(toLocal);
                inner.Add(c);
            }
            if (o != null)
            {
                o.Transform(xform);
                o.Transform(toLocal);
                outer = o;
            }
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            Brep b = ToBrep();
            return b == null ? BoundingBox.Empty : b.GetBoundingBox(accurate);
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public class NurbsSurfacePointList : IEnumerable<ControlPoint>
    {
        private readonly NurbsSurface surface;

        internal NurbsSurfacePointList(NurbsSurface surface)
        {
            this.surface = surface;
        }

        public int CountU => surface.Pts.GetLength(0);
        public int CountV => surface.Pts.GetLength(1);
        public ControlPoint GetControlPoint(int u, int v)
        {
            return new ControlPoint(surface.Pts[u, v], surface.W[u, v]);
        }

        public bool SetControlPoint(int u, int v, Point3d cp)
        {
            surface.Pts[u, v] = cp;
            return true;
        }

        public bool SetControlPoint(int u, int v, Point3f cp)
        {
            return SetControlPoint(u, v, FacetMath.P(cp));
        }

        public IEnumerator<ControlPoint> GetEnumerator()
        {
            for (int u = 0; u < CountU; u++)
                for (int v = 0; v < CountV; v++)
                    yield return GetControlPoint(u, v);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class NurbsSurfaceKnotList : IEnumerable<double>
    {
        private readonly NurbsSurface surface;
        private readonly int direction;

        internal NurbsSurfaceKnotList(NurbsSurface surface, int direction)
        {
            this.surface = surface;
            this.direction = direction;
        }

        private double[] Knots => direction == 0 ? surface.KU : surface.KV;
        public int Count => Knots.Length;

        public double this[int index]
        {
            get { return Knots[index]; }
            set { Knots[index] = value; }
        }

        public IEnumerator<double> GetEnumerator()
        {
            return ((IEnumerable<double>)Knots.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
