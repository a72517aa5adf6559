/*
 * Models a boundary representation as faces, loops, edges and nodes that reference each other,
 * with edges and faces also stored in keyed dictionaries on a MyBrep. An edge is keyed by its two
 * node indices in sorted order, so the key is the same in either direction. Building an edge or
 * face writes it into the owning MyBrep and replaces any entry with the same key or index.
 * isolateToBrepWorker copies one face's edges and nodes into a target brep and returns the indices
 * of neighbours still to visit. A loop can look at the neighbouring faces across its edges to find
 * a four-sided face whose two sides leaving the shared edge are parallel.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using ZenviNia.Ifc;
using Rhino.Geometry;

namespace ZenviNia.Geometry
{
    /// <summary>
    /// One boundary loop of a face: node indices in order, the edges between them, and a polyline
    /// through the node locations.
    /// </summary>
    class MyBrepLoop
    {
        internal List<int> Loop = new List<int>();
        internal List<MyBrepEdge> Edges = new List<MyBrepEdge>();
        internal MyBrepFace Face = null;
        internal Polyline Polyline = null;
        internal MyBrepLoop(MyBrepFace face, List<MyBrepNode> loop, List<MyBrepEdge> edges)
        {
            Face = face;
            // Only the indices are kept; the node positions live on in the polyline built next.
            Loop.AddRange(loop.Select(x => x.Index));
            Edges.AddRange(edges);
            Polyline = new Polyline(loop.Select(x => x.Location));
            // Repeats the first point so the polyline is closed; for a quadrilateral this gives
            // five points.
            Polyline.Add(Polyline[0]);
        }
        /// <summary>
        /// Takes the given polyline as it is, without closing it.
        /// </summary>
        internal MyBrepLoop(MyBrepFace face, List<int> loop, List<MyBrepEdge> edges, Polyline polyline)
        {
            Face = face;
            Loop.AddRange(loop);
            Edges.AddRange(edges);
            Polyline = polyline;
        }
        /// <summary>
        /// For each edge, simplifies the first loop of the face on the other side. If that polyline
        /// has five points, it is treated as a quadrilateral. The method looks for two consecutive
        /// corners lying within tol of this loop. It then compares the two sides that leave those
        /// corners, and returns the first such side when the two are parallel or antiparallel. It
        /// returns Unset if an edge has no second face or if nothing matches.
        /// </summary>
        internal Vector3d detectTransverseCandiate(double tol)
        {
            Polyline polyline = Polyline;
            // 0.1 degree in radians, about 0.001745.
            double angletol = 0.1 / 360.0 * 2 * Math.PI;
            foreach (MyBrepEdge edge in Edges)
            {
                MyBrepFace face2 = edge.AdjacentFace1 == Face ? edge.AdjacentFace2 : edge.AdjacentFace1;
                if (face2 == null)
                    return Vector3d.Unset;
                Polyline polyline2 = Curves.simplifyPolyline(face2.Loops[0].Polyline, tol);
                if (polyline2.Count == 5)
                {
                    // Corners 0 and 1 lie on this loop: compares side 1→2 with side 0→3. Index 4
                    // repeats corner 0.
                    if (polyline.ClosestPoint(polyline2[0]).DistanceTo(polyline2[0]) < tol)
                    {
                        if (polyline.ClosestPoint(polyline2[1]).DistanceTo(polyline2[1]) < tol)
                        {
                            Vector3d v1 = polyline2[2] - polyline2[1];
                            Vector3d v2 = polyline2[3] - polyline2[4];
                            if (v1.IsParallelTo(v2, angletol) != 0)
                                return v1;
                        }
                        else if (polyline.ClosestPoint(polyline2[3]).DistanceTo(polyline2[3]) < tol)
                        {
                            Vector3d v1 = polyline2[1] - polyline2[0];
                            Vector3d v2 = polyline2[2] - polyline2[3];
                            if (v1.IsParallelTo(v2, angletol) != 0)
                                return v1;
                        }
                    }
                    // These checks are not exclusive. The first pair that yields parallel sides
                    // returns.
                    if (polyline.ClosestPoint(polyline2[1]).DistanceTo(polyline2[1]) < tol)
                    {
                        if (polyline.ClosestPoint(polyline2[2]).DistanceTo(polyline2[2]) < tol)
                        {
                            Vector3d v1 = polyline2[0] - polyline2[1];
                            Vector3d v2 = polyline2[3] - polyline2[2];
                            if (v1.IsParallelTo(v2, angletol) != 0)
                                return v1;
                        }
                    }
                    if (polyline.ClosestPoint(polyline2[2]).DistanceTo(polyline2[2]) < tol)
                    {
                        if (polyline.ClosestPoint(polyline2[3]).DistanceTo(polyline2[3]) < tol)
                        {
                            Vector3d v1 = polyline2[0] - polyline2[3];
                            Vector3d v2 = polyline2[1] - polyline2[2];
                            if (v1.IsParallelTo(v2, angletol) != 0)
                                return v1;
                        }
                    }
                }
            }
            return Vector3d.Unset;
        }
    }
    class MyBrepNode
    {
        internal int Index { set; get; } = 0;
        internal Point3d Location { get; private set; } = Point3d.Origin;
        internal MyBrepNode(int index, Point3d location)
        {
            Index = index; Location = location;
        }
        public override string ToString() => Index.ToString() +" "+Location.ToString();
    }
    /// <summary>
    /// A directed view of an edge: when mFlipped is set, Vertex1 and Vertex2 are swapped, and the
    /// shared edge object is left unchanged.
    /// </summary>
    class MyBrepEdgeWrapper
    {
        internal MyBrepEdge mBrepEdge = null;
        internal bool mFlipped = false;
        internal MyBrepEdgeWrapper(MyBrepEdge edge, bool flip)
        {
            mBrepEdge = edge;
            mFlipped = flip;
        }
        internal MyBrepNode Vertex1 { get { return mFlipped ? mBrepEdge.Vertex2 : mBrepEdge.Vertex1; } }
        internal MyBrepNode Vertex2 { get { return !mFlipped ? mBrepEdge.Vertex2 : mBrepEdge.Vertex1; } }
        public override string ToString() => "OrientedEdge "+Vertex1.Index.ToString()+" "+Vertex2.Index.ToString()+" "+mBrepEdge.ToString();
    }
    class MyBrepEdge
    {
        internal string Name { get; private set; } = "";
        internal MyBrepFace AdjacentFace1 = null;
        internal MyBrepFace AdjacentFace2 = null;
        internal MyBrepNode Vertex1 = null;
        internal MyBrepNode Vertex2 = null;
        /// <summary>
        /// Registers itself in the adjacent face's brep under its key. An edge with the same vertex
        /// pair that is already stored is replaced.
        /// </summary>
        internal MyBrepEdge(MyBrepFace adjacent, MyBrepNode vertex1, MyBrepNode vertex2)
        {
            AdjacentFace1 = adjacent;
            Vertex1 = vertex1; Vertex2 = vertex2;
            int lower=0, higher=0;
            Name = generateKey(Vertex1,Vertex2, ref lower, ref higher);
            if(adjacent != null && adjacent.mBrep!=null)
                adjacent.mBrep.Edges[Name] = this;
        }
        public override string ToString() => Name;
        internal void AddLine(Rhino.RhinoDoc doc)
        {
            doc.Objects.AddLine(Vertex1.Location, Vertex2.Location);
        }
        /// <summary>
        /// Fills the first free face slot. On a third call, AdjacentFace1 is set to null and
        /// AdjacentFace2 keeps its face.
        /// </summary>
        internal void AddFace(MyBrepFace face)
        {
            if (AdjacentFace1 == null)
                AdjacentFace1 = face;
            else if (AdjacentFace2 == null)
                AdjacentFace2 = face;
            else
                AdjacentFace1 = null;
        }
        internal static string generateKey(MyBrepNode node1, MyBrepNode node2)
        {
            int lower = 0, higher = 0;
            return generateKey(node1, node2, ref lower, ref higher);
        }
        /// <summary>
        /// Orders the two indices so the key does not depend on direction: nodes 7 and 3 give lower
        /// 3, higher 7 and "E-v3- v7". Equal indices give an empty string.
        /// </summary>
        internal static string generateKey(MyBrepNode node1, MyBrepNode node2, ref int lower, ref int higher)
        {
            lower = node1.Index < node2.Index ? node1.Index : node2.Index;
            higher = lower == node1.Index ? node2.Index : node1.Index;
            if (lower == higher)
                return "";
            return "E-v" + lower.ToString() + "- v" + higher.ToString();
        }
    }
    class MyBrepFace
    {
        internal MyBrep mBrep = null;
        internal int Index = 0;
        internal Vector3d mNormal = Vector3d.Unset;
        internal List<MyBrepLoop> Loops = new List<MyBrepLoop>();
        internal List<MyBrepFace> AdjacentFaces = new List<MyBrepFace>();
        /// <summary>
        /// Stores itself in brep.BrepFaces under index, overwriting any face already there.
        /// </summary>
        internal MyBrepFace(MyBrep brep, int index, Vector3d normal)
        {
            if (brep != null)
            {
                brep.BrepFaces[index]=this;
                mBrep=brep;
            }
            Index = index;
            mNormal = normal;
        }
        /// <summary>
        /// Vertex indices are appended only when the face has exactly one loop.
        /// </summary>
        public override string ToString() => Index.ToString() + (Loops.Count == 1 ? " " + string.Join<int>(" ", Loops[0].Loop) : "");
        /// <summary>
        /// Marks this face processed and copies its edges and end nodes into brep, keeping any
        /// entry already stored under the same key. Returns this face's index first, then adjacent
        /// faces not yet processed. Those neighbours are not marked processed here, so they can
        /// show up in the results of several calls.
        /// </summary>
        internal List<int> isolateToBrepWorker(MyBrep brep, HashSet<int> processed)
        {
            List<int> candidates = new List<int>();
            candidates.Add(Index); processed.Add(Index);
            foreach (MyBrepLoop loop in Loops)
            {
                foreach(MyBrepEdge edge in loop.Edges)
                {
                    if (!brep.Edges.ContainsKey(edge.Name))
                        brep.Edges.Add(edge.Name, edge);
                    if(!brep.Points.ContainsKey(edge.Vertex1.Index))
                        brep.Points.Add(edge.Vertex1.Index, edge.Vertex1);
                    if (!brep.Points.ContainsKey(edge.Vertex2.Index))
                        brep.Points.Add(edge.Vertex2.Index, edge.Vertex2);
                }
            }
            foreach (MyBrepFace adjacent in AdjacentFaces)
            {
                if(!processed.Contains(adjacent.Index))
                    candidates.Add(adjacent.Index);
            }
            return candidates;
        }
    }
}
