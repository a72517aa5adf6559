/*
 * Describes a T-section with a flange on top and a web that can taper from WebThickTop under the
 * flange to WebThickBot at the bottom edge. Depth is kept in LocalCentroidU and flange width in
 * LocalCentroidV, with shapes centred on mid-depth, y across and z up. One constructor takes
 * explicit dimensions, and another copies a table of catalogue values into the base section
 * properties. genGeomXSectWorker and GenerateSectionMeshes build the same eight-corner outline.
 * BuildIfcProfile writes a parametric IFC T profile for a web of constant thickness.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Rhino.Geometry;
using ZenviNia.Ifc;
using System.Runtime.CompilerServices;

namespace ZenviNia.Structure.Props
{
    public class StructTapTeeProperties : StructBasePropertiesTypPerim
    {
        internal double WebThickTop, WebThickBot;
        public StructTapTeeProperties(StructTapTeeProperties p) : base(p)
        {
            WebThickTop = p.WebThickTop; WebThickBot = p.WebThickBot;
            // Copies the two web thicknesses from p, and fills FlangeThick from p's
            // FlangeThickness.
            FlangeThick = p.FlangeThickness;
        }
        public StructTapTeeProperties(string name, double depth, double width, double webThickTop, double webThickBot, double flangeThick) : base(name)
        {
            // Depth goes into LocalCentroidU and flange width into LocalCentroidV.
            LocalCentroidU = depth; LocalCentroidV = width;
            WebThickTop = webThickTop;
            WebThickBot = webThickBot; FlangeThick = flangeThick;
        }
        /// <summary>
        /// Reads a fixed layout: dims[0] weight, [1] depth, [2] width, [3] web thickness used for
        /// both top and bottom, and [4] flange. Entries [6] to [18] hold the area, inertias,
        /// section moduli, radii of gyration, shear area, torsion and warping values. The array
        /// needs at least 19 entries, or an IndexOutOfRangeException is thrown.
        /// </summary>
        public StructTapTeeProperties(string name, double[] dims) : base(name)
        {
            weight = dims[0]; LocalCentroidU = dims[1]; LocalCentroidV = dims[2]; WebThickBot = WebThickTop = dims[3]; FlangeThick = dims[4]; CrossSectionArea = dims[6]; MomentOfInertiaY = dims[7]; Welyy = dims[8]; Wplyy = dims[9]; RadiusOfGyrationY = dims[10]; ShearAreaZ = dims[11];
            MomentOfInertiaZ = dims[12]; Welzz = dims[13]; PlasticSectionModulusZ = dims[14]; RadiusOfGyrationZ = dims[15]; SectionS = dims[16]; TorsionalConstantX = dims[17]; WarpingConstant = dims[18];            
        }
        /// <summary>
        /// Moves the depth and width linearly toward sect2, so depths 200 and 300 at scale 0.5 give
        /// 250; the thicknesses come from this section. sect2 must be a StructTapTeeProperties for
        /// the cast to succeed.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructTapTeeProperties p2 = (StructTapTeeProperties)sect2;
            double h = LocalCentroidU + (p2.LocalCentroidU - LocalCentroidU) * scale;
            double w = LocalCentroidV + (p2.LocalCentroidV - LocalCentroidV) * scale;            
            return new StructTapTeeProperties("", h, w, WebThickTop, WebThickBot, FlangeThick);
        }
        /// <summary>
        /// Scales the depth and width only, whereas scale also multiplies both web thicknesses and
        /// the flange.
        /// </summary>
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructTapTeeProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThickTop, WebThickBot, FlangeThick);
        }
        public override StructBaseProperties scale(double scale)
        {
            return new StructTapTeeProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThickTop * scale, WebThickBot * scale, FlangeThick*scale);
        }

        /// <summary>
        /// Starts at the top-right corner and runs left across the flange top, down the left flange
        /// edge, then along the left web side to the bottom. It crosses the web foot and comes back
        /// up, repeating the first point to close. For depth 300, width 200, flange 15 and webs 12
        /// and 8, the web meets the flange at y=±6, z=135 and ends at y=±4, z=-150.
        /// </summary>
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            List<Point3d> pts = new List<Point3d>();
            pts.Add(new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2));
            pts.Add(new Point3d(0, -LocalCentroidV / 2, LocalCentroidU / 2));
            pts.Add(new Point3d(0, -LocalCentroidV / 2, LocalCentroidU / 2 - FlangeThickness));
            pts.Add(new Point3d(0, -WebThickTop / 2, LocalCentroidU / 2 - FlangeThickness));
            pts.Add(new Point3d(0, -WebThickBot / 2, -LocalCentroidU / 2));
            pts.Add(new Point3d(0, WebThickBot / 2, -LocalCentroidU / 2));
            pts.Add(new Point3d(0, WebThickTop / 2, LocalCentroidU / 2 - FlangeThickness));
            pts.Add(new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2 - FlangeThickness));
            pts.Add(new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2));
            PolylineCurve pline = new PolylineCurve(pts);
            List<Curve> lstOuter = new List<Curve>(new Curve[] { pline });            
            mGeom = calcXSectFromCurve(lstOuter, null, forceSecCentroid, tol);
        }       
       internal override bool GenerateSectionMeshes(double angle, ref Mesh m1, ref Mesh m2, ref Mesh mStructure, ref Mesh mSeg)
        {
            List<Point3d> pts = new List<Point3d>(8);
            pts.Add(new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2));
            pts.Add(new Point3d(0, -LocalCentroidV / 2, LocalCentroidU / 2));
            pts.Add(new Point3d(0, -LocalCentroidV / 2, LocalCentroidU / 2 - FlangeThickness));
            pts.Add(new Point3d(0, -WebThickTop / 2, LocalCentroidU / 2 - FlangeThickness));
            pts.Add(new Point3d(0, -WebThickBot / 2, -LocalCentroidU / 2));
            pts.Add(new Point3d(0, WebThickBot / 2, -LocalCentroidU / 2));
            pts.Add(new Point3d(0, WebThickTop / 2, LocalCentroidU / 2 - FlangeThickness));
            pts.Add(new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2 - FlangeThickness));
            // Read in fours, 0,1,2,7 is the flange rectangle and 3,4,5,6 the web, which is a
            // trapezoid when the thicknesses differ.
            List<int> triangles = new List<int>(new int[] { 0,1,2,7,3,4,5,6 });
            // Edge pairs round the eight corners, with 7 to 0 closing the loop.
            List<int> lines = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5,5, 6, 6, 7, 7, 0 });
            m1 = GeomXsect.BuildSectMesh(new StructSectMesh(pts, triangles, lines), 1);
            m2 = GeomXsect.BuildSectMesh(new StructSectMesh(pts, new List<int>(), lines), 1);            
            mStructure = m1.DuplicateMesh();
            mSeg = m2.DuplicateMesh();
            return true;
        }
        /// <summary>
        /// When the webs are exactly equal, the text is "WT" with depth, width, web and flange,
        /// e.g. WT300*200*10*15. Otherwise it is "WX" with WebThickBot inserted after WebThickTop,
        /// e.g. WX300*200*12*8*15.
        /// </summary>
        public override string ToString()
        {
            if (mIsCatalogue)
                return mName;
            bool equalWeb = WebThickTop == WebThickBot;
            return (equalWeb ? "WT" : "WX") + LocalCentroidU.ToString(valleBex.CurrentNumberFormat) + "*" + LocalCentroidV.ToString(valleBex.CurrentNumberFormat) + "*" + WebThickTop.ToString(valleBex.CurrentNumberFormat) + (equalWeb ? "" :  "*"+WebThickBot.ToString(valleBex.CurrentNumberFormat)) + "*" + FlangeThickness.ToString(valleBex.CurrentNumberFormat) ;
        }
        internal override IfcProfileDef BuildIfcProfile(DatabaseIfc m, string name, double scaleFactor, List<int> indices)
        {
            // Uses a fixed 1e-5 tolerance here rather than the database's.
            bool equalWeb = Math.Abs(WebThickTop - WebThickBot) < 1e-5;
            if (equalWeb)
            {
                // The IFC T profile takes depth, flange width, web and flange thickness, each
                // multiplied by scaleFactor, and only the profile's step id is added to indices.
                IfcTShapeProfileDef p = new IfcTShapeProfileDef(m, name, LocalCentroidU * scaleFactor, LocalCentroidV * scaleFactor, WebThickBot * scaleFactor, FlangeThick * scaleFactor);
                indices.Add(p.StepId);
                return p;
            }
            return null;
        }
    }
}
