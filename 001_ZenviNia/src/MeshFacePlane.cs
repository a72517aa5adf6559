/// <summary>
/// Pairs a Rhino mesh face with a reference plane; the constructor sets both, and their Unset
/// defaults are overwritten on construction.
/// </summary>
internal class MeshFacePlane {
    internal Rhino.Geometry.MeshFace Face = Rhino.Geometry.MeshFace.Unset;
    internal Rhino.Geometry.Plane ReferencePlane = Rhino.Geometry.Plane.Unset;
    internal MeshFacePlane(Rhino.Geometry.MeshFace face, Rhino.Geometry.Plane referencePlane) {
        Face = face;
        ReferencePlane = referencePlane;
    }
}
