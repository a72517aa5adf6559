/*
 * Runs curve, point, point-cloud and layer commands through Typed.Run, which takes a list of
 * inputs typed as if at the Rhino command line and returns the output text. The tests then check
 * that text and the shared session document. Objects are found by runtime serial number, and the
 * tests expect these to count from 1 in the order the objects were drawn or read. Layer tests
 * first open a model written by LayerModel, and their numeric selections refer to that file's
 * object order.
 */
using System;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace ZenviNia.Tests
{
    /// <summary>
    /// The curve, point and layer commands run from typed sessions on geometry drawn in the same session.
    /// </summary>
    public class CurvePointLayerCommandTests
    {
        private static RhinoDoc Doc => Typed.Session.Doc;

        /// <summary>
        /// Takes the serial number as an int and casts it, so test ids such as 1 or 5 match the
        /// order of creation.
        /// </summary>
        private static RhinoObject Obj(int id) => Doc.Objects.Find((uint)id);

        /// <summary>
        /// Throws unless the object is a point, so callers use it only on ids that were drawn with
        /// the Point command.
        /// </summary>
        private static Point3d At(int id) => ((Rhino.Geometry.Point)Obj(id).Geometry).Location;

        /// <summary>
        /// Objects with a serial number above id were added by the command under test, so this
        /// collects only its output curves and skips the input geometry.
        /// </summary>
        private static Curve[] CurvesAfter(int id) =>
            Doc.Objects.Where(o => o.RuntimeSerialNumber > id && o.Geometry is Curve).Select(o => (Curve)o.Geometry).ToArray();

        /// <summary>
        /// Puts a Point command before each location, e.g. ("1,1,0","3,-1,0") gives Point, 1,1,0,
        /// Point, 3,-1,0, so each point takes the next serial number.
        /// </summary>
        private static string[] Points(params string[] locations) =>
            locations.SelectMany(p => new[] { "Point", p }).ToArray();

        /// <summary>
        /// Joins several input lists into the one flat sequence that Typed.Run takes.
        /// </summary>
        private static string[] Lines(params string[][] parts) => parts.SelectMany(p => p).ToArray();

        /// <summary>
        /// Looks a layer up by its full path with "::" separators, such as Site::Walls::Inner.
        /// </summary>
        private static Layer LayerAt(string path) => Doc.Layers[Doc.Layers.FindByFullPath(path, -1)];

        // A model with a layer tree under the current layer Site, and named objects on it.
        private static string LayerModel()
        {
            // Every call writes the same temp file again, so each test opens a fresh copy of the
            // model.
            string path = Path.Combine(Path.GetTempPath(), "zenvinia-layers-test.txt");
            // Objects get serials in file order: wallA on Site::Walls is 1, wallB is 2, roofA is
            // 3, wallA on Other is 4 and site is 5, so two objects share the name wallA.
            File.WriteAllText(path, string.Join("\n",
                "layer Site",
                "layer Site::Walls::Inner",
                "layer Site::Roof",
                "layer Other",
                "current Site",
                "point Site::Walls wallA 0,0,0",
                "point Site::Walls::Inner wallB 1,0,0",
                "polyline Site::Roof roofA 0,0,3 5,0,3 5,5,3",
                "point Other wallA 9,9,9",
                "point Site site 2,2,2",
                ""));
            return path;
        }

        [Fact]
        public void ggCurveFlatten()
        {
            // The interpolated curve is object 1, and the empty entry ends its point input before
            // the flatten command selects it.
            string output = Typed.Run("InterpCrv", "0,0,0", "5,3,2", "10,0,-1", "15,2,1", "", "ggCurveFlatten", "1");
            Assert.Contains("ggCurveFlatten: Success", output);
            Curve flat = (Curve)Obj(2).Geometry;
            Assert.True(flat.IsPlanar(1e-6));
            // The source curve stays non-planar, so the flat result is a new object 2 and not a
            // change to object 1.
            Assert.False(((Curve)Obj(1).Geometry).IsPlanar(1e-3));
        }

        [Fact]
        public void ggCurveZigZag()
        {
            string output = Typed.Run("Line", "0,0,0", "10,0,0", "Line", "0,5,0", "10,5,0", "ggCurveZigZag", "Count_1=4", "1", "2");
            Assert.Contains("ggCurveZigZag: Success", output);
            Curve[] zig = CurvesAfter(2);
            Assert.NotEmpty(zig);
            // Every zig-zag line runs from one curve to the other.
            Assert.All(zig, c => Assert.Equal(5, Math.Abs(c.PointAtEnd.Y - c.PointAtStart.Y), 6));
        }

        [Fact]
        public void ggPolylineToPolyCurve()
        {
            // Thirteen points at steps of pi/12 lie on a half circle of radius 5. The "R" format
            // with the invariant culture keeps every digit and uses a dot as the decimal mark in
            // every locale.
            string[] arc = Enumerable.Range(0, 13).Select(i => i * Math.PI / 12)
                .Select(a => (5 * Math.Cos(a)).ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "," + (5 * Math.Sin(a)).ToString("R", System.Globalization.CultureInfo.InvariantCulture) + ",0").ToArray();
            string output = Typed.Run(Lines(new[] { "Polyline" }, arc, new[] { "", "ggPolylineToPolyCurve", "1" }));
            Assert.Contains("ggPolylineToPolyCurve: Success", output);
            // The 12 chords add up to about 12 * 10 * sin(pi/24) = 15.663, against 5 * pi =
            // 15.708, so a precision of 3 decimals tells an arc from the chords.
            PolyCurve pc = Assert.IsType<PolyCurve>(Obj(2).Geometry);
            // The points on a half circle become one arc: the length of the half circle, not of the chords.
            Assert.Equal(5 * Math.PI, pc.GetLength(), 3);
        }

        [Fact]
        public void ggPolylineToPolyCurveReportsCurvesThatAreNoPolyline()
        {
            // A circle is not a polyline, so the command reports it and stops.
            string output = Typed.Run("Circle", "0,0,0", "3", "ggPolylineToPolyCurve", "1");
            Assert.Contains("0S22470", output);
            Assert.Contains("ggPolylineToPolyCurve: Failure", output);
            // Only the circle remains, so nothing was added on failure.
            Assert.Equal(1, Doc.Objects.Count);
        }

        [Fact]
        public void ggUtilMovePointsToCurve()
        {
            // The four points are objects 1 to 4 and the line is object 5; the points are picked
            // first, then the curve.
            string output = Typed.Run(Lines(Points("1,1,0", "3,-1,0", "6,0.5,0", "8,2,0"),
                new[] { "Line", "0,0,0", "10,0,0", "ggUtilMovePointsToCurve", "1 2 3 4", "5", "" }));
            Assert.Contains("ggUtilMovePointsToCurve: Success", output);
            // Ends excluded: four points spread evenly inside the curve.
            Assert.Equal(new[] { 2.0, 4, 6, 8 }, Enumerable.Range(1, 4).Select(i => At(i).X));
            // The points are listed in order of X, so point i lands at X = 2i on the 10-long line.
            Assert.All(Enumerable.Range(1, 4), i => Assert.Equal(0, At(i).Y, 9));
        }

        [Fact]
        public void ggUtilMovePointsToCurveKeepsPointsWhenTheMovesAreDeclined()
        {
            // Declining the moves must leave point 1 where it was.
            Typed.Run(Lines(Points("1,1,0"), new[] { "Line", "0,0,0", "10,0,0", "ggUtilMovePointsToCurve", "1", "2", "Accept=No", "" }));
            Assert.Equal(new Point3d(1, 1, 0), At(1));
        }

        [Fact]
        public void ggUtilMovePointsToNearestOnCurve()
        {
            // The option set to 5 is the limit that the output reports as the length under which
            // lines are found.
            string output = Typed.Run(Lines(Points("1,1,0", "3,-2,0"),
                new[] { "Line", "0,0,0", "10,0,0", "ggUtilMovePointsToNearestOnCurve", "1 2", "S74464=5", "3", "" }));
            Assert.Contains("2 lines of length less than 5 found.", output);
            // Each point drops straight onto the X axis, 1 and 2 away, both within the limit of 5.
            Assert.Equal(new Point3d(1, 0, 0), At(1));
            Assert.Equal(new Point3d(3, 0, 0), At(2));
        }

        [Fact]
        public void ggUtilMovePointsToNearestOnCurveFindsNothingBeyondTheMaxMove()
        {
            // The point lies 1 from the line, beyond the limit of 0.5, so nothing is found and the
            // point stays put.
            string output = Typed.Run(Lines(Points("1,1,0"),
                new[] { "Line", "0,0,0", "10,0,0", "ggUtilMovePointsToNearestOnCurve", "1", "S74464=0.5", "2" }));
            Assert.Contains("No supports within 0.5", output);
            Assert.Contains("ggUtilMovePointsToNearestOnCurve: Failure", output);
            Assert.Equal(new Point3d(1, 1, 0), At(1));
        }

        [Fact]
        public void ggUtilMatchClosestPoint()
        {
            // Points 1 and 2 move and points 3 and 4 are the targets. (1,1,0) is sqrt(2) from
            // (0,0,0) and sqrt(5) from (3,0,0), and (3,-1,0) is 1 from (3,0,0), so each goes to
            // its own target.
            string output = Typed.Run(Lines(Points("1,1,0", "3,-1,0", "0,0,0", "3,0,0"),
                new[] { "ggUtilMatchClosestPoint", "1 2", "S74464=5", "3 4", "" }));
            Assert.Contains("Apply the 2 moves shown", output);
            Assert.Equal(new Point3d(0, 0, 0), At(1));
            Assert.Equal(new Point3d(3, 0, 0), At(2));
        }

        [Fact]
        public void ggPointsClosestGap()
        {
            // Objects 1, 2 and 5 are wallA, wallB and site: their gaps are 1, sqrt(12) and 3, so
            // the first pair wins.
            string output = Typed.Run("Open", LayerModel(), "ggPointsClosestGap", "1 2 5");
            // wallA (0,0,0) and wallB (1,0,0) are the closest pair, 1 apart.
            Assert.Contains("S29151S53595wallAS95046wallBS97183", output);
        }

        [Fact]
        public void ggPointsClosestGapNeedsTwoPoints()
        {
            string output = Typed.Run(Lines(Points("1,1,0"), new[] { "ggPointsClosestGap", "1", "" }));
            // Without a second point, the pair report seen in the previous test never appears.
            Assert.DoesNotContain("S2915", output);
            Assert.Contains("ggPointsClosestGap: Cancel", output);
        }

        [Fact]
        public void ggShearLinePoints()
        {
            // Objects 1 to 3 are the points, followed by the base, second and third points of the
            // shear.
            string output = Typed.Run(Lines(Points("0,0,0", "3,0,0", "0,4,0"),
                new[] { "ggShearLinePoints", "1 2 3", "0,0,0", "10,0,0", "10,5,0" }));
            Assert.Contains("ggShearLinePoints: Success", output);
            // Each point's distance from the base is multiplied by |third|/|second|: the point on the line to the second
            // point goes along the third direction, the one across it stays across it, turned the same way.
            Vector3d dir = new Vector3d(10, 5, 0), across = new Vector3d(-5, 10, 0);
            dir.Unitize();
            across.Unitize();
            // |(10,5,0)| / |(10,0,0)| = sqrt(125) / 10, about 1.118, so point 2 goes from distance
            // 3 to about 3.354 along dir.
            double ratio = Math.Sqrt(125) / 10;
            // The point on the base does not move.
            Assert.Equal(Point3d.Origin, At(1));
            Assert.True((Point3d.Origin + dir * 3 * ratio).DistanceTo(At(2)) < 1e-9);
            Assert.True((Point3d.Origin + across * 4 * ratio).DistanceTo(At(3)) < 1e-9);
        }

        [Fact]
        public void ggPC()
        {
            string path = Path.Combine(Path.GetTempPath(), "zenvinia-cloud-test.txt");
            // Each line holds a position and then a colour; the second line uses spaces, so both
            // separators are read.
            File.WriteAllText(path, "1,2,3,255,0,0\n4 5 6 0 255 0\n7,8,9,0,0,255\n");
            string output = Typed.Run("ggPC", path);
            Assert.Contains("#1 PointCloud 3 points", output);
            PointCloud cloud = (PointCloud)Obj(1).Geometry;
            Assert.Equal(new Point3d(1, 2, 3), cloud.GetBoundingBox(true).Min);
            Assert.Equal(new Point3d(7, 8, 9), cloud.GetBoundingBox(true).Max);
        }

        [Fact]
        public void ggPCReadsCommaSpaceSeparatedValues()
        {
            string path = Path.Combine(Path.GetTempPath(), "zenvinia-cloud-comma-space-test.txt");
            // A comma followed by a space must still give six values per line.
            File.WriteAllText(path, "1, 2, 3, 255, 0, 0\n7, 8, 9, 0, 0, 255\n");
            string output = Typed.Run("ggPC", path);
            Assert.Contains("#1 PointCloud 2 points", output);
            PointCloud cloud = (PointCloud)Obj(1).Geometry;
            Assert.Equal(new Point3d(1, 2, 3), cloud.GetBoundingBox(true).Min);
            Assert.Equal(new Point3d(7, 8, 9), cloud.GetBoundingBox(true).Max);
        }

        [Fact]
        public void ggPCFailsWhenTheDialogIsCancelled()
        {
            // The empty entry is the cancelled file dialog, and no cloud may be added.
            string output = Typed.Run("ggPC", "");
            Assert.Contains("ggPC: Failure", output);
            Assert.Equal(0, Doc.Objects.Count);
        }

        [Fact]
        public void ggSrfRandomPoints()
        {
            // The plane face is 4 by 3, area 12, and the option sets the spacing to 1.
            string output = Typed.Run("PlaneSrf", "0,0,0", "4,3,0", "ggSrfRandomPoints", "S40194=1", "1");
            Assert.Contains("ggSrfRandomPoints: Success", output);
            Point3d[] pts = Doc.Objects.Where(o => o.Geometry is Rhino.Geometry.Point).Select(o => ((Rhino.Geometry.Point)o.Geometry).Location).ToArray();
            // 1.3 points per square of the spacing: 12 * 1.3 = 15, each inside the face, away from its edges.
            Assert.Equal(15, pts.Length);
            Assert.All(pts, p => Assert.True(p.X > 1 / 6.0 && p.X < 4 - 1 / 6.0 && p.Y > 1 / 6.0 && p.Y < 3 - 1 / 6.0 && p.Z == 0));
        }

        [Fact]
        public void ggSrfRandomPointsRefusesASpacingTooBigForTheSurface()
        {
            // Without the spacing option the default is refused for this face, and only the
            // surface remains.
            string output = Typed.Run("PlaneSrf", "0,0,0", "4,3,0", "ggSrfRandomPoints", "1");
            Assert.Contains("Radius is too big!!", output);
            Assert.Equal(1, Doc.Objects.Count);
        }

        [Fact]
        public void ggSrfRandomPointsEndsOnAFaceNarrowerThanTheEdgeMargins()
        {
            // A strip 0.2 wide with spacing 1 needs 2 points, but none lies 1/6 away from both long edges.
            var run = System.Threading.Tasks.Task.Run(() => Typed.Run("PlaneSrf", "0,0,0", "10,0.2,0", "ggSrfRandomPoints", "S40194=1", "1"));
            Assert.True(run.Wait(TimeSpan.FromSeconds(60)));
            Assert.Contains("ggSrfRandomPoints: Success", run.Result);
            Assert.Equal(1, Doc.Objects.Count);
        }

        [Fact]
        public void ggVoronoiRandom()
        {
            // The input 0.7 comes before the face is picked, and the face is object 1.
            string output = Typed.Run("PlaneSrf", "0,0,0", "4,3,0", "ggVoronoiRandom", "0.7", "1");
            Assert.Contains("ggVoronoiRandom: Success", output);
            Curve[] edges = CurvesAfter(1);
            Assert.NotEmpty(edges);
            // Voronoi edges are clipped to the face outline.
            Assert.All(edges, c => Assert.True(c.GetBoundingBox(true).Min.X > -1e-6 && c.GetBoundingBox(true).Max.X < 4 + 1e-6
                && c.GetBoundingBox(true).Min.Y > -1e-6 && c.GetBoundingBox(true).Max.Y < 3 + 1e-6));
        }

        [Fact]
        public void ggContour()
        {
            // The empty entry takes the default choice, and the layers are coloured by their place
            // under the current layer Site.
            string output = Typed.Run("Open", LayerModel(), "ggContour", "");
            Assert.Contains("ggContour: Success", output);
            // Sub-layers of the current layer, in descending name order, share the colour ramp; Inner takes
            // the slice of Walls.
            Assert.Equal(valleBex.contourColour(0).ToArgb(), LayerAt("Site::Walls").Color.ToArgb());
            Assert.Equal(valleBex.contourColour(0).ToArgb(), LayerAt("Site::Walls::Inner").Color.ToArgb());
            Assert.Equal(valleBex.contourColour(0.5).ToArgb(), LayerAt("Site::Roof").Color.ToArgb());
            // Other is not under Site, so it keeps its colour from the model.
            Assert.Equal(System.Drawing.Color.Black.ToArgb(), LayerAt("Other").Color.ToArgb());
            // Cancelled, it leaves the layers as they were.
            Assert.Contains("ggContour: Cancel", Typed.Run("Open", LayerModel(), "ggContour", "cancel"));
            Assert.Equal(System.Drawing.Color.Black.ToArgb(), LayerAt("Site::Roof").Color.ToArgb());
        }

        [Fact]
        public void ggContourGreysSelectedObjects()
        {
            // The options are set before the two points are picked, and the objects are coloured
            // instead of the layers.
            Typed.Run(Lines(Points("0,0,0", "1,0,0"), new[] { "ggContour", "S20776=S20739", "S20744=S4934", "", "1 2" }));
            Assert.Equal(valleBex.contourGrey(0).ToArgb(), Obj(1).Attributes.ObjectColor.ToArgb());
            // With two items the ramp positions are 0 and 0.5, the same steps as the two
            // sub-layers in ggContour.
            Assert.Equal(valleBex.contourGrey(0.5).ToArgb(), Obj(2).Attributes.ObjectColor.ToArgb());
            Assert.Equal(ObjectColorSource.ColorFromObject, Obj(2).Attributes.ColorSource);
        }

        [Fact]
        public void ggTurnOffLayersByObject()
        {
            // Objects 1 and 4 are on Site::Walls and Other; object 5, site, is on the current
            // layer Site.
            string output = Typed.Run("Open", LayerModel(), "ggTurnOffLayersByObject", "1 4", "5", "");
            Assert.False(LayerAt("Site::Walls").IsVisible);
            Assert.False(LayerAt("Other").IsVisible);
            // The current layer stays on and is reported.
            Assert.Contains("Cannot hide current Layer!", output);
            Assert.True(LayerAt("Site").IsVisible);
            Assert.True(LayerAt("Site::Roof").IsVisible);
        }

        [Fact]
        public void ggUtilPrefixSubLayers()
        {
            // The prompt shows the current layer. Only its direct children get the prefix, so
            // Inner keeps its name and follows its renamed parent.
            string output = Typed.Run("Open", LayerModel(), "ggUtilPrefixSubLayers", "P1");
            Assert.Contains("Sub Layer Prefix <Site>: P1", output);
            Assert.Equal(new[] { "Site", "Site::P1 Roof", "Site::P1 Walls", "Site::P1 Walls::Inner" },
                Doc.Layers.Select(l => l.FullPath).Where(p => p.StartsWith("Site")).OrderBy(p => p, StringComparer.Ordinal));
        }

        [Fact]
        public void ggUtilPrefixSubLayersCancelledRenamesNothing()
        {
            Typed.Run("Open", LayerModel(), "ggUtilPrefixSubLayers", "cancel");
            // Roof is still found under its old path, so nothing was renamed.
            Assert.True(Doc.Layers.FindByFullPath("Site::Roof", -1) >= 0);
        }

        [Fact]
        public void ggUtilSelectLayerObjectsSub()
        {
            Typed.Run("Open", LayerModel(), "ggUtilSelectLayerObjectsSub");
            // The current layer Site and all its descendants: everything but the object on Other.
            Assert.Equal(new uint[] { 1, 2, 3, 5 }, Doc.Objects.GetSelectedObjects(false, false).Select(o => o.RuntimeSerialNumber).OrderBy(n => n));
        }

        [Fact]
        public void ggExtractObjectNames()
        {
            string output = Typed.Run("Open", LayerModel(), "ggExtractObjectNames");
            Assert.Contains("ggExtractObjectNames: Success", output);
            // The names come sorted, and wallA is written once though two objects carry it.
            Assert.Equal(string.Join(Environment.NewLine, "roofA", "site", "wallA", "wallB"), Eto.Forms.Clipboard.Instance.Text);
        }

        [Fact]
        public void ggExtractObjectNamesFailsWithoutNamedObjects()
        {
            // The point has no name, so there is nothing to copy.
            string output = Typed.Run("Point", "1,1,0", "ggExtractObjectNames");
            Assert.Contains("No objects identified with a name", output);
            Assert.Contains("ggExtractObjectNames: Failure", output);
        }
    }
}
