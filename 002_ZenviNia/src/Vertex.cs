/*
 * A numbered point with an extra integer tag. Edge keys and loop index lists identify it by Index.
 */
using Rhino.Geometry;
using System;

internal class Vertex 
{
    internal int Index { get; set; } = 0;
    internal int Tag { get; set; } = 0; 
    internal Point3d Point { get; private set; } = Point3d.Origin;

    internal Vertex(int id, Point3d pt)
    {
        Index = id; Point = pt; 
    }

    public override string ToString()
    { return Index + "\t" + Point; }
}
