// Project code: Voronoi edges as point pairs for PointCloudTools (a thin front on DALRONEX.Voronoi.Fortune).
using System.Collections.Generic;
using Rhino.Geometry;
using DALRONEX.Voronoi;

internal class PointPair
{
    internal Vector2d pos1;
    internal Vector2d pos2;
}

internal class PointPairCollection
{
    internal List<PointPair> vertices = new List<PointPair>();
}

internal static class PairFactory
{
    /// <summary>
    /// One pair per Voronoi edge of the points; edges running to infinity end well outside the
    /// points' extent.
    /// </summary>
    internal static PointPairCollection Compute(List<Vector2d> points)
    {
        PointPairCollection pairs = new PointPairCollection();
        foreach (VoronoiEdge e in Fortune.ComputeVoronoiGraph(points).Edges)
            pairs.vertices.Add(new PointPair { pos1 = e.VVertexA, pos2 = e.VVertexB });
        return pairs;
    }
}
