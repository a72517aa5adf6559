/// <summary>
/// Places eight StripPiece parts in two groups of four around separate centres, boxes them in akc,
/// and sends them to ake through three overrides. One override sends all eight. One sends them only
/// when the world-moved box meets one of the first ajx breps in ajy. The last sends each strip
/// alone when akh accepts its placement-moved aig point. The base constructor receives a quarter of
/// size, then ajp is set to twice size and ajq, ajr and ajt to size.
/// </summary>
internal class SpaceFramePlane : LatticeBase {
    private StripPiece strip1;
    private StripPiece strip2;
    private StripPiece strip3;
    private StripPiece strip4;
    private StripPiece strip5;
    private StripPiece strip6;
    private StripPiece strip7;
    private StripPiece strip8;
    /// <summary>
    /// The fractions are k/7 for k = 0 to 7, so strip1 through strip8 each get their own colour, in
    /// equal steps of about 0.143.
    /// </summary>
    private System.Drawing.Color colour0 = ZenviNia.valleBex.contourColour(0d);
    private System.Drawing.Color colour1 = ZenviNia.valleBex.contourColour(0.14285714285714285);
    private System.Drawing.Color colour2 = ZenviNia.valleBex.contourColour(0.2857142857142857);
    private System.Drawing.Color colour3 = ZenviNia.valleBex.contourColour(0.42857142857142855);
    private System.Drawing.Color colour4 = ZenviNia.valleBex.contourColour(0.5714285714285714);
    private System.Drawing.Color colour5 = ZenviNia.valleBex.contourColour(0.7142857142857143);
    private System.Drawing.Color colour6 = ZenviNia.valleBex.contourColour(0.8571428571428571);
    private System.Drawing.Color colour7 = ZenviNia.valleBex.contourColour(1d);
    internal SpaceFramePlane(double size, double thickness) : base(size / 4d, thickness) {
        // These fields are assigned after the base constructor runs, so they replace any value it
        // gave them.
        ajp = 2d * size;
        ajq = size;
        ajr = size;
        ajt = size;
        // The first group is centred half a size along negative x.
        Rhino.Geometry.Vector3d offset = new Rhino.Geometry.Vector3d(-size / 2d, 0d, 0d);
        strip1 = new StripPiece(ajo, thickness);
        // In a RhinoCommon Transform product the rightmost factor acts first: the lift by (0, ajo,
        // 0), then any turn about the Z axis through the origin, then any shift along x, and
        // offset last. With ajo = 1 and size = 4 the origin maps to (-2, 1, 0).
        strip1.__nbd7333b06d436e7cae2560e0(Rhino.Geometry.Transform.Translation(offset) * Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(0d, ajo, 0d)));
        strip2 = new StripPiece(ajo, thickness);
        // A half turn about Z sends (0, ajo, 0) to (0, -ajo, 0), which puts strip2 on the opposite
        // side of the centre from strip1.
        strip2.__nbd7333b06d436e7cae2560e0(Rhino.Geometry.Transform.Translation(offset) * Rhino.Geometry.Transform.Rotation(3.141592653589793, Rhino.Geometry.Point3d.Origin) * Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(0d, ajo, 0d)));
        strip3 = new StripPiece(ajo, thickness);
        // A +90° turn sends (0, ajo, 0) to (-ajo, 0, 0), and the 4 * ajo shift then gives (3 *
        // ajo, 0, 0) before offset, for example (3, 0, 0) when ajo = 1.
        strip3.__nbd7333b06d436e7cae2560e0(Rhino.Geometry.Transform.Translation(offset) * Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(4d * ajo, 0d, 0d)) * Rhino.Geometry.Transform.Rotation(1.5707963267948966, Rhino.Geometry.Point3d.Origin) * Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(0d, ajo, 0d)));
        strip4 = new StripPiece(ajo, thickness);
        // A -90° turn sends (0, ajo, 0) to (ajo, 0, 0), and the -4 * ajo shift gives (-3 * ajo, 0,
        // 0), which mirrors strip3.
        strip4.__nbd7333b06d436e7cae2560e0(Rhino.Geometry.Transform.Translation(offset) * Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(-4d * ajo, 0d, 0d)) * Rhino.Geometry.Transform.Rotation(-1.5707963267948966, Rhino.Geometry.Point3d.Origin) * Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(0d, ajo, 0d)));
        strip5 = new StripPiece(ajo, thickness);
        // offset is reassigned after strip5 is created but before it is used, so strips 5 to 8
        // repeat the first four layouts around (size / 2, 0, size / 2).
        offset = new Rhino.Geometry.Vector3d(size / 2d, 0d, size / 2d);
        strip5.__nbd7333b06d436e7cae2560e0(Rhino.Geometry.Transform.Translation(offset) * Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(0d, ajo, 0d)));
        strip6 = new StripPiece(ajo, thickness);
        strip6.__nbd7333b06d436e7cae2560e0(Rhino.Geometry.Transform.Translation(offset) * Rhino.Geometry.Transform.Rotation(3.141592653589793, Rhino.Geometry.Point3d.Origin) * Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(0d, ajo, 0d)));
        strip7 = new StripPiece(ajo, thickness);
        strip7.__nbd7333b06d436e7cae2560e0(Rhino.Geometry.Transform.Translation(offset) * Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(4d * ajo, 0d, 0d)) * Rhino.Geometry.Transform.Rotation(1.5707963267948966, Rhino.Geometry.Point3d.Origin) * Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(0d, ajo, 0d)));
        strip8 = new StripPiece(ajo, thickness);
        strip8.__nbd7333b06d436e7cae2560e0(Rhino.Geometry.Transform.Translation(offset) * Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(-4d * ajo, 0d, 0d)) * Rhino.Geometry.Transform.Rotation(-1.5707963267948966, Rhino.Geometry.Point3d.Origin) * Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(0d, ajo, 0d)));
        // The box covers all eight strips and becomes the Brep in akc that the intersection
        // override duplicates and moves.
        Rhino.Geometry.BoundingBox bounds = strip1.aif.GetBoundingBox(true);
        bounds.Union(strip2.aif.GetBoundingBox(true));
        bounds.Union(strip3.aif.GetBoundingBox(true));
        bounds.Union(strip4.aif.GetBoundingBox(true));
        bounds.Union(strip5.aif.GetBoundingBox(true));
        bounds.Union(strip6.aif.GetBoundingBox(true));
        bounds.Union(strip7.aif.GetBoundingBox(true));
        bounds.Union(strip8.aif.GetBoundingBox(true));
        akc = bounds.ToBrep();
    }
    /// <summary>
    /// Sends all eight strips to ake with their own colours and returns only strip8's result. If
    /// strip1 is null it returns false without calling ake.
    /// </summary>
    protected override bool InvokeOnStrips(Rhino.Geometry.Transform placement, Rhino.Geometry.Transform world) {
        if (strip1 == null) {
            return false;
        }
        ake.Invoke(strip1, placement, colour0, world);
        ake.Invoke(strip2, placement, colour1, world);
        ake.Invoke(strip3, placement, colour2, world);
        ake.Invoke(strip4, placement, colour3, world);
        ake.Invoke(strip5, placement, colour4, world);
        ake.Invoke(strip6, placement, colour5, world);
        ake.Invoke(strip7, placement, colour6, world);
        return ake.Invoke(strip8, placement, colour7, world);
    }
    /// <summary>
    /// Tests a world-moved copy of akc against the first ajx breps in ajy, and on the first one
    /// that gives a curve or point within tolerance aju, sends all eight strips to ake.
    /// </summary>
    protected override bool __n54f6c2c8befae0d0c8ac7725(Rhino.Geometry.Transform placement, Rhino.Geometry.Transform world) {
        if (strip1 == null) {
            return false;
        }
        // The copy is needed because Brep.Transform changes the brep in place, and akc must stay
        // in its local position for later calls.
        Rhino.Geometry.Brep box = akc.DuplicateBrep();
        box.Transform(world);
        for (int i = 0; i < ajx; i++) {
            Rhino.Geometry.Brep target = ajy[i];
            Rhino.Geometry.Curve[] curves = new Rhino.Geometry.Curve[0];
            Rhino.Geometry.Point3d[] points = new Rhino.Geometry.Point3d[0];
            // A true result only means the computation succeeded, so the counts decide contact;
            // with no contact, or with ajx = 0, the method returns false.
            if (Rhino.Geometry.Intersect.Intersection.BrepBrep(target, box, aju, out curves, out points)) {
                if (curves.Length > 0 || points.Length > 0) {
                    ake.Invoke(strip1, placement, colour0, world);
                    ake.Invoke(strip2, placement, colour1, world);
                    ake.Invoke(strip3, placement, colour2, world);
                    ake.Invoke(strip4, placement, colour3, world);
                    ake.Invoke(strip5, placement, colour4, world);
                    ake.Invoke(strip6, placement, colour5, world);
                    ake.Invoke(strip7, placement, colour6, world);
                    return ake.Invoke(strip8, placement, colour7, world);
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Each strip's aig is copied into the struct point, moved by placement and passed to akh; only
    /// strips it accepts reach ake. The return value is true whatever the tests give.
    /// </summary>
    protected override bool InvokeIfInside(Rhino.Geometry.Transform placement, Rhino.Geometry.Transform world) {
        Rhino.Geometry.Point3d point = strip1.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(strip1, placement, colour0, world);
        point = strip2.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(strip2, placement, colour1, world);
        point = strip3.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(strip3, placement, colour2, world);
        point = strip4.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(strip4, placement, colour3, world);
        point = strip5.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(strip5, placement, colour4, world);
        point = strip6.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(strip6, placement, colour5, world);
        point = strip7.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(strip7, placement, colour6, world);
        point = strip8.aig;
        point.Transform(placement);
        if (akh(point)) ake.Invoke(strip8, placement, colour7, world);
        return true;
    }
    /// <summary>
    /// Static and evaluated once when the type initialises: atan(3√3 / 13) = atan(0.3997…) ≈ 0.380
    /// radians, about 21.8°.
    /// </summary>
    internal static double ContourAngle = System.Math.Atan(3d * System.Math.Sqrt(3d) / 13d);
}
