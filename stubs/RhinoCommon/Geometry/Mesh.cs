// Stand-in for the CAD program's SDK: polygon meshes (vertices, faces, normals, topology, ngons) computed for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public struct MeshFace
    {
        public MeshFace(int a, int b, int c) : this(a, b, c, c)
        {
        }

        public MeshFace(int a, int b, int c, int d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public int A { get; set; }

        public int B { get; set; }

        public int C { get; set; }

        public int D { get; set; }

        public bool IsTriangle => C == D;

        public bool IsQuad => C != D;

        public static MeshFace Unset => new MeshFace(-1, -1, -1, -1);

        public bool IsValid()
        {
            if (A < 0 || B < 0 || C < 0 || D < 0 || A == B || B == C || C == A)
                return false;
            return IsTriangle || (D != A && D != B);
        }

        public bool IsValid(int vertexCount)
        {
            return IsValid() && A < vertexCount && B < vertexCount && C < vertexCount && D < vertexCount;
        }

        public MeshFace Flip()
        {
            return IsTriangle ? new MeshFace(A, C, B) : new MeshFace(A, D, C, B);
        }

        internal int[] Corners()
        {
            return IsTriangle ? new[] { A, B, C } : new[] { A, B, C, D };
        }

        public override string ToString()
        {
            return IsTriangle ? $"T({A},{B},{C})" : $"Q({A},{B},{C},{D})";
        }
    }

    public class MeshingParameters
    {
        public MeshingParameters()
        {
        }

        public bool ComputeCurvature { get; set; }

        public double GridAmplification { get; set; } = 1.0;

        public double GridAngle { get; set; } = Math.PI / 9;

        public double GridAspectRatio { get; set; } = 6.0;

        public int GridMaxCount { get; set; }

        public int GridMinCount { get; set; } = 8;

        public bool JaggedSeams { get; set; }

        public double MaximumEdgeLength { get; set; }

        public double MinimumEdgeLength { get; set; } = 0.0001;

        public double MinimumTolerance { get; set; }

        public bool RefineGrid { get; set; } = true;

        public double RelativeTolerance { get; set; }

        public bool SimplePlanes { get; set; }

        public double Tolerance { get; set; }

        public static MeshingParameters Minimal => new MeshingParameters { GridMinCount = 2, GridAngle = 0, RefineGrid = false, SimplePlanes = true, JaggedSeams = true };

        public static MeshingParameters Default => new MeshingParameters();

        public static MeshingParameters QualityRenderMesh => new MeshingParameters { GridMinCount = 16, Tolerance = 0.01, GridAngle = Math.PI / 18 };

        // Grid divisions along a direction of a face of the given length: at least the minimum
        // count (amplified), short enough for the maximum edge length, and no shorter than the
        // minimum edge length.
        internal int Divisions(double extent)
        {
            int n = Math.Max(1, (int)Math.Round(Math.Max(1, GridMinCount) * (GridAmplification > 0 ? GridAmplification : 1)));
            if (MaximumEdgeLength > 0 && extent > 0)
                n = Math.Max(n, (int)Math.Ceiling(extent / MaximumEdgeLength));
            if (MinimumEdgeLength > 0 && extent > 0)
                n = Math.Min(n, Math.Max(1, (int)Math.Floor(extent / MinimumEdgeLength)));
            if (GridMaxCount > 0)
                n = Math.Min(n, Math.Max(1, GridMaxCount));
            return Math.Min(n, 200);
        }
    }

    /// <summary>
    /// This stub carries no settings. RhinoCommon's QuadRemeshParameters holds options such as the
    /// target quad count.
    /// </summary>
    public class QuadRemeshParameters
    {
    }

    public class MeshNgon
    {
        private readonly uint[] vertices;
        private readonly uint[] faces;

        private MeshNgon(IEnumerable<int> vertexIndices, IEnumerable<int> faceIndices)
        {
            vertices = vertexIndices.Select(i => (uint)i).ToArray();
            faces = faceIndices.Select(i => (uint)i).ToArray();
        }

        public static MeshNgon Create(IList<int> meshVertexIndexList, IList<int> meshFaceIndexList)
        {
            return new MeshNgon(meshVertexIndexList, meshFaceIndexList);
        }

        public uint[] BoundaryVertexIndexList()
        {
            return (uint[])vertices.Clone();
        }

        public uint[] FaceIndexList()
        {
            return (uint[])faces.Clone();
        }

        internal MeshNgon Offset(int vertexOffset, int faceOffset)
        {
            return new MeshNgon(vertices.Select(v => (int)v + vertexOffset), faces.Select(f => (int)f + faceOffset));
        }
    }

    public class PointCloud : GeometryBase
    {
        private readonly List<Point3d> points = new List<Point3d>();
        private readonly List<Color> colors = new List<Color>();

        public PointCloud()
        {
        }

        public int Count => points.Count;

        public void Add(Point3d point, Color color)
        {
            points.Add(point);
            colors.Add(color);
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < points.Count; i++)
            {
                Point3d p = points[i];
                p.Transform(xform);
                points[i] = p;
            }
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return FacetMath.Bounds(points);
        }

        public override GeometryBase Duplicate()
        {
            PointCloud pc = new PointCloud();
            pc.points.AddRange(points);
            pc.colors.AddRange(colors);
            return pc;
        }
    }

    public class Mesh : GeometryBase
    {
        internal readonly List<Point3d> V = new List<Point3d>();
        internal readonly List<MeshFace> F = new List<MeshFace>();
        internal readonly List<Vector3f> N = new List<Vector3f>();
        internal readonly List<Vector3f> FN = new List<Vector3f>();
        internal readonly List<Color> Col = new List<Color>();
        internal readonly List<MeshNgon> G = new List<MeshNgon>();
        private MeshTopologyVertexList topologyVertices;
        private MeshTopologyEdgeList topologyEdges;

        public Mesh()
        {
        }

        public MeshVertexList Vertices => new MeshVertexList(this);

        public MeshFaceList Faces => new MeshFaceList(this);

        public MeshVertexNormalList Normals => new MeshVertexNormalList(this);

        public MeshFaceNormalList FaceNormals => new MeshFaceNormalList(this);

        public MeshVertexColorList VertexColors => new MeshVertexColorList(this);

        public MeshNgonList Ngons => new MeshNgonList(this);

        public MeshTopologyVertexList TopologyVertices
        {
            get
            {
                if (topologyVertices == null)
                    BuildTopology();
                return topologyVertices;
            }
        }

        public MeshTopologyEdgeList TopologyEdges
        {
            get
            {
                if (topologyEdges == null)
                    BuildTopology();
                return topologyEdges;
            }
        }

        public override bool IsValid
        {
            get
            {
                if (V.Count == 0 || F.Count == 0)
                    return false;
                foreach (MeshFace f in F)
                {
                    if (!f.IsValid(V.Count))
                        return false;
                }
                return true;
            }
        }

        public bool IsClosed
        {
            get
            {
                if (F.Count == 0)
                    return false;
                MeshTopologyEdgeList te = TopologyEdges;
                for (int i = 0; i < te.Count; i++)
                {
                    if (te.FaceCount(i) < 2)
                        return false;
                }
                return true;
            }
        }

        internal void Changed()
        {
            topologyVertices = null;
            topologyEdges = null;
            if (FN.Count != F.Count)
                FN.Clear();
        }

        internal Point3d[] FacePoints(int faceIndex)
        {
            MeshFace f = F[faceIndex];
            return f.IsTriangle ? new[] { V[f.A], V[f.B], V[f.C] } : new[] { V[f.A], V[f.B], V[f.C], V[f.D] };
        }

        // A face's normal scaled with its size (for a quad, the cross product of its diagonals).
        internal Vector3d FaceAreaNormal(int faceIndex)
        {
            MeshFace f = F[faceIndex];
            return f.IsTriangle ? Vector3d.CrossProduct(V[f.B] - V[f.A], V[f.C] - V[f.A]) : Vector3d.CrossProduct(V[f.C] - V[f.A], V[f.D] - V[f.B]);
        }

        internal Vector3d FaceNormal(int faceIndex)
        {
            Vector3d n = FaceAreaNormal(faceIndex);
            n.Unitize();
            return n;
        }

        // Each face as one or two triangles of vertex indices (quads split along A-C).
        internal IEnumerable<int[]> Triangles()
        {
            for (int i = 0; i < F.Count; i++)
            {
                MeshFace f = F[i];
                yield return new[] { f.A, f.B, f.C, i };
                if (f.IsQuad)
                    yield return new[] { f.A, f.C, f.D, i };
            }
        }

        private void BuildTopology()
        {
            int[] vertexToTopo = new int[V.Count];
            List<List<int>> topoToVertices = new List<List<int>>();
            Dictionary<Point3d, int> map = new Dictionary<Point3d, int>();
            for (int i = 0; i < V.Count; i++)
            {
                if (!map.TryGetValue(V[i], out int t))
                {
                    t = topoToVertices.Count;
                    map[V[i]] = t;
                    topoToVertices.Add(new List<int>());
                }
                topoToVertices[t].Add(i);
                vertexToTopo[i] = t;
            }
            List<IndexPair> edges = new List<IndexPair>();
            List<List<int>> edgeFaces = new List<List<int>>();
            List<int[]> faceEdges = new List<int[]>();
            Dictionary<long, int> edgeMap = new Dictionary<long, int>();
            for (int fi = 0; fi < F.Count; fi++)
            {
                int[] c = F[fi].Corners();
                int[] fe = new int[c.Length];
                for (int k = 0; k < c.Length; k++)
                {
                    int a = vertexToTopo[c[k]], b = vertexToTopo[c[(k + 1) % c.Length]];
                    long key = ((long)Math.Min(a, b) << 32) | (uint)Math.Max(a, b);
                    if (!edgeMap.TryGetValue(key, out int e))
                    {
                        e = edges.Count;
                        edgeMap[key] = e;
                        edges.Add(new IndexPair(a, b));
                        edgeFaces.Add(new List<int>());
                    }
                    if (!edgeFaces[e].Contains(fi))
                        edgeFaces[e].Add(fi);
                    fe[k] = e;
                }
                faceEdges.Add(fe);
            }
            topologyVertices = new MeshTopologyVertexList(this, vertexToTopo, topoToVertices, edges);
            topologyEdges = new MeshTopologyEdgeList(this, topologyVertices, edges, edgeFaces, edgeMap, faceEdges);
        }

        public Mesh DuplicateMesh()
        {
            Mesh m = new Mesh();
            m.V.AddRange(V);
            m.F.AddRange(F);
            m.N.AddRange(N);
            m.FN.AddRange(FN);
            m.Col.AddRange(Col);
            m.G.AddRange(G);
            return m;
        }

        public override GeometryBase Duplicate()
        {
            return DuplicateMesh();
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < V.Count; i++)
            {
                Point3d p = V[i];
                p.Transform(xform);
                V[i] = p;
            }
            if (FacetMath.Determinant(xform) < 0)
            {
                for (int i = 0; i < F.Count; i++)
                    F[i] = F[i].Flip();
            }
            Changed();
            if (N.Count > 0)
                Normals.ComputeNormals();
            if (FN.Count > 0)
                FaceNormals.ComputeFaceNormals();
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return FacetMath.Bounds(V);
        }

        public void Append(Mesh other)
        {
            if (other == null)
                return;
            int vo = V.Count, fo = F.Count;
            bool normals = N.Count == V.Count && other.N.Count == other.V.Count;
            bool colors = Col.Count == V.Count && other.Col.Count == other.V.Count && Col.Count > 0;
            V.AddRange(other.V);
            foreach (MeshFace f in other.F)
                F.Add(new MeshFace(f.A + vo, f.B + vo, f.C + vo, f.D + vo));
            if (normals)
                N.AddRange(other.N);
            else
                N.Clear();
            if (colors)
                Col.AddRange(other.Col);
            else
                Col.Clear();
            foreach (MeshNgon g in other.G)
                G.Add(g.Offset(vo, fo));
            FN.Clear();
            Changed();
        }

        public void Append(IEnumerable<Mesh> meshes)
        {
            foreach (Mesh m in meshes)
                Append(m);
        }

        public bool Compact()
        {
            List<MeshFace> faces = F.Where(f => f.IsValid(V.Count)).ToList();
            int[] remap = Enumerable.Repeat(-1, V.Count).ToArray();
            List<Point3d> nv = new List<Point3d>();
            List<Vector3f> nn = new List<Vector3f>();
            List<Color> nc = new List<Color>();
            bool hasN = N.Count == V.Count, hasC = Col.Count == V.Count;
            // Unreferenced vertices go; the others keep their order, as the SDK's Compact does.
            bool[] used = new bool[V.Count];
            foreach (MeshFace f in faces)
                foreach (int c in f.Corners())
                    used[c] = true;
            for (int c = 0; c < V.Count; c++)
            {
                if (!used[c])
                    continue;
                remap[c] = nv.Count;
                nv.Add(V[c]);
                if (hasN)
                    nn.Add(N[c]);
                if (hasC)
                    nc.Add(Col[c]);
            }
            if (faces.Count != F.Count || nv.Count != V.Count)
                G.Clear();
            F.Clear();
            foreach (MeshFace f in faces)
                F.Add(new MeshFace(remap[f.A], remap[f.B], remap[f.C], remap[f.D]));
            V.Clear();
            V.AddRange(nv);
            N.Clear();
            N.AddRange(nn);
            Col.Clear();
            Col.AddRange(nc);
            FN.Clear();
            Changed();
            return true;
        }

        public void Flip(bool vertexNormals, bool faceNormals, bool faceOrientation)
        {
            if (vertexNormals)
            {
                for (int i = 0; i < N.Count; i++)
                    N[i] = new Vector3f(-N[i].X, -N[i].Y, -N[i].Z);
            }
            if (faceNormals)
            {
                for (int i = 0; i < FN.Count; i++)
                    FN[i] = new Vector3f(-FN[i].X, -FN[i].Y, -FN[i].Z);
            }
            if (faceOrientation)
            {
                for (int i = 0; i < F.Count; i++)
                    F[i] = F[i].Flip();
                Changed();
            }
        }

        // Merges coincident vertices whose normals differ by no more than the given angle (radians).

        public void Weld(double angleToleranceRadians)
        {
            if (N.Count != V.Count)
                Normals.ComputeNormals();
            MeshTopologyVertexList tv = TopologyVertices;
            int[] remap = Enumerable.Range(0, V.Count).ToArray();
            double cosTol = Math.Cos(Math.Min(Math.PI, Math.Max(0, angleToleranceRadians)));
            for (int t = 0; t < tv.Count; t++)
            {
                int[] vs = tv.MeshVertexIndices(t);
                for (int i = 0; i < vs.Length; i++)
                {
                    if (remap[vs[i]] != vs[i])
                        continue;
                    for (int j = i + 1; j < vs.Length; j++)
                    {
                        if (remap[vs[j]] != vs[j])
                            continue;
                        Vector3f a = N[vs[i]], b = N[vs[j]];
                        double dot = a.X * b.X + a.Y * b.Y + a.Z * b.Z;
                        if (angleToleranceRadians >= Math.PI || dot >= cosTol - 1e-12)
                            remap[vs[j]] = vs[i];
                    }
                }
            }
            for (int i = 0; i < F.Count; i++)
            {
                MeshFace f = F[i];
                F[i] = new MeshFace(remap[f.A], remap[f.B], remap[f.C], remap[f.D]);
            }
            Compact();
            Normals.ComputeNormals();
        }

        public Polyline[] GetNakedEdges()
        {
            MeshTopologyEdgeList te = TopologyEdges;
            MeshTopologyVertexList tv = TopologyVertices;
            List<FacetMath.Seg> segs = new List<FacetMath.Seg>();
            for (int i = 0; i < te.Count; i++)
            {
                if (te.FaceCount(i) == 1)
                {
                    IndexPair ip = te.GetTopologyVertices(i);
                    segs.Add(new FacetMath.Seg(FacetMath.P(tv[ip.I]), FacetMath.P(tv[ip.J])));
                }
            }
            if (segs.Count == 0)
                return null;
            return FacetMath.Chain(segs, 0).Select(l => new Polyline(l)).ToArray();
        }

        public IEnumerable<MeshNgon> GetNgonAndFacesEnumerable()
        {
            HashSet<int> used = new HashSet<int>();
            foreach (MeshNgon g in G)
            {
                foreach (uint f in g.FaceIndexList())
                    used.Add((int)f);
                yield return g;
            }
            for (int i = 0; i < F.Count; i++)
            {
                if (!used.Contains(i))
                    yield return MeshNgon.Create(F[i].Corners(), new[] { i });
            }
        }

        public int ClosestPoint(Point3d testPoint, out Point3d pointOnMesh, double maximumDistance)
        {
            MeshPoint mp = ClosestMeshPoint(testPoint, maximumDistance);
            if (mp == null)
            {
                pointOnMesh = Point3d.Unset;
                return -1;
            }
            pointOnMesh = mp.Point;
            return mp.FaceIndex;
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            MeshPoint mp = ClosestMeshPoint(testPoint, 0);
            return mp == null ? Point3d.Unset : mp.Point;
        }

        public MeshPoint ClosestMeshPoint(Point3d testPoint, double maximumDistance)
        {
            double best = double.MaxValue;
            MeshPoint result = null;
            foreach (int[] t in Triangles())
            {
                Point3d q = FacetMath.ClosestOnTriangle(testPoint, V[t[0]], V[t[1]], V[t[2]]);
                double d = q.DistanceTo(testPoint);
                if (d < best)
                {
                    best = d;
                    result = new MeshPoint(this, t[3], q);
                }
            }
            if (result == null || (maximumDistance > 0 && best > maximumDistance))
                return null;
            return result;
        }

        // Plain remesh: triangles are welded and paired into quads, and the remaining ones are kept.

        public Mesh QuadRemesh(QuadRemeshParameters parameters)
        {
            // The parameters argument is ignored in this stub. The result only welds the existing
            // faces and pairs triangles into quads. RhinoCommon's QuadRemesh instead builds a new
            // quad mesh driven by those settings.
            Mesh m = DuplicateMesh();
            m.G.Clear();
            m.Weld(Math.PI);
            m.Faces.ConvertTrianglesToQuads(Math.PI / 6, 0.0);
            m.Normals.ComputeNormals();
            return m;
        }

        public static Mesh CreateFromPlane(Plane plane, Interval xInterval, Interval yInterval, int xCount, int yCount)
        {
            Mesh m = new Mesh();
            xCount = Math.Max(1, xCount);
            yCount = Math.Max(1, yCount);
            for (int j = 0; j <= yCount; j++)
            {
                for (int i = 0; i <= xCount; i++)
                {
                    double x = xInterval.Min + (xInterval.Max - xInterval.Min) * i / xCount;
                    double y = yInterval.Min + (yInterval.Max - yInterval.Min) * j / yCount;
                    m.V.Add(plane.PointAt(x, y));
                }
            }
            for (int j = 0; j < yCount; j++)
            {
                for (int i = 0; i < xCount; i++)
                {
                    int a = j * (xCount + 1) + i;
                    m.F.Add(new MeshFace(a, a + 1, a + xCount + 2, a + xCount + 1));
                }
            }
            m.Normals.ComputeNormals();
            return m;
        }

        internal static Mesh CreateFromBrepJoined(Brep brep, MeshingParameters mp)
        {
            Mesh all = new Mesh();
            foreach (Mesh m in CreateFromBrep(brep, mp))
                all.Append(m);
            all.Weld(Math.PI);
            return all;
        }

        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            if (brep == null)
                return null;
            MeshingParameters mp = meshingParameters ?? MeshingParameters.Default;
            List<Mesh> result = new List<Mesh>();
            foreach (BrepFace face in brep.Faces)
            {
                Mesh m = face.Tessellate(mp);
                if (m != null && m.F.Count > 0)
                    result.Add(m);
            }
            return result.ToArray();
        }

        public static Mesh CreateFromSurface(Surface surface, MeshingParameters meshingParameters)
        {
            Brep b = surface?.ToBrep();
            return b == null ? null : CreateFromBrepJoined(b, meshingParameters ?? MeshingParameters.Default);
        }

        // Constrained triangulation in the given plane: the perimeters bound the region (the largest
        // one outside, the others holes); the free points are inserted inside and the triangulation
        // made Delaunay with the perimeter segments kept.

        public static Mesh CreateFromTessellation(IEnumerable<Point3d> points, IEnumerable<IEnumerable<Point3d>> edges, Plane plane, bool allowNewVertices)
        {
            // In this stub, allowNewVertices is never read. RhinoCommon uses it to decide whether
            // the triangulation may add vertices beyond the input points.
            List<List<Point3d>> loops = new List<List<Point3d>>();
            if (edges != null)
            {
                foreach (IEnumerable<Point3d> e in edges)
                {
                    List<Point3d> loop = e.ToList();
                    if (loop.Count > 1 && loop[0].DistanceTo(loop[loop.Count - 1]) < 1e-9)
                        loop.RemoveAt(loop.Count - 1);
                    if (loop.Count >= 3)
                        loops.Add(loop);
                }
            }
            List<Point3d> free = points == null ? new List<Point3d>() : points.ToList();
            if (loops.Count == 0)
            {
                if (free.Count < 3)
                    return null;
                return FacetMath.Delaunay(free, plane);
            }
            return FacetMath.TriangulateRegion(loops, free, plane);
        }

        public override string ToString()
        {
            return $"Mesh {V.Count} vertices {F.Count} faces";
        }
    }

    public class MeshPoint
    {
        internal MeshPoint(Mesh mesh, int faceIndex, Point3d point)
        {
            Mesh = mesh;
            FaceIndex = faceIndex;
            Point = point;
        }

        public Mesh Mesh { get; }

        public int FaceIndex { get; }

        public Point3d Point { get; }
    }
}

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList : IEnumerable<Point3f>
    {
        private readonly Mesh mesh;

        internal MeshVertexList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public int Count => mesh.V.Count;

        public Point3f this[int index]
        {
            get { return FacetMath.F(mesh.V[index]); }
            set
            {
                mesh.V[index] = FacetMath.P(value);
                mesh.Changed();
            }
        }

        public int Add(Point3d vertex)
        {
            mesh.V.Add(vertex);
            mesh.Changed();
            return mesh.V.Count - 1;
        }

        public int Add(Point3f vertex)
        {
            return Add(FacetMath.P(vertex));
        }

        public void Clear()
        {
            mesh.V.Clear();
            mesh.N.Clear();
            mesh.Col.Clear();
            mesh.Changed();
        }

        public Point3d Point3dAt(int index)
        {
            return mesh.V[index];
        }

        public bool SetVertex(int index, Point3d vertex)
        {
            // Index == Count appends, as the SDK does.
            if (index < 0 || index > mesh.V.Count)
                return false;
            if (index == mesh.V.Count)
                mesh.V.Add(vertex);
            else
                mesh.V[index] = vertex;
            mesh.Changed();
            return true;
        }

        public bool SetVertex(int index, Point3f vertex)
        {
            return SetVertex(index, FacetMath.P(vertex));
        }

        public Point3d[] ToPoint3dArray()
        {
            return mesh.V.ToArray();
        }

        public IEnumerator<Point3f> GetEnumerator()
        {
            for (int i = 0; i < mesh.V.Count; i++)
                yield return FacetMath.F(mesh.V[i]);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class MeshFaceList : IEnumerable<MeshFace>
    {
        private readonly Mesh mesh;

        internal MeshFaceList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public int Count => mesh.F.Count;

        public MeshFace this[int index]
        {
            get { return mesh.F[index]; }
            set
            {
                mesh.F[index] = value;
                mesh.Changed();
            }
        }

        public int AddFace(MeshFace face)
        {
            mesh.F.Add(face);
            mesh.FN.Clear();
            mesh.Changed();
            return mesh.F.Count - 1;
        }

        public int AddFace(int vertex1, int vertex2, int vertex3)
        {
            return AddFace(new MeshFace(vertex1, vertex2, vertex3));
        }

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4)
        {
            return AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4));
        }

        public MeshFace GetFace(int index)
        {
            return mesh.F[index];
        }

        public Point3d GetFaceCenter(int faceIndex)
        {
            Point3d[] pts = mesh.FacePoints(faceIndex);
            return FacetMath.Average(pts);
        }

        public bool SetFace(int index, MeshFace face)
        {
            if (index < 0 || index > mesh.F.Count)
                return false;
            if (index == mesh.F.Count)
                mesh.F.Add(face);
            else
                mesh.F[index] = face;
            mesh.FN.Clear();
            mesh.Changed();
            return true;
        }

        public bool SetFace(int index, int vertex1, int vertex2, int vertex3)
        {
            return SetFace(index, new MeshFace(vertex1, vertex2, vertex3));
        }

        public void RemoveAt(int index)
        {
            mesh.F.RemoveAt(index);
            mesh.FN.Clear();
            mesh.G.Clear();
            mesh.Changed();
        }

        // Pairs adjacent triangles into quads when the two are nearly coplanar (angle within the
        // tolerance) and the shorter diagonal of the quad is at least the given ratio of the longer.

        public bool ConvertTrianglesToQuads(double angleToleranceRadians, double minimumDiagonalLengthRatio)
        {
            MeshTopologyEdgeList te = mesh.TopologyEdges;
            MeshTopologyVertexList tv = mesh.TopologyVertices;
            List<(double score, int e)> cands = new List<(double, int)>();
            for (int e = 0; e < te.Count; e++)
            {
                int[] cf = te.GetConnectedFaces(e);
                if (cf.Length != 2 || !mesh.F[cf[0]].IsTriangle || !mesh.F[cf[1]].IsTriangle)
                    continue;
                double ang = Vector3d.VectorAngle(mesh.FaceNormal(cf[0]), mesh.FaceNormal(cf[1]));
                if (ang > angleToleranceRadians + 1e-12)
                    continue;
                cands.Add((ang - te.EdgeLine(e).Length * 1e-9, e));
            }
            cands.Sort((x, y) => x.score.CompareTo(y.score));
            bool[] used = new bool[mesh.F.Count];
            List<MeshFace> newFaces = new List<MeshFace>();
            List<int> removed = new List<int>();
            foreach (var cand in cands)
            {
                int[] cf = te.GetConnectedFaces(cand.e);
                if (used[cf[0]] || used[cf[1]])
                    continue;
                MeshFace f0 = mesh.F[cf[0]], f1 = mesh.F[cf[1]];
                int[] c0 = f0.Corners(), c1 = f1.Corners();
                int k = -1;
                for (int i = 0; i < 3 && k < 0; i++)
                {
                    int ta = tv.TopologyVertexIndex(c0[i]), tb = tv.TopologyVertexIndex(c0[(i + 1) % 3]);
                    IndexPair ip = te.GetTopologyVertices(cand.e);
                    if ((ta == ip.I && tb == ip.J) || (ta == ip.J && tb == ip.I))
                        k = i;
                }
                if (k < 0)
                    continue;
                int a = c0[k], b = c0[(k + 1) % 3], c = c0[(k + 2) % 3];
                int tbv = tv.TopologyVertexIndex(b), tav = tv.TopologyVertexIndex(a);
                int opp = -1;
                bool sameSide = false;
                for (int i = 0; i < 3; i++)
                {
                    int t = tv.TopologyVertexIndex(c1[i]);
                    if (t != tbv && t != tav)
                        opp = c1[i];
                    if (t == tav && tv.TopologyVertexIndex(c1[(i + 1) % 3]) == tbv)
                        sameSide = true;
                }
                if (opp < 0 || sameSide)
                    continue;
                double d1 = mesh.V[c].DistanceTo(mesh.V[opp]), d2 = mesh.V[a].DistanceTo(mesh.V[b]);
                if (Math.Min(d1, d2) < minimumDiagonalLengthRatio * Math.Max(d1, d2))
                    continue;
                MeshFace q = new MeshFace(a, opp, b, c);
                if (!FacetMath.IsConvexQuad(mesh.V[q.A], mesh.V[q.B], mesh.V[q.C], mesh.V[q.D]))
                    continue;
                used[cf[0]] = used[cf[1]] = true;
                newFaces.Add(q);
            }
            if (newFaces.Count == 0)
                return false;
            List<MeshFace> keep = new List<MeshFace>();
            for (int i = 0; i < mesh.F.Count; i++)
            {
                if (!used[i])
                    keep.Add(mesh.F[i]);
            }
            keep.AddRange(newFaces);
            mesh.F.Clear();
            mesh.F.AddRange(keep);
            mesh.FN.Clear();
            mesh.G.Clear();
            mesh.Changed();
            return true;
        }

        public IEnumerator<MeshFace> GetEnumerator()
        {
            return mesh.F.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class MeshVertexNormalList : IEnumerable<Vector3f>
    {
        private readonly Mesh mesh;

        internal MeshVertexNormalList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public int Count => mesh.N.Count;

        // Area-weighted average of the normals of the faces around each vertex.

        public bool ComputeNormals()
        {
            if (mesh.F.Count == 0)
                return false;
            Vector3d[] acc = new Vector3d[mesh.V.Count];
            for (int i = 0; i < mesh.F.Count; i++)
            {
                MeshFace f = mesh.F[i];
                if (!f.IsValid(mesh.V.Count))
                    continue;
                Vector3d n = mesh.FaceAreaNormal(i);
                foreach (int c in f.Corners())
                    acc[c] = acc[c] + n;
            }
            mesh.N.Clear();
            foreach (Vector3d a in acc)
            {
                Vector3d n = a;
                n.Unitize();
                mesh.N.Add(new Vector3f((float)n.X, (float)n.Y, (float)n.Z));
            }
            return true;
        }

        public IEnumerator<Vector3f> GetEnumerator()
        {
            return mesh.N.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class MeshFaceNormalList : IEnumerable<Vector3f>
    {
        private readonly Mesh mesh;

        internal MeshFaceNormalList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public Vector3f this[int index]
        {
            get
            {
                if (mesh.FN.Count != mesh.F.Count)
                    ComputeFaceNormals();
                return mesh.FN[index];
            }
        }

        public bool ComputeFaceNormals()
        {
            mesh.FN.Clear();
            for (int i = 0; i < mesh.F.Count; i++)
            {
                Vector3d n = mesh.FaceNormal(i);
                mesh.FN.Add(new Vector3f((float)n.X, (float)n.Y, (float)n.Z));
            }
            return mesh.F.Count > 0;
        }

        public IEnumerator<Vector3f> GetEnumerator()
        {
            return mesh.FN.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class MeshVertexColorList : IEnumerable<Color>
    {
        private readonly Mesh mesh;

        internal MeshVertexColorList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public int Count => mesh.Col.Count;

        public Color this[int index]
        {
            get { return mesh.Col[index]; }
            set { mesh.Col[index] = value; }
        }

        public int Add(Color color)
        {
            mesh.Col.Add(color);
            return mesh.Col.Count - 1;
        }

        public bool Clear()
        {
            mesh.Col.Clear();
            return true;
        }

        public IEnumerator<Color> GetEnumerator()
        {
            return mesh.Col.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class MeshNgonList : IEnumerable<MeshNgon>
    {
        private readonly Mesh mesh;

        internal MeshNgonList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public int Count => mesh.G.Count;

        public int AddNgon(MeshNgon ngon)
        {
            if (ngon == null)
                return -1;
            mesh.G.Add(ngon);
            return mesh.G.Count - 1;
        }

        public IEnumerator<MeshNgon> GetEnumerator()
        {
            return mesh.G.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class MeshTopologyVertexList : IEnumerable<Point3f>
    {
        private readonly Mesh mesh;
        private readonly int[] vertexToTopo;
        private readonly List<List<int>> topoToVertices;
        private readonly List<List<int>> vertexEdges = new List<List<int>>();
        private readonly List<IndexPair> edges;

        internal MeshTopologyVertexList(Mesh mesh, int[] vertexToTopo, List<List<int>> topoToVertices, List<IndexPair> edges)
        {
            this.mesh = mesh;
            this.vertexToTopo = vertexToTopo;
            this.topoToVertices = topoToVertices;
            this.edges = edges;
            for (int i = 0; i < topoToVertices.Count; i++)
                vertexEdges.Add(new List<int>());
            for (int e = 0; e < edges.Count; e++)
            {
                vertexEdges[edges[e].I].Add(e);
                vertexEdges[edges[e].J].Add(e);
            }
        }

        public int Count => topoToVertices.Count;

        public Point3f this[int topologyVertexIndex] => FacetMath.F(mesh.V[topoToVertices[topologyVertexIndex][0]]);

        public int[] MeshVertexIndices(int topologyVertexIndex)
        {
            return topoToVertices[topologyVertexIndex].ToArray();
        }

        public int TopologyVertexIndex(int vertexIndex)
        {
            return vertexToTopo[vertexIndex];
        }

        // Moves every mesh vertex that shares this topology vertex.
        public bool SetTopologyVertex(int topologyVertexIndex, Point3d position)
        {
            if (topologyVertexIndex < 0 || topologyVertexIndex >= Count)
                return false;
            foreach (int v in topoToVertices[topologyVertexIndex])
                mesh.V[v] = position;
            return true;
        }

        public int[] ConnectedTopologyVertices(int topologyVertexIndex)
        {
            return vertexEdges[topologyVertexIndex].Select(e => edges[e].I == topologyVertexIndex ? edges[e].J : edges[e].I).ToArray();
        }

        public IEnumerator<Point3f> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class MeshTopologyEdgeList
    {
        private readonly Mesh mesh;
        private readonly MeshTopologyVertexList vertices;
        private readonly List<IndexPair> edges;
        private readonly List<List<int>> edgeFaces;
        private readonly Dictionary<long, int> edgeMap;
        private readonly List<int[]> faceEdges;

        internal MeshTopologyEdgeList(Mesh mesh, MeshTopologyVertexList vertices, List<IndexPair> edges, List<List<int>> edgeFaces, Dictionary<long, int> edgeMap, List<int[]> faceEdges)
        {
            this.mesh = mesh;
            this.vertices = vertices;
            this.edges = edges;
            this.edgeFaces = edgeFaces;
            this.edgeMap = edgeMap;
            this.faceEdges = faceEdges;
        }

        public int Count => edges.Count;

        internal int FaceCount(int edgeIndex)
        {
            return edgeFaces[edgeIndex].Count;
        }

        public IndexPair GetTopologyVertices(int topologyEdgeIndex)
        {
            return edges[topologyEdgeIndex];
        }

        public int[] GetConnectedFaces(int topologyEdgeIndex)
        {
            return edgeFaces[topologyEdgeIndex].ToArray();
        }

        public int GetEdgeIndex(int topologyVertex1, int topologyVertex2)
        {
            long key = ((long)Math.Min(topologyVertex1, topologyVertex2) << 32) | (uint)Math.Max(topologyVertex1, topologyVertex2);
            return edgeMap.TryGetValue(key, out int e) ? e : -1;
        }

        public Line EdgeLine(int topologyEdgeIndex)
        {
            IndexPair ip = edges[topologyEdgeIndex];
            return new Line(FacetMath.P(vertices[ip.I]), FacetMath.P(vertices[ip.J]));
        }
    }
}
