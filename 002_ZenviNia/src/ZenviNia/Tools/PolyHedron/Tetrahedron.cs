/*
 * Builds a regular tetrahedron from four alternate corners of the cube spanning ±size, adding four
 * triangular faces to the base face list and six edges in generateWireFrame.
 */
using Rhino.Geometry;

namespace ZenviNia.Tools.PolyHedron
{
    internal class Tetrahedron : Polyhedra
    {
        internal Tetrahedron(double size, double tol) : base(size)
        {
            // Each pair of these corners differs in two coordinates, so every edge is 2√2 × size,
            // about 2.83 when size = 1.
            mArrPts.Add(new Point3d(size, size, size));
            mArrPts.Add(new Point3d(-size, -size, size));
            mArrPts.Add(new Point3d(-size, size, -size));
            mArrPts.Add(new Point3d(size, -size, -size));
            // If this first triangle is null, no face is added, but generate still runs.
            Brep bp = createPlanarFace(0, 1, 2);
            if (bp != null)
            {
                mArrFaces.Add(bp);
                mArrFaces.Add(createPlanarFace(0, 1, 3));
                mArrFaces.Add(createPlanarFace(0, 2, 3));
                mArrFaces.Add(createPlanarFace(1, 2, 3));
            }
            generate(size, tol);
        }
        internal override bool generateWireFrame()
        {
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[0]));
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[3]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[3]));

            mPerimLines.Add(new Line(mArrPts[1], mArrPts[2]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[0]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[0]));
            return true;
        }
    }
}
