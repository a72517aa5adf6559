using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;
using Xunit.Abstractions;
using ZenviNia.GH.BullAnt;

namespace ZenviNia.Tests
{
    public class ComponentMeshTests
    {
        private readonly ITestOutputHelper log;
        public ComponentMeshTests(ITestOutputHelper log) { this.log = log; }

        private static Mesh Grid(int n = 6, double size = 10) =>
            Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, size), new Interval(0, size), n, n);

        // A square grid of n x n cells as separate line segments (the networks are graphs of segments).
        private static List<Curve> Net(int n = 3, double size = 9)
        {
            var c = new List<Curve>();
            double h = size / n;
            for (int i = 0; i <= n; i++)
                for (int j = 0; j < n; j++)
                {
                    c.Add(new LineCurve(new Point3d(i * h, j * h, 0), new Point3d(i * h, (j + 1) * h, 0)));
                    c.Add(new LineCurve(new Point3d(j * h, i * h, 0), new Point3d((j + 1) * h, i * h, 0)));
                }
            return c;
        }

        private void Dump(GH_Component c)
        {
            foreach (GH_RuntimeMessageLevel l in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                foreach (string m in c.RuntimeMessages(l))
                    Console.Error.WriteLine(l + ": " + m);
            for (int i = 0; i < c.Params.Output.Count; i++)
                Console.Error.WriteLine(c.GetType().Name+" "+c.Params.Output[i].Name + ": " + string.Join(" | ", Solve.Out(c, i).Select(o => o == null ? "<null>" : o.ToString())));
        }

        [Fact] public void X_Resize() { Typed.Run(); try { ZenviNia.BullAnt.FenraRix.resizeMesh(Grid(2), 2.0, 1); } catch (Exception e) { Console.Error.WriteLine(e); } }
        [Fact] public void X_EqLength() { Typed.Run(); try { var l = new List<Line>(); var p = new List<Point3d>(); ZenviNia.BullAnt.FenraRix.CurveNetworkForceEqLength(Net(), 10, null, 10, 0.1, false, false, 0, false, ref l, 0.001, ref p); } catch (Exception e) { Console.Error.WriteLine(e); } }
        private static void Call(string type, string method, params object[] args)
        {
            Typed.Run();
            Type t = typeof(ZenviNia.BullAnt.FenraRix).Assembly.GetTypes().First(x => x.FullName == type);
            var m = t.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).First(x => x.Name == method && x.GetParameters().Length == args.Length);
            try { object r = m.Invoke(null, args); Console.Error.WriteLine(method + " => " + (r is System.Collections.IList l ? l.Count + " items: " + string.Join(" | ", l.Cast<object>()) : r)); }
            catch (Exception e) { Console.Error.WriteLine(method + " threw " + (e.InnerException ?? e)); }
        }
        private static Curve Square() => new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 4, 0), new Point3d(0, 4, 0), new Point3d(0, 0, 0) });
        [Fact] public void Y_Closed() => Call("PolylineGeometry+CurveBrepBuilder", "BuildClosedCurve", Square(), 0.5, 0.3, 0.0, 0.0, 0.01);
        [Fact] public void Y_Closed2() => Call("PolylineGeometry+CurveBrepBuilder", "BuildClosedCurve", Square(), 0.5, 0.3, 0.001, 0.0, 0.01);
        [Fact] public void Y_BrepFromCurve() => Call("PolylineGeometry+CurveBrepBuilder", "BuildBrepFromCurve", Square(), 0.5, 0.3, 0.2, 0.0, 0.0, 0.01);
        [Fact] public void Y_Scaled() => Call("PolylineGeometry+CurveBrepBuilder", "CreateScaledStructureCurves", Net(), 0.5, 0.3, 10, 0.0, 0.001, 0.01);
        [Fact] public void Y_Breps() => Call("PolylineGeometry+CurveBrepBuilder", "CreateStructureBreps", Net(), 0.5, 0.3, 0.0, 10, 0.0, 0.001, 0.01);
        [Fact] public void Y_Geo() => Call("PolylineGeometry+CurveBrepBuilder", "CreateStructureGeometry", Net(), 10, false, true, 0.001);
        [Fact] public void Y_GeoC() => Call("PolylineGeometry+CurveBrepBuilder", "CreateStructureGeometry", Net(), 10, false, false, 0.001);
        private static string Z(object o) => o is GH_Mesh gm ? Z(gm.Value) : o is Mesh m ? "zmax=" + m.Vertices.Max(v => v.Z) + " zmin=" + m.Vertices.Min(v => v.Z) + " V" + m.Vertices.Count : o is Surface sf ? "srf z(mid)=" + sf.PointAt(sf.Domain(0).Mid, sf.Domain(1).Mid).Z : o is Brep b ? "brep z=" + b.GetBoundingBox(true).Max.Z : "" + o;
        private static void Q(GH_Component c) { for (int i = 0; i < c.Params.Output.Count; i++) Console.Error.WriteLine("Q " + c.GetType().Name + " " + string.Join(" | ", Solve.Out(c, i).Select(Z))); foreach (string m in c.RuntimeMessages(GH_RuntimeMessageLevel.Error)) Console.Error.WriteLine("Q err " + m); }
        private static List<Point3d> Field() { var l = new List<Point3d>(); for (int i = 0; i < 5; i++) for (int j = 0; j < 5; j++) l.Add(new Point3d(i * 2 + 0.5, j * 2 + 0.5, 0)); return l; }
        [Fact] public void Q_Streams() => Q(Solve.Run(new vectorStreams(), Field(), Field().Select(p => new Vector3d(1, 0.2, 0)).ToList(), Grid(), 2.0));
        [Fact] public void Q_MeshSurface() => Q(Solve.Run(new MeshSurface(), new PlaneSurface(Plane.WorldXY, new Interval(0, 4), new Interval(0, 4)).ToBrep(), 1.0));
        [Fact] public void Q_Patch() => Q(Solve.Run(new CurveNetworkPatch(), Net(), null, null, 6));
        [Fact] public void Q_PatchC() => Q(Solve.Run(new CurveNetworkPatch(), Net(), null, false, 6));
        [Fact] public void Q_Inflate() => Q(Solve.Run(new inflateMesh(), Grid(), 2.0));
        [Fact] public void Q_InflateS() => Q(Solve.Run(new inflateSurface(), new PlaneSurface(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10)), 2.0));
        [Fact] public void Q_InflateH() => Q(Solve.Run(new inflateMeshHeight(), Grid(), 10.0, null, null, 2.0));
        [Fact] public void Q_MinShape() { var m = Grid(); m.Vertices.SetVertex(24, new Point3d(5, 5, 3)); Q(Solve.Run(new minShapeMesh(), m)); }
        private static Brep Pocket()
        {
            Curve outer = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0), new Point3d(0, 10, 0), new Point3d(0, 0, 0) });
            Curve hole = new ArcCurve(new Circle(new Point3d(5, 5, 0), 2));
            Brep top = Brep.CreatePlanarBreps(new[] { outer, hole }, 0.001)[0];
            Brep wall = Surface.CreateExtrusion(hole, new Vector3d(0, 0, -3)).ToBrep();
            Brep[] j = Brep.JoinBreps(new[] { top, wall }, 0.01);
            Console.Error.WriteLine("Pocket joined " + j.Length + " faces " + j[0].Faces.Count + " manifold " + j[0].IsManifold + " loops " + string.Join(",", j[0].Faces.Select(f => f.Loops.Count)));
            return j[0];
        }
        [Fact] public void Q_Voids() => Q(Solve.Run(new IdentifyVoids(), Pocket()));
        [Fact] public void Q_Band() { var l = new List<Curve>(); for (int i = 0; i < 4; i++) { l.Add(new LineCurve(new Point3d(3 * i, -1, 0), new Point3d(3 * i, 10, 0))); } var k = new List<Curve>(); for (int i = 0; i < 4; i++) k.Add(new LineCurve(new Point3d(-1, 3 * i, 0), new Point3d(10, 3 * i, 0))); Q(Solve.Run(new CurveBandBrep(), l, k)); }
        [Fact] public void Q_Unroll() { var c = Solve.Run(new Unroll(), Brep.CreateFromBox(new Box(Plane.WorldXY, new Interval(0, 4), new Interval(0, 4), new Interval(0, 4))), new List<Curve> { new LineCurve(new Point3d(1, 1, 4), new Point3d(3, 3, 4)) }, new List<Point3d> { new Point3d(2, 0, 2) }); var b = (Brep)Solve.Out(c, 0)[0]; var bb = b.GetBoundingBox(true); Console.Error.WriteLine("Q unroll bbox " + bb.Min + " " + bb.Max + " area " + AreaMassProperties.Compute(b).Area + " crv " + string.Join(";", Solve.Out(c, 1)) + " pts " + string.Join(";", Solve.Out(c, 2))); }
        [Fact] public void Q_Conform() { Typed.Run(); NurbsSurface n = new PlaneSurface(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10)).ToNurbsSurface(); Console.Error.WriteLine("Q conf in " + n.Points.CountU + "x" + n.Points.CountV); var r = ZenviNia.BullAnt.FenraRix.inflateSurface(n, 2.0, new List<GeometryBase>(), 0.001, false); Console.Error.WriteLine("Q conf " + r.Points.CountU + "x" + r.Points.CountV + " cp z max " + Enumerable.Range(0, r.Points.CountU).SelectMany(i => Enumerable.Range(0, r.Points.CountV).Select(j => r.Points.GetControlPoint(i, j).Location.Z)).Max() + " mid " + r.PointAt(r.Domain(0).Mid, r.Domain(1).Mid) + " brep " + r.ToBrep().GetBoundingBox(true).Max); }
        [Fact] public void P_RelaxParams() => Dump(Solve.Run(new MeshRelaxParams()));
        [Fact] public void P_RelaxParamsOld() => Dump(Solve.Run(new MeshRelaxParamsSS_OBSOLETE()));
        [Fact] public void P_ForceDensity() => Dump(Solve.Run(new curveNetworkForceDensity(), Net()));
        [Fact] public void P_EqLength() => Dump(Solve.Run(new curveNetworkForceEqLength(), Net()));
        [Fact] public void P_EqLengthOld() => Dump(Solve.Run(new curveNetworkForceEqLengthSS_OBSOLETE(), Net()));
        [Fact] public void P_MinShape() => Dump(Solve.Run(new minShapeMesh(), Grid()));
        [Fact] public void P_MinShapeOld() => Dump(Solve.Run(new minShapeMeshSS_OBSOLETE(), Grid()));
        [Fact] public void P_MinShapeOld2() => Dump(Solve.Run(new minShapeMeshSS2_OBSOLETE(), Grid()));
        [Fact] public void P_InflateParams() => Dump(Solve.Run(new MeshInflateParams()));
        [Fact] public void P_InflateSurface() => Dump(Solve.Run(new inflateSurface(), new PlaneSurface(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10)), 2.0));
        [Fact] public void P_InflateMesh() => Dump(Solve.Run(new inflateMesh(), Grid(), 2.0));
        [Fact] public void P_InflateMeshHeight() => Dump(Solve.Run(new inflateMeshHeight(), Grid(), 10.0, null, null, 2.0));
        [Fact] public void P_InflateMeshHeight2() => Dump(Solve.Run(new inflateMeshHeight2_OBSOLETE(), Grid(), 10.0, null, null, 2.0));
        [Fact] public void P_InflateMesh3() => Dump(Solve.Run(new inflateMesh3_OBSOLETE(), Grid(), 10.0));
        [Fact] public void P_MeshPaths() => Dump(Solve.Run(new MeshPaths(), Grid()));
        [Fact] public void P_MeshSurface() => Dump(Solve.Run(new MeshSurface(), Brep.CreateFromBox(new Box(Plane.WorldXY, new Interval(0, 4), new Interval(0, 4), new Interval(0, 4))), 1.0));
        [Fact] public void P_FalseColor() => Dump(Solve.Run(new falseColorMesh(), Grid(2), new List<double> { 0, 1, 2, 3, 4, 5, 6, 7, 8 }));
        [Fact] public void P_Repel() => Dump(Solve.Run(new meshRepel(), Grid()));
        [Fact] public void P_Resize() => Dump(Solve.Run(new meshResize(), Grid(2), 2.0));
        [Fact] public void P_MeshToBrep() => Dump(Solve.Run(new meshToBrep(), Grid(2)));
        [Fact] public void P_Streams() => Dump(Solve.Run(new vectorStreams(), new List<Point3d> { new Point3d(1, 1, 0) }, new List<Vector3d> { new Vector3d(1, 0.5, 0) }, Grid(), 0.5));
        [Fact] public void P_BandBrep() => Dump(Solve.Run(new CurveBandBrep(), Net().Where((c, i) => i % 2 == 0).ToList(), Net().Where((c, i) => i % 2 == 1).ToList()));
        [Fact] public void P_Patch() => Dump(Solve.Run(new CurveNetworkPatch(), Net()));
        [Fact] public void P_PatchOld() => Dump(Solve.Run(new CurveNetworkPatchSS_OBSOLETE(), Net()));
        [Fact] public void P_Polygon() => Dump(Solve.Run(new CurveNetworkPolygon(), Net()));
        [Fact] public void P_Fillet() => Dump(Solve.Run(new CurveNetworkFillet(), Net(), 0.5, 0.3));
        [Fact] public void P_FilletRound() => Dump(Solve.Run(new CurveNetworkFillet(), Net(), 0.5, 0.3, true));
        [Fact] public void P_FilletOld2() => Dump(Solve.Run(new CurveNetworkFilletSS2_OBSOLETE(), Net(), 0.5, 0.3));
        [Fact] public void P_FilletOld() => Dump(Solve.Run(new CurveNetworkFilletSS_OBSOLETE(), Net(), 0.5, 0.3));
        [Fact] public void P_CellFillet() => Dump(Solve.Run(new CellFillet(), new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 4, 0), new Point3d(0, 4, 0), new Point3d(0, 0, 0) }), 0.5, 0.3, true));
        [Fact] public void P_CellFilletBrep() => Dump(Solve.Run(new CellFillet(), new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 4, 0), new Point3d(0, 4, 0), new Point3d(0, 0, 0) }), 0.5, 0.3, false, 0.2));
        [Fact] public void P_CellFilletOld() => Dump(Solve.Run(new CellFilletSS_OBSOLETE(), new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 4, 0), new Point3d(0, 4, 0), new Point3d(0, 0, 0) }), 0.5, 0.3, true));
        [Fact] public void P_NetMesh() => Dump(Solve.Run(new CurveNetworkToMesh(), Net()));
        [Fact] public void P_Voids() => Dump(Solve.Run(new IdentifyVoids(), Brep.CreateFromBox(new Box(Plane.WorldXY, new Interval(0, 4), new Interval(0, 4), new Interval(0, 4)))));
        [Fact] public void P_Unroll() => Dump(Solve.Run(new Unroll(), Brep.CreateFromBox(new Box(Plane.WorldXY, new Interval(0, 4), new Interval(0, 4), new Interval(0, 4)))));
    }
}
