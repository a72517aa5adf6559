using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Xunit;
using Xunit.Abstractions;
using ZenviNia.GH.BullAnt;
using ZenviNia.Tools.PolyHedron;

namespace ZenviNia.Tests
{
    public class PolyhedronComponentTests
    {
        private readonly ITestOutputHelper log;
        public PolyhedronComponentTests(ITestOutputHelper log) { this.log = log; }

        [Fact]
        public void ExploreP()
        {
            foreach (PolyHedronTYPE t in Enum.GetValues(typeof(PolyHedronTYPE)))
            {
                var c = Solve.Run(new Polyhedron(), (int)t, 1.0);
                var outs = Solve.Out(c, 0);
                var b = outs.Count > 0 ? outs[0] as Brep : null;
                var w = Solve.Out(Solve.Run(new Polyhedron(), (int)t, 1.0, null, false), 0);
                if (b == null) { System.IO.File.AppendAllText("/tmp/gh9x/out.txt", t + " null " + string.Join(";", c.RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error)) + "\n"); continue; }
                var pts = new List<Point3d>();
                foreach (var e in b.Edges) { foreach (var p in new[] { e.PointAtStart, e.PointAtEnd }) if (!pts.Any(q => q.DistanceTo(p) < 1e-6)) pts.Add(p); }
                var vm = VolumeMassProperties.Compute(b);
                System.IO.File.AppendAllText("/tmp/gh9x/out.txt", $"{t}: F={b.Faces.Count} E={b.Edges.Count} V={pts.Count} solid={b.IsSolid} vol={vm?.Volume} wire={w.Count} bbox={b.GetBoundingBox(true).Min}..{b.GetBoundingBox(true).Max}" + "\n");
            }
        }

        static void W(string s) { System.IO.File.AppendAllText("/tmp/gh9x/out.txt", s + "\n"); }
        [Fact]
        public void ExploreD()
        {
            foreach (int gt in new[] { 0, 1, 2 })
            foreach (bool bucky in new[] { false, true })
            foreach (int f in new[] { 1, 2, 3 })
            foreach (bool bb in new[] { false, true })
            {
                var c = Solve.Run(new GeodesicDome(), new Point3d(0, 0, 0), 2.0, gt, bucky, f, bb, 1);
                var o = Solve.Out(c, 0);
                var pts = new List<Point3d>(); double minLen = 1e9, maxLen = 0, maxR = 0, minR = 1e9;
                foreach (Curve cu in o.OfType<Curve>()) { foreach (var p in new[] { cu.PointAtStart, cu.PointAtEnd }) { if (!pts.Any(q => q.DistanceTo(p) < 1e-6)) pts.Add(p); maxR = Math.Max(maxR, p.DistanceTo(Point3d.Origin)); minR = Math.Min(minR, p.DistanceTo(Point3d.Origin)); } minLen = Math.Min(minLen, cu.GetLength()); maxLen = Math.Max(maxLen, cu.GetLength()); }
                W($"gt={gt} bucky={bucky} f={f} bb={bb}: n={o.Count} types={string.Join(",", o.Select(x => x?.GetType().Name).Distinct())} V={pts.Count} len={minLen:F3}..{maxLen:F3} R={minR:F3}..{maxR:F3} err={string.Join(";", c.RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error))}");
            }
        }

        [Fact]
        public void ExploreTess()
        {
            Brep box = new Box(Plane.WorldXY, new Interval(0, 3), new Interval(0, 3), new Interval(0, 3)).ToBrep();
            foreach (int t in Enumerable.Range(0, 15))
            foreach (int nat in new[] { 2, 0 })
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                try {
                var c = Solve.Run(new Tessellation(), new List<Brep> { box }, 1.0, t, 0, nat);
                var o = Solve.Out(c, 0);
                BoundingBox bb = BoundingBox.Empty; foreach (var g in o.OfType<GeometryBase>()) bb.Union(g.GetBoundingBox(true)); foreach (var l in o.OfType<Line>()) bb.Union(l.BoundingBox);
                double vol = o.OfType<Brep>().Sum(b => VolumeMassProperties.Compute(b)?.Volume ?? 0);
                W($"t={(Polys)t} nat={nat}: n={o.Count} types={string.Join(",", o.Select(x => x?.GetType().Name).Distinct())} vol={vol:F3} bb={bb.Min}..{bb.Max} ms={sw.ElapsedMilliseconds} err={string.Join(";", c.RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error))}");
                } catch (Exception e) { W($"t={(Polys)t} nat={nat}: EXC {e.GetType().Name} {e.Message}"); }
            }
        }
    }
}
