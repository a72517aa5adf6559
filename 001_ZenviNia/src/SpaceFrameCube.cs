/// <summary>
/// Builds four identical groups of pieces, each with one Ball, an upper and a lower CornerPiece and
/// an EdgePiece, and places them at the origin and at three offsets of half ajo. It then stores a
/// box Brep around them in akc. The three overrides send pieces to ake with placement, world and a
/// colour chosen by piece kind, so every group uses the same four colours. One override sends all
/// sixteen pieces. One sends them only when the world-moved box meets one of the first ajx breps in
/// ajy. The last sends each piece on its own when akh accepts that piece's placement-moved aig
/// point.
/// </summary>
internal class SpaceFrameCube : LatticeBase {
    private Ball ball1;
    private Ball ball2;
    private Ball ball3;
    private Ball ball4;
    private CornerPiece cornerUpper1;
    private CornerPiece cornerLower1;
    private CornerPiece cornerUpper2;
    private CornerPiece cornerLower2;
    private CornerPiece cornerUpper3;
    private CornerPiece cornerLower3;
    private CornerPiece cornerUpper4;
    private CornerPiece cornerLower4;
    private EdgePiece edge1;
    private EdgePiece edge2;
    private EdgePiece edge3;
    private EdgePiece edge4;
    /// <summary>
    /// The colours are sampled at four evenly spaced fractions, 0, 1/3, 2/3 and 1 to three
    /// decimals; every override gives colour0 to balls, colour1 to upper corners, colour2 to lower
    /// corners and colour3 to edges.
    /// </summary>
    private System.Drawing.Color colour0 = ZenviNia.valleBex.contourColour(0d);
    private System.Drawing.Color colour1 = ZenviNia.valleBex.contourColour(0.333);
    private System.Drawing.Color colour2 = ZenviNia.valleBex.contourColour(0.666);
    private System.Drawing.Color colour3 = ZenviNia.valleBex.contourColour(1d);
    internal SpaceFrameCube(double size, double thickness) : base(size, thickness) {
        // Each size here scales ajo, as the base constructor leaves it, and then divides by 1.5;
        // with ajo = 3 a ball gets 2, a corner 1.5 and an edge 1.
        ball1 = new Ball(ajo / 1.5, thickness);
        ball2 = new Ball(ajo / 1.5, thickness);
        ball3 = new Ball(ajo / 1.5, thickness);
        ball4 = new Ball(ajo / 1.5, thickness);
        // Example: ajo = 3 gives cornerSize = 3 * 3 / 4 / 1.5 = 1.5.
        double cornerSize = ajo * 3d / 4d / 1.5;
        cornerUpper1 = new CornerPiece(cornerSize, thickness);
        cornerUpper2 = new CornerPiece(cornerSize, thickness);
        cornerUpper3 = new CornerPiece(cornerSize, thickness);
        cornerUpper4 = new CornerPiece(cornerSize, thickness);
        Rhino.Geometry.Transform translation;
        Rhino.Geometry.Transform rotation;
        // offset is half of cornerSize, so ajo = 3 gives 0.75; all four upper corners receive the
        // same (offset, offset, offset) translation.
        double offset = ajo * 3d / 8d / 1.5;
        translation = Rhino.Geometry.Transform.Translation(offset, offset, offset);
        cornerUpper1.__nbd7333b06d436e7cae2560e0(translation);
        cornerUpper2.__nbd7333b06d436e7cae2560e0(translation);
        cornerUpper3.__nbd7333b06d436e7cae2560e0(translation);
        cornerUpper4.__nbd7333b06d436e7cae2560e0(translation);
        cornerLower1 = new CornerPiece(cornerSize, thickness);
        cornerLower2 = new CornerPiece(cornerSize, thickness);
        cornerLower3 = new CornerPiece(cornerSize, thickness);
        cornerLower4 = new CornerPiece(cornerSize, thickness);
        // A half turn about the (1, 1, 0) axis through the origin maps (x, y, z) to (y, x, -z),
        // flipping the lower corners relative to the upper ones; the next translation then uses
        // -offset in z to match that flip.
        rotation = Rhino.Geometry.Transform.Rotation(3.141592653589793, new Rhino.Geometry.Vector3d(1d, 1d, 0d), default(Rhino.Geometry.Point3d));
        cornerLower1.__nbd7333b06d436e7cae2560e0(rotation);
        cornerLower2.__nbd7333b06d436e7cae2560e0(rotation);
        cornerLower3.__nbd7333b06d436e7cae2560e0(rotation);
        cornerLower4.__nbd7333b06d436e7cae2560e0(rotation);
        translation = Rhino.Geometry.Transform.Translation(offset, offset, -offset);
        cornerLower1.__nbd7333b06d436e7cae2560e0(translation);
        cornerLower2.__nbd7333b06d436e7cae2560e0(translation);
        cornerLower3.__nbd7333b06d436e7cae2560e0(translation);
        cornerLower4.__nbd7333b06d436e7cae2560e0(translation);
        edge1 = new EdgePiece(ajo / 2d / 1.5, thickness);
        edge2 = new EdgePiece(ajo / 2d / 1.5, thickness);
        edge3 = new EdgePiece(ajo / 2d / 1.5, thickness);
        edge4 = new EdgePiece(ajo / 2d / 1.5, thickness);
        // The edge shift along x is ajo * 3 / 4 / 1.5, twice offset, which is 1.5 when ajo = 3.
        translation = Rhino.Geometry.Transform.Translation(ajo * 3d / 4d / 1.5, 0d, 0d);
        edge1.__nbd7333b06d436e7cae2560e0(translation);
        edge2.__nbd7333b06d436e7cae2560e0(translation);
        edge3.__nbd7333b06d436e7cae2560e0(translation);
        edge4.__nbd7333b06d436e7cae2560e0(translation);
        // Group 1 gets no shift, and groups 2 to 4 are shifted by half ajo along two axes each;
        // (0,0,0), (½,½,0), (½,0,½) and (0,½,½) times ajo are the four sites of a face-centred
        // cubic cell of side ajo, for example (1.5, 1.5, 0) for group 2 when ajo = 3.
        translation = Rhino.Geometry.Transform.Translation(ajo * 0.5, ajo * 0.5, 0d);
        ball2.__nbd7333b06d436e7cae2560e0(translation);
        cornerUpper2.__nbd7333b06d436e7cae2560e0(translation);
        cornerLower2.__nbd7333b06d436e7cae2560e0(translation);
        edge2.__nbd7333b06d436e7cae2560e0(translation);
        translation = Rhino.Geometry.Transform.Translation(ajo * 0.5, 0d, ajo * 0.5);
        ball3.__nbd7333b06d436e7cae2560e0(translation);
        cornerUpper3.__nbd7333b06d436e7cae2560e0(translation);
        cornerLower3.__nbd7333b06d436e7cae2560e0(translation);
        edge3.__nbd7333b06d436e7cae2560e0(translation);
        translation = Rhino.Geometry.Transform.Translation(0d, ajo * 0.5, ajo * 0.5);
        ball4.__nbd7333b06d436e7cae2560e0(translation);
        cornerUpper4.__nbd7333b06d436e7cae2560e0(translation);
        cornerLower4.__nbd7333b06d436e7cae2560e0(translation);
        edge4.__nbd7333b06d436e7cae2560e0(translation);
        // GetBoundingBox(true) requests the accurate box of each listed piece's aif geometry, and
        // Union grows bounds to cover them all; ToBrep turns the axis-aligned result into the box
        // Brep that the intersection override later tests.
        Rhino.Geometry.BoundingBox bounds = ball1.aif.GetBoundingBox(true);
        bounds.Union(ball2.aif.GetBoundingBox(true));
        bounds.Union(ball3.aif.GetBoundingBox(true));
        bounds.Union(ball4.aif.GetBoundingBox(true));
        bounds.Union(cornerUpper1.aif.GetBoundingBox(true));
        bounds.Union(cornerLower1.aif.GetBoundingBox(true));
        bounds.Union(cornerUpper2.aif.GetBoundingBox(true));
        bounds.Union(cornerLower2.aif.GetBoundingBox(true));
        bounds.Union(cornerUpper3.aif.GetBoundingBox(true));
        bounds.Union(cornerLower3.aif.GetBoundingBox(true));
        bounds.Union(cornerUpper4.aif.GetBoundingBox(true));
        bounds.Union(cornerLower4.aif.GetBoundingBox(true));
        bounds.Union(edge2.aif.GetBoundingBox(true));
        bounds.Union(edge3.aif.GetBoundingBox(true));
        bounds.Union(edge4.aif.GetBoundingBox(true));
        akc = bounds.ToBrep();
    }
    /// <summary>
    /// Sends all sixteen pieces to ake in group order, each with its kind's colour. Only the last
    /// call's result is returned and the earlier results are discarded. If ball1 is null it returns
    /// false without calling ake.
    /// </summary>
    protected override bool InvokeOnPanels(Rhino.Geometry.Transform placement, Rhino.Geometry.Transform world) {
        if (ball1 == null) {
            return false;
        }
        ake.Invoke(ball1, placement, colour0, world);
        ake.Invoke(cornerUpper1, placement, colour1, world);
        ake.Invoke(cornerLower1, placement, colour2, world);
        ake.Invoke(edge1, placement, colour3, world);
        ake.Invoke(ball2, placement, colour0, world);
        ake.Invoke(cornerUpper2, placement, colour1, world);
        ake.Invoke(cornerLower2, placement, colour2, world);
        ake.Invoke(edge2, placement, colour3, world);
        ake.Invoke(ball3, placement, colour0, world);
        ake.Invoke(cornerUpper3, placement, colour1, world);
        ake.Invoke(cornerLower3, placement, colour2, world);
        ake.Invoke(edge3, placement, colour3, world);
        ake.Invoke(ball4, placement, colour0, world);
        ake.Invoke(cornerUpper4, placement, colour1, world);
        ake.Invoke(cornerLower4, placement, colour2, world);
        return ake.Invoke(edge4, placement, colour3, world);
    }
    /// <summary>
    /// Sends the same sixteen calls as the unconditional override, but only once the box has been
    /// checked against ajy.
    /// </summary>
    protected override bool __n54f6c2c8befae0d0c8ac7725(Rhino.Geometry.Transform placement, Rhino.Geometry.Transform world) {
        if (ball1 == null) {
            return false;
        }
        // The copy keeps akc unchanged, because Brep.Transform changes the brep in place and every
        // call brings its own world transform.
        Rhino.Geometry.Brep box = akc.DuplicateBrep();
        box.Transform(world);
        // Only the first ajx entries of ajy are checked; if ajx is 0, or no entry meets the box,
        // the method returns false and ake is never called.
        for (int i = 0; i < ajx; i++) {
            Rhino.Geometry.Brep target = ajy[i];
            Rhino.Geometry.Curve[] curves = new Rhino.Geometry.Curve[0];
            Rhino.Geometry.Point3d[] points = new Rhino.Geometry.Point3d[0];
            // BrepBrep returns true when the computation succeeds, not when contact exists, so the
            // curve and point counts are also checked; any curve or point within tolerance aju
            // counts, and the first brep in contact ends the loop.
            if (Rhino.Geometry.Intersect.Intersection.BrepBrep(target, box, aju, out curves, out points)) {
                if (curves.Length > 0 || points.Length > 0) {
                    ake.Invoke(ball1, placement, colour0, world);
                    ake.Invoke(cornerUpper1, placement, colour1, world);
                    ake.Invoke(cornerLower1, placement, colour2, world);
                    ake.Invoke(edge1, placement, colour3, world);
                    ake.Invoke(ball2, placement, colour0, world);
                    ake.Invoke(cornerUpper2, placement, colour1, world);
                    ake.Invoke(cornerLower2, placement, colour2, world);
                    ake.Invoke(edge2, placement, colour3, world);
                    ake.Invoke(ball3, placement, colour0, world);
                    ake.Invoke(cornerUpper3, placement, colour1, world);
                    ake.Invoke(cornerLower3, placement, colour2, world);
                    ake.Invoke(edge3, placement, colour3, world);
                    ake.Invoke(ball4, placement, colour0, world);
                    ake.Invoke(cornerUpper4, placement, colour1, world);
                    ake.Invoke(cornerLower4, placement, colour2, world);
                    return ake.Invoke(edge4, placement, colour3, world);
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Tests the pieces one at a time in group order, so any subset may reach ake. The return value
    /// is true whatever akh or ake yield.
    /// </summary>
    protected override bool InvokeIfInside(Rhino.Geometry.Transform placement, Rhino.Geometry.Transform world) {
        // Point3d is a struct, so point is a copy and Transform leaves the piece's own aig
        // unchanged; the same variable is reused for every piece.
        Rhino.Geometry.Point3d point = ball1.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(ball1, placement, colour0, world);
        point = cornerUpper1.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(cornerUpper1, placement, colour1, world);
        point = cornerLower1.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(cornerLower1, placement, colour2, world);
        point = edge1.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(edge1, placement, colour3, world);
        point = ball2.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(ball2, placement, colour0, world);
        point = cornerUpper2.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(cornerUpper2, placement, colour1, world);
        point = cornerLower2.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(cornerLower2, placement, colour2, world);
        point = edge2.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(edge2, placement, colour3, world);
        point = ball3.aig;
        point.Transform(placement);
        if (akh(point)) {
            ake.Invoke(ball3, placement, colour0, world);
        }
        point = cornerUpper3.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(cornerUpper3, placement, colour1, world);
        point = cornerLower3.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(cornerLower3, placement, colour2, world);
        point = edge3.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(edge3, placement, colour3, world);
        point = ball4.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(ball4, placement, colour0, world);
        point = cornerUpper4.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(cornerUpper4, placement, colour1, world);
        point = cornerLower4.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(cornerLower4, placement, colour2, world);
        point = edge4.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(edge4, placement, colour3, world);
        return true;
    }
}
