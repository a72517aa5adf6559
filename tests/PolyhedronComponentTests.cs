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
            foreach (int t in Enumerable.Range(12, 3))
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

        [Fact]
        public void ExploreT()
        {
            var c = Solve.Run(new GeodesicDome(), new Point3d(0, 0, 0), 2.0, 2, true, 3, true, 1);
            foreach (LineCurve l in Solve.Out(c, 0)) W(l.Line.From + " -> " + l.Line.To);
        }

        [Fact]
        public void ExploreO()
        {
            var c1 = Solve.Run(new GeodesicDomeSS_OBSOLETE(), new Point3d(0, 0, 0), 2.0, 0, false, 1);
            W("SS: " + Solve.Out(c1, 0).Count + " " + string.Join(",", Solve.Out(c1, 0).Select(x => x.GetType().Name).Distinct()));
            var c2 = Solve.Run(new GeodesicDomeSS2_OBSOLETE(), new Point3d(0, 0, 0), 2.0, 0, false, 2, true);
            var o2 = Solve.Out(c2, 0);
            W("SS2: " + o2.Count + " " + string.Join(",", o2.Select(x => x.GetType().Name)) + " " + string.Join(";", c2.RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error)));
            if (o2.Count > 0 && o2[0] is Brep b2) W($"  F={b2.Faces.Count} solid={b2.IsSolid} vol={VolumeMassProperties.Compute(b2)?.Volume} bb={b2.GetBoundingBox(true).Min}..{b2.GetBoundingBox(true).Max}");
            var c2b = Solve.Run(new GeodesicDomeSS2_OBSOLETE(), new Point3d(0, 0, 0), 2.0, 0, true, 3, true);
            var o2b = Solve.Out(c2b, 0);
            W("SS2b: " + o2b.Count + " " + string.Join(",", o2b.Select(x => x.GetType().Name)) + " " + string.Join(";", c2b.RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error)));
            if (o2b.Count > 0 && o2b[0] is Brep b2b) W($"  F={b2b.Faces.Count} solid={b2b.IsSolid} bb={b2b.GetBoundingBox(true).Min}..{b2b.GetBoundingBox(true).Max}");
            var c3 = Solve.Run(new GeodesicDomeSS3_OBSOLETE(), new Point3d(0, 0, 0), 2.0, 0, false, 2, true, 1);
            W("SS3: " + Solve.Out(c3, 0).Count + " " + string.Join(",", Solve.Out(c3, 0).Select(x => x.GetType().Name).Distinct()) + string.Join(";", c3.RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error)));
            Brep box = new Box(Plane.WorldXY, new Interval(0, 2), new Interval(0, 2), new Interval(0, 2)).ToBrep();
            var t1 = Solve.Run(new Tessellation_OBSOLETE(), new List<Brep> { box }, 1.0);
            W("T1: " + Solve.Out(t1, 0).Count + string.Join(";", t1.RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error)));
            var t2 = Solve.Run(new TessellationSS_OBSOLETE(), new List<Brep> { box }, 1.0);
            W("T2: " + Solve.Out(t2, 0).Count + string.Join(";", t2.RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error)));
            var t3 = Solve.Run(new Tessellation(), new List<Brep> { box }, 1.0, 0, 0, 2);
            W("T3: " + Solve.Out(t3, 0).Count);
            foreach (int t in new[] { 5, 11, 0 })
            {
                var te = Solve.Run(new Tessellation(), new List<Brep> { box }, 1.0, t, 3, 2);
                var oe = Solve.Out(te, 0).OfType<Brep>().ToList();
                W($"Enc t={t}: {oe.Count} centroids: " + string.Join(" ", oe.Select(b => VolumeMassProperties.Compute(b).Centroid.ToString())));
                var ti = Solve.Run(new Tessellation(), new List<Brep> { box }, 1.0, t, 4, 2);
                W($"Int t={t}: {Solve.Out(ti, 0).Count}");
            }
            foreach (var comp in new Grasshopper.Kernel.GH_Component[] { new Polyhedron_OBSOLETE(), new Tessellation_OBSOLETE(), new TessellationSS_OBSOLETE(), new GeodesicDomeSS_OBSOLETE(), new GeodesicDomeSS2_OBSOLETE(), new GeodesicDomeSS3_OBSOLETE(), new ssiPolyHedronType(), new ssiTessellationType(), new ssiTessellationArrange(), new ssiTessellationNature(), new ssiGeoDomeType() })
                W(comp.GetType().Name + " " + comp.Exposure + " reg=" + Grasshopper.Instances.ComponentServer.ObjectProxies.Any(p => p.Type == comp.GetType()) + " name='" + comp.Name + "'");
        }

        [Fact]
        public void ExploreS()
        {
            Typed.Run();
            var lc = new List<Curve>(); Brep b = null;
            try { ZenviNia.BullAnt.FenraRix.geodesicDome(Point3d.Origin, 2.0, ZenviNia.Tools.Geodesic.GeoTYPE.ICOSAHEDRON, true, 3, true, ZenviNia.Tools.Geodesic.BuckyClassTYPE.ONE, ref lc, ref b); W("ok " + b); }
            catch (Exception e) { W(e.ToString()); }
        }
    }
}
