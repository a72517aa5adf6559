// Stand-in for the CAD program's SDK: shared facet math (triangulation, clipping, chaining) for meshes and breps.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    internal static class FacetMath
    {
        internal struct Seg
        {
            internal Point3d A;
            internal Point3d B;

            internal Seg(Point3d a, Point3d b)
            {
                A = a;
                B = b;
            }
        }

        internal static Point3d P(Point3f p)
        {
            return new Point3d(p.X, p.Y, p.Z);
        }

        internal static Point3f F(Point3d p)
        {
            return new Point3f((float)p.X, (float)p.Y, (float)p.Z);
        }

        internal static double Dot(Vector3d a, Vector3d b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        internal static Vector3d Cross(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        internal static Vector3d Unit(Vector3d v)
        {
            double l = Math.Sqrt(Dot(v, v));
            return l > 0 ? new Vector3d(v.X / l, v.Y / l, v.Z / l) : v;
        }

        internal static Point3d Average(IEnumerable<Point3d> pts)
        {
            double x = 0, y = 0, z = 0;
            int n = 0;
            foreach (Point3d p in pts)
            {
                x += p.X;
                y += p.Y;
                z += p.Z;
                n++;
            }
            return n == 0 ? Point3d.Unset : new Point3d(x / n, y / n, z / n);
        }

        internal static BoundingBox Bounds(IEnumerable<Point3d> pts)
        {
            double x0 = double.MaxValue, y0 = double.MaxValue, z0 = double.MaxValue;
            double x1 = double.MinValue, y1 = double.MinValue, z1 = double.MinValue;
            bool any = false;
            foreach (Point3d p in pts)
            {
                any = true;
                x0 = Math.Min(x0, p.X);
                y0 = Math.Min(y0, p.Y);
                z0 = Math.Min(z0, p.Z);
                x1 = Math.Max(x1, p.X);
                y1 = Math.Max(y1, p.Y);
                z1 = Math.Max(z1, p.Z);
            }
            return any ? new BoundingBox(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)) : BoundingBox.Empty;
        }

        internal static Point3d Apply(Transform xform, Point3d p)
        {
            p.Transform(xform);
            return p;
        }

        internal static Vector3d ApplyVector(Transform xform, Vector3d v)
        {
            Point3d o = Apply(xform, Point3d.Origin);
            Point3d e = Apply(xform, new Point3d(v.X, v.Y, v.Z));
            return e - o;
        }

        internal static double Determinant(Transform xform)
        {
            Vector3d x = ApplyVector(xform, new Vector3d(1, 0, 0));
            Vector3d y = ApplyVector(xform, new Vector3d(0, 1, 0));
            Vector3d z = ApplyVector(xform, new Vector3d(0, 0, 1));
            return Dot(Cross(x, y), z);
        }

        // Plane through a loop of points: Newell normal and centroid.
        internal static Plane FitPlane(IEnumerable<Point3d> points)
        {
            List<Point3d> pts = points.ToList();
            Vector3d n = NewellNormal(pts);
            Point3d c = Average(pts);
            if (Math.Sqrt(Dot(n, n)) < 1e-14)
            {
                if (pts.Count < 3)
                    return Plane.Unset;
                Point3d a = pts[0];
                Point3d b = pts.OrderByDescending(p => p.DistanceTo(a)).First();
                Vector3d ab = b - a;
                double best = 0;
                foreach (Point3d p in pts)
                {
                    Vector3d cr = Cross(ab, p - a);
                    double l = Math.Sqrt(Dot(cr, cr));
                    if (l > best)
                    {
                        best = l;
                        n = cr;
                    }
                }
                if (best < 1e-14)
                    return Plane.Unset;
            }
            return new Plane(c, Unit(n));
        }

        internal static Vector3d NewellNormal(IList<Point3d> pts)
        {
            double x = 0, y = 0, z = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                Point3d a = pts[i], b = pts[(i + 1) % pts.Count];
                x += (a.Y - b.Y) * (a.Z + b.Z);
                y += (a.Z - b.Z) * (a.X + b.X);
                z += (a.X - b.X) * (a.Y + b.Y);
            }
            return new Vector3d(x, y, z);
        }

        internal static double MaxPlaneDeviation(IEnumerable<Point3d> pts, Plane plane)
        {
            double d = 0;
            foreach (Point3d p in pts)
                d = Math.Max(d, Math.Abs(Dot(p - plane.Origin, plane.ZAxis)));
            return d;
        }

        internal static void ToPlane(Plane plane, Point3d p, out double x, out double y)
        {
            Vector3d v = p - plane.Origin;
            x = Dot(v, Unit(plane.XAxis));
            y = Dot(v, Unit(plane.YAxis));
        }

        internal static double SignedArea2d(IList<Point3d> loop, Plane plane)
        {
            double a = 0;
            for (int i = 0; i < loop.Count; i++)
            {
                ToPlane(plane, loop[i], out double x0, out double y0);
                ToPlane(plane, loop[(i + 1) % loop.Count], out double x1, out double y1);
                a += x0 * y1 - x1 * y0;
            }
            return a / 2;
        }

        internal static bool PointInPolygon2d(double px, double py, IList<double[]> poly)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                double[] a = poly[i], b = poly[j];
                if ((a[1] > py) != (b[1] > py) && px < (b[0] - a[0]) * (py - a[1]) / (b[1] - a[1]) + a[0])
                    inside = !inside;
            }
            return inside;
        }

        internal static bool PointInLoop(Point3d p, IList<Point3d> loop, Plane plane)
        {
            ToPlane(plane, p, out double x, out double y);
            List<double[]> poly = new List<double[]>();
            foreach (Point3d q in loop)
            {
                ToPlane(plane, q, out double qx, out double qy);
                poly.Add(new[] { qx, qy });
            }
            return PointInPolygon2d(x, y, poly);
        }

        internal static double SignedTetVolume(Point3d a, Point3d b, Point3d c)
        {
            return Dot(new Vector3d(a.X, a.Y, a.Z), Cross(new Vector3d(b.X, b.Y, b.Z), new Vector3d(c.X, c.Y, c.Z))) / 6.0;
        }

        internal static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c)
        {
            Vector3d ab = b - a, ac = c - a, ap = p - a;
            double d1 = Dot(ab, ap), d2 = Dot(ac, ap);
            if (d1 <= 0 && d2 <= 0)
                return a;
            Vector3d bp = p - b;
            double d3 = Dot(ab, bp), d4 = Dot(ac, bp);
            if (d3 >= 0 && d4 <= d3)
                return b;
            double vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0)
                return a + ab * (d1 / (d1 - d3));
            Vector3d cp = p - c;
            double d5 = Dot(ab, cp), d6 = Dot(ac, cp);
            if (d6 >= 0 && d5 <= d6)
                return c;
            double vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0)
                return a + ac * (d2 / (d2 - d6));
            double va = d3 * d6 - d5 * d4;
            if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0)
                return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            double denom = 1.0 / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        internal static Point3d ClosestOnSegment(Point3d p, Point3d a, Point3d b, out double t)
        {
            Vector3d ab = b - a;
            double l2 = Dot(ab, ab);
            t = l2 > 0 ? Math.Max(0, Math.Min(1, Dot(p - a, ab) / l2)) : 0;
            return a + ab * t;
        }

        // Ray/triangle hit (Moller-Trumbore); returns the ray parameter or NaN.
        internal static double RayTriangle(Point3d o, Vector3d d, Point3d a, Point3d b, Point3d c)
        {
            Vector3d e1 = b - a, e2 = c - a;
            Vector3d p = Cross(d, e2);
            double det = Dot(e1, p);
            if (Math.Abs(det) < 1e-14)
                return double.NaN;
            double inv = 1.0 / det;
            Vector3d s = o - a;
            double u = Dot(s, p) * inv;
            if (u < -1e-10 || u > 1 + 1e-10)
                return double.NaN;
            Vector3d q = Cross(s, e1);
            double v = Dot(d, q) * inv;
            if (v < -1e-10 || u + v > 1 + 1e-10)
                return double.NaN;
            return Dot(e2, q) * inv;
        }

        // Generalized winding number of a closed triangle set around a point (1 inside, 0 outside).
        internal static double Winding(IEnumerable<Point3d[]> triangles, Point3d p)
        {
            double sum = 0;
            foreach (Point3d[] t in triangles)
            {
                Vector3d a = t[0] - p, b = t[1] - p, c = t[2] - p;
                double la = Math.Sqrt(Dot(a, a)), lb = Math.Sqrt(Dot(b, b)), lc = Math.Sqrt(Dot(c, c));
                double num = Dot(a, Cross(b, c));
                double den = la * lb * lc + Dot(a, b) * lc + Dot(b, c) * la + Dot(c, a) * lb;
                sum += 2 * Math.Atan2(num, den);
            }
            return sum / (4 * Math.PI);
        }

        internal static bool IsConvexQuad(Point3d a, Point3d b, Point3d c, Point3d d)
        {
            Vector3d n1 = Cross(b - a, d - a), n2 = Cross(c - b, a - b), n3 = Cross(d - c, b - c), n4 = Cross(a - d, c - d);
            return Dot(n1, n2) > 0 && Dot(n2, n3) > 0 && Dot(n3, n4) > 0 && Dot(n4, n1) > 0;
        }

        // Clips a convex polygon by a plane: the part on the positive side and the part on the negative side.
        internal static void SplitPolygon(List<Point3d> poly, Point3d origin, Vector3d normal, double tol, out List<Point3d> front, out List<Point3d> back)
        {
            front = new List<Point3d>();
            back = new List<Point3d>();
            int n = poly.Count;
            double[] d = new double[n];
            for (int i = 0; i < n; i++)
            {
                d[i] = Dot(poly[i] - origin, normal);
                if (Math.Abs(d[i]) <= tol)
                    d[i] = 0;
            }
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                Point3d a = poly[i], b = poly[j];
                if (d[i] >= 0)
                    front.Add(a);
                if (d[i] <= 0)
                    back.Add(a);
                if ((d[i] > 0 && d[j] < 0) || (d[i] < 0 && d[j] > 0))
                {
                    Point3d x = a + (b - a) * (d[i] / (d[i] - d[j]));
                    front.Add(x);
                    back.Add(x);
                }
            }
            if (front.Count < 3 || PolygonArea(front) <= tol * tol)
                front = null;
            if (back.Count < 3 || PolygonArea(back) <= tol * tol)
                back = null;
        }

        internal static double PolygonArea(IList<Point3d> poly)
        {
            Vector3d n = NewellNormal(poly);
            return Math.Sqrt(Dot(n, n)) / 2;
        }

        // Part of a triangle's plane cut by another plane: the segment where the triangle crosses it.
        private static bool TrianglePlaneSegment(Point3d[] t, Point3d o, Vector3d n, double tol, out Point3d p0, out Point3d p1)
        {
            p0 = p1 = Point3d.Unset;
            double[] d = new double[3];
            for (int i = 0; i < 3; i++)
            {
                d[i] = Dot(t[i] - o, n);
                if (Math.Abs(d[i]) <= tol)
                    d[i] = 0;
            }
            if ((d[0] > 0 && d[1] > 0 && d[2] > 0) || (d[0] < 0 && d[1] < 0 && d[2] < 0))
                return false;
            if (d[0] == 0 && d[1] == 0 && d[2] == 0)
                return false;
            List<Point3d> pts = new List<Point3d>();
            for (int i = 0; i < 3; i++)
            {
                int j = (i + 1) % 3;
                if (d[i] == 0)
                    pts.Add(t[i]);
                else if (d[j] != 0 && (d[i] > 0) != (d[j] > 0))
                    pts.Add(t[i] + (t[j] - t[i]) * (d[i] / (d[i] - d[j])));
            }
            if (pts.Count < 2)
                return false;
            p0 = pts[0];
            p1 = pts[1];
            for (int i = 2; i < pts.Count; i++)
            {
                if (pts[i].DistanceTo(p0) > p1.DistanceTo(p0))
                    p1 = pts[i];
            }
            return p0.DistanceTo(p1) > tol;
        }

        internal static bool TriangleTriangle(Point3d[] a, Point3d[] b, double tol, out Seg seg)
        {
            seg = new Seg();
            Vector3d na = Unit(Cross(a[1] - a[0], a[2] - a[0])), nb = Unit(Cross(b[1] - b[0], b[2] - b[0]));
            if (Dot(na, na) < 0.5 || Dot(nb, nb) < 0.5)
                return false;
            if (!TrianglePlaneSegment(a, b[0], nb, tol * 0.01, out Point3d a0, out Point3d a1))
                return false;
            if (!TrianglePlaneSegment(b, a[0], na, tol * 0.01, out Point3d b0, out Point3d b1))
                return false;
            Vector3d dir = a1 - a0;
            double len2 = Dot(dir, dir);
            double s0 = 0, s1 = 1;
            double t0 = Dot(b0 - a0, dir) / len2, t1 = Dot(b1 - a0, dir) / len2;
            double lo = Math.Max(s0, Math.Min(t0, t1)), hi = Math.Min(s1, Math.Max(t0, t1));
            if (hi - lo <= tol / Math.Sqrt(len2))
                return false;
            seg = new Seg(a0 + dir * lo, a0 + dir * hi);
            return true;
        }

        internal static bool TrianglePlane(Point3d[] t, Plane plane, double tol, out Seg seg)
        {
            seg = new Seg();
            if (!TrianglePlaneSegment(t, plane.Origin, Unit(plane.ZAxis), tol * 0.01, out Point3d p0, out Point3d p1))
                return false;
            seg = new Seg(p0, p1);
            return true;
        }

        private static long Key(double v, double cell)
        {
            return (long)Math.Floor(v / cell);
        }

        private sealed class PointGrid
        {
            private readonly double cell;
            private readonly Dictionary<(long, long, long), List<int>> map = new Dictionary<(long, long, long), List<int>>();

            internal PointGrid(double cell)
            {
                this.cell = cell;
            }

            internal void Add(Point3d p, int id)
            {
                var k = (Key(p.X, cell), Key(p.Y, cell), Key(p.Z, cell));
                if (!map.TryGetValue(k, out List<int> l))
                    map[k] = l = new List<int>();
                l.Add(id);
            }

            internal IEnumerable<int> Near(Point3d p)
            {
                long x = Key(p.X, cell), y = Key(p.Y, cell), z = Key(p.Z, cell);
                for (long i = x - 1; i <= x + 1; i++)
                    for (long j = y - 1; j <= y + 1; j++)
                        for (long k = z - 1; k <= z + 1; k++)
                            if (map.TryGetValue((i, j, k), out List<int> l))
                                foreach (int id in l)
                                    yield return id;
            }
        }

        // Joins segments end to end into polylines; closed chains repeat their first point at the end.
        internal static List<List<Point3d>> Chain(List<Seg> segs, double tol)
        {
            double t = Math.Max(tol, 1e-9);
            List<Seg> uniq = new List<Seg>();
            PointGrid mids = new PointGrid(t * 2);
            foreach (Seg s in segs)
            {
                if (s.A.DistanceTo(s.B) <= t * 0.5)
                    continue;
                Point3d m = new Point3d((s.A.X + s.B.X) / 2, (s.A.Y + s.B.Y) / 2, (s.A.Z + s.B.Z) / 2);
                bool dup = false;
                foreach (int id in mids.Near(m))
                {
                    Seg o = uniq[id];
                    if ((o.A.DistanceTo(s.A) <= t && o.B.DistanceTo(s.B) <= t) || (o.A.DistanceTo(s.B) <= t && o.B.DistanceTo(s.A) <= t))
                    {
                        dup = true;
                        break;
                    }
                }
                if (dup)
                    continue;
                mids.Add(m, uniq.Count);
                uniq.Add(s);
            }
            PointGrid ends = new PointGrid(t * 2);
            for (int i = 0; i < uniq.Count; i++)
            {
                ends.Add(uniq[i].A, 2 * i);
                ends.Add(uniq[i].B, 2 * i + 1);
            }
            bool[] used = new bool[uniq.Count];
            List<List<Point3d>> result = new List<List<Point3d>>();
            for (int i = 0; i < uniq.Count; i++)
            {
                if (used[i])
                    continue;
                used[i] = true;
                LinkedList<Point3d> chain = new LinkedList<Point3d>();
                chain.AddLast(uniq[i].A);
                chain.AddLast(uniq[i].B);
                for (int side = 0; side < 2; side++)
                {
                    while (true)
                    {
                        Point3d end = side == 0 ? chain.Last.Value : chain.First.Value;
                        if (chain.Count > 2 && chain.First.Value.DistanceTo(chain.Last.Value) <= t)
                            break;
                        int found = -1;
                        foreach (int id in ends.Near(end))
                        {
                            int si = id / 2;
                            if (used[si])
                                continue;
                            Point3d q = id % 2 == 0 ? uniq[si].A : uniq[si].B;
                            if (q.DistanceTo(end) <= t)
                            {
                                found = id;
                                break;
                            }
                        }
                        if (found < 0)
                            break;
                        int s = found / 2;
                        used[s] = true;
                        Point3d other = found % 2 == 0 ? uniq[s].B : uniq[s].A;
                        if (side == 0)
                            chain.AddLast(other);
                        else
                            chain.AddFirst(other);
                    }
                }
                List<Point3d> pl = chain.ToList();
                if (pl.Count > 2 && pl[0].DistanceTo(pl[pl.Count - 1]) <= t)
                    pl[pl.Count - 1] = pl[0];
                result.Add(Simplify(pl, t));
            }
            return result;
        }

        // Removes points lying on the straight line between their neighbours.
        internal static List<Point3d> Simplify(List<Point3d> pl, double tol)
        {
            if (pl.Count < 3)
                return pl;
            bool closed = pl[0].DistanceTo(pl[pl.Count - 1]) <= tol && pl.Count > 3;
            List<Point3d> r = new List<Point3d> { pl[0] };
            for (int i = 1; i < pl.Count - 1; i++)
            {
                Point3d prev = r[r.Count - 1], next = pl[i + 1];
                Point3d q = ClosestOnSegment(pl[i], prev, next, out double t);
                if (q.DistanceTo(pl[i]) > tol * 0.1 || t <= 0 || t >= 1)
                    r.Add(pl[i]);
            }
            r.Add(pl[pl.Count - 1]);
            if (closed && r.Count > 4)
            {
                Point3d q = ClosestOnSegment(r[0], r[r.Count - 2], r[1], out double t);
                if (q.DistanceTo(r[0]) <= tol * 0.1 && t > 0 && t < 1)
                {
                    r.RemoveAt(0);
                    r[r.Count - 1] = r[0];
                }
            }
            return r;
        }

        // ---- 2D triangulation -------------------------------------------------------------

        private static double Orient(double[] a, double[] b, double[] c)
        {
            return (b[0] - a[0]) * (c[1] - a[1]) - (b[1] - a[1]) * (c[0] - a[0]);
        }

        private static bool SegmentsCross(double[] a, double[] b, double[] c, double[] d)
        {
            double d1 = Orient(c, d, a), d2 = Orient(c, d, b), d3 = Orient(a, b, c), d4 = Orient(a, b, d);
            return ((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0));
        }

        private static List<int> BridgeHoles(List<int> outer, List<List<int>> holes, List<double[]> xy)
        {
            List<int> poly = new List<int>(outer);
            List<List<int>> pending = holes.OrderByDescending(h => h.Max(i => xy[i][0])).ToList();
            while (pending.Count > 0)
            {
                List<int> hole = pending[0];
                pending.RemoveAt(0);
                int hk = 0;
                for (int k = 1; k < hole.Count; k++)
                {
                    if (xy[hole[k]][0] > xy[hole[hk]][0])
                        hk = k;
                }
                double[] hp = xy[hole[hk]];
                int best = -1;
                double bestD = double.MaxValue;
                for (int i = 0; i < poly.Count; i++)
                {
                    double[] pp = xy[poly[i]];
                    double dd = (pp[0] - hp[0]) * (pp[0] - hp[0]) + (pp[1] - hp[1]) * (pp[1] - hp[1]);
                    if (dd >= bestD)
                        continue;
                    bool blocked = false;
                    for (int j = 0; j < poly.Count && !blocked; j++)
                        blocked = SegmentsCross(hp, pp, xy[poly[j]], xy[poly[(j + 1) % poly.Count]]);
                    foreach (List<int> h in pending.Concat(new[] { hole }))
                    {
                        for (int j = 0; j < h.Count && !blocked; j++)
                            blocked = SegmentsCross(hp, pp, xy[h[j]], xy[h[(j + 1) % h.Count]]);
                    }
                    if (!blocked)
                    {
                        bestD = dd;
                        best = i;
                    }
                }
                if (best < 0)
                    best = 0;
                List<int> merged = new List<int>();
                merged.AddRange(poly.Take(best + 1));
                for (int k = 0; k <= hole.Count; k++)
                    merged.Add(hole[(hk + k) % hole.Count]);
                merged.Add(poly[best]);
                merged.AddRange(poly.Skip(best + 1));
                poly = merged;
            }
            return poly;
        }

        private static bool InTriangle(double[] p, double[] a, double[] b, double[] c)
        {
            return Orient(a, b, p) > 1e-14 && Orient(b, c, p) > 1e-14 && Orient(c, a, p) > 1e-14;
        }

        private static List<int[]> EarClip(List<int> poly, List<double[]> xy)
        {
            List<int[]> tris = new List<int[]>();
            List<int> v = new List<int>(poly);
            int guard = 0;
            while (v.Count > 3 && guard++ < 100000)
            {
                int n = v.Count;
                int ear = -1;
                double bestScore = double.MinValue;
                for (int i = 0; i < n; i++)
                {
                    int a = v[(i + n - 1) % n], b = v[i], c = v[(i + 1) % n];
                    double o = Orient(xy[a], xy[b], xy[c]);
                    if (o <= 1e-14)
                        continue;
                    bool ok = true;
                    for (int j = 0; j < n && ok; j++)
                    {
                        int q = v[j];
                        if (q == a || q == b || q == c)
                            continue;
                        double[] pq = xy[q];
                        if ((pq[0] == xy[a][0] && pq[1] == xy[a][1]) || (pq[0] == xy[b][0] && pq[1] == xy[b][1]) || (pq[0] == xy[c][0] && pq[1] == xy[c][1]))
                            continue;
                        if (InTriangle(pq, xy[a], xy[b], xy[c]))
                            ok = false;
                    }
                    if (!ok)
                        continue;
                    double score = o / (Dist2(xy[a], xy[b]) + Dist2(xy[b], xy[c]) + Dist2(xy[c], xy[a]));
                    if (score > bestScore)
                    {
                        bestScore = score;
                        ear = i;
                    }
                }
                if (ear < 0)
                {
                    double bestO = double.MinValue;
                    for (int i = 0; i < n; i++)
                    {
                        double o = Orient(xy[v[(i + n - 1) % n]], xy[v[i]], xy[v[(i + 1) % n]]);
                        if (o > bestO)
                        {
                            bestO = o;
                            ear = i;
                        }
                    }
                }
                int ea = v[(ear + n - 1) % n], eb = v[ear], ec = v[(ear + 1) % n];
                if (Orient(xy[ea], xy[eb], xy[ec]) > 1e-14)
                    tris.Add(new[] { ea, eb, ec });
                v.RemoveAt(ear);
            }
            if (v.Count == 3 && Orient(xy[v[0]], xy[v[1]], xy[v[2]]) > 1e-14)
                tris.Add(new[] { v[0], v[1], v[2] });
            return tris;
        }

        private static double Dist2(double[] a, double[] b)
        {
            return (a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]);
        }

        private static bool InCircle(double[] a, double[] b, double[] c, double[] d)
        {
            double adx = a[0] - d[0], ady = a[1] - d[1], bdx = b[0] - d[0], bdy = b[1] - d[1], cdx = c[0] - d[0], cdy = c[1] - d[1];
            double det = (adx * adx + ady * ady) * (bdx * cdy - cdx * bdy) - (bdx * bdx + bdy * bdy) * (adx * cdy - cdx * ady) + (cdx * cdx + cdy * cdy) * (adx * bdy - bdx * ady);
            return det > 1e-12 * (Dist2(a, b) + Dist2(b, c) + Dist2(c, a)) * (Dist2(a, b) + Dist2(b, c) + Dist2(c, a));
        }

        private static long EdgeKey(int a, int b)
        {
            return ((long)Math.Min(a, b) << 32) | (uint)Math.Max(a, b);
        }

        private static void InsertPoint(List<int[]> tris, int p, List<double[]> xy)
        {
            double[] q = xy[p];
            for (int t = 0; t < tris.Count; t++)
            {
                int[] tr = tris[t];
                double o0 = Orient(xy[tr[0]], xy[tr[1]], q), o1 = Orient(xy[tr[1]], xy[tr[2]], q), o2 = Orient(xy[tr[2]], xy[tr[0]], q);
                double scale = 1e-10 * (Dist2(xy[tr[0]], xy[tr[1]]) + Dist2(xy[tr[1]], xy[tr[2]]));
                if (o0 < -scale || o1 < -scale || o2 < -scale)
                    continue;
                int onEdge = Math.Abs(o0) <= scale ? 0 : Math.Abs(o1) <= scale ? 1 : Math.Abs(o2) <= scale ? 2 : -1;
                if (onEdge < 0)
                {
                    tris[t] = new[] { tr[0], tr[1], p };
                    tris.Add(new[] { tr[1], tr[2], p });
                    tris.Add(new[] { tr[2], tr[0], p });
                    return;
                }
                int ea = tr[onEdge], eb = tr[(onEdge + 1) % 3], ec = tr[(onEdge + 2) % 3];
                tris[t] = new[] { ea, p, ec };
                tris.Add(new[] { p, eb, ec });
                for (int u = 0; u < tris.Count; u++)
                {
                    int[] o = tris[u];
                    for (int k = 0; k < 3; k++)
                    {
                        if (o[k] == eb && o[(k + 1) % 3] == ea)
                        {
                            int od = o[(k + 2) % 3];
                            tris[u] = new[] { eb, p, od };
                            tris.Add(new[] { p, ea, od });
                            return;
                        }
                    }
                }
                return;
            }
        }

        private static void LawsonFlips(List<int[]> tris, List<double[]> xy, HashSet<long> fixedEdges)
        {
            for (int pass = 0; pass < 200; pass++)
            {
                Dictionary<long, List<int>> edgeTris = new Dictionary<long, List<int>>();
                for (int t = 0; t < tris.Count; t++)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        long key = EdgeKey(tris[t][k], tris[t][(k + 1) % 3]);
                        if (!edgeTris.TryGetValue(key, out List<int> l))
                            edgeTris[key] = l = new List<int>();
                        l.Add(t);
                    }
                }
                bool flipped = false;
                HashSet<int> touched = new HashSet<int>();
                foreach (var kv in edgeTris)
                {
                    if (kv.Value.Count != 2 || fixedEdges.Contains(kv.Key))
                        continue;
                    int t1 = kv.Value[0], t2 = kv.Value[1];
                    if (touched.Contains(t1) || touched.Contains(t2))
                        continue;
                    int[] A = tris[t1], B = tris[t2];
                    int k1 = -1;
                    for (int k = 0; k < 3; k++)
                    {
                        if (EdgeKey(A[k], A[(k + 1) % 3]) == kv.Key)
                            k1 = k;
                    }
                    int a = A[k1], b = A[(k1 + 1) % 3], c = A[(k1 + 2) % 3];
                    int d = B.First(x => x != a && x != b);
                    if (!InCircle(xy[a], xy[b], xy[c], xy[d]))
                        continue;
                    if (Orient(xy[d], xy[b], xy[c]) <= 1e-14 || Orient(xy[d], xy[c], xy[a]) <= 1e-14)
                        continue;
                    tris[t1] = new[] { d, b, c };
                    tris[t2] = new[] { d, c, a };
                    touched.Add(t1);
                    touched.Add(t2);
                    flipped = true;
                }
                if (!flipped)
                    break;
            }
        }

        // Triangulates a planar region bounded by loops (first the outer by area), adding free points inside.
        internal static Mesh TriangulateRegion(List<List<Point3d>> loops, List<Point3d> free, Plane plane)
        {
            List<Point3d> pts3 = new List<Point3d>();
            List<double[]> xy = new List<double[]>();
            List<List<int>> idx = new List<List<int>>();
            foreach (List<Point3d> loop in loops)
            {
                List<int> li = new List<int>();
                foreach (Point3d p in loop)
                {
                    if (li.Count > 0 && pts3[li[li.Count - 1]].DistanceTo(p) < 1e-12)
                        continue;
                    ToPlane(plane, p, out double x, out double y);
                    li.Add(pts3.Count);
                    pts3.Add(p);
                    xy.Add(new[] { x, y });
                }
                if (li.Count > 1 && pts3[li[0]].DistanceTo(pts3[li[li.Count - 1]]) < 1e-12)
                    li.RemoveAt(li.Count - 1);
                if (li.Count >= 3)
                    idx.Add(li);
            }
            if (idx.Count == 0)
                return null;
            Func<List<int>, double> area = l =>
            {
                double s = 0;
                for (int i = 0; i < l.Count; i++)
                    s += xy[l[i]][0] * xy[l[(i + 1) % l.Count]][1] - xy[l[(i + 1) % l.Count]][0] * xy[l[i]][1];
                return s / 2;
            };
            int oi = 0;
            for (int i = 1; i < idx.Count; i++)
            {
                if (Math.Abs(area(idx[i])) > Math.Abs(area(idx[oi])))
                    oi = i;
            }
            List<int> outer = idx[oi];
            if (area(outer) < 0)
                outer.Reverse();
            List<List<int>> holes = new List<List<int>>();
            for (int i = 0; i < idx.Count; i++)
            {
                if (i == oi)
                    continue;
                if (area(idx[i]) > 0)
                    idx[i].Reverse();
                holes.Add(idx[i]);
            }
            HashSet<long> fixedEdges = new HashSet<long>();
            foreach (List<int> l in idx)
            {
                for (int i = 0; i < l.Count; i++)
                    fixedEdges.Add(EdgeKey(l[i], l[(i + 1) % l.Count]));
            }
            List<int> poly = BridgeHoles(outer, holes, xy);
            List<int[]> tris = EarClip(poly, xy);
            if (free != null)
            {
                List<double[]> outerXY = outer.Select(i => xy[i]).ToList();
                foreach (Point3d p in free)
                {
                    ToPlane(plane, p, out double x, out double y);
                    if (!PointInPolygon2d(x, y, outerXY))
                        continue;
                    if (holes.Any(h => PointInPolygon2d(x, y, h.Select(i => xy[i]).ToList())))
                        continue;
                    if (xy.Any(q => Math.Abs(q[0] - x) < 1e-12 && Math.Abs(q[1] - y) < 1e-12))
                        continue;
                    pts3.Add(p);
                    xy.Add(new[] { x, y });
                    InsertPoint(tris, pts3.Count - 1, xy);
                }
            }
            LawsonFlips(tris, xy, fixedEdges);
            Mesh m = new Mesh();
            m.V.AddRange(pts3);
            foreach (int[] t in tris)
                m.F.Add(new MeshFace(t[0], t[1], t[2]));
            m.Compact();
            m.Normals.ComputeNormals();
            return m;
        }

        // Delaunay triangulation of points in a plane: the convex hull is the boundary.
        internal static Mesh Delaunay(List<Point3d> points, Plane plane)
        {
            List<(double x, double y, Point3d p)> list = points.Select(p =>
            {
                ToPlane(plane, p, out double x, out double y);
                return (x, y, p);
            }).OrderBy(q => q.x).ThenBy(q => q.y).ToList();
            List<(double x, double y, Point3d p)> hull = new List<(double, double, Point3d)>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                IEnumerable<(double x, double y, Point3d p)> seq = pass == 0 ? list : Enumerable.Reverse(list);
                foreach (var q in seq)
                {
                    while (hull.Count >= start + 2)
                    {
                        var a = hull[hull.Count - 2];
                        var b = hull[hull.Count - 1];
                        if ((b.x - a.x) * (q.y - a.y) - (b.y - a.y) * (q.x - a.x) <= 1e-14)
                            hull.RemoveAt(hull.Count - 1);
                        else
                            break;
                    }
                    hull.Add(q);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            if (hull.Count < 3)
                return null;
            HashSet<Point3d> onHull = new HashSet<Point3d>(hull.Select(h => h.p));
            return TriangulateRegion(new List<List<Point3d>> { hull.Select(h => h.p).ToList() }, points.Where(p => !onHull.Contains(p)).ToList(), plane);
        }

        // Samples a curve into points: polyline vertices exactly, otherwise the curve's own fine
        // sampling thinned to about the given count (ends and kinks always kept).
        internal static List<Point3d> Sample(Curve curve, int smoothCount = 48)
        {
            List<Point3d> pts = new List<Point3d>();
            if (curve == null)
                return pts;
            if (curve.TryGetPolyline(out Polyline pl))
            {
                foreach (Point3d p in pl)
                    pts.Add(p);
                return pts;
            }
            List<double> ps = curve.SampleParameters();
            if (ps.Count > smoothCount + 1)
            {
                HashSet<double> keep = new HashSet<double>(curve.KinkParameters());
                int step = (int)Math.Ceiling((double)ps.Count / smoothCount);
                ps = ps.Where((t, i) => i % step == 0 || i == ps.Count - 1 || keep.Contains(t)).ToList();
            }
            else if (ps.Count < smoothCount / 4 && !curve.IsLinear(1e-9))
            {
                List<double> dense = new List<double>();
                int k = (int)Math.Ceiling((double)smoothCount / Math.Max(1, ps.Count - 1));
                for (int i = 0; i + 1 < ps.Count; i++)
                    for (int j = 0; j < k; j++)
                        dense.Add(ps[i] + (ps[i + 1] - ps[i]) * j / k);
                dense.Add(ps[ps.Count - 1]);
                ps = dense;
            }
            foreach (double t in ps)
                pts.Add(curve.PointAt(t));
            return pts;
        }

        internal static Curve CurveFromPoints(List<Point3d> pts)
        {
            if (pts.Count < 2)
                return null;
            if (pts.Count == 2)
                return new LineCurve(pts[0], pts[1]);
            return new PolylineCurve(pts);
        }
    }
}
