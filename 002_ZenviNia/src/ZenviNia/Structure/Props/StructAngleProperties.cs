/*
 * Describes an angle (L) section by two leg lengths held in LocalCentroidU and LocalCentroidV, a
 * web and a flange thickness, and root and edge radii, and turns it into outline curves, meshes, a
 * display name and an IFC profile. Outlines lie in the YZ plane at x = 0, centred on the bounding
 * box, with the web as the leg along y = -V/2 and the flange as the leg along z = -U/2. getCurve
 * builds a sharp and a rounded outline, and genGeomXSectWorker passes both to calcXSectFromCurve,
 * while GenerateSectionMeshes uses only the six sharp corners. The extrapSect2d and scale
 * overrides return a new unnamed section and leave this one unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Rhino.Collections;
using Rhino.Geometry;

namespace ZenviNia.Structure.Props
{
    public class StructAngleProperties : StructBasePropertiesTypPerim
    {
        /// <summary>
        /// Both radii start at 0 and stay 0 unless the seven-argument, array or copy constructor
        /// sets them; getCurve reads NaN in either as 0.
        /// </summary>
        internal double RootRadiusValue = 0, EdgeRadiusValue = 0;
        public double RootRadius { get { return RootRadiusValue; } }
        public double EdgeRadius { get { return EdgeRadiusValue; } }
        /// <summary>
        /// Leaves every dimension at its default and passes an empty name to the base.
        /// </summary>
        public StructAngleProperties() : base("") { }
        /// <summary>Constructor</summary>
        /// <param name="name">Namename</param>
        /// <param name="depth">Croth</param>
        /// <param name="width">Width</param>
        /// <param name="webThick">Web thickness</param>
        /// <param name="flangeThick">Flange thickness</param>
        public StructAngleProperties(string name, double depth, double width, double webThick, double flangeThick, double rr, double redge) : base(name)
        {
            // Depth goes into LocalCentroidU and width into LocalCentroidV, which the rest of the
            // class uses as the two leg lengths; the flange thickness is stored in cmd.
            LocalCentroidU = depth;
            LocalCentroidV = width;
            WebThick = webThick;
            cmd = flangeThick;
            RootRadiusValue = rr;
            EdgeRadiusValue = redge;
        }
        public StructAngleProperties(string name, double depth, double width, double webThick, double flangeThick) : base(name)
        {
            LocalCentroidU = depth;
            LocalCentroidV = width;
            WebThick = webThick;
            cmd = flangeThick;
        }
        public StructAngleProperties(StructAngleProperties p) : base(p) { WebThick = p.WebThickness; cmd = p.FlangeThickness; RootRadiusValue = p.RootRadiusValue; EdgeRadiusValue = p.EdgeRadiusValue; }
        /// <summary>
        /// dims needs at least six values, in the order depth, width, web thickness, flange
        /// thickness, root radius, edge radius; a shorter array throws IndexOutOfRangeException.
        /// </summary>
        public StructAngleProperties(string name, double[] dims) : base(name)
        {
            LocalCentroidU = dims[0];
            LocalCentroidV = dims[1];
            WebThick = dims[2];
            cmd = dims[3];
            RootRadiusValue = dims[4];
            EdgeRadiusValue = dims[5];
        }
        public StructAngleProperties(string def) : base("")
        {
            mName = def;
            // The first two characters are dropped and the rest is split at 'X'; the first field
            // sets both legs and the third the thickness, each divided by 1000, and the second
            // field is not read. For example a remainder of "75X75X8" gives legs of 0.075 and a
            // thickness of 0.008. Fewer than three fields throws IndexOutOfRangeException, and a
            // non-numeric field throws FormatException.
            string[] a = def.Substring(2, def.Length - 2).Split('X');
            LocalCentroidU = LocalCentroidV = double.Parse(a[0], valleBex.niDOT) / 1000;
            WebThick = double.Parse(a[2], valleBex.niDOT) / 1000;
            cmd = WebThick;
        }
        /// <summary>Extrapolate profile out to second profile along its x axis</summary>
        /// <param name="sect2">Section to extrapolate to</param>
        /// <param name="scale">Scale of extrapolation. 1 is new profile at first, 2 is new profile at second</param>
        /// <returns>Profile at specified x axis</returns>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            // Only the leg lengths are interpolated. Thicknesses and the root and edge radii are
            // kept.
            StructAngleProperties c = (StructAngleProperties)sect2;
            // scale 0 returns this section's legs and scale 1 those of sect2; for legs 100 and 150
            // with scale 0.5, d = 100 + 50 * 0.5 = 125.
            double d = LocalCentroidU + (c.LocalCentroidU - LocalCentroidU) * scale, w = LocalCentroidV + (c.LocalCentroidV - LocalCentroidV) * scale;
            return new StructAngleProperties("", d, w, WebThickness, FlangeThickness, RootRadiusValue, EdgeRadiusValue);
        }
        /// <summary>
        /// Only the legs are multiplied, so scale 2 turns legs of 100 by 75 into 200 by 150 with
        /// unchanged thicknesses and radii.
        /// </summary>
        public override StructBaseProperties extrapSect2d(double scale) { return new StructAngleProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThickness, FlangeThickness, RootRadiusValue, EdgeRadiusValue); }
        /// <summary>
        /// Thicknesses and radii scale with the legs.
        /// </summary>
        public override StructBaseProperties scale(double scale) { return new StructAngleProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThickness * scale, FlangeThickness * scale, RootRadiusValue * scale, EdgeRadiusValue * scale); }
        protected Curve getCurve(bool fillet)
        {
            PolyCurve pc = new PolyCurve();
            // NaN radii become 0 here so that the arc branches below are skipped.
            double rr = double.IsNaN(RootRadiusValue) ? 0 : RootRadiusValue, rre = double.IsNaN(EdgeRadiusValue) ? 0 : EdgeRadiusValue;
            Point3d pt, pt2;
            Arc a;
            if (fillet)
            {
                // The rounded outline starts on the top of the web, shortened by the edge radius,
                // and runs anticlockwise down the outer web face and along the underside of the
                // flange.
                pt = new Point3d(0, -LocalCentroidV / 2 + WebThickness - rre, LocalCentroidU / 2);
                pt2 = new Point3d(0, -LocalCentroidV / 2, LocalCentroidU / 2);
                pc.Append(new LineCurve(pt, pt2));
                pc.Append(new LineCurve(pt2, new Point3d(0, -LocalCentroidV / 2, -LocalCentroidU / 2)));
                pc.Append(new LineCurve(new Point3d(0, -LocalCentroidV / 2, -LocalCentroidU / 2), new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2)));
                pt = new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2 + (FlangeThickness - rre));
                pc.Append(new LineCurve(new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2), pt));
                // The toe arc has its centre at (V/2 - rre, -U/2 + FlangeThickness - rre); its
                // middle point is that centre plus rre / sqrt(2) on each axis, the 45 degree point
                // of the quarter circle.
                if (rre > 0)
                {
                    pt2 = new Point3d(0, LocalCentroidV / 2 - rre, -LocalCentroidU / 2 + FlangeThickness);
                    Point3d pt3 = new Point3d(0, LocalCentroidV / 2 - rre + rre / Math.Sqrt(2), -LocalCentroidU / 2 + FlangeThickness - rre + rre / Math.Sqrt(2));
                    a = new Arc(pt, pt3, pt2);
                    pc.Append(new ArcCurve(a));
                }
                else
                    pt2 = pt;
                // Along the top of the flange up to the root fillet, whose centre is at (-V/2 +
                // WebThickness + rr, -U/2 + FlangeThickness + rr), so the arc is concave and ends
                // rr up the inner web face.
                pt = new Point3d(0, -LocalCentroidV / 2 + WebThickness + rr, -LocalCentroidU / 2 + FlangeThickness);
                pc.Append(new LineCurve(pt2, pt));
                if (rr > 0)
                {
                    pt2 = new Point3d(0, -LocalCentroidV / 2 + WebThickness, -LocalCentroidU / 2 + FlangeThickness + rr);
                    Point3d pt3 = new Point3d(0, -LocalCentroidV / 2 + WebThickness + rr - rr / Math.Sqrt(2), -LocalCentroidU / 2 + FlangeThickness + rr - rr / Math.Sqrt(2));
                    a = new Arc(pt, pt3, pt2);
                    pc.Append(new ArcCurve(a));
                }
                else
                    pt2 = pt;
                // Up the inner web face to the second edge arc; with rre at 0 this line ends
                // exactly at the start point, so the outline still closes.
                pt = new Point3d(0, -LocalCentroidV / 2 + WebThickness, LocalCentroidU / 2 - rre);
                pc.Append(new LineCurve(pt2, pt));
                if (rre > 0)
                {
                    a = new Arc(pt, new Point3d(0, -LocalCentroidV / 2 + WebThickness - rre + rre / Math.Sqrt(2), LocalCentroidU / 2 - rre + rre / Math.Sqrt(2)), new Point3d(0, -LocalCentroidV / 2 + WebThickness - rre, LocalCentroidU / 2));
                    pc.Append(new ArcCurve(a));
                }
            }
            else
            {
                // The sharp outline uses the same six corners as the meshes and ignores both
                // radii, so with zero radii it matches the rounded one.
                pt = new Point3d(0, -LocalCentroidV / 2 + WebThickness, LocalCentroidU / 2);
                pt2 = new Point3d(0, -LocalCentroidV / 2, LocalCentroidU / 2);
                pc.Append(new LineCurve(pt, pt2));
                pc.Append(new LineCurve(pt2, new Point3d(0, -LocalCentroidV / 2, -LocalCentroidU / 2)));
                pc.Append(new LineCurve(new Point3d(0, -LocalCentroidV / 2, -LocalCentroidU / 2), new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2)));
                pc.Append(new LineCurve(new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2), new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2 + FlangeThickness)));
                pc.Append(new LineCurve(new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2 + FlangeThickness), new Point3d(0, -LocalCentroidV / 2 + WebThickness, -LocalCentroidU / 2 + FlangeThickness)));
                pc.Append(new LineCurve(new Point3d(0, -LocalCentroidV / 2 + WebThickness, -LocalCentroidU / 2 + FlangeThickness), new Point3d(0, -LocalCentroidV / 2 + WebThickness, LocalCentroidU / 2)));
            }
            return pc;
        }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            // The rounded outline goes in the create list and the sharp one in the exclude list;
            // they differ only where a radius is above zero.
            Curve pcInt = getCurve(false), pcExt = getCurve(true);
            List<Curve> create = new List<Rhino.Geometry.Curve> { pcExt };
            List<Curve> exclude = new List<Rhino.Geometry.Curve> { pcInt };
            mGeom = calcXSectFromCurve(create, exclude, forceSecCentroid, tol);
        }
        internal override bool GenerateSectionMeshes(double tol, ref Mesh workingMesh, ref Mesh meshXSect, ref Mesh mlVert, ref Mesh mlEnd)
        {
            // The six corners run from the top of the inner web face, round the outside of the L
            // and back to the inner corner where web and flange meet.
            List<Point3d> l1 = new List<Point3d>(6);
            l1.Add(new Point3d(0, -LocalCentroidV / 2 + WebThickness, LocalCentroidU / 2));
            l1.Add(new Point3d(0, -LocalCentroidV / 2, LocalCentroidU / 2));
            l1.Add(new Point3d(0, -LocalCentroidV / 2, -LocalCentroidU / 2));
            l1.Add(new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2));
            l1.Add(new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2 + FlangeThickness));
            l1.Add(new Point3d(0, -LocalCentroidV / 2 + WebThickness, -LocalCentroidU / 2 + FlangeThickness));

            // The fill indices name two groups of four corners, 0-1-2-5 along the web and 2-3-4-5
            // along the flange, which share the edge from corner 2 to corner 5; the edge indices
            // join each corner to the next and 5 back to 0.
            List<int> indPerim = new List<int> { 0, 1, 2, 5, 2, 3, 4, 5};
            List<int> indVert = new List<int> { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 0 };
            StructSectMesh temp = new StructSectMesh(l1, indPerim, indVert);
            workingMesh = GeomXsect.BuildSectMesh(temp, tol);
            // The same corners with no fill indices give meshXSect; mlEnd and mlVert are copies,
            // so changing them leaves the two built meshes untouched.
            temp = new StructSectMesh(l1, new List<int>(), indVert);
            meshXSect = GeomXsect.BuildSectMesh(temp, tol);
            mlEnd = meshXSect.DuplicateMesh();
            mlVert = workingMesh.DuplicateMesh();
            return true;
        }
        public override string ToString()
        {
            // Catalogue sections return their stored name; others build "L" followed by depth,
            // width, web and flange thickness joined by "X", each formatted with
            // valleBex.CurrentNumberFormat.
            if (mIsCatalogue)
                return mName;
            else return "L" + LocalCentroidU.ToString(valleBex.CurrentNumberFormat) + "X" + LocalCentroidV.ToString(valleBex.CurrentNumberFormat) + "X" + WebThickness.ToString(valleBex.CurrentNumberFormat) + "X" + FlangeThickness.ToString(valleBex.CurrentNumberFormat);
        }
        internal override Ifc.IfcProfileDef BuildIfcProfile(Ifc.DatabaseIfc db, string n, double scl, List<int> entIds)
        {
            // Every length, including both radii, is multiplied by scl; only WebThickness is given
            // as the profile thickness, and the new entity's StepId is appended to entIds.
            Ifc.IfcLShapeProfileDef ls = new Ifc.IfcLShapeProfileDef(db, n, LocalCentroidU * scl, LocalCentroidV * scl, WebThickness * scl);
            ls.FilletRadius = RootRadiusValue * scl;
            ls.EdgeRadius = EdgeRadiusValue * scl;
            entIds.Add(ls.StepId);
            return ls;
        }
    }
}
