/*
 * Builds a cluster of eight dome solids in two layers of four and decides, for one placement,
 * which domes go to the emitter, each with its own colour. The constructor sets the cell spacing
 * for each axis, places the domes with composed transforms and boxes them into an envelope. The
 * Accept overrides use those domes in the same three ways as the cube cluster: emit all, emit all
 * once the moved envelope meets a valid brep, or emit each dome whose moved centre lies inside a
 * brep.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel.Undo;


using Rhino.Geometry.Collections;
using Grasshopper.Kernel.Types;

class PlaneCluster : PatternBuilder
{
    /// <summary>
    /// Emits the eight domes in colour order and returns only the final emitter result; a null
    /// first dome returns false with nothing emitted.
    /// </summary>
    protected override bool AcceptAll(Transform pointTransform, Transform brepTransform)
    {
        if (dome1 == null)
            return false;

        bool first = emitter(dome1, pointTransform, colour0, brepTransform);
        emitter(dome2, pointTransform, colour1, brepTransform);
        emitter(dome3, pointTransform, colour2, brepTransform);
        emitter(dome4, pointTransform, colour3, brepTransform);
        emitter(dome5, pointTransform, colour4, brepTransform);
        emitter(dome6, pointTransform, colour5, brepTransform);
        emitter(dome7, pointTransform, colour6, brepTransform);
        return emitter(dome8, pointTransform, colour7, brepTransform);
    }
    /// <summary>
    /// Emits all eight domes at the first valid brep whose intersection with the moved envelope
    /// copy yields a curve or a point, and returns the last emitter result; otherwise it returns
    /// false. Each pass duplicates the envelope, so the shared one is never moved.
    /// </summary>
    protected override bool AcceptIntersecting(Rhino.Geometry.Transform pointTransform, Rhino.Geometry.Transform brepTransform)
    {
        if (dome1 == null)
            return false;

        for (int i = 0; i < validBrepCount; ++i)
        {
            var brep = validBreps[i];
            var envelopeCopy = envelope.DuplicateBrep();
            envelopeCopy.Transform(brepTransform);
            Curve[] curves = new Curve[0];
            Point3d[] points = new Point3d[0];
            if (Rhino.Geometry.Intersect.Intersection.BrepBrep(brep, envelopeCopy, tolerance, out curves, out points))
            {
                // An empty array has upper bound -1, so this skips any brep that the envelope
                // misses or lies wholly inside.
                if (curves.GetUpperBound(0) < 0 && points.GetUpperBound(0) < 0)
                    continue;

                else
                {
                    emitter(dome1, pointTransform, colour0, brepTransform);
                    emitter(dome2, pointTransform, colour1, brepTransform);
                    emitter(dome3, pointTransform, colour2, brepTransform);
                    emitter(dome4, pointTransform, colour3, brepTransform);
                    emitter(dome5, pointTransform, colour4, brepTransform);
                    emitter(dome6, pointTransform, colour5, brepTransform);
                    emitter(dome7, pointTransform, colour6, brepTransform);
                    return emitter(dome8, pointTransform, colour7, brepTransform);
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Each dome's centre is moved by pointTransform into a local copy and tested on its own. Only
    /// the domes inside some brep are emitted, and the method returns true either way.
    /// </summary>
    protected override bool AcceptEnclosed(Rhino.Geometry.Transform pointTransform, Rhino.Geometry.Transform brepTransform)
    {
        Point3d centre = dome1.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(dome1, pointTransform, colour0, brepTransform);

        centre = dome2.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(dome2, pointTransform, colour1, brepTransform);

        centre = dome3.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(dome3, pointTransform, colour2, brepTransform);

        centre = dome4.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(dome4, pointTransform, colour3, brepTransform);

        centre = dome5.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(dome5, pointTransform, colour4, brepTransform);

        centre = dome6.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(dome6, pointTransform, colour5, brepTransform);

        centre = dome7.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(dome7, pointTransform, colour6, brepTransform);

        centre = dome8.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(dome8, pointTransform, colour7, brepTransform);

        return true;
    }
    /// <summary>
    /// The base receives a quarter of size, while the per-axis spacing set here uses size itself.
    /// With size 4.0, the cell is 8.0 along X and 4.0 along Y and Z, and the stagger offset is 4.0.
    /// </summary>
    internal PlaneCluster(double size, double tol) : base(size / 4.0, tol)
    {
        cellSizeX = 2 * size;
        cellSizeY = size;
        cellSizeZ = size;
        staggerOffset = size;
        // Domes one to four are shifted half a size toward negative X. Domes five to eight use a
        // shift of half a size in +X and +Z, so the two layers sit one size apart in X and half a
        // size apart in Z.
        Vector3d shift = new Vector3d(-size / 2.0, 0.0, 0.0);
        dome1 = new DomeSolid(cellSize, tol);
        // RhinoCommon applies the rightmost factor of a product first. So each dome is lifted
        // cellSize along Y, then turned about Z, then moved along X, and given its layer shift
        // last.
        dome1.TransformGeometry(Transform.Translation(shift) * Transform.Translation(new Vector3d(0.0, cellSize, 0.0)));

        dome2 = new DomeSolid(cellSize, tol);
        // A half-turn about the Z axis through the origin sends the lifted point (0, cellSize, 0)
        // to (0, -cellSize, 0), placing this dome opposite the first.
        dome2.TransformGeometry(Transform.Translation(shift) * Transform.Rotation(Math.PI, Point3d.Origin) * Transform.Translation(new Vector3d(0.0, cellSize, 0.0)));

        dome3 = new DomeSolid(cellSize, tol);
        // A quarter-turn sends (0, cellSize, 0) to (-cellSize, 0, 0), and the +4 cellSize move
        // then brings that point to (3 cellSize, 0, 0) before the layer shift.
        dome3.TransformGeometry(Transform.Translation(shift) * Transform.Translation(new Vector3d(+4 * cellSize, 0.0, 0.0)) * Transform.Rotation(Math.PI * 0.5, Point3d.Origin) * Transform.Translation(new Vector3d(0.0, cellSize, 0.0)));

        dome4 = new DomeSolid(cellSize, tol);
        // The negative quarter-turn sends (0, cellSize, 0) to (cellSize, 0, 0), and the -4
        // cellSize move brings it to (-3 cellSize, 0, 0), mirroring the third dome.
        dome4.TransformGeometry(Transform.Translation(shift) * Transform.Translation(new Vector3d(-4 * cellSize, 0.0, 0.0)) * Transform.Rotation(-Math.PI * 0.5, Point3d.Origin) * Transform.Translation(new Vector3d(0.0, cellSize, 0.0)));

        dome5 = new DomeSolid(cellSize, tol);
        shift = new Vector3d(+size / 2.0, 0.0, +size / 2.0);
        dome5.TransformGeometry(Transform.Translation(shift) * Transform.Translation(new Vector3d(0.0, cellSize, 0.0)));

        dome6 = new DomeSolid(cellSize, tol);
        dome6.TransformGeometry(Transform.Translation(shift) * Transform.Rotation(Math.PI, Point3d.Origin) * Transform.Translation(new Vector3d(0.0, cellSize, 0.0)));

        // Domes seven and eight repeat the rotations and X moves of domes three and four, but with
        // the second layer's shift.
        dome7 = new DomeSolid(cellSize, tol);
        dome7.TransformGeometry(Transform.Translation(shift) * Transform.Translation(new Vector3d(+4 * cellSize, 0.0, 0.0)) * Transform.Rotation(Math.PI * 0.5, Point3d.Origin) * Transform.Translation(new Vector3d(0.0, cellSize, 0.0)));

        dome8 = new DomeSolid(cellSize, tol);
        dome8.TransformGeometry(Transform.Translation(shift) * Transform.Translation(new Vector3d(-4 * cellSize, 0.0, 0.0)) * Transform.Rotation(-Math.PI * 0.5, Point3d.Origin) * Transform.Translation(new Vector3d(0.0, cellSize, 0.0)));

        // The union of the eight tight bounding boxes becomes the envelope that AcceptIntersecting
        // duplicates, moves and tests.
        var bounds = dome1.ResultBrep.GetBoundingBox(true);
        bounds.Union(dome2.ResultBrep.GetBoundingBox(true));
        bounds.Union(dome3.ResultBrep.GetBoundingBox(true));
        bounds.Union(dome4.ResultBrep.GetBoundingBox(true));
        bounds.Union(dome5.ResultBrep.GetBoundingBox(true));
        bounds.Union(dome6.ResultBrep.GetBoundingBox(true));
        bounds.Union(dome7.ResultBrep.GetBoundingBox(true));
        bounds.Union(dome8.ResultBrep.GetBoundingBox(true));
        envelope = bounds.ToBrep();
    }
    /// <summary>
    /// Eight evenly spaced contour values, k/7 for k from 0 to 7, give every dome its own colour.
    /// </summary>
    Color colour0 = ZenviNia.valleBex.contourColour(0.0);
    Color colour1 = ZenviNia.valleBex.contourColour(1.0 / 7.0);
    Color colour2 = ZenviNia.valleBex.contourColour(2.0 / 7.0);
    Color colour3 = ZenviNia.valleBex.contourColour(3.0 / 7.0);
    Color colour4 = ZenviNia.valleBex.contourColour(4.0 / 7.0);
    Color colour5 = ZenviNia.valleBex.contourColour(5.0 / 7.0);
    Color colour6 = ZenviNia.valleBex.contourColour(6.0 / 7.0);
    Color colour7 = ZenviNia.valleBex.contourColour(1.0);
    DomeSolid dome1;
    DomeSolid dome2;
    DomeSolid dome3;
    DomeSolid dome4;
    DomeSolid dome5;
    DomeSolid dome6;
    DomeSolid dome7;
    DomeSolid dome8;

    /// <summary>
    /// Static, so one value is shared by all instances; Math.Atan returns radians, here about 0.380
    /// (roughly 21.8 degrees).
    /// </summary>
    internal static double SkewAngle = Math.Atan(3.0 * Math.Sqrt(3.0) / 13.0);
}
