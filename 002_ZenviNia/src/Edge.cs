/*
 * An undirected segment between two vertices that links up to two faces. Its key is built from the
 * sorted vertex indices, so either orientation gives the same key.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Linq;

internal class Edge 
{
    internal string Key { get; private set; } = "";   // unique index
    internal SurfaceNode FaceA = null;
    internal SurfaceNode FaceB = null;
    internal Vertex Start { get; private set; } = null;
    internal Vertex End { get; private set; } = null;
    internal Line Segment { get; private set; } = Line.Unset;
    internal Edge(SurfaceNode face, Vertex n1, Vertex n2)
    {
        FaceA = face;
        Start = n1; End = n2;
        Segment = new Line(n1.Point, n2.Point);
        int s = 0, e = 0;
        // The key is computed once here, so a later change to a vertex's Index does not update it.
        Key = ComputeKey(Start, End, ref s, ref e);
        if (face != null && face.Parent != null)
        {
            // Registered by key in the face's graph, so a later edge with the same vertex pair
            // replaces this one in the map.
            face.Parent.Edges[this.Key] = this;
        }
    }

    public override string ToString()
    { return Key; }

    internal void AddToDocument(RhinoDoc doc)
    {
        doc.Objects.AddLine(Start.Point, End.Point);
    }

    /// <summary>
    /// Fills FaceA first, then FaceB. A third call clears FaceA and leaves FaceB.
    /// </summary>
    internal void SetFace(SurfaceNode face)
    {
        if (FaceA == null)
            FaceA = face;
        else if (FaceB == null)
            FaceB = face;
        else
            FaceA = null;
    }

    internal static string MakeKey(Vertex n1, Vertex n2)
    {
        int s = 0, e = 0;
        return ComputeKey(n1, n2, ref s, ref e);
    }

    /// <summary>
    /// start gets the smaller index and end the other: vertices 7 and 3 give start 3, end 7 and the
    /// key E_3_7. Equal indices give an empty key.
    /// </summary>
    internal static string ComputeKey(Vertex n1, Vertex n2, ref int start, ref int end)
    {
        start = (n1.Index < n2.Index ? n1.Index : n2.Index);
        end = (start == n1.Index ? n2.Index : n1.Index);
        return (start == end) ? "" : "E_" + start + "_" + end;
    }

}
