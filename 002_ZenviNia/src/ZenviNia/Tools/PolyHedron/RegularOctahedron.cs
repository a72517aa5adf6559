/*
 * Builds a regular octahedron of edge length size resting on one triangular face, plus a variant
 * whose wireframe draws only the six side edges. Points 0 to 2 form the top triangle at z = d, and
 * points 3 to 5 form the inverted bottom triangle at z = -d.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace ZenviNia.Tools.PolyHedron
{
    internal class RegularOctahedron : Polyhedra
    {
        internal RegularOctahedron(double size, double tol) : base(size)
        {
            // With size = 1, a = 0.5, b ≈ 0.2887, c ≈ 0.5774 and d ≈ 0.4082. Top edge 1–2 is 2a =
            // 1, and side edge 0–4 has squared length 0.25 + 0.0833 + 0.6667 = 1, so every edge
            // equals size.
            double a = size / 2;
            double b = size * Math.Sqrt(3) / 6;
            double c = size * Math.Sqrt(3) / 3;
            double d = size * Math.Sqrt(2.0 / 3) / 2;
            mArrPts.Add(new Point3d(0, c, d));
            mArrPts.Add(new Point3d(-a, -b, d));
            mArrPts.Add(new Point3d(a, -b, d));
            mArrPts.Add(new Point3d(0, -c, -d));
            mArrPts.Add(new Point3d(-a, b, -d));
            mArrPts.Add(new Point3d(a, b, -d));
            mArrFaces = new List<Brep>(8);
            Brep bp = createPlanarFace(0, 1, 2);
            if (bp != null)
            {
                mArrFaces.Add(bp);
                mArrFaces.Add(createPlanarFace(0, 1, 4));
                mArrFaces.Add(createPlanarFace(1, 3, 4));
                mArrFaces.Add(createPlanarFace(1, 2, 3));
                mArrFaces.Add(createPlanarFace(2, 3, 5));
                mArrFaces.Add(createPlanarFace(0, 2, 5));
                mArrFaces.Add(createPlanarFace(0, 4, 5));
                mArrFaces.Add(createPlanarFace(3, 4, 5));
            }
            generate(size, tol);
        }
        internal override bool generateWireFrame()
        {
            // Adds the top triangle, then the bottom triangle, then the six side edges that form
            // the zigzag loop 0–4–1–3–2–5–0.
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[0]));
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[2]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[0]));

            mPerimLines.Add(new Line(mArrPts[4], mArrPts[3]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[5]));
            mPerimLines.Add(new Line(mArrPts[4], mArrPts[5]));

            mPerimLines.Add(new Line(mArrPts[4], mArrPts[0]));
            mPerimLines.Add(new Line(mArrPts[4], mArrPts[1]));
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[3]));

            mPerimLines.Add(new Line(mArrPts[3], mArrPts[2]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[5]));
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[5]));
            return base.generateWireFrame();
        }
    }
    /// <summary>
    /// Reuses the octahedron's points and faces, but its wireframe holds only the six side edges
    /// and leaves out the top and bottom triangles. It returns true without calling the base
    /// wireframe step.
    /// </summary>
    internal class RegularOctahedronWireDiag : RegularOctahedron
    {
        internal RegularOctahedronWireDiag(double size, double tol) : base(size, tol) { }
        internal override bool generateWireFrame()
        {
            mPerimLines.Add(new Line(mArrPts[4], mArrPts[0]));
            mPerimLines.Add(new Line(mArrPts[4], mArrPts[1]));
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[3]));

            mPerimLines.Add(new Line(mArrPts[3], mArrPts[2]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[5]));
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[5]));
            return true;
        }
    }
}
