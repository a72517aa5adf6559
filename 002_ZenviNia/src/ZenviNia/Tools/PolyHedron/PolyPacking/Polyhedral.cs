/*
 * Builds repeating unit cells of polyhedra for packings and places copies of them. Each PolyPack
 * subclass creates its polyhedra in the constructor, moves them into fixed relative positions with
 * RhinoCommon transforms, and stores the union of their bounding boxes as a Brep in
 * mUnitBoundingBox. The three overrides then share one pattern. unitPack adds every member of the
 * cell through mAddPoly with its own colour. unitPackIntersect adds the whole cell only when the
 * cell box, moved by intersectPos, touches one of the first mLastObj Breps in mObjs, and
 * unitPackEnclose adds each member on its own when its transformed mOrig passes
 * checkPointEnclosed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;
using Rhino.Geometry.Intersect;
using System.Drawing;
using Grasshopper.Kernel.Types;

namespace ZenviNia.Tools.PolyHedron.PolyPacking
{
    /// <summary>
    /// Packs a cell of two Dodecahedron objects and six Tetrakaidecahedron objects. In
    /// Nature.SingleFaces mode the two dodecahedra are left out of unitPack, unitPackIntersect and
    /// unitPackEnclose, so only the six tetrakaidecahedra are added.
    /// </summary>
    internal class WeairePhelan : PolyPack
    {
        /// <summary>
        /// Dimensions copied from the first tetrakaidecahedron in the constructor. The placements
        /// below use x3, x4 and x5.
        /// </summary>
        private double x1, x2, x3, x4, x5, x6, x7, x8, x9, x10;
        /// <summary>
        /// mDodecahedron keeps the position its constructor gives it, while mD1 is the same solid
        /// moved by 2*x5 on each axis.
        /// </summary>
        private Dodecahedron mDodecahedron = null;
        private Dodecahedron mD1 = null;
        private Tetrakaidecahedron mTetrakaidecahedron = null;

        /// <summary>
        /// Five more tetrakaidecahedra. Each one is turned and shifted differently from the first
        /// in the constructor.
        /// </summary>
        private Tetrakaidecahedron mTetrakaidecahedron2 = null;
        private Tetrakaidecahedron mTetrakaidecahedron3 = null;
        private Tetrakaidecahedron mTetrakaidecahedron4 = null;
        private Tetrakaidecahedron mTetrakaidecahedron5 = null;
        private Tetrakaidecahedron mTetrakaidecahedron6 = null;
        /// <summary>
        /// One colour per cell member, taken through valleBex.contourColour at eight even steps
        /// from 0 to 1 (k/7 for k = 0..7). mCol and mCol8 go to the two dodecahedra.
        /// </summary>
        private Color mCol = valleBex.contourColour(0);
        private Color mCol2 = valleBex.contourColour(1d / 7);
        private Color mCol3 = valleBex.contourColour(2d / 7);
        private Color mCol4 = valleBex.contourColour(3d / 7);
        private Color mCol5 = valleBex.contourColour(4d / 7);
        private Color mCol6 = valleBex.contourColour(5d / 7);
        private Color mCol7 = valleBex.contourColour(6d / 7);
        private Color mCol8 = valleBex.contourColour(1);
        /// <summary>
        /// Builds and places every member once. The packing overrides reuse these placed copies and
        /// only apply a further xform.
        /// </summary>
        internal WeairePhelan(double size, double tol, Nature nature) : base(size, tol)
        {
            mNature = nature;
            // Built with the extra argument 0 in both modes. Its x1..x10 values set the offsets of
            // all the other members, so it must exist before they are placed.
            mTetrakaidecahedron = new Tetrakaidecahedron(mSize, 0, tol);
            x1 = mTetrakaidecahedron.x1; x2 = mTetrakaidecahedron.x2; x3 = mTetrakaidecahedron.x3; x4 = mTetrakaidecahedron.x4; x5 = mTetrakaidecahedron.x5;
            x6 = mTetrakaidecahedron.x6; x7 = mTetrakaidecahedron.x7; x8 = mTetrakaidecahedron.x8; x9 = mTetrakaidecahedron.x9; x10 = mTetrakaidecahedron.x10;
            mDodecahedron = new Dodecahedron(mSize, tol);
            mD1 = new Dodecahedron(mSize, tol);

            // In SingleFaces mode each remaining tetrakaidecahedron gets its own index from 1 to
            // 5, after the first one's 0. Otherwise they use the constructor without an index.
            if (mNature == Nature.SingleFaces)
            {
                mTetrakaidecahedron2 = new Tetrakaidecahedron(mSize, 1, tol);
                mTetrakaidecahedron3 = new Tetrakaidecahedron(mSize, 2, tol);
                mTetrakaidecahedron4 = new Tetrakaidecahedron(mSize, 3, tol);
                mTetrakaidecahedron5 = new Tetrakaidecahedron(mSize, 4, tol);
                mTetrakaidecahedron6 = new Tetrakaidecahedron(mSize, 5, tol);
            }
            else
            {
                mTetrakaidecahedron2 = new Tetrakaidecahedron(mSize, tol);
                mTetrakaidecahedron3 = new Tetrakaidecahedron(mSize, tol);
                mTetrakaidecahedron4 = new Tetrakaidecahedron(mSize, tol);
                mTetrakaidecahedron5 = new Tetrakaidecahedron(mSize, tol);
                mTetrakaidecahedron6 = new Tetrakaidecahedron(mSize, tol);
            }
            // Transform products apply right to left. temp * xformRot first rotates about the
            // world origin and then translates, so the rotation does not carry the translated
            // position around the origin.
            Transform temp = new Transform(), xform = new Transform(), xformRot = new Transform();
            // First member: half-turn about Z, then shift to (x4+x3, 0, x5). The second sits at
            // the mirrored height -x5 and gets a quarter-turn instead.
            temp = Transform.Translation(x4 + x3, 0, x5);
            xformRot = Transform.Rotation(Math.PI, Vector3d.ZAxis, Point3d.Origin);
            mTetrakaidecahedron.Transform(temp * xformRot);
            xformRot = Transform.Rotation(-Math.PI / 2, Vector3d.ZAxis, Point3d.Origin);
            temp = Transform.Translation(x4 + x3, 0, -x5);
            mTetrakaidecahedron2.Transform(temp * xformRot);
            // The third and fourth pair up at y = ±x5 with offset x4+x3 on z. Each is turned about
            // Z first, then -90° about X, then translated.
            temp = Transform.Translation(0, x5, x4 + x3);
            xform = Transform.Rotation(-Math.PI / 2, Vector3d.XAxis, Point3d.Origin);
            xformRot = Transform.Rotation(-Math.PI / 2, Vector3d.ZAxis, Point3d.Origin);
            mTetrakaidecahedron3.Transform(temp * xform * xformRot);
            temp = Transform.Translation(0, -x5, x4 + x3);
            xformRot = Transform.Rotation(Math.PI, Vector3d.ZAxis, Point3d.Origin);
            xform = Transform.Rotation(-Math.PI / 2, Vector3d.XAxis, Point3d.Origin);
            mTetrakaidecahedron4.Transform(temp * xform * xformRot);
            // The fifth and sixth pair up at x = ±x5 with offset x4+x3 on y. Each is turned about
            // Z first, then +90° about Y.
            temp = Transform.Translation(x5, x4 + x3, 0);
            xform = Transform.Rotation(Math.PI / 2, Vector3d.YAxis, Point3d.Origin);
            xformRot = Transform.Rotation(-Math.PI / 2, Vector3d.ZAxis, Point3d.Origin);
            mTetrakaidecahedron5.Transform(temp * xform * xformRot);
            temp = Transform.Translation(-x5, x4 + x3, 0);
            xform = Transform.Rotation(Math.PI / 2, Vector3d.YAxis, Point3d.Origin);
            xformRot = Transform.Rotation(-Math.PI, Vector3d.ZAxis, Point3d.Origin);
            mTetrakaidecahedron6.Transform(temp * xform * xformRot);
            // mD1 gets a quarter-turn about Z and then moves to (2*x5, 2*x5, 2*x5); for x5 = 1
            // that is (2, 2, 2).
            temp = Transform.Translation(2 * x5, 2 * x5, 2 * x5);
            xformRot = Transform.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin);
            mD1.Transform(temp * xformRot);
            // The cell box unites all eight members, including both dodecahedra even in
            // SingleFaces mode. unitPackIntersect therefore tests the same extent in both modes.
            BoundingBox bbox = mDodecahedron.mPoly.GetBoundingBox(true);
            bbox.Union(mD1.mPoly.GetBoundingBox(true));
            bbox.Union(mTetrakaidecahedron.mPoly.GetBoundingBox(true));
            bbox.Union(mTetrakaidecahedron2.mPoly.GetBoundingBox(true));
            bbox.Union(mTetrakaidecahedron3.mPoly.GetBoundingBox(true));
            bbox.Union(mTetrakaidecahedron4.mPoly.GetBoundingBox(true));
            bbox.Union(mTetrakaidecahedron5.mPoly.GetBoundingBox(true));
            bbox.Union(mTetrakaidecahedron6.mPoly.GetBoundingBox(true));
            mUnitBoundingBox = bbox.ToBrep();
        }
        /// <summary>
        /// Adds every member of the cell at xform. The null check returns false before anything is
        /// added; otherwise the result is true whatever mAddPoly returns.
        /// </summary>
        protected override bool unitPack(Transform xform, Transform intersectPos)
        {
            if (mDodecahedron == null || mTetrakaidecahedron == null)
                return false;
            bool ret = true;

            // The dodecahedra open and close the sequence, and the colour order matches
            // unitPackIntersect.
            if (mNature != Nature.SingleFaces)
                mAddPoly(mDodecahedron, xform, mCol, intersectPos);
            mAddPoly(mTetrakaidecahedron, xform, mCol2, intersectPos);
            mAddPoly(mTetrakaidecahedron2, xform, mCol3, intersectPos);
            mAddPoly(mTetrakaidecahedron3, xform, mCol4, intersectPos);
            mAddPoly(mTetrakaidecahedron4, xform, mCol5, intersectPos);
            mAddPoly(mTetrakaidecahedron5, xform, mCol6, intersectPos);
            mAddPoly(mTetrakaidecahedron6, xform, mCol7, intersectPos);
            if (mNature != Nature.SingleFaces)
                mAddPoly(mD1, xform, mCol8, intersectPos);
            return ret;
        }
        /// <summary>
        /// Adds the whole cell only if the cell box touches existing geometry. The box is copied
        /// before it is moved by intersectPos, so mUnitBoundingBox keeps its unit placement for
        /// later calls.
        /// </summary>
        protected override bool unitPackIntersect(Transform xform, Transform intersectPos)
        {
            if (mDodecahedron == null || mTetrakaidecahedron == null)
                return false;
            Brep unitBox = mUnitBoundingBox.DuplicateBrep();
            unitBox.Transform(intersectPos);
            // Only the first mLastObj entries of mObjs are tested. With mLastObj at 0 the loop is
            // skipped and false is returned.
            for (int i = 0; i < mLastObj; i++)
            {
                Brep poly = mObjs[i];
                Curve[] ci;
                Point3d[] pi;
                // The Boolean result only reports whether the intersection could be computed, so
                // the output arrays are checked next for actual contact.
                if (Rhino.Geometry.Intersect.Intersection.BrepBrep(poly, unitBox, mTol, out ci, out pi))
                {
                    // GetUpperBound(0) is -1 for an empty array. This test passes when at least
                    // one curve or one point is found, so contact at a single point is enough.
                    if (ci.GetUpperBound(0) >= 0 || pi.GetUpperBound(0) >= 0)
                    {
                        if (mNature != Nature.SingleFaces)
                            mAddPoly(mDodecahedron, xform, mCol, intersectPos);
                        mAddPoly(mTetrakaidecahedron, xform, mCol2, intersectPos);
                        mAddPoly(mTetrakaidecahedron2, xform, mCol3, intersectPos);
                        mAddPoly(mTetrakaidecahedron3, xform, mCol4, intersectPos);
                        mAddPoly(mTetrakaidecahedron4, xform, mCol5, intersectPos);
                        mAddPoly(mTetrakaidecahedron5, xform, mCol6, intersectPos);
                        mAddPoly(mTetrakaidecahedron6, xform, mCol7, intersectPos);
                        if (mNature != Nature.SingleFaces)
                            mAddPoly(mD1, xform, mCol8, intersectPos);
                        // Returns after the first hit, so the cell is added at most once however
                        // many Breps it touches.
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Unlike the other two overrides, this one judges members one by one. Each is added when
        /// its mOrig, moved by xform, passes checkPointEnclosed, so a cell can be added in part.
        /// Returns true whenever the null check passes.
        /// </summary>
        protected override bool unitPackEnclose(Transform xform, Transform intersectPos)
        {
            if (mDodecahedron == null || mTetrakaidecahedron == null)
                return false;

            // topPoint is a Point3d copy, so transforming it leaves each member's mOrig unchanged
            // for the next call.
            Point3d topPoint;
            // Dodecahedra are skipped in SingleFaces mode, as in unitPack.
            if (mNature != Nature.SingleFaces)
            {
                topPoint = mDodecahedron.mOrig;
                topPoint.Transform(xform);
                if (checkPointEnclosed(topPoint))
                    mAddPoly(mDodecahedron, xform, mCol, intersectPos);
            }
            topPoint = mTetrakaidecahedron.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTetrakaidecahedron, xform, mCol2, intersectPos);
            topPoint = mTetrakaidecahedron2.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTetrakaidecahedron2, xform, mCol3, intersectPos);
            topPoint = mTetrakaidecahedron3.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTetrakaidecahedron3, xform, mCol4, intersectPos);
            topPoint = mTetrakaidecahedron4.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTetrakaidecahedron4, xform, mCol5, intersectPos);
            topPoint = mTetrakaidecahedron5.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTetrakaidecahedron5, xform, mCol6, intersectPos);
            topPoint = mTetrakaidecahedron6.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTetrakaidecahedron6, xform, mCol7, intersectPos);
            if (mNature != Nature.SingleFaces)
            {
                topPoint = mD1.mOrig;
                topPoint.Transform(xform);
                if (checkPointEnclosed(topPoint))
                    mAddPoly(mD1, xform, mCol8, intersectPos);
            }
            return true;
        }
    }
    /// <summary>
    /// Packs one truncated cube per cell. It overrides none of the packing methods and only sets
    /// mPoly and mUnitBoundingBox, so the per-cell work runs in PolyPack's own versions.
    /// </summary>
    internal class TruncatedCube : PolyPack
    {
        internal TruncatedCube(double size, double tol) : base(size, tol)
        {
            // Fully qualified because this packing class has the same name as the polyhedron it
            // wraps.
            mPoly = new ZenviNia.Tools.PolyHedron.TruncatedCube(mSize, tol);
            BoundingBox bbox = mPoly.mPoly.GetBoundingBox(true);
            mUnitBoundingBox = bbox.ToBrep();
        }
    }
    /// <summary>
    /// Cell of one truncated cuboctahedron, three cubes and one truncated octahedron.
    /// </summary>
    internal class CantitruncatedCubic : PolyPack
    {
        private Cube mCube;
        private Cube mCube2;
        private Cube mCube3;
        private TruncatedCuboctahedron mTruncCube;
        private TruncatedOctahedron mTruncOct; 
        /// <summary>
        /// Colours at 0, 0.5 and 1. All three cubes share mCol2.
        /// </summary>
        private Color mCol = valleBex.contourColour(0);
        private Color mCol2 = valleBex.contourColour(0.5);
        private Color mCol3 = valleBex.contourColour(1);
        internal CantitruncatedCubic(double size, double tol) : base(size, tol)
        {
            mTruncCube = new TruncatedCuboctahedron(mSize, tol);
            // Cube size is mSize divided by TruncatedCuboctahedron.ξ, the same ratio for all three
            // cubes.
            mCube = new Cube(mSize / TruncatedCuboctahedron.ξ, tol);
            Transform temp = new Transform();
            // Each cube is turned 45° about one world axis and then moved to mSize/2 on the other
            // two axes. For mSize = 2 the cubes go to (0, 1, 1), (1, 0, 1) and (1, 1, 0). Rotating
            // after the shift would instead swing the cube around the world origin.
            Transform xform = Transform.Rotation(Math.PI / 4, Vector3d.XAxis, Point3d.Origin);
            temp = Transform.Translation(0, mSize / 2, mSize / 2);
            mCube.Transform(xform);
            mCube.Transform(temp);
            mCube2 = new Cube(mSize / TruncatedCuboctahedron.ξ, tol);
            xform = Transform.Rotation(Math.PI / 4, Vector3d.YAxis, Point3d.Origin);
            mCube2.Transform(xform);
            temp = Transform.Translation(mSize / 2, 0, mSize / 2);
            mCube2.Transform(temp);
            mCube3 = new Cube(mSize / TruncatedCuboctahedron.ξ, tol);
            xform = Transform.Rotation(Math.PI / 4, Vector3d.ZAxis, Point3d.Origin);
            mCube3.Transform(xform);
            temp = Transform.Translation(mSize / 2, mSize / 2, 0);
            mCube3.Transform(temp);
            // The truncated octahedron size is mSize/ξ·2√2, which is 2√2 times the cube size. It
            // is then moved by (mSize/2, mSize/2, mSize/2); for mSize = 2 that is (1, 1, 1).
            mTruncOct = new TruncatedOctahedron(mSize / TruncatedCuboctahedron.ξ * 2 * Math.Sqrt(2), tol);
            temp = Transform.Translation(mSize / 2, mSize / 2, mSize / 2);
            mTruncOct.Transform(temp);
            // The cell box is the union of all five members' boxes.
            BoundingBox bbox = mCube.mPoly.GetBoundingBox(true);
            bbox.Union(mCube2.mPoly.GetBoundingBox(true));
            bbox.Union(mCube3.mPoly.GetBoundingBox(true));
            bbox.Union(mTruncCube.mPoly.GetBoundingBox(true));
            bbox.Union(mTruncOct.mPoly.GetBoundingBox(true));
            mUnitBoundingBox = bbox.ToBrep();
        }
        /// <summary>
        /// Adds all five members. Only the last mAddPoly result, for the truncated octahedron, is
        /// returned.
        /// </summary>
        protected override bool unitPack(Transform xform, Transform intersectPos)
        {
            mAddPoly(mTruncCube, xform, mCol, intersectPos);
            mAddPoly(mCube, xform, mCol2, intersectPos);
            mAddPoly(mCube2, xform, mCol2, intersectPos);
            mAddPoly(mCube3, xform, mCol2, intersectPos);
            return mAddPoly(mTruncOct, xform, mCol3, intersectPos);
        }
        /// <summary>
        /// Same contact test as WeairePhelan.unitPackIntersect. On the first touching Breps in
        /// mObjs the whole cell is added and the octahedron's mAddPoly result is returned.
        /// </summary>
        protected override bool unitPackIntersect(Transform xform, Transform intersectPos)
        {
            Brep unitBox = mUnitBoundingBox.DuplicateBrep();
            unitBox.Transform(intersectPos);
            for (int i = 0; i < mLastObj; i++)
            {
                Brep poly = mObjs[i];
                Curve[] ci;
                Point3d[] pi;
                if (Rhino.Geometry.Intersect.Intersection.BrepBrep(poly, unitBox, mTol, out ci, out pi))
                {
                    if (ci.GetUpperBound(0) >= 0 || pi.GetUpperBound(0) >= 0)
                    {
                        mAddPoly(mTruncCube, xform, mCol, intersectPos);
                        mAddPoly(mCube, xform, mCol2, intersectPos);
                        mAddPoly(mCube2, xform, mCol2, intersectPos);
                        mAddPoly(mCube3, xform, mCol2, intersectPos);
                        return mAddPoly(mTruncOct, xform, mCol3, intersectPos);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Each member is added on its own when its transformed mOrig passes checkPointEnclosed.
        /// Always returns true.
        /// </summary>
        protected override bool unitPackEnclose(Transform xform, Transform intersectPos)
        {
            Point3d topPoint = mTruncCube.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTruncCube, xform, mCol, intersectPos);
            topPoint = mCube.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mCube, xform, mCol2, intersectPos);
            topPoint = mCube2.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mCube2, xform, mCol2, intersectPos);
            topPoint = mCube3.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mCube3, xform, mCol2, intersectPos);
            topPoint = mTruncOct.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTruncOct, xform, mCol3, intersectPos);
            return true;
        }
    }
    /// <summary>
    /// Cell of two truncated cuboctahedra, two truncated cubes and four truncated tetrahedra. The
    /// constructor also sets the fields dX, dY and dZ.
    /// </summary>
    internal class CantitruncatedAltCubic : PolyPack
    {
        private TruncatedCuboctahedron mTruncCubo, mTruncCubo2;
        private ZenviNia.Tools.PolyHedron.TruncatedCube mTruncCube;
        private ZenviNia.Tools.PolyHedron.TruncatedCube mTruncCube2;
        private TruncatedTetrahedron mTruncTet;
        private TruncatedTetrahedron mTruncTet2;
        private TruncatedTetrahedron mTruncTet3;
        private TruncatedTetrahedron mTruncTet4;
        /// <summary>
        /// Eight colours at about sevenths of the range from 0 to 1, rounded to two decimals.
        /// </summary>
        private Color mCol = valleBex.contourColour(0);
        private Color mCol2 = valleBex.contourColour(0.14);
        private Color mCol3 = valleBex.contourColour(0.28);
        private Color mCol4 = valleBex.contourColour(0.43);
        private Color mCol5 = valleBex.contourColour(0.57);
        private Color mCol6 = valleBex.contourColour(0.71);
        private Color mCol7 = valleBex.contourColour(0.86);
        private Color mCol8 = valleBex.contourColour(1);
        internal CantitruncatedAltCubic(double size, double tol) : base(size, tol)
        {
            Transform xform = Transform.Scale(Plane.WorldXY, 1, 1, 1);
            // u scales the truncated cubes (mSize / u) and uP scales the tetrahedra (mSize / uP).
            // Both come from the ξ constants of the polyhedron classes.
            double u = TruncatedCuboctahedron.ξ * ZenviNia.Tools.PolyHedron.TruncatedCube.ξ;
            double uP = TruncatedCuboctahedron.ξ / 3 * Math.Sqrt(2);
            mTruncCubo = new TruncatedCuboctahedron(mSize, tol);
            mTruncTet = new TruncatedTetrahedron(mSize / uP, tol);
            mTruncTet2 = new TruncatedTetrahedron(mSize / uP, tol);
            mTruncCube = new ZenviNia.Tools.PolyHedron.TruncatedCube(mSize / u, tol);
            mTruncCubo2 = new TruncatedCuboctahedron(mSize, tol);
            mTruncTet3 = new TruncatedTetrahedron(mSize / uP, tol);
            mTruncTet4 = new TruncatedTetrahedron(mSize / uP, tol);
            mTruncCube2 = new ZenviNia.Tools.PolyHedron.TruncatedCube(mSize / u, tol);
            // The cuboctahedra and truncated cubes all get the same 45° turn about X before any of
            // them is moved.
            Transform xformC = Transform.Rotation(Math.PI / 4, Vector3d.XAxis, Point3d.Origin);
            mTruncCubo.Transform(xformC);
            mTruncCube.Transform(xformC);
            mTruncCubo2.Transform(xformC);
            mTruncCube2.Transform(xformC);
            Transform unitT = new Transform();
            // x and dX both equal mSize·(1 + 1/u), and z, dZ and dY equal that value over √2. If u
            // were 2 and mSize 1, then dX = 1.5 and dY = dZ ≈ 1.061. The chained assignment writes
            // z and dZ, a field this class does not declare, in one step.
            double x = mSize * (1 + 1 / u);
            double z = dZ = mSize * (1 + 1 / u) / Math.Sqrt(2);
            dY = dZ;
            // c is used only for the x shift of the second and fourth tetrahedra.
            double c = mSize / TruncatedCuboctahedron.ξ * (1 + 3 / Math.Sqrt(2));
            dX = mSize * (1 + 1 / u);
            // mTruncCube moves to (0, dZ/2, dZ/2) and mTruncCube2 to (dX/2, 0, 0); mTruncCubo
            // stays at its rotated start.
            unitT = Transform.Translation(0, dZ / 2, dZ / 2);
            mTruncCube.Transform(unitT);
            unitT = Transform.Translation(mSize * (1 + 1 / u) / 2, 0, 0);
            mTruncCube2.Transform(unitT);
            // Tetrahedra 1 and 3 turn +45° about Z and tetrahedra 2 and 4 turn -45°. All four then
            // turn a further 90° about Y. All rotations come before any translation, so they act
            // about the origin.
            xformC = Transform.Rotation(Math.PI / 4, Vector3d.ZAxis, Point3d.Origin);
            mTruncTet.Transform(xformC);
            mTruncTet3.Transform(xformC);
            xformC = Transform.Rotation(-Math.PI / 4, Vector3d.ZAxis, Point3d.Origin);
            mTruncTet2.Transform(xformC);
            mTruncTet4.Transform(xformC);
            xformC = Transform.Rotation(Math.PI / 2, Vector3d.YAxis, Point3d.Origin);
            mTruncTet2.Transform(xformC);
            mTruncTet4.Transform(xformC);
            mTruncTet.Transform(xformC);
            mTruncTet3.Transform(xformC);
            // Tetrahedra 2 and 4 move by (c/2, 0, dZ/2), and tetrahedra 1 and 3 by (a/2, d, 0),
            // where a = x/2 and d = z/2.
            unitT = Transform.Translation(c / 2, 0, dZ / 2);
            mTruncTet2.Transform(unitT);
            mTruncTet4.Transform(unitT);
            double a = x / 2;
            double d = z / 2;
            unitT = Transform.Translation(a / 2, d, 0);
            mTruncTet.Transform(unitT);
            mTruncTet3.Transform(unitT);
            // The shift (a, d, d) moves the second cuboctahedron and adds on top of the earlier
            // moves for tetrahedra 3 and 4. Those three end up as copies of mTruncCubo,
            // tetrahedron 1 and tetrahedron 2 offset by (a, d, d). With x = 1.5 and z ≈ 1.061,
            // that offset is about (0.75, 0.530, 0.530).
            unitT = Transform.Translation(a, d, d);
            mTruncCubo2.Transform(unitT);
            mTruncTet3.Transform(unitT);
            mTruncTet4.Transform(unitT);
            // The cell box is the union of all eight members' boxes, taken after every move.
            BoundingBox bbox = mTruncCubo.mPoly.GetBoundingBox(true);
            bbox.Union(mTruncCubo2.mPoly.GetBoundingBox(true));
            bbox.Union(mTruncCube.mPoly.GetBoundingBox(true));
            bbox.Union(mTruncCube2.mPoly.GetBoundingBox(true));
            bbox.Union(mTruncTet.mPoly.GetBoundingBox(true));
            bbox.Union(mTruncTet2.mPoly.GetBoundingBox(true));
            bbox.Union(mTruncTet3.mPoly.GetBoundingBox(true));
            bbox.Union(mTruncTet4.mPoly.GetBoundingBox(true));
            mUnitBoundingBox = bbox.ToBrep();
        }
        /// <summary>
        /// Adds all eight members and returns true whatever mAddPoly returns.
        /// </summary>
        protected override bool unitPack(Transform xform, Transform intersectPos)
        {
            mAddPoly(mTruncCubo, xform, mCol, intersectPos);
            mAddPoly(mTruncTet, xform, mCol2, intersectPos);
            mAddPoly(mTruncTet2, xform, mCol3, intersectPos);
            mAddPoly(mTruncCube, xform, mCol4, intersectPos);
            mAddPoly(mTruncCubo2, xform, mCol5, intersectPos);
            mAddPoly(mTruncTet3, xform, mCol6, intersectPos);
            mAddPoly(mTruncTet4, xform, mCol7, intersectPos);
            mAddPoly(mTruncCube2, xform, mCol8, intersectPos);
            return true;
        }
        /// <summary>
        /// Same contact test as the other cells. The copied unit box is moved by intersectPos, and
        /// the whole cell is added once on the first touching Brep.
        /// </summary>
        protected override bool unitPackIntersect(Transform xform, Transform intersectPos)
        {
            Brep unitBox = mUnitBoundingBox.DuplicateBrep();
            unitBox.Transform(intersectPos);
            for (int i = 0; i < mLastObj; i++)
            {
                Brep poly = mObjs[i];
                Curve[] ci;
                Point3d[] pi;
                if (Rhino.Geometry.Intersect.Intersection.BrepBrep(poly, unitBox, mTol, out ci, out pi))
                {
                    if (ci.GetUpperBound(0) >= 0 || pi.GetUpperBound(0) >= 0)
                    {
                        mAddPoly(mTruncCubo, xform, mCol, intersectPos);
                        mAddPoly(mTruncTet, xform, mCol2, intersectPos);
                        mAddPoly(mTruncTet2, xform, mCol3, intersectPos);
                        mAddPoly(mTruncCube, xform, mCol4, intersectPos);
                        mAddPoly(mTruncCubo2, xform, mCol5, intersectPos);
                        mAddPoly(mTruncTet3, xform, mCol6, intersectPos);
                        mAddPoly(mTruncTet4, xform, mCol7, intersectPos);
                        mAddPoly(mTruncCube2, xform, mCol8, intersectPos);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Members are tested one by one against checkPointEnclosed using their mOrig moved by
        /// xform. Always returns true.
        /// </summary>
        protected override bool unitPackEnclose(Transform xform, Transform intersectPos)
        {
            Point3d topPoint = mTruncCubo.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTruncCubo, xform, mCol, intersectPos);
            topPoint = mTruncTet.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTruncTet, xform, mCol2, intersectPos);
            topPoint = mTruncTet2.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTruncTet2, xform, mCol2, intersectPos);
            topPoint = mTruncCube.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTruncCube, xform, mCol3, intersectPos);
            topPoint = mTruncCubo2.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTruncCubo2, xform, mCol4, intersectPos);
            topPoint = mTruncTet3.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTruncTet3, xform, mCol5, intersectPos);
            topPoint = mTruncTet4.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTruncTet4, xform, mCol5, intersectPos);
            topPoint = mTruncCube2.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mTruncCube2, xform, mCol6, intersectPos);
            return true;
        }
    }
    /// <summary>
    /// Cell of one cuboctahedron and one regular octahedron.
    /// </summary>
    internal class CuboctahedronOctahedron : PolyPack
    {
        private Cuboctahedron mCub;
        private RegularOctahedron mOct1;
        private Color mCol = valleBex.contourColour(0);
        private Color mCol2 = valleBex.contourColour(1);
        internal CuboctahedronOctahedron(double size, double tol) : base(size, tol)
        {
            mCub = new Cuboctahedron(size, tol);
            // Octahedron size is size/√2; for size 2 that is about 1.414.
            double hyp = size / Math.Sqrt(2);
            mOct1 = new RegularOctahedron(hyp, tol);
            // atan(√2) ≈ 0.9553 rad (about 54.74°) is the angle between a cube's body diagonal and
            // a coordinate axis. The octahedron is tilted by this angle about X, then turned 45°
            // about Z, then moved to (size/2, size/2, size/2). That order must stay, because each
            // rotation acts about the world origin.
            double angle = Math.Atan(Math.Sqrt(2));
            Transform xform = Transform.Rotation(angle, Vector3d.XAxis, Point3d.Origin);
            Transform temp = new Transform();
            double dest = size / 2;
            temp = Transform.Translation(dest, dest, dest);
            mOct1.Transform(xform);
            mOct1.Transform(Transform.Rotation(Math.PI / 4, Vector3d.ZAxis, Point3d.Origin));
            mOct1.Transform(temp);
            BoundingBox bbox = mCub.mPoly.GetBoundingBox(true);
            bbox.Union(mOct1.mPoly.GetBoundingBox(true));
            mUnitBoundingBox = bbox.ToBrep();
        }
        /// <summary>
        /// Adds both members and returns only the octahedron's mAddPoly result.
        /// </summary>
        protected override bool unitPack(Transform xform, Transform intersectPos)
        {
            mAddPoly(mCub, xform, mCol, intersectPos);
            return mAddPoly(mOct1, xform, mCol2, intersectPos);
        }
        /// <summary>
        /// Same contact test as the other cells. The whole cell is added on the first Brep in mObjs
        /// that touches the moved unit box.
        /// </summary>
        protected override bool unitPackIntersect(Transform xform, Transform intersectPos)
        {
            Brep unitBox = mUnitBoundingBox.DuplicateBrep();
            unitBox.Transform(intersectPos);
            for (int i = 0; i < mLastObj; i++)
            {
                Brep poly = mObjs[i];
                Curve[] ci;
                Point3d[] pi;
                if (Rhino.Geometry.Intersect.Intersection.BrepBrep(poly, unitBox, mTol, out ci, out pi))
                {
                    if (ci.GetUpperBound(0) >= 0 || pi.GetUpperBound(0) >= 0)
                    {
                        mAddPoly(mCub, xform, mCol, intersectPos);
                        return mAddPoly(mOct1, xform, mCol2, intersectPos);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Each of the two members is added on its own when its transformed mOrig passes
        /// checkPointEnclosed. Always returns true.
        /// </summary>
        protected override bool unitPackEnclose(Transform xform, Transform intersectPos)
        {
            Point3d topPoint = mCub.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mCub, xform, mCol, intersectPos);
            topPoint = mOct1.mOrig;
            topPoint.Transform(xform);
            if (checkPointEnclosed(topPoint))
                mAddPoly(mOct1, xform, mCol2, intersectPos);
            return true;
        }
    }
}
