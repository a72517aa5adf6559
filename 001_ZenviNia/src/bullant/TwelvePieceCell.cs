/*
 * Builds a twelve-piece lattice cell from two rings of six TransformablePiece solids about the
 * world Z axis, each piece coloured by its own contourColour sample. The lower ring turns copies
 * of one piece by multiples of π/3. The upper ring mirrors each copy in the world ZX plane, raises
 * it by ajo and turns it by the same multiples plus RotationOffset. Before any piece is built, the
 * constructor sets ajp, ajq, ajr, ajs and ajt from ajo. After placement it stores the union of all
 * twelve bounding boxes as the box Brep akc. Draw, the box-intersection draw and ApplyTransform
 * hand pieces to ake in the same lower-then-upper order with fixed colours.
 */
using Eto.Forms;
using ZenviNia;
using Rhino.Collections;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input.Custom;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

#pragma warning disable 1591

namespace bullant
{
    class TwelvePieceCell : LatticeBase
    {
        /// <summary>
        /// The twelve pieces are set together in the constructor, so the draw methods test only
        /// lowerPiece1 for null.
        /// </summary>
        private TransformablePiece lowerPiece1;
        private TransformablePiece lowerPiece2;
        private TransformablePiece lowerPiece3;
        private TransformablePiece lowerPiece4;
        private TransformablePiece lowerPiece5;
        private TransformablePiece lowerPiece6;
        private TransformablePiece upperPiece1;
        private TransformablePiece upperPiece2;
        private TransformablePiece upperPiece3;
        private TransformablePiece upperPiece4;
        private TransformablePiece upperPiece5;
        private TransformablePiece upperPiece6;
        /// <summary>
        /// The lower ring takes fractions 0 to 5/12 in twelfths; the upper ring takes 1/2, 7/12,
        /// 2/3, 3/4, 5/6 and 1.
        /// </summary>
        private Color colour1 = valleBex.contourColour(0);
        private Color colour2 = valleBex.contourColour(1.0 / 12);
        private Color colour3 = valleBex.contourColour(2.0 / 12);
        private Color colour4 = valleBex.contourColour(1.0 / 4);
        private Color colour5 = valleBex.contourColour(1.0 / 3);
        private Color colour6 = valleBex.contourColour(5.0 / 12);
        private Color colour7 = valleBex.contourColour(0.5);
        private Color colour8 = valleBex.contourColour(7.0 / 12);
        private Color colour9 = valleBex.contourColour(2.0 / 3);
        private Color colour10 = valleBex.contourColour(3.0 / 4);
        private Color colour11 = valleBex.contourColour(5.0 / 6);
        private Color colour12 = valleBex.contourColour(1);
				/// <summary>
				/// tan(RotationOffset) = 3√3/13, so cos(RotationOffset) = 13/14 exactly and the
				/// angle is about 0.380 rad (about 21.8°). It turns the upper ring against the
				/// lower one and scales ajq.
				/// </summary>
				internal static double RotationOffset = Math.Atan(3.0 * Math.Sqrt(3.0) / 13.0);
				/// <summary>
				/// Unlike the five- and six-piece cells, this one passes size / 2 to the base, and
				/// its pieces are built at ajo rather than at a halved size.
				/// </summary>
				internal TwelvePieceCell(double size, double shapeParameter) : base(size / 2, shapeParameter)
        {
            // These five values are set before any piece is built and all scale with ajo. With ajo
            // 1: ajp is 4.5, ajq is 4.5 × 13/14 ≈ 4.18, ajr is 2, ajs is 3√3/7 ≈ 0.742 and ajt is
            // -3.
            ajp = 4.5 * ajo;
            ajq = 4.5 * Math.Cos(RotationOffset) * ajo;
            ajr = 2.0 * ajo;
            ajs = 3.0 * Math.Sqrt(3.0) / 7.0 * ajo;
            ajt = (-3.0) * ajo;
            // lowerPiece1 stays where it was built; the other five turn about the world Z axis
            // through the origin.
            lowerPiece1 = new TransformablePiece(ajo, shapeParameter);
            lowerPiece2 = new TransformablePiece(ajo, shapeParameter);
            // 1.0471975511965976 is π/3 and 2.0943951023931953 is 2π/3. The lower ring therefore
            // sits at 0°, 60°, 120°, 180°, -120° and -60°, six equal steps around Z.
            lowerPiece2.__nbd7333b06d436e7cae2560e0(Transform.Rotation(1.0471975511965976, Point3d.Origin));
            lowerPiece3 = new TransformablePiece(ajo, shapeParameter);
            lowerPiece3.__nbd7333b06d436e7cae2560e0(Transform.Rotation(2.0943951023931953, Point3d.Origin));
            lowerPiece4 = new TransformablePiece(ajo, shapeParameter);
            lowerPiece4.__nbd7333b06d436e7cae2560e0(Transform.Rotation(Math.PI, Point3d.Origin));
            lowerPiece5 = new TransformablePiece(ajo, shapeParameter);
            // Negative angles give the same directions as 240° and 300°, matching upperPiece5 and
            // upperPiece6, which use the positive 4π/3 and 5π/3.
            lowerPiece5.__nbd7333b06d436e7cae2560e0(Transform.Rotation((-2.0943951023931953), Point3d.Origin));
            lowerPiece6 = new TransformablePiece(ajo, shapeParameter);
            lowerPiece6.__nbd7333b06d436e7cae2560e0(Transform.Rotation((-1.0471975511965976), Point3d.Origin));
            upperPiece1 = new TransformablePiece(ajo, shapeParameter);
            // Transform products apply right to left. The piece is mirrored in the world ZX plane
            // first, so y becomes -y and the piece's handedness flips. It is then raised by ajo
            // along Z and finally turned about Z by RotationOffset. Because the turn is about Z
            // through the origin, it doesn't change the ajo lift.
            upperPiece1.__nbd7333b06d436e7cae2560e0(Transform.Rotation(RotationOffset, Point3d.Origin) * Transform.Translation(new Vector3d(0, 0, ajo)) * Transform.Mirror(Plane.WorldZX));
            upperPiece2 = new TransformablePiece(ajo, shapeParameter);
            // Each upper piece uses the same mirror, lift and turn chain, with the turn stepping
            // by π/3; upperPiece2 turns by about 1.047 + 0.380 = 1.427 rad.
            upperPiece2.__nbd7333b06d436e7cae2560e0(Transform.Rotation(1.0471975511965976 + RotationOffset, Point3d.Origin) * Transform.Translation(new Vector3d(0, 0, ajo)) * Transform.Mirror(Plane.WorldZX));
            upperPiece3 = new TransformablePiece(ajo, shapeParameter);
            upperPiece3.__nbd7333b06d436e7cae2560e0(Transform.Rotation(2.0943951023931953 + RotationOffset, Point3d.Origin) * Transform.Translation(new Vector3d(0, 0, ajo)) * Transform.Mirror(Plane.WorldZX));
            upperPiece4 = new TransformablePiece(ajo, shapeParameter);
            upperPiece4.__nbd7333b06d436e7cae2560e0(Transform.Rotation(Math.PI + RotationOffset, Point3d.Origin) * Transform.Translation(new Vector3d(0, 0, ajo)) * Transform.Mirror(Plane.WorldZX));
            upperPiece5 = new TransformablePiece(ajo, shapeParameter);
            // 4.1887902047863905 is 4π/3 and 5.235987755982989 is 5π/3, so upperPiece5 turns by
            // about 4.569 rad and upperPiece6 by about 5.616 rad.
            upperPiece5.__nbd7333b06d436e7cae2560e0(Transform.Rotation(4.1887902047863905 + RotationOffset, Point3d.Origin) * Transform.Translation(new Vector3d(0, 0, ajo)) * Transform.Mirror(Plane.WorldZX));
            upperPiece6 = new TransformablePiece(ajo, shapeParameter);
            upperPiece6.__nbd7333b06d436e7cae2560e0(Transform.Rotation(5.235987755982989 + RotationOffset, Point3d.Origin) * Transform.Translation(new Vector3d(0, 0, ajo)) * Transform.Mirror(Plane.WorldZX));
            // Each GetBoundingBox(true) call takes a tight box of an already placed piece. The
            // union spans both rings, so akc is one box enclosing the whole cell.
            var box = lowerPiece1.aif.GetBoundingBox(true);
            box.Union(lowerPiece2.aif.GetBoundingBox(true));
            box.Union(lowerPiece3.aif.GetBoundingBox(true));
            box.Union(lowerPiece4.aif.GetBoundingBox(true));
            box.Union(lowerPiece5.aif.GetBoundingBox(true));
            box.Union(lowerPiece6.aif.GetBoundingBox(true));
            box.Union(upperPiece1.aif.GetBoundingBox(true));
            box.Union(upperPiece2.aif.GetBoundingBox(true));
            box.Union(upperPiece3.aif.GetBoundingBox(true));
            box.Union(upperPiece4.aif.GetBoundingBox(true));
            box.Union(upperPiece5.aif.GetBoundingBox(true));
            box.Union(upperPiece6.aif.GetBoundingBox(true));
            akc = box.ToBrep();
        }

        protected override bool Draw(Transform localTransform, Transform worldTransform)
        {
            // A null lowerPiece1 means the cell was not built, so nothing is drawn and false is
            // returned.
            if (lowerPiece1 == null)
                return false;
            else
			{
                // The lower ring draws first with colours 1 to 6, then the upper ring with 7 to
                // 12, matching the order used in the other two methods.
                ake(lowerPiece1, localTransform, colour1, worldTransform);
                ake(lowerPiece2, localTransform, colour2, worldTransform);
                ake(lowerPiece3, localTransform, colour3, worldTransform);
                ake(lowerPiece4, localTransform, colour4, worldTransform);
                ake(lowerPiece5, localTransform, colour5, worldTransform);
                ake(lowerPiece6, localTransform, colour6, worldTransform);
                ake(upperPiece1, localTransform, colour7, worldTransform);
                ake(upperPiece2, localTransform, colour8, worldTransform);
                ake(upperPiece3, localTransform, colour9, worldTransform);
                ake(upperPiece4, localTransform, colour10, worldTransform);
                ake(upperPiece5, localTransform, colour11, worldTransform);
                // Only upperPiece6's ake result is returned; the other eleven results are
                // discarded.
                return ake(upperPiece6, localTransform, colour12, worldTransform);
            }
        }

        protected override bool __n54f6c2c8befae0d0c8ac7725(Transform localTransform, Transform worldTransform)
        {
            if (lowerPiece1 == null)
                return false;
            else
            {
                // The box is duplicated before being moved to world space, so akc keeps its
                // constructor coordinates for repeated calls.
                Brep br = akc.DuplicateBrep();
                br.Transform(worldTransform);
                // Only the first ajx entries of ajy are tested, at tolerance aju; if ajx is zero
                // the loop is skipped and false is returned.
                for (int i = 0; i < ajx; i++)
                {
                    Brep o = ajy[i];
                    // BrepBrep can return true while finding nothing, so the result arrays are
                    // checked too.
                    if (Intersection.BrepBrep(o, br, aju, out Curve[] crvs, out Point3d[] pts))
                    {
                        // GetUpperBound(0) is -1 for an empty array, so one curve or point is
                        // enough; the first hit draws all twelve pieces and returns.
                        if (crvs.GetUpperBound(0) >= 0 || pts.GetUpperBound(0) >= 0)
                        {
                            ake(lowerPiece1, localTransform, colour1, worldTransform);
                            ake(lowerPiece2, localTransform, colour2, worldTransform);
                            ake(lowerPiece3, localTransform, colour3, worldTransform);
                            ake(lowerPiece4, localTransform, colour4, worldTransform);
                            ake(lowerPiece5, localTransform, colour5, worldTransform);
                            ake(lowerPiece6, localTransform, colour6, worldTransform);
                            ake(upperPiece1, localTransform, colour7, worldTransform);
                            ake(upperPiece2, localTransform, colour8, worldTransform);
                            ake(upperPiece3, localTransform, colour9, worldTransform);
                            ake(upperPiece4, localTransform, colour10, worldTransform);
                            ake(upperPiece5, localTransform, colour11, worldTransform);
                            return ake(upperPiece6, localTransform, colour12, worldTransform);
                        }
                    }
                }
                // Reached when no tested Brep meets the moved box.
                return false;
            }
        }

        protected override bool ApplyTransform(Transform localTransform, Transform worldTransform)
        {
            // aig is copied into a local Point3d struct, so the transform changes only the copy.
            // akh is asked once for each of the twelve pieces, so any subset of either ring may be
            // drawn.
            Point3d point = lowerPiece1.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(lowerPiece1, localTransform, colour1, worldTransform);
            point = lowerPiece2.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(lowerPiece2, localTransform, colour2, worldTransform);
            point = lowerPiece3.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(lowerPiece3, localTransform, colour3, worldTransform);
            point = lowerPiece4.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(lowerPiece4, localTransform, colour4, worldTransform);
            point = lowerPiece5.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(lowerPiece5, localTransform, colour5, worldTransform);
            point = lowerPiece6.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(lowerPiece6, localTransform, colour6, worldTransform);
            // The upper ring is checked with colours 7 to 12, the same pairing as in Draw.
            point = upperPiece1.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(upperPiece1, localTransform, colour7, worldTransform);
            point = upperPiece2.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(upperPiece2, localTransform, colour8, worldTransform);
            point = upperPiece3.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(upperPiece3, localTransform, colour9, worldTransform);
            point = upperPiece4.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(upperPiece4, localTransform, colour10, worldTransform);
            point = upperPiece5.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(upperPiece5, localTransform, colour11, worldTransform);
            point = upperPiece6.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(upperPiece6, localTransform, colour12, worldTransform);
            // Returns true whether or not any piece passed akh.
            return true;
        }
    }
}
