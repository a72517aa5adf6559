using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;
using ZenviNia.GH.IFC;
using ZenviNia.Ifc;

namespace ZenviNia.Tests
{
    public class ComponentProfileTests
    {
        static void W(string s) { System.IO.File.AppendAllText("/tmp/gh8x/out.txt", s + "\n"); }
        static void Dump(GH_Component c)
        {
            foreach (GH_RuntimeMessageLevel l in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                foreach (string m in c.RuntimeMessages(l))
                    W("  " + l + ": " + m);
            for (int i = 0; i < c.Params.Output.Count; i++)
                foreach (var g in c.Params.Output[i].VolatileData.AllData(true))
                {
                    W("  " + c.GetType().Name + " " + c.Params.Output[i].Name + ": " + g.GetType().Name + " " + g);
                    if (g is GH_IFCProfileDef p)
                        foreach (Curve cu in ((IfcProfileDef)p.Value).Curves(null, null))
                        {
                            var am = AreaMassProperties.Compute(cu);
                            W("    curve closed=" + cu.IsClosed + " len=" + cu.GetLength() + " area=" + am?.Area + " bbox=" + cu.GetBoundingBox(true).Min + ".." + cu.GetBoundingBox(true).Max);
                        }
                    object sv = g.ScriptVariable();
                    if (sv is GeometryBase gb)
                        W("    bbox=" + gb.GetBoundingBox(true).Min + ".." + gb.GetBoundingBox(true).Max + (gb is Brep b ? " vol=" + VolumeMassProperties.Compute(b)?.Volume + " faces=" + b.Faces.Count + " solid=" + b.IsSolid : "") + (gb is Curve cc ? " len=" + cc.GetLength() : ""));
                }
        }
        static void R(GH_Component c, params object[] inputs)
        {
            W(c.GetType().Name + " (" + string.Join(", ", inputs.Select(x => x == null ? "null" : x.ToString())) + ")");
            try { Solve.Run(c, inputs); Dump(c); } catch (Exception e) { W("  threw " + e); }
        }

        [Fact]
        public void Explore3()
        {
            var search = Solve.Run(new ggCatalogueProfileSearch(), "EuroProfile", "IPE300");
            var sp = (GH_StructProfile)search.Params.Output[0].VolatileData.AllData(true).First();
            W("curve " + sp.mCurve?.GetType().Name + " closed=" + sp.mCurve?.IsClosed + " planar=" + sp.mCurve?.IsPlanar() + " area=" + AreaMassProperties.Compute(sp.mCurve)?.Area);
            if (sp.mCurve is PolyCurve pc) W(" segs " + string.Join(",", pc.Explode().Select(x => x.GetType().Name)));
            W("brep faces=" + sp.mBrep?.Faces.Count + " area=" + AreaMassProperties.Compute(sp.mBrep)?.Area);
            var e = new Extrusion();
            var c = sp.mCurve.DuplicateCurve();
            e.SetOuterProfile(c, true);
            e.SetPathAndUp(Point3d.Origin, new Point3d(0, 0, 1), Vector3d.YAxis);
            var b = e.ToBrep();
            W("extr faces=" + b.Faces.Count + " solid=" + b.IsSolid + " vol=" + VolumeMassProperties.Compute(b)?.Volume);
            W("planar=" + Brep.CreatePlanarBreps(new[] { sp.mCurve }, 0.001)?.Length);
        }

        [Fact]
        public void Explore2()
        {
            R(new GenerateRHSSS_OBSOLETE(), 200.0, 100.0, 8.0, 12.0, 4.0);
            R(new GenerateRHSSS2_OBSOLETE(), 200.0, 100.0, 8.0, 12.0, 4.0);
            R(new GenerateCHSSS_OBSOLETE(), 100.0, 10.0);
            R(new GenerateCHSSS2_OBSOLETE(), 100.0, 10.0);
            R(new GenerateChannelCurveSS_OBSOLETE(), 200.0, 75.0, 8.0, 5.0, 2.0, true);
            R(new GenerateChannelCurveSS_OBSOLETE(), 200.0, 75.0, 8.0, 5.0, 2.0, false);
            R(new GenerateICurveSS_OBSOLETE(), 300.0, 150.0, 7.0, 10.0, 8.0, true);
            R(new GenerateICurveSS2_OBSOLETE(), 300.0, 150.0, 7.0, 10.0, 8.0);
            R(new GenerateAngleCurveSS_OBSOLETE(), 100.0, 80.0, 8.0, 5.0, 2.0, true);
            R(new GenerateAngleCurveSS2_OBSOLETE(), 100.0, 80.0, 8.0, 5.0, 2.0);
            R(new ggCatalogueProfileSearch_OBSOLETE(), "HE");
            var search = Solve.Run(new ggCatalogueProfileSearch(), "EuroProfile", "IPE300");
            var sp = search.Params.Output[0].VolatileData.AllData(true).First();
            W("search goo " + sp.GetType().Name + " " + sp);
            var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(3000, 0, 0));
            R(new SweepProfile(), line, sp);
            R(new ggCreateSectionProperty(), sp, "Steel", "B1");
            var secp = Solve.Run(new ggCreateSectionProperty(), sp, "Steel", "B1");
            var sec = secp.Params.Output[0].VolatileData.AllData(true).First();
            W("sec goo " + sec.GetType().Name + " " + sec + " sv=" + sec.ScriptVariable());
            R(new SweepProfile(), line, sec);
            R(new ProfileOnCurve(), sec, line, 0.0);
            R(new ggCreateSectionPropertySS_OBSOLETE(), sec, "Concrete", "C1");
            var ifc = Solve.Run(new GenerateRHS(), "R", 200.0, 100.0, 8.0).Params.Output[0].VolatileData.AllData(true).First();
            R(new SweepProfile(), line, ifc);
            R(new ProfileOnCurve(), ifc, line, 0.0);
            R(new ggCreateSectionProperty(), ifc, "Steel", "");
            R(new ggCreateSectionProperty(), ifc, "Steel", "X");
            R(new ggCreateSectionProperty(), "UB305x165x40", "Steel", "X");
            R(new ggCreateSectionProperty(), "nonsense", "Steel", "X");
            var sq = new PolylineCurve(new[] { new Point3d(-50, -100, 0), new Point3d(50, -100, 0), new Point3d(50, 100, 0), new Point3d(-50, 100, 0), new Point3d(-50, -100, 0) });
            R(new ggCreateSectionProperty(), sq, "Steel", "X");
            R(new SweepProfile(), line, sq);
            R(new SweepProfileSS_OBSOLETE(), line, sq);
            R(new SweepProfileSS2_OBSOLETE(), line, sq);
            R(new SweepProfile_OBSOLETE(), line, sq);
            R(new ProfileOnCurve(), sq, line, 0.0);
            R(new baInsertPoint(), 10);
            R(new baInsertPoint(), 11);
            var p = new GH_SDRCatalogueProfile();
            var d = new GH_Document(); d.AddObject(p, false); d.NewSolution(false); W("param " + string.Join(";", p.VolatileData.AllData(true).Select(x => x.ToString())));
        }

        [Fact]
        public void Explore()
        {
            R(new GenerateCHS(), "C", 100.0, 60.0);
            R(new GenerateCHS(), "C", 100.0, 5.0);
            R(new GenerateCHS(), "C", 100.0);
            R(new GenerateRHS(), "R", 200.0, 100.0, 8.0, 12.0);
            R(new GenerateRHS(), "R", 200.0, 100.0, 60.0);
            R(new GenerateRHS(), "R", 200.0, 100.0);
            R(new GenerateRect(), "R", 200.0, 100.0);
            R(new GenerateCirc(), "R", 50.0);
            R(new GenerateChannel(), "U", 200.0, 75.0, 8.0);
            R(new GenerateChannel(), "U", 200.0, 75.0, 120.0);
            R(new GenerateICurve(), "I", 150.0, 300.0, 7.0, 10.0, 8.0);
            R(new GenerateICurve(), "I", 150.0, 300.0, 7.0, 200.0);
            R(new GenerateAngle(), "L", 100.0, 80.0, 8.0, 5.0, 2.0);
            R(new GenerateAngle(), "L", 100.0, 80.0, 90.0);
            R(new GenerateAsymmetricI(), "A", 300.0, 7.0, 150.0, 10.0, 200.0, 12.0, 5.0);
            R(new GenerateAsymmetricI(), "A", 300.0, 7.0, 150.0, 10.0);
            foreach (Type t in typeof(GenerateCHS).Assembly.GetTypes().Where(t => t.Name.Contains("OBSOLETE") && (t.Name.StartsWith("Generate") || t.Name.StartsWith("gg") || t.Name.StartsWith("Sweep") || t.Name.StartsWith("truss"))))
            {
                var c = (GH_Component)Activator.CreateInstance(t);
                W(t.Name + " exposure=" + c.Exposure + " inputs=" + string.Join(",", c.Params.Input.Select(p => p.Name + ":" + p.TypeName)));
            }
        }
    }
}
