/*
 * Describes a circular hollow section by its outside diameter and wall thickness, on top of the
 * circular base. It derives any missing section constants, reads and prints a "CHS" text form, and
 * scales or blends sizes. It also builds outline curves from two concentric circles, an
 * eight-sided mesh preview and an IFC hollow circle profile. computeAttributes fills only
 * constants that are still zero, so values loaded through the six-value constructor survive it.
 * All geometry lies in the YZ plane at x = 0, centred on the origin.
 */
using ZenviNia.Ifc;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenviNia.Structure.Props
{
    public class StructCHSProperties : StructCircProperties
    {
        /// <summary>
        /// Wall thickness in the same length units as DiameterValue; zero or less makes
        /// genGeomXSectWorker pass only the outer circle.
        /// </summary>
        internal double WallThickness;
        public double Thickness { get { return WallThickness; } }
        internal StructCHSProperties(StructCHSProperties props) : base(props)
        {
            WallThickness = props.WallThickness;
        }
        public override void computeAttributes()
        {
            // Worked example for D = 0.2, t = 0.01: area = π(0.04 − 0.0324)/4 ≈ 0.00597, and each
            // second moment below is π(0.0016 − 0.00104976)/64 ≈ 2.70e-5. The area is computed
            // first because the shear areas further down are derived from it.
            if (CrossSectionArea == 0)
            {
                CrossSectionArea = Math.PI * (Math.Pow(DiameterValue, 2) - Math.Pow(DiameterValue - 2 * WallThickness, 2)) / 4;
            }
            // Both axes take the same value because the section is symmetric about every
            // diameter; each is filled only when zero.
            if (MomentOfInertiaY == 0)
                MomentOfInertiaY = Math.PI * (Math.Pow(DiameterValue, 4) - Math.Pow(DiameterValue - 2 * WallThickness, 4)) / 64;
            if (MomentOfInertiaZ == 0)
                MomentOfInertiaZ = Math.PI * (Math.Pow(DiameterValue, 4) - Math.Pow(DiameterValue - 2 * WallThickness, 4)) / 64;
            // Thin-walled approximation using the mean diameter D − t: for D = 0.2, t = 0.01 it
            // gives π·0.19³·0.01/4 ≈ 5.39e-5, close to the polar value 2I ≈ 5.40e-5.
            if (TorsionalConstantX == 0)
                TorsionalConstantX = Math.PI * Math.Pow(DiameterValue - WallThickness, 3) * WallThickness / 4;
            // If either shear area is zero, both are reset to half the gross area, so a nonzero
            // value in the other one is overwritten.
            if (ShearDeformationAreaY == 0 || ShearDeformationAreaZ == 0)
            {
                ShearDeformationAreaZ = .5 * CrossSectionArea;
                ShearDeformationAreaY = ShearDeformationAreaZ;
            }
        }
        public StructCHSProperties() { }
        public StructCHSProperties(string name, double diam, double thickness) : base(name, diam)
        {
            WallThickness = thickness;
        }
        /// <summary>
        /// Skips the first three characters, then needs exactly two 'x'-separated numbers; both are
        /// divided by 1000 and the whole input string becomes the name. A wrong part count or an
        /// unparsable number returns null, while a string shorter than three characters makes
        /// Substring throw.
        /// </summary>
        public static StructCHSProperties TryParse(string str)
        {
            double diam, dt;
            string[] splt = str.Substring(3, str.Length - 3).Split('x');
            if (splt.Length == 2)
            {
                if (Double.TryParse(splt[0], System.Globalization.NumberStyles.Any, valleBex.niDOT, out diam) && Double.TryParse(splt[1], System.Globalization.NumberStyles.Any, valleBex.niDOT, out dt))
                    return new StructCHSProperties(str, diam / 1000, dt / 1000);
            }
            return null;
        }
        /// <summary>
        /// Entries are read in the order diameter, thickness, area, Iy, Iz and torsion constant, so
        /// dims needs at least six of them; because computeAttributes fills only zeros, nonzero
        /// entries given here are kept.
        /// </summary>
        public StructCHSProperties(string name, double[] dims)
        {
            mName = name;
            DiameterValue = dims[0];
            WallThickness = dims[1];
            CrossSectionArea = dims[2];
            MomentOfInertiaY = dims[3];
            MomentOfInertiaZ = dims[4];
            TorsionalConstantX = dims[5];
        }
        /// <summary>
        /// Moves the diameter linearly toward sect2's by the fraction scale, but keeps this wall
        /// thickness; sect2 must be a StructCHSProperties or the cast throws.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructCHSProperties another = (StructCHSProperties)sect2;
            double d = DiameterValue + (another.DiameterValue - DiameterValue) * scale;
            return new StructCHSProperties("", d, WallThickness);
        }
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructCHSProperties("", DiameterValue * scale, WallThickness);
        }
        /// <summary>
        /// Scales both diameter and wall, unlike the extrapSect2d overloads, which keep the wall;
        /// the new section has an empty name.
        /// </summary>
        public override StructBaseProperties scale(double scale) { return new StructCHSProperties("", DiameterValue * scale, WallThickness * scale); }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            // Each circle is fixed by three points in the YZ plane: both ends of the diameter
            // along Y and the top point on Z. The inner circle uses the same three points moved
            // inward by the wall thickness.
            Circle c = new Circle(new Point3d(0, -DiameterValue / 2, 0), new Point3d(0, DiameterValue / 2, 0), new Point3d(0, 0, DiameterValue / 2));
            ArcCurve a = new ArcCurve(c);
            if (WallThickness > 0)
            {
                c = new Circle(new Point3d(0, -DiameterValue / 2 + WallThickness, 0), new Point3d(0, DiameterValue / 2 - WallThickness, 0), new Point3d(0, 0, DiameterValue / 2 - WallThickness));
                Curve d = new ArcCurve(c);
                List<Curve> curves = new List<Curve>(new Curve[] { a, d });
                mGeom = calcXSectFromCurve(curves, null, forceSecCentroid, tol);
            }
            else
            {
                List<Curve> curves = new List<Curve>(new Curve[] { a });
                mGeom = calcXSectFromCurve(curves, null, forceSecCentroid, tol);
            }
        }
        /// <summary>
        /// Approximates each circle by a regular octagon: y = h·cos45° puts the diagonal points on
        /// the circle, e.g. D = 0.2 gives h = 0.1 and y ≈ 0.0707.
        /// </summary>
        internal override bool GenerateSectionMeshes(double u, ref Mesh xshapePlanView, ref Mesh xshapeElView, ref Mesh xshapePlanFull, ref Mesh xshapeElFull)
        {
            List<Point3d> vertices = new List<Point3d>(4);
            double h = DiameterValue / 2;
            double y = h * Math.Cos(Math.PI / 4);

            vertices.Add(new Point3d(0, 0, h));
            vertices.Add(new Point3d(0, y, y));
            vertices.Add(new Point3d(0, h, 0));
            vertices.Add(new Point3d(0, y, -y));
            vertices.Add(new Point3d(0, 0, -h));
            vertices.Add(new Point3d(0, -y, -y));
            vertices.Add(new Point3d(0, -h, 0));
            vertices.Add(new Point3d(0, -y, y));

            // Edge pairs trace the octagon and close from 7 back to 0; with no faces, the
            // elevation meshes are outline only.
            List<int> curve = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 0 });
            StructSectMesh sm = new StructSectMesh(vertices, new List<int>(), curve);
            xshapeElView = GeomXsect.BuildSectMesh(sm, 1);
            xshapeElFull = xshapeElView.DuplicateMesh();

            // The outer ring is added again as indices 0–7 so that the inner ring, built with
            // radius h − t, lands at 8–15.
            vertices.Clear();

            vertices.Add(new Point3d(0, 0, h));
            vertices.Add(new Point3d(0, y, y));
            vertices.Add(new Point3d(0, h, 0));
            vertices.Add(new Point3d(0, y, -y));
            vertices.Add(new Point3d(0, 0, -h));
            vertices.Add(new Point3d(0, -y, -y));
            vertices.Add(new Point3d(0, -h, 0));
            vertices.Add(new Point3d(0, -y, y));

            double th = WallThickness;
            h -= th;
            y = h * Math.Cos(Math.PI / 4);

            vertices.Add(new Point3d(0, 0, h));
            vertices.Add(new Point3d(0, y, y));
            vertices.Add(new Point3d(0, h, 0));
            vertices.Add(new Point3d(0, y, -y));
            vertices.Add(new Point3d(0, 0, -h));
            vertices.Add(new Point3d(0, -y, -y));
            vertices.Add(new Point3d(0, -h, 0));
            vertices.Add(new Point3d(0, -y, y));

            // Each quad i, i+1, i+9, i+8 joins an outer edge to the matching inner edge, and the
            // last one (7, 0, 8, 15) wraps round, filling the wall ring; the curve list outlines
            // both rings separately.
            List<int> face = new List<int>(new int[] { 0, 1, 9, 8, 1, 2, 10, 9, 2, 3, 11, 10, 3, 4, 12, 11, 4, 5, 13, 12, 5, 6, 14, 13, 6, 7, 15, 14, 7, 0, 8, 15 });
            curve = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 0, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13, 14, 14, 15, 15, 8 });
            StructSectMesh m = new StructSectMesh(vertices, face, curve);
            xshapePlanView = GeomXsect.BuildSectMesh(m, 1);
            xshapePlanFull = xshapePlanView.DuplicateMesh();
            return true;
        }
        public override string ToString()
        {
            // Catalogue sections print their stored name; others print "CHS diameter x thickness"
            // in valleBex.CurrentNumberFormat.
            if (mIsCatalogue)
                return mName;
            return "CHS " + DiameterValue.ToString(valleBex.CurrentNumberFormat) + 'x' + WallThickness.ToString(valleBex.CurrentNumberFormat);
        }
        internal override ZenviNia.Ifc.IfcProfileDef BuildIfcProfile(ZenviNia.Ifc.DatabaseIfc m, string name, double scale, List<int> newlines)
        {
            // IFC hollow circle profiles take a radius, so half the Diameter is passed; both
            // lengths are multiplied by scale, and the new StepId is appended to newlines.
            IfcCircleHollowProfileDef ipd = new IfcCircleHollowProfileDef(m, name, (Diameter / 2) * scale, Thickness * scale);
            newlines.Add(ipd.StepId);
            return ipd;
        }
    }
}
