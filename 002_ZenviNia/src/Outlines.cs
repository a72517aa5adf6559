// Project code: Voronoi edges as outline segments for GeometryTools (a thin front on DALRONEX.Voronoi.Fortune).
using System.Collections.Generic;
using Rhino.Geometry;
using DALRONEX.Voronoi;

internal class OutlineSegment
{
    internal Vector2d A;
    internal Vector2d B;
}

internal class Outline
{
    internal List<OutlineSegment> m_lines = new List<OutlineSegment>();
}

internal static class OutlineFactory
{
    internal static Outline ComputeVoronoi(List<Vector2d> points)
    {
        Outline outline = new Outline();
        foreach (VoronoiEdge e in Fortune.ComputeVoronoiGraph(points).Edges)
            outline.m_lines.Add(new OutlineSegment { A = e.VVertexA, B = e.VVertexB });
        return outline;
    }
}
