/*
 * Provides static helpers that edit meshes and solve structural line networks in Rhino. The mesh
 * routines weld coincident vertices through an octree, split quads along their shorter diagonal,
 * extract boundary edges and vertices, project or smooth vertices, and refine edge lengths with
 * split, collapse and diagonal-swap passes. Those passes rely on the nested MeshTopology, which
 * keeps its own per-edge face lists and sorted vertex pairs in step with the faces it rewrites.
 * The line routines load curves into a StructureAnalysisModel and let a PanelSurfaceBuilder form a
 * node graph. They then move the graph's free nodes over several iterations and return one
 * LineCurve per element. The Prompt methods read and write the shared DrawOptionsHolder settings
 * before calling their worker.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Commands;
using Rhino.Input.Custom;

using ZenviNia.Geometry;
using ZenviNia.Structure;
using ZenviNia.Structure.Elements;

internal static class MeshUtilities
{
    /// <summary>
    /// Compact drops unreferenced vertices and reindexes the mesh, so vertex indices held from
    /// before this call may no longer match. Vertex normals and then face normals are recomputed.
    /// The result is true whatever the mesh held.
    /// </summary>
    internal static bool CleanAndComputeNormals(Mesh mesh)
    {
        mesh.Compact();
        mesh.Normals.ComputeNormals();
        mesh.FaceNormals.ComputeFaceNormals();
        return true;
    }
    /// <summary>
    /// Topology edges join faces that share coincident vertices, so a shared edge yields one line
    /// rather than one per face side. Lines come back in topology-edge order.
    /// </summary>
    internal static List<LineCurve> GetAllEdgeLines(Mesh mesh)
    {
        List<LineCurve> rLines = new List<LineCurve>();
        for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            rLines.Add(new LineCurve(mesh.TopologyEdges.EdgeLine(i)));
        return rLines;
    }
    /// <summary>
    /// A topology vertex counts as boundary when at least one of its edges has exactly one face.
    /// The break stops a vertex from being added once per boundary edge. Vertices for which
    /// ConnectedTopologyVertices returns null are skipped. Points come back in topology-vertex
    /// order.
    /// </summary>
    internal static List<Point3d> GetBoundaryVertices(Mesh mesh)
    {
        List<Point3d> rPts = new List<Point3d>();
        for (int i = 0; i < mesh.TopologyVertices.Count; i++)
        {
            Point3d pt = mesh.TopologyVertices[i];
            int[] connected = mesh.TopologyVertices.ConnectedTopologyVertices(i);
            bool store = (connected == null);
            if (!store)
            {
                for (int j = 0; j < connected.Length; j++)
                {
                    // GetEdgeIndex finds the edge between vertex i and its j-th neighbour. An edge
                    // with a single face lies on an open border.
                    int[] faces = mesh.TopologyEdges.GetConnectedFaces(mesh.TopologyEdges.GetEdgeIndex(i, connected[j]));
                    if (faces != null && faces.Length == 1)
                    {
                        rPts.Add(pt);
                        break;
                    }
                }
            }
        }

        return rPts;
    }

    internal static List<LineCurve> GetBoundaryEdgeLines(Mesh mesh)
    {
        List<LineCurve> rLines = new List<LineCurve>();
        for (int i = 0; i < mesh.TopologyEdges.Count; i++)
        {
            int[] connected = mesh.TopologyEdges.GetConnectedFaces(i);
            if (connected != null && connected.Length == 1)
            {
                IndexPair vertices = mesh.TopologyEdges.GetTopologyVertices(i);
                rLines.Add(new LineCurve((Point3d)mesh.TopologyVertices[vertices.I], (Point3d)mesh.TopologyVertices[vertices.J]));
            }
        }
        return rLines;
    }

    /// <summary>
    /// Projects each vertex along the world Z axis onto the brep and writes the chosen hit back
    /// into the passed mesh, which is also the return value. Vertices with no hit keep their
    /// position. depth is handed to ProjectPointsToBreps as its last argument. Normals are not
    /// recomputed here.
    /// </summary>
    internal static Mesh ProjectVerticesToBreps(Mesh mesh, Brep brep, double depth)
    {
        Vector3d vec = Vector3d.ZAxis;
        List<Brep> breps = new List<Brep>();
        breps.Add(brep);
        // One vertex at a time: the projection returns only the hits, so a list of all vertices
        // would not line up with the vertex indices when some miss. The nearest hit is taken.
        for (int i = 0; i < mesh.Vertices.Count; i++)
        {
            Point3d p = mesh.Vertices[i];
            Point3d[] intersectionPts = Intersection.ProjectPointsToBreps(breps, new Point3d[] { p }, vec, depth);
            if (intersectionPts == null || intersectionPts.Length == 0)
                continue;
            // Example: a vertex at z 0 with hits at z 5 and z -2 takes the hit at z -2, which is 2
            // away.
            Point3d nearest = intersectionPts[0];
            foreach (Point3d hit in intersectionPts)
            {
                if (hit.DistanceTo(p) < nearest.DistanceTo(p))
                    nearest = hit;
            }
            mesh.Vertices.SetVertex(i, nearest);
        }
        return mesh;
    }

    /// <summary>
    /// Builds a new mesh with the vertex list copied in the same order, so face indices carry
    /// across unchanged. Triangles are copied and quads become two triangles. Only when iTriangle
    /// is true is the result compacted and given normals; otherwise the caller gets the raw faces
    /// without normals.
    /// </summary>
    internal static Mesh TriangulateQuads(Mesh mesh, bool iTriangle)
    {
        int vc = mesh.Vertices.Count;

        int fCount = mesh.Faces.Count;
        Mesh rMesh = new Mesh();
        for (int i = 0; i < vc; i++)
        {
            int rID = rMesh.Vertices.Add(mesh.Vertices[i]);
        }
        for (int i = 0; i < fCount; i++)
        {
            MeshFace face = mesh.Faces.GetFace(i);
            // Invalid faces are dropped, so face indices in the result can differ from those of
            // the input.
            if (!face.IsValid())
                continue;

            int a = face.A;
            int b = face.B;
            int c = face.C;
            if (face.IsTriangle)
                rMesh.Faces.AddFace(a, b, c);
            else
            {
                int d = face.D;

                Point3d pA = (Point3d)mesh.Vertices[a];
                Point3d pB = (Point3d)mesh.Vertices[b];
                Point3d pC = (Point3d)mesh.Vertices[c];
                Point3d pD = (Point3d)mesh.Vertices[d];

                // Compares the squared lengths of A–C and B–D, which ranks them the same way as
                // the true lengths. Example: A(0,0,0), B(2,0,0), C(3,1,0), D(0,1,0) gives 10
                // against 5, so the else branch cuts along B–D into A-B-D and B-C-D. Equal
                // diagonals also take the B–D cut.
                if (Math.Pow(pA.X - pC.X, 2) + Math.Pow(pA.Y - pC.Y, 2) + Math.Pow(pA.Z - pC.Z, 2) < Math.Pow(pB.X - pD.X, 2) + Math.Pow(pB.Y - pD.Y, 2) + Math.Pow(pB.Z - pD.Z, 2))
                {
                    // Both triangles follow the quad's A-B-C-D winding, so the face direction does
                    // not flip.
                    rMesh.Faces.AddFace(a, b, c);
                    rMesh.Faces.AddFace(c, d, a);
                }
                else
                {
                    rMesh.Faces.AddFace(a, b, d);
                    rMesh.Faces.AddFace(b, c, d);
                }

            }
        }
        if (iTriangle)
            CleanAndComputeNormals(rMesh);
        return rMesh;
    }
    /// <summary>
    /// Merges vertices through a NodeOctree built over the mesh's bounding box with weldDistance.
    /// The first vertex seen at a place becomes the welded vertex and keeps its own position; later
    /// vertices the tree finds for it only point to it. Faces are then rebuilt through that index
    /// map, triangles staying triangles and quads staying quads, and the result is compacted with
    /// fresh normals. The input mesh is read only.
    /// </summary>
    internal static Mesh WeldVertices(Mesh inMesh, double weldDistance)
    {
        BoundingBox bb = inMesh.GetBoundingBox(false);
        Mesh rMesh = new Mesh();
        // pointers maps each input vertex index to its index in rMesh. It is filled for every
        // vertex before any face is rebuilt.
        int[] pointers = new int[inMesh.Vertices.Count];

        NodeOctree tree = new NodeOctree(weldDistance, bb);
        int nodeCounter = 0;
        for (int i = 0; i < inMesh.Vertices.Count; i++)
        {
            Point3d p = (Point3d)inMesh.Vertices[i];
            // A null result means no stored point was found for p, so p starts a new welded
            // vertex.
            TreeNode<int, PointLocation> nearNode = tree.FindPoint(p);
            if (nearNode == null)
            {
                // nodeCounter tracks rMesh.Vertices.Count, so the id stored in the tree equals the
                // new vertex index. Example: input vertices 0, 1, 2, where 2 is found at vertex
                // 0's place, give pointers 0, 1, 0 and two output vertices.
                rMesh.Vertices.Add(p);
                tree.AddPoint(nodeCounter, p);
                pointers[i] = nodeCounter++;
            }
            else
                pointers[i] = nearNode.Item;
        }
        // Invalid input faces are skipped, so rMesh can hold fewer faces than inMesh.
        for (int i = 0; i < inMesh.Faces.Count; i++)
        {
            MeshFace face = inMesh.Faces.GetFace(i);
            if (!face.IsValid())
                continue;

            int a = pointers[face.A];
            int b = pointers[face.B];
            int c = pointers[face.C];

            if (face.IsTriangle)
                rMesh.Faces.AddFace(a, b, c);
            else
            {
                int d = pointers[face.D];
                rMesh.Faces.AddFace(a, b, c, d);
            }

        }
        CleanAndComputeNormals(rMesh);
        return rMesh;
    }
    /// <summary>
    /// Shows a command-line prompt for target edge size and iteration count, then runs
    /// RefineMeshEdges. The edge size is stored divided by mScaleToCAD and shown multiplied by it.
    /// Example: a stored 0.5 with scale 1000 is offered as 500, and an entry of 250 is saved back
    /// as 0.25. Returns null when the prompt does not end in success, but choices made while it was
    /// open are already written to DrawOptions by then.
    /// </summary>
    internal static Mesh PromptMeshRefine(Mesh mesh)
    {
        double scale = ZenviNia.SolviFen.SolviFen.mScaleToCAD;

        GetOption go = new GetOption();
        go.SetCommandPrompt("Set Toggles (Enter when done)");
        go.AcceptNothing(true);

        double meshSize = DrawOptionsHolder.Instance.DrawOptions.dMeshEdgeSize * scale;
        OptionDouble optionDouble = new OptionDouble(meshSize);
        int dblOpt = go.AddOptionDouble("TargetEdgeSize", ref optionDouble, "Model length units");

        int loops = DrawOptionsHolder.Instance.DrawOptions.iMeshResizeLoops;
        OptionInteger optionInteger = new OptionInteger(loops);
        int intOpt = go.AddOptionInteger("NumberOfIterations", ref optionInteger, "Number of times to repeat the procedure");

        GetResult result = go.Get();
        // Each picked option calls Get again, and the loop ends on Enter (AcceptNothing) or on
        // cancel. Any option other than the integer one is taken as the edge size.
        while (result == GetResult.Option)
        {
            int index = go.Option().Index;
            if (index == intOpt)
            {
                loops = optionInteger.CurrentValue;
                DrawOptionsHolder.Instance.DrawOptions.iMeshResizeLoops = loops;
            }
            else
            {
                meshSize = optionDouble.CurrentValue;
                DrawOptionsHolder.Instance.DrawOptions.dMeshEdgeSize = meshSize / scale;
            }
            result = go.Get();
        }

        // A cancel ends here with a result other than Success, so nothing is refined.
        if (go.CommandResult() != Result.Success)
            return null;

        DrawOptionsHolder.Instance.DrawOptions.dMeshEdgeSize = meshSize / scale;
        Mesh rMesh = RefineMeshEdges(mesh, meshSize, loops);

        ZenviNia.valleBex.printMessage(loops.ToString() + " different meshes were generated");
        return rMesh;
    }
    /// <summary>
    /// Repeats split, collapse and diagonal swap loops times. The thresholds come from the target
    /// size: with a target of 10, edges longer than 20 are split, edges shorter than 5 are
    /// candidates for collapse, and 0.1 is the straightness tolerance.
    /// </summary>
    internal static Mesh RefineMeshEdges(Mesh oMesh, double tolerance, int loops)
    {
        // moveFirstVertex is static and shared by every MeshTopology. Resetting it makes the
        // midpoint alternation in CollapseEdge start the same way on each call.
        MeshTopology.moveFirstVertex = false;
        // Work is done on a welded copy at 2.1 times the document tolerance, so shared edges
        // appear once in the topology; oMesh itself is not edited. This needs an active Rhino
        // document.
        Mesh wMesh = WeldVertices(oMesh, 2.1 * Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
        // maxLength, half the target, is the collapse threshold. minLength, twice the target, is
        // the split threshold.
        double maxLength = tolerance / 2;
        double minLength = tolerance * 2;
        // tol is the straightness tolerance of step 2, one percent of the target. nullTolerance is
        // the intersection tolerance of step 3.
        double tol = tolerance / 100;
        double nullTolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
        bool doUpper = true;
        int count = 0;
        while (doUpper)
        {
            // loops of zero or less returns the welded mesh unchanged.
            if (count >= loops)
                break;

            // The topology is rebuilt at the start of every pass because CleanAndComputeNormals at
            // the end of a pass compacts the mesh and can renumber vertices and faces.
            MeshTopology MTEL = new MeshTopology(wMesh);
            int length = MTEL.EdgeCount;
            List<Point3d> vertices = new List<Point3d>(wMesh.TopologyVertices.Count); //Create a backup list of the vertices
            for (int i = 0; i < wMesh.TopologyVertices.Count; i++)
                vertices.Add(new Point3d(wMesh.TopologyVertices[i]));//Store a back up of the original vertex positions to recalculate distance from the original line, which otherwise becomes meaningless

            //1) Splits every edge longer than x ! must be done before collapse or other wise lines will be invalid
            for (int i = 0; i < length; i++)
            {
                // The edge's ends from the topology taken before this pass (the mesh's own changes with each split).
                int[] ends = MTEL.edgeVertices[i];
                // length is the edge count from before any split, so the diagonals that
                // SplitQuadFace appends during this loop are not considered. Example with target
                // 10: an edge measuring 25 in the snapshot gets a midpoint, and one measuring 18
                // does not.
                if (vertices[ends[0]].DistanceTo(vertices[ends[1]]) > minLength)
                    MTEL.InsertMidpoint(i);
            }

            // The midpoints just added join the snapshot, so the new edges can be measured too.
            for (int i = vertices.Count; i < wMesh.Vertices.Count; i++)
                vertices.Add(wMesh.Vertices[i]);

            //2) Collapse every line shorter than x into its midpoint
            MTEL = new MeshTopology(wMesh);
            // A fresh topology is taken after the splits because InsertMidpoint rewrites faces
            // without recording the edges it creates in edgeVertices or faceLists.
            length = MTEL.EdgeCount;
            int edgeCounter = 0;
            // Only edges shorter than maxLength are acted on, and only those with a single face.
            // An empty face list marks an edge already cleared by SwapEdgeDiagonal. Edges with two
            // faces are left unchanged here.
            while (edgeCounter < length)
            {
                int node1 = MTEL.edgeVertices[edgeCounter][0];
                int node2 = MTEL.edgeVertices[edgeCounter][1];
                // Distances are read from the snapshot, which holds the vertices from before the
                // splits and the midpoints they added, so every edge after the splits is judged.
                if (vertices[node1].DistanceTo(vertices[node2]) < maxLength)
                {
                    if (MTEL.faceLists[edgeCounter].Count < 1)
                    {
                        edgeCounter++;
                        continue; //Deleted Edge
                    }
                    else if (MTEL.faceLists[edgeCounter].Count == 1)
                    {
                        Point3d p1 = vertices[node1];
                        Point3d p2 = vertices[node2];
                        int face = MTEL.faceLists[edgeCounter][0];
                        // Quads next to the edge are split first, because GetOppositeVertex reads
                        // only corners A, B and C.
                        if (wMesh.Faces[face].IsQuad)
                            MTEL.SplitQuadFace(face, node1, node2);
                        // opposite is the face's third corner. The edge node1–opposite is the
                        // inner side shared with the next face around node1.
                        int opposite = MTEL.GetOppositeVertex(face, node1, node2);
                        int nextEdge = MTEL.FindEdgeIndex(node1, opposite);
                        if (MTEL.GetEdgeFaceCount(nextEdge) == 2)
                        {
                            // The face across that inner edge is whichever of its two faces is not
                            // face.
                            int nextFace = MTEL.faceLists[nextEdge][0];
                            if (nextFace == face) nextFace = MTEL.faceLists[nextEdge][1];
                            if (wMesh.Faces[nextFace].IsQuad)
                                MTEL.SplitQuadFace(nextFace, node1, opposite);
                            int oppositeNew = MTEL.GetOppositeVertex(nextFace, node1, opposite);
                            // The swap runs only when the far corner oppositeNew is itself on the
                            // boundary, the segment node2–oppositeNew is shorter than the target,
                            // and node1 lies within tol of that segment. Example with target 10:
                            // node1 (0,0,0), node2 (3,0,0) and oppositeNew (-4,0.05,0) give a
                            // segment of about 7 and an offset of about 0.02, under 0.1, so node1
                            // is cut out of the border.
                            if (MTEL.boundaryFlags[oppositeNew] == true)
                            {
                                Point3d p3 = vertices[oppositeNew];
                                Line line = new Line(p2, p3);
                                {
                                    if (line.Length < tolerance)
                                    {
                                        if (line.DistanceTo(p1, true) < tol)
                                        {
                                            MTEL.SwapEdgeDiagonal(node1, node2, opposite, oppositeNew, face, nextFace, edgeCounter, nextEdge);
                                            // After a swap the edge at edgeCounter runs from
                                            // oppositeNew to node2, so the second check below
                                            // starts from that new end.
                                            node1 = oppositeNew;
                                            p1 = p3;
                                        }
                                    }
                                }
                            }
                        }
                        // This mirrors the check above from the node2 side. It tests whether node2
                        // lies on the segment from node1, or its replacement, to the next boundary
                        // corner.
                        nextEdge = MTEL.FindEdgeIndex(node2, opposite);
                        if (MTEL.GetEdgeFaceCount(nextEdge) == 2)
                        {
                            int nextFace = MTEL.faceLists[nextEdge][0];
                            if (nextFace == face) nextFace = MTEL.faceLists[nextEdge][1];
                            if (wMesh.Faces[nextFace].IsQuad)
                                MTEL.SplitQuadFace(nextFace, node2, opposite);
                            int oppositeNew = MTEL.GetOppositeVertex(nextFace, node2, opposite);
                            if (MTEL.boundaryFlags[oppositeNew] == true)
                            {
                                Point3d p3 = vertices[oppositeNew];
                                Line line = new Line(p1, p3);
                                if (line.Length < tolerance)
                                {
                                    if (line.DistanceTo(vertices[node2], true) < tol)
                                        MTEL.SwapEdgeDiagonal(node2, node1, opposite, oppositeNew, face, nextFace, edgeCounter, nextEdge);
                                }
                            }
                        }
                    }
                }
                edgeCounter++;
            }

            //3) perform edge swap on all edges - this should remove very small faces
            MTEL.RemoveMarkedFaces();
            // The faces marked in step 2 were just removed, which shifts face indices, so the
            // topology is built again before the diagonal swaps.
            MTEL = new MeshTopology(wMesh);
            length = MTEL.EdgeCount;
            // An inner edge between two triangles is flipped to the other diagonal when three
            // conditions hold. The nearer opposite corner lies within maxLength of the edge line,
            // the other diagonal is shorter, and the two segments cross within one eighth of the
            // edge length from the edge midpoint. Example: an edge of length 8 flips only if the
            // crossing lies closer than 1 to its midpoint.
            for (int i = 0; i < length; i++)
            {
                if (MTEL.faceLists[i].Count != 2)
                    continue;
                int face1 = MTEL.faceLists[i][0];
                int face2 = MTEL.faceLists[i][1];
                MeshFace face = wMesh.Faces[face1];
                MeshFace otherFace = wMesh.Faces[face2];
                if (!face.IsTriangle)
                    continue;
                if (!otherFace.IsTriangle)
                    continue;
                int node1 = MTEL.edgeVertices[i][0];
                int node2 = MTEL.edgeVertices[i][1];
                Point3d p1 = (Point3d)wMesh.Vertices[node1];
                Point3d p2 = (Point3d)wMesh.Vertices[node2];
                Line line = new Line(p1, p2);
                int opposite1 = MTEL.GetOppositeVertex(face1, node1, node2);
                Point3d p3 = (Point3d)wMesh.Vertices[opposite1];
                double d3 = line.DistanceTo(p3, true);
                int opposite2 = MTEL.GetOppositeVertex(face2, node1, node2);
                Point3d p4 = (Point3d)wMesh.Vertices[opposite2];
                double d4 = line.DistanceTo(p4, true);
                if (Math.Min(d3, d4) < maxLength)
                {
                    Line diagonal = new Line(p3, p4);
                    if (diagonal.Length < line.Length)
                    {
                        double a = 0;
                        double b = 0;
                        // Both lines are treated as finite segments with nullTolerance, and
                        // parameter a locates the crossing on the edge.
                        if (Rhino.Geometry.Intersect.Intersection.LineLine(line, diagonal, out a, out b, nullTolerance, true))
                        {
                            Point3d p = line.PointAt(a);
                            if (BasicOpenNurbs.calcMidPoint(p1, p2).DistanceTo(p) < (line.Length / 8))
                            {
                                // The two triangles are rewritten in place as
                                // node1-opposite2-opposite1 and opposite1-opposite2-node2. The two
                                // outer edges that change owner have their faceLists entries
                                // moved, so later edges in this loop read current data.
                                wMesh.Faces.SetFace(face1, node1, opposite2, opposite1);
                                int edge = MTEL.FindEdgeIndex(node2, opposite1);
                                if (MTEL.faceLists[edge][0] == face1)
                                    MTEL.faceLists[edge][0] = face2;
                                else
                                    MTEL.faceLists[edge][1] = face2;

                                wMesh.Faces.SetFace(face2, opposite1, opposite2, node2);
                                edge = MTEL.FindEdgeIndex(node1, opposite2);
                                if (MTEL.faceLists[edge][0] == face2)
                                    MTEL.faceLists[edge][0] = face1;
                                else
                                    MTEL.faceLists[edge][1] = face1;

                                MTEL.edgeVertices[i][0] = opposite1;
                                MTEL.edgeVertices[i][1] = opposite2;
                            }
                        }
                    }
                }
            }
            // Compacting drops the vertices that step 2 left without faces and refreshes normals
            // before the next pass.
            CleanAndComputeNormals(wMesh);
            count++;
        }
        return wMesh;
    }

    /// <summary>
    /// Prompts for smoothing ratio, loop count and equal-length weighting, plus the local toggle
    /// only when brep is null, then runs SmoothMeshVertices. Unlike PromptMeshRefine, the settings
    /// are written to DrawOptions only after the prompt ends in success, so a cancel leaves them
    /// untouched. The ratio is narrowed to float on the way to the worker.
    /// </summary>
    internal static Mesh PromptMeshSmooth(Mesh mesh, Brep brep)
    {
        GetOption go = new GetOption();
        go.SetCommandPrompt(StringTable.nqc(4438));
        go.AcceptNothing(true);

        double ratio = DrawOptionsHolder.Instance.DrawOptions.dMeshSmoothEdgeRatio;
        OptionDouble optionDouble = new OptionDouble(ratio);
        int dblOpt = go.AddOptionDouble(StringTable.nqc(6992), ref optionDouble, StringTable.nqc(7018));

        int loops = DrawOptionsHolder.Instance.DrawOptions.iMeshSmoothLoop;
        OptionInteger optionInteger = new OptionInteger(loops);
        int intOpt = go.AddOptionInteger(StringTable.nqc(7026), ref optionInteger, StringTable.nqc(6936));

        OptionToggle localToggle = new OptionToggle(DrawOptionsHolder.Instance.DrawOptions.bMeshSmoothLocal, StringTable.nqc(6948), StringTable.nqc(6968));
        bool local = DrawOptionsHolder.Instance.DrawOptions.bMeshSmoothLocal;
        // -5 never matches a returned option index. When the toggle is not added, the local branch
        // below cannot fire and local keeps its stored value.
        int localOpt = -5;
        if (brep == null)
            localOpt = go.AddOptionToggle(StringTable.nqc(6967), ref localToggle);

        bool eqLengths = DrawOptionsHolder.Instance.DrawOptions.bMeshSmoothEqLengths;
        OptionToggle eqToggle = new OptionToggle(eqLengths, StringTable.nqc(6863), StringTable.nqc(6876));
        int eqOpt = go.AddOptionToggle(StringTable.nqc(6886), ref eqToggle);

        GetResult result = go.Get();
        while (result == GetResult.Option)
        {
            CommandLineOption option = go.Option();
            if (intOpt == option.Index)
                loops = optionInteger.CurrentValue;
            else if (dblOpt == option.Index)
                ratio = optionDouble.CurrentValue;
            else if (localOpt == option.Index)
                local = localToggle.CurrentValue;
            else if (eqOpt == option.Index)
                eqLengths = eqToggle.CurrentValue;
            result = go.Get();
        }

        if (go.CommandResult() != Result.Success)
            return null;

        DrawOptionsHolder.Instance.DrawOptions.iMeshSmoothLoop = loops;
        DrawOptionsHolder.Instance.DrawOptions.dMeshSmoothEdgeRatio = ratio;
        DrawOptionsHolder.Instance.DrawOptions.bMeshSmoothLocal = local;
        DrawOptionsHolder.Instance.DrawOptions.bMeshSmoothEqLengths = eqLengths;
        return SmoothMeshVertices(mesh, (float)ratio, local, loops, eqLengths, brep);
    }

    /// <summary>
    /// Relaxes the node graph that PanelSurfaceBuilder derives from the curves and returns the
    /// element lines at their new positions. Each loop moves every free node by fraction times the
    /// sum of vectors to its neighbours, scaled by a factor that shrinks by 0.96 per loop. Nodes
    /// are updated in place, so a node moved earlier in a loop is seen at its new position by later
    /// ones. curveList is a new list holding the same curve references.
    /// </summary>
    internal static List<LineCurve> RelaxStructuralLines(List<Curve> curves, double fraction, bool local, int loopCount, bool useEqLengths, Brep brep, int builderMode, double exponent, double tolerance)
    {
        StructureAnalysisModel model = new StructureAnalysisModel();
        List<Curve> curveList = new List<Curve>(curves.Count);
        for (int i = 0; i < curves.Count; i++)
            curveList.Add(curves[i]);
        model.ImportCurves(curveList, true, -1);
        PanelSurfaceBuilder builder = new PanelSurfaceBuilder(model, false, true, true, builderMode);
        builder.ExtractPlanarBreps(tolerance);
        // GraphNodes is scanned from index 0 through Last, and null slots are skipped.
        int nodeCount = builder.GraphNodes.Last + 1;
        // An exponent of 0 falls back to a power of 1.
        double power = 1;
        if (exponent != 0)
            power = exponent;
        double decay = 0.96;
        // Example: after 10 loops the step factor is 0.96^10, about 0.66 of the first loop's.
        double factor = 1;
        for (int j = 0; j < loopCount; j++)
        {
            for (int i = 0; i < nodeCount; i++)
            {
                SurfaceNode2 node = builder.GraphNodes[i];
                if (node == null)
                    continue;
                if (node.IsVisited)
                    continue;
                // Nodes with IsVisited set and nodes with exactly one neighbour are left in place.
                if (node.Neighbors.Count == 1)
                    continue;
                Point3d pt = node.Coordinates;
                Vector3d vecSum = default(Vector3d);
                List<double> lengths = new List<double>();
                List<Vector3d> vectors = new List<Vector3d>();
                double maxLength = 0;
                List<Point3d> points = new List<Point3d>();
                for (int k = 0; k < node.Neighbors.Count; k++)
                {
                    Point3d pointb = node.Neighbors[k].Node.Coordinates;
                    points.Add(pointb);
                    Vector3d vecDist = pointb - pt;
                    if (useEqLengths)
                    {
                        vectors.Add(vecDist);
                        double value = vecDist.Length;
                        lengths.Add(value);
                        if (value > maxLength)
                            maxLength = value;
                    }
                    else
                        vecSum += vecDist;
                }
                // With equal-length weighting, each neighbour vector is scaled by (length /
                // longest)^power, so longer links pull harder. Example: links of 2 and 4 with
                // power 2 get weights 0.25 and 1, contributing vectors of length 0.5 and 4.
                if (useEqLengths)
                {
                    int count = vectors.Count;
                    for (int k = 0; k < count; k++)
                        vecSum += vectors[k] * Math.Pow(lengths[k] / maxLength, power);
                }
                Point3d movedPt = new Point3d(pt.X + vecSum.X * fraction * factor, pt.Y + vecSum.Y * fraction * factor, pt.Z + vecSum.Z * fraction * factor);
                // local keeps the move within the plane through the node whose normal comes from a
                // plane fitted to its neighbours. When a brep is given, the result is then pulled
                // to the nearest point on it.
                if (local)
                {
                    Plane plane;
                    Plane.FitPlaneToPoints(points, out plane);
                    plane = new Plane(pt, plane.ZAxis);
                    movedPt = plane.ClosestPoint(movedPt);
                }
                if (brep != null)
                    movedPt = brep.ClosestPoint(movedPt);
                node.Coordinates = movedPt;
            }
            factor *= decay;
        }
        List<LineCurve> rLines = new List<LineCurve>();
        // Emits one line per non-null element, between the current coordinates of its two node
        // ids. Elements are unchanged here; only node positions moved.
        int elementCount = builder.AnalysisModel.Database.chb.Last + 1;
        for (int i = 0; i < elementCount; i++)
        {
            StructElem element = builder.AnalysisModel.Database.chb[i];
            if (element == null)
                continue;
            rLines.Add(new LineCurve(builder.GraphNodes[element.nodeIds[0]].Coordinates, builder.GraphNodes[element.nodeIds[1]].Coordinates));
        }
        return rLines;
    }

    /// <summary>
    /// Runs a spring-like solve on the builder's node graph. Each iteration clears every Direction,
    /// lets each active node add a pull or push to each free neighbour's Direction from its
    /// distance against the target, then moves every node by minus its Direction, optionally onto
    /// brep. A free node farther than the target from a fixed neighbour gets a new node inserted on
    /// that link, so the graph grows during the loop. displacements is replaced only on the last
    /// iteration, and openPoints, which must already be a list, is appended to.
    /// </summary>
    internal static List<LineCurve> SolveStructuralLines(List<Curve> curves, int iterations, Brep brep, int builderMode, double strength, bool includeFixed, bool allowCompression, bool reserved, double targetLength, ref List<Line> displacements, double tolerance, ref List<Point3d> openPoints)
    {
        StructureAnalysisModel model = new StructureAnalysisModel();
        List<Curve> curveList = new List<Curve>(curves.Count);
        for (int i = 0; i < curves.Count; i++)
            curveList.Add(curves[i]);
        model.ImportCurves(curveList, true, tolerance);
        PanelSurfaceBuilder builder = new PanelSurfaceBuilder(model, false, true, true, builderMode);
        builder.ExtractPlanarBreps(tolerance);
        builder.ComputeNodeWeights();
        int nodeCount = builder.GraphNodes.Last + 1;
        double decay = 0.99;
        double factor = 1;
        double length = targetLength;
        // During the first third of the iterations each force is scaled by node.ArcStart /
        // neighbour.ArcEnd; later iterations use plain forces. Example: with 30 iterations,
        // iterations 0 to 9 use the weighting.
        int phase = iterations / 3;
        for (int iteration = 0; iteration < iterations; iteration++)
        {
            int elementCount = builder.AnalysisModel.Database.chb.Last + 1;
            // A targetLength below tolerance means the mean element length is used instead,
            // recomputed every iteration.
            if (targetLength < tolerance)
            {
                double total = 0;
                int counted = 0;
                for (int i = 1; i < elementCount; i++)
                {
                    StructElem element = builder.AnalysisModel.Database.chb[i];
                    if (element == null)
                        continue;
                    SurfaceNode2 node1 = builder.GraphNodes[element.nodeIds[0]];
                    SurfaceNode2 node2 = builder.GraphNodes[element.nodeIds[1]];
                    // && binds tighter than ||, so this reads as includeFixed, or both ends free.
                    if (includeFixed || !node1.IsVisited && !node2.IsVisited)
                    {
                        total += node1.Coordinates.DistanceTo(node2.Coordinates);
                        counted++;
                    }
                }
                length = total / counted;
            }
            // All Directions are cleared before any force is summed, because each neighbour
            // collects contributions from several nodes.
            for (int i = 0; i < nodeCount; i++)
            {
                SurfaceNode2 node = builder.GraphNodes[i];
                if (node != null)
                    node.Direction = default(Vector3d);
            }
            for (int i = 0; i < nodeCount; i++)
            {
                SurfaceNode2 node = builder.GraphNodes[i];
                if (node == null)
                    continue;
                // With includeFixed, fixed nodes still push their free neighbours. They never
                // insert nodes, because the insertion test below requires a free node.
                if (node.IsVisited && !includeFixed)
                    continue;
                Point3d pt = node.Coordinates;
                for (int k = 0; k < node.Neighbors.Count; k++)
                {
                    SurfaceNode2 neighbour = node.Neighbors[k].Node;
                    if (neighbour.IsVisited)
                    {
                        // The inserted node sits one target length from node along the link to the
                        // fixed neighbour. Example: a target of 2 and a link of 5 place it 2 from
                        // node, leaving 3 to the boundary.
                        if (!node.IsVisited && pt.DistanceTo(neighbour.Coordinates) > length)
                        {
                            Vector3d direction = neighbour.Coordinates - pt;
                            direction.Unitize();
                            Point3d newPt = pt + direction * length;
                            int newId = builder.GraphNodes.Last + 1;
                            SurfaceNode2 newNode = new SurfaceNode2(newId, newPt);
                            newNode.ArcStart = node.ArcStart;
                            newNode.ArcEnd = node.ArcEnd;
                            builder.GraphNodes.Add(newNode);
                            // The original element of link k is retargeted to end at the new node,
                            // and element elementId joins the new node to the fixed neighbour, so
                            // the long link becomes two.
                            StructElem element = builder.AnalysisModel.Database.chb[node.Neighbors[k].Index];
                            if (element.nodeIds[0] == neighbour.objectId)
                                element.nodeIds[0] = newId;
                            else
                                element.nodeIds[1] = newId;
                            int elementId = builder.AnalysisModel.Database.chb.Last + 1;
                            element = new StructElem(elementId, 1, newId, neighbour.objectId);
                            builder.AnalysisModel.Database.chu(element);
                            newNode.Neighbors.Add(new PositionedNode(neighbour, 0, elementId));

                            // Elements elementId+1 and elementId+2 tie the new node to node's next
                            // and previous neighbours around the fixed one. Each entry is inserted
                            // into that neighbour's list beside its entry for node, after it on
                            // the next side and before it on the previous side, which keeps the
                            // neighbour order.
                            int position = node.FindNextNeighbor(neighbour.objectId);
                            SurfaceNode2 adjacent = node.Neighbors[position].Node;
                            for (int n = 0; n < adjacent.Neighbors.Count; n++)
                            {
                                if (adjacent.Neighbors[n].Node.objectId == node.objectId)
                                {
                                    adjacent.Neighbors.Insert(n + 1, new PositionedNode(newNode, 0, elementId + 1));
                                    break;
                                }
                            }
                            element = new StructElem(elementId + 1, 1, newId, adjacent.objectId);
                            builder.AnalysisModel.Database.chu(element);
                            newNode.Neighbors.Add(new PositionedNode(adjacent, 0, elementId + 1));
                            newNode.Neighbors.Add(new PositionedNode(node, 0, node.Neighbors[k].Index));

                            position = node.FindPreviousNeighbor(neighbour.objectId);
                            adjacent = node.Neighbors[position].Node;
                            for (int n = 0; n < adjacent.Neighbors.Count; n++)
                            {
                                if (adjacent.Neighbors[n].Node.objectId == node.objectId)
                                {
                                    adjacent.Neighbors.Insert(n, new PositionedNode(newNode, 0, elementId + 2));
                                    break;
                                }
                            }
                            newNode.Neighbors.Add(new PositionedNode(adjacent, 0, elementId + 2));
                            element = new StructElem(elementId + 2, 1, newId, adjacent.objectId);
                            builder.AnalysisModel.Database.chu(element);
                            // Finally, the fixed neighbour's link to node and node's link k are
                            // both redirected to the new node.
                            for (int n = 0; n < neighbour.Neighbors.Count; n++)
                            {
                                if (neighbour.Neighbors[n].Node.objectId == node.objectId)
                                {
                                    neighbour.Neighbors[n] = new PositionedNode(newNode, 0, elementId);
                                    break;
                                }
                            }
                            node.Neighbors[k] = new PositionedNode(newNode, 0, node.Neighbors[k].Index);
                        }
                    }
                    else
                    {
                        // Forces are stored on the neighbour and subtracted when applied, so
                        // adding offset (from node to neighbour) draws the neighbour toward node.
                        // A link longer than the target squares its ratio, with a floor of 1.4.
                        // Example: target 1, distance 1.5, strength 0.1 and factor 1 give
                        // 1.5·2.25·0.1 = 0.3375 of pull. With allowCompression a shorter link
                        // pushes by the inverse ratio, also floored at 1.4. Example: distance 0.5
                        // gives 0.5/2·0.1 = 0.025 of push.
                        Vector3d offset = neighbour.Coordinates - pt;
                        double ratio = offset.Length / length;
                        if (iteration < phase)
                        {
                            if (ratio > 1)
                            {
                                ratio *= ratio;
                                ratio = Math.Max(ratio, 1.4);
                                neighbour.Direction = neighbour.Direction + offset * ratio * strength * factor * node.ArcStart / neighbour.ArcEnd;
                            }
                            else if (allowCompression)
                            {
                                ratio = Math.Max(1 / ratio, 1.4);
                                neighbour.Direction = neighbour.Direction - offset / ratio * strength * factor * node.ArcStart / neighbour.ArcEnd;
                            }
                        }
                        else
                        {
                            if (ratio > 1)
                            {
                                ratio *= ratio;
                                ratio = Math.Max(ratio, 1.4);
                                neighbour.Direction = neighbour.Direction + offset * ratio * strength * factor;
                            }
                            else if (allowCompression)
                            {
                                ratio = Math.Max(1 / ratio, 1.4);
                                neighbour.Direction = neighbour.Direction - offset / ratio * strength * factor;
                            }
                        }
                    }
                }
            }
            // factor shrinks by 0.99 per iteration, reaching about 0.37 after 100.
            factor *= decay;
            // On the last iteration displacements is rebuilt with one line per node, from its
            // final position to one more step along minus Direction. With zero iterations it is
            // left as passed in.
            if (iteration + 1 < iterations)
            {
                for (int i = 0; i < nodeCount; i++)
                {
                    SurfaceNode2 node = builder.GraphNodes[i];
                    if (node == null)
                        continue;
                    node.Coordinates = node.Coordinates - node.Direction;
                    if (brep != null)
                        node.Coordinates = brep.ClosestPoint(node.Coordinates);
                }
            }
            else
            {
                displacements = new List<Line>(nodeCount);
                for (int i = 0; i < nodeCount; i++)
                {
                    SurfaceNode2 node = builder.GraphNodes[i];
                    if (node == null)
                        continue;
                    node.Coordinates = node.Coordinates - node.Direction;
                    if (brep != null)
                        node.Coordinates = brep.ClosestPoint(node.Coordinates);
                    displacements.Add(new Line(node.Coordinates, node.Coordinates - node.Direction));
                }
            }
            // nodeCount is refreshed so that nodes inserted in this iteration are cleared and
            // moved from the next one on.
            nodeCount = builder.GraphNodes.Last + 1;
        }
        List<LineCurve> rLines = new List<LineCurve>();
        int finalCount = builder.AnalysisModel.Database.chb.Last + 1;
        for (int i = 0; i < finalCount; i++)
        {
            StructElem element = builder.AnalysisModel.Database.chb[i];
            if (element == null)
                continue;
            rLines.Add(new LineCurve(builder.GraphNodes[element.nodeIds[0]].Coordinates, builder.GraphNodes[element.nodeIds[1]].Coordinates));
        }
        // openPoints is appended to, not cleared first.
        for (int i = 0; i < builder.OpenNodes.Count; i++)
            openPoints.Add(builder.OpenNodes[i].Coordinates);
        return rLines;
    }

    /// <summary>
    /// Runs the same solve as SolveStructuralLines, with tolerance raised to at least 1e-05 and the
    /// curves passed straight in. The difference is that links overrunning to a fixed node are
    /// split according to how many fixed neighbours the free node has, adding fixed nodes along the
    /// boundary chain where needed. Branches[0] and Branches[1] of a fixed node serve as its two
    /// links along that chain, and the neighbour entries added along the chain carry 0 as their
    /// element index.
    /// </summary>
    internal static List<LineCurve> SolveStructuralLinesClamped(List<Curve> curves, int iterations, Brep brep, int builderMode, double strength, bool includeFixed, bool allowCompression, bool reserved, double targetLength, ref List<Line> displacements, double tolerance, ref List<Point3d> openPoints)
    {
        double tol = Math.Max(1e-05, tolerance);
        StructureAnalysisModel model = new StructureAnalysisModel();
        model.ImportCurves(curves, true, tol);
        PanelSurfaceBuilder builder = new PanelSurfaceBuilder(model, false, true, true, builderMode);
        builder.ExtractPlanarBreps(tol);
        builder.ComputeNodeWeights();
        int nodeCount = builder.GraphNodes.Last + 1;
        double decay = 0.99;
        double factor = 1;
        double length = targetLength;
        int phase = iterations / 3;
        for (int iteration = 0; iteration < iterations; iteration++)
        {
            int elementCount = builder.AnalysisModel.Database.chb.Last + 1;
            if (targetLength < tol)
            {
                double total = 0;
                int counted = 0;
                for (int i = 1; i < elementCount; i++)
                {
                    StructElem element = builder.AnalysisModel.Database.chb[i];
                    if (element == null)
                        continue;
                    SurfaceNode2 node1 = builder.GraphNodes[element.nodeIds[0]];
                    SurfaceNode2 node2 = builder.GraphNodes[element.nodeIds[1]];
                    if (includeFixed || !node1.IsVisited && !node2.IsVisited)
                    {
                        total += node1.Coordinates.DistanceTo(node2.Coordinates);
                        counted++;
                    }
                }
                length = total / counted;
            }
            for (int i = 0; i < nodeCount; i++)
            {
                SurfaceNode2 node = builder.GraphNodes[i];
                if (node != null)
                    node.Direction = default(Vector3d);
            }
            for (int i = 0; i < nodeCount; i++)
            {
                SurfaceNode2 node = builder.GraphNodes[i];
                if (node == null)
                    continue;
                if (node.IsVisited && !includeFixed)
                    continue;
                Point3d pt = node.Coordinates;
                for (int k = 0; k < node.Neighbors.Count; k++)
                {
                    SurfaceNode2 neighbour = node.Neighbors[k].Node;
                    if (neighbour.IsVisited)
                    {
                        if (!node.IsVisited && pt.DistanceTo(neighbour.Coordinates) > length)
                        {
                            // The number of fixed neighbours tells the case apart. With one, the
                            // new node is hooked to both boundary neighbours of the fixed node.
                            // With two, the free node sits in a corner and, when the corner cell
                            // is closed by a neighbour also joined to the boundary, a node is added
                            // between it and the boundary, with two new fixed nodes at boundary
                            // midpoints.
                            int fixedCount = 0;
                            for (int n = 0; n < node.Neighbors.Count; n++)
                            {
                                if (node.Neighbors[n].Node.IsVisited)
                                    fixedCount++;
                            }
                            // One fixed neighbour: as in SolveStructuralLines, a node is placed
                            // one target length toward it and linked to it by element elementId.
                            // Here, though, the new node takes over the inner links of the fixed
                            // node's two chain neighbours instead of joining node's own
                            // neighbours.
                            if (fixedCount == 1)
                            {
                                Vector3d direction = neighbour.Coordinates - pt;
                                direction.Unitize();
                                Point3d newPt = pt + direction * length;
                                int newId = builder.GraphNodes.Last + 1;
                                SurfaceNode2 newNode = new SurfaceNode2(newId, newPt);
                                newNode.ArcStart = node.ArcStart;
                                newNode.ArcEnd = node.ArcEnd;
                                builder.GraphNodes.Add(newNode);
                                StructElem element = builder.AnalysisModel.Database.chb[node.Neighbors[k].Index];
                                if (element.nodeIds[0] == neighbour.objectId)
                                    element.nodeIds[0] = newId;
                                else
                                    element.nodeIds[1] = newId;
                                int elementId = builder.AnalysisModel.Database.chb.Last + 1;
                                element = new StructElem(elementId, 1, newId, neighbour.objectId);
                                builder.AnalysisModel.Database.chu(element);
                                newNode.Neighbors.Add(new PositionedNode(neighbour, 0, elementId));

                                // On the Branches[0] side, the element leaving that chain node
                                // just before the fixed neighbour is re-anchored on the new node.
                                // The inner node at its far end is relinked to the new node, and
                                // element elementId+1 joins the chain node to the new node in that
                                // slot.
                                SurfaceNode2 branchNode = builder.GraphNodes[neighbour.Branches[0].objectId];
                                int position = branchNode.FindPreviousNeighbor(neighbour.objectId);
                                element = new StructElem(elementId + 1, 1, neighbour.Branches[0].objectId, newId);
                                builder.AnalysisModel.Database.chu(element);
                                newNode.Neighbors.Add(new PositionedNode(neighbour.Branches[0], 0, elementId + 1));
                                element = builder.AnalysisModel.Database.chb[branchNode.Neighbors[position].Index];
                                if (element.nodeIds[0] == neighbour.Branches[0].objectId)
                                    element.nodeIds[0] = newId;
                                else
                                    element.nodeIds[1] = newId;
                                SurfaceNode2 other = branchNode.Neighbors[position].Node;
                                for (int n = 0; n < other.Neighbors.Count; n++)
                                {
                                    if (other.Neighbors[n].Node.objectId == neighbour.Branches[0].objectId)
                                    {
                                        other.Neighbors[n].Node = newNode;
                                        break;
                                    }
                                }
                                branchNode.Neighbors[position] = new PositionedNode(newNode, 0, elementId + 1);
                                newNode.Neighbors.Add(new PositionedNode(other, 0, element.objectId));
                                newNode.Neighbors.Add(new PositionedNode(node, 0, node.Neighbors[k].Index));

                                // The Branches[1] side mirrors this through the next neighbour.
                                // The inner node's link to Branches[1] passes to the new node, and
                                // element elementId+2 ties the new node back to Branches[1].
                                branchNode = builder.GraphNodes[neighbour.Branches[1].objectId];
                                position = branchNode.FindNextNeighbor(neighbour.objectId);
                                element = builder.AnalysisModel.Database.chb[branchNode.Neighbors[position].Index];
                                if (element.nodeIds[0] == neighbour.Branches[1].objectId)
                                    element.nodeIds[0] = newId;
                                else
                                    element.nodeIds[1] = newId;
                                branchNode = branchNode.Neighbors[position].Node;
                                for (int n = 0; n < branchNode.Neighbors.Count; n++)
                                {
                                    if (branchNode.Neighbors[n].Node.objectId == neighbour.Branches[1].objectId)
                                    {
                                        branchNode.Neighbors[n].Node = newNode;
                                        break;
                                    }
                                }
                                newNode.Neighbors.Add(new PositionedNode(branchNode, 0, element.objectId));
                                other = neighbour.Branches[1];
                                for (int n = 0; n < other.Neighbors.Count; n++)
                                {
                                    if (other.Neighbors[n].Node.objectId == branchNode.objectId)
                                    {
                                        other.Neighbors[n] = new PositionedNode(newNode, 0, elementId + 2);
                                        break;
                                    }
                                }
                                element = new StructElem(elementId + 2, 1, newId, other.objectId);
                                newNode.Neighbors.Add(new PositionedNode(neighbour.Branches[1], 0, elementId + 2));
                                builder.AnalysisModel.Database.chu(element);
                                for (int n = 0; n < neighbour.Neighbors.Count; n++)
                                {
                                    if (neighbour.Neighbors[n].Node.objectId == node.objectId)
                                    {
                                        neighbour.Neighbors[n] = new PositionedNode(newNode, 0, elementId);
                                        break;
                                    }
                                }
                                node.Neighbors[k] = new PositionedNode(newNode, 0, node.Neighbors[k].Index);
                            }
                            else if (fixedCount == 2)
                            {
                                // Two fixed neighbours: the free node sits in a corner. The branch
                                // taken depends on which side of the fixed neighbour the other
                                // fixed node lies. A node is inserted only when the node on the
                                // far side also has two fixed neighbours and is joined to the
                                // matching chain neighbour; otherwise this link is left as it is.
                                int position = node.FindNextNeighbor(neighbour.objectId);
                                SurfaceNode2 adjacent = node.Neighbors[position].Node;
                                if (adjacent.IsVisited)
                                {
                                    position = node.FindPreviousNeighbor(neighbour.objectId);
                                    SurfaceNode2 opposite = node.Neighbors[position].Node;
                                    fixedCount = 0;
                                    for (int n = 0; n < opposite.Neighbors.Count; n++)
                                    {
                                        if (opposite.Neighbors[n].Node.IsVisited)
                                            fixedCount++;
                                    }
                                    if (fixedCount == 2 && opposite.Neighbors.Exists(p => p.Node == neighbour.Branches[1]))
                                    {
                                        // The new node sits halfway between the fixed neighbour
                                        // and the mean of two midpoints, node–neighbour and
                                        // opposite–Branches[1]. Example: neighbour (0,0), node
                                        // (2,2), opposite (2,4) and Branches[1] (0,4) give
                                        // midpoints (1,1) and (1,4), their mean (1,2.5), and a new
                                        // node at (0.5,1.25).
                                        Point3d mid1 = (node.Coordinates + neighbour.Coordinates) / 2;
                                        Point3d mid2 = (opposite.Coordinates + neighbour.Branches[1].Coordinates) / 2;
                                        Point3d newPt = (neighbour.Coordinates + (mid1 + mid2) / 2) / 2;
                                        int newId = builder.GraphNodes.Last + 1;
                                        SurfaceNode2 newNode = new SurfaceNode2(newId, newPt);
                                        newNode.ArcStart = node.ArcStart;
                                        newNode.ArcEnd = node.ArcEnd;
                                        builder.GraphNodes.Add(newNode);
                                        StructElem element = builder.AnalysisModel.Database.chb[node.Neighbors[k].Index];
                                        if (element.nodeIds[0] == neighbour.objectId)
                                            element.nodeIds[0] = newId;
                                        else
                                            element.nodeIds[1] = newId;
                                        int elementId = builder.AnalysisModel.Database.chb.Last + 1;
                                        element = new StructElem(elementId, 1, newId, neighbour.objectId);
                                        builder.AnalysisModel.Database.chu(element);
                                        newNode.Neighbors.Add(new PositionedNode(neighbour, 0, elementId));

                                        // edgeNode is a new fixed node at the midpoint of the
                                        // neighbour and Branches[0], spliced into the chain
                                        // between them. The neighbour's list is rebuilt as
                                        // edgeNode, new node, Branches[1], and element elementId+1
                                        // joins the new node to edgeNode.
                                        SurfaceNode2 edgeNode = new SurfaceNode2(newId + 1, (neighbour.Coordinates + neighbour.Branches[0].Coordinates) / 2);
                                        edgeNode.IsVisited = true;
                                        builder.GraphNodes.Add(edgeNode);
                                        neighbour.Neighbors.Clear();
                                        neighbour.Neighbors.Add(new PositionedNode(edgeNode, 0, 0));
                                        neighbour.Neighbors.Add(new PositionedNode(newNode, 0, elementId));
                                        neighbour.Neighbors.Add(new PositionedNode(neighbour.Branches[1], 0, 0));
                                        newNode.Neighbors.Add(new PositionedNode(edgeNode, 0, elementId + 1));
                                        element = new StructElem(elementId + 1, 1, newId, newId + 1);
                                        builder.AnalysisModel.Database.chu(element);
                                        edgeNode.Branches[0] = neighbour.Branches[0];
                                        edgeNode.Branches[0].Branches[1] = edgeNode;
                                        SurfaceNode2 branch = edgeNode.Branches[0];
                                        for (int n = 0; n < branch.Neighbors.Count; n++)
                                        {
                                            if (branch.Neighbors[n].Node.objectId == neighbour.objectId)
                                            {
                                                branch.Neighbors[n].Node = edgeNode;
                                                break;
                                            }
                                        }
                                        neighbour.Branches[0] = edgeNode;
                                        edgeNode.Branches[1] = neighbour;
                                        edgeNode.Neighbors.Add(new PositionedNode(edgeNode.Branches[0], 0, 0));
                                        edgeNode.Neighbors.Add(new PositionedNode(newNode, 0, elementId + 1));
                                        edgeNode.Neighbors.Add(new PositionedNode(neighbour, 0, 0));
                                        newNode.Neighbors.Add(new PositionedNode(node, 0, node.Neighbors[k].Index));

                                        // The element from opposite to Branches[1] is re-anchored
                                        // on the new node, which takes Branches[1]'s place in
                                        // opposite's list.
                                        int index = 0;
                                        for (; index < opposite.Neighbors.Count; index++)
                                        {
                                            if (opposite.Neighbors[index].Node.objectId == neighbour.Branches[1].objectId)
                                                break;
                                        }
                                        element = builder.AnalysisModel.Database.chb[opposite.Neighbors[index].Index];
                                        if (element.nodeIds[0] == neighbour.Branches[1].objectId)
                                            element.nodeIds[0] = newNode.objectId;
                                        else
                                            element.nodeIds[1] = newNode.objectId;
                                        newNode.Neighbors.Add(new PositionedNode(opposite, 0, opposite.Neighbors[index].Index));
                                        opposite.Neighbors[index].Node = newNode;

                                        // edgeNode2 is a second fixed node at the midpoint of
                                        // Branches[1] and the chain node after it, spliced between
                                        // them and joined to the new node by element elementId+2.
                                        // Branches[1]'s list is rebuilt as neighbour, new node,
                                        // edgeNode2, and element elementId+3 ties it to the new
                                        // node. The new node ends with six links.
                                        SurfaceNode2 edgeNode2 = new SurfaceNode2(newId + 2, (neighbour.Branches[1].Coordinates + neighbour.Branches[1].Branches[1].Coordinates) / 2);
                                        edgeNode2.IsVisited = true;
                                        builder.GraphNodes.Add(edgeNode2);
                                        newNode.Neighbors.Add(new PositionedNode(edgeNode2, 0, elementId + 2));
                                        element = new StructElem(elementId + 2, 1, newId, newId + 2);
                                        builder.AnalysisModel.Database.chu(element);
                                        branch = neighbour.Branches[1].Branches[1];
                                        for (int n = 0; n < branch.Neighbors.Count; n++)
                                        {
                                            if (branch.Neighbors[n].Node.objectId == neighbour.Branches[1].objectId)
                                            {
                                                branch.Neighbors[n].Node = edgeNode2;
                                                break;
                                            }
                                        }
                                        branch.Branches[0] = edgeNode2;
                                        edgeNode2.Branches[1] = branch;
                                        edgeNode2.Branches[0] = neighbour.Branches[1];
                                        edgeNode2.Neighbors.Add(new PositionedNode(neighbour.Branches[1], 0, 0));
                                        edgeNode2.Neighbors.Add(new PositionedNode(newNode, 0, elementId + 2));
                                        edgeNode2.Neighbors.Add(new PositionedNode(branch, 0, 0));
                                        branch = neighbour.Branches[1];
                                        branch.Branches[1] = edgeNode2;
                                        branch.Neighbors.Clear();
                                        branch.Neighbors.Add(new PositionedNode(neighbour, 0, 0));
                                        branch.Neighbors.Add(new PositionedNode(newNode, 0, elementId + 3));
                                        branch.Neighbors.Add(new PositionedNode(edgeNode2, 0, 0));
                                        element = new StructElem(elementId + 3, 1, newId, branch.objectId);
                                        builder.AnalysisModel.Database.chu(element);
                                        newNode.Neighbors.Add(new PositionedNode(branch, 0, elementId + 3));
                                        node.Neighbors[k] = new PositionedNode(newNode, 0, node.Neighbors[k].Index);
                                    }
                                }
                                else
                                {
                                    // Mirror case: the previous neighbour is fixed, so the checks
                                    // and splices run on the Branches[0] side. edgeNode goes
                                    // between the fixed neighbour and Branches[1], and edgeNode2
                                    // goes beyond Branches[0].
                                    position = node.FindPreviousNeighbor(neighbour.objectId);
                                    adjacent = node.Neighbors[position].Node;
                                    if (adjacent.IsVisited)
                                    {
                                        position = node.FindNextNeighbor(neighbour.objectId);
                                        SurfaceNode2 opposite = node.Neighbors[position].Node;
                                        fixedCount = 0;
                                        for (int n = 0; n < opposite.Neighbors.Count; n++)
                                        {
                                            if (opposite.Neighbors[n].Node.IsVisited)
                                                fixedCount++;
                                        }
                                        if (fixedCount == 2 && opposite.Neighbors.Exists(p => p.Node == neighbour.Branches[0]))
                                        {
                                            Point3d mid1 = (node.Coordinates + neighbour.Coordinates) / 2;
                                            Point3d mid2 = (opposite.Coordinates + neighbour.Branches[0].Coordinates) / 2;
                                            Point3d newPt = (neighbour.Coordinates + (mid1 + mid2) / 2) / 2;
                                            int newId = builder.GraphNodes.Last + 1;
                                            SurfaceNode2 newNode = new SurfaceNode2(newId, newPt);
                                            newNode.ArcStart = node.ArcStart;
                                            newNode.ArcEnd = node.ArcEnd;
                                            builder.GraphNodes.Add(newNode);
                                            StructElem element = builder.AnalysisModel.Database.chb[node.Neighbors[k].Index];
                                            if (element.nodeIds[0] == neighbour.objectId)
                                                element.nodeIds[0] = newId;
                                            else
                                                element.nodeIds[1] = newId;
                                            int elementId = builder.AnalysisModel.Database.chb.Last + 1;
                                            element = new StructElem(elementId, 1, newId, neighbour.objectId);
                                            builder.AnalysisModel.Database.chu(element);

                                            SurfaceNode2 edgeNode = new SurfaceNode2(newId + 1, (neighbour.Coordinates + neighbour.Branches[1].Coordinates) / 2);
                                            edgeNode.IsVisited = true;
                                            builder.GraphNodes.Add(edgeNode);
                                            StructElem edgeElement = new StructElem(elementId + 1, 1, newNode.objectId, edgeNode.objectId);
                                            builder.AnalysisModel.Database.chu(edgeElement);
                                            newNode.Neighbors.Add(new PositionedNode(edgeNode, 0, elementId + 1));
                                            newNode.Neighbors.Add(new PositionedNode(neighbour, 0, elementId));
                                            neighbour.Neighbors.Clear();
                                            neighbour.Neighbors.Add(new PositionedNode(neighbour.Branches[0], 0, 0));
                                            neighbour.Neighbors.Add(new PositionedNode(newNode, 0, elementId));
                                            neighbour.Neighbors.Add(new PositionedNode(edgeNode, 0, 0));
                                            neighbour.Branches[1].Branches[0] = edgeNode;
                                            edgeNode.Branches[1] = neighbour.Branches[1];
                                            edgeNode.Branches[0] = neighbour;
                                            SurfaceNode2 branch = edgeNode.Branches[1];
                                            for (int n = 0; n < branch.Neighbors.Count; n++)
                                            {
                                                if (branch.Neighbors[n].Node.objectId == neighbour.objectId)
                                                {
                                                    branch.Neighbors[n].Node = edgeNode;
                                                    break;
                                                }
                                            }
                                            neighbour.Branches[1] = edgeNode;
                                            edgeNode.Neighbors.Add(new PositionedNode(neighbour, 0, 0));
                                            edgeNode.Neighbors.Add(new PositionedNode(newNode, 0, elementId + 1));
                                            edgeNode.Neighbors.Add(new PositionedNode(edgeNode.Branches[1], 0, 0));

                                            branch = neighbour.Branches[0];
                                            element = new StructElem(elementId + 2, 1, branch.objectId, newId);
                                            builder.AnalysisModel.Database.chu(element);
                                            newNode.Neighbors.Add(new PositionedNode(branch, 0, elementId + 2));
                                            for (int n = 0; n < branch.Neighbors.Count; n++)
                                            {
                                                if (branch.Neighbors[n].Node.objectId == opposite.objectId)
                                                {
                                                    branch.Neighbors[n] = new PositionedNode(newNode, 0, elementId + 2);
                                                    break;
                                                }
                                            }
                                            SurfaceNode2 edgeNode2 = new SurfaceNode2(newId + 2, (neighbour.Branches[0].Coordinates + neighbour.Branches[0].Branches[0].Coordinates) / 2);
                                            edgeNode2.IsVisited = true;
                                            builder.GraphNodes.Add(edgeNode2);
                                            newNode.Neighbors.Add(new PositionedNode(edgeNode2, 0, elementId + 3));
                                            element = new StructElem(elementId + 3, 1, newId, newId + 2);
                                            builder.AnalysisModel.Database.chu(element);
                                            branch = neighbour.Branches[0].Branches[0];
                                            for (int n = 0; n < branch.Neighbors.Count; n++)
                                            {
                                                if (branch.Neighbors[n].Node.objectId == neighbour.Branches[0].objectId)
                                                {
                                                    branch.Neighbors[n].Node = edgeNode2;
                                                    break;
                                                }
                                            }
                                            branch.Branches[1] = edgeNode2;
                                            edgeNode2.Branches[0] = branch;
                                            edgeNode2.Branches[1] = neighbour.Branches[0];
                                            edgeNode2.Neighbors.Add(new PositionedNode(branch, 0, 0));
                                            edgeNode2.Neighbors.Add(new PositionedNode(newNode, 0, elementId + 3));
                                            edgeNode2.Neighbors.Add(new PositionedNode(neighbour.Branches[0], 0, 0));
                                            branch = neighbour.Branches[0];
                                            branch.Branches[0] = edgeNode2;
                                            for (int n = 0; n < branch.Neighbors.Count; n++)
                                            {
                                                if (branch.Neighbors[n].Node.objectId == edgeNode2.Branches[0].objectId)
                                                {
                                                    branch.Neighbors[n].Node = edgeNode2;
                                                    break;
                                                }
                                            }

                                            int index = 0;
                                            for (; index < opposite.Neighbors.Count; index++)
                                            {
                                                if (opposite.Neighbors[index].Node.objectId == neighbour.Branches[0].objectId)
                                                    break;
                                            }
                                            element = builder.AnalysisModel.Database.chb[opposite.Neighbors[index].Index];
                                            if (element.nodeIds[0] == neighbour.Branches[0].objectId)
                                                element.nodeIds[0] = newNode.objectId;
                                            else
                                                element.nodeIds[1] = newNode.objectId;
                                            newNode.Neighbors.Add(new PositionedNode(opposite, 0, opposite.Neighbors[index].Index));
                                            opposite.Neighbors[index].Node = newNode;
                                            newNode.Neighbors.Add(new PositionedNode(node, 0, node.Neighbors[k].Index));
                                            node.Neighbors[k] = new PositionedNode(newNode, 0, node.Neighbors[k].Index);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Vector3d offset = neighbour.Coordinates - pt;
                        double ratio = offset.Length / length;
                        if (iteration < phase)
                        {
                            if (ratio > 1)
                            {
                                ratio *= ratio;
                                ratio = Math.Max(ratio, 1.4);
                                neighbour.Direction = neighbour.Direction + offset * ratio * strength * factor * node.ArcStart / neighbour.ArcEnd;
                            }
                            else if (allowCompression)
                            {
                                ratio = Math.Max(1 / ratio, 1.4);
                                neighbour.Direction = neighbour.Direction - offset / ratio * strength * factor * node.ArcStart / neighbour.ArcEnd;
                            }
                        }
                        else
                        {
                            if (ratio > 1)
                            {
                                ratio *= ratio;
                                ratio = Math.Max(ratio, 1.4);
                                neighbour.Direction = neighbour.Direction + offset * ratio * strength * factor;
                            }
                            else if (allowCompression)
                            {
                                ratio = Math.Max(1 / ratio, 1.4);
                                neighbour.Direction = neighbour.Direction - offset / ratio * strength * factor;
                            }
                        }
                    }
                }
            }
            factor *= decay;
            if (iteration + 1 < iterations)
            {
                for (int i = 0; i < nodeCount; i++)
                {
                    SurfaceNode2 node = builder.GraphNodes[i];
                    if (node == null)
                        continue;
                    node.Coordinates = node.Coordinates - node.Direction;
                    if (brep != null)
                        node.Coordinates = brep.ClosestPoint(node.Coordinates);
                }
            }
            else
            {
                displacements = new List<Line>(nodeCount);
                for (int i = 0; i < nodeCount; i++)
                {
                    SurfaceNode2 node = builder.GraphNodes[i];
                    if (node == null)
                        continue;
                    node.Coordinates = node.Coordinates - node.Direction;
                    if (brep != null)
                        node.Coordinates = brep.ClosestPoint(node.Coordinates);
                    displacements.Add(new Line(node.Coordinates, node.Coordinates - node.Direction));
                }
            }
            nodeCount = builder.GraphNodes.Last + 1;
        }
        List<LineCurve> rLines = new List<LineCurve>();
        int finalCount = builder.AnalysisModel.Database.chb.Last + 1;
        for (int i = 0; i < finalCount; i++)
        {
            StructElem element = builder.AnalysisModel.Database.chb[i];
            if (element == null)
                continue;
            rLines.Add(new LineCurve(builder.GraphNodes[element.nodeIds[0]].Coordinates, builder.GraphNodes[element.nodeIds[1]].Coordinates));
        }
        for (int i = 0; i < builder.OpenNodes.Count; i++)
            openPoints.Add(builder.OpenNodes[i].Coordinates);
        return rLines;
    }

    /// <summary>
    /// Smooths a welded copy of the mesh. In each loop every topology vertex moves by fraction
    /// times each vector to a connected vertex; afterwards the mesh is compacted and normals
    /// refreshed. Example: with four neighbours and fraction 0.25 a vertex lands on their average.
    /// Vertices are updated in place, so later vertices in a loop see earlier moves. No vertex is
    /// held fixed here.
    /// </summary>
    internal static Mesh SmoothMeshVertices(Mesh mesh, float fraction, bool local, int loopCount, bool useEqLengths, Brep brep)
    {
        Mesh wMesh = WeldVertices(mesh, 2.1 * Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

        for (int j = 0; j < loopCount; j++)
        {
            for (int i = 0; i < wMesh.TopologyVertices.Count; i++)
            {
                bool store = true;
                int[] connectedPoints = wMesh.TopologyVertices.ConnectedTopologyVertices(i);
                Point3d pt = (Point3d)wMesh.TopologyVertices[i];
                Vector3d vecSum = new Vector3d(0, 0, 0);
                List<Point3d> points = new List<Point3d>();
                List<Vector3d> vectors = new List<Vector3d>();
                List<double> lengths = new List<double>();
                double maxLength = 0;
                for (int k = 0; k < connectedPoints.Length; k++)
                {
                    Point3d pointb = (Point3d)wMesh.TopologyVertices[connectedPoints[k]];
                    Vector3d vecDist = pointb - pt;
                    points.Add(new Point3d(pointb));
                    if (useEqLengths == true)
                    {
                        vectors.Add(vecDist);
                        double value = vecDist.Length;
                        lengths.Add(value);
                        if (value > maxLength)
                            maxLength = value;
                    }
                    else
                    {
                        vecDist *= (float)fraction;
                        vecSum = new Vector3d((vecSum.X + vecDist.X), (vecSum.Y + vecDist.Y), (vecSum.Z + vecDist.Z));
                    }
                }
                if (store == true)
                {
                    // Equal-length weighting scales each vector by fraction times (length /
                    // longest)^2, a fixed power of 2 unlike RelaxStructuralLines. Example: links
                    // of 1 and 2 with fraction 0.5 contribute moves of length 0.125 and 1.
                    if (useEqLengths == true)
                    {
                        int count = vectors.Count;
                        for (int k = 0; k < count; k++)
                        {
                            Vector3d vDist = vectors[k];
                            vDist *= (float)(Math.Pow(lengths[k] / maxLength, 2) * fraction);
                            vecSum = new Vector3d((vecSum.X + vDist.X), (vecSum.Y + vDist.Y), (vecSum.Z + vDist.Z));

                        }
                    }
                    Point3d movedPt = new Point3d(pt.X + vecSum.X, pt.Y + vecSum.Y, pt.Z + vecSum.Z);
                    if (local == true)
                    {
                        Plane plane;
                        Plane.FitPlaneToPoints(points, out plane);
                        // Moving the origin to the vertex keeps the orientation of the plane
                        // fitted to the neighbours, so the projection keeps the move within the
                        // parallel plane through the vertex.
                        plane.Origin = new Point3d(pt);
                        movedPt = plane.ClosestPoint(movedPt);
                    }
                    if (brep != null)
                        movedPt = brep.ClosestPoint(movedPt);
                    wMesh.Vertices.SetVertex(i, movedPt);
                }
            }
            CleanAndComputeNormals(wMesh);

        }

        return wMesh;
    }

    /// <summary>
    /// Builds a StructuralMeshModel and relaxes it only when it reports restraints; otherwise it
    /// shows an error dialog and returns null.
    /// </summary>
    internal static Mesh TryBuildMesh(Mesh mesh, double targetLength, double verticalRatio, double width, double strength, List<Point3d> points, List<Curve> curves, List<Brep> breps, double tolerance, bool minimise)
    {
        StructuralMeshModel model = new StructuralMeshModel(mesh, targetLength, verticalRatio, width, strength, points, curves, breps, tolerance, minimise);
        if (model.HasRestraints)
            return model.Relax();
        Rhino.UI.Dialogs.ShowMessage(StringTable.nqc(6811), StringTable.nqc(6837), Rhino.UI.ShowMessageButton.OK, Rhino.UI.ShowMessageIcon.Error);
        return null;
    }

    /// <summary>
    /// Relaxes through MeshRelaxer with no points, curves or breps. The document's absolute
    /// tolerance fills the fifth constructor argument, one smoothing strength of 1 is given, and
    /// the same empty curve list is passed for both curve arguments. Relax runs with bAppend false.
    /// </summary>
    internal static Mesh RelaxMesh(Mesh mesh, MeshRelaxParams mprms)
    {
        List<Point3d> points = new List<Point3d>();
        List<Curve> curves = new List<Curve>();
        List<Brep> breps = new List<Brep>();
        double tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
        List<double> smoothStrengths = new List<double>(new double[] { 1 });
        MeshRelaxer reMesh = new MeshRelaxer(mesh, points, curves, breps, tolerance, smoothStrengths, curves, new List<Curve>(), mprms);
        return reMesh.Relax(mprms, false);
    }

    /// <summary>
    /// Every input goes straight to MeshRelaxer, and bAppend is passed on to Relax.
    /// </summary>
    internal static Mesh RelaxMeshWithLists(Mesh mesh, List<Point3d> points, List<Curve> curves, List<Brep> breps, double targetLength, List<double> smoothStrengths, List<Curve> internalCrv, List<Curve> edges, MeshRelaxParams mprms, bool bAppend)
    {
        MeshRelaxer reMesh = new MeshRelaxer(mesh, points, curves, breps, targetLength, smoothStrengths, internalCrv, edges, mprms);
        return reMesh.Relax(mprms, bAppend);
    }

    /// <summary>
    /// Welds and triangulates the mesh, then makes one StructNode per vertex and one face element
    /// per triangle. Every vertex on an open edge has its three translations fixed. No beams,
    /// tetrahedra or constraints are added. mesh is replaced with a copy of the working mesh, so
    /// the caller's vertex indices equal node ids minus one.
    /// </summary>
    internal static MixedElementSolver BuildStructureModel(ref Mesh mesh, MaterialSet materials, LoadSet loads, ElementSet.SectionParams section)
    {
        Mesh workMesh = TriangulateQuads(WeldVertices(mesh, 2.1 * Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance), false);
        int count = workMesh.Vertices.Count;
        List<MixedElementSolver.FaceElement> faceElements = new List<MixedElementSolver.FaceElement>();
        List<MixedElementSolver.BeamElement> beamElements = new List<MixedElementSolver.BeamElement>();
        List<MixedElementSolver.TetrahedronElement> tetrahedra = new List<MixedElementSolver.TetrahedronElement>();
        List<ElementSet.Constraint> constraints = new List<ElementSet.Constraint>();
        StructureArray<StructNode> nodes = new StructureArray<StructNode>(count);
        // Node ids are vertex index plus 1, and the same id is used below to index nodes.
        for (int i = 0; i < count; i++)
            nodes.Add(new StructNode(i + 1, (Point3d)workMesh.Vertices[i]));

        count = workMesh.TopologyEdges.Count;
        for (int i = 0; i < count; i++)
        {
            int[] faces = workMesh.TopologyEdges.GetConnectedFaces(i);
            if (faces.Length == 1)
            {
                IndexPair vertices = workMesh.TopologyEdges.GetTopologyVertices(i);
                // MeshVertexIndices lists the mesh vertices at a topology vertex, and the first
                // one is taken.
                int index = workMesh.TopologyVertices.MeshVertexIndices(vertices.I)[0];
                // Both ends of every open edge get X, Y and Z fixed and rotations left free.
                nodes[index + 1].RestraintData = new StructNodeRestraint(true, true, true, false, false, false);
                index = workMesh.TopologyVertices.MeshVertexIndices(vertices.J)[0];
                nodes[index + 1].RestraintData = new StructNodeRestraint(true, true, true, false, false, false);
            }
        }

        count = workMesh.Faces.Count;
        for (int i = 0; i < count; i++)
        {
            MeshFace face = workMesh.Faces[i];
            // Each node list starts with 0, followed by the three corner ids.
            faceElements.Add(new MixedElementSolver.FaceElement(new int[] { 0, face.A + 1, face.B + 1, face.C + 1 }, 0.001));
        }
        mesh = workMesh.DuplicateMesh();
        return new MixedElementSolver(materials, nodes, beamElements, faceElements, tetrahedra, constraints, loads, section);
    }

    /// <summary>
    /// Keeps edge-face bookkeeping over a mesh while its faces are edited. Build records a sorted
    /// vertex pair and a face list per edge, and a boundary flag per vertex, from the mesh's
    /// topology. The editing methods rewrite SourceMesh faces directly and patch these lists by
    /// hand. Faces to delete are queued in removedFaces until RemoveMarkedFaces runs. Edges are
    /// never removed; an edge whose face list is emptied counts as deleted.
    /// </summary>
    internal class MeshTopology
    {
        internal Mesh SourceMesh;
        internal int EdgeCount;
        internal int VertexCount;
        /// <summary>
        /// This flag is static, so every instance shares it. CollapseEdge flips it to alternate
        /// which end of an interior edge survives.
        /// </summary>
        internal static bool moveFirstVertex;
        internal List<List<int>> faceLists = null;
        internal List<int[]> edgeVertices = null;
        internal bool[] boundaryFlags = null;
        /// <summary>
        /// Index of the last edge FindEdgeIndex found; searches start there and fan outward.
        /// </summary>
        internal int lastEdgeIndex = 0;
        /// <summary>
        /// Faces queued for deletion. Their indices stay valid until RemoveMarkedFaces runs.
        /// </summary>
        internal List<int> removedFaces = new List<int>();

        internal MeshTopology(Mesh mesh)
        {
            SourceMesh = mesh;
            Build();
        }

        /// <summary>
        /// Edge pairs are stored smaller index first so FindEdgeIndex can match either order.
        /// boundaryFlags is sized by Vertices.Count, which is at least the topology vertex count. A
        /// vertex is flagged when any of its edges has a single face.
        /// </summary>
        internal void Build()
        {
            EdgeCount = SourceMesh.TopologyEdges.Count;
            edgeVertices = new List<int[]>(EdgeCount);
            faceLists = new List<List<int>>(EdgeCount);
            VertexCount = SourceMesh.Vertices.Count;
            boundaryFlags = new bool[VertexCount];
            for (int i = 0; i < EdgeCount; i++)
            {
                IndexPair pair = SourceMesh.TopologyEdges.GetTopologyVertices(i);
                int first = pair.I;
                int second = pair.J;
                if (second < first)
                {
                    int swap = first;
                    first = second;
                    second = swap;
                }
                edgeVertices.Add(new int[] { first, second });
                int[] faces = SourceMesh.TopologyEdges.GetConnectedFaces(i);
                faceLists.Add(new List<int>(faces));
                if (faces.Length == 1)
                {
                    boundaryFlags[first] = true;
                    boundaryFlags[second] = true;
                }
            }
        }

        /// <summary>
        /// Indices outside the flags, such as vertices added after Build, count as interior.
        /// </summary>
        internal bool IsBoundaryVertex(int vertex)
        {
            if (vertex >= VertexCount || vertex < 0)
                return false;
            return boundaryFlags[vertex];
        }

        /// <summary>
        /// Finds the edge joining these two vertices in either order, or returns -1. It checks
        /// lastEdgeIndex, fans out on both sides, then scans the rest. Example: with 10 edges and
        /// lastEdgeIndex 3 the order is 3, 2, 4, 1, 5, 0, then 6 to 9. A hit updates lastEdgeIndex.
        /// </summary>
        internal int FindEdgeIndex(int first, int second)
        {
            if (second < first)
            {
                int swap = first;
                first = second;
                second = swap;
            }
            if (edgeVertices[lastEdgeIndex][0] == first && edgeVertices[lastEdgeIndex][1] == second)
                return lastEdgeIndex;
            int range = Math.Min(lastEdgeIndex, EdgeCount - lastEdgeIndex);
            for (int i = 1; i < range; i++)
            {
                int index = lastEdgeIndex - i;
                if (edgeVertices[index][0] == first && edgeVertices[index][1] == second)
                {
                    lastEdgeIndex = index;
                    return index;
                }
                index = lastEdgeIndex + i;
                if (edgeVertices[index][0] == first && edgeVertices[index][1] == second)
                {
                    lastEdgeIndex = index;
                    return index;
                }
            }
            int below = lastEdgeIndex - range;
            for (int i = 0; i <= below; i++)
            {
                if (edgeVertices[i][0] == first && edgeVertices[i][1] == second)
                {
                    lastEdgeIndex = i;
                    return i;
                }
            }
            for (int i = lastEdgeIndex + range; i < EdgeCount; i++)
            {
                if (edgeVertices[i][0] == first && edgeVertices[i][1] == second)
                {
                    lastEdgeIndex = i;
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Replaces the first occurrence of oldFace in the edge's list. Returns false for an
        /// out-of-range edge, which covers the -1 from FindEdgeIndex, or when oldFace is absent.
        /// </summary>
        internal bool ReplaceEdgeFace(int edge, int oldFace, int newFace)
        {
            if (edge >= EdgeCount || edge < 0)
                return false;
            int count = faceLists[edge].Count;
            for (int i = 0; i < count; i++)
            {
                if (faceLists[edge][i] == oldFace)
                {
                    faceLists[edge][i] = newFace;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the first match and returns true for any in-range edge, even if face was not
        /// listed.
        /// </summary>
        internal bool RemoveEdgeFace(int edge, int face)
        {
            if (edge >= EdgeCount || edge < 0)
                return false;
            faceLists[edge].Remove(face);
            return true;
        }

        /// <summary>
        /// Gives 0 for an out-of-range edge, so a -1 from FindEdgeIndex reads as an edge with no
        /// faces.
        /// </summary>
        internal int GetEdgeFaceCount(int edge)
        {
            if (edge >= EdgeCount || edge < 0)
                return 0;
            return faceLists[edge].Count;
        }

        /// <summary>
        /// Folds vertex out of a boundary corner. face becomes keptVertex-oppositeNew-opposite,
        /// covering both face and nextFace, and nextFace is queued for removal. The inner edge
        /// nextEdge and the edge vertex–oppositeNew lose all faces, and the edge
        /// opposite–oppositeNew now lists face. edge is relabelled to run keptVertex–oppositeNew.
        /// vertex stays in the vertex list with no faces. Returns true in every case.
        /// </summary>
        internal bool SwapEdgeDiagonal(int vertex, int keptVertex, int opposite, int oppositeNew, int face, int nextFace, int edge, int nextEdge)
        {
            faceLists[nextEdge].Clear();
            SourceMesh.Faces.SetFace(face, keptVertex, oppositeNew, opposite);
            int removedEdge = FindEdgeIndex(vertex, oppositeNew);
            faceLists[removedEdge].Clear();
            int otherEdge = FindEdgeIndex(opposite, oppositeNew);
            ReplaceEdgeFace(otherEdge, nextFace, face);
            ReplaceEdgeVertex(edge, vertex, oppositeNew);
            removedFaces.Add(nextFace);
            return true;
        }

        /// <summary>
        /// Returns the corner of a triangle that is neither first nor second. It checks A, then B,
        /// and falls back to C without checking it. Only A, B and C are read, so quads must be
        /// split first.
        /// </summary>
        internal int GetOppositeVertex(int face, int first, int second)
        {
            MeshFace meshFace = SourceMesh.Faces[face];
            int vertex = meshFace.A;
            if (vertex != first && vertex != second)
                return vertex;
            vertex = meshFace.B;
            if (vertex != first && vertex != second)
                return vertex;
            return meshFace.C;
        }

        /// <summary>
        /// Swaps oldVertex for newVertex while keeping the pair sorted. Example: {3,7} with 3
        /// replaced by 9 becomes {7,9}. Returns false when oldVertex is not on the edge.
        /// </summary>
        private bool ReplaceEdgeVertex(int edge, int oldVertex, int newVertex)
        {
            if (edgeVertices[edge][0] == oldVertex)
            {
                if (newVertex < edgeVertices[edge][1])
                {
                    edgeVertices[edge][0] = newVertex;
                    return true;
                }
                edgeVertices[edge][0] = edgeVertices[edge][1];
                edgeVertices[edge][1] = newVertex;
                return true;
            }
            if (edgeVertices[edge][1] == oldVertex)
            {
                if (newVertex > edgeVertices[edge][0])
                {
                    edgeVertices[edge][1] = newVertex;
                    return true;
                }
                edgeVertices[edge][1] = edgeVertices[edge][0];
                edgeVertices[edge][0] = newVertex;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rewrites a triangle with oldVertex replaced, keeping the corner order. It returns the
        /// corner that is neither oldVertex nor otherVertex, or -1 when oldVertex is absent.
        /// Example: face (4,5,6) with old 4 and other 5 returns 6.
        /// </summary>
        private int ReplaceFaceVertex(int face, int oldVertex, int newVertex, int otherVertex)
        {
            MeshFace meshFace = SourceMesh.Faces[face];
            int a = meshFace.A;
            int b = meshFace.B;
            int c = meshFace.C;
            if (a == oldVertex)
            {
                SourceMesh.Faces.SetFace(face, newVertex, b, c);
                if (b == otherVertex)
                    return c;
                return b;
            }
            if (b == oldVertex)
            {
                SourceMesh.Faces.SetFace(face, a, newVertex, c);
                if (a == otherVertex)
                    return c;
                return a;
            }
            if (c == oldVertex)
            {
                SourceMesh.Faces.SetFace(face, a, b, newVertex);
                if (b == otherVertex)
                    return a;
                return b;
            }
            return -1;
        }

        /// <summary>
        /// Deletes from the highest index down, so each removal leaves the lower queued indices
        /// valid. The queue is not cleared.
        /// </summary>
        internal bool RemoveMarkedFaces()
        {
            int count = removedFaces.Count;
            removedFaces.Sort();
            for (int i = count - 1; i >= 0; i--)
                SourceMesh.Faces.RemoveAt(removedFaces[i]);
            return true;
        }

        /// <summary>
        /// Merges the two ends of an edge. A boundary end is kept over an interior one, an edge
        /// with both ends on the boundary is refused, and two interior ends meet at their midpoint,
        /// with moveFirstVertex choosing which index survives. With two faces, the collapse is
        /// refused when exactly one of the two opposite corners is on the boundary. Faces on the
        /// edge are queued for removal, faces around the removed vertex are rewritten to the kept
        /// one, and emptied lists mark merged edges deleted.
        /// </summary>
        internal bool CollapseEdge(int edge)
        {
            if (edge < 0 || edge >= EdgeCount)
                return false;
            int first = edgeVertices[edge][0];
            int second = edgeVertices[edge][1];
            int removed = second;
            int kept = first;
            List<int> pending = new List<int>();
            if (faceLists[edge].Count == 2)
            {
                int face = faceLists[edge][0];
                int opposite = GetOppositeVertex(face, removed, kept);
                if (IsBoundaryVertex(opposite))
                {
                    face = faceLists[edge][1];
                    opposite = GetOppositeVertex(face, removed, kept);
                    if (!IsBoundaryVertex(opposite))
                        return false;
                }
                else
                {
                    face = faceLists[edge][1];
                    opposite = GetOppositeVertex(face, removed, kept);
                    if (IsBoundaryVertex(opposite))
                        return false;
                }
            }
            // With only first on the boundary, the defaults above already keep first and remove
            // second.
            if (IsBoundaryVertex(first))
            {
                if (IsBoundaryVertex(second))
                    return false;
            }
            else if (IsBoundaryVertex(second))
            {
                removed = first;
                kept = second;
            }
            else
            {
                Point3d p1 = (Point3d)SourceMesh.Vertices[first];
                Point3d p2 = (Point3d)SourceMesh.Vertices[second];
                Point3d mid = new Point3d((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2, (p1.Z + p2.Z) / 2);
                // Example: the first collapse of two interior ends moves first to the midpoint and
                // keeps it; the next one moves second there and keeps second.
                if (moveFirstVertex)
                {
                    SourceMesh.Vertices.SetVertex(second, mid);
                    removed = first;
                    kept = second;
                    moveFirstVertex = false;
                }
                else
                {
                    SourceMesh.Vertices.SetVertex(first, mid);
                    moveFirstVertex = true;
                }
            }
            List<int> handled = new List<int>();
            handled.Add(edge);
            int faceCount = faceLists[edge].Count;
            List<int> clearedEdges = new List<int>();
            // For each face on the edge, the side removed–opposite is merged into kept–opposite.
            // Faces beyond that side are added to the kept edge, their other edges at the removed
            // vertex are queued in pending, and the collapsing face leaves the kept edge.
            for (int k = 0; k < faceCount; k++)
            {
                int face = faceLists[edge][k];
                if (SourceMesh.Faces[face].IsQuad)
                    SplitQuadFace(face, first, second);
                removedFaces.Add(face);
                int opposite = GetOppositeVertex(face, removed, kept);
                int removedEdge = FindEdgeIndex(removed, opposite);
                int keptEdge = FindEdgeIndex(kept, opposite);
                handled.Add(keptEdge);
                handled.Add(removedEdge);
                if (removedEdge >= 0)
                {
                    int count = faceLists[removedEdge].Count;
                    for (int n = 0; n < count; n++)
                    {
                        int otherFace = faceLists[removedEdge][n];
                        if (otherFace == face)
                            continue;
                        if (SourceMesh.Faces[otherFace].IsQuad)
                            SplitQuadFace(otherFace, removed, opposite);
                        int third = GetOppositeVertex(otherFace, removed, opposite);
                        if (keptEdge >= 0)
                            faceLists[keptEdge].Add(otherFace);
                        int nextEdge = FindEdgeIndex(removed, third);
                        if (nextEdge >= 0)
                            pending.Add(nextEdge);
                    }
                    if (removedEdge != edge)
                        clearedEdges.Add(removedEdge);
                    if (keptEdge >= 0)
                        faceLists[keptEdge].Remove(face);
                }
            }
            // pending grows while it is walked, spreading around the removed vertex. Each edge is
            // relabelled to the kept vertex unless already handled, each live face on it is
            // rewritten, and that face's next edge at the removed vertex is queued once.
            for (int p = 0; p < pending.Count; p++)
            {
                int pendingEdge = pending[p];
                int other = edgeVertices[pendingEdge][0];
                if (other == removed)
                    other = edgeVertices[pendingEdge][1];
                if (!handled.Contains(pendingEdge))
                    ReplaceEdgeVertex(pendingEdge, removed, kept);
                int count = faceLists[pendingEdge].Count;
                for (int n = 0; n < count; n++)
                {
                    int face = faceLists[pendingEdge][n];
                    if (removedFaces.Contains(face))
                        continue;
                    if (SourceMesh.Faces[face].IsQuad)
                        SplitQuadFace(face, removed, other);
                    int remaining = ReplaceFaceVertex(face, removed, kept, other);
                    if (remaining >= 0)
                    {
                        int nextEdge = FindEdgeIndex(removed, remaining);
                        if (nextEdge >= 0)
                        {
                            if (pending.Contains(nextEdge) || handled.Contains(nextEdge))
                                continue;
                            pending.Add(nextEdge);
                        }
                    }
                }
            }
            // Clearing these lists marks the collapsed edge and the merged sides as deleted, for
            // callers that test for empty face lists.
            faceLists[edge].Clear();
            int clearedCount = clearedEdges.Count;
            for (int n = 0; n < clearedCount; n++)
                faceLists[clearedEdges[n]].Clear();
            return true;
        }

        /// <summary>
        /// Splits a quad along its shorter diagonal, with ties going to v1–v3. The index face stays
        /// on the triangle holding the side first–second, and the other triangle gets the face
        /// count from before the split. The two quad sides that move to the new triangle have face
        /// replaced by newFace in their lists. The diagonal is appended as an edge with both
        /// triangles, raising EdgeCount by one. Returns the new face index.
        /// </summary>
        internal int SplitQuadFace(int face, int first, int second)
        {
            int newFace = SourceMesh.Faces.Count;
            MeshFace meshFace = SourceMesh.Faces[face];
            int v0 = meshFace.A;
            int v1 = meshFace.B;
            int v2 = meshFace.C;
            int v3 = meshFace.D;
            Point3d p0 = new Point3d(SourceMesh.Vertices[v0]);
            Point3d p1 = new Point3d(SourceMesh.Vertices[v1]);
            Point3d p2 = new Point3d(SourceMesh.Vertices[v2]);
            Point3d p3 = new Point3d(SourceMesh.Vertices[v3]);
            bool onEdge = false;
            int edge;
            // Example: corners (0,0), (2,0), (3,1) and (0,1) give diagonals of about 3.16 and
            // 2.24, so the cut runs v1–v3.
            if (p0.DistanceTo(p2) < p1.DistanceTo(p3))
            {
                if (v0 == first)
                {
                    if (v3 == second) onEdge = true;
                }
                else if (v0 == second)
                {
                    if (v3 == first) onEdge = true;
                }
                else if (v2 == first)
                {
                    if (v3 == second) onEdge = true;
                }
                else if (v2 == second)
                {
                    if (v3 == first) onEdge = true;
                }
                if (onEdge)
                {
                    SourceMesh.Faces.SetFace(face, v0, v2, v3);
                    SourceMesh.Faces.SetFace(newFace, v0, v1, v2);
                    edge = FindEdgeIndex(v0, v1);
                    ReplaceEdgeFace(edge, face, newFace);
                    edge = FindEdgeIndex(v1, v2);
                    ReplaceEdgeFace(edge, face, newFace);
                }
                else
                {
                    SourceMesh.Faces.SetFace(face, v0, v1, v2);
                    SourceMesh.Faces.SetFace(newFace, v0, v2, v3);
                    edge = FindEdgeIndex(v2, v3);
                    ReplaceEdgeFace(edge, face, newFace);
                    edge = FindEdgeIndex(v3, v0);
                    ReplaceEdgeFace(edge, face, newFace);
                }
                if (v0 < v2)
                    edgeVertices.Add(new int[] { v0, v2 });
                else
                    edgeVertices.Add(new int[] { v2, v0 });
            }
            else
            {
                if (v1 == first)
                {
                    if (v2 == second) onEdge = true;
                }
                else if (v1 == second)
                {
                    if (v2 == first) onEdge = true;
                }
                else if (v3 == first)
                {
                    if (v2 == second) onEdge = true;
                }
                else if (v3 == second)
                {
                    if (v2 == first) onEdge = true;
                }
                if (onEdge)
                {
                    SourceMesh.Faces.SetFace(face, v1, v2, v3);
                    SourceMesh.Faces.SetFace(newFace, v0, v1, v3);
                    edge = FindEdgeIndex(v0, v1);
                    ReplaceEdgeFace(edge, face, newFace);
                    edge = FindEdgeIndex(v0, v3);
                    ReplaceEdgeFace(edge, face, newFace);
                }
                else
                {
                    SourceMesh.Faces.SetFace(face, v0, v1, v3);
                    SourceMesh.Faces.SetFace(newFace, v1, v2, v3);
                    edge = FindEdgeIndex(v1, v2);
                    ReplaceEdgeFace(edge, face, newFace);
                    edge = FindEdgeIndex(v2, v3);
                    ReplaceEdgeFace(edge, face, newFace);
                }
                if (v1 < v3)
                    edgeVertices.Add(new int[] { v1, v3 });
                else
                    edgeVertices.Add(new int[] { v3, v1 });
            }
            EdgeCount++;
            faceLists.Add(new List<int>(new int[] { face, newFace }));
            return newFace;
        }

        /// <summary>
        /// Adds a vertex at the edge midpoint, at index Vertices.Count, and splits each face on the
        /// edge in two, both halves keeping the triangle's winding. Quads are split first, and
        /// newFace is advanced past each face created. Only the face lists of the outer sides that
        /// move are updated; edgeVertices and faceLists gain no entries for the new edges.
        /// </summary>
        internal bool InsertMidpoint(int edge)
        {
            if (edge < 0 || edge >= EdgeCount)
                return false;
            int first = edgeVertices[edge][0];
            int second = edgeVertices[edge][1];
            int newVertex = SourceMesh.Vertices.Count;
            Point3d p1 = (Point3d)SourceMesh.Vertices[first];
            Point3d p2 = (Point3d)SourceMesh.Vertices[second];
            Point3d mid = new Point3d((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2, (p1.Z + p2.Z) / 2);
            SourceMesh.Vertices.SetVertex(newVertex, mid);
            int newFace = SourceMesh.Faces.Count;
            int faceCount = faceLists[edge].Count;
            for (int m = 0; m < faceCount; m++)
            {
                int face = faceLists[edge][m];
                MeshFace meshFace = SourceMesh.Faces[face];
                if (meshFace.IsQuad)
                {
                    // SplitQuadFace returns the triangle it just appended, so the next free index
                    // is one past it.
                    newFace = SplitQuadFace(face, first, second) + 1;
                    meshFace = SourceMesh.Faces[face];
                }
                int v0, v1;
                int otherEdge;
                // Example: face (7,8,9) split on edge 7–8 with new vertex 20 becomes 7-20-9, the
                // new face is 20-8-9, and edge 8–9 moves to the new face.
                int vertex = meshFace.A;
                if (vertex == first || second == vertex)
                {
                    vertex = meshFace.B;
                    if (vertex == first || second == vertex)
                    {
                        vertex = meshFace.C;
                        v0 = meshFace.A;
                        v1 = meshFace.B;
                        SourceMesh.Faces.SetFace(newFace, newVertex, v1, vertex);
                        otherEdge = FindEdgeIndex(v1, vertex);
                        ReplaceEdgeFace(otherEdge, face, newFace++);
                        SourceMesh.Faces.SetFace(face, v0, newVertex, vertex);
                    }
                    else
                    {
                        v1 = meshFace.C;
                        v0 = meshFace.A;
                        SourceMesh.Faces.SetFace(newFace, vertex, v1, newVertex);
                        otherEdge = FindEdgeIndex(vertex, v1);
                        ReplaceEdgeFace(otherEdge, face, newFace++);
                        SourceMesh.Faces.SetFace(face, v0, vertex, newVertex);
                    }
                }
                else
                {
                    v1 = meshFace.C;
                    v0 = meshFace.B;
                    SourceMesh.Faces.SetFace(newFace, newVertex, v1, vertex);
                    otherEdge = FindEdgeIndex(vertex, v1);
                    ReplaceEdgeFace(otherEdge, face, newFace++);
                    SourceMesh.Faces.SetFace(face, vertex, v0, newVertex);
                }
            }
            return true;
        }
    }
}
