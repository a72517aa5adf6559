/*
 * Builds a twelve-faced solid with twenty vertices and pentagonal faces, whose proportions are
 * fixed ratios of size. Eight vertices are cube corners (±x2, ±x2, ±x2), and the other twelve lie
 * in pairs on the coordinate planes. Every face index list and wireframe edge refers to the point
 * order set here. Faces are built only after all points exist, and generate(size, tol) runs last.
 */
using Rhino.Geometry;
using System.Collections.Generic;

namespace ZenviNia.Tools.PolyHedron
{
    internal class Dodecahedron : Polyhedra
    {
        internal Dodecahedron(double size, double tol) : base(size)
        {
            // These fixed ratios scale with size; x3 = 2 * x1 and x2 = 4/3 * x1, the only ratio at
            // which the faces are planar, so changing one ratio alone distorts the faces.
            double x1 = 0.15749 * size;
            // With size = 1, x1 = 0.15749, x2 ≈ 0.20999 and x3 = 0.31498, so the top edge from
            // vertex 0 to vertex 1 lies at z = 0.31498 and has length 2 × x1 = 0.31498.
            double x2 = x1 * 4 / 3;
            double x3 = 0.31498 * size;
            // Points 0 to 11 have z ≥ 0. Points 12 to 19 mirror 2 to 7, then 0 and 1, through z =
            // 0, and 8 to 11 lie on that plane. This keeps each lower face list a reflection of an
            // upper one.
            mArrPts.Add(new Point3d(x1, 0, x3));
            mArrPts.Add(new Point3d(-x1, 0, x3));
            mArrPts.Add(new Point3d(x2, x2, x2));
            mArrPts.Add(new Point3d(0, x3, x1));
            mArrPts.Add(new Point3d(-x2, x2, x2));
            mArrPts.Add(new Point3d(-x2, -x2, x2));
            mArrPts.Add(new Point3d(0, -x3, x1));
            mArrPts.Add(new Point3d(x2, -x2, x2));
            mArrPts.Add(new Point3d(x3, x1, 0));
            mArrPts.Add(new Point3d(-x3, x1, 0));
            mArrPts.Add(new Point3d(-x3, -x1, 0));
            mArrPts.Add(new Point3d(x3, -x1, 0));

            mArrPts.Add(new Point3d(x2, x2, -x2));
            mArrPts.Add(new Point3d(0, x3, -x1));
            mArrPts.Add(new Point3d(-x2, x2, -x2));
            mArrPts.Add(new Point3d(-x2, -x2, -x2));
            mArrPts.Add(new Point3d(0, -x3, -x1));
            mArrPts.Add(new Point3d(x2, -x2, -x2));
            mArrPts.Add(new Point3d(x1, 0, -x3));
            mArrPts.Add(new Point3d(-x1, 0, -x3));
            mArrFaces = new List<Brep>(12);
            // The first pentagon gates the rest: if it is null, no face is added and mArrFaces
            // stays empty, but generate still runs.
            Brep bp = createPlanarFace(0, 2, 3, 4, 1);
            if (bp != null)
            {
                mArrFaces.Add(bp);
                mArrFaces.Add(createPlanarFace(0, 2, 8, 11, 7));
                mArrFaces.Add(createPlanarFace(0, 1, 5, 6, 7));
                mArrFaces.Add(createPlanarFace(1, 4, 9, 10, 5));
                mArrFaces.Add(createPlanarFace(2, 8, 12, 13, 3));
                mArrFaces.Add(createPlanarFace(3, 13, 14, 9, 4));
                mArrFaces.Add(createPlanarFace(5, 10, 15, 16, 6));
                mArrFaces.Add(createPlanarFace(6, 16, 17, 11, 7));
                mArrFaces.Add(createPlanarFace(8, 11, 17, 18, 12));
                mArrFaces.Add(createPlanarFace(9, 14, 19, 15, 10));
                // The lower faces mirror upper ones through z = 0: this face mirrors face 0, and
                // the next one mirrors face 2 (0, 1, 5, 6, 7).
                mArrFaces.Add(createPlanarFace(12, 18, 19, 14, 13));
                mArrFaces.Add(createPlanarFace(15, 19, 18, 17, 16));
            }
            generate(size, tol);
        }
        internal override bool generateWireFrame()
        {
            // Lists each of the 30 edges once, which with 20 vertices and 12 faces gives V − E + F
            // = 2.
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[2]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[2]));
            mPerimLines.Add(new Line(mArrPts[4], mArrPts[3]));
            mPerimLines.Add(new Line(mArrPts[4], mArrPts[1]));
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[0]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[8]));
            mPerimLines.Add(new Line(mArrPts[11], mArrPts[8]));
            mPerimLines.Add(new Line(mArrPts[7], mArrPts[11]));
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[7]));
            mPerimLines.Add(new Line(mArrPts[5], mArrPts[1]));
            mPerimLines.Add(new Line(mArrPts[5], mArrPts[6]));
            mPerimLines.Add(new Line(mArrPts[6], mArrPts[7]));
            mPerimLines.Add(new Line(mArrPts[9], mArrPts[4]));
            mPerimLines.Add(new Line(mArrPts[10], mArrPts[9]));
            mPerimLines.Add(new Line(mArrPts[10], mArrPts[5]));

            mPerimLines.Add(new Line(mArrPts[12], mArrPts[8]));
            mPerimLines.Add(new Line(mArrPts[13], mArrPts[12]));
            mPerimLines.Add(new Line(mArrPts[13], mArrPts[3]));
            mPerimLines.Add(new Line(mArrPts[14], mArrPts[13]));
            mPerimLines.Add(new Line(mArrPts[9], mArrPts[14]));

            mPerimLines.Add(new Line(mArrPts[10], mArrPts[15]));
            mPerimLines.Add(new Line(mArrPts[15], mArrPts[16]));
            mPerimLines.Add(new Line(mArrPts[16], mArrPts[6]));
            mPerimLines.Add(new Line(mArrPts[16], mArrPts[17]));
            mPerimLines.Add(new Line(mArrPts[17], mArrPts[11]));

            mPerimLines.Add(new Line(mArrPts[18], mArrPts[17]));
            mPerimLines.Add(new Line(mArrPts[18], mArrPts[12]));
            mPerimLines.Add(new Line(mArrPts[14], mArrPts[19]));
            mPerimLines.Add(new Line(mArrPts[15], mArrPts[19]));
            mPerimLines.Add(new Line(mArrPts[19], mArrPts[18]));
            // Returns true directly, as Tetrahedron and RegularOctahedronWireDiag do.
            // BiSymmetricHendecahedron, RegularOctahedron and Tetrakaidecahedron instead finish
            // with base.generateWireFrame.
            return true;
        }
    }
}
