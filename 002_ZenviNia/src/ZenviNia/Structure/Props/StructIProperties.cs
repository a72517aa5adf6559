/*
 * Describes a symmetric I-section from depth (LocalCentroidU), flange width (LocalCentroidV), web
 * and flange thickness, and a root radius. computeAttributes fills any section property still at
 * zero with closed-form approximations, so values loaded through the array constructor are kept.
 * genGeomXSectWorker traces the exact outline with root-radius arcs, plus a faceted polyline
 * through the same corners. GenerateSectionMeshes builds sharp and chamfered mesh variants, and
 * BuildIfcProfile emits an IFC I-shape profile. The geometry and mesh builders treat a NaN root
 * radius as zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Rhino.Geometry;

using ZenviNia.Ifc;

namespace ZenviNia.Structure.Props
{
    public class StructIProperties : StructBasePropertiesTypPerim
    {
      /// <summary>
      /// Always zero, so BuildIfcProfile never sets a flange edge radius.
      /// </summary>
      public double FlangeEdgeRadius { get { return 0; } }
      /// <summary>
      /// The area formula and the IFC profile read the root radius under this name.
      /// </summary>
      public double FilletRadius { get { return RootRadius; } }  
      internal double RootRadius;
      /// <summary>
      /// Defaults to WELDED; nothing in this class changes it.
      /// </summary>
      internal StructPropSec.TYPE SectionType = StructPropSec.TYPE.WELDED  ;
      public StructIProperties() : base("")
      { }
      public StructIProperties(StructIProperties p) : base(p)
      { RootRadius = p.RootRadius; }
      /// <summary>
      /// Each property is computed only while it is still zero, so values set from a catalogue
      /// array survive. Worked example with U 200, V 100, web 6, flange 10, root radius 0: area =
      /// 2·100·10 + 6·180 = 3080, Iy = (100·200³ − 94·180³)/12 ≈ 20,982,667, Iz = (20·100³ +
      /// 180·6³)/12 ≈ 1,669,907. The root radius enters only the area, as four corner fillets of
      /// r²(1 − π/4) each.
      /// </summary>
      public override void computeAttributes()
      {
         if (CrossSectionArea == 0)
            CrossSectionArea = 2 * LocalCentroidV * FlangeThick + WebThick * (LocalCentroidU - 2 * FlangeThick) + 4 * Math.Pow(FilletRadius,2) * (1 - Math.PI / 4);
         if (MomentOfInertiaY == 0)
            MomentOfInertiaY = (LocalCentroidV * Math.Pow(LocalCentroidU, 3) - (LocalCentroidV - WebThick) * Math.Pow(LocalCentroidU - 2 * FlangeThick,3)) / 12;
         if(MomentOfInertiaZ == 0)
            MomentOfInertiaZ = (2 * FlangeThick * Math.Pow(LocalCentroidV, 3) + (LocalCentroidU - 2 * FlangeThick) * Math.Pow(WebThick, 3)) / 12;
         // Thin-walled open-section sum of b·t³/3 over both flanges and the web. The web length is
         // taken as U minus one flange thickness. The same example gives (2·100·1000 + 190·216)/3
         // ≈ 80,347.
         if (TorsionalConstantX == 0)
            TorsionalConstantX = (2 * LocalCentroidV * Math.Pow(FlangeThick, 3) + (LocalCentroidU - FlangeThick) * Math.Pow(WebThick, 3))/3;
         if (ShearDeformationAreaZ == 0)
            ShearDeformationAreaZ = 0.8616666666666667 * WebThick * (LocalCentroidU - FlangeThick);
         // The Y shear area is 5/6 of the two flanges' combined area. With V 100 and flange 10
         // this gives 5/6 · 2000 ≈ 1667.
         if (ShearDeformationAreaY == 0)
            ShearDeformationAreaY = 5.0 / 6.0 * FlangeThick * 2 * LocalCentroidV;
      }
      /// <summary>
      /// depth goes to LocalCentroidU and width to LocalCentroidV, which are the axes every formula
      /// and outline in this class uses.
      /// </summary>
      public StructIProperties(string name, double depth, double width, double webThick, double FlangeThick, double rootRadius) : base(name)
      {
         LocalCentroidU = depth;
         LocalCentroidV = width;
         WebThick = webThick;
         this.FlangeThick = FlangeThick;
         RootRadius = rootRadius;
      }
      /// <summary>
      /// Needs at least six values: weight, depth, top width, web thickness, flange thickness, root
      /// radius. A longer array must hold at least nineteen, because properties are read up to
      /// index 18. Those preset values make computeAttributes skip its own estimates.
      /// </summary>
      public StructIProperties(string name, double[] dims) : base(name)
         {
            weight = dims[0];
            LocalCentroidU = dims[1];    // depth
            LocalCentroidV = dims[2];    // widthTop
            WebThick = dims[3];      // t - thickness tw

            FlangeThick = dims[4];      // T
            RootRadius = dims[5];
            if (dims.Length > 6) {
               CrossSectionArea = dims[6];
               MomentOfInertiaY = dims[7];
               Welyy = dims[8];
               Wplyy = dims[9];
               RadiusOfGyrationY = dims[10];
               ShearAreaZ = dims[11];

               MomentOfInertiaZ = dims[12];
               Welzz = dims[13];
               PlasticSectionModulusZ = dims[14];
               RadiusOfGyrationZ = dims[15];
               SectionS = dims[16];
               TorsionalConstantX = dims[17];
               WarpingConstant = dims[18];
            }
         }
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructIProperties ap = (StructIProperties)sect2;
            double totwidth = LocalCentroidU + (ap.LocalCentroidU - LocalCentroidU) * scale;
            double totdepth = LocalCentroidV + (ap.LocalCentroidV - LocalCentroidV) * scale;
            // Only depth and width are interpolated; thicknesses and root radius stay as in this
            // section. For example, depth 200 toward 300 at scale 0.4 gives 240.
            return new StructIProperties("", totwidth, totdepth, WebThick, FlangeThick, RootRadius);
        }
        public override StructBaseProperties extrapSect2d(double scale)
        {
            // Scales depth and width only, keeping thicknesses and root radius unchanged.
            return new StructIProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThick, FlangeThick, RootRadius);
        }
        public override StructBaseProperties scale(double scale)
        {
            // Scales every dimension, the root radius included.
            return new StructIProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThick * scale, FlangeThick * scale, RootRadius * scale);
        }
      internal override SectionCache CreateNativeSection()
      {
         // Holds vertical positions: the outer flange faces at ±U/2 and the inner flange faces at
         // ±(U/2 − flange). U 200 with flange 10 gives 100, −100, 90, −90.
         return new SectionCache()
         {
            CachedArea = LocalCentroidU / 2,
            CachedInertia = -LocalCentroidU / 2,
            CachedValues = new double[] { (LocalCentroidU / 2) - FlangeThick, (-LocalCentroidU / 2) + FlangeThick }
         };
      }
      internal override SectionCache CreateNativeSectionAlt()
      {
         // Horizontal counterpart: the flange tips at ±V/2 and the web faces at ±web/2.
         return new SectionCache()
         {
            CachedArea = LocalCentroidV / 2,
            CachedInertia = -LocalCentroidV / 2,
            CachedValues = new double[] { (WebThick / 2), (-WebThick / 2) }
         };
      }
      protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
      {
         // Traces the outline in the Y–Z plane. It starts at the lower end of the right web face,
         // goes up, crosses the top flange, runs down the left web face, crosses the bottom flange
         // and returns, so the curve closes on its start point. Each fillet is a three-point arc
         // whose middle point is offset diagonally by rat × ArcSettings.DiagonalFactor.
         PolyCurve basicGeom = new PolyCurve();
         // A NaN root radius counts as none. With rat 0, no arcs are added and the straight
         // segments meet at sharp corners.
         double rat = double.IsNaN(RootRadius) ? 0 : RootRadius;
         Point3d lineend = new Point3d(0, WebThick / 2,-LocalCentroidU / 2 + FlangeThick + rat), lineend2 = new Point3d(0, WebThick / 2,LocalCentroidU / 2 - FlangeThick - rat);
         LineCurve l = new LineCurve(lineend, lineend2);
         basicGeom.Append(l);
         if (rat > 0)
         {
            Point3d toparc = new Point3d(0, WebThick / 2 + rat * ArcSettings.DiagonalFactor, LocalCentroidU / 2 - FlangeThick  - rat * ArcSettings.DiagonalFactor);
            Arc arc = new Arc(lineend2, toparc, new Point3d(0, WebThick / 2 + rat, LocalCentroidU / 2 - FlangeThick ));
            ArcCurve ac = new ArcCurve(arc);
            basicGeom.Append(ac);
            // The next segment must start where the arc ended, so the running end point moves to
            // the arc's far end.
            lineend2 = new Point3d(0, WebThick / 2 + rat, LocalCentroidU / 2 - FlangeThick);
         }
         // Arguments are evaluated left to right. Each call starts the segment at the current
         // lineend2, and the assignment inside the second argument then advances lineend2 to the
         // segment's far end.
         basicGeom.Append(new LineCurve(lineend2, lineend2 = new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2 - FlangeThick)));
         basicGeom.Append(new LineCurve(lineend2, lineend2 = new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2)));
         basicGeom.Append(new LineCurve(lineend2, lineend2 = new Point3d(0, -LocalCentroidV / 2, LocalCentroidU / 2)));
         basicGeom.Append(new LineCurve(lineend2, lineend2 = new Point3d(0, -LocalCentroidV / 2, LocalCentroidU / 2 - FlangeThick)));
         basicGeom.Append(new LineCurve(lineend2, lineend2 = new Point3d(0, -WebThick / 2 - rat, LocalCentroidU / 2 - FlangeThick)));
         if (rat > 0)
         {
            Point3d bottomarc = new Point3d(0, -WebThick / 2 - rat * ArcSettings.DiagonalFactor, LocalCentroidU / 2 - FlangeThick - rat * ArcSettings.DiagonalFactor);
            Arc arc = new Arc(lineend2, bottomarc, new Point3d(0, -WebThick / 2, LocalCentroidU / 2 - FlangeThick - rat));
            ArcCurve ac = new ArcCurve(arc);
            basicGeom.Append(ac);
            lineend2 = new Point3d(0, -WebThick / 2, LocalCentroidU / 2 - FlangeThick - rat);
         }
         basicGeom.Append(new LineCurve(lineend2, lineend2 = new Point3d(0, -WebThick / 2, -LocalCentroidU / 2 + FlangeThick + rat)));
         if (rat > 0)
         {
            Point3d bottomarc = new Point3d(0, -WebThick / 2 - rat * ArcSettings.DiagonalFactor, -LocalCentroidU / 2 + FlangeThick + rat * ArcSettings.DiagonalFactor);
            Arc arc = new Arc(lineend2, bottomarc, new Point3d(0, -WebThick / 2 - rat, -LocalCentroidU / 2 + FlangeThick));
            ArcCurve ac = new ArcCurve(arc);
            basicGeom.Append(ac);
            lineend2 = new Point3d(0, -WebThick / 2 - rat, -LocalCentroidU / 2 + FlangeThick);
         }
         basicGeom.Append(new LineCurve(lineend2, lineend2 = new Point3d(0, -LocalCentroidV / 2, -LocalCentroidU / 2 + FlangeThick)));
         basicGeom.Append(new LineCurve(lineend2, lineend2 = new Point3d(0, -LocalCentroidV / 2, -LocalCentroidU / 2)));
         basicGeom.Append(new LineCurve(lineend2, lineend2 = new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2)));
         basicGeom.Append(new LineCurve(lineend2, lineend2 = new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2 + FlangeThick)));
         basicGeom.Append(new LineCurve(lineend2, lineend2 = new Point3d(0, WebThick / 2 + rat, -LocalCentroidU / 2 + FlangeThick)));
         if (rat > 0)
         {
            Point3d bottomarc = new Point3d(0, WebThick / 2 + rat * ArcSettings.DiagonalFactor, -LocalCentroidU / 2 + FlangeThick + rat * ArcSettings.DiagonalFactor);
            Arc arc = new Arc(lineend2, bottomarc, new Point3d(0, WebThick / 2, -LocalCentroidU / 2 + FlangeThick + rat));
            ArcCurve ac = new ArcCurve(arc);
            // No end-point update follows the last arc, because it ends at the first line's start
            // and so closes the loop.
            basicGeom.Append(ac);
         }
         List<Curve> con = new List<Curve>(new Curve[] { basicGeom });
         // Faceted version of the same boundary, with each fillet replaced by the chord between
         // its end points. That gives 12 distinct corners without a root radius and 16 with one.
         // The last point repeats the first, so the polyline is closed either way.
         Polyline pl = new Polyline();

         pl.Add(new Point3d(0, WebThick / 2, -LocalCentroidU / 2 + FlangeThick + rat));
         pl.Add(new Point3d(0, WebThick / 2, LocalCentroidU / 2 - FlangeThick - rat));
         if(rat>0)
            pl.Add(new Point3d(0, WebThick / 2 + rat, LocalCentroidU / 2 - FlangeThick));
         pl.Add(new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2 - FlangeThick));
         pl.Add(new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2));
         pl.Add(new Point3d(0, -LocalCentroidV / 2, LocalCentroidU / 2));
         pl.Add(new Point3d(0, -LocalCentroidV / 2,  LocalCentroidU / 2 - FlangeThick));
         pl.Add(new Point3d(0, -WebThick / 2-rat, LocalCentroidU / 2 - FlangeThick));
         if(rat>0)
            pl.Add(new Point3d(0, -WebThick / 2, LocalCentroidU / 2 - FlangeThick-rat));
         pl.Add(new Point3d(0, -WebThick / 2,  -LocalCentroidU / 2 + FlangeThick + rat));
         if(rat>0)
            pl.Add(new Point3d(0, -WebThick / 2 - rat, -LocalCentroidU / 2 + FlangeThick));
         pl.Add(new Point3d(0, -LocalCentroidV / 2,  -LocalCentroidU / 2 + FlangeThick));
         pl.Add(new Point3d(0, -LocalCentroidV / 2,  -LocalCentroidU / 2));
         pl.Add(new Point3d(0, LocalCentroidV / 2,  -LocalCentroidU / 2));
         pl.Add(new Point3d(0, LocalCentroidV / 2,  -LocalCentroidU / 2 + FlangeThick));
         pl.Add(new Point3d(0, WebThick / 2 + rat, -LocalCentroidU / 2 + FlangeThick));
         if (rat > 0)
            pl.Add(new Point3d(0, WebThick / 2, -LocalCentroidU / 2 + FlangeThick + rat));
         // The exact curved outline goes in as the first list and the faceted polyline as the
         // second.
         mGeom = calcXSectFromCurve(con, new List<Curve>(new Curve[] { pl.ToPolylineCurve() }), forceSecCentroid, tol);
      }

      /// <summary>
      /// msh3 and msh4 always hold the sharp-cornered section. msh and msh2 hold the filleted
      /// variant, or copies of the sharp ones when there is no root radius. In each pair, the
      /// second mesh is built with an empty outline list, so only its boundary segments are
      /// supplied.
      /// </summary>
      internal override bool GenerateSectionMeshes(double profileLength, ref Mesh msh, ref Mesh msh2, ref Mesh msh3, ref Mesh msh4)
      {
         double halfWidth = LocalCentroidV / 2, halfDepth = LocalCentroidU / 2;
         double halfWeb = WebThick / 2, innerFlange = (LocalCentroidU / 2 - FlangeThick);
         List<Point3d> p = new List<Point3d>(12)
         {
            new Point3d(0,  -   halfWidth,    halfDepth),
            new Point3d(0,  halfWidth,    halfDepth),
            new Point3d(0,  halfWidth,    innerFlange),
            new Point3d(0,  halfWeb,  innerFlange),
            new Point3d(0,  halfWeb,  -innerFlange),
            new Point3d(0,  halfWidth,  -innerFlange),
            new Point3d(0,  halfWidth,    -halfDepth),
            new Point3d(0,  -halfWidth,    -halfDepth),
            new Point3d(0,  -halfWidth,  -innerFlange),
            new Point3d(0,  -halfWeb,  -innerFlange),
            new Point3d(0,  -halfWeb,  innerFlange),
            new Point3d(0,  -halfWidth,    innerFlange)
         };
         // Three quadrilaterals: top flange 0,1,2,11, web 10,3,4,9 and bottom flange 8,5,6,7.
         // segLine closes the 12-point boundary.
         List<int> outLine = new List<int>(new int[] { 0, 1, 2, 11, 10, 3, 4, 9, 8, 5, 6, 7 }),
            segLine = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 0 });
         StructSectMesh ssm = new StructSectMesh(p, outLine, segLine);
         msh3 = GeomXsect.BuildSectMesh(ssm, profileLength);
         ssm = new StructSectMesh(p, new List<int>(), segLine);
         msh4 = GeomXsect.BuildSectMesh(ssm, profileLength);

         double rratio = double.IsNaN(RootRadius) ? 0 : RootRadius;
         if (rratio == 0)
         {
            msh2 = msh4.DuplicateMesh();
            msh = msh3.DuplicateMesh();
         }
         else
         {
            // Each fillet becomes one chamfer from (wwidth, ±innerFlange) on the flange face to
            // (halfWeb, ±mwidth) on the web. For example, web 6, root radius 12, U 200 and flange
            // 10 give wwidth 15 and mwidth 78.
            double wwidth = WebThick / 2 + rratio, mwidth = LocalCentroidU / 2 - FlangeThick - rratio;
            p = new List<Point3d>(16)
            {
               new Point3d(0,  -   halfWidth,    halfDepth),
               new Point3d(0,  halfWidth,    halfDepth),
               new Point3d(0,  halfWidth,    innerFlange),
               new Point3d(0,  wwidth,  innerFlange),
               new Point3d(0,  halfWeb,  mwidth),
               new Point3d(0,  halfWeb,  -mwidth),
               new Point3d(0,  wwidth,  -innerFlange),
               new Point3d(0,  halfWidth,    -innerFlange),
               new Point3d(0,  halfWidth,    -halfDepth),
               new Point3d(0,  -halfWidth,    -halfDepth),
               new Point3d(0,  -halfWidth,  -innerFlange),
               new Point3d(0,  -wwidth,  -innerFlange),
               new Point3d(0,  -halfWeb,  -mwidth),
               new Point3d(0,  -halfWeb,  mwidth),
               new Point3d(0,  -wwidth,    innerFlange),
               new Point3d(0,  -halfWidth,    innerFlange)
            };

            // Five quadrilaterals: top flange, the trapezoid below it spanning both chamfers, the
            // web, the trapezoid above the bottom flange, and the bottom flange. Neighbouring
            // quads repeat their shared edge indices, 13,4 and 12,5.
            outLine = new List<int>(new int[] { 0, 1, 2, 15, 14, 3, 4, 13, 13, 4, 5, 12, 12, 5, 6, 11, 10, 7, 8, 9 });
            segLine = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13, 14, 14, 15, 15, 0 });
            ssm = new StructSectMesh(p, outLine, segLine);
            msh = GeomXsect.BuildSectMesh(ssm, profileLength);
            ssm = new StructSectMesh(p, new List<int>(), segLine);
            msh2 = GeomXsect.BuildSectMesh(ssm, profileLength);
         }
         return true;
      }

      /// <summary>
      /// Catalogue sections print only their name. Others print a prefix string and then depth,
      /// width, web and flange thickness, joined by a separator string.
      /// </summary>
      public override string ToString() => mIsCatalogue ? mName : StringTable.GetString(8077) + LocalCentroidU.ToString(valleBex.CurrentNumberFormat) + StringTable.GetString(8104) + LocalCentroidV.ToString(valleBex.CurrentNumberFormat) + StringTable.GetString(8104) + WebThick.ToString(valleBex.CurrentNumberFormat) + StringTable.GetString(8104) + FlangeThick.ToString(valleBex.CurrentNumberFormat);

      internal override IfcProfileDef BuildIfcProfile(DatabaseIfc db, String profName, double scale, List<int> prevPrf2d)
      {
         // The STEP id is recorded before the optional radii are set, so prevPrf2d lists the
         // profile whether or not a radius is written.
         IfcIShapeProfileDef ips = new IfcIShapeProfileDef(db, profName, LocalCentroidU * scale, LocalCentroidV * scale, WebThick * scale, FlangeThick * scale);
         prevPrf2d.Add(ips.StepId);
         // A radius at or below 1e-6 is left unset on the IFC profile rather than written as zero.
         if (FilletRadius > 0.000001)
            ips.FilletRadius = FilletRadius * scale;
         if (FlangeEdgeRadius > 0.000001)
            ips.FlangeEdgeRadius = FlangeEdgeRadius * scale;
         return AddStepProperties(ips, scale, prevPrf2d);
      }

   }
}
