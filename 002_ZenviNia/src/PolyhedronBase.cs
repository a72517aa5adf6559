/*
 * Builds closed polyhedra as Rhino Breps centred on the origin, together with their edge lines.
 * Each subclass constructor fills BasePoints with vertex coordinates scaled by size, turns lists
 * of vertex indices into planar faces through CreateFaceBrep, and then calls BuildSolid.
 * BuildSolid joins the faces into ResultBrep and then calls the virtual BuildEdgeLines, whose
 * overrides append their edges and end with the base call that goes on to CreateLining.
 * TransformGeometry later moves the centre, the solid and the edges together.
 */
using System;
using System.Collections.Generic;
using Rhino.Collections;
using Rhino.Geometry;

internal class PolyhedronBase
{
    /// <summary>
    /// Vertex coordinates; the index lists given to CreateFaceBrep and the edge lists are positions
    /// in this list, so the order in which a constructor adds points must not change.
    /// </summary>
    protected List<Point3d> BasePoints = new List<Point3d>();
    protected List<Brep> FaceBreps = new List<Brep>();
    /// <summary>
    /// Filled only by BuildEdgeLines overrides; each call appends, so a second call adds every edge
    /// again.
    /// </summary>
    internal List<Line> EdgeLines = new List<Line>();
    /// <summary>
    /// Stored from the constructor argument; the subclasses compute their coordinates from the
    /// argument itself.
    /// </summary>
    internal double Size = 0;
    /// <summary>
    /// Stays null until BuildSolid gets a joined piece, and remains null if there are no faces or
    /// joining returns nothing.
    /// </summary>
    internal Brep ResultBrep = null;
    /// <summary>
    /// Starts at the origin, where all the shapes here are centred, and is moved only by
    /// TransformGeometry.
    /// </summary>
    internal Point3d CenterPoint = default(Point3d);

    internal PolyhedronBase(double size) => Size = size;

    /// <summary>
    /// Even when ResultBrep stays null the edge lines are still built, so a failed solid still
    /// yields its edges.
    /// </summary>
    internal virtual Brep BuildSolid(double size, double tolerance)
    {
        if (FaceBreps.Count > 0)
        {
            // The join tolerance is 2.1 times the model tolerance, so 0.01 gives 0.021; if the
            // faces join into several pieces, only the first piece is kept.
            Brep[] joined = Brep.JoinBreps(FaceBreps, 2.1 * tolerance);
            if (joined != null && joined.Length != 0)
                ResultBrep = joined[0];
        }
        BuildEdgeLines();
        return ResultBrep;
    }

    /// <summary>
    /// The centre, the solid and the edges take the same transform so they stay in step; ResultBrep
    /// must be non-null here, since it is transformed directly.
    /// </summary>
    internal virtual void TransformGeometry(Transform xform)
    {
        CenterPoint.Transform(xform);
        ResultBrep.Transform(xform);
        int count = EdgeLines.Count;
        for (int i = 0; i < count; i++)
        {
            // Line is a struct, so the copy read from the list is transformed and then written
            // back; transforming the indexer result alone would change only a temporary copy.
            Line line = EdgeLines[i];
            line.Transform(xform);
            EdgeLines[i] = line;
        }
    }

    /// <summary>
    /// The base has no edges; overrides add theirs and then return this value. Solids that list
    /// their edges under the other name, CreateLining, are reached from here.
    /// </summary>
    internal virtual bool BuildEdgeLines()
    {
        return CreateLining();
    }

    /// <summary>
    /// Second name of the edge step, overridden by the solids in Geometry.cs; the base adds none.
    /// </summary>
    internal virtual bool CreateLining()
    {
        return false;
    }

    /// <summary>
    /// The vertices are taken in the order given as the outline of one face, the first point is
    /// repeated to close the polyline, and a planar brep is made from it. For the cube's {0,1,3,2}
    /// the outline runs (h,h,h), (h,h,-h), (h,-h,-h), (h,-h,h) and back, a square in the plane x =
    /// h. When no brep comes back, a message is printed and null is returned.
    /// </summary>
    protected Brep CreateFaceBrep(int[] indices)
    {
        // GetUpperBound(0) + 1 is the array length; an empty array fails at indices[0] a few lines
        // on.
        int count = indices.GetUpperBound(0) + 1;
        List<Point3d> points = new List<Point3d>(count);
        for (int i = 0; i < count; i++)
            points.Add(BasePoints[indices[i]]);
        points.Add(BasePoints[indices[0]]);
        PolylineCurve curve = new PolylineCurve(points);
        Brep[] breps = Brep.CreatePlanarBreps(new CurveList(new Curve[] { curve }));
        if (breps != null && breps.Length > 0)
            return breps[0];
        ZenviNia.valleBex.printMessage(StringTable.nqc(61311));
        return null;
    }
}

/// <summary>
/// Axis-aligned cube with edge length size; size 2 puts every corner at ±1 on each axis.
/// </summary>
internal class CubeBrep : PolyhedronBase
{
    internal CubeBrep(double size, double tolerance) : base(size)
    {
        double half = size / 2;
        BasePoints = new List<Point3d>();
        // Corner index bits give the signs: 4 means negative x, 2 negative y and 1 negative z, so
        // index 7 is (-half, -half, -half).
        BasePoints.Add(new Point3d(half, half, half));
        BasePoints.Add(new Point3d(half, half, -half));
        BasePoints.Add(new Point3d(half, -half, half));
        BasePoints.Add(new Point3d(half, -half, -half));
        BasePoints.Add(new Point3d(-half, half, half));
        BasePoints.Add(new Point3d(-half, half, -half));
        BasePoints.Add(new Point3d(-half, -half, half));
        BasePoints.Add(new Point3d(-half, -half, -half));
        FaceBreps = new List<Brep>(6);
        Brep face = CreateFaceBrep(new int[] { 0, 1, 3, 2 });
        // Only the first face is checked; if it fails, no faces are added, and BuildSolid leaves
        // ResultBrep null but still builds the edges.
        if (face != null)
        {
            FaceBreps.Add(face);
            FaceBreps.Add(CreateFaceBrep(new int[] { 0, 1, 5, 4 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 0, 2, 6, 4 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 1, 3, 7, 5 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 2, 3, 7, 6 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 4, 5, 7, 6 }));
        }
        base.BuildSolid(size, tolerance);
    }

    /// <summary>
    /// The twelve edges each join two corners whose indices differ by 4, 2 or 1, that is, in
    /// exactly one coordinate sign.
    /// </summary>
    internal override bool BuildEdgeLines()
    {
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[1]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[5], BasePoints[1]));
        EdgeLines.Add(new Line(BasePoints[5], BasePoints[4]));
        EdgeLines.Add(new Line(BasePoints[6], BasePoints[4]));
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[7], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[7], BasePoints[6]));
        EdgeLines.Add(new Line(BasePoints[7], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[6], BasePoints[2]));
        return base.BuildEdgeLines();
    }
}

/// <summary>
/// Cube with its corners cut off: eight triangles at the old corners and six octagons on the old
/// faces.
/// </summary>
internal class ChamferedCubeBrep : PolyhedronBase
{
    /// <summary>
    /// With c = ChamferFactor / 2 · size and d = size / 2, the octagon edge 2c and the cut edge
    /// √2·(d − c) both equal (√2 − 1)·size, so all edges match; size 2 gives c ≈ 0.414 and edges ≈
    /// 0.828.
    /// </summary>
    internal static double ChamferFactor = Math.Sqrt(2) - 1;

    internal ChamferedCubeBrep(double size, double tolerance) : base(size)
    {
        double c = ChamferFactor / 2 * size;
        double d = 0.5 * size;
        // The 24 points come in three blocks of eight, (±c,±d,±d), then (±d,±c,±d), then
        // (±d,±d,±c), with signs in the same order as CubeBrep, so indices i, i+8 and i+16 lie
        // around the same cube corner.
        BasePoints.Add(new Point3d(c, d, d));
        BasePoints.Add(new Point3d(c, d, -d));
        BasePoints.Add(new Point3d(c, -d, d));
        BasePoints.Add(new Point3d(c, -d, -d));
        BasePoints.Add(new Point3d(-c, d, d));
        BasePoints.Add(new Point3d(-c, d, -d));
        BasePoints.Add(new Point3d(-c, -d, d));
        BasePoints.Add(new Point3d(-c, -d, -d));
        BasePoints.Add(new Point3d(d, c, d));
        BasePoints.Add(new Point3d(d, c, -d));
        BasePoints.Add(new Point3d(d, -c, d));
        BasePoints.Add(new Point3d(d, -c, -d));
        BasePoints.Add(new Point3d(-d, c, d));
        BasePoints.Add(new Point3d(-d, c, -d));
        BasePoints.Add(new Point3d(-d, -c, d));
        BasePoints.Add(new Point3d(-d, -c, -d));
        BasePoints.Add(new Point3d(d, d, c));
        BasePoints.Add(new Point3d(d, d, -c));
        BasePoints.Add(new Point3d(d, -d, c));
        BasePoints.Add(new Point3d(d, -d, -c));
        BasePoints.Add(new Point3d(-d, d, c));
        BasePoints.Add(new Point3d(-d, d, -c));
        BasePoints.Add(new Point3d(-d, -d, c));
        BasePoints.Add(new Point3d(-d, -d, -c));
        FaceBreps = new List<Brep>(12);
        // Each triangle is i, i+8, i+16 in some order ({0,8,16} at the +x+y+z corner, {3,19,11} at
        // +x−y−z); each octagon lists the eight points of one cube face in order around it.
        Brep face = CreateFaceBrep(new int[] { 0, 8, 16 });
        if (face != null)
        {
            FaceBreps.Add(face);
            FaceBreps.Add(CreateFaceBrep(new int[] { 0, 4, 20, 21, 5, 1, 17, 16 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 0, 4, 12, 14, 6, 2, 10, 8 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 1, 9, 17 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 1, 5, 13, 15, 7, 3, 11, 9 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 2, 10, 18 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 2, 6, 22, 23, 7, 3, 19, 18 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 3, 19, 11 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 4, 12, 20 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 5, 13, 21 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 6, 14, 22 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 7, 15, 23 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 8, 10, 18, 19, 11, 9, 17, 16 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 12, 14, 22, 23, 15, 13, 21, 20 }));
        }
        base.BuildSolid(size, tolerance);
    }

    /// <summary>
    /// Each segment joins two points that are neighbours on one of the face outlines listed in the
    /// constructor.
    /// </summary>
    internal override bool BuildEdgeLines()
    {
        EdgeLines.Add(new Line(BasePoints[0], BasePoints[8]));
        EdgeLines.Add(new Line(BasePoints[8], BasePoints[16]));
        EdgeLines.Add(new Line(BasePoints[0], BasePoints[16]));
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[20], BasePoints[4]));
        EdgeLines.Add(new Line(BasePoints[21], BasePoints[20]));
        EdgeLines.Add(new Line(BasePoints[21], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[5], BasePoints[1]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[17]));
        EdgeLines.Add(new Line(BasePoints[17], BasePoints[16]));
        EdgeLines.Add(new Line(BasePoints[0], BasePoints[16]));
        EdgeLines.Add(new Line(BasePoints[12], BasePoints[4]));
        EdgeLines.Add(new Line(BasePoints[14], BasePoints[12]));
        EdgeLines.Add(new Line(BasePoints[14], BasePoints[6]));
        EdgeLines.Add(new Line(BasePoints[6], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[10]));
        EdgeLines.Add(new Line(BasePoints[10], BasePoints[8]));
        EdgeLines.Add(new Line(BasePoints[0], BasePoints[8]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[9]));
        EdgeLines.Add(new Line(BasePoints[9], BasePoints[17]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[17]));
        EdgeLines.Add(new Line(BasePoints[13], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[15], BasePoints[13]));
        EdgeLines.Add(new Line(BasePoints[15], BasePoints[7]));
        EdgeLines.Add(new Line(BasePoints[7], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[11]));
        EdgeLines.Add(new Line(BasePoints[11], BasePoints[9]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[9]));
        EdgeLines.Add(new Line(BasePoints[18], BasePoints[10]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[18]));
        EdgeLines.Add(new Line(BasePoints[22], BasePoints[6]));
        EdgeLines.Add(new Line(BasePoints[23], BasePoints[22]));
        EdgeLines.Add(new Line(BasePoints[23], BasePoints[7]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[19]));
        EdgeLines.Add(new Line(BasePoints[19], BasePoints[18]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[18]));
        EdgeLines.Add(new Line(BasePoints[19], BasePoints[11]));
        EdgeLines.Add(new Line(BasePoints[12], BasePoints[20]));
        EdgeLines.Add(new Line(BasePoints[13], BasePoints[21]));
        EdgeLines.Add(new Line(BasePoints[22], BasePoints[14]));
        EdgeLines.Add(new Line(BasePoints[23], BasePoints[15]));
        return base.BuildEdgeLines();
    }
}

/// <summary>
/// Tetrahedron with its four corners cut off, giving four triangles and four hexagons.
/// </summary>
internal class TruncatedTetrahedronBrep : PolyhedronBase
{
    internal TruncatedTetrahedronBrep(double size, double tolerance) : base(size)
    {
        // The 12 points are the arrangements of (d,c,c) with zero or two coordinates negated,
        // three per cut corner; with c = size/6 and d = size/2 every edge is √2·size/3, so size 3
        // gives edges of about 1.414.
        double c = size / 6;
        double d = size / 2;
        BasePoints.Add(new Point3d(d, c, c));
        BasePoints.Add(new Point3d(c, d, c));
        BasePoints.Add(new Point3d(c, c, d));
        BasePoints.Add(new Point3d(-d, -c, c));
        BasePoints.Add(new Point3d(-c, -d, c));
        BasePoints.Add(new Point3d(-c, -c, d));
        BasePoints.Add(new Point3d(-d, c, -c));
        BasePoints.Add(new Point3d(-c, d, -c));
        BasePoints.Add(new Point3d(-c, c, -d));
        BasePoints.Add(new Point3d(d, -c, -c));
        BasePoints.Add(new Point3d(c, -d, -c));
        BasePoints.Add(new Point3d(c, -c, -d));
        // The first four faces are the triangles, one per group of three points; each hexagon then
        // takes two points from each of three groups, for example {0,1,7,8,11,9}.
        Brep face = CreateFaceBrep(new int[] { 0, 1, 2 });
        if (face != null)
        {
            FaceBreps.Add(face);
            FaceBreps.Add(CreateFaceBrep(new int[] { 3, 4, 5 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 6, 7, 8 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 9, 10, 11 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 0, 1, 7, 8, 11, 9 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 0, 2, 5, 4, 10, 9 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 1, 2, 5, 3, 6, 7 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 3, 4, 10, 11, 8, 6 }));
        }
        base.BuildSolid(size, tolerance);
    }

    /// <summary>
    /// The 18 edges are the three sides of each of the four triangles, then six that each join
    /// points from two different groups.
    /// </summary>
    internal override bool BuildEdgeLines()
    {
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[1]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[4]));
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[6], BasePoints[7]));
        EdgeLines.Add(new Line(BasePoints[8], BasePoints[7]));
        EdgeLines.Add(new Line(BasePoints[6], BasePoints[8]));
        EdgeLines.Add(new Line(BasePoints[10], BasePoints[9]));
        EdgeLines.Add(new Line(BasePoints[10], BasePoints[11]));
        EdgeLines.Add(new Line(BasePoints[11], BasePoints[9]));
        EdgeLines.Add(new Line(BasePoints[7], BasePoints[1]));
        EdgeLines.Add(new Line(BasePoints[8], BasePoints[11]));
        EdgeLines.Add(new Line(BasePoints[9], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[5], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[10]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[6]));
        return base.BuildEdgeLines();
    }
}

/// <summary>
/// Solid with 24 vertices, eight hexagonal faces and six square faces, all edges √2·size/4 long;
/// size 4 gives d = 1, e = 2 and edges of about 1.414.
/// </summary>
internal class RhombicShapeBrep : PolyhedronBase
{
    internal RhombicShapeBrep(double size, double tolerance) : base(size)
    {
        // Since c is zero, the points are every arrangement of 0, ±d and ±e over the axes: six
        // blocks of four sign choices, grouped by which axis holds 0 and which holds e.
        double c = 0;
        double d = 0.25 * size;
        double e = size * 0.5;
        BasePoints = new List<Point3d>();
        BasePoints.Add(new Point3d(c, d, e));
        BasePoints.Add(new Point3d(c, d, -e));
        BasePoints.Add(new Point3d(c, -d, e));
        BasePoints.Add(new Point3d(c, -d, -e));
        BasePoints.Add(new Point3d(c, e, d));
        BasePoints.Add(new Point3d(c, e, -d));
        BasePoints.Add(new Point3d(c, -e, d));
        BasePoints.Add(new Point3d(c, -e, -d));
        BasePoints.Add(new Point3d(d, c, e));
        BasePoints.Add(new Point3d(d, c, -e));
        BasePoints.Add(new Point3d(-d, c, e));
        BasePoints.Add(new Point3d(-d, c, -e));
        BasePoints.Add(new Point3d(e, c, d));
        BasePoints.Add(new Point3d(e, c, -d));
        BasePoints.Add(new Point3d(-e, c, d));
        BasePoints.Add(new Point3d(-e, c, -d));
        BasePoints.Add(new Point3d(d, e, c));
        BasePoints.Add(new Point3d(d, -e, c));
        BasePoints.Add(new Point3d(-d, e, c));
        BasePoints.Add(new Point3d(-d, -e, c));
        BasePoints.Add(new Point3d(e, d, c));
        BasePoints.Add(new Point3d(e, -d, c));
        BasePoints.Add(new Point3d(-e, d, c));
        BasePoints.Add(new Point3d(-e, -d, c));
        // Each hexagon lies in one octant, for example {0,4,16,20,12,8} in the all-positive one,
        // and each square is centred on an axis end, for example {0,8,2,10} on +z.
        FaceBreps = new List<Brep>(12);
        Brep face = CreateFaceBrep(new int[] { 0, 4, 16, 20, 12, 8 });
        if (face != null)
        {
            FaceBreps.Add(face);
            FaceBreps.Add(CreateFaceBrep(new int[] { 0, 4, 18, 22, 14, 10 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 0, 8, 2, 10 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 1, 5, 16, 20, 13, 9 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 1, 5, 18, 22, 15, 11 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 1, 9, 3, 11 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 2, 6, 17, 21, 12, 8 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 2, 6, 19, 23, 14, 10 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 3, 7, 17, 21, 13, 9 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 3, 7, 19, 23, 15, 11 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 4, 16, 5, 18 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 6, 17, 7, 19 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 12, 20, 13, 21 }));
            FaceBreps.Add(CreateFaceBrep(new int[] { 14, 22, 15, 23 }));
        }
        base.BuildSolid(size, tolerance);
    }

    /// <summary>
    /// The 36 edges are added once each, and every vertex gets three; with 24 vertices and 14 faces
    /// this gives the Euler count 24 − 36 + 14 = 2.
    /// </summary>
    internal override bool BuildEdgeLines()
    {
        EdgeLines.Add(new Line(BasePoints[0], BasePoints[4]));
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[16]));
        EdgeLines.Add(new Line(BasePoints[16], BasePoints[20]));
        EdgeLines.Add(new Line(BasePoints[12], BasePoints[20]));
        EdgeLines.Add(new Line(BasePoints[8], BasePoints[12]));
        EdgeLines.Add(new Line(BasePoints[0], BasePoints[8]));
        EdgeLines.Add(new Line(BasePoints[18], BasePoints[4]));
        EdgeLines.Add(new Line(BasePoints[22], BasePoints[18]));
        EdgeLines.Add(new Line(BasePoints[14], BasePoints[22]));
        EdgeLines.Add(new Line(BasePoints[14], BasePoints[10]));
        EdgeLines.Add(new Line(BasePoints[10], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[8]));
        EdgeLines.Add(new Line(BasePoints[10], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[5], BasePoints[16]));
        EdgeLines.Add(new Line(BasePoints[13], BasePoints[20]));
        EdgeLines.Add(new Line(BasePoints[9], BasePoints[13]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[9]));
        EdgeLines.Add(new Line(BasePoints[18], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[15], BasePoints[22]));
        EdgeLines.Add(new Line(BasePoints[15], BasePoints[11]));
        EdgeLines.Add(new Line(BasePoints[11], BasePoints[1]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[9]));
        EdgeLines.Add(new Line(BasePoints[11], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[6], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[6], BasePoints[17]));
        EdgeLines.Add(new Line(BasePoints[17], BasePoints[21]));
        EdgeLines.Add(new Line(BasePoints[21], BasePoints[12]));
        EdgeLines.Add(new Line(BasePoints[19], BasePoints[6]));
        EdgeLines.Add(new Line(BasePoints[23], BasePoints[19]));
        EdgeLines.Add(new Line(BasePoints[7], BasePoints[17]));
        EdgeLines.Add(new Line(BasePoints[19], BasePoints[7]));
        EdgeLines.Add(new Line(BasePoints[7], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[21], BasePoints[13]));
        EdgeLines.Add(new Line(BasePoints[23], BasePoints[14]));
        EdgeLines.Add(new Line(BasePoints[23], BasePoints[15]));
        return base.BuildEdgeLines();
    }
}
