/*
 * Builds an eleven-vertex solid scaled by size that is mirror-symmetric across the x = 0 and z = 0
 * planes. The constructor fills mArrPts before any createPlanarFace call, because faces and
 * wireframe edges read points only by index, and it calls generate(size, tol) last.
 */
using Rhino.Geometry;
using System.Collections.Generic;

namespace ZenviNia.Tools.PolyHedron
{
    internal class BiSymmetricHendecahedron : Polyhedra
    {
        /// <summary>
        /// The two coordinate magnitudes, size and twice size; with size = 1, vertex 0 sits at (0,
        /// 0, 2) and vertex 10 at (0, 0, -2).
        /// </summary>
        internal double x1, x2;
        internal BiSymmetricHendecahedron(double size, double tol) : this(size, 0, tol) { }
        internal BiSymmetricHendecahedron(double size, int perm, double tol) : base(size)
        {
            x1 = size; x2 = 2 * size;
            // Points 7 to 10 mirror 1, 2, 3 and 0 through z = 0, and points 4 to 6 lie on that
            // plane; every index list below depends on this order.
            mArrPts.Add(new Point3d(0, 0, x2));
            mArrPts.Add(new Point3d(x2, x1, x1));
            mArrPts.Add(new Point3d(0, -x1, x1));
            mArrPts.Add(new Point3d(-x2, x1, x1));
            mArrPts.Add(new Point3d(0, x2, 0));
            mArrPts.Add(new Point3d(x1, -x1, 0));
            mArrPts.Add(new Point3d(-x1, -x1, 0));
            mArrPts.Add(new Point3d(x2, x1, -x1));
            mArrPts.Add(new Point3d(0, -x1, -x1));
            mArrPts.Add(new Point3d(-x2, x1, -x1));
            mArrPts.Add(new Point3d(0, 0, -x2));

            mArrFaces = new List<Brep>(10);
            // If this first face comes back null, no face is added and mArrFaces stays empty, yet
            // generate still runs.
            Brep bp = createPlanarFace(0, 1, 5, 2);
            if (bp != null)
            {
                mArrFaces.Add(bp);
                mArrFaces.Add(createPlanarFace(0, 1, 4, 3));
                mArrFaces.Add(createPlanarFace(0, 2, 6, 3));
                // The four triangles each join a vertex pair at x = ±2 size (1 and 7, or 3 and 9)
                // to one point of the z = 0 ring; the other seven faces are quadrilaterals.
                mArrFaces.Add(createPlanarFace(1, 4, 7));
                mArrFaces.Add(createPlanarFace(1, 5, 7));
                mArrFaces.Add(createPlanarFace(2, 5, 8, 6));
                mArrFaces.Add(createPlanarFace(3, 4, 9));
                mArrFaces.Add(createPlanarFace(3, 6, 9));

                mArrFaces.Add(createPlanarFace(4, 7, 10, 9));
                mArrFaces.Add(createPlanarFace(5, 7, 10, 8));
                mArrFaces.Add(createPlanarFace(6, 8, 10, 9));
            }
            generate(size, tol);
        }
        internal override bool generateWireFrame()
        {
            // Adds each of the 20 edges once; with 11 vertices and 11 faces this satisfies V − E +
            // F = 11 − 20 + 11 = 2.
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[1]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[0]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[0]));

            mPerimLines.Add(new Line(mArrPts[4], mArrPts[1]));
            mPerimLines.Add(new Line(mArrPts[5], mArrPts[1]));
            mPerimLines.Add(new Line(mArrPts[7], mArrPts[1]));

            mPerimLines.Add(new Line(mArrPts[2], mArrPts[5]));
            mPerimLines.Add(new Line(mArrPts[6], mArrPts[2]));

            mPerimLines.Add(new Line(mArrPts[3], mArrPts[4]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[6]));
            mPerimLines.Add(new Line(mArrPts[9], mArrPts[3]));

            mPerimLines.Add(new Line(mArrPts[4], mArrPts[7]));
            mPerimLines.Add(new Line(mArrPts[9], mArrPts[4]));

            mPerimLines.Add(new Line(mArrPts[5], mArrPts[7]));
            mPerimLines.Add(new Line(mArrPts[8], mArrPts[5]));
            mPerimLines.Add(new Line(mArrPts[6], mArrPts[8]));
            mPerimLines.Add(new Line(mArrPts[9], mArrPts[6]));

            mPerimLines.Add(new Line(mArrPts[7], mArrPts[10]));
            mPerimLines.Add(new Line(mArrPts[8], mArrPts[10]));
            mPerimLines.Add(new Line(mArrPts[9], mArrPts[10]));
            return base.generateWireFrame();
        }
    }
}
