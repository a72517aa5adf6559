/*
 * Pairs a SurfaceNode2 with a position and an index. CompareByPosition fits List.Sort as a
 * Comparison and returns -1, 1 or 0 by position alone, so Index plays no part in the order.
 */
using System;

internal class PositionedNode
{
    internal SurfaceNode2 Node;
    internal double Position;
    internal int Index;

    public override string ToString()
    {
        return StringTable.Get(6475) + Node.objectId.ToString() + StringTable.Get(6491) + Position.ToString() + StringTable.Get(6491) + Index.ToString();
    }
    internal PositionedNode(SurfaceNode2 node, double position, int index)
    {
        Node = node;
        Position = position;
        Index = index;
    }
    internal static int CompareByPosition(PositionedNode a, PositionedNode b)
    {
        if (a.Position < b.Position)
            return -1;
        if (a.Position > b.Position)
            return 1;
        return 0;
    }
}
