using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace ZenviNia.Tests
{
    /// <summary>
    /// The brep and surface commands, the equal-edge triangles by spheres, the geodesic dome, the polyhedron packing,
    /// the curve network fillets and the licence commands, on input drawn in the same session.
    /// </summary>
    public class BrepCommandTests
    {
        // A 10 x 4 x 3 box from the origin (object #1).
        private static readonly string[] Box = { "Box", "0,0,0", "10,4,0", "3" };
        private static readonly string[] Meters = { "Units", "ModelUnits=Meters", "" };

        private static string Run(params string[][] parts)
        {
            return Typed.Run(parts.SelectMany(p => p).ToArray());
        }

        // Runs in metres, then puts the plug-in's unit scales back to the millimetres other tests expect.
        private static string RunInMeters(params string[][] parts)
        {
            try
            {
                return Run(new[] { Meters }.Concat(parts).ToArray());
            }
            finally
            {
                ZenviNia.SolviFen.SolviFen.setScales(Rhino.UnitSystem.Millimeters);
            }
        }

        private static List<RhinoObject> Objects<T>() where T : GeometryBase
        {
            return Typed.Session.Doc.Objects.Where(o => o.Geometry is T).ToList();
        }

        private static List<T> All<T>() where T : GeometryBase
        {
            return Objects<T>().Select(o => (T)o.Geometry).ToList();
        }

        private static RhinoObject Object(uint id)
        {
            return Typed.Session.Doc.Objects.Find(id);
        }

        private static List<Point3d> Corners(Brep brep)
        {
            return brep.DuplicateEdgeCurves().SelectMany(c => new[] { c.PointAtStart, c.PointAtEnd }).ToList();
        }

        // Every corner-to-corner distance of each triangle brep.
        private static IEnumerable<double> TriangleEdges(IEnumerable<Brep> triangles)
        {
            return triangles.SelectMany(b => b.DuplicateEdgeCurves()).Select(c => c.PointAtStart.DistanceTo(c.PointAtEnd));
        }

        [Fact]
        public void ggAA()
        {
            string output = Run(Box, new[] { "ggAA", "1" });
            Assert.Contains("ggAA: Success", output);
            Curve axis = Assert.Single(All<Curve>());
            Assert.Equal(0, axis.PointAtStart.DistanceTo(new Point3d(0, 2, 1.5)), 9);
            Assert.Equal(0, axis.PointAtEnd.DistanceTo(new Point3d(10, 2, 1.5)), 9);
        }

        [Fact]
        public void ggSplitByPlane()
        {
            string output = Run(Box, new[] { "PlaneSrf", "-5,-5,2", "15,15,2", "ggSplitByPlane", "1", "2" });
            Assert.Contains("#1 deleted", output);
            List<BoundingBox> pieces = All<Brep>().Skip(1).Select(b => b.GetBoundingBox(true)).OrderBy(b => b.Min.Z).ToList();
            Assert.Equal(2, pieces.Count);
            Assert.Equal(2, pieces[0].Max.Z, 9);
            Assert.Equal(2, pieces[1].Min.Z, 9);
            Assert.Equal(3, pieces[1].Max.Z, 9);
        }

        [Fact]
        public void ggSplitByPlaneKeepsAnObjectThePlaneMisses()
        {
            string output = Run(Box, new[] { "PlaneSrf", "-5,-5,7", "15,15,7", "ggSplitByPlane", "1", "2" });
            Assert.Contains("ggSplitByPlane: Success", output);
            Assert.DoesNotContain("deleted", output);
            Assert.Equal(2, All<Brep>().Count);
        }

        [Fact]
        public void ggIntersectByPlane()
        {
            // The active construction plane is world XY: the section of a box from z -1 to 2 is its 10 x 4 outline.
            string output = Typed.Run("Box", "0,0,-1", "10,4,-1", "3", "ggIntersectByPlane", "1");
            Assert.Contains("ggIntersectByPlane: Success", output);
            Brep section = All<Brep>().Last();
            Assert.Equal(40, AreaMassProperties.Compute(section).Area, 6);
            Assert.Equal(0, section.GetBoundingBox(true).Max.Z, 9);
        }

        [Fact]
        public void ggIntersectByPlaneFailsWithNoSection()
        {
            string output = Typed.Run("Box", "0,0,1", "10,4,1", "3", "ggIntersectByPlane", "1");
            Assert.Contains("ggIntersectByPlane: Failure", output);
            Assert.Single(All<Brep>());
        }

        // Two boxes (#1, #2) and a plane (#3) at z 1 through the first only.
        private static readonly string[] TwoBoxesAndPlane = { "Box", "0,0,0", "10,4,0", "3", "Box", "20,0,0", "30,4,0", "3", "PlaneSrf", "-5,-5,1", "15,15,1" };

        [Fact]
        public void ggSelectIntersectManySrfWithSingle()
        {
            string output = Run(TwoBoxesAndPlane, new[] { "ggSelectIntersectManySrfWithSingle", "1 2", "3" });
            Assert.Contains("ggSelectIntersectManySrfWithSingle: Success", output);
            Assert.Equal(1, Object(1).IsSelected(false));
            Assert.Equal(0, Object(2).IsSelected(false));
        }

        [Fact]
        public void ggSelectIntersectManySrfWithSingleSelectsTheMissedOnesWhenToggled()
        {
            Run(TwoBoxesAndPlane, new[] { "ggSelectIntersectManySrfWithSingle", "1 2", "S6364=S6439", "3" });
            Assert.Equal(0, Object(1).IsSelected(false));
            Assert.Equal(1, Object(2).IsSelected(false));
        }

        [Fact]
        public void ggIntersectManySrfWithSingle()
        {
            string output = Run(TwoBoxesAndPlane, new[] { "ggIntersectManySrfWithSingle", "1 2", "3" });
            Assert.Contains("ggIntersectManySrfWithSingle: Success", output);
            Curve section = Assert.Single(All<Curve>());
            Assert.True(section.IsClosed);
            Assert.Equal(28, section.GetLength(), 6);
            Assert.Equal(1, section.PointAtStart.Z, 9);
            Assert.True(Object(1).IsHidden);
            Assert.True(Object(2).IsHidden);
        }

        [Fact]
        public void ggSplitBrepsByBreps()
        {
            // The corner 10,5 of the second square lies on the right edge of the first, which is split there.
            string output = RunInMeters(new[] { "PlaneSrf", "0,0,5", "10,10,5", "PlaneSrf", "10,0,5", "20,5,5", "ggSplitBrepsByBreps", "1 2" });
            Assert.Contains("#1 Brep 1 faces 5 edges open (replaced)", output);
            Assert.DoesNotContain("#2 Brep 1 faces 4 edges open (replaced)", output);
            Assert.Contains(Corners((Brep)Object(1).Geometry), p => p.DistanceTo(new Point3d(10, 5, 5)) < 1e-9);
        }

        [Fact]
        public void ggAlignEdge()
        {
            // The right edge x = 10 of a square is moved onto the line x = 12; its two neighbours are extended to it.
            string output = Typed.Run("PlaneSrf", "0,0,8", "10,10,8", "Line", "12,-2,8", "12,12,8", "ggAlignEdge", "1:e1", "2");
            Assert.Contains("ggAlignEdge: Success", output);
            BoundingBox box = ((Brep)Object(1).Geometry).GetBoundingBox(true);
            Assert.Equal(0, box.Min.X, 9);
            Assert.Equal(12, box.Max.X, 9);
            Assert.Equal(120, AreaMassProperties.Compute((Brep)Object(1).Geometry).Area, 6);
        }

        [Fact]
        public void ggConvertToExtrusion()
        {
            string output = Run(Box, new[] { "ggConvertToExtrusion", "1" });
            Assert.Contains("ggConvertToExtrusion: Success", output);
            Extrusion extrusion = Assert.IsType<Extrusion>(Object(1).Geometry);
            BoundingBox box = extrusion.GetBoundingBox(true);
            Assert.Equal(0, box.Min.DistanceTo(Point3d.Origin), 9);
            Assert.Equal(0, box.Max.DistanceTo(new Point3d(10, 4, 3)), 9);
        }

        [Fact]
        public void ggConvertToExtrusionFailsOnAnOpenSurface()
        {
            string output = Typed.Run("PlaneSrf", "0,0,0", "10,10,0", "ggConvertToExtrusion", "1");
            Assert.Contains("S6153", output);
            Assert.Contains("ggConvertToExtrusion: Failure", output);
            Assert.IsType<Brep>(Object(1).Geometry);
        }

        [Fact]
        public void ggqq()
        {
            // Spheres of radius |AB| = 1000 about A, B and C meet in two points; the picked one closes two triangles.
            string output = Typed.Run("ggqq", "0,0,0", "1000,0,0", "1200,800,300", "500,301.856557,811.715849");
            Assert.Contains("ggqq: Success", output);
            Assert.Contains("#1 Point 500,301.85", output);
            Assert.Contains("#2 Point 500,761.1", output);
            List<Brep> triangles = All<Brep>();
            Assert.Equal(2, triangles.Count);
            Point3d a = Point3d.Origin, b = new Point3d(1000, 0, 0), c = new Point3d(1200, 800, 300);
            Point3d apex = triangles.SelectMany(Corners).First(p => p.DistanceTo(a) > 1 && p.DistanceTo(b) > 1 && p.DistanceTo(c) > 1);
            Assert.All(new[] { a, b, c }, p => Assert.InRange(p.DistanceTo(apex), 999.5, 1000.5));
            Assert.Empty(All<Point>());
            // A hundred times smaller the two points, 13 apart, still come back apart for the pick.
            output = Typed.Run("ggqq", "0,0,0", "10,0,0", "12,8,3", "5,3.01856557,8.11715849");
            Assert.Contains("#2 Point 5,7.61", output);
            Assert.Equal(2, All<Brep>().Count);
        }

        [Fact]
        public void ggqqCancelledAfterTheFirstPointFails()
        {
            string output = Typed.Run("ggqq", "0,0,0", "cancel");
            Assert.Contains("ggqq: Failure", output);
            Assert.Empty(All<Brep>());
        }

        [Fact]
        public void ggqw()
        {
            // The circle of points 1000 from both A and B crosses the plane z = 400 twice; the pick closes A-B-pick.
            string output = Typed.Run("PlaneSrf", "-2000,-2000,400", "2000,2000,400", "ggqw", "0,0,0", "1000,0,0", "1", "500,768.114575,400");
            Assert.Contains("ggqw: Success", output);
            // sqrt(1000^2 - 500^2 - 400^2) = 768.1146
            Assert.Contains("#2 Point 500,768.11457", output);
            Assert.Contains("#3 Point 500,-768.11457", output);
            Brep triangle = All<Brep>().Last();
            Assert.All(TriangleEdges(new[] { triangle }), d => Assert.InRange(d, 999.99, 1000.01));
            Assert.Empty(All<Point>());
        }

        [Fact]
        public void ggqe()
        {
            // Picks on the circle about AB on either side of the answer; bisection finds the strip of three triangles
            // whose edges all have the length |AB| = 10.
            string output = Typed.Run("ggqe", "0,0,0", "10,0,0", "15,8.66025,0", "5,8.66025,0", "5,-6.124,-6.124");
            Assert.Contains("ggqe: Success", output);
            List<Brep> triangles = All<Brep>();
            Assert.Equal(3, triangles.Count);
            Assert.All(TriangleEdges(triangles), d => Assert.InRange(d, 9.98, 10.02));
            Assert.Empty(All<Curve>());
        }

        [Fact]
        public void ggqeRefusesPicksOnTheSameSide()
        {
            // Both picks are nearer than |AB| to the second circle, so no answer lies between them.
            string output = Typed.Run("ggqe", "0,0,0", "10,0,0", "15,8.66025,0", "5,8.66025,0", "5,0,8.66025");
            Assert.Contains("ggqe: Failure", output);
            Assert.Empty(All<Brep>());
        }

        [Fact]
        public void ggGeoDesicDome()
        {
            // The default bucky frequency-3 class-two dome is the truncated icosahedron: 90 equal edges, each the
            // radius / 2.478 long.
            string output = Typed.Run("ggGeoDesicDome", "0,0,0", "0,0,1000");
            Assert.Contains("ggGeoDesicDome: Success", output);
            List<Curve> lines = All<Curve>();
            Assert.Equal(90, lines.Count);
            double edge = 1000 / (Math.Sqrt(58 + 18 * Math.Sqrt(5)) / 4);
            Assert.All(lines, l => Assert.Equal(edge, l.GetLength(), 3));
            Assert.All(lines, l => Assert.Equal(1000, l.PointAtStart.DistanceTo(Point3d.Origin), 3));
        }

        [Fact]
        public void ggGeoDesicDomeClassTwoWithoutBucky()
        {
            // Bucky off offers the class; class two takes frequency 3 up to 4 and gives 360 struts (class one: 270).
            // The second run puts class one and bucky back for the other cases.
            string output = Typed.Run("ggGeoDesicDome", "S60546", "S60605=TWO", "0,0,0", "0,0,1000",
                "ggGeoDesicDome", "S60649=ONE", "S60546", "cancel");
            Assert.Contains("ggGeoDesicDome: Success", output);
            List<Curve> lines = All<Curve>();
            Assert.Equal(360, lines.Count);
            Assert.All(lines, l => Assert.Equal(1000, l.PointAtStart.DistanceTo(Point3d.Origin), 3));
        }

        [Fact]
        public void ggGeoDesicDomeCancelledAddsNothing()
        {
            string output = Typed.Run("ggGeoDesicDome", "cancel");
            Assert.Contains("ggGeoDesicDome: Failure", output);
            Assert.Empty(All<Curve>());
        }

        [Fact]
        public void ggPackPolygons()
        {
            // Weaire-Phelan cells of the default size 20000 packed as wire frames around a 1000 box.
            string output = Typed.Run("Box", "0,0,0", "1000,1000,0", "1000", "ggPackPolygons", "", "1");
            Assert.Contains("ggPackPolygons: Success", output);
            List<Curve> lines = All<Curve>();
            Assert.NotEmpty(lines);
            Assert.All(lines, l => Assert.InRange(l.GetLength(), 2000, 8000));
        }

        // The second command of each run puts the saved packing options back to their defaults and is cancelled.
        private static readonly string[] PackDefaults = { "ggPackPolygons", "Pollyhedron=WeairePhelan", "Nature=WireFrame", "PolyhedronSize=20000", "", "cancel" };

        [Fact]
        public void ggPackPolygonsStaggeredRowsStayOverTheBox()
        {
            // Bisymmetric hendecahedra of size 1000 round a 4000 box: alternate rows are staggered 1000 along x and back.
            string output = Run(new[] { "Box", "0,0,0", "4000,4000,0", "4000", "ggPackPolygons", "Pollyhedron=BiSymmetricHendecahedron", "Nature=Planar", "PolyhedronSize=1000", "", "1" }, PackDefaults);
            Assert.Contains("ggPackPolygons: Success", output);
            List<Brep> cells = All<Brep>().Skip(1).ToList();
            Assert.NotEmpty(cells);
            Assert.All(cells, c => Assert.InRange(c.GetBoundingBox(true).Center.X, -2000, 8000));
        }

        [Fact]
        public void ggPackPolygonsSingleFacesOpensTheWeairePhelanCells()
        {
            // 27 units of six fourteen-faced cells round a 1000 box: the first of each unit is closed, the other five keep a subset of their faces, open.
            string output = Run(new[] { "Box", "0,0,0", "1000,1000,0", "1000", "ggPackPolygons", "Nature=SingleFaces", "PolyhedronSize=1000", "", "1" }, PackDefaults);
            Assert.Contains("ggPackPolygons: Success", output);
            List<Brep> cells = All<Brep>().Skip(1).ToList();
            Assert.Equal(162, cells.Count);
            Assert.Equal(27, cells.Count(c => c.IsSolid));
        }

        // A 10 x 10 square of lines with one diagonal (#1 to #5), in metres.
        private static readonly string[] Network = { "Line", "0,0,0", "10,0,0", "Line", "10,0,0", "10,10,0", "Line", "10,10,0", "0,10,0", "Line", "0,10,0", "0,0,0", "Line", "0,0,0", "10,10,0" };

        [Fact]
        public void ggCurveNetworkFillet()
        {
            string output = RunInMeters(Network, new[] { "ggCurveNetworkFillet", "Offset=0.5", "Radius=0.5", "1 2 3 4 5" });
            Assert.Contains("ggCurveNetworkFillet: Success", output);
            List<Curve> cells = All<Curve>().Skip(5).ToList();
            Assert.Equal(3, cells.Count);
            Assert.All(cells, c => Assert.True(c.IsClosed));
            // The square inset by 0.5 with its corners rounded at 0.5: 4 x 8 + 2 pi 0.5.
            Assert.Contains(cells, c => Math.Abs(c.GetLength() - (32 + Math.PI)) < 1e-3);
        }

        [Fact]
        public void ggCurveNetworkFilletCancelled()
        {
            string output = RunInMeters(Network, new[] { "ggCurveNetworkFillet", "cancel" });
            Assert.Contains("ggCurveNetworkFillet: Cancel", output);
            Assert.Equal(5, All<Curve>().Count);
        }

        [Fact]
        public void ggCurvePolyFillet()
        {
            string output = RunInMeters(new[] { "Polyline", "0,0,5", "10,0,5", "10,10,5", "0,10,5", "Close", "ggCurvePolyFillet", "Offset=0.5", "Radius=0.5", "1" });
            Assert.Contains("ggCurvePolyFillet: Success", output);
            Curve cell = All<Curve>().Last();
            Assert.True(cell.IsClosed);
            Assert.Equal(32 + Math.PI, cell.GetLength(), 3);
            BoundingBox box = cell.GetBoundingBox(true);
            Assert.Equal(0.5, box.Min.X, 6);
            Assert.Equal(9.5, box.Max.Y, 6);
        }

        [Fact]
        public void ggZZLicenseUpdate()
        {
            // No signed licence file here: the check reports it invalid and the command fails.
            string output = Typed.Run("ggZZLicenseUpdate");
            Assert.Contains("ggZZLicenseUpdate: Failure", output);
        }

        [Fact]
        public void ggZZLicenseRequest()
        {
            // The request's XML declaration comes from the hidden string table, whose placeholder is no XML version,
            // so no request is made.
            string output = Typed.Run("ggZZLicenseRequest");
            Assert.Contains("ggZZLicenseRequest: Failure", output);
        }

        [Fact]
        public void ggLicenseFolder()
        {
            string output = Typed.Run("ggLicenseFolder");
            Assert.Contains("ggLicenseFolder: Success", output);
            Assert.Contains("S110" + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), output);
        }
    }
}
