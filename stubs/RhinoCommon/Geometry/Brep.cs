// Stand-in for the CAD program's SDK: boundary representation (faces on surfaces, trimmed by loops of edges), faceted for computation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public enum BrepSolidOrientation
    {
        Inward = -1,
        None = 0,
        Outward = 1,
        Unknown = 2
    }

    public enum BrepLoopType
    {
        Unknown = 0,
        Outer = 1,
        Inner = 2,
        Slit = 3,
        CurveOnSurface = 4,
        PointOnSurface = 5
    }

    public enum LoftType
    {
        Normal = 0,
        Loose = 1,
        Tight = 2,
        Straight = 3,
        Developable = 4,
        Uniform = 5
    }

    public partial class Brep : GeometryBase
    {
        internal readonly List<BrepFace> F = new List<BrepFace>();
        internal readonly List<BrepEdge> E = new List<BrepEdge>();
        internal readonly List<BrepTrim> T = new List<BrepTrim>();
        internal readonly List<BrepLoop> L = new List<BrepLoop>();
        internal readonly List<BrepVertex> Vx = new List<BrepVertex>();

        public Brep()
        {
        }

        public BrepFaceList Faces => new BrepFaceList(this);
        public BrepEdgeList Edges => new BrepEdgeList(this);
        public BrepLoopList Loops => new BrepLoopList(this);
        public BrepTrimList Trims => new BrepTrimList(this);
        /// <summary>
        /// This stub checks only that there is a face and that each face has a loop, unlike
        /// RhinoCommon, which checks the whole topology and geometry of the brep.
        /// </summary>
        public override bool IsValid => F.Count > 0 && F.All(f => f.LoopIdx.Count > 0);
        public bool IsManifold => E.All(e => e.TrimIdx.Count <= 2);
        public bool IsSolid => F.Count > 0 && E.Count > 0 && E.All(e => e.TrimIdx.Count == 2);
        public BrepSolidOrientation SolidOrientation
        {
            get
            {
                if (!IsSolid)
                    return BrepSolidOrientation.None;
                double v = SignedVolume(out Point3d _);
                return v > 0 ? BrepSolidOrientation.Outward : v < 0 ? BrepSolidOrientation.Inward : BrepSolidOrientation.Unknown;
            }
        }

        internal void Changed()
        {
            foreach (BrepFace f in F)
                f.Cache = null;
            foreach (BrepEdge e in E)
                e.Samples = null;
        }

        // ---- building ---------------------------------------------------------------------

        // Adds a face on a surface; each loop is a list of curves that run head to tail (outer loop first).
        internal BrepFace AddFace(Surface srf, List<List<Curve>> loops, bool reversed, bool untrimmed)
        {
            BrepFace face = new BrepFace(this, F.Count, srf) { Rev = reversed, Untrimmed = untrimmed };
            F.Add(face);
            for (int li = 0; li < loops.Count; li++)
            {
                BrepLoop loop = new BrepLoop(this, L.Count, face.FaceIndex, li == 0 ? BrepLoopType.Outer : BrepLoopType.Inner);
                L.Add(loop);
                face.LoopIdx.Add(loop.LoopIndex);
                foreach (Curve c in loops[li])
                {
                    BrepEdge edge = new BrepEdge(this, E.Count, c);
                    E.Add(edge);
                    BrepTrim trim = new BrepTrim(this, T.Count, edge.EdgeIndex, loop.LoopIndex, false);
                    T.Add(trim);
                    edge.TrimIdx.Add(trim.TrimIndex);
                    loop.TrimIdx.Add(trim.TrimIndex);
                }
            }
            return face;
        }

        // Adds a planar face bounded by closed loops (points or curves); loops are oriented to the plane normal.
        internal BrepFace AddPlanarFace(Plane plane, List<List<Curve>> loops)
        {
            List<List<Curve>> oriented = new List<List<Curve>>();
            for (int i = 0; i < loops.Count; i++)
            {
                List<Point3d> pts = loops[i].SelectMany(c => FacetMath.Sample(c)).ToList();
                double area = FacetMath.SignedArea2d(pts, plane);
                bool wantPositive = i == 0;
                if ((area > 0) != wantPositive)
                    oriented.Add(ReverseLoop(loops[i]));
                else
                    oriented.Add(loops[i]);
            }
            double x0 = double.MaxValue, x1 = double.MinValue, y0 = double.MaxValue, y1 = double.MinValue;
            foreach (Curve c in oriented[0])
            {
                foreach (Point3d p in FacetMath.Sample(c))
                {
                    FacetMath.ToPlane(plane, p, out double x, out double y);
                    x0 = Math.Min(x0, x);
                    x1 = Math.Max(x1, x);
                    y0 = Math.Min(y0, y);
                    y1 = Math.Max(y1, y);
                }
            }
            double pad = Math.Max(x1 - x0, y1 - y0) * 0.05;
            PlaneSurface srf = new PlaneSurface(plane, new Interval(x0 - pad, x1 + pad), new Interval(y0 - pad, y1 + pad));
            return AddFace(srf, oriented, false, false);
        }

        internal static List<Curve> ReverseLoop(List<Curve> loop)
        {
            List<Curve> r = new List<Curve>();
            for (int i = loop.Count - 1; i >= 0; i--)
            {
                Curve c = loop[i].DuplicateCurve();
                c.Reverse();
                r.Add(c);
            }
            return r;
        }

        // Adds an untrimmed face whose loop is the natural boundary of the surface.
        internal BrepFace AddSurfaceFace(Surface srf)
        {
            Interval u = srf.Domain(0), v = srf.Domain(1);
            List<Curve> loop = new List<Curve>();
            Curve[] sides =
            {
                BoundaryCurve(srf, 0, u.Min, u.Max, v.Min),
                BoundaryCurve(srf, 1, v.Min, v.Max, u.Max),
                BoundaryCurve(srf, 0, u.Max, u.Min, v.Max),
                BoundaryCurve(srf, 1, v.Max, v.Min, u.Min)
            };
            foreach (Curve c in sides)
            {
                if (c != null)
                    loop.Add(c);
            }
            return AddFace(srf, new List<List<Curve>> { loop }, false, true);
        }

        // Boundary iso-curve from t0 to t1 along a direction at a fixed other parameter; null when collapsed to a point.
        private static Curve BoundaryCurve(Surface srf, int direction, double t0, double t1, double fixedParameter)
        {
            int spans = srf.LinearSpans(direction);
            int n = spans > 0 ? spans : 32;
            double[] ts = spans > 0 && srf is NurbsSurface ns ? ns.SpanParameters(direction) : null;
            List<Point3d> pts = new List<Point3d>();
            for (int i = 0; i <= n; i++)
            {
                double t = ts != null ? (t0 < t1 ? ts[i] : ts[n - i]) : t0 + (t1 - t0) * i / n;
                Point3d p = direction == 0 ? srf.PointAt(t, fixedParameter) : srf.PointAt(fixedParameter, t);
                if (pts.Count == 0 || pts[pts.Count - 1].DistanceTo(p) > 1e-12)
                    pts.Add(p);
            }
            double len = 0;
            for (int i = 1; i < pts.Count; i++)
                len += pts[i - 1].DistanceTo(pts[i]);
            if (len < 1e-9)
                return null;
            return FacetMath.CurveFromPoints(pts);
        }

        // Joins naked edges that coincide (same ends, same middle); a naked edge passing through the
        // end of another is split there first. Rebuilds the vertices.
        internal int JoinEdges(double tolerance)
        {
            double tol = Math.Max(tolerance, 1e-9);
            int joined = MatchNakedEdges(tol);
            for (int pass = 0; pass < 3 && E.Any(e => e.TrimIdx.Count == 1); pass++)
            {
                if (!SplitNakedEdgesAtNakedEnds(tol))
                    break;
                joined += MatchNakedEdges(tol);
            }
            RebuildVertices(tol);
            return joined;
        }

        private int MatchNakedEdges(double tol)
        {
            int joined = 0;
            List<BrepEdge> naked = E.Where(e => e.TrimIdx.Count == 1).ToList();
            HashSet<BrepEdge> removed = new HashSet<BrepEdge>();
            for (int i = 0; i < naked.Count; i++)
            {
                BrepEdge a = naked[i];
                if (removed.Contains(a) || a.TrimIdx.Count != 1)
                    continue;
                for (int j = i + 1; j < naked.Count; j++)
                {
                    BrepEdge b = naked[j];
                    if (removed.Contains(b) || b.TrimIdx.Count != 1)
                        continue;
                    int match = a.Matches(b, tol);
                    if (match == 0)
                        continue;
                    BrepTrim tb = T[b.TrimIdx[0]];
                    tb.EdgeIdx = a.EdgeIndex;
                    tb.Rev = match < 0 ? !tb.Rev : tb.Rev;
                    a.TrimIdx.Add(tb.TrimIndex);
                    b.TrimIdx.Clear();
                    removed.Add(b);
                    joined++;
                    break;
                }
            }
            if (removed.Count > 0)
                CompactEdges();
            return joined;
        }

        private bool SplitNakedEdgesAtNakedEnds(double tol)
        {
            List<BrepEdge> naked = E.Where(e => e.TrimIdx.Count == 1).ToList();
            List<Point3d> ends = naked.SelectMany(e => new[] { e.PointAtStart, e.PointAtEnd }).ToList();
            bool any = false;
            foreach (BrepEdge b in naked)
            {
                List<Point3d> pts = b.EdgePoints();
                BoundingBox bb = FacetMath.Bounds(pts);
                bb.Inflate(tol);
                List<double> ts = new List<double>();
                foreach (Point3d p in ends)
                {
                    if (!bb.Contains(p) || p.DistanceTo(b.PointAtStart) <= tol || p.DistanceTo(b.PointAtEnd) <= tol)
                        continue;
                    double d = double.MaxValue;
                    for (int i = 0; i + 1 < pts.Count; i++)
                        d = Math.Min(d, FacetMath.ClosestOnSegment(p, pts[i], pts[i + 1], out double _).DistanceTo(p));
                    if (d <= tol && b.ClosestPoint(p, out double t))
                        ts.Add(t);
                }
                if (ts.Count > 0 && SplitEdge(b.EdgeIndex, ts, false) > 0)
                    any = true;
            }
            return any;
        }

        internal void CompactEdges()
        {
            List<BrepEdge> keep = E.Where(e => e.TrimIdx.Count > 0).ToList();
            E.Clear();
            for (int i = 0; i < keep.Count; i++)
            {
                keep[i].EdgeIndex = i;
                foreach (int t in keep[i].TrimIdx)
                    T[t].EdgeIdx = i;
                E.Add(keep[i]);
            }
        }

        internal void RebuildVertices(double tol)
        {
            Vx.Clear();
            foreach (BrepEdge e in E)
            {
                e.V0 = VertexAt(e.PointAtStart, tol);
                e.V1 = VertexAt(e.PointAtEnd, tol);
                Vx[e.V0].EdgeIdx.Add(e.EdgeIndex);
                if (e.V1 != e.V0)
                    Vx[e.V1].EdgeIdx.Add(e.EdgeIndex);
            }
        }

        private int VertexAt(Point3d p, double tol)
        {
            for (int i = 0; i < Vx.Count; i++)
            {
                if (Vx[i].Location.DistanceTo(p) <= tol)
                    return i;
            }
            Vx.Add(new BrepVertex(this, Vx.Count, p));
            return Vx.Count - 1;
        }

        // Appends copies of another brep's faces (with their loops and edges).
        internal void AppendBrep(Brep other)
        {
            int e0 = E.Count, t0 = T.Count, l0 = L.Count, f0 = F.Count;
            foreach (BrepEdge e in other.E)
            {
                BrepEdge ne = new BrepEdge(this, e.EdgeIndex + e0, e.EdgeCurve.DuplicateCurve());
                ne.TrimIdx.AddRange(e.TrimIdx.Select(t => t + t0));
                E.Add(ne);
            }
            foreach (BrepTrim t in other.T)
                T.Add(new BrepTrim(this, t.TrimIndex + t0, t.EdgeIdx + e0, t.LoopIdx + l0, t.Rev));
            foreach (BrepLoop l in other.L)
            {
                BrepLoop nl = new BrepLoop(this, l.LoopIndex + l0, l.FaceIdx + f0, l.LoopType);
                nl.TrimIdx.AddRange(l.TrimIdx.Select(t => t + t0));
                L.Add(nl);
            }
            foreach (BrepFace f in other.F)
            {
                BrepFace nf = new BrepFace(this, f.FaceIndex + f0, (Surface)f.Srf.Duplicate()) { Rev = f.Rev, Untrimmed = f.Untrimmed };
                nf.LoopIdx.AddRange(f.LoopIdx.Select(l => l + l0));
                F.Add(nf);
            }
            RebuildVertices(1e-6);
        }

        // Keeps only the given faces (by index), with their loops, trims and edges.
        internal Brep SubBrep(IEnumerable<int> faceIndices)
        {
            Brep b = new Brep();
            Dictionary<int, int> edgeMap = new Dictionary<int, int>();
            foreach (int fi in faceIndices)
            {
                BrepFace f = F[fi];
                BrepFace nf = new BrepFace(b, b.F.Count, (Surface)f.Srf.Duplicate()) { Rev = f.Rev, Untrimmed = f.Untrimmed };
                b.F.Add(nf);
                foreach (int li in f.LoopIdx)
                {
                    BrepLoop l = L[li];
                    BrepLoop nl = new BrepLoop(b, b.L.Count, nf.FaceIndex, l.LoopType);
                    b.L.Add(nl);
                    nf.LoopIdx.Add(nl.LoopIndex);
                    foreach (int ti in l.TrimIdx)
                    {
                        BrepTrim t = T[ti];
                        if (!edgeMap.TryGetValue(t.EdgeIdx, out int ne))
                        {
                            ne = b.E.Count;
                            edgeMap[t.EdgeIdx] = ne;
                            b.E.Add(new BrepEdge(b, ne, E[t.EdgeIdx].EdgeCurve.DuplicateCurve()));
                        }
                        BrepTrim nt = new BrepTrim(b, b.T.Count, ne, nl.LoopIndex, t.Rev);
                        b.T.Add(nt);
                        b.E[ne].TrimIdx.Add(nt.TrimIndex);
                        nl.TrimIdx.Add(nt.TrimIndex);
                    }
                }
            }
            b.RebuildVertices(1e-6);
            return b;
        }

        // Makes neighbouring faces agree in orientation (a shared edge runs opposite ways in the two faces).
        internal void UnifyOrientation()
        {
            bool[] seen = new bool[F.Count];
            for (int s = 0; s < F.Count; s++)
            {
                if (seen[s])
                    continue;
                seen[s] = true;
                Queue<int> q = new Queue<int>();
                q.Enqueue(s);
                while (q.Count > 0)
                {
                    int f = q.Dequeue();
                    foreach (int li in F[f].LoopIdx)
                    {
                        foreach (int ti in L[li].TrimIdx)
                        {
                            BrepTrim t = T[ti];
                            BrepEdge e = E[t.EdgeIdx];
                            if (e.TrimIdx.Count != 2)
                                continue;
                            BrepTrim o = T[e.TrimIdx[0] == ti ? e.TrimIdx[1] : e.TrimIdx[0]];
                            int g = L[o.LoopIdx].FaceIdx;
                            if (seen[g])
                                continue;
                            seen[g] = true;
                            bool dirA = t.Rev ^ F[f].Rev, dirB = o.Rev ^ F[g].Rev;
                            if (dirA == dirB)
                                F[g].Rev = !F[g].Rev;
                            q.Enqueue(g);
                        }
                    }
                }
            }
            Changed();
        }

        internal void OrientOutward()
        {
            if (IsSolid && SignedVolume(out Point3d _) < 0)
                Flip();
        }

        // Triangles of all faces, oriented with the face normals.
        internal List<Point3d[]> Triangles(MeshingParameters mp = null)
        {
            List<Point3d[]> tris = new List<Point3d[]>();
            foreach (BrepFace f in F)
                tris.AddRange(f.Triangles(mp));
            return tris;
        }

        internal double SignedVolume(out Point3d centroid)
        {
            double vol = 0, cx = 0, cy = 0, cz = 0;
            foreach (Point3d[] t in Triangles())
            {
                double v = FacetMath.SignedTetVolume(t[0], t[1], t[2]);
                vol += v;
                cx += v * (t[0].X + t[1].X + t[2].X) / 4;
                cy += v * (t[0].Y + t[1].Y + t[2].Y) / 4;
                cz += v * (t[0].Z + t[1].Z + t[2].Z) / 4;
            }
            centroid = vol != 0 ? new Point3d(cx / vol, cy / vol, cz / vol) : Point3d.Unset;
            return vol;
        }

        // ---- GeometryBase -----------------------------------------------------------------

        public Brep DuplicateBrep()
        {
            Brep b = SubBrep(Enumerable.Range(0, F.Count));
            return b;
        }

        public override GeometryBase Duplicate()
        {
            return DuplicateBrep();
        }

        public override bool Transform(Transform xform)
        {
            bool mirror = FacetMath.Determinant(xform) < 0;
            foreach (BrepFace f in F)
            {
                f.Srf.Transform(xform);
                if (mirror)
                    f.Rev = !f.Rev;
            }
            foreach (BrepEdge e in E)
                e.EdgeCurve.Transform(xform);
            foreach (BrepVertex v in Vx)
                v.Location = FacetMath.Apply(xform, v.Location);
            Changed();
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            // The accurate flag is ignored: the box always comes from the cached face
            // tessellations and sampled edge points, so it can differ slightly from the exact box
            // that RhinoCommon gives when accurate is true.
            List<Point3d> pts = new List<Point3d>();
            foreach (BrepFace f in F)
                pts.AddRange(f.Tessellation(null).V);
            foreach (BrepEdge e in E)
                pts.AddRange(e.EdgePoints());
            return FacetMath.Bounds(pts);
        }

        public void Flip()
        {
            foreach (BrepFace f in F)
                f.Rev = !f.Rev;
            Changed();
        }

        public void Compact()
        {
            CompactEdges();
            RebuildVertices(1e-6);
        }

        public Curve[] DuplicateEdgeCurves()
        {
            return E.Select(e => e.DuplicateCurve()).ToArray();
        }

        public override string ToString()
        {
            return $"Brep {F.Count} faces {E.Count} edges";
        }
    }

    public class BrepVertex
    {
        internal readonly Brep Owner;
        internal readonly List<int> EdgeIdx = new List<int>();

        internal BrepVertex(Brep owner, int index, Point3d location)
        {
            Owner = owner;
            VertexIndex = index;
            Location = location;
        }

        public int VertexIndex { get; }
        public Point3d Location { get; internal set; }
    }

    public class BrepFace : Surface
    {
        internal readonly Brep Owner;
        internal Surface Srf;
        internal bool Rev;
        internal bool Untrimmed;
        internal readonly List<int> LoopIdx = new List<int>();
        internal Mesh Cache;
        private Mesh triangleSource;
        private List<Point3d[]> triangles;

        internal BrepFace(Brep owner, int index, Surface srf)
        {
            Owner = owner;
            FaceIndex = index;
            Srf = srf;
        }

        public enum ShrinkDisableSide
        {
            ShrinkAllSides = 0,
            DoNotShrinkSouthSide = 1,
            DoNotShrinkEastSide = 2,
            DoNotShrinkNorthSide = 4,
            DoNotShrinkWestSide = 8
        }

        public int FaceIndex { get; internal set; }
        public bool IsSurface => Untrimmed;
        public BrepLoopList Loops => new BrepLoopList(Owner, LoopIdx);
        public BrepLoop OuterLoop => LoopIdx.Select(i => Owner.L[i]).FirstOrDefault(l => l.LoopType == BrepLoopType.Outer);

        public override Interval Domain(int direction)
        {
            return Srf.Domain(direction);
        }

        public override int Degree(int direction)
        {
            return Srf.Degree(direction);
        }

        public override Point3d PointAt(double u, double v)
        {
            return Srf.PointAt(u, v);
        }

        internal override int LinearSpans(int direction)
        {
            return Srf.LinearSpans(direction);
        }

        public override Vector3d NormalAt(double u, double v)
        {
            Vector3d n = Srf.NormalAt(u, v);
            return Rev ? -n : n;
        }

        public override bool TryGetPlane(out Plane plane, double tolerance)
        {
            if (Srf is PlaneSurface ps)
            {
                plane = ps.Frame;
                return true;
            }
            // A trimmed face on a non-plane surface counts as planar here when its cached
            // tessellation lies within the tolerance of a plane fitted to its outer loop;
            // RhinoCommon instead tests the underlying surface itself.
            if (!Untrimmed)
            {
                List<Point3d> pts = Tessellation(null).V;
                plane = FacetMath.FitPlane(OuterPoints());
                if (plane.IsValid && FacetMath.MaxPlaneDeviation(pts, plane) <= Math.Max(tolerance, 1e-9))
                    return true;
            }
            return Srf.TryGetPlane(out plane, tolerance);
        }

        public override bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            return Srf.ClosestPoint(testPoint, out u, out v);
        }

        public override NurbsSurface ToNurbsSurface()
        {
            return Srf.ToNurbsSurface();
        }

        public Surface UnderlyingSurface()
        {
            return Srf;
        }

        public override Brep ToBrep()
        {
            return DuplicateFace(false);
        }

        public Brep DuplicateFace(bool duplicateMeshes)
        {
            // The duplicateMeshes argument is ignored, so no render or analysis meshes are copied,
            // unlike RhinoCommon, which copies them when it is true.
            return Owner.SubBrep(new[] { FaceIndex });
        }

        public override GeometryBase Duplicate()
        {
            return DuplicateFace(false);
        }

        public override bool Transform(Transform xform)
        {
            Srf.Transform(xform);
            Cache = null;
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return FacetMath.Bounds(Tessellation(null).V);
        }

        public int[] AdjacentEdges()
        {
            return LoopIdx.SelectMany(l => Owner.L[l].TrimIdx).Select(t => Owner.T[t].EdgeIdx).Distinct().ToArray();
        }

        public int[] AdjacentFaces()
        {
            HashSet<int> r = new HashSet<int>();
            foreach (int e in AdjacentEdges())
            {
                foreach (int t in Owner.E[e].TrimIdx)
                {
                    int f = Owner.L[Owner.T[t].LoopIdx].FaceIdx;
                    if (f != FaceIndex)
                        r.Add(f);
                }
            }
            return r.OrderBy(x => x).ToArray();
        }

        // Loop points in loop order (trims reversed where needed).
        internal List<Point3d> LoopPoints(int loopIndex)
        {
            List<Point3d> pts = new List<Point3d>();
            foreach (int ti in Owner.L[loopIndex].TrimIdx)
            {
                BrepTrim t = Owner.T[ti];
                List<Point3d> s = Owner.E[t.EdgeIdx].EdgePoints().ToList();
                if (t.Rev)
                    s.Reverse();
                foreach (Point3d p in s)
                {
                    if (pts.Count == 0 || pts[pts.Count - 1].DistanceTo(p) > 1e-10)
                        pts.Add(p);
                }
            }
            if (pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) <= 1e-10)
                pts.RemoveAt(pts.Count - 1);
            return pts;
        }

        internal List<Point3d> OuterPoints()
        {
            BrepLoop o = OuterLoop;
            return o == null ? new List<Point3d>() : LoopPoints(o.LoopIndex);
        }

        internal bool IsPlanarFace(out Plane plane)
        {
            if (Srf is PlaneSurface ps)
            {
                plane = ps.Frame;
                return true;
            }
            plane = Plane.Unset;
            if (Untrimmed)
                return false;
            plane = FacetMath.FitPlane(OuterPoints());
            if (!plane.IsValid)
                return false;
            Vector3d sn = Srf.NormalAt(Srf.Domain(0).Mid, Srf.Domain(1).Mid);
            if (FacetMath.Dot(sn, plane.ZAxis) < 0)
                plane = new Plane(plane.Origin, -plane.ZAxis);
            return true;
        }

        // Mesh of the face (oriented with the face normal); planar faces triangulate their loops,
        // untrimmed surfaces are gridded over their domain.
        internal Mesh Tessellate(MeshingParameters mp)
        {
            mp = mp ?? MeshingParameters.Default;
            Mesh m;
            if (IsPlanarFace(out Plane plane))
            {
                List<List<Point3d>> loops = LoopIdx.Select(LoopPoints).Where(l => l.Count >= 3).ToList();
                List<Point3d> free = new List<Point3d>();
                if (mp.MaximumEdgeLength > 0 && !mp.SimplePlanes)
                {
                    double h = mp.MaximumEdgeLength;
                    loops = loops.Select(l => Densify(l, h)).ToList();
                    BoundingBox bb = FacetMath.Bounds(loops[0].Select(p =>
                    {
                        FacetMath.ToPlane(plane, p, out double x, out double y);
                        return new Point3d(x, y, 0);
                    }));
                    int nx = (int)Math.Ceiling((bb.Max.X - bb.Min.X) / h), ny = (int)Math.Ceiling((bb.Max.Y - bb.Min.Y) / h);
                    if ((long)nx * ny < 250000)
                    {
                        for (int i = 1; i < nx; i++)
                            for (int j = 1; j < ny; j++)
                                free.Add(plane.Origin + FacetMath.Unit(plane.XAxis) * (bb.Min.X + (bb.Max.X - bb.Min.X) * i / nx) + FacetMath.Unit(plane.YAxis) * (bb.Min.Y + (bb.Max.Y - bb.Min.Y) * j / ny));
                        double clear = h * 0.3;
                        free = free.Where(p => loops.All(l => MinDistanceToLoop(p, l) > clear)).ToList();
                    }
                }
                m = loops.Count == 0 ? new Mesh() : FacetMath.TriangulateRegion(loops, free, plane) ?? new Mesh();
            }
            else
            {
                m = GridMesh(mp);
            }
            if (Rev)
                m.Flip(true, true, true);
            m.Normals.ComputeNormals();
            return m;
        }

        private static double MinDistanceToLoop(Point3d p, List<Point3d> loop)
        {
            double d = double.MaxValue;
            for (int i = 0; i < loop.Count; i++)
                d = Math.Min(d, FacetMath.ClosestOnSegment(p, loop[i], loop[(i + 1) % loop.Count], out double _).DistanceTo(p));
            return d;
        }

        private static List<Point3d> Densify(List<Point3d> loop, double h)
        {
            List<Point3d> r = new List<Point3d>();
            for (int i = 0; i < loop.Count; i++)
            {
                Point3d a = loop[i], b = loop[(i + 1) % loop.Count];
                int n = Math.Min(1000, Math.Max(1, (int)Math.Ceiling(a.DistanceTo(b) / h)));
                for (int k = 0; k < n; k++)
                    r.Add(a + (b - a) * ((double)k / n));
            }
            return r;
        }

        private double[] GridParameters(int direction, MeshingParameters mp)
        {
            Interval d = Srf.Domain(direction);
            if (Srf.LinearSpans(direction) > 0 && Srf is NurbsSurface ns)
                return ns.SpanParameters(direction);
            Interval o = Srf.Domain(1 - direction);
            double extent = 0;
            Point3d prev = Point3d.Unset;
            for (int i = 0; i <= 8; i++)
            {
                double t = d.Min + (d.Max - d.Min) * i / 8;
                Point3d p = direction == 0 ? Srf.PointAt(t, o.Mid) : Srf.PointAt(o.Mid, t);
                if (i > 0)
                    extent += p.DistanceTo(prev);
                prev = p;
            }
            int n = Math.Max(mp.Divisions(extent), mp.GridMinCount <= 2 ? 4 : 8);
            double tol = mp.Tolerance > 0 ? mp.Tolerance : mp.MinimumTolerance;
            while (tol > 0 && n < 200 && (mp.GridMaxCount <= 0 || n < mp.GridMaxCount) && ChordDeviation(direction, n, o.Mid) > tol)
                n *= 2;
            double[] r = new double[n + 1];
            for (int i = 0; i <= n; i++)
                r[i] = d.Min + (d.Max - d.Min) * i / n;
            return r;
        }

        // Largest distance between the surface and the chords of n even spans along a direction.
        private double ChordDeviation(int direction, int n, double other)
        {
            Interval d = Srf.Domain(direction);
            Func<double, Point3d> at = t => direction == 0 ? Srf.PointAt(t, other) : Srf.PointAt(other, t);
            double dev = 0;
            for (int i = 0; i < n; i++)
            {
                double t0 = d.Min + (d.Max - d.Min) * i / n, t1 = d.Min + (d.Max - d.Min) * (i + 1) / n;
                Point3d a = at(t0), b = at(t1), m = at((t0 + t1) / 2);
                dev = Math.Max(dev, FacetMath.ClosestOnSegment(m, a, b, out double _).DistanceTo(m));
            }
            return dev;
        }

        private Mesh GridMesh(MeshingParameters mp)
        {
            double[] us = GridParameters(0, mp), vs = GridParameters(1, mp);
            Mesh m = new Mesh();
            for (int i = 0; i < us.Length; i++)
                for (int j = 0; j < vs.Length; j++)
                    m.V.Add(Srf.PointAt(us[i], vs[j]));
            for (int i = 0; i + 1 < us.Length; i++)
            {
                for (int j = 0; j + 1 < vs.Length; j++)
                {
                    int a = i * vs.Length + j, b = (i + 1) * vs.Length + j, c = b + 1, d = a + 1;
                    List<int> q = new List<int>();
                    foreach (int k in new[] { a, b, c, d })
                    {
                        if (q.Count == 0 || m.V[q[q.Count - 1]].DistanceTo(m.V[k]) > 1e-12)
                            q.Add(k);
                    }
                    if (q.Count > 1 && m.V[q[0]].DistanceTo(m.V[q[q.Count - 1]]) <= 1e-12)
                        q.RemoveAt(q.Count - 1);
                    if (q.Count == 4)
                        m.F.Add(new MeshFace(q[0], q[1], q[2], q[3]));
                    else if (q.Count == 3)
                        m.F.Add(new MeshFace(q[0], q[1], q[2]));
                }
            }
            m.Weld(Math.PI);
            return m;
        }

        internal Mesh Tessellation(MeshingParameters mp)
        {
            if (mp != null)
                return Tessellate(mp);
            if (Cache == null)
                Cache = Tessellate(new MeshingParameters { GridMinCount = 16 });
            return Cache;
        }

        internal BoundingBox Bounds()
        {
            return FacetMath.Bounds(Tessellation(null).V);
        }

        internal List<Point3d[]> Triangles(MeshingParameters mp)
        {
            Mesh m = Tessellation(mp);
            if (mp == null && triangleSource == m)
                return triangles;
            List<Point3d[]> r = m.Triangles().Select(t => new[] { m.V[t[0]], m.V[t[1]], m.V[t[2]] }).ToList();
            if (mp == null)
            {
                triangleSource = m;
                triangles = r;
            }
            return r;
        }

        public bool ShrinkFace(ShrinkDisableSide disableSide)
        {
            if (Srf is PlaneSurface ps)
            {
                double x0 = double.MaxValue, x1 = double.MinValue, y0 = double.MaxValue, y1 = double.MinValue;
                foreach (Point3d p in OuterPoints())
                {
                    FacetMath.ToPlane(ps.Frame, p, out double x, out double y);
                    x0 = Math.Min(x0, x);
                    x1 = Math.Max(x1, x);
                    y0 = Math.Min(y0, y);
                    y1 = Math.Max(y1, y);
                }
                if (x0 > x1)
                    return false;
                if ((disableSide & ShrinkDisableSide.DoNotShrinkWestSide) != 0)
                    x0 = ps.X.Min;
                if ((disableSide & ShrinkDisableSide.DoNotShrinkEastSide) != 0)
                    x1 = ps.X.Max;
                if ((disableSide & ShrinkDisableSide.DoNotShrinkSouthSide) != 0)
                    y0 = ps.Y.Min;
                if ((disableSide & ShrinkDisableSide.DoNotShrinkNorthSide) != 0)
                    y1 = ps.Y.Max;
                ps.X = new Interval(x0, x1);
                ps.Y = new Interval(y0, y1);
            }
            // Faces on any other kind of surface are left unchanged and still report success,
            // unlike RhinoCommon, which shrinks the underlying surface of any face toward its
            // trimming loops.
            return true;
        }
    }

    public class BrepEdge : CurveProxy
    {
        internal readonly Brep Owner;
        internal int V0;
        internal int V1;
        internal readonly List<int> TrimIdx = new List<int>();
        internal List<Point3d> Samples;

        internal BrepEdge(Brep owner, int index, Curve curve) : base(curve)
        {
            Owner = owner;
            EdgeIndex = index;
        }

        public int EdgeIndex { get; internal set; }
        public Brep Brep => Owner;
        public Curve EdgeCurve => ProxyCurve;
        public int TrimCount => TrimIdx.Count;

        internal void SetCurve(Curve curve)
        {
            ProxyCurve = curve;
            Samples = null;
        }

        internal List<Point3d> EdgePoints()
        {
            if (Samples == null)
                Samples = FacetMath.Sample(ProxyCurve);
            return Samples;
        }

        public int[] AdjacentFaces()
        {
            return TrimIdx.Select(t => Owner.L[Owner.T[t].LoopIdx].FaceIdx).ToArray();
        }

        public int[] TrimIndices()
        {
            return TrimIdx.ToArray();
        }

        // 1 when the other edge runs the same way over the same points, -1 when reversed, 0 otherwise.
        internal int Matches(BrepEdge other, double tol)
        {
            Point3d a0 = PointAtStart, a1 = PointAtEnd, b0 = other.PointAtStart, b1 = other.PointAtEnd;
            int dir = 0;
            if (a0.DistanceTo(b0) <= tol && a1.DistanceTo(b1) <= tol)
                dir = 1;
            else if (a0.DistanceTo(b1) <= tol && a1.DistanceTo(b0) <= tol)
                dir = -1;
            if (dir == 0)
                return 0;
            List<Point3d> pb = other.EdgePoints();
            foreach (double f in new[] { 0.25, 0.5, 0.75 })
            {
                Point3d m = PointAt(Domain.Min + (Domain.Max - Domain.Min) * f);
                double d = double.MaxValue;
                for (int i = 0; i + 1 < pb.Count; i++)
                    d = Math.Min(d, FacetMath.ClosestOnSegment(m, pb[i], pb[i + 1], out double _).DistanceTo(m));
                if (pb.Count == 1)
                    d = m.DistanceTo(pb[0]);
                if (d > tol * 10)
                    return 0;
            }
            return dir;
        }
    }

    public class BrepLoop
    {
        internal readonly Brep Owner;
        internal int FaceIdx;
        internal readonly List<int> TrimIdx = new List<int>();

        internal BrepLoop(Brep owner, int index, int face, BrepLoopType type)
        {
            Owner = owner;
            LoopIndex = index;
            FaceIdx = face;
            LoopType = type;
        }

        public int LoopIndex { get; internal set; }
        public BrepLoopType LoopType { get; internal set; }
        public BrepTrimList Trims => new BrepTrimList(Owner, TrimIdx);

        // The loop's edges joined head to tail in loop order.
        public Curve To3dCurve()
        {
            List<Curve> parts = new List<Curve>();
            foreach (int ti in TrimIdx)
            {
                BrepTrim t = Owner.T[ti];
                Curve c = Owner.E[t.EdgeIdx].DuplicateCurve();
                if (t.Rev)
                    c.Reverse();
                parts.Add(c);
            }
            if (parts.Count == 0)
                return null;
            if (parts.Count == 1)
                return parts[0];
            List<Point3d> pts = new List<Point3d>();
            bool polyline = true;
            foreach (Curve c in parts)
            {
                if (!c.TryGetPolyline(out Polyline pl))
                {
                    polyline = false;
                    break;
                }
                foreach (Point3d p in pl)
                {
                    if (pts.Count == 0 || pts[pts.Count - 1].DistanceTo(p) > 1e-10)
                        pts.Add(p);
                }
            }
            if (polyline)
                return new PolylineCurve(pts);
            PolyCurve pc = new PolyCurve();
            foreach (Curve c in parts)
                pc.Append(c);
            return pc;
        }
    }

    public class BrepTrim
    {
        internal readonly Brep Owner;
        internal int EdgeIdx;
        internal int LoopIdx;
        internal bool Rev;

        internal BrepTrim(Brep owner, int index, int edge, int loop, bool reversed)
        {
            Owner = owner;
            TrimIndex = index;
            EdgeIdx = edge;
            LoopIdx = loop;
            Rev = reversed;
        }

        public int TrimIndex { get; internal set; }
        public BrepEdge Edge => EdgeIdx >= 0 ? Owner.E[EdgeIdx] : null;
        public BrepLoop Loop => Owner.L[LoopIdx];
    }
}

namespace Rhino.Geometry.Collections
{
    public class BrepFaceList : IEnumerable<BrepFace>
    {
        private readonly Brep brep;

        internal BrepFaceList(Brep brep)
        {
            this.brep = brep;
        }

        public int Count => brep.F.Count;
        public BrepFace this[int index] => brep.F[index];

        public bool ShrinkFaces()
        {
            bool ok = true;
            foreach (BrepFace f in brep.F)
                ok &= f.ShrinkFace(BrepFace.ShrinkDisableSide.ShrinkAllSides);
            brep.Changed();
            return ok;
        }

        // Faces on degree-1 control nets are cut apart along the rows where the net bends.
        public bool SplitKinkyFaces(double kinkTolerance)
        {
            return brep.SplitFacesAtKinks(kinkTolerance);
        }

        public bool SplitKinkyFaces()
        {
            return SplitKinkyFaces(Math.PI / 180);
        }

        public bool SplitFacesAtTangents()
        {
            return brep.SplitFacesAtKinks(1e-6);
        }

        public IEnumerator<BrepFace> GetEnumerator()
        {
            return brep.F.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        private readonly Brep brep;

        internal BrepEdgeList(Brep brep)
        {
            this.brep = brep;
        }

        public int Count => brep.E.Count;
        public BrepEdge this[int index] => brep.E[index];

        // Splits an edge at the given parameters; the first piece keeps the edge's index, the
        // others are appended at the end. Returns the number of new edges.
        public int SplitEdgeAtParameters(int edgeIndex, IEnumerable<double> edgeParameters)
        {
            return brep.SplitEdge(edgeIndex, edgeParameters);
        }

        public IEnumerator<BrepEdge> GetEnumerator()
        {
            return brep.E.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class BrepLoopList : IEnumerable<BrepLoop>
    {
        private readonly Brep brep;
        private readonly List<int> indices;

        internal BrepLoopList(Brep brep, List<int> indices = null)
        {
            this.brep = brep;
            this.indices = indices;
        }

        public int Count => indices?.Count ?? brep.L.Count;
        public BrepLoop this[int index] => brep.L[indices == null ? index : indices[index]];

        public IEnumerator<BrepLoop> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class BrepTrimList : IEnumerable<BrepTrim>
    {
        private readonly Brep brep;
        private readonly List<int> indices;

        internal BrepTrimList(Brep brep, List<int> indices = null)
        {
            this.brep = brep;
            this.indices = indices;
        }

        public int Count => indices?.Count ?? brep.T.Count;
        public BrepTrim this[int index] => brep.T[indices == null ? index : indices[index]];

        public IEnumerator<BrepTrim> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
