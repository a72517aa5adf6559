/*
 * Builds a repeating unit of eight BiSymmetricHendecahedron cells and adds them to the PolyPack
 * output in one of three ways. The constructor places the cells in two groups of four, each group
 * sharing one offset vector, and then wraps all eight in one bounding box Brep. unitPack adds
 * every cell, unitPackIntersect adds them only when that box, moved by intersectPos, touches a
 * stored object, and unitPackEnclose adds each cell whose moved origin passes the enclosure check.
 * The constructor must run first, since all three methods read the cells and the box it sets.
 */
using System;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using RAP = Rhino.Geometry;

namespace ZenviNia.Tools.PolyHedron.PolyPacking
{
    internal class BiSymmetricHendecahedronPack : PolyPack
    {
        private BiSymmetricHendecahedron mT1;
        private BiSymmetricHendecahedron mT2;
        private BiSymmetricHendecahedron mT3;
        private BiSymmetricHendecahedron mT4;
        private BiSymmetricHendecahedron mT5;
        private BiSymmetricHendecahedron mT6;
        private BiSymmetricHendecahedron mT7;
        private BiSymmetricHendecahedron mT8;

        /// <summary>
        /// Eight evenly spaced contour positions k/7 for k = 0..7, one per cell, so mT1 takes 0,
        /// mT8 takes 1 and mCol4 sits at 3/7 ≈ 0.4286.
        /// </summary>
        private Color mCol = ggUtility.valleBex.contourColour(0);
        private Color mCol2 = ggUtility.valleBex.contourColour(0.14285714285714285);
        private Color mCol3 = ggUtility.valleBex.contourColour(0.2857142857142857);
        private Color mCol4 = ggUtility.valleBex.contourColour(0.42857142857142855);
        private Color mCol5 = ggUtility.valleBex.contourColour(0.5714285714285714);
        private Color mCol6 = ggUtility.valleBex.contourColour(0.7142857142857143);
        private Color mCol7 = ggUtility.valleBex.contourColour(0.8571428571428571);
        private Color mCol8 = ggUtility.valleBex.contourColour(1);

        /// <summary>
        /// The base receives size / 4 while the step fields below use the full size: with size = 4
        /// the base is given 1 and the steps are dX = 8 and dY = dZ = dYx = 4.
        /// </summary>
        internal BiSymmetricHendecahedronPack(double size, double tol) : base(size / 4d, tol)
        {
            dX = 2d * size;
            dY = size;
            dZ = size;
            dYx = size;
            // First group offset. Each transform product below applies right to left, so a cell is
            // first lifted by mSize along Y, then turned about the Z axis through the origin, then
            // given its extra X step, and last shifted by this offset.
            Rhino.Geometry.Vector3d set = new Rhino.Geometry.Vector3d(x: -size * 0.5, y: 0, z: 0);

            /* Set up the Individual Cells */
            mT1 = new BiSymmetricHendecahedron(mSize, tol);
            // With no rotation, a point at the cell's origin ends at (-size/2, mSize, 0).
            mT1.Transform(RAP::Transform.Translation(set) * RAP::Transform.Translation(new RAP::Vector3d(0, mSize, 0)));

            mT2 = new BiSymmetricHendecahedron(mSize, tol);
            // The half turn sends the lifted point (0, mSize, 0) to (0, -mSize, 0), opposite mT1
            // across the origin before the group offset.
            mT2.Transform(
                RAP::Transform.Translation(set) *
                RAP::Transform.Rotation(Math.PI, new Point3d()) *
                RAP::Transform.Translation(new RAP::Vector3d(0, mSize, 0)));

            mT3 = new BiSymmetricHendecahedron(mSize, tol);
            // The quarter turn sends (0, mSize, 0) to (-mSize, 0, 0), and the 4·mSize step then
            // moves it to (3·mSize, 0, 0) before the group offset.
            mT3.Transform(
                RAP::Transform.Translation(set) *
                RAP::Transform.Translation(new RAP::Vector3d(4d * mSize, 0, 0)) *
                RAP::Transform.Rotation(Math.PI * 0.5, new Point3d()) *
                RAP::Transform.Translation(new RAP::Vector3d(0, mSize, 0)));

            mT4 = new BiSymmetricHendecahedron(mSize, tol);
            // The negative quarter turn gives (mSize, 0, 0), and the -4·mSize step takes it to
            // (-3·mSize, 0, 0), opposite mT3 across the Y axis.
            mT4.Transform(
                RAP::Transform.Translation(set) *
                RAP::Transform.Translation(new RAP::Vector3d(-4d * mSize, 0, 0)) *
                RAP::Transform.Rotation(-Math.PI * 0.5, new Point3d()) *
                RAP::Transform.Translation(new RAP::Vector3d(0, mSize, 0)));

            // Second group offset: mT5–mT8 repeat the four placements of mT1–mT4 but shifted half
            // a size in +X and +Z, so the two groups are size apart in X and size/2 apart in Z.
            set = new RAP::Vector3d(x: size * 0.5, y: 0, z: size * 0.5);

            mT5 = new BiSymmetricHendecahedron(mSize, tol);
            mT5.Transform(
                RAP::Transform.Translation(set) *
                RAP::Transform.Translation(new RAP::Vector3d(0, mSize, 0)));

            mT6 = new BiSymmetricHendecahedron(mSize, tol);
            mT6.Transform(
                RAP::Transform.Translation(set) *
                RAP::Transform.Rotation(Math.PI, new Point3d()) *
                RAP::Transform.Translation(new RAP::Vector3d(0, mSize, 0)));

            mT7 = new BiSymmetricHendecahedron(mSize, tol);
            mT7.Transform(
                RAP::Transform.Translation(set) *
                RAP::Transform.Translation(new RAP::Vector3d(4d * mSize, 0, 0)) *
                RAP::Transform.Rotation(Math.PI * 0.5, new Point3d()) *
                RAP::Transform.Translation(new RAP::Vector3d(0, mSize, 0)));

            mT8 = new BiSymmetricHendecahedron(mSize, tol);
            mT8.Transform(
                RAP::Transform.Translation(set) *
                RAP::Transform.Translation(new RAP::Vector3d(-4d * mSize, 0, 0)) *
                RAP::Transform.Rotation(-Math.PI * 0.5, new Point3d()) *
                RAP::Transform.Translation(new RAP::Vector3d(0, mSize, 0)));

            /* Rebase the pack at the bottom corner for tiling cells.*/
            RAP::BoundingBox bBox = mT1.mPoly.GetBoundingBox(accurate: true);
            // The accurate boxes of all eight placed cells are unioned into one; that box is the
            // only shape unitPackIntersect tests for contact.
            bBox.Union(mT2.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mT3.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mT4.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mT5.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mT6.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mT7.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mT8.mPoly.GetBoundingBox(accurate: true));
            mUnitBoundingBox = bBox.ToBrep();
        }
        /// <summary>
        /// Adds every cell with the same xform and intersectPos, each in its own colour. Only mT1
        /// is checked for null, and the value returned is the result of the last add (mT8) alone.
        /// </summary>
        protected override bool unitPack(RAP::Transform xform, RAP::Transform intersectPos)
        {
            if (mT1 == null) { return false; }
            mAddPoly(mT1, xform, mCol, intersectPos);
            mAddPoly(mT2, xform, mCol2, intersectPos);
            mAddPoly(mT3, xform, mCol3, intersectPos);
            mAddPoly(mT4, xform, mCol4, intersectPos);
            mAddPoly(mT5, xform, mCol5, intersectPos);
            mAddPoly(mT6, xform, mCol6, intersectPos);
            mAddPoly(mT7, xform, mCol7, intersectPos);
            return mAddPoly(mT8, xform, mCol8, intersectPos);
        }
        protected override bool unitPackIntersect(RAP::Transform xform, RAP::Transform intersectPos)
        {
            if (mT1 == null) { return false; }
            // The stored unit box is duplicated and the copy moved by intersectPos, not xform, so
            // the original keeps its unit position for later calls.
            Brep polyBrep = mUnitBoundingBox.DuplicateBrep();
            polyBrep.Transform(intersectPos);
            // Scans stored objects from index 0 to mLastObj - 1 and stops at the first contact;
            // with mLastObj at zero nothing is added and false is returned.
            for (int i = 0; i < mLastObj; ++i)
            {
                Brep tempBrep = mObjs[i];
                if (Rhino.Geometry.Intersect.Intersection.BrepBrep(tempBrep, polyBrep, mTol, out Curve[] curves, out Point3d[] pts))
                {
                    // GetUpperBound(0) is -1 for an empty array, so this passes when at least one
                    // curve or point came back; a successful call with neither moves on to the
                    // next object.
                    if ((curves.GetUpperBound(0) >= 0) || (pts.GetUpperBound(0) >= 0))
                    {
                        mAddPoly(mT1, xform, mCol, intersectPos);
                        mAddPoly(mT2, xform, mCol2, intersectPos);
                        mAddPoly(mT3, xform, mCol3, intersectPos);
                        mAddPoly(mT4, xform, mCol4, intersectPos);
                        mAddPoly(mT5, xform, mCol5, intersectPos);
                        mAddPoly(mT6, xform, mCol6, intersectPos);
                        mAddPoly(mT7, xform, mCol7, intersectPos);
                        return mAddPoly(mT8, xform, mCol8, intersectPos);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Each cell is judged alone: its origin is moved by xform and, if checkPointEnclosed
        /// accepts it, that cell is added, so a unit can be partly added. The method returns true
        /// whatever was added.
        /// </summary>
        protected override bool unitPackEnclose(RAP::Transform xform, RAP::Transform intersectPos)
        {
            Point3d ggUnitCenter = mT1.mOrig;
            // Point3d is a value type, so this transform changes only the local copy, not the
            // cell's mOrig.
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mT1, xform, mCol, intersectPos); }
            ggUnitCenter = mT2.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mT2, xform, mCol2, intersectPos); }
            ggUnitCenter = mT3.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mT3, xform, mCol3, intersectPos); }
            ggUnitCenter = mT4.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mT4, xform, mCol4, intersectPos); }
            ggUnitCenter = mT5.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mT5, xform, mCol5, intersectPos); }
            ggUnitCenter = mT6.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mT6, xform, mCol6, intersectPos); }
            ggUnitCenter = mT7.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mT7, xform, mCol7, intersectPos); }
            ggUnitCenter = mT8.mOrig;
            ggUnitCenter.Transform(xform);
            if (this.checkPointEnclosed(ggUnitCenter)) { mAddPoly(mT8, xform, mCol8, intersectPos); }
            return true;
        }
        /// <summary>
        /// Static, so it is computed once and shared by all instances: atan(3√3 / 13) ≈
        /// atan(0.3997) ≈ 0.380 rad, about 21.8°.
        /// </summary>
        internal static double mAngle = Math.Atan(3d * Math.Sqrt(3) / 13.0);
    }
}
