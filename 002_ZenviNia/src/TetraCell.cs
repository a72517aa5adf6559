/*
 * Keeps TetraCellBase's layout and emission but swaps all four parts for OctahedronAlternateEdges.
 * The base constructor runs first and builds plain Octahedron parts. The assignments here replace
 * them, so the shift, the mirror and the envelope must be rebuilt afterwards from the new parts.
 */
using System;

using Rhino.Geometry;

internal class TetraCell : TetraCellBase
{
    internal TetraCell(double offset, double spacing) : base(offset, spacing)
    {
        template = new OctahedronAlternateEdges(cellSize, spacing);
        ShiftedPart = new OctahedronAlternateEdges(cellSize, spacing);
        MirroredPart = new OctahedronAlternateEdges(cellSize, spacing);
        ShiftedMirroredPart = new OctahedronAlternateEdges(cellSize, spacing);

        double half2 = offset/2;
        double height = offset*Math.Sqrt(3)/2;
        double halfDist = offset*Math.Sqrt(2.0/3.0)/2;
        cellSizeX = half2*2;
        cellSizeY = height*2;
        cellSizeZ = halfDist*4;

        Transform shift = Transform.Translation(-half2,height,0);
        ShiftedPart.TransformGeometry(shift);
        Transform mirror = Transform.Mirror(new Plane(new Point3d(0,0,halfDist),Vector3d.ZAxis));
        MirroredPart.TransformGeometry(mirror);
        // shift*mirror applies the mirror first and then the shift.
        ShiftedMirroredPart.TransformGeometry(shift*mirror);

        BoundingBox BB = this.template.ResultBrep.GetBoundingBox(true);
        BB.Union(ShiftedPart.ResultBrep.GetBoundingBox(true));
        BB.Union(MirroredPart.ResultBrep.GetBoundingBox(true));
        BB.Union(ShiftedMirroredPart.ResultBrep.GetBoundingBox(true));

        this.envelope = BB.ToBrep();
    }
}
