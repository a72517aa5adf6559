/*
 * Defines four cross-section shapes for structural members: a tapered angle, a round-ended
 * rectangle, a Z-section and a section made from user curves. Each one draws its closed outline in
 * the YZ plane (X = 0) in genGeomXSectWorker and hands the curves to calcXSectFromCurve, which
 * fills mGeom. The first three classes also derive new sections through the extrapSect2d and scale
 * overloads, each of which returns a fresh unnamed instance. LocalCentroidU holds the depth (along
 * Z) and LocalCentroidV the width (along Y); the angle and Z classes keep the flange thickness in
 * cmd. The angle and user-curve sections also build display meshes, and the Z-section emits an IFC
 * Z-shape profile.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using ZenviNia.Ifc;

namespace ZenviNia.Structure.Props
{
    public class StructTapAngProperties : StructBasePropertiesTypPerim
    {
        /// <summary>
        /// Web thickness where the web meets the top edge at Z = depth; the outline measures it
        /// from Y = 0 toward negative Y.
        /// </summary>
        internal double WebThickTop;
        /// <summary>
        /// Web thickness where the web meets the flange's inner face at Z = cmd, so the web's inner
        /// face is a sloped line between the two thicknesses.
        /// </summary>
        internal double WebThickBot;
        public StructTapAngProperties(StructTapAngProperties p) : base(p)
        {
            WebThickTop = p.WebThickTop;
            WebThickBot = p.WebThickBot;
            // Flange thickness is copied into cmd, the same field the geometry and ToString read.
            cmd = p.FlangeThickness;
        }
        public StructTapAngProperties(string name, double depth, double width, double webThickTop, double webThickBot, double flangeThick) : base(name)
        {
            // Depth goes into LocalCentroidU and width into LocalCentroidV, which every shape
            // method here reads as depth and width.
            LocalCentroidU = depth; LocalCentroidV = width;
            WebThickTop = webThickTop; WebThickBot = webThickBot; cmd = flangeThick;
        }
        /// <summary>
        /// Linearly blends depth and width toward sect2 while keeping this section's thicknesses;
        /// for example, depth 200, sect2 depth 300 and scale 0.5 give 250. sect2 must be a
        /// StructTapAngProperties or the cast throws.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructTapAngProperties s2 = (StructTapAngProperties)sect2;
            double depth = LocalCentroidU + (s2.LocalCentroidU - LocalCentroidU) * scale, width = LocalCentroidV + (s2.LocalCentroidV - LocalCentroidV) * scale;
            return new StructTapAngProperties("", depth, width, WebThickTop, WebThickBot, cmd);
        }
        /// <summary>
        /// Scales only depth and width; the web and flange thicknesses stay unchanged.
        /// </summary>
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructTapAngProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThickTop, WebThickBot, cmd);
        }
        /// <summary>
        /// Unlike the extrapSect2d overloads, scales every dimension, including both web
        /// thicknesses and the flange thickness.
        /// </summary>
        public override StructBaseProperties scale(double scale)
        {
            return new StructTapAngProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThickTop * scale, WebThickBot * scale, cmd * scale);
        }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            // Traces the outline from the top of the web's inner face: across the top, down the
            // back at Y = 0, out along the flange bottom to -width, up the flange tip, back along
            // the flange's inner face to the web, and up the sloped web. The last point repeats
            // the first so the polyline is closed.
            List<Point3d> pts = new List<Point3d>
            {
                new Point3d(0, -WebThickTop, LocalCentroidU),
                new Point3d(0, 0, LocalCentroidU),
                new Point3d(0, 0, 0),
                new Point3d(0, -LocalCentroidV, 0),
                new Point3d(0, -LocalCentroidV, cmd),
                new Point3d(0, -WebThickBot, cmd),
                new Point3d(0, -WebThickTop, LocalCentroidU)
            };
            List<Curve> outside = new List<Curve>(new Curve[] { new PolylineCurve(pts) });
            // Passes a single outer curve with no inner curves.
            mGeom = calcXSectFromCurve(outside, null, forceSecCentroid, tol);
        }
        internal override bool GenerateSectionMeshes(double tol, ref Mesh mesh, ref Mesh mesh2, ref Mesh mesh3, ref Mesh mesh4)
        {
            List<Point3d> pts = new List<Point3d>(6)
            {
                new Point3d(0, -WebThickTop, LocalCentroidU),
                new Point3d(0, 0, LocalCentroidU),
                new Point3d(0, 0, 0),
                new Point3d(0, -LocalCentroidV, 0),
                new Point3d(0, -LocalCentroidV, cmd),
                new Point3d(0, -WebThickBot, cmd),
                new Point3d(0, -WebThickTop, LocalCentroidU)
            };
            // Two quads taken as groups of four indices: web (0,1,2,5) and flange (2,3,4,5).
            List<int> faces = new List<int>(new int[] { 0, 1, 2, 5, 2, 3, 4, 5 });
            // Six edge pairs loop over points 0 to 5 and close back to 0; point 6 only repeats
            // point 0 and is never indexed.
            List<int> edge = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 0 });
            // mesh holds the two filled quads; both meshes built here use 1 as the second
            // BuildSectMesh argument rather than tol.
            mesh = GeomXsect.BuildSectMesh(new StructSectMesh(pts, faces, edge), 1);
            // mesh2 gets the same outline with an empty face list, so it carries edges only; mesh3
            // and mesh4 are copies of mesh and mesh2.
            mesh2 = GeomXsect.BuildSectMesh(new StructSectMesh(pts, new List<int>(), edge), 1); mesh3 = mesh.DuplicateMesh(); mesh4 = mesh2.DuplicateMesh();
            return true;
        }
        public override string ToString()
        {
            // Catalogue sections print their stored name; other sections print their five
            // dimensions in the current number format.
            if (mIsCatalogue)
                return mName;
            return "TAP(" + LocalCentroidU.ToString(valleBex.CurrentNumberFormat) + "," + LocalCentroidV.ToString(valleBex.CurrentNumberFormat) + "," + WebThickTop.ToString(valleBex.CurrentNumberFormat) + "," + WebThickBot.ToString(valleBex.CurrentNumberFormat) + "," + cmd.ToString(valleBex.CurrentNumberFormat);
        }
    }
    //=================================================================================================================================================
    public class StructRectCircProperties : StructBasePropertiesTyp
    {
        /// <summary>
        /// Corner radius; 0 means unset, and then the outline shape depends only on whether depth
        /// is less than width.
        /// </summary>
        internal double Radius = 0;
        public StructRectCircProperties(StructRectCircProperties p) : base(p) { Radius = p.Radius; }
        public StructRectCircProperties(string name, double depth, double width) : base(name)
        { LocalCentroidU = depth; LocalCentroidV = width; }
        public StructRectCircProperties(string name, double depth, double width, double radius) : base(name)
        { LocalCentroidU = depth; LocalCentroidV = width; Radius = radius; }
        /// <summary>
        /// The result comes from the two-dimension constructor, so its Radius stays 0, as it does
        /// in the other two derivation methods.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructRectCircProperties s2 = (StructRectCircProperties)sect2;
            double depth = LocalCentroidU + (s2.LocalCentroidU - LocalCentroidU) * scale, width = LocalCentroidV + (s2.LocalCentroidV - LocalCentroidV) * scale;
            return new StructRectCircProperties("", depth, width);
        }
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructRectCircProperties("", LocalCentroidU * scale, LocalCentroidV * scale);
        }
        public override StructBaseProperties scale(double scale)
        {
            return new StructRectCircProperties("", LocalCentroidU * scale, LocalCentroidV * scale);
        }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            PolyCurve crv = new PolyCurve();
            // Takes this branch when a radius is set or when the shape is wider than deep, giving
            // straight top and bottom edges with rounded ends along Y. Otherwise the straight
            // edges run along Z.
            if (Radius > 0 || LocalCentroidU < LocalCentroidV)
            {
                // depth here is half the length of the straight run along Y. For U = 100 and V =
                // 300: depth = 100, X = 50, halfClv = 150, and the right arc ends at (150, 0),
                // which is 50 from its centre at (100, 0).
                double depth = (LocalCentroidV - LocalCentroidU) / 2, X = LocalCentroidU / 2, halfClv = LocalCentroidV / 2;
                double Y = LocalCentroidU / 2;

                if (Radius > 0) Y = Radius;
                // Each arc's middle point lies at 45 degrees on a circle of radius Y around
                // (±depth, 0); with Y = 50 the point is (135.36, 35.36). With Radius set, Y is the
                // radius instead of half the depth.
                double rY = depth + Y / Math.Sqrt(2), rZ = Y / Math.Sqrt(2);
                Point3d pt1 = new Point3d(0, -depth, X), pt2 = new Point3d(0, depth, X);
                LineCurve crv1 = new LineCurve(pt1, pt2);
                crv.Append(crv1);
                Point3d ptm = new Point3d(0, rY, rZ), pt3 = new Point3d(0, halfClv, 0);
                Arc arc = new Arc(pt2, ptm, pt3); crv.Append(new ArcCurve(arc));
                ptm = new Point3d(0, rY, -rZ); pt2 = new Point3d(0, depth, -X);
                arc = new Arc(pt3, ptm, pt2); crv.Append(new ArcCurve(arc));
                pt1 = pt2; pt3 = new Point3d(0, -depth, -X);
                crv1 = new LineCurve(pt1, pt3); crv.Append(crv1);
                pt1 = pt3; pt2 = new Point3d(0, -halfClv, 0);
                arc = new Arc(pt1, new Point3d(0, -rY, -rZ), pt2);
                crv.Append(new ArcCurve(arc));
                // The last arc ends at (-depth, X), the start of the first line, so the PolyCurve
                // closes.
                arc = new Arc(pt2, new Point3d(0, -rY, rZ), new Point3d(0, -depth, X));
                crv.Append(new ArcCurve(arc));
            }
            else
            {
                // The deep case: X is half the depth, Y is half the straight run along Z, and Z is
                // half the width. For U = V, Y is 0, the straight segments shrink to points and
                // the four arcs form a circle of diameter U.
                double X = LocalCentroidU / 2, Y = (LocalCentroidU - LocalCentroidV) / 2, Z = LocalCentroidV / 2;
                // The middle points sit at 45 degrees on circles of radius Z centred at (0, ±Y).
                double rY = Z / Math.Sqrt(2), rZ =  Y + Z / Math.Sqrt(2);
                Point3d pt1 = new Point3d(0, -Z, -Y), pt2 = new Point3d(0, -Z, Y);
                LineCurve crv1 = new LineCurve(pt1, pt2); crv.Append(crv1);
                Point3d ptm = new Point3d(0, -rY, rZ), pt3 = new Point3d(0, 0, X);
                Arc arc = new Arc(pt2, ptm, pt3); crv.Append(new ArcCurve(arc));
                ptm = new Point3d(0, rY, rZ); pt2 = new Point3d(0, Z, Y);
                arc = new Arc(pt3, ptm, pt2); crv.Append(new ArcCurve(arc));
                pt1 = pt2; pt3 = new Point3d(0, Z, -Y);
                crv1 = new LineCurve(pt1, pt3); crv.Append(crv1);
                pt1 = pt3; pt2 = new Point3d(0, 0, -X);
                arc = new Arc(pt1, new Point3d(0, rY, -rZ), pt2); crv.Append(new ArcCurve(arc));
                arc = new Arc(pt2, new Point3d(0, -rY, -rZ), new Point3d(0, -Z, -Y)); crv.Append(new ArcCurve(arc));
            }
            List<Curve> outside = new List<Curve>(new Curve[] { crv });
            mGeom = calcXSectFromCurve(outside, null, forceSecCentroid, tol);
        }
        public override string ToString()
        {
            if (mIsCatalogue)
                return mName;
            // The radius does not appear in the text form; only depth and width are printed.
            return "RectCirc(" + LocalCentroidU.ToString(valleBex.CurrentNumberFormat) + "," + LocalCentroidV.ToString(valleBex.CurrentNumberFormat);
        }
    }//=================================================================================================================================================
    public class StructZProperties : StructBasePropertiesTypPerim
    {
        /// <summary>
        /// Inner fillet radius (between web and flange) and outer radius at the flange tips; when
        /// both are 0, the outline uses sharp corners.
        /// </summary>
        internal double RootRadius = 0, ToeRadius = 0;
        public StructZProperties(StructZProperties p) : base(p)
        {
            WebThick = p.WebThickness;
            cmd = p.FlangeThickness;
            RootRadius = p.RootRadius;
            ToeRadius = p.ToeRadius;
        }
        public StructZProperties(string name, double depth, double width, double webThick, double flangeThick, double rootRadius, double toeRadius) : base(name)
        {
            LocalCentroidU = depth; LocalCentroidV = width; WebThick = webThick; cmd = flangeThick; RootRadius = rootRadius; ToeRadius = toeRadius;
        }
        /// <summary>
        /// Blends depth and width toward sect2 as in the angle section; the thicknesses and both
        /// radii come from this section unchanged.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructZProperties s2 = (StructZProperties)sect2;
            double depth = LocalCentroidU + (s2.LocalCentroidU - LocalCentroidU) * scale, width = LocalCentroidV + (s2.LocalCentroidV - LocalCentroidV) * scale;
            return new StructZProperties("", depth, width, WebThickness, FlangeThickness, RootRadius, ToeRadius);
        }
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructZProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThickness, FlangeThickness, RootRadius, ToeRadius);
        }
        public override StructBaseProperties scale(double scale)
        {
            return new StructZProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThickness * scale, FlangeThickness * scale, RootRadius * scale, ToeRadius * scale);
        }
        /// <summary>
        /// Builds an IFC Z-shape profile with every dimension multiplied by scale. The root radius
        /// becomes the fillet radius and the toe radius becomes the edge radius.
        /// </summary>
        internal override IfcProfileDef BuildIfcProfile(DatabaseIfc m, string name, double scale, List<int> holes)
        {
            IfcZShapeProfileDef z = new IfcZShapeProfileDef(m, name, LocalCentroidU * scale, LocalCentroidV * scale, WebThickness * scale, FlangeThickness * scale);
            z.mFilletRadius = RootRadius * scale;
            z.mEdgeRadius = ToeRadius * scale;
            // Appends the new profile's step id to the caller's list before returning it.
            holes.Add(z.StepId);
            return z;
        }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            Curve outside;
            // depth is half the width (along Y) and xr is half the depth (along Z). xm is the
            // flange's inner face, xi and yd are where the root arc meets web and flange, and x
            // and yi are where the toe arc meets tip and flange. For U = 200, V = 80, cmd = 10,
            // web 6, root 8, toe 4: xr = 100, xm = 90, xi = 82, x = 94, y = 3, yd = 11, depth =
            // 40, yi = 36.
            double depth = LocalCentroidV / 2.0, xr = LocalCentroidU / 2.0, x = xr - cmd + ToeRadius, xm = xr - cmd, xi = xm - RootRadius, y = WebThickness / 2, yd = y + RootRadius;
            double yi = depth - ToeRadius;
            if (RootRadius > 0 || ToeRadius > 0)
            {
                Curve inside;
                // The arc middle points are pulled in from the corner by ToeRadius or RootRadius
                // times (1 - ArcSettings.MidpointFactor).
                double f = 1.0 - ArcSettings.MidpointFactor, yRad = depth - ToeRadius * f, xRad = xm + ToeRadius * f, ydRad = y + RootRadius * f, xiRad = xm - RootRadius * f;
                Point3d pt;
                PolyCurve pCrv = new PolyCurve();
                pCrv.Append(new LineCurve(new Point3d(0, -y, -xr), pt = new Point3d(0, -y, xi)));
                // The root arc turns from the web's left face onto the underside of the top
                // flange, which extends toward negative Y.
                pCrv.Append(new ArcCurve(new Arc(pt, new Point3d(0, -ydRad, xiRad), pt = new Point3d(0, -yd, xm))));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, -yi, xm)));
                // The toe arc rounds the inner corner of the top flange's tip at (-depth, xm).
                pCrv.Append(new ArcCurve(new Arc(pt, new Point3d(0, -yRad, xRad), pt = new Point3d(0, -depth, x))));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, -depth, xr)));
                // Crosses the top edge to the web's right face, then mirrors the path through the
                // origin for the bottom flange, which extends toward positive Y.
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, y, xr)));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, y, -xi)));
                pCrv.Append(new ArcCurve(new Arc(pt, new Point3d(0, ydRad, -xiRad), pt = new Point3d(0, yd, -xm))));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, yi, -xm)));
                pCrv.Append(new ArcCurve(new Arc(pt, new Point3d(0, yRad, -xRad), pt = new Point3d(0, depth, -x))));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, depth, -xr)));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, -y, -xr)));
                outside = pCrv;
                pCrv = new PolyCurve();
                // Repeats every vertex of the outer outline but joins arc ends with straight
                // chords.
                pCrv.Append(new LineCurve(new Point3d(0, -y, -xr), pt = new Point3d(0, -y, xi)));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, -yd, xm)));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, -yi, xm)));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, -depth, x)));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, -depth, xr)));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, y, xr)));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, y, -xi)));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, yd, -xm)));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, yi, -xm)));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, depth, -x)));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, depth, -xr)));
                pCrv.Append(new LineCurve(pt, pt = new Point3d(0, -y, -xr)));
                inside = pCrv;
                List<Curve> outerElement = new List<Curve>(new Curve[] { outside });
                List<Curve> innerElement = new List<Curve>(new Curve[] { inside });
                // Outline and chord polygon go in as the outer and inner lists.
                mGeom = calcXSectFromCurve(outerElement, innerElement, forceSecCentroid, tol);
            }
            else
            {
                Polyline l = new Polyline();
                // The sharp-cornered Z uses eight corners; the ninth point repeats the first to
                // close it.
                l.Add(new Point3d(0, -y, -xr)); l.Add(new Point3d(0, -y, xm)); l.Add(new Point3d(0, -depth, xm));
                l.Add(new Point3d(0, -depth, xr)); l.Add(new Point3d(0, y, xr));
                l.Add(new Point3d(0, y, -xm)); l.Add(new Point3d(0, depth, -xm)); l.Add(new Point3d(0, depth, -xr));
                l.Add(new Point3d(0, -y, -xr));
                outside = new PolylineCurve(l);
                List<Curve> outerElement = new List<Curve>(new Curve[] { outside });
                mGeom = calcXSectFromCurve(outerElement, null, forceSecCentroid, tol);
            }
        }
    }//=================================================================================================================================================
    public class StructUserCurveProperties : StructBaseProperties
    {
        /// <summary>
        /// Holds the user's curves; both constructors store duplicates, so later changes to the
        /// caller's curves do not reach this section.
        /// </summary>
        internal List<Curve> Curves = new List<Curve>();
        internal StructUserCurveProperties(StructUserCurveProperties p) : base(p)
        {
            Curves = new List<Curve>(p.Curves.Count);
            for (int i = 0; i < p.Curves.Count; i++)
                Curves.Add(p.Curves[i].DuplicateCurve());
        }
        internal StructUserCurveProperties(string name, List<Curve> cin)
        {
            mName = name;
            int ct = cin.Count;
            for (int i = 0; i < ct; i++)
                Curves.Add(cin[i].DuplicateCurve());
        }
        internal override bool GenerateSectionMeshes(double tol, ref Mesh mesh, ref Mesh mesh2, ref Mesh mesh3, ref Mesh mesh4)
        {
            // Meshes only the first curve, so Curves must hold at least one curve.
            Polyline pl = PolylineGeometry.ConvertToPolyline(Curves[0], 0.001, 0.001, 0.08726646259971647);
            List<int> indices = new List<int>(), edge = new List<int>();
            List<Point3d> pts = new List<Point3d>();
            // Copies every polyline point except the last two and links each to the next. For a
            // closed square polyline with 5 points, this gives points 0 to 2 and edges (0,1),
            // (1,2) and (2,3).
            for (int i = 0; i < pl.Count - 2; i++)
            {
                pts.Add(pl[i]); edge.Add(i); edge.Add(i + 1);
            }
            // Adds the second-to-last point and an edge back to index 0; the last point is never
            // added, so for the square this makes 4 points and 4 edges.
            pts.Add(pl[pl.Count - 2]); edge.Add(pl.Count - 2); edge.Add(0);
            // The index list stays empty, so no faces are given and only the edge loop reaches
            // BuildSectMesh.
            StructSectMesh ls = new StructSectMesh(pts, indices, edge);
            // mesh is built with tol, unlike the angle section's fixed 1; the other three meshes
            // are copies of it.
            mesh = GeomXsect.BuildSectMesh(ls, tol); mesh3 = mesh.DuplicateMesh(); mesh4 = mesh.DuplicateMesh();
            mesh2 = mesh.DuplicateMesh();
            return true;
        }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            // Every stored curve goes in as an outer curve, with no inner curves.
            mGeom = calcXSectFromCurve(Curves, null, forceSecCentroid, tol);
        }
    }//=====================================
}
