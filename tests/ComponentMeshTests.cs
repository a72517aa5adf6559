/*
 * Runs the mesh and form-finding components on small inputs built in code and checks their outputs
 * against numbers worked out by hand. Each component's inputs are passed by position to Solve.Run,
 * with null for an input left at its default. Its output lists are then read back with Solve.Out.
 * The shared helpers build the inputs: a flat 10 x 10 mesh, a square network of separate segments
 * with one interior node that can be moved, and a closed square. Further helpers read results:
 * first item, segment ends, nearest distance, boundary test and an area that treats meshes and
 * breps alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;
using ZenviNia.GH.BullAnt;

namespace ZenviNia.Tests
{
    /// <summary>
    /// The mesh and form-finding components: relax and form finding, inflation, mesh utilities, curve networks,
    /// voids and unroll, with their hidden twins and goo types.
    /// </summary>
    public class ComponentMeshTests
    {
        /// <summary>
        /// With the default 6 cells each way the mesh has 7 x 7 = 49 vertices. The tests take
        /// vertex 0 as the corner (0,0) and vertex 24 as the centre (5,5), since the vertices come
        /// out row by row.
        /// </summary>
        private static Mesh Grid(int n = 6, double size = 10) =>
            Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, size), new Interval(0, size), n, n);

        // A square grid of n x n cells as separate segments (the networks are graphs of segments);
        // the interior node at (h, h) can be moved to `moved`.
        private static List<Curve> Net(int n = 3, double size = 9, Point3d? moved = null)
        {
            // Cell width; with the defaults 9 / 3 = 3.
            double h = size / n;
            // The exact comparison works because each interior coordinate is i * h with the same
            // h, so both segments meeting at (h, h) get the moved point and the network stays
            // joined there.
            Point3d P(double x, double y) => moved.HasValue && x == h && y == h ? moved.Value : new Point3d(x, y, 0);
            var c = new List<Curve>();
            // Each pass adds one vertical and one horizontal segment, which gives (n + 1) x n x 2
            // segments: 24 for the default, and 40 for Net(4, 12).
            for (int i = 0; i <= n; i++)
                for (int j = 0; j < n; j++)
                {
                    c.Add(new LineCurve(P(i * h, j * h), P(i * h, (j + 1) * h)));
                    c.Add(new LineCurve(P(j * h, i * h), P((j + 1) * h, i * h)));
                }
            return c;
        }

        /// <summary>
        /// The start point is repeated at the end, so the five points make a closed loop of four
        /// edges.
        /// </summary>
        private static PolylineCurve Square(double size = 4) => new PolylineCurve(new[]
            { new Point3d(0, 0, 0), new Point3d(size, 0, 0), new Point3d(size, size, 0), new Point3d(0, size, 0), new Point3d(0, 0, 0) });

        /// <summary>
        /// Takes the first item of the chosen output that is a T; LINQ's First throws if there is
        /// none, which fails the test.
        /// </summary>
        private static T First<T>(GH_Component c, int output = 0) => Solve.Out(c, output).OfType<T>().First();

        /// <summary>
        /// Both endpoints of each curve, so a node shared by k segments appears k times; Cast
        /// throws if an output item is not a Curve.
        /// </summary>
        private static IEnumerable<Point3d> Ends(IEnumerable<object> curves) =>
            curves.Cast<Curve>().SelectMany(c => new[] { c.PointAtStart, c.PointAtEnd });

        /// <summary>
        /// Enumerable.Min throws on an empty sequence, so an empty result fails here rather than
        /// passing quietly.
        /// </summary>
        private static double Nearest(IEnumerable<Point3d> points, Point3d to) => points.Min(p => p.DistanceTo(to));

        /// <summary>
        /// True within 1e-6 of any side of the square [0, size] x [0, size].
        /// </summary>
        private static bool OnBoundary(Point3d p, double size) =>
            Math.Abs(p.X) < 1e-6 || Math.Abs(p.Y) < 1e-6 || Math.Abs(p.X - size) < 1e-6 || Math.Abs(p.Y - size) < 1e-6;

        /// <summary>
        /// Meshes are summed by hand, face by face; any other geometry is cast to Brep and measured
        /// by AreaMassProperties.
        /// </summary>
        private static double Area(GeometryBase g)
        {
            if (!(g is Mesh m))
                return AreaMassProperties.Compute((Brep)g).Area;
            double a = 0;
            foreach (MeshFace f in m.Faces)
            {
                // D is read for triangles too, where RhinoCommon stores it equal to C, so the
                // second half is only added for quads.
                Point3d p0 = m.Vertices[f.A], p1 = m.Vertices[f.B], p2 = m.Vertices[f.C], p3 = m.Vertices[f.D];
                // Half the cross product's length is the area of triangle A B C. For a unit square
                // quad this gives 0.5 here and another 0.5 from A C D, 1 in all.
                a += Vector3d.CrossProduct(p1 - p0, p2 - p0).Length / 2;
                // A quad is taken as two triangles split along the A to C diagonal, which is exact
                // for the flat faces used in these tests.
                if (f.IsQuad)
                    a += Vector3d.CrossProduct(p2 - p0, p3 - p0).Length / 2;
            }
            return a;
        }

        // ---- relax and form finding ----

        [Fact]
        public void MeshRelaxParams_FeedsTheRelaxerThroughItsGoo()
        {
            // Verify Results is the relaxer's "freeze edge" flag: off lets the boundary move too.
            var free = Solve.Run(new MeshRelaxParams(), null, null, null, null, 50, false);
            // The parameter component gives exactly one goo item; Single throws if it gives none
            // or more.
            IGH_Goo goo = free.Params.Output[0].VolatileData.AllData(true).Single();
            Assert.IsType<ZenviNia.GH_MeshRelaxParams>(goo);
            Mesh m = Grid();
            // The corner vertex is dragged off the plane's edge so that a free boundary has
            // something to pull back.
            m.Vertices.SetVertex(0, new Point3d(-2, -2, 0));
            // The goo goes to the eighth input, after the mesh and six inputs left at their
            // defaults.
            var relaxed = First<Mesh>(Solve.Run(new minShapeMesh(), m, null, null, null, null, null, null, goo));
            // More than 0.01 away means the corner was moved by the relaxer.
            Assert.True(Nearest(relaxed.Vertices.Select(v => (Point3d)v), new Point3d(-2, -2, 0)) > 0.01);
            var kept = First<Mesh>(Solve.Run(new minShapeMesh(), m));
            // Without the goo the corner stays within 1e-6 of where it was put, so the default
            // keeps the boundary fixed.
            Assert.True(Nearest(kept.Vertices.Select(v => (Point3d)v), new Point3d(-2, -2, 0)) < 1e-6);
        }

        [Fact]
        public void RelaxParamsWiredInTheGrasshopperCommandChangeTheSolversResult()
        {
            // Component 1 frees the boundary; component 2 is wired to it (input 8), component 3 keeps its default.
            string output = Typed.Run("MeshPlane", "XFaces=4", "YFaces=4", "0,0,0", "10,10,0",
                "Grasshopper", "RelaxParams", "", "", "", "", "5", "false",
                "Grasshopper", "minShapeMesh", "1", "", "", "", "", "", "", "<1",
                "Grasshopper", "minShapeMesh", "1", "", "", "", "", "", "", "");
            Assert.Contains("Component 2: ", output);
            // Reads the X extent of a document object's bounding box. The plane starts 10 wide, so
            // a freed boundary shows up as less than 9.9, and the default keeps exactly 10.
            double Width(uint id) => Typed.Session.Doc.Objects.Find(id).Geometry.GetBoundingBox(true).Diagonal.X;
            Assert.True(Width(2) < 9.9);
            Assert.Equal(10, Width(3), 6);
        }

        [Fact]
        public void MeshRelaxParamsSS_OBSOLETE_GivesParams()
        {
            // The older twin takes no inputs here and still gives the same goo type.
            var c = Solve.Run(new MeshRelaxParamsSS_OBSOLETE());
            Assert.IsType<ZenviNia.GH_MeshRelaxParams>(c.Params.Output[0].VolatileData.AllData(true).Single());
        }

        [Fact]
        public void curveNetworkForceDensity_PullsAMovedNodeBackAndKeepsTheBoundary()
        {
            // The node at (3,3) starts 1.5 off in X and 1.2 off in Y.
            var c = Solve.Run(new curveNetworkForceDensity(), Net(moved: new Point3d(4.5, 4.2, 0)));
            var ends = Ends(Solve.Out(c, 0)).ToList();
            // No segments are added or dropped by this component: 24 in, 24 out.
            Assert.Equal(24, Solve.Out(c, 0).Count);
            // The moved node is sqrt(1.5² + 1.2²) ≈ 1.92 from (3,3), so some end must come back
            // within about 0.96 of it.
            Assert.True(Nearest(ends, new Point3d(3, 3, 0)) < new Point3d(4.5, 4.2, 0).DistanceTo(new Point3d(3, 3, 0)) / 2);
            // The corner (9,9) and the edge node (0,6) are on the boundary and must stay exact.
            Assert.True(Nearest(ends, new Point3d(9, 9, 0)) < 1e-9 && Nearest(ends, new Point3d(0, 6, 0)) < 1e-9);
        }

        [Fact]
        public void curveNetworkForceEqLength_KeepsAnEvenGridAndItsBoundary()
        {
            // An even grid is already balanced: it comes back as it went in.
            var even = Solve.Out(Solve.Run(new curveNetworkForceEqLength(), Net()), 0).Cast<Curve>().ToList();
            Assert.Equal(24, even.Count);
            // Every segment is still one cell width, 3, to six decimals.
            Assert.All(even, x => Assert.Equal(3, x.GetLength(), 6));
            // A moved node: the free nodes are moved (and links added), the twelve-edge boundary stays put.
            var c = Solve.Run(new curveNetworkForceEqLength(), Net(moved: new Point3d(4.5, 4.2, 0)));
            var ends = Ends(Solve.Out(c, 0)).ToList();
            // More than 24 segments shows that links were added.
            Assert.True(Solve.Out(c, 0).Count > 24);
            // No end is left at the moved position.
            Assert.True(Nearest(ends, new Point3d(4.5, 4.2, 0)) > 0.01);
            // Four corners and two edge nodes, (3,0) and (9,6), are checked to stay exact.
            foreach (Point3d corner in new[] { new Point3d(0, 0, 0), new Point3d(9, 0, 0), new Point3d(9, 9, 0), new Point3d(0, 9, 0), new Point3d(3, 0, 0), new Point3d(9, 6, 0) })
                Assert.True(Nearest(ends, corner) < 1e-9);
            // No node leaves the 9 x 9 square.
            Assert.All(ends, p => Assert.True(p.X >= 0 && p.X <= 9 && p.Y >= 0 && p.Y <= 9));
            // The older twin (which lets the fixed nodes move too) keeps an even grid as well.
            var old = Solve.Out(Solve.Run(new curveNetworkForceEqLengthSS_OBSOLETE(), Net()), 0).Cast<Curve>().ToList();
            Assert.Equal(24, old.Count);
            Assert.All(old, x => Assert.Equal(3, x.GetLength(), 6));
        }

        [Fact]
        public void curveNetworkForceEqLength_ACornerSplitTurningTheOtherWayKeepsTheBoundaryChain()
        {
            // Corner splits whose other fixed neighbour comes before the boundary node: the new
            // boundary midpoint must join the chain, or a later split runs off it and fails, and its
            // link must name its own member, or a later split rewires another one and lines cross.
            var net = Net(5, 15, new Point3d(3.1, 3.2, 0));
            // With h = 3 the moved node sits near (3,3). The two added diagonals cut corner cells
            // at the right-hand boundary, x = 15.
            net.Add(new LineCurve(new Point3d(15, 6, 0), new Point3d(12, 9, 0)));
            net.Add(new LineCurve(new Point3d(15, 3, 0), new Point3d(12, 6, 0)));
            // The third input is set to 7 for both cases.
            var c = Solve.Run(new curveNetworkForceEqLength(), net, null, 7);
            // Passing needs no error message and a non-empty output.
            Assert.Empty(c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.NotEmpty(Solve.Out(c, 0));

            // A second layout: a different moved node and one diagonal from the corner (15,0).
            net = Net(5, 15, new Point3d(1.8, 2.9, 0));
            net.Add(new LineCurve(new Point3d(15, 0, 0), new Point3d(12, 3, 0)));
            // Each result is reduced to the straight line between its ends for the crossing test.
            var lines = Solve.Out(Solve.Run(new curveNetworkForceEqLength(), net, null, 7), 0).Cast<Curve>().Select(x => new Line(x.PointAtStart, x.PointAtEnd)).ToList();
            Assert.NotEmpty(lines);
            // Every pair is checked once. A crossing counts only if it falls strictly inside both
            // segments (more than 1e-6 from their ends), so segments that share an endpoint pass.
            for (int i = 0; i < lines.Count; i++)
                for (int j = i + 1; j < lines.Count; j++)
                    if (Rhino.Geometry.Intersect.Intersection.LineLine(lines[i], lines[j], out double a, out double b, 1e-9, true))
                        Assert.False(a > 1e-6 && a < 1 - 1e-6 && b > 1e-6 && b < 1 - 1e-6, lines[i] + " crosses " + lines[j]);
        }

        [Fact]
        public void curveNetworkForceEqLength_WithTheFixedNodesIncludedKeepsAMovedGridWhole()
        {
            // Checkpoint (and the older twin, always) lets the fixed nodes push their free
            // neighbours; a long boundary member between two fixed nodes is not split.
            foreach (GH_Component c in new GH_Component[] { Solve.Run(new curveNetworkForceEqLength(), Net(moved: new Point3d(4.5, 4.2, 0)), null, 10, null, null, true),
                Solve.Run(new curveNetworkForceEqLengthSS_OBSOLETE(), Net(moved: new Point3d(4.5, 4.2, 0)), null, 10) })
            {
                // Both the current component with its sixth input on and the older twin must
                // finish without errors and keep the four corners.
                Assert.Empty(c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
                var ends = Ends(Solve.Out(c, 0)).ToList();
                foreach (Point3d corner in new[] { new Point3d(0, 0, 0), new Point3d(9, 0, 0), new Point3d(9, 9, 0), new Point3d(0, 9, 0) })
                    Assert.True(Nearest(ends, corner) < 1e-9);
            }
        }

        [Fact]
        public void curveNetworkForceEqLength_ATriangleAtACornerIsLeftAsItIs()
        {
            // A diagonal from an inner corner node to the boundary makes a corner cell that is no
            // quad; it has nothing to split and comes back as it went in.
            var net = Net(4, 12);
            // With h = 3 the diagonal from (0,3) to (3,6) is sqrt(18) ≈ 4.24 long and cuts off a
            // triangle near the corner (0,6).
            net.Add(new LineCurve(new Point3d(0, 3, 0), new Point3d(3, 6, 0)));
            var c = Solve.Run(new curveNetworkForceEqLength(), net, null, 1);
            Assert.Empty(c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            // 40 grid segments plus the diagonal make 41. All 40 grid segments keep length 3, so
            // nothing was split or moved.
            Assert.Equal(41, Solve.Out(c, 0).Count);
            Assert.Equal(40, Solve.Out(c, 0).Cast<Curve>().Count(x => Math.Abs(x.GetLength() - 3) < 1e-6));
        }

        [Fact]
        public void curveNetworkForceDensity_NeedsFourCurves()
        {
            // Three segments is one fewer than the component needs; the output is empty rather
            // than an error being checked.
            var c = Solve.Run(new curveNetworkForceDensity(), Net().Take(3).ToList());
            Assert.Empty(Solve.Out(c, 0));
        }

        [Fact]
        public void minShapeMesh_FlattensARaisedVertexWithinAFixedBoundary()
        {
            Mesh m = Grid();
            // The centre vertex is lifted to z = 3 while every boundary vertex stays at z = 0.
            m.Vertices.SetVertex(24, new Point3d(5, 5, 3));
            // The current component and both older twins are held to the same result.
            foreach (GH_Component c in new GH_Component[] { Solve.Run(new minShapeMesh(), m), Solve.Run(new minShapeMeshSS_OBSOLETE(), m), Solve.Run(new minShapeMeshSS2_OBSOLETE(), m) })
            {
                var r = First<Mesh>(c).Vertices.Select(v => (Point3d)v).ToList();
                // The lifted centre must drop to within 0.05 of the plane.
                Assert.True(r.Max(v => v.Z) < 0.05);
                // The boundary stays where it was, vertex for vertex.
                foreach (Point3d v in m.Vertices.Select(v => (Point3d)v).Where(v => OnBoundary(v, 10)))
                    Assert.True(Nearest(r, v) < 1e-6);
            }
        }

        // ---- inflation ----

        [Fact]
        public void MeshInflateParams_UnitScalesTheDecayTimeAndRoundTrips()
        {
            // Through the Transform input of inflateMesh: E = 1000 / 1000 (kPa) inflates far more than E = 1000.
            var p = Solve.Run(new MeshInflateParams());
            IGH_Goo goo = p.Params.Output[0].VolatileData.AllData(true).Single();
            Assert.Equal("IParams", goo.TypeName);
            // The goo goes to the seventh input; 2.0 is the second input for both runs.
            Mesh soft = First<Mesh>(Solve.Run(new inflateMesh(), Grid(), 2.0, null, null, null, null, goo));
            Mesh stiff = First<Mesh>(Solve.Run(new inflateMesh(), Grid(), 2.0));
            // The two heights must differ at three decimals.
            Assert.NotEqual(soft.Vertices.Max(v => v.Z), stiff.Vertices.Max(v => v.Z), 3);

            // The chosen pressure unit is kept when the component is written and read back.
            var first = new MeshInflateParams();
            // The fourth input is the unit; its stored value is replaced with 0 so the round trip
            // has a value to carry.
            var unit = (Grasshopper.Kernel.Parameters.Param_Integer)first.Params.Input[3];
            unit.PersistentData.Clear();
            unit.SetPersistentData(0);
            // The component is written under the key "c" and read back into a new instance that
            // has its own defaults.
            var archive = new GH_Archive();
            Assert.True(archive.AppendObject(first, "c"));
            var second = new MeshInflateParams();
            Assert.True(archive.ExtractObject(second, "c"));
            Assert.Equal(0, ((GH_Integer)((Grasshopper.Kernel.Parameters.Param_Integer)second.Params.Input[3]).PersistentData.AllData(true).Single()).Value);
        }

        [Fact]
        public void MeshInflateParams_ScalesThePressureAdjustmentByTheUnitOnly()
        {
            // 1 kPa with 0.001 kPa inflates as 1000 Pa with 1 Pa does, and Verify Results does not change it.
            double Middle(double e, double adjust, int unit, bool verify)
            {
                // The inputs by position are e, a default, the adjustment, the unit and the verify
                // flag. The goo then drives inflateMesh, and the height of centre vertex 24 is
                // returned.
                IGH_Goo goo = Solve.Run(new MeshInflateParams(), e, null, adjust, unit, verify).Params.Output[0].VolatileData.AllData(true).Single();
                return First<Mesh>(Solve.Run(new inflateMesh(), Grid(), 2.0, null, null, null, null, goo)).Vertices[24].Z;
            }
            // The baseline is unit 0 with 1000 and 1. Unit 1 with both values a thousand times
            // smaller must match it to six decimals.
            double pa = Middle(1000, 1, 0, true);
            Assert.Equal(pa, Middle(1, 0.001, 1, true), 6);
            Assert.Equal(pa, Middle(1000, 1, 0, false), 6);
        }

        [Fact]
        public void inflateMesh_RaisesTheMiddleAndKeepsTheNakedEdges()
        {
            // The result keeps the input's faces, so vertex i must still be vertex i.
            Mesh input = Grid();
            Mesh m = First<Mesh>(Solve.Run(new inflateMesh(), input, 2.0));
            // Equal face counts let vertex indices of input and result be compared one to one.
            Assert.Equal(input.Faces.Count, m.Faces.Count);
            Assert.True(m.Vertices[24].Z > 0.3);
            // The centre rises straight up: it stays within 1e-3 of the vertical line over (5,5).
            Assert.True(new Point3d(m.Vertices[24]).DistanceTo(new Point3d(5, 5, m.Vertices[24].Z)) < 1e-3);
            // Boundary vertices are compared by index and must be equal.
            for (int i = 0; i < m.Vertices.Count; i++)
                if (OnBoundary(input.Vertices[i], 10))
                    Assert.Equal(input.Vertices[i], m.Vertices[i]);
        }

        [Fact]
        public void inflateMesh_AClosedMeshWithNoRestraintGivesNothing()
        {
            // Meshing a box brep can give several meshes, so they are appended into one empty
            // mesh. The result is closed and has no naked edges to restrain.
            Mesh box = Mesh.CreateFromBrep(Brep.CreateFromBox(new Box(Plane.WorldXY, new Interval(0, 4), new Interval(0, 4), new Interval(0, 4))), MeshingParameters.Default)
                .Aggregate(new Mesh(), (a, b) => { a.Append(b); return a; });
            var c = Solve.Run(new inflateMesh(), box, 2.0);
            Assert.Empty(Solve.Out(c, 0));
        }

        [Fact]
        public void inflateSurface_BendsTheMiddleAndKeepsTheEdges()
        {
            var c = Solve.Run(new inflateSurface(), new PlaneSurface(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10)), 2.0);
            Surface s = First<Brep>(c).Faces[0];
            // The point at the middle of both domains is lifted more than 0.3.
            Assert.True(Math.Abs(s.PointAt(s.Domain(0).Mid, s.Domain(1).Mid).Z) > 0.3);
            // The point at the low end of u, halfway along v, lies on an edge and stays at z = 0.
            Assert.Equal(0, s.PointAt(s.Domain(0).Min, s.Domain(1).Mid).Z, 6);
        }

        [Fact]
        public void inflateMeshHeight_ReachesTheLevel()
        {
            // Height Factor 10 is the first pressure; Level 2 the height to reach within the plane deviation.
            foreach (GH_Component c in new GH_Component[] { Solve.Run(new inflateMeshHeight(), Grid(), 10.0, null, null, 2.0), Solve.Run(new inflateMeshHeight2_OBSOLETE(), Grid(), 10.0, null, null, 2.0) })
            {
                Mesh m = First<Mesh>(c);
                // The highest vertex lands on 2.0 to two decimals.
                Assert.Equal(2.0, m.Vertices.Max(v => v.Z), 2);
                // The second output is a number that ends above the starting 10.
                Assert.True(First<double>(c, 1) > 10);
            }
            // The older twin is called like inflateMesh and must lift the centre the same way.
            Mesh older = First<Mesh>(Solve.Run(new inflateMesh3_OBSOLETE(), Grid(), 2.0));
            Assert.True(older.Vertices[24].Z > 0.3);
        }

        // ---- mesh ----

        [Fact]
        public void MeshPaths_TracesTheGridLines()
        {
            var curves = Solve.Out(Solve.Run(new MeshPaths(), Grid()), 0).Cast<Curve>().ToList();
            // A 6 x 6 grid has 7 lines each way, 14 in all, and each spans the full 10.
            Assert.Equal(14, curves.Count);
            Assert.All(curves, c => Assert.Equal(10, c.GetLength(), 6));
        }

        [Fact]
        public void MeshSurface_MeshesAFourSidedPatchAtTheEdgeLength()
        {
            // A 4 x 4 patch at edge length 1 gives 4 x 4 faces, so 5 x 5 = 25 vertices and area
            // 16.
            var c = Solve.Run(new MeshSurface(), new PlaneSurface(Plane.WorldXY, new Interval(0, 4), new Interval(0, 4)).ToBrep(), 1.0);
            Mesh m = First<Mesh>(c);
            Assert.Equal(25, m.Vertices.Count);
            Assert.Equal(16, Area(m), 6);
            // A box is not a single four-sided patch, so nothing comes out.
            var box = Solve.Run(new MeshSurface(), Brep.CreateFromBox(new Box(Plane.WorldXY, new Interval(0, 4), new Interval(0, 4), new Interval(0, 4))), 1.0);
            Assert.Empty(Solve.Out(box, 0));
        }

        [Fact]
        public void falseColorMesh_ColoursEachVertexByItsValue()
        {
            // Values 0 to 8, one for each of the 3 x 3 vertices of Grid(2).
            var values = Enumerable.Range(0, 9).Select(i => (double)i).ToList();
            Mesh m = First<Mesh>(Solve.Run(new falseColorMesh(), Grid(2), values));
            Assert.Equal(9, m.VertexColors.Count);
            Assert.NotEqual(m.VertexColors[0], m.VertexColors[8]);
            // The centre vertex 4 holds value 4. Mapped over the range 0 to 8 that is 4 / 8 = 0.5,
            // the fraction its colour must match.
            Assert.Equal(ZenviNia.valleBex.contourColour(0.5), m.VertexColors[4]);
            // All values equal: no range to map, no output.
            Assert.Empty(Solve.Out(Solve.Run(new falseColorMesh(), Grid(2), values.Select(v => 1.0).ToList()), 0));
        }

        [Fact]
        public void meshRepel_StepsEachVertexTowardItsNeighbours()
        {
            // One loop at the default ratio 0.3: the corner (0,0) with neighbours (5/3,0) and (0,5/3) moves to (0.5,0.5).
            Mesh r = First<Mesh>(Solve.Run(new meshRepel(), Grid(), null, null, null, null, 1));
            Assert.Equal(49, r.Vertices.Count);
            Assert.True(r.Vertices[0].DistanceTo(new Point3f(0.5f, 0.5f, 0)) < 1e-5);
            // No loop: the mesh comes back as it was.
            Mesh same = First<Mesh>(Solve.Run(new meshRepel(), Grid(), null, null, null, null, 0));
            // Compared vertex by vertex with a new Grid().
            Assert.Equal(Grid().Vertices.Select(v => v), same.Vertices.Select(v => v));
        }

        [Fact]
        public void meshResize_SplitsLongEdgesAndKeepsTheArea()
        {
            // Three passes at size 2: edges end between size / 2 and 2 x size.
            Mesh m = First<Mesh>(Solve.Run(new meshResize(), Grid(2), 2.0, 3));
            Assert.True(m.Faces.Count > 4);
            // Splitting a flat mesh keeps its area at 100.
            Assert.Equal(100, Area(m), 6);
            // Every edge must lie between size / 2 = 1 and 2 x size = 4.
            for (int i = 0; i < m.TopologyEdges.Count; i++)
                Assert.InRange(m.TopologyEdges.EdgeLine(i).Length, 1.0, 4.0);
        }

        [Fact]
        public void meshToBrep_GivesABrepOfTheSameArea()
        {
            Brep b = First<Brep>(Solve.Run(new meshToBrep(), Grid(2)));
            Assert.Equal(100, Area(b), 6);
        }

        [Fact]
        public void vectorStreams_FollowsTheField()
        {
            // A 5 x 5 set of seed points at 0.5, 2.5, ... 8.5, inside the 10 x 10 mesh.
            var pts = new List<Point3d>();
            for (int i = 0; i < 5; i++)
                for (int j = 0; j < 5; j++)
                    pts.Add(new Point3d(i * 2 + 0.5, j * 2 + 0.5, 0));
            // A uniform field pointing along +X.
            var vecs = pts.Select(p => new Vector3d(1, 0, 0)).ToList();
            var curves = Solve.Out(Solve.Run(new vectorStreams(), pts, vecs, Grid(), 2.0), 0).Cast<Curve>().ToList();
            Assert.NotEmpty(curves);
            // At least one stream runs more than 1 along X, and none drifts in Y.
            Assert.Contains(curves, c => c.PointAtEnd.X - c.PointAtStart.X > 1);
            Assert.All(curves, c => Assert.True(Math.Abs(c.PointAtEnd.Y - c.PointAtStart.Y) < 1e-6));
        }

        // ---- curve networks ----

        [Fact]
        public void CurveBandBrep_PatchesTheCellsOfEachBand()
        {
            // Four lines each way at 0, 3, 6 and 9, overrunning the 9 x 9 area by 1 at each end.
            var u = Enumerable.Range(0, 4).Select(i => (Curve)new LineCurve(new Point3d(3 * i, -1, 0), new Point3d(3 * i, 10, 0))).ToList();
            var v = Enumerable.Range(0, 4).Select(i => (Curve)new LineCurve(new Point3d(-1, 3 * i, 0), new Point3d(10, 3 * i, 0))).ToList();
            var breps = Solve.Out(Solve.Run(new CurveBandBrep(), u, v), 0).Cast<Brep>().ToList();
            // Curve pairs (0,1) and (2,3) make two bands of three 3 x 3 cells.
            Assert.Equal(6, breps.Count);
            // Each cell is 3 x 3, so each patch has area 9.
            Assert.All(breps, b => Assert.Equal(9, Area(b), 3));
        }

        [Fact]
        public void CurveNetworkPatch_PatchesAlternateCells()
        {
            // The fourth input is 6; four of the nine 3 x 3 cells are patched.
            var c = Solve.Run(new CurveNetworkPatch(), Net(), null, null, 6);
            var breps = Solve.Out(c, 0).Cast<Brep>().ToList();
            Assert.Equal(4, breps.Count);
            Assert.All(breps, b => Assert.Equal(9, Area(b), 3));
            // The older twin takes 6 as its third input and gives the same four cells as closed
            // curves.
            var curves = Solve.Out(Solve.Run(new CurveNetworkPatchSS_OBSOLETE(), Net(), null, 6), 0).Cast<Curve>().ToList();
            Assert.Equal(4, curves.Count);
            Assert.All(curves, x => Assert.True(x.IsClosed));
        }

        [Fact]
        public void CurveNetworkPatch_DefaultDivisionsTakeNoCell()
        {
            // Left at its defaults, the component patches no cell at all.
            Assert.Empty(Solve.Out(Solve.Run(new CurveNetworkPatch(), Net()), 0));
        }

        [Fact]
        public void CurveNetworkPolygon_ClosesEveryCell()
        {
            var curves = Solve.Out(Solve.Run(new CurveNetworkPolygon(), Net()), 0).Cast<Curve>().ToList();
            Assert.Equal(9, curves.Count);
            // Every one of the nine 3 x 3 cells comes back closed, with perimeter 4 x 3 = 12.
            Assert.All(curves, x => Assert.True(x.IsClosed && Math.Abs(x.GetLength() - 12) < 1e-6));
        }

        // A cell inset by 0.5 with corners rounded at 0.3: a 3 x 3 square loses 8 x 0.3 of straight edge and gains a circle.
        private const double InsetLength = 12 - 2.4 + 2 * Math.PI * 0.3, InsetArea = 9 - (4 - Math.PI) * 0.09;

        [Fact]
        public void CellFillet_InsetsAndRoundsTheCell()
        {
            // Square() is 4 x 4, so inset by 0.5 it is 3 x 3. InsetLength works out to about
            // 11.485 and InsetArea to about 8.923.
            foreach (GH_Component c in new GH_Component[] { Solve.Run(new CellFillet(), Square(), 0.5, 0.3, true), Solve.Run(new CellFilletSS_OBSOLETE(), Square(), 0.5, 0.3, true) })
            {
                Curve loop = First<Curve>(c);
                Assert.True(loop.IsClosed);
                Assert.Equal(InsetLength, loop.GetLength(), 2);
                // The loop is filled as a planar brep so its area can be measured.
                Assert.Equal(InsetArea, Area(Brep.CreatePlanarBreps(loop, 0.001)[0]), 2);
                // The inset moves the low corner of the bounding box from (0,0) to (0.5,0.5).
                Assert.True(loop.GetBoundingBox(true).Min.DistanceTo(new Point3d(0.5, 0.5, 0)) < 1e-6);
            }
            // Not closed: the inset region as a solid plate of the given thickness.
            Brep plate = First<Brep>(Solve.Run(new CellFillet(), Square(), 0.5, 0.3, false, 0.2, 0.0));
            Assert.True(plate.IsSolid);
            // The plate's Z extent equals the thickness.
            Assert.Equal(0.2, plate.GetBoundingBox(true).Diagonal.Z, 6);
        }

        [Fact]
        public void CurveNetworkFillet_InsetsEveryCell()
        {
            // Round: one rounded loop a cell (3 x 3 cells of 3 inset by 0.5 to 2 x 2, corners 0.3).
            var loops = Solve.Out(Solve.Run(new CurveNetworkFillet(), Net(), 0.5, 0.3, true), 0).Cast<Curve>().ToList();
            Assert.Equal(9, loops.Count);
            Assert.All(loops, x => Assert.Equal(8 - 2.4 + 2 * Math.PI * 0.3, x.GetLength(), 2));
            // Not round: the same regions as planar breps.
            var regions = Solve.Out(Solve.Run(new CurveNetworkFillet(), Net(), 0.5, 0.3, false), 0).Cast<Brep>().ToList();
            Assert.Equal(9, regions.Count);
            // Each filled cell has area 4 less the corner loss (4 − π) x 0.09 ≈ 0.077.
            Assert.All(regions, b => Assert.Equal(4 - (4 - Math.PI) * 0.09, Area(b), 2));
            // The older twins take loops up to 20 edges, so the outer boundary (12 edges) makes a tenth region.
            Assert.Equal(10, Solve.Out(Solve.Run(new CurveNetworkFilletSS2_OBSOLETE(), Net(), 0.5, 0.3), 0).Count);
            // The older twin with thickness 0.2 gives ten plates, and each must be a closed solid.
            var plates = Solve.Out(Solve.Run(new CurveNetworkFilletSS_OBSOLETE(), Net(), 0.5, 0.3, false, 0.2), 0).Cast<Brep>().ToList();
            Assert.Equal(10, plates.Count);
            Assert.All(plates, b => Assert.True(b.IsSolid));
        }

        [Fact]
        public void CurveNetworkToMesh_OneFacePerCell()
        {
            // Nine cells give nine faces on the 4 x 4 = 16 nodes, with area 9 x 9 = 81.
            Mesh m = First<Mesh>(Solve.Run(new CurveNetworkToMesh(), Net()));
            Assert.Equal(9, m.Faces.Count);
            Assert.Equal(16, m.Vertices.Count);
            Assert.Equal(81, Area(m), 6);
        }

        // ---- breps ----

        [Fact]
        public void IdentifyVoids_CapsThePocketAsAVoid()
        {
            // A 10 x 10 plate with a hole of radius 2 at its centre, joined to a wall running 3
            // down from the hole. This makes an open pocket.
            Curve outer = Square(10);
            Curve hole = new ArcCurve(new Circle(new Point3d(5, 5, 0), 2));
            Brep top = Brep.CreatePlanarBreps(new[] { outer, hole }, 0.001)[0];
            Brep wall = Surface.CreateExtrusion(hole, new Vector3d(0, 0, -3)).ToBrep();
            Brep pocket = Brep.JoinBreps(new[] { top, wall }, 0.01)[0];
            var c = Solve.Run(new IdentifyVoids(), pocket);
            Brep solid = First<Brep>(c);
            // The second output holds exactly one void.
            Brep voidShell = Solve.Out(c, 1).Cast<Brep>().Single();
            Assert.True(voidShell.IsSolid);
            // The void fills the pocket: π x 2² x 3 ≈ 37.7, checked to whole units.
            Assert.Equal(Math.PI * 4 * 3, Math.Abs(VolumeMassProperties.Compute(voidShell).Volume), 0);
            // The first face of the first output measures the full 100, so the hole in the plate
            // is capped.
            Assert.Equal(100, Area(solid.Faces[0].DuplicateFace(false)), 3);
        }

        [Fact]
        public void Unroll_FlattensABoxWithItsCurvesAndPoints()
        {
            // A 4 cube, a curve on its top face along the diagonal from (1,1) to (3,3), and a
            // point on its front face. The fourth input turns weld on.
            Brep box = Brep.CreateFromBox(new Box(Plane.WorldXY, new Interval(0, 4), new Interval(0, 4), new Interval(0, 4)));
            var c = Solve.Run(new Unroll(), box, new List<Curve> { new LineCurve(new Point3d(1, 1, 4), new Point3d(3, 3, 4)) }, new List<Point3d> { new Point3d(2, 0, 2) }, true);
            Brep flat = First<Brep>(c);
            BoundingBox bb = flat.GetBoundingBox(true);
            // A flat result has no height at all.
            Assert.Equal(0, bb.Max.Z - bb.Min.Z, 9);
            // Six faces of 4 x 4 give 96.
            Assert.Equal(96, Area(flat), 6);
            // Without weld the six faces come out apart.
            var apart = Solve.Out(Solve.Run(new Unroll(), box), 0).OfType<Brep>().ToList();
            // Left at the default, the faces come out as six separate breps.
            Assert.Equal(6, apart.Count);
            Assert.Equal(96, apart.Sum(b => Area(b)), 6);
            // The curve keeps its length sqrt(8) ≈ 2.83 through the unroll, and the one point
            // comes out on the third output.
            Assert.Equal(Math.Sqrt(8), First<Curve>(c, 1).GetLength(), 6);
            Assert.Single(Solve.Out(c, 2));
        }
    }
}
