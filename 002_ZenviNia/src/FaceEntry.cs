/*
 * Holds one mesh face together with a plane; both fields start as Unset until the constructor
 * assigns them.
 */
using ZenviNia.Structure;
using Rhino.Geometry;

internal class FaceEntry
{
    internal Rhino.Geometry.MeshFace Face = Rhino.Geometry.MeshFace.Unset;
    internal Rhino.Geometry.Plane FacePlane = Rhino.Geometry.Plane.Unset;
    internal FaceEntry(MeshFace face, Rhino.Geometry.Plane plane)
    {
        Face = face;
        FacePlane = plane;
    }
}
