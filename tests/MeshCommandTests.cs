using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace ZenviNia.Tests
{
    /// <summary>
    /// The mesh commands run on meshes drawn in the same session: resize, force-density relax, repel,
    /// duplicate edges, project, naked edges, mesh to brep, inflate, stream lines.
    /// </summary>
    public class MeshCommandTests
    {
        // A flat 4 x 4 grid of unit quads from 0,0,0 to 4,4,0 (object #1).
        private static readonly string[] Grid = { "MeshPlane", "XFaces=4", "YFaces=4", "0,0,0", "4,4,0" };

        private static string Run(params string[][] parts)
        {
            return Typed.Run(parts.SelectMany(p => p).ToArray());
        }

        private static List<T> All<T>() where T : GeometryBase
        {
            return Typed.Session.Doc.Objects.Select(o => o.Geometry).OfType<T>().ToList();
        }

        private static Mesh LastMesh()
        {
            return All<Mesh>().Last();
        }

        private static Point3d[] Vertices(Mesh mesh)
        {
            return mesh.Vertices.Select(v => new Point3d(v)).ToArray();
        }

        [Fact]
        public void ggMeshResize()
        {
            // Target 0.4: every unit edge is longer than twice the target and is split at its middle.
            string output = Run(Grid, new[] { "ggMeshResize", "1", "TargetEdgeSize=0.4", "NumberOfIterations=1", "" });
            Assert.Contains("ggMeshResize: Success", output);
            Assert.Contains("#1 deleted", output);
            Mesh mesh = Assert.Single(All<Mesh>());
            Assert.Equal(25 + 40, mesh.Vertices.Count);
            Assert.Contains(Vertices(mesh), p => p.DistanceTo(new Point3d(0.5, 0, 0)) < 1e-9);
            Assert.True(mesh.Faces.Count > 16);
        }

        [Fact]
        public void ggMeshForceDensityRelax()
        {
            // The middle vertex is first lifted to 2,2,0.5 onto the bottom of a box; relaxing pulls each
            // free vertex toward its neighbours with the open border fixed, which flattens the grid again.
            string output = Run(Grid, new[] { "Box", "1.5,1.5,0.5", "2.5,2.5,0.5", "1", "ggMeshProjectVerts", "1", "2" });
            Assert.Contains(Vertices(LastMesh()), p => p.DistanceTo(new Point3d(2, 2, 0.5)) < 1e-9);
            output = Typed.Run(Grid.Concat(new[] { "Box", "1.5,1.5,0.5", "2.5,2.5,0.5", "1", "ggMeshProjectVerts", "1", "2", "ggMeshForceDensityRelax", "1" }).ToArray());
            Assert.Contains("ggMeshForceDensityRelax: Success", output);
            Assert.Contains("#1 deleted", output);
            Point3d[] pts = Vertices(LastMesh());
            Assert.Equal(25, pts.Length);
            Point3d centre = pts.OrderBy(p => new Point3d(p.X, p.Y, 0).DistanceTo(new Point3d(2, 2, 0))).First();
            Assert.InRange(centre.Z, -0.01, 0.01);
            Assert.Equal(2, centre.X, 2);
        }

        [Fact]
        public void ggMeshRepelVerts()
        {
            // One pass at ratio 0.2 in place: the first corner moves a fifth of the way to each of its two
            // neighbours, to 0.2,0.2,0; the border moves too.
            string output = Run(Grid, new[] { "ggMeshRepelVerts", "1", "S6992=0.2", "S7026=1", "S6967=0", "S6886=0", "" });
            Assert.Contains("ggMeshRepelVerts: Success", output);
            Assert.Contains("#1 Mesh 25 vertices 16 faces (replaced)", output);
            Point3d[] pts = Vertices(LastMesh());
            Assert.Contains(pts, p => p.DistanceTo(new Point3d(0.2, 0.2, 0)) < 1e-6);
            Assert.DoesNotContain(pts, p => p.DistanceTo(Point3d.Origin) < 1e-6);
        }

        [Fact]
        public void RepelVertsKeepsTheMeshOnTheObstacle()
        {
            // The obstacle surface at z = 2 takes every smoothed vertex onto it.
            string output = Run(Grid, new[] { "PlaneSrf", "-1,-1,2", "5,5,2", "ggMeshRepelVerts", "S21643", "2", "1", "S7026=2", "" });
            Assert.Contains("ggMeshRepelVerts: Success", output);
            Assert.All(Vertices(LastMesh()), p => Assert.Equal(2, p.Z, 6));
        }

        [Fact]
        public void ggMeshDupEdges()
        {
            string output = Run(Grid, new[] { "ggMeshDupEdges", "1" });
            Assert.Contains("ggMeshDupEdges: Success", output);
            List<Curve> lines = All<Curve>();
            Assert.Equal(40, lines.Count);
            Assert.All(lines, c => Assert.Equal(1, c.GetLength(), 9));
            Assert.Single(All<Mesh>());
        }

        [Fact]
        public void ggMeshProjectVerts()
        {
            string output = Run(Grid, new[] { "PlaneSrf", "-1,-1,3", "5,5,3", "ggMeshProjectVerts", "1", "2" });
            Assert.Contains("ggMeshProjectVerts: Success", output);
            Assert.All(Vertices(LastMesh()), p => Assert.Equal(3, p.Z, 9));
        }

        [Fact]
        public void ProjectVertsMovesOnlyTheVerticesOverTheSurface()
        {
            // The surface covers x and y from 1.5 to 2.5: only the middle vertex 2,2 lies over it.
            Run(Grid, new[] { "PlaneSrf", "1.5,1.5,3", "2.5,2.5,3", "ggMeshProjectVerts", "1", "2" });
            Point3d[] pts = Vertices(LastMesh());
            Assert.Single(pts, p => p.Z == 3);
            Assert.Contains(pts, p => p.DistanceTo(new Point3d(2, 2, 3)) < 1e-9);
            Assert.Equal(24, pts.Count(p => p.Z == 0));
        }

        [Fact]
        public void ggMeshDupNaked()
        {
            string output = Run(Grid, new[] { "ggMeshDupNaked", "1" });
            Assert.Contains("ggMeshDupNaked: Success", output);
            List<Point> points = All<Point>();
            Assert.Equal(16, points.Count);
            Assert.All(points, p => Assert.True(p.Location.X == 0 || p.Location.Y == 0 || p.Location.X == 4 || p.Location.Y == 4));
            Assert.Equal(16, All<Curve>().Count);
        }

        [Fact]
        public void ClosedMeshHasNoNakedEdges()
        {
            string output = Run(new[] { "Box", "0,0,0", "2,2,0", "2", "Mesh", "1", "ggMeshDupNaked", "2" });
            Assert.Contains("ggMeshDupNaked: Success", output);
            Assert.Empty(All<Point>());
            Assert.Empty(All<Curve>());
        }

        [Fact]
        public void ggMeshToBrep()
        {
            // The flat grid's coplanar faces join into one planar face with the grid's outline.
            string output = Run(Grid, new[] { "ggMeshToBrep", "1" });
            Assert.Contains("ggMeshToBrep: Success", output);
            Assert.Empty(All<Mesh>());
            Brep brep = Assert.Single(All<Brep>());
            Assert.Equal(1, brep.Faces.Count);
            Assert.Equal(16, AreaMassProperties.Compute(brep).Area, 6);
        }

        [Fact]
        public void BoxMeshConvertsToAClosedBrep()
        {
            Run(new[] { "Box", "0,0,0", "2,2,0", "2", "Mesh", "1", "ggMeshToBrep", "2" });
            List<Brep> breps = All<Brep>();
            Assert.Equal(2, breps.Count);
            Assert.True(breps[1].IsSolid);
            Assert.Equal(6, breps[1].Faces.Count);
            Assert.Equal(8, VolumeMassProperties.Compute(breps[1]).Volume, 6);
        }

        [Fact]
        public void MeshSmallerThanTheToleranceIsLeftSelected()
        {
            // Every face is smaller than the model tolerance, so no face can be made: the mesh stays.
            string output = Run(new[] { "MeshPlane", "XFaces=2", "YFaces=2", "0,0,0", "0.0002,0.0002,0", "ggMeshToBrep", "1" });
            Assert.Contains("ggMeshToBrep: Success", output);
            RhinoObject mesh = Assert.Single(Typed.Session.Doc.Objects);
            Assert.IsType<Mesh>(mesh.Geometry);
            Assert.True(mesh.IsSelected(false) > 0);
            Assert.Contains("S16858" + "1" + "S16875", output);
        }

        private static double InflatedCentreHeight(string pressure)
        {
            string output = Run(Grid, new[] { "ggMeshInflate", "S16423=" + pressure, "1" });
            Assert.Contains("ggMeshInflate: Success", output);
            List<Mesh> meshes = All<Mesh>();
            Assert.Equal(2, meshes.Count);
            Point3d[] pts = Vertices(meshes[1]);
            Assert.Equal(25, pts.Length);
            Assert.All(pts.Where(p => p.X == 0 || p.Y == 0 || p.X == 4 || p.Y == 4), p => Assert.Equal(0, p.Z, 9));
            return pts.OrderBy(p => new Point3d(p.X, p.Y, 0).DistanceTo(new Point3d(2, 2, 0))).First().Z;
        }

        [Fact]
        public void ggMeshInflate()
        {
            // The pressure blows the grid up into a dome over its pinned border; the source mesh stays.
            Assert.InRange(InflatedCentreHeight("1000"), 1.5, 2.5);
        }

        [Fact]
        public void LowerPressureInflatesLess()
        {
            double low = InflatedCentreHeight("100");
            Assert.InRange(low, 0.5, 1.2);
            Assert.True(low < InflatedCentreHeight("1000"));
        }

        [Fact]
        public void CancelledPickLeavesTheMesh()
        {
            string output = Run(Grid, new[] { "ggMeshInflate", "cancel", "ggMeshResize", "1", "cancel" });
            Assert.Contains("ggMeshInflate: Cancel", output);
            Assert.Contains("ggMeshResize: Failure", output);
            Assert.Single(All<Mesh>());
            Assert.Equal(25, LastMesh().Vertices.Count);
        }

        [Fact]
        public void ggStreamLines()
        {
            // Two rows of short vectors along x, two units apart: each row chains into one stream line.
            List<string> lines = new List<string>(Grid);
            foreach (int y in new[] { 0, 2 })
            {
                for (int x = 0; x < 4; x++)
                    lines.AddRange(new[] { "Line", x + "," + y + ",0", x + ".5," + y + ",0" });
            }
            lines.AddRange(new[] { "ggStreamLines", "Spacing=1", "2 3 4 5 6 7 8 9", "1" });
            string output = Typed.Run(lines.ToArray());
            Assert.Contains("ggStreamLines: Success", output);
            List<Curve> streams = All<Curve>().Skip(8).ToList();
            Assert.Equal(2, streams.Count);
            Assert.All(streams, c => Assert.Equal(2.55, c.GetLength(), 6));
            Assert.Equal(new[] { 0.0, 2.0 }, streams.Select(c => c.PointAtStart.Y).OrderBy(y => y));
        }

        [Fact]
        public void StreamLinesNeedMoreThanOneVector()
        {
            string output = Typed.Run(Grid.Concat(new[] { "Line", "0,0,0", "0.5,0,0", "ggStreamLines", "Spacing=1", "2", "1" }).ToArray());
            Assert.Contains("ggStreamLines: Failure", output);
        }
    }
}
