/*
 * Builds a packing unit from five RhombicDodecahemioctahedron copies at half the given size, each
 * placed by an optional quarter turn and a translation in halfSize steps. The union of their
 * bounding boxes is stored as a brep in mUnitBoundingBox. unitPack adds every copy through
 * mAddPoly. unitPackIntersect adds them all only when the box, moved by intersectPos, touches one
 * of the first mLastObj breps. unitPackEnclose adds each copy whose mOrig, moved by xform, passes
 * checkPointEnclosed.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Linq;

namespace ZenviNia.Tools.PolyHedron.PolyPacking
{
    class RhombicDodecahemioctahedronPackB : PolyPack
    {
        RhombicDodecahemioctahedron mT1 = null, mT2 = null, mT3 = null, mT4 = null, mT5 = null;
        /// <summary>
        /// Five colours spaced by quarters, from contourColour(0) to contourColour(1), one per copy
        /// in order.
        /// </summary>
        System.Drawing.Color mCol = valleBex.contourColour(0), mCol2 = valleBex.contourColour(1.0 / 4.0), mCol3 = valleBex.contourColour(1.0 / 2.0), mCol4 = valleBex.contourColour(3.0 / 4.0), mCol5 = valleBex.contourColour(1);
        internal RhombicDodecahemioctahedronPackB(double size, double tol) : base(size, tol)
        {
            // With size 8, halfSize is 4, so mT2 moves to (4, 0, 4) and mT5 to (4, 4, 4).
            double halfSize = size / 2;
            mT1 = new RhombicDodecahemioctahedron(halfSize, tol);
            mT2 = new RhombicDodecahemioctahedron(halfSize, tol);
            // mT2 is not rotated, only moved along X and Z.
            mT2.Transform(Transform.Translation(new Vector3d(halfSize, 0, halfSize)));
            mT3 = new RhombicDodecahemioctahedron(halfSize, tol);
            // Transform.Rotation with an axis and the origin turns the copy a quarter about that
            // axis before the translation that follows it.
            mT3.Transform(Transform.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin));
            mT3.Transform(Transform.Translation(new Vector3d(0, halfSize, 0)));
            mT4 = new RhombicDodecahemioctahedron(halfSize, tol);
            mT4.Transform(Transform.Rotation(Math.PI / 2, Vector3d.XAxis, Point3d.Origin));
            mT4.Transform(Transform.Translation(new Vector3d(0, halfSize, halfSize)));
            mT5 = new RhombicDodecahemioctahedron(halfSize, tol);
            mT5.Transform(Transform.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin));
            mT5.Transform(Transform.Translation(new Vector3d(halfSize, halfSize, halfSize)));

            // The box grows with each Union to enclose all five copies and is later cloned as the
            // clipping volume in unitPackIntersect.
            BoundingBox b = mT1.mPoly.GetBoundingBox(true);
            b.Union(mT2.mPoly.GetBoundingBox(true));
            b.Union(mT3.mPoly.GetBoundingBox(true));
            b.Union(mT4.mPoly.GetBoundingBox(true));
            b.Union(mT5.mPoly.GetBoundingBox(true));
            mUnitBoundingBox = b.ToBrep();
        }
        protected override bool unitPack(Transform xform, Transform intersectPos)
        {
            if (mT1 == null)
                return false;
            mAddPoly(mT1, xform, mCol, intersectPos);
            mAddPoly(mT2, xform, mCol2, intersectPos);
            mAddPoly(mT3, xform, mCol3, intersectPos);
            mAddPoly(mT4, xform, mCol4, intersectPos);
            // The return value is that of the last mAddPoly only.
            return mAddPoly(mT5, xform, mCol5, intersectPos);
        }
        protected override bool unitPackIntersect(Transform xform, Transform intersectPos)
        {
            if (mT1 == null)
                return false;
            // The box is cloned before being moved because Transform alters a brep in place.
            Brep clipBrep = mUnitBoundingBox.DuplicateBrep();
            clipBrep.Transform(intersectPos);
            for (int i = 0; i < mLastObj; i++)
            {
                Rhino.Geometry.Brep bb = mObjs[i];
                Rhino.Geometry.Curve[] cvs = new Curve[0];
                Rhino.Geometry.Point3d[] pts = new Point3d[0];
                // Success of BrepBrep alone does not mean contact, so the arrays are also checked
                // for at least one curve or point.
                if (Rhino.Geometry.Intersect.Intersection.BrepBrep(bb, clipBrep, mTol, out cvs, out pts))
                    if (cvs.GetUpperBound(0) >= 0 || pts.GetUpperBound(0) >= 0)
                    {
                        mAddPoly(mT1, xform, mCol, intersectPos);
                        mAddPoly(mT2, xform, mCol2, intersectPos);
                        mAddPoly(mT3, xform, mCol3, intersectPos);
                        mAddPoly(mT4, xform, mCol4, intersectPos);
                        return mAddPoly(mT5, xform, mCol5, intersectPos);
                    }
            }
            // Reached when no stored brep meets the moved box; nothing is added.
            return false;
        }
        protected override bool unitPackEnclose(Transform xform, Transform intersectPos)
        {
            // p is a copy of mOrig, and it is moved by xform, not by intersectPos.
            Point3d p = mT1.mOrig;
            p.Transform(xform);
            if (checkPointEnclosed(p))
                mAddPoly(mT1, xform, mCol, intersectPos);
            p = mT2.mOrig;
            p.Transform(xform);
            if (checkPointEnclosed(p))
                mAddPoly(mT2, xform, mCol2, intersectPos);
            p = mT3.mOrig;
            p.Transform(xform);
            if (checkPointEnclosed(p))
                mAddPoly(mT3, xform, mCol3, intersectPos);
            p = mT4.mOrig;
            p.Transform(xform);
            if (checkPointEnclosed(p))
                mAddPoly(mT4, xform, mCol4, intersectPos);
            p = mT5.mOrig;
            p.Transform(xform);
            if (checkPointEnclosed(p))
                mAddPoly(mT5, xform, mCol5, intersectPos);
            // The result is true even if no copy was added.
            return true;
        }
    }
}
