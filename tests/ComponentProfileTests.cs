using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;
using ZenviNia.GH.BullAnt;
using ZenviNia.GH.IFC;
using ZenviNia.Ifc;

namespace ZenviNia.Tests
{
    /// <summary>
    /// The structural components: IFC profiles from dimensions, the section catalogue, section properties, sweeps
    /// and trusses, each solved in a document.
    /// </summary>
    public class ComponentProfileTests
    {
        // Dimensions here are millimetres: the plug-in's scales follow the last units change, which a new
        // document does not make, so the units are changed to millimetres by way of metres.
        public ComponentProfileTests()
        {
            Typed.Run("Units", "ModelUnits=Meters", "", "Units", "ModelUnits=Millimeters", "");
        }

        private static IGH_Goo Goo(GH_Component c, int output = 0) => c.Params.Output[output].VolatileData.AllData(true).FirstOrDefault();

        // The profile a component made: a real entity of a database, with its STEP line and outline curves.
        private static IfcProfileDef Profile(GH_Component c)
        {
            var p = Assert.IsAssignableFrom<IfcProfileDef>(Assert.Single(Solve.Out(c, 0)));
            Assert.NotNull(p.Database);
            Assert.True(p.StepId > 0);
            return p;
        }

        // Area inside the outer curve less the inner ones.
        private static double Area(IfcProfileDef p)
        {
            List<Curve> curves = p.Curves(null, null);
            Assert.All(curves, c => Assert.True(c.IsClosed));
            return curves.Select((c, i) => (i == 0 ? 1 : -1) * AreaMassProperties.Compute(c).Area).Sum();
        }

        private static string Errors(GH_Component c) => string.Join("|", c.RuntimeMessages(GH_RuntimeMessageLevel.Error));

        private static LineCurve Beam() => new LineCurve(new Point3d(0, 0, 0), new Point3d(3000, 0, 0));

        [Fact]
        public void GenerateCHS()
        {
            IfcProfileDef p = Profile(Solve.Run(new GenerateCHS(), "CHS", 168.3, 7.1));
            Assert.Equal("#" + p.StepId + "=IFCCIRCLEHOLLOWPROFILEDEF(.AREA.,'CHS',$,84.15,7.1);", p.StringSTEP());
            Assert.Equal(Math.PI * (84.15 * 84.15 - 77.05 * 77.05), Area(p), 2.0);
            // Without a wall thickness the section is solid.
            Assert.IsType<IfcCircleProfileDef>(Profile(Solve.Run(new GenerateCHS(), "C", 100.0)));
        }

        [Fact]
        public void GenerateRHS()
        {
            IfcProfileDef p = Profile(Solve.Run(new GenerateRHS(), "RHS", 200.0, 100.0, 8.0));
            Assert.Contains("IFCRECTANGLEHOLLOWPROFILEDEF(.AREA.,'RHS',$,200.,100.,8.,", p.StringSTEP());
            Assert.Equal(200 * 100 - 184 * 84, Area(p), 6);
            // An outer radius without an inner one gives the inner as outer less the wall.
            Assert.EndsWith(",8.,4.,12.);", Profile(Solve.Run(new GenerateRHS(), "R", 200.0, 100.0, 8.0, 12.0)).StringSTEP());
        }

        [Fact]
        public void GenerateRect()
        {
            IfcProfileDef p = Profile(Solve.Run(new GenerateRect(), "R", 200.0, 100.0));
            Assert.EndsWith("=IFCRECTANGLEPROFILEDEF(.AREA.,'R',$,200.,100.);", p.StringSTEP());
            BoundingBox box = p.Curve(null, null).GetBoundingBox(true);
            Assert.Equal(200, box.Max.X - box.Min.X, 9);
            Assert.Equal(20000, Area(p), 6);
        }

        [Fact]
        public void GenerateCirc()
        {
            IfcProfileDef p = Profile(Solve.Run(new GenerateCirc(), "C", 50.0));
            Assert.EndsWith("=IFCCIRCLEPROFILEDEF(.AREA.,'C',$,25.);", p.StringSTEP());
            Assert.Equal(Math.PI * 625, Area(p), 1.0);
        }

        [Fact]
        public void GenerateChannel()
        {
            IfcProfileDef p = Profile(Solve.Run(new GenerateChannel(), "U", 200.0, 75.0, 8.0));
            // The height is the depth: the web stands 200 high and the flanges reach 75.
            Assert.Contains("IFCUSHAPEPROFILEDEF(.AREA.,'U',$,200.,75.,8.,8.,", p.StringSTEP());
            BoundingBox box = p.Curve(null, null).GetBoundingBox(true);
            Assert.Equal(200, box.Max.Y - box.Min.Y, 9);
            Assert.Equal(2 * 75 * 8 + 184 * 8, Area(p), 6);
        }

        [Fact]
        public void GenerateICurve()
        {
            IfcProfileDef p = Profile(Solve.Run(new GenerateICurve(), "I", 150.0, 300.0, 7.0, 10.0));
            Assert.Contains("IFCISHAPEPROFILEDEF(.AREA.,'I',$,150.,300.,7.,10.,", p.StringSTEP());
            Assert.Equal(2 * 150 * 10 + 280 * 7, Area(p), 6);
        }

        [Fact]
        public void GenerateAngle()
        {
            IfcProfileDef p = Profile(Solve.Run(new GenerateAngle(), "L", 100.0, 80.0, 8.0));
            Assert.Contains("IFCLSHAPEPROFILEDEF(.AREA.,'L',$,100.,80.,8.,", p.StringSTEP());
            Assert.Equal((100 + 80 - 8) * 8, Area(p), 6);
        }

        [Fact]
        public void GenerateAsymmetricI()
        {
            // Inputs: label, depth, web, flange width and thickness, second flange width and thickness.
            IfcProfileDef p = Profile(Solve.Run(new GenerateAsymmetricI(), "A", 300.0, 7.0, 150.0, 10.0, 200.0, 12.0));
            Assert.Contains("IFCASYMMETRICISHAPEPROFILEDEF(.AREA.,'A',$,200.,300.,7.,12.,", p.StringSTEP());
            Assert.Equal(150 * 10 + 200 * 12 + 278 * 7, Area(p), 6);
            // The fillet input sets the root fillets of both flanges, not the top flange edge radius.
            Assert.EndsWith("12.,15.,150.,10.,15.,$,$,$,$);", Profile(Solve.Run(new GenerateAsymmetricI(), "A", 300.0, 7.0, 150.0, 10.0, 200.0, 12.0, 15.0)).StringSTEP());
            // Equal flanges make a plain I section of the same depth.
            IfcProfileDef i = Profile(Solve.Run(new GenerateAsymmetricI(), "A", 300.0, 7.0, 150.0, 10.0));
            Assert.Contains("IFCISHAPEPROFILEDEF(.AREA.,'A',$,150.,300.,7.,10.,", i.StringSTEP());
            Assert.Equal(2 * 150 * 10 + 280 * 7, Area(i), 6);
        }

        [Fact]
        public void ObsoleteTwinsStillWork()
        {
            // The RHS face from StructRHSProperties: the ring between the outer and inner rectangles.
            var face = Assert.IsType<Brep>(Assert.Single(Solve.Out(Solve.Run(new GenerateRHSSS_OBSOLETE(), 200.0, 100.0, 8.0), 0)));
            Assert.Equal(200 * 100 - 184 * 84, AreaMassProperties.Compute(face).Area, 3);
            Assert.EndsWith("=IFCCIRCLEHOLLOWPROFILEDEF(.AREA.,$,$,50.,10.);", Profile(Solve.Run(new GenerateCHSSS2_OBSOLETE(), 100.0, 10.0)).StringSTEP());
            // The older CHS ring has the whole wall: D 100 and T 10 leave an inner radius of 40.
            var ring = Assert.IsType<Brep>(Assert.Single(Solve.Out(Solve.Run(new GenerateCHSSS_OBSOLETE(), 100.0, 10.0), 0)));
            Assert.Equal(1, AreaMassProperties.Compute(ring).Area / (Math.PI * (50 * 50 - 40 * 40)), 2);
        }

        [Fact]
        public void ggCatalogueProfileCatalogRegionTitles()
        {
            List<object> regions = Solve.Out(Solve.Run(new ggCatalogueProfileCatalogRegionTitles()), 0);
            Assert.Contains("EuroProfile", regions);
            Assert.Contains("British", regions);
        }

        [Fact]
        public void ggCatalogueProfileSearch()
        {
            var c = Solve.Run(new ggCatalogueProfileSearch(), "EuroProfile", "IPE");
            Assert.Equal(new[] { "IPE200", "IPE240", "IPE300", "IPE400" }, Solve.Out(c, 0).Select(x => x.ToString()));
            // IPE300: 53.8 cm2 as the tables give it.
            var ipe = (GH_StructProfile)c.Params.Output[0].VolatileData.AllData(true).ElementAt(2);
            Assert.Equal(5381, AreaMassProperties.Compute(ipe.mBrep).Area, 0);
            // An empty region searches them all.
            Assert.Equal(new[] { "UB305x165x40", "UB356x171x51" }, Solve.Out(Solve.Run(new ggCatalogueProfileSearch(), "", "UB3"), 0).Select(x => x.ToString()));
        }

        [Fact]
        public void SearchWithoutMatchOrRegionGivesNothing()
        {
            var none = Solve.Run(new ggCatalogueProfileSearch(), "British", "XYZ");
            Assert.Empty(Solve.Out(none, 0));
            Assert.Equal("", Errors(none));
            var unknown = Solve.Run(new ggCatalogueProfileSearch(), "Atlantis", "IPE");
            Assert.Contains("Cannot locate catalogue: Atlantis", Errors(unknown));
            Assert.Empty(Solve.Out(unknown, 0));
        }

        [Fact]
        public void GH_SDRCatalogueProfile()
        {
            Typed.Run();
            var param = new GH_SDRCatalogueProfile();
            var doc = new GH_Document();
            doc.AddObject(param, false);
            doc.NewSolution(false);
            Assert.IsAssignableFrom<IfcProfileDef>(param.VolatileData.AllData(true).Single().ScriptVariable());
            // A saved pick (catalogue, collection, section) read back gives that section's IFC profile in model units.
            var saved = new GH_IO.Serialization.GH_Chunk("param");
            saved.SetString("CatalogueTitle", "EuroProfile");
            saved.SetString("SubsetTitle", "IPE");
            saved.SetString("CurrentSection", "IPE300");
            Assert.True(param.Read(saved));
            doc.NewSolution(false);
            var p = (IfcProfileDef)param.VolatileData.AllData(true).Single().ScriptVariable();
            // OverallWidth 150 then OverallDepth 300.
            Assert.Contains("'IPE300',$,150.,300.,7.1,10.7,", p.StringSTEP());
            // Written and read back, a new parameter picks the same section.
            var archive = new GH_IO.Serialization.GH_Chunk("param");
            Assert.True(param.Write(archive));
            var again = new GH_SDRCatalogueProfile();
            Assert.True(again.Read(archive));
            doc.AddObject(again, false);
            doc.NewSolution(false);
            Assert.Contains("'IPE300'", again.VolatileData.AllData(true).Single().ToString());
        }

        [Fact]
        public void ggCreateSectionProperty()
        {
            IGH_Goo rhs = Goo(Solve.Run(new GenerateRHS(), "RHS200", 200.0, 100.0, 8.0));
            var c = Solve.Run(new ggCreateSectionProperty(), rhs, "Steel", "");
            // Without a title the name is the material and the profile's name.
            Assert.EndsWith("Steel RHS200", Goo(c).ToString());
            Assert.EndsWith("Steel RHS200", Goo(Solve.Run(new ggCreateSectionProperty(), rhs, "Steel")).ToString());
            var sec = Assert.IsAssignableFrom<ZenviNia.Structure.Props.StructPropSec>(Solve.Out(c, 0)[0]);
            // Its profile, in metres: the same hollow section 0.2 by 0.1.
            Assert.Contains("IFCRECTANGLEHOLLOWPROFILEDEF(.AREA.,'Steel RHS200',$,0.2,0.1,0.008,", sec.Profile.StringSTEP());
            var swept = (Brep)Solve.Out(Solve.Run(new SweepProfile(), Beam(), Goo(c)), 0).Single();
            Assert.Equal((200 * 100 - 184 * 84) * 3000.0, VolumeMassProperties.Compute(swept).Volume, 0);
            // From a catalogue title and from a catalogue search result.
            Assert.EndsWith(" B1", Goo(Solve.Run(new ggCreateSectionProperty(), "UB305x165x40", "Steel", "B1")).ToString());
            IGH_Goo ipe = Goo(Solve.Run(new ggCreateSectionProperty(), Goo(Solve.Run(new ggCatalogueProfileSearch(), "EuroProfile", "IPE300")), "Steel", "B2"));
            Assert.EndsWith(" B2", ipe.ToString());
            var unknown = Solve.Run(new ggCreateSectionProperty(), "nonsense", "Steel", "X");
            Assert.Contains("not recognised", Errors(unknown));
            Assert.Empty(Solve.Out(unknown, 0));
        }

        // The profile of a section property made from a section text, in metres.
        private static string Described(string text) =>
            Assert.IsAssignableFrom<ZenviNia.Structure.Props.StructPropSec>(Assert.Single(Solve.Out(Solve.Run(new ggCreateSectionProperty(), text, "Steel", "X"), 0))).Profile.StringSTEP();

        // The volume of a section property made from a section text, swept along the 3000 beam.
        private static double SweptVolume(string text) =>
            VolumeMassProperties.Compute((Brep)Assert.Single(Solve.Out(Solve.Run(new SweepProfile(), Beam(), Goo(Solve.Run(new ggCreateSectionProperty(), text, "Steel", "X"))), 0))).Volume;

        [Fact]
        public void SectionTextInInchesOrFeet()
        {
            // Keyword (S12708 is the stand-in's text for it), type with its unit, then depth, width and walls.
            Assert.Contains("IFCRECTANGLEHOLLOWPROFILEDEF(.AREA.,'X',$,0.1016,0.2032,0.0254,", Described("S12708 RHS1inch 8 4 1 1"));
            Assert.Contains("IFCRECTANGLEHOLLOWPROFILEDEF(.AREA.,'X',$,0.3048,0.6096,0.3048,", Described("S12708 RHS1ft 2 1 1 1"));
        }

        [Fact]
        public void HollowSectionTextWithFiveValues()
        {
            // Depth, web, flange, width and a fifth value: a hollow section 200 by 100 with 8 mm walls.
            Assert.Contains("IFCRECTANGLEHOLLOWPROFILEDEF(.AREA.,'X',$,0.1,0.2,0.008,", Described("RHS200x8x10x100x0"));
        }

        [Fact]
        public void JoistTextIsSplitOnX()
        {
            // Depth, width and wall after the prefix: a hollow section 200 by 100 with 8 mm walls.
            Assert.Contains("IFCRECTANGLEHOLLOWPROFILEDEF(.AREA.,'X',$,0.1,0.2,0.008,", Described("Joist200x100x8"));
            Assert.Contains("IFCRECTANGLEHOLLOWPROFILEDEF(.AREA.,'X',$,0.1,0.2,0.008,", Described("HQQ200x100x8"));
        }

        [Fact]
        public void SectionTextWithoutSpacesIsSplitOnItsSeparators()
        {
            // An I section with plus or cross signs between depth, web, flange and width.
            Assert.EndsWith("=IFCISHAPEPROFILEDEF(.AREA.,'X',$,0.1,0.2,0.006,0.008,0.,0.,$);", Described("IPE200+6+8+100"));
            Assert.EndsWith("=IFCISHAPEPROFILEDEF(.AREA.,'X',$,0.1,0.2,0.006,0.008,0.,0.,$);", Described("IPN200X6X8X100"));
            // Bare numbers (depth, width, flange, web), channels, angles and tubes split on x.
            Assert.EndsWith("=IFCISHAPEPROFILEDEF(.AREA.,'X',$,0.1,0.2,0.008,0.01,0.,0.,$);", Described("200x100x10x8"));
            Assert.EndsWith("=IFCUSHAPEPROFILEDEF(.AREA.,'X',$,0.1,0.05,0.005,0.005,0.,0.,$);", Described("U100x50x5"));
            Assert.EndsWith("=IFCLSHAPEPROFILEDEF(.AREA.,'X',$,0.1,0.075,0.008,0.,0.,$);", Described("L100x75x8"));
            Assert.EndsWith("=IFCCIRCLEHOLLOWPROFILEDEF(.AREA.,'X',$,0.05,0.005);", Described("HFM100x5"));
            // Hollow sections after their three-letter prefix, in millimetres: the HSS is 200 by 100 with an 8 mm web
            // and 10 mm flanges, as the five-value form orders them.
            Assert.EndsWith("=IFCCIRCLEHOLLOWPROFILEDEF(.AREA.,'X',$,0.05,0.005);", Described("CHS100x5"));
            Assert.Equal((200 * 100 - 180 * 84) * 3000.0, SweptVolume("HSS200x8x10x100"), 0);
            // A prefix without dimensions is not recognised.
            Assert.Contains("not recognised", Errors(Solve.Run(new ggCreateSectionProperty(), "RHS", "Steel", "X")));
        }

        [Fact]
        public void JDTaperTextReadsAfterThePrefix()
        {
            // Depth 200 with widths 10 and 100 after "JD": swept along the 3000 beam, a trapezoid of 200 x 110 / 2.
            Assert.Equal(200 * 110 / 2 * 3000.0, SweptVolume("JD200x10x100"), 0);
        }

        [Fact]
        public void GameTextReadsAfterThePrefix()
        {
            // Width 200 and depth 100 follow the prefix, as for Field.
            Assert.EndsWith("=IFCRECTANGLEPROFILEDEF(.AREA.,'X',$,0.1,0.2);", Described("Game200x100"));
        }

        [Fact]
        public void IfcTextSectionKeepsItsRadii()
        {
            // An IFC line in the document's millimetres gives a section property in metres, its radii too.
            Assert.EndsWith("'X',$,0.2,0.075,0.008,0.008,0.012,0.006,$);", Described("#1=IFCUSHAPEPROFILEDEF(.AREA.,'U',$,200.,75.,8.,8.,12.,6.,$,$);"));
            Assert.EndsWith("'X',$,0.1,0.08,0.008,0.012,0.006,$);", Described("#1=IFCLSHAPEPROFILEDEF(.AREA.,'L',$,100.,80.,8.,12.,6.,$,$,$);"));
            Assert.EndsWith(",0.008,0.01,0.012,0.006);", Described("#1=IFCZSHAPEPROFILEDEF(.AREA.,'Z',$,200.,75.,8.,10.,12.,6.);"));
            Assert.EndsWith("'X',$,0.2,0.075,0.003,0.02,0.005);", Described("#1=IFCCSHAPEPROFILEDEF(.AREA.,'C',$,200.,75.,3.,20.,5.,$);"));
        }

        [Fact]
        public void SweepProfile()
        {
            IGH_Goo rhs = Goo(Solve.Run(new GenerateRHS(), "R", 200.0, 100.0, 8.0));
            var b = Assert.IsType<Brep>(Assert.Single(Solve.Out(Solve.Run(new SweepProfile(), Beam(), rhs), 0)));
            Assert.True(b.IsSolid);
            Assert.Equal((200 * 100 - 184 * 84) * 3000.0, VolumeMassProperties.Compute(b).Volume, 0);
            BoundingBox box = b.GetBoundingBox(true);
            Assert.Equal(3000, box.Max.X - box.Min.X, 6);
            // A catalogue section made a section property sweeps with its root fillets.
            IGH_Goo ipe = Goo(Solve.Run(new ggCreateSectionProperty(), Goo(Solve.Run(new ggCatalogueProfileSearch(), "EuroProfile", "IPE300")), "Steel", "B"));
            var beam = Assert.IsType<Brep>(Assert.Single(Solve.Out(Solve.Run(new SweepProfile(), Beam(), ipe), 0)));
            Assert.True(beam.IsSolid);
            Assert.InRange(VolumeMassProperties.Compute(beam).Volume / 3000, 5370, 5395);
        }

        [Fact]
        public void SweepNeedsASectionPropertyNotACatalogueProfile()
        {
            IGH_Goo ipe = Goo(Solve.Run(new ggCatalogueProfileSearch(), "EuroProfile", "IPE300"));
            var c = Solve.Run(new SweepProfile(), Beam(), ipe);
            Assert.Contains("not recognised", Errors(c));
            Assert.Empty(Solve.Out(c, 0));
            var o = Solve.Run(new ProfileOnCurve(), ipe, Beam(), 0.0);
            Assert.Contains("Struct Profile not supported", Errors(o));
        }

        [Fact]
        public void ProfileOnCurve()
        {
            // A section property is oriented itself, as the sweep does, rather than only by its ID.
            IGH_Goo sec = Goo(Solve.Run(new ggCreateSectionProperty(), Goo(Solve.Run(new GenerateRect(), "R", 200.0, 100.0)), "Steel", "B"));
            var c = Assert.IsAssignableFrom<Curve>(Assert.Single(Solve.Out(Solve.Run(new ProfileOnCurve(), sec, Beam(), 0.0), 0)));
            Assert.True(c.IsClosed);
            Assert.Equal(600, c.GetLength(), 6);
            BoundingBox box = c.GetBoundingBox(true);
            Assert.Equal(0, box.Max.X - box.Min.X, 6);
            Assert.Equal(200, box.Max.Y - box.Min.Y, 6);
            Assert.Equal(100, box.Max.Z - box.Min.Z, 6);
            // A point on the Vector input turns the profile's top towards it.
            c = Assert.IsAssignableFrom<Curve>(Assert.Single(Solve.Out(Solve.Run(new ProfileOnCurve(), sec, Beam(), 0.0, new GH_Point(new Point3d(0, 1000, 0))), 0)));
            box = c.GetBoundingBox(true);
            Assert.Equal(100, box.Max.Y - box.Min.Y, 6);
            Assert.Equal(200, box.Max.Z - box.Min.Z, 6);
        }

        [Fact]
        public void ProfileOnCurveFaceWithoutFillets()
        {
            // Neither the middle curve nor the centroid: the IPE300's face without its root fillets, where the filleted face lies.
            IGH_Goo ipe = Goo(Solve.Run(new ggCreateSectionProperty(), Goo(Solve.Run(new ggCatalogueProfileSearch(), "EuroProfile", "IPE300")), "Steel", "B"));
            var plain = Assert.IsType<Brep>(Assert.Single(Solve.Out(Solve.Run(new ProfileOnCurve(), ipe, Beam(), 0.0, null, null, null, false, false), 0)));
            var filleted = Assert.IsType<Brep>(Assert.Single(Solve.Out(Solve.Run(new ProfileOnCurve(), ipe, Beam(), 0.0, null, null, null, false, true), 0)));
            BoundingBox box = plain.GetBoundingBox(true), expected = filleted.GetBoundingBox(true);
            Assert.Equal(0, box.Max.X - box.Min.X, 6);
            Assert.Equal(expected.Min.DistanceTo(box.Min) + expected.Max.DistanceTo(box.Max), 0, 6);
        }

        [Fact]
        public void baInsertPoint()
        {
            Assert.Equal("CENTROID", Goo(Solve.Run(new baInsertPoint(), 10)).ToString());
            Assert.Equal("MID", Goo(Solve.Run(new baInsertPoint(), 5)).ToString());
            Assert.Empty(Solve.Out(Solve.Run(new baInsertPoint(), 11), 0));
        }

        private static Curve Chord(double z) => new LineCurve(new Point3d(0, 0, z), new Point3d(12, 0, z));

        [Fact]
        public void trussCurves()
        {
            // Pratt: four bays of 3 with verticals at every node and one diagonal a bay.
            var c = Solve.Run(new trussCurves(), Chord(3), Chord(0), 4, (int)ZenviNia.Structure.Truss.TRUSSTYPE.PRATT);
            Assert.Equal(4, Solve.Out(c, 0).Count);
            Assert.Equal(4, Solve.Out(c, 1).Count);
            Assert.All(Solve.Out(c, 2), l => Assert.Equal(Math.Sqrt(18), ((Line)l).Length, 9));
            Assert.Equal(4, Solve.Out(c, 2).Count);
            Assert.Equal(new[] { 0.0, 3, 6, 9, 12 }, Solve.Out(c, 3).Select(l => Math.Round(((Line)l).From.X, 9)).OrderBy(x => x));
            // Projected onto a bottom chord drawn the other way, the verticals stay upright.
            var inv = Solve.Run(new trussCurves(), Chord(3), new LineCurve(new Point3d(12, 0, 0), Point3d.Origin), 4, (int)ZenviNia.Structure.Truss.TRUSSTYPE.PRATT, true);
            Assert.All(Solve.Out(inv, 3), l => Assert.Equal(((Line)l).From.X, ((Line)l).To.X, 9));
            // One bay is no truss.
            Assert.Empty(Solve.Out(Solve.Run(new trussCurves(), Chord(3), Chord(0), 1), 0));
        }

        [Fact]
        public void trussCurvesDist()
        {
            var c = Solve.Run(new trussCurvesDist(), Chord(3), Chord(0), 3.0, 3.0, (int)ZenviNia.Structure.Truss.TRUSSTYPE.PRATT);
            Assert.Equal(12, Solve.Out(c, 0).Sum(x => ((Curve)x).GetLength()), 9);
            Assert.Equal(4, Solve.Out(c, 2).Count);
            Assert.Equal(5, Solve.Out(c, 3).Count);
        }

        [Fact]
        public void ssiTrussType()
        {
            Assert.Equal(3, Solve.Out(Solve.Run(new ssiTrussType(), 3), 0).Single());
            Assert.Equal(1, Solve.Out(Solve.Run(new ssiTrussType()), 0).Single());
        }
    }
}
