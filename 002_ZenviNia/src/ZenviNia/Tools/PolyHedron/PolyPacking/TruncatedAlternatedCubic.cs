/*
 * Builds a unit of sixteen cells, namely four truncated octahedra, eight truncated tetrahedra in
 * two orientations and four cuboctahedra, and adds them whole, on box contact, or one at a time by
 * origin enclosure. The constructor first places each cell within its group of four, then shifts
 * groups 1 to 3 to the face-centre points (mSize/2, mSize/2, 0), (mSize/2, 0, mSize/2) and (0,
 * mSize/2, mSize/2), leaving group 0 in place. It then builds the bounding box Brep that
 * unitPackIntersect tests. All three pack methods visit the cells group by group in the same
 * order.
 */
using System;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace ZenviNia.Tools.PolyHedron.PolyPacking
{
    internal class TruncatedAlternatedCubic : PolyPack
    {
        private TruncatedOctahedron mTruncOcto;
        /// <summary>
        /// Cells group by index: group 0 is mTruncOcto, mTruncTetr, mTruncTetr1 and mCuboctahedron,
        /// and group k (1 to 3) is mTOk, mTT(2k), mTT(2k+1) and mCk. mTruncTetr and the even
        /// tetrahedra keep the first orientation; mTruncTetr1 and the odd ones take the rotated
        /// one.
        /// </summary>
        private TruncatedOctahedron mTO1, mTO2, mTO3;
        private TruncatedTetrahedron mTruncTetr, mTruncTetr1;
        private TruncatedTetrahedron mTT2, mTT3, mTT4, mTT5, mTT6, mTT7;
        private Cuboctahedron mCuboctahedron, mC1, mC2, mC3;
        /// <summary>
        /// Colours follow cell kind, not group: mCol for octahedra, mCol2 for first-orientation
        /// tetrahedra, mCol3 for rotated tetrahedra and mCol4 for cuboctahedra.
        /// </summary>
        private Color mCol = ggUtility.valleBex.contourColour(0);
        private Color mCol2 = ggUtility.valleBex.contourColour(0.333);
        private Color mCol3 = ggUtility.valleBex.contourColour(0.666);
        private Color mCol4 = ggUtility.valleBex.contourColour(1);

        internal TruncatedAlternatedCubic(double size, double tol) : base(size, tol)
        {
            /* Set up the Individual Cells */
            mTruncOcto = new TruncatedOctahedron(mSize / 1.5, tol);
            // Every size is scaled by 1/1.5; with mSize = 3 the octahedra get 2, minor is 1.5, fct
            // is 0.75 and the cuboctahedra get 1.
            mTO1 = new TruncatedOctahedron(mSize / 1.5, tol);
            mTO2 = new TruncatedOctahedron(mSize / 1.5, tol);
            mTO3 = new TruncatedOctahedron(mSize / 1.5, tol);
            double minor = mSize * 0.75 / 1.5;
            mTruncTetr = new TruncatedTetrahedron(minor, tol);
            mTT2 = new TruncatedTetrahedron(minor, tol);
            mTT4 = new TruncatedTetrahedron(minor, tol);
            mTT6 = new TruncatedTetrahedron(minor, tol);
            // fct reduces to mSize / 4, so the first-orientation tetrahedra sit at (mSize/4,
            // mSize/4, mSize/4) within their group.
            double fct = mSize * 0.375 / 1.5;
            Transform ggUnitMove = Transform.Translation(fct, fct, fct);
            mTruncTetr.Transform(ggUnitMove);
            mTT2.Transform(ggUnitMove);
            mTT4.Transform(ggUnitMove);
            mTT6.Transform(ggUnitMove);
            mTruncTetr1 = new TruncatedTetrahedron(minor, tol);
            mTT3 = new TruncatedTetrahedron(minor, tol);
            mTT5 = new TruncatedTetrahedron(minor, tol);
            mTT7 = new TruncatedTetrahedron(minor, tol);
            // A half turn about the (1, 1, 0) axis through the origin maps (x, y, z) to (y, x,
            // −z). It must come before the translation below: in this order the origin ends at
            // (fct, fct, −fct), while translating first would send it to (fct, fct, fct), on top
            // of the first orientation.
            Transform ggUnitMove1 = Transform.Rotation(Math.PI, new Vector3d(1, 1, 0), new Point3d(0, 0, 0));
            mTruncTetr1.Transform(ggUnitMove1);
            mTT3.Transform(ggUnitMove1);
            mTT5.Transform(ggUnitMove1);
            mTT7.Transform(ggUnitMove1);
            ggUnitMove = Transform.Translation(fct, fct, -fct);
            mTruncTetr1.Transform(ggUnitMove);
            mTT3.Transform(ggUnitMove);
            mTT5.Transform(ggUnitMove);
            mTT7.Transform(ggUnitMove);
            mCuboctahedron = new Cuboctahedron(mSize / 2d / 1.5, tol);
            mC1 = new Cuboctahedron(mSize / 2d / 1.5, tol);
            mC2 = new Cuboctahedron(mSize / 2d / 1.5, tol);
            mC3 = new Cuboctahedron(mSize / 2d / 1.5, tol);
            // mSize·0.75/1.5 equals mSize/2, so each cuboctahedron sits at (mSize/2, 0, 0) within
            // its group, and mCuboctahedron keeps only this offset.
            ggUnitMove = Transform.Translation(mSize * 0.75 / 1.5, 0, 0);
            mCuboctahedron.Transform(ggUnitMove);
            mC1.Transform(ggUnitMove);
            mC2.Transform(ggUnitMove);
            mC3.Transform(ggUnitMove);
            // Group offsets. Translations commute, so applying these after the per-cell moves
            // gives the same result as before them; with mSize = 3, group 1 shifts by (1.5, 1.5,
            // 0).
            ggUnitMove = Transform.Translation(mSize * 0.5, mSize * 0.5, 0);
            mTO1.Transform(ggUnitMove);
            mTT2.Transform(ggUnitMove);
            mTT3.Transform(ggUnitMove);
            mC1.Transform(ggUnitMove);
            ggUnitMove = Transform.Translation(mSize * 0.5, 0, mSize * 0.5);
            mTO2.Transform(ggUnitMove);
            mTT4.Transform(ggUnitMove);
            mTT5.Transform(ggUnitMove);
            mC2.Transform(ggUnitMove);
            ggUnitMove = Transform.Translation(0, mSize * 0.5, mSize * 0.5);
            mTO3.Transform(ggUnitMove);
            mTT6.Transform(ggUnitMove);
            mTT7.Transform(ggUnitMove);
            mC3.Transform(ggUnitMove);
            /* Rebase the pack at the bottom corner for tiling cells.*/
            BoundingBox bBox = mTruncOcto.mPoly.GetBoundingBox(accurate: true);
            // The box grows from mTruncOcto's accurate box, and its Brep form is what
            // unitPackIntersect duplicates and moves.
            bBox.Union(mTO1.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mTO2.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mTO3.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mTruncTetr.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mTruncTetr1.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mTT2.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mTT3.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mTT4.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mTT5.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mTT6.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mTT7.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mC1.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mC2.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mC3.mPoly.GetBoundingBox(accurate: true));
            mUnitBoundingBox = bBox.ToBrep();
        }

        /// <summary>
        /// Adds all sixteen cells with the same xform and intersectPos. Only mTruncOcto is tested
        /// for null, and only the last add's result (mC3) is returned.
        /// </summary>
        protected override bool unitPack(Transform xform, Transform intersectPos)
        {
            if (mTruncOcto == null) { return false; }
            mAddPoly(mTruncOcto, xform, mCol, intersectPos);
            mAddPoly(mTruncTetr, xform, mCol2, intersectPos);
            mAddPoly(mTruncTetr1, xform, mCol3, intersectPos);
            mAddPoly(mCuboctahedron, xform, mCol4, intersectPos);
            mAddPoly(mTO1, xform, mCol, intersectPos);
            mAddPoly(mTT2, xform, mCol2, intersectPos);
            mAddPoly(mTT3, xform, mCol3, intersectPos);
            mAddPoly(mC1, xform, mCol4, intersectPos);
            mAddPoly(mTO2, xform, mCol, intersectPos);
            mAddPoly(mTT4, xform, mCol2, intersectPos);
            mAddPoly(mTT5, xform, mCol3, intersectPos);
            mAddPoly(mC2, xform, mCol4, intersectPos);
            mAddPoly(mTO3, xform, mCol, intersectPos);
            mAddPoly(mTT6, xform, mCol2, intersectPos);
            mAddPoly(mTT7, xform, mCol3, intersectPos);
            return mAddPoly(mC3, xform, mCol4, intersectPos);
        }
        protected override bool unitPackIntersect(Transform xform, Transform intersectPos)
        {
            if (mTruncOcto == null) { return false; }
            // A copy is moved by intersectPos so the stored box keeps its unit position for the
            // next call.
            Brep polyBrep = mUnitBoundingBox.DuplicateBrep();
            polyBrep.Transform(intersectPos);
            for (int i = 0; i < mLastObj; ++i)
            {
                Brep tempBrep = mObjs[i];
                if (Rhino.Geometry.Intersect.Intersection.BrepBrep(tempBrep, polyBrep, mTol, out Curve[] curves, out Point3d[] pts))
                {
                    // Empty arrays have upper bound −1, so any curve or point counts; the first
                    // object hit adds all sixteen cells and ends the scan, and false means no
                    // object touched the box.
                    if ((curves.GetUpperBound(0) >= 0) || (pts.GetUpperBound(0) >= 0))
                    {
                        mAddPoly(mTruncOcto, xform, mCol, intersectPos);
                        mAddPoly(mTruncTetr, xform, mCol2, intersectPos);
                        mAddPoly(mTruncTetr1, xform, mCol3, intersectPos);
                        mAddPoly(mCuboctahedron, xform, mCol4, intersectPos);
                        mAddPoly(mTO1, xform, mCol, intersectPos);
                        mAddPoly(mTT2, xform, mCol2, intersectPos);
                        mAddPoly(mTT3, xform, mCol3, intersectPos);
                        mAddPoly(mC1, xform, mCol4, intersectPos);
                        mAddPoly(mTO2, xform, mCol, intersectPos);
                        mAddPoly(mTT4, xform, mCol2, intersectPos);
                        mAddPoly(mTT5, xform, mCol3, intersectPos);
                        mAddPoly(mC2, xform, mCol4, intersectPos);
                        mAddPoly(mTO3, xform, mCol, intersectPos);
                        mAddPoly(mTT6, xform, mCol2, intersectPos);
                        mAddPoly(mTT7, xform, mCol3, intersectPos);
                        return mAddPoly(mC3, xform, mCol4, intersectPos);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Each cell's origin is moved by xform and tested alone, so any subset of the sixteen
        /// cells can be added; the method returns true in every case.
        /// </summary>
        protected override bool unitPackEnclose(Transform xform, Transform intersectPos)
        {
            Point3d ggUnitCenter = mTruncOcto.mOrig;
            // Point3d is a value type, so this transform changes only the local copy, not the
            // cell's mOrig.
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mTruncOcto, xform, mCol, intersectPos); }
            ggUnitCenter = mTruncTetr.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mTruncTetr, xform, mCol2, intersectPos); }
            ggUnitCenter = mTruncTetr1.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mTruncTetr1, xform, mCol3, intersectPos); }
            ggUnitCenter = mCuboctahedron.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mCuboctahedron, xform, mCol4, intersectPos); }
            ggUnitCenter = mTO1.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mTO1, xform, mCol, intersectPos); }
            ggUnitCenter = mTT2.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mTT2, xform, mCol2, intersectPos); }
            ggUnitCenter = mTT3.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mTT3, xform, mCol3, intersectPos); }
            ggUnitCenter = mC1.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mC1, xform, mCol4, intersectPos); }
            ggUnitCenter = mTO2.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mTO2, xform, mCol, intersectPos); }
            ggUnitCenter = mTT4.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mTT4, xform, mCol2, intersectPos); }
            ggUnitCenter = mTT5.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mTT5, xform, mCol3, intersectPos); }
            ggUnitCenter = mC2.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mC2, xform, mCol4, intersectPos); }
            ggUnitCenter = mTO3.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mTO3, xform, mCol, intersectPos); }
            ggUnitCenter = mTT6.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mTT6, xform, mCol2, intersectPos); }
            ggUnitCenter = mTT7.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mTT7, xform, mCol3, intersectPos); }
            ggUnitCenter = mC3.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mC3, xform, mCol4, intersectPos); }
            return true;
        }
    }
}
