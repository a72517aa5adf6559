/*
 * Packs four regular octahedra per unit: one at the origin, one shifted in the XY plane, and
 * mirrored copies of those two across a horizontal plane. The constructor sets the cells, the step
 * fields and a combined bounding box Brep; unitPack adds all four, unitPackIntersect adds them
 * when that box touches a stored object, and unitPackEnclose adds those whose moved origin is
 * enclosed. The cell fields are protected so a subclass can put other cell types in them and reuse
 * these methods.
 */
using System;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using RAP = Rhino.Geometry;

namespace ZenviNia.Tools.PolyHedron.PolyPacking
{
    internal class RegularOctohedronPack : PolyPack
    {
        protected RegularOctahedron mRO1;
        protected RegularOctahedron mRO2;
        protected RegularOctahedron mRO3;
        /// <summary>
        /// Four evenly spaced colours at k/3 for k = 0..3, one per cell in the order mPoly, mRO1,
        /// mRO2, mRO3.
        /// </summary>
        protected Color mCol = ggUtility.valleBex.contourColour(0);
        protected Color mCol2 = ggUtility.valleBex.contourColour(0.3333333333333333);
        protected Color mCol3 = ggUtility.valleBex.contourColour(0.6666666666666666);
        protected Color mCol4 = ggUtility.valleBex.contourColour(1);

        internal RegularOctohedronPack(double size, double tol) : base(size, tol)
        {
            mPoly = new RegularOctahedron(mSize, tol);
            mRO1 = new RegularOctahedron(mSize, tol);
            mRO2 = new RegularOctahedron(mSize, tol);
            mRO3 = new RegularOctahedron(mSize, tol);
            // Translation values.
            double half = size * 0.5;
            // With size = 2: half = 1, thqrt = √3 ≈ 1.732 and sfth = √(2/3) ≈ 0.816, giving dX =
            // 2, dY ≈ 3.464 and dZ ≈ 3.266, which is four times sfth.
            double thqrt = size * Math.Sqrt(3) * 0.5;
            double sfth = size * Math.Sqrt(2d / 3d) * 0.5;
            dX = half * 2d;
            dY = thqrt * 2d;
            dZ = sfth * 2d * 2d;
            // Translation copies.
            Transform ggUnitMove = RAP::Transform.Translation(-half, thqrt, 0);
            mRO1.Transform(ggUnitMove);
            // Reflecting across the plane z = sfth maps z to 2·sfth − z, so a point at the origin
            // lands at (0, 0, 2·sfth).
            Transform ggUnitMove2 = RAP::Transform.Mirror(
                                        new RAP::Plane(new Point3d(0, 0, sfth), Vector3d.ZAxis));
            mRO2.Transform(ggUnitMove2);
            // The mirror is applied first and the shift second, so the origin goes to (−half,
            // thqrt, 2·sfth), directly above mRO1's origin.
            mRO3.Transform(ggUnitMove * ggUnitMove2);
            /* Rebase the pack at the bottom corner for tiling cells.*/
            BoundingBox bBox = mPoly.mPoly.GetBoundingBox(accurate: true);
            bBox.Union(mRO1.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mRO2.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mRO3.mPoly.GetBoundingBox(accurate: true));
            mUnitBoundingBox = bBox.ToBrep();
        }

        protected override bool unitPack(Transform xform, Transform intersectPos)
        {
            if (mPoly == null) { return false; }
            mAddPoly(mPoly, xform, mCol, intersectPos);
            mAddPoly(mRO1, xform, mCol2, intersectPos);
            mAddPoly(mRO2, xform, mCol3, intersectPos);
            return mAddPoly(mRO3, xform, mCol4, intersectPos);
        }
        protected override bool unitPackIntersect(Transform xform, Transform intersectPos)
        {
            if (mPoly == null) { return false; }
            Brep polyBrep = mUnitBoundingBox.DuplicateBrep();
            polyBrep.Transform(intersectPos);
            for (int i = 0; i < mLastObj; ++i)
            {
                Brep tempBrep = mObjs[i];
                if (Rhino.Geometry.Intersect.Intersection.BrepBrep(tempBrep, polyBrep, mTol, out Curve[] curves, out Point3d[] pts))
                {
                    // Any curve or point counts as contact; the first object hit adds all four
                    // cells and ends the scan, and false means none touched the box.
                    if ((curves.GetUpperBound(0) >= 0) || (pts.GetUpperBound(0) >= 0))
                    {
                        mAddPoly(mPoly, xform, mCol, intersectPos);
                        mAddPoly(mRO1, xform, mCol2, intersectPos);
                        mAddPoly(mRO2, xform, mCol3, intersectPos);
                        return mAddPoly(mRO3, xform, mCol4, intersectPos);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true even when no cell's origin passes, unlike unitPackIntersect, which returns
        /// false when it adds nothing.
        /// </summary>
        protected override bool unitPackEnclose(Transform xform, Transform intersectPos)
        {
            Point3d ggUnitCenter = mPoly.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter))
            {
                mAddPoly(mPoly, xform, mCol, intersectPos);
            }
            ggUnitCenter = mRO1.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter))
            {
                mAddPoly(mRO1, xform, mCol2, intersectPos);
            }
            ggUnitCenter = mRO2.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter))
            {
                mAddPoly(mRO2, xform, mCol3, intersectPos);
            }
            ggUnitCenter = mRO3.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter))
            {
                mAddPoly(mRO3, xform, mCol4, intersectPos);
            }
            return true;
        }
    }
}
