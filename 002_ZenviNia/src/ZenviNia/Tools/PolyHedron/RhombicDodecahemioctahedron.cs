/*
 * Builds a twenty-face polyhedron from thirteen points: the origin, four points on the X and Z
 * axes at distance size, and two squares of side size at heights minus and plus half the size. The
 * faces go to the base generate, and generateWireFrame lists the 32 edges that the wireframe
 * packing transforms for each placed cell. The index in each trailing comment is the one the face
 * and edge lists use, so the order of the Add calls has to stay as it is.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.DocObjects;
using ZenviNia.Structure;

namespace ZenviNia.Tools.PolyHedron
{
    internal class RhombicDodecahemioctahedron : Polyhedra
    {
        /// <summary>
        /// x1 is half the size and x2 the full size, so for size 2 the axis points sit at ±2 and
        /// the square corners at (±1, ±1, ±1).
        /// </summary>
        internal RhombicDodecahemioctahedron(double size, double tol) : base(size)
        {
            double x1 = size / 2;
            double x2 = size;

            // Replaces mArrPts with a new list, so the indices below start from 0.
            mArrPts = new List<Point3d>( );
            //Vertices
            mArrPts.Add(new Point3d(0, 0, -x2));//0
            mArrPts.Add(new Point3d(-x1, -x1, -x1));//1
            mArrPts.Add(new Point3d(x1, -x1, -x1));//2
            mArrPts.Add(new Point3d(x1, x1, -x1));//3
            mArrPts.Add(new Point3d(-x1, x1, -x1));//4

            mArrPts.Add(new Point3d(-x2, 0, 0));//5
            mArrPts.Add(new Point3d(0, 0, 0));//6
            mArrPts.Add(new Point3d(x2, 0, 0));//7

            mArrPts.Add(new Point3d(-x1, -x1, x1));//8
            mArrPts.Add(new Point3d(x1, -x1, x1));//9
            mArrPts.Add(new Point3d(x1, x1, x1));//10
            mArrPts.Add(new Point3d(-x1, x1, x1));//11
            mArrPts.Add(new Point3d(0, 0, x2));//12

            // Twenty triangles and quadrilaterals are added, eight of them meeting at the origin,
            // index 6.
            mArrFaces = new List<Brep>(12);
            Brep a = createPlanarFace(new int[] { 0, 1, 5, 4 });
            // The other nineteen faces are added only when the first one builds; otherwise
            // mArrFaces is still empty when generate runs.
            if (a != null)
            {
                mArrFaces.Add(a);
                mArrFaces.Add(createPlanarFace(new int[] { 0, 2, 1 }));
                mArrFaces.Add(createPlanarFace(new int[] { 0, 3, 7, 2 }));
                mArrFaces.Add(createPlanarFace(new int[] { 0, 4, 3 }));

                mArrFaces.Add(createPlanarFace(new int[] { 1, 2, 6 }));
                mArrFaces.Add(createPlanarFace(new int[] { 1, 6, 8 }));
                mArrFaces.Add(createPlanarFace(new int[] { 1, 8, 5 }));

                mArrFaces.Add(createPlanarFace(new int[] { 2, 7, 9 }));
                mArrFaces.Add(createPlanarFace(new int[] { 2, 9, 6 }));

                mArrFaces.Add(createPlanarFace(new int[] { 3, 4, 6 }));
                mArrFaces.Add(createPlanarFace(new int[] { 3, 6, 10 }));
                mArrFaces.Add(createPlanarFace(new int[] { 3, 10, 7 }));

                mArrFaces.Add(createPlanarFace(new int[] { 4, 5, 11 }));
                mArrFaces.Add(createPlanarFace(new int[] { 4, 11, 6 }));

                mArrFaces.Add(createPlanarFace(new int[] { 5, 8, 12, 11 }));
                mArrFaces.Add(createPlanarFace(new int[] { 6, 9, 8 }));
                mArrFaces.Add(createPlanarFace(new int[] { 7, 10, 12, 9 }));
                mArrFaces.Add(createPlanarFace(new int[] { 6, 11, 10 }));
                mArrFaces.Add(createPlanarFace(new int[] { 8, 9, 12 }));
                mArrFaces.Add(createPlanarFace(new int[] { 10, 11, 12 }));
            }
            // Passes half the size, x1, to the base rather than size.
            base.generate(x1, tol);
        }
        /// <summary>
        /// Each of the 32 edges appears once, lower index first; PolyPack's wireframe adder reads
        /// mPerimLines, moves each line by the cell's transform and welds the ends into nodes.
        /// </summary>
        internal override bool generateWireFrame()
        {
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[1]));
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[2]));
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[3]));
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[4]));


            mPerimLines.Add(new Line(mArrPts[1], mArrPts[2]));
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[5]));
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[6]));
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[8]));

            mPerimLines.Add(new Line(mArrPts[2], mArrPts[6]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[7]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[9]));

            mPerimLines.Add(new Line(mArrPts[3], mArrPts[4]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[6]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[7]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[10]));
          
            mPerimLines.Add(new Line(mArrPts[4], mArrPts[5]));
            mPerimLines.Add(new Line(mArrPts[4], mArrPts[6]));
            mPerimLines.Add(new Line(mArrPts[4], mArrPts[11]));
            mPerimLines.Add(new Line(mArrPts[5], mArrPts[8]));
            mPerimLines.Add(new Line(mArrPts[5], mArrPts[11]));
            
            mPerimLines.Add(new Line(mArrPts[6], mArrPts[8]));
            mPerimLines.Add(new Line(mArrPts[6], mArrPts[9]));
            mPerimLines.Add(new Line(mArrPts[6], mArrPts[10]));
            mPerimLines.Add(new Line(mArrPts[6], mArrPts[11]));
            
            mPerimLines.Add(new Line(mArrPts[7], mArrPts[9]));
            mPerimLines.Add(new Line(mArrPts[7], mArrPts[10]));
            mPerimLines.Add(new Line(mArrPts[8], mArrPts[9]));
            mPerimLines.Add(new Line(mArrPts[8], mArrPts[12]));
            mPerimLines.Add(new Line(mArrPts[9], mArrPts[12]));
            mPerimLines.Add(new Line(mArrPts[10], mArrPts[11]));
            mPerimLines.Add(new Line(mArrPts[10], mArrPts[12]));
            mPerimLines.Add(new Line(mArrPts[11], mArrPts[12]));
            return base.generateWireFrame();
        }
    }
}
