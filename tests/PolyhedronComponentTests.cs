/*
 * Checks the polyhedron, tessellation and geodesic dome components by building each one through
 * Solve.Run with positional inputs and reading output 0 as breps, lines or curves. The helpers
 * below deduplicate points and lines within a 1e-6 tolerance, so tests can count the real nodes
 * and edges even where shared geometry is repeated in the output. Assertions compare face, edge,
 * strut and node counts and volumes against known solids. They also compare counts between modes,
 * such as closed versus wireframe, grid versus enclosing, or a current component against its
 * obsolete twin.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;
using ZenviNia.GH.BullAnt;
using ZenviNia.Tools.PolyHedron;

namespace ZenviNia.Tests
{
    /// <summary>
    /// The polyhedron, tessellation and geodesic dome components with their type selectors and hidden
    /// older twins: solids of the right shape and size, packings that fill the given box, dome struts on
    /// the sphere.
    /// </summary>
    public class PolyhedronComponentTests
    {
        /// <summary>
        /// An axis-aligned cube from the origin to size on each axis, used as the shape the
        /// tessellation fills.
        /// </summary>
        private static Brep Box(double size) =>
            new Box(Plane.WorldXY, new Interval(0, size), new Interval(0, size), new Interval(0, size)).ToBrep();

        /// <summary>
        /// Keeps only the Brep items of output 0 and silently drops any other type.
        /// </summary>
        private static List<Brep> Breps(GH_Component c) => Solve.Out(c, 0).OfType<Brep>().ToList();

        private static double Volume(Brep b) => VolumeMassProperties.Compute(b).Volume;

        /// <summary>
        /// Every output item must be a Curve, or Cast throws; each strut is reduced to the straight
        /// line between its endpoints.
        /// </summary>
        private static List<Line> Struts(GH_Component c) => Solve.Out(c, 0).Cast<Curve>().Select(s => new Line(s.PointAtStart, s.PointAtEnd)).ToList();

        /// <summary>
        /// Keeps the first point of each group lying within 1e-6 of one another, in order of first
        /// appearance; the check is quadratic in the number of points.
        /// </summary>
        private static List<Point3d> Distinct(IEnumerable<Point3d> points)
        {
            var result = new List<Point3d>();
            foreach (Point3d p in points)
                if (!result.Any(q => q.DistanceTo(p) < 1e-6))
                    result.Add(p);
            return result;
        }

        /// <summary>
        /// Counts the lines that match no earlier line in either direction, judged by the summed
        /// endpoint distances being under 1e-6, so A→B and B→A count once.
        /// </summary>
        private static int DistinctLines(List<Line> lines) =>
            lines.Where((l, i) => !lines.Take(i).Any(m => m.From.DistanceTo(l.From) + m.To.DistanceTo(l.To) < 1e-6 || m.From.DistanceTo(l.To) + m.To.DistanceTo(l.From) < 1e-6)).Count();

        /// <summary>
        /// Each row gives the type with its expected face and edge counts, for example a cube with
        /// 6 faces and 12 edges.
        /// </summary>
        [Theory]
        [InlineData(PolyHedronTYPE.Cube, 6, 12)]
        [InlineData(PolyHedronTYPE.Cuboctahedron, 14, 24)]
        [InlineData(PolyHedronTYPE.DiPyramid, 6, 9)]
        [InlineData(PolyHedronTYPE.Dodecahedron, 12, 30)]
        [InlineData(PolyHedronTYPE.Tetrahedron, 4, 6)]
        [InlineData(PolyHedronTYPE.Tetrakaidecahedron, 14, 36)]
        [InlineData(PolyHedronTYPE.TruncatedCube, 14, 36)]
        [InlineData(PolyHedronTYPE.TruncatedTetrahedron, 8, 18)]
        [InlineData(PolyHedronTYPE.TruncatedOctahedron, 14, 36)]
        [InlineData(PolyHedronTYPE.TruncatedCuboctahedron, 26, 72)]
        [InlineData(PolyHedronTYPE.RegularOctohedron, 8, 12)]
        [InlineData(PolyHedronTYPE.BiSymmetricHendecahedron, 11, 20)]
        [InlineData(PolyHedronTYPE.SphenoidHendecahedron, 11, 20)]
        [InlineData(PolyHedronTYPE.RhombicDodecahemioctahedron, 20, 32)]
        public void PolyhedronGivesAClosedSolidWithItsFacesAndTheSameEdgesAsWireframe(PolyHedronTYPE type, int faces, int edges)
        {
            // Single throws unless exactly one brep comes out for a size of 1.0.
            Brep solid = Breps(Solve.Run(new Polyhedron(), (int)type, 1.0)).Single();
            Assert.True(solid.IsSolid);
            Assert.Equal(faces, solid.Faces.Count);
            Assert.Equal(edges, solid.Edges.Count);
            // A null plane leaves the default, and false as the fourth input switches output 0 to
            // Line items; deduplicating them must give the brep's edge count.
            List<Line> wire = Solve.Out(Solve.Run(new Polyhedron(), (int)type, 1.0, null, false), 0).Cast<Line>().ToList();
            Assert.Equal(edges, DistinctLines(wire));
        }

        [Fact]
        public void PolyhedronScalesWithTheRadiusAndSitsOnThePlane()
        {
            Plane plane = new Plane(new Point3d(10, 0, 0), Vector3d.ZAxis);
            // A volume of 8 means the cube's edges are 2 long at this input of 2.0.
            Brep cube = Breps(Solve.Run(new Polyhedron(), (int)PolyHedronTYPE.Cube, 2.0, plane)).Single();
            Assert.Equal(8, Volume(cube), 6);
            Assert.Equal(0, cube.GetBoundingBox(true).Center.DistanceTo(plane.Origin), 9);
            // The wireframe sits on the plane too.
            List<Line> wire = Solve.Out(Solve.Run(new Polyhedron(), (int)PolyHedronTYPE.Cube, 2.0, plane, false), 0).Cast<Line>().ToList();
            Assert.Equal(0, new BoundingBox(wire.SelectMany(l => new[] { l.From, l.To })).Center.DistanceTo(plane.Origin), 9);
            // The two Weaire-Phelan cells have equal volume: eight of them fill a cube of the size.
            Assert.Equal(1, Volume(Breps(Solve.Run(new Polyhedron(), (int)PolyHedronTYPE.Dodecahedron, 2.0)).Single()), 4);
            Assert.Equal(1, Volume(Breps(Solve.Run(new Polyhedron(), (int)PolyHedronTYPE.Tetrakaidecahedron, 2.0)).Single()), 4);
        }

        [Fact]
        public void PolyhedronWithAnUnlistedTypeGivesNothing()
        {
            // Type 30 is past the listed types and yields an empty output rather than an error.
            Assert.Empty(Solve.Out(Solve.Run(new Polyhedron(), 30, 1.0), 0));
        }

        [Fact]
        public void PolyhedronObsoleteGivesTheSameSolid()
        {
            Brep solid = Breps(Solve.Run(new Polyhedron_OBSOLETE(), (int)PolyHedronTYPE.TruncatedOctahedron, 1.0)).Single();
            Assert.Equal(14, solid.Faces.Count);
            // At size 1.0 the obsolete component must give 14 faces and a volume of 0.5.
            Assert.Equal(0.5, Volume(solid), 6);
        }

        [Fact]
        public void PolyhedronFromTheGrasshopperCommand()
        {
            // Opens Grasshopper, names the type and size, then sends three empty lines to the
            // remaining prompts.
            string output = Typed.Run("Grasshopper", "PolyHedron", "TruncatedTetrahedron", "1", "", "", "");
            Assert.Contains("Closed Brep (8 faces)", output);
            Assert.Contains("Brep 8 faces 18 edges closed", output);
        }

        [Fact]
        public void TypeSelectorsPassTheirIntegerOn()
        {
            // Each selector returns its integer input unchanged as its single output.
            Assert.Equal(7, Solve.Out(Solve.Run(new ssiPolyHedronType(), 7), 0).Single());
            Assert.Equal(11, Solve.Out(Solve.Run(new ssiTessellationType(), 11), 0).Single());
            Assert.Equal(3, Solve.Out(Solve.Run(new ssiTessellationArrange(), 3), 0).Single());
            Assert.Equal(2, Solve.Out(Solve.Run(new ssiTessellationNature(), 2), 0).Single());
            Assert.Equal(1, Solve.Out(Solve.Run(new ssiGeoDomeType(), 1), 0).Single());
        }

        [Fact]
        public void TessellationFillsTheBoxWithWholeCells()
        {
            // Grid positions run half a cell beyond a 3-unit box: 5 x 5 x 5 units of volume 1.
            List<Brep> cells = Breps(Solve.Run(new Tessellation(), new List<Brep> { Box(3) }, 1.0, (int)Polys.CuboctahedronOctahedron, (int)Arrange.Grid, (int)Nature.Planar));
            // 125 grid units with two cells each give 250 cells, and their total volume of 125
            // means each cuboctahedron and octahedron pair fills one unit.
            Assert.Equal(250, cells.Count);
            Assert.Equal(125, cells.Sum(Volume), 6);
            BoundingBox all = BoundingBox.Empty;
            cells.ForEach(c => all.Union(c.GetBoundingBox(true)));
            // The union of all cell boxes must contain the 3-unit cube, so no part of the shape is
            // left uncovered.
            Assert.True(all.Contains(Box(3).GetBoundingBox(true)));
        }

        [Fact]
        public void TessellationEnclosingKeepsOnlyCellsCentredInTheShape()
        {
            // The check box is grown by 1e-6 so that centroids lying exactly on the cube's faces
            // still count as inside.
            BoundingBox box = new BoundingBox(new Point3d(-1e-6, -1e-6, -1e-6), new Point3d(2 + 1e-6, 2 + 1e-6, 2 + 1e-6));
            int grid = Breps(Solve.Run(new Tessellation(), new List<Brep> { Box(2) }, 1.0, (int)Polys.CuboctahedronOctahedron, (int)Arrange.Grid, (int)Nature.Planar)).Count;
            List<Brep> kept = Breps(Solve.Run(new Tessellation(), new List<Brep> { Box(2) }, 1.0, (int)Polys.CuboctahedronOctahedron, (int)Arrange.Enclosing, (int)Nature.Planar));
            // Enclosing must keep at least one cell and drop at least one compared with the plain
            // grid.
            Assert.InRange(kept.Count, 1, grid - 1);
            Assert.All(kept, c => Assert.True(box.Contains(VolumeMassProperties.Compute(c).Centroid)));
            // A plane away from the origin moves the lattice, not the shape: the same cells are kept.
            List<Brep> shifted = Breps(Solve.Run(new Tessellation(), new List<Brep> { Box(2) }, 1.0, (int)Polys.CuboctahedronOctahedron, (int)Arrange.Enclosing, (int)Nature.Planar, new Plane(new Point3d(10, 0, 0), Vector3d.ZAxis)));
            Assert.Equal(kept.Count, shifted.Count);
            Assert.All(shifted, c => Assert.True(box.Contains(VolumeMassProperties.Compute(c).Centroid)));
        }

        [Fact]
        public void TessellationWireFrameGivesSharedEdgesOnce()
        {
            List<Brep> cells = Breps(Solve.Run(new Tessellation(), new List<Brep> { Box(1) }, 1.0, (int)Polys.RegularOctahedron, (int)Arrange.Grid, (int)Nature.Planar));
            List<Line> lines = Solve.Out(Solve.Run(new Tessellation(), new List<Brep> { Box(1) }, 1.0, (int)Polys.RegularOctahedron, (int)Arrange.Grid, (int)Nature.WireFrame), 0).Cast<Line>().ToList();
            // No line may repeat, since the distinct count equals the raw count.
            Assert.Equal(lines.Count, DistinctLines(lines));
            // An octahedron has 12 edges, so fewer than 12 lines per cell shows that shared edges
            // are emitted once.
            Assert.InRange(lines.Count, 1, 12 * cells.Count - 1);
        }

        [Fact]
        public void TessellationOriginalTetrahedronAndAllTakeTheirPatterns()
        {
            // Counts the planar grid cells that one pattern gives for the unit cube.
            int Count(Polys type) => Breps(Solve.Run(new Tessellation(), new List<Brep> { Box(1) }, 1.0, (int)type, (int)Arrange.Grid, (int)Nature.Planar)).Count;
            Assert.Equal(Count(Polys.WeairePhelan), Count(Polys.Original));
            Assert.Equal(Count(Polys.RegularOctahedron), Count(Polys.RegularTetrahedron));
            int sum = 0;
            // Walks the enum values in declared order from WeairePhelan up to but not including
            // RegularTetrahedron, leaving SphenoidHendecahedron out; All must equal that sum.
            for (Polys p = Polys.WeairePhelan; p < Polys.RegularTetrahedron; p++)
                sum += p == Polys.SphenoidHendecahedron ? 0 : Count(p);
            Assert.Equal(sum, Count(Polys.All));
        }

        [Fact]
        public void TessellationObsoleteTwinsDefaultToTheOriginalPattern()
        {
            int current = Breps(Solve.Run(new Tessellation(), new List<Brep> { Box(2) }, 1.0, (int)Polys.WeairePhelan, (int)Arrange.Hexagonal, (int)Nature.Planar)).Count;
            // Hexagonal Weaire-Phelan cells in a 2-unit box must number 512.
            Assert.Equal(512, current);
            // The obsolete twins take only shapes and size, and must match this count.
            Assert.Equal(current, Breps(Solve.Run(new Tessellation_OBSOLETE(), new List<Brep> { Box(2) }, 1.0)).Count);
            Assert.Equal(current, Breps(Solve.Run(new TessellationSS_OBSOLETE(), new List<Brep> { Box(2) }, 1.0)).Count);
        }

        [Fact]
        public void TessellationStaggeredRowsStayOverTheBox()
        {
            // Bisymmetric hendecahedra: alternate rows are staggered one size along x and back, so every row covers the box.
            List<Brep> cells = Breps(Solve.Run(new Tessellation(), new List<Brep> { Box(4) }, 1.0, (int)Polys.BiSymmetricHendecahedron, (int)Arrange.Grid, (int)Nature.Planar));
            Assert.NotEmpty(cells);
            // The box spans x from 0 to 4, so cell centres are allowed two units past either side.
            Assert.All(cells, c => Assert.InRange(c.GetBoundingBox(true).Center.X, -2, 8));
        }

        [Fact]
        public void TessellationSingleFacesOpensTheWeairePhelanCells()
        {
            // 27 units of six fourteen-faced cells: the first of each unit is closed, the other five keep a subset of their faces, open.
            List<Brep> cells = Breps(Solve.Run(new Tessellation(), new List<Brep> { Box(1) }, 1.0, (int)Polys.WeairePhelan, (int)Arrange.Grid, (int)Nature.SingleFaces));
            // 27 units of 6 cells give 162 breps, and one closed cell per unit gives 27 solids.
            Assert.Equal(162, cells.Count);
            Assert.Equal(27, cells.Count(c => c.IsSolid));
        }

        [Fact]
        public void TessellationWithoutShapesGivesNothing()
        {
            // An empty list adds no items to the shape input, so nothing is produced.
            Tessellation c = Solve.Run(new Tessellation(), new List<Brep>(), 1.0);
            Assert.Empty(Solve.Out(c, 0));
        }

        [Fact]
        public void GeodesicDomeStrutsLieOnTheSphere()
        {
            Point3d centre = new Point3d(1, 2, 3);
            // Inputs are centre, radius 2, type 0, false, 3 and true; 92 nodes and 270 struts fit
            // a closed surface of 180 triangles by V − E + F = 2.
            List<Line> struts = Struts(Solve.Run(new GeodesicDome(), centre, 2.0, 0, false, 3, true));
            Assert.Equal(270, struts.Count);
            List<Point3d> nodes = Distinct(struts.SelectMany(l => new[] { l.From, l.To }));
            Assert.Equal(92, nodes.Count);
            // Every distinct node must lie at the radius from the given centre, which also checks
            // that the centre is used.
            Assert.All(nodes, p => Assert.Equal(2, p.DistanceTo(centre), 6));
        }

        /// <summary>
        /// True as the fourth input gives the truncated solid: 90/60 matches a truncated
        /// icosahedron, 36/24 a truncated octahedron and 18/12 a truncated tetrahedron.
        /// </summary>
        [Theory]
        [InlineData(0, 90, 60)]
        [InlineData(1, 36, 24)]
        [InlineData(2, 18, 12)]
        public void GeodesicDomeBuckyBallIsTheTruncatedBaseSolid(int geoType, int struts, int nodes)
        {
            List<Line> lines = Struts(Solve.Run(new GeodesicDome(), Point3d.Origin, 2.0, geoType, true, 3, true));
            Assert.Equal(struts, lines.Count);
            Assert.Equal(nodes, Distinct(lines.SelectMany(l => new[] { l.From, l.To })).Count);
        }

        [Fact]
        public void GeodesicDomeCurvesAreTheFaceOutlines()
        {
            // With frequency 1 the outlines are 20 closed curves of equal length, matching the
            // faces of an icosahedron.
            List<Curve> faces = Solve.Out(Solve.Run(new GeodesicDome(), Point3d.Origin, 2.0, 0, false, 1), 0).Cast<Curve>().ToList();
            Assert.Equal(20, faces.Count);
            Assert.All(faces, f => Assert.True(f.IsClosed));
            Assert.All(faces, f => Assert.Equal(faces[0].GetLength(), f.GetLength(), 6));
        }

        [Fact]
        public void GeodesicDomeWithoutARadiusGivesNothing()
        {
            // A radius of zero gives an empty output.
            Assert.Empty(Solve.Out(Solve.Run(new GeodesicDome(), Point3d.Origin, 0.0), 0));
        }

        [Fact]
        public void GeodesicDomeObsoleteTwins()
        {
            // The first obsolete twin gives 30 items at frequency 1, and the second gives 120 with
            // its extra inputs.
            Assert.Equal(30, Solve.Out(Solve.Run(new GeodesicDomeSS_OBSOLETE(), Point3d.Origin, 2.0, 0, false, 1), 0).Count);
            Assert.Equal(120, Solve.Out(Solve.Run(new GeodesicDomeSS3_OBSOLETE(), Point3d.Origin, 2.0, 0, false, 2, true, 1), 0).Count);
            Brep body = Breps(Solve.Run(new GeodesicDomeSS2_OBSOLETE(), Point3d.Origin, 2.0, 0, false, 2, true)).Single();
            Assert.True(body.IsSolid);
            // 80 faces are the 20 icosahedron faces each split into 4 at frequency 2.
            Assert.Equal(80, body.Faces.Count);
            Brep bucky = Breps(Solve.Run(new GeodesicDomeSS2_OBSOLETE(), Point3d.Origin, 2.0, 0, true, 3, true)).Single();
            Assert.True(bucky.IsSolid);
            // 32 faces match a truncated icosahedron's 12 pentagons and 20 hexagons.
            Assert.Equal(32, bucky.Faces.Count);
        }
    }
}
