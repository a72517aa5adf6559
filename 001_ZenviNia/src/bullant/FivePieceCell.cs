/*
 * Builds a lattice cell from five SolidPiece solids, each half the cell size, placed by rotations
 * and translations, and gives each piece its own contour colour. The constructor also stores the
 * union of the placed pieces' bounding boxes as a box Brep in akc. The override
 * __n54f6c2c8befae0d0c8ac7725 moves that box into world space and tests it against the first ajx
 * Breps of ajy. Draw, __n54f6c2c8befae0d0c8ac7725 and ApplyTransform all hand pieces to ake with
 * the same local and world transforms; they differ only in the test that decides whether drawing
 * happens.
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
    class FivePieceCell : LatticeBase
    {
        /// <summary>
        /// All five pieces are built and placed together in the constructor, so later methods test
        /// only piece1 for null.
        /// </summary>
        private SolidPiece piece1;
        private SolidPiece piece2;
        private SolidPiece piece3;
        private SolidPiece piece4;
        private SolidPiece piece5;
        /// <summary>
        /// Colours come from contourColour at 0, 1/4, 1/2, 3/4 and 1, and each draw path pairs them
        /// with piece1 to piece5 in that order.
        /// </summary>
        private Color colour1 = valleBex.contourColour(0);
        private Color colour2 = valleBex.contourColour(1.0 / 4);
        private Color colour3 = valleBex.contourColour(1.0 / 2);
        private Color colour4 = valleBex.contourColour(3.0 / 4);
        private Color colour5 = valleBex.contourColour(1);

			internal FivePieceCell(double size, double shapeParameter) : base(size, shapeParameter)
        {
            // Pieces are built at half the cell edge, and every offset below is 0 or half on each
            // axis; with size 10, half is 5 and piece2 is shifted by (5, 0, 5).
            double half = size / 2;
            piece1 = new SolidPiece(half, shapeParameter);
            piece2 = new SolidPiece(half, shapeParameter);
            piece2.__nbd7333b06d436e7cae2560e0(Transform.Translation(new Vector3d(half, 0, half)));
            piece3 = new SolidPiece(half, shapeParameter);
            // The calls run in order, so the turn about the origin happens before the shift; in
            // the other order the shift would be turned too, e.g. with half 5 a (0, 5, 0) offset
            // turned 90° about Z lands at (-5, 0, 0).
            piece3.__nbd7333b06d436e7cae2560e0(Transform.Rotation((Math.PI / 2), Vector3d.ZAxis, Point3d.Origin));
            piece3.__nbd7333b06d436e7cae2560e0(Transform.Translation(new Vector3d(0, half, 0)));
            piece4 = new SolidPiece(half, shapeParameter);
            piece4.__nbd7333b06d436e7cae2560e0(Transform.Rotation((Math.PI / 2), Vector3d.XAxis, Point3d.Origin));
            piece4.__nbd7333b06d436e7cae2560e0(Transform.Translation(new Vector3d(0, half, half)));
            piece5 = new SolidPiece(half, shapeParameter);
            piece5.__nbd7333b06d436e7cae2560e0(Transform.Rotation((Math.PI / 2), Vector3d.ZAxis, Point3d.Origin));
            piece5.__nbd7333b06d436e7cae2560e0(Transform.Translation(new Vector3d(half, half, half)));
            // GetBoundingBox(true) asks for a tight box of each placed piece, and the union covers
            // all five, so akc is a single box Brep standing for the whole cell in the
            // intersection test.
            var box = piece1.aif.GetBoundingBox(true);
            box.Union(piece2.aif.GetBoundingBox(true));
            box.Union(piece3.aif.GetBoundingBox(true));
            box.Union(piece4.aif.GetBoundingBox(true));
            box.Union(piece5.aif.GetBoundingBox(true));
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
                // Only the last piece's ake result is returned; results for the first four are
                // discarded.
                return ake(piece5, localTransform, colour5, worldTransform);
            }
        }

        protected override bool __n54f6c2c8befae0d0c8ac7725(Transform localTransform, Transform worldTransform)
        {
            if (piece1 == null)
                return false;
            else
            {
                // The box is duplicated before moving it, so akc stays in its constructor
                // coordinates for every later call.
                Brep br = akc.DuplicateBrep();
                br.Transform(worldTransform);
                for (int i = 0; i < ajx; i++)
                {
                    Brep o = ajy[i];
                    // The first ajx entries of ajy are tested with tolerance aju; BrepBrep can
                    // return true with empty results, so success alone doesn't mean the box
                    // touches anything.
                    if (Intersection.BrepBrep(o, br, aju, out Curve[] crvs, out Point3d[] pts))
                    {
                        // GetUpperBound(0) is -1 for an empty array, so this holds when at least
                        // one curve or point was found; the first hit draws all pieces and stops
                        // the loop.
                        if (crvs.GetUpperBound(0) >= 0 || pts.GetUpperBound(0) >= 0)
                        {
                            ake(piece1, localTransform, colour1, worldTransform);
                            ake(piece2, localTransform, colour2, worldTransform);
                            ake(piece3, localTransform, colour3, worldTransform);
                            ake(piece4, localTransform, colour4, worldTransform);
                            return ake(piece5, localTransform, colour5, worldTransform);
                        }
                    }
                }
                // Reached when ajx is zero or no tested Brep meets the box.
                return false;
            }
        }

        protected override bool ApplyTransform(Transform localTransform, Transform worldTransform)
        {
            // aig is copied into a local Point3d struct, so transforming it leaves the piece's
            // stored point unchanged; akh decides for each piece separately whether it is drawn.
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
            // Returns true whether or not any piece passed akh.
            return true;
        }
    }
}
