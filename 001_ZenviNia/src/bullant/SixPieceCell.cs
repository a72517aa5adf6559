/*
 * Builds a lattice cell from six SolidPiece solids, each half the cell size, and assigns each one
 * a colour sampled from contourColour at evenly spaced fractions. Pieces are positioned by chained
 * rotations and translations, and the union of their bounding boxes becomes the box Brep akc. Draw
 * always passes all six pieces to ake. __n54f6c2c8befae0d0c8ac7725 draws them only when the
 * world-placed box meets one of the first ajx Breps of ajy. ApplyTransform draws each piece
 * separately when akh accepts its transformed aig point. Every path hands ake the same local and
 * world transforms and the fixed piece-to-colour pairing.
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
    class SixPieceCell : LatticeBase
    {
        /// <summary>
        /// All six pieces are set together in the constructor; later methods check only piece1 for
        /// null.
        /// </summary>
        private SolidPiece piece1;
        private SolidPiece piece2;
        private SolidPiece piece3;
        private SolidPiece piece4;
        private SolidPiece piece5;
        private SolidPiece piece6;
        /// <summary>
        /// Colours step by 0.2 from 0 to 1, so piece1 gets the start of the contour range and
        /// piece6 the end.
        /// </summary>
        private Color colour1 = valleBex.contourColour(0);
        private Color colour2 = valleBex.contourColour(0.2);
        private Color colour3 = valleBex.contourColour(0.4);
        private Color colour4 = valleBex.contourColour(0.6);
        private Color colour5 = valleBex.contourColour(0.8);
        private Color colour6 = valleBex.contourColour(1);

        internal SixPieceCell(double size, double shapeParameter) : base(size, shapeParameter)
        {
            // Pieces are built at half the cell edge; with size 10, half is 5 and piece4 is
            // shifted by (5, 5, 0).
            double half = size / 2;
            piece1 = new SolidPiece(half, shapeParameter);
            piece2 = new SolidPiece(half, shapeParameter);
            // The calls apply in order: a quarter turn about Y, then about Z, then the shift.
            // Quarter turns about different axes don't commute, so swapping the two rotations
            // gives a different orientation.
            piece2.__nbd7333b06d436e7cae2560e0(Transform.Rotation(Math.PI / 2, Vector3d.YAxis, Point3d.Origin));
            piece2.__nbd7333b06d436e7cae2560e0(Transform.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin));
            // The shift comes last so it is not itself rotated; shifting first would carry the
            // (half, 0, 0) offset round with the turns.
            piece2.__nbd7333b06d436e7cae2560e0(Transform.Translation(new Vector3d(half, 0, 0)));
            piece3 = new SolidPiece(half, shapeParameter);
            // piece3 and piece6 get one quarter turn about X; piece2 and piece5 share the Y-then-Z
            // chain and differ only in their final offset.
            piece3.__nbd7333b06d436e7cae2560e0(Transform.Rotation(Math.PI / 2, Vector3d.XAxis, Point3d.Origin));
            piece3.__nbd7333b06d436e7cae2560e0(Transform.Translation(new Vector3d(0, 0, half)));
            piece4 = new SolidPiece(half, shapeParameter);
            piece4.__nbd7333b06d436e7cae2560e0(Transform.Translation(new Vector3d(half, half, 0)));
            piece5 = new SolidPiece(half, shapeParameter);
            piece5.__nbd7333b06d436e7cae2560e0(Transform.Rotation(Math.PI / 2, Vector3d.YAxis, Point3d.Origin));
            piece5.__nbd7333b06d436e7cae2560e0(Transform.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin));
            piece5.__nbd7333b06d436e7cae2560e0(Transform.Translation(new Vector3d(0, half, 0)));
            piece6 = new SolidPiece(half, shapeParameter);
            piece6.__nbd7333b06d436e7cae2560e0(Transform.Rotation(Math.PI / 2, Vector3d.XAxis, Point3d.Origin));
            piece6.__nbd7333b06d436e7cae2560e0(Transform.Translation(new Vector3d(half, half, half)));
            // Each GetBoundingBox(true) call takes a tight box of a placed piece; the union covers
            // all six, and akc stores it as one box Brep for the coarse intersection test.
            var box = piece1.aif.GetBoundingBox(true);
            box.Union(piece2.aif.GetBoundingBox(true));
            box.Union(piece3.aif.GetBoundingBox(true));
            box.Union(piece4.aif.GetBoundingBox(true));
            box.Union(piece5.aif.GetBoundingBox(true));
            box.Union(piece6.aif.GetBoundingBox(true));
            akc = box.ToBrep();
        }

        protected override bool Draw(Transform localTransform, Transform worldTransform)
        {
            // A null piece1 means the cell was not built, so nothing is drawn and false is
            // returned.
            if (piece1 == null)
                return false;
            else
			{
                ake(piece1, localTransform, colour1, worldTransform);
                ake(piece2, localTransform, colour2, worldTransform);
                ake(piece3, localTransform, colour3, worldTransform);
                ake(piece4, localTransform, colour4, worldTransform);
                ake(piece5, localTransform, colour5, worldTransform);
                // Only piece6's ake result is returned; the earlier results are ignored.
                return ake(piece6, localTransform, colour6, worldTransform);
            }
        }

        protected override bool __n54f6c2c8befae0d0c8ac7725(Transform localTransform, Transform worldTransform)
        {
            if (piece1 == null)
                return false;
            else
            {
                // The box is duplicated before moving, so akc keeps its constructor coordinates
                // for later calls.
                Brep br = akc.DuplicateBrep();
                br.Transform(worldTransform);
                // Only the first ajx entries of ajy are tested, at tolerance aju; with ajx zero
                // the loop is skipped and false is returned.
                for (int i = 0; i < ajx; i++)
                {
                    Brep o = ajy[i];
                    // BrepBrep can return true with no curves and no points, so the arrays are
                    // checked as well.
                    if (Intersection.BrepBrep(o, br, aju, out Curve[] crvs, out Point3d[] pts))
                    {
                        // GetUpperBound(0) is -1 for an empty array, so any found curve or point
                        // counts as a hit; the first hit draws the whole cell and ends the method.
                        if (crvs.GetUpperBound(0) >= 0 || pts.GetUpperBound(0) >= 0)
                        {
                            ake(piece1, localTransform, colour1, worldTransform);
                            ake(piece2, localTransform, colour2, worldTransform);
                            ake(piece3, localTransform, colour3, worldTransform);
                            ake(piece4, localTransform, colour4, worldTransform);
                            ake(piece5, localTransform, colour5, worldTransform);
                            return ake(piece6, localTransform, colour6, worldTransform);
                        }
                    }
                }
                return false;
            }
        }

        protected override bool ApplyTransform(Transform localTransform, Transform worldTransform)
        {
            // aig is copied into a local Point3d struct, so transforming it doesn't change the
            // piece; akh is checked for each piece, so any subset of the six may be drawn.
            Point3d point = piece1.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(piece1, localTransform, colour1, worldTransform);
            point = piece2.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(piece2, localTransform, colour2, worldTransform);
            point = piece3.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(piece3, localTransform, colour3, worldTransform);
            point = piece4.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(piece4, localTransform, colour4, worldTransform);
            point = piece5.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(piece5, localTransform, colour5, worldTransform);
            point = piece6.aig;
            point.Transform(localTransform);
            if (akh(point))
                ake(piece6, localTransform, colour6, worldTransform);
            // Returns true whether or not any piece passed akh.
            return true;
        }
    }
}
