/*
 * Builds a packing unit from six RhombicDodecahemioctahedron copies and records the union of their
 * bounding boxes as a brep in mUnitBoundingBox. Each copy is made at half the requested size and
 * placed by quarter-turn rotations and halfSize translations. The three overrides pass copies to
 * mAddPoly with the caller's xform and intersectPos, each copy paired with its own colour.
 * unitPack adds all six; unitPackIntersect adds all six only if the moved unit box meets an entry
 * of mObjs; unitPackEnclose adds each copy whose mOrig, moved by xform, passes checkPointEnclosed.
 * The constructor fills the copies and the box these methods read.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Linq;

namespace ZenviNia.Tools.PolyHedron.PolyPacking
{
    class RhombicDodecahemioctahedronPackA : PolyPack
    {
        /// <summary>
        /// The six copies stay in their unit positions; later placement comes only from the
        /// transforms passed to mAddPoly.
        /// </summary>
        RhombicDodecahemioctahedron mT1 = null, mT2 = null, mT3 = null, mT4 = null, mT5 = null, mT6 = null;
        /// <summary>
        /// Colours come from contourColour at the fractions 0, 1/5, 2/5, 3/5, 4/5 and 1, so copy k
        /// gets (k-1)/5.
        /// </summary>
        System.Drawing.Color mCol = valleBex.contourColour(0), mCol2 = valleBex.contourColour(1.0 / 5.0), mCol3 = valleBex.contourColour(2.0 / 5.0), mCol4 = valleBex.contourColour(3.0 / 5.0), mCol5 = valleBex.contourColour(4.0 / 5.0), mCol6 = valleBex.contourColour(1);
        internal RhombicDodecahemioctahedronPackA(double size, double tol) : base(size, tol)
        {
            // All offsets are multiples of halfSize, so with size 10 the copy mT4 sits at (5, 5,
            // 0) and mT6 at (5, 5, 5).
            double halfSize = size / 2;
            mT1 = new RhombicDodecahemioctahedron(halfSize, tol);
            mT2 = new RhombicDodecahemioctahedron(halfSize, tol);
            // Each Transform call acts on the current geometry in turn, so mT2 turns a quarter
            // about Y, then a quarter about Z, then shifts along X; swapping the rotations gives a
            // different orientation.
            mT2.Transform(Transform.Rotation(Math.PI / 2, Vector3d.YAxis, Point3d.Origin));
            mT2.Transform(Transform.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin));
            mT2.Transform(Transform.Translation(new Vector3d(halfSize, 0, 0)));
            mT3 = new RhombicDodecahemioctahedron(halfSize, tol);
            mT3.Transform(Transform.Rotation(Math.PI / 2, Vector3d.XAxis, Point3d.Origin));
            mT3.Transform(Transform.Translation(new Vector3d(0, 0, halfSize)));
            mT4 = new RhombicDodecahemioctahedron(halfSize, tol);
            mT4.Transform(Transform.Translation(new Vector3d(halfSize, halfSize, 0)));
            mT5 = new RhombicDodecahemioctahedron(halfSize, tol);
            mT5.Transform(Transform.Rotation(Math.PI / 2, Vector3d.YAxis, Point3d.Origin));
            mT5.Transform(Transform.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin));
            mT5.Transform(Transform.Translation(new Vector3d(0, halfSize, 0)));
            mT6 = new RhombicDodecahemioctahedron(halfSize, tol);
            mT6.Transform(Transform.Rotation(Math.PI / 2, Vector3d.XAxis, Point3d.Origin));
            mT6.Transform(Transform.Translation(new Vector3d(halfSize, halfSize, halfSize)));
            // GetBoundingBox(true) asks for a tight box, and each Union widens it until it holds
            // all six copies.
            BoundingBox b = mT1.mPoly.GetBoundingBox(true);
            b.Union(mT2.mPoly.GetBoundingBox(true));
            b.Union(mT3.mPoly.GetBoundingBox(true));
            b.Union(mT4.mPoly.GetBoundingBox(true));
            b.Union(mT5.mPoly.GetBoundingBox(true));
            b.Union(mT6.mPoly.GetBoundingBox(true));
            mUnitBoundingBox = b.ToBrep();
        }
        protected override bool unitPack(Transform xform, Transform intersectPos)
        {
            if (mT1 == null)
                return false;
            // Only the result of the last mAddPoly is returned; the results of the first five
            // calls are dropped.
            mAddPoly(mT1, xform, mCol, intersectPos);
            mAddPoly(mT2, xform, mCol2, intersectPos);
            mAddPoly(mT3, xform, mCol3, intersectPos);
            mAddPoly(mT4, xform, mCol4, intersectPos);
            mAddPoly(mT5, xform, mCol5, intersectPos);
            return mAddPoly(mT6, xform, mCol6, intersectPos);
        }
        protected override bool unitPackIntersect(Transform xform, Transform intersectPos)
        {
            if (mT1 == null)
                return false;
            // Transform changes a brep in place, so the stored box is duplicated first and keeps
            // its unit position for the next call.
            Brep clipBrep = mUnitBoundingBox.DuplicateBrep();
            clipBrep.Transform(intersectPos);
            // The first entry of mObjs that touches the box adds all six copies and returns, so
            // one call adds the unit at most once; with mLastObj at 0 nothing is tested.
            for (int i = 0; i < mLastObj; i++)
            {
                Rhino.Geometry.Brep bb = mObjs[i];
                Rhino.Geometry.Curve[] cvs = new Curve[0];
                Rhino.Geometry.Point3d[] pts = new Point3d[0];
                // BrepBrep can succeed and still find nothing, so the code also needs a curve or a
                // point; GetUpperBound(0) is -1 for an empty array.
                if (Rhino.Geometry.Intersect.Intersection.BrepBrep(bb, clipBrep, mTol, out cvs, out pts))
                    if (cvs.GetUpperBound(0) >= 0 || pts.GetUpperBound(0) >= 0)
                    {
                        mAddPoly(mT1, xform, mCol, intersectPos);
                        mAddPoly(mT2, xform, mCol2, intersectPos);
                        mAddPoly(mT3, xform, mCol3, intersectPos);
                        mAddPoly(mT4, xform, mCol4, intersectPos);
                        mAddPoly(mT5, xform, mCol5, intersectPos);
                        return mAddPoly(mT6, xform, mCol6, intersectPos);
                    }
            }
            return false;
        }
        protected override bool unitPackEnclose(Transform xform, Transform intersectPos)
        {
            // Point3d is a struct, so p is a copy and transforming it leaves mOrig unchanged.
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
            p = mT6.mOrig;
            p.Transform(xform);
            if (checkPointEnclosed(p))
                mAddPoly(mT6, xform, mCol6, intersectPos);
            // Returns true whether or not any copy passed the enclosure test.
            return true;
        }
    }
}
