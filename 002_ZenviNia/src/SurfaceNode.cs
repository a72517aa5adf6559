/*
 * A face node of a graph holding a plane, boundary loops and child nodes. CollectUnvisited marks
 * the node done, merges its loops' edges and vertices into a graph and returns its own index
 * first, then the children not yet visited.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

internal class SurfaceNode
{
    internal FaceGraph Parent = null;
    internal int Index = 0;
    internal Rhino.Geometry.Plane Plane = Rhino.Geometry.Plane.Unset;
    internal List<BoundaryLoop> Polygons = new List<BoundaryLoop>();
    internal List<SurfaceNode> Children = new List<SurfaceNode>();

    internal SurfaceNode(FaceGraph p, int r, Rhino.Geometry.Plane a)
    { 
        // With a null graph the node is not registered in any face table and Parent stays null.
        if(p != null)
        {
            p.Faces[r] = this;
            Parent = p;
        }
        Index = r;
        Plane = a;
    }
    public override string ToString()
    {
        return Index.ToString() + (Polygons.Count == 1 ? " Shape=" + string.Join(", ", Polygons[0].VertexIndices) : "");
    }
    internal List<int> CollectUnvisited(FaceGraph p,HashSet<int> doneIndices)
    {
        List<int> childIndices = new List<int>();
        childIndices.Add(Index);
        doneIndices.Add(Index);
        foreach (BoundaryLoop y in Polygons)
        {
            foreach (Edge zz in y.Edges)
            {
                // The key checks keep the first edge or vertex stored for a key, and later
                // duplicates are skipped.
                if (!p.Edges.ContainsKey(zz.Key)) p.Edges.Add(zz.Key, zz);
                if (!p.Vertices.ContainsKey(zz.Start.Index)) p.Vertices.Add(zz.Start.Index, zz.Start);
                if (!p.Vertices.ContainsKey(zz.End.Index)) p.Vertices.Add(zz.End.Index, zz.End);
            }
        }
       
        // Children already in doneIndices are left out, but listing a child does not add it to
        // doneIndices.
        foreach (SurfaceNode y in Children) if (!doneIndices.Contains(y.Index)) childIndices.Add(y.Index);
        return childIndices;
    }
}
