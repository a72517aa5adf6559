/*
 * Describes an I-section whose top and bottom flanges can differ in width and thickness, with a
 * single web thickness, and turns those dimensions into the outline, meshes, label and IFC profile
 * used elsewhere. The depth is kept in LocalCentroidU, and every shape is centred on mid-depth,
 * with y across the section and z pointing up. genGeomXSectWorker feeds a closed polyline to
 * calcXSectFromCurve and stores the result in mGeom. GenerateSectionMeshes rebuilds the same
 * twelve corners as indexed meshes. The extrap and scale methods leave this object unchanged, and
 * each returns a new unnamed instance.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Rhino.Geometry;
using ZenviNia.Ifc;

namespace ZenviNia.Structure.Props
{
    public class StructAsymmetricIProperties : StructBasePropertiesTypPerim
    {
        /// <summary>
        /// Only SpareValue starts as NaN, because in a C# multi-name declaration the initializer
        /// binds to the last name only. The four dimensions start at 0 until a constructor sets
        /// them.
        /// </summary>
        internal double TopWidth, BottomWidth, BottomFlangeThickness, TopFlangeThickness, SpareValue = double.NaN;
        /// <summary>
        /// Copies the fields declared in this class from p, filling WebThick from p's WebThickness.
        /// </summary>
        public StructAsymmetricIProperties(StructAsymmetricIProperties p) : base(p)
        {
            TopWidth = p.TopWidth; BottomWidth = p.BottomWidth; WebThick = p.WebThickness;
            BottomFlangeThickness = p.BottomFlangeThickness; TopFlangeThickness = p.TopFlangeThickness; SpareValue = p.SpareValue;
        }
        /// <summary>
        /// depth is stored in LocalCentroidU, which the geometry code reads as the full height from
        /// the bottom face to the top face.
        /// </summary>
        public StructAsymmetricIProperties(string name, double depth, double widthTop, double widthBot, double webThick, double FlangeThickTop, double FlangeThickBot) : base(name)
        {
            LocalCentroidU = depth; TopWidth = widthTop; BottomWidth = widthBot;
            WebThick = webThick;
            TopFlangeThickness = FlangeThickTop; BottomFlangeThickness = FlangeThickBot;
        }
        /// <summary>
        /// Moves linearly from this section toward sect2: with depths 300 and 500, scale 0.5 gives
        /// 400 and scale 1.5 gives 600. Only the depth and the two widths vary; the web and flange
        /// thicknesses come from this section. sect2 must be a StructAsymmetricIProperties, or the
        /// cast throws InvalidCastException.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructAsymmetricIProperties p2 = (StructAsymmetricIProperties)sect2;
            double h = LocalCentroidU + (p2.LocalCentroidU - LocalCentroidU) * scale;
            double w = TopWidth + (p2.TopWidth - TopWidth) * scale;
            double wf2 = BottomWidth + (p2.BottomWidth - BottomWidth) * scale;
            return new StructAsymmetricIProperties("", h, w, wf2, WebThickness, TopFlangeThickness, BottomFlangeThickness);
        }        
        /// <summary>
        /// Multiplies the depth and both widths by scale but keeps the thicknesses, unlike scale,
        /// which multiplies all six dimensions.
        /// </summary>
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructAsymmetricIProperties("", LocalCentroidU * scale, TopWidth * scale, BottomWidth * scale, WebThickness, TopFlangeThickness, BottomFlangeThickness);
        }       
        public override StructBaseProperties scale(double scale)
        {
            return new StructAsymmetricIProperties("", LocalCentroidU * scale, TopWidth * scale, BottomWidth * scale, WebThickness*scale, TopFlangeThickness*scale,BottomFlangeThickness*scale);
        }

        /// <summary>
        /// Traces the outline from the top-left corner, round the right side and back, repeating
        /// the first point at the end so the PolylineCurve is closed. For depth 300, top width 200
        /// and top flange 15, the first two points are (0,-100,150) and (0,100,150), and the flange
        /// underside sits at z=135.
        /// </summary>
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            List<Point3d> pts = new List<Point3d>();
            pts.Add(new Point3d(0, -TopWidth / 2, LocalCentroidU / 2));
            pts.Add(new Point3d(0, TopWidth / 2, LocalCentroidU / 2));
            pts.Add(new Point3d(0, TopWidth / 2, LocalCentroidU / 2 - TopFlangeThickness));
            pts.Add(new Point3d(0, WebThickness / 2, LocalCentroidU / 2 - TopFlangeThickness));
            pts.Add(new Point3d(0, WebThickness / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, BottomWidth / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, BottomWidth / 2, -LocalCentroidU / 2));
            pts.Add(new Point3d(0, -BottomWidth / 2, -LocalCentroidU / 2));
            pts.Add(new Point3d(0, -BottomWidth / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, -WebThickness / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, -WebThickness / 2, LocalCentroidU / 2 - TopFlangeThickness));
            pts.Add(new Point3d(0, -TopWidth / 2, LocalCentroidU / 2 - TopFlangeThickness));
            pts.Add(new Point3d(0, -TopWidth / 2, LocalCentroidU / 2));
            PolylineCurve pline = new PolylineCurve(pts);
            List<Curve> lstOuter = new List<Curve>(new Curve[] { pline });            
            // The single closed curve is passed as the outer boundary with null for inner curves,
            // so the section has no holes.
            mGeom = calcXSectFromCurve(lstOuter, null, forceSecCentroid, tol);
        }       
       internal override bool GenerateSectionMeshes(double angle, ref Mesh m1, ref Mesh m2, ref Mesh mStructure, ref Mesh mSeg)
        {
            // Uses the same twelve corners as the outline, without the closing repeat, so indices
            // 0 to 11 address them.
            List<Point3d> pts = new List<Point3d>(12);
            pts.Add(new Point3d(0, -TopWidth / 2, LocalCentroidU / 2));
            pts.Add(new Point3d(0, TopWidth / 2, LocalCentroidU / 2));
            pts.Add(new Point3d(0, TopWidth / 2, LocalCentroidU / 2 - TopFlangeThickness));
            pts.Add(new Point3d(0, WebThickness / 2, LocalCentroidU / 2 - TopFlangeThickness));
            pts.Add(new Point3d(0, WebThickness / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, BottomWidth / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, BottomWidth / 2, -LocalCentroidU / 2));
            pts.Add(new Point3d(0, -BottomWidth / 2, -LocalCentroidU / 2));
            pts.Add(new Point3d(0, -BottomWidth / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, -WebThickness / 2, -LocalCentroidU / 2 + BottomFlangeThickness));
            pts.Add(new Point3d(0, -WebThickness / 2, LocalCentroidU / 2 - TopFlangeThickness));
            pts.Add(new Point3d(0, -TopWidth / 2, LocalCentroidU / 2 - TopFlangeThickness));                        
            // Read in fours, the indices are the corners of three rectangles: 0,1,2,11 is the top
            // flange, 10,3,4,9 the web and 8,5,6,7 the bottom flange.
            List<int> triangles = new List<int>(new int[] { 0,1,2,11,10,3,4,9,8,5,6,7 });
            // Pairs of indices give each outline edge in turn, ending with 11 to 0 to close the
            // loop.
            List<int> lines = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5,5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11,11, 0 });
            m1 = GeomXsect.BuildSectMesh(new StructSectMesh(pts, triangles, lines), 1);
            // Uses the same points and edges with an empty face list, so m2 carries only the
            // outline.
            m2 = GeomXsect.BuildSectMesh(new StructSectMesh(pts, new List<int>(), lines), 1);            
            // mStructure and mSeg get duplicates, so changes to them do not reach m1 or m2.
            mStructure = m1.DuplicateMesh();
            mSeg = m2.DuplicateMesh();
            return true;
        }
        /// <summary>
        /// Catalogue sections show their name. Others show "H" followed by depth, top width, bottom
        /// width, web, top flange and bottom flange joined by "*", each formatted with
        /// valleBex.CurrentNumberFormat, e.g. H300*200*150*10*15*12.
        /// </summary>
        public override string ToString()
        {
            if (mIsCatalogue)
                return mName;
            return "H" + LocalCentroidU.ToString(valleBex.CurrentNumberFormat) + "*" + TopWidth.ToString(valleBex.CurrentNumberFormat) + "*" + BottomWidth.ToString(valleBex.CurrentNumberFormat) +"*" + WebThickness.ToString(valleBex.CurrentNumberFormat) + "*" + TopFlangeThickness.ToString(valleBex.CurrentNumberFormat) + "*" + BottomFlangeThickness.ToString(valleBex.CurrentNumberFormat);
        }
        internal override IfcProfileDef BuildIfcProfile(DatabaseIfc m, string name, double scaleFactor, List<int> indices)
        {
            // Without a database, the comparison tolerance defaults to 1e-5.
            double tol = m == null ? 1e-5 : m.Tolerance;
            // The IFC constructor takes bottom width, depth, web thickness, bottom flange
            // thickness and top width, in that order, each multiplied by scaleFactor.
            IfcAsymmetricIShapeProfileDef p = new IfcAsymmetricIShapeProfileDef(m, name, BottomWidth * scaleFactor, Depth * scaleFactor, WebThickness * scaleFactor, BottomFlangeThickness * scaleFactor, TopWidth * scaleFactor);
            // The top flange thickness is set only when it differs from the bottom one by more
            // than tol; otherwise the profile carries only the bottom flange thickness.
            if(Math.Abs(TopFlangeThickness - BottomFlangeThickness) > tol)
                p.TopFlangeThickness = TopFlangeThickness * scaleFactor;
            return p;
        }
    }
}
