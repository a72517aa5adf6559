/*
 * Builds a graph of nodes from a structure model's nodes and elements and turns its closed cells
 * into geometry: planar Breps, polycurves, edge-surface patches, filleted cells and a mesh.
 * connectNetwork links each node to the end nodes of its elements, orders neighbours through
 * sortNeighbours and can close open outline ends with edges whose element ID is 0. Each geometry
 * method walks cells from a RAW gap, turning to the next neighbour at every node until it returns
 * to the start, and marks each gap it uses VISITED. resetVisit must run before each walk pass, and
 * connectNetwork runs on demand while mConnected is false.
 */
using System;
using System.Collections.Generic;
using ZenviNia.Geometry;
using static ZenviNia.Geometry.Curves;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.Collections;
using ZenviNia.Structure.Elements;
using ZenviNia.Structure.Result;
using Rhino.Geometry.Intersect;
using System.Windows.Forms;
using System.Linq;
using ZenviNia.Structure.Load;

namespace ZenviNia.Structure.Models
{
    internal class NetworkModel
    {
        /// <summary>
        /// Nodes of the faces that fitPlanesToCurveNetwork treats as outline, appended as it finds
        /// them; findClosestPerim searches only this list, so it stays empty until that method has
        /// run.
        /// </summary>
        internal List<NetworkNode> mPerimNodes = new List<NetworkNode>();
        internal Polyline mPerimLine = null;
        internal Curve mPerimCurve = null;
        internal NetworkNode mEdgeNode = null;
        internal int mFirstNode = 0;
        internal StructureModel mStructModel;
        /// <summary>
        /// Network nodes indexed by the slot of their StructNode in the model's node array, with
        /// null for empty slots. The mesh vertex lookup and the sorting queue index it by mID, so a
        /// node's mID has to equal its slot.
        /// </summary>
        internal StructureArray<NetworkNode> mNodeNetwork = new StructureArray<NetworkNode>(null,0);
        /// <summary>
        /// mConnected records that connectNetwork has run; mIncDummy lets dummy elements become
        /// edges; mInterpretPerim makes connectNetwork close open outline ends before the final
        /// sorting pass.
        /// </summary>
        internal bool mConnected = false, mIncDummy = false, mDrawTribAreas = false, mHasVoid = false, mHasPerim = false, mInterpretPerim = false;
        internal Plane mPlane;
        /// <summary>
        /// mMaxFaceEdge is the largest number of edges a traced face may have to count as a cell;
        /// larger faces are taken as outline or dropped. It also caps the number of steps of the
        /// outline walk in interpretPerim.
        /// </summary>
        internal double mMaxFaceEdge, mNormLen = 1 * SolviFen.SolviFen.mScaleToCAD;
        /// <summary>
        /// Wraps an existing model. The flags are stored before connectNetwork runs because it
        /// reads mIncDummy, mInterpretPerim and mMaxFaceEdge.
        /// </summary>
        internal NetworkModel(StructureAnalysisModel model, bool includeDummy, bool connect, bool interpretPerim, int maxFaceEdge)
        {
            mStructModel = model;
            mIncDummy = includeDummy;
            mInterpretPerim = interpretPerim;
            mMaxFaceEdge = maxFaceEdge;
            if(connect)
                connectNetwork();
        }
        /// <summary>
        /// Builds a network over a subset of elements: a new model with smb's node tolerance
        /// receives each listed element from smb, looked up by its ID, together with its first two
        /// topology nodes, so later walks see only these elements.
        /// </summary>
        internal NetworkModel(List<IStructBeam> elements, StructureAnalysisModel smb, bool includeDummy, bool connect, bool interpretPerim, int maxFaceEdge)
        {
            mStructModel = new StructureAnalysisModel(smb.mDatabase.mNodeTol);
            mIncDummy = includeDummy;
            mMaxFaceEdge = maxFaceEdge;
            mInterpretPerim = interpretPerim;
            for (int a = 0; a < elements.Count; a++)
            {
                StructElem elem = smb.mDatabase.mArrElements[elements[a].ID];
                // A node is copied only when slot i of the new model is still empty, so a node
                // already present there is not added again.
                int i = elem.mArrTopologyIDs[0];
                if (mStructModel.mDatabase.mArrNodes[i] == null)
                    mStructModel.mDatabase.mArrNodes.Add(smb.mDatabase.mArrNodes[i]);
                i = elem.mArrTopologyIDs[1];
                if (mStructModel.mDatabase.mArrNodes[i] == null)
                    mStructModel.mDatabase.mArrNodes.Add(smb.mDatabase.mArrNodes[i]);
                mStructModel.mDatabase.mArrElements.Add(elem);
            }
            if (connect)
                connectNetwork();
        }
        /// <summary>
        /// Fills mNodeNetwork in three stages: one NetworkNode per non-null StructNode at the same
        /// slot, neighbour links along each element, then neighbour sorting spread from node to
        /// node. With mInterpretPerim the sorting runs twice, with interpretPerim in between adding
        /// closing edges at open ends. mConnected is set first and the method always returns true.
        /// </summary>
        private bool connectNetwork()
        {
            mConnected = true;
            int mLast = mStructModel.mDatabase.mArrNodes.Last;
            List<Point3d> ptList = new List<Point3d>();
            // Sized Last + 1 so that every node slot, including the last, has a place.
            mNodeNetwork = new StructureArray<NetworkNode>(null,mLast + 1);
            for (int a = 0; a <= mLast; a++)
            {
                StructNode node = mStructModel.mDatabase.mArrNodes[a];
                if (node != null)
                    mNodeNetwork[a] = new NetworkNode(node.mID, node.mPoint);
            }
            int ne = mStructModel.mDatabase.mArrElements.Last;
            for (int a = 1; a <= ne; a++)
            {
                StructElem elem = mStructModel.mDatabase.mArrElements[a];
                // Null elements are skipped, as are dummy elements unless mIncDummy is set. Each
                // link is stored on both nodes with the element ID, which edgeAxis later uses to
                // fetch the axis curve of that edge.
                if (elem != null && (!elem.mDummy || mIncDummy))
                {
                    NetworkNode nn1, nn2;
                    int i = 1;
                    if(elem.isCurveElement())
                    {
                        // Curve elements link each pair of consecutive topology nodes. After the
                        // loop i is Length - 1, so the step below links the first and the last
                        // topology node; for a straight element i stays 1 and only nodes 0 and 1
                        // are linked.
                        for (i = 0; i < elem.mArrTopologyIDs.Length - 1; i++)
                        {
                            nn1 = mNodeNetwork[elem.mArrTopologyIDs[i]];
                            nn2 = mNodeNetwork[elem.mArrTopologyIDs[i + 1]];
                            if (nn1 != null && nn2 != null)
                            {
                                nn1.addNeighbour(nn2, elem.mID);
                                nn2.addNeighbour(nn1, elem.mID);
                            }
                        }
                    }
                    nn1 = mNodeNetwork[elem.mArrTopologyIDs[0]];
                    nn2 = mNodeNetwork[elem.mArrTopologyIDs[i]];
                    if (nn1 != null && nn2 != null)
                    {
                        nn1.addNeighbour(nn2, elem.mID);
                        nn2.addNeighbour(nn1, elem.mID);
                    }
                }
            }
            int networkLast = mNodeNetwork.Last;
            List<int> equivalentNodes = new List<int>();
            List<int> newNodes = null;
            // First sorting pass. From each unsorted node, the IDs returned by sortNeighbours are
            // queued in equivalentNodes and sorted in turn, so the sorting spreads across the
            // nodes they reach while the list keeps growing as it is read. Nodes whose mSorted is
            // set are skipped, so a repeated ID costs only that check.
            if (mInterpretPerim)
            {
                for (int a = 0; a <= networkLast; a++)
                {
                    NetworkNode nn = mNodeNetwork[a];
                    if (nn != null && !nn.mSorted)
                    {
                        newNodes = nn.sortNeighbours();
                        if (newNodes != null)
                        {
                            equivalentNodes.AddRange(newNodes);
                            for (int b = 0; b < equivalentNodes.Count; b++)
                            {
                                nn = mNodeNetwork[equivalentNodes[b]];
                                if (nn != null && !nn.mSorted)
                                {
                                    newNodes = nn.sortNeighbours();
                                    if (newNodes != null)
                                        for (int c = 0; c < newNodes.Count; c++)
                                        {
                                            if (!equivalentNodes.Contains(newNodes[c]))
                                                equivalentNodes.Add(newNodes[c]);
                                        }
                                }
                            }
                        }
                    }
                }
                string txt = "";
                // Every node left with exactly one neighbour is an open end of the outline and
                // starts a walk to the next open end. mSorted is then cleared on each node so that
                // the pass below sorts again with the closing edges included. A node already
                // joined by an earlier walk has two neighbours and is passed over.
                for (int a = 0; a <= networkLast; a++)
                {
                    NetworkNode nn = mNodeNetwork[a];
                    if (nn != null)
                    {
                        if (nn.neighbours.Count == 1)
                        {
                            txt += interpretPerim(nn, 0);
                        }
                        nn.mSorted = false;
                    }
                }
                txt += " ";
            }
            // Final sorting pass, spreading the same way as above. Without mInterpretPerim it is
            // the only pass; with it, equivalentNodes still holds the first pass's IDs, which are
            // read again and sorted anew because their mSorted was cleared.
            for (int a = 0; a <= networkLast; a++)
            {
                NetworkNode nn = mNodeNetwork[a];
                if (nn != null && !nn.mSorted)
                {
                    newNodes = nn.sortNeighbours();
                    if (newNodes != null)
                    {
                        equivalentNodes.AddRange(newNodes);
                        for (int b = 0; b < equivalentNodes.Count; b++)
                        {
                            nn = mNodeNetwork[equivalentNodes[b]];
                            if (nn != null && !nn.mSorted)
                            {
                                newNodes = nn.sortNeighbours();
                                if (newNodes != null)
                                    for (int c = 0; c < newNodes.Count; c++)
                                    {
                                        if (!equivalentNodes.Contains(newNodes[c]))
                                            equivalentNodes.Add(newNodes[c]);
                                    }
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Walks from open end nn along the outline: it steps to nn's only neighbour, then at each
        /// node takes the neighbour next anticlockwise from the one it came from, until it reaches
        /// a node with at most one neighbour or exceeds mMaxFaceEdge steps. If that node is another
        /// open end, the walk first recurses from it, then joins nn and that end with an edge of
        /// element ID 0. Returns the chain's node IDs, deepest first.
        /// </summary>
        private string interpretPerim(NetworkNode nn, int firstID)
        {
            string txt = "";
            // ic indexes the neighbour list of nn's only neighbour and picks the node that follows
            // nn anticlockwise there; lastNetLine below holds the node the walk last left, which
            // each turn is measured from.
            int ic = nn.neighbours[0].node.getNextAntiClockwise(nn.mID);
            int steps = 1;
            NetworkNode tempNN = nn.neighbours[0].node.neighbours[ic].node, lastNetLine = nn.neighbours[0].node;
            // steps caps the walk so that an outline that never reaches another single-neighbour
            // node cannot loop forever.
            while (tempNN.neighbours.Count > 1 && steps <= mMaxFaceEdge)
            {
                steps++;
                ic = tempNN.getNextAntiClockwise(lastNetLine.mID);
                lastNetLine = tempNN;
                tempNN = tempNN.neighbours[ic].node;
            }
            // A walk that came back to nn, or that ran out of steps, adds no edge; nn is marked as
            // perimeter in every case.
            if (tempNN.mID != nn.mID && steps <= mMaxFaceEdge)
            {
                if (tempNN.mID != firstID)
                {
                    // On the first call firstID is 0, so nn's own ID is passed down as the start
                    // of the chain; deeper calls keep passing that start, and the chain stops once
                    // a walk lands on it.
                    if (firstID > 0)
                        txt = interpretPerim(tempNN, firstID);
                    else
                        txt = interpretPerim(tempNN, nn.mID);
                }
                // The link is added only after the recursion returns, so the deeper walk does not
                // see this edge; its element ID 0 makes edgeAxis draw it as a straight line.
                nn.addNeighbour(tempNN, 0);
                tempNN.addNeighbour(nn, 0);
            }
            nn.mPerim = true;
            return txt + nn.mID.ToString() + " ";
        }
        /// <summary>
        /// Turns every VISITED gap back to RAW so a new walk pass can start from all edges again.
        /// PERIM gaps keep their mark, and because walks start only from RAW gaps, outline edges
        /// found by fitPlanesToCurveNetwork never start a face in later passes. Slot 0 is not
        /// visited. Always returns true.
        /// </summary>
        internal bool resetVisit()
        {
            int last = mNodeNetwork.Last + 1;
            for (int a = 1; a < last; a++)
            {
                NetworkNode nnode = mNodeNetwork[a];
                if (nnode != null)
                {
                    int numNeighbours = nnode.neighbours.Count;
                    for (int b = 0; b < numNeighbours; b++)
                    {
                        if (nnode.gap[b] == NeighbourGap.VISITED)
                            nnode.gap[b] = NeighbourGap.RAW;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Linear scan for the non-null node nearest pt. Returns null when every slot is empty;
        /// with equal distances the earlier slot wins because only a strictly smaller distance
        /// replaces the current best.
        /// </summary>
        private NetworkNode findClosestNode(Point3d pt)
        {
            int idx = 0;
            int last = mNodeNetwork.Last + 1;
            while (idx < last && mNodeNetwork[idx] == null) idx++;
            if (!(idx < last))
                return null;
            NetworkNode closest = mNodeNetwork[idx];
            double dist = pt.DistanceTo(closest.mPoint);
            while (idx < last)
            {
                NetworkNode nnode = mNodeNetwork[idx];
                if (nnode == null)
                {
                    idx++;
                    continue;
                }
                double d = pt.DistanceTo(mNodeNetwork[idx].mPoint);
                if (d < dist)
                {
                    closest = mNodeNetwork[idx];
                    dist = d;
                }
                idx++;
            }
            return closest;
        }
        /// <summary>
        /// Same scan as findClosestNode but over mPerimNodes, so it returns null until
        /// fitPlanesToCurveNetwork has recorded perimeter nodes.
        /// </summary>
        private NetworkNode findClosestPerim(Point3d pt)
        {
            int idx = 0;
            int last = mPerimNodes.Count;
            while (idx < last && mPerimNodes[idx] == null) idx++;
            if (!(idx < last))
                return null;
            NetworkNode closest = mPerimNodes[idx];
            double dist = pt.DistanceTo(closest.mPoint);
            while (idx < last)
            {
                NetworkNode nnode = mPerimNodes[idx];
                if (nnode == null)
                { 
                    idx++;
                    continue;
                }
                double d = pt.DistanceTo(mPerimNodes[idx].mPoint);
                if (d < dist)
                {
                    closest = mPerimNodes[idx];
                    dist = d;
                }
                idx++;
            }
            return closest;
        }
        /// <summary>
        /// Traces each face of the network by turning clockwise at every node, starting from each
        /// RAW gap of nodes that have more than one neighbour. A face with more than mMaxFaceEdge
        /// edges, or fewer than 2, is taken as outline; any other face is fitted with a plane and
        /// becomes a planar Brep. Returns the Breps and, when draw is set, also adds them to the
        /// active Rhino document.
        /// </summary>
        internal List<Brep> fitPlanesToCurveNetwork(bool draw)
        {
            if (!mConnected)
                connectNetwork();
            List<Brep> breps = new List<Brep>();
            resetVisit();
            int mLast = mNodeNetwork.Last + 1;
            int nextGap = 0;
            for(int a = 1; a < mLast; a++)
            {
                NetworkNode nn = mNodeNetwork[a];
                if (nn != null)
                {
                    int numNeigh = nn.neighbours.Count;
                    // Open ends with a single neighbour never start a face, though walks started
                    // from other nodes can still pass through them.
                    if (numNeigh == 1)
                        continue;
                    for (int b = 0; b < numNeigh; b++)
                    {
                        if (nn.gap[b] == NeighbourGap.RAW)
                        {
                            // nodeList and edgeList run in step: entry c is a node of the face and
                            // the gap it left by, which lets the results below be written back per
                            // gap.
                            List<NetworkNode> nodeList = new List<NetworkNode>();
                            List<int> edgeList = new List<int>();
                            List<Point3d> vertices = new List<Point3d>();
                            NetworkNode lastNN = nn;
                            vertices.Add(nn.mPoint);
                            NetworkNode tempNN = nn.neighbours[b].node;
                            nn.gap[b] = NeighbourGap.VISITED;
                            int numEdges = 1;
                            nodeList.Add(nn);
                            edgeList.Add(b);
                            // Each step picks the neighbour that follows the arriving node
                            // clockwise, marks that gap VISITED and moves on. Example: around a
                            // square cell A-B-C-D the walk leaves A, turns at B, C and D, and
                            // returns to A with numEdges 4.
                            while (tempNN.mID != nn.mID)
                            {
                                vertices.Add(tempNN.mPoint);
                                nextGap = tempNN.getNextClockwise(lastNN.mID);
                                tempNN.gap[nextGap] = NeighbourGap.VISITED;
                                nodeList.Add(tempNN);
                                edgeList.Add(nextGap);
                                lastNN = tempNN;
                                tempNN = tempNN.neighbours[nextGap].node;
                                numEdges++;
                            }
                            // Outline case: every gap used is marked PERIM, the node is flagged
                            // and stored, and its mPerimNeighbours get the previous and next node
                            // of the loop, wrapping at the ends so that the first node's previous
                            // node is the last one.
                            if (numEdges > mMaxFaceEdge || numEdges < 2)
                            {
                                for (int c = 0; c < nodeList.Count; c++)
                                {
                                    NetworkNode currNN = nodeList[c];
                                    currNN.gap[edgeList[c]] = NeighbourGap.PERIM;
                                    currNN.mPerim = true;
                                    mPerimNodes.Add(currNN);
                                    if (c > 0)
                                        currNN.mPerimNeighbours[0] = nodeList[c - 1];
                                    else
                                        currNN.mPerimNeighbours[0] = nodeList[nodeList.Count - 1];
                                    if (c + 1 < nodeList.Count)
                                        currNN.mPerimNeighbours[1] = nodeList[c + 1];
                                    else
                                        currNN.mPerimNeighbours[1] = nodeList[0];
                                }
                            }
                            else
                            {
                                // The start point is added again to close the polyline, and all
                                // vertices are projected onto the fitted plane so the polyline is
                                // flat enough for CreatePlanarBreps.
                                vertices.Add(nn.mPoint);
                                Plane plane = new Plane();
                                Plane.FitPlaneToPoints(vertices, out plane);
                                for (int c = 0; c < vertices.Count; c++)
                                    vertices[c] = plane.ClosestPoint(vertices[c]);
                                Polyline pline = new Polyline(vertices);
                                Brep[] planarBrep = Brep.CreatePlanarBreps(new CurveList(new List<Curve>() { new PolylineCurve(pline) }));
                                if (planarBrep != null)
                                {
                                    breps.Add(planarBrep[0]);
                                    // The centroid is written on each node of the face against the
                                    // gap it left by, so a node keeps, for each of its gaps, the
                                    // centroid of the face that gap opened.
                                    Point3d centroid = AreaMassProperties.Compute(planarBrep[0]).Centroid;
                                    for (int c = 0; c < nodeList.Count; c++)
                                        nodeList[c].adjCentroid[edgeList[c]] = centroid;
                                    if (draw)
                                    {
                                        foreach(Brep br in planarBrep)
                                            RhinoDoc.ActiveDoc.Objects.AddBrep(br);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return breps;
        }
        /// <summary>
        /// Gives each node a weight for how far it lies inside the outline. Each non-perimeter node
        /// gets its distance to the nearest perimeter node; all values are divided by the largest
        /// and squared, then each node's mMaxNeighbourPerimProximity is set to the largest weight
        /// among its neighbours. Needs mPerimNodes filled by fitPlanesToCurveNetwork. Example:
        /// distances 2 and 4 become 0.5 and 1, then 0.25 and 1.
        /// </summary>
        internal bool calcPointPerimProximity()
        {
            int last = mNodeNetwork.Last + 1;
            double maxDist = 0;
            for (int i = 0; i < last; i++)
            {
                NetworkNode nnode = mNodeNetwork[i];
                if (nnode != null && !nnode.mPerim)
                {
                    Point3d pt = nnode.mPoint;
                    NetworkNode closestCrv = findClosestPerim(pt);
                    double crvDist = closestCrv.mPoint.DistanceTo(pt);
                    nnode.mPerimProximity = crvDist;
                    if (crvDist > maxDist)
                        maxDist = crvDist;
                }
            }
            // With no interior node, or all of them at distance 0, maxDist stays 0; returning
            // false here keeps the division below from running.
            if (maxDist == 0)
                return false;
            // Perimeter nodes are scaled too, using whatever mPerimProximity they already held.
            for(int b = 0; b < last; b++)
            {
                NetworkNode nn = mNodeNetwork[b];
                if(nn != null)
                {
                    nn.mPerimProximity = nn.mPerimProximity / maxDist;
                    nn.mPerimProximity = nn.mPerimProximity * nn.mPerimProximity;
                }
            }
            for (int i = 0; i < last; i++)
            {
                NetworkNode nnode = mNodeNetwork[i];
                if (nnode == null)
                    continue;
                int neighs = nnode.neighbours.Count;
                nnode.mMaxNeighbourPerimProximity = 0;
                for (int j = 0; j < neighs; j++)
                {
                    double perimProx = nnode.neighbours[j].node.mPerimProximity;
                    if (perimProx > nnode.mMaxNeighbourPerimProximity)
                        nnode.mMaxNeighbourPerimProximity = perimProx;
                }
            }
            return true;
        }
        internal List<Curve> networkPolygons()
        {
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            List<Curve> ans = new List<Curve>();
            return getPolyCurve();
        }
        /// <summary>
        /// Builds a mesh with one vertex per network node and a face for each anticlockwise-traced
        /// cell of 3 to 6 edges. Triangles and quads map directly; pentagons split into a triangle
        /// and a quad, hexagons into two quads. Cells with other edge counts add no face, though
        /// their nodes stay as vertices.
        /// </summary>
        internal Mesh networkMesh()
        {
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            Mesh mesh = new Mesh();
            if (!mConnected)
                connectNetwork();
            resetVisit();
            int mLast = mNodeNetwork.Last + 1;
            // meshVertices maps a node slot to its mesh vertex index; faces look it up by mID, so
            // slot and mID must match.
            int[] meshVertices = new int[mLast];
            for (int i = 1; i < mLast; i++)
            {
                NetworkNode nn = mNodeNetwork[i];
                if (nn != null)
                {
                    meshVertices[i] = mesh.Vertices.Count;
                    mesh.Vertices.Add(nn.mPoint);
                }
            }
            // Every walk starts from a RAW gap and marks each gap it uses VISITED, so a cell
            // already traced from one of its gaps is not started again from another.
            for (int i = 1; i < mLast; i++)
            {
                NetworkNode nn = mNodeNetwork[i];
                if (nn != null)
                {
                    int neighs = nn.neighbours.Count;
                    for (int j = 0; j < neighs; j++)
                    {
                        List<int> edgeMeshVertices = new List<int>();
                        if (nn.gap[j] == NeighbourGap.RAW)
                        {
                            List<Curve> edgeCurves = new List<Curve>();
                            NetworkNode lastNN = nn;
                            NeighbourNode neigh = nn.neighbours[j];
                            NetworkNode tempNN = neigh.node;
                            nn.gap[j] = NeighbourGap.VISITED;
                            int numEdges = 1;
                            List<Point3d> vertices = new List<Point3d>();
                            vertices.Add(nn.mPoint);
                            edgeMeshVertices.Add(meshVertices[nn.mID]);
                            while (tempNN.mID != nn.mID)
                            {
                                int nextGap = tempNN.getNextAntiClockwise(lastNN.mID);
                                tempNN.gap[nextGap] = NeighbourGap.VISITED;
                                edgeMeshVertices.Add(meshVertices[tempNN.mID]);
                                vertices.Add(tempNN.mPoint);
                                lastNN = tempNN;
                                tempNN = tempNN.neighbours[nextGap].node;
                                numEdges++;
                            }
                            // Vertex order follows the walk, so every face keeps the turning
                            // direction of the traversal.
                            if (numEdges == 4)
                                mesh.Faces.AddFace(edgeMeshVertices[0], edgeMeshVertices[1], edgeMeshVertices[2], edgeMeshVertices[3]);
                            else if (numEdges == 3)
                                mesh.Faces.AddFace(edgeMeshVertices[0], edgeMeshVertices[1], edgeMeshVertices[2]);
                            else if (numEdges == 5)
                            {
                                // Finds the shortest edge of the pentagon. shortest starts with the
                                // closing edge vertices[4]-vertices[0], which bestVertex 0 stands
                                // for. Any other bestVertex b stands for the edge
                                // vertices[b-1]-vertices[b]. The split keeps that short edge
                                // inside the triangle.
                                double shortest = vertices[0].DistanceTo(vertices[vertices.Count - 1]);
                                int bestVertex = 0;
                                double dist;
                                for (int b = 1; b < vertices.Count; b++)
                                {
                                    dist = vertices[b].DistanceTo(vertices[b - 1]);
                                    if (dist < shortest)
                                    {
                                        shortest = dist;
                                        bestVertex = b;
                                    }
                                }
                                // Short edge vertices[4]-vertices[0]. The value
                                // calcAngleBetweenVectors gives for that edge seen from vertex 1
                                // is compared with the one from vertex 3; the vertex with the
                                // larger value becomes the third corner of the triangle, and the
                                // remaining vertices form the quad on the far side.
                                if (bestVertex == 0)
                                {
                                    Vector3d vec1 = vertices[4] - vertices[1];
                                    Vector3d vec2 = vertices[0] - vertices[1];
                                    dist = BasicOpenNurbs.calcAngleBetweenVectors(vec1, vec2);
                                    vec1 = vertices[4] - vertices[3];
                                    vec2 = vertices[0] - vertices[3];
                                    if (BasicOpenNurbs.calcAngleBetweenVectors(vec1, vec2) > dist)
                                    {
                                        mesh.Faces.AddFace(edgeMeshVertices[0], edgeMeshVertices[3], edgeMeshVertices[4]);
                                        mesh.Faces.AddFace(edgeMeshVertices[0], edgeMeshVertices[1], edgeMeshVertices[2], edgeMeshVertices[3]);
                                    }
                                    else
                                    {
                                        mesh.Faces.AddFace(edgeMeshVertices[0], edgeMeshVertices[1], edgeMeshVertices[4]);
                                        mesh.Faces.AddFace(edgeMeshVertices[1], edgeMeshVertices[2], edgeMeshVertices[3], edgeMeshVertices[4]);
                                    }
                                }
                                else if (bestVertex == 1)
                                {
                                    // Same rule turned by one vertex: short edge
                                    // vertices[0]-vertices[1], seen from vertices 2 and 4.
                                    Vector3d vec1 = vertices[0] - vertices[2];
                                    Vector3d vec2 = vertices[1] - vertices[2];
                                    dist = BasicOpenNurbs.calcAngleBetweenVectors(vec1, vec2);
                                    vec1 = vertices[0] - vertices[4];
                                    vec2 = vertices[1] - vertices[4];
                                    if (BasicOpenNurbs.calcAngleBetweenVectors(vec1, vec2) > dist)
                                    {
                                        mesh.Faces.AddFace(edgeMeshVertices[1], edgeMeshVertices[4], edgeMeshVertices[0]);
                                        mesh.Faces.AddFace(edgeMeshVertices[1], edgeMeshVertices[2], edgeMeshVertices[3], edgeMeshVertices[4]);
                                    }
                                    else
                                    {
                                        mesh.Faces.AddFace(edgeMeshVertices[1], edgeMeshVertices[2], edgeMeshVertices[3]);
                                        mesh.Faces.AddFace(edgeMeshVertices[3], edgeMeshVertices[4], edgeMeshVertices[0], edgeMeshVertices[1]);
                                    }
                                }
                                else if (bestVertex == 2)
                                {
                                    // Short edge vertices[1]-vertices[2], seen from vertices 3 and
                                    // 0; a larger value at vertex 0 gives the triangle 2, 0, 1.
                                    Vector3d vec1 = vertices[1] - vertices[3];
                                    Vector3d vec2 = vertices[2] - vertices[3];
                                    dist = BasicOpenNurbs.calcAngleBetweenVectors(vec1, vec2);
                                    vec1 = vertices[1] - vertices[0];
                                    vec2 = vertices[2] - vertices[0];
                                    if (BasicOpenNurbs.calcAngleBetweenVectors(vec1, vec2) > dist)
                                    {
                                        mesh.Faces.AddFace(edgeMeshVertices[2], edgeMeshVertices[0], edgeMeshVertices[1]);
                                        mesh.Faces.AddFace(edgeMeshVertices[2], edgeMeshVertices[3], edgeMeshVertices[4], edgeMeshVertices[0]);
                                    }
                                    else
                                    {
                                        mesh.Faces.AddFace(edgeMeshVertices[2], edgeMeshVertices[3], edgeMeshVertices[4]);
                                        mesh.Faces.AddFace(edgeMeshVertices[4], edgeMeshVertices[0], edgeMeshVertices[1], edgeMeshVertices[2]);
                                    }
                                }
                                else if (bestVertex == 3)
                                {
                                    // Short edge vertices[2]-vertices[3], seen from vertices 4 and
                                    // 1; a larger value at vertex 1 gives the triangle 3, 1, 2.
                                    Vector3d vec1 = vertices[2] - vertices[4];
                                    Vector3d vec2 = vertices[3] - vertices[4];
                                    dist = BasicOpenNurbs.calcAngleBetweenVectors(vec1, vec2);
                                    vec1 = vertices[2] - vertices[1];
                                    vec2 = vertices[3] - vertices[1];
                                    if (BasicOpenNurbs.calcAngleBetweenVectors(vec1, vec2) > dist)
                                    {
                                        mesh.Faces.AddFace(edgeMeshVertices[3], edgeMeshVertices[1], edgeMeshVertices[2]);
                                        mesh.Faces.AddFace(edgeMeshVertices[3], edgeMeshVertices[4], edgeMeshVertices[0], edgeMeshVertices[1]);
                                    }
                                    else
                                    {
                                        mesh.Faces.AddFace(edgeMeshVertices[3], edgeMeshVertices[4], edgeMeshVertices[0]);
                                        mesh.Faces.AddFace(edgeMeshVertices[0], edgeMeshVertices[1], edgeMeshVertices[2], edgeMeshVertices[3]);
                                    }
                                }
                                else
                                {
                                    // bestVertex 4: short edge vertices[3]-vertices[4], seen from
                                    // vertices 0 and 2; a larger value at vertex 2 gives the
                                    // triangle 4, 2, 3.
                                    Vector3d vec1 = vertices[3] - vertices[0];
                                    Vector3d vec2 = vertices[4] - vertices[0];
                                    dist = BasicOpenNurbs.calcAngleBetweenVectors(vec1, vec2);
                                    vec1 = vertices[3] - vertices[2];
                                    vec2 = vertices[4] - vertices[2];
                                    if (BasicOpenNurbs.calcAngleBetweenVectors(vec1, vec2) > dist)
                                    {
                                        mesh.Faces.AddFace(edgeMeshVertices[4], edgeMeshVertices[2], edgeMeshVertices[3]);
                                        mesh.Faces.AddFace(edgeMeshVertices[4], edgeMeshVertices[0], edgeMeshVertices[1], edgeMeshVertices[2]);
                                    }
                                    else
                                    {
                                        mesh.Faces.AddFace(edgeMeshVertices[4], edgeMeshVertices[0], edgeMeshVertices[1]);
                                        mesh.Faces.AddFace(edgeMeshVertices[1], edgeMeshVertices[2], edgeMeshVertices[3], edgeMeshVertices[4]);
                                    }
                                }
                            }
                            else if (numEdges == 6)
                            {
                                // Hexagon: splits into two quads along one of the long diagonals
                                // 0-3, 1-4 or 2-5. Each one is crossed with the short diagonal
                                // joining the two vertices either side of its far end, and the
                                // diagonal whose crossing point lies nearest the polygon centroid
                                // is used. Closing the loop with vertices[0] leaves indices 0 to 5
                                // unchanged.
                                vertices.Add(vertices[0]);
                                PolylineCurve plCrv = new PolylineCurve(vertices);
                                // A non-planar hexagon is projected onto its fitted plane so
                                // CreatePlanarBreps can build the region whose centroid guides the
                                // split; if fitting fails the points stay as they are.
                                if (!plCrv.IsPlanar())
                                {
                                    Plane plane = Plane.WorldXY;
                                    if (Plane.FitPlaneToPoints(vertices, out plane) != Rhino.Geometry.PlaneFitResult.Failure)
                                    {
                                        for (int a = 0; a < vertices.Count; a++)
                                        {
                                            vertices[a] = plane.ClosestPoint(vertices[a]);
                                        }
                                    }
                                    plCrv = new PolylineCurve(vertices);
                                }
                                Brep[] planarBrep = Brep.CreatePlanarBreps(new CurveList(new List<Curve>() { plCrv }));
                                if (planarBrep != null && planarBrep.Length > 0)
                                {
                                    AreaMassProperties bbx = AreaMassProperties.Compute(planarBrep[0]);
                                    if (bbx != null)
                                    {
                                        Point3d polyCentroid = bbx.Centroid;
                                        // The crossing point is taken on the long diagonal through
                                        // its parameter a1 and measured to the centroid.
                                        Line line = new Line(vertices[0], vertices[3]), shortDiagonal = new Line(vertices[2], vertices[4]);
                                        double closest = double.MaxValue;
                                        double dist;
                                        double a1, b1;
                                        int best = 0;
                                        // A failed intersection leaves closest at MaxValue, so that
                                        // diagonal can never win.
                                        if (Intersection.LineLine(line, shortDiagonal, out a1, out b1))
                                        {
                                            closest = line.PointAt(a1).DistanceTo(polyCentroid);
                                        }
                                        line = new Line(vertices[1], vertices[4]);
                                        shortDiagonal = new Line(vertices[3], vertices[5]);
                                        if (Intersection.LineLine(line, shortDiagonal, out a1, out b1))
                                        {
                                            dist = line.PointAt(a1).DistanceTo(polyCentroid);
                                            if (dist < closest)
                                            {
                                                closest = dist;
                                                best = 1;
                                            }
                                        }
                                        line = new Line(vertices[2], vertices[5]);
                                        shortDiagonal = new Line(vertices[4], vertices[0]);
                                        if (Intersection.LineLine(line, shortDiagonal, out a1, out b1))
                                        {
                                            dist = line.PointAt(a1).DistanceTo(polyCentroid);
                                            if (dist < closest)
                                            {
                                                best = 2;
                                            }
                                        }
                                        if (best == 0)
                                        {
                                            mesh.Faces.AddFace(edgeMeshVertices[0], edgeMeshVertices[1], edgeMeshVertices[2], edgeMeshVertices[3]);
                                            mesh.Faces.AddFace(edgeMeshVertices[3], edgeMeshVertices[4], edgeMeshVertices[5], edgeMeshVertices[0]);
                                        }
                                        else if (best == 1)
                                        {
                                            mesh.Faces.AddFace(edgeMeshVertices[1], edgeMeshVertices[2], edgeMeshVertices[3], edgeMeshVertices[4]);
                                            mesh.Faces.AddFace(edgeMeshVertices[4], edgeMeshVertices[5], edgeMeshVertices[0], edgeMeshVertices[1]);
                                        }
                                        else if (best == 2)
                                        {
                                            mesh.Faces.AddFace(edgeMeshVertices[2], edgeMeshVertices[3], edgeMeshVertices[4], edgeMeshVertices[5]);
                                            mesh.Faces.AddFace(edgeMeshVertices[5], edgeMeshVertices[0], edgeMeshVertices[1], edgeMeshVertices[2]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return mesh;
        }
        /// <summary>
        /// Returns filleted cells as Breps, passing solidThick on to CellFillet.cellFillet; the
        /// overload without solidThick returns curves.
        /// </summary>
        internal List<Brep> networkFillet(double width, double radius, double solidThick, double lenTol, double tol, double angTol)
        {
            return cellNetwokFillet(width, radius, solidThick, lenTol, tol, angTol);
        }
        internal List<Curve> networkFillet(double width, double radius, double lenTol, double tol, double angTol)
        {
            return cellNetwokFillet(width, radius, lenTol, tol, angTol);
        }
        internal List<GeometryBase> networkPatch(bool invert, int maxEdges, bool surface)
        {
            return cellNetwokPatch(invert, maxEdges, surface);
        }
        private List<GeometryBase> cellNetwokPatch(bool invert, int maxFaceEdges, bool surface)
        {
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            List<Curve> ans = new List<Curve>();
            List<GeometryBase> geom = getPatch(invert, maxFaceEdges, surface);
            return geom;
        }
        /// <summary>
        /// Runs CellFillet.cellFillet on each cell's edge curves from getCells and keeps the
        /// non-null results, so the output can hold fewer entries than there are cells.
        /// </summary>
        private List<Curve> cellNetwokFillet(double width, double radius, double lenTol, double tol, double angTol)
        {
            List<Curve> crvs = new List<Curve>();
            List<List<Curve>> cells = getCells(width, radius, tol);
            foreach(List<Curve> x in cells)
            {
                Curve crv = CellFillet.cellFillet(x, width, radius, tol, lenTol, angTol);
                if(crv != null)
                    crvs.Add(crv);
            }
            return crvs;
        }
        private List<Brep> cellNetwokFillet(double width, double radius, double solidThick, double lenTol, double tol, double angTol)
        {
            List<Brep> brps = new List<Brep>();
            List<List<Curve>> cells = getCells(width, radius, tol);
            for(int a = 0; a < cells.Count; a++)
            {
                Brep brp = CellFillet.cellFillet(cells[a], width, radius, tol, solidThick, lenTol, angTol);
                if(brp != null)
                   brps.Add(brp);
            }
            return brps;
        }
        /// <summary>
        /// Collects the edge axis curves of each anticlockwise-traced cell with at most
        /// mMaxFaceEdge edges, one list per cell in walk order. The direction of each curve is not
        /// adjusted here.
        /// </summary>
        private List<List<Curve>> getCells(double width, double radius, double tol)
        {
            if (!mConnected)
                connectNetwork();
            resetVisit();
            List<List<Curve>> ans = new List<List<Curve>>();
            int last = mNodeNetwork.Last + 1;
            for (int a = 1; a < last; a++)
            {
                NetworkNode nn = mNodeNetwork[a];
                if (nn != null)
                {
                    int numNeigh = nn.neighbours.Count;
                    for (int b = 0; b < numNeigh; b++)
                    {
                        if (nn.gap[b] == NeighbourGap.RAW)
                        {
                            List<Curve> crvs = new List<Curve>();
                            NetworkNode lastNN = nn;
                            NeighbourNode neigh = nn.neighbours[b];
                            NetworkNode tempNN = neigh.node;
                            nn.gap[b] = NeighbourGap.VISITED;
                            // A made-up perimeter edge with mElemID 0 has no element in slot 0,
                            // so a straight line between its nodes stands in for its axis.
                            Curve crv = edgeAxis(neigh.mElemID, nn.mPoint, tempNN.mPoint);
                            int numEdges = 1;
                            crvs.Add(crv);
                            while (tempNN.mID != nn.mID)
                            {
                                // Anticlockwise turning, as in networkMesh, getPolyCurve and
                                // patchCell, so these methods trace cells the same way;
                                // fitPlanesToCurveNetwork turns clockwise instead.
                                int nextGap = tempNN.getNextAntiClockwise(lastNN.mID);
                                tempNN.gap[nextGap] = NeighbourGap.VISITED;
                                crv = edgeAxis(tempNN.neighbours[nextGap].mElemID, tempNN.mPoint, tempNN.neighbours[nextGap].node.mPoint);
                                crvs.Add(crv);
                                lastNN = tempNN;
                                tempNN = tempNN.neighbours[nextGap].node;
                                numEdges++;
                            }
                            if(numEdges <= mMaxFaceEdge)
                                ans.Add(crvs);
                        }
                    }
                }
            }
            return ans;
        }
        /// <summary>
        /// Returns the axis of the element behind an edge, or a straight line from 'from' to 'to'
        /// when that element slot holds no element.
        /// </summary>
        private Curve edgeAxis(int elemID, Point3d from, Point3d to)
        {
            StructElem elem = mStructModel.mDatabase.mArrElements[elemID];
            if (elem != null)
                return elem.SweepAxis;
            return new LineCurve(from, to);
        }
        /// <summary>
        /// Like getCells, but each cell becomes one PolyCurve. Each axis is duplicated before it
        /// may be reversed, since Reverse works in place, and is turned so it starts at the node
        /// the walk is leaving; appended in walk order, the segments then run head to tail around
        /// the cell.
        /// </summary>
        private List<Curve> getPolyCurve()
        {
            if (!mConnected)
                connectNetwork();
            resetVisit();
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            List<Curve> ans = new List<Curve>();
            int last = mNodeNetwork.Last + 1;
            for (int a = 1; a < last; a++)
            {
                NetworkNode nn = mNodeNetwork[a];
                if (nn != null)
                {
                    int numNeigh = nn.neighbours.Count;
                    for (int b = 0; b < numNeigh; b++)
                    {
                        if (nn.gap[b] == NeighbourGap.RAW)
                        {
                            PolyCurve pc = new PolyCurve();
                            NetworkNode lastNN = nn;
                            NeighbourNode neigh = nn.neighbours[b];
                            NetworkNode tempNN = neigh.node;
                            nn.gap[b] = NeighbourGap.VISITED;
                            Curve crv = edgeAxis(neigh.mElemID, nn.mPoint, tempNN.mPoint).DuplicateCurve();
                            int numEdges = 1;
                            if (crv.PointAtStart.DistanceTo(nn.mPoint) > crv.PointAtEnd.DistanceTo(nn.mPoint))
                                crv.Reverse();
                            pc.Append(crv);
                            while (tempNN.mID != nn.mID)
                            {
                                int nextGap = tempNN.getNextAntiClockwise(lastNN.mID);
                                tempNN.gap[nextGap] = NeighbourGap.VISITED;
                                crv = edgeAxis(tempNN.neighbours[nextGap].mElemID, tempNN.mPoint, tempNN.neighbours[nextGap].node.mPoint).DuplicateCurve();
                                if (crv.PointAtStart.DistanceTo(tempNN.mPoint) > crv.PointAtEnd.DistanceTo(tempNN.mPoint))
                                    crv.Reverse();
                                pc.Append(crv);
                                lastNN = tempNN;
                                tempNN = tempNN.neighbours[nextGap].node;
                                numEdges++;
                            }
                            if(numEdges <= mMaxFaceEdge)
                                ans.Add(pc);
                        }
                    }
                }
            }
            return ans;
        }        
        /// <summary>
        /// Fills every other cell: for each node, patchCell is started on gap 0 with fill set to
        /// invert, so invert chooses whether the first cell reached from a node is filled or left
        /// open.
        /// </summary>
        private List<GeometryBase> getPatch(bool invert, int maxFaceEdge, bool surface)
        {
            if (!mConnected)
                connectNetwork();
            resetVisit();
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            List<GeometryBase> ans = new List<GeometryBase>();
            int last = mNodeNetwork.Last + 1;
            for (int a = 1; a < last; a++)
            {
                NetworkNode nn = mNodeNetwork[a];
                if (nn != null)
                {
                    patchCell(nn, 0, invert, maxFaceEdge, ref ans, surface);
                }
            }
            return ans;
        }
        /// <summary>
        /// Recursive checkerboard walk. A RAW gap opens one cell, which is traced anticlockwise
        /// and, when fill is set, turned into geometry if it has at most mMaxFaceEdge edges. From
        /// each node reached, the gap after the one used, wrapping to 0, is patched with the
        /// opposite fill, and so is the next gap of nnode itself. A gap that is not RAW ends the
        /// branch at once.
        /// </summary>
        private void patchCell(NetworkNode nnode, int gap, bool fill, int maxFaceEdge, ref List<GeometryBase> cells, bool surface)
        {
            if (nnode.gap[gap] != NeighbourGap.RAW)
                return;
            NetworkNode lastNN = nnode;
            NeighbourNode neigh = nnode.neighbours[gap];
            NetworkNode tempNN = neigh.node;
            nnode.gap[gap] = NeighbourGap.VISITED;
            List<NetworkNode> ns = new List<NetworkNode>();
            List<int> ints = new List<int>();
            if (fill)
            {
                int numEdges = 1;
                List<Curve> crvs = new List<Curve>();
                Curve crv = edgeAxis(neigh.mElemID, nnode.mPoint, tempNN.mPoint);
                crvs.Add(crv);
                while (tempNN.mID != nnode.mID)
                {
                    int nextGap = tempNN.getNextAntiClockwise(lastNN.mID);
                    ns.Add(tempNN);
                    if (nextGap == tempNN.neighbours.Count - 1)
                        ints.Add(0);
                    else
                        ints.Add(nextGap + 1);
                    tempNN.gap[nextGap] = NeighbourGap.VISITED;
                    crv = edgeAxis(tempNN.neighbours[nextGap].mElemID, tempNN.mPoint, tempNN.neighbours[nextGap].node.mPoint);
                    crvs.Add(crv);
                    lastNN = tempNN;
                    tempNN = tempNN.neighbours[nextGap].node;
                    numEdges++;
                }
                if (numEdges <= mMaxFaceEdge)
                {
                    // With surface set the cell becomes an edge surface; otherwise its edges are
                    // joined and the first joined curve is kept.
                    if (surface)
                    {
                        // Two to four edge curves go straight to CreateEdgeSurface, which accepts
                        // that many edges.
                        if(numEdges < 5)
                        {
                            Brep brp = Brep.CreateEdgeSurface(crvs);
                            if (brp != null)
                                cells.Add(brp);
                        }
                        else
                        {
                            // Larger cells are grouped into four sides. The remainder goes to the
                            // first sides: 6 edges gives perSide 1 and rem 2, so the sides hold 2, 2,
                            // 1 and 1 edges. Groups of two or more are joined, and only the first
                            // joined piece is kept.
                            int rem = 0;
                            int perSide = Math.DivRem(numEdges, 4, out rem);
                            List<Curve> newCrvs = new List<Curve>();
                            int idx = 0;
                            for(int a = 0; a < 4; a++)
                            {
                                int sideEdges = perSide;
                                if (a < rem)
                                    sideEdges++;
                                if(sideEdges < 2)
                                    newCrvs.Add(crvs[idx++]);
                                else
                                {
                                    List<Curve> sideCrvs = new List<Curve>();
                                    for (int b = 0; b < sideEdges; b++)
                                    {
                                        sideCrvs.Add(crvs[idx++]);
                                    }
                                    newCrvs.Add(Curve.JoinCurves(sideCrvs)[0]);
                                }
                            }
                            Brep brp = Brep.CreateEdgeSurface(newCrvs);
                            if (brp != null)
                                cells.Add(brp);
                        }
                    }
                    else
                        cells.Add(Curve.JoinCurves(crvs)[0]);
                }
                // All gaps of this cell are VISITED before the recursion, so no recursive call can
                // start this cell again.
                for (int a = 0; a < ns.Count; a++)
                    patchCell(ns[a], ints[a], false, maxFaceEdge, ref cells, surface);
            }
            else
            {
                // Open cell: traced only to mark its gaps and to gather the starting gaps of the
                // cells around it, which are then patched as filled.
                while (tempNN.mID != nnode.mID)
                {
                    int nextGap = tempNN.getNextAntiClockwise(lastNN.mID);
                    ns.Add(tempNN);
                    if (nextGap == tempNN.neighbours.Count - 1)
                        ints.Add(0);
                    else
                        ints.Add(nextGap + 1);
                    tempNN.gap[nextGap] = NeighbourGap.VISITED;
                    lastNN = tempNN;
                    tempNN = tempNN.neighbours[nextGap].node;
                }
                for (int a = 0; a < ns.Count; a++)
                    patchCell(ns[a], ints[a], true, maxFaceEdge, ref cells, surface);
            }
            // Moves round nnode to its next gap, wrapping to 0, with the opposite fill, so cells
            // met one after another around a node alternate.
            if (gap == nnode.neighbours.Count - 1)
                patchCell(nnode, 0, !fill, maxFaceEdge, ref cells, surface);
            else
                patchCell(nnode, gap + 1, !fill, maxFaceEdge, ref cells, surface);
        }
        /// <summary>
        /// Draws a normal line of length len at each node with exactly four neighbours. Neighbours
        /// 0 and 2, and 1 and 3, are paired; the mean of the two unit vectors toward a pair points
        /// to the inner side of the bend through that node and is turned to a non-negative Z. The
        /// two pair results are averaged, turned upward again and added to the active document as a
        /// LineCurve. Returns true.
        /// </summary>
        internal bool drawNormals(double len)
        {
            int lst = mNodeNetwork.Last + 1;
            for (int a = 0; a < lst; a++)
            {
                NetworkNode nn = mNodeNetwork[a];
                if (nn == null)
                    continue;
                else if (nn.neighbours.Count == 4)
                {
                    Point3d pt = nn.mPoint;
                    Vector3d v0 = nn.neighbours[0].node.mPoint - pt, v1 = nn.neighbours[2].node.mPoint - pt;
                    Vector3d v2 = nn.neighbours[1].node.mPoint - pt, v3 = nn.neighbours[3].node.mPoint - pt;
                    v0.Unitize();
                    v1.Unitize();
                    v2.Unitize();
                    v3.Unitize();
                    Vector3d nv0 = (v0 + v1) / 2, nv1 = (v2 + v3) / 2;
                    nv0.Unitize();
                    nv1.Unitize();
                    if (nv0.Z < 0)
                        nv0.Reverse();
                    if (nv1.Z < 0)
                        nv1.Reverse();
                    Vector3d v = (nv0 + nv1) / 2;
                    v.Unitize();
                    if (v.Z < 0)
                        v.Reverse();
                    RhinoDoc.ActiveDoc.Objects.AddCurve(new LineCurve(pt, pt + v * len));
                }
            }
            return true;
        }
        /// <summary>
        /// Rebuilds mNodeNetwork with a local plane per node. The centre of the nodes' bounding box
        /// is found first; then each node's distinct neighbours come from getConnectedNodes on its
        /// elements, and a plane fitted to the node and its neighbours is oriented by that centre
        /// and moved onto the node. Links are added only once every node exists, and each node
        /// finally gets a gap array one longer than its neighbour list.
        /// </summary>
        private void prepareNetworkFillet()
        {
            Transform xform = Transform.Identity;
            double mtol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, angleTol = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
            int count, a;
            int last = mStructModel.mDatabase.mArrNodes.Last;
            mNodeNetwork = new StructureArray<NetworkNode>(null,last + 1);
            a = 0;
            StructNode node = null;
            while (a <= last)
            {
                node = mStructModel.mDatabase.mArrNodes[a];
                if (node != null)
                {
                    break;
                }
                a++;
            }
            // The first non-null node seeds the box limits; the scan below resumes after it.
            Point3d pt = node.mPoint;
            double xMin = pt.X, xMax = pt.X, yMin = pt.Y, yMax = pt.Y, zMin = pt.Z, zMax = pt.Z;
            a++;
            while (a <= last)
            {
                node = mStructModel.mDatabase.mArrNodes[a];
                if (node != null)
                {
                    pt = node.mPoint;
                    if (pt.X < xMin)
                        xMin = pt.X;
                    else if (pt.X > xMax)
                        xMax = pt.X;
                    if (pt.Y < yMin)
                        yMin = pt.Y;
                    else if (pt.Y > yMax)
                        yMax = pt.Y;
                    if (pt.Z < zMin)
                        zMin = pt.Z;
                    else if (pt.Z > zMax)
                        zMax = pt.Z;
                }
                a++;
            }
            Point3d centroid = new Point3d((xMin + xMax) / 2, (yMin + yMax) / 2, (zMin + zMax) / 2);
            List<int>[] neighbourNodes = new List<int>[last + 1];
            List<int>[] neighbourEdges = new List<int>[last + 1];
            a = 0;
            while (a <= last)
            {
                node = mStructModel.mDatabase.mArrNodes[a];
                if (node != null)
                {
                    Point3d nodePt = node.mPoint;
                    count = node.mElementsConnected.Count;
                    // conn and eges run in step: a neighbour reached through several elements is
                    // kept once, with the ID of the first element that reached it.
                    List<int> conn = new List<int>(), eges = new List<int>();
                    for (int b = 0; b < count; b++)
                    {
                        StructElem elem = mStructModel.mDatabase.mArrElements[node.mElementsConnected[b]];
                        if (elem != null)
                        {
                            List<int> ns = elem.getConnectedNodes(a);
                            for (int c = 0, l = ns.Count; c < l; c++)
                                if (!conn.Contains(ns[c]))
                                {
                                    conn.Add(ns[c]);
                                    eges.Add(elem.mID);
                                }
                        }
                    }
                    neighbourNodes[a] = conn;
                    neighbourEdges[a] = eges;
                    List<Point3d> planePts = new List<Point3d>();
                    count = conn.Count;
                    for (int b = 0; b < count; b++)
                    {
                        node = mStructModel.mDatabase.mArrNodes[conn[b]];
                        if (node != null)
                        {
                            pt = node.mPoint;
                            if (pt != Point3d.Unset)
                                planePts.Add(pt);
                        }
                    }
                    planePts.Add(nodePt);
                    Plane plane;
                    Plane.FitPlaneToPoints(planePts, out plane);
                    // If stepping along +Z moves away from the box centre, the plane is flipped so
                    // its Z axis points toward that centre. Example: centre at the origin, node at
                    // (0,0,5), Z (0,0,1): the distances are 6 and 4, so Z becomes (0,0,-1).
                    if (centroid.DistanceTo(nodePt + plane.ZAxis) > centroid.DistanceTo(nodePt - plane.ZAxis))
                        plane.Flip();
                    // The origin is moved to the node only after the fit, which used the
                    // neighbours' points as well.
                    plane.Origin = nodePt;
                    NetworkNode nn = new NetworkNode(a, nodePt);
                    nn.mLocPlane = plane;
                    mNodeNetwork[a] = nn;
                }
                a++;
            }
            // Second pass: every NetworkNode now exists, so each neighbour lookup by slot finds
            // its node.
            a = 0;
            while (a <= last)
            {
                node = mStructModel.mDatabase.mArrNodes[a];
                NetworkNode nn = mNodeNetwork[a];
                if (node != null)
                {
                    List<int> ns = neighbourNodes[a], edges = neighbourEdges[a];
                    count = ns.Count;
                    for (int b = 0; b < count; b++)
                    {
                        NetworkNode neighbour = mNodeNetwork[ns[b]];
                        nn.addNeighbourLocalPlane(neighbour, edges[b]);
                    }
                }
                a++;
            }
            last = mNodeNetwork.Last;
            for (a = 0; a <= last; a++)
            {
                if (mNodeNetwork[a] != null)
                {
                    // Gap arrays are replaced after all links are in place, sized one longer than
                    // the neighbour count.
                    mNodeNetwork[a].gap = new NeighbourGap[mNodeNetwork[a].neighbours.Count + 1];
                }
            }
        }
        /// <summary>
        /// Returns one point per node slot, moved by offset along the node's mNormal with the sign
        /// set by the normal's Z: a normal pointing up is used as is, one pointing down is
        /// reversed. Example: normal (0,0,-1) and offset 2 give a point 2 above the node. Empty
        /// slots get Point3d.Unset; nodes whose normal is not valid keep the default (0,0,0).
        /// </summary>
        internal Point3d[] offsetGrid(double offset)
        {
            List<LineCurve> crvsDown = new List<LineCurve>();
            int last = mNodeNetwork.Last + 1;
            Point3d[] pts = new Point3d[last];
            for (int a = 0; a < last; a++)
            {
                NetworkNode nn = mNodeNetwork[a];
                if (nn == null)
                    pts[a] = Point3d.Unset;
                else if(nn.mNormal.IsValid)
                {
                    if (offset > 0)
                    {
                        if (nn.mNormal.Z >= 0)
                            pts[a] = nn.mPoint + (nn.mNormal * offset);
                        else
                            pts[a] = nn.mPoint - (nn.mNormal * offset);
                    }
                    else
                    {
                        if (nn.mNormal.Z >= 0)
                            pts[a] = nn.mPoint + (nn.mNormal * offset);
                        else
                            pts[a] = nn.mPoint - (nn.mNormal * offset);
                    }
                }
            }
            return pts;
        }
        internal void deformNetwork(StructureAnalysisModel model, string lcTitle)
        {
        }
    }
}
