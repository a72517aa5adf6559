/*
 * Converts between Rhino meshes and breps in several ways. It traces chains of nearly collinear
 * mesh edges into polylines, builds structured quad-and-triangle patches over three- or four-sided
 * breps, and tessellates planar brep faces into one welded mesh. It also rebuilds breps from
 * meshes, optionally by first merging coplanar faces into planar regions. Both patch builders use
 * one scheme: place corner and side vertices, form rows of vertex indices between two opposite
 * sides with interior points pulled onto the brep, then stitch each pair of neighbouring rows with
 * quads and fill any count difference with triangles. ConvertMeshToBrep calls GroupCoplanarFaces,
 * which indexes the undirected edges and hands them to MergeCoplanarRegions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using ZenviNia.Geometry;
using ZenviNia.Structure;
using ZenviNia.Structure.Elements;

/// <summary>
/// Every method is static and the nested types hold only per-call data, so no state is shared
/// between calls.
/// </summary>
internal class MeshBrepConverter
{
    #region struct 
    /// <summary>
    /// Identifies an undirected mesh edge: Key puts the smaller vertex index first, so EdgeKey(7,
    /// 3) and EdgeKey(3, 7) give the same Key, while StartVertex and EndVertex keep the order
    /// passed in.
    /// </summary>
    internal struct EdgeKey
    {
        internal string Key;
        internal int StartVertex; // v0
        internal int EndVertex; // v1
        internal EdgeKey(int v0, int v1)
        {
            StartVertex = v0;
            EndVertex = v1;
            // Ordering by index rather than by the caller's order is what lets both faces sharing
            // an edge find the same dictionary entry in GroupCoplanarFaces.
            string s = StartVertex < EndVertex ? StartVertex.ToString() + StringTable.nqc(4187) + EndVertex.ToString() : EndVertex.ToString() + StringTable.nqc(4187) + StartVertex.ToString();
            Key = s;
        }
    }
    /// <summary>
    /// Per-edge record built in GroupCoplanarFaces: the edge length, used to visit edges longest
    /// first in MergeCoplanarRegions, the edge's position in the edgeKeys list, and the faces that
    /// use it.
    /// </summary>
    internal struct EdgeInfo
    {
        internal double Length;
        internal int Index;
        /// <summary>
        /// A reference list, so adding to edges[key].FaceIndices changes the stored entry even
        /// though the dictionary indexer returns a copy of the struct.
        /// </summary>
        internal List<int> FaceIndices;
        internal EdgeInfo(double length, int index, int faceIndex)
        {
            Length = length;
            Index = index;
            List<int> li = new List<int>();
            li.Add(faceIndex);
            FaceIndices = li;
        }
    }
    /// <summary>
    /// Settings for TessellateBrepFaces and TriangulatePlanarRegion; only CellSize is set by the
    /// constructor, and the other fields keep these defaults unless changed afterwards.
    /// </summary>
    internal class MeshOptions
    {
        internal bool ConvertToQuads = true;
        /// <summary>
        /// Used as the largest allowed distance between a face centroid and the brep in
        /// TriangulatePlanarRegion, and as a lower bound of the polyline tolerance in
        /// TessellateBrepFaces.
        /// </summary>
        internal double Tolerance = 1e-05;
        /// <summary>
        /// One degree in radians; used for polyline conversion and for merging triangles into
        /// quads.
        /// </summary>
        internal double AngleTolerance = Math.PI / 180.0;
        internal bool AllowDegenerateTessellation = false;
        internal double QuadAspectRatio = 0.6;
        /// <summary>
        /// Octree cell size and plane-distance tolerance: points closer than this are treated as
        /// one vertex or as lying on a face plane.
        /// </summary>
        internal double CellSize = 1e-05;
        public MeshOptions(double cellSize)
        {
            CellSize = cellSize;
        }
    }
    #endregion

    #region mesh edges to polylines
    /// <summary>
    /// Groups the mesh's topology edges into polylines. From each unvisited edge it follows, at
    /// each end, the unvisited neighbouring edge that turns least, as long as that turn is below
    /// epsilon (an angle compared with calcAngleBetweenVectors). Every edge is marked visited once,
    /// so each edge lands in exactly one polyline, and an edge with no smooth continuation becomes
    /// a two-point polyline. The mesh is loaded into a StructureAnalysisModel first because the
    /// walk reads each node's ElementIds.
    /// </summary>
    internal static List<Polyline> TraceEdgeLoops(Rhino.Geometry.Mesh meshi, double epsilon)
    {
        ZenviNia.Structure.StructureAnalysisModel sam = new ZenviNia.Structure.StructureAnalysisModel();

        for (int i = 0; i < meshi.Vertices.Count; ++i)
        {
            // Node ids are 1-based: mesh vertex i becomes node i + 1.
            bool vote = sam.cfi.chd.Add(new StructNode(i + 1, meshi.Vertices[i]));
        }

        int eiCt = meshi.TopologyEdges.Count;
        // Visited flags are indexed by element id; slot 0 is a placeholder marked visited because
        // element ids start at 1.
        List<bool> eiVis = new List<bool>(eiCt + 1);
        eiVis.Add(true);
        for (int i = 0; i < eiCt; ++i)
        {
            Rhino.IndexPair ip = meshi.TopologyEdges.GetTopologyVertices(i);
            // Element i + 1 joins the first mesh vertex of each end's topology vertex, so where
            // several mesh vertices share a topology vertex only the first one carries
            // connectivity.
            sam.cfi.chu(new ZenviNia.Structure.Elements.StructElem(i + 1, 1, meshi.TopologyVertices.MeshVertexIndices(ip.I)[0] + 1, meshi.TopologyVertices.MeshVertexIndices(ip.J)[0] + 1));
            eiVis.Add(false);
        }
        List<Polyline> rv = new List<Polyline>();
        // Turns the count into the exclusive upper bound of the 1-based id range.
        eiCt++;
        for (int ei = 1; ei < eiCt; ++ei) {
            if (eiVis[ei]) continue;
            // Marked before walking so the seed edge is never picked again as a continuation from
            // either end.
            eiVis[ei] = true;

            StructElem el1 = sam.cfi.chb[ei];
            StructElem elHi = el1;
            StructElem el = null;//candidate
            StructNode pHi1 = sam.cfi.chd[el1.cvx[0]];
            StructNode p = null;//candidate
            StructNode pHi2 = sam.cfi.chd[el1.cvx[1]];
            // Ve12 keeps the seed direction for the forward walk, because VeHi12 is overwritten
            // during the backward walk.
            Vector3d VeHi12 = pHi2.Coordinates - pHi1.Coordinates;
            Vector3d Ve12 = VeHi12;
            Vector3d Ve = new Vector3d();
            Polyline poly = new Polyline();
            poly.Add(pHi1.Coordinates);
            while (true)
            {
                // alfMe starts at epsilon, so only a candidate turning less than epsilon is
                // accepted, and among several candidates the smallest turn wins.
                double alfMe = epsilon;
                el = null;
                for (int j = 0; j < pHi1.ElementIds.Count; ++j)
                {
                    int elj = pHi1.ElementIds[j];
                    if (eiVis[elj]) continue;
                    StructElem el2 = sam.cfi.chb[elj];
                    p = sam.cfi.chd[el2.cvx[0]];
                    // The candidate's far end is whichever of its two nodes is not the current
                    // node.
                    if (p.cjj == pHi1.cjj) p = sam.cfi.chd[el2.cvx[1]];
                    // Backward walk: the vector points from the candidate toward the current node,
                    // so it has the same sense as the seed edge and a straight continuation gives
                    // an angle near zero.
                    Vector3d VePc = pHi1.Coordinates - p.Coordinates;
                    double alf = ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(VeHi12, VePc);
                    if (alf < alfMe)
                    {
                        pHi2 = p;
                        alfMe = alf;
                        el = el2;
                        Ve = VePc;
                    }
                }
                if (el == null) break;
                // Backward steps are inserted at the front so the polyline stays ordered from the
                // far backward end to the forward end.
                poly.Insert(0, pHi2.Coordinates);
                eiVis[el.cjj] = true;
                VeHi12 = Ve;
                pHi1 = pHi2;
            }

            // The forward walk restarts at the seed's second node with the original seed
            // direction.
            pHi1 = sam.cfi.chd[elHi.cvx[1]];
            VeHi12 = Ve12;
            poly.Add(pHi1.Coordinates);
            while (true)
            {
                double alfMe = epsilon;
                el = null;
                for (int j = 0; j < pHi1.ElementIds.Count; ++j)
                {
                    int elj = pHi1.ElementIds[j];
                    if (eiVis[elj]) continue;
                    StructElem el2 = sam.cfi.chb[elj];
                    p = sam.cfi.chd[el2.cvx[0]];
                    if (p.cjj == pHi1.cjj) p = sam.cfi.chd[el2.cvx[1]];
                    // Forward walk: the vector points from the current node to the candidate.
                    Vector3d VePc = p.Coordinates - pHi1.Coordinates; 
                    double alf = ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(VeHi12, VePc);
                    if (alf < alfMe)
                    {
                        pHi2 = p;
                        alfMe = alf;
                        el = el2;
                        Ve = VePc;
                    }
                }
                if (el == null) break;

                poly.Add(pHi2.Coordinates);
                eiVis[el.cjj] = true;
                VeHi12 = Ve;
                pHi1 = pHi2;
            }

            // Example: collinear edges A-B, B-C, C-D seeded at B-C, whose first node is B, give
            // [B], then [A, B] from the backward walk, then [A, B, C, D] from the forward walk.
            rv.Add(poly);
        }
        return rv;
    }
    #endregion

    internal static Mesh JoinMeshes(Mesh[] v)
    {
        // A null or empty array gives null; otherwise every mesh is appended into one new mesh.
        if (v == null || v.Length == 0) return null;
        Mesh rm = new Mesh();
        rm.Append(v);
        return rm;
    }
    #region mesh 2+1 sides
    /// <summary>
    /// Meshes a three-sided patch of nurl. It orders and orients the curves into a loop, puts
    /// interior points on each side, and builds rows of vertices across from crvli to crvsi, each
    /// row's interior points pulled onto nurl. Neighbouring rows are stitched with quads plus
    /// triangles. Rows start at pfi, the start of crvli, and end with the side held in crvse, which
    /// after the length sort is the shortest unless the orientation step swaps it. Returns null
    /// when the curves cannot be chained end to end within elx / 3.
    /// </summary>
    internal static Rhino.Geometry.Mesh CreateMeshFromThreeCurves(Rhino.Geometry.Brep nurl, Rhino.Geometry.Curve crvli, Rhino.Geometry.Curve crvse, Rhino.Geometry.Curve crvsi, double elx)
    {
        double ua = crvli.GetLength();
        double ub = crvse.GetLength();
        double uc = crvsi.GetLength();
        // ets is the gap allowed between curve ends that should meet.
        double ets = elx / 3.0;
        {
            Rhino.Geometry.Curve crv0;
            // After this block crvse holds the shortest curve. Example: lengths crvli 10, crvse 6,
            // crvsi 4 take the final else branch and end as crvli 6, crvse 4, crvsi 10.
            if (ua < ub)
            {
                if (ua < uc)
                {
                    crv0 = crvli;
                    crvli = crvsi;
                    crvsi = crvse;
                    crvse = crv0;
                }
                else
                {
                    crv0 = crvsi;
                    crvsi = crvli;
                    crvli = crvse;
                    crvse = crv0;
                }
            }
            else
            {
                if (ub < uc)
                {
                }
                else
                {
                    crv0 = crvsi;
                    crvsi = crvli;
                    crvli = crvse;
                    crvse = crv0;
                }
            }
            ua = crvli.GetLength();
            ub = crvse.GetLength();
            uc = crvsi.GetLength();
        }

        Point3d pfi = crvli.PointAtStart;
        Point3d pla = crvli.PointAtEnd;
        // Makes crvse start at pla, the end of crvli: reverse it, or swap in crvsi (reversed if
        // needed) when crvsi is the curve touching pla. If no end comes within ets, the three
        // curves do not form a loop and null is returned.
        if (crvse.PointAtStart.DistanceTo(pla) > ets)
        {
            if (crvse.PointAtEnd.DistanceTo(pla) < ets) crvse.Reverse(); /*-->pla*/
            else if (crvsi.PointAtStart.DistanceTo(pla) < ets)
            {
                Rhino.Geometry.Curve crv0 = crvsi;
                crvsi = crvse;
                crvse = crv0;
            }//-->pla
            else if (crvsi.PointAtEnd.DistanceTo(pla) < ets)
            {
                Rhino.Geometry.Curve crv0 = crvsi;
                crvsi = crvse;
                crvse = crv0;
                crvse.Reverse();
            } //pla->
            else return null;
        }

        Point3d pse = crvse.PointAtEnd;
        // crvsi is oriented to start at pse, whichever of its ends is nearer, so the loop runs pfi
        // to pla to pse and back toward pfi.
        if (crvsi.PointAtStart.DistanceTo(pse) > crvsi.PointAtEnd.DistanceTo(pse)) crvsi.Reverse(); /*pse-->*/

        ua = crvli.GetLength();
        ub = crvse.GetLength();
        uc = crvsi.GetLength();
        
        // Corner vertices take indices 0 (pfi), 1 (pla) and 2 (pse); the row lists below refer to
        // them by these numbers.
        Mesh meshi = new Mesh();
        meshi.Vertices.Add(pfi);
        meshi.Vertices.Add(pla);
        meshi.Vertices.Add(pse);

        Point3d[] pts1 = new Point3d[0];
        Point3d[] pts2 = new Point3d[0];
        Point3d[] pts3 = new Point3d[0];
        Point3d[] pts0 = new Point3d[0];

        // Each side gets at least three segments. DivideByCount with ends excluded returns only
        // interior points: length 10 with elx 2 gives 5 segments and 4 points, and length 3 with
        // elx 2 still gives 3 segments and 2 points.
        int dbl = (int)Math.Max(ua / elx, 3);
        crvli.DivideByCount(dbl, false, out pts1);
        dbl = (int)Math.Max(uc / elx, 3);
        crvsi.DivideByCount(dbl, false, out pts3);
        dbl = (int)Math.Max(ub / elx, 3);
        crvse.DivideByCount(dbl, false, out pts2);

        int ua1, uadsa = pts1.GetUpperBound(0);
        int ub1, ubdsb = pts2.GetUpperBound(0);
        int uc1, ucdsc = pts3.GetUpperBound(0);
        List<int> a1vs = new List<int>(uadsa + 1);
        List<int> b1vs = new List<int>(ubdsb + 1);
        List<int> c1vs = new List<int>(ucdsc + 1);

        // Interior side points follow the corners in the order crvli, crvse, crvsi, and a1vs, b1vs
        // and c1vs record their vertex indices.
        int vaui = 3;
        for (ua1 = 0; ua1 <= uadsa; ++ua1)
        {
            meshi.Vertices.Add(pts1[ua1]);
            a1vs.Add(vaui++);
        }
        for (ub1 = 0; ub1 <= ubdsb; ++ub1)
        {
            meshi.Vertices.Add(pts2[ub1]);
            b1vs.Add(vaui++);
        }
        for (uc1 = 0; uc1 <= ucdsc; ++uc1)
        {
            meshi.Vertices.Add(pts3[uc1]);
            c1vs.Add(vaui++);
        }

        // The first row is the single corner pfi, so the first band is a triangle fan from it.
        List<List<int>> vssr = new List<List<int>>();
        List<int> vs1 = new List<int>();
        vs1.Add(0);
        vssr.Add(vs1);

        vs1 = new List<int>();
        ua1 = 0;
        uc1 = ucdsc;
        // Pairs crvli points from pfi onward with crvsi points from its end backward, both moving
        // away from pfi. Each row holds the crvli vertex, the pulled points of the chord between
        // them, and the crvsi vertex.
        while ((ua1 <= uadsa) && (uc1 >= 0))
        {
            vs1 = new List<int>();
            vs1.Add(a1vs[ua1]);
            LineCurve lc1 = new LineCurve(pts1[ua1], pts3[uc1]);
            // Interior row points are added only when the chord is at least two elx long after
            // truncation: a 5-long chord with elx 2 gets one point, and a 3.9-long chord gets
            // none.
            dbl = (int)(lc1.GetLength() / elx);
            if (dbl > 1)
            {
                lc1.DivideByCount(dbl, false, out pts0);
                int ptsmax = pts0.GetUpperBound(0);
                for (int ptsi = 0; ptsi <= ptsmax; ++ptsi)
                {
                    // Points are sampled on a straight chord and pulled onto the brep with
                    // ClosestPoint.
                    meshi.Vertices.Add(nurl.ClosestPoint(pts0[ptsi]));
                    vs1.Add(vaui++);
                }
            }
            vs1.Add(c1vs[uc1]);
            vssr.Add(vs1);
            ua1++; uc1--;
        }
        // crvli has points left: uc1 steps back from -1 to 0, the last crvsi point, which every
        // remaining row shares, and is set back to -1 afterwards.
        if (ua1 <= uadsa)
        {
            uc1++;
            while (ua1 <= uadsa)
            {
                vs1 = new List<int>();
                vs1.Add(a1vs[ua1]);
                LineCurve lc1 = new LineCurve(pts1[ua1], pts3[uc1]);
                dbl = (int)(lc1.GetLength() / elx);
                if (dbl > 1)
                {
                    lc1.DivideByCount(dbl, false, out pts0);
                    int ptsmax = pts0.GetUpperBound(0);
                    for (int ptsi = 0; ptsi <= ptsmax; ++ptsi)
                    {
                        meshi.Vertices.Add(nurl.ClosestPoint(pts0[ptsi]));
                        vs1.Add(vaui++);
                    }
                }
                vs1.Add(c1vs[uc1]);
                vssr.Add(vs1);
                ua1++;
            }
            uc1--;
        }
        if (uc1 >= 0)
        {
            // crvsi has points left: ua1 steps back to the last crvli point, which every remaining
            // row shares.
            ua1--;
            while (uc1 >= 0)
            {
                vs1 = new List<int>();
                vs1.Add(a1vs[ua1]);
                LineCurve lc1 = new LineCurve(pts1[ua1], pts3[uc1]);
                dbl = (int)(lc1.GetLength() / elx);
                if (dbl > 1)
                {
                    lc1.DivideByCount(dbl, false, out pts0);
                    int ptsmax = pts0.GetUpperBound(0);
                    for (int ptsi = 0; ptsi <= ptsmax; ++ptsi)
                    {
                        meshi.Vertices.Add(nurl.ClosestPoint(pts0[ptsi]));
                        vs1.Add(vaui++);
                    }
                }
                vs1.Add(c1vs[uc1]);
                vssr.Add(vs1);
                uc1--;
            }
        }

        // The closing row runs along crvse from pla through its interior points to pse.
        vs1 = new List<int>();
        vs1.Add(1);
        vs1.AddRange(b1vs);
        vs1.Add(2);
        vssr.Add(vs1);

        int vs0ct = vssr.Count;
        // Stitches each row to the previous one. When one row has at least two more vertices, a
        // triangle first takes one step on that row; quads then advance both rows together, and
        // triangles fan out whatever is left. Example: rows of 5 and 3 vertices give one triangle,
        // two quads and one closing triangle, covering the 4 and 2 segments.
        for (int vs0i = 1; vs0i < vs0ct; ++vs0i)
        {
            List<int> vs0 = vssr[vs0i - 1];
            List<int> vsi = vssr[vs0i];
            int vs0i0 = 1;
            int vsii0 = 1;
            if (vs0.Count >= vsi.Count + 2)
            {
                meshi.Faces.AddFace(vs0[vs0i0 - 1], vs0[vs0i0], vsi[vsii0 - 1]);
                vs0i0++;
            }
            else if (vsi.Count >= vs0.Count + 2)
            {
                meshi.Faces.AddFace(vs0[vs0i0 - 1], vsi[vsii0 - 1], vsi[vsii0]);
                vsii0++;
            }
            while ((vs0i0 < vs0.Count) && (vsii0 < vsi.Count))
            {
                meshi.Faces.AddFace(vs0[vs0i0 - 1], vs0[vs0i0], vsi[vsii0], vsi[vsii0 - 1]);
                vs0i0++;
                vsii0++;
            }
            while (vs0i0 < vs0.Count)
            {
                meshi.Faces.AddFace(vs0[vs0i0 - 1], vs0[vs0i0], vsi[vsii0 - 1]);
                vs0i0++;
            }
            while (vsii0 < vsi.Count)
            {
                meshi.Faces.AddFace(vs0[vs0i0 - 1], vsi[vsii0], vsi[vsii0 - 1]);
                vsii0++;
            }
        }
        return meshi;
    }
    #endregion

    #region srf to mesh
    /// <summary>
    /// Plane through the first three corners of face i; a quad's fourth corner does not affect it.
    /// </summary>
    internal static Plane GetFacePlane(Mesh aMesh, int i)
    {
        Point3d vec0 = aMesh.Vertices.Point3dAt(aMesh.Faces[i].A);
        Point3d vec1 = aMesh.Vertices.Point3dAt(aMesh.Faces[i].B);
        Point3d vec2 = aMesh.Vertices.Point3dAt(aMesh.Faces[i].C);
        Plane x = new Plane(vec0, vec1, vec2);
        return x;
    }
    /// <summary>
    /// Meshes a brep whose faces are all planar. For each face it gathers the points of pd lying in
    /// the face plane and turns the face's boundary loops into polylines subdivided to about ets.
    /// It passes both to TriangulatePlanarRegion, which appends into the one msh. A non-planar
    /// face, a failed polyline conversion or a failed triangulation stops the whole call with null
    /// and an error text appended to se, discarding faces already built.
    /// </summary>
    internal static Rhino.Geometry.Mesh TessellateBrepFaces(Rhino.Geometry.Brep qd, List<Point3d> pd, double ets, MeshOptions atl, ref string se)
    {
        var ntl = atl.CellSize;
        var mx = Math.Max(ntl, atl.Tolerance);
        // The octree is shared by all faces so a point on an edge common to two faces becomes one
        // vertex. NextPointId starts at -1 so the first id handed out is 0, the first vertex index
        // of msh.
        var oct = new NodeOctree(ntl, qd.GetBoundingBox(false)); oct.NextPointId = -1;
        Rhino.Geometry.Mesh msh = new Rhino.Geometry.Mesh();
        {
            foreach (var f in qd.Faces)
            {
                var p = Rhino.Geometry.Plane.Unset;
                if (!f.TryGetPlane(out p))
                {
                    se += StringTable.nqc(4217) + f.FaceIndex.ToString();
                    return null;
                }
                List<Point3d> pts = new List<Point3d>();
                Point3d pt = Point3d.Unset;
                if (pd != null)
                {
                    // A pd point is kept when its distance from the face plane is below CellSize;
                    // it is not checked to lie inside the face.
                    foreach (var q in pd) if (p.RemapToPlaneSpace(q, out pt)) if (Math.Abs(pt.Z) < ntl) pts.Add(q);
                }

                List<BrepEdge> ee = f.AdjacentEdges().Select(q => qd.Edges[q]).ToList();
                // Joining the adjacent edges gives the face's loops; sorting by bounding-box
                // diagonal puts the largest loop, normally the outer boundary, first.
                var cv = Curve.JoinCurves(ee, ntl);
                var pll = new List<Polyline>();
                foreach (var c in cv.OrderByDescending(q => q.GetBoundingBox(false).Diagonal.Length))
                {
                    // mx, the larger of CellSize and Tolerance, is passed as the tolerance.
                    var pl1 = PolylineGeometry.ConvertToPolyline(c, mx, ntl, mx, atl.AngleTolerance);
                    if (pl1 == null) { se += StringTable.nqc(5947) + f.FaceIndex.ToString(); return null; }
                    Polyline pl = new Polyline();
                    pl.Add(pl1[0]);
                    for (int ip = 1; ip < pl1.Count; ip++)
                    {
                        var l = new Line(pl1[ip - 1], pl1[ip]);
                        // Each polyline segment is split into pieces of about ets. Skip(1) drops
                        // the first point returned for each segment; pl already holds pl1[0]
                        // before the loop.
                        pl.AddRange(PolylineGeometry.DivideLineByLength(l, ets).Skip(1));
                    }
                    pll.Add(pl);
                }

                // ptL is null here, so quads may be formed and no vertex snapping happens.
                if (!TriangulatePlanarRegion(qd, p, pts, pll, oct, atl, null, ref msh, ref se)) return null;
            }
        }
        return msh;
    }
    /// <summary>
    /// Triangulates the loops pll, plus optional interior points pds, lying in plane pln, and adds
    /// the result to msh. Everything is moved into the plane's 2D frame, tessellated there and
    /// moved back; each vertex is then welded through oct and each face is added with the welded
    /// indices. The added faces are grouped into one ngon. Returns false only for an invalid plane
    /// or an empty tessellation; faces dropped later do not change the result.
    /// </summary>
    internal static bool TriangulatePlanarRegion(Rhino.Geometry.Brep qd, Plane pln, IEnumerable<Point3d> pds, List<Polyline> pll,
        NodeOctree oct, MeshOptions atl, List<Point3d> ptL, ref Rhino.Geometry.Mesh msh, ref string se)
    {

        if (!pln.IsValid) return false;
        // xfi maps points into pln's own coordinates, where pln becomes the XY plane.
        Transform xfi = Transform.ChangeBasis(Rhino.Geometry.Plane.WorldXY, pln);

        var q2d = new List<List<Point3d>>();
        for (var i = 0; i < pll.Count; i++)
        {
            {
                var pl = new Polyline(pll[i]);
                pl.Transform(xfi);
                // Z is forced to 0 to remove small off-plane deviations before tessellation.
                q2d.Add(pl.ConvertAll(p => new Point3d(p.X, p.Y, 0)).ToList());
            }
        }
        {
            List<Point3d> pd0 = new List<Point3d>();
            if (pds != null)
            {
                foreach (var p in pds)
                {
                    var pp = p;
                    pp.Transform(xfi);
                    pd0.Add(new Point3d(pp.X, pp.Y, 0));
                }
            }

            var mx = atl.Tolerance;
            var msh2 = Rhino.Geometry.Mesh.CreateFromTessellation((IEnumerable<Point3d>)pd0, q2d
                , Rhino.Geometry.Plane.WorldXY, atl.AllowDegenerateTessellation);
            if (msh2 == null || msh2.Faces.Count == 0)
            {
                se += StringTable.nqc(5811);
                return false;
            }
            {
                var pts2 = msh2.Vertices.ToPoint3dArray();
                // The inverse change of basis returns the 2D vertices to pln in world space;
                // vertices are re-added in the same order, so face indices stay valid.
                xfi = Transform.ChangeBasis(pln, Rhino.Geometry.Plane.WorldXY);
                msh2.Vertices.Clear();
                foreach (var p in pts2)
                {
                    var pp = p;
                    pp.Transform(xfi);
                    msh2.Vertices.Add(pp);
                }
            }
            if (ptL == null && atl.ConvertToQuads) msh2.Faces.ConvertTrianglesToQuads(atl.AngleTolerance, atl.QuadAspectRatio);

            msh2.Normals.ComputeNormals();
            var vc3 = msh2.FaceNormals[0];

            // Orientation is checked on the first face only: if its normal is more than 45 degrees
            // from pln.Normal, the whole mesh is flipped.
            if (BasicOpenNurbs.calcAngleBetweenVectors(pln.Normal, new Vector3d(vc3.X, vc3.Y, vc3.Z)) > Math.PI / 4) msh2.Flip(true, true, true);

            var vvi = new List<int>();
            var pts0 = msh2.Vertices.ToPoint3dArray();
            for (int i = 0; i < pts0.Length; i++)
            {
                Point3d p = pts0[i];
                // With ptL, each vertex is replaced by its nearest ptL point before welding; ptL
                // must then hold at least one point.
                if (ptL != null)
                {
                    var p2 = ptL[0];
                    var fm = p2.DistanceTo(p);
                    foreach (var q in ptL.Skip(1))
                    {
                        var ff = q.DistanceTo(p);
                        if (ff < fm) { p2 = q; fm = ff; }
                    }
                    p = p2;
                }
                // Welding: a point found in the octree reuses that node's id; otherwise it gets
                // the next id and is appended to msh, keeping ids equal to msh vertex indices. vvi
                // maps each local vertex to its msh index.
                var tn = oct.FindPoint(p);
                if (tn == null) { oct.AddPoint(oct.NextPointId + 1, p); vvi.Add(oct.NextPointId); msh.Vertices.Add(p); }
                else vvi.Add(tn.Item);
            }

            var fv = new List<int>(); var fd = new Dictionary<int, int>();
            for (int i = 0; i < msh2.Faces.Count; i++)
            {
                var fi = msh2.Faces[i];

                // With a brep given, a face whose centroid (the average of its 3 or 4 corners)
                // lies more than atl.Tolerance from qd is dropped.
                if (qd != null)
                {
                    var pc = (pts0[fi.A] + pts0[fi.B] + pts0[fi.C]);
                    if (fi.IsQuad) pc += pts0[fi.D];
                    pc = pc / (fi.IsQuad ? 4.0 : 3.0);
                    var cn = qd.ClosestPoint(pc);
                    double err = cn.DistanceTo(pc);
                    if (err > mx) continue;
                }

                var a1 = vvi[fi.A]; var b1 = vvi[fi.B]; var c1 = vvi[fi.C];
                // Welding can merge corners, so a face with two equal corner indices is skipped.
                if (a1 == b1 || a1 == c1 || b1 == c1) continue;
                // fd collects, without duplicates, the vertex ids used by the faces, for the ngon.
                fd[a1] = a1; fd[b1] = b1; fd[c1] = c1;
                if (fi.IsQuad)
                {
                    var dd = vvi[fi.D];
                    if (a1 == dd || b1 == dd || c1 == dd) continue;
                    var rr = msh.Faces.AddFace(a1, b1, c1, dd);
                    // AddFace returns -1 when it rejects a face; only accepted face indices enter
                    // the ngon.
                    if (rr > -1) fv.Add(rr);
                    fd[dd] = dd;
                }
                else
                {
                    var rr = msh.Faces.AddFace(a1, b1, c1);
                    if (rr > -1) fv.Add(rr);
                }
            }
            // Any error from MeshNgon.Create is swallowed, leaving the faces in msh without an
            // ngon.
            try
            {
                var mn = MeshNgon.Create(fd.Keys.ToList(), fv);
                msh.Ngons.AddNgon(mn);
            }
            catch { }
        }
        return true;
    }

    /// <summary>
    /// Fills one row: splits the chord pt0 to pt1 into (int)(length / elx) parts when that is above
    /// 1, adds each interior split point pulled onto nurl, and appends its new index while
    /// advancing vaui. The caller adds the row's end vertices.
    /// </summary>
    private static void AddRowPoints(Rhino.Geometry.Mesh meshi, Rhino.Geometry.Brep nurl, Point3d pt0, Point3d pt1, double elx, List<int> vs1, ref int vaui)
    {
        LineCurve lc1 = new LineCurve(pt0, pt1);
        int dbl = (int)(lc1.GetLength() / elx);
        if (dbl > 1)
        {
            Point3d[] pts0;
            lc1.DivideByCount(dbl, false, out pts0);
            foreach (var pt in pts0)
            {
                meshi.Vertices.Add(nurl.ClosestPoint(pt));
                vs1.Add(vaui++);
            }
        }
    }

    /// <summary>
    /// Meshes a brep with three or four edges as a structured patch, and returns null for other
    /// edge counts or when the edges do not chain. A four-sided patch is handed to the three-curve
    /// method when an edge is shorter than elMin or two neighbouring edges meet almost straight.
    /// Otherwise rows are built between the longest edge crva and the opposite edge crvc, with
    /// extra rows near corners where those edges are skewed, and stitched as in
    /// CreateMeshFromThreeCurves.
    /// </summary>
    internal static Rhino.Geometry.Mesh CreatePatchFromBrep(Rhino.Geometry.Brep nurl, double elx, double elMin)
    {
        if (nurl.Edges.Count == 3) return CreateMeshFromThreeCurves(nurl, nurl.Edges[0].DuplicateCurve(), nurl.Edges[1].DuplicateCurve(), nurl.Edges[2].DuplicateCurve(), elx);
        if (nurl.Edges.Count != 4) return null;

        Rhino.Geometry.Curve crva = nurl.Edges[0].DuplicateCurve();
        Rhino.Geometry.Curve crvb = nurl.Edges[1].DuplicateCurve();
        Rhino.Geometry.Curve crvc = nurl.Edges[2].DuplicateCurve();
        Rhino.Geometry.Curve crvd = nurl.Edges[3].DuplicateCurve();
        Rhino.Geometry.Curve crv0;
        double ua = crva.GetLength();
        double ub = crvb.GetLength();
        double uc = crvc.GetLength();
        double ud = crvd.GetLength();
        double ets = elx / 3.0;
        // Only the first short edge found is dropped, and the other three are meshed as a
        // three-sided patch.
        if (ua < elMin) return CreateMeshFromThreeCurves(nurl, crvb, crvc, crvd, elx);
        if (ub < elMin) return CreateMeshFromThreeCurves(nurl, crva, crvc, crvd, elx);
        if (uc < elMin) return CreateMeshFromThreeCurves(nurl, crva, crvb, crvd, elx);
        if (ud < elMin) return CreateMeshFromThreeCurves(nurl, crva, crvb, crvc, elx);

        // Puts the longest edge into crva by swapping. Example: lengths a 3, b 5, c 4, d 2 pass ub
        // > uc and ub > ud, so b and a swap.
        if (ua > ub)
        {
            if (ua > uc)
            {
                if (ua <= ud) { crv0 = crvd; crvd = crva; crva = crv0; }
            }
            else if (uc > ud) { crv0 = crvc; crvc = crva; crva = crv0; }
            else { crv0 = crvd; crvd = crva; crva = crv0; }
        }
        else if (ub > uc)
        {
            if (ub > ud) { crv0 = crvb; crvb = crva; crva = crv0; }
            else if (uc > ud) { crv0 = crvc; crvc = crva; crva = crv0; }
            else { crv0 = crvd; crvd = crva; crva = crv0; }
        }
        else if (uc > ud) { crv0 = crvc; crvc = crva; crva = crv0; }
        else { crv0 = crvd; crvd = crva; crva = crv0; }

        Point3d pa = crva.PointAtStart;
        Point3d pb = crva.PointAtEnd;
        // Chains the edges into the loop crva, crvb, crvc, crvd: crvb must start at pb and crvc at
        // pc, each within ets, by reversing or by swapping in a later edge. crvd is only turned to
        // start at its end nearer pd.
        if (crvb.PointAtStart.DistanceTo(pb) > ets)
        {
            if (crvb.PointAtEnd.DistanceTo(pb) < ets) crvb.Reverse();
            else if (crvc.PointAtStart.DistanceTo(pb) < ets) { crv0 = crvc; crvc = crvb; crvb = crv0; }
            else if (crvc.PointAtEnd.DistanceTo(pb) < ets) { crv0 = crvc; crvc = crvb; crvb = crv0; crvb.Reverse(); }
            else if (crvd.PointAtStart.DistanceTo(pb) < ets) { crv0 = crvd; crvd = crvb; crvb = crv0; }
            else if (crvd.PointAtEnd.DistanceTo(pb) < ets) { crv0 = crvd; crvd = crvb; crvb = crv0; crvb.Reverse(); }
            else return null;
        }
        Point3d pc = crvb.PointAtEnd;
        if (crvc.PointAtStart.DistanceTo(pc) > ets)
        {
            if (crvc.PointAtEnd.DistanceTo(pc) < ets) crvc.Reverse();
            else if (crvd.PointAtStart.DistanceTo(pc) < ets) { crv0 = crvd; crvd = crvc; crvc = crv0; }
            else if (crvd.PointAtEnd.DistanceTo(pc) < ets) { crv0 = crvd; crvd = crvc; crvc = crv0; crvc.Reverse(); }
            else return null;
        }
        Point3d pd = crvc.PointAtEnd;
        if (crvd.PointAtStart.DistanceTo(pd) > crvd.PointAtEnd.DistanceTo(pd)) crvd.Reverse();

        double alfMax = 0.3490658503988659; // 20 degrees
        // The tangent turn at each corner is tested; when two edges meet almost straight they act
        // as one side, so they are joined and the patch is meshed with three curves.
        double alf = BasicOpenNurbs.calcAngleBetweenVectors(crva.TangentAt(crva.Domain.Max), crvb.TangentAt(crvb.Domain.Min));
        if (alf < alfMax)
        {
            crva = Curve.JoinCurves(new Curve[] { crva, crvb })[0];
            return CreateMeshFromThreeCurves(nurl, crva, crvc, crvd, elx);
        }
        alf = BasicOpenNurbs.calcAngleBetweenVectors(crvb.TangentAt(crvb.Domain.Max), crvc.TangentAt(crvc.Domain.Min));
        if (alf < alfMax)
        {
            crvb = Curve.JoinCurves(new Curve[] { crvb, crvc })[0];
            return CreateMeshFromThreeCurves(nurl, crva, crvb, crvd, elx);
        }
        alf = BasicOpenNurbs.calcAngleBetweenVectors(crvc.TangentAt(crvc.Domain.Max), crvd.TangentAt(crvd.Domain.Min));
        if (alf < alfMax)
        {
            crvc = Curve.JoinCurves(new Curve[] { crvc, crvd })[0];
            return CreateMeshFromThreeCurves(nurl, crva, crvb, crvc, elx);
        }
        alf = BasicOpenNurbs.calcAngleBetweenVectors(crvd.TangentAt(crvd.Domain.Max), crva.TangentAt(crva.Domain.Min));
        if (alf < alfMax)
        {
            crva = Curve.JoinCurves(new Curve[] { crvd, crva })[0];
            return CreateMeshFromThreeCurves(nurl, crva, crvb, crvc, elx);
        }

        ua = crva.GetLength();
        ub = crvb.GetLength();
        uc = crvc.GetLength();
        ud = crvd.GetLength();
        Mesh meshi = new Mesh();
        meshi.Vertices.Add(pa);
        meshi.Vertices.Add(pb);
        meshi.Vertices.Add(pc);
        meshi.Vertices.Add(pd);

        Point3d[] pts1 = new Point3d[0];
        Point3d[] pts2 = new Point3d[0];
        Point3d[] pts3 = new Point3d[0];
        Point3d[] pts4 = new Point3d[0];
        // Unlike the three-curve case there is no minimum count: a side shorter than 2 * elx gets
        // no interior points, and its array stays empty with upper bound -1.
        int dbl = (int)(ua / elx);
        if (dbl > 1) crva.DivideByCount(dbl, false, out pts1);
        dbl = (int)(uc / elx);
        if (dbl > 1) crvc.DivideByCount(dbl, false, out pts3);
        dbl = (int)(ub / elx);
        if (dbl > 1) crvb.DivideByCount(dbl, false, out pts2);
        dbl = (int)(ud / elx);
        if (dbl > 1) crvd.DivideByCount(dbl, false, out pts4);

        int uadsa = pts1.GetUpperBound(0);
        int ubdsb = pts2.GetUpperBound(0);
        int ucdsc = pts3.GetUpperBound(0);
        int uddsd = pts4.GetUpperBound(0);
        List<int> a1vs = new List<int>(uadsa + 1);
        List<int> b1vs = new List<int>(ubdsb + 1);
        List<int> c1vs = new List<int>(ucdsc + 1);
        List<int> d1vs = new List<int>(uddsd + 1);

        // Corners are 0 (pa), 1 (pb), 2 (pc) and 3 (pd); side points follow in the order a, b, c,
        // d.
        int vaui = 4;
        for (int k = 0; k <= uadsa; ++k)
        {
            meshi.Vertices.Add(pts1[k]);
            a1vs.Add(vaui++);
        }
        for (int k = 0; k <= ubdsb; ++k)
        {
            meshi.Vertices.Add(pts2[k]);
            b1vs.Add(vaui++);
        }
        for (int k = 0; k <= ucdsc; ++k)
        {
            meshi.Vertices.Add(pts3[k]);
            c1vs.Add(vaui++);
        }
        for (int k = 0; k <= uddsd; ++k)
        {
            meshi.Vertices.Add(pts4[k]);
            d1vs.Add(vaui++);
        }

        // dad and dbc start as the lengths of sides d and b, the default first and last rows; the
        // blocks below test whether a corner is nearer to a point of the opposite long edge.
        double dad = pa.DistanceTo(pd);
        double dbc = pb.DistanceTo(pc);
        double dq;
        int c1hi = ucdsc;
        int c1lo = 0;
        int a1hi = uadsa;
        int a1lo = 0;
        // If pa is nearer to a crvc point than to pd, c1hi walks down crvc while the distance
        // keeps dropping. Example: dad 6 and distances 5, 4, 4.5 end with c1hi two below the last
        // point, one past the nearest point, which the row from pa later reaches as c1hi + 1.
        if (c1hi >= 0)
        {
            dq = pa.DistanceTo(pts3[c1hi]);
            if (dq < dad)
            {
                dad = dq;
                c1hi--;
                if (c1hi > 0)
                {
                    dq = pa.DistanceTo(pts3[c1hi]);
                    while (dq < dad)
                    {
                        dad = dq;
                        c1hi--;
                        if (c1hi < 1) break;
                        dq = pa.DistanceTo(pts3[c1hi]);
                    }
                }
            }
            else if (a1hi > 0)
            {
                // Otherwise the same test from pd along crva's first points moves a1lo up, so a1lo
                // - 1 later names the crva point nearest pd.
                dq = pd.DistanceTo(pts1[a1lo]);
                if (dq < dad)
                {
                    a1lo++;
                    dad = dq;
                    if (a1lo < a1hi)
                    {
                        dq = pd.DistanceTo(pts1[a1lo]);
                        while (dq < dad)
                        {
                            dad = dq;
                            a1lo++;
                            if (a1lo > uadsa) break;
                            dq = pd.DistanceTo(pts1[a1lo]);
                        }
                    }
                }
            }
        }
        // The same two tests run at the other end, between pc and crva's last points (moving a1hi)
        // or between pb and crvc's first points (moving c1lo).
        if (a1hi >= 0)
        {
            dq = pc.DistanceTo(pts1[a1hi]);
            if (dq < dbc)
            {
                a1hi--;
                dbc = dq;
                if (a1hi > 0)
                {
                    dq = pc.DistanceTo(pts1[a1hi]);
                    while (dq < dbc)
                    {
                        dbc = dq;
                        a1hi--;
                        if (a1hi < 0) break;
                        dq = pc.DistanceTo(pts1[a1hi]);
                    }
                }
            }
            else if (c1hi >= 0)
            {
                dq = pb.DistanceTo(pts3[c1lo]);
                if (dq < dbc)
                {
                    c1lo++;
                    dbc = dq;
                    if (c1lo < c1hi)
                    {
                        dq = pb.DistanceTo(pts3[c1lo]);
                        while (dq < dbc)
                        {
                            dbc = dq;
                            c1lo++;
                            if (c1lo > ucdsc) break;
                            dq = pb.DistanceTo(pts3[c1lo]);
                        }
                    }
                }
            }
        }

        List<List<int>> vssr = new List<List<int>>();
        List<int> vs1 = new List<int>();
        // With no shift at the pa end, the first row is side d itself, from pa through d's points
        // reversed to pd.
        if (a1lo == 0 && c1hi == ucdsc)
        {
            vs1.Add(0);
            vs1.AddRange(d1vs.AsEnumerable().Reverse());
            vs1.Add(3);
            vssr.Add(vs1);
        }
        else if (a1lo == 0)
        {
            // pa was shifted along crvc. When its nearest point c1hi + 1 is crvc's last point,
            // side d is the first row; otherwise the crvc points after it are paired with side d
            // points, capped by pd alone.
            if (ucdsc == c1hi + 1)
            {
                vs1.Add(0);
                vs1.AddRange(d1vs.AsEnumerable().Reverse());
                vs1.Add(3);
                vssr.Add(vs1);
            }
            else
            {
                int c1 = Math.Min(ucdsc, c1hi + 2);
                int d1 = uddsd;
                // Insert(0) keeps vssr ordered from the pd corner toward crva: c steps up and d
                // steps down together, then whichever side has points left is paired with the
                // other side's last point.
                while (c1 <= ucdsc && d1 >= 0)
                {
                    vs1 = new List<int>();
                    vs1.Add(d1vs[d1]);
                    AddRowPoints(meshi, nurl, pts4[d1], pts3[c1], elx, vs1, ref vaui);
                    vs1.Add(c1vs[c1]);
                    vssr.Insert(0, vs1);
                    c1++; d1--;
                }
                while (d1 >= 0)
                {
                    vs1 = new List<int>();
                    vs1.Add(d1vs[d1]);
                    AddRowPoints(meshi, nurl, pts4[d1], pts3[ucdsc], elx, vs1, ref vaui);
                    vs1.Add(c1vs[ucdsc]);
                    vssr.Insert(0, vs1);
                    d1--;
                }
                while (c1 <= ucdsc)
                {
                    vs1 = new List<int>();
                    vs1.Add(d1vs[0]);
                    AddRowPoints(meshi, nurl, pts4[0], pts3[c1], elx, vs1, ref vaui);
                    vs1.Add(c1vs[c1]);
                    vssr.Insert(0, vs1);
                    c1++;
                }
                vs1 = new List<int>();
                vs1.Add(3);
                vssr.Insert(0, vs1);
            }
            // Row from pa to the crvc point nearest it, bridging into the straight rows.
            vs1 = new List<int>();
            vs1.Add(0);
            AddRowPoints(meshi, nurl, pa, pts3[c1hi + 1], elx, vs1, ref vaui);
            vs1.Add(c1vs[c1hi + 1]);
            vssr.Add(vs1);
        }
        else
        {
            // Mirror case, with pd shifted along crva: if only crva's first point was nearer, side
            // d is the first row; otherwise crva's points before a1lo - 1 are paired with side d,
            // capped by pa alone.
            if (a1lo == 1)
            {
                vs1.Add(0);
                vs1.AddRange(d1vs.AsEnumerable().Reverse());
                vs1.Add(3);
                vssr.Add(vs1);
            }
            else
            {
                int a1 = Math.Max(a1lo - 2, 0);
                int d1 = 0;
                while (a1 >= 0 && d1 <= uddsd)
                {
                    vs1 = new List<int>();
                    vs1.Add(a1vs[a1]);
                    AddRowPoints(meshi, nurl, pts1[a1], pts4[d1], elx, vs1, ref vaui);
                    vs1.Add(d1vs[d1]);
                    vssr.Insert(0, vs1);
                    a1--; d1++;
                }
                while (a1 >= 0)
                {
                    vs1 = new List<int>();
                    vs1.Add(a1vs[a1]);
                    AddRowPoints(meshi, nurl, pts1[a1], pts4[uddsd], elx, vs1, ref vaui);
                    vs1.Add(d1vs[uddsd]);
                    vssr.Insert(0, vs1);
                    a1--;
                }
                while (d1 <= uddsd)
                {
                    vs1 = new List<int>();
                    vs1.Add(a1vs[0]);
                    AddRowPoints(meshi, nurl, pts1[0], pts4[d1], elx, vs1, ref vaui);
                    vs1.Add(d1vs[d1]);
                    vssr.Insert(0, vs1);
                    d1++;
                }
                vs1 = new List<int>();
                vs1.Add(0);
                vssr.Insert(0, vs1);
            }
            // Row from the crva point nearest pd to pd.
            vs1 = new List<int>();
            vs1.Add(a1vs[a1lo - 1]);
            AddRowPoints(meshi, nurl, pts1[a1lo - 1], pd, elx, vs1, ref vaui);
            vs1.Add(3);
            vssr.Add(vs1);
        }

        // Straight rows pair crva points moving toward pb with crvc points moving back toward pc.
        while (a1lo <= a1hi && c1hi >= c1lo)
        {
            vs1 = new List<int>();
            vs1.Add(a1vs[a1lo]);
            AddRowPoints(meshi, nurl, pts1[a1lo], pts3[c1hi], elx, vs1, ref vaui);
            vs1.Add(c1vs[c1hi]);
            vssr.Add(vs1);
            a1lo++; c1hi--;
        }
        // Leftover points of one side are then paired with the other side's last used point; this
        // runs only when crvc has interior points.
        if (pts3.Length != 0)
        {
            while (a1lo <= a1hi)
            {
                vs1 = new List<int>();
                vs1.Add(a1vs[a1lo]);
                AddRowPoints(meshi, nurl, pts1[a1lo], pts3[c1lo], elx, vs1, ref vaui);
                vs1.Add(c1vs[c1lo]);
                vssr.Add(vs1);
                a1lo++;
            }
            while (c1hi >= c1lo)
            {
                vs1 = new List<int>();
                vs1.Add(a1vs[a1hi]);
                AddRowPoints(meshi, nurl, pts1[a1hi], pts3[c1hi], elx, vs1, ref vaui);
                vs1.Add(c1vs[c1hi]);
                vssr.Add(vs1);
                c1hi--;
            }
        }

        vs1 = new List<int>();
        // Trailing rows mirror the leading ones at the pb/pc end, ending either with side b from
        // pb to pc or with a single corner.
        if (c1lo == 0 && a1hi == uadsa)
        {
            vs1.Add(1);
            vs1.AddRange(b1vs);
            vs1.Add(2);
            vssr.Add(vs1);
        }
        else if (c1lo == 0)
        {
            // pc was shifted along crva: a row joins crva's point nearest pc to pc, then crva's
            // remaining points are paired with side b points taken from pc back toward pb, closed
            // by pb alone.
            vs1 = new List<int>();
            vs1.Add(a1vs[a1hi + 1]);
            AddRowPoints(meshi, nurl, pts1[a1hi + 1], pc, elx, vs1, ref vaui);
            vs1.Add(2);
            vssr.Add(vs1);
            if (a1hi + 1 == uadsa)
            {
                vs1 = new List<int>();
                vs1.Add(1);
                vs1.AddRange(b1vs);
                vs1.Add(2);
                vssr.Add(vs1);
            }
            else
            {
                int a1 = Math.Min(a1hi + 2, uadsa);
                int b1 = ubdsb;
                while (a1 <= uadsa && b1 >= 0)
                {
                    vs1 = new List<int>();
                    vs1.Add(a1vs[a1]);
                    AddRowPoints(meshi, nurl, pts1[a1], pts2[b1], elx, vs1, ref vaui);
                    vs1.Add(b1vs[b1]);
                    vssr.Add(vs1);
                    a1++; b1--;
                }
                while (a1 <= uadsa)
                {
                    vs1 = new List<int>();
                    vs1.Add(a1vs[a1]);
                    AddRowPoints(meshi, nurl, pts1[a1], pts2[0], elx, vs1, ref vaui);
                    vs1.Add(b1vs[0]);
                    vssr.Add(vs1);
                    a1++;
                }
                while (b1 >= 0)
                {
                    vs1 = new List<int>();
                    vs1.Add(a1vs[uadsa]);
                    AddRowPoints(meshi, nurl, pts1[uadsa], pts2[b1], elx, vs1, ref vaui);
                    vs1.Add(b1vs[b1]);
                    vssr.Add(vs1);
                    b1--;
                }
                vs1 = new List<int>();
                vs1.Add(1);
                vssr.Add(vs1);
            }
        }
        else
        {
            // pb was shifted along crvc: a row joins pb to crvc's point nearest it, then side b is
            // paired with crvc's remaining points, closed by pc alone.
            vs1 = new List<int>();
            vs1.Add(1);
            AddRowPoints(meshi, nurl, pb, pts3[c1lo - 1], elx, vs1, ref vaui);
            vs1.Add(c1vs[c1lo - 1]);
            vssr.Add(vs1);
            if (c1lo == 1)
            {
                vs1 = new List<int>();
                vs1.Add(1);
                vs1.AddRange(b1vs);
                vs1.Add(2);
                vssr.Add(vs1);
            }
            else
            {
                int b1 = 0;
                int c1 = Math.Max(c1lo - 2, 0);
                while (b1 <= ubdsb && c1 >= 0)
                {
                    vs1 = new List<int>();
                    vs1.Add(b1vs[b1]);
                    AddRowPoints(meshi, nurl, pts2[b1], pts3[c1], elx, vs1, ref vaui);
                    vs1.Add(c1vs[c1]);
                    vssr.Add(vs1);
                    b1++; c1--;
                }
                while (b1 <= ubdsb)
                {
                    vs1 = new List<int>();
                    vs1.Add(b1vs[b1]);
                    AddRowPoints(meshi, nurl, pts2[b1], pts3[0], elx, vs1, ref vaui);
                    vs1.Add(c1vs[0]);
                    vssr.Add(vs1);
                    b1++;
                }
                while (c1 >= 0)
                {
                    vs1 = new List<int>();
                    vs1.Add(b1vs[ubdsb]);
                    AddRowPoints(meshi, nurl, pts2[ubdsb], pts3[c1], elx, vs1, ref vaui);
                    vs1.Add(c1vs[c1]);
                    vssr.Add(vs1);
                    c1--;
                }
                vs1 = new List<int>();
                vs1.Add(2);
                vssr.Add(vs1);
            }
        }

        // Same stitching as the three-curve mesh, with extra cases for rows that share an end
        // vertex, such as the pa row following side d, which both start at 0. A shared first
        // vertex gives a leading triangle, and two-vertex rows sharing a start need only that
        // triangle.
        for (int vs0i = 1; vs0i < vssr.Count; ++vs0i)
        {
            List<int> vs0 = vssr[vs0i - 1];
            List<int> vsi = vssr[vs0i];
            int vs0i0 = 1;
            int vsii0 = 1;
            if (vs0.Count >= vsi.Count + 2)
            {
                meshi.Faces.AddFace(vs0[vs0i0 - 1], vs0[vs0i0], vsi[vsii0 - 1]);
                vs0i0++;
            }
            else if (vsi.Count >= vs0.Count + 2)
            {
                meshi.Faces.AddFace(vs0[vs0i0 - 1], vsi[vsii0 - 1], vsi[vsii0]);
                vsii0++;
            }
            else if (vs0[0] == vsi[0])
            {
                meshi.Faces.AddFace(vs0[0], vs0[vs0i0++], vsi[vsii0++]);
                if ((vs0.Count == 2) && (vsi.Count == 2)) continue;
            }
            // Quads stop one step short of the end so the final pair can be checked: a shared last
            // vertex gives a closing triangle instead of a quad.
            int vs0l = vs0.Count - 1;
            int vsil = vsi.Count - 1;
            while ((vs0i0 < vs0l) && (vsii0 < vsil))
            {
                meshi.Faces.AddFace(vs0[vs0i0 - 1], vs0[vs0i0], vsi[vsii0], vsi[vsii0 - 1]);
                vs0i0++;
                vsii0++;
            }
            if ((vs0i0 < vs0.Count) && (vsii0 < vsi.Count))
            {
                if (vs0[vs0i0] == vsi[vsii0])
                {
                    meshi.Faces.AddFace(vs0[vs0i0 - 1], vs0[vs0i0++], vsi[vsii0 - 1]);
                    vsii0++;
                }
                else
                {
                    meshi.Faces.AddFace(vs0[vs0i0 - 1], vs0[vs0i0++], vsi[vsii0], vsi[vsii0 - 1]);
                    vsii0++;
                }
            }
            while (vs0i0 < vs0.Count)
            {
                meshi.Faces.AddFace(vs0[vs0i0 - 1], vs0[vs0i0], vsi[vsii0 - 1]);
                vs0i0++;
            }
            while (vsii0 < vsi.Count)
            {
                meshi.Faces.AddFace(vs0[vs0i0 - 1], vsi[vsii0], vsi[vsii0 - 1]);
                vsii0++;
            }
        }
        return meshi;
    }
    #endregion

    #region mesh to srf
    /// <summary>
    /// Rebuilds a brep from a mesh, trying three ways in order: a two-curve loft for a tube-like
    /// mesh, then, with bAls, planar breps from merged coplanar faces, then one surface per face
    /// joined together. sts is the join and planarity tolerance, and pln is passed to
    /// SplitPolylineByAngle. The work is done on a duplicate because GroupCoplanarFaces edits
    /// faces.
    /// </summary>
    internal static Rhino.Geometry.Brep ConvertMeshToBrep(Rhino.Geometry.Mesh aMesh, bool bAls = false, bool bNgon = false
        , double sts = 0.0001, double pln = 0.001)
    {
        Rhino.Geometry.Mesh msh = aMesh.DuplicateMesh();

        {
            Rhino.Geometry.Polyline[] tor = msh.GetNakedEdges();
            // Tube test: exactly two naked boundary loops, each planar within sts and projected
            // onto its plane.
            if (tor?.Length == 2)
            {
                var p1 = tor[0]; var p2 = tor[1];
                Plane p3 = Plane.Unset;
                Plane p4 = Plane.Unset;
                if (new PolylineCurve(p1).TryGetPlane(out p3, sts) && new PolylineCurve(p2).TryGetPlane(out p4, sts))
                {
                    p1.Transform(Transform.PlanarProjection(p3));
                    p2.Transform(Transform.PlanarProjection(p4));
                    // Both loops must be closed, have equal point counts above five, and together
                    // hold every mesh vertex once; closed polylines repeat their first point,
                    // hence the + 2. Example: two 12-vertex rings of a 24-vertex mesh give 13 + 13
                    // = 26.
                    if (p1.Count > 5 && p1.Count == p2.Count && p1.IsClosed && p2.IsClosed
                        && new PolylineCurve(p1).IsPlanar(sts) && new PolylineCurve(p2).IsPlanar(sts)
                        && p1.Count + p2.Count == aMesh.Vertices.Count + 2)
                    {
                        var cr1 = PolylineGeometry.FitArcToPoints(p1, sts);
                        var cr2 = PolylineGeometry.FitArcToPoints(p2, sts);
                        Rhino.Geometry.Curve crv1 = null;
                        Rhino.Geometry.Curve crv2 = null;
                        // A loop that fits an arc becomes an ArcCurve; otherwise it is turned into
                        // a curve by SplitPolylineByAngle.
                        if (cr1.IsValid) crv1 = new Rhino.Geometry.ArcCurve(cr1);
                        else crv1 = PolylineGeometry.SplitPolylineByAngle(p1, pln);
                        if (cr2.IsValid) crv2 = new Rhino.Geometry.ArcCurve(cr2);
                        else crv2 = PolylineGeometry.SplitPolylineByAngle(p2, pln);
                        var bs = Rhino.Geometry.Brep.CreateFromLoft(new List<Curve>() { crv1, crv2 },
                            Rhino.Geometry.Point3d.Unset, Rhino.Geometry.Point3d.Unset, LoftType.Tight, aMesh.IsClosed);
                        // Only a single lofted brep is accepted; any other result falls through to
                        // the next method.
                        if (bs != null && bs.Length == 1) return bs[0];
                    }
                }
            }
        }

        if (bAls)
        {
            // Each region is an outer polyline with its holes; planar breps are built per region
            // and then joined.
            var pll = GroupCoplanarFaces(msh, true, sts, sts);
            if (pll != null)
            {
                var bss = new List<Brep>(); for (int i = 0; i < pll.Count; i++)
                {
                    var rs = Brep.CreatePlanarBreps(pll[i].ConvertAll(p => new PolylineCurve(p)));
                    if (rs != null) bss.AddRange(rs);
                }
                var brs = Brep.JoinBreps(bss, sts);
                if (brs != null && brs.Length > 0)
                {
                    // Several joined pieces are merged into one brep; a null merge falls through
                    // to the per-face path.
                    var brp = brs.Length == 1 ? brs[0] : Brep.MergeBreps(brs, sts);
                    if (brp != null) return brp;
                }
            }
        }

        {
            List<Brep> srv = new List<Brep>();
            for (int i = 0; i < msh.Faces.Count; i++)
            {
                var fc = msh.Faces[i];
                var pt1 = msh.Vertices[fc.A]; var pt2 = msh.Vertices[fc.B]; var pt3 = msh.Vertices[fc.C];

                if (fc.IsTriangle) srv.Add(Brep.CreateFromCornerPoints(pt1, pt2, pt3, sts));
                else
                {
                    var pt4 = msh.Vertices[fc.D];
                    // With bNgon, a quad whose fourth corner lies more than sts off the plane of
                    // its first three is split into triangles (1,2,3) and (3,4,1); a planar quad,
                    // or any quad without bNgon, becomes one four-corner surface.
                    if (bNgon)
                    {
                        Point3d ptt = Point3d.Origin;
                        var pln1 = new Plane(pt1, pt2, pt3);
                        if (pln1.IsValid && pln1.RemapToPlaneSpace(new Point3d(pt4.X, pt4.Y, pt4.Z), out ptt)
                            && Math.Abs(ptt.Z) > sts)
                        {
                            srv.Add(Brep.CreateFromCornerPoints(pt1, pt2, pt3, sts));
                            srv.Add(Brep.CreateFromCornerPoints(pt3, pt4, pt1, sts));
                        }
                        else srv.Add(Brep.CreateFromCornerPoints(pt1, pt2, pt3, pt4, sts));
                    }
                    else srv.Add(Brep.CreateFromCornerPoints(pt1, pt2, pt3, pt4, sts));
                }
            }
            // A null join gives null, a single piece is returned as is, and several pieces are
            // merged.
            var bs = Brep.JoinBreps(srv, sts);
            if (bs == null) return null;
            else if (bs.Length == 1) return bs[0];
            return Brep.MergeBreps(bs, sts);
        }
    }
    #endregion

    #region coplanar faces
    /// <summary>
    /// Prepares what MergeCoplanarRegions needs: a plane per face, each face's vertex indices, each
    /// face's set of edge indices, and a dictionary of undirected edges with their lengths and
    /// faces. Returns null when any edge is used by more than two faces. Changes meshi when bAlss
    /// splits non-planar quads.
    /// </summary>
    internal static List<List<Polyline>> GroupCoplanarFaces(Mesh meshi, bool bAlss, double ntS, double minDH)
    {
        List<Plane> planes = new List<Plane>(meshi.Faces.Count);
        List<List<int>> faceedges = new List<List<int>>();
        List<HashSet<int>> vfcs = new List<HashSet<int>>();
        List<Point3d> pts = meshi.Vertices.ToPoint3dArray().ToList();
        var edges = new Dictionary<string, EdgeInfo>();
        var edgeKeys = new List<EdgeKey>();
        var quadss = new List<Tuple<int, int, int>>();
        for (int i = 0; i < meshi.Faces.Count; ++i)
        {
            MeshFace mf = meshi.Faces[i];
            var pt1 = (Point3d)meshi.Vertices[mf.A];
            var pt2 = (Point3d)meshi.Vertices[mf.B];
            var pt3 = (Point3d)meshi.Vertices[mf.C];
            var plane1 = new Plane(pt1, pt2, pt3);
            // A quad whose fourth corner is more than minDH from the plane of A, B, C is, with
            // bAlss, cut in place to A, B, C, with C, D, A appended after the loop; without bAlss
            // its plane is set Unset, so it never merges.
            if (mf.IsQuad)
            {
                var pt4 = (Point3d)meshi.Vertices[mf.D];
                Point3d pt0 = Point3d.Unset;
                if (plane1.RemapToPlaneSpace(pt4, out pt0))
                {
                    if (Math.Abs(pt0.Z) > minDH)
                    {
                        if (bAlss)
                        {
                            meshi.Faces.SetFace(i, mf.A, mf.B, mf.C);
                            quadss.Add(new Tuple<int, int, int>(mf.C, mf.D, mf.A));
                        }
                        else plane1 = Plane.Unset;
                    }
                }
            }
            planes.Add(plane1);
        }
        // Split halves go at the end, keeping face indices aligned with the planes list.
        foreach (var t in quadss)
        {
            meshi.Faces.AddFace(new MeshFace(t.Item1, t.Item2, t.Item3));
            planes.Add(new Plane(meshi.Vertices[t.Item1], meshi.Vertices[t.Item2], meshi.Vertices[t.Item3]));
        }
        for (int i = 0; i < meshi.Faces.Count; ++i)
        {
            MeshFace mf = meshi.Faces[i];

            // pbu lists the face's vertex indices; MergeCoplanarRegions reads the faceedges
            // entries as vertices.
            List<int> pbu = new List<int>() { mf.A, mf.B, mf.C };
            EdgeKey eg = new EdgeKey(mf.A, mf.B);
            var key = eg.Key;
            HashSet<int> vfc = new HashSet<int>();
            // The first face to use an edge creates its entry with the next edgeKeys index, and a
            // second face is added to it; a third face means a non-manifold edge and ends the call
            // with null.
            if (edges.ContainsKey(key))
            {
                if (edges[key].FaceIndices.Count > 1)
                {
                    return null;
                }
                edges[key].FaceIndices.Add(i);
                vfc.Add(edges[key].Index);
            }
            else
            {
                edges.Add(key, new EdgeInfo(pts[mf.A].DistanceTo(pts[mf.B]), edgeKeys.Count, i));
                vfc.Add(edgeKeys.Count); edgeKeys.Add(eg);
            }

            eg = new EdgeKey(mf.B, mf.C);
            key = eg.Key;
            if (edges.ContainsKey(key))
            {
                if (edges[key].FaceIndices.Count > 1)
                {
                    return null;
                }
                edges[key].FaceIndices.Add(i);
                vfc.Add(edges[key].Index);
            }
            else
            {
                edges.Add(key, new EdgeInfo(pts[mf.B].DistanceTo(pts[mf.C]), edgeKeys.Count, i));
                vfc.Add(edgeKeys.Count); edgeKeys.Add(eg);
            }

            // A triangle closes with edge C-A; a quad adds C-D and A-D.
            if (mf.IsTriangle)
            {
                eg = new EdgeKey(mf.C, mf.A);
                key = eg.Key;
                if (edges.ContainsKey(key))
                {
                    if (edges[key].FaceIndices.Count > 1)
                    {
                        return null;
                    }
                    edges[key].FaceIndices.Add(i);
                    vfc.Add(edges[key].Index);
                }
                else
                {
                    edges.Add(key, new EdgeInfo(pts[mf.A].DistanceTo(pts[mf.C]), edgeKeys.Count, i));
                    vfc.Add(edgeKeys.Count); edgeKeys.Add(eg);
                }
            }
            else
            {
                eg = new EdgeKey(mf.C, mf.D);
                key = eg.Key;
                if (edges.ContainsKey(key))
                {
                    if (edges[key].FaceIndices.Count > 1)
                    {
                        return null;
                    }
                    edges[key].FaceIndices.Add(i);
                    vfc.Add(edges[key].Index);
                }
                else
                {
                    edges.Add(key, new EdgeInfo(pts[mf.D].DistanceTo(pts[mf.C]), edgeKeys.Count, i));
                    vfc.Add(edgeKeys.Count); edgeKeys.Add(eg);
                }
                eg = new EdgeKey(mf.A, mf.D);
                key = eg.Key;
                if (edges.ContainsKey(key))
                {
                    if (edges[key].FaceIndices.Count > 1)
                    {
                        return null;
                    }
                    edges[key].FaceIndices.Add(i);
                    vfc.Add(edges[key].Index);
                }
                else
                {
                    edges.Add(key, new EdgeInfo(pts[mf.D].DistanceTo(pts[mf.A]), edgeKeys.Count, i));
                    vfc.Add(edgeKeys.Count); edgeKeys.Add(eg);
                }

                pbu.Add(mf.D);
            }

            vfcs.Add(vfc);
            faceedges.Add(pbu);
        }

        // srfb is empty, so no vertex or region is excluded from merging.
        return MergeCoplanarRegions(edges, pts, edgeKeys, faceedges, vfcs, planes, new HashSet<int>()
            , meshi.GetBoundingBox(false), ntS, minDH);
    }
    /// <summary>
    /// Quad-remeshes meshi, computing its normals first if it has none, and returns the result only
    /// when it has fewer faces than the input; otherwise returns null. meshi keeps any normals
    /// computed here.
    /// </summary>
    internal static Rhino.Geometry.Mesh QuadRemeshMesh(Rhino.Geometry.Mesh meshi, QuadRemeshParameters qr)
    {
        if (meshi.Normals.Count == 0) meshi.Normals.ComputeNormals();
        var msh = meshi.QuadRemesh(qr);
        if (msh != null && msh.Faces.Count < meshi.Faces.Count) return msh;
        return null;
    }
    /// <summary>
    /// Greedily merges neighbouring faces into planar regions, then turns each region's boundary
    /// edges into polylines. Regions start as single faces. fjft maps each face to its region's
    /// representative, facesss holds each region's boundary edge indices, and faceedgess holds each
    /// representative's vertex indices. Returns regions, each an outer polyline followed by the
    /// polylines inside it, or null when no merge happened or a boundary cannot be joined into
    /// polylines.
    /// </summary>
    internal static List<List<Polyline>> MergeCoplanarRegions(Dictionary<string, EdgeInfo> edges, List<Point3d> pts, List<EdgeKey> jpel,
        List<List<int>> faceedgess, List<HashSet<int>> facesss, List<Plane> planes, HashSet<int> srfb
        , BoundingBox bb, double alfl, double minDH)
    {

        bool aRes = false;
        var fjft = new List<int>(planes.Count);
        for (int j = 0; j < planes.Count; j++) fjft.Add(j);

        // Edges are visited longest first; each entry holds the edge index and its face list.
        var sgas = edges.OrderByDescending(er => er.Value.Length).ToList().ConvertAll(er => new Tuple<int, List<int>>(er.Value.Index, er.Value.FaceIndices));
        for (int ai = 0; ai < sgas.Count; ai++)
        {
            var sga1i = sgas[ai];
            var ij = sga1i.Item1;
            var ed = jpel[ij];
            var p10 = ed.StartVertex; var p20 = ed.EndVertex;
            // An edge touching a vertex in srfb is never merged across.
            if (srfb.Contains(p10) || srfb.Contains(p20)) continue;
            var face12 = sga1i.Item2;//共享边的三角形
            if (face12.Count == 2)
            {
                if (face12[0] >= fjft.Count || face12[1] >= fjft.Count) return null;
                var fjg1 = fjft[face12[0]]; var fjg2 = fjft[face12[1]];
                // Both faces are already in one region, so the edge is interior and leaves the
                // region's boundary set.
                if (fjg1 == fjg2) { facesss[fjg1].Remove(ij); continue; }

                var p01 = planes[fjg1];
                var p11 = planes[fjg2];
                // A region with an Unset plane, such as an unsplit non-planar quad, never merges.
                if (!(p01.IsValid && p11.IsValid)) continue;
                var fec0 = faceedgess[fjg1];
                var fec1 = faceedgess[fjg2];

                {
                    // Coplanarity test: every vertex of the second representative face, other than
                    // the shared edge's ends, must lie within minDH of the first region's plane.
                    // Only the representative faces' vertices and planes are compared, not every
                    // face of each region.
                    var bk = true;
                    foreach (var p in fec1)
                    {
                        if (p == p10 || p == p20) continue;
                        var p2d = pts[p];
                        var p2d2 = Point3d.Unset;
                        if (p01.RemapToPlaneSpace(p2d, out p2d2))
                        {
                            if (Math.Abs(p2d2.Z) > minDH) { bk = false; break; }
                        }
                        else { bk = false; break; }
                    }
                    // For two triangles the test is retried the other way round, using the second
                    // one's plane, which also swaps which region survives.
                    if (!bk && fec0.Count == 3 && fec1.Count == 3)
                    {
                        bk = true;
                        p01 = planes[fjg2];
                        int j2 = fjg1; fjg1 = fjg2; fjg2 = j2;
                        foreach (var p in fec0)
                        {
                            if (p == p10 || p == p20) continue;
                            var p2d = pts[p];
                            var p2d2 = Point3d.Unset;
                            if (p01.RemapToPlaneSpace(p2d, out p2d2))
                            {
                                if (Math.Abs(p2d2.Z) > minDH) { bk = false; break; }
                            }
                            else { bk = false; break; }
                        }
                    }
                    if (bk)
                    {
                        aRes = true;
                        // Merge: the shared edge is dropped from both sets, then the second
                        // region's edges toggle in the first, so edges the two have in common
                        // cancel. Example: {e1, e2, e} and {e, e3, e4} give {e1, e2, e3, e4}.
                        var smli = facesss[fjg1];
                        var srf0 = facesss[fjg2];
                        smli.Remove(ij); facesss[fjg2].Remove(ij);
                        foreach (var s0 in srf0)
                        {
                            if (smli.Contains(s0)) smli.Remove(s0);
                            else smli.Add(s0);
                        }
                        facesss[fjg2] = null;
                        // Every face pointing to the absorbed region is redirected, so each fjft
                        // entry always names a live representative.
                        for (int i = 0; i < fjft.Count; ++i) if (fjft[i] == fjg2) fjft[i] = fjg1;
                        faceedgess[fjg2] = null;
                    }
                }
            }
        }
        if (!aRes) return null;

        // Points within one octree cell of an earlier point are snapped onto it, so boundary lines
        // meet exactly before joining.
        var octree = new NodeOctree(alfl, bb);
        for (int i = 0; i < pts.Count; i++)
        {
            var pt = pts[i];
            var tn = octree.FindPoint(pt);
            if (tn == null) octree.AddPoint(i, pt); else pts[i] = tn.Location.Location;
        }

        List<List<Polyline>> six = new List<List<Polyline>>();//result
        for (int ii = 0; ii < faceedgess.Count; ii++)
        {
            if (facesss[ii] == null || srfb.Contains(ii)) continue;

            var ln1 = new List<Line>();
            var faces1 = facesss[ii];
            foreach (var face in faces1)
            {
                var bb1 = jpel[face];
                var p0 = pts[bb1.StartVertex]; var p1 = pts[bb1.EndVertex];
                Line line = new Line(p0, p1);
                // Boundary lines shorter than half of alfl are dropped.
                if (line.Length > alfl / 2) ln1.Add(line);
            }

            var nts = PolylineGeometry.JoinLinesToPolylines(ln1, alfl);
            // A single joined polyline is the whole region and is kept if its bounding-box
            // diagonal reaches alfl.
            if (nts != null && nts.Count == 1)
            {
                var p = nts[0];
                if (p.BoundingBox.Diagonal.Length >= alfl) six.Add(new List<Polyline>() { p });
            }
            else
            {
                // Otherwise the lines are joined as curves, and any piece that is not a polyline
                // fails the whole call.
                var ncs = Curve.JoinCurves(ln1.ConvertAll(q => new LineCurve(q)));
                if (ncs == null || ncs.Length == 0) return null;
                var pls = new List<Polyline>();
                foreach (var crv in ncs)
                {
                    var pln = new Polyline();
                    if (!crv.TryGetPolyline(out pln)) return null;
                    if (pln.Count > 3 && pln.BoundingBox.Diagonal.Length > alfl) pls.Add(pln);
                }
                // Largest first: each polyline collects the smaller ones whose first point lies
                // inside it as holes. j scans downward so removals do not shift entries not yet
                // checked.
                pls = pls.OrderByDescending(p => p.BoundingBox.Diagonal.Length).ToList();
                for (int i = 0; i < pls.Count; ++i)
                {
                    var p = pls[i];
                    var p11 = new List<Polyline>() { p };
                    for (int j = pls.Count - 1; j > i; --j)
                    {
                        var pl1 = pls[j];
                        if (PolylineGeometry.IsPointInside(p, pl1[0], alfl))
                        {
                            p11.Add(pl1);
                            pls.RemoveAt(j);
                        }
                    }
                    six.Add(p11);
                }
            }
        }
        return six;
    }
    /// <summary>
    /// Splits polyline into runs at corners that turn more than 25 degrees, and finds the corners
    /// of each polyline in pls the same way. For every such corner it returns two lines joining it
    /// to its two nearest points, taken from the runs' points and from the other polylines'
    /// corners.
    /// </summary>
    internal static List<LineCurve> ExtractCornerLines(Polyline polyline, List<Polyline> pls, Brep brep)
    {
        double alfMax = RhinoMath.ToRadians(25);
        List<Polyline> segs = new List<Polyline>();
        int ct = polyline.Count;
        // For a closed polyline the repeated end point is left out, so ct counts distinct points.
        if (polyline.IsClosed) ct = polyline.Count - 1;
        // ve0 starts as the closing edge into point 0, so the turn at point 0 is tested on the
        // first pass.
        Vector3d ve0 = polyline[0] - polyline[ct - 1];
        Vector3d ve1;
        Polyline pl = new Polyline();
        for (int i = 1; i <= ct; ++i)
        {
            ve1 = polyline[i % ct] - polyline[i - 1];
            // A turn at point i - 1 ends the current run there, the corner being the last point of
            // one run and the first of the next. An empty run is not split, so a corner at point 0
            // simply starts the first run.
            if (BasicOpenNurbs.calcAngleBetweenVectors(ve1, ve0) > alfMax)
            {
                if (pl.Count > 0)
                {
                    pl.Add(polyline[i - 1]);
                    segs.Add(pl);
                    pl = new Polyline();
                }
            }
            pl.Add(polyline[i - 1]);
            ve0 = ve1;
        }
        // The last run is closed back to point 0, so with no corner at point 0 the first and last
        // runs meet there without being joined.
        pl.Add(polyline[0]);
        segs.Add(pl);

        List<LineCurve> rv = new List<LineCurve>(polyline.Count);
        List<Polyline> corners = new List<Polyline>(pls.Count);
        for (int k = 0; k < pls.Count; ++k)
        {
            Polyline cs = new Polyline();
            pl = pls[k];
            // last is the final distinct point: Count - 2 for a closed polyline and Count - 1 for
            // an open one, which is still treated as closing back to its start.
            int last = pl.Count - 2;
            if (!pl.IsClosed) last = pl.Count - 1;
            ve0 = pl[0] - pl[last];
            ve1 = pl[1] - pl[0];
            // Turn at the first point, between the closing edge and the first edge.
            if (BasicOpenNurbs.calcAngleBetweenVectors(ve1, ve0) > alfMax) cs.Add(pl[0]);
            ve0 = ve1;
            for (int j = 2; j <= last; ++j)
            {
                ve1 = pl[j] - pl[j - 1];
                if (BasicOpenNurbs.calcAngleBetweenVectors(ve1, ve0) > alfMax) cs.Add(pl[j - 1]);
                ve0 = ve1;
            }
            ve1 = pl[0] - pl[last];
            if (BasicOpenNurbs.calcAngleBetweenVectors(ve1, ve0) > alfMax) cs.Add(pl[last]);
            corners.Add(cs);
        }

        for (int k = 0; k < corners.Count; ++k)
        {
            pl = corners[k];
            for (int n = 0; n < pl.Count; ++n)
            {
                Point3d pt = pl[n];
                // p1/d1 keep the nearest candidate and p2/d2 the second nearest; each run
                // contributes only its own nearest point.
                int idx = segs[0].ClosestIndex(pt);
                Point3d p1 = segs[0][idx];
                Point3d p2 = p1;
                double d1 = p1.DistanceTo(pt);
                double d2 = d1;
                for (int s = 1; s < segs.Count; ++s)
                {
                    idx = segs[s].ClosestIndex(pt);
                    Point3d pc = segs[s][idx];
                    double dc = pc.DistanceTo(pt);
                    if (dc < d1)
                    {
                        d2 = d1;
                        p2 = p1;
                        d1 = dc;
                        p1 = pc;
                    }
                    else if (dc < d2)
                    {
                        d2 = dc;
                        p2 = pc;
                    }
                }
                // Corners of the other polylines compete too, so corners of two inner polylines
                // can be joined to each other.
                for (int s = 0; s < corners.Count; ++s)
                {
                    if (s == k || corners[s].Count == 0) continue;
                    idx = corners[s].ClosestIndex(pt);
                    Point3d pc = corners[s][idx];
                    double dc = pc.DistanceTo(pt);
                    if (dc < d1)
                    {
                        d2 = d1;
                        p2 = p1;
                        d1 = dc;
                        p1 = pc;
                    }
                    else if (dc < d2)
                    {
                        d2 = dc;
                        p2 = pc;
                    }
                }
                rv.Add(new LineCurve(p1, pt));
                rv.Add(new LineCurve(p2, pt));
            }
        }
        return rv;
    }
    #endregion
}
