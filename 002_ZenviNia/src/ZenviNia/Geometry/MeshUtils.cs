/*
 * Converts between Rhino meshes, breps and polylines. meshPaths chains mesh edges into nearly
 * straight polylines. meshBrep(Brep, double) orients the edges of a three- or four-sided brep into
 * a loop, lays rows of vertex indices across it and stitches neighbouring rows into quads and
 * triangles, passing three-sided cases to meshTriBrep. The options overload tessellates each
 * planar face through MeshFace, which welds vertices into one shared mesh through an octree whose
 * ids must match mesh vertex indices. MeshToBrep turns a mesh back into a brep by a loft, by
 * coplanar face groups from the two mergeFaces overloads, or by one brep per face. compMesh joins
 * inner polyline corners to outer ones.
 */
using ZenviNia.Structure;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenviNia.Geometry
{
    /// <summary>
    /// Holds only static helpers plus small option and edge-record types; no state is kept between
    /// calls.
    /// </summary>
    internal class MeshUtils
    {
        /// <summary>
        /// Chains mesh edges into polylines that run as straight as angTol allows. Each unused edge
        /// seeds a path, which grows backward from the seed's start node and then forward from its
        /// end node. At every node it takes the unused connected edge whose direction turns least
        /// from the current heading, provided the turn is below angTol. Every edge is marked when
        /// used, so each edge lies on exactly one returned polyline, and there is one polyline per
        /// seed.
        /// </summary>
        internal static List<Polyline> meshPaths(Mesh m, double angTol)
        {
            // Mirrors the mesh in a structural model: mesh vertex i becomes node id i + 1, and
            // nodes are later fetched from mArrNodes through the ids stored on elements.
            StructureAnalysisModel model = new StructureAnalysisModel();
            for (int i = 0; i < m.Vertices.Count; i++)
                model.mDatabase.mArrNodes.Add(new StructNode(i + 1, m.Vertices[i]));
            int count = m.TopologyEdges.Count;
            // Visited flags indexed by element id; capacity count + 1 leaves room for the unused
            // slot 0 plus one flag per topology edge.
            List<bool> mapEdges = new List<bool>(count + 1)
            {
                true //0 based indexing from GH vs 1 based indexing from structural model
            };
            for (int i = 0; i < count; i++)
            {
                IndexPair topology = m.TopologyEdges.GetTopologyVertices(i);
                // Topology edge i becomes element i + 1, joining the first mesh vertex of each of
                // its topology vertices, so elements only reference that one mesh vertex at each
                // welded location.
                model.mDatabase.addElement(new ZenviNia.Structure.Elements.StructElem(i + 1, 1, m.TopologyVertices.MeshVertexIndices(topology.I)[0] + 1, m.TopologyVertices.MeshVertexIndices(topology.J)[0] + 1));
                mapEdges.Add(false);
            }
            List<Polyline> polylines = new List<Polyline>();
            // Makes count an exclusive bound, so the seed loop covers element ids 1 through the
            // edge count.
            count++;
            for(int i = 1; i < count; i++)
            {
                // Edges already pulled into an earlier path are not reused as seeds.
                if (mapEdges[i])
                    continue;
                mapEdges[i] = true;
                double ang, minAng;
                // firstElem is the seed edge; pt1 tracks the node the walk currently stands on.
                ZenviNia.Structure.Elements.StructElem firstElem = model.mDatabase.mArrElements[i], thisElem = firstElem, nextElem = null;
                StructNode pt1 = model.mDatabase.mArrNodes[firstElem.mArrTopologyIDs[0]], nextNode = null, node2 = null;
                // v is the seed's direction from its first to its second node; vInit keeps it so
                // the forward pass can restart with the same heading after the backward pass has
                // changed v.
                Vector3d v = model.mDatabase.mArrNodes[firstElem.mArrTopologyIDs[1]].mPoint - pt1.mPoint, vInit = v, nextVector = Vector3d.Zero, nextVector0;
                Polyline path = new Polyline
                {
                    pt1.mPoint
                };
                do
                {
                    // minAng restarts at angTol each step, so only a turn strictly below the
                    // tolerance is accepted, and among equal best turns the first met in
                    // mElementsConnected wins.
                    minAng = angTol;
                    nextElem = null;
                    foreach (int elemId in pt1.mElementsConnected)
                    {
                        // Edges already in any path, including the current seed, are never taken
                        // again, so a walk cannot run back over itself.
                        if (mapEdges[elemId])
                            continue;
                        ZenviNia.Structure.Elements.StructElem se = model.mDatabase.mArrElements[elemId];
                        node2 = model.mDatabase.mArrNodes[se.mArrTopologyIDs[0]];
                        // The element may hold the current node at either end; node2 becomes
                        // whichever end is not pt1.
                        if (node2.mID == pt1.mID)
                            node2 = model.mDatabase.mArrNodes[se.mArrTopologyIDs[1]];
                        // Backward pass: the vector runs from the candidate into pt1, which is the
                        // path's travel direction. Example: path A to B with candidate C behind A;
                        // if C, A and B are collinear, C-to-A matches A-to-B and the turn is zero.
                        nextVector0 = pt1.mPoint - node2.mPoint;
                        ang = BasicOpenNurbs.calcAngleBetweenVectors(v, nextVector0);
                        if (ang < minAng)
                        {
                            nextNode = node2;
                            minAng = ang;
                            nextElem = se;
                            nextVector = nextVector0;
                        }
                    }
                    // No candidate under the tolerance ends the backward walk.
                    if (nextElem == null)
                        break;
                    // Inserting at the front keeps the polyline ordered from its far backward end
                    // toward the seed.
                    path.Insert(0, nextNode.mPoint);
                    mapEdges[nextElem.mID] = true;

                    v = nextVector;
                    pt1 = nextNode;
                } while (true);
                // Forward pass restarts at the seed's second node with the original heading; the
                // seed's end point is appended after the backward points.
                pt1 = model.mDatabase.mArrNodes[firstElem.mArrTopologyIDs[1]];
                v = vInit;
                path.Add(pt1.mPoint);
                do
                {
                    minAng = angTol;
                    nextElem = null;
                    foreach (int elemId in pt1.mElementsConnected)
                    {
                        if (mapEdges[elemId])
                            continue;
                        ZenviNia.Structure.Elements.StructElem se = model.mDatabase.mArrElements[elemId];

                        node2 = model.mDatabase.mArrNodes[se.mArrTopologyIDs[0]];
                        if (node2.mID == pt1.mID)
                            node2 = model.mDatabase.mArrNodes[se.mArrTopologyIDs[1]];

                        // Forward pass: the vector leaves pt1 toward the candidate, again matching
                        // the travel direction.
                        nextVector0 = node2.mPoint - pt1.mPoint;
                        ang = BasicOpenNurbs.calcAngleBetweenVectors(v, nextVector0);
                        if (ang < minAng)
                        {
                            nextNode = node2;

                            minAng = ang;
                            nextElem = se;
                            nextVector = nextVector0;
                        }
                    }
                    if (nextElem == null)
                        break;

                    path.Add(nextNode.mPoint);
                    mapEdges[nextElem.mID] = true;
                    v = nextVector;
                    pt1 = nextNode;
                } while (true);
                // Each seed yields a polyline of at least its own two end points, plus whatever
                // was found on either side.
                polylines.Add(path);
            }
            return polylines;
        }
        /// <summary>
        /// Appends every later mesh into mesh[0] and returns that same instance, so the first input
        /// mesh is changed; null or empty input gives null.
        /// </summary>
        internal static Mesh mergeMesh(Mesh[] mesh)
        {
            if (mesh == null || mesh.Length == 0)
                return null;
            Mesh res = mesh[0];
            foreach(Mesh msh in mesh.Skip(1))
            {
                res.Append(msh);
            }
            return res;
        }
        /// <summary>
        /// Meshes a three-sided patch. The edges are reordered and oriented into a loop: c1 from
        /// pt11 to pt12, c2 from pt12 to pt32, c3 from pt32 back toward pt11. Rows of vertex
        /// indices are laid between points of c1 and c3, fanning out from pt11, with interior
        /// points pulled onto b; the last row is c2. Neighbouring rows are then stitched into quads
        /// and triangles. Returns null when no curve starts within size / 3 of c1's end.
        /// </summary>
        internal static Mesh meshTriBrep(Brep b, Curve c1, Curve c2, Curve c3, double size)
        {
            // endPtTol, a third of the target edge length, is how close two curve ends must be to
            // count as the same corner.
            double d1 = c1.GetLength(), d2 = c2.GetLength(), d3 = c3.GetLength(), endPtTol = size / 3;
            Curve temp;

            // Each branch is a cyclic rotation of (c1, c2, c3) that moves the shortest curve into
            // c2 and keeps the loop order. Example: lengths 3, 5, 4 take the first branch; c1
            // becomes the old c3 (4), c2 the old c1 (3) and c3 the old c2 (5).
            if (d1 < d2)
            {
                if(d1 < d3)
                {
                    temp = c1;
                    c1 = c3;
                    c3 = c2;
                    c2 = temp;
                }
                else
                {
                    temp = c3;
                    c3 = c1;
                    c1 = c2;
                    c2 = temp;
                }
            }
            else
            {
                // c2 is already the shortest here, so nothing moves.
                if (d2 < d3)
                {
                }
                else
                {
                    temp = c3;
                    c3 = c1;
                    c1 = c2;
                    c2 = temp;
                }
            }
            Point3d pt11 = c1.PointAtStart, pt12 = c1.PointAtEnd;
            // c2 must start at c1's end. Otherwise c2 is reversed, or c3 takes its place (reversed
            // if its end is the match), which can move a longer curve into c2. No match within
            // endPtTol returns null.
            if(c2.PointAtStart.DistanceTo(pt12) > endPtTol)
            {
                if (c2.PointAtEnd.DistanceTo(pt12) < endPtTol)
                    c2.Reverse();
                else if(c3.PointAtStart.DistanceTo(pt12) < endPtTol)
                {
                    temp = c3;
                    c3 = c2;
                    c2 = temp;
                }
                else if(c3.PointAtEnd.DistanceTo(pt12) < endPtTol)
                {
                    temp = c3;
                    c3 = c2;
                    c2 = temp;
                    c2.Reverse();
                }
                else
                    return null;
            }
            // pt32 is the third corner; c3 is turned if needed so it starts there and runs back
            // toward pt11.
            Point3d pt32 = c2.PointAtEnd;
            if(c3.PointAtStart.DistanceTo(pt32) > c3.PointAtEnd.DistanceTo(pt32))
                c3.Reverse();
            // Lengths are recomputed after the swaps, so each dN belongs to the curve now in slot
            // N.
            d1 = c1.GetLength();
            d2 = c2.GetLength();
            d3 = c3.GetLength();
            // Vertices 0, 1 and 2 are the corners pt11, pt12 and pt32; the row lists refer to them
            // by these indices.
            Mesh ret = new Mesh();
            ret.Vertices.Add(pt11);
            ret.Vertices.Add(pt12);
            ret.Vertices.Add(pt32);
            int prev = 3, count;
            Point3d[] pts1 = new Point3d[0], pts2 = new Point3d[0], pts3 = new Point3d[0], pts;
            // Each side gets at least three segments, so at least two interior points:
            // (int)Math.Max(10 / 3, 3) is 3 and (int)Math.Max(20 / 3, 3) is 6. With includeEnds
            // false only interior division points are returned, count - 1 of them.
            count = (int)Math.Max(d1 / size, 3);
            c1.DivideByCount(count, false, out pts1);
            count = (int)Math.Max(d3 / size, 3);
            c3.DivideByCount(count, false, out pts3);
            count = (int)Math.Max(d2 / size, 3);
            c2.DivideByCount(count, false, out pts2);
            // Each numInteval value is a last index, one less than the point count. The degs lists
            // map each curve's point position to its mesh vertex index, numbered on from 3 in the
            // order c1, c2, c3.
            int i, numIntevals1 = pts1.GetUpperBound(0), numIntevals2 = pts2.GetUpperBound(0), numIntevals3 = pts3.GetUpperBound(0);
            List<int> degs1 = new List<int>(numIntevals1 + 1), degs2 = new List<int>(numIntevals2 + 1), degs3 = new List<int>(numIntevals3 + 1);
            prev = 3;
            for(i = 0; i <= numIntevals1; i++)
            {
                ret.Vertices.Add(pts1[i]);
                degs1.Add(prev++);
            }
            for (i = 0; i <= numIntevals2; i++)
            {
                ret.Vertices.Add(pts2[i]);
                degs2.Add(prev++);
            }
            for (i = 0; i <= numIntevals3; i++)
            {
                ret.Vertices.Add(pts3[i]);
                degs3.Add(prev++);
            }

            // Each row lists vertex indices from a c1 point across to a c3 point, and each pair of
            // consecutive rows becomes a strip of faces. The first row is the lone corner pt11, so
            // the first strip fans out from it.
            List<List<int>> tris = new List<List<int>>();
            List<int> tri = new List<int>();
            tri.Add(0);
            tris.Add(tri);
            tri = new List<int>();
            int vO1Pt = 0, vO3Pt = numIntevals3;
            // pts1 runs outward from pt11 while pts3 is walked from its end, which lies next to
            // pt11, so paired points step away from that corner together, one per side at a time.
            while (vO1Pt <= numIntevals1 && vO3Pt >= 0)
            {
                tri = new List<int>();
                tri.Add(degs1[vO1Pt]);
                // The chord between the paired points is split about every size units, and each
                // split point is replaced by its closest point on b, so new interior vertices lie
                // on the surface.
                LineCurve c = new LineCurve(pts1[vO1Pt], pts3[vO3Pt]);
                // Interior points are added only when the chord holds at least two target lengths:
                // length 7 with size 3 gives count 2 and one interior point, length 5 gives count
                // 1 and none.
                count = (int)(c.GetLength() / size);
                if (count > 1)
                {
                    c.DivideByCount(count, false, out pts);
                    int upper = pts.GetUpperBound(0);
                    for (i = 0; i <= upper; i++)
                    {
                        ret.Vertices.Add(b.ClosestPoint(pts[i]));
                        tri.Add(prev++);
                    }
                }
                tri.Add(degs3[vO3Pt]);
                tris.Add(tri);
                vO1Pt++;
                vO3Pt--;
            }
            // When c1 has points left, vO3Pt has just stepped past 0; moving it back makes pts3[0]
            // the shared end for every remaining c1 point.
            if (vO1Pt <= numIntevals1)
            {
                vO3Pt++;
                while (vO1Pt <= numIntevals1)
                {
                    tri = new List<int>();
                    tri.Add(degs1[vO1Pt]);
                    LineCurve c = new LineCurve(pts1[vO1Pt], pts3[vO3Pt]);
                    count = (int)(c.GetLength() / size);
                    if (count > 1)
                    {
                        c.DivideByCount(count, false, out pts);
                        int upper = pts.GetUpperBound(0);
                        for (i = 0; i <= upper; i++)
                        {
                            ret.Vertices.Add(b.ClosestPoint(pts[i]));
                            tri.Add(prev++);
                        }
                    }
                    tri.Add(degs3[vO3Pt]);
                    tris.Add(tri);
                    vO1Pt++;
                }
            }
            else if (vO3Pt >= 0)
            {
                vO1Pt--;
                while (vO3Pt >= 0)
                {
                    tri = new List<int>();
                    tri.Add(degs1[vO1Pt]);
                    LineCurve c = new LineCurve(pts1[vO1Pt], pts3[vO3Pt]);
                    count = (int)(c.GetLength() / size);
                    if (count > 1)
                    {
                        c.DivideByCount(count, false, out pts);
                        int upper = pts.GetUpperBound(0);
                        for (i = 0; i <= upper; i++)
                        {
                            ret.Vertices.Add(b.ClosestPoint(pts[i]));
                            tri.Add(prev++);
                        }
                    }
                    tri.Add(degs3[vO3Pt]);
                    tris.Add(tri);
                    vO3Pt--;
                }
            }
            // The final row is the whole c2 edge from pt12 to pt32, so the last strip closes on
            // the patch boundary.
            tri = new List<int>();
            tri.Add(1);
            tri.AddRange(degs2);
            tri.Add(2);
            tris.Add(tri);
            // Stitches each pair of rows. A row two or more entries longer first gets one triangle
            // at its start to absorb the difference. Positions are then paired into quads, and
            // whatever is left on the longer row fans into triangles against the shorter row's
            // last entry. Example: row [0] then [3, x, y, 7] gives triangles (0, 3, x), (0, y, x)
            // and (0, 7, y).
            for (i = 1; i < tris.Count; i++)
            {
                List<int> tria = tris[i - 1];
                List<int> trib = tris[i];
                int ia = 1, ib = 1;

                if (tria.Count - trib.Count >= 2)
                {
                    ret.Faces.AddFace(tria[ia - 1], tria[ia], trib[ib - 1]);
                    ia++;
                }
                else if (trib.Count - tria.Count >= 2)
                {
                    ret.Faces.AddFace(tria[ia - 1], trib[ib - 1], trib[ib]);
                    ib++;
                }
                for (; ia < tria.Count && ib < trib.Count; ia++)
                {
                    ret.Faces.AddFace(tria[ia - 1], tria[ia], trib[ib], trib[ib - 1]);
                    ib++;
                }
                while (ia < tria.Count)
                {
                    ret.Faces.AddFace(tria[ia - 1], tria[ia], trib[ib - 1]);
                    ia++;
                }
                while (ib < trib.Count)
                {
                    ret.Faces.AddFace(tria[ia - 1], trib[ib], trib[ib - 1]);
                    ib++;
                }

            }
            return ret;
        }
        /// <summary>
        /// Settings shared by meshBrep and MeshFace; the constructor sets only Tolerance, and every
        /// other field keeps its default unless changed afterwards.
        /// </summary>
        internal class MeshBrepOptions
        {
            internal bool Quadrangulate = true;//if true convert meshpatch to quads
            /// <summary>
            /// Chord deviation used when edges become polylines, where meshBrep raises it to at
            /// least Tolerance. In MeshFace it is also the largest distance a face centre may lie
            /// from the brep before the face is dropped.
            /// </summary>
            internal double DeviationTolerance = 1e-5;
            /// <summary>
            /// Passed both to the polyline conversion of edge curves and to
            /// ConvertTrianglesToQuads.
            /// </summary>
            internal double AngleToleranceRadians = 0.0174532925199433;
            /// <summary>
            /// Forwarded to Mesh.CreateFromTessellation.
            /// </summary>
            internal bool AllowNewVertex = false;
            /// <summary>
            /// Forwarded to ConvertTrianglesToQuads together with the angle tolerance.
            /// </summary>
            internal double MinimumDiagonalRatio = 0.6;
            /// <summary>
            /// Distance used to decide which extra points lie on a face plane, to join edge curves
            /// and, as the octree's tolerance, to weld vertices.
            /// </summary>
            internal double Tolerance = 1e-5;
            public MeshBrepOptions(double tol)
            {
                Tolerance = tol;
            }
        }
        /// <summary>
        /// Meshes a brep face by face into one mesh; every face must be planar. For each face it
        /// gathers the extra points lying on the face's plane and the face's edge loops divided to
        /// about edgeLength, then lets MeshFace tessellate them and weld the result into the shared
        /// mesh. A non-planar face, a failed edge conversion or a failed face returns null, with
        /// the reason appended to log; the partly built mesh is dropped.
        /// </summary>
        internal static Mesh meshBrep(Brep facetedBrep, List<Point3d> points, double edgeLength, MeshBrepOptions options, ref string log)
        {
            double tol = options.Tolerance, deviationTolerance = Math.Max(tol, options.DeviationTolerance);
            // One octree spans the whole brep, so vertices on edges shared by neighbouring faces
            // weld to the same mesh vertex. MeshFace inserts each new point under id mHighest + 1,
            // so starting at -1 gives the first point id 0, matching index 0 of the still empty
            // mesh.
            NodeOctree ocTree = new NodeOctree(tol, facetedBrep.GetBoundingBox(false));
            ocTree.mHighest = -1;

            Mesh mesh = new Mesh();
            foreach (BrepFace face in facetedBrep.Faces)
            {
                Plane plane = Plane.Unset;
                // TryGetPlane fails for a curved face; that face is reported by index and the
                // whole mesh is abandoned.
                if(!face.TryGetPlane(out plane))
                {
                    log += "Non Planar Face " + face.FaceIndex.ToString();
                    return null;
                }

                List<Point3d> planePoints = new List<Point3d>();
                Point3d ptOnPlane = Point3d.Unset;
                // Points are kept by their distance to the face plane alone, the Z of their
                // plane-space coordinates; a point on the plane of several faces is passed to each
                // of them.
                if (points != null)
                {
                    foreach (Point3d pt in points)
                    {
                        if(plane.RemapToPlaneSpace(pt, out ptOnPlane))
                        {
                            if(Math.Abs(ptOnPlane.Z) < tol)
                                planePoints.Add(pt);
                        }
                    }
                }
                // The face's edges are joined with tol into loops, and ordering by bounding box
                // diagonal puts the loop with the largest extent first in perims.
                List<BrepEdge> edges = face.AdjacentEdges().Select(x => facetedBrep.Edges[x]).ToList();
                Curve[] crvs = Curve.JoinCurves(edges, tol);
                List<List<Point3d>> perims = new List<List<Point3d>>();
                foreach(Curve crv in crvs.OrderByDescending(x => x.GetBoundingBox(false).Diagonal.Length))
                {
                    // Each loop becomes a polyline; a failure reports the face index and stops the
                    // whole call.
                    Polyline poly = Curves.convertNurbToPolyline(crv, deviationTolerance, tol, deviationTolerance, options.AngleToleranceRadians);
                    if (poly == null)
                    {
                        log += "Problem with brep edges " + face.FaceIndex.ToString();
                        return null;
                    }
                    List<Point3d> pts = new List<Point3d>();
                    pts.Add(poly[0]);
                    // Each polyline segment is split by divideLine and its first point is skipped,
                    // because the previous segment already ended there; poly[0] starts the list.
                    for(int i = 1; i < poly.Count; i++)
                    {
                        Line l = new Line(poly[i-1], poly[i]);
                        pts.AddRange(Curves.divideLine(l, edgeLength).Skip(1));
                    }
                    perims.Add(pts);
                }
                // Passing null nonPlanarPoints lets MeshFace quadrangulate; passing facetedBrep
                // makes it drop tessellated faces whose centres lie off the brep.
                if(!MeshFace(facetedBrep, plane, planePoints, perims.Select(x => x), ocTree, options, null, ref mesh, ref log))
                    return null;
            }
            return mesh;
        }
        /// <summary>
        /// Returns true and leaves result and log unchanged.
        /// </summary>
        internal static bool MeshNonPlanar(Polyline polyline, NodeOctree ocTree, MeshBrepOptions options, ref Mesh result, ref string log)
        {
            return true;
        }
        /// <summary>
        /// Tessellates one planar region into result. Points from Mesh.CreateFromTessellation are
        /// optionally snapped to the nearest nonPlanarPoints entry, then looked up in ocTree: a hit
        /// reuses that id, and a miss inserts the point under the next id and appends it to result.
        /// Octree ids must therefore equal result vertex indices. Faces are re-indexed through
        /// those ids, filtered, added to result and grouped into one ngon. Returns false only for
        /// an invalid plane or an empty tessellation.
        /// </summary>
        internal static bool MeshFace(Brep face, Plane plane, IEnumerable<Point3d> planePoints, IEnumerable<IEnumerable<Point3d>> perimeters, NodeOctree ocTree, MeshBrepOptions options, List<Point3d> nonPlanarPoints, ref Mesh result, ref string log)
        {
            if (!plane.IsValid)
                return false;
            double tol = options.Tolerance, deviationTolerance = options.DeviationTolerance;
            // The plane points go in as interior vertices and each perimeter as a boundary, all on
            // the given plane.
            Mesh tmp = Mesh.CreateFromTessellation(planePoints, perimeters, plane, options.AllowNewVertex);
            if (tmp == null || tmp.Faces.Count == 0)
            {
                log += "Failed Mesh";
                return false;
            }
            // Quads are formed only when no nonPlanarPoints are given; otherwise the faces stay as
            // tessellated.
            if (nonPlanarPoints == null)
            {
                if (options.Quadrangulate)
                    tmp.Faces.ConvertTrianglesToQuads(options.AngleToleranceRadians, options.MinimumDiagonalRatio);
            }
            Point3d center = tmp.Faces.GetFaceCenter(0);
            tmp.Normals.ComputeNormals();
            // Face 0's normal stands for the whole patch. If it points away from the plane normal
            // by more than the fixed threshold angle, the whole patch is flipped to face the
            // plane's normal side.
            Vector3f sharedNormal = tmp.FaceNormals[0];
            if (BasicOpenNurbs.calcAngleBetweenVectors(plane.Normal, new Vector3d(sharedNormal.X, sharedNormal.Y, sharedNormal.Z)) > 0.785398163397448)
                tmp.Flip(true, true, true);

            List<int> ids = new List<int>();
            Point3d[] pts = tmp.Vertices.ToPoint3dArray();

            foreach (Point3d Point3d in pts)
            {
                Point3d p = Point3d;
                // With nonPlanarPoints, each tessellated point is replaced by the nearest of them,
                // found by a linear scan; the list must then hold at least one point.
                if (nonPlanarPoints != null)
                {
                    Point3d tmpP = nonPlanarPoints[0];
                    double d = tmpP.DistanceTo(p);
                    foreach (Point3d pt2 in nonPlanarPoints.Skip(1))
                    {
                        double d2 = pt2.DistanceTo(p);
                        if (d2 < d)
                        {
                            tmpP = pt2;
                            d = d2;
                        }
                    }
                    p = tmpP;
                }
                // Welding: a point that Find already locates in ocTree reuses that id, so
                // coincident points from other faces or earlier calls share one vertex.
                TreeNode<int, PointLocation> node = ocTree.Find(p);
                if (node == null)
                {
                    // The new point is inserted under mHighest + 1 and its id is read back from
                    // mHighest right after. The vertex is appended at the same moment, which keeps
                    // octree ids and result vertex indices in step.
                    ocTree.Insert(ocTree.mHighest + 1, p);
                    ids.Add(ocTree.mHighest);
                    result.Vertices.Add(p);
                }
                else
                    ids.Add(node.Item);
            }
            List<int> faces = new List<int>();
            Dictionary<int, int> dict = new Dictionary<int, int>();
            for (int i = 0; i < tmp.Faces.Count; i++)
            {
                MeshFace f = tmp.Faces[i];
                // When a brep is given, faces whose corner average lies more than
                // DeviationTolerance from the brep are skipped, which drops faces that lie off the
                // brep.
                if (face != null)
                {
                    // Corners are summed as points and divided by 3 or 4, giving the plain
                    // average.
                    Point3d face1Center = pts[f.A] + pts[f.B] + pts[f.C];
                    if (f.IsQuad)
                        face1Center += pts[f.D];
                    face1Center /= f.IsQuad ? 4 : 3;
                    Point3d closestPoint = face.ClosestPoint(face1Center);
                    double closestDistance = closestPoint.DistanceTo(face1Center);
                    if (closestDistance > deviationTolerance)
                        continue;
                }
                int id1 = ids[f.A];
                int id2 = ids[f.B];
                int id3 = ids[f.C];
                // A face whose corners welded onto the same vertex would be degenerate and is
                // skipped.
                if (id1 == id2 || id1 == id3 || id2 == id3)
                    continue;
                // dict gathers the ids of the corners reached here, each keyed by itself, to serve
                // as the ngon's vertex list.
                dict[id1] = id1;
                dict[id2] = id2;
                dict[id3] = id3;
                if (f.IsQuad)
                {
                    // A quad whose fourth corner welded onto another corner is skipped as a whole.
                    int id4 = ids[f.D];
                    if (id1 == id4 || id2 == id4 || id3 == id4)
                        continue;
                    // AddFace returns -1 when it refuses a face; only accepted faces join the
                    // ngon.
                    int id5 = result.Faces.AddFace(id1, id2, id3, id4);
                    if (id5 > -1)
                        faces.Add(id5);
                    dict[id4] = id4;
                }
                else
                {
                    int id5 = result.Faces.AddFace(id1, id2, id3);
                    if (id5 > -1)
                        faces.Add(id5);
                }
            }
            // All faces added by this call become one ngon. If MeshNgon.Create or AddNgon throws,
            // the faces stay in result without the ngon and the method still reports success.
            try
            {
                MeshNgon ngon = MeshNgon.Create(dict.Keys.ToList(), faces);
                result.Ngons.AddNgon(ngon);
            }
            catch
            { }
            return true;
        }
        /// <summary>
        /// Meshes a brep with three or four edges into quads and triangles with edges about size
        /// long; any other edge count returns null. Three edges, or four with one shorter than the
        /// document's absolute tolerance, go to meshTriBrep. Otherwise the longest edge becomes c1,
        /// and the rest are chained into the loop c1 from pt11 to pt12, c2 to pt32, c3 to pt42 and
        /// c4 back to pt11. Rows of indices are built between c1 and c3, with corner fans at each
        /// end, and neighbouring rows are stitched.
        /// </summary>
        internal static Mesh meshBrep(Brep b, double size)
        {
            if (b.Edges.Count == 3)
                return meshTriBrep(b, b.Edges[0].DuplicateCurve(), b.Edges[1].DuplicateCurve(), b.Edges[2].DuplicateCurve(), size);
            else if (b.Edges.Count != 4)
                return null;

            Curve c1 = b.Edges[0].DuplicateCurve(), c2 = b.Edges[1].DuplicateCurve(), c3 = b.Edges[2].DuplicateCurve(), c4 = b.Edges[3].DuplicateCurve(), temp;
            // zero is the active document's absolute tolerance, so this overload needs an open
            // Rhino document; endPtTol is a third of size, as in meshTriBrep.
            double d1 = c1.GetLength(), d2 = c2.GetLength(), d3 = c3.GetLength(), d4 = c4.GetLength(), endPtTol = size / 3, max = size * 3, zero = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            // A collapsed edge makes the patch a triangle, meshed from the other three curves.
            if (d1 < zero)
                return meshTriBrep(b, c2, c3, c4, size);
            else if (d2 < zero)
                return meshTriBrep(b, c1, c3, c4, size);
            else if (d3 < zero)
                return meshTriBrep(b, c1, c2, c4, size);
            else if (d4 < zero)
                return meshTriBrep(b, c1, c2, c3, size);

            // Swaps the longest curve into c1 with a single exchange rather than a rotation, so
            // the loop order can be lost here; the end matching below rebuilds it. Example:
            // lengths 2, 5, 3, 4 reach the d2 > d3, d2 > d4 branch, and c1 and c2 trade places.
            if (d1 > d2)
            {
                if(d1 > d3)
                {
                    if(d1 > d4)
                    {

                    }
                    else
                    {
                        temp = c4;
                        c4 = c1;
                        c1 = temp;
                    }
                }
                else
                {
                    if(d3 > d4)
                    {
                        temp = c3;
                        c3 = c1;
                        c1 = temp;
                    }
                    else
                    {
                        temp = c4;
                        c4 = c1;
                        c1 = temp;
                    }
                }
            }
            else
            {
                if (d2 > d3)
                {
                    if(d2 > d4)
                    {
                        temp = c2;
                        c2 = c1;
                        c1 = temp;
                    }
                    else
                    {
                        if(d3 > d4)
                        {
                            temp = c3;
                            c3 = c1;
                            c1 = temp;
                        }
                        else
                        {
                            temp = c4;
                            c4 = c1;
                            c1 = temp;
                        }
                    }
                }
                else
                {
                    if(d3 > d4)
                    {
                        temp = c3;
                        c3 = c1;
                        c1 = temp;
                    }
                    else
                    {
                        temp = c4;
                        c4 = c1;
                        c1 = temp;
                    }
                }
            }

            Point3d pt11 = c1.PointAtStart, pt12 = c1.PointAtEnd;
            // Finds the curve that starts at c1's end. c2 is reversed, or else c3 or c4 is swapped
            // into c2 and reversed if its end is the match. No curve within endPtTol returns null.
            if (c2.PointAtStart.DistanceTo(pt12) > endPtTol)
            {
                if (c2.PointAtEnd.DistanceTo(pt12) < endPtTol)
                    c2.Reverse();
                else if (c3.PointAtStart.DistanceTo(pt12) < endPtTol)
                {
                    temp = c3;
                    c3 = c2;
                    c2 = temp;
                }
                else if (c3.PointAtEnd.DistanceTo(pt12) < endPtTol)
                {
                    temp = c3;
                    c3 = c2;
                    c2 = temp;
                    c2.Reverse();
                }
                else if (c4.PointAtStart.DistanceTo(pt12) < endPtTol)
                {
                    temp = c4;
                    c4 = c2;
                    c2 = temp;
                }
                else if (c4.PointAtEnd.DistanceTo(pt12) < endPtTol)
                {
                    temp = c4;
                    c4 = c2;
                    c2 = temp;
                    c2.Reverse();
                }
                else
                    return null;
            }
            Point3d pt32 = c2.PointAtEnd;
            // The same search for the curve leaving pt32, among c3 and c4 only.
            if (c3.PointAtStart.DistanceTo(pt32) > endPtTol)
            {
                if (c3.PointAtEnd.DistanceTo(pt32) < endPtTol)
                    c3.Reverse();
                else if (c4.PointAtStart.DistanceTo(pt32) < endPtTol)
                {
                    temp = c4;
                    c4 = c3;
                    c3 = temp;
                }
                else if (c4.PointAtEnd.DistanceTo(pt32) < endPtTol)
                {
                    temp = c4;
                    c4 = c3;
                    c3 = temp;
                    c3.Reverse();
                }
                else
                    return null;
            }
            // pt42 is the fourth corner; c4 is turned so it starts there and runs back toward
            // pt11.
            Point3d pt42 = c3.PointAtEnd;
            if (c4.PointAtStart.DistanceTo(pt42) > c4.PointAtEnd.DistanceTo(pt42))
                c4.Reverse();

            // At each corner, in the order c1/c2, c2/c3, c3/c4 and c4/c1, the tangent leaving one
            // curve is compared with the tangent entering the next. If the turn is below smooth,
            // the two curves are joined and the patch goes to meshTriBrep as three sides.
            double smooth = 0.34906585039886590, ang, ang2, lenA, lenC;
            ang = BasicOpenNurbs.calcAngleBetweenVectors(c1.TangentAt(c1.Domain.Max), c2.TangentAt(c2.Domain.Min));
            if (ang < smooth)
            {
                c1 = Curve.JoinCurves(new Curve[] { c1, c2 })[0];
                return meshTriBrep(b, c1, c3, c4, size);
            }
            ang2 = BasicOpenNurbs.calcAngleBetweenVectors(c2.TangentAt(c2.Domain.Max), c3.TangentAt(c3.Domain.Min));
            if (ang2 < smooth)
            {
                c2 = Curve.JoinCurves(new Curve[] { c2, c3 })[0];
                return meshTriBrep(b, c1, c2, c4, size);
            }

            ang = BasicOpenNurbs.calcAngleBetweenVectors(c3.TangentAt(c3.Domain.Max), c4.TangentAt(c4.Domain.Min));
            if (ang < smooth)
            {
                c3 = Curve.JoinCurves(new Curve[] { c3, c4 })[0];
                return meshTriBrep(b, c1, c2, c3, size);
            }

            ang = BasicOpenNurbs.calcAngleBetweenVectors(c4.TangentAt(c4.Domain.Max), c1.TangentAt(c1.Domain.Min));
            if (ang < smooth)
            {
                c1 = Curve.JoinCurves(new Curve[] { c4, c1 })[0];
                return meshTriBrep(b, c1, c2, c3, size);
            }
            d1 = c1.GetLength();
            d2 = c2.GetLength();
            d3 = c3.GetLength();
            d4 = c4.GetLength();
            // Vertices 0 to 3 are the corners pt11, pt12, pt32 and pt42.
            Mesh ret = new Mesh();
            ret.Vertices.Add(pt11);
            ret.Vertices.Add(pt12);
            ret.Vertices.Add(pt32);
            ret.Vertices.Add(pt42);
            int count;
            Point3d[] pts1 = new Point3d[0], pts2 = new Point3d[0], pts3 = new Point3d[0], pts4 = new Point3d[0], pts;
            // Unlike meshTriBrep, an edge shorter than two target lengths is not divided here: its
            // points array stays empty, so it contributes no vertices. Example: d1 = 7 with size 3
            // gives count 2 and one interior point; d1 = 5 gives count 1 and none.
            count = (int)(d1 / size);
            if (count > 1)
                c1.DivideByCount(count, false, out pts1);
            count = (int)(d3 / size);
            if (count > 1)
                c3.DivideByCount(count, false, out pts3);
            count = (int)(d2 / size);
            if (count > 1)
                c2.DivideByCount(count, false, out pts2);
            count = (int)(d4 / size);
            if (count > 1)
                c4.DivideByCount(count, false, out pts4);
            // An empty points array has upper bound -1, so its loop below adds nothing and its
            // degs list stays empty.
            int i, numIntevals1 = pts1.GetUpperBound(0), numIntevals2 = pts2.GetUpperBound(0), numIntevals3 = pts3.GetUpperBound(0), numIntevals4 = pts4.GetUpperBound(0);
            List<int> degs1 = new List<int>(numIntevals1 + 1), degs2 = new List<int>(numIntevals2 + 1), degs3 = new List<int>(numIntevals3 + 1), degs4 = new List<int>(numIntevals4 + 1);
            // Interior points are numbered on from 4 in the order c1, c2, c3, c4.
            int prev = 4;
            for (i = 0; i <= numIntevals1; i++)
            {
                ret.Vertices.Add(pts1[i]);
                degs1.Add(prev++);
            }
            for (i = 0; i <= numIntevals2; i++)
            {
                ret.Vertices.Add(pts2[i]);
                degs2.Add(prev++);
            }
            for (i = 0; i <= numIntevals3; i++)
            {
                ret.Vertices.Add(pts3[i]);
                degs3.Add(prev++);
            }
            for (i = 0; i <= numIntevals4; i++)
            {
                ret.Vertices.Add(pts4[i]);
                degs4.Add(prev++);
            }
            // lenA and lenC start as the chords across the c4 and c2 sides; the blocks below lower
            // them to the nearest skewed distance they find.
            lenA = pt11.DistanceTo(pt42);
            lenC = pt12.DistanceTo(pt32);

            // The rungs will pair pts1[n2..running1] with pts3 running from running3 down to n4.
            // The next two blocks shrink these ranges at each end when a corner is nearer to
            // points on the opposite long side than to its own neighbouring corner, so rungs stay
            // short on skewed patches.
            int running1 = numIntevals1, n2 = 0, running3 = numIntevals3, n4 = 0;
            double closest, len2, len4;
            // At the c4 end, pts3 is stepped back from its last point, next to pt42, while each
            // step comes closer to pt11; those points leave the rung range for a corner fan. If
            // the first is not closer, pts1 is instead walked from its start while each point
            // comes closer to pt42. Example: pt11 is 4 from pt42, 3 from pts3[last] and 2.5 from
            // the point before, with the next one farther; running3 then drops by two.
            if (running3 >= 0)
            {
                closest = pt11.DistanceTo(pts3[running3]);
                if (closest < lenA)
                {
                    lenA = closest;
                    running3--;
                    if (running3 > 0)
                    {
                        closest = pt11.DistanceTo(pts3[running3]);
                        while (closest < lenA)
                        {
                            lenA = closest;
                            running3--;
                            if (running3 < 1)
                                break;
                            closest = pt11.DistanceTo(pts3[running3]);
                        }
                    }
                }
                else
                {
                    if (running1 > 0)
                    {
                        closest = pt42.DistanceTo(pts1[n2]);
                        if (closest < lenA)
                        {
                            n2++;
                            lenA = closest;
                            if (n2 < running1)
                            {
                                closest = pt42.DistanceTo(pts1[n2]);
                                while (closest < lenA)
                                {
                                    lenA = closest;
                                    n2++;
                                    if (n2 > numIntevals1)
                                        break;
                                    closest = pt42.DistanceTo(pts1[n2]);
                                }
                            }
                        }
                    }
                }
            }
            // The same at the c2 end: pts1 is walked back from its last point while it comes
            // closer to pt32; otherwise pts3 is walked forward from its start while it comes
            // closer to pt12.
            if (running1 >= 0)
            {
                len2 = pt32.DistanceTo(pts1[running1]);
                if (len2 < lenC)
                {
                    running1--;
                    lenC = len2;
                    if (running1 > 0)
                    {
                        len2 = pt32.DistanceTo(pts1[running1]);
                        while (len2 < lenC)
                        {
                            lenC = len2;
                            running1--;
                            if (running1 < 0)
                                break;
                            len2 = pt32.DistanceTo(pts1[running1]);
                        }
                    }
                }
                else
                {
                    if (running3 >= 0)
                    {
                        len4 = pt12.DistanceTo(pts3[n4]);
                        if (len4 < lenC)
                        {
                            n4++;
                            lenC = len4;
                            if (n4 < running3)
                            {
                                len4 = pt12.DistanceTo(pts3[n4]);
                                while (len4 < lenC)
                                {
                                    lenC = len4;
                                    n4++;
                                    if (n4 > numIntevals3)
                                        break;
                                    len4 = pt12.DistanceTo(pts3[n4]);
                                }
                            }
                        }
                    }
                }
            }
            // Rows run from the c4 side to the c2 side; rows that must come before ones already
            // placed are put in with Insert(0, ...).
            List<List<int>> tris = new List<List<int>>();
            List<int> tri = new List<int>();
            // No skew at the c4 end: the first row is the c4 edge itself, read from pt11 to pt42
            // by reversing degs4, because c4 runs from pt42 to pt11.
            if (n2 == 0 && running3 == numIntevals3)
            {
                tri.Add(0);
                List<int> rev = new List<int>(degs4.ToArray());
                rev.Reverse();
                tri.AddRange(rev);
                tri.Add(3);
                tris.Add(tri);
            }
            else if (n2 == 0)
            {
                if (numIntevals3 == running3 + 1)
                {
                    tri.Add(0);
                    List<int> rev = new List<int>(degs4.ToArray());
                    rev.Reverse();
                    tri.AddRange(rev);
                    tri.Add(3);
                    tris.Add(tri);
                }
                else
                {
                    // Pairs c4 points from its end, near pt11, with set-aside c3 points from
                    // running3 + 2 outward. running3 + 1 is left for the rung from pt11 added
                    // below. Leftovers on either side pair with the other side's point nearest
                    // pt42.
                    int i3 = Math.Min(numIntevals3, running3 + 2), i4 = numIntevals4;

                    while (i3 <= numIntevals3 && i4 >= 0)
                    {
                        tri = new List<int>();
                        tri.Add(degs4[i4]);
                        LineCurve c = new LineCurve(pts4[i4], pts3[i3]);
                        count = (int)(c.GetLength() / size);
                        if (count > 1)
                        {
                            c.DivideByCount(count, false, out pts);
                            int upper = pts.GetUpperBound(0);
                            for (i = 0; i <= upper; i++)
                            {
                                ret.Vertices.Add(b.ClosestPoint(pts[i]));
                                tri.Add(prev++);
                            }
                        }
                        tri.Add(degs3[i3]);
                        tris.Insert(0, tri);

                        i3++;
                        i4--;
                    }
                    while (i4 >= 0)
                    {
                        tri = new List<int>();
                        tri.Add(degs4[i4]);
                        LineCurve c = new LineCurve(pts4[i4], pts3[numIntevals3]);
                        count = (int)(c.GetLength() / size);
                        if (count > 1)
                        {
                            c.DivideByCount(count, false, out pts);
                            int upper = pts.GetUpperBound(0);
                            for (i = 0; i <= upper; i++)
                            {
                                ret.Vertices.Add(b.ClosestPoint(pts[i]));
                                tri.Add(prev++);
                            }
                        }
                        tri.Add(degs3[numIntevals3]);
                        tris.Insert(0, tri);
                        i4--;
                    }
                    while (i3 <= numIntevals3)
                    {
                        tri = new List<int>();
                        tri.Add(degs4[0]);
                        LineCurve c = new LineCurve(pts4[0], pts3[i3]);
                        count = (int)(c.GetLength() / size);
                        if (count > 1)
                        {
                            c.DivideByCount(count, false, out pts);
                            int upper = pts.GetUpperBound(0);
                            for (i = 0; i <= upper; i++)
                            {
                                ret.Vertices.Add(b.ClosestPoint(pts[i]));
                                tri.Add(prev++);
                            }
                        }
                        tri.Add(degs3[i3]);
                        tris.Insert(0, tri);

                        i3++;
                    }
                    tri = new List<int>();
                    tri.Add(3);
                    tris.Insert(0, tri);
                }

                tri = new List<int>();
                tri.Add(0);
                // Rung from corner pt11 to the first set-aside c3 point, placed just before the
                // main rungs.
                LineCurve c0 = new LineCurve(c1.PointAtStart, pts3[running3 + 1]);
                count = (int)(c0.GetLength() / size);
                if (count > 1)
                {
                    c0.DivideByCount(count, false, out pts);
                    int upper = pts.GetUpperBound(0);
                    for (i = 0; i <= upper; i++)
                    {
                        ret.Vertices.Add(b.ClosestPoint(pts[i]));
                        tri.Add(prev++);
                    }
                }
                tri.Add(degs3[running3 + 1]);
                tris.Add(tri);
            }
            else
            {
                if (n2 == 1)
                {
                    tri.Add(0);
                    List<int> rev = new List<int>(degs4.ToArray());
                    rev.Reverse();
                    tri.AddRange(rev);
                    tri.Add(3);
                    tris.Add(tri);
                }
                else
                {
                    int i1 = Math.Max(n2 - 2, 0), i4 = 0;

                    while (i1 >= 0 && i4 <= numIntevals4)
                    {
                        tri = new List<int>();
                        tri.Add(degs1[i1]);
                        LineCurve c = new LineCurve(pts1[i1], pts4[i4]);
                        count = (int)(c.GetLength() / size);
                        if (count > 1)
                        {
                            c.DivideByCount(count, false, out pts);
                            int upper = pts.GetUpperBound(0);
                            for (i = 0; i <= upper; i++)
                            {
                                ret.Vertices.Add(b.ClosestPoint(pts[i]));
                                tri.Add(prev++);
                            }
                        }
                        tri.Add(degs4[i4]);
                        tris.Insert(0, tri);
                        i1--;
                        i4++;
                    }
                    while (i1 >= 0)
                    {
                        tri = new List<int>();
                        tri.Add(degs1[i1]);
                        LineCurve c = new LineCurve(pts1[i1], pts4[numIntevals4]);
                        count = (int)(c.GetLength() / size);
                        if (count > 1)
                        {
                            c.DivideByCount(count, false, out pts);
                            int upper = pts.GetUpperBound(0);
                            for (i = 0; i <= upper; i++)
                            {
                                ret.Vertices.Add(b.ClosestPoint(pts[i]));
                                tri.Add(prev++);
                            }
                        }
                        tri.Add(degs4[numIntevals4]);
                        tris.Insert(0, tri);

                        i1--;
                    }
                    while (i4 <= numIntevals4)
                    {
                        tri = new List<int>();
                        tri.Add(degs1[0]);
                        LineCurve c = new LineCurve(pts1[0], pts4[i4]);
                        count = (int)(c.GetLength() / size);
                        if (count > 1)
                        {
                            c.DivideByCount(count, false, out pts);
                            int upper = pts.GetUpperBound(0);
                            for (i = 0; i <= upper; i++)
                            {
                                ret.Vertices.Add(b.ClosestPoint(pts[i]));
                                tri.Add(prev++);
                            }
                        }
                        tri.Add(degs4[i4]);
                        tris.Insert(0, tri);
                        i4++;
                    }
                    tri = new List<int>();
                    tri.Add(0);
                    tris.Insert(0, tri);
                }

                tri = new List<int>();
                // Rung from the last set-aside c1 point to corner pt42, closing the fan.
                tri.Add(degs1[n2 - 1]);
                LineCurve c0 = new LineCurve(pts1[n2 - 1], pt42);
                count = (int)(c0.GetLength() / size);
                if (count > 1)
                {
                    c0.DivideByCount(count, false, out pts);
                    int upper = pts.GetUpperBound(0);
                    for (i = 0; i <= upper; i++)
                    {
                        ret.Vertices.Add(b.ClosestPoint(pts[i]));
                        tri.Add(prev++);
                    }
                }
                tri.Add(3);
                tris.Add(tri);
            }
            // Main rungs: pts1 ascending against pts3 descending, one pair per row, until either
            // range runs out.
            while (n2 <= running1 && running3 >= n4)
            {
                tri = new List<int>();
                tri.Add(degs1[n2]);
                LineCurve c = new LineCurve(pts1[n2], pts3[running3]);
                count = (int)(c.GetLength() / size);
                if (count > 1)
                {
                    c.DivideByCount(count, false, out pts);
                    int upper = pts.GetUpperBound(0);
                    for (i = 0; i <= upper; i++)
                    {
                        ret.Vertices.Add(b.ClosestPoint(pts[i]));
                        tri.Add(prev++);
                    }
                }
                tri.Add(degs3[running3]);
                tris.Add(tri);
                n2++;
                running3--;
            }
            // Leftover points of either range pair with the other range's last used end, pts3[n4]
            // or pts1[running1]; this step needs pts3 to have points.
            if (pts3.Length != 0)
            {
                while (n2 <= running1)
                {
                    tri = new List<int>();
                    tri.Add(degs1[n2]);
                    LineCurve c = new LineCurve(pts1[n2], pts3[n4]);
                    count = (int)(c.GetLength() / size);
                    if (count > 1)
                    {
                        c.DivideByCount(count, false, out pts);
                        int upper = pts.GetUpperBound(0);
                        for (i = 0; i <= upper; i++)
                        {
                            ret.Vertices.Add(b.ClosestPoint(pts[i]));
                            tri.Add(prev++);
                        }
                    }
                    tri.Add(degs3[n4]);
                    tris.Add(tri);
                    n2++;
                }
                while (running3 >= n4)
                {
                    tri = new List<int>();
                    tri.Add(degs1[running1]);
                    LineCurve c = new LineCurve(pts1[running1], pts3[running3]);
                    count = (int)(c.GetLength() / size);
                    if (count > 1)
                    {
                        c.DivideByCount(count, false, out pts);
                        int upper = pts.GetUpperBound(0);
                        for (i = 0; i <= upper; i++)
                        {
                            ret.Vertices.Add(b.ClosestPoint(pts[i]));
                            tri.Add(prev++);
                        }
                    }
                    tri.Add(degs3[running3]);
                    tris.Add(tri);
                    running3--;
                }
            }
            // Mirror of the c4 end for the c2 end. With nothing set aside, the last row is the c2
            // edge [1, degs2, 2]. Otherwise a rung runs to the far corner, followed by a fan
            // between the set-aside points and c2 that closes with a lone corner row.
            tri = new List<int>();
            if (n4 == 0 && running1 == numIntevals1)
            {
                tri.Add(1);
                tri.AddRange(degs2);
                tri.Add(2);
                tris.Add(tri);
            }
            else if (n4 == 0)
            {
                tri = new List<int>();
                tri.Add(degs1[running1 + 1]);
                LineCurve c0 = new LineCurve(pts1[running1 + 1], pt32);
                count = (int)(c0.GetLength() / size);
                if (count > 1)
                {
                    c0.DivideByCount(count, false, out pts);
                    int upper = pts.GetUpperBound(0);
                    for (i = 0; i <= upper; i++)
                    {
                        ret.Vertices.Add(b.ClosestPoint(pts[i]));
                        tri.Add(prev++);
                    }
                }
                tri.Add(2);
                tris.Add(tri);
                // Only one c1 point was set aside, so the c2 edge row follows directly.
                if (running1 + 1 == numIntevals1)
                {
                    tri = new List<int>();
                    tri.Add(1);
                    tri.AddRange(degs2);
                    tri.Add(2);
                    tris.Add(tri);
                }
                else
                {
                    // Pairs set-aside c1 points with c2 points taken from its end, lets leftovers
                    // reuse pts2[0] or the last c1 point, and ends with corner pt12 alone.
                    int i1 = Math.Min(running1 + 2, numIntevals1);
                    int i2 = numIntevals2;
                    while (i1 <= numIntevals1 && i2 >= 0)
                    {
                        tri = new List<int>();
                        tri.Add(degs1[i1]);
                        LineCurve c = new LineCurve(pts1[i1], pts2[i2]);
                        count = (int)(c.GetLength() / size);
                        if (count > 1)
                        {
                            c.DivideByCount(count, false, out pts);
                            int upper = pts.GetUpperBound(0);
                            for (i = 0; i <= upper; i++)
                            {
                                ret.Vertices.Add(b.ClosestPoint(pts[i]));
                                tri.Add(prev++);
                            }
                        }
                        tri.Add(degs2[i2]);
                        tris.Add(tri);

                        i1++;
                        i2--;
                    }
                    while (i1 <= numIntevals1)
                    {
                        tri = new List<int>();
                        tri.Add(degs1[i1]);
                        LineCurve c = new LineCurve(pts1[i1], pts2[0]);
                        count = (int)(c.GetLength() / size);
                        if (count > 1)
                        {
                            c.DivideByCount(count, false, out pts);
                            int upper = pts.GetUpperBound(0);
                            for (i = 0; i <= upper; i++)
                            {
                                ret.Vertices.Add(b.ClosestPoint(pts[i]));
                                tri.Add(prev++);
                            }
                        }
                        tri.Add(degs2[0]);
                        tris.Add(tri);

                        i1++;
                    }
                    while (i2 >= 0)
                    {
                        tri = new List<int>();
                        tri.Add(degs1[numIntevals1]);
                        LineCurve c = new LineCurve(pts1[numIntevals1], pts2[i2]);
                        count = (int)(c.GetLength() / size);
                        if (count > 1)
                        {
                            c.DivideByCount(count, false, out pts);
                            int upper = pts.GetUpperBound(0);
                            for (i = 0; i <= upper; i++)
                            {
                                ret.Vertices.Add(b.ClosestPoint(pts[i]));
                                tri.Add(prev++);
                            }
                        }
                        tri.Add(degs2[i2]);
                        tris.Add(tri);

                        i2--;
                    }
                    tri = new List<int>();
                    tri.Add(1);
                    tris.Add(tri);
                }
            }
            else
            {
                tri = new List<int>();
                tri.Add(1);
                // Rung from corner pt12 to the last set-aside c3 point.
                LineCurve c0 = new LineCurve(pt12, pts3[n4 - 1]);
                count = (int)(c0.GetLength() / size);
                if (count > 1)
                {
                    c0.DivideByCount(count, false, out pts);
                    int upper = pts.GetUpperBound(0);
                    for (i = 0; i <= upper; i++)
                    {
                        ret.Vertices.Add(b.ClosestPoint(pts[i]));
                        tri.Add(prev++);
                    }
                }
                tri.Add(degs3[n4 - 1]);
                tris.Add(tri);
                if (n4 == 1)
                {
                    tri = new List<int>();
                    tri.Add(1);
                    tri.AddRange(degs2);
                    tri.Add(2);
                    tris.Add(tri);
                }
                else
                {
                    // Pairs c2 points from its start with set-aside c3 points going down toward
                    // pts3[0]. Leftovers reuse pts3[0] or the last c2 point, and the lone corner
                    // pt32 ends the list.
                    int i2 = 0;
                    int i3 = Math.Max(n4 - 2, 0);

                    while (i2 <= numIntevals2 && i3 >= 0)
                    {
                        tri = new List<int>();
                        tri.Add(degs2[i2]);
                        LineCurve c = new LineCurve(pts2[i2], pts3[i3]);
                        count = (int)(c.GetLength() / size);
                        if (count > 1)
                        {
                            c.DivideByCount(count, false, out pts);
                            int upper = pts.GetUpperBound(0);
                            for (i = 0; i <= upper; i++)
                            {
                                ret.Vertices.Add(b.ClosestPoint(pts[i]));
                                tri.Add(prev++);
                            }
                        }
                        tri.Add(degs3[i3]);
                        tris.Add(tri);

                        i2++;
                        i3--;
                    }
                    while (i2 <= numIntevals2)
                    {
                        tri = new List<int>();
                        tri.Add(degs2[i2]);
                        LineCurve c = new LineCurve(pts2[i2], pts3[0]);
                        count = (int)(c.GetLength() / size);
                        if (count > 1)
                        {
                            c.DivideByCount(count, false, out pts);
                            int upper = pts.GetUpperBound(0);
                            for (i = 0; i <= upper; i++)
                            {
                                ret.Vertices.Add(b.ClosestPoint(pts[i]));
                                tri.Add(prev++);
                            }
                        }
                        tri.Add(degs3[0]);
                        tris.Add(tri);

                        i2++;
                    }
                    while (i3 >= 0)
                    {
                        tri = new List<int>();
                        tri.Add(degs2[numIntevals2]);
                        LineCurve c = new LineCurve(pts2[numIntevals2], pts3[i3]);
                        count = (int)(c.GetLength() / size);
                        if (count > 1)
                        {
                            c.DivideByCount(count, false, out pts);
                            int upper = pts.GetUpperBound(0);
                            for (i = 0; i <= upper; i++)
                            {
                                ret.Vertices.Add(b.ClosestPoint(pts[i]));
                                tri.Add(prev++);
                            }
                        }
                        tri.Add(degs3[i3]);
                        tris.Add(tri);

                        i3--;
                    }
                    tri = new List<int>();
                    tri.Add(2);
                    tris.Add(tri);
                }
            }
            // Stitches consecutive rows as in meshTriBrep, with extra cases for fans. Rows
            // starting at the same vertex begin with one triangle, and two rows of two entries
            // each are fully covered by it. Quads are laid only up to each row's second-to-last
            // entry. The last pair becomes a triangle when both rows end on the same vertex,
            // otherwise a quad, and any leftovers fan into triangles.
            int j = 1;
            while (j < tris.Count)
            {
                List<int> tria = tris[j - 1];
                List<int> trib = tris[j];
                int ia = 1, ib = 1;

                if (tria.Count - trib.Count >= 2)
                {
                    ret.Faces.AddFace(tria[ia - 1], tria[ia], trib[ib - 1]);
                    ia++;
                }
                else if (trib.Count - tria.Count >= 2)
                {
                    ret.Faces.AddFace(tria[ia - 1], trib[ib - 1], trib[ib]);
                    ib++;
                }
                else
                {
                    // Example: rows [4, 9] and [4, 12] share vertex 4 and give only the triangle
                    // (4, 9, 12).
                    if (tria[0] == trib[0])
                    {
                        ret.Faces.AddFace(tria[0], tria[ia++], trib[ib++]);
                        if (tria.Count == 2 && trib.Count == 2)
                        {
                            j++;
                            continue;
                        }
                    }
                }
                int Lengtha = tria.Count - 1, Lengthb = trib.Count - 1;
                for (; ia < Lengtha && ib < Lengthb; ia++)
                {
                    ret.Faces.AddFace(tria[ia - 1], tria[ia], trib[ib], trib[ib - 1]);
                    ib++;
                }
                // The rows' last entries: a shared final vertex, such as a corner both rows end
                // on, gives a triangle, otherwise a quad.
                if (ia < tria.Count && ib < trib.Count)
                {
                    if (tria[ia] == trib[ib])
                    {
                        ret.Faces.AddFace(tria[ia - 1], tria[ia++], trib[ib - 1]);
                        ib++;
                    }
                    else
                    {
                        ret.Faces.AddFace(tria[ia - 1], tria[ia++], trib[ib], trib[ib - 1]);
                        ib++;
                    }
                }
                while (ia < tria.Count)
                {
                    ret.Faces.AddFace(tria[ia - 1], tria[ia], trib[ib - 1]);
                    ia++;
                }
                while (ib < trib.Count)
                {
                    ret.Faces.AddFace(tria[ia - 1], trib[ib], trib[ib - 1]);

                    ib++;
                }
                j++;
            }
            return ret;
        }

        /// <summary>
        /// Builds a brep from a mesh, trying three stages in order. First, a loft between the two
        /// boundary loops when the mesh is a single band between them. Then, when collapseFaces is
        /// set, planar breps from groups of coplanar faces. Finally, one brep per face, joined
        /// together. Each stage falls through to the next when it yields nothing usable.
        /// </summary>
        internal static Brep MeshToBrep(Mesh msh, bool collapseFaces, bool triangulateNonPlanar, double tol, double continuousAngleThreshold)
        {
            // mergeFaces rewrites and appends faces on the mesh it receives, so the work happens
            // on a copy and msh keeps its own faces.
            Mesh mesh = msh.DuplicateMesh();
            Polyline[] nakedEdges = mesh.GetNakedEdges();
            if (nakedEdges != null && nakedEdges.Length == 2)
            {
                //Double Surface check
                Polyline crv1 = nakedEdges[0], crv2 = nakedEdges[1];
                Plane planeA = Plane.Unset, planeB = Plane.Unset;
                if (new PolylineCurve(crv1).TryGetPlane(out planeA, tol) && new PolylineCurve(crv2).TryGetPlane(out planeB, tol))
                {
                    // Both loops are flattened onto their fitted planes before the closure and
                    // planarity checks.
                    crv1.Transform(Transform.PlanarProjection(planeA));
                    crv2.Transform(Transform.PlanarProjection(planeB));
                    if (crv1.Count > 5 && crv1.Count == crv2.Count && crv1.IsClosed && crv2.IsClosed && new PolylineCurve(crv1).IsPlanar(tol) && new PolylineCurve(crv2).IsPlanar(tol))
                    {
                        // Each closed polyline repeats its first point, so point counts summing to
                        // the vertex count plus 2 mean every mesh vertex lies on one of the two
                        // loops. Example: two rings of 8 vertices give 16 vertices and two 9-point
                        // loops, and 18 = 16 + 2.
                        if (crv1.Count + crv2.Count == msh.Vertices.Count + 2)
                        {
                            // Each loop becomes an arc when one fits within tol, otherwise an
                            // interpolated curve; the loft is closed when the input mesh is.
                            Arc a1 = Curves.TryFit(crv1, tol), a2 = Curves.TryFit(crv2, tol);
                            Curve crvA = null, crvB = null;
                            if (a1.IsValid)
                                crvA = new ArcCurve(a1);
                            else
                                crvA = Curves.Interpolate(crv1, continuousAngleThreshold);
                            if (a2.IsValid)
                                crvB = new ArcCurve(a2);
                            else
                                crvB = Curves.Interpolate(crv2, continuousAngleThreshold);

                            // Only a single loft result is accepted; anything else falls through
                            // to the next stage.
                            Brep[] breps = Brep.CreateFromLoft(new List<Curve>() { crvA, crvB }, Point3d.Unset, Point3d.Unset, LoftType.Tight, msh.IsClosed);
                            if (breps != null && breps.Length == 1)
                                return breps[0];
                        }

                    }
                }
            }

            if (collapseFaces)
            {
                // Face groups come back as an outer polyline plus any holes, and each group is
                // turned into planar breps. One joined brep is returned directly, and several are
                // merged.
                List<List<Polyline>> planarFaces = mergeFaces(mesh, true, tol, tol);
                if (planarFaces != null)
                {
                    List<Brep> planarBreps = new List<Brep>();
                    foreach (List<Polyline> grp in planarFaces)
                    {
                        Brep[] breps = Brep.CreatePlanarBreps(grp.ConvertAll(x => new PolylineCurve(x)));
                        if (breps != null)
                            planarBreps.AddRange(breps);
                    }
                    Brep[] joinedBreps = Brep.JoinBreps(planarBreps, tol);
                    if (joinedBreps != null && joinedBreps.Length > 0)
                    {
                        // A null merge falls through to the per-face fallback.
                        Brep b = joinedBreps.Length == 1 ? joinedBreps[0] : Brep.MergeBreps(joinedBreps, tol);
                        if (b != null)
                            return b;
                    }
                }
            }

            List<Brep> untrimmedFaces = new List<Brep>();
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                MeshFace f = mesh.Faces[i];
                Point3f a = mesh.Vertices[f.A], b = mesh.Vertices[f.B], c = mesh.Vertices[f.C];
                // Fallback: every face becomes its own corner-point brep.
                if (f.IsTriangle)
                    untrimmedFaces.Add(Brep.CreateFromCornerPoints(a, b, c, tol));
                else
                {
                    Point3f d = mesh.Vertices[f.D];
                    // With triangulateNonPlanar, a quad whose fourth corner lies more than tol off
                    // the plane of its first three is split along a–c into (a, b, c) and (c, d,
                    // a). If that plane cannot be built, the quad is kept whole.
                    if (triangulateNonPlanar)
                    {
                        Point3d pt = Point3d.Origin;
                        Plane p = new Plane(a, b, c);
                        if (p.IsValid && p.RemapToPlaneSpace(new Point3d(d.X, d.Y, d.Z), out pt) && Math.Abs(pt.Z) > tol)
                        {
                            untrimmedFaces.Add(Brep.CreateFromCornerPoints(a, b, c, tol));
                            untrimmedFaces.Add(Brep.CreateFromCornerPoints(c, d, a, tol));
                        }
                        else
                            untrimmedFaces.Add(Brep.CreateFromCornerPoints(a, b, c, d, tol));
                    }
                    else
                        untrimmedFaces.Add(Brep.CreateFromCornerPoints(a, b, c, d, tol));
                }
            }
            // Joining stitches shared edges; a single piece is returned as it is, and several are
            // merged into one brep.
            Brep[] temp = Brep.JoinBreps(untrimmedFaces, tol);
            if (temp == null)
                return null;
            return temp.Length == 1 ? temp[0] : Brep.MergeBreps(temp, tol);
        }
        /// <summary>
        /// Per-edge record keyed by MyEdge.Name: the edge's length, its index in the edge list and
        /// the faces that use it. Faces is a list reference, so adding to it through a copy of the
        /// struct still updates the stored record.
        /// </summary>
        internal struct EdgeAggregate
        {
            internal double Length;
            internal int Edge;
            internal List<int> Faces;
            internal EdgeAggregate(double length, int edge, int face)
            {
                Length = length;
                Edge = edge;
                Faces = new List<int>() { face };
            }
        }
        /// <summary>
        /// An undirected edge between vertex indices A and B. Name orders the two ids so both
        /// directions give the same key; MyEdge(7, 3) and MyEdge(3, 7) are both named 3-7.
        /// </summary>
        internal struct MyEdge
        {
            internal string Name;
            internal int A, B;
            internal MyEdge(int a, int b)
            {
                A = a;
                B = b;
                Name = A < B ? A.ToString() + "-" + B.ToString() : B.ToString() + "-" + A.ToString();
            }
        }
        /// <summary>
        /// Prepares edge tables for the grouping overload. Each face gets a plane; non-planar quads
        /// are either split into two triangles or given Plane.Unset so they never merge. Every
        /// face's edges are then registered under their undirected names. Returns null for a mesh
        /// with an edge shared by more than two faces, or when the overload finds nothing to merge.
        /// Splitting quads changes the mesh's faces in place.
        /// </summary>
        internal static List<List<Polyline>> mergeFaces(Mesh mesh, bool triangulateNonPlanar, double deviationTol, double planeTol)
        {
            // planes, faceVertexIndices and faceEdges are all indexed by face.
            List<Plane> planes = new List<Plane>(mesh.Faces.Count);
            List<List<int>> faceVertexIndices = new List<List<int>>();
            List<HashSet<int>> faceEdges = new List<HashSet<int>>();

            List<Point3d> vertexList = mesh.Vertices.ToPoint3dArray().ToList();
            Dictionary<string, EdgeAggregate> dictionaryEdges = new Dictionary<string, EdgeAggregate>();
            List<MyEdge> myEdges = new List<MyEdge>();
            List<Tuple<int, int, int>> toAppend = new List<Tuple<int, int, int>>();
            for (int iFace = 0; iFace < mesh.Faces.Count; iFace++)
            {
                MeshFace mf = mesh.Faces[iFace];

                Point3d a = (Point3d)mesh.Vertices[mf.A], b = (Point3d)mesh.Vertices[mf.B], c = (Point3d)mesh.Vertices[mf.C];
                Plane p = new Plane(a, b, c);
                if (mf.IsQuad)
                {
                    Point3d d = (Point3d)mesh.Vertices[mf.D], ptOnPlane = Point3d.Unset;
                    // If the plane cannot remap D, the quad keeps the plane of its first three
                    // corners.
                    if (p.RemapToPlaneSpace(d, out ptOnPlane))
                    {
                        // Distance of D from the plane through A, B and C, compared with planeTol.
                        if (Math.Abs(ptOnPlane.Z) > planeTol)//non planar
                        {
                            if (triangulateNonPlanar)
                            {
                                // The quad is cut to (A, B, C) in place and (C, D, A) is queued;
                                // appending only after the loop keeps face indices and planes in
                                // step while iterating.
                                mesh.Faces.SetFace(iFace, mf.A, mf.B, mf.C);
                                toAppend.Add(new Tuple<int, int, int>(mf.C, mf.D, mf.A));
                            }
                            else
                                p = Plane.Unset;
                        }
                    }
                }
                planes.Add(p);
            }
            // Appended triangles take indices after every original face, and their planes are
            // added in the same order, so planes[i] stays the plane of face i.
            foreach (Tuple<int, int, int> v in toAppend)
            {
                mesh.Faces.AddFace(new MeshFace(v.Item1, v.Item2, v.Item3));
                planes.Add(new Plane((Point3d)mesh.Vertices[v.Item1], (Point3d)mesh.Vertices[v.Item2], (Point3d)mesh.Vertices[v.Item3]));
            }

            // Initializing faceEdges
            for (int iFace = 0; iFace < mesh.Faces.Count; iFace++)
            {
                MeshFace mf = mesh.Faces[iFace];

                Point3d a = (Point3d)mesh.Vertices[mf.A], b = (Point3d)mesh.Vertices[mf.B], c = (Point3d)mesh.Vertices[mf.C];
                List<int> vertexIndices = new List<int> { mf.A, mf.B, mf.C };
                MyEdge e1 = new MyEdge(mf.A, mf.B);
                string edgeName = e1.Name;
                HashSet<int> edges = new HashSet<int>();

                EdgeAggregate ea;
                // The first face on an edge creates the record, with a fresh index into myEdges; a
                // second face is added to the existing record.
                if (dictionaryEdges.TryGetValue(edgeName, out ea))
                {
                    if (ea.Faces.Count > 1) // We can't handle more than 2 faces sharing an edge, as is the case in non-manifold meshes, return null
                        return null;

                    ea.Faces.Add(iFace);

                    edges.Add(ea.Edge);
                }
                else
                {
                    // The record's Edge is myEdges.Count before the add, which is the index the
                    // new MyEdge receives.
                    dictionaryEdges.Add(edgeName, new EdgeAggregate(vertexList[mf.A].DistanceTo(vertexList[mf.B]), myEdges.Count, iFace));
                    edges.Add(myEdges.Count);
                    myEdges.Add(e1);
                }

                MyEdge e2 = new MyEdge(mf.B, mf.C);
                edgeName = e2.Name;

                if (dictionaryEdges.ContainsKey(edgeName))
                {
                    EdgeAggregate existing = dictionaryEdges[edgeName];
                    if (existing.Faces.Count > 1) // We can't handle more than 2 faces sharing an edge, as is the case in non-manifold meshes, return null
                        return null;

                    existing.Faces.Add(iFace);
                    edges.Add(existing.Edge);
                }
                else
                {
                    dictionaryEdges.Add(edgeName, new EdgeAggregate(vertexList[mf.B].DistanceTo(vertexList[mf.C]), myEdges.Count, iFace));
                    edges.Add(myEdges.Count);
                    myEdges.Add(e2);
                }

                // Triangles close with C–A; quads add C–D and D–A, and D joins the corner list.
                if (mf.IsTriangle)
                {
                    MyEdge e3 = new MyEdge(mf.C, mf.A);
                    edgeName = e3.Name;
                    if (dictionaryEdges.ContainsKey(edgeName))
                    {
                        EdgeAggregate existing = dictionaryEdges[edgeName];
                        if (existing.Faces.Count > 1) // We can't handle more than 2 faces sharing an edge, as is the case in non-manifold meshes, return null
                            return null;

                        existing.Faces.Add(iFace);
                        edges.Add(existing.Edge);
                    }
                    else
                    {
                        dictionaryEdges.Add(edgeName, new EdgeAggregate(vertexList[mf.A].DistanceTo(vertexList[mf.C]), myEdges.Count, iFace));
                        edges.Add(myEdges.Count);
                        myEdges.Add(e3);
                    }
                }
                else
                {
                    MyEdge e3 = new MyEdge(mf.C, mf.D);
                    edgeName = e3.Name;
                    if (dictionaryEdges.ContainsKey(edgeName))
                    {
                        EdgeAggregate existing = dictionaryEdges[edgeName];
                        if (existing.Faces.Count > 1) // We can't handle more than 2 faces sharing an edge, as is the case in non-manifold meshes, return null
                            return null;

                        existing.Faces.Add(iFace);
                        edges.Add(existing.Edge);
                    }
                    else
                    {
                        dictionaryEdges.Add(edgeName, new EdgeAggregate(vertexList[mf.D].DistanceTo(vertexList[mf.C]), myEdges.Count, iFace));
                        edges.Add(myEdges.Count);
                        myEdges.Add(e3);
                    }

                    MyEdge e4 = new MyEdge(mf.A, mf.D);
                    edgeName = e4.Name;
                    if (dictionaryEdges.ContainsKey(edgeName))
                    {
                        EdgeAggregate existing = dictionaryEdges[edgeName];
                        if (existing.Faces.Count > 1) // We can't handle more than 2 faces sharing an edge, as is the case in non-manifold meshes, return null
                            return null;

                        existing.Faces.Add(iFace);
                        edges.Add(existing.Edge);
                    }
                    else
                    {
                        dictionaryEdges.Add(edgeName, new EdgeAggregate(vertexList[mf.D].DistanceTo(vertexList[mf.A]), myEdges.Count, iFace));
                        edges.Add(myEdges.Count);
                        myEdges.Add(e4);
                    }
                    Point3d test = vertexList[mf.D];
                    vertexIndices.Add(mf.D);

                }

                // faceEdges[i] and faceVertexIndices[i] line up with face i and with planes[i].
                faceEdges.Add(edges);

                faceVertexIndices.Add(vertexIndices);
            }

            // facesToIgnore starts empty, so nothing is excluded.
            return mergeFaces(dictionaryEdges, vertexList, myEdges, faceVertexIndices, faceEdges, planes, new HashSet<int>(), mesh.GetBoundingBox(false), deviationTol, planeTol);
        }
        /// <summary>
        /// Runs Rhino's quad remesher, computing vertex normals on the input first if it has none,
        /// so the input mesh can change. The result is returned only when it has fewer faces than
        /// the input; otherwise the method returns null.
        /// </summary>
        internal static Mesh QuadRemesh(Mesh mesh, QuadRemeshParameters parameters)
        {
            if(mesh.Normals.Count == 0)
                mesh.Normals.ComputeNormals();
            Mesh result = mesh.QuadRemesh(parameters);
            if (result != null && result.Faces.Count < mesh.Faces.Count)
                return result;
            return null;
        }
        
        /// <summary>
        /// Groups coplanar faces by dissolving shared edges, longest edge first. index maps each
        /// face to the slot that now represents its group, and a group's faceEdges keeps only the
        /// edges it uses once, which form its boundary. After grouping, nearby vertices are welded
        /// and each group's boundary is joined into an outer polyline plus holes. Returns null if
        /// nothing merged or a boundary cannot be turned into polylines.
        /// </summary>
        internal static List<List<Polyline>> mergeFaces(Dictionary<string, EdgeAggregate> dictionaryEdges, List<Point3d> vertices, List<MyEdge> edges, List<List<int>> faceVertices, List<HashSet<int>> faceEdges, List<Plane> planes, HashSet<int> facesToIgnore, BoundingBox bb, double deviationTol, double planeTol)
        {
            bool merged = false;
            // index[i] is the group slot for face i; every face starts as its own group.
            List<int> index = new List<int>(planes.Count);
            for (int i = 0; i < planes.Count; i++)
                index.Add(i);
            // pairs holds (edge index, faces on the edge), sorted by edge length with the longest
            // first, so large neighbours are decided before small ones.
            var pairs = dictionaryEdges.OrderByDescending(x => x.Value.Length).ToList().ConvertAll(x => new Tuple<int, List<int>>(x.Value.Edge, x.Value.Faces));

            for (int iEdge = 0; iEdge < pairs.Count; iEdge++)
            {
                Tuple<int, List<int>> edgeData = pairs[iEdge];
                int edge = edgeData.Item1;
                MyEdge e = edges[edge];
                int vertexA = e.A;
                int vertexB = e.B;
                // Edges are skipped when either end vertex id is in facesToIgnore.
                if (facesToIgnore.Contains(vertexA) || facesToIgnore.Contains(vertexB))
                    continue;

                List<int> facesForEdge = edgeData.Item2;

                // Only edges shared by two faces can merge; edges with one face stay in that
                // face's set as boundary.
                if (facesForEdge.Count == 2)
                {
                    // A face index with no entry in index returns null.
                    if (facesForEdge[0] >= index.Count || facesForEdge[1] >= index.Count)
                        return null;
                    int iFirstFace = index[facesForEdge[0]];
                    int iSecondFace = index[facesForEdge[1]];

                    // The shared edge is now inside the group and is dropped from its boundary
                    // set.
                    if (iFirstFace == iSecondFace) // these are already coplanar and in the same plane group
                    {
                        faceEdges[iFirstFace].Remove(edge);
                        continue;
                    }

                    Plane plane = planes[iFirstFace];
                    // Non-planar quads carry Plane.Unset and never join a group.
                    if (!plane.IsValid || !planes[iSecondFace].IsValid)//nonplanar face
                        continue;
                    List<int> firstFaceVertices = faceVertices[iFirstFace];
                    List<int> secondFaceVertices = faceVertices[iSecondFace];

                    // The second group's corners off the shared edge must lie within planeTol of
                    // the first group's plane. The corner lists used are the ones stored for each
                    // group's representative face.
                    bool add = true;
                    foreach (int vertex in secondFaceVertices)
                    {
                        if (vertex == vertexA || vertex == vertexB)//vertices on common edge
                            continue;
                        
                        Point3d pt = vertices[vertex], ptOnPlane = Point3d.Unset;
                        if (plane.RemapToPlaneSpace(pt, out ptOnPlane))
                        {
                            if (Math.Abs(ptOnPlane.Z) > planeTol)
                            {
                                add = false;
                                break;
                            }
                        }
                        else
                        {
                            add = false;
                            break;
                        }
                    }
                    // For two triangles the test is repeated the other way round, against the
                    // second triangle's plane; if that passes, the roles swap and the merge goes
                    // into the second triangle's group.
                    if (!add && firstFaceVertices.Count == 3 && secondFaceVertices.Count == 3)
                    {
                        add = true;
                        plane = planes[iSecondFace];
                        int temp = iFirstFace;
                        iFirstFace = iSecondFace;
                        iSecondFace = temp;//swap faces
                        foreach (int vertex in firstFaceVertices)
                        {
                            if (vertex == vertexA || vertex == vertexB)//vertices on common edge
                                continue;

                            Point3d pt = vertices[vertex], ptOnPlane = Point3d.Unset;
                            if (plane.RemapToPlaneSpace(pt, out ptOnPlane))
                            {
                                if (Math.Abs(ptOnPlane.Z) > planeTol)
                                {
                                    add = false;
                                    break;
                                }
                            }
                            else
                            {
                                add = false;
                                break;
                            }
                        }
                    }
                    if(add)
                    {
                        merged = true;

                        // Merging: the shared edge is removed from both sets, then the second
                        // group's edges are folded in by symmetric difference. Edges the two
                        // groups share cancel out, leaving only the combined boundary. Example:
                        // {1, 2, 5} and {5, 3, 4} sharing edge 5 give {1, 2, 3, 4}.
                        HashSet<int> firstFaceEdges = faceEdges[iFirstFace];
                        HashSet<int> secondFaceEdges = faceEdges[iSecondFace];

                        firstFaceEdges.Remove(edge);
                        faceEdges[iSecondFace].Remove(edge);
                        foreach (int otherEdge in secondFaceEdges)
                        {
                            if (firstFaceEdges.Contains(otherEdge))
                                firstFaceEdges.Remove(otherEdge);
                            else
                                firstFaceEdges.Add(otherEdge);
                        }
                        // The absorbed group's slots are nulled and every face that pointed to it
                        // is redirected, so index stays consistent for later edges.
                        faceEdges[iSecondFace] = null;

                        for (int i = 0; i < index.Count; i++)
                            if (index[i] == iSecondFace)
                                index[i] = iFirstFace;
                        faceVertices[iSecondFace] = null;
                    }
                }

            }

            if (!merged)
                return null;

            // Welds vertices within deviationTol: a vertex that Find places on an earlier one
            // takes that earlier location, so coincident boundary ends share one position.
            NodeOctree ocTree = new NodeOctree(deviationTol, bb);
            for (int i = 0; i < vertices.Count; i++)
            {
                Point3d pt = vertices[i];
                TreeNode<int, PointLocation> node = ocTree.Find(pt);
                if (node == null)
                    ocTree.Insert(i, pt);
                else
                    vertices[i] = node.mLocation.Location;
            }
            
            List<List<Polyline>> result = new List<List<Polyline>>();
            for (int i = 0; i < faceVertices.Count; i++)
            {
                if (faceEdges[i] == null || facesToIgnore.Contains(i))
                    continue;

                List<Line> lines = new List<Line>();
                HashSet<int> edgesToProcess = faceEdges[i];
                foreach (int edge in edgesToProcess)
                {
                    MyEdge e = edges[edge];
                    Line l = new Line(vertices[e.A], vertices[e.B]);
                    // Edges shorter than half deviationTol, which the welding can leave behind,
                    // are dropped.
                    if(l.Length > deviationTol/2)
                        lines.Add(l);
                }

                // A single joined polyline is a group without holes; one whose extent is below
                // deviationTol is skipped.
                List<Polyline> poly = Curves.tryJoin(lines, deviationTol);
                if(poly != null && poly.Count == 1)
                {
                    Polyline crv = poly[0];
                    if(crv.BoundingBox.Diagonal.Length < deviationTol)
                        continue;
                    result.Add(new List<Polyline>() { crv });
                }
                else
                {
                    // Otherwise the lines are joined into several loops. Any loop that is not a
                    // polyline fails the whole call, and loops with three or fewer points or a
                    // tiny extent are discarded.
                    Curve[] crvs = Curve.JoinCurves(lines.ConvertAll(x => new LineCurve(x)));
                    if (crvs == null || crvs.Length == 0)
                        return null;
                    List<Polyline> ties = new List<Polyline>();
                    foreach (Curve crv in crvs)
                    {
                        Polyline p = new Polyline();
                        if (!crv.TryGetPolyline(out p))
                            return null;
                        if (p.Count > 3 && p.BoundingBox.Diagonal.Length > deviationTol)
                            ties.Add(p);
                    }
                    // Loops are sorted largest first, and each remaining loop in turn acts as an
                    // exterior. Any smaller later loop whose first point lies inside it becomes
                    // one of its holes and leaves the list. Walking k downward keeps RemoveAt from
                    // shifting entries not yet visited.
                    ties = ties.OrderByDescending(x => x.BoundingBox.Diagonal.Length).ToList();
                    for (int j = 0; j < ties.Count; j++)
                    {
                        Polyline exterior = ties[j];
                        List<Polyline> polys = new List<Polyline>() { exterior };
                        for (int k = ties.Count - 1; k > j; k--)//order by largest first, so end has smallest
                        {
                            Polyline interior = ties[k];
                            if (Curves.contains(exterior, interior[0], deviationTol))
                            {
                                polys.Add(interior);
                                ties.RemoveAt(k);
                            }
                        }
                        result.Add(polys);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Links corners of the inner polylines ie to corners of the outer polyline plo. plo is cut
        /// into runs at every turn sharper than 25 degrees, and each inner polyline is reduced to
        /// its corners sharper than 25 degrees. Each inner corner then gets two lines, from its
        /// nearest and second-nearest candidate. The candidates are the closest vertex of each run
        /// and of each other inner polyline's corner list.
        /// </summary>
        internal static List<LineCurve> compMesh(Polyline plo, List<Polyline> ie, Brep orig)
        {
            double maxAngle = Rhino.RhinoMath.ToRadians(25);
            List<Polyline> ies = new List<Polyline>();
            Polyline crv = new Polyline();
            int count = plo.Count;
            // For a closed polyline the repeated last point is left out, so v starts as the
            // closing segment into plo[0].
            if(plo.IsClosed)
                count = plo.Count - 1;
            Vector3d v = plo[0] - plo[count - 1], v2;
            // Each vertex plo[i - 1] joins the current run. At a corner the run is finished with
            // that corner and a new run starts at it, so adjacent runs share their corner point.
            for(int i = 1; i < plo.Count; i++)
            {
                v2 = plo[i] - plo[i - 1];
                if(BasicOpenNurbs.calcAngleBetweenVectors(v2, v) > maxAngle)
                {
                    if(crv.Count > 0)
                    {
                        crv.Add(plo[i-1]);
                        ies.Add(crv);
                        crv = new Polyline();
                    }                    
                }
                crv.Add(plo[i - 1]);
                v = v2;
            }
            // Closes the final run back at plo[0], where the first run began.
            crv.Add(plo[0]);
            ies.Add(crv);
            List<LineCurve> res = new List<LineCurve>(plo.Count);

            List<Polyline> newLines = new List<Polyline>(ie.Count);
            for (int i=0;i< ie.Count; i++)
            {
                Polyline ln2 = new Polyline();
                crv = ie[i];
                // upper is the last distinct point: Count - 2 for a closed polyline, whose last
                // point repeats the first, and Count - 1 otherwise. In both cases the corner tests
                // wrap around through the segment from crv[upper] to crv[0].
                int upper = crv.Count - 2;
                if (!crv.IsClosed)
                    upper = crv.Count - 1;
                v = crv[0] - crv[upper];
                v2 = crv[1] - crv[0];
                // Corner test at crv[0], comparing the closing segment with the first one.
                // Example: a closed square has five points and upper 3, and all four 90-degree
                // corners are kept.
                if (BasicOpenNurbs.calcAngleBetweenVectors(v2, v) > maxAngle)
                    ln2.Add(crv[0]);
                v = v2;
                for (int j =2;j<= upper; j++)
                {
                    v2 = crv[j]-crv[j-1];
                    if (BasicOpenNurbs.calcAngleBetweenVectors(v2, v) > maxAngle)
                        ln2.Add(crv[j-1]);
                    v = v2;
                }
                v2 = crv[0] - crv[upper];
                if (BasicOpenNurbs.calcAngleBetweenVectors(v2, v) > maxAngle)
                    ln2.Add(crv[upper]);
                newLines.Add(ln2);
            }
            for (int i = 0; i < newLines.Count; i++)
            {
                crv = newLines[i];
                for (int j = 0; j < crv.Count; j++)
                {
                    Point3d pt = crv[j];
                    // best and first track the nearest candidate, bestt and second the next
                    // nearest. second starts equal to first, so with only one candidate both lines
                    // come from the same point.
                    int index = ies[0].ClosestIndex(pt);
                    Point3d first = ies[0][index], second = first, ptT;
                    double best = first.DistanceTo(pt), bestt = best;
                    for (int a = 1; a < ies.Count; a++)
                    {
                        index = ies[a].ClosestIndex(pt);
                        ptT = ies[a][index];
                        double lenT = ptT.DistanceTo(pt);
                        if (lenT < best)
                        {
                            bestt = best;
                            second = first;
                            best = lenT;
                            first = ptT;
                        }
                        else if (lenT < bestt)
                        {
                            bestt = lenT;
                            second = ptT;
                        }
                    }
                    // Corners of the same inner polyline and empty corner lists are not
                    // candidates.
                    for (int a = 0; a < newLines.Count; a++)
                    {
                        if (a == i || newLines[a].Count == 0)
                            continue;
                        index = newLines[a].ClosestIndex(pt);
                        ptT = newLines[a][index];
                        double lenT = ptT.DistanceTo(pt);
                        if (lenT < best)
                        {
                            bestt = best;
                            second = first;
                            best = lenT;
                            first = ptT;
                        }
                        else if (lenT < bestt)
                        {
                            bestt = lenT;
                            second = ptT;
                        }
                    }
                    // Both lines end at the inner corner pt.
                    res.Add(new LineCurve(first, pt));
                    res.Add(new LineCurve(second, pt));
                }
            }
            return res;
        }
    }
}
