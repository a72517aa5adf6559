/*
 * Solid rectangular section with depth in LocalCentroidU and width in LocalCentroidV.
 * computeAttributes fills a zero area, zero bending inertias and a zero torsion constant from
 * rectangle formulas; shear areas are not touched. Interpolation and scaling return new unnamed
 * rectangles. The outline, the meshes and the IFC profile are built centred on the origin in the
 * YZ plane, with depth along Z and width along Y. Matching rejects anything that is not a
 * rectangle, and it rejects StructRHSProperties explicitly.
 */
using ZenviNia.Ifc;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenviNia.Structure.Props
{
    public class StructRectProperties : StructBasePropertiesTyp
    {
        /// <summary>
        /// The default section is an unnamed 1 × 1 rectangle.
        /// </summary>
        public StructRectProperties() : this("", 1, 1) { }
        internal StructRectProperties(StructRectProperties s) : base(s) { }
        public override void computeAttributes()
        {
            if (CrossSectionArea == 0)
            {
                StructRectProperties s = this;
                s.CrossSectionArea = LocalCentroidU * LocalCentroidV;
            }
            // Iy = b·h³/12 and Iz = h·b³/12. For depth 2 and width 1 these give 8/12 ≈ 0.667 and
            // 2/12 ≈ 0.167.
            if (MomentOfInertiaY == 0)
                MomentOfInertiaY = LocalCentroidV * Math.Pow(LocalCentroidU, 3) / 12.0;
            if (MomentOfInertiaZ == 0)
                MomentOfInertiaZ = LocalCentroidU * Math.Pow(LocalCentroidV, 3) / 12.0;
            // The torsion formula takes the shorter side as minValue and the longer as maxValue,
            // so the result does not depend on which side is the depth. For a 1 × 1 square it
            // gives 1 × (1/3 − 0.21 × 11/12) ≈ 0.141.
            if (TorsionalConstantX == 0)
            {
                double minValue = Math.Min(LocalCentroidU, LocalCentroidV);
                double maxValue = Math.Max(LocalCentroidU, LocalCentroidV);
                TorsionalConstantX = maxValue * Math.Pow(minValue, 3) * (1.0 / 3.0 - 0.21 * minValue / maxValue * (1 - Math.Pow(minValue, 4) / (12 * Math.Pow(maxValue, 4))));
            }
        }
        public StructRectProperties(string name, double depth, double width) : base(name)
        {
            LocalCentroidU = depth;
            LocalCentroidV = width;
        }
        /// <summary>
        /// Each dimension is interpolated separately: a depth of 100 toward 200 at scale 0.25 gives
        /// 125. The cast throws if sect2 is not a rectangle.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructRectProperties s2 = (StructRectProperties)sect2;
            double h = LocalCentroidU + (s2.LocalCentroidU - LocalCentroidU) * scale;
            double b = LocalCentroidV + (s2.LocalCentroidV - LocalCentroidV) * scale;
            return new StructRectProperties("", h, b);
        }
        /// <summary>
        /// Both dimensions are multiplied by the same factor, and all other properties are dropped
        /// from the new section.
        /// </summary>
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructRectProperties("", LocalCentroidU * scale, LocalCentroidV * scale);
        }
        public override StructBaseProperties scale(double scale)
        {
            return new StructRectProperties("", LocalCentroidU * scale, LocalCentroidV * scale);
        }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            // Five points are used because the last repeats the first, which closes the polyline.
            List<Point3d> pts = new List<Point3d>(5);
            pts.Add(new Point3d(0, -LocalCentroidV / 2.0, -LocalCentroidU / 2.0));
            pts.Add(new Point3d(0, -LocalCentroidV / 2.0, LocalCentroidU / 2.0));
            pts.Add(new Point3d(0, LocalCentroidV / 2.0, LocalCentroidU / 2.0));
            pts.Add(new Point3d(0, LocalCentroidV / 2.0, -LocalCentroidU / 2.0));
            pts.Add(new Point3d(0, -LocalCentroidV / 2.0, -LocalCentroidU / 2.0));
            List<Curve> cs = new List<Curve>();
            cs.Add(new PolylineCurve(pts));
            mGeom = calcXSectFromCurve(cs, null, forceSecCentroid, tol);
        }
        internal override bool GenerateSectionMeshes(double meshSize, ref Mesh g1, ref Mesh g1b, ref Mesh gUnit, ref Mesh gUnitb)
        {
            // The four corners run clockwise from top-left in the YZ plane. They form one quad
            // face with four boundary edges; the second mesh reuses the edges without a face.
            List<Point3d> l = new List<Point3d>(4);
            l.Add(new Point3d(0, -LocalCentroidV / 2.0, LocalCentroidU / 2.0));
            l.Add(new Point3d(0, LocalCentroidV / 2.0, LocalCentroidU / 2.0));
            l.Add(new Point3d(0, LocalCentroidV / 2.0, -LocalCentroidU / 2.0));
            l.Add(new Point3d(0, -LocalCentroidV / 2.0, -LocalCentroidU / 2.0));
            List<int> faces = new List<int>(new int[] { 0, 1, 2, 3 });
            List<int> segs = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 0 });
            StructSectMesh m = new StructSectMesh(l, faces, segs);
            g1 = GeomXsect.BuildSectMesh(m, meshSize);
            m = new StructSectMesh(l, new List<int>(), segs);
            g1b = GeomXsect.BuildSectMesh(m, meshSize);
            gUnit = g1.DuplicateMesh();
            gUnitb = g1b.DuplicateMesh();
            return true;
        }
        public override string ToString()
        {
            if (mIsCatalogue)
                return mName;
            // Non-catalogue sections are shown as "R", then the depth, " x ", then the width,
            // formatted with the current number format.
            return "R" + LocalCentroidU.ToString(valleBex.CurrentNumberFormat) + " x " + LocalCentroidV.ToString(valleBex.CurrentNumberFormat);
        }
        internal override IfcProfileDef BuildIfcProfile(DatabaseIfc m, string n, double ifcScale, List<int> e)
        {
            // The profile takes depth (its YDim, as FromIfcProfile reads it back) before width, both
            // converted with ifcScale.
            return new IfcRectangleProfileDef(m, n, LocalCentroidU * ifcScale, LocalCentroidV * ifcScale);
        }
        /// <summary>
        /// Unlike the circular section, this compares depth and width directly against tol and
        /// never calls base.MatchesSection.
        /// </summary>
        internal override bool MatchesSection(StructBaseProperties p2, double tol)
        {
            StructRectProperties n21 = p2 as StructRectProperties;
            if (n21 == null || p2 is StructRHSProperties)
                return false;
            return Math.Abs(LocalCentroidU - n21.Depth) < tol && Math.Abs(LocalCentroidV - n21.Width) < tol;
        }
    }
}
