/*
 * Builds a face-adjacency graph from an IFC polygonal face set or a Rhino mesh, then splits it
 * into connected shells and exports it back to IFC faces, debug Rhino objects or naked-edge lines.
 * Both constructors feed each boundary loop to AddLoop. AddLoop resolves every corner to a shared
 * Vertex and keys each edge by Edge.ComputeKey, so the second face reaching an edge becomes its
 * FaceB. The two faces also become each other's Children. Edges, Vertices and Faces are the shared
 * state that every later query and export reads.
 */
using ZenviNia.Ifc;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

internal class FaceGraph
{
    /// <summary>
    /// Holds the transform passed to the IFC constructor and stays identity for the other
    /// constructors.
    /// </summary>
    private Transform transform = Transform.Identity;

    /// <summary>
    /// Keyed by the string from Edge.ComputeKey, so both faces that use the same vertex pair land
    /// on one Edge.
    /// </summary>
    internal Dictionary<string, Edge> Edges = new Dictionary<string, Edge>();  ///Hash edges
    /// <summary>
    /// Keyed by vertex index. A key can alias another vertex when AddLoop merges coincident points,
    /// so one Vertex may appear under several keys.
    /// </summary>
    internal Dictionary<int, Vertex> Vertices = new Dictionary<int, Vertex>(); //Index dictionary
    internal Dictionary<int, SurfaceNode> Faces = new Dictionary<int, SurfaceNode>(); //Index dictionary
    internal FaceGraph(IfcPolygonalFaceSet face, Transform tr)
    {
        transform = tr;
        // Falls back to 0.00001 when the face set carries no precision; this tolerance drives both
        // octree merging and plane fitting.
        double tol = face.Precision == null ? 0.00001 : face.Precision.Tolerance;
        ZenviNia.Geometry.NodeOctree octree = new ZenviNia.Geometry.NodeOctree(tol);
        List<Point3d> points = face.Coordinates.Points();
        List<Vertex> verts = new List<Vertex>();
        // Indices start at 1 to match the 1-based CoordIndex values, which is why lookups below
        // subtract 1.
        int i = 1;
        foreach (var p in points)
        {
            var nPo = new Vertex(i++, p);
            verts.Add(nPo);
            Vertices[nPo.Index] = nPo;
            octree.AddNode(new ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation>(nPo.Index, new ZenviNia.Geometry.PointLocation(p)));
        }


        foreach (var it in face.Faces)
        {
            // The polyline is closed by repeating its first point, so a triangle gives 4 points;
            // fewer means under three corners and the face is skipped.
            var pgn = new Polyline(it.CoordIndex.Select(x => points[x - 1]));
            pgn.Add(pgn[0]);
            if (pgn == null || pgn.Count < 4) continue;
            Plane fPln = PolylineGeometry.FitPolylinePlane(pgn, tol);
            // The plane is fitted to untransformed coordinates, while AddLoop stores transformed
            // ones in the loop polyline.
            var f = new SurfaceNode(this, it.StepId, fPln);
            List<Vertex> vt = it.CoordIndex.ConvertAll(x => verts[x - 1]);
            AddLoop(f, vt, octree, tr);
            // Voids go onto the same SurfaceNode after the outer loop, so Polygons[0] stays the
            // outer boundary that the exporters rely on.
            if (it is IfcIndexedPolygonalFaceWithVoids iH) foreach (var hole in iH.InnerCoordIndices)
                {

                    vt = hole.ConvertAll(x => verts[x - 1]);
                    AddLoop(f, vt, octree, tr);
                }
        }
    }

    /// <summary>
    /// Mesh vertices are indexed from 0 here, unlike the 1-based IFC constructor, and no transform
    /// is applied.
    /// </summary>
    internal FaceGraph(Mesh msh, double tol)
    {
        Point3d[] pts = msh.Vertices.ToPoint3dArray();
        int i = 0;
        foreach (var p in pts)
        {
            Vertices[i] = new Vertex(i, p);
            i++;
        }
        ZenviNia.Geometry.NodeOctree octree = new ZenviNia.Geometry.NodeOctree(tol);
        i = 0;
        // With ngons present, each enumerated ngon (RhinoCommon also yields faces outside any
        // ngon) becomes one face. The early return then skips the per-face pass so nothing is
        // added twice.
        if (msh.Ngons.Count > 0)
        {
            foreach (var ngon in msh.GetNgonAndFacesEnumerable())
            {
                List<Vertex> verts = new List<Vertex>();
                foreach (var v in ngon.BoundaryVertexIndexList()) verts.Add(Vertices[(int)v]);
                // The face plane comes from the first three boundary vertices, so collinear
                // leading vertices give an invalid plane.
                var fPln = new Plane(verts[0].Point, verts[1].Point, verts[2].Point);
                var f = new SurfaceNode(this, i, fPln);
                AddLoop(f, verts, octree, Transform.Identity);
                i++;
            }
            return;
        }

        foreach (var fc in msh.Faces)
        {
            List<Vertex> verts = new List<Vertex>();
            verts.Add(Vertices[fc.A]);
            verts.Add(Vertices[fc.B]);
            verts.Add(Vertices[fc.C]);
            // Quads contribute a fourth corner; triangles stop at C.
            if (fc.IsQuad) verts.Add(Vertices[fc.D]);
            var fPln = new Plane(verts[0].Point, verts[1].Point, verts[2].Point);
            var f = new SurfaceNode(this, i, fPln);
            AddLoop(f, verts, octree, Transform.Identity);
            i++;
        }
    }
    internal FaceGraph() { }
    internal bool IsClosed()
    {
        // An edge without a FaceB is used by only one face, so any such edge makes the graph open.
        // An empty graph counts as closed.
        foreach (var e in Edges.Values) if (e.FaceB == null) return false;
        return true;
    }

    //Checks every face for shared edge to know if part of a single shell
    internal List<FaceGraph> SplitIntoShells() //Split into connected shells
    {
        // visFc tracks faces already placed in a shell, and remFc holds faces still waiting to
        // seed a new shell.
        var visFc = new HashSet<int>();
        var remFc = new HashSet<int>();
        foreach (int k in Faces.Keys) remFc.Add(k);
        List<FaceGraph> shells = new List<FaceGraph>();
        while (remFc.Count > 0)
        {
            FaceGraph shell = new FaceGraph();
            int first = remFc.First();
            visFc.Add(first);
            remFc.Remove(first);
            SurfaceNode f = Faces[first];
            shell.Faces[first] = f;
            // Ids returned by CollectUnvisited are queued and processed breadth-first. The visited
            // check drops ids that were queued more than once.
            List<int> usedIDs = f.CollectUnvisited(shell, visFc);
            HashSet<int> ids = new HashSet<int>();
            foreach (var u in usedIDs) ids.Add(u);

            while (ids.Count > 0)
            {
                int fid = ids.First();
                ids.Remove(fid);
                if (visFc.Contains(fid)) continue;
                f = Faces[fid];
                visFc.Add(fid);
                remFc.Remove(fid);
                shell.Faces[fid] = f;
                usedIDs = f.CollectUnvisited(shell, visFc);
                foreach (var u in usedIDs) ids.Add(u);
            }
            shells.Add(shell);
            // Drops the last batch of returned ids from the remaining set so they cannot seed
            // another shell.
            foreach (var u in usedIDs) remFc.Remove(u);
        }
        return shells;
    }

    /// <summary>
    /// Debug output: points and text dots named by vertex index, lines named by edge key, and each
    /// face's outer polyline named "fc" plus its index.
    /// </summary>
    internal void AddToDocument(Rhino.RhinoDoc doc)
    {
        ObjectAttributes att = doc.CreateDefaultAttributes();

        foreach (var vrt in Vertices.Values)
        {
            att.Name = vrt.Index.ToString();
            doc.Objects.AddPoint(vrt.Point, att);
            doc.Objects.AddTextDot(att.Name, vrt.Point, att);
        }

        foreach (var edg in Edges.Values)
        {
            att.Name = edg.Key;
            doc.Objects.AddLine(edg.Start.Point, edg.End.Point, att);
        }
        foreach (var f in Faces.Values)
        {
            att.Name = "fc" + f.Index.ToString();
            doc.Objects.AddPolyline(f.Polygons[0].Polyline, att);
        }
    }

    internal IfcPolygonalFaceSet ToIfcFaceSet(DatabaseIfc db, List<int> addIDs)
    {
        // Vertices are renumbered 1-based in dictionary enumeration order, because IFC coordinate
        // indices are 1-based.
        Dictionary<int, int> dId = new Dictionary<int, int>();
        List<Point3d> pts = new List<Point3d>();
        int ID = 1;
        foreach (var v in Vertices.Values)
        {
            pts.Add(v.Point);
            dId[v.Index] = ID++;
        }
        IfcCartesianPointList3D cl = new IfcCartesianPointList3D(db, pts);
        int cnt = Faces.Count;
        List<IfcIndexedPolygonalFace> ipgns = new List<IfcIndexedPolygonalFace>(cnt);

        foreach (var f in Faces.Values)
        {
            List<List<int>> inner = new List<List<int>>();
            List<int> ind = null;
            foreach (var l in f.Polygons)
            {
                List<int> polyIndices = new List<int>();
                int lastd = -1;
                foreach (int i in l.VertexIndices)
                {
                    int d;
                    // Consecutive corners that map to the same new index are collapsed. For
                    // example, loop indices [4,6,6,8] with 4→1, 6→2, 8→3 become [1,2,3].
                    if (dId.TryGetValue(i, out d) && lastd != d) polyIndices.Add(d);
                    lastd = d;
                }
                // A closing repeat of the first index is dropped, and any loop left with under 3
                // corners is discarded.
                if (polyIndices[polyIndices.Count - 1] == polyIndices[0]) polyIndices.RemoveAt(polyIndices.Count - 1);
                if (polyIndices.Count < 3) continue;
                // The first surviving loop becomes the outer boundary and later ones become voids.
                if (ind == null) ind = polyIndices;
                else inner.Add(polyIndices);

            }
            if (ind != null)
            {
                if (inner.Count > 0)
                    ipgns.Add(new IfcIndexedPolygonalFaceWithVoids(db, ind, inner));
                else if (ind.Count > 2) ipgns.Add(new IfcIndexedPolygonalFace(db, ind));
                continue;
            }
            if (inner.Count == 1 && inner[0].Count > 2) ipgns.Add(new IfcIndexedPolygonalFace(db, inner[0]));
        }
        var ibes = new IfcPolygonalFaceSet(cl, ipgns);
        // The set is flagged Closed only when every edge has two faces.
        if (IsClosed()) ibes.Closed = true;
        // When a list is given, step ids are appended in order: point list, each face, then the
        // face set.
        if (addIDs == null) return ibes;
        addIDs.Add(cl.StepId);
        addIDs.AddRange(ipgns.ConvertAll(x => x.StepId));
        addIDs.Add(ibes.StepId);
        return ibes;
    }

    internal List<IfcFace> ToIfcFaces(DatabaseIfc db)
    {
        // One IfcCartesianPoint is made per dictionary entry and keyed by vertex index, so aliased
        // keys resolve through the Vertex's own Index.
        Dictionary<int, IfcCartesianPoint> fcPts = new Dictionary<int, IfcCartesianPoint>();
        foreach (var p in Vertices.Values)
        {
            IfcCartesianPoint cp = new IfcCartesianPoint(db, p.Point);
            fcPts[p.Index] = cp;
        }

        List<IfcFace> fcs = new List<IfcFace>();
        foreach (var face in Faces.Values)
        {
            if (face.Polygons.Count == 0) continue;

            BoundaryLoop lastFb = face.Polygons[0];
            List<IfcCartesianPoint> pts = new List<IfcCartesianPoint>();
            // Starting with the last index skips a trailing repeat of the first corner. The count
            // therefore reflects distinct consecutive corners, and a face needs more than two of
            // them.
            int last = lastFb.VertexIndices.Last();
            foreach (int p in lastFb.VertexIndices)
            {
                if (last == p) continue;
                pts.Add(fcPts[p]);
                last = p;
            }
            if (pts.Count > 2)
            {
                // The loop itself is built from all stored indices, including any consecutive
                // repeats that the count above ignored.
                var plp = new IfcPolyLoop(lastFb.VertexIndices.Select(x => fcPts[x]));
                IfcFaceOuterBound fb = new IfcFaceOuterBound(plp, true);
                IfcFace fc = new IfcFace(fb);
                foreach (BoundaryLoop lb in face.Polygons.Skip(1))
                {
                    plp = new IfcPolyLoop(lb.VertexIndices.Select(x => fcPts[x]));
                    var boun = new IfcFaceBound(plp, true);
                    fc.Bounds.Add(boun);
                }
                fcs.Add(fc);
            }

        }

        return fcs;
    }

    internal List<Line> GetEdgeLines()
    {
        List<Line> lns = new List<Line>();
        // Returns only naked edges, those with no second face, as line segments.
        foreach (var e in Edges.Values) if (e.FaceB == null) lns.Add(new Line(e.Start.Point, e.End.Point));
        return lns;
    }

    internal void AddLoop(SurfaceNode f, List<Vertex> vt, ZenviNia.Geometry.NodeOctree octree, Transform tr)
    {
        // Loops with fewer than three vertices add nothing to the graph.
        if (vt.Count < 3) return;
        // The previous vertex starts as the last one, so the first iteration creates the closing
        // edge from last to first.
        Vertex pVert = vt.Last();
        // A vertex already present by index is reused. Otherwise the octree, searched at
        // transformed coordinates within tolerance, either registers the vertex as new or aliases
        // its index to the nearby existing one.
        if (Vertices.TryGetValue(pVert.Index, out Vertex exPt)) pVert = exPt;
        else
        {
            var cd = pVert.Point;
            cd.Transform(tr);
            var nn = octree.FindPoint(cd);
            if (nn == null)
            {
                Vertices.Add(pVert.Index, pVert);
                octree.AddPoint(pVert.Index, cd);
            }
            else
            {
                Vertices.Add(pVert.Index, Vertices[nn.Item]);
                pVert = Vertices[nn.Item];
            }
        }

        List<int> cnd = new List<int>();
        List<Edge> edgesForPolyline = new List<Edge>();
        Polyline pll = new Polyline();
        for (int i = 0; i < vt.Count; i++)
        {
            var pt = vt[i];

            var cd = pt.Point;
            cd.Transform(tr);

            if (Vertices.TryGetValue(pt.Index, out Vertex exPt2)) pt = exPt2;
            else
            {
                var nn = octree.FindPoint(cd);
                if (nn == null)
                {
                    Vertices.Add(pt.Index, pt);
                    octree.AddPoint(pt.Index, cd);
                }
                else
                {
                    Vertices.Add(pt.Index, Vertices[nn.Item]);
                    pt = Vertices[nn.Item];
                }
            }
            cnd.Add(pt.Index);
            int i1 = 0, i2 = 0;
            var ky = Edge.ComputeKey(pVert, pt, ref i1, ref i2);
            // An empty key skips the edge and the polyline point, and leaves the previous vertex
            // unchanged. The vertex index is still recorded in cnd.
            if (string.IsNullOrEmpty(ky))
            {
                continue;
            }

            Edge fff = null;
            if (Edges.TryGetValue(ky, out fff))
            {
                // A later face using the same edge overwrites FaceB. The adjacency link is added
                // once, in both directions.
                fff.FaceB = f;
                if (!f.Children.Contains(fff.FaceA))
                {
                    f.Children.Add(fff.FaceA);
                    fff.FaceA.Children.Add(f);
                }
            }
            else
            {
                // The edge endpoints come from the indices that ComputeKey writes to i1 and i2.
                fff = new Edge(f, Vertices[i1], Vertices[i2]);
                Edges[ky] = fff;
            }
            edgesForPolyline.Add(fff);
            pll.Add(cd);
            pVert = pt;
        }
        if (pll.Count > 0)
        {
            // The loop polyline holds transformed coordinates and is closed by repeating its first
            // point.
            pll.Add(pll[0]);
            f.Polygons.Add(new BoundaryLoop(f, cnd, edgesForPolyline, pll));
        }
    }

    /// <summary>
    /// Reads the graph as a capped tube: the two faces with the most neighbours are the caps and
    /// every other face must be a quad. It then walks the tube cap to cap, returning one closed
    /// vertex ring per step, or null when the shape does not fit.
    /// </summary>
    private List<Polyline> ExtractRingPolylines(double tol)
    {
        var iFis = Faces.Values.OrderByDescending(x => x.Children.Count).ToList();
        SurfaceNode f1 = iFis[0];
        SurfaceNode f2 = iFis[1];
        List<Edge> c1Fi = f1.Polygons[0].Edges;
        List<Edge> c2Fi = f2.Polygons[0].Edges;
        // For example, hexagonal caps with two rings of six quads give 14 faces, and (14-2)%6 is
        // 0. Cap neighbour counts must also equal their edge counts.
        int trC = (iFis.Count - 2) % c1Fi.Count;
        if (trC != 0 || c1Fi.Count != f2.Polygons[0].Edges.Count || f1.Children.Count != c1Fi.Count || f2.Children.Count != c2Fi.Count) return null;
        foreach (var f in iFis.Skip(2)) if (f.Children.Count != 4) return null;
        BoundaryLoop cycle = f1.Polygons[0];
        List<SurfaceNode> cycFis = new List<SurfaceNode>();
        List<Edge> cycFes = cycle.Edges;
        foreach (Edge e in cycFes) cycFis.Add(e.FaceA == f1 ? e.FaceB : e.FaceA);
        Edge e1 = cycFes[0];
        Edge e2 = cycFes[1];
        int eA = e1.Start.Index;
        int eB = e1.End.Index;
        Vertex pvPt = null;
        List<int> ids = new List<int>();
        // Orients the first ring by finding which end of the first cap edge touches the second.
        // Later vertices are taken by walking the cap edges, and the last one is dropped because
        // it returns to the start.
        if (eA == e2.Start.Index || eA == e2.End.Index)
        {
            pvPt = e2.Start;
            ids.Add(eB);
            ids.Add(eA);
        }
        else
        {
            pvPt = e2.End;
            ids.Add(eA);
            ids.Add(eB);
        }
        foreach (Edge e in cycFes.Skip(1))
        {
            pvPt = e.End == pvPt ? e.Start : e.End;
            ids.Add(pvPt.Index);
        }
        ids.RemoveAt(ids.Count - 1);
        var plys = new List<Polyline>();
        var ply = new Polyline(ids.Select(x => Vertices[x].Point));
        ply.Add(ply[0]);
        plys.Add(ply);

        bool fin = false;
        while (!fin)
        {
            List<SurfaceNode> nCycFis = new List<SurfaceNode>();
            List<Edge> nCycFes = new List<Edge>();
            List<int> nCycIDs = new List<int>();
            SurfaceNode pvFi = cycFis.Last();
            ply = new Polyline();
            for (int i = 0; i < ids.Count; i++)
            {
                SurfaceNode nxFi = cycFis[i];
                var csy = nxFi.Polygons[0];
                var nxtF1 = cycFes[i];
                int vId = ids[i];
                Edge nxtF2 = null;
                // The rung edge shared with the previous face in the ring gives the next ring
                // vertex, taken as its endpoint opposite the current ring vertex.
                foreach (var k in csy.Edges)
                {
                    if (k.FaceA == pvFi && k.FaceB == nxFi)
                    {
                        nxtF2 = k;
                        break;
                    }
                    if (k.FaceA == nxFi && k.FaceB == pvFi)
                    {
                        nxtF2 = k;
                        break;
                    }
                }
                if (nxtF2 == null) return null;
                var tG = nxtF2.Start.Index == vId ? nxtF2.End : nxtF2.Start;
                nCycIDs.Add(tG.Index);
                ply.Add(tG.Point);
                Edge nxSds = null;
                // In a quad, edges 0 and 2, and 1 and 3, are opposite, so the side facing away
                // from the current ring leads to the face in the next ring.
                if (csy.Edges[0] == nxtF1) nxSds = csy.Edges[2];
                else if (csy.Edges[1] == nxtF1) nxSds = csy.Edges[3];
                else if (csy.Edges[2] == nxtF1) nxSds = csy.Edges[0];
                else if (csy.Edges[3] == nxtF1) nxSds = csy.Edges[1];
                nCycFis.Add(nxSds.FaceA == nxFi ? nxSds.FaceB : nxSds.FaceA);
                nCycFes.Add(nxSds);
                pvFi = nxFi;
            }
            // The walk stops once the first face reached in the next ring is the second cap.
            if (nCycFis[0] == f2) fin = true;
            cycFis = nCycFis;
            cycFes = nCycFes;
            ids = nCycIDs;
            ply.Add(ply[0]);
            plys.Add(ply);
        }
        return plys;
    }

    /// <summary>
    /// Taking the smaller angle to the normal or its reverse makes the result independent of the
    /// fitted plane's orientation.
    /// </summary>
    private static double MinNormalAngle(Polyline pl, Vector3d vc, double tol)
    {
        Plane fPln = PolylineGeometry.FitPolylinePlane(pl, tol);
        return Math.Min(ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(fPln.Normal, vc), ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(-fPln.Normal, vc));
    }

    /// <summary>
    /// Uses the dictionary indexer, so an unknown index throws KeyNotFoundException.
    /// </summary>
    private Point3d GetVertexPoint(int v) { return Vertices[v].Point; }
}
