/*
 * Builds three repeating cell patterns out of solid pieces and decides, for each cell placement,
 * which pieces to emit. Each constructor makes its pieces once in local coordinates, moves copies
 * into place with rotations, mirrors and translations, and stores the axis-aligned box around all
 * of them as envelope. For one placement, AcceptAll emits every piece, AcceptIntersecting emits
 * every piece once the moved envelope touches a valid brep, and AcceptEnclosed emits only the
 * pieces whose moved centre point passes IsInsideAnyBrep. Every emit call passes the cell
 * transform, the piece's fixed colour and the contour-plane transform.
 */
using Grasshopper.Kernel;
using System;
using System.Linq;
using System.Windows.Forms;
using Rhino.Geometry;
using Rhino.Commands;

/// <summary>
/// Cell of twelve HalfDomeSolid pieces: six turned about the Z axis in 60° steps, and six mirrored,
/// lifted and turned by an extra TiltAngle.
/// </summary>
internal class RotationalSolid : PatternBuilder
{
    /// <summary>
    /// atan(3√3/13) = atan(0.3997) ≈ 0.380 rad (about 21.8°). It is used both as the extra turn of
    /// the tilted pieces and as the cosine factor in cellSizeY.
    /// </summary>
    internal static double TiltAngle = Math.Atan((3 * Math.Sqrt(3)) / 13);
    /// <summary>
    /// The base receives half the radius, and every spacing set below is a multiple of cellSize.
    /// </summary>
    internal RotationalSolid(double radius, double t) : base(radius / 2, t)
    {
        // With cellSize = 1 the steps are X = 4.5 and Z = 2.
        cellSizeX = 4.5 * cellSize;
        // cos(0.380) ≈ 0.9286, so Y ≈ 4.18 per cellSize, a little shorter than X.
        cellSizeY = 4.5 * Math.Cos(TiltAngle) * cellSize;
        cellSizeZ = 2 * cellSize;
        // (3√3)/7 ≈ 0.742 cellSize.
        rowOffset = ((3 * Math.Sqrt(3)) / 7) * cellSize;
        staggerOffset = -3 * cellSize;

        // Rotation(angle, centre) turns about the world Z axis through the origin. The angles 0,
        // 60°, 120°, 180°, -120° (= 240°) and -60° (= 300°) cover all six 60° steps once each.
        ring0 = new HalfDomeSolid(cellSize, t);
        ring1 = new HalfDomeSolid(cellSize, t);
        ring1.TransformGeometry(global::Rhino.Geometry.Transform.Rotation(1 * (Math.PI / 3.0), Point3d.Origin));
        ring2 = new HalfDomeSolid(cellSize, t);
        ring2.TransformGeometry(global::Rhino.Geometry.Transform.Rotation(2 * (Math.PI / 3.0), Point3d.Origin));
        ring3 = new HalfDomeSolid(cellSize, t);
        ring3.TransformGeometry(global::Rhino.Geometry.Transform.Rotation(3 * (Math.PI / 3.0), Point3d.Origin));
        ring4 = new HalfDomeSolid(cellSize, t);
        ring4.TransformGeometry(global::Rhino.Geometry.Transform.Rotation(-2 * (Math.PI / 3.0), Point3d.Origin));
        ring5 = new HalfDomeSolid(cellSize, t);
        ring5.TransformGeometry(global::Rhino.Geometry.Transform.Rotation(-1 * (Math.PI / 3.0), Point3d.Origin));

        // The matrix product applies right to left: first mirror across the world ZX plane (y
        // becomes -y), then lift by cellSize in Z, then turn about Z by k·60° + TiltAngle.
        // Reordering changes the result; for example, turning before the mirror would flip the
        // direction of the extra turn.
        tilted0 = new HalfDomeSolid(cellSize, t);
        tilted0.TransformGeometry(global::Rhino.Geometry.Transform.Rotation(TiltAngle, Point3d.Origin) * global::Rhino.Geometry.Transform.Translation(new Vector3d(0, 0, cellSize)) * Rhino.Geometry.Transform.Mirror(Plane.WorldZX));
        tilted1 = new HalfDomeSolid(cellSize, t);
        tilted1.TransformGeometry(global::Rhino.Geometry.Transform.Rotation((Math.PI / 3.0) + TiltAngle, Point3d.Origin) * global::Rhino.Geometry.Transform.Translation(new Vector3d(0, 0, cellSize)) * Rhino.Geometry.Transform.Mirror(Plane.WorldZX));
        tilted2 = new HalfDomeSolid(cellSize, t);
        tilted2.TransformGeometry(global::Rhino.Geometry.Transform.Rotation((2 * (Math.PI / 3.0)) + TiltAngle, Point3d.Origin) * global::Rhino.Geometry.Transform.Translation(new Vector3d(0, 0, cellSize)) * Rhino.Geometry.Transform.Mirror(Plane.WorldZX));
        tilted3 = new HalfDomeSolid(cellSize, t);
        tilted3.TransformGeometry(global::Rhino.Geometry.Transform.Rotation((3 * (Math.PI / 3.0)) + TiltAngle, Point3d.Origin) * global::Rhino.Geometry.Transform.Translation(new Vector3d(0, 0, cellSize)) * Rhino.Geometry.Transform.Mirror(Plane.WorldZX));
        tilted4 = new HalfDomeSolid(cellSize, t);
        tilted4.TransformGeometry(global::Rhino.Geometry.Transform.Rotation((4 * (Math.PI / 3.0)) + TiltAngle, Point3d.Origin) * global::Rhino.Geometry.Transform.Translation(new Vector3d(0, 0, cellSize)) * Rhino.Geometry.Transform.Mirror(Plane.WorldZX));
        tilted5 = new HalfDomeSolid(cellSize, t);
        tilted5.TransformGeometry(global::Rhino.Geometry.Transform.Rotation((5 * (Math.PI / 3.0)) + TiltAngle, Point3d.Origin) * global::Rhino.Geometry.Transform.Translation(new Vector3d(0, 0, cellSize)) * Rhino.Geometry.Transform.Mirror(Plane.WorldZX));

        // GetBoundingBox(true) asks for tight boxes. The union runs after every piece is moved, so
        // the box covers the final local layout but no cell transform.
        BoundingBox bb = ring0.ResultBrep.GetBoundingBox(true);
        bb.Union(ring1.ResultBrep.GetBoundingBox(true));
        bb.Union(ring2.ResultBrep.GetBoundingBox(true));
        bb.Union(ring3.ResultBrep.GetBoundingBox(true));
        bb.Union(ring4.ResultBrep.GetBoundingBox(true));
        bb.Union(ring5.ResultBrep.GetBoundingBox(true));
        bb.Union(tilted0.ResultBrep.GetBoundingBox(true));
        bb.Union(tilted1.ResultBrep.GetBoundingBox(true));
        bb.Union(tilted2.ResultBrep.GetBoundingBox(true));
        bb.Union(tilted3.ResultBrep.GetBoundingBox(true));
        bb.Union(tilted4.ResultBrep.GetBoundingBox(true));
        bb.Union(tilted5.ResultBrep.GetBoundingBox(true));
        // ToBrep turns the box into a closed box brep that AcceptIntersecting tests against the
        // valid breps.
        envelope = bb.ToBrep();
    }
    /// <summary>
    /// Emits all twelve pieces unconditionally. The value returned is that of the last emit call,
    /// and the earlier results are discarded. If ring0 is unset, it returns false and emits
    /// nothing.
    /// </summary>
    protected override bool AcceptAll(Transform xform, Transform contourPlane)
    {
        if (ring0 == null)
            return false;
        emitter(ring0, xform, colour0, contourPlane);
        emitter(ring1, xform, colour1, contourPlane);
        emitter(ring2, xform, colour2, contourPlane);
        emitter(ring3, xform, colour3, contourPlane);
        emitter(ring4, xform, colour4, contourPlane);
        emitter(ring5, xform, colour5, contourPlane);

        emitter(tilted0, xform, colour6, contourPlane);
        emitter(tilted1, xform, colour7, contourPlane);
        emitter(tilted2, xform, colour8, contourPlane);
        emitter(tilted3, xform, colour9, contourPlane);
        emitter(tilted4, xform, colour10, contourPlane);
        return emitter(tilted5, xform, colour11, contourPlane);
    }
    /// <summary>
    /// Emits the whole cell when its envelope meets any valid brep, otherwise nothing.
    /// </summary>
    protected override bool AcceptIntersecting(Transform xform, Transform contourPlane)
    {
        if (ring0 == null)
            return false;
        // The envelope is duplicated so the stored copy stays in local coordinates across calls.
        // The copy is moved by contourPlane, not by xform.
        Brep[] subbreps = validBreps.ToArray();
        Brep transformedBrep = envelope.DuplicateBrep();
        transformedBrep.Transform(contourPlane);
        // Only the first validBrepCount entries are tested, so that count must not exceed the
        // array's length.
        for (int i = 0; i < validBrepCount; ++i)
        {
            Brep b = subbreps[i];
            global::Rhino.Geometry.Curve[] curves = new global::Rhino.Geometry.Curve[0];
            Point3d[] points = new Point3d[0];
            // A true result only means the intersection call succeeded; whether the breps touch is
            // read from the output arrays below.
            if (global::Rhino.Geometry.Intersect.Intersection.BrepBrep(b, transformedBrep, tolerance, out curves, out points))
            {
                // GetUpperBound(0) is -1 for an empty array, so this skips a brep that yields
                // neither curves nor points.
                if (curves.GetUpperBound(0) < 0 && points.GetUpperBound(0) < 0)
                    continue;
                // The return sits inside the loop, so the cell is emitted at most once per call,
                // on the first touching brep.
                emitter(ring0, xform, colour0, contourPlane);
                emitter(ring1, xform, colour1, contourPlane);
                emitter(ring2, xform, colour2, contourPlane);
                emitter(ring3, xform, colour3, contourPlane);
                emitter(ring4, xform, colour4, contourPlane);
                emitter(ring5, xform, colour5, contourPlane);

                emitter(tilted0, xform, colour6, contourPlane);
                emitter(tilted1, xform, colour7, contourPlane);
                emitter(tilted2, xform, colour8, contourPlane);
                emitter(tilted3, xform, colour9, contourPlane);
                emitter(tilted4, xform, colour10, contourPlane);

                return emitter(tilted5, xform, colour11, contourPlane);
            }
        }
        // Reached when no brep touches the envelope, including when validBrepCount is zero.
        return false;
    }
    /// <summary>
    /// Tests each piece separately, so a placement can emit any subset of the twelve pieces. Each
    /// piece keeps its own colour.
    /// </summary>
    protected override bool AcceptEnclosed(Transform xform, Transform contourPlane)
    {
        // Point3d is a struct, so the centre is copied into pt and moved there with xform.
        // Reloading pt from each piece's CenterPoint keeps the transforms from stacking.
        Point3d pt = ring0.CenterPoint;
        Transform t = xform;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(ring0, xform, colour0, contourPlane);

        pt = ring1.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(ring1, xform, colour1, contourPlane);

        pt = ring2.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(ring2, xform, colour2, contourPlane);

        pt = ring3.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(ring3, xform, colour3, contourPlane);

        pt = ring4.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(ring4, xform, colour4, contourPlane);

        pt = ring5.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(ring5, xform, colour5, contourPlane);

        pt = tilted0.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(tilted0, xform, colour6, contourPlane);

        pt = tilted1.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(tilted1, xform, colour7, contourPlane);

        pt = tilted2.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(tilted2, xform, colour8, contourPlane);

        pt = tilted3.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(tilted3, xform, colour9, contourPlane);

        pt = tilted4.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(tilted4, xform, colour10, contourPlane);

        pt = tilted5.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(tilted5, xform, colour11, contourPlane);
        // Returns true even when no piece was emitted.
        return true;
    }
    /// <summary>
    /// Built once in the constructor and reused, untransformed, for every placement; only the emit
    /// calls receive the placement transforms.
    /// </summary>
    private HalfDomeSolid ring0, ring1, ring2, ring3, ring4, ring5, tilted0, tilted1, tilted2, tilted3, tilted4, tilted5;
    /// <summary>
    /// contourColour is given positions 0, 1/12 … 10/12 and then 1 for colour11, one for each of
    /// the twelve pieces in emit order.
    /// </summary>
    private System.Drawing.Color colour0 = ZenviNia.valleBex.contourColour(0), colour1 = ZenviNia.valleBex.contourColour(1.0 / 12.0), colour2 = ZenviNia.valleBex.contourColour(2.0 / 12.0), colour3 = ZenviNia.valleBex.contourColour(3.0 / 12.0), colour4 = ZenviNia.valleBex.contourColour(4.0 / 12.0), colour5 = ZenviNia.valleBex.contourColour(5.0 / 12.0), colour6 = ZenviNia.valleBex.contourColour(6 / 12.0), colour7 = ZenviNia.valleBex.contourColour(7.0 / 12.0), colour8 = ZenviNia.valleBex.contourColour(8.0 / 12.0), colour9 = ZenviNia.valleBex.contourColour(9.0 / 12.0), colour10 = ZenviNia.valleBex.contourColour(10.0 / 12.0), colour11 = ZenviNia.valleBex.contourColour(1);
}
/// <summary>
/// Cell of five TruncatedOctahedronSolid pieces, built at half the side and arranged in one cube.
/// </summary>
internal class FivePartCube : PatternBuilder
{
    internal FivePartCube(double side, double t) : base(side, t)
    {
        // For side = 10, r = 5, so part1 sits at (5, 0, 5) and part4 at (5, 5, 5).
        double r = side / 2;
        part0 = new TruncatedOctahedronSolid(r, t);
        part1 = new TruncatedOctahedronSolid(r, t);
        part1.TransformGeometry(global::Rhino.Geometry.Transform.Translation(new Vector3d(r, 0, r)));
        part2 = new TruncatedOctahedronSolid(r, t);
        // The turn about the origin comes before the translation, so the offset itself is not
        // rotated. Swapping the two calls would swing (0, r, 0) to (-r, 0, 0).
        part2.TransformGeometry(global::Rhino.Geometry.Transform.Rotation((Math.PI / 2.0), Vector3d.ZAxis, Point3d.Origin));
        part2.TransformGeometry(global::Rhino.Geometry.Transform.Translation(new Vector3d(0, r, 0)));
        part3 = new TruncatedOctahedronSolid(r, t);
        part3.TransformGeometry(global::Rhino.Geometry.Transform.Rotation((Math.PI / 2.0), Vector3d.XAxis, Point3d.Origin));
        part3.TransformGeometry(global::Rhino.Geometry.Transform.Translation(new Vector3d(0, r, r)));
        part4 = new TruncatedOctahedronSolid(r, t);
        part4.TransformGeometry(global::Rhino.Geometry.Transform.Rotation((Math.PI / 2.0), Vector3d.ZAxis, Point3d.Origin));
        part4.TransformGeometry(global::Rhino.Geometry.Transform.Translation(new Vector3d(r, r, r)));
        // Tight boxes of the five moved pieces, merged into the local-space envelope used by
        // AcceptIntersecting.
        BoundingBox bb = part0.ResultBrep.GetBoundingBox(true);
        bb.Union(part1.ResultBrep.GetBoundingBox(true));
        bb.Union(part2.ResultBrep.GetBoundingBox(true));
        bb.Union(part3.ResultBrep.GetBoundingBox(true));
        bb.Union(part4.ResultBrep.GetBoundingBox(true));
        envelope = bb.ToBrep();
    }
    /// <summary>
    /// Emits all five pieces and returns the last emit call's result, or false with no emission if
    /// part0 is unset.
    /// </summary>
    protected override bool AcceptAll(Transform xform, Transform contourPlane)
    {
        if (part0 == null)
            return false;
        emitter(part0, xform, colour0, contourPlane);
        emitter(part1, xform, colour1, contourPlane);

        emitter(part2, xform, colour2, contourPlane);
        emitter(part3, xform, colour3, contourPlane);
        return emitter(part4, xform, colour4, contourPlane);
    }
    /// <summary>
    /// Moves a copy of the envelope by contourPlane and emits all five pieces on the first valid
    /// brep it meets. Empty curve and point arrays count as no contact.
    /// </summary>
    protected override bool AcceptIntersecting(Transform xform, Transform contourPlane)
    {
        if (part0 == null)
            return false;
        Brep[] subbreps = validBreps.ToArray();
        Brep transformedBrep = envelope.DuplicateBrep();
        transformedBrep.Transform(contourPlane);
        for (int i = 0; i < validBrepCount; ++i)
        {
            Brep b = subbreps[i];
            global::Rhino.Geometry.Curve[] curves = new global::Rhino.Geometry.Curve[0];
            Point3d[] points = new Point3d[0];
            if (global::Rhino.Geometry.Intersect.Intersection.BrepBrep(b, transformedBrep, tolerance, out curves, out points))
            {
                if (curves.GetUpperBound(0) < 0 && points.GetUpperBound(0) < 0)
                    continue;
                emitter(part0, xform, colour0, contourPlane);
                emitter(part1, xform, colour1, contourPlane);
                emitter(part2, xform, colour2, contourPlane);
                emitter(part3, xform, colour3, contourPlane);
                return emitter(part4, xform, colour4, contourPlane);
            }
        }
        return false;
    }
    /// <summary>
    /// Emits each piece whose centre, moved by xform, passes IsInsideAnyBrep. It returns true
    /// regardless of how many pieces were emitted.
    /// </summary>
    protected override bool AcceptEnclosed(Transform xform, Transform contourPlane)
    {
        Point3d pt = part0.CenterPoint;
        Transform t = xform;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(part0, xform, colour0, contourPlane);

        pt = part1.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(part1, xform, colour1, contourPlane);

        pt = part2.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(part2, xform, colour2, contourPlane);

        pt = part3.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(part3, xform, colour3, contourPlane);

        pt = part4.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(part4, xform, colour4, contourPlane);
        return true;
    }

    /// <summary>
    /// Evenly spaced positions 0, 0.25, 0.5, 0.75 and 1, in the order the parts are emitted.
    /// </summary>
    private System.Drawing.Color colour0 = ZenviNia.valleBex.contourColour(0), colour1 = ZenviNia.valleBex.contourColour(0.25), colour2 = ZenviNia.valleBex.contourColour(0.5), colour3 = ZenviNia.valleBex.contourColour(0.75), colour4 = ZenviNia.valleBex.contourColour(1);
    private TruncatedOctahedronSolid part0, part1, part2, part3, part4;
}
/// <summary>
/// Cell of six TruncatedOctahedronSolid pieces at half the side, arranged in one cube in two layers
/// of three orientations.
/// </summary>
internal class SixPartCube : PatternBuilder
{
    internal SixPartCube(double side, double t) : base(side, t)
    {
        // For side = 10, r = 5; the offsets stay inside 0…5 on each axis, e.g. part5 at (5, 5, 5).
        double r = side / 2;
        part0 = new TruncatedOctahedronSolid(r, t);
        part1 = new TruncatedOctahedronSolid(r, t);
        // Turn about Y, then about Z, then translate. Rotations about different axes do not
        // commute, so swapping the two turns would give a different orientation.
        part1.TransformGeometry(global::Rhino.Geometry.Transform.Rotation(Math.PI / 2.0, Vector3d.YAxis, Point3d.Origin));
        part1.TransformGeometry(global::Rhino.Geometry.Transform.Rotation(Math.PI / 2.0, Vector3d.ZAxis, Point3d.Origin));
        part1.TransformGeometry(global::Rhino.Geometry.Transform.Translation(new Vector3d(r, 0, 0)));
        part2 = new TruncatedOctahedronSolid(r, t);
        // A single 90° turn about X, then a lift by r in Z.
        part2.TransformGeometry(global::Rhino.Geometry.Transform.Rotation(Math.PI / 2.0, Vector3d.XAxis, Point3d.Origin));
        part2.TransformGeometry(global::Rhino.Geometry.Transform.Translation(new Vector3d(0, 0, r)));

        // Same orientation as part0, moved diagonally by r in X and Y.
        part3 = new TruncatedOctahedronSolid(r, t);
        part3.TransformGeometry(global::Rhino.Geometry.Transform.Translation(new Vector3d(r, r, 0)));
        part4 = new TruncatedOctahedronSolid(r, t);
        // Same two turns as part1 in the same order, then shifted by r in Y instead of X.
        part4.TransformGeometry(global::Rhino.Geometry.Transform.Rotation(Math.PI / 2.0, Vector3d.YAxis, Point3d.Origin));
        part4.TransformGeometry(global::Rhino.Geometry.Transform.Rotation(Math.PI / 2.0, Vector3d.ZAxis, Point3d.Origin));
        part4.TransformGeometry(global::Rhino.Geometry.Transform.Translation(new Vector3d(0, r, 0)));
        part5 = new TruncatedOctahedronSolid(r, t);
        // Same turn as part2, shifted to the far corner (r, r, r).
        part5.TransformGeometry(global::Rhino.Geometry.Transform.Rotation(Math.PI / 2.0, Vector3d.XAxis, Point3d.Origin));
        part5.TransformGeometry(global::Rhino.Geometry.Transform.Translation(new Vector3d(r, r, r)));
        // Envelope taken after all moves, so it bounds all six pieces in local coordinates.
        BoundingBox bb = part0.ResultBrep.GetBoundingBox(true);
        bb.Union(part1.ResultBrep.GetBoundingBox(true));
        bb.Union(part2.ResultBrep.GetBoundingBox(true));
        bb.Union(part3.ResultBrep.GetBoundingBox(true));
        bb.Union(part4.ResultBrep.GetBoundingBox(true));
        bb.Union(part5.ResultBrep.GetBoundingBox(true));
        envelope = bb.ToBrep();
    }
    /// <summary>
    /// Emits all six pieces; only the last emit result is returned. It returns false without
    /// emitting if part0 is unset.
    /// </summary>
    protected override bool AcceptAll(Transform xform, Transform contourPlane)
    {
        if (part0 == null)
            return false;
        emitter(part0, xform, colour0, contourPlane);
        emitter(part1, xform, colour1, contourPlane);
        emitter(part2, xform, colour2, contourPlane);
        emitter(part3, xform, colour3, contourPlane);
        emitter(part4, xform, colour4, contourPlane);
        return emitter(part5, xform, colour5, contourPlane);
    }
    /// <summary>
    /// Moves a copy of the envelope by contourPlane and emits the whole cell once, on the first
    /// valid brep that yields curves or points. It returns false if none does.
    /// </summary>
    protected override bool AcceptIntersecting(Transform xform, Transform contourPlane)
    {
        if (part0 == null)
            return false;
        Brep[] subbreps = validBreps.ToArray();
        Brep transformedBrep = envelope.DuplicateBrep();
        transformedBrep.Transform(contourPlane);
        for (int i = 0; i < validBrepCount; ++i)
        {
            Brep b = subbreps[i];
            global::Rhino.Geometry.Curve[] curves = new global::Rhino.Geometry.Curve[0];
            Point3d[] points = new Point3d[0];
            if (global::Rhino.Geometry.Intersect.Intersection.BrepBrep(b, transformedBrep, tolerance, out curves, out points))
            {
                if (curves.GetUpperBound(0) < 0 && points.GetUpperBound(0) < 0)
                    continue;
                emitter(part0, xform, colour0, contourPlane);
                emitter(part1, xform, colour1, contourPlane);
                emitter(part2, xform, colour2, contourPlane);
                emitter(part3, xform, colour3, contourPlane);
                emitter(part4, xform, colour4, contourPlane);
                return emitter(part5, xform, colour5, contourPlane);
            }
        }
        return false;
    }
    /// <summary>
    /// Per-piece test: each centre, moved by xform, is emitted only if IsInsideAnyBrep holds.
    /// Pieces are handled independently and the result is always true.
    /// </summary>
    protected override bool AcceptEnclosed(Transform xform, Transform contourPlane)
    {
        Point3d pt = part0.CenterPoint;
        Transform t = xform;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(part0, xform, colour0, contourPlane);

        pt = part1.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(part1, xform, colour1, contourPlane);

        pt = part2.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(part2, xform, colour2, contourPlane);

        pt = part3.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(part3, xform, colour3, contourPlane);

        pt = part4.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(part4, xform, colour4, contourPlane);

        pt = part5.CenterPoint;
        pt.Transform(t);
        if (IsInsideAnyBrep(pt))
            emitter(part5, xform, colour5, contourPlane);
        return true;
    }

    /// <summary>
    /// Positions step by 0.2 from 0 to 1, one per part in emit order.
    /// </summary>
    private System.Drawing.Color colour0 = ZenviNia.valleBex.contourColour(0), colour1 = ZenviNia.valleBex.contourColour(0.2), colour2 = ZenviNia.valleBex.contourColour(0.4), colour3 = ZenviNia.valleBex.contourColour(0.6), colour4 = ZenviNia.valleBex.contourColour(0.8), colour5 = ZenviNia.valleBex.contourColour(1);
    private TruncatedOctahedronSolid part0, part1, part2, part3, part4, part5;
}
