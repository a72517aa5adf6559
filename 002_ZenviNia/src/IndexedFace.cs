using System.Collections.Generic;
using System.Linq;
using ZenviNia.Ifc;

/// <summary>
/// Represents a 3D polygon face (for export to IFC)
/// </summary>
internal class IndexedFace
{
    // Indices into the PointList holding the coordinates of the vertices of the main polygon. Note, the start point is not duplicated at the end. So if the outline is a triangle the list will have just 3 entries.
    internal List<int> Indices { get; private set; } = new List<int>();

    //Inner Loops represent holes in the polygon. May be multiple but rarely used
    internal List<List<int>> Voids { get; private set; } = new List<List<int>>();

    //Create the GG IfcIndexedPolygonalFace equivalent
    internal IfcIndexedPolygonalFace ToIfcFace(DatabaseIfc db)
    {
        // A face with any hole must use the with-voids subtype, otherwise the holes are dropped
        // from the export.
        if (Voids.Count > 0)
            return new IfcIndexedPolygonalFaceWithVoids(db, Indices, Voids);
        else
            return new IfcIndexedPolygonalFace(db, Indices);
    }
    //Debugger or text export format
    public override string ToString()
    {
        // Indices are written as stored, so the closing vertex is not repeated at the end of the
        // outline.
        string ret = " Outer=" + string.Join(", ", Indices) + StringTable.Get(5640);
        if (Voids.Count > 0)
            ret += string.Concat(Voids.Select(x => " InnerLoop=" + string.Join(", ", x) + StringTable.Get(5758)));
        return ret;
    }
}
