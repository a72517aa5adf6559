/*
 * Builds an eleven-vertex, eleven-face polyhedron scaled by size and mirror-symmetric across the z
 * = 0 plane. Vertices 0, 2, 4 and 6 pair with 10, 7, 8 and 9 by negating z, and vertices 1, 3 and
 * 5 lie on the plane. The faces go to the base generate with the full size, and generateWireFrame
 * lists the 20 edges used when the shape is drawn as a frame.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.DocObjects;
using ZenviNia.Structure;

namespace ZenviNia.Tools.PolyHedron
{
    internal class SphenoidHendecahedron : Polyhedra
    {
        /// <summary>
        /// Coordinate values, all proportional to size; for size 1, x4 = 26/14 ≈ 1.857, x5 ≈ 0.742,
        /// x6 ≈ 1.732, x9 ≈ 0.866 and x10 ≈ 0.433.
        /// </summary>
        internal double x1;
        internal double x2;
        internal double x3;
        internal double x4;
        internal double x5;
        internal double x6;
        internal double x7;
        internal double x8;
        internal double x9;
        internal double x10;
        internal SphenoidHendecahedron(double size, double tol) : this(size, 0, tol)
        { }
        internal SphenoidHendecahedron(double size, int perm, double tol) : base(size)
        {
            x1 = size;
            x2 = 2 * size;
            x3 = 1.0 / 2 * size;
            x4 = 26.0 / 14 * size;
            x5 = (3 * Math.Sqrt(3) / 7) * size;
            x6 = Math.Sqrt(3) * size;
            x7 = 2.5 * size;
            x8 = 2.25 * size;
            x9 = Math.Sqrt(3) / 2 * size;
            x10 = (Math.Sqrt(3) / 4) * size;

            // Appended to mArrPts without replacing it; the face and edge lists rely on this
            // order, so vertex 0 is (1.857, 0.742, 1) for size 1.
            mArrPts.Add(new Point3d(x4, x5, x1));
            mArrPts.Add(new Point3d(x1, x6, 0));
            mArrPts.Add(new Point3d(x2, x6, x3));
            mArrPts.Add(new Point3d(x7, x9, 0));
            mArrPts.Add(new Point3d(x8, x10, x3));
            mArrPts.Add(new Point3d(x2, 0, 0));
            mArrPts.Add(new Point3d(0, 0, x3));
            mArrPts.Add(new Point3d(x2, x6, -x3));
            mArrPts.Add(new Point3d(x8, x10, -x3));
            mArrPts.Add(new Point3d(0, 0, -x3));
            mArrPts.Add(new Point3d(x4, x5, -x1));

            // Eleven faces: seven quadrilaterals and four triangles.
            mArrFaces = new List<Brep>(11);
            Brep a = createPlanarFace(new int[] { 0, 2, 1, 6 });
            // The other ten faces are added only when the first one builds.
            if (a != null)
            {
                mArrFaces.Add(a);
                mArrFaces.Add(createPlanarFace(new int[] { 0, 2, 3, 4 }));
                mArrFaces.Add(createPlanarFace(new int[] { 0, 4, 5, 6 }));

                mArrFaces.Add(createPlanarFace(new int[] { 1, 2, 7 }));
                mArrFaces.Add(createPlanarFace(new int[] { 2, 3, 7 }));
                mArrFaces.Add(createPlanarFace(new int[] { 1, 6, 9 }));
                mArrFaces.Add(createPlanarFace(new int[] { 1, 7, 10, 9 }));

                mArrFaces.Add(createPlanarFace(new int[] { 3, 4, 5, 8 }));
                mArrFaces.Add(createPlanarFace(new int[] { 3, 7, 10, 8 }));

                mArrFaces.Add(createPlanarFace(new int[] { 5, 6, 9 }));
                mArrFaces.Add(createPlanarFace(new int[] { 5, 8, 10, 9 }));
            }
            // Passes the full size to the base, where the rhombic dodecahemioctahedron passes half
            // of it.
            base.generate(size, tol);
        }
        /// <summary>
        /// Twenty edges with eleven vertices and eleven faces give V - E + F = 2, as a closed
        /// polyhedron does; the lines are read by the wireframe packing after base generation.
        /// </summary>
        internal override bool generateWireFrame()
        {
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[2]));
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[4]));
            mPerimLines.Add(new Line(mArrPts[6], mArrPts[0]));

            mPerimLines.Add(new Line(mArrPts[1], mArrPts[2]));
            mPerimLines.Add(new Line(mArrPts[6], mArrPts[1]));
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[7]));
            mPerimLines.Add(new Line(mArrPts[9], mArrPts[1]));

            mPerimLines.Add(new Line(mArrPts[2], mArrPts[3]));
            mPerimLines.Add(new Line(mArrPts[7], mArrPts[2]));

            mPerimLines.Add(new Line(mArrPts[4], mArrPts[3]));
            mPerimLines.Add(new Line(mArrPts[7], mArrPts[3]));
            mPerimLines.Add(new Line(mArrPts[8], mArrPts[3]));
             mPerimLines.Add(new Line(mArrPts[5], mArrPts[4]));


            mPerimLines.Add(new Line(mArrPts[6], mArrPts[5]));
            mPerimLines.Add(new Line(mArrPts[5], mArrPts[8]));
            mPerimLines.Add(new Line(mArrPts[9], mArrPts[5]));

            mPerimLines.Add(new Line(mArrPts[9], mArrPts[6]));
            mPerimLines.Add(new Line(mArrPts[10], mArrPts[7]));
            mPerimLines.Add(new Line(mArrPts[10], mArrPts[8]));
            mPerimLines.Add(new Line(mArrPts[9], mArrPts[10]));
           
            return base.generateWireFrame();
        }
    }
}
