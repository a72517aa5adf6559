/*
 * Builds a face-edge-vertex adjacency graph from an IFC polygonal face set or a Rhino mesh, and
 * can export it again as IFC faces. Both constructors gather vertex nodes and then pass each face
 * loop through createBound. createBound merges coincident points through an octree, shares edges
 * between faces and links neighbouring faces. The resulting Points, Edges and BrepFaces tables
 * drive the other methods: closedness and naked-edge checks, splitting into connected parts, debug
 * drawing in a Rhino document, IFC export, and detecting stacked rings of quads between two cap
 * faces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;

using ZenviNia.Ifc;


namespace ZenviNia.Geometry
{
    /// <summary>
    /// Edges connect nodes and record up to two adjacent faces, and each face holds its loops, so
    /// face adjacency can be walked without geometry queries.
    /// </summary>
    internal class MyBrep
    {
        /// <summary>
        /// Holds the transform passed to the IFC constructor; it stays identity for mesh-built and
        /// empty instances.
        /// </summary>
        private Transform mAppliedTransform = Transform.Identity;
        /// <summary>
        /// Keyed by the string from MyBrepEdge.generateKey, so the same node pair found from two
        /// faces resolves to one edge.
        /// </summary>
        internal Dictionary<string, MyBrepEdge> Edges = new Dictionary<string, MyBrepEdge>();
        /// <summary>
        /// Keyed by node index. After merging, several indices can map to the same node object.
        /// </summary>
        internal Dictionary<int, MyBrepNode> Points = new Dictionary<int, MyBrepNode>();
        /// <summary>
        /// Keyed by face index: the IFC face StepId, or a running counter for meshes.
        /// </summary>
        internal Dictionary<int, MyBrepFace> BrepFaces = new Dictionary<int, MyBrepFace>();
        internal MyBrep(IfcPolygonalFaceSet faceted, Transform tr)
        {
            mAppliedTransform = tr;
            // Falls back to 1e-5 when the face set has no database to supply a tolerance.
            double tol = faceted.mDatabase == null ? Math.Pow(10, -5) : faceted.mDatabase.Tolerance;
            NodeOctree ocTree = new NodeOctree(tol);
            IList<Point3d> points = faceted.Coordinates.Points();
            List<MyBrepNode> nodes = new List<MyBrepNode>();
            // Numbering starts at 1 because IFC CoordIndex values are 1-based; that is why x - 1
            // is used below.
            int cnt = 1;
            foreach (Point3d pt in points)
            {
                MyBrepNode node = new MyBrepNode(cnt++, pt);
                nodes.Add(node);
                Points[node.Index] = node;
                ocTree.Insert(new TreeNode<int, PointLocation>(node.Index, new PointLocation(pt)));
            }
            foreach (IfcIndexedPolygonalFace ipf in faceted.Faces)
            {
                // Closing the polyline by repeating the first point means a triangle has 4 points,
                // so faces with fewer than 3 vertices are skipped.
                Polyline poly = new Polyline(ipf.CoordIndex.Select(x => points[x - 1]));
                poly.Add(poly[0]);
                if (poly == null || poly.Count < 4)
                    continue;
                // A non-planar face gets Vector3d.Unset as its normal instead of a fitted one.
                Plane pl = Curves.isPlanar(poly, tol);
                MyBrepFace brepFace = new MyBrepFace(this, ipf.StepId, pl.IsValid ? pl.Normal : Vector3d.Unset);
                List<MyBrepNode> loop = ipf.CoordIndex.ConvertAll(x => nodes[x - 1]);
                // The outer boundary is added first, so Loops[0] is always the outer loop; voids
                // follow as later loops of the same face.
                createBound(brepFace, loop, ocTree, tr);
                if (ipf is IfcIndexedPolygonalFaceWithVoids ipfw)
                {
                    foreach (List<int> innerLoop in ipfw.InnerCoordIndices)
                    {
                        loop = innerLoop.ConvertAll(x => nodes[x - 1]);
                        createBound(brepFace, loop, ocTree, tr);
                    }
                }
            }
        }
        internal MyBrep(Mesh mesh, double tol)
        {
            mAppliedTransform = Transform.Identity;
            Edges = new Dictionary<string, MyBrepEdge>();
            Points = new Dictionary<int, MyBrepNode>();
            BrepFaces = new Dictionary<int, MyBrepFace>();
            Point3d[] meshPts = mesh.Vertices.ToPoint3dArray();
            // Mesh nodes use 0-based indices so they match mesh vertex indices directly.
            int cnt = 0;
            foreach (Point3d pt in meshPts)
            {
                Points[cnt] = new MyBrepNode(cnt, pt);
                ++cnt;
            }
            NodeOctree ocTree = new NodeOctree(tol);
            cnt = 0;
            if (mesh.Ngons.Count > 0)
            {
                // GetNgonAndFacesEnumerable yields each ngon and each mesh face that is not part
                // of an ngon, so every face is covered exactly once.
                foreach (MeshNgon ngon in mesh.GetNgonAndFacesEnumerable())
                {
                    List<MyBrepNode> loop = new List<MyBrepNode>();
                    foreach (uint vertex in ngon.BoundaryVertexIndexList())
                        loop.Add(Points[(int)vertex]);
                    // The normal comes from the first three boundary vertices. If they are
                    // collinear, the plane is not valid.
                    Plane pl = new Plane(loop[0].Location, loop[1].Location, loop[2].Location);
                    MyBrepFace brepFace = new MyBrepFace(this, cnt, pl.Normal);
                    createBound(brepFace, loop, ocTree, Transform.Identity);
                    ++cnt;
                }
            }
            else
            {
                foreach (MeshFace mf in mesh.Faces)
                {
                    List<MyBrepNode> loop = new List<MyBrepNode>();
                    loop.Add(Points[mf.A]);
                    loop.Add(Points[mf.B]);
                    loop.Add(Points[mf.C]);
                    // Quads add a fourth corner; triangles keep three nodes.
                    if (mf.IsQuad)
                        loop.Add(Points[mf.D]);
                    Plane pl = new Plane(loop[0].Location, loop[1].Location, loop[2].Location);
                    MyBrepFace brepFace = new MyBrepFace(this, cnt, pl.Normal);
                    createBound(brepFace, loop, ocTree, Transform.Identity);
                    ++cnt;
                }
            }
        }
        internal MyBrep()
        {

        }
        /// <summary>
        /// True when every edge has a second adjacent face. An edge used by only one face is a
        /// naked edge. An empty Edges table also gives true.
        /// </summary>
        internal bool isClosed()
        {
            foreach (MyBrepEdge myEdge in Edges.Values)
            {
                if (myEdge.AdjacentFace2 == null)
                    return false; // singular edge
            }
            return true;
        }
        /// <summary>
        /// Splits the faces into groups connected through shared edges, one new MyBrep per group.
        /// processedIndices ensures each face joins only one group. indices holds the faces that
        /// have not yet started or joined a group.
        /// </summary>
        internal List<MyBrep> detectMultiple()
        {
            HashSet<int> processedIndices = new HashSet<int>();
            HashSet<int> indices = new HashSet<int>();
            foreach (int idx in BrepFaces.Keys)
                indices.Add(idx);
            List<MyBrep> retval = new List<MyBrep>();
            while (indices.Count > 0)
            {
                MyBrep brp = new MyBrep();
                int index = indices.First();
                processedIndices.Add(index);
                indices.Remove(index);
                MyBrepFace myFace = BrepFaces[index];
                brp.BrepFaces[index] = myFace;
                // isolateToBrepWorker receives the growing brep and the processed set, and returns
                // the face indices to visit next.
                List<int> adjFaces = myFace.isolateToBrepWorker(brp, processedIndices);
                HashSet<int> adjFacesSet = new HashSet<int>();
                foreach (int idx in adjFaces)
                    adjFacesSet.Add(idx);
                // Flood fill: each face taken from the set is skipped if already processed.
                // Otherwise it is added to the group and its neighbours are queued.
                while (adjFacesSet.Count > 0)
                {
                    index = adjFacesSet.First();
                    adjFacesSet.Remove(index);
                    if (processedIndices.Contains(index))
                        continue;
                    myFace = BrepFaces[index];
                    processedIndices.Add(index);
                    indices.Remove(index);
                    brp.BrepFaces[index] = myFace;
                    adjFaces = myFace.isolateToBrepWorker(brp, processedIndices);
                    foreach (int idx in adjFaces)
                        adjFacesSet.Add(idx);
                }
                retval.Add(brp);
                foreach (int idx in adjFaces)
                    indices.Remove(idx);
            }
            return retval;
        }
        /// <summary>
        /// Debug drawing: each node becomes a point with a dot showing its index, each edge a line
        /// with its name, and each face its outer loop named "F" plus the face index.
        /// </summary>
        internal void AddToRhino(RhinoDoc doc)
        {
            ObjectAttributes attr = doc.CreateDefaultAttributes();
            foreach (MyBrepNode nd in Points.Values)
            {
                attr.Name = nd.Index.ToString();
                doc.Objects.AddPoint(nd.Location, attr);
                doc.Objects.AddTextDot(attr.Name, nd.Location);
            }
            foreach (MyBrepEdge edge in Edges.Values)
            {
                attr.Name = edge.Name;
                doc.Objects.AddLine(edge.Vertex1.Location, edge.Vertex2.Location, attr);
                Vector3d dir = edge.Vertex2.Location - edge.Vertex1.Location;
                // The dot sits a quarter of the way from Vertex1. An edge from (0,0,0) to (4,0,0)
                // gets its label at (1,0,0).
                doc.Objects.AddTextDot(attr.Name, edge.Vertex1.Location + (0.25 * dir));
            }
            foreach (MyBrepFace bFace in BrepFaces.Values)
            {
                attr.Name = "F" + bFace.Index.ToString();
                doc.Objects.AddPolyline(bFace.Loops[0].Polyline, attr);
            }

        }
        /// <summary>
        /// Writes the graph as an IfcPolygonalFaceSet. The StepIds of the point list, each face,
        /// and the face set are appended to genData in that order.
        /// </summary>
        internal IfcPolygonalFaceSet convertToPolygonal(DatabaseIfc db, List<int> genData)
        {
            Dictionary<int, int> stepPts = new Dictionary<int, int>();
            List<Point3d> pts = new List<Point3d>();
            int cnt = 1;
            foreach (MyBrepNode pt in Points.Values)
            {
                
                pts.Add(pt.Location);
                // stepPts maps node index to the 1-based position in the IFC point list. Positions
                // follow the enumeration order of Points.Values.
                stepPts[pt.Index] = cnt++;
            }
            IfcCartesianPointList cartPts = new IfcCartesianPointList3D(db, pts);
            genData.Add(cartPts.StepId);

            int nFaces = BrepFaces.Count;
            List<IfcIndexedPolygonalFace> ipfs = new List<IfcIndexedPolygonalFace>(nFaces);
            foreach (MyBrepFace brepFace in BrepFaces.Values)
            {
                List<List<int>> outerLoops = new List<List<int>>();
                List<int> innerLoop = null;
                foreach (MyBrepLoop loop in brepFace.Loops)
                {
                    List<int> rhIndices = new List<int>();
                    // Consecutive repeats are dropped, for example the repeat left by a skipped
                    // degenerate edge in createBound. With stepPts 5→1, 7→2, 9→3, the loop
                    // [5,5,7,9,5] gives [1,2,3,1], and the trailing repeat of the first is then
                    // removed to give [1,2,3].
                    int prev = -1;
                    foreach (int index in loop.Loop)
                    {
                        if (stepPts.TryGetValue(index, out int ptID) && prev != ptID)
                            rhIndices.Add(ptID);
                        prev = ptID;
                    }
                    if (rhIndices[rhIndices.Count - 1] == rhIndices[0])
                        rhIndices.RemoveAt(rhIndices.Count - 1);
                    // Loops with fewer than 3 distinct points are dropped and do not become faces
                    // or voids.
                    if (rhIndices.Count < 3)
                        continue;
                    // The first loop kept is stored in innerLoop and becomes the face boundary.
                    // Later loops go to outerLoops and are written as voids.
                    if (innerLoop == null)
                        innerLoop = rhIndices;
                    else
                        outerLoops.Add(rhIndices);
                }
                if (innerLoop != null)
                {
                    if (outerLoops.Count > 0)
                        ipfs.Add(new IfcIndexedPolygonalFaceWithVoids(db, innerLoop, outerLoops));
                    else if (innerLoop.Count > 2)
                        ipfs.Add(new IfcIndexedPolygonalFace(db, innerLoop));
                }
                else if (outerLoops.Count == 1 && outerLoops[0].Count > 2)
                    ipfs.Add(new IfcIndexedPolygonalFace(db, outerLoops[0]));
            }

            genData.AddRange(ipfs.ConvertAll(x => x.StepId));
            IfcPolygonalFaceSet pfs = new IfcPolygonalFaceSet(cartPts, ipfs);
            // The face set is flagged Closed only when no edge is naked.
            if (isClosed())
                pfs.Closed = true;
            genData.Add(pfs.StepId);
            return pfs;
        }
        /// <summary>
        /// Builds one IfcFace per face from explicit IfcCartesianPoints, with the outer bound from
        /// Loops[0] and each later loop as an additional bound.
        /// </summary>
        internal List<IfcFace> convert(DatabaseIfc db)
        {
            Dictionary<int, IfcCartesianPoint> points = new Dictionary<int, IfcCartesianPoint>();
            foreach (MyBrepNode pt in Points.Values)
            {
                IfcCartesianPoint cpt = new IfcCartesianPoint(db, pt.Location);
                points[pt.Index] = cpt;
            }
            List<IfcFace> retVal = new List<IfcFace>();

            foreach (MyBrepFace brepFace in BrepFaces.Values)
            {
                if (brepFace.Loops.Count == 0)
                    continue;
                MyBrepLoop myLoop = brepFace.Loops[0];
                List<IfcCartesianPoint> coords = new List<IfcCartesianPoint>();
                // Starting prev at the last index also drops a first point that repeats the last.
                // Loop [3,4,4,5] counts 3, 4 and 5, so it is kept.
                int prev = myLoop.Loop.Last();
                foreach (int idx in myLoop.Loop)
                {
                    if (prev == idx)
                        continue;
                    coords.Add(points[idx]);
                    prev = idx;
                }
                // coords is used only for this count. The poly loops below are built from the full
                // index lists.
                if (coords.Count > 2)
                {

                    IfcPolyLoop outerLoop = new IfcPolyLoop(myLoop.Loop.Select(x => points[x]));
                    IfcFaceOuterBound fob = new IfcFaceOuterBound(outerLoop, true);

                    IfcFace face = new IfcFace(fob);
                    foreach (MyBrepLoop innerLoop in brepFace.Loops.Skip(1))
                    {
                        outerLoop = new IfcPolyLoop(innerLoop.Loop.Select(x => points[x]));
                        IfcFaceBound fb = new IfcFaceBound(outerLoop, true);
                        face.Bounds.Add(fb);
                    }
                    retVal.Add(face);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Returns edges with only one adjacent face as lines, matching what isClosed tests.
        /// </summary>
        internal List<Line> NakedEdges()
        {
            List<Line> retVal = new List<Line>();
            foreach (MyBrepEdge edge in Edges.Values)
            {
                if (edge.AdjacentFace2 == null)
                    retVal.Add(new Line(edge.Vertex1.Location, edge.Vertex2.Location));
            }
            return retVal;
        }
        /// <summary>
        /// Adds one closed loop to brepFace. Each node is resolved to a shared node, consecutive
        /// nodes are joined by edges that are shared with earlier faces, and the transformed points
        /// are collected as a polyline.
        /// </summary>
        internal void createBound(MyBrepFace brepFace, List<MyBrepNode> nodes, NodeOctree ocTree, Transform tr)
        {
            if (nodes.Count < 3)
                return;
            // Starting with the last node makes the first edge the closing one, from the last node
            // to the first.
            MyBrepNode n1 = nodes[nodes.Count - 1];
            MyBrepNode n2 = null;
            // A known index reuses the stored node. An unknown index is looked up in the octree at
            // its transformed location. If a node lies within tolerance, this index is mapped onto
            // it; otherwise the node is registered as new.
            if (Points.TryGetValue(n1.Index, out n2))
                n1 = n2;
            else
            {
                Point3d pt = n1.Location; pt.Transform(tr);
                TreeNode<int, PointLocation> tmp = ocTree.Find(pt);
                if (tmp == null)
                {
                    Points.Add(n1.Index, n1);
                    ocTree.Insert(n1.Index, pt);
                }
                else
                {
                    Points.Add(n1.Index, Points[tmp.Item]);
                    n1 = Points[tmp.Item];
                }
            }
            List<int> indices = new List<int>();
            List<MyBrepEdge> edges = new List<MyBrepEdge>();
            Polyline poly = new Polyline();
            for (int i = 0; i < nodes.Count; ++i)
            {
                MyBrepNode n0 = nodes[i];
                Point3d pt = n0.Location; pt.Transform(tr);
                if (Points.TryGetValue(n0.Index, out n2))
                    n0 = n2;
                else
                {
                    TreeNode<int, PointLocation> tmp = ocTree.Find(pt);
                    if (tmp == null)
                    {
                        Points.Add(n0.Index, n0);
                        ocTree.Insert(n0.Index, pt);
                    }
                    else
                    {
                        Points.Add(n0.Index, Points[tmp.Item]);
                        n0 = Points[tmp.Item];
                    }
                }
                // The index is recorded before the key check, so a skipped edge leaves a repeated
                // index in the loop, and n1 is not advanced.
                indices.Add(n0.Index);
                int idx1 = 0, idx2 = 0;
                string key = MyBrepEdge.generateKey(n1, n0, ref idx1, ref idx2);
                if (string.IsNullOrEmpty(key))
                    continue;
                MyBrepEdge existing = null;
                // A second face on the same node pair completes the edge and links both faces as
                // neighbours, once per pair.
                if (Edges.TryGetValue(key, out existing))
                {
                    existing.AdjacentFace2 = brepFace;
                    if (!brepFace.AdjacentFaces.Contains(existing.AdjacentFace1))
                    {
                        brepFace.AdjacentFaces.Add(existing.AdjacentFace1);
                        existing.AdjacentFace1.AdjacentFaces.Add(brepFace);
                    }
                }
                else
                    existing = new MyBrepEdge(brepFace, Points[idx1], Points[idx2]);
                edges.Add(existing);
                // The polyline holds transformed locations, while the indices refer to the shared
                // nodes.
                poly.Add(pt);
                n1 = n0;
            }
            // The loop is closed by repeating its first point, as in the IFC constructor.
            if (poly.Count > 0)
            {
                poly.Add(poly[0]);
                brepFace.Loops.Add(new MyBrepLoop(brepFace, indices, edges, poly));
            }
        }
        /// <summary>
        /// Tries to read the faces as two caps joined by stacked rings of quads. It returns one
        /// closed polyline per ring of vertices, starting at a cap, or null when the pattern does
        /// not fit.
        /// </summary>
        private List<Polyline> detectSectionedSpines(double tol)
        {
            // The two faces with the most neighbours are taken as the caps.
            List<MyBrepFace> faces = BrepFaces.Values.OrderByDescending(x => x.AdjacentFaces.Count).ToList();

            MyBrepFace fCurr = faces[0];
            MyBrepFace fNext = faces[1];

            List<MyBrepEdge> eCurr = fCurr.Loops[0].Edges;
            List<MyBrepEdge> eNext = fNext.Loops[0].Edges;
            // The side faces must split evenly into rings with one quad per cap edge. Both caps
            // must have equal edge counts and one neighbour per edge, and every side face needs
            // exactly 4 neighbours.
            int rem = (faces.Count - 2) % eCurr.Count;
            if (rem != 0 || eCurr.Count != fNext.Loops[0].Edges.Count || fCurr.AdjacentFaces.Count != eCurr.Count || fNext.AdjacentFaces.Count != eNext.Count)
                return null;
            foreach (MyBrepFace f in faces.Skip(2))
            {
                if (f.AdjacentFaces.Count != 4)
                    return null;
            }
            MyBrepLoop loopCurr = fCurr.Loops[0];
            List<MyBrepFace> neighbours = new List<MyBrepFace>();
            List<MyBrepEdge> edges = loopCurr.Edges;
            foreach (MyBrepEdge e in edges)
                neighbours.Add(e.AdjacentFace1 == fCurr ? e.AdjacentFace2 : e.AdjacentFace1);
            MyBrepEdge e0 = edges[0];
            MyBrepEdge e1 = edges[1];
            int v0a = e0.Vertex1.Index;
            int v0b = e0.Vertex2.Index;
            MyBrepNode v1 = null;
            List<int> spLoop = new List<int>();
            // Which end of edge 0 is shared with edge 1 sets the walking direction around the cap.
            // For a cap with n edges this gives n+1 entries, and the last closes the ring.
            if (v0a == e1.Vertex1.Index || v0a == e1.Vertex2.Index)
            {
                v1 = e1.Vertex1;
                spLoop.Add(v0b); spLoop.Add(v0a);
            }
            else
            {
                v1 = e1.Vertex2;
                spLoop.Add(v0a); spLoop.Add(v0b);
            }
            foreach (MyBrepEdge e in edges.Skip(1))
            {
                v1 = e.Vertex2 == v1 ? e.Vertex1 : e.Vertex2;
                spLoop.Add(v1.Index);
            }
            // Dropping the closing entry leaves n vertices, one for each quad around the cap.
            spLoop.RemoveAt(spLoop.Count - 1);
            List<Polyline> loops = new List<Polyline>();
            Polyline pl = new Polyline(spLoop.Select(x => Points[x].Location));
            pl.Add(pl[0]);
            loops.Add(pl);
            MyBrepNode first = Points[spLoop[0]];
            bool complete = false;
            while (!complete)
            {
                List<MyBrepFace> currNeighbours = new List<MyBrepFace>();
                List<MyBrepEdge> eCurrNeig = new List<MyBrepEdge>();
                List<int> currSpLoop = new List<int>();
                // The previous quad in the ring starts as the last one, so the first quad's shared
                // side edge can be found.
                MyBrepFace fBefore = neighbours.Last();
                pl = new Polyline();
                for (int i = 0; i < spLoop.Count; ++i)
                {
                    MyBrepFace tmpFace = neighbours[i];
                    MyBrepLoop tmpLoop = tmpFace.Loops[0];
                    MyBrepEdge tmpEdge = edges[i];
                    int spIdx = spLoop[i];
                    MyBrepEdge adjEdge = null;
                    foreach (MyBrepEdge bEdge in tmpLoop.Edges)
                    {
                        if (bEdge.AdjacentFace1 == fBefore && bEdge.AdjacentFace2 == tmpFace)
                            adjEdge = bEdge;
                        else if (bEdge.AdjacentFace1 == tmpFace && bEdge.AdjacentFace2 == fBefore)
                            adjEdge = bEdge;
                        if (adjEdge != null)
                            break;
                    }
                    if (adjEdge == null)
                        return null;
                    // The side edge shared with the previous quad runs from the current ring
                    // vertex to the next ring vertex.
                    MyBrepNode node = adjEdge.Vertex1.Index == spIdx ? adjEdge.Vertex2 : adjEdge.Vertex1;
                    currSpLoop.Add(node.Index);
                    pl.Add(node.Location);
                    MyBrepEdge oppEdge = null;
                    // In a quad loop the opposite edge is two places on, (i + 2) mod 4. It leads
                    // to the quad in the next ring, or to the far cap.
                    if (tmpLoop.Edges[0] == tmpEdge)
                        oppEdge = tmpLoop.Edges[2];
                    else if (tmpLoop.Edges[1] == tmpEdge)
                        oppEdge = tmpLoop.Edges[3];
                    else if (tmpLoop.Edges[2] == tmpEdge)
                        oppEdge = tmpLoop.Edges[0];
                    else if (tmpLoop.Edges[3] == tmpEdge)
                        oppEdge = tmpLoop.Edges[1];
                    currNeighbours.Add(oppEdge.AdjacentFace1 == tmpFace ? oppEdge.AdjacentFace2 : oppEdge.AdjacentFace1);
                    eCurrNeig.Add(oppEdge);
                    fBefore = tmpFace;
                }
                // Marching stops once the face beyond the first quad is the second cap.
                if (currNeighbours[0] == fNext)
                    complete = true;
                neighbours = currNeighbours;
                edges = eCurrNeig;
                spLoop = currSpLoop;
                pl.Add(pl[0]);
                loops.Add(pl);
            }
            return loops;
        }
        /// <summary>
        /// Takes the smaller angle between the polyline plane normal, or its reverse, and dir, so
        /// the result does not depend on which way the normal points.
        /// </summary>
        private static double NormalAngle(Polyline pl, Vector3d dir, double tol)
        {
            Plane pl2 = Curves.isPlanar(pl, tol);
            return Math.Min(BasicOpenNurbs.calcAngleBetweenVectors(pl2.Normal, dir), BasicOpenNurbs.calcAngleBetweenVectors(-pl2.Normal, dir));
        }
    }
}
