/*
 * Repairs, welds, triangulates, remeshes, smooths and projects Rhino meshes, relaxes line networks
 * toward even edge lengths, and sets up the inflation, relaxation and MinShape solvers. The mesh
 * routines chain together: weldMesh merges vertices that its octree finds near an already kept one
 * and ends with flagDirtyMesh, resizeMesh and the smoothing repelVertices both start from a welded
 * copy, and initMinShapeSolver welds and then triangulates before numbering nodes. Remeshing keeps
 * its own edge-to-vertex and edge-to-face lists in the nested SDRMeshTopology, which resizeMesh
 * rebuilds from the mesh at the start of each phase, and whose static mFlip is reset at the start
 * of every resize. The interactive overloads read their defaults from
 * DrawOptionsHolder.Instance.DrawOptions, write accepted values back to it, and return null when
 * the prompt does not end in success.
 */
using ZenviNia.Analysis;
using ZenviNia.SolviFen;
using ZenviNia.Structure;
using ZenviNia.Structure.Elements;
using ZenviNia.Structure.Models;
using ZenviNia.Utility;
using Grasshopper;
using Grasshopper.Kernel;
using Newtonsoft.Json;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenviNia.Geometry
{
    /// <summary>
    /// Holds no state of its own apart from the static SDRMeshTopology.mFlip. triangulateMesh,
    /// weldMesh, both resizeMesh overloads and both repelVertices overloads return a new Mesh.
    /// flagDirtyMesh and projectVertices change the mesh they are given.
    /// </summary>
    static class MeshManipulator
    {
        /// <summary>
        /// Tidies a mesh in place after its faces or vertices were edited, so that display and any
        /// later normal reads match the new geometry. Compact removes unreferenced vertices and
        /// reindexes, and both normal sets are then recomputed. It always returns true, so callers
        /// can ignore the result.
        /// </summary>
        internal static bool flagDirtyMesh(Mesh mesh)
        {
            mesh.Compact();//Changes the mesh if there is something wrong with the topology
            mesh.Normals.ComputeNormals();//Use all face and vertex normals
            mesh.FaceNormals.ComputeFaceNormals();//Computes face normals, discards current normals
            return true;
        }
        /// <summary>
        /// Returns one LineCurve per topology edge, in topology edge order. Coincident mesh
        /// vertices share a topology vertex, so a side shared by two faces gives one curve, not one
        /// per face. An empty mesh gives an empty list.
        /// </summary>
        internal static List<LineCurve> dupEdges(Mesh mesh)
        {
            List<LineCurve> curves = new List<LineCurve>();
            int edgeCount = mesh.TopologyEdges.Count;
            for (int i = 0; i < edgeCount; i++)
                curves.Add(new LineCurve(mesh.TopologyEdges.EdgeLine(i)));
            return curves;
        }

        /// <summary>
        /// Collects the position of each topology vertex that has at least one edge used by exactly
        /// one face, which puts it on an open boundary. The inner loop stops at the first such
        /// edge, so each vertex is added once. Example: in a lone quad every edge has one face, so
        /// all four corners are returned.
        /// </summary>
        internal static List<Point3d> getFreeVerts(Mesh mesh)
        {
            int originalVertexCount = mesh.Vertices.Count;
            List<Point3d> pts = new List<Point3d>();
            for (int i = 0; i < mesh.TopologyVertices.Count; i++)
            {
                Point3d ptT = mesh.TopologyVertices[i];//vertex in mTopology
                int[] neighbours = mesh.TopologyVertices.ConnectedTopologyVertices(i);//indices of vertices that are connected to this vertex
                if (neighbours == null)
                    continue;
                for (int j = 0; j < neighbours.Length; j++)
                {
                    // GetEdgeIndex finds the topology edge that joins vertex i to neighbour j. Its
                    // connected face count then decides whether vertex i lies on the open
                    // boundary.
                    int[] faces = mesh.TopologyEdges.GetConnectedFaces(mesh.TopologyEdges.GetEdgeIndex(i, neighbours[j]));
                    if (faces != null && faces.Length == 1)//physical mesh edge
                    {
                        pts.Add(ptT);
                        break;
                    }
                }
            }
            return pts;
        }

        /// <summary>
        /// Builds a line for each topology edge that has exactly one connected face, taking its
        /// ends from the edge's topology vertex pair. Edges shared by two or more faces are
        /// skipped, so a closed mesh returns an empty list.
        /// </summary>
        internal static List<LineCurve> getFreeEdges(Mesh mesh)
        {
            List<LineCurve> curves = new List<LineCurve>();
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                int[] faces = mesh.TopologyEdges.GetConnectedFaces(i);
                if (faces != null && faces.Length == 1)
                {
                    IndexPair pair = mesh.TopologyEdges.GetTopologyVertices(i);
                    // Topology vertices are Point3f and are widened to Point3d for the line ends.
                    curves.Add(new LineCurve((Point3d)mesh.TopologyVertices[pair.I], (Point3d)mesh.TopologyVertices[pair.J]));
                }
            }
            return curves;
        }

        /// <summary>
        /// Projects each vertex along world Z onto the brep, one vertex at a time. A vertex that
        /// misses stays where it is; one with several hits moves to the nearest hit. The mesh is
        /// changed in place and returned.
        /// </summary>
        internal static Mesh projectVertices(Mesh mesh, Brep brep)
        {
            // World +Z is the projection direction. Points go in one per call, so each returned
            // array holds only the hits of a single vertex; a batched call would mix the hits of
            // every vertex into one array.
            Vector3d vector = Vector3d.ZAxis;
            int[] arrTopologyIDs = new int[0];
            // The active document's absolute tolerance is the projection tolerance, so an active
            // document is required.
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            List<Point3d> pts = new List<Point3d>();
            List<Brep> breps = new List<Rhino.Geometry.Brep>();
            breps.Add(brep);
            pts = new List<Point3d>();
            // Positions are copied before any vertex moves, so each distance below is measured
            // from that vertex's original location.
            for (int i = 0; i < mesh.Vertices.Count; i++)
                pts.Add((Point3d)mesh.Vertices[i]);
            for (int i = 0; i < pts.Count; i++)
            {
                Point3d[] ptList = Rhino.Geometry.Intersect.Intersection.ProjectPointsToBreps(breps, new Point3d[] { pts[i] }, vector, tolerance);
                if (ptList != null && ptList.Length > 0)
                {
                    // best starts as Unset, which is not valid, so the first valid hit is taken
                    // and a later hit replaces it only when closer to the original vertex.
                    // Example: a vertex at z=0 with hits at z=5 and z=3 ends at z=3.
                    Point3d best = Point3d.Unset;
                    for (int k = 0; k < ptList.Length; k++)
                    {
                        if (ptList[k].IsValid && (!best.IsValid || pts[i].DistanceTo(ptList[k]) < pts[i].DistanceTo(best)))
                            best = ptList[k];
                    }
                    // If every hit was invalid, the vertex keeps its place.
                    if (best.IsValid)
                        mesh.Vertices.SetVertex(i, best);
                }
            }
            return mesh;
        }

        /// <summary>
        /// Builds a new mesh over the same vertex list in the same order, in which triangles are
        /// copied, each quad is cut along its shorter diagonal, and invalid faces are dropped. With
        /// flag false, vertex indices line up with the source mesh. With flag true the result also
        /// goes through flagDirtyMesh; initMinShapeSolver passes false.
        /// </summary>
        internal static Mesh triangulateMesh(Mesh origMesh, bool flag)
        {
            int originalVertexCount = origMesh.Vertices.Count;
            int originalFaceCount = origMesh.Faces.Count;
            Mesh modMesh = new Mesh();
            for (int i = 0; i < originalVertexCount; i++)
                modMesh.Vertices.Add(origMesh.Vertices[i]);

            for (int i = 0; i < originalFaceCount; i++)
            {
                MeshFace face = origMesh.Faces.GetFace(i);
                if (!face.IsValid())
                    continue;
                int v1 = face.A;
                int v2 = face.B;
                int v3 = face.C;
                if (face.IsTriangle)
                {
                    modMesh.Faces.AddFace(v1, v2, v3);
                    continue;
                }
                int v4 = face.D;
                Point3d pt1 = (Point3d)origMesh.Vertices[v1];
                Point3d pt2 = (Point3d)origMesh.Vertices[v2];
                Point3d pt3 = (Point3d)origMesh.Vertices[v3];
                Point3d pt4 = (Point3d)origMesh.Vertices[v4];

                // The squared lengths of diagonals A-C and B-D are compared, so no square root is
                // needed. Example: A(0,0,0), B(3,0,0), C(1,1,0) and D(0,1,0) give 2 against 10, so
                // the quad becomes ABC and CDA. On equal lengths the else branch cuts along B-D
                // instead.
                if (Math.Pow(pt1.X - pt3.X, 2) + Math.Pow(pt1.Y - pt3.Y, 2) + Math.Pow(pt1.Z - pt3.Z, 2) < Math.Pow(pt2.X - pt4.X, 2) + Math.Pow(pt2.Y - pt4.Y, 2) + Math.Pow(pt2.Z - pt4.Z, 2))
                {
                    // Both triangles keep the quad's vertex order (A-B-C then C-D-A, or A-B-D then
                    // B-C-D), so their normals face the same way as the quad's.
                    modMesh.Faces.AddFace(v1, v2, v3);
                    modMesh.Faces.AddFace(v3, v4, v1);
                }
                else
                {
                    modMesh.Faces.AddFace(v1, v2, v4);
                    modMesh.Faces.AddFace(v2, v3, v4);
                }
            }
            if (flag)
                flagDirtyMesh(modMesh);
            return modMesh;
        }

        /// <summary>
        /// Returns a new mesh in which each source vertex for which octree.Find returns an earlier
        /// kept vertex is merged into that vertex. The octree is built with tol. The first vertex
        /// of each cluster, in source order, keeps its position. nodeMap[i] holds the new index of
        /// source vertex i and is used to rewrite every valid face, with quads kept as quads. The
        /// result goes through flagDirtyMesh; callers in this class pass 2.1 times the model
        /// tolerance.
        /// </summary>
        internal static Mesh weldMesh(Mesh origMesh, double tol)
        {
            // The bounding box sets the octree's extent; with false, GetBoundingBox returns the
            // quick box, which is not necessarily tight.
            BoundingBox bbox = origMesh.GetBoundingBox(false);
            Mesh modMesh = new Mesh();
            int[] nodeMap = new int[origMesh.Vertices.Count];
            NodeOctree octree = new NodeOctree(tol, bbox);
            int modVertCount = 0;
            for (int i = 0; i < origMesh.Vertices.Count; i++)
            {
                Point3d pt = (Point3d)origMesh.Vertices[i];
                // On a miss the point becomes a new vertex, and its new index is registered in the
                // octree so that later nearby points map to it. Example: with source vertices 0
                // and 3 at the same spot and 1 and 2 apart, nodeMap becomes [0, 1, 2, 0].
                TreeNode<int, PointLocation> node = octree.Find(pt);
                if (node == null)
                {
                    modMesh.Vertices.Add(pt);
                    octree.Insert(modVertCount, pt);
                    nodeMap[i] = modVertCount++;
                }
                else
                {
                    // On a hit the stored index is reused, so this source vertex is dropped and
                    // its faces point at the kept one.
                    nodeMap[i] = node.Item;
                }
            }
            for (int i = 0; i < origMesh.Faces.Count; i++)
            {
                MeshFace face = origMesh.Faces.GetFace(i);
                if (!face.IsValid())
                    continue;
                int modIndex1 = nodeMap[face.A];
                int modIndex2 = nodeMap[face.B];
                int modIndex3 = nodeMap[face.C];
                if (face.IsTriangle)
                {
                    modMesh.Faces.AddFace(modIndex1, modIndex2, modIndex3);
                    continue;
                }
                int modIndex4 = nodeMap[face.D];
                modMesh.Faces.AddFace(modIndex1, modIndex2, modIndex3, modIndex4);
            }
            flagDirtyMesh(modMesh);
            return modMesh;
        }

        /// <summary>
        /// Prompts for target edge length and loop count, then runs the remeshing overload on mesh.
        /// Lengths are stored in DrawOptions divided by SolviFen.mScaleToCAD and shown multiplied
        /// by it. Example: a stored 0.5 with a scale of 1000 appears as 500, and an entry of 250 is
        /// saved back as 0.25. Each option change is saved at once, and the edge length is saved
        /// again after the prompt closes. The method returns null, with nothing remeshed, unless
        /// the prompt ends in Result.Success.
        /// </summary>
        internal static Mesh resizeMesh(Mesh mesh)
        {
            double dCADToCurrent = SolviFen.SolviFen.mScaleToCAD;
            GetOption getOption = new Rhino.Input.Custom.GetOption();
            getOption.SetCommandPrompt("Resize Options");
            getOption.AcceptNothing(true);

            double size = DrawOptionsHolder.Instance.DrawOptions.dMeshEdgeSize * dCADToCurrent;
            OptionDouble optDouble = new OptionDouble(size);
            int optSpacingIndex = getOption.AddOptionDouble("TargetEdgeLength", ref optDouble, "Target mesh edge length");
            int maxLoops = DrawOptionsHolder.Instance.DrawOptions.iMeshResizeLoops;
            OptionInteger optInteger = new OptionInteger(maxLoops);
            int optLoopIndex = getOption.AddOptionInteger("MaxLoops", ref optInteger, "Stop after how many loops:");

            Rhino.Input.GetResult get_rc = getOption.Get();
            // Each option click runs Get again. The loop ends on Enter, which AcceptNothing
            // allows, or on cancel.
            while (get_rc == Rhino.Input.GetResult.Option)
            {
                int indexCommandEntered = getOption.Option().Index;
                if (indexCommandEntered == optLoopIndex)
                {
                    maxLoops = optInteger.CurrentValue;
                    DrawOptionsHolder.Instance.DrawOptions.iMeshResizeLoops = maxLoops;
                }
                else //Only one left
                {
                    size = optDouble.CurrentValue;
                    DrawOptionsHolder.Instance.DrawOptions.dMeshEdgeSize = size / dCADToCurrent;
                }
                get_rc = getOption.Get();
            }
            // A cancelled prompt gives a non-success CommandResult, so the method returns before
            // the mesh is touched.
            if (getOption.CommandResult() != Rhino.Commands.Result.Success)
                return null;

            DrawOptionsHolder.Instance.DrawOptions.dMeshEdgeSize = size / dCADToCurrent;
            Mesh modMesh = resizeMesh(mesh, size, maxLoops);
            // The message reports maxLoops because the overload below runs exactly that many
            // passes when maxLoops is positive.
            valleBex.printMessage(maxLoops.ToString() + " loops applied of resizing.  Run the command again if you wish to continue...\n");
            return modMesh;
        }

        /// <summary>
        /// Remeshes a welded copy toward a target edge length in repeated passes. Each pass splits
        /// edges longer than twice size at their midpoints, drops perimeter vertices that sit
        /// almost on the line between their perimeter neighbours, deletes the faces queued by that
        /// step, and then swaps the shared edge of thin triangle pairs. Example: size 1 gives
        /// highBound 2, lowBound 0.5 and proxBound 0.01. The input mesh is not changed.
        /// </summary>
        internal static Mesh resizeMesh(Mesh mesh, double size, int maxLoops)
        {
            // mFlip is static and shared by every SDRMeshTopology instance, so it is reset here
            // and each run starts from the same state.
            SDRMeshTopology.mFlip = false;
            // Welding at 2.1 times the tolerance joins source vertices that coincide, so
            // neighbouring faces share edges and the face count per edge can tell perimeter from
            // interior.
            Mesh weldedMesh = weldMesh(mesh, 2.1 * RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            double lowBound = size / 2.0;
            double highBound = size * 2.0;
            double proxBound = size / 100.0;
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            bool running = true;
            int loopCount = 0;
            while (running)
            {
                // running is never set to false, so this count is the only exit. A maxLoops of
                // zero or less returns the welded mesh with no remeshing.
                if (loopCount >= maxLoops)
                    break;
                // The records are built from the welded mesh's topology edges, so edge indices
                // here match weldedMesh.TopologyEdges at the start of the pass.
                SDRMeshTopology sdrMesh = new SDRMeshTopology(weldedMesh);
                //////////////////////////////////////////////////////////////////////////////
                //SPLIT EDGES THAT ARE TOO LONG
                //////////////////////////////////////////////////////////////////////////////
                int edgeCount = sdrMesh.mEdgeCountStatic;
                // Lengths are measured on positions from before the splits. The collapse phase
                // reads positions taken again after the splits.
                List<Point3d> vertices = new List<Point3d>(weldedMesh.TopologyVertices.Count);
                for (int i = 0; i < weldedMesh.TopologyVertices.Count; i++)
                    vertices.Add(new Point3d(weldedMesh.TopologyVertices[i]));
                // edgeCount was taken before any split, so diagonals that triangulateQuad appends
                // to mEdgeVertex during this phase lie past it and are not split in the same pass.
                for (int i = 0; i < edgeCount; i++)
                {
                    int[] edge = sdrMesh.mEdgeVertex[i];
                    // Example with size 1: an edge of length 2.5 exceeds highBound 2 and is split
                    // into two halves of 1.25, while an edge of exactly 2 is kept.
                    if (vertices[edge[0]].DistanceTo(vertices[edge[1]]) <= highBound)
                        continue;
                    // splitEdge rewrites every face on the edge and appends the new triangles past
                    // the current face count.
                    sdrMesh.splitEdge(i);
                }
                //////////////////////////////////////////////////////////////////////////////
                // COLLAPSE/DISPLACE EDGES THAT ARE TOO SHORT
                //////////////////////////////////////////////////////////////////////////////
                sdrMesh = new SDRMeshTopology(weldedMesh);
                // The records were rebuilt just above because splitEdge adds a vertex and faces to
                // the mesh but does not add their edges to mEdgeVertex or mEdgeToFace.
                edgeCount = sdrMesh.mEdgeCountStatic;
                vertices = new List<Point3d>(weldedMesh.TopologyVertices.Count);
                for (int i = 0; i < weldedMesh.TopologyVertices.Count; i++)
                    vertices.Add(new Point3d(weldedMesh.TopologyVertices[i]));
                // Only perimeter edges shorter than lowBound are acted on below. Edges with two or
                // more faces pass through this phase unchanged.
                for (int i = 0; i < edgeCount; i++)
                {
                    int vertex1 = sdrMesh.mEdgeVertex[i][0], vertex2 = sdrMesh.mEdgeVertex[i][1];
                    // Example with size 1: a perimeter edge of 0.4 is under lowBound 0.5 and is
                    // examined, while one of exactly 0.5 is not.
                    if (vertices[vertex1].DistanceTo(vertices[vertex2]) >= lowBound)
                        continue;
                    if (sdrMesh.mEdgeToFace[i].Count < 1)
                        continue;//Vertex is isolated (needs removing)
                    if (sdrMesh.mEdgeToFace[i].Count == 1)//perimeter edge
                    {
                        Point3d pt1 = vertices[vertex1];
                        Point3d pt2 = vertices[vertex2];
                        int face = sdrMesh.mEdgeToFace[i][0];
                        // A quad on the edge is cut first, because thirdWheel reads only A, B and
                        // C. triangulateQuad keeps the vertex1-vertex2 side in face.
                        if (weldedMesh.Faces[face].IsQuad)
                            sdrMesh.triangulateQuad(face, vertex1, vertex2);
                        // adjacent to vertex1
                        int otherVertex = sdrMesh.thirdWheel(face, vertex1, vertex2);
                        // adjacentEdge is the interior side of the perimeter triangle that meets
                        // vertex1. Only when it has two faces is there a face across it whose far
                        // vertex can be tested.
                        int adjacentEdge = sdrMesh.findEdge(vertex1, otherVertex);
                        if (sdrMesh.edgeFacecount(adjacentEdge) == 2)
                        {
                            // Of the two faces on adjacentEdge, otherFace is the one that is not
                            // face.
                            int otherFace = sdrMesh.mEdgeToFace[adjacentEdge][0];
                            if (otherFace == face)
                                otherFace = sdrMesh.mEdgeToFace[adjacentEdge][1];
                            if (weldedMesh.Faces[otherFace].IsQuad)
                                sdrMesh.triangulateQuad(otherFace, vertex1, otherVertex);
                            int thirdVertex = sdrMesh.thirdWheel(otherFace, vertex1, otherVertex);
                            // thirdVertex must also lie on the perimeter, so that vertex1 sits on
                            // the boundary between vertex2 and thirdVertex and can be dropped from
                            // it.
                            if (sdrMesh.mIsEdgeNode[thirdVertex])
                            {
                                Point3d pt3 = vertices[thirdVertex];
                                Line testLine = new Line(pt2, pt3);
                                // Removal needs the new boundary segment vertex2-thirdVertex to be
                                // shorter than size and vertex1 to lie within proxBound of that
                                // segment, measured to the finite segment. Example with size 1:
                                // pt1 (0,0,0), pt2 (0.3,0,0) and pt3 (-0.5,0.005,0) give a segment
                                // of about 0.8 and a distance of about 0.002, under 0.01, so
                                // vertex1 is removed.
                                if (testLine.Length < size)
                                {
                                    if (testLine.DistanceTo(pt1, true) < proxBound)
                                    {
                                        // removePerimNode makes face
                                        // vertex2-thirdVertex-otherVertex, empties the records of
                                        // the two edges from vertex1 into the interior, renames
                                        // edge i to vertex2-thirdVertex, and queues otherFace for
                                        // deletion. vertex1 and pt1 then take thirdVertex's place,
                                        // so the check at vertex2 below uses the new boundary end.
                                        sdrMesh.removePerimNode(vertex1, vertex2, otherVertex, thirdVertex, face, otherFace, i, adjacentEdge);
                                        vertex1 = thirdVertex;
                                        pt1 = pt3;
                                    }
                                }
                            }

                        }

                        // ILLUSTRATION 1:
                        //        mf       thirdVertex
                        // vertex1-----vertex2-----------
                        //            mf2       thirdVertex
                        adjacentEdge = sdrMesh.findEdge(vertex2, otherVertex);
                        // The same test runs at the other end: the interior side at vertex2, the
                        // face across it, and whether vertex2 lies on the segment from pt1 to that
                        // face's far perimeter vertex.
                        if (sdrMesh.edgeFacecount(adjacentEdge) == 2)
                        {
                            int otherFace = sdrMesh.mEdgeToFace[adjacentEdge][0];
                            if (otherFace == face)
                                otherFace = sdrMesh.mEdgeToFace[adjacentEdge][1];
                            if (weldedMesh.Faces[otherFace].IsQuad)
                                sdrMesh.triangulateQuad(otherFace, vertex2, otherVertex);
                            int thirdVertex = sdrMesh.thirdWheel(otherFace, vertex2, otherVertex);
                            if (sdrMesh.mIsEdgeNode[thirdVertex])
                            {
                                Point3d pt3 = vertices[thirdVertex];
                                Line testLine = new Line(pt1, pt3);
                                if (testLine.Length < size)
                                {
                                    // The point tested here is vertex2. pt1 is the far end of the
                                    // segment, and after a removal at vertex1 it is the old pt3.
                                    if (testLine.DistanceTo(vertices[vertex2], true) < proxBound)
                                        sdrMesh.removePerimNode(vertex2, vertex1, otherVertex, thirdVertex, face, otherFace, i, adjacentEdge);
                                }
                            }
                        }
                    }
                }
                // Faces queued by removePerimNode are removed only now, from the highest index
                // down, so face indices used during the loop stay valid until the phase ends.
                sdrMesh.deleteFaces();

                ////////////////////////////////////////////////////////////////////////////
                //Fix triangle mesh for polished look
                ////////////////////////////////////////////////////////////////////////////
                /*
                          |   /
                          | /
                    ------*--------
                         / |
                       /   |
                */
                sdrMesh = new SDRMeshTopology(weldedMesh);
                // The records are rebuilt again because deleteFaces shifts the index of every face
                // after each removed one.
                edgeCount = sdrMesh.mEdgeCountStatic;
                for (int i = 0; i < edgeCount; i++)
                {
                    // Only edges between exactly two faces, both triangles, are candidates for a
                    // swap to the other diagonal of the quad they form.
                    if (sdrMesh.mEdgeToFace[i].Count != 2)
                        continue;
                    int face1 = sdrMesh.mEdgeToFace[i][0];
                    int face2 = sdrMesh.mEdgeToFace[i][1];
                    MeshFace meshFace1 = weldedMesh.Faces[face1];
                    MeshFace meshFace2 = weldedMesh.Faces[face2];
                    if (!meshFace1.IsTriangle || !meshFace2.IsTriangle)
                        continue;
                    int vertex1 = sdrMesh.mEdgeVertex[i][0], vertex2 = sdrMesh.mEdgeVertex[i][1];
                    Point3d pt1 = (Point3d)weldedMesh.Vertices[vertex1];
                    Point3d pt2 = (Point3d)weldedMesh.Vertices[vertex2];
                    Line diagonal = new Line(pt1, pt2);
                    int otherVertex1 = sdrMesh.thirdWheel(face1, vertex1, vertex2);
                    Point3d pt_1 = (Point3d)weldedMesh.Vertices[otherVertex1];
                    double dist1 = diagonal.DistanceTo(pt_1, true);
                    int otherVertex2 = sdrMesh.thirdWheel(face2, vertex1, vertex2);
                    Point3d pt_2 = (Point3d)weldedMesh.Vertices[otherVertex2];
                    double dist2 = diagonal.DistanceTo(pt_2, true);
                    // dist1 and dist2 are the distances from the two far vertices to the shared
                    // edge, taken as a segment. A swap is tried only when at least one of the
                    // triangles is thinner than lowBound. Example with size 1: heights 0.3 and 0.9
                    // give a minimum of 0.3, under 0.5, so the pair goes on to the next tests.
                    if (Math.Min(dist1, dist2) >= lowBound)
                        continue;
                    Line newDiagonal = new Line(pt_1, pt_2);
                    // The new diagonal must be strictly shorter than the one it replaces, so a
                    // swap never lengthens the shared edge.
                    if (newDiagonal.Length >= diagonal.Length)
                        continue;
                    double newPar;
                    double diagPar;
                    // With finite segments, LineLine fails when the two diagonals do not cross
                    // within tol, and such pairs are skipped. Its first out value is the parameter
                    // on diagonal, the first line passed, which is why PointAt is read from
                    // diagonal.
                    if (!Rhino.Geometry.Intersect.Intersection.LineLine(diagonal, newDiagonal, out newPar, out diagPar, tol, true))
                        continue;
                    Point3d ptIntersect = diagonal.PointAt(newPar);
                    // The crossing must lie closer than one eighth of the old diagonal's length to
                    // calcMidPoint(pt1, pt2). Example: an old diagonal of 2 allows up to 0.25.
                    if (BasicOpenNurbs.calcMidPoint(pt1, pt2).DistanceTo(ptIntersect) >= diagonal.Length / 8.0)
                        continue;

                    //Replace face 1
                    weldedMesh.Faces.SetFace(face1, vertex1, otherVertex2, otherVertex1);
                    // face1 is now vertex1, otherVertex2, otherVertex1, so its old side
                    // vertex2-otherVertex1 belongs to face2 instead. That edge's face record is
                    // switched to keep mEdgeToFace in step with the mesh.
                    int diagEdge = sdrMesh.findEdge(vertex2, otherVertex1);
                    // edge2-----------
                    // edge2 |  face1  \
                    //       |          \   edge
                    //       |   edge    \      
                    // edge1*-----**------*
                    //             edge   \
                    // edge1----------------
                    if (sdrMesh.mEdgeToFace[diagEdge][0] == face1)
                        sdrMesh.mEdgeToFace[diagEdge][0] = face2;
                    else
                        sdrMesh.mEdgeToFace[diagEdge][1] = face2;
                    //replace face 2
                    weldedMesh.Faces.SetFace(face2, otherVertex1, otherVertex2, vertex2);
                    // This is the mirror update. face2 is now otherVertex1, otherVertex2, vertex2,
                    // so side vertex1-otherVertex2 moves from face2 to face1.
                    diagEdge = sdrMesh.findEdge(vertex1, otherVertex2);
                    if (sdrMesh.mEdgeToFace[diagEdge][0] == face2)
                        sdrMesh.mEdgeToFace[diagEdge][0] = face1;
                    else
                        sdrMesh.mEdgeToFace[diagEdge][1] = face1;
                    // Edge i now records the new diagonal, so later iterations that read
                    // mEdgeVertex[i] see the swapped pair.
                    sdrMesh.mEdgeVertex[i][0] = otherVertex1;
                    sdrMesh.mEdgeVertex[i][1] = otherVertex2;
                }
                /////////////////////////////////////////////////////
                ///// REDRAW MESH
                /////////////////////////////////////////////////////
                flagDirtyMesh(weldedMesh);
                // Before the next pass, flagDirtyMesh has compacted the mesh and recomputed its
                // normals, and that pass rebuilds its topology records from the result.
                loopCount++;
            }
            return weldedMesh;
        }

        /// <summary>
        /// Prompts for the movement ratio, the loop count, the resolve mode and, only when no
        /// target brep is given, whether moves stay in each vertex's local plane. Accepted values
        /// are written to DrawOptions and passed to the smoothing overload, with the ratio narrowed
        /// to float. The method returns null, without smoothing, when the prompt ends in anything
        /// but success.
        /// </summary>
        internal static Mesh repelVertices(Mesh mesh, Brep target)
        {
            GetOption getOption = new Rhino.Input.Custom.GetOption();
            getOption.SetCommandPrompt("Select Mesh to equalize vertices for");
            getOption.AcceptNothing(true);

            double ratio = DrawOptionsHolder.Instance.DrawOptions.dMeshSmoothEdgeRatio;
            OptionDouble optionDouble = new OptionDouble(ratio);
            int optEdgeRatioIndex = getOption.AddOptionDouble("EdgeRatio", ref optionDouble, "Ratio of Movement");
            int loops = DrawOptionsHolder.Instance.DrawOptions.iMeshSmoothLoop;
            OptionInteger optionInt = new OptionInteger(loops);
            int optLoopsIndex = getOption.AddOptionInteger("NumLoops", ref optionInt, "Number of times to loopmesh");
            OptionToggle freedom = new OptionToggle(DrawOptionsHolder.Instance.DrawOptions.bMeshSmoothLocal, "All", "VertLocalPlane");
            bool local = DrawOptionsHolder.Instance.DrawOptions.bMeshSmoothLocal;
            // -5 matches no option index, so when the Freedom toggle is not added the branch that
            // reads it never runs and local keeps its stored value.
            int optFreedomIndex = -5;
            if (target == null)
                optFreedomIndex = getOption.AddOptionToggle("Freedom", ref freedom);
            bool balance = DrawOptionsHolder.Instance.DrawOptions.bMeshSmoothEqLengths;
            OptionToggle balanceOpt = new OptionToggle(balance, "BalanceForce", "EqLengthEdge");
            int optBalanceIndex = getOption.AddOptionToggle("Resolve", ref balanceOpt);
            Rhino.Input.GetResult res = getOption.Get();
            while (res == Rhino.Input.GetResult.Option)
            {
                CommandLineOption option = getOption.Option();
                if (optLoopsIndex == option.Index)
                    loops = optionInt.CurrentValue;
                else if (optEdgeRatioIndex == option.Index)
                    ratio = optionDouble.CurrentValue;
                else if (optFreedomIndex == option.Index)
                    local = freedom.CurrentValue;
                else if (optBalanceIndex == option.Index)
                    balance = balanceOpt.CurrentValue;
                res = getOption.Get();
            }
            if (getOption.CommandResult() != Rhino.Commands.Result.Success)
                return null;

            // Settings are saved only after success, so a cancel leaves the stored defaults as
            // they were.
            DrawOptionsHolder.Instance.DrawOptions.iMeshSmoothLoop = loops;
            DrawOptionsHolder.Instance.DrawOptions.dMeshSmoothEdgeRatio = ratio;
            DrawOptionsHolder.Instance.DrawOptions.bMeshSmoothLocal = local;
            DrawOptionsHolder.Instance.DrawOptions.bMeshSmoothEqLengths = balance;
            return repelVertices(mesh, (float)ratio, local, loops, balance, target);
        }
        /// <summary>
        /// Smooths a line network by moving each interior node by a fraction of the sum of its edge
        /// vectors, then returns one straight LineCurve per element at the final node positions.
        /// Nodes are updated in place during each sweep, so later nodes in a pass see the new
        /// positions of earlier ones. strength starts at 1 and is multiplied by 0.96 after each
        /// pass, so pass 11 moves at about 0.66 of pass 1. With a target brep, each new position is
        /// pulled to the brep's closest point.
        /// </summary>
        internal static List<LineCurve> curveNetworkForceDensity(List<Curve> curves, double edgeRatio, bool locPlane, int numLoops, bool eqLength, Brep target, int maxFaceEdge, double eqLengthPower)
        {
            StructureAnalysisModel sam = new StructureAnalysisModel();
            // The curves are copied into a new list before addElemsFromCurves, so the caller's
            // list object is not the one passed on. The curve objects themselves are shared.
            List<Curve> copyCurves = new List<Curve>(curves.Count);
            for (int i = 0; i < curves.Count; i++)
                copyCurves.Add(curves[i]);
            sam.addElemsFromCurves(copyCurves, true, -1);
            NetworkModel nwm = new NetworkModel(sam, false, true, true, maxFaceEdge);
            nwm.fitPlanesToCurveNetwork(false);
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // mNodeNetwork is indexed by node ID up to Last, so the loops run to Last + 1 and skip
            // null entries.
            int maxNodeID = nwm.mNodeNetwork.Last + 1;

            double peq = 1;
            if (eqLengthPower != 0) peq = eqLengthPower;
            double factor = 0.96;
            double strength = 1;//Start with highest strength and decline -> negative curvature bias
            for (int o = 0; o < numLoops; o++)
            {
                for (int i = 0; i < maxNodeID; i++)
                {
                    if (nwm.mNodeNetwork[i] == null)
                        continue;
                    NetworkNode node = nwm.mNodeNetwork[i];
                    // Perimeter nodes stay fixed, and nodes with a single neighbour (free line
                    // ends) are not moved.
                    if (node.mPerim || node.neighbours.Count == 1)
                        continue;
                    Point3d pt = node.mPoint;
                    Vector3d shift = new Vector3d();
                    List<double> edgeLengths = new List<double>();
                    List<Vector3d> edgeVectors = new List<Vector3d>();
                    double longestEdge = 0.0;
                    List<Point3d> pts = new List<Point3d>();
                    for (int j = 0; j < node.neighbours.Count; j++)
                    {
                        Point3d ptNeighbour = node.neighbours[j].node.mPoint;
                        pts.Add(ptNeighbour);
                        Vector3d evector = ptNeighbour - pt;
                        if (eqLength)
                        {
                            edgeVectors.Add(evector);
                            double elength = evector.Length;
                            edgeLengths.Add(elength);
                            if (elength > longestEdge)
                                longestEdge = elength;
                        }
                        else
                            shift += evector;
                    }
                    // Equal-length mode weights each edge vector by (length / longest) raised to
                    // eqLengthPower. Example: a node at the origin with neighbours at (2,0,0) and
                    // (-1,0,0) gets (1,0,0) in plain mode, but with power 1 the weights are 1 and
                    // 0.5, giving (1.5,0,0), so the longer edge pulls harder. With power 0 every
                    // weight is 1 and the sum matches plain mode.
                    if (eqLength)
                    {
                        int numLengths = edgeVectors.Count;
                        for (int j = 0; j < numLengths; j++)
                            shift += edgeVectors[j] * Math.Pow(edgeLengths[j] / longestEdge, eqLengthPower);
                    }

                    // The move is shift times edgeRatio times strength. Example: a shift of
                    // (1,0,0) with edgeRatio 0.1 and strength 1 moves the node 0.1 in X.
                    Point3d newPoint = new Point3d(pt.X + shift.X * edgeRatio * strength, pt.Y + shift.Y * edgeRatio * strength, pt.Z + shift.Z * edgeRatio * strength);
                    if (locPlane)
                    {
                        Plane tempPlane;
                        Plane.FitPlaneToPoints(pts, out tempPlane);
                        // The fitted plane supplies only its normal. The plane is rebuilt through
                        // the node, so the projection removes only the out-of-plane part of the
                        // move.
                        tempPlane = new Plane(pt, tempPlane.ZAxis);
                        newPoint = tempPlane.ClosestPoint(newPoint);
                    }
                    if (target != null)
                    {
                        newPoint = target.ClosestPoint(newPoint);
                    }
                    // mPoint is written at once, which makes each pass a sequential sweep in node
                    // ID order.
                    node.mPoint = newPoint;
                }
                strength *= factor;
            }
            //update the rhino doc curves
            List<LineCurve> newCurves = new List<LineCurve>();
            // Elements are read back by ID. Each LineCurve joins the current points of the
            // element's two topology node IDs, so the output has one straight segment per live
            // element.
            int edgeCount = nwm.mStructModel.mDatabase.mArrElements.Last + 1;
            for (int i = 0; i < edgeCount; i++)
            {
                StructElem se = nwm.mStructModel.mDatabase.mArrElements[i];
                if (se == null)
                    continue;
                LineCurve lc = new LineCurve(nwm.mNodeNetwork[(int)se.mArrTopologyIDs[0]].mPoint, nwm.mNodeNetwork[(int)se.mArrTopologyIDs[1]].mPoint);
                newCurves.Add(lc);
            }
            return newCurves;
        }

        /// <summary>
        /// Relaxes a network toward equal edge lengths, with a target given or taken as the mean
        /// edge length. A node pushes each interior neighbour's mShift, and every mShift is
        /// subtracted together at the end of the pass. In the first third of the passes, pushes are
        /// scaled by the node's perimeter proximity over the neighbour's maximum. When an edge from
        /// an interior node to a perimeter node is longer than the target, a node is added at the
        /// target distance along it and stitched into both rings. The last pass also writes
        /// residual lines into resid, and the perimeter points are added to restraintPts.
        /// </summary>
        internal static List<LineCurve> curveNetworkEqLengths(List<Curve> curves, int numLoops, Brep target, int maxFaceEdge, double ratio, bool repelFirstIntern, bool repelShort, bool equilTriangle, double targetLen, ref List<Line> resid, double collapseTolerance, ref List<Point3d> restraintPts)
        {
            StructureAnalysisModel sam = new StructureAnalysisModel();
            List<Curve> copyCurves = new List<Curve>(curves.Count);
            // The copied list is what addElemsFromCurves receives, together with
            // collapseTolerance.
            for (int i = 0; i < curves.Count; i++)
                copyCurves.Add(curves[i]);
            sam.addElemsFromCurves(copyCurves, true, collapseTolerance);

            NetworkModel nwm = new NetworkModel(sam, false, true, true, maxFaceEdge);
            nwm.fitPlanesToCurveNetwork(false);
            // calcPointPerimProximity fills in mPerimProximity and mMaxNeighbourPerimProximity,
            // which scale the pushes in the early passes.
            nwm.calcPointPerimProximity();
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            Point3d pt = new Point3d();
            // maxNodeID stays fixed for a whole pass. Nodes added during a pass get IDs past it
            // and are first reset, pushed and moved in the next pass.
            int maxNodeID = nwm.mNodeNetwork.Last + 1;

            double factor = 0.99;
            double strength = 1.0;//Start with highest strength and decline -> negative curvature bias
            double targetLenAdjust = targetLen;
            // mLoops marks the end of the first third of the passes. Example: numLoops 10 gives
            // mLoops 3, so passes 0 to 2 use proximity scaling and passes 3 to 9 do not.
            int mLoops = numLoops / 3;
            for (int o = 0; o < numLoops; o++)
            {
                if (mLoops == o)
                    factor = 0.99;
                int edgeCount = nwm.mStructModel.mDatabase.mArrElements.Last + 1;
                // Example: with targetLen 0 and two counted edges of lengths 2 and 4,
                // targetLenAdjust becomes 3 for this pass. The mean is taken afresh every pass, so
                // it follows the network as it moves and grows. Counting starts at element index
                // 1, so slot 0 is never included.
                if (targetLen < tol)//if target length is negative or zero then we will attempt to auto-detect an appropriate value
                {
                    double totalLength = 0.0;
                    int totalEdges = 0;
                    for (int i = 1; i < edgeCount; i++)
                    {
                        StructElem se = nwm.mStructModel.mDatabase.mArrElements[i];
                        if (se == null)
                            continue;
                        NetworkNode pt1 = nwm.mNodeNetwork[(int)se.mArrTopologyIDs[0]];
                        NetworkNode pt2 = nwm.mNodeNetwork[(int)se.mArrTopologyIDs[1]];
                        // Without repelFirstIntern, edges that touch the perimeter are left out of
                        // the mean.
                        if (!repelFirstIntern && (pt1.mPerim || pt2.mPerim))
                            continue;
                        totalLength += pt1.mPoint.DistanceTo(pt2.mPoint);
                        totalEdges++;
                    }
                    targetLenAdjust = totalLength / totalEdges;
                }
                for (int i = 0; i < maxNodeID; i++)
                {
                    if (nwm.mNodeNetwork[i] == null)
                        continue;
                    // Every mShift is zeroed before the push loop, because the pushes build up
                    // from all neighbours and are applied together after it.
                    nwm.mNodeNetwork[i].mShift = new Vector3d();
                }
                for (int i = 0; i < maxNodeID; i++)
                {
                    NetworkNode node = nwm.mNodeNetwork[i];
                    if (node == null)
                        continue;
                    // Perimeter nodes push their neighbours only when repelFirstIntern is set.
                    if (node.mPerim && !repelFirstIntern)
                        continue;
                    pt = node.mPoint;
                    for (int j = 0; j < node.neighbours.Count; j++)
                    {
                        NetworkNode neighbour = node.neighbours[j].node;
                        if (neighbour.mPerim)
                        {
                            //Make it so edges to perimeter => equilateral triangles
                            if (!node.mPerim && pt.DistanceTo(neighbour.mPoint) > targetLenAdjust)
                            {
                                // Only an interior node whose edge to a perimeter neighbour is
                                // longer than the target inserts a node. Example: a node at
                                // (0,0,0), a perimeter neighbour at (5,0,0) and a target of 2 put
                                // node_perim at (2,0,0), leaving 3 between it and the perimeter.
                                Vector3d ptvec = neighbour.mPoint - pt;
                                ptvec.Unitize();
                                Point3d ptDesired = pt + ptvec * targetLenAdjust;

                                // The new node takes the next free ID and copies node's proximity
                                // values, so proximity scaling treats it like node.
                                int maxPerimNodeID = nwm.mNodeNetwork.Last + 1;
                                NetworkNode node_perim = new NetworkNode(maxPerimNodeID, ptDesired);
                                node_perim.mPerimProximity = node.mPerimProximity;
                                node_perim.mMaxNeighbourPerimProximity = node.mMaxNeighbourPerimProximity;
                                nwm.mNodeNetwork.Add(node_perim);
                                // The existing element is re-pointed from neighbour to node_perim,
                                // so node-node_perim keeps the old element ID, and a new element
                                // elemIDCount joins node_perim to neighbour.
                                StructElem se = nwm.mStructModel.mDatabase.mArrElements[node.neighbours[j].mElemID];
                                if (se.mArrTopologyIDs[0] == neighbour.mID)
                                    se.mArrTopologyIDs[0] = maxPerimNodeID;
                                else
                                    se.mArrTopologyIDs[1] = maxPerimNodeID;
                                int elemIDCount = nwm.mStructModel.mDatabase.mArrElements.Last + 1;
                                se = new StructElem(elemIDCount, 1, maxPerimNodeID, neighbour.mID);
                                nwm.mStructModel.mDatabase.addElement(se);
                                node_perim.neighbours.Add(new NeighbourNode(neighbour, 0, elemIDCount));

                                // The node next anticlockwise from neighbour in node's ring is
                                // joined to node_perim by element elemIDCount + 1. node_perim is
                                // inserted just after node in that node's ring, which keeps the
                                // ring in angular order.
                                int nextClock = node.getNextAntiClockwise(neighbour.mID);
                                NetworkNode nodeClock = node.neighbours[nextClock].node;
                                for (int k = 0; k < nodeClock.neighbours.Count; k++)
                                {
                                    if (nodeClock.neighbours[k].node.mID == node.mID)
                                    {
                                        nodeClock.neighbours.Insert(k + 1, new NeighbourNode(node_perim, 0, elemIDCount + 1));
                                        break;
                                    }
                                }
                                se = new StructElem(elemIDCount + 1, 1, maxPerimNodeID, nodeClock.mID);
                                nwm.mStructModel.mDatabase.addElement(se);
                                node_perim.neighbours.Add(new NeighbourNode(nodeClock, 0, elemIDCount + 1));
                                node_perim.neighbours.Add(new NeighbourNode(node, 0, node.neighbours[j].mElemID));

                                // The same is done with the next clockwise node, with node_perim
                                // inserted just before node and joined by element elemIDCount + 2.
                                // node_perim's ring ends up as neighbour, the anticlockwise node,
                                // node, then the clockwise node.
                                nextClock = node.getNextClockwise(neighbour.mID);
                                nodeClock = node.neighbours[nextClock].node;
                                for (int k = 0; k < nodeClock.neighbours.Count; k++)
                                {
                                    if (nodeClock.neighbours[k].node.mID == node.mID)
                                    {
                                        nodeClock.neighbours.Insert(k, new NeighbourNode(node_perim, 0, elemIDCount + 2));
                                        break;
                                    }
                                }
                                node_perim.neighbours.Add(new NeighbourNode(nodeClock, 0, elemIDCount + 2));
                                se = new StructElem(elemIDCount + 2, 1, maxPerimNodeID, nodeClock.mID);
                                nwm.mStructModel.mDatabase.addElement(se);
                                // neighbour's ring entry for node and node's entry j both now
                                // point at node_perim, so in both rings the long edge is replaced
                                // by two shorter ones.
                                for (int k = 0; k < neighbour.neighbours.Count; k++)
                                {
                                    if (neighbour.neighbours[k].node.mID == node.mID)
                                    {
                                        neighbour.neighbours[k] = new NeighbourNode(node_perim, 0, elemIDCount);
                                        break;
                                    }
                                }
                                node.neighbours[j] = new NeighbourNode(node_perim, 0, node.neighbours[j].mElemID);
                            }
                        }
                        else
                        {
                            // maxLength is the edge length in target units. Above 1 it is squared
                            // and raised to at least 1.4, and the vector from node to neighbour,
                            // times that value, is added to neighbour.mShift. mShift is subtracted
                            // later, so the neighbour is drawn back toward node. Example with
                            // target 2: length 3 gives 1.5, squared to 2.25, and length 2.2 gives
                            // 1.21, raised to 1.4.
                            Vector3d maxVec = neighbour.mPoint - pt;
                            double maxLength = maxVec.Length / targetLenAdjust;
                            if (o < mLoops)
                            {
                                if (maxLength > 1)
                                {
                                    maxLength *= maxLength;
                                    maxLength = Math.Max(maxLength, 1.4);
                                    neighbour.mShift += maxVec * maxLength * ratio * strength * node.mPerimProximity / neighbour.mMaxNeighbourPerimProximity;
                                }
                                else if (repelShort)
                                {
                                    // For a short edge the divisor is the inverse ratio, at least
                                    // 1.4, and the vector is subtracted, so the neighbour is
                                    // pushed away from node. Example with target 2: length 1 gives
                                    // a divisor of 2, a push of half the edge, and length 1.8
                                    // gives 1.11, raised to 1.4.
                                    maxLength = Math.Max(1 / maxLength, 1.4);
                                    neighbour.mShift -= maxVec / maxLength * ratio * strength * node.mPerimProximity / neighbour.mMaxNeighbourPerimProximity;
                                }
                            }
                            else
                            {
                                if (maxLength > 1)
                                {
                                    maxLength *= maxLength;
                                    maxLength = Math.Max(maxLength, 1.4);
                                    neighbour.mShift += maxVec * maxLength * ratio * strength;
                                }
                                else if (repelShort)
                                {
                                    maxLength = Math.Max(1 / maxLength, 1.4);
                                    neighbour.mShift -= maxVec / maxLength * ratio * strength;
                                }
                            }
                        }
                    }
                }
                // strength falls by the factor 0.99 per pass, so after 100 passes it is about
                // 0.37.
                strength *= factor;
                // Every pass but the last subtracts the shifts and, when a target brep is given,
                // pulls each node to its closest point on it.
                if (o + 1 < numLoops)
                {
                    for (int i = 0; i < maxNodeID; i++)
                    {
                        if (nwm.mNodeNetwork[i] == null)
                            continue;
                        nwm.mNodeNetwork[i].mPoint = nwm.mNodeNetwork[i].mPoint - nwm.mNodeNetwork[i].mShift;
                        if (target != null)
                        {
                            nwm.mNodeNetwork[i].mPoint = target.ClosestPoint(nwm.mNodeNetwork[i].mPoint);
                        }
                    }
                }
                else
                {
                    // On the last pass resid is replaced by a new list holding, for each node, a
                    // line from its final point to that point minus mShift again. Each line's
                    // length is therefore the size of the node's last step.
                    resid = new List<Line>(maxNodeID);
                    for (int i = 0; i < maxNodeID; i++)
                    {
                        if (nwm.mNodeNetwork[i] == null)
                            continue;
                        nwm.mNodeNetwork[i].mPoint = nwm.mNodeNetwork[i].mPoint - nwm.mNodeNetwork[i].mShift;
                        if (target != null)
                        {
                            nwm.mNodeNetwork[i].mPoint = target.ClosestPoint(nwm.mNodeNetwork[i].mPoint);
                        }
                        resid.Add(new Line(nwm.mNodeNetwork[i].mPoint, nwm.mNodeNetwork[i].mPoint - nwm.mNodeNetwork[i].mShift));
                    }
                }
                // This picks up the nodes added during the pass, so the next pass includes them.
                maxNodeID = nwm.mNodeNetwork.Last + 1;
            }

            //update the rhino doc curves
            List<LineCurve> newCurves = new List<LineCurve>();
            int edgeCount2 = nwm.mStructModel.mDatabase.mArrElements.Last + 1;
            for (int i = 0; i < edgeCount2; i++)
            {
                StructElem se = nwm.mStructModel.mDatabase.mArrElements[i];
                if (se == null)
                    continue;
                LineCurve lc = new LineCurve(nwm.mNodeNetwork[(int)se.mArrTopologyIDs[0]].mPoint, nwm.mNodeNetwork[(int)se.mArrTopologyIDs[1]].mPoint);
                newCurves.Add(lc);
            }
            // restraintPts is appended to, so points already in the caller's list stay in it.
            for (int i = 0; i < nwm.mPerimNodes.Count; i++)
                restraintPts.Add(nwm.mPerimNodes[i].mPoint);
            return newCurves;
        }

        /// <summary>
        /// Same relaxation as curveNetworkEqLengths, with different perimeter handling. With one
        /// perimeter neighbour, a node is added at the target distance and joined to both perimeter
        /// neighbours of that node. With two, where the corner cell is a quad, an interior node and
        /// two perimeter midpoints are added to close it. Other counts add nothing. Unlike the
        /// first version, the curve list is handed on as is, not copied.
        /// </summary>
        internal static List<LineCurve> curveNetworkEqLengths2(List<Curve> curves, int numLoops, Brep target, int maxFaceEdge, double ratio, bool repelFirstIntern, bool repelShort, bool equilTriangle, double targetLen, ref List<Line> resid, double collapseTolerance, ref List<Point3d> restraintPts)
        {
            StructureAnalysisModel sam = new StructureAnalysisModel();
            sam.addElemsFromCurves(curves, true, collapseTolerance);

            NetworkModel nwm = new NetworkModel(sam, false, true, true, maxFaceEdge);
            nwm.fitPlanesToCurveNetwork(false);
            nwm.calcPointPerimProximity();
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            Point3d pt = new Point3d();
            int maxNodeID = nwm.mNodeNetwork.Last + 1;

            double factor = 0.99;
            double strength = 1.0;//Start with highest strength and decline -> negative curvature bias
            double targetLenAdjust = targetLen;
            int mLoops = numLoops / 3;
            for (int o = 0; o < numLoops; o++)
            {
                if (mLoops == o)
                    factor = 0.99;
                int edgeCount = nwm.mStructModel.mDatabase.mArrElements.Last + 1;
                if (targetLen < tol)//if target length is negative or zero then we will attempt to auto-detect an appropriate value
                {
                    double totalLength = 0.0;
                    int totalEdges = 0;
                    for (int i = 1; i < edgeCount; i++)
                    {
                        StructElem se = nwm.mStructModel.mDatabase.mArrElements[i];
                        if (se == null)
                            continue;
                        NetworkNode pt1 = nwm.mNodeNetwork[(int)se.mArrTopologyIDs[0]];
                        NetworkNode pt2 = nwm.mNodeNetwork[(int)se.mArrTopologyIDs[1]];
                        if (!repelFirstIntern && (pt1.mPerim || pt2.mPerim))
                            continue;
                        totalLength += pt1.mPoint.DistanceTo(pt2.mPoint);
                        totalEdges++;
                    }
                    targetLenAdjust = totalLength / totalEdges;
                }
                for (int i = 0; i < maxNodeID; i++)
                {
                    if (nwm.mNodeNetwork[i] == null)
                        continue;
                    nwm.mNodeNetwork[i].mShift = new Vector3d();
                }
                for (int i = 0; i < maxNodeID; i++)
                {
                    NetworkNode node = nwm.mNodeNetwork[i];
                    if (node == null)
                        continue;
                    if (node.mPerim && !repelFirstIntern)
                        continue;
                    pt = node.mPoint;
                    for (int j = 0; j < node.neighbours.Count; j++)
                    {
                        NetworkNode neighbour = node.neighbours[j].node;
                        if (neighbour.mPerim)
                        {
                            //Make it so edges to perimeter => equilateral triangles
                            if (!node.mPerim && pt.DistanceTo(neighbour.mPoint) > targetLenAdjust)
                            {
                                // perimNeighbours counts every perimeter link of node, not only
                                // long ones, so a node with two perimeter links takes the corner
                                // branch even when only one of them is too long.
                                int perimNeighbours = 0;
                                for (int k = 0; k < node.neighbours.Count; k++)
                                    if (node.neighbours[k].node.mPerim)
                                        perimNeighbours++;
                                if (perimNeighbours == 1)
                                {
                                    Vector3d ptvec = neighbour.mPoint - pt;
                                    ptvec.Unitize();
                                    Point3d ptDesired = pt + ptvec * targetLenAdjust;

                                    int maxPerimNodeID = nwm.mNodeNetwork.Last + 1;
                                    NetworkNode node_perim = new NetworkNode(maxPerimNodeID, ptDesired);
                                    node_perim.mPerimProximity = node.mPerimProximity;
                                    node_perim.mMaxNeighbourPerimProximity = node.mMaxNeighbourPerimProximity;
                                    nwm.mNodeNetwork.Add(node_perim);
                                    StructElem se = nwm.mStructModel.mDatabase.mArrElements[node.neighbours[j].mElemID];
                                    if (se.mArrTopologyIDs[0] == neighbour.mID)
                                        se.mArrTopologyIDs[0] = maxPerimNodeID;
                                    else
                                        se.mArrTopologyIDs[1] = maxPerimNodeID;
                                    int elemIDCount = nwm.mStructModel.mDatabase.mArrElements.Last + 1;
                                    se = new StructElem(elemIDCount, 1, maxPerimNodeID, neighbour.mID);
                                    nwm.mStructModel.mDatabase.addElement(se);
                                    node_perim.neighbours.Add(new NeighbourNode(neighbour, 0, elemIDCount));

                                    // The spoke from perimeter neighbour 0 to its next clockwise
                                    // node after neighbour is re-pointed to start at node_perim. A
                                    // new element, elemIDCount + 1, joins perimeter neighbour 0 to
                                    // node_perim in that spoke's ring slot.
                                    NetworkNode nodeClock = nwm.mNodeNetwork[neighbour.mPerimNeighbours[0].mID];
                                    int nextClock = nodeClock.getNextClockwise(neighbour.mID);
                                    se = new StructElem(elemIDCount + 1, 1, neighbour.mPerimNeighbours[0].mID, maxPerimNodeID);
                                    nwm.mStructModel.mDatabase.addElement(se);
                                    node_perim.neighbours.Add(new NeighbourNode(neighbour.mPerimNeighbours[0], 0, elemIDCount + 1));

                                    se = nwm.mStructModel.mDatabase.mArrElements[nodeClock.neighbours[nextClock].mElemID];
                                    if (se.mArrTopologyIDs[0] == neighbour.mPerimNeighbours[0].mID)
                                        se.mArrTopologyIDs[0] = node_perim.mID;
                                    else
                                        se.mArrTopologyIDs[1] = node_perim.mID;
                                    NetworkNode nodeClock2 = nodeClock.neighbours[nextClock].node;
                                    // The entry is edited in place, so the spoke node's ring keeps
                                    // its order and now points at node_perim.
                                    for (int k = 0; k < nodeClock2.neighbours.Count; k++)
                                    {
                                        if (nodeClock2.neighbours[k].node.mID == neighbour.mPerimNeighbours[0].mID)
                                        {
                                            nodeClock2.neighbours[k].node = node_perim;
                                            break;
                                        }
                                    }
                                    nodeClock.neighbours[nextClock] = new NeighbourNode(node_perim, 0, elemIDCount + 1);
                                    node_perim.neighbours.Add(new NeighbourNode(nodeClock2, 0, se.mID));

                                    node_perim.neighbours.Add(new NeighbourNode(node, 0, node.neighbours[j].mElemID));

                                    // The same rewiring is done on the side of perimeter neighbour
                                    // 1, using its next anticlockwise node after neighbour. The
                                    // re-pointed spoke keeps its element ID, se.mID.
                                    nodeClock = nwm.mNodeNetwork[neighbour.mPerimNeighbours[1].mID];
                                    nextClock = nodeClock.getNextAntiClockwise(neighbour.mID);
                                    se = nwm.mStructModel.mDatabase.mArrElements[nodeClock.neighbours[nextClock].mElemID];
                                    if (se.mArrTopologyIDs[0] == neighbour.mPerimNeighbours[1].mID)
                                        se.mArrTopologyIDs[0] = node_perim.mID;
                                    else
                                        se.mArrTopologyIDs[1] = node_perim.mID;

                                    nodeClock = nodeClock.neighbours[nextClock].node;
                                    for (int k = 0; k < nodeClock.neighbours.Count; k++)
                                    {
                                        if (nodeClock.neighbours[k].node.mID == neighbour.mPerimNeighbours[1].mID)
                                        {
                                            nodeClock.neighbours[k].node = node_perim;
                                            break;
                                        }
                                    }
                                    node_perim.neighbours.Add(new NeighbourNode(nodeClock, 0, se.mID));

                                    NetworkNode newNeighbour = neighbour.mPerimNeighbours[1];
                                    for (int k = 0; k < newNeighbour.neighbours.Count; k++)
                                    {
                                        if (newNeighbour.neighbours[k].node.mID == nodeClock.mID)
                                        {
                                            newNeighbour.neighbours[k] = new NeighbourNode(node_perim, 0, elemIDCount + 2);
                                            break;
                                        }
                                    }
                                    se = new StructElem(elemIDCount + 2, 1, maxPerimNodeID, newNeighbour.mID);
                                    // node_perim's ring is now neighbour, perimeter neighbour 0,
                                    // that side's spoke node, node, the other spoke node, and
                                    // perimeter neighbour 1. Element elemIDCount + 2 is added just
                                    // below.
                                    node_perim.neighbours.Add(new NeighbourNode(neighbour.mPerimNeighbours[1], 0, elemIDCount + 2));

                                    nwm.mStructModel.mDatabase.addElement(se);
                                    for (int k = 0; k < neighbour.neighbours.Count; k++)
                                    {
                                        if (neighbour.neighbours[k].node.mID == node.mID)
                                        {
                                            neighbour.neighbours[k] = new NeighbourNode(node_perim, 0, elemIDCount);
                                            break;
                                        }
                                    }
                                    // neighbour and node both now link to node_perim instead of to
                                    // each other, which completes the ring of six around the new
                                    // node.
                                    node.neighbours[j] = new NeighbourNode(node_perim, 0, node.neighbours[j].mElemID);
                                }
                                else if (perimNeighbours == 2)
                                {
                                    //rule 2 use case 1: go anti clockwise to neighbour                                  
                                    int nextInt = node.getNextAntiClockwise((int)neighbour.mID);
                                    NetworkNode nodeNextInt = node.neighbours[nextInt].node;
                                    if (nodeNextInt.mPerim)//could be false
                                    {
                                        // The anticlockwise neighbour after neighbour is also on
                                        // the perimeter, so the cell to rebuild lies on the
                                        // clockwise side. nodeAdjacent is node's next clockwise
                                        // neighbour after neighbour.
                                        nextInt = node.getNextClockwise((int)neighbour.mID);

                                        NetworkNode nodeAdjacent = node.neighbours[nextInt].node;
                                        int mult = 0;
                                        for (int k = 0; k < nodeAdjacent.neighbours.Count; k++)
                                        {
                                            if (nodeAdjacent.neighbours[k].node.mPerim)
                                                mult++;
                                        }
                                        // The rebuild needs nodeAdjacent to have exactly two
                                        // perimeter links, one of them neighbour's perimeter
                                        // neighbour 1, so that node, neighbour, that perimeter
                                        // node and nodeAdjacent form the corner cell this branch
                                        // rebuilds.
                                        if (mult == 2 && nodeAdjacent.neighbours.Exists(p => p.node == neighbour.mPerimNeighbours[1]))
                                        {
                                            Point3d pt1 = (node.mPoint + neighbour.mPoint) / 2;
                                            Point3d pt2 = (nodeAdjacent.mPoint + neighbour.mPerimNeighbours[1].mPoint) / 2;
                                            // pt3 lies halfway from neighbour to the middle of the
                                            // two inner-edge midpoints. Example: node (1,1,0),
                                            // neighbour (0,0,0), nodeAdjacent (2,1,0) and
                                            // perimeter neighbour 1 at (2,0,0) give pt1
                                            // (0.5,0.5,0), pt2 (2,0.5,0) and pt3 (0.625,0.25,0).
                                            Point3d pt3 = (neighbour.mPoint + (pt1 + pt2) / 2) / 2;
                                            int maxPerimNodeID = nwm.mNodeNetwork.Last + 1;
                                            NetworkNode node_int = new NetworkNode(maxPerimNodeID, pt3);
                                            node_int.mPerimProximity = node.mPerimProximity;
                                            node_int.mMaxNeighbourPerimProximity = node.mMaxNeighbourPerimProximity;
                                            nwm.mNodeNetwork.Add(node_int);

                                            // node's element to neighbour is re-pointed to
                                            // node_int, and a new element, elemIDCount, joins
                                            // node_int to neighbour.
                                            StructElem se = nwm.mStructModel.mDatabase.mArrElements[node.neighbours[j].mElemID];
                                            if (se.mArrTopologyIDs[0] == neighbour.mID)
                                                se.mArrTopologyIDs[0] = maxPerimNodeID;
                                            else
                                                se.mArrTopologyIDs[1] = maxPerimNodeID;

                                            int elemIDCount = nwm.mStructModel.mDatabase.mArrElements.Last + 1;
                                            se = new StructElem(elemIDCount, 1, maxPerimNodeID, neighbour.mID);
                                            nwm.mStructModel.mDatabase.addElement(se);
                                            node_int.neighbours.Add(new NeighbourNode(neighbour, 0, elemIDCount));

                                            // perimNew1 splits the perimeter segment from
                                            // neighbour to perimeter neighbour 0 at its midpoint
                                            // and is linked into the mPerimNeighbours chain
                                            // between them. neighbour's ring is rebuilt as
                                            // perimNew1, node_int, perimeter neighbour 1, with
                                            // element ID 0 on the perimeter links.
                                            NetworkNode perimNew1 = new NetworkNode(maxPerimNodeID + 1, (neighbour.mPoint + neighbour.mPerimNeighbours[0].mPoint) / 2);
                                            perimNew1.mPerim = true;
                                            nwm.mNodeNetwork.Add(perimNew1);
                                            neighbour.neighbours.Clear();
                                            neighbour.neighbours.Add(new NeighbourNode(perimNew1, 0, 0));
                                            neighbour.neighbours.Add(new NeighbourNode(node_int, 0, elemIDCount));
                                            neighbour.neighbours.Add(new NeighbourNode(neighbour.mPerimNeighbours[1], 0, 0));
                                            node_int.neighbours.Add(new NeighbourNode(perimNew1, 0, elemIDCount + 1));
                                            se = new StructElem(elemIDCount + 1, 1, maxPerimNodeID, maxPerimNodeID + 1);
                                            nwm.mStructModel.mDatabase.addElement(se);

                                            perimNew1.mPerimNeighbours[0] = neighbour.mPerimNeighbours[0];
                                            perimNew1.mPerimNeighbours[0].mPerimNeighbours[1] = perimNew1;
                                            NetworkNode otherPerim = perimNew1.mPerimNeighbours[0];
                                            for (int k = 0; k < otherPerim.neighbours.Count; k++)
                                            {
                                                if (otherPerim.neighbours[k].node.mID == neighbour.mID)
                                                {
                                                    otherPerim.neighbours[k].node = perimNew1;
                                                    break;
                                                }
                                            }
                                            neighbour.mPerimNeighbours[0] = perimNew1;
                                            perimNew1.mPerimNeighbours[1] = neighbour;
                                            perimNew1.neighbours.Add(new NeighbourNode(perimNew1.mPerimNeighbours[0], 0, 0));
                                            perimNew1.neighbours.Add(new NeighbourNode(node_int, 0, elemIDCount + 1));
                                            perimNew1.neighbours.Add(new NeighbourNode(neighbour, 0, 0));
                                            node_int.neighbours.Add(new NeighbourNode(node, 0, node.neighbours[j].mElemID));

                                            // This finds nodeAdjacent's link to perimeter
                                            // neighbour 1, the same node the Exists check above
                                            // matched.
                                            int adjacentIndex = 0;
                                            for (; adjacentIndex < nodeAdjacent.neighbours.Count; adjacentIndex++)
                                            {
                                                if (nodeAdjacent.neighbours[adjacentIndex].node.mID == neighbour.mPerimNeighbours[1].mID)
                                                {
                                                    break;
                                                }
                                            }
                                            // That spoke's element is re-pointed to node_int and
                                            // its ring entry is edited in place, so nodeAdjacent
                                            // now reaches node_int where it used to reach the
                                            // perimeter node.
                                            se = nwm.mStructModel.mDatabase.mArrElements[nodeAdjacent.neighbours[adjacentIndex].mElemID];
                                            if (se.mArrTopologyIDs[0] == neighbour.mPerimNeighbours[1].mID)
                                                se.mArrTopologyIDs[0] = node_int.mID;
                                            else
                                                se.mArrTopologyIDs[1] = node_int.mID;
                                            node_int.neighbours.Add(new NeighbourNode(nodeAdjacent, 0, nodeAdjacent.neighbours[adjacentIndex].mElemID));
                                            nodeAdjacent.neighbours[adjacentIndex].node = node_int;

                                            // perimNew2 splits the perimeter segment beyond
                                            // perimeter neighbour 1 at its midpoint and is linked
                                            // into the chain. Perimeter neighbour 1's ring is then
                                            // rebuilt as neighbour, node_int, perimNew2, and
                                            // element elemIDCount + 3 joins it to node_int.
                                            NetworkNode perimNew2 = new NetworkNode(maxPerimNodeID + 2, (neighbour.mPerimNeighbours[1].mPoint + neighbour.mPerimNeighbours[1].mPerimNeighbours[1].mPoint) / 2);
                                            perimNew2.mPerim = true;
                                            nwm.mNodeNetwork.Add(perimNew2);
                                            node_int.neighbours.Add(new NeighbourNode(perimNew2, 0, elemIDCount + 2));
                                            se = new StructElem(elemIDCount + 2, 1, maxPerimNodeID, maxPerimNodeID + 2);
                                            nwm.mStructModel.mDatabase.addElement(se);

                                            //existing junction
                                            otherPerim = neighbour.mPerimNeighbours[1].mPerimNeighbours[1];
                                            for (int k = 0; k < otherPerim.neighbours.Count; k++)
                                            {
                                                if (otherPerim.neighbours[k].node.mID == neighbour.mPerimNeighbours[1].mID)
                                                {
                                                    otherPerim.neighbours[k].node = perimNew2;
                                                    break;
                                                }
                                            }
                                            otherPerim.mPerimNeighbours[0] = perimNew2;
                                            perimNew2.mPerimNeighbours[1] = otherPerim;
                                            perimNew2.mPerimNeighbours[0] = neighbour.mPerimNeighbours[1];
                                            perimNew2.neighbours.Add(new NeighbourNode(neighbour.mPerimNeighbours[1], 0, 0));
                                            perimNew2.neighbours.Add(new NeighbourNode(node_int, 0, elemIDCount + 2));
                                            perimNew2.neighbours.Add(new NeighbourNode(otherPerim, 0, 0));
                                            otherPerim = neighbour.mPerimNeighbours[1];
                                            otherPerim.mPerimNeighbours[1] = perimNew2;
                                            otherPerim.neighbours.Clear();
                                            otherPerim.neighbours.Add(new NeighbourNode(neighbour, 0, 0));
                                            otherPerim.neighbours.Add(new NeighbourNode(node_int, 0, elemIDCount + 3));
                                            otherPerim.neighbours.Add(new NeighbourNode(perimNew2, 0, 0));
                                            se = new StructElem(elemIDCount + 3, 1, maxPerimNodeID, otherPerim.mID);
                                            nwm.mStructModel.mDatabase.addElement(se);
                                            node_int.neighbours.Add(new NeighbourNode(otherPerim, 0, elemIDCount + 3));

                                            //complete quad
                                            node.neighbours[j] = new NeighbourNode(node_int, 0, node.neighbours[j].mElemID);
                                        }
                                    }
                                    else
                                    {
                                        //rule 2 use case 1: go clockwise to neighbour
                                        nextInt = node.getNextClockwise((int)neighbour.mID);
                                        nodeNextInt = node.neighbours[nextInt].node;

                                        if (nodeNextInt.mPerim)//could be false
                                        {
                                            // This mirrors the branch above with the sides
                                            // swapped: the clockwise neighbour is on the
                                            // perimeter, nodeAdjacent is the next anticlockwise
                                            // one, and the rebuild uses perimeter neighbour 0 and
                                            // the segment beyond it.
                                            nextInt = node.getNextAntiClockwise((int)neighbour.mID);

                                            NetworkNode nodeAdjacent = node.neighbours[nextInt].node;
                                            int mult = 0;
                                            for (int k = 0; k < nodeAdjacent.neighbours.Count; k++)
                                            {
                                                if (nodeAdjacent.neighbours[k].node.mPerim)
                                                    mult++;
                                            }
                                            if (mult == 2 && nodeAdjacent.neighbours.Exists(p => p.node == neighbour.mPerimNeighbours[0]))
                                            {
                                                Point3d pt1 = (node.mPoint + neighbour.mPoint) / 2;
                                                Point3d pt2 = (nodeAdjacent.mPoint + neighbour.mPerimNeighbours[0].mPoint) / 2;
                                                Point3d pt3 = (neighbour.mPoint + (pt1 + pt2) / 2) / 2;
                                                int maxPerimNodeID = nwm.mNodeNetwork.Last + 1;
                                                NetworkNode node_int = new NetworkNode(maxPerimNodeID, pt3);
                                                node_int.mPerimProximity = node.mPerimProximity;
                                                node_int.mMaxNeighbourPerimProximity = node.mMaxNeighbourPerimProximity;
                                                nwm.mNodeNetwork.Add(node_int);

                                                StructElem se = nwm.mStructModel.mDatabase.mArrElements[node.neighbours[j].mElemID];
                                                if (se.mArrTopologyIDs[0] == neighbour.mID)
                                                    se.mArrTopologyIDs[0] = maxPerimNodeID;
                                                else
                                                    se.mArrTopologyIDs[1] = maxPerimNodeID;

                                                int elemIDCount = nwm.mStructModel.mDatabase.mArrElements.Last + 1;
                                                se = new StructElem(elemIDCount, 1, maxPerimNodeID, neighbour.mID);
                                                nwm.mStructModel.mDatabase.addElement(se);

                                                // Here perimNew1 splits the segment toward perimeter
                                                // neighbour 1, and perimNew2 splits the one beyond
                                                // perimeter neighbour 0. node_int's ring is built as
                                                // perimNew1, neighbour, perimeter neighbour 0,
                                                // perimNew2, nodeAdjacent, node.
                                                NetworkNode perimNew1 = new NetworkNode(maxPerimNodeID + 1, (neighbour.mPoint + neighbour.mPerimNeighbours[1].mPoint) / 2);
                                                perimNew1.mPerim = true;
                                                nwm.mNodeNetwork.Add(perimNew1);
                                                se = new StructElem(elemIDCount + 1, 1, node_int.mID, perimNew1.mID);
                                                nwm.mStructModel.mDatabase.addElement(se);

                                                node_int.neighbours.Add(new NeighbourNode(perimNew1, 0, elemIDCount + 1));
                                                node_int.neighbours.Add(new NeighbourNode(neighbour, 0, elemIDCount));

                                                neighbour.neighbours.Clear();
                                                neighbour.neighbours.Add(new NeighbourNode(neighbour.mPerimNeighbours[0], 0, 0));
                                                neighbour.neighbours.Add(new NeighbourNode(node_int, 0, elemIDCount));
                                                neighbour.neighbours.Add(new NeighbourNode(perimNew1, 0, 0));

                                                neighbour.mPerimNeighbours[1].mPerimNeighbours[0] = perimNew1;
                                                perimNew1.mPerimNeighbours[1] = neighbour.mPerimNeighbours[1];
                                                perimNew1.mPerimNeighbours[0] = neighbour;

                                                NetworkNode otherPerim = perimNew1.mPerimNeighbours[1];
                                                for (int k = 0; k < otherPerim.neighbours.Count; k++)
                                                {
                                                    if (otherPerim.neighbours[k].node.mID == neighbour.mID)
                                                    {
                                                        otherPerim.neighbours[k].node = perimNew1;
                                                        break;
                                                    }
                                                }
                                                neighbour.mPerimNeighbours[1] = perimNew1;
                                                perimNew1.neighbours.Add(new NeighbourNode(neighbour, 0, 0));
                                                perimNew1.neighbours.Add(new NeighbourNode(node_int, 0, elemIDCount + 1));
                                                perimNew1.neighbours.Add(new NeighbourNode(perimNew1.mPerimNeighbours[1], 0, 0));

                                                otherPerim = neighbour.mPerimNeighbours[0];
                                                se = new StructElem(elemIDCount + 2, 1, otherPerim.mID, maxPerimNodeID);
                                                nwm.mStructModel.mDatabase.addElement(se);

                                                node_int.neighbours.Add(new NeighbourNode(otherPerim, 0, elemIDCount + 2));

                                                // Perimeter neighbour 0's entry for nodeAdjacent is
                                                // replaced by node_int, using element elemIDCount +
                                                // 2 created just above.
                                                for (int k = 0; k < otherPerim.neighbours.Count; k++)
                                                {
                                                    if (otherPerim.neighbours[k].node.mID == nodeAdjacent.mID)
                                                    {
                                                        otherPerim.neighbours[k] = new NeighbourNode(node_int, 0, elemIDCount + 2);
                                                        break;
                                                    }
                                                }
                                                NetworkNode perimNew2 = new NetworkNode(maxPerimNodeID + 2, (neighbour.mPerimNeighbours[0].mPoint + neighbour.mPerimNeighbours[0].mPerimNeighbours[0].mPoint) / 2);
                                                perimNew2.mPerim = true;
                                                nwm.mNodeNetwork.Add(perimNew2);
                                                node_int.neighbours.Add(new NeighbourNode(perimNew2, 0, elemIDCount + 3));
                                                se = new StructElem(elemIDCount + 3, 1, maxPerimNodeID, maxPerimNodeID + 2);
                                                nwm.mStructModel.mDatabase.addElement(se);

                                                //existing junction
                                                otherPerim = neighbour.mPerimNeighbours[0].mPerimNeighbours[0];
                                                for (int k = 0; k < otherPerim.neighbours.Count; k++)
                                                {
                                                    if (otherPerim.neighbours[k].node.mID == neighbour.mPerimNeighbours[0].mID)
                                                    {
                                                        otherPerim.neighbours[k].node = perimNew2;
                                                        break;
                                                    }
                                                }
                                                otherPerim.mPerimNeighbours[1] = perimNew2;
                                                perimNew2.mPerimNeighbours[0] = otherPerim;
                                                perimNew2.mPerimNeighbours[1] = neighbour.mPerimNeighbours[0];
                                                perimNew2.neighbours.Add(new NeighbourNode(otherPerim, 0, 0));
                                                perimNew2.neighbours.Add(new NeighbourNode(node_int, 0, elemIDCount + 3));
                                                perimNew2.neighbours.Add(new NeighbourNode(neighbour.mPerimNeighbours[0], 0, 0));
                                                otherPerim = neighbour.mPerimNeighbours[0];
                                                otherPerim.mPerimNeighbours[0] = perimNew2;
                                                for (int k = 0; k < otherPerim.neighbours.Count; k++)
                                                {
                                                    if (otherPerim.neighbours[k].node.mID == perimNew2.mPerimNeighbours[0].mID)
                                                    {
                                                        otherPerim.neighbours[k].node = perimNew2;
                                                        break;
                                                    }
                                                }

                                                // nodeAdjacent's spoke to perimeter neighbour 0 is
                                                // found, re-pointed to node_int and edited in place,
                                                // as in the other branch.
                                                int adjacentIndex = 0;
                                                for (; adjacentIndex < nodeAdjacent.neighbours.Count; adjacentIndex++)
                                                {
                                                    if (nodeAdjacent.neighbours[adjacentIndex].node.mID == neighbour.mPerimNeighbours[0].mID)
                                                    {
                                                        break;
                                                    }
                                                }
                                                se = nwm.mStructModel.mDatabase.mArrElements[nodeAdjacent.neighbours[adjacentIndex].mElemID];
                                                if (se.mArrTopologyIDs[0] == neighbour.mPerimNeighbours[0].mID)
                                                    se.mArrTopologyIDs[0] = node_int.mID;
                                                else
                                                    se.mArrTopologyIDs[1] = node_int.mID;
                                                node_int.neighbours.Add(new NeighbourNode(nodeAdjacent, 0, nodeAdjacent.neighbours[adjacentIndex].mElemID));
                                                nodeAdjacent.neighbours[adjacentIndex].node = node_int;
                                                node_int.neighbours.Add(new NeighbourNode(node, 0, node.neighbours[j].mElemID));

                                                //complete quad
                                                node.neighbours[j] = new NeighbourNode(node_int, 0, node.neighbours[j].mElemID);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Interior neighbours follow the same push rule as in
                            // curveNetworkEqLengths: a long edge draws the neighbour back toward
                            // node, and with repelShort a short edge pushes it away.
                            Vector3d maxVec = neighbour.mPoint - pt;
                            double maxLength = maxVec.Length / targetLenAdjust;
                            if (o < mLoops)
                            {
                                if (maxLength > 1)
                                {
                                    maxLength *= maxLength;
                                    maxLength = Math.Max(maxLength, 1.4);
                                    neighbour.mShift += maxVec * maxLength * ratio * strength * node.mPerimProximity / neighbour.mMaxNeighbourPerimProximity;
                                }
                                else if (repelShort)
                                {
                                    maxLength = Math.Max(1 / maxLength, 1.4);
                                    neighbour.mShift -= maxVec / maxLength * ratio * strength * node.mPerimProximity / neighbour.mMaxNeighbourPerimProximity;
                                }
                            }
                            else
                            {
                                if (maxLength > 1)
                                {
                                    maxLength *= maxLength;
                                    maxLength = Math.Max(maxLength, 1.4);
                                    neighbour.mShift += maxVec * maxLength * ratio * strength;
                                }
                                else if (repelShort)
                                {
                                    maxLength = Math.Max(1 / maxLength, 1.4);
                                    neighbour.mShift -= maxVec / maxLength * ratio * strength;
                                }
                            }
                        }
                    }
                }
                // strength falls by 0.99 per pass. The shifts are applied below in the same way as
                // in the first version.
                strength *= factor;
                if (o + 1 < numLoops)
                {
                    for (int i = 0; i < maxNodeID; i++)
                    {
                        if (nwm.mNodeNetwork[i] == null)
                            continue;
                        nwm.mNodeNetwork[i].mPoint = nwm.mNodeNetwork[i].mPoint - nwm.mNodeNetwork[i].mShift;
                        if (target != null)
                        {
                            nwm.mNodeNetwork[i].mPoint = target.ClosestPoint(nwm.mNodeNetwork[i].mPoint);
                        }
                    }
                }
                else
                {
                    // resid is rebuilt on the last pass only, with each line as long as its node's
                    // final step.
                    resid = new List<Line>(maxNodeID);
                    for (int i = 0; i < maxNodeID; i++)
                    {
                        if (nwm.mNodeNetwork[i] == null)
                            continue;
                        nwm.mNodeNetwork[i].mPoint = nwm.mNodeNetwork[i].mPoint - nwm.mNodeNetwork[i].mShift;
                        if (target != null)
                        {
                            nwm.mNodeNetwork[i].mPoint = target.ClosestPoint(nwm.mNodeNetwork[i].mPoint);
                        }
                        resid.Add(new Line(nwm.mNodeNetwork[i].mPoint, nwm.mNodeNetwork[i].mPoint - nwm.mNodeNetwork[i].mShift));
                    }
                }
                maxNodeID = nwm.mNodeNetwork.Last + 1;
            }

            //update the rhino doc curves
            List<LineCurve> newCurves = new List<LineCurve>();
            int edgeCount2 = nwm.mStructModel.mDatabase.mArrElements.Last + 1;
            for (int i = 0; i < edgeCount2; i++)
            {
                StructElem se = nwm.mStructModel.mDatabase.mArrElements[i];
                if (se == null)
                    continue;
                LineCurve lc = new LineCurve(nwm.mNodeNetwork[(int)se.mArrTopologyIDs[0]].mPoint, nwm.mNodeNetwork[(int)se.mArrTopologyIDs[1]].mPoint);
                newCurves.Add(lc);
            }
            for (int i = 0; i < nwm.mPerimNodes.Count; i++)
                restraintPts.Add(nwm.mPerimNodes[i].mPoint);
            return newCurves;
        }

        /// <summary>
        /// Moves each vertex toward its neighbours for numLoops passes. Plain mode adds edgeRatio
        /// squared times each edge vector. Equal-length mode weights each edge vector by
        /// (length/longest)^2 * edgeRatio, so longer edges pull harder. Positions are read from
        /// weldedMesh's topology, and the writes go back to weldedMesh's topology vertices.
        /// </summary>
        internal static Mesh repelVertices(Mesh mesh, float edgeRatio, bool locPlane, int numLoops, bool eqLength, Brep target)
        {
            // The method works on a welded copy, so the input mesh is not changed and neighbouring
            // faces share topology vertices.
            Mesh weldedMesh = weldMesh(mesh, 2.1 * RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            int maxVertexID = weldedMesh.Vertices.Count;
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            Point3d pt;
            pt = new Point3d();
            for (int i = 0; i < numLoops; i++)
            {
                // Vertices are visited in topology order and each new position is written at once,
                // so later vertices in the same pass read the moved ones.
                for (int j = 0; j < weldedMesh.TopologyVertices.Count; j++)
                {
                    bool move = true;

                    int[] vertices = weldedMesh.TopologyVertices.ConnectedTopologyVertices(j);//indices of vertices that are connected to this vertex
                    Point3d ptVertex = (Point3d)weldedMesh.TopologyVertices[j];
                    Vector3d shift = new Vector3d(0.0, 0.0, 0.0);
                    List<Point3d> pts = new List<Point3d>();
                    List<Vector3d> edgeVectors = new List<Vector3d>();
                    List<double> edgeLengths = new List<double>();
                    double longestEdge = 0.0;
                    for (int k = 0; k < vertices.Length; k++)
                    {
                        Point3d ptNeighbourVertex = ((Point3d)weldedMesh.TopologyVertices[vertices[k]]);
                        Vector3d evector = ptNeighbourVertex - ptVertex;
                        pts.Add(new Point3d(ptNeighbourVertex));
                        if (eqLength)
                        {
                            edgeVectors.Add(evector);
                            double eLength = evector.Length;
                            edgeLengths.Add(eLength);
                            if (eLength > longestEdge)
                                longestEdge = eLength;
                        }
                        else
                        {
                            // In plain mode, shift gains each edge vector times edgeRatio once.
                            // Example: edges (1,0,0) and (0,2,0) with edgeRatio 0.5 give a shift
                            // of (0.5,1,0).
                            evector *= edgeRatio;
                            ptNeighbourVertex = ptVertex + evector * edgeRatio;
                            shift = new Vector3d(shift.X + evector.X, shift.Y + evector.Y, shift.Z + evector.Z);
                        }
                    }
                    if (move)
                    {
                        if (eqLength)
                        {
                            int maxCount = edgeVectors.Count;
                            for (int k = 0; k < maxCount; k++)
                            {
                                // Example with edgeRatio 0.5: edges (2,0,0) and (-1,0,0) have
                                // weights 1 and 0.25, each multiplied by 0.5, giving (1,0,0) +
                                // (-0.125,0,0) = (0.875,0,0). The whole factor is narrowed to
                                // float before it scales the vector.
                                Vector3d newVec = edgeVectors[k] * (float)(Math.Pow(edgeLengths[k] / longestEdge, 2) * edgeRatio);
                                shift = new Vector3d(shift.X + newVec.X, shift.Y + newVec.Y, shift.Z + newVec.Z);
                            }
                        }
                        Point3d newPoint = new Point3d(ptVertex.X + shift.X, ptVertex.Y + shift.Y, ptVertex.Z + shift.Z);
                        if (locPlane)
                        {
                            Plane tempPlane;
                            tempPlane = new Plane();
                            Plane.FitPlaneToPoints(pts, out tempPlane);
                            // Setting Origin keeps the fitted plane's orientation but passes it
                            // through the vertex, so the projection removes only the out-of-plane
                            // part of the move.
                            tempPlane.Origin = new Point3d(ptVertex);
                            newPoint = tempPlane.ClosestPoint(newPoint);
                        }
                        if (target != null)
                            newPoint = target.ClosestPoint(newPoint);
                        // SetTopologyVertex moves every mesh vertex that belongs to topology
                        // vertex j, so coincident copies move together.
                        weldedMesh.TopologyVertices.SetTopologyVertex(j, newPoint);
                    }
                }
                // flagDirtyMesh runs after each pass, compacting the mesh and recomputing its
                // normals before the next pass reads the topology again.
                flagDirtyMesh(weldedMesh);
            }
            return weldedMesh;
        }

        /// <summary>
        /// Builds a MeshInflater from the inputs and solves only when its mGlobRestraint is set.
        /// Otherwise it shows an error dialog and returns null, so callers have to handle a null
        /// result.
        /// </summary>
        internal static Mesh inflateMesh(Mesh mesh, double pressure, double E, double poissons, double density, List<Point3d> points, List<Curve> curves, List<Brep> breps, double tol, bool redraw)
        {
            MeshInflater mMeshInflater = new MeshInflater(mesh, pressure, E, poissons, density, points, curves, breps, tol, redraw);
            if (mMeshInflater.mGlobRestraint)
                return mMeshInflater.solve();
            else
            {
                Rhino.UI.Dialogs.ShowMessage("Unrestrained Mesh, inflation aborted.", "Unrestrained", Rhino.UI.ShowMessageButton.OK, Rhino.UI.ShowMessageIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// Relaxes with empty point, curve and brep lists, one strength factor of 1.0, the model
        /// tolerance and no redraw. The same empty curves list is passed as both the curves and the
        /// modifyCurves argument.
        /// </summary>
        internal static Mesh minShapeMesh(Mesh mesh, MeshRelaxParams p)
        {
            List<Point3d> points = new List<Point3d>();
            List<Curve> curves = new List<Curve>();
            List<Brep> breps = new List<Brep>();
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            MeshRelaxer mMeshRelaxer = new MeshRelaxer(mesh, points, curves, breps, tol, new List<double>(new double[] { 1.0 }), curves, new List<Curve>(), p);
            return mMeshRelaxer.relax(p, false);
        }

        /// <summary>
        /// Hands every input to MeshRelaxer and returns what relax gives for the redraw flag passed
        /// in.
        /// </summary>
        internal static Mesh minShapeMesh(Mesh mesh, List<Point3d> points, List<Curve> curves, List<Brep> breps, double tol, List<double> strengthFactors, List<Curve> modifyCurves, List<Curve> displacements, MeshRelaxParams p, bool redraw)
        {
            MeshRelaxer mMeshRelaxer = new MeshRelaxer(mesh, points, curves, breps, tol, strengthFactors, modifyCurves, displacements, p);
            return mMeshRelaxer.relax(p, redraw);
        }

        /// <summary>
        /// Builds a MinShape problem from a welded, triangulated copy of mesh. Each vertex becomes
        /// a StructNode with ID index + 1, both ends of every naked edge get a StructNodeRestraint
        /// with its first three flags set, and each triangle becomes an elem2Rec over its three
        /// node IDs with a value of 1e-3. The elem1, elem3 and initial displacement lists are
        /// passed empty.
        /// </summary>
        internal static MinShape initMinShapeSolver(ref Mesh mesh, nlpParams nlp, DrawResult drawResult, nlProbSolver.RefreshDisplay rd)
        {
            Mesh mshape = triangulateMesh(weldMesh(mesh, 2.1 * RhinoDoc.ActiveDoc.ModelAbsoluteTolerance), false);
            int numverts = mshape.Vertices.Count;
            List<MinShape.elem2Rec> mElem2 = new List<MinShape.elem2Rec>();
            List<MinShape.elem1Rec> mElem1 = new List<MinShape.elem1Rec>();
            List<MinShape.elem3Rec> mElem3 = new List<MinShape.elem3Rec>();
            List<nlProbSolver.NodeDisp> initDisp = new List<nlProbSolver.NodeDisp>();
            int i;
            StructureArray<StructNode> mArrNodes = new StructureArray<StructNode>(numverts);
            // Node IDs start at 1: vertex i becomes node i + 1, which is why the restraint and
            // face code below add 1 to vertex indices.
            for (i = 0; i < numverts; i++)
                mArrNodes.Add(new StructNode(i + 1, (Point3d)mshape.Vertices[i]));
            //////////////////// Add nodal restraints /////////////////////
            numverts = mshape.TopologyEdges.Count;
            // numverts is reused here as the topology edge count, and below as the face count.
            for (i = 0; i < numverts; i++)
            {
                int[] faces = mshape.TopologyEdges.GetConnectedFaces(i);
                // Each naked edge restrains both of its ends, so a vertex on two naked edges is
                // simply set twice.
                if (faces.Length == 1)//Perimeter edge
                {
                    IndexPair pair = mshape.TopologyEdges.GetTopologyVertices(i);
                    // Each topology vertex index is turned into the first mesh vertex index it
                    // holds, and mArrNodes is indexed by node ID, ni + 1.
                    int ni = mshape.TopologyVertices.MeshVertexIndices(pair.I)[0];
                    mArrNodes[ni + 1].mRestraint = new StructNodeRestraint(true, true, true, false, false, false);
                    ni = mshape.TopologyVertices.MeshVertexIndices(pair.J)[0];
                    mArrNodes[ni + 1].mRestraint = new StructNodeRestraint(true, true, true, false, false, false);
                }
            }
            //////////////////// Add element information /////////////////////
            numverts = mshape.Faces.Count;
            for (i = 0; i < numverts; i++)
            {
                MeshFace face = mshape.Faces[i];
                int ni0 = face.A + 1, ni1 = face.B + 1, ni2 = face.C + 1;
                // triangulateMesh made every face a triangle, so A, B and C cover each face.
                mElem2.Add(new MinShape.elem2Rec(new int[] { 0, ni0, ni1, ni2 }, 1e-3));
            }
            // Reassigning the ref parameter gives the caller the triangulated mesh that the nodes
            // were numbered from.
            mesh = mshape.DuplicateMesh();
            return new MinShape(nlp, mArrNodes, mElem1, mElem2, mElem3, initDisp, drawResult, rd);
        }
        
        /// <summary>
        /// Edge records that are edited alongside a mesh during remeshing. mEdgeVertex[e] holds
        /// edge e's two vertex indices in ascending order and mEdgeToFace[e] lists the faces that
        /// use it. Both lists start from the mesh's topology edges and grow when triangulateQuad
        /// adds a diagonal. The editing methods update these lists as they call SetFace on the same
        /// mesh, and faces to drop are queued in mFacesToDelete until deleteFaces runs.
        /// </summary>
        internal class SDRMeshTopology
        {
            internal Mesh mMesh;
            /// <summary>
            /// mEdgeCountStatic starts at the topology edge count, grows by one with each
            /// triangulateQuad call, and bounds every range check on edge indices.
            /// </summary>
            internal int mEdgeCountStatic;
            internal int mVertexCountStatic;
            internal List<List<int>> mEdgeToFace = null;
            internal List<int[]> mEdgeVertex = null;
            /// <summary>
            /// Marks the vertices at either end of a single-face edge. It is filled in init and not
            /// updated afterwards.
            /// </summary>
            internal bool[] mIsEdgeNode = null;
            /// <summary>
            /// The index of findEdge's last match. Each search starts here and spreads outward.
            /// </summary>
            internal int mCurrEdge = 0;
            internal List<int> mFacesToDelete = new List<int>();
            /// <summary>
            /// Static, so it is shared by every instance. collapseEdge flips it each time it moves
            /// an interior edge to its midpoint.
            /// </summary>
            internal static bool mFlip;
            internal SDRMeshTopology(Mesh mesh)
            {
                mMesh = mesh;
                init();
            }
            internal void init()
            {
                mEdgeCountStatic = mMesh.TopologyEdges.Count;
                mEdgeVertex = new List<int[]>(mEdgeCountStatic);
                mEdgeToFace = new List<List<int>>(mEdgeCountStatic);
                mVertexCountStatic = mMesh.Vertices.Count;
                mIsEdgeNode = new bool[mVertexCountStatic];
                for (int i = 0; i < mEdgeCountStatic; i++)
                {
                    IndexPair ip = mMesh.TopologyEdges.GetTopologyVertices(i);
                    int vertex1 = ip.I;
                    int vertex2 = ip.J;
                    if (vertex2 < vertex1)//Resort low - high
                    {
                        int temp = vertex1;
                        vertex1 = vertex2;
                        vertex2 = temp;
                    }
                    mEdgeVertex.Add(new int[] { vertex1, vertex2 });
                    int[] faces = mMesh.TopologyEdges.GetConnectedFaces(i);
                    // The face array is copied into a List so that faces can be swapped or removed
                    // later. A single-face edge marks both of its ends as perimeter vertices.
                    mEdgeToFace.Add(new List<int>(faces));
                    if (faces.Length == 1)//Perimeter edge
                    {
                        mIsEdgeNode[vertex1] = true;
                        mIsEdgeNode[vertex2] = true;
                    }
                }
            }
            /// <summary>
            /// Out-of-range indices, negatives included, count as not on the perimeter.
            /// </summary>
            internal bool isEdgeNode(int vertex)
            {
                if (vertex >= mVertexCountStatic || vertex < 0)
                    return false;
                return mIsEdgeNode[vertex];
            }
            /// <summary>
            /// Finds the edge joining v1 and v2, given in either order, by searching mEdgeVertex
            /// outward from mCurrEdge. It checks mCurrEdge itself, then one below and one above in
            /// turn while both stay in range, then the remaining low indices from 0, then the
            /// remaining high indices to the end. Example: mCurrEdge 5 of 20 edges checks 5, 4, 6,
            /// 3, 7, 2, 8, 1, 9, then 0, then 10 to 19. A match updates mCurrEdge; no match returns
            /// -1. Matching relies on each pair being stored low-high.
            /// </summary>
            internal int findEdge(int v1, int v2)
            {
                if (v2 < v1)//Resort low - high
                {
                    int temp = v1;
                    v1 = v2;
                    v2 = temp;
                }
                if (mEdgeVertex[mCurrEdge][0] == v1 && mEdgeVertex[mCurrEdge][1] == v2)
                    return mCurrEdge;
                int absMin = Math.Min(mCurrEdge, mEdgeCountStatic - mCurrEdge);
                for (int i = 1; i < absMin; i++)
                {
                    int testPos = mCurrEdge - i;
                    if (mEdgeVertex[testPos][0] == v1 && mEdgeVertex[testPos][1] == v2)
                    {
                        mCurrEdge = testPos;
                        return testPos;
                    }
                    testPos = mCurrEdge + i;
                    if (mEdgeVertex[testPos][0] == v1 && mEdgeVertex[testPos][1] == v2)
                    {
                        mCurrEdge = testPos;
                        return testPos;
                    }
                }
                int testEnd = mCurrEdge - absMin;
                for (int i = 0; i <= testEnd; i++)
                {
                    if (mEdgeVertex[i][0] == v1 && mEdgeVertex[i][1] == v2)
                    {
                        mCurrEdge = i;
                        return i;
                    }
                }
                for (int i = mCurrEdge + absMin; i < mEdgeCountStatic; i++)
                {
                    if (mEdgeVertex[i][0] == v1 && mEdgeVertex[i][1] == v2)
                    {
                        mCurrEdge = i;
                        return i;
                    }
                }
                return -1;
            }
            /// <summary>
            /// Replaces the first occurrence of oldFace in the edge's face list with newFace. It
            /// returns false, leaving the list unchanged, for an edge out of range, including -1
            /// from findEdge, or when oldFace is not listed.
            /// </summary>
            internal bool replaceEdgeFace(int edge, int oldFace, int newFace)
            {
                if (edge >= mEdgeCountStatic || edge < 0)
                    return false;
                int count = mEdgeToFace[edge].Count;
                for (int i = 0; i < count; i++)
                {
                    if (mEdgeToFace[edge][i] == oldFace)
                    {
                        mEdgeToFace[edge][i] = newFace;
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// Removes the first occurrence of face from the edge's list, and returns true for any
            /// in-range edge whether or not face was listed.
            /// </summary>
            internal bool removeEdgeFace(int edge, int face)
            {
                if (edge >= mEdgeCountStatic || edge < 0)
                    return false;
                mEdgeToFace[edge].Remove(face);
                return true;
            }
            /// <summary>
            /// Returns 0 for an edge out of range, so a -1 from findEdge reads as an edge with no
            /// faces and fails the two-face tests in resizeMesh.
            /// </summary>
            internal int edgeFacecount(int edge)
            {
                if (edge >= mEdgeCountStatic || edge < 0)
                    return 0;
                return mEdgeToFace[edge].Count;
            }
            /// <summary>
            /// Drops perimeter vertex v1, which sits between v2 and v4. As called from resizeMesh,
            /// mf is triangle v1-v2-v3 and mf2 is v1-v3-v4. mf becomes v2-v4-v3 and mf2 is queued
            /// for deletion. The records of edges v1-v3 (e2) and v1-v4 are emptied, edge v3-v4
            /// moves from mf2 to mf, and edge e1 is renamed from v1-v2 to v2-v4. It always returns
            /// true, and no face leaves the mesh until deleteFaces runs.
            /// </summary>
            internal bool removePerimNode(int v1, int v2, int v3, int v4, int mf, int mf2, int e1, int e2)
            {
                mEdgeToFace[e2].Clear();
                mMesh.Faces.SetFace(mf, v2, v4, v3);
                int edge = findEdge(v1, v4);
                mEdgeToFace[edge].Clear();
                edge = findEdge(v3, v4);
                replaceEdgeFace(edge, mf2, mf);
                replaceEdgeNode(e1, v1, v4);
                mFacesToDelete.Add(mf2);
                return true;
            }
            /// <summary>
            /// Returns the first of A, B and C that is neither v1 nor v2, so it is meant for
            /// triangles. If neither A nor B qualifies, C is returned. Example: face (4, 7, 9) with
            /// v1 7 and v2 4 returns 9.
            /// </summary>
            internal int thirdWheel(int face, int v1, int v2)
            {
                MeshFace meshFace = mMesh.Faces[face];
                int vertex1, vertex2, vertex3;
                vertex1 = meshFace.A;
                vertex2 = meshFace.B;
                vertex3 = meshFace.C;
                if (vertex1 != v1 && vertex1 != v2)
                    return vertex1;
                vertex1 = meshFace.B;
                if (vertex1 != v1 && vertex1 != v2)
                    return vertex1;
                return meshFace.C;
            }
            /// <summary>
            /// Renames vOld to vNew in the edge's pair and reorders the pair so it stays low-high,
            /// as findEdge expects. Example: [3, 8] with 3 replaced by 10 becomes [8, 10]. It
            /// returns false, changing nothing, when vOld is not in the pair.
            /// </summary>
            private bool replaceEdgeNode(int edge, int vOld, int vNew)
            {
                if (mEdgeVertex[edge][0] == vOld)
                {
                    if (vNew < mEdgeVertex[edge][1])
                    {
                        mEdgeVertex[edge][0] = vNew;
                        return true;
                    }
                    else
                    {
                        mEdgeVertex[edge][0] = mEdgeVertex[edge][1];
                        mEdgeVertex[edge][1] = vNew;
                        return true;
                    }
                }
                else if (mEdgeVertex[edge][1] == vOld)
                {
                    if (vNew > mEdgeVertex[edge][0])
                    {
                        mEdgeVertex[edge][1] = vNew;
                        return true;
                    }
                    else
                    {
                        mEdgeVertex[edge][1] = mEdgeVertex[edge][0];
                        mEdgeVertex[edge][0] = vNew;
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// Sets vOld to VNew in a triangle and returns the vertex that is neither vOld nor
            /// vAdj, which collapseEdge uses to find the next edge around v1. Example: face (2, 5,
            /// 9) with vOld 5, VNew 1 and vAdj 9 becomes (2, 1, 9) and returns 2. It returns -1 and
            /// leaves the face alone when vOld is absent.
            /// </summary>
            private int replaceNode(int face, int vOld, int VNew, int vAdj)
            {
                MeshFace meshFace = mMesh.Faces[face];
                int vertex1, vertex2, vertex3;
                vertex1 = meshFace.A;
                vertex2 = meshFace.B;
                vertex3 = meshFace.C;
                if (vertex1 == vOld)
                {
                    mMesh.Faces.SetFace(face, VNew, vertex2, vertex3);
                    if (vertex2 == vAdj)
                        return vertex3;
                    else
                        return vertex2;
                }
                if (vertex2 == vOld)
                {
                    mMesh.Faces.SetFace(face, vertex1, VNew, vertex3);
                    if (vertex1 == vAdj)
                        return vertex3;
                    else
                        return vertex1;
                }
                if (vertex3 == vOld)
                {
                    mMesh.Faces.SetFace(face, vertex1, vertex2, VNew);
                    if (vertex2 == vAdj)
                        return vertex1;
                    else
                        return vertex2;
                }
                return -1;
            }
            /// <summary>
            /// Sorts the queue and removes faces from the highest index down, so no removal shifts
            /// an index still waiting to be removed. The queue is not cleared; resizeMesh builds a
            /// new instance after calling this. It always returns true.
            /// </summary>
            internal bool deleteFaces()
            {
                int deleteCount = mFacesToDelete.Count;
                mFacesToDelete.Sort();
                for (int i = deleteCount - 1; i >= 0; i--)
                    mMesh.Faces.RemoveAt(mFacesToDelete[i]);
                return true;
            }
            /// <summary>
            /// Merges the higher-index end v1 of edge into the lower end v2, updating both the mesh
            /// and the edge records. It returns false when both ends are on the perimeter, or when
            /// a two-face edge has opposite vertices that differ in perimeter status. A perimeter
            /// end always survives. When neither end is on the perimeter, one end moves to the
            /// midpoint and survives, with mFlip alternating between the lower and the higher
            /// index. The faces on the edge are queued for deletion and every face around v1 is
            /// rewritten to use v2.
            /// </summary>
            internal bool collapseEdge(int edge)
            {
                if (edge < 0 || edge >= mEdgeCountStatic)
                    return false;
                int v1 = mEdgeVertex[edge][1];//v1 is collapsed into v2
                int v2 = mEdgeVertex[edge][0];
                List<int> edgesWithThird = new List<int>();
                //ILLUSTRATION 1:
                //          *    f1
                //      v1  * v2   (*if edgeFaceCount = 2);
                //     f2   *    f3

                int face;
                if (mEdgeToFace[edge].Count == 2)//Check if any adjacent faces will be orphaned -> Colapsing will error out.
                {
                    face = mEdgeToFace[edge][0];
                    int thirdVertex = thirdWheel(face, v1, v2);
                    if (isEdgeNode(thirdVertex))
                    {
                        face = mEdgeToFace[edge][1];
                        thirdVertex = thirdWheel(face, v1, v2);
                        if (!isEdgeNode(thirdVertex))
                            return false;
                    }
                    else
                    {
                        face = mEdgeToFace[edge][1];
                        thirdVertex = thirdWheel(face, v1, v2);
                        if (isEdgeNode(thirdVertex))
                            return false;
                    }
                }
                if (isEdgeNode(v2))//perimeter edge must collapse into the perimeter node
                {
                    if (isEdgeNode(v1))//both on boundary
                        return false;
                }
                else if (isEdgeNode(v1))
                {
                    // v1 is on the perimeter and v2 is not, so the ends are swapped and the
                    // perimeter vertex survives.
                    v1 = mEdgeVertex[edge][0];
                    v2 = mEdgeVertex[edge][1];
                }
                else//Start displacement to midpoint
                {
                    Point3d pt1 = (Point3d)mMesh.Vertices[v2];
                    Point3d pt2 = (Point3d)mMesh.Vertices[v1];
                    Point3d ptMid = new Point3d((pt1.X + pt2.X) / 2, (pt1.Y + pt2.Y) / 2, (pt1.Z + pt2.Z) / 2);
                    // With mFlip true, the higher-index end moves to the midpoint and, after the
                    // swap, is the survivor. With mFlip false, the lower-index end moves and
                    // survives. Example: ends (0,0,0) and (2,0,0) meet at (1,0,0) either way.
                    if (mFlip)
                    {
                        mMesh.Vertices.SetVertex(v1, ptMid);
                        v1 = mEdgeVertex[edge][0];
                        v2 = mEdgeVertex[edge][1];
                        mFlip = false;
                    }
                    else
                    {
                        mMesh.Vertices.SetVertex(v2, ptMid);
                        mFlip = true;
                    }
                }
                // doneEdges collects edges that are already handled, so the renaming loop below
                // does not process them again.
                List<int> doneEdges = new List<int>();
                doneEdges.Add(edge);
                //ILLUSTRATION 2:
                //          t1                   t1
                //          *    f1    or        *    f1
                //      v1  * v2                 *    * v2 (*v2 indicates v2 = 0  => v2 doesn't exists in this configuration)
                //     f2   *    f3
                //          t2                   t2                              
                int faceCount = mEdgeToFace[edge].Count;
                List<int> edgesToClear = new List<int>();
                // For each face on the edge, its third vertex t gives oldEdge v1-t, which
                // disappears, and newEdge v2-t, which takes over the faces across oldEdge.
                for (int f = 0; f < faceCount; f++)
                {
                    face = mEdgeToFace[edge][f];

                    if (mMesh.Faces[face].IsQuad)
                        triangulateQuad(face, v1, v2);
                    // The face itself is queued for deletion, since collapsing its edge leaves it
                    // with no area.
                    mFacesToDelete.Add(face);

                    int thirdVertex = thirdWheel(face, v1, v2);

                    int oldEdge = findEdge(v1, thirdVertex);
                    int newEdge = findEdge(v2, thirdVertex);

                    doneEdges.Add(newEdge);
                    doneEdges.Add(oldEdge);
                    // A missing v1-t edge (-1) leaves nothing to transfer for this face.
                    if (oldEdge < 0)
                        continue;

                    //must deal with the old edge (common edge between 2 faces)
                    //ILLUSTRATION 3: 
                    //          t1
                    //          *    f1   f4
                    //      v1  * v2 * * *
                    //     f2   *    f3   f5
                    //          t2
                    int adjFaceCount = mEdgeToFace[oldEdge].Count;
                    for (int i = 0; i < adjFaceCount; i++)//should just be 2 (this face and one more)
                    {
                        int otherFace = mEdgeToFace[oldEdge][i];
                        if (otherFace == face)
                            continue;
                        if (mMesh.Faces[otherFace].IsQuad)
                            triangulateQuad(otherFace, v1, thirdVertex);
                        int thirdAdjacent = thirdWheel(otherFace, v1, thirdVertex);
                        // The face across oldEdge now lies against v2-t, and its other edge at v1
                        // is queued for renaming.
                        if (newEdge >= 0)
                            mEdgeToFace[newEdge].Add(otherFace);
                        int edgeToUpdate = findEdge(v1, thirdAdjacent);
                        if (edgeToUpdate >= 0)
                            edgesWithThird.Add(edgeToUpdate);
                    }
                    //The old edge is dead -> each adjacent face no longer exists in the old tris.
                    if (oldEdge != edge)//mEdgeToFace is reset at the end
                        edgesToClear.Add(oldEdge);
                    if (newEdge >= 0)
                        mEdgeToFace[newEdge].Remove(face);
                }
                // edgesWithThird grows during this loop and Count is read on each step, so edges
                // found through replaceNode are processed too, walking around the fan of faces at
                // v1.
                for (int e = 0; e < edgesWithThird.Count; e++)
                {
                    int edge2 = edgesWithThird[e];
                    int vOld = mEdgeVertex[edge2][0];
                    if (vOld == v1)
                        vOld = mEdgeVertex[edge2][1];
                    if (!doneEdges.Contains(edge2))//Only update mEdgeVertex if it was originally in mEdgeToFace
                        replaceEdgeNode(edge2, v1, v2);
                    int faceCount2 = mEdgeToFace[edge2].Count;
                    for (int loopf = 0; loopf < faceCount2; loopf++)
                    {
                        int face2 = mEdgeToFace[edge2][loopf];

                        if (mFacesToDelete.Contains(face2))//deleted face
                            continue;

                        if (mMesh.Faces[face2].IsQuad)
                        {
                            triangulateQuad(face2, v1, vOld);//existing edge must not flip.
                        }
                        // replaceNode swaps v1 for v2 in face2 and returns its vertex off edge2;
                        // the edge from v1 to that vertex is the next one to rename.
                        int extraVertex = replaceNode(face2, v1, v2, vOld);
                        if (extraVertex < 0)
                            continue;
                        //ILLUSTRATION 4: v1 references several faces in the triangle mesh (this is a subset).
                        //		v1		   v2
                        //		* \		 *\
                        //	    *  \f4            
                        //	    *f1 \		 X f4
                        //	   / \   \		/\  v1 = v2 (essentially gone)
                        //	/   \  f2 *	   / V \
                        //*     X   v2 *  *     * v2
                        //*     *  *     * *     *
                        //* /f5 *f3   t2*\* *   *
                        //* *  *      */  \* f5 * (X marks change in topology)
                        //* *  * f6     \    *   *
                        //*t1*         \    * f6  *
                        int edge3 = findEdge(v1, extraVertex);
                        if (edge3 >= 0)
                        {
                            if (edgesWithThird.Contains(edge3) || doneEdges.Contains(edge3))//change happened earlier.
                                continue;
                            edgesWithThird.Add(edge3);
                        }
                    }
                }
                //Reset (these are zero cases)
                mEdgeToFace[edge].Clear();
                // The collapsed edge and each dead v1-t edge are emptied last, after the loops
                // above have finished reading their face lists.
                int clearCount = edgesToClear.Count;
                for (int i = 0; i < clearCount; i++)
                    mEdgeToFace[edgesToClear[i]].Clear();
                return true;
            }
            /// <summary>
            /// Cuts quad f along its shorter diagonal, keeping side v1-v2 in f when it is a side,
            /// and writes the other triangle at index Faces.Count, which it returns. The two sides
            /// that move to the new face have f replaced by newFace in mEdgeToFace, and the
            /// diagonal is appended as a new edge, sorted low-high, with faces f and newFace.
            /// Example: quad (10, 11, 12, 13) with 10-12 shorter and v1-v2 = 13-10 gives f = (10,
            /// 12, 13) and newFace = (10, 11, 12).
            /// </summary>
            internal int triangulateQuad(int f, int v1, int v2)//With the understanding that the edge>v1,v2> will be collapased later.
            {
                int newFace = mMesh.Faces.Count;
                int edge;
                //ILLUSTRATION 1:   (f is the existing face and 1 is the new face).
                //					v2 ->
                //	 v1 \2 /v3 or  v1 /v3
                //     \ f /			\ / 2
                //		  v4			v4 \f
                //					     \
                MeshFace meshFace = mMesh.Faces[f];
                int vertex1 = meshFace.A;
                int vertex2 = meshFace.B;
                int vertex3 = meshFace.C;
                int vertex4 = meshFace.D;
                Point3d pt1 = new Point3d(mMesh.Vertices[vertex1]);
                Point3d pt2 = new Point3d(mMesh.Vertices[vertex2]);
                Point3d pt3 = new Point3d(mMesh.Vertices[vertex3]);
                Point3d pt4 = new Point3d(mMesh.Vertices[vertex4]);
                bool flagv1v2 = false;
                if (pt1.DistanceTo(pt3) < pt2.DistanceTo(pt4))
                {//Split along lower diagonal line
                    // flagv1v2 is set when v1-v2 is side D-A or side C-D. Those are the sides the
                    // default A-B-C / A-C-D split would move to the new face, so the triangles are
                    // swapped to keep that side in f.
                    if (vertex1 == v1)
                    {
                        if (vertex4 == v2)
                            flagv1v2 = true;
                    }
                    else if (vertex1 == v2)
                    {
                        if (vertex4 == v1)
                            flagv1v2 = true;
                    }
                    else if (vertex3 == v1)
                    {
                        if (vertex4 == v2)
                            flagv1v2 = true;
                    }
                    else if (vertex3 == v2)
                    {
                        if (vertex4 == v1)
                            flagv1v2 = true;
                    }
                    if (flagv1v2)
                    {
                        mMesh.Faces.SetFace(f, vertex1, vertex3, vertex4);
                        mMesh.Faces.SetFace(newFace, vertex1, vertex2, vertex3);
                        edge = findEdge(vertex1, vertex2);
                        replaceEdgeFace(edge, f, newFace);
                        edge = findEdge(vertex2, vertex3);
                        replaceEdgeFace(edge, f, newFace);
                    }
                    else
                    {
                        mMesh.Faces.SetFace(f, vertex1, vertex2, vertex3);
                        mMesh.Faces.SetFace(newFace, vertex1, vertex3, vertex4);
                        edge = findEdge(vertex3, vertex4);
                        replaceEdgeFace(edge, f, newFace);
                        edge = findEdge(vertex4, vertex1);
                        replaceEdgeFace(edge, f, newFace);
                    }
                    if (vertex1 < vertex3)
                        mEdgeVertex.Add(new int[] { vertex1, vertex3 });
                    else
                        mEdgeVertex.Add(new int[] { vertex3, vertex1 });
                }
                else
                {
                    // For the B-D diagonal the default split A-B-D / B-C-D moves sides B-C and
                    // C-D, so flagv1v2 marks v1-v2 as one of those, and the triangles are swapped
                    // to keep it in f.
                    if (vertex2 == v1)
                    {
                        if (vertex3 == v2)
                            flagv1v2 = true;
                    }
                    else if (vertex2 == v2)
                    {
                        if (vertex3 == v1)
                            flagv1v2 = true;
                    }
                    else if (vertex4 == v1)
                    {
                        if (vertex3 == v2)
                            flagv1v2 = true;
                    }
                    else if (vertex4 == v2)
                    {
                        if (vertex3 == v1)
                            flagv1v2 = true;
                    }
                    if (flagv1v2)
                    {
                        mMesh.Faces.SetFace(f, vertex2, vertex3, vertex4);
                        mMesh.Faces.SetFace(newFace, vertex1, vertex2, vertex4);
                        edge = findEdge(vertex1, vertex2);
                        replaceEdgeFace(edge, f, newFace);
                        edge = findEdge(vertex1, vertex4);
                        replaceEdgeFace(edge, f, newFace);
                    }
                    else
                    {
                        mMesh.Faces.SetFace(f, vertex1, vertex2, vertex4);
                        mMesh.Faces.SetFace(newFace, vertex2, vertex3, vertex4);
                        edge = findEdge(vertex2, vertex3);
                        replaceEdgeFace(edge, f, newFace);
                        edge = findEdge(vertex3, vertex4);
                        replaceEdgeFace(edge, f, newFace);
                    }
                    if (vertex2 < vertex4)
                        mEdgeVertex.Add(new int[] { vertex2, vertex4 });
                    else
                        mEdgeVertex.Add(new int[] { vertex4, vertex2 });
                }
                // Growing mEdgeCountStatic brings the new diagonal inside the range checks of
                // findEdge, replaceEdgeFace and the other methods.
                mEdgeCountStatic++;
                mEdgeToFace.Add(new List<int>(new int[] { f, newFace }));
                return newFace;
            }
            /// <summary>
            /// Adds the edge's midpoint as a new vertex and splits every face on the edge into two
            /// triangles that meet at it, each keeping the face's winding. One of each face's two
            /// other sides moves to the new triangle in mEdgeToFace. The edge itself and the new
            /// half-edges are not recorded, so resizeMesh builds fresh records afterwards. Example:
            /// an edge from (0,0,0) to (4,0,0) adds a vertex at (2,0,0).
            /// </summary>
            internal bool splitEdge(int edge)
            {
                if (edge < 0 || edge >= mEdgeCountStatic)
                    return false;
                int vertex1 = mEdgeVertex[edge][0];
                int vertex2 = mEdgeVertex[edge][1];
                // vMax equals the vertex count, so SetVertex at that index appends the midpoint
                // after the last vertex.
                int vMax = mMesh.Vertices.Count;
                ////////////////////Add a midpoint to the mesh/////////////////////
                Point3d pt1 = (Point3d)mMesh.Vertices[vertex1];
                Point3d pt2 = (Point3d)mMesh.Vertices[vertex2];
                Point3d ptNew = new Point3d((pt1.X + pt2.X) / 2, (pt1.Y + pt2.Y) / 2, (pt1.Z + pt2.Z) / 2);
                mMesh.Vertices.SetVertex(vMax, ptNew);
                int edge2;
                int faceMax = mMesh.Faces.Count;
                int faceCount = mEdgeToFace[edge].Count;
                for (int i = 0; i < faceCount; i++)
                {
                    int face = mEdgeToFace[edge][i];
                    MeshFace meshFace = mMesh.Faces[face];
                    int verty1, verty2;
                    if (meshFace.IsQuad)
                    {
                        // A quad is cut first. faceMax moves past the triangle that
                        // triangulateQuad appended, and meshFace is read again because f has
                        // changed.
                        faceMax = triangulateQuad(face, vertex1, vertex2) + 1;
                        meshFace = mMesh.Faces[face];
                    }
                    // vertex3 becomes the face's vertex off the edge, found by testing A, then B,
                    // then C. verty1 and verty2 are the face's other two vertices, in face order.
                    int vertex3 = meshFace.A;
                    if (vertex3 == vertex1 || vertex2 == vertex3)
                    {
                        vertex3 = meshFace.B;
                        if (vertex3 == vertex1 || vertex2 == vertex3)
                        {
                            vertex3 = meshFace.C;
                            verty1 = meshFace.A;
                            verty2 = meshFace.B;
                            // Here C is off the edge and A-B is the edge: with midpoint M, face
                            // (A, B, C) becomes (A, M, C) and the new face is (M, B, C), so side
                            // B-C moves to the new triangle.
                            mMesh.Faces.SetFace(faceMax, vMax, verty2, vertex3);
                            edge2 = findEdge(verty2, vertex3);
                            replaceEdgeFace(edge2, face, faceMax++);
                            mMesh.Faces.SetFace(face, verty1, vMax, vertex3);
                        }
                        else
                        {
                            verty1 = meshFace.A;
                            verty2 = meshFace.C;
                            // Here B is off the edge and C-A is the edge: the face becomes (A, B,
                            // M) and the new face is (B, C, M), so side B-C moves to the new
                            // triangle.
                            mMesh.Faces.SetFace(faceMax, vertex3, verty2, vMax);
                            edge2 = findEdge(vertex3, verty2);
                            replaceEdgeFace(edge2, face, faceMax++);
                            mMesh.Faces.SetFace(face, verty1, vertex3, vMax);
                        }
                    }
                    else
                    {
                        verty1 = meshFace.B;
                        verty2 = meshFace.C;
                        // Here A is off the edge and B-C is the edge: the face becomes (A, B, M)
                        // and the new face is (M, C, A), so side C-A moves to the new triangle.
                        mMesh.Faces.SetFace(faceMax, vMax, verty2, vertex3);
                        edge2 = findEdge(vertex3, verty2);
                        replaceEdgeFace(edge2, face, faceMax++);
                        mMesh.Faces.SetFace(face, vertex3, verty1, vMax);
                    }
                }
                return true;
            }
        }
    }
}
