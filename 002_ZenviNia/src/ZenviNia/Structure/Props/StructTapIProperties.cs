using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Rhino.Geometry;
using ZenviNia.Ifc;

namespace ZenviNia.Structure.Props
{
    public class StructTapIProperties : StructBasePropertiesTypPerim
    {
        /// <summary>
        /// WebThickTop is the web width where it meets the top flange, and WebThickBot the width
        /// where it meets the bottom flange.
        /// </summary>
        internal double TopWidth, BottomWidth, WebThickTop, WebThickBot, BottomFlangeThickness, TopFlangeThickness;
        /// <summary>
        /// Reads WebThickBot and stores nothing of its own.
        /// </summary>
        internal double cnt => WebThickBot;
        /// <summary>
        /// Copies the six fields declared in this class from p.
        /// </summary>
        public StructTapIProperties(StructTapIProperties p) : base(p)
        {
            TopWidth = p.TopWidth; BottomWidth = p.BottomWidth; WebThickTop = p.WebThickTop; WebThickBot = p.WebThickBot; BottomFlangeThickness = p.BottomFlangeThickness; TopFlangeThickness = p.TopFlangeThickness;
        }
        /// <summary>
        /// depth goes into LocalCentroidU, which the geometry code treats as the full height.
        /// </summary>
        public StructTapIProperties(string name, double depth, double widthTop, double widthBot, double webThickTop, double webThickBot, double FlangeThickTop, double FlangeThickBot) : base(name)
        {
            LocalCentroidU = depth; TopWidth = widthTop; BottomWidth = widthBot;
            WebThickTop = webThickTop; WebThickBot = webThickBot;
            // WebThick is set only when the two web thicknesses agree within 1e-5, e.g. 10 and
            // 10.000001. For 10 and 16 it is left as the base constructor left it.
            if(Math.Abs(webThickTop -  webThickBot) < 1e-5)
                WebThick = WebThickTop;
            TopFlangeThickness = FlangeThickTop; BottomFlangeThickness = FlangeThickBot;
        }
        /// <summary>
        /// Moves linearly toward sect2 for the depth and the two widths only: top widths 200 and
        /// 300 at scale 0.25 give 225. The web and flange thicknesses come from this section, and a
        /// sect2 of another type makes the cast throw InvalidCastException.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructTapIProperties p2 = (StructTapIProperties)sect2;
            double h = LocalCentroidU + (p2.LocalCentroidU - LocalCentroidU) * scale;
            double w = TopWidth + (p2.TopWidth - TopWidth) * scale;
            double wf2 = BottomWidth + (p2.BottomWidth - BottomWidth) * scale;
            return new StructTapIProperties("", h, w, wf2, WebThickTop, WebThickBot, TopFlangeThickness, BottomFlangeThickness);
        }
        /// <summary>
        /// Multiplies the depth and widths by scale and keeps all four thicknesses; scale, by
        /// contrast, multiplies all eight dimensions.
        /// </summary>
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructTapIProperties("", LocalCentroidU * scale, TopWidth * scale, BottomWidth * scale, WebThickTop, WebThickBot, TopFlangeThickness, BottomFlangeThickness);
        }
        public override StructBaseProperties scale(double scale)
        {
            return new StructTapIProperties("", LocalCentroidU * scale, TopWidth * scale, BottomWidth * scale, WebThickTop * scale, WebThickBot * scale, TopFlangeThickness * scale, BottomFlangeThickness * scale);
        }

        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            List<Point3d> pts = new List<Point3d>();
            pts.Add(new Point3d(0, -TopWidth / 2, LocalCentroidU / 2));
            pts.Add(new Point3d(0, TopWidth / 2, LocalCentroidU / 2));
            pts.Add(new Point3d(0, TopWidth / 2, LocalCentroidU / 2 - TopFlangeThickness));
            pts.Add(new Point3d(0, WebThickTop / 2, LocalCentroidU / 2 - TopFlangeThickness));
            pts.Add(new Point3d(0, WebThickBot / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, BottomWidth / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, BottomWidth / 2, -LocalCentroidU / 2));
            pts.Add(new Point3d(0, -BottomWidth / 2, -LocalCentroidU / 2));
            pts.Add(new Point3d(0, -BottomWidth / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, -WebThickBot / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, -WebThickTop / 2, LocalCentroidU / 2 - TopFlangeThickness));
            pts.Add(new Point3d(0, -TopWidth / 2, LocalCentroidU / 2 - TopFlangeThickness));
            pts.Add(new Point3d(0, -TopWidth / 2, LocalCentroidU / 2));
            PolylineCurve pline = new PolylineCurve(pts);
            List<Curve> lstOuter = new List<Curve>(new Curve[] { pline });            
            mGeom = calcXSectFromCurve(lstOuter, null, forceSecCentroid, tol);
        }       
       internal override bool GenerateSectionMeshes(double angle, ref Mesh m1, ref Mesh m2, ref Mesh mStructure, ref Mesh mSeg)
        {
            // Uses the twelve corners without the closing repeat, indexed 0 to 11.
            List<Point3d> pts = new List<Point3d>(12);
            pts.Add(new Point3d(0, -TopWidth / 2, LocalCentroidU / 2));
            pts.Add(new Point3d(0, TopWidth / 2, LocalCentroidU / 2));
            pts.Add(new Point3d(0, TopWidth / 2, LocalCentroidU / 2 - TopFlangeThickness));
            pts.Add(new Point3d(0, WebThickTop / 2, LocalCentroidU / 2 - TopFlangeThickness));
            pts.Add(new Point3d(0, WebThickBot / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, BottomWidth / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, BottomWidth / 2, -LocalCentroidU / 2));
            pts.Add(new Point3d(0, -BottomWidth / 2, -LocalCentroidU / 2));
            pts.Add(new Point3d(0, -BottomWidth / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, -WebThickBot / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, -WebThickTop / 2, LocalCentroidU / 2 - TopFlangeThickness));
            pts.Add(new Point3d(0, -TopWidth / 2, LocalCentroidU / 2 - TopFlangeThickness));            
            // In fours, these are the top flange rectangle 0,1,2,11, the web 10,3,4,9 (a trapezoid
            // when the web tapers) and the bottom flange 8,5,6,7.
            List<int> triangles = new List<int>(new int[] { 0,1,2,11,10,3,4,9,8,5,6,7 });
            // Edge pairs around the outline, with 11 to 0 closing it.
            List<int> lines = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5,5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11,11, 0 });
            m1 = GeomXsect.BuildSectMesh(new StructSectMesh(pts, triangles, lines), 1);
            // With no faces, m2 holds only the outline edges.
            m2 = GeomXsect.BuildSectMesh(new StructSectMesh(pts, new List<int>(), lines), 1);            
            mStructure = m1.DuplicateMesh();
            mSeg = m2.DuplicateMesh();
            return true;
        }
        /// <summary>
        /// The prefix is "I" when the web thicknesses are exactly equal, and then WebThickBot is
        /// left out; otherwise the prefix is "T" and both appear. Depth 400, widths 200 and 150,
        /// webs 10 and 16 and flanges 15 and 12 give T400*200*150*10*16*15*12; with webs 10 and 10
        /// the result is I400*200*150*10*15*12.
        /// </summary>
        public override string ToString()
        {
            if (mIsCatalogue)
                return mName;
            // The webs are compared exactly here, whereas the constructor and BuildIfcProfile
            // compare them within a tolerance.
            bool equalWeb = WebThickTop == WebThickBot;
            return (equalWeb ? "I" : "T") + LocalCentroidU.ToString(valleBex.CurrentNumberFormat) + "*" + TopWidth.ToString(valleBex.CurrentNumberFormat) + "*" + BottomWidth.ToString(valleBex.CurrentNumberFormat) + "*" + WebThickTop.ToString(valleBex.CurrentNumberFormat) + "*"+ (equalWeb ? "" : WebThickBot.ToString(valleBex.CurrentNumberFormat) + "*") + TopFlangeThickness.ToString(valleBex.CurrentNumberFormat) + "*" + BottomFlangeThickness.ToString(valleBex.CurrentNumberFormat);
        }
        internal override IfcProfileDef BuildIfcProfile(DatabaseIfc m, string name, double scaleFactor, List<int> indices)
        {
            double tol = m == null ? 1e-5 : m.Tolerance;
            // Within tol, the web is treated as straight and the parametric profile below is used.
            // tol is the database tolerance, or 1e-5 when there is no database.
            bool equalWeb = Math.Abs(WebThickBot - WebThickTop) < tol;
            if (equalWeb)
            {
                // The arguments are bottom width, depth, web, bottom flange thickness and top
                // width, each scaled by scaleFactor, with WebThickBot standing for both web
                // values.
                IfcAsymmetricIShapeProfileDef p = new IfcAsymmetricIShapeProfileDef(m, name, BottomWidth * scaleFactor, Depth * scaleFactor, WebThickBot * scaleFactor, BottomFlangeThickness * scaleFactor, TopWidth * scaleFactor);
                // The top flange thickness is set only when it differs from the bottom one by more
                // than tol.
                if (Math.Abs(TopFlangeThickness - BottomFlangeThickness) > tol)
                    p.TopFlangeThickness = TopFlangeThickness * scaleFactor;
                return p;
            }

            // For a tapered web, the corners lie in the 2D profile plane with x across and y up.
            // They start at the right web foot above the bottom flange, run up the right side,
            // across the top, down the left side and along the bottom, then return to the start so
            // the polyline closes.
            List<IfcCartesianPoint> pts = new List<IfcCartesianPoint>();
            // For depth 400, bottom flange 12, WebThickBot 16 and scaleFactor 1, this point is
            // (8,-188).
            pts.Add(new IfcCartesianPoint(m, new Point2d(WebThickBot / 2 * scaleFactor, (-Depth / 2 + BottomFlangeThickness) * scaleFactor)));
            pts.Add(new IfcCartesianPoint(m, new Point2d(WebThickTop / 2 * scaleFactor, (Depth / 2 - TopFlangeThickness) * scaleFactor)));
            pts.Add(new IfcCartesianPoint(m, new Point2d(TopWidth / 2 * scaleFactor, (Depth / 2 - TopFlangeThickness) * scaleFactor)));
            pts.Add(new IfcCartesianPoint(m, new Point2d(TopWidth / 2 * scaleFactor, Depth / 2 * scaleFactor)));
            pts.Add(new IfcCartesianPoint(m, new Point2d(-TopWidth / 2 * scaleFactor, Depth / 2 * scaleFactor)));
            pts.Add(new IfcCartesianPoint(m, new Point2d(-TopWidth / 2 * scaleFactor, (Depth / 2 - TopFlangeThickness) * scaleFactor)));
            pts.Add(new IfcCartesianPoint(m, new Point2d(-WebThickTop / 2 * scaleFactor, (Depth / 2 - TopFlangeThickness) * scaleFactor)));
            pts.Add(new IfcCartesianPoint(m, new Point2d(-WebThickBot / 2 * scaleFactor, (-Depth / 2 + BottomFlangeThickness) * scaleFactor)));
            pts.Add(new IfcCartesianPoint(m, new Point2d(-BottomWidth / 2 * scaleFactor, (-Depth / 2 + BottomFlangeThickness) * scaleFactor)));
            pts.Add(new IfcCartesianPoint(m, new Point2d(-BottomWidth / 2 * scaleFactor, -Depth / 2 * scaleFactor)));
            pts.Add(new IfcCartesianPoint(m, new Point2d(BottomWidth / 2 * scaleFactor, -Depth / 2 * scaleFactor)));
            pts.Add(new IfcCartesianPoint(m, new Point2d(BottomWidth / 2 * scaleFactor, (-Depth / 2 + BottomFlangeThickness) * scaleFactor)));
            pts.Add(new IfcCartesianPoint(m, new Point2d(WebThickBot / 2 * scaleFactor, (-Depth / 2 + BottomFlangeThickness) * scaleFactor)));
            // The step ids of the points, then of the polyline, then of the profile are appended
            // to indices in the order they were created.
            indices.AddRange(pts.ConvertAll(x => x.StepId));
            IfcPolyline line = new IfcPolyline(pts);
            indices.Add(line.StepId);
            IfcProfileDef def = new IfcArbitraryClosedProfileDef(name, line);
            indices.Add(def.StepId);
            return def;
        }
    }
}
