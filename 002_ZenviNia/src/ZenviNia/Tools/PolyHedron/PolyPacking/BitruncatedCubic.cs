/*
 * Packs two truncated octahedra per unit, one at the origin and one shifted half a size along all
 * three axes, and adds them whole, on box contact, or one at a time by origin enclosure. The
 * constructor sets both cells and their combined bounding box Brep, which the three pack methods
 * then read.
 */
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace ZenviNia.Tools.PolyHedron.PolyPacking
{
    internal class BitruncatedCubic : PolyPack
    {
        private TruncatedOctahedron mTO1;
        private Color mCol = ggUtility.valleBex.contourColour(0);
        private Color mCol2 = ggUtility.valleBex.contourColour(1);

        internal BitruncatedCubic(double size, double tol) : base(size, tol)
        {
            // mPoly, the base's cell slot, serves as the unshifted cell; with size = 2, mTO1 is
            // moved by (1, 1, 1).
            mPoly = new TruncatedOctahedron(mSize, tol);
            mTO1 = new TruncatedOctahedron(mSize, tol);
            Transform ggUnitMove = Transform.Translation(size * 0.5, size * 0.5, size * 0.5);
            mTO1.Transform(ggUnitMove);
            BoundingBox bBox = mPoly.mPoly.GetBoundingBox(accurate: true);
            bBox.Union(mTO1.mPoly.GetBoundingBox(accurate: true));
            mUnitBoundingBox = bBox.ToBrep();
        }

        protected override bool unitPack(Transform xform, Transform intersectPos)
        {
            if (mPoly == null) { return false; }
            mAddPoly(mPoly, xform, mCol, intersectPos);
            return mAddPoly(mTO1, xform, mCol2, intersectPos);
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
                    // Any curve or point counts as contact; the first object hit adds both cells
                    // and ends the scan.
                    if ((curves.GetUpperBound(dimension: 0) >= 0) || (pts.GetUpperBound(0) >= 0))
                    {
                        mAddPoly(mPoly, xform, mCol, intersectPos);
                        return mAddPoly(mTO1, xform, mCol2, intersectPos);
                    }
                }
            }
            return false;
        }
        protected override bool unitPackEnclose(Transform xform, Transform intersectPos)
        {
            Point3d ggUnitCenter = mPoly.mOrig;
            ggUnitCenter.Transform(xform);
            // The result reflects only whether mPoly was added, so mTO1 can be added while this
            // still returns false.
            bool ggAdded = false;
            if (this.checkPointEnclosed(ggUnitCenter))
            {
                ggAdded = mAddPoly(mPoly, xform, mCol, intersectPos);
            }
            ggUnitCenter = mTO1.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter))
            {
                mAddPoly(mTO1, xform, mCol2, intersectPos);
            }
            return ggAdded;
        }
    }
}
