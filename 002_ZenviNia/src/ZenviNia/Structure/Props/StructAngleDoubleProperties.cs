/*
 * Describes a pair of equal angles placed back to back with an optional gap, reusing the
 * single-angle dimensions from StructAngleProperties and adding Spacing. Each geometry path builds
 * one angle and mirrors it across Y = 0. genGeomXSectWorker mirrors the base outline curves.
 * GenerateSectionMeshes lays out explicit corner points. BuildIfcProfile wraps the base IFC angle
 * profile in a mirrored composite. Spacing is split evenly, so each angle moves Spacing/2 away
 * from the centre line; it is zero by default, so the angles touch.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Rhino.Geometry;

using ZenviNia.Ifc;

namespace ZenviNia.Structure.Props
{
   public class StructAngleDoubleProperties : StructAngleProperties
   {
      /// <summary>
      /// Clear gap between the two angles, in section units. At zero the mesh builder switches to a
      /// single fused T-shaped outline instead of two separate L shapes.
      /// </summary>
      internal double Spacing = 0     ;
      public StructAngleDoubleProperties()
            : base()
      { }
      public StructAngleDoubleProperties(string name, double depth, double width, double webThick, double flangeThick, double spacing)
            : base(name, depth, width, webThick, flangeThick)
      { Spacing = spacing; }
      public StructAngleDoubleProperties(StructAngleDoubleProperties p)
            : base(p)
      {
         Spacing = p.Spacing;
      }
      /// <summary>
      /// Expects at least seven values in this order: U, V, web thickness, flange thickness, root
      /// radius, edge radius, spacing. A shorter array throws IndexOutOfRangeException. The
      /// parameterless base constructor runs first, and then each of these fields is overwritten.
      /// </summary>
      public StructAngleDoubleProperties(string name, double[] dims) 
      {
         mName = name;
                    LocalCentroidU = dims[0];
         LocalCentroidV = dims[1];
         WebThick = dims[2];
         FlangeThick = dims[3];
         RootRadiusValue = dims[4];
         EdgeRadiusValue = dims[5];
         Spacing = dims[6];
      }
      /// <summary>
      /// Catalogue sections print only their name. Other sections print a prefix string and then U,
      /// V, web and flange thickness, joined by a separator string and each formatted with the
      /// current number format.
      /// </summary>
      public override string ToString() => mIsCatalogue ? mName : StringTable.GetString(6216) + LocalCentroidU.ToString(valleBex.CurrentNumberFormat) + StringTable.GetString(6210) + LocalCentroidV.ToString(valleBex.CurrentNumberFormat) + StringTable.GetString(6210) + WebThickness.ToString(valleBex.CurrentNumberFormat) + StringTable.GetString(6210) + FlangeThickness.ToString(valleBex.CurrentNumberFormat);
      /// <summary>
      /// Interpolates only the two overall dimensions; thicknesses, radii and spacing are kept from
      /// this section. Scale 0.5 between U=100 and U=150 gives 125.
      /// </summary>
      public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
      {
         // Throws InvalidCastException when sect2 is any other section type.
         StructAngleDoubleProperties ap = (StructAngleDoubleProperties)sect2;
         double totwidth = LocalCentroidU + (ap.LocalCentroidU - LocalCentroidU) * scale;
         double totdepth = LocalCentroidV + (ap.LocalCentroidV - LocalCentroidV) * scale;
         // The radii are copied through the object initializer because this constructor takes no
         // radius arguments.
         return new StructAngleDoubleProperties("", totwidth, totdepth, WebThickness, FlangeThickness, Spacing) { RootRadiusValue = RootRadiusValue, EdgeRadiusValue = EdgeRadiusValue };
      }
      /// <summary>
      /// Scales the overall dimensions only; unlike scale, thicknesses, radii and spacing stay
      /// unchanged.
      /// </summary>
      public override StructBaseProperties extrapSect2d(double scale)
      {
         return new StructAngleDoubleProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThickness, FlangeThickness, Spacing) { RootRadiusValue = RootRadiusValue, EdgeRadiusValue = EdgeRadiusValue };
      }
      public override StructBaseProperties scale(double scale)
      {
         // Uniform scaling multiplies every length, spacing and both radii included. Scale 2 on a
         // 100 × 100 × 10 pair with spacing 10 gives 200 × 200 × 20 with spacing 20.
         return new StructAngleDoubleProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThickness * scale, FlangeThickness * scale, Spacing * scale) { RootRadiusValue = RootRadiusValue * scale, EdgeRadiusValue = EdgeRadiusValue * scale };
      }
      /// <summary>
      /// Processes the base class's two outline curves in turn, first getCurve(true) and then
      /// getCurve(false). Each becomes a mirrored pair, and the two pairs go to calcXSectFromCurve
      /// as its first and second lists.
      /// </summary>
      protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
      {
         Curve extWebProfile = getCurve(true);
         // Flips the curve across the XY plane (negating Z) and shifts it by V/2 along Y. The copy
         // made next is mirrored across the ZX plane (negating Y), so the two angles end up
         // symmetric about Y = 0.
         bool wok = extWebProfile.Transform(Rhino.Geometry.Transform.Mirror(Plane.WorldXY));
         bool ok = extWebProfile.Transform(Rhino.Geometry.Transform.Translation(new Vector3d(0, LocalCentroidV / 2,  0)));
         Curve c = extWebProfile.DuplicateCurve();
         c.Transform(Rhino.Geometry.Transform.Mirror(Plane.WorldZX));
         // The gap is applied after mirroring so that each angle moves outward by half of it.
         // Spacing 10 shifts this angle by +5 and the copy by −5 along Y.
         if (Spacing != 0)
         {
            extWebProfile.Transform(Rhino.Geometry.Transform.Translation(new Vector3d(0, Spacing / 2, 0)));
            c.Transform(Rhino.Geometry.Transform.Translation(new Vector3d(0, -Spacing / 2, 0)));
         }
         List<Curve> extWebProfiles = new List<Curve>(new Curve[] { extWebProfile, c });
         // Repeats the same transform sequence on the second curve. The two sequences must match
         // so that both lists describe the same placement.
         extWebProfile = getCurve(false);
         extWebProfile.Transform(Rhino.Geometry.Transform.Mirror(Plane.WorldXY));
         extWebProfile.Transform(Rhino.Geometry.Transform.Translation(new Vector3d(0, LocalCentroidV / 2, 0)));
         c = extWebProfile.DuplicateCurve();
         c.Transform(Rhino.Geometry.Transform.Mirror(Plane.WorldZX));
         if(Spacing != 0)
         {
            extWebProfile.Transform(Rhino.Geometry.Transform.Translation(new Vector3d(0, Spacing / 2, 0)));
            c.Transform(Rhino.Geometry.Transform.Translation(new Vector3d(0, -Spacing / 2, 0)));
         }
         mGeom = calcXSectFromCurve(extWebProfiles, new List<Curve>(new Curve[] { extWebProfile, c }), forceSecCentroid, tol);
      }
      /// <summary>
      /// Builds one 8-point outline, or two 6-point outlines when Spacing is non-zero; the two mesh pairs are duplicates, since no root-radius
      /// variant is generated here.
      /// </summary>
      internal override bool GenerateSectionMeshes(double profileLength, ref Mesh msh, ref Mesh msh2, ref Mesh msh3, ref Mesh msh4)
      {
         // Zero-spacing layout in the Y–Z plane, where the two angles fuse into a T. The flange
         // spans −V to +V at the top, and the web is 2 × WebThickness wide because each angle
         // contributes one thickness on its side.
         List<Point3d> p = new List<Point3d>(8)
         {
            new Point3d(0,  -   LocalCentroidV,    LocalCentroidU/2),
            new Point3d(0,  LocalCentroidV,    LocalCentroidU/2),
            new Point3d(0,  LocalCentroidV,    LocalCentroidU/2-FlangeThickness),
            new Point3d(0,  WebThickness,  LocalCentroidU/2-FlangeThickness),
            new Point3d(0,  WebThickness,  -LocalCentroidU/2),
            new Point3d(0,  -WebThickness,  -LocalCentroidU/2),
            new Point3d(0,  -WebThickness,  LocalCentroidU/2-FlangeThickness),
            new Point3d(0,  -LocalCentroidV,    LocalCentroidU/2-FlangeThickness)
         };
         // Each run of four outLine indices gives the corners of one rectangle: the flange is
         // 0,1,2,7 and the web is 3,4,5,6. segLine lists the closed boundary as index pairs, from
         // 0-1 through 7-0.
         List<int> outLine = new List<int>(new int[] { 0, 1, 2, 7, 3, 4, 5, 6 }),
            segLine = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 0 });
         if (Spacing != 0)
         {
            // With a gap, each angle becomes its own L starting h from the centre line. For
            // example, Spacing 10 and V 100 put the right angle between Y 5 and 105 and the left
            // one between −105 and −5.
            double h = Spacing / 2;
            p = new List<Point3d>(12)
            {
               new Point3d(0,  h,    LocalCentroidU/2),
               new Point3d(0,  h + LocalCentroidV,    LocalCentroidU/2),
               new Point3d(0,  h + LocalCentroidV,    LocalCentroidU/2-FlangeThickness),
               new Point3d(0,  h + WebThickness,  LocalCentroidU/2-FlangeThickness),
               new Point3d(0,  h + WebThickness,  -LocalCentroidU/2),
               new Point3d(0,  h,  -LocalCentroidU/2),
               new Point3d(0,  -h - LocalCentroidV,    LocalCentroidU/2),
               new Point3d(0,  -h,    LocalCentroidU/2),
               new Point3d(0,  -h,  -LocalCentroidU/2),
               new Point3d(0,  -h - WebThickness,  -LocalCentroidU/2),
               new Point3d(0,  -h - WebThickness,  LocalCentroidU/2-FlangeThickness),
               new Point3d(0,  -h - LocalCentroidV,    LocalCentroidU/2-FlangeThickness)
            };
            // Four quadrilaterals, two per angle, fill each L. They share the diagonal from outer
            // corner 0 to inner corner 3, or from 7 to 10 on the left. segLine closes two separate
            // loops, 0..5 and 6..11.
            outLine = new List<int>(new int[] { 0, 1, 2, 3, 0, 3, 4, 5, 6, 7, 10, 11, 7, 8, 9, 10 });
            segLine = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 0, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 6 });
         }
         // msh is built from both faces and edges. msh2 uses the same points with an empty outline
         // list, so only segLine is supplied.
         StructSectMesh ssm = new StructSectMesh(p, outLine, segLine);
         msh = GeomXsect.BuildSectMesh(ssm, profileLength);
         ssm = new StructSectMesh(p, new List<int>(), segLine);
         msh2 = GeomXsect.BuildSectMesh(ssm, profileLength);
         msh4 = msh2.DuplicateMesh();
         msh3 = msh.DuplicateMesh();
         return true;
      }
      internal override IfcProfileDef BuildIfcProfile(DatabaseIfc db, String profName, double scale, List<int> prevPrf2d)
      {
         // Places the base angle profile at X = −(Spacing + V)/2 × scale with its X axis reversed.
         // For example, Spacing 10, V 100 and scale 1 give X = −55. The mirrored copy made below
         // supplies the second angle.
         IfcCartesianPoint cp = new IfcCartesianPoint(db, -(Spacing + LocalCentroidV) / 2 * scale, 0);
         IfcDirection d = new IfcDirection(db, -1, 0);
         IfcAxis2Placement2D a2p = new IfcAxis2Placement2D(cp);
         a2p.RefDirection = d;
         // The base call builds the single-angle profile and records its own entities first. The
         // cast expects a parameterized profile so that Position can be assigned.
         IfcParameterizedProfileDef prof = base.BuildIfcProfile(db, StringTable.GetString(6214), scale, prevPrf2d) as IfcParameterizedProfileDef;
         prof.Position = a2p;
         // prevPrf2d receives the STEP id of each entity created in this method, in creation
         // order, after those added by the base call.
         prevPrf2d.Add(cp.StepId);
         prevPrf2d.Add(d.StepId);
         prevPrf2d.Add(a2p.StepId);
         IfcMirroredProfileDef mir = new IfcMirroredProfileDef(prof, StringTable.GetString(8153));
         prevPrf2d.Add(mir.StepId);
         // Only the composite joining the original and mirrored profiles carries the caller's
         // profName.
         IfcCompositeProfileDef icpd = new IfcCompositeProfileDef(profName, prof, mir);
         prevPrf2d.Add(icpd.StepId);
         return icpd;
      }
   }
}
