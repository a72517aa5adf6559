/*
 * Each test builds one component, feeds it inputs on branch {0}, solves a Grasshopper document,
 * and compares the output items, the data tree or the runtime messages with hand-worked values.
 * The document-data tests first call Typed.Run() with no commands. They then add blocks, layers or
 * points to Typed.Session.Doc and solve with Here, so the component finds those objects by id,
 * layer or colour. The unit parameter and goo tests write to a GH_Chunk and read the chunk back.
 * One of them builds a chunk by hand in an older layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;
using ZenviNia.GH;
using ZenviNia.GH.BullAnt;

namespace ZenviNia.Tests
{
    /// <summary>
    /// The curve, split and connect, point, data tree, document data and unit components, their hidden twins,
    /// and the solving rules they rest on (list matching, empty optional inputs, Write/Read).
    /// </summary>
    public class ComponentBasicTests
    {
        private static Point3d P(double x, double y, double z = 0) => new Point3d(x, y, z);

        /// <summary>
        /// The polyline is two straight runs meeting at (2,0): (0,0)-(2,0) along x and (2,0)-(4,2)
        /// on the diagonal. So (1,0) and (3,1) are both interior vertices on a straight run.
        /// </summary>
        private static PolylineCurve Zigzag() => new PolylineCurve(new[] { P(0, 0), P(1, 0), P(2, 0), P(3, 1), P(4, 2) });

        /// <summary>
        /// The three points lie on a circle about (5,0), so this is a half circle of radius 5 and
        /// length 5π ≈ 15.708.
        /// </summary>
        private static Curve Arc3() => new ArcCurve(new Arc(P(0, 0), P(5, 5), P(10, 0)));

        /// <summary>
        /// Two 4 long lines cross at (2,0), each at its midpoint. Splitting both there gives four
        /// pieces, each 2 long.
        /// </summary>
        private static List<Curve> Cross() => new List<Curve> { new LineCurve(P(0, 0), P(4, 0)), new LineCurve(P(2, -2), P(2, 2)) };

        // As Solve.Run, in the current document (so that objects added to it beforehand stay).
        private static T Here<T>(T component, params object[] inputs) where T : GH_Component
        {
            GH_Document doc = new GH_Document();
            doc.AddObject(component, false);
            // Argument i feeds input i. A list becomes the items of branch {0}, and any other
            // non-null value becomes item 0 of that branch. A null leaves the input without data,
            // so an optional input stays unset.
            for (int i = 0; i < inputs.Length; i++)
            {
                if (inputs[i] is System.Collections.IList list && !(inputs[i] is string))
                    component.Params.Input[i].AddVolatileDataList(new GH_Path(0), list);
                else if (inputs[i] != null)
                    component.Params.Input[i].AddVolatileData(new GH_Path(0), 0, inputs[i]);
            }
            // NewSolution(false) solves without first expiring every object; the component was
            // only just added with its data.
            doc.NewSolution(false);
            return component;
        }

        private static double Length(object curve) => ((Curve)curve).GetLength();

        /// <summary>
        /// Only error-level messages are returned; the tests that expect warnings read them
        /// separately.
        /// </summary>
        private static List<string> Errors(GH_Component c) => c.RuntimeMessages(GH_RuntimeMessageLevel.Error).ToList();

        // --- curves ---

        [Fact]
        public void ConvCurveTurnsAnArcLikeCurveIntoOneArc()
        {
            // The arc is converted to a NURBS curve, so the component must recognise the arc shape
            // rather than receive an ArcCurve.
            Curve nurbs = Arc3().ToNurbsCurve();
            var c = Solve.Run(new convCurve(), nurbs, 0.01, 0.05);
            // The radius is 5, the distance from the centre (5,0) to each of the three points of
            // Arc3.
            var arc = Assert.IsType<ArcCurve>(Solve.Out(c, 0).Single());
            Assert.Equal(5, arc.Arc.Radius, 2);
            Assert.Equal(true, Solve.Out(c, 1).Single());
        }

        [Fact]
        public void ConvCurveKeepsEveryPolyCurveSegmentWhenAnArcIsSplitByTheRadiusLimit()
        {
            var pc = new PolyCurve();
            pc.Append(new LineCurve(P(0, 0), P(10, 0)));
            // The arc's centre is (15,-12) and its radius is 13: putting the centre at (15,k), 25
            // + k² = (1 - k)² gives k = -12. The last input, 5, is below that radius. Only the
            // ends are checked: the result must still run from the line's start (0,0) to the arc's
            // end (20,0).
            pc.Append(new ArcCurve(new Arc(P(10, 0), P(15, 1), P(20, 0))));
            var c = Solve.Run(new convCurve(), pc, 0.01, 0.05, false, 5.0);
            var result = (Curve)Solve.Out(c, 0).Single();
            Assert.Equal(0, result.PointAtStart.DistanceTo(P(0, 0)), 6);
            Assert.Equal(0, result.PointAtEnd.DistanceTo(P(20, 0)), 6);
        }

        [Fact]
        public void ConvCurveTwinsSimplifyAsWell()
        {
            // All three points lie on the x axis, so the simplified curve is expected to be a
            // single LineCurve.
            var sCurve = new PolylineCurve(new[] { P(0, 0), P(2, 0), P(4, 0) });
            var ss2 = Solve.Run(new convCurveSS2_OBSOLETE(), sCurve, 0.01);
            Assert.IsType<LineCurve>(Solve.Out(ss2, 0).Single());
            var ss = Solve.Run(new convCurveSS_OBSOLETE(), Arc3(), 0.01, 0.05);
            Assert.Equal(Math.PI * 5, Length(Solve.Out(ss, 0).Single()), 2);
        }

        [Fact]
        public void ConvPLtoPCFitsArcsToAnArcLikePolyline()
        {
            // There are 13 points on the upper half of a radius-5 circle, one every π/12 (15°)
            // from angle 0 to π, giving 12 chords. Those chords total 120·sin(π/24) ≈ 15.66,
            // against 5π ≈ 15.71 for the half circle.
            var points = Enumerable.Range(0, 13).Select(i => P(5 * Math.Cos(Math.PI * i / 12), 5 * Math.Sin(Math.PI * i / 12))).ToList();
            var c = Solve.Run(new convPLtoPC(), new PolylineCurve(points), 0.01, 0.1);
            var pc = Assert.IsType<PolyCurve>(Solve.Out(c, 0).Single());
            // At most 11 segments means fewer than the polyline's 12 chords.
            Assert.InRange(pc.SegmentCount, 1, 11);
            Assert.Contains(Enumerable.Range(0, pc.SegmentCount), i => pc.SegmentCurve(i) is ArcCurve);
            Assert.Equal(5 * Math.PI, pc.GetLength(), 1);
        }

        [Fact]
        public void ConvPLtoPCRejectsACurveThatIsNoPolyline()
        {
            // An ArcCurve has no polyline form, so the component outputs nothing and raises
            // exactly one error.
            var c = Solve.Run(new convPLtoPC(), Arc3());
            Assert.Empty(Solve.Out(c, 0));
            Assert.Single(Errors(c));
        }

        [Fact]
        public void SimpPLDropsTheInnerCollinearVertex()
        {
            var c = Solve.Run(new simpPL(), Zigzag(), 0.01);
            Assert.True(((Curve)Solve.Out(c, 0).Single()).TryGetPolyline(out Polyline pl));
            // (1,0) goes because it lies between (0,0) and (2,0), and (3,1) goes because it lies
            // between (2,0) and (4,2). The corner (2,0) stays.
            Assert.Equal(new[] { P(0, 0), P(2, 0), P(4, 2) }, pl.ToArray());
        }

        [Fact]
        public void SimpPLKeepsTheStartOfAStraightChain()
        {
            // All four points are collinear, so only the two ends remain.
            var c = Solve.Run(new simpPL(), new PolylineCurve(new[] { P(0, 0), P(1, 0), P(2, 0), P(3, 0) }), 0.01);
            Assert.True(((Curve)Solve.Out(c, 0).Single()).TryGetPolyline(out Polyline pl));
            Assert.Equal(new[] { P(0, 0), P(3, 0) }, pl.ToArray());
        }

        [Fact]
        public void PolyCurveApproximatesClosedAndOpenCurvesToTheirEnds()
        {
            // The second input is 4. The closed circle of radius 2 (length 4π) comes back as four
            // segments with the same total length to 3 places. The open 8 long line also comes
            // back as four segments, 8 long in total.
            var circle = new ArcCurve(new Circle(Plane.WorldXY, 2));
            var c = Solve.Run(new polyCurve(), circle, 4);
            var pc = Assert.IsType<PolyCurve>(Solve.Out(c, 0).Single());
            Assert.Equal(4, pc.SegmentCount);
            Assert.Equal(4 * Math.PI, pc.GetLength(), 3);
            var open = Assert.IsType<PolyCurve>(Solve.Out(Solve.Run(new polyCurve(), new LineCurve(P(0, 0), P(8, 0)), 4), 0).Single());
            Assert.Equal(4, open.SegmentCount);
            Assert.Equal(8, open.GetLength(), 9);
        }

        // --- split and connect ---

        [Fact]
        public void DotToDotZigzagsBetweenTwoRows()
        {
            var a = new List<Point3d> { P(0, 0), P(1, 0), P(2, 0) };
            var b = new List<Point3d> { P(0, 1), P(1, 1), P(2, 1) };
            var c = Solve.Run(new dotToDot(), a, b, 0);
            var lines = Solve.Out(c, 0).Cast<Line>().ToList();
            Assert.Equal(5, lines.Count);
            Assert.Equal(new Line(P(0, 1), P(1, 0)), lines[1]);
        }

        [Fact]
        public void DotToDotPointSetsJoinsEachRowToThePrevious()
        {
            var c = new dotToDotPointSets();
            var doc = new GH_Document();
            doc.AddObject(c, false);
            Typed.Run();
            // Each row sits on its own branch, {0} and {1}, of the same input.
            c.Params.Input[0].AddVolatileDataList(new GH_Path(0), new[] { P(0, 0), P(1, 0) });
            c.Params.Input[0].AddVolatileDataList(new GH_Path(1), new[] { P(0, 1), P(1, 3) });
            c.Params.Input[1].AddVolatileData(new GH_Path(0), 0, false);
            doc.NewSolution(false);
            IGH_Structure tree = c.Params.Output[0].VolatileData;
            Assert.Equal(2, tree.PathCount);
            // Of all the segments these four points allow, only (1,0)-(1,3) is 3 long. Those are
            // the second points of the two rows, so branch {1} starts with a line to the row
            // before it.
            Assert.Equal(3, ((GH_Line)tree.get_Branch(new GH_Path(1))[0]).Value.Length, 9);
        }

        [Fact]
        public void LinesToSegmentsSplitsOverlaps()
        {
            var c = Solve.Run(new LinesToSegments(), new List<Curve> { new LineCurve(P(0, 0), P(4, 0)), new LineCurve(P(2, 0), P(6, 0)) });
            var lines = Solve.Out(c, 0).Cast<Line>().OrderBy(l => Math.Min(l.From.X, l.To.X)).ToList();
            Assert.Equal(new[] { 2.0, 2.0, 2.0 }, lines.Select(l => Math.Round(l.Length, 9)));
            Assert.Equal(2, Math.Min(lines[1].From.X, lines[1].To.X), 9);
        }

        [Fact]
        public void LinesToSegmentsSplitsAroundEveryShortLineInside()
        {
            // The short lines at 1-2 and 5-6 cut the 0-10 line at 1, 2, 5 and 6. That gives 0-1,
            // 1-2, 2-5, 5-6 and 6-10: five pieces summing to 10, with no short line kept twice.
            var c = Solve.Run(new LinesToSegments(), new List<Curve> { new LineCurve(P(0, 0), P(10, 0)), new LineCurve(P(1, 0), P(2, 0)), new LineCurve(P(5, 0), P(6, 0)) });
            var lines = Solve.Out(c, 0).Cast<Line>().ToList();
            Assert.Equal(5, lines.Count);
            Assert.Equal(10, lines.Sum(l => l.Length), 9);
        }

        [Fact]
        public void LinesToSegmentsWarnsOnACurvedInput()
        {
            // The arc is not a line, so it gives a warning and no segment.
            var c = Solve.Run(new LinesToSegments(), new List<Curve> { Arc3() });
            Assert.Empty(Solve.Out(c, 0));
            Assert.Single(c.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void RemoveDuplicatesKeepsOneOfEachCurve()
        {
            var line = new LineCurve(P(0, 0), P(4, 0));
            // The reversed copy of the first line counts as its duplicate within 0.001. The line
            // at y 1 is 1 away, so two curves remain.
            var c = Solve.Run(new RemoveDuplicates(), new List<Curve> { line, new LineCurve(P(4, 0), P(0, 0)), new LineCurve(P(0, 1), P(4, 1)) }, 0.001);
            Assert.Equal(2, Solve.Out(c, 0).Count);
        }

        [Fact]
        public void SplitIntersectSplitsBothCurvesAtTheCrossing()
        {
            var c = Solve.Run(new SplitIntersect(), Cross());
            // Each input curve gets its own branch, two pieces in each: 2 paths and 4 items, each
            // piece 2 long.
            IGH_Structure tree = c.Params.Output[0].VolatileData;
            Assert.Equal(2, tree.PathCount);
            Assert.All(Solve.Out(c, 0), crv => Assert.Equal(2, Length(crv), 6));
            Assert.Equal(4, tree.DataCount);
        }

        [Fact]
        public void SplitIntersectTwinsSplitAsWell()
        {
            // The three obsolete twins are checked only for the piece count and for the absence of
            // errors.
            foreach (GH_Component twin in new GH_Component[] { new SplitIntersectSS_OBSOLETE(), new SplitIntersectSS2_OBSOLETE(), new SplitIntersectSS3_OBSOLETE() })
            {
                Solve.Run(twin, Cross());
                Assert.Equal(4, Solve.Out(twin, 0).Count);
                Assert.Empty(Errors(twin));
            }
        }

        [Fact]
        public void SplitIntersectKeepsAClosedCurveNothingCrosses()
        {
            // The circle meets nothing, so it passes through whole (length 2π) beside the
            // untouched line.
            var c = Solve.Run(new SplitIntersect(), new List<Curve> { new ArcCurve(new Circle(P(0, 0), 1)), new LineCurve(P(5, 0), P(6, 0)) });
            Assert.Equal(2, Solve.Out(c, 0).Count);
            Assert.Equal(2 * Math.PI, Length(Solve.Out(c, 0)[0]), 6);
        }

        // --- points ---

        [Fact]
        public void OcTreeSplitsFullCellsAndCountsTheirPoints()
        {
            // The points span a cube of side 3 split into eight cells of 1.5. The cell at the
            // origin holds (0,0,0), (1,1,1) and (0.5,0.5,0.5), more than 2, so it splits into
            // eight of 0.75. The other seven cells plus those eight make 15 boxes, empty ones
            // included. The counts total 5, with at most 2 per box.
            var pts = new List<Point3d> { P(0, 0, 0), P(1, 1, 1), P(2, 0, 0), P(3, 3, 3), P(0.5, 0.5, 0.5) };
            var c = Solve.Run(new ocTree(), pts, 2);
            List<Box> boxes = Solve.Out(c, 0).Cast<Box>().ToList();
            List<int> counts = Solve.Out(c, 1).Cast<int>().ToList();
            Assert.Equal(15, boxes.Count);
            Assert.Equal(5, counts.Sum());
            Assert.Equal(8, boxes.Count(b => Math.Abs(b.X.Length - 0.75) < 1e-9));
            Assert.True(counts.Max() <= 2);
        }

        [Fact]
        public void OcTreeOnAPlaneHoldsPointsBelowThePlaneOrigin()
        {
            // Three coordinates of the first point are negative, below the origin of world XY. The
            // boxes must still reach down to it, so the union of all boxes starts at (-4,-3,-2).
            var pts = new List<Point3d> { P(-4, -3, -2), P(-1, -1, -1), P(1, 2, 0.5), P(3, 1, 2) };
            var c = Solve.Run(new ocTree(), pts, 2, Plane.WorldXY);
            List<Box> boxes = Solve.Out(c, 0).Cast<Box>().ToList();
            Assert.Equal(4, Solve.Out(c, 1).Cast<int>().Sum());
            Assert.All(pts, p => Assert.Contains(boxes, b => b.Contains(p)));
            BoundingBox all = BoundingBox.Empty;
            foreach (Box b in boxes) all.Union(b.BoundingBox);
            Assert.Equal(0, all.Min.DistanceTo(P(-4, -3, -2)), 6);
        }

        [Fact]
        public void ProximityGeometryKeepsPointsNearTheGeometry()
        {
            Brep box = new Box(Plane.WorldXY, new Interval(9, 11), new Interval(9, 11), new Interval(0, 1)).ToBrep();
            // The box spans 9..11 in x and y and 0..1 in z. (10,10,1.4) is 0.4 above its top and
            // (1,0.5) is 0.5 from the line, both within 0.6. (1,2) is 2 from the line and (5,5,5)
            // is far from both. The kept points come out in input order.
            var c = Solve.Run(new proximityGeometry(), new List<object> { new LineCurve(P(0, 0), P(4, 0)), box },
                new List<Point3d> { P(1, 0.5), P(1, 2), P(10, 10, 1.4), P(5, 5, 5) }, 0.6);
            Assert.Equal(new object[] { P(1, 0.5), P(10, 10, 1.4) }, Solve.Out(c, 0));
        }

        // --- data trees ---

        [Fact]
        public void CreateTreeGroupsItemsByPathText()
        {
            // The path texts a, b, a, c give three distinct paths, a, b and c. Branch {0}, for a,
            // holds the values 1 and 3, at the positions where a appears.
            var c = Solve.Run(new CreateTree(), new List<string> { "a", "b", "a", "c" }, new List<double> { 1, 2, 3, 4 });
            Assert.Equal(new object[] { "a", "b", "c" }, Solve.Out(c, 0));
            IGH_Structure tree = c.Params.Output[1].VolatileData;
            Assert.Equal(new[] { "1", "3" }, tree.get_Branch(new GH_Path(0)).Cast<IGH_Goo>().Select(g => g.ToString()));
            Assert.Equal(3, tree.PathCount);
        }

        [Fact]
        public void DynamicPathMapperMovesItemsToNewPaths()
        {
            // Item i of branch {A} moves to {i;A}. All three values start in {0}, so 5, 6 and 7
            // land in {0;0}, {1;0} and {2;0}.
            var c = Solve.Run(new DynamicPathMapper(), new List<double> { 5, 6, 7 }, "{A}(i)", "{i;A}");
            IGH_Structure tree = c.Params.Output[0].VolatileData;
            Assert.Equal(new[] { "{0;0}", "{1;0}", "{2;0}" }, tree.Paths.Select(p => p.ToString()));
            Assert.Equal("7", tree.get_Branch(new GH_Path(2, 0))[0].ToString());
        }

        // --- document data ---

        // A block "Frame" of a line and a point (base point 5,0,0) placed once at 5,0,0; returns the instance id.
        private static Guid Block(RhinoDoc doc)
        {
            var onRed = new ObjectAttributes { Name = "pin", LayerIndex = doc.Layers.Add("Red", Color.Red) };
            int index = doc.InstanceDefinitions.Add("Frame", "", P(5, 0), new GeometryBase[] { new LineCurve(P(5, 0), P(6, 0)), new Rhino.Geometry.Point(P(7, 2)) },
                new[] { new ObjectAttributes(), onRed });
            // The definition holds its geometry relative to the base point 5,0,0. Translating the
            // instance by 5 along x therefore puts the line back at x 5 and the point at 7,2, the
            // coordinates given above.
            return doc.Objects.AddInstanceObject(index, Transform.Translation(new Vector3d(5, 0, 0)));
        }

        [Fact]
        public void BreakBlocksGivesThePlacedGeometryWithLayersAndBlockName()
        {
            Typed.Run();
            Guid id = Block(Typed.Session.Doc);
            var c = Here(new BreakBlocks(), new List<string> { id.ToString() });
            Assert.Equal(new[] { P(7, 2) }, Solve.Out(c, 0).OfType<Point3d>());
            Assert.Equal(5, ((Curve)Solve.Out(c, 0)[0]).PointAtStart.X, 9);
            // Layer and object name follow the pieces in order: the line has default attributes
            // (layer "Default", no name), and the point is "pin" on "Red". The block name comes
            // once per instance.
            Assert.Equal(new object[] { "Default", "Red" }, Solve.Out(c, 1));
            Assert.Equal(new object[] { "", "pin" }, Solve.Out(c, 2));
            Assert.Equal(new object[] { "Frame" }, Solve.Out(c, 3));
        }

        [Fact]
        public void BreakBlocksPlacesNestedBlocksInnerFirst()
        {
            Typed.Run();
            RhinoDoc doc = Typed.Session.Doc;
            int pin = doc.InstanceDefinitions.Add("Pin", "", Point3d.Origin, new Rhino.Geometry.Point(P(1, 0)), null);
            var inner = new InstanceReferenceGeometry(doc.InstanceDefinitions[pin].Id, Transform.Translation(0, 2, 0));
            int frame = doc.InstanceDefinitions.Add("Frame2", "", Point3d.Origin, inner, null);
            // The inner Pin's point (1,0) is moved by (0,2) to (1,2). The 90° rotation then takes
            // it to (-2,1), and the translation by 10 takes it to (8,1). This is the point checked
            // on the nested path {0;0;0}.
            Transform placed = Transform.Translation(10, 0, 0) * Transform.Rotation(Math.PI / 2, Point3d.Origin);
            Guid id = doc.Objects.AddInstanceObject(frame, placed);
            var c = Here(new BreakBlocks(), new List<string> { id.ToString() });
            IGH_Structure geometry = c.Params.Output[0].VolatileData;
            Point3d at = ((GH_Point)geometry.get_Branch(new GH_Path(0, 0, 0))[0]).Value;
            Assert.Equal(0, at.DistanceTo(P(8, 1)), 9);
            Assert.Equal(new object[] { "Frame2", "Pin" }, Solve.Out(c, 3));
        }

        [Fact]
        public void BreakBlocksWarnsOnAnObjectThatIsNoBlock()
        {
            Typed.Run();
            // A plain point object is no block instance, so it gives a warning and no geometry.
            Guid id = Typed.Session.Doc.Objects.AddPoint(P(1, 1));
            var c = Here(new BreakBlocks(), new List<string> { id.ToString() });
            Assert.Single(c.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(Solve.Out(c, 0));
        }

        [Fact]
        public void BreakBlocksFlatAndCreateBlockExplodeOneInstance()
        {
            Typed.Run();
            Guid id = Block(Typed.Session.Doc);
            foreach (GH_Component c in new GH_Component[] { new BreakBlocksFlat(), new CreateBlock() })
            {
                // These two components take the id as a single item rather than a list.
                Here(c, id.ToString());
                Assert.Equal(new[] { P(7, 2) }, Solve.Out(c, 0).OfType<Point3d>());
                Assert.Equal(new object[] { "Default", "Red" }, Solve.Out(c, 1));
            }
        }

        [Fact]
        public void CreateBlockReportsAnUnknownId()
        {
            Typed.Run();
            // A fresh Guid matches no document object, so exactly one error is raised.
            var c = Here(new CreateBlock(), Guid.NewGuid().ToString());
            Assert.Single(Errors(c));
        }

        [Fact]
        public void ObjectsByLayerAndColorFindTheDocumentObjects()
        {
            Typed.Run();
            RhinoDoc doc = Typed.Session.Doc;
            // The black point is on the default layer, the red one takes its colour from the Red
            // layer, and the green one has its own Lime (0,255,0) colour.
            Guid black = doc.Objects.AddPoint(P(0, 0));
            Guid red = doc.Objects.AddPoint(P(1, 0), new ObjectAttributes { LayerIndex = doc.Layers.Add("Red", Color.Red) });
            Guid green = doc.Objects.AddPoint(P(2, 0), new ObjectAttributes { ColorSource = ObjectColorSource.ColorFromObject, ObjectColor = Color.Lime });
            var byLayer = Here(new ObjectsByLayer(), new List<string> { "Red", "Default" });
            // Results follow the order of the layer names, so both Default-layer points come after
            // the Red one.
            Assert.Equal(new object[] { red, black, green }, Solve.Out(byLayer, 0));
            var byColour = Here(new ObjectsByColor(), new List<string> { "0,255,0", "255,0,0", "0,0,0" });
            // A colour matches an object's displayed colour: Red comes from the layer and black
            // from the default layer.
            Assert.Equal(new object[] { green, red, black }, Solve.Out(byColour, 0));
        }

        // --- units ---

        [Fact]
        public void FractionalToDoubleReadsFeetInchesAndFraction()
        {
            // 3 feet 6¾ inches is 3 + 6.75/12 = 3.5625 feet.
            var c = Solve.Run(new FractionalToDouble(), "3'6-3/4\"");
            Assert.Equal(3 + 6.75 / 12, (double)Solve.Out(c, 0).Single(), 12);
        }

        [Fact]
        public void UnitParameterGivesItsValueAndRoundTrips()
        {
            var p = new ParameterStress();
            p.SetPersistentData((int)Units.Stress.MegaPascal);
            var doc = new GH_Document();
            doc.AddObject(p, true);
            // The persistent value is expected to reach the volatile data as the enum's integer.
            Assert.Equal(new object[] { (int)Units.Stress.MegaPascal }, p.VolatileData.AllData(true).Select(g => g.ScriptVariable()));
            var chunk = new GH_Chunk("param");
            // The chunk written by one parameter is read into a new one, and the stored enum value
            // must survive the trip.
            p.Write(chunk);
            var back = new ParameterStress();
            back.Read(chunk);
            Assert.Equal((int)Units.Stress.MegaPascal, back.PersistentData.get_FirstItem(true).Value);
        }

        [Fact]
        public void UnitParameterReadsTheOldNamedLayout()
        {
            // An older file: an "ItemList" chunk whose items hold the enum's name.
            var chunk = new GH_Chunk("param");
            GH_IWriter list = chunk.CreateChunk("ItemList");
            list.SetInt32("count", 1);
            GH_IWriter branch = list.CreateChunk("branch", 0);
            branch.SetString("path", "{0}");
            branch.SetInt32("count", 2);
            // Item 0 stores the enum by name inside a "Force" chunk, and item 1 stores a plain
            // integer. Read must turn the name into the enum's integer and keep the 1 as it is.
            branch.CreateChunk("item", 0).CreateChunk("Force").SetString("Force", "MegaNewton");
            branch.CreateChunk("item", 1).SetInt32("value", 1);
            var p = new ParameterForceUnit();
            Assert.True(p.Read(chunk));
            Assert.Equal(new[] { (int)Units.Force.MegaNewton, 1 }, p.PersistentData.get_Branch(new GH_Path(0)).Cast<GH_Integer>().Select(g => g.Value));
        }

        [Fact]
        public void UnitGooWritesAndReadsItsValue()
        {
            var chunk = new GH_Chunk("goo");
            Assert.True(new GH_MomentUnit(Units.Moment.NewtonMetre).Write(chunk));
            var back = new GH_MomentUnit();
            back.Read(chunk);
            Assert.Equal(Units.Moment.NewtonMetre, back.Value);
            // ToString gives the enum member's name.
            Assert.Equal("NewtonMetre", back.ToString());
        }
    }
}
