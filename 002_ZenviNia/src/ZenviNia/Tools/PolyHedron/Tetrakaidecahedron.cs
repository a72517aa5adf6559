/*
 * Builds a fourteen-faced solid with twenty-four vertices, made of two hexagons and twelve
 * pentagons, as stacked rings. The rings are a hexagon at z = x5, two zigzag bands of six points
 * near z = 0, and a hexagon at z = -x5. The perm argument picks which faces are built, from the
 * full closed shell (perm 0) to open subsets of pentagons, while generateWireFrame always adds
 * every edge of the full solid. Points are placed first because faces and edges refer to them only
 * by index, and generate(size, tol) runs after the faces for every perm.
 */
using Rhino.Geometry;
using System.Collections.Generic;

namespace ZenviNia.Tools.PolyHedron
{
    internal class Tetrakaidecahedron : Polyhedra
    {
        /// <summary>
        /// Coordinate magnitudes proportional to size; with size = 1, x4 + x10, x6 + x8 and x7 − x8
        /// each come to x5 = 0.25.
        /// </summary>
        internal double x1, x2, x3, x4, x5, x6, x7, x8, x9, x10;
        /// <summary>
        /// Builds the full closed shell, because perm 0 takes the branch that adds all fourteen
        /// faces.
        /// </summary>
        internal Tetrakaidecahedron(double size, double tol) : this(size, 0, tol) { }
        internal Tetrakaidecahedron(double size, int perm, double tol) : base(size)
        {
            x1 = 0.15749 * size; x2 = 0.209985 * size; x3 = 0.31498 * size;
            x4 = 0.1850195 * size; x5 = 0.25 * size; x6 = 0.209987 * size; x7 = 0.29001299999999997 * size;
            x8 = 0.040013 * size; x9 = 0.34251 * size; x10 = 0.0649805 * size;
            // Points 0 to 5 form the top hexagon at z = x5, with points 2 and 5 on the x-axis.
            mArrPts.Add(new Point3d(x1, x4, x5));
            mArrPts.Add(new Point3d(-x1, x4, x5));
            mArrPts.Add(new Point3d(-x5, 0, x5));
            mArrPts.Add(new Point3d(-x1, -x4, x5));
            mArrPts.Add(new Point3d(x1, -x4, x5));
            mArrPts.Add(new Point3d(x5, 0, x5));

            // Points 6 to 11 form the upper band at z = x8, except 8 and 11, which sit at z = x10
            // on the x-axis. Points 12 to 17 form the lower band at z = -x8, except 13 and 16,
            // which sit at z = -x10 on the y-axis.
            mArrPts.Add(new Point3d(x6, x7, x8));
            mArrPts.Add(new Point3d(-x6, x7, x8));
            mArrPts.Add(new Point3d(-x9, 0, x10));
            mArrPts.Add(new Point3d(-x6, -x7, x8));
            mArrPts.Add(new Point3d(x6, -x7, x8));
            mArrPts.Add(new Point3d(x9, 0, x10));
            mArrPts.Add(new Point3d(x7, x6, -x8));
            mArrPts.Add(new Point3d(0, x9, -x10));
            mArrPts.Add(new Point3d(-x7, x6, -x8));
            mArrPts.Add(new Point3d(-x7, -x6, -x8));
            mArrPts.Add(new Point3d(0, -x9, -x10));
            mArrPts.Add(new Point3d(x7, -x6, -x8));

            // Points 18 to 23 form the bottom hexagon at z = -x5. It is the top hexagon with x and
            // y swapped, so points 19 and 22 lie on the y-axis.
            mArrPts.Add(new Point3d(x4, x1, -x5));
            mArrPts.Add(new Point3d(0, x5, -x5));
            mArrPts.Add(new Point3d(-x4, x1, -x5));
            mArrPts.Add(new Point3d(-x4, -x1, -x5));
            mArrPts.Add(new Point3d(0, -x5, -x5));
            mArrPts.Add(new Point3d(x4, -x1, -x5));

            // The initial capacity is 12; the list grows past it when perm 0 adds fourteen faces.
            mArrFaces = new List<Brep>(12);
            // The top hexagon is always built first and gates every perm: if it is null, no face
            // is added. Perm 1 reuses it, and perms 2 to 6 leave it out. A perm outside 0 to 6
            // matches no branch and leaves mArrFaces empty.
            Brep bp = createPlanarFace(0, 1, 2, 3, 4, 5);
            if (bp != null)
            {
                if (perm == 0)
                {
                    // Adds the top hexagon and six pentagons that each share one top hexagon edge
                    // (0–5, 0–1, 1–2, 2–3, 3–4, 4–5). Then come six pentagons that each share one
                    // bottom hexagon edge, and finally the bottom hexagon; 24 − 36 + 14 = 2.
                    mArrFaces.Add(bp);
                    mArrFaces.Add(createPlanarFace(0, 5, 11, 12, 6));
                    mArrFaces.Add(createPlanarFace(0, 6, 13, 7, 1));
                    mArrFaces.Add(createPlanarFace(1, 7, 14, 8, 2));
                    mArrFaces.Add(createPlanarFace(2, 8, 15, 9, 3));
                    mArrFaces.Add(createPlanarFace(3, 9, 16, 10, 4));
                    mArrFaces.Add(createPlanarFace(4, 10, 17, 11, 5));

                    mArrFaces.Add(createPlanarFace(6, 12, 18, 19, 13));
                    mArrFaces.Add(createPlanarFace(7, 13, 19, 20, 14));
                    mArrFaces.Add(createPlanarFace(8, 14, 20, 21, 15));
                    mArrFaces.Add(createPlanarFace(9, 15, 21, 22, 16));
                    mArrFaces.Add(createPlanarFace(10, 16, 22, 23, 17));
                    mArrFaces.Add(createPlanarFace(11, 17, 23, 18, 12));
                    mArrFaces.Add(createPlanarFace(18, 23, 22, 21, 20, 19));
                }
                if (perm == 1)
                {
                    // Ten faces: the top hexagon plus nine pentagons, leaving out 1–7–14–8–2,
                    // 4–10–17–11–5, 6–12–18–19–13 and the bottom hexagon.
                    mArrFaces.Add(bp);
                    mArrFaces.Add(createPlanarFace(0, 6, 13, 7, 1));
                    mArrFaces.Add(createPlanarFace(2, 8, 15, 9, 3));
                    mArrFaces.Add(createPlanarFace(3, 9, 16, 10, 4));

                    mArrFaces.Add(createPlanarFace(7, 13, 19, 20, 14));
                    mArrFaces.Add(createPlanarFace(8, 14, 20, 21, 15));
                    mArrFaces.Add(createPlanarFace(11, 17, 23, 18, 12));

                    mArrFaces.Add(createPlanarFace(0, 5, 11, 12, 6));
                    mArrFaces.Add(createPlanarFace(9, 15, 21, 22, 16));
                    mArrFaces.Add(createPlanarFace(10, 16, 22, 23, 17));
                }
                if (perm == 2)
                {
                    // Perms 2 to 6 add only pentagons and no hexagon: perm 2 adds six, perms 3 and
                    // 4 add eight, and perms 5 and 6 add nine. Every perm includes pentagons
                    // 0–6–13–7–1 and 3–9–16–10–4.
                    mArrFaces.Add(createPlanarFace(0, 6, 13, 7, 1));
                    mArrFaces.Add(createPlanarFace(3, 9, 16, 10, 4));

                    mArrFaces.Add(createPlanarFace(7, 13, 19, 20, 14));
                    mArrFaces.Add(createPlanarFace(8, 14, 20, 21, 15));
                    mArrFaces.Add(createPlanarFace(11, 17, 23, 18, 12));
                    mArrFaces.Add(createPlanarFace(10, 16, 22, 23, 17));
                }
                if (perm == 3)
                {
                    mArrFaces.Add(createPlanarFace(0, 6, 13, 7, 1));
                    mArrFaces.Add(createPlanarFace(3, 9, 16, 10, 4));
                    mArrFaces.Add(createPlanarFace(4, 10, 17, 11, 5));

                    mArrFaces.Add(createPlanarFace(6, 12, 18, 19, 13));
                    mArrFaces.Add(createPlanarFace(8, 14, 20, 21, 15));
                    mArrFaces.Add(createPlanarFace(11, 17, 23, 18, 12));
                    mArrFaces.Add(createPlanarFace(7, 13, 19, 20, 14));
                    mArrFaces.Add(createPlanarFace(0, 5, 11, 12, 6));
                }
                if (perm == 4)
                {
                    mArrFaces.Add(createPlanarFace(0, 6, 13, 7, 1));
                    mArrFaces.Add(createPlanarFace(3, 9, 16, 10, 4));
                    mArrFaces.Add(createPlanarFace(4, 10, 17, 11, 5));

                    mArrFaces.Add(createPlanarFace(8, 14, 20, 21, 15));
                    mArrFaces.Add(createPlanarFace(10, 16, 22, 23, 17));
                    mArrFaces.Add(createPlanarFace(11, 17, 23, 18, 12));
                    mArrFaces.Add(createPlanarFace(7, 13, 19, 20, 14));
                    mArrFaces.Add(createPlanarFace(0, 5, 11, 12, 6));
                }
                if (perm == 5)
                {
                    mArrFaces.Add(createPlanarFace(0, 6, 13, 7, 1));
                    mArrFaces.Add(createPlanarFace(1, 7, 14, 8, 2));
                    mArrFaces.Add(createPlanarFace(2, 8, 15, 9, 3));
                    mArrFaces.Add(createPlanarFace(3, 9, 16, 10, 4));

                    mArrFaces.Add(createPlanarFace(8, 14, 20, 21, 15));
                    mArrFaces.Add(createPlanarFace(10, 16, 22, 23, 17));
                    mArrFaces.Add(createPlanarFace(11, 17, 23, 18, 12));
                    mArrFaces.Add(createPlanarFace(0, 5, 11, 12, 6));
                    mArrFaces.Add(createPlanarFace(9, 15, 21, 22, 16));
                }
                if (perm == 6)
                {
                    mArrFaces.Add(createPlanarFace(0, 6, 13, 7, 1));
                    mArrFaces.Add(createPlanarFace(2, 8, 15, 9, 3));
                    mArrFaces.Add(createPlanarFace(3, 9, 16, 10, 4));

                    mArrFaces.Add(createPlanarFace(7, 13, 19, 20, 14));
                    mArrFaces.Add(createPlanarFace(8, 14, 20, 21, 15));
                    mArrFaces.Add(createPlanarFace(11, 17, 23, 18, 12));
                    mArrFaces.Add(createPlanarFace(0, 5, 11, 12, 6));
                    mArrFaces.Add(createPlanarFace(9, 15, 21, 22, 16));
                    mArrFaces.Add(createPlanarFace(6, 12, 18, 19, 13));
                }
            }
            generate(size, tol);
        }
        internal override bool generateWireFrame()
        {
            // Adds all 36 edges of the full solid whatever perm was used, so for perms 1 to 6 the
            // wireframe also holds edges of faces that were not built. It starts with the six top
            // hexagon edges.
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[0]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[1]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[3]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[4]));
            mPerimLines.Add(new Line(mArrPts[4], mArrPts[5]));
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[5]));

            mPerimLines.Add(new Line(mArrPts[5], mArrPts[11]));
            mPerimLines.Add(new Line(mArrPts[12], mArrPts[11]));
            mPerimLines.Add(new Line(mArrPts[6], mArrPts[12]));
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[6]));
            mPerimLines.Add(new Line(mArrPts[13], mArrPts[6]));
            mPerimLines.Add(new Line(mArrPts[7], mArrPts[13]));
            mPerimLines.Add(new Line(mArrPts[7], mArrPts[1]));

            mPerimLines.Add(new Line(mArrPts[14], mArrPts[7]));
            mPerimLines.Add(new Line(mArrPts[8], mArrPts[14]));
            mPerimLines.Add(new Line(mArrPts[8], mArrPts[2]));

            mPerimLines.Add(new Line(mArrPts[8], mArrPts[15]));
            mPerimLines.Add(new Line(mArrPts[15], mArrPts[9]));
            mPerimLines.Add(new Line(mArrPts[9], mArrPts[3]));

            mPerimLines.Add(new Line(mArrPts[9], mArrPts[16]));
            mPerimLines.Add(new Line(mArrPts[16], mArrPts[10]));
            mPerimLines.Add(new Line(mArrPts[4], mArrPts[10]));

            mPerimLines.Add(new Line(mArrPts[18], mArrPts[12]));
            mPerimLines.Add(new Line(mArrPts[19], mArrPts[18]));
            mPerimLines.Add(new Line(mArrPts[19], mArrPts[13]));

            mPerimLines.Add(new Line(mArrPts[20], mArrPts[19]));
            mPerimLines.Add(new Line(mArrPts[14], mArrPts[20]));
            mPerimLines.Add(new Line(mArrPts[21], mArrPts[20]));
            mPerimLines.Add(new Line(mArrPts[15], mArrPts[21]));

            mPerimLines.Add(new Line(mArrPts[17], mArrPts[11]));
            mPerimLines.Add(new Line(mArrPts[23], mArrPts[17]));
            mPerimLines.Add(new Line(mArrPts[23], mArrPts[18]));
            mPerimLines.Add(new Line(mArrPts[10], mArrPts[17]));

            // Closes the bottom hexagon, whose edges 18–19, 19–20, 20–21 and 23–18 were added in
            // earlier groups, and joins 22 to the lower band at 16.
            mPerimLines.Add(new Line(mArrPts[21], mArrPts[22]));
            mPerimLines.Add(new Line(mArrPts[22], mArrPts[16]));
            mPerimLines.Add(new Line(mArrPts[22], mArrPts[23]));
            // Like BiSymmetricHendecahedron and RegularOctahedron, this override finishes by
            // deferring to base.generateWireFrame and returns its result.
            return base.generateWireFrame();
        }
    }
}
