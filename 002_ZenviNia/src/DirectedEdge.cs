/*
 * Views a shared Edge in one direction: when Reversed is true, Start and End swap, so loops can
 * walk an edge either way without changing it.
 */
using Rhino.Geometry;
using System;

internal class DirectedEdge
{
    internal Edge Edge = null;
    internal bool Reversed = false;

    internal DirectedEdge(Edge edge, bool dir)
    {
        Edge = edge;
        Reversed = dir;
    }

    internal Vertex Start
    {
        get
        {
            return Reversed ? Edge.End : Edge.Start;
        }
    }

    internal Vertex End
    {
        get
        {
            return Reversed ? Edge.Start : Edge.End;
        }
    }


    public override string ToString()
    { return "Dir=" + Start.Index + ", " + End.Index + ", " + Edge; }

}
