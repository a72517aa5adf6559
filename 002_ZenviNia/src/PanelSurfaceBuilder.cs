/*
 * Turns the beams of a structural model into a graph of nodes and edges, then traces the closed
 * loops of that graph to build panels: planar Breps, mesh faces, joined or offset boundary curves,
 * edge surfaces and per-loop edge segment lists. A constructor either wraps an existing model or
 * copies selected beams and their end nodes into a new one. calcGraph then links nodes along
 * elements and has each node sort its neighbours by angle, optionally first closing dangling
 * chains with synthetic edges whose element index is 0. Each extraction method builds the graph on
 * demand, resets Processed edge flags, and walks every still-Available directed edge around its
 * loop, marking edges Processed so each loop is traced once. Several tracers drop loops longer
 * than MaxLoopLength. ExtractPlanarBreps instead marks such loops as boundary and collects their
 * nodes in OpenNodes, which ComputeNodeWeights needs for its distance weights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using ZenviNia.Structure;
using ZenviNia.Structure.Elements;
using ZenviNia.Geometry;

internal class PanelSurfaceBuilder {
  internal Polyline OutlinePolyline;
  internal Curve SourceCurve = null;
  internal int SampleCount;
  /// <summary>
  /// Model whose Database nodes and elements feed the graph. The first constructor shares the
  /// caller's model, while the second fills a new one.
  /// </summary>
  internal StructureModel AnalysisModel = null;
  /// <summary>
  /// Graph nodes indexed by the node's slot in AnalysisModel.Database.Nodes. Empty slots stay null,
  /// and every loop over this array checks for that.
  /// </summary>
  internal StructureArray<SurfaceNode2> GraphNodes = new StructureArray<SurfaceNode2>(null, 0);
  /// <summary>
  /// Nodes on loops that ExtractPlanarBreps rejected as too long or too short. ComputeNodeWeights
  /// measures distances to these nodes and returns false when it finds none.
  /// </summary>
  internal List<SurfaceNode2> OpenNodes = new List<SurfaceNode2>();
  internal SurfaceNode2 CurrentNode = null;
  /// <summary>
  /// IncludeAllElements lets dummy-flagged elements become edges as well. RecordLabels turns on the
  /// pass in calcGraph that closes dangling chains. IsGraphBuilt tells the extractors whether
  /// calcGraph still has to run.
  /// </summary>
  internal bool IncludeAllElements, IsGraphBuilt = false, IsPrepared = false, IsClassified = false, RecordLabels = false;
  /// <summary>
  /// Loop-length limit counted in edges, taken from maxRing; it also bounds how many steps
  /// buildFreeRing walks.
  /// </summary>
  internal double MaxLoopLength;
  internal Plane WorkingPlane;
  internal double UnitScale = 1.0 * ZenviNia.SolviFen.SolviFen.mScaleToCAD;

  /// <summary>
  /// Uses the given model directly, so graph building reads the caller's nodes and elements. With
  /// createGraph false, the first extraction call builds the graph instead.
  /// </summary>
  internal PanelSurfaceBuilder(StructureAnalysisModel s, bool includeSecondaryBeams, bool createGraph, bool freeRing, int maxRing) {
    AnalysisModel = s;
    IncludeAllElements = includeSecondaryBeams;
    RecordLabels = freeRing;
    MaxLoopLength = maxRing;
    if( createGraph)
      calcGraph();
  }
  /// <summary>
  /// Builds a separate model holding only the given beams and their end nodes, so loops are traced
  /// over that subset alone.
  /// </summary>
  internal PanelSurfaceBuilder(List<IStructBeam> beams, StructureAnalysisModel s, bool includeSecondaryBeams, bool createGraph, bool freeRing, int maxRing) {
    // The new model reuses the source's settings but starts empty, so each ID below is looked up
    // in s and its item added here.
    AnalysisModel = new StructureAnalysisModel(s.Database.Settings);
    IncludeAllElements = includeSecondaryBeams;
    MaxLoopLength = maxRing;
    RecordLabels = freeRing;
    for (int x = 0; x < beams.Count; x++) {
      StructElem me = s.Database.Elements[beams[x].ID];
      me = new StructElem(me);
      // Only the two end node ids are taken. A node is added only while its slot in the new model
      // is still empty, so a node shared by two beams is added once.
      int id = me.nodeIds[0];
      if (AnalysisModel.Database.Nodes[id] == null) {
        StructNode node = new StructNode(s.Database.Nodes[id]);
        AnalysisModel.Database.Nodes.Add(node);
      }
      id = me.nodeIds[1];
      if (AnalysisModel.Database.Nodes[id] == null) {
        StructNode node = new StructNode(s.Database.Nodes[id]);
        AnalysisModel.Database.Nodes.Add(node);
      }
      AnalysisModel.Database.Elements.Add(me);
    }
    if( createGraph)
      calcGraph();
  }
  /// <summary>
  /// Fills GraphNodes from the model, links node pairs along each element, and sorts every node's
  /// neighbours by angle. Always returns true.
  /// </summary>
  private bool calcGraph() {
    IsGraphBuilt = true;
    // Last is treated as the highest used slot, so the graph array gets Last + 1 entries.
    int lastNodeId = AnalysisModel.Database.Nodes.Last;

    GraphNodes = new StructureArray<SurfaceNode2>(null, lastNodeId + 1);
    for (int x = 0; x <= lastNodeId; x++) {
      StructNode node = AnalysisModel.Database.Nodes[x];
      if (node != null)
        GraphNodes[x] = new SurfaceNode2(node.objectId, node.Coordinates);
    }

    // Element slots are read from 1 upward; slot 0 is not read.
    int count = AnalysisModel.Database.Elements.Last;
    for (int x = 1; x <= count; x++) {
      StructElem me = AnalysisModel.Database.Elements[x];
      if (me != null) {
        // Dummy elements become edges only when IncludeAllElements is set.
        if (!me.dummyFlag || IncludeAllElements) {
          SurfaceNode2 first = null, second = null;
          int y;
          // For a straight element y stays 1, so the link below joins nodeIds[0] and nodeIds[1].
          if (!me.IsCurve())
            y = 1;
          else {
            // A curved element links each consecutive pair of its node ids. Afterwards y equals
            // the last index, so the code below also joins the first and last ids. Example:
            // nodeIds {4, 7, 9} gives links 4-7, 7-9 and 4-9.
            for (y = 0; y < me.nodeIds.Length - 1; y++) {
              first = GraphNodes[me.nodeIds[y]];
              second = GraphNodes[me.nodeIds[y + 1]];
              if (first != null && second != null) {
                // Links are stored in both directions and tagged with the element's objectId,
                // which the tracers later use to fetch the element's curve.
                first.AddNeighborIfNew(second, me.objectId);
                second.AddNeighborIfNew(first, me.objectId);
              }
            }
          }
          first = GraphNodes[me.nodeIds[0]];
          second = GraphNodes[me.nodeIds[y]];
          if (first != null && second != null) {
            first.AddNeighborIfNew(second, me.objectId);
            second.AddNeighborIfNew(first, me.objectId);
          }
        }
      }
    }
    count = GraphNodes.Last;
    List<int> adjIDs = new List<int>();

    List<int> nbrIDs = null;
    // With RecordLabels set, nodes are sorted once and dangling ends are closed with synthetic
    // edges. The IsSorted flags are then cleared, so the final pass sorts again with the new edges
    // included.
    if (RecordLabels) {
      // Sorting spreads breadth-first. Each unsorted node's returned neighbour ids are queued in
      // adjIDs. Every queued node that is still unsorted is then sorted and adds the ids that are
      // not yet queued.
      for (int x = 0; x <= count; x++) {
        SurfaceNode2 g = GraphNodes[x];
        if (g != null && !g.IsSorted) {
          nbrIDs = g.SortByAngle();
          if (nbrIDs != null) {
            adjIDs.AddRange(nbrIDs);
            // adjIDs grows inside this loop, and the condition rereads Count, so the walk keeps
            // going until the queue stops growing.
            for (int y = 0; y < adjIDs.Count; y++) {
              g = GraphNodes[adjIDs[y]];
              if (g != null && !g.IsSorted) {
                nbrIDs = g.SortByAngle();
                if (nbrIDs != null) {
                  for (int yy = 0; yy < nbrIDs.Count; yy++) {
                    if (!adjIDs.Contains(nbrIDs[yy]))
                      adjIDs.Add(nbrIDs[yy]);
                  }
                }
              }
            }
          }
        }
      }

      string ringstring = "";
      for (int x = 0; x <= count; x++) {
        SurfaceNode2 g = GraphNodes[x];
        if (g != null) {
          // A node with one neighbour is a dangling end; buildFreeRing may link it to another such
          // end.
          if (g.Neighbors.Count == 1) {
            ringstring += buildFreeRing(g, 0);
          }
          // Cleared on every node so that the final pass sorts again.
          g.IsSorted = false;
        }
      }
      ringstring += StringTable.GetString(742);
    }

    // Same breadth-first sorting as above. It is the only sorting pass when RecordLabels is false.
    for (int x = 0; x <= count; x++) {
      SurfaceNode2 g = GraphNodes[x];
      if (g != null && !g.IsSorted) {
        nbrIDs = g.SortByAngle();
        if (nbrIDs != null) {
          adjIDs.AddRange(nbrIDs);
          for (int y = 0; y < adjIDs.Count; y++) {
            g = GraphNodes[adjIDs[y]];
            if (g != null && !g.IsSorted) {
              nbrIDs = g.SortByAngle();
              if (nbrIDs != null) {
                for (int yy = 0; yy < nbrIDs.Count; yy++) {
                  if (!adjIDs.Contains(nbrIDs[yy]))
                    adjIDs.Add(nbrIDs[yy]);
                }
              }
            }
          }
        }
      }
    }
    return true;
  }

  /// <summary>
  /// Starts at dangling node n and walks from its single neighbour. At each node it takes
  /// FindNextNeighbor relative to the node it came from. It stops at a node with at most one
  /// neighbour or after MaxLoopLength steps. If that end is a different node within the limit, the
  /// method first recurses from the end node and then joins the end to n by a synthetic edge.
  /// Returns the visited ids, each followed by a separator string.
  /// </summary>
  private string buildFreeRing(SurfaceNode2 n, int nbrEdge) {
    string s = "";
    int id = n.Neighbors[0].Node.FindNextNeighbor(n.objectId);

    SurfaceNode2 nbr = n.Neighbors[0].Node.Neighbors[id].Node, lastNbr = n.Neighbors[0].Node;
    int level = 1;
    // level counts steps. Example: with MaxLoopLength 4, the loop stops when level reaches 5 after
    // four steps, and the check below then rejects the end node.
    while (nbr.Neighbors.Count > 1 && level <= MaxLoopLength) {
      level++;
      id = nbr.FindNextNeighbor(lastNbr.objectId);
      lastNbr = nbr;
      nbr = nbr.Neighbors[id].Node;
    }

    if (nbr.objectId != n.objectId && level <= MaxLoopLength) {

      // Recurses from the far end unless it is the original start. The first call passes n's id as
      // nbrEdge, and deeper calls pass the same id on, so the chain stops when it comes back.
      if (nbr.objectId != nbrEdge) {
        if (nbrEdge > 0)
          s += buildFreeRing(nbr, nbrEdge);
        else
          s += buildFreeRing(nbr, n.objectId);
      }

      // Index 0 marks an edge that has no element. The tracers draw such an edge as a straight
      // LineCurve between the two nodes.
      n.AddNeighborIfNew(nbr, 0);
      nbr.AddNeighborIfNew(n, 0);
    }
    // Set whether or not a link was made; ComputeNodeWeights then skips this node.
    n.IsVisited = true;
    return s + n.objectId.ToString() + StringTable.GetString(603);
  }

  /// <summary>
  /// Turns Processed edge flags back to Available so that a new trace can walk all edges again.
  /// Boundary flags set by ExtractPlanarBreps stay, so later tracers, which start only from
  /// Available edges, skip those edges. Slot 0 is skipped, as in the tracers.
  /// </summary>
  internal bool ResetEdgeStates() {
    int count = GraphNodes.Last + 1;
    for (int x = 1; x < count; x++) {
      SurfaceNode2 g = GraphNodes[x];
      if (g != null) {
        int graphItems = g.Neighbors.Count;
        for (int y = 0; y < graphItems; y++) {
          if (g.SortedEdges[y] == global::EdgeSegment.Processed)
            g.SortedEdges[y] = global::EdgeSegment.Available;
        }
      }
    }
    return true;
  }


  /// <summary>
  /// Linear search over all graph slots. The first non-null node seeds the minimum, ties keep the
  /// earlier node, and a graph with no nodes gives null.
  /// </summary>
  private SurfaceNode2 findClosestNode(Point3d point) {
    int x = 0;
    int count = GraphNodes.Last + 1;
    while (x < count && GraphNodes[x] == null)
      x++;
    if (x >= count)
      return null;
    SurfaceNode2 g = GraphNodes[x];
    double dist = point.DistanceTo(g.Coordinates);
    for (; x < count; x++) {
      if (GraphNodes[x] != null) {
        double test = point.DistanceTo(GraphNodes[x].Coordinates);
        if (test < dist) {
          g = GraphNodes[x];
          dist = test;
        }
      }
    }
    return g;
  }

  /// <summary>
  /// Same search, limited to OpenNodes; it returns null when that list holds no node.
  /// </summary>
  private SurfaceNode2 findClosestRelevantNode(Point3d point) {
    int x = 0;
    int count = OpenNodes.Count;
    while (x < count && OpenNodes[x] == null)
      x++;
    if (x >= count)
      return null;
    SurfaceNode2 g = OpenNodes[x];
    double dist = point.DistanceTo(g.Coordinates);
    for (; x < count; x++) {
      if (OpenNodes[x] != null) {
        double test = point.DistanceTo(OpenNodes[x].Coordinates);
        if (test < dist) {
          g = OpenNodes[x];
          dist = test;
        }
      }
    }
    return g;
  }


  /// <summary>
  /// Traces every face loop once and makes a planar Brep for each accepted loop. Rejected loops are
  /// recorded as open boundary for ComputeNodeWeights.
  /// </summary>
  internal List<Brep> ExtractPlanarBreps(double tolerance) {
    if (!IsGraphBuilt)
      calcGraph();
    List<Brep> result = new List<Brep>();
    ResetEdgeStates();
    int count = GraphNodes.Last + 1;
    for (int x = 1; x < count; x++) {
      SurfaceNode2 g = GraphNodes[x];
      if (g != null) {
        int graphItems = g.Neighbors.Count;
        // Dangling nodes never start a loop, though a loop may pass through them.
        if (graphItems == 1)
          continue;
        // Each Available directed edge starts one loop. Marking edges Processed as they are walked
        // keeps the same loop from being traced again from another of its nodes.
        for (int y = 0; y < graphItems; y++) {
          if (g.SortedEdges[y] == global::EdgeSegment.Available) {
            List<SurfaceNode2> gl = new List<SurfaceNode2>();
            List<int> indeces = new List<int>();
            List<Point3d> pl = new List<Point3d>();
            SurfaceNode2 last = g;
            pl.Add(g.Coordinates);
            SurfaceNode2 nbr = g.Neighbors[y].Node;
            g.SortedEdges[y] = global::EdgeSegment.Processed;
            int edges = 1;
            gl.Add(g);
            indeces.Add(y);

            while (nbr.objectId != g.objectId) {
              pl.Add(nbr.Coordinates);
              // Uses FindPreviousNeighbor, where the other tracers use FindNextNeighbor. indeces
              // records, for each node in gl, which of its edges belongs to this loop.
              int id = nbr.FindPreviousNeighbor(last.objectId);
              nbr.SortedEdges[id] = global::EdgeSegment.Processed;
              gl.Add(nbr);
              indeces.Add(id);
              last = nbr;
              nbr = nbr.Neighbors[id].Node;
              edges++;
            }

            // Loops above MaxLoopLength or under two edges become boundary. Their edges are
            // flagged Boundary so later tracers skip them, their nodes are marked visited and
            // queued in OpenNodes, and each node's Branches hold its cyclic predecessor and
            // successor. Example: for loop A, B, C, node B gets branches A and C, and A gets C and
            // B.
            if (edges > MaxLoopLength || edges < 2) {
              for (int x2 = 0; x2 < gl.Count; x2++) {
                SurfaceNode2 x2g = gl[x2];
                x2g.SortedEdges[indeces[x2]] = global::EdgeSegment.Boundary;
                x2g.IsVisited = true;
                OpenNodes.Add(x2g);
                if (x2 > 0)
                  x2g.Branches[0] = gl[x2 - 1];
                else
                  x2g.Branches[0] = gl[gl.Count - 1];

                if (x2 + 1 < gl.Count)
                  x2g.Branches[1] = gl[x2 + 1];
                else
                  x2g.Branches[1] = gl[0];
              }
            } else {
              // Closes the polygon and projects every point onto the best-fit plane, so that
              // CreatePlanarBreps receives a flat curve. Example: a triangle gives four points,
              // the last equal to the first.
              pl.Add(g.Coordinates);
              Plane p;
              Plane.FitPlaneToPoints(pl, out p);

              for (int x2 = 0; x2 < pl.Count; x2++)
                pl[x2] = p.ClosestPoint(pl[x2]);

              Polyline pline = new Polyline(pl);

              Brep[] breps = Brep.CreatePlanarBreps(new CurveList(new Curve[] { new PolylineCurve(pline) }), tolerance);
              if (breps != null) {
                // Only the first Brep is kept. Its area centroid is stored in each loop node's
                // Points entry at the index of the edge the loop used there.
                result.Add(breps[0]);
                AreaMassProperties amp = AreaMassProperties.Compute(breps[0]);
                Point3d cen = amp.Centroid;
                for (int x2 = 0; x2 < gl.Count; x2++) {
                  gl[x2].Points[indeces[x2]] = cen;
                }
              }
            }
          }
        }
      }
    }
    return result;
  }

  /// <summary>
  /// Weights each node by its distance to the nearest open boundary node, then spreads the weights
  /// to neighbours. ExtractPlanarBreps must run first to fill OpenNodes and IsVisited. Returns
  /// false if no open node is found or every distance is zero.
  /// </summary>
  internal bool ComputeNodeWeights() {
    int count = GraphNodes.Last + 1;
    double maxEdgeDistanceFromNbr = 0;
    for (int y = 0; y < count; y++) {
      SurfaceNode2 g = GraphNodes[y];
      // Nodes with IsVisited set are not measured. These are nodes on rejected loops, or dangling
      // ends handled by buildFreeRing.
      if (g != null && !g.IsVisited) {
        Point3d p = g.Coordinates;
        SurfaceNode2 nearest = findClosestRelevantNode(p);
        if (nearest == null)
          return false;
        double d = nearest.Coordinates.DistanceTo(p);
        g.ArcStart = d;
        if (d > maxEdgeDistanceFromNbr)
          maxEdgeDistanceFromNbr = d;
      }
    }
    if (maxEdgeDistanceFromNbr == 0)
      return false;
    for (int y = 0; y < count; y++) {
      SurfaceNode2 g = GraphNodes[y];
      if (g != null) {
        // Normalises by the largest distance and squares the result. Example: d = 2 with a maximum
        // of 4 gives 0.5, squared to 0.25; the farthest node gets 1.
        g.ArcStart /= maxEdgeDistanceFromNbr;
        g.ArcStart *= g.ArcStart;
      }
    }
    for (int x = 0; x < count; x++) {
      SurfaceNode2 g = GraphNodes[x];
      if (g != null) {
        // ArcEnd becomes the largest ArcStart among the node's neighbours, or 0 for a node with
        // none.
        int edgeCount = g.Neighbors.Count;
        g.ArcEnd = 0;
        for (int y = 0; y < edgeCount; y++) {
          double d = g.Neighbors[y].Node.ArcStart;
          if (d > g.ArcEnd)
            g.ArcEnd = d;
        }
      }

    }
    return true;
  }

  internal List<Curve> GetPolyCurves(double tolerance) {
    return createPolyCurveList(tolerance);
  }

  /// <summary>
  /// Makes one mesh vertex per graph node and one or two faces per traced loop of three to six
  /// edges. Loops of any other length add no face.
  /// </summary>
  internal Mesh BuildMesh(double tolerance) {
    Mesh mesh = new Mesh();
    if (!IsGraphBuilt)
      calcGraph();
    ResetEdgeStates();
    int count = GraphNodes.Last + 1;
    // Maps a graph slot to its mesh vertex index; slot 0 never gets a vertex.
    int[] vertexIds = new int[count];
    for (int x = 1; x < count; x++) {
      SurfaceNode2 g = GraphNodes[x];
      if (g != null) {
        vertexIds[x] = mesh.Vertices.Count;
        mesh.Vertices.Add(g.Coordinates);
      }
    }
    for (int x = 1; x < count; x++) {
      SurfaceNode2 g = GraphNodes[x];
      if (g == null)
        continue;
      int graphItems = g.Neighbors.Count;
      for (int y = 0; y < graphItems; y++) {
        if (g.SortedEdges[y] != global::EdgeSegment.Available)
          continue;
        List<int> ids = new List<int>();
        List<Point3d> pts = new List<Point3d>();
        SurfaceNode2 last = g;
        SurfaceNode2 nbr = g.Neighbors[y].Node;
        g.SortedEdges[y] = global::EdgeSegment.Processed;
        int edges = 1;
        pts.Add(g.Coordinates);
        // The trace indexes vertexIds by objectId, while the fill loop above used the slot, so
        // node objectIds must equal their slots.
        ids.Add(vertexIds[g.objectId]);
        while (nbr.objectId != g.objectId) {
          // Follows FindNextNeighbor, unlike ExtractPlanarBreps.
          int id = nbr.FindNextNeighbor(last.objectId);
          nbr.SortedEdges[id] = global::EdgeSegment.Processed;
          ids.Add(vertexIds[nbr.objectId]);
          pts.Add(nbr.Coordinates);
          last = nbr;
          nbr = nbr.Neighbors[id].Node;
          edges++;
        }

        if (edges == 4)
          mesh.Faces.AddFace(ids[0], ids[1], ids[2], ids[3]);
        else if (edges == 3)
          mesh.Faces.AddFace(ids[0], ids[1], ids[2]);
        else if (edges == 5) {
          double shortest = pts[0].DistanceTo(pts[pts.Count - 1]);
          int shortEdge = 0;
          for (int z = 1; z < pts.Count; z++) {
            double length = pts[z].DistanceTo(pts[z - 1]);
            if (length < shortest) {
              shortest = length;
              shortEdge = z;
            }
          }
          Vector3d v1, v2;
          double angle;
          // For edge pts[4]-pts[0], the candidate apexes are pts[1] and pts[3]. The apex with the
          // larger calcAngleBetweenVectors result toward the edge's ends forms the triangle, and
          // the remaining four points form the quad. Each later case shifts this pattern by one
          // vertex.
          if (shortEdge == 0) {
            v1 = pts[4] - pts[1];
            v2 = pts[0] - pts[1];
            angle = BasicOpenNurbs.calcAngleBetweenVectors(v1, v2);
            v1 = pts[4] - pts[3];
            v2 = pts[0] - pts[3];
            if (BasicOpenNurbs.calcAngleBetweenVectors(v1, v2) > angle) {
              mesh.Faces.AddFace(ids[0], ids[3], ids[4]);
              mesh.Faces.AddFace(ids[0], ids[1], ids[2], ids[3]);
            } else {
              mesh.Faces.AddFace(ids[0], ids[1], ids[4]);
              mesh.Faces.AddFace(ids[1], ids[2], ids[3], ids[4]);
            }
          } else if (shortEdge == 1) {
            v1 = pts[0] - pts[2];
            v2 = pts[1] - pts[2];
            angle = BasicOpenNurbs.calcAngleBetweenVectors(v1, v2);
            v1 = pts[0] - pts[4];
            v2 = pts[1] - pts[4];
            if (BasicOpenNurbs.calcAngleBetweenVectors(v1, v2) > angle) {
              mesh.Faces.AddFace(ids[1], ids[4], ids[0]);
              mesh.Faces.AddFace(ids[1], ids[2], ids[3], ids[4]);
            } else {
              mesh.Faces.AddFace(ids[1], ids[2], ids[3]);
              mesh.Faces.AddFace(ids[3], ids[4], ids[0], ids[1]);
            }
          } else if (shortEdge == 2) {
            v1 = pts[1] - pts[3];
            v2 = pts[2] - pts[3];
            angle = BasicOpenNurbs.calcAngleBetweenVectors(v1, v2);
            v1 = pts[1] - pts[0];
            v2 = pts[2] - pts[0];
            if (BasicOpenNurbs.calcAngleBetweenVectors(v1, v2) > angle) {
              mesh.Faces.AddFace(ids[2], ids[0], ids[1]);
              mesh.Faces.AddFace(ids[2], ids[3], ids[4], ids[0]);
            } else {
              mesh.Faces.AddFace(ids[2], ids[3], ids[4]);
              mesh.Faces.AddFace(ids[4], ids[0], ids[1], ids[2]);
            }
          } else if (shortEdge == 3) {
            v1 = pts[2] - pts[4];
            v2 = pts[3] - pts[4];
            angle = BasicOpenNurbs.calcAngleBetweenVectors(v1, v2);
            v1 = pts[2] - pts[1];
            v2 = pts[3] - pts[1];
            if (BasicOpenNurbs.calcAngleBetweenVectors(v1, v2) > angle) {
              mesh.Faces.AddFace(ids[3], ids[1], ids[2]);
              mesh.Faces.AddFace(ids[3], ids[4], ids[0], ids[1]);
            } else {
              mesh.Faces.AddFace(ids[3], ids[4], ids[0]);
              mesh.Faces.AddFace(ids[0], ids[1], ids[2], ids[3]);
            }
          } else {
            v1 = pts[3] - pts[0];
            v2 = pts[4] - pts[0];
            angle = BasicOpenNurbs.calcAngleBetweenVectors(v1, v2);
            v1 = pts[3] - pts[2];
            v2 = pts[4] - pts[2];
            if (BasicOpenNurbs.calcAngleBetweenVectors(v1, v2) > angle) {
              mesh.Faces.AddFace(ids[4], ids[2], ids[3]);
              mesh.Faces.AddFace(ids[4], ids[0], ids[1], ids[2]);
            } else {
              mesh.Faces.AddFace(ids[4], ids[0], ids[1]);
              mesh.Faces.AddFace(ids[1], ids[2], ids[3], ids[4]);
            }
          }
        } else if (edges == 6) {
          // A hexagon is closed, so pts now holds seven points with the last repeating the first.
          // It is flattened onto a fitted plane if it is not planar, and turned into a planar Brep
          // only to find its area centroid.
          pts.Add(pts[0]);
          PolylineCurve crv = new PolylineCurve(pts);
          if (!crv.IsPlanar()) {
            Plane plane = Plane.WorldXY;
            if (Plane.FitPlaneToPoints(pts, out plane) != PlaneFitResult.Failure) {
              for (int z = 0; z < pts.Count; z++)
                pts[z] = plane.ClosestPoint(pts[z]);
            }
            crv = new PolylineCurve(pts);
          }
          Brep[] breps = Brep.CreatePlanarBreps(new CurveList(new Curve[] { crv }));
          if (breps != null && breps.Length != 0) {
            AreaMassProperties amp = AreaMassProperties.Compute(breps[0]);
            if (amp != null) {
              Point3d cen = amp.Centroid;
              // Each long diagonal (0-3, 1-4, 2-5) is paired with a line that crosses it. The
              // diagonal whose closest-approach point with its partner lies nearest the centroid
              // splits the hexagon into two quads. A pair for which LineLine returns false is not
              // compared, and index 0 remains the default.
              Line l1 = new Line(pts[0], pts[3]), l2 = new Line(pts[2], pts[4]);
              double best = double.MaxValue;
              double t1, t2;
              int splitIndex = 0;
              if (Intersection.LineLine(l1, l2, out t1, out t2))
                best = l1.PointAt(t1).DistanceTo(cen);
              l1 = new Line(pts[1], pts[4]);
              l2 = new Line(pts[3], pts[5]);
              if (Intersection.LineLine(l1, l2, out t1, out t2)) {
                double d = l1.PointAt(t1).DistanceTo(cen);
                if (d < best) {
                  best = d;
                  splitIndex = 1;
                }
              }
              l1 = new Line(pts[2], pts[5]);
              l2 = new Line(pts[4], pts[0]);
              if (Intersection.LineLine(l1, l2, out t1, out t2)) {
                double d = l1.PointAt(t1).DistanceTo(cen);
                // best is not updated here because this is the last candidate.
                if (d < best)
                  splitIndex = 2;
              }
              if (splitIndex == 0) {
                mesh.Faces.AddFace(ids[0], ids[1], ids[2], ids[3]);
                mesh.Faces.AddFace(ids[3], ids[4], ids[5], ids[0]);
              } else if (splitIndex == 1) {
                mesh.Faces.AddFace(ids[1], ids[2], ids[3], ids[4]);
                mesh.Faces.AddFace(ids[4], ids[5], ids[0], ids[1]);
              } else if (splitIndex == 2) {
                mesh.Faces.AddFace(ids[2], ids[3], ids[4], ids[5]);
                mesh.Faces.AddFace(ids[5], ids[0], ids[1], ids[2]);
              }
            }
          }
        }
      }
    }
    return mesh;
  }

  internal List<Brep> ExtractSurfaces(double Margin, double tolerance, double maxDistance, double offset, double rotationDegrees, double highestPoint) {
    return createSurfaces(Margin, tolerance, maxDistance, offset, rotationDegrees, highestPoint);
  }
  internal List<Curve> ExtractBoundaryCurves(double Margin, double tolerance, double offset, double rotationDegrees, double highestPoint) {
    return createBoundaryCurves(Margin, tolerance, offset, rotationDegrees, highestPoint);
  }

  internal List<GeometryBase> ExtractGeometry(bool alternate, int Format, bool surface, double tolerance) {
    return extractRingGeometry(alternate, Format, surface, tolerance);
  }

  private List<GeometryBase> extractRingGeometry(bool alternate, int Format, bool surface, double tolerance) {
    List<GeometryBase> output = collectRingGeometry(alternate, Format, surface, tolerance);
    return output;
  }

  /// <summary>
  /// Each traced contour goes to BuildOffsetCurve with the given parameters; null results are
  /// skipped.
  /// </summary>
  private List<Curve> createBoundaryCurves(double Margin, double tolerance, double offset, double rotationDegrees, double highestPoint) {
    List<Curve> output = new List<Curve>();
    List<List<Curve>> contours = produceContourEdges(Margin, tolerance, rotationDegrees);
    foreach (List<Curve> cl in contours) {
      Curve curve = PolylineGeometry.CurveBrepBuilder.BuildOffsetCurve(cl, Margin, tolerance, rotationDegrees, offset, highestPoint);
      if (curve != null)
        output.Add(curve);
    }
    return output;
  }

  /// <summary>
  /// Each traced contour goes to BuildCappedBrep; contours that give null are left out.
  /// </summary>
  private List<Brep> createSurfaces(double Margin, double tolerance, double maxDistance, double offset, double rotationDegrees, double highestPoint) {
    List<Brep> output = new List<Brep>();
    List<List<Curve>> contours = produceContourEdges(Margin, tolerance, rotationDegrees);
    for (int x = 0; x < contours.Count; x++) {
      Brep brep = PolylineGeometry.CurveBrepBuilder.BuildCappedBrep(contours[x], Margin, tolerance, rotationDegrees, maxDistance, offset, highestPoint);
      if (brep != null)
        output.Add(brep);
    }
    return output;
  }

  /// <summary>
  /// Traces every Available directed edge into a list of curves in loop order. Element edges use
  /// the element's own GeometryCurve as stored, and synthetic index-0 edges get a straight line.
  /// Loops longer than MaxLoopLength are dropped.
  /// </summary>
  private List<List<Curve>> produceContourEdges(double Margin, double tolerance, double rotationDegrees) {
    if (!IsGraphBuilt)
      calcGraph();
    ResetEdgeStates();
    List<List<Curve>> output = new List<List<Curve>>();

    int count = GraphNodes.Last + 1;
    for (int x = 1; x < count; x++) {
      SurfaceNode2 g = GraphNodes[x];
      if (g != null) {
        int graphItems = g.Neighbors.Count;
        for (int y = 0; y < graphItems; y++) {
          if (g.SortedEdges[y] == global::EdgeSegment.Available) {
            List<Curve> cl = new List<Curve>();
            SurfaceNode2 last = g;
            PositionedNode edge = g.Neighbors[y];
            SurfaceNode2 nbr = edge.Node;
            g.SortedEdges[y] = global::EdgeSegment.Processed;
            Curve curve = edge.Index == 0 ? new LineCurve(g.Coordinates, nbr.Coordinates) : AnalysisModel.Database.Elements[edge.Index].GeometryCurve;
            int edgeCount = 1;
            cl.Add(curve);
            while (nbr.objectId != g.objectId) {
              int id = nbr.FindNextNeighbor(last.objectId);
              nbr.SortedEdges[id] = global::EdgeSegment.Processed;
              curve = nbr.Neighbors[id].Index == 0 ? new LineCurve(nbr.Coordinates, nbr.Neighbors[id].Node.Coordinates) : AnalysisModel.Database.Elements[nbr.Neighbors[id].Index].GeometryCurve;
              cl.Add(curve);
              last = nbr;
              nbr = nbr.Neighbors[id].Node;
              edgeCount++;
            }
            if (edgeCount <= MaxLoopLength)
              output.Add(cl);
          }
        }
      }
    }
    return output;
  }

  private List<Curve> createPolyCurveList(double tolerance) {
    if (!IsGraphBuilt)
      calcGraph();
    ResetEdgeStates();
    List<Curve> output = new List<Curve>();
    int count = GraphNodes.Last + 1;
    for (int x = 1; x < count; x++) {
      SurfaceNode2 g = GraphNodes[x];
      if (g != null) {
        int graphItems = g.Neighbors.Count;
        for (int y = 0; y < graphItems; y++) {
          if (g.SortedEdges[y] == global::EdgeSegment.Available) {
            PolyCurve polyCurve = new PolyCurve();
            SurfaceNode2 last = g;
            PositionedNode edge = g.Neighbors[y];
            SurfaceNode2 nbr = edge.Node;
            g.SortedEdges[y] = global::EdgeSegment.Processed;
            // The element curve is duplicated before Reverse, so the model's curve keeps its
            // direction. Each piece is turned to start at the node it leaves, so pieces append end
            // to start. Example: a beam whose end point lies at g is reversed.
            Curve curve = edge.Index == 0 ? new LineCurve(g.Coordinates, nbr.Coordinates) : AnalysisModel.Database.Elements[edge.Index].GeometryCurve.DuplicateCurve();
            int edgeCount = 1;
            if (curve.PointAtStart.DistanceTo(g.Coordinates) > curve.PointAtEnd.DistanceTo(g.Coordinates))
              curve.Reverse();
            polyCurve.Append(curve);
            while (nbr.objectId != g.objectId) {
              int id = nbr.FindNextNeighbor(last.objectId);
              nbr.SortedEdges[id] = global::EdgeSegment.Processed;
              curve = nbr.Neighbors[id].Index == 0 ? new LineCurve(nbr.Coordinates, nbr.Neighbors[id].Node.Coordinates) : AnalysisModel.Database.Elements[nbr.Neighbors[id].Index].GeometryCurve.DuplicateCurve();
              if (curve.PointAtStart.DistanceTo(nbr.Coordinates) > curve.PointAtEnd.DistanceTo(nbr.Coordinates))
                curve.Reverse();
              polyCurve.Append(curve);
              last = nbr;
              nbr = nbr.Neighbors[id].Node;
              edgeCount++;
            }
            if (edgeCount <= MaxLoopLength)
              output.Add(polyCurve);
          }
        }
      }
    }
    return output;
  }

  /// <summary>
  /// Starts collectRing at edge 0 of each node from slot 1 on. Edges already taken by earlier
  /// recursion return at once.
  /// </summary>
  private List<GeometryBase> collectRingGeometry(bool alternate, int Format, bool surface, double tolerance) {
    if (!IsGraphBuilt)
      calcGraph();
    ResetEdgeStates();
    List<GeometryBase> output = new List<GeometryBase>();
    int count = GraphNodes.Last + 1;
    for (int x = 1; x < count; x++) {
      SurfaceNode2 g = GraphNodes[x];
      if (g != null)
        collectRing(g, 0, alternate, Format, ref output, surface);
    }
    return output;
  }

  /// <summary>
  /// Traces the loop that leaves node by edgeIndex and, when produce is true, emits that loop's
  /// geometry. It then recurses into the next edge at each loop node, and into node's own next
  /// edge, each with produce flipped. A call returns at once unless its edge is Available, and it
  /// marks that edge Processed, so the recursion ends. Loops met in turn around a node therefore
  /// get alternating flags, though each loop is decided by whichever call reaches it first.
  /// </summary>
  private void collectRing(SurfaceNode2 node, int edgeIndex, bool produce, int Format, ref List<GeometryBase> output, bool surface) {
    if (node.SortedEdges[edgeIndex] != global::EdgeSegment.Available)
      return;
    SurfaceNode2 last = node;
    PositionedNode edge = node.Neighbors[edgeIndex];
    SurfaceNode2 nbr = edge.Node;
    node.SortedEdges[edgeIndex] = global::EdgeSegment.Processed;
    List<SurfaceNode2> ringNodes = new List<SurfaceNode2>();
    List<int> nextEdges = new List<int>();
    if (produce) {
      int edgeCount = 1;
      List<Curve> cl = new List<Curve>();
      Curve curve = edge.Index == 0 ? new LineCurve(node.Coordinates, nbr.Coordinates) : AnalysisModel.Database.Elements[edge.Index].GeometryCurve;
      cl.Add(curve);
      while (nbr.objectId != node.objectId) {
        int id = nbr.FindNextNeighbor(last.objectId);
        ringNodes.Add(nbr);
        // Records the edge after the one just used, wrapping to 0 past the last.
        if (id == nbr.Neighbors.Count - 1)
          nextEdges.Add(0);
        else
          nextEdges.Add(id + 1);
        nbr.SortedEdges[id] = global::EdgeSegment.Processed;
        curve = nbr.Neighbors[id].Index == 0 ? new LineCurve(nbr.Coordinates, nbr.Neighbors[id].Node.Coordinates) : AnalysisModel.Database.Elements[nbr.Neighbors[id].Index].GeometryCurve;
        cl.Add(curve);
        last = nbr;
        nbr = nbr.Neighbors[id].Node;
        edgeCount++;
      }
      if (edgeCount <= MaxLoopLength) {
        if (surface) {
          // Loops of fewer than five edges go straight to CreateEdgeSurface.
          if (edgeCount < 5) {
            Brep brep = Brep.CreateEdgeSurface(cl);
            if (brep != null)
              output.Add(brep);
          } else {
            // Longer loops are grouped into four sides. Each side gets edgeCount / 4 curves, and
            // the first remainder sides get one extra; multi-curve sides are joined. Example: 7
            // edges give sides of 2, 2, 2 and 1 curves.
            int remainder = 0;
            int perSide = Math.DivRem(edgeCount, 4, out remainder);
            List<Curve> sides = new List<Curve>();
            int next = 0;
            for (int side = 0; side < 4; side++) {
              int sideCount = perSide;
              if (side < remainder)
                sideCount++;
              if (sideCount < 2)
                sides.Add(cl[next++]);
              else {
                List<Curve> joined = new List<Curve>();
                for (int z = 0; z < sideCount; z++)
                  joined.Add(cl[next++]);
                sides.Add(Curve.JoinCurves(joined)[0]);
              }
            }
            Brep brep = Brep.CreateEdgeSurface(sides);
            if (brep != null)
              output.Add(brep);
          }
        } else
          output.Add(Curve.JoinCurves(cl)[0]);
      }
      // Loops through this loop's nodes are visited next, with produce false.
      for (int z = 0; z < ringNodes.Count; z++)
        collectRing(ringNodes[z], nextEdges[z], false, Format, ref output, surface);
    } else {
      while (nbr.objectId != node.objectId) {
        int id = nbr.FindNextNeighbor(last.objectId);
        ringNodes.Add(nbr);
        if (id == nbr.Neighbors.Count - 1)
          nextEdges.Add(0);
        else
          nextEdges.Add(id + 1);
        nbr.SortedEdges[id] = global::EdgeSegment.Processed;
        last = nbr;
        nbr = nbr.Neighbors[id].Node;
      }
      for (int z = 0; z < ringNodes.Count; z++)
        collectRing(ringNodes[z], nextEdges[z], true, Format, ref output, surface);
    }
    // Then node's next edge, wrapping to 0, with the flag flipped.
    if (edgeIndex == node.Neighbors.Count - 1)
      collectRing(node, 0, !produce, Format, ref output, surface);
    else
      collectRing(node, edgeIndex + 1, !produce, Format, ref output, surface);
  }

  /// <summary>
  /// For each node with exactly four neighbours, adds to doc a line of the given length along an
  /// estimated normal. Neighbours 0 and 2 form one pair, and neighbours 1 and 3 the other.
  /// </summary>
  internal bool AddNormalCurves(double length, RhinoDoc doc) {
    int count = GraphNodes.Last + 1;
    for (int x = 0; x < count; x++) {
      SurfaceNode2 g = GraphNodes[x];
      if (g == null || g.Neighbors.Count != 4)
        continue;
      Point3d p = g.Coordinates;
      Vector3d v0 = g.Neighbors[0].Node.Coordinates - p;
      Vector3d v2 = g.Neighbors[2].Node.Coordinates - p;
      Vector3d v1 = g.Neighbors[1].Node.Coordinates - p;
      Vector3d v3 = g.Neighbors[3].Node.Coordinates - p;
      v0.Unitize();
      v2.Unitize();
      v1.Unitize();
      v3.Unitize();
      // Each pair's unit directions are averaged and turned to point up in Z, and the mean of the
      // two results is turned upward as well. Example: v0 = (1,0,-1)/√2 and v2 = (-1,0,-1)/√2 give
      // dirA = (0,0,-1) before the flip and (0,0,1) after.
      Vector3d dirA = (v0 + v2) / 2.0, dirB = (v1 + v3) / 2.0;
      dirA.Unitize();
      dirB.Unitize();
      if (dirA.Z < 0)
        dirA.Reverse();
      if (dirB.Z < 0)
        dirB.Reverse();
      Vector3d normal = (dirA + dirB) / 2.0;
      normal.Unitize();
      if (normal.Z < 0)
        normal.Reverse();
      doc.Objects.AddCurve(new LineCurve(p, p + normal * length));
    }
    return true;
  }

  /// <summary>
  /// Builds the graph a second way. Neighbours come from each element's GetNeighbourNodes, each
  /// node gets a local plane fitted through itself and its neighbours, and links are inserted with
  /// AddNeighborByAngle.
  /// </summary>
  private void calcSurfaceGraph(double tolerance) {
    int lastNodeId = AnalysisModel.Database.Nodes.Last;
    GraphNodes = new StructureArray<SurfaceNode2>(null, lastNodeId + 1);
    int x = 0;
    StructNode node = null;
    // The first non-null node seeds the bounding box, so the model needs at least one node.
    for (; x <= lastNodeId; x++) {
      node = AnalysisModel.Database.Nodes[x];
      if (node != null)
        break;
    }
    Point3d p = node.Coordinates;
    double minX = p.X, maxX = p.X, minY = p.Y, maxY = p.Y, minZ = p.Z, maxZ = p.Z;
    for (x++; x <= lastNodeId; x++) {
      node = AnalysisModel.Database.Nodes[x];
      if (node != null) {
        p = node.Coordinates;
        if (p.X < minX)
          minX = p.X;
        else if (p.X > maxX)
          maxX = p.X;
        if (p.Y < minY)
          minY = p.Y;
        else if (p.Y > maxY)
          maxY = p.Y;
        if (p.Z < minZ)
          minZ = p.Z;
        else if (p.Z > maxZ)
          maxZ = p.Z;
      }
    }
    // Centre of the nodes' bounding box, used to orient every local plane.
    Point3d centre = new Point3d((minX + maxX) / 2.0, (minY + maxY) / 2.0, (minZ + maxZ) / 2.0);
    List<int>[] neighbourIds = new List<int>[lastNodeId + 1];
    List<int>[] elementIds = new List<int>[lastNodeId + 1];
    for (x = 0; x <= lastNodeId; x++) {
      node = AnalysisModel.Database.Nodes[x];
      if (node != null) {
        Point3d origin = node.Coordinates;
        int elementCount = node.ElementIds.Count;
        List<int> nbrs = new List<int>();
        List<int> elems = new List<int>();
        for (int y = 0; y < elementCount; y++) {
          StructElem elem = AnalysisModel.Database.Elements[node.ElementIds[y]];
          if (elem != null) {
            // A neighbour reachable through several elements is kept once, tagged with the first
            // element that gave it.
            List<int> adjacent = elem.GetNeighbourNodes(x);
            for (int z = 0; z < adjacent.Count; z++) {
              if (!nbrs.Contains(adjacent[z])) {
                nbrs.Add(adjacent[z]);
                elems.Add(elem.objectId);
              }
            }
          }
        }
        neighbourIds[x] = nbrs;
        elementIds[x] = elems;
        List<Point3d> pts = new List<Point3d>();
        for (int y = 0; y < nbrs.Count; y++) {
          node = AnalysisModel.Database.Nodes[nbrs[y]];
          if (node != null) {
            p = node.Coordinates;
            if (p != Point3d.Unset)
              pts.Add(p);
          }
        }
        pts.Add(origin);
        Plane plane;
        Plane.FitPlaneToPoints(pts, out plane);
        // Flips the plane when origin + ZAxis lies farther from the centre than origin - ZAxis, so
        // each ZAxis points toward the centre; equal distances leave it as fitted.
        if (centre.DistanceTo(origin + plane.ZAxis) > centre.DistanceTo(origin - plane.ZAxis))
          plane.Flip();
        plane.Origin = origin;
        SurfaceNode2 g = new SurfaceNode2(x, origin);
        g.LocalPlane = plane;
        GraphNodes[x] = g;
      }
    }
    for (x = 0; x <= lastNodeId; x++) {
      node = AnalysisModel.Database.Nodes[x];
      SurfaceNode2 g = GraphNodes[x];
      if (node != null) {
        List<int> nbrs = neighbourIds[x];
        List<int> elems = elementIds[x];
        for (int y = 0; y < nbrs.Count; y++) {
          SurfaceNode2 nbr = GraphNodes[nbrs[y]];
          // Neighbour ids index GraphNodes directly, so they must be slot numbers.
          g.AddNeighborByAngle(nbr, elems[y]);
        }
      }
    }
    lastNodeId = GraphNodes.Last;
    for (x = 0; x <= lastNodeId; x++) {
      if (GraphNodes[x] != null)
        GraphNodes[x].SortedEdges = new global::EdgeSegment[GraphNodes[x].Neighbors.Count + 1];
    }
  }

  /// <summary>
  /// Traces loops the same way as produceContourEdges, but each edge becomes an EdgeSegment. The
  /// segment holds the element, whether the walk runs against that element (the current node is not
  /// NodeA), and a straight line from the current node to the next.
  /// </summary>
  private List<List<EdgeSegment>> produceEdgeSegments(double tolerance) {
    if (!IsGraphBuilt)
      calcGraph();
    ResetEdgeStates();
    List<List<EdgeSegment>> output = new List<List<EdgeSegment>>();
    int count = GraphNodes.Last + 1;
    for (int x = 1; x < count; x++) {
      SurfaceNode2 g = GraphNodes[x];
      if (g != null) {
        int graphItems = g.Neighbors.Count;
        for (int y = 0; y < graphItems; y++) {
          if (g.SortedEdges[y] == global::EdgeSegment.Available) {
            List<EdgeSegment> gl = new List<EdgeSegment>();
            SurfaceNode2 last = g;
            PositionedNode edge = g.Neighbors[y];
            SurfaceNode2 nbr = edge.Node;

            g.SortedEdges[y] = global::EdgeSegment.Processed;
            StructElem elem = AnalysisModel.Database.Elements[edge.Index];
            bool reversed = elem.NodeA != g.objectId;
            gl.Add(new EdgeSegment(elem, reversed, new Line(g.Coordinates, edge.Node.Coordinates)));
            int edgeCount = 1;
            while (nbr.objectId != g.objectId) {
              int id = nbr.FindNextNeighbor(last.objectId);
              nbr.SortedEdges[id] = global::EdgeSegment.Processed;
              elem = AnalysisModel.Database.Elements[nbr.Neighbors[id].Index];
              reversed = elem.NodeA != nbr.objectId;
              edge = nbr.Neighbors[id];
              gl.Add(new EdgeSegment(elem, reversed, new Line(nbr.Coordinates, edge.Node.Coordinates)));
              last = nbr;
              nbr = edge.Node;
              edgeCount++;
            }

            if( edgeCount <= MaxLoopLength )
              output.Add(gl);
          }
        }
      }
    }
    return output;
  }

  /// <summary>
  /// Returns one point per graph slot, moved maxDistance along the node's normal in its upward
  /// sense: a normal with Z &gt;= 0 is added, and one with Z &lt; 0 is subtracted. Example: normal
  /// (0,0,-1) with maxDistance 2 moves a node at z = 5 to z = 7. Empty slots get Point3d.Unset, and
  /// nodes with an invalid normal keep the array default (0,0,0).
  /// </summary>
  internal Point3d[] ComputeOffsetPoints(double maxDistance) {
    int count = GraphNodes.Last + 1;
    Point3d[] points = new Point3d[count];
    for (int x = 0; x < count; x++) {
      SurfaceNode2 g = GraphNodes[x];
      if (g == null)
        points[x] = Point3d.Unset;
      else if (g.Normal.IsValid)
        points[x] = g.Normal.Z >= 0 ? g.Coordinates + g.Normal * maxDistance : g.Coordinates - g.Normal * maxDistance;
    }
    return points;
  }
  /// <summary>
  /// One traced loop edge: the element it lies on, whether the loop runs opposite to that element,
  /// and the straight segment between the two graph nodes.
  /// </summary>
  internal class EdgeSegment {
    internal StructElem Element = null;
    internal bool IsReversed = false;
    internal Line Segment = Line.Unset;
    internal EdgeSegment(StructElem je, bool reversed, Line l) {
      Element = je;
      IsReversed = reversed;
      Segment = l;
    }
    /// <summary>
    /// Shows the element's objectId, so Element must be set.
    /// </summary>
    public override string ToString() {
      return Element.objectId.ToString();
    }
  }
}
