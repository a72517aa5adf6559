/*
 * Represents one closed boundary of a face as vertex indices, edges and a closed polyline, and
 * searches the faces across its edges for a side that runs away from the loop.
 * FindParallelEdgeVector takes each edge's neighbouring face and reduces that face's first
 * polygon. When the result has five points, it looks for two consecutive points lying on this
 * loop. It then compares the two sides leaving that shared side, and the first pair within 0.1
 * degree of parallel gives the result.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

internal class BoundaryLoop 
{
    internal List<int> VertexIndices = new List<int>();
    internal List<Edge> Edges = new List<Edge>();

    internal SurfaceNode Face = null;
    internal Polyline Polyline = null;

    internal BoundaryLoop(SurfaceNode lump, List<Vertex> nodes, List<Edge> edges)
    {
        Face = lump;
        VertexIndices.AddRange(nodes.Select(x => x.Index));
        Edges.AddRange(edges);
        // Appending the first point again closes the polyline, so four vertices give five points.
        Polyline = new Polyline(nodes.Select(x => x.Point));
        Polyline.Add(Polyline[0]);
    }

    internal BoundaryLoop(SurfaceNode face, List<int> vertexIndices, List<Edge> edges, Polyline polyline)
    {
        Face = face;
        VertexIndices.AddRange(vertexIndices);
        Edges.AddRange(edges);
        // The given polyline is used as passed, and this constructor does not close it.
        Polyline = polyline;
    }


    internal Vector3d FindParallelEdgeVector(double tol)
    {
        Polyline pl = Polyline;
        // This is the angular tolerance in radians: pi/1800 is 0.1 degree.
        double ang = Math.PI / 1800;
        foreach (Edge edge in Edges)
        {
            SurfaceNode oe = edge.FaceA == Face ? edge.FaceB : edge.FaceA;
            // An edge with no face on the other side is skipped.
            if (oe == null)
                continue;
            Polyline op = PolylineGeometry.ReducePolyline(oe.Polygons[0].Polyline, tol);
            // Five points are read as four sides op[0]-op[1], op[1]-op[2], op[2]-op[3] and
            // op[3]-op[4]. Any other count skips this edge.
            if (op.Count == 5)
            {
                if (pl.ClosestPoint(op[0]).DistanceTo(op[0]) < tol)
                {
                    if (pl.ClosestPoint(op[1]).DistanceTo(op[1]) < tol)
                    {
                        Vector3d p1v = op[2] - op[1];
                        Vector3d p2v = op[3] - op[4];
                        // IsParallelTo returns 1 or -1 for the same or opposite direction and 0
                        // otherwise, so either direction counts. The returned vector keeps p1v's
                        // direction.
                        if (p1v.IsParallelTo(p2v, ang) != 0)
                            return p1v;
                    }
                    else if (pl.ClosestPoint(op[3]).DistanceTo(op[3]) < tol)
                    {
                        Vector3d p1v = op[1] - op[0];
                        Vector3d p2v = op[2] - op[3];
                        if (p1v.IsParallelTo(p2v, ang) != 0)
                            return p1v;
                    }
                }
                if (pl.ClosestPoint(op[1]).DistanceTo(op[1]) < tol)
                {
                    if (pl.ClosestPoint(op[2]).DistanceTo(op[2]) < tol)
                    {
                        Vector3d p1v = op[0] - op[1];
                        Vector3d p2v = op[3] - op[2];
                        if (p1v.IsParallelTo(p2v, ang) != 0)
                            return p1v;
                    }
                }
                if (pl.ClosestPoint(op[2]).DistanceTo(op[2]) < tol)
                {
                    if (pl.ClosestPoint(op[3]).DistanceTo(op[3]) < tol)
                    {
                        Vector3d p1v = op[0] - op[3];
                        Vector3d p2v = op[1] - op[2];
                        if (p1v.IsParallelTo(p2v, ang) != 0)
                            return p1v;
                    }
                }
            }
        }
        return Vector3d.Unset;
    }
}
