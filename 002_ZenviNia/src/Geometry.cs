/*
 * Builds several fixed polyhedra as Rhino geometry, each as a PolyhedronBase subclass. Each
 * shape's constructor fills BasePoints with vertices scaled by edgeLength and builds one Brep per
 * face from index lists into BasePoints through CreateFaceBrep. It then calls BuildSolid with both
 * lengths. The first face acts as a gate: if CreateFaceBrep returns null for it, no later faces
 * are added, but BuildSolid still runs. Each CreateLining override appends Lines between
 * BasePoints entries to EdgeLines, so BasePoints must already hold that shape's vertices in
 * constructor order; some overrides then defer to the base CreateLining and others return true
 * directly.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

/// <summary>
/// A solid with 48 vertices and 26 faces (6 octagons, 12 squares, 8 hexagons), whose coordinates
/// are every signed permutation of three half-lengths.
/// </summary>
class TruncatedCuboctahedron2 : PolyhedronBase
{
    /// <summary>
    /// The three half-lengths stand in the ratio 1 : 1+√2 : 1+√8, with the long one fixed at
    /// edgeLength/2, so the solid spans a cube of side edgeLength. For edgeLength 1: short =
    /// 1/3.828/2 ≈ 0.1306, medium = 2.414/3.828/2 ≈ 0.3153, long = 0.5. The real edges are then 2 ×
    /// short ≈ 0.261, for example between points 0 (S,M,L) and 4 (−S,M,L), or between 0 and 16
    /// (M,S,L), which are √2·(M−S) ≈ 0.261 apart.
    /// </summary>
    internal TruncatedCuboctahedron2(double edgeLength, double sideLength)
      : base(edgeLength)
    {
        ShortHalfEdge = edgeLength / OnePlusSqrt8 / 2.0;
        MediumHalfEdge = OnePlusSqrt2 * edgeLength / OnePlusSqrt8 / 2.0;
        LongHalfEdge = edgeLength / 2.0;

        // alpha, beta and gamma are reused as the x, y and z magnitudes; the six assignment groups
        // below give the six orderings of (short, medium, long), each expanded to eight sign
        // combinations.
        double alpha = ShortHalfEdge;
        double beta = MediumHalfEdge;
        double gamma = LongHalfEdge;

        // Replaces any list from the base constructor. Within each block of eight, the signs count
        // like binary with minus as 1: index = 8·block + 4·(x<0) + 2·(y<0) + (z<0). Block 0
        // (indices 0–7) is (S,M,L). Every face and edge index below depends on this order.
        BasePoints = new List<Point3d>();
        BasePoints.Add(new Point3d(alpha, beta, gamma));
        BasePoints.Add(new Point3d(alpha, beta, -gamma));
        BasePoints.Add(new Point3d(alpha, -beta, gamma));
        BasePoints.Add(new Point3d(alpha, -beta, -gamma));
        BasePoints.Add(new Point3d(-alpha, beta, gamma));
        BasePoints.Add(new Point3d(-alpha, beta, -gamma));
        BasePoints.Add(new Point3d(-alpha, -beta, gamma));
        BasePoints.Add(new Point3d(-alpha, -beta, -gamma));

        // Block 1, indices 8–15: x short, y long, z medium.
        beta = LongHalfEdge;
        gamma = MediumHalfEdge;

        BasePoints.Add(new Point3d(alpha, beta, gamma));
        BasePoints.Add(new Point3d(alpha, beta, -gamma));
        BasePoints.Add(new Point3d(alpha, -beta, gamma));
        BasePoints.Add(new Point3d(alpha, -beta, -gamma));
        BasePoints.Add(new Point3d(-alpha, beta, gamma));
        BasePoints.Add(new Point3d(-alpha, beta, -gamma));
        BasePoints.Add(new Point3d(-alpha, -beta, gamma));
        BasePoints.Add(new Point3d(-alpha, -beta, -gamma));

        // Block 2, indices 16–23: x medium, y short, z long.
        alpha = MediumHalfEdge;
        beta = ShortHalfEdge;
        gamma = LongHalfEdge;

        BasePoints.Add(new Point3d(alpha, beta, gamma));
        BasePoints.Add(new Point3d(alpha, beta, -gamma));
        BasePoints.Add(new Point3d(alpha, -beta, gamma));
        BasePoints.Add(new Point3d(alpha, -beta, -gamma));
        BasePoints.Add(new Point3d(-alpha, beta, gamma));
        BasePoints.Add(new Point3d(-alpha, beta, -gamma));
        BasePoints.Add(new Point3d(-alpha, -beta, gamma));
        BasePoints.Add(new Point3d(-alpha, -beta, -gamma));

        // Block 3, indices 24–31: x medium, y long, z short.
        beta = LongHalfEdge;
        gamma = ShortHalfEdge;

        BasePoints.Add(new Point3d(alpha, beta, gamma));
        BasePoints.Add(new Point3d(alpha, beta, -gamma));
        BasePoints.Add(new Point3d(alpha, -beta, gamma));
        BasePoints.Add(new Point3d(alpha, -beta, -gamma));
        BasePoints.Add(new Point3d(-alpha, beta, gamma));
        BasePoints.Add(new Point3d(-alpha, beta, -gamma));
        BasePoints.Add(new Point3d(-alpha, -beta, gamma));
        BasePoints.Add(new Point3d(-alpha, -beta, -gamma));

        // Block 4, indices 32–39: x long, y short, z medium.
        alpha = LongHalfEdge;
        beta = ShortHalfEdge;
        gamma = MediumHalfEdge;

        BasePoints.Add(new Point3d(alpha, beta, gamma));
        BasePoints.Add(new Point3d(alpha, beta, -gamma));
        BasePoints.Add(new Point3d(alpha, -beta, gamma));
        BasePoints.Add(new Point3d(alpha, -beta, -gamma));
        BasePoints.Add(new Point3d(-alpha, beta, gamma));
        BasePoints.Add(new Point3d(-alpha, beta, -gamma));
        BasePoints.Add(new Point3d(-alpha, -beta, gamma));
        BasePoints.Add(new Point3d(-alpha, -beta, -gamma));

        // Block 5, indices 40–47: x long, y medium, z short.
        beta = MediumHalfEdge;
        gamma = ShortHalfEdge;

        BasePoints.Add(new Point3d(alpha, beta, gamma));
        BasePoints.Add(new Point3d(alpha, beta, -gamma));
        BasePoints.Add(new Point3d(alpha, -beta, gamma));
        BasePoints.Add(new Point3d(alpha, -beta, -gamma));
        BasePoints.Add(new Point3d(-alpha, beta, gamma));
        BasePoints.Add(new Point3d(-alpha, beta, -gamma));
        BasePoints.Add(new Point3d(-alpha, -beta, gamma));
        BasePoints.Add(new Point3d(-alpha, -beta, -gamma));

        // The 26 faces include six octagons, one in each plane where a coordinate is ±long. For
        // example, the first has z = +long from blocks 0 and 2, and {8,12,28,29,13,9,25,24} has y
        // = +long. The four-point lists are squares and the six-point lists are hexagons.
        FaceBreps = new List<Brep>(12);
        // Only this first octagon is checked. If it comes back null, FaceBreps stays empty, none
        // of the other faces are tried, and BuildSolid still runs. Later results are added as
        // returned.
        Brep face = CreateFaceBrep(new[] { 0, 4, 20, 22, 6, 2, 18, 16 });
        if (face != null)
        {
            FaceBreps.Add(face);
            FaceBreps.Add(CreateFaceBrep(new[] { 0, 4, 12, 8 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 0, 8, 24, 40, 32, 16 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 1, 5, 21, 23, 7, 3, 19, 17 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 1, 5, 13, 9 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 1, 9, 25, 41, 33, 17 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 2, 6, 14, 10 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 2, 10, 26, 42, 34, 18 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 3, 7, 15, 11 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 3, 11, 27, 43, 35, 19 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 4, 12, 28, 44, 36, 20 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 5, 13, 29, 45, 37, 21 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 6, 14, 30, 46, 38, 22 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 7, 15, 31, 47, 39, 23 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 8, 12, 28, 29, 13, 9, 25, 24 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 10, 14, 30, 31, 15, 11, 27, 26 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 16, 18, 34, 32 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 17, 19, 35, 33 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 20, 22, 38, 36 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 21, 23, 39, 37 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 24, 25, 41, 40 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 26, 27, 43, 42 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 28, 29, 45, 44 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 30, 31, 47, 46 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 32, 34, 42, 43, 35, 33, 41, 40 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 36, 38, 46, 47, 39, 37, 45, 44 }));
        }
        BuildSolid(edgeLength, sideLength);
    }

    #region override
    /// <summary>
    /// Appends 72 lines and returns whatever base.CreateLining returns. The opening run works face
    /// by face around point 0: the eight sides of the z = +long octagon, then the two new sides of
    /// square {0,4,12,8}, then the four new sides of hexagon {0,8,24,40,32,16}. A side already
    /// listed is not repeated within that run.
    /// </summary>
    internal override bool CreateLining()
    {
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[20], BasePoints[4]));
        EdgeLines.Add(new Line(BasePoints[22], BasePoints[20]));
        EdgeLines.Add(new Line(BasePoints[22], BasePoints[6]));
        EdgeLines.Add(new Line(BasePoints[6], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[18]));
        EdgeLines.Add(new Line(BasePoints[18], BasePoints[16]));
        EdgeLines.Add(new Line(BasePoints[0], BasePoints[16]));
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[12]));
        EdgeLines.Add(new Line(BasePoints[12], BasePoints[8]));
        EdgeLines.Add(new Line(BasePoints[0], BasePoints[8]));
        EdgeLines.Add(new Line(BasePoints[8], BasePoints[24]));
        EdgeLines.Add(new Line(BasePoints[24], BasePoints[40]));
        EdgeLines.Add(new Line(BasePoints[32], BasePoints[40]));
        EdgeLines.Add(new Line(BasePoints[16], BasePoints[32]));
        EdgeLines.Add(new Line(BasePoints[5], BasePoints[1]));
        EdgeLines.Add(new Line(BasePoints[21], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[23], BasePoints[21]));
        EdgeLines.Add(new Line(BasePoints[23], BasePoints[7]));
        EdgeLines.Add(new Line(BasePoints[7], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[19]));
        EdgeLines.Add(new Line(BasePoints[19], BasePoints[17]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[17]));
        EdgeLines.Add(new Line(BasePoints[5], BasePoints[13]));
        EdgeLines.Add(new Line(BasePoints[13], BasePoints[9]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[9]));
        EdgeLines.Add(new Line(BasePoints[9], BasePoints[25]));
        EdgeLines.Add(new Line(BasePoints[25], BasePoints[41]));
        EdgeLines.Add(new Line(BasePoints[33], BasePoints[41]));
        EdgeLines.Add(new Line(BasePoints[17], BasePoints[33]));
        EdgeLines.Add(new Line(BasePoints[14], BasePoints[6]));
        EdgeLines.Add(new Line(BasePoints[14], BasePoints[10]));
        EdgeLines.Add(new Line(BasePoints[10], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[10], BasePoints[26]));
        EdgeLines.Add(new Line(BasePoints[26], BasePoints[42]));
        EdgeLines.Add(new Line(BasePoints[42], BasePoints[34]));
        EdgeLines.Add(new Line(BasePoints[18], BasePoints[34]));
        EdgeLines.Add(new Line(BasePoints[15], BasePoints[7]));
        EdgeLines.Add(new Line(BasePoints[15], BasePoints[11]));
        EdgeLines.Add(new Line(BasePoints[11], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[11], BasePoints[27]));
        EdgeLines.Add(new Line(BasePoints[27], BasePoints[43]));
        EdgeLines.Add(new Line(BasePoints[43], BasePoints[35]));
        EdgeLines.Add(new Line(BasePoints[19], BasePoints[35]));
        EdgeLines.Add(new Line(BasePoints[28], BasePoints[12]));
        EdgeLines.Add(new Line(BasePoints[44], BasePoints[28]));
        EdgeLines.Add(new Line(BasePoints[36], BasePoints[44]));
        EdgeLines.Add(new Line(BasePoints[36], BasePoints[20]));
        EdgeLines.Add(new Line(BasePoints[29], BasePoints[13]));
        EdgeLines.Add(new Line(BasePoints[45], BasePoints[29]));
        EdgeLines.Add(new Line(BasePoints[37], BasePoints[45]));
        EdgeLines.Add(new Line(BasePoints[37], BasePoints[21]));
        EdgeLines.Add(new Line(BasePoints[14], BasePoints[30]));
        EdgeLines.Add(new Line(BasePoints[46], BasePoints[30]));
        EdgeLines.Add(new Line(BasePoints[46], BasePoints[38]));
        EdgeLines.Add(new Line(BasePoints[38], BasePoints[22]));
        EdgeLines.Add(new Line(BasePoints[31], BasePoints[15]));
        EdgeLines.Add(new Line(BasePoints[47], BasePoints[31]));
        EdgeLines.Add(new Line(BasePoints[47], BasePoints[39]));
        EdgeLines.Add(new Line(BasePoints[39], BasePoints[23]));
        EdgeLines.Add(new Line(BasePoints[29], BasePoints[28]));
        EdgeLines.Add(new Line(BasePoints[24], BasePoints[25]));
        EdgeLines.Add(new Line(BasePoints[31], BasePoints[30]));
        EdgeLines.Add(new Line(BasePoints[26], BasePoints[27]));
        EdgeLines.Add(new Line(BasePoints[34], BasePoints[32]));
        EdgeLines.Add(new Line(BasePoints[35], BasePoints[33]));
        EdgeLines.Add(new Line(BasePoints[38], BasePoints[36]));
        EdgeLines.Add(new Line(BasePoints[39], BasePoints[37]));
        EdgeLines.Add(new Line(BasePoints[40], BasePoints[41]));
        EdgeLines.Add(new Line(BasePoints[42], BasePoints[43]));
        EdgeLines.Add(new Line(BasePoints[44], BasePoints[45]));
        EdgeLines.Add(new Line(BasePoints[46], BasePoints[47]));
        return base.CreateLining();
    }
    #endregion
    /// <summary>
    /// Shared ratios of about 3.828 and 2.414 that the constructor uses to derive the short and
    /// medium half-lengths.
    /// </summary>
    internal static double OnePlusSqrt8 = 1.0 + Math.Sqrt(8.0);
    internal static double OnePlusSqrt2 = 1.0 + Math.Sqrt(2.0);
    /// <summary>
    /// Set once in the constructor; these are the three coordinate magnitudes used for every
    /// vertex, e.g. about 0.1306, 0.3153 and 0.5 times edgeLength.
    /// </summary>
    internal double ShortHalfEdge;
    internal double MediumHalfEdge;
    internal double LongHalfEdge;
}
/// <summary>
/// A solid with 12 vertices and 14 faces: six squares and eight triangles.
/// </summary>
class Cuboctahedron2 : PolyhedronBase
{
    /// <summary>
    /// a stays 0 and a1 = a2 = edgeLength/2, so each vertex has one zero coordinate and two
    /// coordinates of ±edgeLength/2. Neighbours such as 0 (0,h,h) and 4 (h,0,h) lie √2·h apart, so
    /// edgeLength 2 gives edges of about 1.414. The while(true) runs once, and its break lets a
    /// null first face skip the rest.
    /// </summary>
    internal Cuboctahedron2(double edgeLength, double sideLength)
      : base(edgeLength)
    {
        double a = 0.0;
        while (true)
        {
            double a1 = 0.5 * edgeLength;
            double a2 = edgeLength * 0.5;
            // Indices 0–3 have x = 0, 4–7 have y = 0, and 8–11 have z = 0. Within each group, the
            // two nonzero coordinates take the signs (+,+), (+,−), (−,+), (−,−) in that order.
            BasePoints = new List<Point3d>();
            BasePoints.Add(new Point3d(a, a1, a2));
            BasePoints.Add(new Point3d(a, a1, -a2));
            BasePoints.Add(new Point3d(a, -a1, a2));
            BasePoints.Add(new Point3d(a, -a1, -a2));
            BasePoints.Add(new Point3d(a1, a, a2));
            BasePoints.Add(new Point3d(a1, a, -a2));
            BasePoints.Add(new Point3d(-a1, a, a2));
            BasePoints.Add(new Point3d(-a1, a, -a2));
            BasePoints.Add(new Point3d(a1, a2, a));
            BasePoints.Add(new Point3d(a1, -a2, a));
            BasePoints.Add(new Point3d(-a1, a2, a));
            BasePoints.Add(new Point3d(-a1, -a2, a));
            // Each square lies where one coordinate is ±edgeLength/2; for example, {0,8,1,10} has
            // y = +h. Each triangle, such as {0,4,8}, sits in one octant.
            FaceBreps = new List<Brep>(12);
            // The z = +h square; a null here leaves FaceBreps empty before BuildSolid.
            Brep face = CreateFaceBrep(new[] { 0, 4, 2, 6 });
            if (face == null) break;
            FaceBreps.Add(face);
            FaceBreps.Add(CreateFaceBrep(new[] { 0, 4, 8 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 0, 6, 10 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 0, 8, 1, 10 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 1, 5, 3, 7 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 1, 5, 8 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 1, 7, 10 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 2, 4, 9 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 2, 6, 11 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 2, 9, 3, 11 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 3, 5, 9 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 3, 7, 11 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 4, 8, 5, 9 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 6, 11, 7, 10 }));
            break;
        }
        BuildSolid(edgeLength, sideLength);
    }

    #region override
    /// <summary>
    /// Appends 24 lines in three runs of eight. The first run covers the sides of the z = +h square
    /// and the triangle sides from it to points 8 and 10. The second does the same for the z = −h
    /// square. The third holds the eight lines through points 9 and 11. The method then returns
    /// base.CreateLining().
    /// </summary>
    internal override bool CreateLining()
    {
        EdgeLines.Add(new Line(BasePoints[0], BasePoints[4]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[4]));
        EdgeLines.Add(new Line(BasePoints[6], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[6], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[8]));
        EdgeLines.Add(new Line(BasePoints[0], BasePoints[8])); 
        EdgeLines.Add(new Line(BasePoints[6], BasePoints[10]));
        EdgeLines.Add(new Line(BasePoints[10], BasePoints[0]));

        EdgeLines.Add(new Line(BasePoints[1], BasePoints[8]));
        EdgeLines.Add(new Line(BasePoints[10], BasePoints[1]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[7], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[7], BasePoints[1])); 
        EdgeLines.Add(new Line(BasePoints[5], BasePoints[8]));
        EdgeLines.Add(new Line(BasePoints[7], BasePoints[10]));

        EdgeLines.Add(new Line(BasePoints[9], BasePoints[4]));
        EdgeLines.Add(new Line(BasePoints[9], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[11], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[11], BasePoints[6]));
        EdgeLines.Add(new Line(BasePoints[11], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[9]));
        EdgeLines.Add(new Line(BasePoints[9], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[11], BasePoints[7]));
        return base.CreateLining();
    }
    #endregion
}
/// <summary>
/// A regular tetrahedron with a second tetrahedron capping one face, which gives five vertices and
/// six triangular faces.
/// </summary>
class SquarePyramid : PolyhedronBase
{
    /// <summary>
    /// Appends to BasePoints and FaceBreps without replacing them, so it relies on base(edgeLength)
    /// having created both lists, and on BasePoints starting empty for the indices below to hold.
    /// </summary>
    internal SquarePyramid(double edgeLength, double sideLength)
      : base(edgeLength)
    {
        // a is the half-side of a cube whose alternate corners become points 0–3, giving edges of
        // 2√2·a (about 2.83 for edgeLength 1). With edgeLength 3, h is about 5, so point 4 is (5,
        // 5, −5).
        double a = edgeLength;
        double h = edgeLength * 1.6666666666666665;
        while (true)
        {
            BasePoints.Add(new Point3d(a, a, a));
            BasePoints.Add(new Point3d(-a, -a, a));
            BasePoints.Add(new Point3d(-a, a, -a));
            BasePoints.Add(new Point3d(a, -a, -a));
            // Face {0,2,3} lies in the plane x + y − z = a, and point 4 gives 3h ≈ 5a, so it sits
            // outside that face on its central axis. It is about 2√2·a from points 0, 2 and 3,
            // which matches the tetrahedron's edges.
            BasePoints.Add(new Point3d(h, h, -h));
            // Three faces meet at vertex 1 and three join vertex 4 to the sides of {0,2,3}. Face
            // {0,2,3} itself is never built, so it is left inside the solid.
            Brep face = CreateFaceBrep(new[] { 0, 1, 2 });
            if (face == null) break;
            FaceBreps.Add(face);
            FaceBreps.Add(CreateFaceBrep(new[] { 0, 1, 3 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 0, 2, 4 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 0, 3, 4 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 1, 2, 3 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 2, 3, 4 }));
            break;
        }
        BuildSolid(edgeLength, sideLength);
    }

    #region ovrride
    /// <summary>
    /// Nine lines: the six tetrahedron edges plus 0–4, 2–4 and 3–4. The sides of the unbuilt face
    /// {0,2,3} still appear because they bound the cap faces. The method then returns
    /// base.CreateLining().
    /// </summary>
    internal override bool CreateLining()
    {
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[0], BasePoints[4]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[1]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[4]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[4]));

        return base.CreateLining();
    }
    #endregion
}
/// <summary>
/// A regular octahedron of edge edgeLength, resting on a face, with opposite faces parallel to the
/// xy plane.
/// </summary>
class Octahedron : PolyhedronBase
{
    /// <summary>
    /// Points 0–2 form an equilateral triangle at height z, centred on the z axis since h = 2b, and
    /// points 3–5 are that triangle turned a half turn at −z. For edgeLength 1: a = 0.5, b ≈
    /// 0.2887, h ≈ 0.5774, z ≈ 0.4082. Points 1 and 2 are 2a = 1 apart, and 0 to 4 gives 0.25 +
    /// 0.0833 + 0.6667 = 1, so the slanted edges match too.
    /// </summary>
    internal Octahedron(double edgeLength, double sideLength)
      : base(edgeLength)
    {
        double a = edgeLength / 2;
        while (true)
        {
            double b = edgeLength * Math.Sqrt(3) / 6;
            double h = edgeLength * Math.Sqrt(3) / 3;
            double z = edgeLength * Math.Sqrt(2.0 / 3.0) / 2;
            BasePoints.Add(new Point3d(0, h, z));
            BasePoints.Add(new Point3d(-a, -b, z));
            BasePoints.Add(new Point3d(a, -b, z));
            BasePoints.Add(new Point3d(0, -h, -z));
            BasePoints.Add(new Point3d(-a, b, -z));
            BasePoints.Add(new Point3d(a, b, -z));
            // FaceBreps is replaced, but BasePoints is appended to, so BasePoints must start empty
            // from the base constructor for the indices to hold.
            FaceBreps = new List<Brep>(8);
            // Faces are top {0,1,2}, bottom {3,4,5}, and six slanted triangles. These alternate
            // between two top points with one bottom point and one top point with two bottom
            // points.
            Brep face = CreateFaceBrep(new[] { 0, 1, 2 });
            if (face == null) break;
            FaceBreps.Add(face);
            FaceBreps.Add(CreateFaceBrep(new[] { 0, 1, 4 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 1, 3, 4 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 1, 2, 3 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 2, 3, 5 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 0, 2, 5 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 0, 4, 5 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 3, 4, 5 }));
            break;
        }
        BuildSolid(edgeLength, sideLength);
    }
    #region override
    /// <summary>
    /// Appends the three top-triangle sides, the three bottom-triangle sides, then six slanted
    /// edges that zigzag between the two triangles, and returns base.CreateLining().
    /// </summary>
    internal override bool CreateLining()
    {
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[1]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[0], BasePoints[5]));
        return base.CreateLining();
    }
    #endregion
}
/// <summary>
/// Same vertices and faces as Octahedron; only the lining differs.
/// </summary>
class OctahedronAlternateEdges : Octahedron
{
    internal OctahedronAlternateEdges(double edgeLength, double sideLength)
      : base(edgeLength, sideLength)
    {
    }

    #region override
    /// <summary>
    /// Appends only the six slanted edges, which form the closed loop 0–4–1–3–2–5–0 around the
    /// middle, and leaves out the top and bottom triangle sides. It returns true without calling
    /// base.CreateLining, unlike Octahedron's version.
    /// </summary>
    internal override bool CreateLining()
    {
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[1]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[0], BasePoints[5]));
        return true;
    }
    #endregion
}
/// <summary>
/// A regular tetrahedron on alternate corners of a cube of half-side edgeLength, so its edges are
/// 2√2·edgeLength (about 2.83 for edgeLength 1).
/// </summary>
class Tetrahedron2 : PolyhedronBase
{
    /// <summary>
    /// Appends to BasePoints and FaceBreps as left by the base constructor. It relies on both lists
    /// existing and on BasePoints starting empty, since the faces index 0–3.
    /// </summary>
    internal Tetrahedron2(double edgeLength, double sideLength)
      : base(edgeLength)
    {
        double a = edgeLength;
        while (true)
        {
            BasePoints.Add(new Point3d(a, a, a));
            BasePoints.Add(new Point3d(-a, -a, a));
            BasePoints.Add(new Point3d(-a, a, -a));
            BasePoints.Add(new Point3d(a, -a, -a));
            Brep face = CreateFaceBrep(new[] { 0, 1, 2 });
            if (face == null) break;
            FaceBreps.Add(face);
            FaceBreps.Add(CreateFaceBrep(new[] { 0, 1, 3 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 0, 2, 3 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 1, 2, 3 }));
            break;
        }
        BuildSolid(edgeLength, sideLength);
    }

    #region ovrride
    /// <summary>
    /// Appends all six vertex pairs as lines and returns true without calling base.CreateLining.
    /// </summary>
    internal override bool CreateLining()
    {
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[0]));
        return true;
    }
    #endregion
}
/// <summary>
/// A solid with 20 vertices and 12 pentagonal faces.
/// </summary>
class Dodecahedron2 : PolyhedronBase
{
    /// <summary>
    /// Every coordinate is a fixed multiple of edgeLength, so the shape scales linearly; for
    /// edgeLength 10, a ≈ 1.575, d ≈ 2.100 and h ≈ 3.150. Points 0–7 have z &gt; 0, points 8–11 lie
    /// at z = 0, and points 12–19 mirror the upper ones below z = 0 (18 and 19 mirror 0 and 1, and
    /// 12–17 mirror 2–7).
    /// </summary>
    internal Dodecahedron2(double edgeLength, double sideLength)
      : base(edgeLength)
    {
        double a = 0.15749 * edgeLength;
        while (true)
        {
            double d = 0.209985 * edgeLength;
            double h = 0.31498 * edgeLength;
            BasePoints.Add(new Point3d(a, 0, h));
            BasePoints.Add(new Point3d(-a, 0, h));
            BasePoints.Add(new Point3d(d, d, d));
            BasePoints.Add(new Point3d(0, h, a));
            BasePoints.Add(new Point3d(-d, d, d));
            BasePoints.Add(new Point3d(-d, -d, d));
            BasePoints.Add(new Point3d(0, -h, a));
            BasePoints.Add(new Point3d(d, -d, d));
            BasePoints.Add(new Point3d(h, a, 0));
            BasePoints.Add(new Point3d(-h, a, 0));
            BasePoints.Add(new Point3d(-h, -a, 0));
            BasePoints.Add(new Point3d(h, -a, 0));
            BasePoints.Add(new Point3d(d, d, -d));
            BasePoints.Add(new Point3d(0, h, -a));
            BasePoints.Add(new Point3d(-d, d, -d));
            BasePoints.Add(new Point3d(-d, -d, -d));
            BasePoints.Add(new Point3d(0, -h, -a));
            BasePoints.Add(new Point3d(d, -d, -d));
            BasePoints.Add(new Point3d(a, 0, -h));
            BasePoints.Add(new Point3d(-a, 0, -h));
            // Faces run from the top pentagon {0,2,3,4,1} down to the bottom one {15,19,18,17,16}.
            // The first list walks its five points in order around the pentagon: 0–2, 2–3, 3–4,
            // 4–1, 1–0.
            FaceBreps = new List<Brep>(12);
            // A null here skips the other eleven faces, but BuildSolid still runs.
            Brep face = CreateFaceBrep(new[] { 0, 2, 3, 4, 1 });
            if (face == null) break;
            FaceBreps.Add(face);
            FaceBreps.Add(CreateFaceBrep(new[] { 0, 2, 8, 11, 7 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 0, 1, 5, 6, 7 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 1, 4, 9, 10, 5 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 2, 8, 12, 13, 3 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 3, 13, 14, 9, 4 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 5, 10, 15, 16, 6 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 6, 16, 17, 11, 7 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 8, 11, 17, 18, 12 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 9, 14, 19, 15, 10 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 12, 18, 19, 14, 13 }));
            FaceBreps.Add(CreateFaceBrep(new[] { 15, 19, 18, 17, 16 }));
            break;
        }
        BuildSolid(edgeLength, sideLength);
    }
    #region override
    /// <summary>
    /// Appends 30 lines, starting with the five sides of the top pentagon, and returns true without
    /// calling base.CreateLining.
    /// </summary>
    internal override bool CreateLining()
    {
        EdgeLines.Add(new Line(BasePoints[0], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[3], BasePoints[2]));
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[4], BasePoints[1]));
        EdgeLines.Add(new Line(BasePoints[1], BasePoints[0]));
        EdgeLines.Add(new Line(BasePoints[2], BasePoints[8]));
        EdgeLines.Add(new Line(BasePoints[11], BasePoints[8]));
        EdgeLines.Add(new Line(BasePoints[7], BasePoints[11]));
        EdgeLines.Add(new Line(BasePoints[0], BasePoints[7]));
        EdgeLines.Add(new Line(BasePoints[5], BasePoints[1]));
        EdgeLines.Add(new Line(BasePoints[5], BasePoints[6]));
        EdgeLines.Add(new Line(BasePoints[6], BasePoints[7]));
        EdgeLines.Add(new Line(BasePoints[9], BasePoints[4]));
        EdgeLines.Add(new Line(BasePoints[10], BasePoints[9]));
        EdgeLines.Add(new Line(BasePoints[10], BasePoints[5]));
        EdgeLines.Add(new Line(BasePoints[12], BasePoints[8]));
        EdgeLines.Add(new Line(BasePoints[13], BasePoints[12]));
        EdgeLines.Add(new Line(BasePoints[13], BasePoints[3]));
        EdgeLines.Add(new Line(BasePoints[14], BasePoints[13]));
        EdgeLines.Add(new Line(BasePoints[9], BasePoints[14]));
        EdgeLines.Add(new Line(BasePoints[10], BasePoints[15]));
        EdgeLines.Add(new Line(BasePoints[15], BasePoints[16]));
        EdgeLines.Add(new Line(BasePoints[16], BasePoints[6]));
        EdgeLines.Add(new Line(BasePoints[16], BasePoints[17]));
        EdgeLines.Add(new Line(BasePoints[17], BasePoints[11]));
        EdgeLines.Add(new Line(BasePoints[18], BasePoints[17]));
        EdgeLines.Add(new Line(BasePoints[18], BasePoints[12]));
        EdgeLines.Add(new Line(BasePoints[14], BasePoints[19]));
        EdgeLines.Add(new Line(BasePoints[15], BasePoints[19]));
        EdgeLines.Add(new Line(BasePoints[19], BasePoints[18]));
        return true;
    }
    #endregion
}
