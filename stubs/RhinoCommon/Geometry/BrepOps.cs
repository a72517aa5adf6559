// Stand-in for the CAD program's SDK: brep queries and operations on the faceted form (closest point, containment, split, boolean, mass properties, unroll).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial class Brep
    {
        internal bool ClosestFacePoint(Point3d p, out Point3d cp, out int faceIndex)
        {
            cp = Point3d.Unset;
            faceIndex = -1;
            double best = double.MaxValue;
            foreach (BrepFace f in F.OrderBy(x => BoxDistance(x.Bounds(), p)))
            {
                if (BoxDistance(f.Bounds(), p) > best)
                    break;
                foreach (Point3d[] t in f.Triangles(null))
                {
                    Point3d q = FacetMath.ClosestOnTriangle(p, t[0], t[1], t[2]);
                    double d = q.DistanceTo(p);
                    if (d < best)
                    {
                        best = d;
                        cp = q;
                        faceIndex = f.FaceIndex;
                    }
                }
            }
            if (faceIndex < 0)
                return false;
            BrepFace face = F[faceIndex];
            if (face.Untrimmed && !(face.Srf is PlaneSurface))
            {
                face.Srf.ClosestPoint(p, out double u, out double v);
                Point3d q = face.Srf.PointAt(u, v);
                if (q.DistanceTo(p) < best)
                    cp = q;
            }
            return true;
        }

        private static double BoxDistance(BoundingBox b, Point3d p)
        {
            if (!b.IsValid)
                return double.MaxValue;
            double dx = Math.Max(0, Math.Max(b.Min.X - p.X, p.X - b.Max.X));
            double dy = Math.Max(0, Math.Max(b.Min.Y - p.Y, p.Y - b.Max.Y));
            double dz = Math.Max(0, Math.Max(b.Min.Z - p.Z, p.Z - b.Max.Z));
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Like the overload below, the point is found on the facets of the faceted form rather
        /// than on the exact surface, so for a trimmed curved face it can lie slightly off the
        /// surface, unlike Rhino.
        /// </summary>
        public Point3d ClosestPoint(Point3d testPoint)
        {
            return ClosestFacePoint(testPoint, out Point3d cp, out int _) ? cp : Point3d.Unset;
        }

        /// <summary>
        /// The point is searched on the facets and moved onto the surface only for an untrimmed
        /// face that is not a PlaneSurface; on success the component index is always a face, unlike
        /// Rhino, which finds the point on the true geometry and can report an edge or a vertex.
        /// </summary>
        public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
        {
            closestPoint = Point3d.Unset;
            ci = ComponentIndex.Unset;
            s = t = 0;
            normal = Vector3d.Unset;
            if (!ClosestFacePoint(testPoint, out Point3d cp, out int fi))
                return false;
            if (maximumDistance > 0 && cp.DistanceTo(testPoint) > maximumDistance)
                return false;
            BrepFace face = F[fi];
            if (face.Srf is PlaneSurface ps)
                FacetMath.ToPlane(ps.Frame, cp, out s, out t);
            else
                face.Srf.ClosestPoint(cp, out s, out t);
            closestPoint = cp;
            ci = new ComponentIndex(ComponentIndexType.BrepFace, fi);
            normal = face.NormalAt(s, t);
            return true;
        }

        public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn)
        {
            if (!IsSolid)
                return false;
            if (ClosestFacePoint(point, out Point3d cp, out int _) && cp.DistanceTo(point) <= tolerance)
                return !strictlyIn;
            return Math.Abs(FacetMath.Winding(Triangles(), point)) > 0.5;
        }

        internal sealed class Piece
        {
            internal List<Point3d> Poly;
            internal Vector3d Normal;
            internal int Face;
            internal bool Cut;
        }

        // Cuts each facet of the brep by the planes of the cutter triangles that cross it; the pieces
        // then lie wholly on one side of the cutter.
        internal List<Piece> CutPieces(List<Point3d[]> cutter, double tol)
        {
            List<BoundingBox> cb = cutter.Select(c => FacetMath.Bounds(c)).ToList();
            List<Piece> pieces = new List<Piece>();
            foreach (BrepFace f in F)
            {
                foreach (Point3d[] tri in f.Triangles(null))
                {
                    Vector3d n = FacetMath.Unit(FacetMath.Cross(tri[1] - tri[0], tri[2] - tri[0]));
                    if (n.Length < 0.5)
                        continue;
                    BoundingBox tb = FacetMath.Bounds(tri);
                    tb.Inflate(tol);
                    List<Point3d[]> cuts = new List<Point3d[]>();
                    for (int i = 0; i < cutter.Count; i++)
                    {
                        if (!Overlap(tb, cb[i]))
                            continue;
                        if (FacetMath.TriangleTriangle(tri, cutter[i], tol, out FacetMath.Seg _))
                            cuts.Add(cutter[i]);
                    }
                    List<List<Point3d>> polys = new List<List<Point3d>> { tri.ToList() };
                    foreach (Point3d[] c in cuts)
                    {
                        Vector3d cn = FacetMath.Unit(FacetMath.Cross(c[1] - c[0], c[2] - c[0]));
                        List<List<Point3d>> next = new List<List<Point3d>>();
                        foreach (List<Point3d> poly in polys)
                        {
                            bool hit = false;
                            for (int k = 1; k + 1 < poly.Count && !hit; k++)
                                hit = FacetMath.TriangleTriangle(new[] { poly[0], poly[k], poly[k + 1] }, c, tol, out FacetMath.Seg _);
                            if (!hit)
                            {
                                next.Add(poly);
                                continue;
                            }
                            FacetMath.SplitPolygon(poly, c[0], cn, tol * 0.01, out List<Point3d> front, out List<Point3d> back);
                            if (front != null)
                                next.Add(front);
                            if (back != null)
                                next.Add(back);
                        }
                        polys = next;
                    }
                    foreach (List<Point3d> poly in polys)
                        pieces.Add(new Piece { Poly = poly, Normal = n, Face = f.FaceIndex, Cut = cuts.Count > 0 });
                }
            }
            return pieces;
        }

        internal static bool Overlap(BoundingBox a, BoundingBox b)
        {
            return a.Min.X <= b.Max.X && b.Min.X <= a.Max.X && a.Min.Y <= b.Max.Y && b.Min.Y <= a.Max.Y && a.Min.Z <= b.Max.Z && b.Min.Z <= a.Max.Z;
        }

        // Builds a brep from planar polygons; polygons of one group (coplanar, same normal) merge into faces with holes.
        internal static Brep FromPolygons(List<List<Point3d>> polys, List<int> groups, List<Vector3d> normals, double tol)
        {
            List<Point3d> verts = new List<Point3d>();
            Dictionary<(long, long, long), List<int>> grid = new Dictionary<(long, long, long), List<int>>();
            double cell = Math.Max(tol, 1e-9) * 4;
            Func<Point3d, int> weld = p =>
            {
                long x = (long)Math.Floor(p.X / cell), y = (long)Math.Floor(p.Y / cell), z = (long)Math.Floor(p.Z / cell);
                for (long i = x - 1; i <= x + 1; i++)
                    for (long j = y - 1; j <= y + 1; j++)
                        for (long k = z - 1; k <= z + 1; k++)
                            if (grid.TryGetValue((i, j, k), out List<int> l))
                                foreach (int id in l)
                                    if (verts[id].DistanceTo(p) <= tol)
                                        return id;
                verts.Add(p);
                if (!grid.TryGetValue((x, y, z), out List<int> cl))
                    grid[(x, y, z)] = cl = new List<int>();
                cl.Add(verts.Count - 1);
                return verts.Count - 1;
            };
            List<List<int>> ip = new List<List<int>>();
            foreach (List<Point3d> poly in polys)
            {
                List<int> l = new List<int>();
                foreach (Point3d p in poly)
                {
                    int id = weld(p);
                    if (l.Count == 0 || l[l.Count - 1] != id)
                        l.Add(id);
                }
                if (l.Count > 1 && l[0] == l[l.Count - 1])
                    l.RemoveAt(l.Count - 1);
                ip.Add(l);
            }
            int[] byX = Enumerable.Range(0, verts.Count).OrderBy(i => verts[i].X).ToArray();
            double[] xs = byX.Select(i => verts[i].X).ToArray();
            for (int pi = 0; pi < ip.Count; pi++)
            {
                List<int> l = ip[pi];
                if (l.Count < 3)
                    continue;
                List<int> r = new List<int>();
                for (int k = 0; k < l.Count; k++)
                {
                    int a = l[k], b = l[(k + 1) % l.Count];
                    r.Add(a);
                    Point3d pa = verts[a], pb = verts[b];
                    double lo = Math.Min(pa.X, pb.X) - tol, hi = Math.Max(pa.X, pb.X) + tol;
                    int s = Array.BinarySearch(xs, lo);
                    if (s < 0)
                        s = ~s;
                    List<(double t, int id)> on = new List<(double, int)>();
                    for (int q = s; q < xs.Length && xs[q] <= hi; q++)
                    {
                        int id = byX[q];
                        if (id == a || id == b)
                            continue;
                        Point3d c = FacetMath.ClosestOnSegment(verts[id], pa, pb, out double t);
                        if (t > 0 && t < 1 && c.DistanceTo(verts[id]) <= tol)
                            on.Add((t, id));
                    }
                    r.AddRange(on.OrderBy(o => o.t).Select(o => o.id));
                }
                ip[pi] = r;
            }
            Dictionary<int, List<(int a, int b)>> boundary = new Dictionary<int, List<(int, int)>>();
            foreach (int g in groups.Distinct())
            {
                Dictionary<(int, int), int> count = new Dictionary<(int, int), int>();
                for (int pi = 0; pi < ip.Count; pi++)
                {
                    if (groups[pi] != g || ip[pi].Count < 3)
                        continue;
                    List<int> l = ip[pi];
                    for (int k = 0; k < l.Count; k++)
                    {
                        (int, int) e = (l[k], l[(k + 1) % l.Count]);
                        (int, int) rev = (e.Item2, e.Item1);
                        if (count.TryGetValue(rev, out int c) && c > 0)
                            count[rev] = c - 1;
                        else
                            count[e] = count.TryGetValue(e, out int c2) ? c2 + 1 : 1;
                    }
                }
                boundary[g] = count.Where(kv => kv.Value > 0).SelectMany(kv => Enumerable.Repeat(kv.Key, kv.Value)).ToList();
            }
            Dictionary<int, HashSet<int>> valence = new Dictionary<int, HashSet<int>>();
            foreach (var kv in boundary)
            {
                foreach ((int a, int b) in kv.Value)
                {
                    if (!valence.TryGetValue(a, out HashSet<int> sa))
                        valence[a] = sa = new HashSet<int>();
                    if (!valence.TryGetValue(b, out HashSet<int> sb))
                        valence[b] = sb = new HashSet<int>();
                    sa.Add(b);
                    sb.Add(a);
                }
            }
            Brep brep = new Brep();
            foreach (var kv in boundary)
            {
                int g = kv.Key;
                Vector3d normal = normals[groups.IndexOf(g)];
                Dictionary<int, List<int>> next = new Dictionary<int, List<int>>();
                foreach ((int a, int b) in kv.Value)
                {
                    if (!next.TryGetValue(a, out List<int> l))
                        next[a] = l = new List<int>();
                    l.Add(b);
                }
                List<List<int>> loops = new List<List<int>>();
                while (next.Count > 0)
                {
                    int start = next.Keys.First();
                    List<int> loop = new List<int> { start };
                    int cur = start;
                    while (true)
                    {
                        if (!next.TryGetValue(cur, out List<int> outs) || outs.Count == 0)
                            break;
                        int nx = outs[0];
                        outs.RemoveAt(0);
                        if (outs.Count == 0)
                            next.Remove(cur);
                        if (nx == start)
                            break;
                        loop.Add(nx);
                        cur = nx;
                    }
                    if (loop.Count >= 3)
                        loops.Add(loop);
                }
                List<List<Point3d>> pts = new List<List<Point3d>>();
                foreach (List<int> loop in loops)
                {
                    List<int> s = new List<int>(loop);
                    bool changed = true;
                    while (changed && s.Count > 3)
                    {
                        changed = false;
                        for (int k = 0; k < s.Count && s.Count > 3; k++)
                        {
                            int a = s[(k + s.Count - 1) % s.Count], v = s[k], b = s[(k + 1) % s.Count];
                            if (valence.TryGetValue(v, out HashSet<int> nb) && nb.Count == 2)
                            {
                                Point3d c = FacetMath.ClosestOnSegment(verts[v], verts[a], verts[b], out double t);
                                if (c.DistanceTo(verts[v]) <= tol && t > 0 && t < 1)
                                {
                                    s.RemoveAt(k);
                                    changed = true;
                                    k--;
                                }
                            }
                        }
                    }
                    pts.Add(s.Select(i => verts[i]).ToList());
                }
                if (pts.Count == 0)
                    continue;
                Plane plane = new Plane(FacetMath.Average(pts.SelectMany(p => p)), normal);
                List<(List<Point3d> loop, double area)> outers = new List<(List<Point3d>, double)>();
                List<List<Point3d>> holes = new List<List<Point3d>>();
                foreach (List<Point3d> l in pts)
                {
                    double a = FacetMath.SignedArea2d(l, plane);
                    if (a > tol * tol)
                        outers.Add((l, a));
                    else if (a < -tol * tol)
                        holes.Add(l);
                }
                List<List<List<Point3d>>> faces = outers.OrderBy(o => o.area).Select(o => new List<List<Point3d>> { o.loop }).ToList();
                foreach (List<Point3d> h in holes)
                {
                    foreach (List<List<Point3d>> f in faces)
                    {
                        if (FacetMath.PointInLoop(FacetMath.Average(h), f[0], plane) || FacetMath.PointInLoop(h[0], f[0], plane))
                        {
                            f.Add(h);
                            break;
                        }
                    }
                }
                foreach (List<List<Point3d>> f in faces)
                {
                    List<List<Curve>> cl = f.Select(l => Enumerable.Range(0, l.Count).Select(i => (Curve)new LineCurve(l[i], l[(i + 1) % l.Count])).ToList()).ToList();
                    brep.AddPlanarFace(plane, cl);
                }
            }
            brep.JoinEdges(tol);
            return brep;
        }

        private static void AddPieces(Brep source, IEnumerable<Piece> pieces, bool flip, int groupOffset, List<List<Point3d>> polys, List<int> groups, List<Vector3d> normals, ref int unique)
        {
            foreach (Piece p in pieces)
            {
                BrepFace f = source.F[p.Face];
                bool planar = f.IsPlanarFace(out Plane _) || f.Srf.IsPlanar(1e-9);
                List<Point3d> poly = new List<Point3d>(p.Poly);
                Vector3d n = p.Normal;
                if (flip)
                {
                    poly.Reverse();
                    n = -n;
                }
                polys.Add(poly);
                normals.Add(n);
                groups.Add(planar ? groupOffset + p.Face : -(++unique));
            }
        }

        private static List<Brep> Components(Brep b, double tol)
        {
            List<Brep> r = new List<Brep>();
            foreach (List<int> comp in b.FaceComponents())
            {
                Brep part = b.SubBrep(comp);
                part.JoinEdges(tol);
                part.UnifyOrientation();
                part.OrientOutward();
                r.Add(part);
            }
            return r;
        }

        public static Brep[] CreateBooleanDifference(Brep firstBrep, Brep secondBrep, double tolerance)
        {
            if (firstBrep == null || secondBrep == null)
                return null;
            double tol = Math.Max(tolerance, 1e-9);
            List<Point3d[]> ta = firstBrep.Triangles(), tb = secondBrep.Triangles();
            List<Piece> pa = firstBrep.CutPieces(tb, tol), pb = secondBrep.CutPieces(ta, tol);
            bool cutA = pa.Any(p => p.Cut), cutB = pb.Any(p => p.Cut);
            Func<Piece, List<Point3d[]>, bool> inside = (p, tris) => Math.Abs(FacetMath.Winding(tris, FacetMath.Average(p.Poly))) > 0.5;
            if (!cutA && !cutB)
            {
                bool aInB = pa.Count > 0 && inside(pa[0], tb);
                bool bInA = pb.Count > 0 && inside(pb[0], ta);
                if (aInB)
                    return new Brep[0];
                if (!bInA)
                    return new[] { firstBrep.DuplicateBrep() };
                Brep hollow = firstBrep.DuplicateBrep();
                Brep inner = secondBrep.DuplicateBrep();
                inner.Flip();
                hollow.AppendBrep(inner);
                return new[] { hollow };
            }
            List<List<Point3d>> polys = new List<List<Point3d>>();
            List<int> groups = new List<int>();
            List<Vector3d> normals = new List<Vector3d>();
            int unique = 0;
            AddPieces(firstBrep, pa.Where(p => !inside(p, tb)), false, 0, polys, groups, normals, ref unique);
            AddPieces(secondBrep, pb.Where(p => inside(p, ta)), true, firstBrep.F.Count, polys, groups, normals, ref unique);
            if (polys.Count == 0)
                return new Brep[0];
            return Components(FromPolygons(polys, groups, normals, tol), tol).ToArray();
        }

        // Splits the brep where the cutter passes through it; each side's connected pieces become a brep.
        public Brep[] Split(Brep cutter, double intersectionTolerance)
        {
            if (cutter == null)
                return new Brep[0];
            double tol = Math.Max(intersectionTolerance, 1e-9);
            List<Point3d[]> tc = cutter.Triangles();
            List<Piece> pieces = CutPieces(tc, tol);
            if (!pieces.Any(p => p.Cut))
                return new Brep[0];
            bool closed = cutter.IsSolid;
            Func<Piece, bool> side = p =>
            {
                Point3d c = FacetMath.Average(p.Poly);
                if (closed)
                    return Math.Abs(FacetMath.Winding(tc, c)) > 0.5;
                Point3d cq = Point3d.Unset;
                double bd = double.MaxValue;
                Vector3d tn = Vector3d.Zero;
                foreach (Point3d[] t in tc)
                {
                    Point3d q = FacetMath.ClosestOnTriangle(c, t[0], t[1], t[2]);
                    if (q.DistanceTo(c) < bd)
                    {
                        bd = q.DistanceTo(c);
                        cq = q;
                        tn = FacetMath.Cross(t[1] - t[0], t[2] - t[0]);
                    }
                }
                return FacetMath.Dot(c - cq, tn) >= 0;
            };
            List<Brep> result = new List<Brep>();
            foreach (bool s in new[] { true, false })
            {
                List<List<Point3d>> polys = new List<List<Point3d>>();
                List<int> groups = new List<int>();
                List<Vector3d> normals = new List<Vector3d>();
                int unique = 0;
                AddPieces(this, pieces.Where(p => side(p) == s), false, 0, polys, groups, normals, ref unique);
                if (polys.Count > 0)
                    result.AddRange(Components(FromPolygons(polys, groups, normals, tol), tol));
            }
            return result.ToArray();
        }
    }

    public class AreaMassProperties
    {
        private AreaMassProperties(double area, Point3d centroid)
        {
            Area = area;
            Centroid = centroid;
        }

        public double Area { get; }
        public Point3d Centroid { get; }

        internal static AreaMassProperties FromTriangles(IEnumerable<Point3d[]> tris)
        {
            double area = 0, x = 0, y = 0, z = 0;
            foreach (Point3d[] t in tris)
            {
                double a = FacetMath.Cross(t[1] - t[0], t[2] - t[0]).Length / 2;
                area += a;
                x += a * (t[0].X + t[1].X + t[2].X) / 3;
                y += a * (t[0].Y + t[1].Y + t[2].Y) / 3;
                z += a * (t[0].Z + t[1].Z + t[2].Z) / 3;
            }
            return area > 0 ? new AreaMassProperties(area, new Point3d(x / area, y / area, z / area)) : null;
        }

        /// <summary>
        /// Area and centroid are summed over facets meshed with GridMinCount 32, so curved faces
        /// give only an approximate value, unlike Rhino, which computes them from the surfaces
        /// themselves.
        /// </summary>
        public static AreaMassProperties Compute(Brep brep)
        {
            return brep == null ? null : FromTriangles(brep.Triangles(new MeshingParameters { GridMinCount = 32 }));
        }

        /// <summary>
        /// As for the whole brep, a curved face gives a facet-based approximation here, not the
        /// surface value Rhino computes.
        /// </summary>
        public static AreaMassProperties Compute(BrepFace face)
        {
            return face == null ? null : FromTriangles(face.Triangles(new MeshingParameters { GridMinCount = 32 }));
        }

        // Region enclosed by a closed planar curve (polygon on a fine sampling).
        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed)
                return null;
            List<Point3d> pts = FacetMath.Sample(closedPlanarCurve, 256);
            if (pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) < 1e-12)
                pts.RemoveAt(pts.Count - 1);
            Plane plane = FacetMath.FitPlane(pts);
            if (!plane.IsValid)
                return null;
            double a = 0, cx = 0, cy = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                FacetMath.ToPlane(plane, pts[i], out double x0, out double y0);
                FacetMath.ToPlane(plane, pts[(i + 1) % pts.Count], out double x1, out double y1);
                double c = x0 * y1 - x1 * y0;
                a += c;
                cx += (x0 + x1) * c;
                cy += (y0 + y1) * c;
            }
            a /= 2;
            if (Math.Abs(a) < 1e-300)
                return null;
            cx /= 6 * a;
            cy /= 6 * a;
            return new AreaMassProperties(Math.Abs(a), plane.Origin + FacetMath.Unit(plane.XAxis) * cx + FacetMath.Unit(plane.YAxis) * cy);
        }
    }

    public class VolumeMassProperties
    {
        private VolumeMassProperties(double volume, Point3d centroid)
        {
            Volume = volume;
            Centroid = centroid;
        }

        public double Volume { get; }
        public Point3d Centroid { get; }

        public static VolumeMassProperties Compute(Brep brep)
        {
            if (brep == null || !brep.IsSolid)
                return null;
            double v = brep.SignedVolume(out Point3d c);
            return v == 0 ? null : new VolumeMassProperties(Math.Abs(v), c);
        }
    }

    // Flattens a brep face by face: the facets are laid in the world XY plane across shared edges,
    // and the following geometry moves with the facet it lies on.
    public class Unroller
    {
        private readonly Brep brep;
        private readonly List<Point3d> points = new List<Point3d>();
        private readonly List<Curve> curves = new List<Curve>();

        public Unroller(Brep brep)
        {
            this.brep = brep;
        }

        public bool ExplodeOutput { get; set; }
        public double AbsoluteTolerance { get; set; } = 0.001;
        public void AddFollowingGeometry(Point3d point)
        {
            points.Add(point);
        }

        public void AddFollowingGeometry(Curve curve)
        {
            if (curve != null)
                curves.Add(curve);
        }

        private sealed class Tri
        {
            internal int Face;
            internal int[] V;
            internal Point3d[] P3;
            internal Point3d[] P2;
        }

        public Brep[] PerformUnroll(out Curve[] unrolledCurves, out Point3d[] unrolledPoints, out TextDot[] unrolledDots)
        {
            unrolledCurves = new Curve[0];
            unrolledPoints = new Point3d[0];
            unrolledDots = new TextDot[0];
            if (brep == null || brep.F.Count == 0)
                return null;
            double tol = Math.Max(AbsoluteTolerance, 1e-9);
            List<Point3d> verts = new List<Point3d>();
            Func<Point3d, int> vid = p =>
            {
                for (int i = 0; i < verts.Count; i++)
                {
                    if (verts[i].DistanceTo(p) <= tol)
                        return i;
                }
                verts.Add(p);
                return verts.Count - 1;
            };
            List<Tri> tris = new List<Tri>();
            foreach (BrepFace f in brep.F)
            {
                foreach (Point3d[] t in f.Triangles(null))
                    tris.Add(new Tri { Face = f.FaceIndex, V = t.Select(vid).ToArray(), P3 = t });
            }
            Dictionary<(int, int), List<int>> edgeTris = new Dictionary<(int, int), List<int>>();
            for (int i = 0; i < tris.Count; i++)
            {
                for (int k = 0; k < 3; k++)
                {
                    int a = tris[i].V[k], b = tris[i].V[(k + 1) % 3];
                    (int, int) key = (Math.Min(a, b), Math.Max(a, b));
                    if (!edgeTris.TryGetValue(key, out List<int> l))
                        edgeTris[key] = l = new List<int>();
                    l.Add(i);
                }
            }
            HashSet<int> entered = new HashSet<int>();
            for (int s = 0; s < tris.Count; s++)
            {
                if (tris[s].P2 != null)
                    continue;
                Tri t0 = tris[s];
                entered.Add(t0.Face);
                Point3d a = t0.P3[0], b = t0.P3[1], c = t0.P3[2];
                Point3d A = new Point3d(a.X, a.Y, 0);
                Vector3d ab = b - a;
                Vector3d dir = FacetMath.Unit(new Vector3d(ab.X, ab.Y, 0));
                if (dir.Length < 0.5)
                    dir = new Vector3d(1, 0, 0);
                Point3d B = A + dir * ab.Length;
                t0.P2 = new[] { A, B, Place(A, B, a, b, c, Point3d.Unset) };
                if (FacetMath.Cross(t0.P2[1] - t0.P2[0], t0.P2[2] - t0.P2[0]).Z < 0)
                    t0.P2[2] = Mirror(t0.P2[2], A, B);
                List<int> queue = new List<int> { s };
                while (queue.Count > 0)
                {
                    int cur = queue[0];
                    queue.RemoveAt(0);
                    Tri ct = tris[cur];
                    for (int k = 0; k < 3; k++)
                    {
                        int va = ct.V[k], vb = ct.V[(k + 1) % 3];
                        foreach (int nb in edgeTris[(Math.Min(va, vb), Math.Max(va, vb))])
                        {
                            Tri nt = tris[nb];
                            if (nt.P2 != null)
                                continue;
                            if (edgeTris[(Math.Min(va, vb), Math.Max(va, vb))].Count != 2)
                                continue;
                            if (nt.Face != ct.Face && (ExplodeOutput || entered.Contains(nt.Face)))
                                continue;
                            {
                                entered.Add(nt.Face);
                                int ia = Array.IndexOf(nt.V, va), ib = Array.IndexOf(nt.V, vb), ic = 3 - ia - ib;
                                Point3d PA = ct.P2[k], PB = ct.P2[(k + 1) % 3];
                                nt.P2 = new Point3d[3];
                                nt.P2[ia] = PA;
                                nt.P2[ib] = PB;
                                nt.P2[ic] = Place(PA, PB, nt.P3[ia], nt.P3[ib], nt.P3[ic], ct.P2[(k + 2) % 3]);
                                if (nt.Face == ct.Face)
                                    queue.Insert(0, nb);
                                else
                                    queue.Add(nb);
                            }
                        }
                    }
                }
            }
            if (ExplodeOutput)
                Separate(tris, tol);
            List<List<Point3d>> polys = tris.Select(t => t.P2.ToList()).ToList();
            List<int> groups = tris.Select(t => t.Face).ToList();
            List<Vector3d> normals = tris.Select(t => new Vector3d(0, 0, 1)).ToList();
            Brep flat = Brep.FromPolygons(polys, groups, normals, tol);
            Brep[] result = flat.FaceComponents().Select(c => flat.SubBrep(c)).ToArray();
            unrolledPoints = points.Select(p => MapPoint(tris, p)).Where(p => p.IsValid).ToArray();
            List<Curve> outCurves = new List<Curve>();
            foreach (Curve c in curves)
            {
                List<Point3d> mapped = FacetMath.Sample(c, 64).Select(p => MapPoint(tris, p)).Where(p => p.IsValid).ToList();
                Curve mc = FacetMath.CurveFromPoints(mapped);
                if (mc != null)
                    outCurves.Add(mc);
            }
            unrolledCurves = outCurves.ToArray();
            List<TextDot> dots = new List<TextDot>();
            if (ExplodeOutput)
            {
                for (int e = 0; e < brep.E.Count; e++)
                {
                    BrepEdge edge = brep.E[e];
                    if (edge.TrimIdx.Count != 2)
                        continue;
                    Point3d mid = edge.EdgePoints().Count > 0 ? FacetMath.Average(new[] { edge.PointAtStart, edge.PointAtEnd }) : Point3d.Unset;
                    foreach (int ti in edge.TrimIdx)
                    {
                        int face = brep.L[brep.T[ti].LoopIdx].FaceIdx;
                        Point3d m = MapPoint(tris.Where(t => t.Face == face).ToList(), mid);
                        if (m.IsValid)
                            dots.Add(new TextDot((e + 1).ToString(), m));
                    }
                }
            }
            unrolledDots = dots.ToArray();
            return result;
        }

        // Pulls exploded faces apart along X so they do not overlap.
        private static void Separate(List<Tri> tris, double tol)
        {
            double offset = 0;
            foreach (IGrouping<int, Tri> g in tris.GroupBy(t => t.Face))
            {
                BoundingBox bb = FacetMath.Bounds(g.SelectMany(t => t.P2));
                double dx = offset - bb.Min.X;
                foreach (Tri t in g)
                    t.P2 = t.P2.Select(p => new Point3d(p.X + dx, p.Y, 0)).ToArray();
                offset += bb.Max.X - bb.Min.X + Math.Max(tol * 100, (bb.Max.X - bb.Min.X) * 0.1);
            }
        }

        private static Point3d Mirror(Point3d p, Point3d a, Point3d b)
        {
            Vector3d ab = b - a;
            double t = FacetMath.Dot(p - a, ab) / FacetMath.Dot(ab, ab);
            Point3d foot = a + ab * t;
            return foot + (foot - p);
        }

        // Places the third corner of a triangle next to the flat edge PA-PB, on the side away from 'away'.
        private static Point3d Place(Point3d PA, Point3d PB, Point3d a, Point3d b, Point3d c, Point3d away)
        {
            Vector3d ab = b - a;
            double l2 = FacetMath.Dot(ab, ab);
            double t = l2 > 0 ? FacetMath.Dot(c - a, ab) / l2 : 0;
            double h = ((c - a) - ab * t).Length;
            Vector3d d = PB - PA;
            Vector3d perp = FacetMath.Unit(new Vector3d(-d.Y, d.X, 0));
            Point3d foot = PA + d * t;
            Point3d r = foot + perp * h;
            if (away.IsValid)
            {
                double side = FacetMath.Dot(away - foot, perp);
                if (side > 0)
                    r = foot - perp * h;
            }
            return r;
        }

        private static Point3d MapPoint(List<Tri> tris, Point3d p)
        {
            double best = double.MaxValue;
            Point3d result = Point3d.Unset;
            foreach (Tri t in tris)
            {
                if (t.P2 == null)
                    continue;
                Point3d q = FacetMath.ClosestOnTriangle(p, t.P3[0], t.P3[1], t.P3[2]);
                double d = q.DistanceTo(p);
                if (d >= best)
                    continue;
                best = d;
                Vector3d v0 = t.P3[1] - t.P3[0], v1 = t.P3[2] - t.P3[0], v2 = q - t.P3[0];
                double d00 = FacetMath.Dot(v0, v0), d01 = FacetMath.Dot(v0, v1), d11 = FacetMath.Dot(v1, v1), d20 = FacetMath.Dot(v2, v0), d21 = FacetMath.Dot(v2, v1);
                double den = d00 * d11 - d01 * d01;
                if (Math.Abs(den) < 1e-30)
                    continue;
                double v = (d11 * d20 - d01 * d21) / den, w = (d00 * d21 - d01 * d20) / den, u = 1 - v - w;
                result = new Point3d(u * t.P2[0].X + v * t.P2[1].X + w * t.P2[2].X, u * t.P2[0].Y + v * t.P2[1].Y + w * t.P2[2].Y, 0);
            }
            return result;
        }
    }
}
