/*
 * Builds a packing unit of twelve SphenoidHendecahedron copies in two rings, sets the spacing
 * values dX, dY, dZ, dXy and dYx from mSize, and stores the union of the copies' bounding boxes as
 * a brep in mUnitBoundingBox. The lower ring is six copies turned about the Z axis in 60-degree
 * steps. The upper ring mirrors each copy in the world ZX plane, lifts it by mSize, and turns it
 * by the same steps plus mAngle. unitPack adds every copy through mAddPoly. unitPackIntersect adds
 * them all when the moved box touches a stored brep. unitPackEnclose adds only copies whose moved
 * mOrig passes checkPointEnclosed.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Linq;

namespace ZenviNia.Tools.PolyHedron.PolyPacking
{
    class SphenoidHendecahedronPack : PolyPack
    {
        SphenoidHendecahedron mT1 = null, mT2 = null, mT3 = null, mT4 = null, mT5 = null, mT6 = null, mT7 = null, mT8 = null, mT9 = null, mT10 = null, mT11 = null, mT12 = null;

        /// <summary>
        /// atan(3·√3/13) is about 0.38 radians, about 21.8 degrees; it is static, so every instance
        /// shares it.
        /// </summary>
        internal static double mAngle = Math.Atan(3 * Math.Sqrt(3) / 13);

        /// <summary>
        /// Colours step by 1/12 from 0 to 10/12 for the first eleven copies; the twelfth uses 1, so
        /// 11/12 is never used.
        /// </summary>
        System.Drawing.Color mCol = valleBex.contourColour(0), mCol2 = valleBex.contourColour(1.0 / 12.0), mCol3 = valleBex.contourColour(2.0 / 12.0), mCol4 = valleBex.contourColour(3.0 / 12.0), mCol5 = valleBex.contourColour(4.0 / 12.0);
        System.Drawing.Color mCol6 = valleBex.contourColour(5.0 / 12.0), mCol7 = valleBex.contourColour(6.0 / 12.0), mCol8 = valleBex.contourColour(7.0 / 12.0), mCol9 = valleBex.contourColour(8.0 / 12.0), mCol10 = valleBex.contourColour(9.0 / 12.0);
        System.Drawing.Color mCol11 = valleBex.contourColour(10.0 / 12.0), mCol12 = valleBex.contourColour(1);

        /// <summary>
        /// Half of size goes to the base constructor, and every length below is built from mSize
        /// rather than size.
        /// </summary>
        internal SphenoidHendecahedronPack(double size, double tol) : base(size / 2, tol)
        {
            // With mSize 1: dX is 4.5, dY is 4.5·cos(mAngle), about 4.18, and dZ is 2.
            this.dX = 4.5 * mSize;
            this.dY = 4.5 * Math.Cos(mAngle) * mSize;
            this.dZ = 2 * mSize;
            // dXy is 3·√3/7·mSize, about 0.742 for mSize 1, and dYx is -3 for mSize 1.
            this.dXy = 3 * Math.Sqrt(3) / 7 * mSize;
            this.dYx = -3 * mSize;
            mT1 = new SphenoidHendecahedron(this.mSize, tol); 
            mT2 = new SphenoidHendecahedron(this.mSize, tol);
            // Rotation with only an angle and a centre turns about the Z axis, so mT1 to mT6 sit
            // at 0, 60, 120, 180, -120 and -60 degrees.
            mT2.Transform(Transform.Rotation(Math.PI * 2 / 6, Point3d.Origin));
            mT3 = new SphenoidHendecahedron(this.mSize, tol);
            mT3.Transform(Transform.Rotation(Math.PI * 2 / 3, Point3d.Origin));
            mT4 = new SphenoidHendecahedron(this.mSize, tol);
            mT4.Transform(Transform.Rotation(Math.PI, Point3d.Origin));
            mT5 = new SphenoidHendecahedron(this.mSize, tol);
            mT5.Transform(Transform.Rotation(-Math.PI * 2 / 3, Point3d.Origin));
            mT6 = new SphenoidHendecahedron(this.mSize, tol);
            mT6.Transform(Transform.Rotation(-Math.PI * 2 / 6, Point3d.Origin));

            mT7 = new SphenoidHendecahedron(this.mSize, tol);
            // In a product of transforms the rightmost acts first: the copy is mirrored in the ZX
            // plane (y becomes -y), raised by mSize, then turned by mAngle about Z.
            mT7.Transform(Transform.Rotation(mAngle, Point3d.Origin) * Transform.Translation(new Vector3d(0, 0, mSize)) * Transform.Mirror(Plane.WorldZX));
            mT8 = new SphenoidHendecahedron(this.mSize, tol);
            mT8.Transform(Transform.Rotation(Math.PI * 2 / 6 + mAngle, Point3d.Origin) * Transform.Translation(new Vector3d(0, 0, mSize)) * Transform.Mirror(Plane.WorldZX));
            mT9 = new SphenoidHendecahedron(this.mSize, tol);
            // The later copies add 60-degree steps to mAngle: mT9 is at 120 degrees plus mAngle,
            // mT10 at 180, mT11 at 240 and mT12 at 300.
            mT9.Transform(Transform.Rotation(Math.PI * 2 / 3 + mAngle, Point3d.Origin) * Transform.Translation(new Vector3d(0, 0, mSize)) * Transform.Mirror(Plane.WorldZX));
            mT10 = new SphenoidHendecahedron(this.mSize, tol);
            mT10.Transform(Transform.Rotation(Math.PI + mAngle, Point3d.Origin) * Transform.Translation(new Vector3d(0, 0, mSize)) * Transform.Mirror(Plane.WorldZX));
            mT11 = new SphenoidHendecahedron(this.mSize, tol);
            mT11.Transform(Transform.Rotation(Math.PI * 2 / 3 * 2 + mAngle, Point3d.Origin) * Transform.Translation(new Vector3d(0, 0, mSize)) * Transform.Mirror(Plane.WorldZX));
            mT12 = new SphenoidHendecahedron(this.mSize, tol);
            mT12.Transform(Transform.Rotation(Math.PI * 2 / 3 * 2 + Math.PI * 2 / 6 + mAngle, Point3d.Origin) * Transform.Translation(new Vector3d(0, 0, mSize)) * Transform.Mirror(Plane.WorldZX));

            // The union of all twelve tight boxes becomes the clipping volume that
            // unitPackIntersect clones and moves.
            BoundingBox b = mT1.mPoly.GetBoundingBox(true);
            b.Union(mT2.mPoly.GetBoundingBox(true));
            b.Union(mT3.mPoly.GetBoundingBox(true));
            b.Union(mT4.mPoly.GetBoundingBox(true));
            b.Union(mT5.mPoly.GetBoundingBox(true));
            b.Union(mT6.mPoly.GetBoundingBox(true));
            b.Union(mT7.mPoly.GetBoundingBox(true));
            b.Union(mT8.mPoly.GetBoundingBox(true));
            b.Union(mT9.mPoly.GetBoundingBox(true));
            b.Union(mT10.mPoly.GetBoundingBox(true));
            b.Union(mT11.mPoly.GetBoundingBox(true));
            b.Union(mT12.mPoly.GetBoundingBox(true));
            mUnitBoundingBox = b.ToBrep();
        }

        protected override bool unitPack(Transform xform, Transform intersectPos)
        {
            if (mT1 == null)
                return false;
            // Copies are added in order mT1 to mT12, and only the last mAddPoly result is
            // returned.
            mAddPoly(mT1, xform, mCol, intersectPos);
            mAddPoly(mT2, xform, mCol2, intersectPos);
            mAddPoly(mT3, xform, mCol3, intersectPos);
            mAddPoly(mT4, xform, mCol4, intersectPos);
            mAddPoly(mT5, xform, mCol5, intersectPos);
            mAddPoly(mT6, xform, mCol6, intersectPos);
            mAddPoly(mT7, xform, mCol7, intersectPos);
            mAddPoly(mT8, xform, mCol8, intersectPos);
            mAddPoly(mT9, xform, mCol9, intersectPos);
            mAddPoly(mT10, xform, mCol10, intersectPos);
            mAddPoly(mT11, xform, mCol11, intersectPos);
            return mAddPoly(mT12, xform, mCol12, intersectPos);
        }
        protected override bool unitPackIntersect(Transform xform, Transform intersectPos)
        {
            if (mT1 == null)
                return false;
            // Transform changes the brep in place, so it acts on a clone and mUnitBoundingBox
            // stays at the unit position.
            Brep clipBrep = mUnitBoundingBox.DuplicateBrep();
            clipBrep.Transform(intersectPos);
            // The loop stops at the first stored brep that meets the box and then adds all twelve
            // copies once; if none meets it, the method returns false.
            for (int i = 0; i < mLastObj; i++)
            {
                Rhino.Geometry.Brep bb = mObjs[i];
                Rhino.Geometry.Curve[] cvs = new Curve[0];
                Rhino.Geometry.Point3d[] pts = new Point3d[0];
                // BrepBrep returning true is not treated as contact; at least one curve or point
                // must also be found.
                if (Rhino.Geometry.Intersect.Intersection.BrepBrep(bb, clipBrep, mTol, out cvs, out pts))
                    if (cvs.GetUpperBound(0) >= 0 || pts.GetUpperBound(0) >= 0)
                    {
                        mAddPoly(mT1, xform, mCol, intersectPos);
                        mAddPoly(mT2, xform, mCol2, intersectPos);
                        mAddPoly(mT3, xform, mCol3, intersectPos);
                        mAddPoly(mT4, xform, mCol4, intersectPos);
                        mAddPoly(mT5, xform, mCol5, intersectPos);
                        mAddPoly(mT6, xform, mCol6, intersectPos);
                        mAddPoly(mT7, xform, mCol7, intersectPos);
                        mAddPoly(mT8, xform, mCol8, intersectPos);
                        mAddPoly(mT9, xform, mCol9, intersectPos);
                        mAddPoly(mT10, xform, mCol10, intersectPos);
                        mAddPoly(mT11, xform, mCol11, intersectPos);
                        return mAddPoly(mT12, xform, mCol12, intersectPos);
                    }
            }
            return false;
        }
        protected override bool unitPackEnclose(Transform xform, Transform intersectPos)
        {
            // Each copy is tested on its own, and p is a struct copy, so mOrig is never moved.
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
            p = mT7.mOrig;
            p.Transform(xform);
            if (checkPointEnclosed(p))
                mAddPoly(mT7, xform, mCol7, intersectPos);
            p = mT8.mOrig;
            p.Transform(xform);
            if (checkPointEnclosed(p))
                mAddPoly(mT8, xform, mCol8, intersectPos);
            p = mT9.mOrig;
            p.Transform(xform);
            if (checkPointEnclosed(p))
                mAddPoly(mT9, xform, mCol9, intersectPos);
            p = mT10.mOrig;
            p.Transform(xform);
            if (checkPointEnclosed(p))
                mAddPoly(mT10, xform, mCol10, intersectPos);
            p = mT11.mOrig;
            p.Transform(xform);
            if (checkPointEnclosed(p))
                mAddPoly(mT11, xform, mCol11, intersectPos);
            p = mT12.mOrig;
            p.Transform(xform);
            if (checkPointEnclosed(p))
                mAddPoly(mT12, xform, mCol12, intersectPos);
            // Returns true no matter how many copies, if any, passed checkPointEnclosed.
            return true;
        }
    }
}
