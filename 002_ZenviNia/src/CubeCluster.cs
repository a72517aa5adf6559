/*
 * Builds a repeating cell of sixteen solids and decides, for one placement of that cell, which of
 * them to pass to the emitter. The constructor makes four copies of each of four piece kinds: a
 * rhombic shape, two mirrored truncated tetrahedra and a cuboctahedron. It places one set near the
 * origin, shifts the other three sets by half a cell along two axes, and then boxes the pieces
 * into an envelope. The three Accept overrides share those pieces and colours. One emits every
 * piece, one emits them only when the moved envelope meets a valid brep, and one emits each piece
 * whose moved centre lies inside a brep.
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

/// <summary>
/// The sixteen pieces form four sets, and index n of every kind belongs to set n, so the pieces of
/// a set always move together.
/// </summary>
class CubeCluster : PatternBuilder
{
    /// <summary>
    /// Emits the sixteen pieces in set order, with one colour per kind, and returns only the result
    /// of the last emitter call; earlier results are not combined. A null first rhombic piece
    /// returns false before anything is emitted.
    /// </summary>
    protected override bool AcceptAll(Transform pointTransform, Transform brepTransform)
    {
        if (rhombic1 == null)
            return false;

        bool first = emitter(rhombic1, pointTransform, colour0, brepTransform);
        emitter(rightTetra1, pointTransform, colour1, brepTransform);
        emitter(leftTetra1, pointTransform, colour2, brepTransform);
        emitter(cubocta1, pointTransform, colour3, brepTransform);

        emitter(rhombic2, pointTransform, colour0, brepTransform);
        emitter(rightTetra2, pointTransform, colour1, brepTransform);
        emitter(leftTetra2, pointTransform, colour2, brepTransform);
        emitter(cubocta2, pointTransform, colour3, brepTransform);

        emitter(rhombic3, pointTransform, colour0, brepTransform);
        emitter(rightTetra3, pointTransform, colour1, brepTransform);
        emitter(leftTetra3, pointTransform, colour2, brepTransform);
        emitter(cubocta3, pointTransform, colour3, brepTransform);

        emitter(rhombic4, pointTransform, colour0, brepTransform);
        emitter(rightTetra4, pointTransform, colour1, brepTransform);
        emitter(leftTetra4, pointTransform, colour2, brepTransform);
        return emitter(cubocta4, pointTransform, colour3, brepTransform);
    }
    /// <summary>
    /// Tests the envelope, moved by brepTransform, against each valid brep in turn. At the first
    /// brep it touches, the whole cluster is emitted and the last emitter result is returned. If no
    /// brep is touched, or validBrepCount is zero, nothing is emitted and the result is false.
    /// </summary>
    protected override bool AcceptIntersecting(Rhino.Geometry.Transform pointTransform, Rhino.Geometry.Transform brepTransform)
    {
        if (rhombic1 == null)
            return false;

        for (int i = 0; i < validBrepCount; ++i)
        {
            var brep = validBreps[i];
            // The envelope is duplicated on every pass so the transform lands on a copy, and the
            // shared envelope stays where the constructor put it for later calls.
            var envelopeCopy = envelope.DuplicateBrep();
            envelopeCopy.Transform(brepTransform);
            Curve[] curves = new Curve[0];
            Point3d[] points = new Point3d[0];
            // If the intersection call returns false, this brep is skipped just as if it had been
            // missed.
            if (Rhino.Geometry.Intersect.Intersection.BrepBrep(brep, envelopeCopy, tolerance, out curves, out points))
            {
                // GetUpperBound(0) is -1 for an empty array, so this is true only when the
                // intersection found no curves and no points; an envelope lying wholly outside or
                // wholly inside the brep ends up here and is not emitted.
                if (curves.GetUpperBound(0) < 0 && points.GetUpperBound(0) < 0)
                    continue;

                else
                {
                    emitter(rhombic1, pointTransform, colour0, brepTransform);
                    emitter(rightTetra1, pointTransform, colour1, brepTransform);
                    emitter(leftTetra1, pointTransform, colour2, brepTransform);
                    emitter(cubocta1, pointTransform, colour3, brepTransform);

                    emitter(rhombic2, pointTransform, colour0, brepTransform);
                    emitter(rightTetra2, pointTransform, colour1, brepTransform);
                    emitter(leftTetra2, pointTransform, colour2, brepTransform);
                    emitter(cubocta2, pointTransform, colour3, brepTransform);

                    emitter(rhombic3, pointTransform, colour0, brepTransform);
                    emitter(rightTetra3, pointTransform, colour1, brepTransform);
                    emitter(leftTetra3, pointTransform, colour2, brepTransform);
                    emitter(cubocta3, pointTransform, colour3, brepTransform);

                    emitter(rhombic4, pointTransform, colour0, brepTransform);
                    emitter(rightTetra4, pointTransform, colour1, brepTransform);
                    emitter(leftTetra4, pointTransform, colour2, brepTransform);
                    return emitter(cubocta4, pointTransform, colour3, brepTransform);
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Tests each piece on its own: the piece's centre, moved by pointTransform, is checked with
    /// IsInsideAnyBrep, and only pieces that pass are emitted, each still given brepTransform. The
    /// method returns true whatever was emitted.
    /// </summary>
    protected override bool AcceptEnclosed(Rhino.Geometry.Transform pointTransform, Rhino.Geometry.Transform brepTransform)
    {
        // Point3d is a struct, so transforming centre changes only this local copy and leaves the
        // piece's own centre untouched.
        Point3d centre = rhombic1.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(rhombic1, pointTransform, colour0, brepTransform);

        centre = rightTetra1.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(rightTetra1, pointTransform, colour1, brepTransform);

        centre = leftTetra1.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(leftTetra1, pointTransform, colour2, brepTransform);

        centre = cubocta1.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(cubocta1, pointTransform, colour3, brepTransform);

        centre = rhombic2.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(rhombic2, pointTransform, colour0, brepTransform);

        centre = rightTetra2.CenterPoint;
        centre.Transform(pointTransform);

        if (IsInsideAnyBrep(centre))
            emitter(rightTetra2, pointTransform, colour1, brepTransform);

        centre = leftTetra2.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(leftTetra2, pointTransform, colour2, brepTransform);

        centre = cubocta2.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(cubocta2, pointTransform, colour3, brepTransform);

        centre = rhombic3.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(rhombic3, pointTransform, colour0, brepTransform);

        centre = rightTetra3.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(rightTetra3, pointTransform, colour1, brepTransform);

        centre = leftTetra3.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(leftTetra3, pointTransform, colour2, brepTransform);

        centre = cubocta3.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(cubocta3, pointTransform, colour3, brepTransform);

        centre = rhombic4.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(rhombic4, pointTransform, colour0, brepTransform);

        centre = rightTetra4.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(rightTetra4, pointTransform, colour1, brepTransform);

        centre = leftTetra4.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(leftTetra4, pointTransform, colour2, brepTransform);

        centre = cubocta4.CenterPoint;
        centre.Transform(pointTransform);
        if (IsInsideAnyBrep(centre))
            emitter(cubocta4, pointTransform, colour3, brepTransform);

        return true;
    }
    /// <summary>
    /// Places the four sets at their local spot first, then moves sets two to four by half a cell,
    /// and only then measures the envelope. Taking cellSize as 3.0, the rhombic pieces get size
    /// 2.0, the tetrahedra get size 1.5, and the cuboctahedra get size 1.0 and are moved 1.5 along
    /// X.
    /// </summary>
    internal CubeCluster(double size, double tol) : base(size, tol)
    {
        rhombic1 = new RhombicShapeBrep(cellSize / 1.5, tol);
        rhombic2 = new RhombicShapeBrep(cellSize / 1.5, tol);
        rhombic3 = new RhombicShapeBrep(cellSize / 1.5, tol);
        rhombic4 = new RhombicShapeBrep(cellSize / 1.5, tol);

        double tetraSize = cellSize * 0.75 / 1.5;
        rightTetra1 = new TruncatedTetrahedronBrep(tetraSize, tol);
        rightTetra2 = new TruncatedTetrahedronBrep(tetraSize, tol);
        rightTetra3 = new TruncatedTetrahedronBrep(tetraSize, tol);
        rightTetra4 = new TruncatedTetrahedronBrep(tetraSize, tol);
        var move = new Transform();
        var rotate = new Transform();
        // Each tetrahedron is pushed along a body diagonal; with cellSize 3.0 the offset is 0.75,
        // so the right tetrahedra move by (0.75, 0.75, 0.75).
        double offset = cellSize * 0.125 * 3.0 / 1.5;
        move = Transform.Translation(offset, offset, offset);
        rightTetra1.TransformGeometry(move);
        rightTetra2.TransformGeometry(move);
        rightTetra3.TransformGeometry(move);
        rightTetra4.TransformGeometry(move);

        leftTetra1 = new TruncatedTetrahedronBrep(tetraSize, tol);
        leftTetra2 = new TruncatedTetrahedronBrep(tetraSize, tol);
        leftTetra3 = new TruncatedTetrahedronBrep(tetraSize, tol);
        leftTetra4 = new TruncatedTetrahedronBrep(tetraSize, tol);
        // The half-turn about the (1,1,0) axis through the origin sends (x,y,z) to (y,x,-z). It
        // has to come before the move below, because moving first would swing the offset round as
        // well.
        rotate = Transform.Rotation(Math.PI, new Vector3d(1, 1, 0), new Point3d());
        leftTetra1.TransformGeometry(rotate);
        leftTetra2.TransformGeometry(rotate);
        leftTetra3.TransformGeometry(rotate);
        leftTetra4.TransformGeometry(rotate);
        // Only Z is negated here, so each left tetrahedron sits below the XY plane where its right
        // partner sits above it: at (0.75, 0.75, -0.75) for cellSize 3.0.
        move = Transform.Translation(+offset, +offset, -offset);
        leftTetra1.TransformGeometry(move);
        leftTetra2.TransformGeometry(move);
        leftTetra3.TransformGeometry(move);
        leftTetra4.TransformGeometry(move);

        cubocta1 = new Cuboctahedron2(cellSize / 2.0 / 1.5, tol);
        cubocta2 = new Cuboctahedron2(cellSize / 2.0 / 1.5, tol);
        cubocta3 = new Cuboctahedron2(cellSize / 2.0 / 1.5, tol);
        cubocta4 = new Cuboctahedron2(cellSize / 2.0 / 1.5, tol);
        move = Transform.Translation(cellSize * 0.75 / 1.5, 0, 0.0);
        cubocta1.TransformGeometry(move);
        cubocta2.TransformGeometry(move);
        cubocta3.TransformGeometry(move);
        cubocta4.TransformGeometry(move);

        // The origin plus the shifts (0.5,0.5,0), (0.5,0,0.5) and (0,0.5,0.5) times cellSize give
        // the four points of a face-centred cubic cell. With cellSize 3.0, set two moves by (1.5,
        // 1.5, 0).
        move = Transform.Translation(cellSize * 0.5, cellSize * 0.5, 0.0);
        rhombic2.TransformGeometry(move);
        rightTetra2.TransformGeometry(move);
        leftTetra2.TransformGeometry(move);
        cubocta2.TransformGeometry(move);

        move = Transform.Translation(cellSize * 0.5, 0.0, cellSize * 0.5);
        rhombic3.TransformGeometry(move);
        rightTetra3.TransformGeometry(move);
        leftTetra3.TransformGeometry(move);
        cubocta3.TransformGeometry(move);

        move = Transform.Translation(0.0, cellSize * 0.5, cellSize * 0.5);
        rhombic4.TransformGeometry(move);
        rightTetra4.TransformGeometry(move);
        leftTetra4.TransformGeometry(move);
        cubocta4.TransformGeometry(move);

        // GetBoundingBox(true) asks for a tight box. The union of these boxes becomes the envelope
        // that AcceptIntersecting duplicates, moves and tests.
        var bounds = rhombic1.ResultBrep.GetBoundingBox(true);
        bounds.Union(rhombic2.ResultBrep.GetBoundingBox(true));
        bounds.Union(rhombic3.ResultBrep.GetBoundingBox(true));
        bounds.Union(rhombic4.ResultBrep.GetBoundingBox(true));
        bounds.Union(rightTetra1.ResultBrep.GetBoundingBox(true));
        bounds.Union(leftTetra1.ResultBrep.GetBoundingBox(true));
        bounds.Union(rightTetra2.ResultBrep.GetBoundingBox(true));
        bounds.Union(leftTetra2.ResultBrep.GetBoundingBox(true));
        bounds.Union(rightTetra3.ResultBrep.GetBoundingBox(true));
        bounds.Union(leftTetra3.ResultBrep.GetBoundingBox(true));
        bounds.Union(rightTetra4.ResultBrep.GetBoundingBox(true));
        bounds.Union(leftTetra4.ResultBrep.GetBoundingBox(true));
        bounds.Union(cubocta2.ResultBrep.GetBoundingBox(true));
        bounds.Union(cubocta3.ResultBrep.GetBoundingBox(true));
        bounds.Union(cubocta4.ResultBrep.GetBoundingBox(true));

        envelope = bounds.ToBrep();
    }

    /// <summary>
    /// Instance field initialisers run before any constructor body, so the colours already exist
    /// when the pieces are built. Each piece kind keeps one colour across its four sets, taken at
    /// four evenly spaced values from 0 to 1.
    /// </summary>
    Color colour0 = ZenviNia.valleBex.contourColour(0.0);
    Color colour1 = ZenviNia.valleBex.contourColour(0.333);
    Color colour2 = ZenviNia.valleBex.contourColour(0.666);
    Color colour3 = ZenviNia.valleBex.contourColour(1.0);

    RhombicShapeBrep rhombic1;
    RhombicShapeBrep rhombic2;
    RhombicShapeBrep rhombic3;
    RhombicShapeBrep rhombic4;
    TruncatedTetrahedronBrep rightTetra1;
    TruncatedTetrahedronBrep leftTetra1;
    TruncatedTetrahedronBrep rightTetra2;
    TruncatedTetrahedronBrep leftTetra2;
    TruncatedTetrahedronBrep rightTetra3;
    TruncatedTetrahedronBrep leftTetra3;
    TruncatedTetrahedronBrep rightTetra4;
    TruncatedTetrahedronBrep leftTetra4;
    Cuboctahedron2 cubocta1;
    Cuboctahedron2 cubocta2;
    Cuboctahedron2 cubocta3;
    Cuboctahedron2 cubocta4;
}
