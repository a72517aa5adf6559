/*
 * Builds convex polyhedra centered on the origin as a joined Rhino brep plus a list of edge lines.
 * Each subclass constructor fills the vertex list, turns index loops into planar faces through
 * createPlanarFace, then calls generate. generate joins the faces and asks the overridden
 * generateWireFrame for the edges. Face and edge tables address vertices by list position, so the
 * vertex order in each constructor must stay in step with them. Transform later moves the origin
 * point, the brep and every edge together.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;
using Rhino;
using ZenviNia.Ifc;

namespace ZenviNia.Tools.PolyHedron
{
    class Polyhedra
    {
        /// <summary>
        /// Vertices in the order the face and edge index tables expect; subclass constructors
        /// append to it.
        /// </summary>
        protected List<Point3d> mArrPts = new List<Point3d>();
        protected List<Brep> mArrFaces = new List<Brep>();
        internal List<Line> mPerimLines = new List<Line>();
        internal double mSize = 0;
        /// <summary>
        /// Joined solid set by generate; it stays null when there are no faces or the join returns
        /// nothing.
        /// </summary>
        internal Brep mPoly = null;
        /// <summary>
        /// Reference point moved by Transform; it starts at the coordinate origin, which every
        /// subclass builds around.
        /// </summary>
        internal Point3d mOrig;
        #region Constructors
        internal Polyhedra(double size) { mSize = size;}
        #endregion
        #region Methods
        /// <summary>
        /// Faces are joined with a tolerance of 2.1 times tol, so with tol 0.01, edges up to 0.021
        /// apart can be joined; only the first resulting brep is kept. The wireframe is built even
        /// when no brep resulted, so mPerimLines can be filled while mPoly is null.
        /// </summary>
        internal virtual Brep generate(double size, double tol)
        {
            if (mArrFaces.Count > 0)
            {
                Brep[] breps = Brep.JoinBreps(mArrFaces, 2.1*tol);
                if (breps != null && breps.Length > 0)
                    mPoly = breps[0];
            }
            generateWireFrame();
            return mPoly;
        }
        #endregion
        /// <summary>
        /// Applies the same transform to mOrig, mPoly and each line. Line is a struct, so each one
        /// is transformed as a copy and written back into the list. This relies on generate having
        /// set mPoly.
        /// </summary>
        virtual internal void Transform(Transform xform)
        {   mOrig.Transform(xform);
            mPoly.Transform(xform);
            int count = mPerimLines.Count;
            for (int i = 0; i < count; i++)
            {   Line l = mPerimLines[i];
                l.Transform(xform);
                mPerimLines[i] = l;
        }   }
        /// <summary>
        /// The base version adds nothing and returns false; each override returns this value after
        /// appending its edges.
        /// </summary>
        internal virtual bool generateWireFrame() { return false; }
        /// <summary>
        /// Takes vertex indices in loop order and appends the first vertex again to close the
        /// polyline, so {0,1,3,2} gives the path 0,1,3,2,0. A planar brep is made from that curve.
        /// If Rhino cannot make it, a message is printed and null is returned.
        /// </summary>
        protected Brep createPlanarFace(params int[] indices)
        {
            int count = indices.GetUpperBound(0) + 1;
            List<Point3d> pts = new List<Point3d>(count);
            for (int i = 0; i < count; i++)
                pts.Add(mArrPts[indices[i]]);
            pts.Add(mArrPts[indices[0]]);
            PolylineCurve instance = new PolylineCurve(pts);
            Brep[] breps = Brep.CreatePlanarBreps(new Rhino.Collections.CurveList(new Curve[]{instance}));
            if (breps == null || breps.Length < 1)
            {   valleBex.printMessage("Please adjust document tolerance for this command!\n");
                return null;
            }
            return breps[0];
        }
    }

    /// <summary>
    /// Axis-aligned cube with edge length size. Index bits pick the signs: 4 negates x, 2 negates y
    /// and 1 negates z, so index 0 is (+h,+h,+h) and index 7 is (−h,−h,−h). With size 2, the
    /// corners sit at ±1.
    /// </summary>
    class Cube : Polyhedra
    {internal Cube(double size, double tol) : base(size)
        {   double half = size / 2.0;
            mArrPts = new List<Point3d>();
            mArrPts.Add(new Point3d(half, half, half));
            mArrPts.Add(new Point3d(half, half, -half));
            mArrPts.Add(new Point3d(half, -half, half));
            mArrPts.Add(new Point3d(half, -half, -half));
            mArrPts.Add(new Point3d(-half, half, half));
            mArrPts.Add(new Point3d(-half, half, -half));
            mArrPts.Add(new Point3d(-half, -half, half));
            mArrPts.Add(new Point3d(-half, -half, -half));
            mArrFaces = new List<Brep>(6);
            // Only the first face result is checked; if it fails, no faces are added and generate
            // leaves mPoly null. The loops are, in order, the x=+h, y=+h, z=+h, z=−h, y=−h and
            // x=−h faces.
            Brep brep = createPlanarFace(new int[4] { 0, 1, 3, 2 });
            if (brep != null)
            {
                mArrFaces.Add(brep);
                mArrFaces.Add(createPlanarFace(new int[4] { 0, 1, 5, 4 }));
                mArrFaces.Add(createPlanarFace(new int[4] { 0, 2, 6, 4 }));
                mArrFaces.Add(createPlanarFace(new int[4] { 1, 3, 7, 5 }));
                mArrFaces.Add(createPlanarFace(new int[4] { 2, 3, 7, 6 }));
                mArrFaces.Add(createPlanarFace(new int[4] { 4, 5, 7, 6 }));
            }
            base.generate(size,tol);
        }
        /// <summary>
        /// Adds the cube's 12 edges, each joining two vertices whose indices differ in exactly one
        /// sign bit.
        /// </summary>
        internal override bool generateWireFrame()
        {   mPerimLines.Add(new Line(mArrPts[1], mArrPts[0]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[1]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[2]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[0]));
            mPerimLines.Add(new Line(mArrPts[5], mArrPts[1]));
            mPerimLines.Add(new Line(mArrPts[5], mArrPts[4]));
            mPerimLines.Add(new Line(mArrPts[6], mArrPts[4]));
            mPerimLines.Add(new Line(mArrPts[4], mArrPts[0]));
            mPerimLines.Add(new Line(mArrPts[7], mArrPts[5]));
            mPerimLines.Add(new Line(mArrPts[7], mArrPts[6]));
            mPerimLines.Add(new Line(mArrPts[7], mArrPts[3]));
            mPerimLines.Add(new Line(mArrPts[6], mArrPts[2]));
            return base.generateWireFrame();
        }
    }
    /// <summary>
    /// Truncated cube whose octagon faces lie in the planes ±size/2, so size is the distance
    /// between opposite octagons.
    /// </summary>
    class TruncatedCube : Polyhedra
    {   internal TruncatedCube(double size, double tol) : base(size)
        {   double inner = ξ / 2.0 * size;
            double half = 0.5 * size;
            mArrPts.Add(new Point3d(inner, half, half));
            mArrPts.Add(new Point3d(inner, half, -half));
            mArrPts.Add(new Point3d(inner, -half, half));
            mArrPts.Add(new Point3d(inner, -half, -half));
            mArrPts.Add(new Point3d(-inner, half, half));
            mArrPts.Add(new Point3d(-inner, half, -half));
            mArrPts.Add(new Point3d(-inner, -half, half));
            mArrPts.Add(new Point3d(-inner, -half, -half));
            mArrPts.Add(new Point3d(half, inner, half));
            mArrPts.Add(new Point3d(half, inner, -half));
            mArrPts.Add(new Point3d(half, -inner, half));
            mArrPts.Add(new Point3d(half, -inner, -half));
            mArrPts.Add(new Point3d(-half, inner, half));
            mArrPts.Add(new Point3d(-half, inner, -half));
            mArrPts.Add(new Point3d(-half, -inner, half));
            mArrPts.Add(new Point3d(-half, -inner, -half));
            mArrPts.Add(new Point3d(half, half, inner));
            mArrPts.Add(new Point3d(half, half, -inner));
            mArrPts.Add(new Point3d(half, -half, inner));
            mArrPts.Add(new Point3d(half, -half, -inner));
            mArrPts.Add(new Point3d(-half, half, inner));
            mArrPts.Add(new Point3d(-half, half, -inner));
            mArrPts.Add(new Point3d(-half, -half, inner));
            mArrPts.Add(new Point3d(-half, -half, -inner));

            // Eight corner triangles and six octagons give 14 faces; the capacity of 12 only
            // presizes the list. A triangle such as {0,8,16} joins the three vertices nearest one
            // cube corner. Each octagon lists its vertices around the face; for example,
            // {0,4,20,21,5,1,17,16} lies on y = +size/2.
            mArrFaces = new List<Brep>(12);
            Brep brep = createPlanarFace(new int[3] { 0, 8, 16 });
            if (brep != null)
            {   
                mArrFaces.Add(brep);
                mArrFaces.Add(createPlanarFace(new int[8] { 0, 4, 20, 21, 5, 1, 17, 16 }));
                mArrFaces.Add(createPlanarFace(new int[8] { 0, 4, 12, 14, 6, 2, 10, 8 }));
                mArrFaces.Add(createPlanarFace(new int[3] { 1, 9, 17 }));
                mArrFaces.Add(createPlanarFace(new int[8] { 1, 5, 13, 15, 7, 3, 11, 9 }));
                mArrFaces.Add(createPlanarFace(new int[3] { 2, 10, 18 }));
                mArrFaces.Add(createPlanarFace(new int[8] { 2, 6, 22, 23, 7, 3, 19, 18 }));
                mArrFaces.Add(createPlanarFace(new int[3] { 3, 19, 11 }));
                mArrFaces.Add(createPlanarFace(new int[3] { 4, 12, 20 }));
                mArrFaces.Add(createPlanarFace(new int[3] { 5, 13, 21 }));
                mArrFaces.Add(createPlanarFace(new int[3] { 6, 14, 22 }));
                mArrFaces.Add(createPlanarFace(new int[3] { 7, 15, 23 }));
                mArrFaces.Add(createPlanarFace(new int[8] { 8, 10, 18, 19, 11, 9, 17, 16 }));
                mArrFaces.Add(createPlanarFace(new int[8] { 12, 14, 22, 23, 15, 13, 21, 20 }));
            }
            base.generate(size, tol);
        }
        /// <summary>
        /// The lines cover the 24 triangle edges and the 12 edges where two octagons meet.
        /// </summary>
        internal override bool generateWireFrame()
        {   mPerimLines.Add(new Line(mArrPts[0], mArrPts[8]));
            mPerimLines.Add(new Line(mArrPts[8], mArrPts[16]));
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[16]));
            mPerimLines.Add(new Line(mArrPts[4], mArrPts[0]));
            mPerimLines.Add(new Line(mArrPts[20], mArrPts[4]));
            mPerimLines.Add(new Line(mArrPts[21], mArrPts[20]));
            mPerimLines.Add(new Line(mArrPts[21], mArrPts[5]));
            mPerimLines.Add(new Line(mArrPts[5], mArrPts[1]));
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[17]));
            mPerimLines.Add(new Line(mArrPts[17], mArrPts[16]));
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[16]));
            mPerimLines.Add(new Line(mArrPts[12], mArrPts[4]));
            mPerimLines.Add(new Line(mArrPts[14], mArrPts[12]));
            mPerimLines.Add(new Line(mArrPts[14], mArrPts[6]));
            mPerimLines.Add(new Line(mArrPts[6], mArrPts[2]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[10]));
            mPerimLines.Add(new Line(mArrPts[10], mArrPts[8]));
            mPerimLines.Add(new Line(mArrPts[0], mArrPts[8]));
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[9]));
            mPerimLines.Add(new Line(mArrPts[9], mArrPts[17]));
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[17]));
            mPerimLines.Add(new Line(mArrPts[13], mArrPts[5]));
            mPerimLines.Add(new Line(mArrPts[15], mArrPts[13]));
            mPerimLines.Add(new Line(mArrPts[15], mArrPts[7]));
            mPerimLines.Add(new Line(mArrPts[7], mArrPts[3]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[11]));
            mPerimLines.Add(new Line(mArrPts[11], mArrPts[9]));
            mPerimLines.Add(new Line(mArrPts[1], mArrPts[9]));
            mPerimLines.Add(new Line(mArrPts[18], mArrPts[10]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[18]));
            mPerimLines.Add(new Line(mArrPts[22], mArrPts[6]));
            mPerimLines.Add(new Line(mArrPts[23], mArrPts[22]));
            mPerimLines.Add(new Line(mArrPts[23], mArrPts[7]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[19]));
            mPerimLines.Add(new Line(mArrPts[19], mArrPts[18]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[18]));
            mPerimLines.Add(new Line(mArrPts[19], mArrPts[11]));
            mPerimLines.Add(new Line(mArrPts[12], mArrPts[20]));
            mPerimLines.Add(new Line(mArrPts[13], mArrPts[21]));
            mPerimLines.Add(new Line(mArrPts[22], mArrPts[14]));
            mPerimLines.Add(new Line(mArrPts[23], mArrPts[15]));
            return base.generateWireFrame();
        }
        /// <summary>
        /// √2 − 1 ≈ 0.4142, the ratio of edge length to size for this truncated cube.
        /// </summary>
        internal static double ξ = Math.Sqrt(2) - 1;
    }
    /// <summary>
    /// Truncated tetrahedron whose edges all measure size·√2/3; for size 6, sixth is 1, half is 3
    /// and each edge is √8 ≈ 2.83.
    /// </summary>
    class TruncatedTetrahedron : Polyhedra
    {   internal TruncatedTetrahedron(double size, double tol) : base(size)
        {   double sixth = size / 6;
            double half = size / 2;
            mArrPts.Add(new Point3d(half, sixth, sixth));
            mArrPts.Add(new Point3d(sixth, half, sixth));
            mArrPts.Add(new Point3d(sixth, sixth, half));
            mArrPts.Add(new Point3d(-half, -sixth, sixth));
            mArrPts.Add(new Point3d(-sixth, -half, sixth));
            mArrPts.Add(new Point3d(-sixth, -sixth, half));
            mArrPts.Add(new Point3d(-half, sixth, -sixth));
            mArrPts.Add(new Point3d(-sixth, half, -sixth));
            mArrPts.Add(new Point3d(-sixth, sixth, -half));
            mArrPts.Add(new Point3d(half, -sixth, -sixth));
            mArrPts.Add(new Point3d(sixth, -half, -sixth));
            mArrPts.Add(new Point3d(sixth, -sixth, -half));

            // The first four loops are the truncation triangles and the last four are hexagons;
            // for example, {0,1,7,8,11,9} lies in the plane x + y − z = size/2. Only the first
            // face result decides whether any faces are added.
            Brep brep = createPlanarFace(new int[3] { 0, 1, 2 });
            if (brep != null)
            {
                mArrFaces.Add(brep);
                mArrFaces.Add(createPlanarFace(new int[3] { 3, 4, 5 }));
                mArrFaces.Add(createPlanarFace(new int[3] { 6, 7, 8 }));
                mArrFaces.Add(createPlanarFace(new int[3] { 9, 10, 11 }));
                mArrFaces.Add(createPlanarFace(new int[6] { 0, 1, 7, 8, 11, 9 }));
                mArrFaces.Add(createPlanarFace(new int[6] { 0, 2, 5, 4, 10, 9 }));
                mArrFaces.Add(createPlanarFace(new int[6] { 1, 2, 5, 3, 6, 7 }));
                mArrFaces.Add(createPlanarFace(new int[6] { 3, 4, 10, 11, 8, 6 }));
            }
            base.generate(size,tol);
        }
        /// <summary>
        /// Adds the 12 triangle edges, then 6 edges that each link two triangles, for the solid's
        /// 18 edges.
        /// </summary>
        internal override bool generateWireFrame()
        {   mPerimLines.Add(new Line(mArrPts[1], mArrPts[0]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[1]));
            mPerimLines.Add(new Line(mArrPts[2], mArrPts[0]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[4]));
            mPerimLines.Add(new Line(mArrPts[4], mArrPts[5]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[5]));
            mPerimLines.Add(new Line(mArrPts[6], mArrPts[7]));
            mPerimLines.Add(new Line(mArrPts[8], mArrPts[7]));
            mPerimLines.Add(new Line(mArrPts[6], mArrPts[8]));
            mPerimLines.Add(new Line(mArrPts[10], mArrPts[9]));
            mPerimLines.Add(new Line(mArrPts[10], mArrPts[11]));
            mPerimLines.Add(new Line(mArrPts[11], mArrPts[9]));
            mPerimLines.Add(new Line(mArrPts[7], mArrPts[1]));
            mPerimLines.Add(new Line(mArrPts[8], mArrPts[11]));
            mPerimLines.Add(new Line(mArrPts[9], mArrPts[0]));
            mPerimLines.Add(new Line(mArrPts[5], mArrPts[2]));
            mPerimLines.Add(new Line(mArrPts[4], mArrPts[10]));
            mPerimLines.Add(new Line(mArrPts[3], mArrPts[6]));
            return base.generateWireFrame();
        }
    }
}
