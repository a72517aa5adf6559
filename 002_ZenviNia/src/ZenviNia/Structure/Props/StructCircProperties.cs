/*
 * Solid circular section defined by a single diameter. computeAttributes fills any area, inertia,
 * torsion or shear value that is still zero from closed-form circle formulas, so values already
 * set are kept. Interpolation and scaling return new unnamed sections built from a new diameter
 * alone. The outline, the meshes and the IFC circle profile are all derived from DiameterValue,
 * centred on the origin in the YZ plane.
 */
using ZenviNia.Ifc;
using Rhino.Geometry;
using System;
using System.Collections.Generic;



namespace ZenviNia.Structure.Props
{
    public class StructCircProperties : StructBaseProperties
    {
        internal double DiameterValue;
        public double Diameter { get { return DiameterValue; } }
        public StructCircProperties() { }
        internal StructCircProperties(StructCircProperties s) : base(s) { DiameterValue = s.DiameterValue; }
        public override void computeAttributes()
        {
            // Area is πd²/4, so a diameter of 2 gives π ≈ 3.142.
            if (CrossSectionArea == 0)
            {
                StructCircProperties s = this;
                s.CrossSectionArea = Math.PI * Math.Pow(DiameterValue, 2) / 4.0;
            }
            // Iy and Iz are each filled only when zero.
            if (MomentOfInertiaY == 0)
                MomentOfInertiaY = Math.PI * Math.Pow(DiameterValue, 4) / 64.0;
            if (MomentOfInertiaZ == 0)
                MomentOfInertiaZ = Math.PI * Math.Pow(DiameterValue, 4) / 64.0;
            // The torsion constant πd⁴/32 is twice the bending inertia, so d = 2 gives about
            // 1.571.
            if (TorsionalConstantX == 0)
                TorsionalConstantX = Math.PI * Math.Pow(DiameterValue, 4) / 32.0;
            // This must run after the area step so that it scales the area just filled. With an
            // area of 3.142 it gives about 2.693.
            if (ShearDeformationAreaY == 0)
                ShearDeformationAreaY = 0.85714 * CrossSectionArea;
            // The Z shear area copies the Y value, so it depends on the line above having run
            // first.
            if (ShearDeformationAreaZ == 0)
                ShearDeformationAreaZ = ShearDeformationAreaY;
        }
        public StructCircProperties(string name, double Diameter) : base(name) { DiameterValue = Diameter; }
        /// <summary>
        /// Linear interpolation of the diameter: scale 0 returns this diameter, 1 returns sect2's,
        /// and values outside 0 to 1 extrapolate. For example, 10 and 20 at scale 0.5 give 15. The
        /// cast throws if sect2 is not circular.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructCircProperties s2 = (StructCircProperties)sect2;
            return new StructCircProperties("", DiameterValue + (s2.DiameterValue - DiameterValue) * scale);
        }
        /// <summary>
        /// Only the diameter carries over. The name is empty, and the other properties are left for
        /// computeAttributes to derive.
        /// </summary>
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructCircProperties("", DiameterValue * scale);
        }
        public override StructBaseProperties scale(double scale)
        {
            return new StructCircProperties("", DiameterValue * scale);
        }

        internal override bool MatchesSection(StructBaseProperties p2, double tol)
        {
            StructCircProperties p = p2 as StructCircProperties;
            if (p != null && Math.Abs(DiameterValue - p.DiameterValue) < tol)
                return base.MatchesSection(p2, tol);
            return false;
        }

        /// <summary>
        /// The three points lie on the circle of radius d/2 around the origin in the YZ plane. That
        /// circle becomes the single curve used to compute the section geometry.
        /// </summary>
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            Circle c = new Circle(new Point3d(0, -DiameterValue / 2.0, 0), new Point3d(0, DiameterValue / 2.0, 0), new Point3d(0, 0, DiameterValue / 2.0));
            List<Curve> cs = new List<Curve>();
            cs.Add(new ArcCurve(c));
            mGeom = calcXSectFromCurve(cs, null, forceSecCentroid, tol);
        }

        /// <summary>
        /// The mesh outline is an octagon with vertices at 45° steps around the circle, starting at
        /// the top. Here d = rad·cos(π/4) ≈ 0.707·rad, so rad = 1 puts the diagonal points at
        /// (±0.707, ±0.707).
        /// </summary>
        internal override bool GenerateSectionMeshes(double meshSize, ref Mesh g1, ref Mesh g1b, ref Mesh gUnit, ref Mesh gUnitb)
        {
            List<Point3d> l = new List<Point3d>(4);
            double rad = DiameterValue / 2.0, d = rad * Math.Cos(0.7853981633974483);
            l.Add(new Point3d(0, 0, rad));
            l.Add(new Point3d(0, d, d));
            l.Add(new Point3d(0, rad, 0));
            l.Add(new Point3d(0, d, -d));
            l.Add(new Point3d(0, 0, -rad));
            l.Add(new Point3d(0, -d, -d));
            l.Add(new Point3d(0, -rad, 0));
            l.Add(new Point3d(0, -d, d));
            // The sixteen face indices cover the octagon in four groups of four. segs lists the
            // eight boundary edges as index pairs, closing back to vertex 0.
            List<int> faces = new List<int>(new int[] { 0, 1, 7, 7, 7, 1, 2, 6, 6, 2, 3, 5, 5, 3, 4, 4 });
            List<int> segs = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 0 });
            StructSectMesh m = new StructSectMesh(l, faces, segs);
            g1 = GeomXsect.BuildSectMesh(m, meshSize);
            // The same outline with an empty face list yields a second mesh, g1b. gUnit and gUnitb
            // are copies of the two meshes.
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
            // Catalogue sections show their name. Other sections show "C_" followed by the
            // diameter in the current number format.
            return "C_" + DiameterValue.ToString(valleBex.CurrentNumberFormat);
        }
        internal override IfcProfileDef BuildIfcProfile(DatabaseIfc m, string n, double ifcScale, List<int> e)
        {
            // The IFC circle profile takes a radius, so the diameter is halved before ifcScale
            // converts it. Its StepId is appended to e.
            IfcCircleProfileDef c = new IfcCircleProfileDef(m, n, Diameter / 2.0 * ifcScale);
            e.Add(c.StepId);
            return c;
        }
        /// <summary>
        /// A circle reports its diameter as both depth and width.
        /// </summary>
        public override double getDepth() { return DiameterValue; }
        public override double getWidth() { return DiameterValue; }
    }
}
