// Stand-in for the CAD program's SDK: brep construction (planar, corner points, loft, edge surface, sweep, join, merge, cap).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial class Brep
    {
        // Edges of a boundary curve: polylines split at their vertices, poly-curves into their segments.
        internal static List<Curve> EdgeCurves(Curve c)
        {
            List<Curve> r = new List<Curve>();
            if (c == null)
                return r;
            if (c is PolyCurve pc)
            {
                foreach (Curve s in pc.Explode())
                    r.AddRange(EdgeCurves(s));
                return r;
            }
            if (c.TryGetPolyline(out Polyline pl))
            {
                for (int i = 1; i < pl.Count; i++)
                {
                    if (pl[i - 1].DistanceTo(pl[i]) > 1e-12)
                        r.Add(new LineCurve(pl[i - 1], pl[i]));
                }
                return r;
            }
            r.Add(c.DuplicateCurve());
            return r;
        }

        private static Plane LoopPlane(List<Curve> loop, double tol)
        {
            if (loop.Count == 1 && loop[0].TryGetPlane(out Plane cp, Math.Max(tol, 1e-9)))
                return cp;
            return FacetMath.FitPlane(loop.SelectMany(c => FacetMath.Sample(c)));
        }

        // Planar regions from closed loops: loops in one plane nest into outer boundaries with holes.
        internal static List<Brep> PlanarRegions(List<List<Curve>> loops, double tolerance)
        {
            double tol = Math.Max(tolerance, 1e-9);
            List<(List<Curve> loop, Plane plane, List<Point3d> pts)> items = new List<(List<Curve>, Plane, List<Point3d>)>();
            foreach (List<Curve> loop in loops)
            {
                List<Point3d> pts = loop.SelectMany(c => FacetMath.Sample(c)).ToList();
                if (pts.Count < 3 || pts[0].DistanceTo(pts[pts.Count - 1]) > Math.Max(tol, 1e-6) * 10)
                    continue;
                Plane plane = LoopPlane(loop, tol);
                if (!plane.IsValid || FacetMath.MaxPlaneDeviation(pts, plane) > tol * 10)
                    continue;
                if (FacetMath.PolygonArea(pts) <= tol * tol)
                    continue;
                items.Add((loop, plane, pts));
            }
            List<Brep> result = new List<Brep>();
            bool[] grouped = new bool[items.Count];
            for (int i = 0; i < items.Count; i++)
            {
                if (grouped[i])
                    continue;
                List<int> group = new List<int> { i };
                grouped[i] = true;
                Plane gp = items[i].plane;
                for (int j = i + 1; j < items.Count; j++)
                {
                    if (grouped[j])
                        continue;
                    Vector3d n = FacetMath.Unit(items[j].plane.ZAxis);
                    if (Math.Abs(FacetMath.Dot(n, FacetMath.Unit(gp.ZAxis))) > 1 - 1e-6 && FacetMath.MaxPlaneDeviation(items[j].pts, gp) <= tol * 10)
                    {
                        group.Add(j);
                        grouped[j] = true;
                    }
                }
                int[] depth = new int[group.Count];
                int[] parent = Enumerable.Repeat(-1, group.Count).ToArray();
                double[] area = group.Select(g => Math.Abs(FacetMath.SignedArea2d(items[g].pts, gp))).ToArray();
                for (int a = 0; a < group.Count; a++)
                {
                    for (int b = 0; b < group.Count; b++)
                    {
                        if (a == b || area[b] <= area[a])
                            continue;
                        if (FacetMath.PointInLoop(items[group[a]].pts[0], items[group[b]].pts, gp) || FacetMath.PointInLoop(FacetMath.Average(items[group[a]].pts), items[group[b]].pts, gp))
                        {
                            depth[a]++;
                            if (parent[a] < 0 || area[b] < area[parent[a]])
                                parent[a] = b;
                        }
                    }
                }
                for (int a = 0; a < group.Count; a++)
                {
                    if (depth[a] % 2 != 0)
                        continue;
                    List<List<Curve>> faceLoops = new List<List<Curve>> { items[group[a]].loop };
                    for (int b = 0; b < group.Count; b++)
                    {
                        if (depth[b] == depth[a] + 1 && parent[b] == a)
                            faceLoops.Add(items[group[b]].loop);
                    }
                    Plane plane = items[group[a]].plane;
                    Brep brep = new Brep();
                    brep.AddPlanarFace(plane, faceLoops.Select(l => l.SelectMany(EdgeCurves).ToList()).ToList());
                    brep.JoinEdges(tol);
                    result.Add(brep);
                }
            }
            return result;
        }

        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            if (inputLoops == null)
                return null;
            List<List<Curve>> loops = inputLoops.Where(c => c != null).Select(c => new List<Curve> { c.DuplicateCurve() }).ToList();
            List<Brep> r = PlanarRegions(loops, tolerance);
            return r.Count == 0 ? null : r.ToArray();
        }

        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops)
        {
            return CreatePlanarBreps(inputLoops, 0.001);
        }

        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance)
        {
            return CreatePlanarBreps(new[] { inputLoop }, tolerance);
        }

        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, double tolerance)
        {
            Vector3d n = FacetMath.Cross(corner2 - corner1, corner3 - corner1);
            if (n.Length <= Math.Max(tolerance, 1e-12) * Math.Max(tolerance, 1e-12))
                return null;
            Brep b = new Brep();
            Plane plane = new Plane(corner1, corner2, corner3);
            b.AddPlanarFace(plane, new List<List<Curve>> { new List<Curve> { new LineCurve(corner1, corner2), new LineCurve(corner2, corner3), new LineCurve(corner3, corner1) } });
            b.JoinEdges(tolerance);
            return b;
        }

        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance)
        {
            // Sides shorter than the tolerance collapse; fewer than three sides left is no face.
            Point3d[] c = { corner1, corner2, corner3, corner4 };
            if (Enumerable.Range(0, 4).Count(i => c[i].DistanceTo(c[(i + 1) % 4]) > tolerance) < 3)
                return null;
            NurbsSurface s = NurbsSurface.CreateFromCorners(corner1, corner2, corner3, corner4);
            Brep b = new Brep();
            b.AddSurfaceFace(s);
            if (b.E.Count < 3)
                return null;
            b.JoinEdges(tolerance);
            return b;
        }

        public static Brep CreateFromCornerPoints(Point3f corner1, Point3f corner2, Point3f corner3, double tolerance)
        {
            return CreateFromCornerPoints(FacetMath.P(corner1), FacetMath.P(corner2), FacetMath.P(corner3), tolerance);
        }

        public static Brep CreateFromCornerPoints(Point3f corner1, Point3f corner2, Point3f corner3, Point3f corner4, double tolerance)
        {
            return CreateFromCornerPoints(FacetMath.P(corner1), FacetMath.P(corner2), FacetMath.P(corner3), FacetMath.P(corner4), tolerance);
        }

        public static Brep CreateFromBox(Box box)
        {
            Point3d[] c = box.GetCorners();
            int[][] quads = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
            Brep b = new Brep();
            foreach (int[] q in quads)
            {
                List<Point3d> pts = q.Select(i => c[i]).ToList();
                if (FacetMath.PolygonArea(pts) <= 1e-20)
                    continue;
                Plane plane = FacetMath.FitPlane(pts);
                List<Curve> loop = new List<Curve>();
                for (int i = 0; i < 4; i++)
                    loop.Add(new LineCurve(pts[i], pts[(i + 1) % 4]));
                b.AddPlanarFace(plane, new List<List<Curve>> { loop });
            }
            if (b.F.Count == 0)
                return null;
            b.JoinEdges(1e-9);
            b.UnifyOrientation();
            b.OrientOutward();
            return b;
        }

        public static Brep CreateFromSurface(Surface surface)
        {
            if (surface == null)
                return null;
            if (surface is BrepFace face)
                return face.DuplicateFace(false);
            if (surface is Extrusion ex)
                return ex.ToBrep();
            Brep b = new Brep();
            b.AddSurfaceFace((Surface)surface.Duplicate());
            b.JoinEdges(1e-9);
            return b;
        }

        // Resamples a curve to n + 1 points evenly spaced by length.
        internal static List<Point3d> Resample(Curve c, int n)
        {
            List<Point3d> s = FacetMath.Sample(c, 96);
            double[] acc = new double[s.Count];
            for (int i = 1; i < s.Count; i++)
                acc[i] = acc[i - 1] + s[i - 1].DistanceTo(s[i]);
            double total = acc[acc.Length - 1];
            List<Point3d> r = new List<Point3d>();
            int k = 1;
            for (int i = 0; i <= n; i++)
            {
                double target = total * i / n;
                while (k < s.Count - 1 && acc[k] < target)
                    k++;
                double seg = acc[k] - acc[k - 1];
                double f = seg > 0 ? (target - acc[k - 1]) / seg : 0;
                r.Add(s[k - 1] + (s[k] - s[k - 1]) * Math.Max(0, Math.Min(1, f)));
            }
            return r;
        }

        // Rows of points of equal count for a set of curves: polyline vertices when all agree, else even samples.
        private static List<List<Point3d>> Sections(List<Curve> curves, int smooth)
        {
            List<Polyline> pls = new List<Polyline>();
            foreach (Curve c in curves)
            {
                if (c.TryGetPolyline(out Polyline pl))
                    pls.Add(pl);
            }
            if (pls.Count == curves.Count && pls.Select(p => p.Count).Distinct().Count() == 1)
                return pls.Select(p => p.ToList()).ToList();
            return curves.Select(c => Resample(c, smooth)).ToList();
        }

        private static Point3d CatmullRom(Point3d p0, Point3d p1, Point3d p2, Point3d p3, double t)
        {
            double t2 = t * t, t3 = t2 * t;
            double a = -0.5 * t3 + t2 - 0.5 * t, b = 1.5 * t3 - 2.5 * t2 + 1, c = -1.5 * t3 + 2 * t2 + 0.5 * t, d = 0.5 * t3 - 0.5 * t2;
            return new Point3d(a * p0.X + b * p1.X + c * p2.X + d * p3.X, a * p0.Y + b * p1.Y + c * p2.Y + d * p3.Y, a * p0.Z + b * p1.Z + c * p2.Z + d * p3.Z);
        }

        /// <summary>
        /// RhinoCommon builds a smooth NURBS loft whose shape depends on the loft type. Here
        /// Normal, Loose, Tight and Uniform all get the same Catmull-Rom row densification, and
        /// Developable is handled exactly like Straight.
        /// </summary>
        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed)
        {
            List<Curve> cs = curves?.Where(c => c != null).Select(c => c.DuplicateCurve()).ToList();
            if (cs == null || cs.Count + (start.IsValid ? 1 : 0) + (end.IsValid ? 1 : 0) < 2 || cs.Count == 0)
                return null;
            for (int i = 1; i < cs.Count; i++)
            {
                if (cs[i].IsClosed)
                {
                    if (FacetMath.Dot(FacetMath.NewellNormal(FacetMath.Sample(cs[i])), FacetMath.NewellNormal(FacetMath.Sample(cs[i - 1]))) < 0)
                        cs[i].Reverse();
                }
                else if (cs[i].PointAtStart.DistanceTo(cs[i - 1].PointAtStart) + cs[i].PointAtEnd.DistanceTo(cs[i - 1].PointAtEnd) > cs[i].PointAtStart.DistanceTo(cs[i - 1].PointAtEnd) + cs[i].PointAtEnd.DistanceTo(cs[i - 1].PointAtStart))
                    cs[i].Reverse();
            }
            List<List<Point3d>> rows = Sections(cs, 32);
            int n = rows[0].Count;
            if (start.IsValid)
                rows.Insert(0, Enumerable.Repeat(start, n).ToList());
            if (end.IsValid)
                rows.Add(Enumerable.Repeat(end, n).ToList());
            if (closed && rows.Count > 2)
                rows.Add(rows[0]);
            if (loftType != LoftType.Straight && loftType != LoftType.Developable && rows.Count > 2)
            {
                List<List<Point3d>> dense = new List<List<Point3d>>();
                int m = rows.Count;
                for (int i = 0; i < m - 1; i++)
                {
                    dense.Add(rows[i]);
                    List<Point3d> r0 = i > 0 ? rows[i - 1] : (closed ? rows[m - 2] : rows[i]);
                    List<Point3d> r3 = i + 2 < m ? rows[i + 2] : (closed ? rows[1] : rows[i + 1]);
                    for (int k = 1; k < 4; k++)
                        dense.Add(Enumerable.Range(0, n).Select(j => CatmullRom(r0[j], rows[i][j], rows[i + 1][j], r3[j], k / 4.0)).ToList());
                }
                dense.Add(rows[m - 1]);
                rows = dense;
            }
            Point3d[,] net = new Point3d[n, rows.Count];
            for (int j = 0; j < rows.Count; j++)
                for (int i = 0; i < n; i++)
                    net[i, j] = rows[j][i];
            Brep b = new Brep();
            // The loft comes back as a single face on a degree-1 point net, so it is faceted
            // between rows and samples rather than the smooth surface RhinoCommon returns.
            b.AddSurfaceFace(NurbsSurface.FromGrid(net, 1, 1));
            b.JoinEdges(1e-9);
            return new[] { b };
        }

        // Curves sorted head to tail into a loop (each oriented along the loop).
        private static List<Curve> ChainCurves(List<Curve> curves, double tol)
        {
            List<Curve> rest = curves.Select(c => c.DuplicateCurve()).ToList();
            List<Curve> chain = new List<Curve> { rest[0] };
            rest.RemoveAt(0);
            while (rest.Count > 0)
            {
                Point3d end = chain[chain.Count - 1].PointAtEnd;
                int best = 0;
                bool flip = false;
                double bd = double.MaxValue;
                for (int i = 0; i < rest.Count; i++)
                {
                    double ds = rest[i].PointAtStart.DistanceTo(end), de = rest[i].PointAtEnd.DistanceTo(end);
                    if (ds < bd)
                    {
                        bd = ds;
                        best = i;
                        flip = false;
                    }
                    if (de < bd)
                    {
                        bd = de;
                        best = i;
                        flip = true;
                    }
                }
                Curve c = rest[best];
                if (flip)
                    c.Reverse();
                chain.Add(c);
                rest.RemoveAt(best);
            }
            return chain;
        }

        /// <summary>
        /// RhinoCommon returns a smooth NURBS edge surface. This builds a bilinearly blended patch
        /// sampled onto a degree-1 net instead, and with three curves it collapses the fourth side
        /// to the end point of the chained second curve.
        /// </summary>
        public static Brep CreateEdgeSurface(IEnumerable<Curve> curves)
        {
            List<Curve> cs = curves?.Where(c => c != null).ToList();
            if (cs == null || cs.Count < 2 || cs.Count > 4)
                return null;
            Func<Curve, bool> lin = c => c.IsLinear(1e-9);
            Point3d[,] net;
            if (cs.Count == 2)
            {
                Curve a = cs[0].DuplicateCurve(), b = cs[1].DuplicateCurve();
                if (a.PointAtStart.DistanceTo(b.PointAtStart) > a.PointAtStart.DistanceTo(b.PointAtEnd))
                    b.Reverse();
                int nu = lin(a) && lin(b) ? 1 : 32;
                List<Point3d> pa = Resample(a, nu), pb = Resample(b, nu);
                net = new Point3d[nu + 1, 2];
                for (int i = 0; i <= nu; i++)
                {
                    net[i, 0] = pa[i];
                    net[i, 1] = pb[i];
                }
            }
            else
            {
                List<Curve> loop = ChainCurves(cs, 1e-6);
                Curve bottom = loop[0], right = loop[1];
                Curve top = loop.Count == 4 ? loop[2].DuplicateCurve() : null;
                Curve left = loop[loop.Count - 1].DuplicateCurve();
                top?.Reverse();
                left.Reverse();
                int nu = lin(bottom) && (top == null || lin(top)) ? 1 : 24;
                int nv = lin(right) && lin(left) ? 1 : 24;
                List<Point3d> B = Resample(bottom, nu), R = Resample(right, nv), Lf = Resample(left, nv);
                List<Point3d> Tp = top != null ? Resample(top, nu) : Enumerable.Repeat(right.PointAtEnd, nu + 1).ToList();
                Point3d p00 = B[0], p10 = B[nu], p01 = Tp[0], p11 = Tp[nu];
                net = new Point3d[nu + 1, nv + 1];
                for (int i = 0; i <= nu; i++)
                {
                    double u = (double)i / nu;
                    for (int j = 0; j <= nv; j++)
                    {
                        double v = (double)j / nv;
                        Vector3d s = (Vector3d)B[i] * (1 - v) + (Vector3d)Tp[i] * v + (Vector3d)Lf[j] * (1 - u) + (Vector3d)R[j] * u
                            - ((Vector3d)p00 * ((1 - u) * (1 - v)) + (Vector3d)p10 * (u * (1 - v)) + (Vector3d)p01 * ((1 - u) * v) + (Vector3d)p11 * (u * v));
                        net[i, j] = new Point3d(s.X, s.Y, s.Z);
                    }
                }
            }
            Brep brep = new Brep();
            brep.AddSurfaceFace(NurbsSurface.FromGrid(net, 1, 1));
            brep.JoinEdges(1e-9);
            return brep;
        }

        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            List<Brep> list = brepsToJoin?.Where(b => b != null).ToList();
            if (list == null || list.Count == 0)
                return null;
            Brep all = new Brep();
            foreach (Brep b in list)
                all.AppendBrep(b);
            all.JoinEdges(tolerance);
            List<Brep> result = new List<Brep>();
            foreach (List<int> comp in all.FaceComponents())
            {
                Brep part = all.SubBrep(comp);
                part.JoinEdges(tolerance);
                part.UnifyOrientation();
                part.OrientOutward();
                result.Add(part);
            }
            return result.ToArray();
        }

        public static Brep MergeBreps(IEnumerable<Brep> brepsToMerge, double tolerance)
        {
            List<Brep> list = brepsToMerge?.Where(b => b != null).ToList();
            if (list == null || list.Count == 0)
                return null;
            Brep all = new Brep();
            foreach (Brep b in list)
                all.AppendBrep(b);
            all.RebuildVertices(Math.Max(tolerance, 1e-9));
            return all;
        }

        // Face index groups connected through shared edges.
        internal List<List<int>> FaceComponents()
        {
            int[] comp = Enumerable.Repeat(-1, F.Count).ToArray();
            List<List<int>> result = new List<List<int>>();
            for (int s = 0; s < F.Count; s++)
            {
                if (comp[s] >= 0)
                    continue;
                List<int> c = new List<int>();
                Stack<int> st = new Stack<int>();
                st.Push(s);
                comp[s] = result.Count;
                while (st.Count > 0)
                {
                    int f = st.Pop();
                    c.Add(f);
                    foreach (int g in F[f].AdjacentFaces())
                    {
                        if (comp[g] < 0)
                        {
                            comp[g] = result.Count;
                            st.Push(g);
                        }
                    }
                }
                c.Sort();
                result.Add(c);
            }
            return result;
        }

        // Naked edges chained into closed loops of curves.
        internal List<List<Curve>> NakedLoops(double tol)
        {
            List<Curve> naked = new List<Curve>();
            foreach (BrepEdge e in E)
            {
                if (e.TrimIdx.Count != 1)
                    continue;
                BrepTrim t = T[e.TrimIdx[0]];
                Curve c = e.DuplicateCurve();
                if (t.Rev ^ F[L[t.LoopIdx].FaceIdx].Rev)
                    c.Reverse();
                naked.Add(c);
            }
            List<List<Curve>> loops = new List<List<Curve>>();
            bool[] used = new bool[naked.Count];
            for (int s = 0; s < naked.Count; s++)
            {
                if (used[s])
                    continue;
                used[s] = true;
                List<Curve> loop = new List<Curve> { naked[s] };
                while (loop[0].PointAtStart.DistanceTo(loop[loop.Count - 1].PointAtEnd) > tol)
                {
                    Point3d end = loop[loop.Count - 1].PointAtEnd;
                    int next = -1;
                    bool flip = false;
                    for (int i = 0; i < naked.Count && next < 0; i++)
                    {
                        if (used[i])
                            continue;
                        if (naked[i].PointAtStart.DistanceTo(end) <= tol)
                            next = i;
                        else if (naked[i].PointAtEnd.DistanceTo(end) <= tol)
                        {
                            next = i;
                            flip = true;
                        }
                    }
                    if (next < 0)
                        break;
                    used[next] = true;
                    Curve c = naked[next].DuplicateCurve();
                    if (flip)
                        c.Reverse();
                    loop.Add(c);
                }
                if (loop[0].PointAtStart.DistanceTo(loop[loop.Count - 1].PointAtEnd) <= tol)
                    loops.Add(loop);
            }
            return loops;
        }

        public Brep CapPlanarHoles(double tolerance)
        {
            double tol = Math.Max(tolerance, 1e-9);
            List<Brep> caps = PlanarRegions(NakedLoops(tol), tol);
            if (caps.Count == 0)
                return null;
            Brep all = DuplicateBrep();
            foreach (Brep c in caps)
                all.AppendBrep(c);
            all.JoinEdges(tol);
            all.UnifyOrientation();
            all.OrientOutward();
            return all;
        }

        public Brep RemoveHoles(double tolerance)
        {
            Brep b = new Brep();
            foreach (BrepFace f in F)
            {
                Brep one = SubBrep(new[] { f.FaceIndex });
                BrepFace of = one.F[0];
                List<List<Curve>> outer = new List<List<Curve>>();
                BrepLoop ol = of.OuterLoop;
                if (ol == null)
                    continue;
                outer.Add(ol.TrimIdx.Select(ti =>
                {
                    Curve c = one.E[one.T[ti].EdgeIdx].DuplicateCurve();
                    if (one.T[ti].Rev)
                        c.Reverse();
                    return c;
                }).ToList());
                BrepFace nf = b.AddFace((Surface)of.Srf.Duplicate(), outer, of.Rev, of.Untrimmed);
            }
            b.JoinEdges(tolerance);
            return b;
        }

        internal int SplitEdge(int edgeIndex, IEnumerable<double> parameters, bool rebuildVertices = true)
        {
            BrepEdge edge = E[edgeIndex];
            Interval d = edge.EdgeCurve.Domain;
            List<double> ts = parameters.Where(t => t > d.Min + 1e-9 && t < d.Max - 1e-9).Distinct().OrderBy(t => t).ToList();
            if (ts.Count == 0)
                return 0;
            List<double> cuts = new List<double> { d.Min };
            cuts.AddRange(ts);
            cuts.Add(d.Max);
            List<Curve> pieces = new List<Curve>();
            for (int i = 0; i + 1 < cuts.Count; i++)
                pieces.Add(edge.EdgeCurve.Trim(new Interval(cuts[i], cuts[i + 1])));
            if (pieces.Any(p => p == null))
                return 0;
            List<int> edgeIds = new List<int> { edgeIndex };
            edge.SetCurve(pieces[0]);
            for (int i = 1; i < pieces.Count; i++)
            {
                BrepEdge ne = new BrepEdge(this, E.Count, pieces[i]);
                E.Add(ne);
                edgeIds.Add(ne.EdgeIndex);
            }
            foreach (int ti in edge.TrimIdx.ToList())
            {
                BrepTrim t = T[ti];
                BrepLoop loop = L[t.LoopIdx];
                int pos = loop.TrimIdx.IndexOf(ti);
                List<int> newTrims = new List<int>();
                for (int i = 1; i < edgeIds.Count; i++)
                {
                    BrepTrim nt = new BrepTrim(this, T.Count, edgeIds[i], t.LoopIdx, t.Rev);
                    T.Add(nt);
                    E[edgeIds[i]].TrimIdx.Add(nt.TrimIndex);
                    newTrims.Add(nt.TrimIndex);
                }
                if (t.Rev)
                {
                    newTrims.Reverse();
                    loop.TrimIdx.InsertRange(pos, newTrims);
                }
                else
                    loop.TrimIdx.InsertRange(pos + 1, newTrims);
            }
            if (rebuildVertices)
                RebuildVertices(1e-6);
            Changed();
            return pieces.Count - 1;
        }

        // Splits faces on degree-1 nets along interior rows where the net bends more than the angle.
        internal bool SplitFacesAtKinks(double angle)
        {
            bool any = false;
            Brep b = new Brep();
            for (int fi = 0; fi < F.Count; fi++)
            {
                BrepFace f = F[fi];
                List<NurbsSurface> parts = f.Untrimmed && f.Srf is NurbsSurface ns ? SplitNetAtKinks(ns, angle) : null;
                if (parts == null || parts.Count < 2)
                {
                    b.AppendBrep(SubBrep(new[] { fi }));
                    continue;
                }
                any = true;
                foreach (NurbsSurface p in parts)
                {
                    BrepFace nf = b.AddSurfaceFace(p);
                    nf.Rev = f.Rev;
                }
            }
            if (!any)
                return true;
            b.JoinEdges(1e-6);
            F.Clear();
            E.Clear();
            T.Clear();
            L.Clear();
            Vx.Clear();
            AppendBrep(b);
            JoinEdges(1e-6);
            return true;
        }

        private static List<NurbsSurface> SplitNetAtKinks(NurbsSurface ns, double angle)
        {
            List<NurbsSurface> pieces = new List<NurbsSurface> { ns };
            for (int dir = 0; dir < 2; dir++)
            {
                List<NurbsSurface> next = new List<NurbsSurface>();
                foreach (NurbsSurface s in pieces)
                {
                    if (s.Degree(dir) != 1)
                    {
                        next.Add(s);
                        continue;
                    }
                    int cu = s.Pts.GetLength(0), cv = s.Pts.GetLength(1);
                    int count = dir == 0 ? cu : cv, other = dir == 0 ? cv : cu;
                    List<int> cuts = new List<int>();
                    for (int k = 1; k < count - 1; k++)
                    {
                        bool kink = false;
                        for (int o = 0; o < other && !kink; o++)
                        {
                            Point3d a = dir == 0 ? s.Pts[k - 1, o] : s.Pts[o, k - 1], m = dir == 0 ? s.Pts[k, o] : s.Pts[o, k], c = dir == 0 ? s.Pts[k + 1, o] : s.Pts[o, k + 1];
                            Vector3d d1 = m - a, d2 = c - m;
                            if (d1.Length > 1e-12 && d2.Length > 1e-12 && Vector3d.VectorAngle(d1, d2) > angle)
                                kink = true;
                        }
                        if (kink)
                            cuts.Add(k);
                    }
                    if (cuts.Count == 0)
                    {
                        next.Add(s);
                        continue;
                    }
                    cuts.Insert(0, 0);
                    cuts.Add(count - 1);
                    for (int c = 0; c + 1 < cuts.Count; c++)
                    {
                        int n = cuts[c + 1] - cuts[c] + 1;
                        Point3d[,] net = dir == 0 ? new Point3d[n, cv] : new Point3d[cu, n];
                        for (int i = 0; i < n; i++)
                            for (int o = 0; o < other; o++)
                            {
                                if (dir == 0)
                                    net[i, o] = s.Pts[cuts[c] + i, o];
                                else
                                    net[o, i] = s.Pts[o, cuts[c] + i];
                            }
                        next.Add(NurbsSurface.FromGrid(net, 1, s.Degree(1 - dir)));
                    }
                }
                pieces = next;
            }
            return pieces;
        }
    }

    public class SweepOneRail
    {
        private Vector3d roadlikeUp = Vector3d.Unset;

        public double AngleToleranceRadians { get; set; } = Math.PI / 180;
        public bool ClosedSweep { get; set; }
        public bool GlobalShapeBlending { get; set; }
        public int MiterType { get; set; }
        public double SweepTolerance { get; set; } = 0.001;

        public void SetRoadlikeUpDirection(Vector3d up)
        {
            roadlikeUp = up;
        }

        public Brep[] PerformSweep(Curve rail, Curve crossSection)
        {
            return PerformSweep(rail, new[] { crossSection });
        }

        // Moves each cross section along the rail on frames that follow it (road-like frames keep
        // the up direction; otherwise rotation-minimizing frames), blending between sections.
        public Brep[] PerformSweep(Curve rail, IEnumerable<Curve> crossSections)
        {
            List<Curve> shapes = crossSections?.Where(c => c != null).ToList();
            if (rail == null || shapes == null || shapes.Count == 0)
                return null;
            List<Point3d> rp = rail.TryGetPolyline(out Polyline rpl) ? rpl.ToList() : Brep.Resample(rail, 64);
            bool closed = rail.IsClosed && rp.Count > 3;
            if (closed && rp[0].DistanceTo(rp[rp.Count - 1]) < 1e-9)
                rp.RemoveAt(rp.Count - 1);
            int m = rp.Count;
            Vector3d[] tan = new Vector3d[m];
            Vector3d[] stretch = new Vector3d[m];
            double[] factor = new double[m];
            for (int i = 0; i < m; i++)
            {
                Vector3d back = i > 0 ? rp[i] - rp[i - 1] : (closed ? rp[0] - rp[m - 1] : rp[1] - rp[0]);
                Vector3d ahead = i < m - 1 ? rp[i + 1] - rp[i] : (closed ? rp[0] - rp[m - 1] : rp[m - 1] - rp[m - 2]);
                tan[i] = FacetMath.Unit(FacetMath.Unit(back) + FacetMath.Unit(ahead));
                if (tan[i].Length < 0.5)
                    tan[i] = FacetMath.Unit(ahead);
                double cosHalf = FacetMath.Dot(FacetMath.Unit(ahead), tan[i]);
                Vector3d bend = FacetMath.Unit(FacetMath.Unit(ahead) - FacetMath.Unit(back));
                bool kink = Math.Acos(Math.Max(-1, Math.Min(1, FacetMath.Dot(FacetMath.Unit(ahead), FacetMath.Unit(back))))) > AngleToleranceRadians;
                factor[i] = MiterType != 0 && kink && cosHalf > 1e-3 && bend.Length > 0.5 ? 1 / cosHalf : 1;
                stretch[i] = bend;
            }
            Plane[] frames = new Plane[m];
            for (int i = 0; i < m; i++)
            {
                Vector3d x;
                if (roadlikeUp.IsValid && !roadlikeUp.IsZero)
                {
                    x = FacetMath.Cross(roadlikeUp, tan[i]);
                    if (x.Length < 1e-9)
                        x = i > 0 ? frames[i - 1].XAxis : FacetMath.Cross(new Vector3d(1, 0, 0), tan[i]);
                }
                else if (i == 0)
                {
                    x = FacetMath.Cross(tan[0], Math.Abs(tan[0].Z) < 0.9 ? new Vector3d(0, 0, 1) : new Vector3d(1, 0, 0));
                }
                else
                {
                    Vector3d v1 = rp[i] - rp[i - 1];
                    double c1 = FacetMath.Dot(v1, v1);
                    Vector3d r0 = frames[i - 1].XAxis;
                    Vector3d rl = c1 > 0 ? r0 - v1 * (2 / c1 * FacetMath.Dot(v1, r0)) : r0;
                    Vector3d tl = c1 > 0 ? tan[i - 1] - v1 * (2 / c1 * FacetMath.Dot(v1, tan[i - 1])) : tan[i - 1];
                    Vector3d v2 = tan[i] - tl;
                    double c2 = FacetMath.Dot(v2, v2);
                    x = c2 > 0 ? rl - v2 * (2 / c2 * FacetMath.Dot(v2, rl)) : rl;
                }
                x = FacetMath.Unit(x - tan[i] * FacetMath.Dot(x, tan[i]));
                frames[i] = new Plane(rp[i], x, FacetMath.Cross(tan[i], x));
            }
            int n = 0;
            List<List<Point3d>> shapePts = new List<List<Point3d>>();
            List<Polyline> pls = shapes.Select(s => s.TryGetPolyline(out Polyline p) ? p : null).ToList();
            if (pls.All(p => p != null) && pls.Select(p => p.Count).Distinct().Count() == 1)
                shapePts = pls.Select(p => p.ToList()).ToList();
            else
                shapePts = shapes.Select(s => Brep.Resample(s, 32)).ToList();
            n = shapePts[0].Count;
            List<(int at, Vector3d[] local)> keys = new List<(int, Vector3d[])>();
            foreach (List<Point3d> sp in shapePts)
            {
                int at = 0;
                double best = double.MaxValue;
                for (int i = 0; i < m; i++)
                {
                    double d = sp.Min(p => p.DistanceTo(rp[i]));
                    if (d < best)
                    {
                        best = d;
                        at = i;
                    }
                }
                Plane f = frames[at];
                keys.Add((at, sp.Select(p =>
                {
                    Vector3d v = p - f.Origin;
                    return new Vector3d(FacetMath.Dot(v, f.XAxis), FacetMath.Dot(v, f.YAxis), FacetMath.Dot(v, f.ZAxis));
                }).ToArray()));
            }
            keys.Sort((a, b) => a.at.CompareTo(b.at));
            double[] along = new double[m];
            for (int i = 1; i < m; i++)
                along[i] = along[i - 1] + rp[i].DistanceTo(rp[i - 1]);
            int rows = closed || ClosedSweep ? m + 1 : m;
            Point3d[,] net = new Point3d[n, rows];
            for (int r = 0; r < rows; r++)
            {
                int i = r % m;
                Vector3d[] local;
                if (i <= keys[0].at || keys.Count == 1)
                    local = keys[0].local;
                else if (i >= keys[keys.Count - 1].at)
                    local = keys[keys.Count - 1].local;
                else
                {
                    int k = 0;
                    while (keys[k + 1].at < i)
                        k++;
                    double w = GlobalShapeBlending ? (along[i] - along[keys[k].at]) / Math.Max(1e-12, along[keys[k + 1].at] - along[keys[k].at]) : (double)(i - keys[k].at) / (keys[k + 1].at - keys[k].at);
                    if (!GlobalShapeBlending)
                        w = w * w * (3 - 2 * w);
                    local = keys[k].local.Select((v, j) => v * (1 - w) + keys[k + 1].local[j] * w).ToArray();
                }
                Plane f = frames[i];
                for (int j = 0; j < n; j++)
                {
                    Vector3d off = f.XAxis * local[j].X + f.YAxis * local[j].Y + f.ZAxis * local[j].Z;
                    off = off + stretch[i] * ((factor[i] - 1) * FacetMath.Dot(off, stretch[i]));
                    net[j, r] = f.Origin + off;
                }
            }
            Brep b = new Brep();
            // The sweep is a degree-1 net through rail samples and section points, not the fitted
            // NURBS sweep RhinoCommon produces, so curved rails and sections come out faceted.
            b.AddSurfaceFace(NurbsSurface.FromGrid(net, 1, 1));
            b.JoinEdges(SweepTolerance);
            return new[] { b };
        }
    }
}
