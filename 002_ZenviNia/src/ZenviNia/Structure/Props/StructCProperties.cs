/*
 * Describes a lipped channel (C) section: a web, two flanges of one thickness, and lips of length
 * Girth that return from the flange tips toward the centre, with an internal fillet radius.
 * getCurve draws the closed outline in the YZ plane centred on the bounding box, with rounded
 * corners when fillets are asked for and FilletRadius is above zero; genGeomXSectWorker passes the
 * rounded and sharp outlines to calcXSectFromCurve. When Girth is smaller than the thickness the
 * base channel outline is used instead. BuildIfcProfile writes the same dimensions as an IFC
 * C-shape profile.
 */
using System.Collections.Generic;
using System.Linq;


using Rhino.Collections;
using Rhino.Geometry;

namespace ZenviNia.Structure.Props
{
    public class StructCProperties : StructChannelProperties
    {
        /// <summary>
        /// Girth is the lip length measured from the outer flange face; r is another name for
        /// FilletRadius.
        /// </summary>
        internal double Girth = 0;
        internal double r => FilletRadius;
        /// <summary>
        /// Copies the lip length and fillet radius after the base copy.
        /// </summary>
        public StructCProperties(StructCProperties p) : base(p)
        {
            Girth = p.Girth;
            FilletRadius = p.FilletRadius;
        }
        /// <summary>Constructor</summary>
        /// <param name="name">Section name</param>
        /// <param name="depth">Section depth (web</param>
        /// <param name="width">Section width (flange)</param>
        /// <param name="girth">Section girth</param>
        /// <param name="thick">Section thickness</param>
        /// <param name="rootRadius">Section root radius</param>
        public StructCProperties(string name, double depth, double width, double girth, double thick, double rootRadius) : base(name, depth, width, thick, thick)
        {
            // One thickness is passed to the base as both web and flange thickness.
            LocalCentroidU = depth;
            LocalCentroidV = width;
            Girth = girth;

            // A NaN root radius leaves FilletRadius as the base constructor set it.
            if (!double.IsNaN(rootRadius))
                FilletRadius = rootRadius;
        }
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructCProperties c = (StructCProperties)sect2;
            // Depth, width and girth are interpolated; the thickness and fillet radius come from
            // this section, so with girths 20 and 30 and scale 0.5, g = 25.
            double d = LocalCentroidU + (c.LocalCentroidU - LocalCentroidU) * scale, w = LocalCentroidV + (c.LocalCentroidV - LocalCentroidV) * scale, g = Girth + (c.Girth - Girth) * scale;
            return new StructCProperties("", d, w, g, WebThick, FilletRadius);
        }
        /// <summary>
        /// Thickness and girth scale with the legs here but the fillet radius does not; scale below
        /// multiplies the radius too.
        /// </summary>
        public override StructBaseProperties extrapSect2d(double scale) { return new StructCProperties("", LocalCentroidU * scale, LocalCentroidV * scale, Girth * scale, WebThick * scale, FilletRadius); }
        public override StructBaseProperties scale(double scale) { return new StructCProperties("", LocalCentroidU * scale, LocalCentroidV * scale, Girth * scale, WebThick * scale, FilletRadius * scale); }

        protected override Curve getCurve(bool fillets)
        {
            // With Girth below the thickness the lip would end between the inner and outer flange
            // faces, so the plain channel outline is drawn.
            if (Girth < WebThick)
                return base.getCurve(fillets);
            Curve c;

            // flangeHeight is where the lips end, measured from the centre, and hvr and hur are
            // the inner half-sizes. For depth 200, width 75, girth 20 and thickness 2: hu = 100,
            // hv = 37.5, flangeHeight = 80, hvr = 35.5, hur = 98.
            double hv = LocalCentroidV / 2, hu = LocalCentroidU / 2, flangeHeight = hu - Girth, hvr = hv - WebThick, hur = hu - WebThick;
            if (FilletRadius > 0 & fillets)
            {
                // The outer corner radius is the inner radius plus the wall thickness, so the wall
                // keeps its thickness round each bend; FilletRadius 5 with thickness 2 gives 7.
                double r1 = FilletRadius + WebThick;
                // The arc midpoints are pulled in by the factor 1 - ArcSettings.MidpointFactor, measured from
                // the corner. This sets the third point of each three-point arc.
                double scl1 = 1 - ArcSettings.MidpointFactor;
                // v2v and v2u are middle points of the outer arcs, v3v and v3u those of the inner
                // arcs; v3vr and v3ur are where the outer arcs meet the straight faces, v2vr and
                // v2ur where the inner arcs do.
                double v2v = hv - r1 * scl1, v2u = hu - r1 * scl1, v3v = hvr - FilletRadius * scl1, v3u = hur - FilletRadius * scl1;
                double v3vr = hv - r1, v3ur = hu - r1;
                double v2vr = hvr - FilletRadius, v2ur = hur - FilletRadius;
                PolyCurve pc = new PolyCurve();
                // The outline runs up the outer web face, round the top outer corner, along the
                // top, round to the right and down the top lip's outer face to its end.
                pc.Append(new LineCurve(new Point3d(0, -hv, -v3ur), new Point3d(0, -hv, v3ur)));
                pc.Append(new ArcCurve(new Arc(new Point3d(0, -hv, v3ur), new Point3d(0, -v2v, v2u), new Point3d(0, -v3vr, hu))));
                pc.Append(new LineCurve(new Point3d(0, -v3vr, hu), new Point3d(0, v3vr, hu)));
                pc.Append(new ArcCurve(new Arc(new Point3d(0, v3vr, hu), new Point3d(0, v2v, v2u), new Point3d(0, hv, v3ur))));
                pc.Append(new LineCurve(new Point3d(0, hv, v3ur), new Point3d(0, hv, flangeHeight)));
                // Across the lip end, then up the lip's inner face to the first inner arc, and
                // back along the inside of the top flange, web and bottom flange.
                Point3d pt = new Point3d(0, hvr, flangeHeight);
                pc.Append(new LineCurve(new Point3d(0, hv, flangeHeight), pt));
                pc.Append(new LineCurve(pt, new Point3d(0, hvr, v2ur)));
                // Each inner arc bends the other way from its outer arc and is smaller by the wall
                // thickness.
                pc.Append(new ArcCurve(new Arc(new Point3d(0, hvr, v2ur), new Point3d(0, v3v, v3u), new Point3d(0, v2vr, hur))));
                pc.Append(new LineCurve(new Point3d(0, v2vr, hur), new Point3d(0, -v2vr, hur)));
                pc.Append(new ArcCurve(new Arc(new Point3d(0, -v2vr, hur), new Point3d(0, -v3v, v3u), new Point3d(0, -hvr, v2ur))));
                pc.Append(new LineCurve(new Point3d(0, -hvr, v2ur), new Point3d(0, -hvr, -v2ur)));
                pc.Append(new ArcCurve(new Arc(new Point3d(0, -hvr, -v2ur), new Point3d(0, -v3v, -v3u), new Point3d(0, -v2vr, -hur))));
                pc.Append(new LineCurve(new Point3d(0, -v2vr, -hur), new Point3d(0, v2vr, -hur)));
                pc.Append(new ArcCurve(new Arc(new Point3d(0, v2vr, -hur), new Point3d(0, v3v, -v3u), new Point3d(0, hvr, -v2ur))));
                pc.Append(new LineCurve(new Point3d(0, hvr, -v2ur), new Point3d(0, hvr, -flangeHeight)));
                pt = new Point3d(0, hv, -flangeHeight);
                pc.Append(new LineCurve(new Point3d(0, hvr, -flangeHeight), pt));
                pc.Append(new LineCurve(pt, new Point3d(0, hv, -v3ur)));
                pc.Append(new ArcCurve(new Arc(new Point3d(0, hv, -v3ur), new Point3d(0, v2v, -v2u), new Point3d(0, v3vr, -hu))));
                pc.Append(new LineCurve(new Point3d(0, v3vr, -hu), new Point3d(0, -v3vr, -hu)));
                pc.Append(new ArcCurve(new Arc(new Point3d(0, -v3vr, -hu), new Point3d(0, -v2v, -v2u), new Point3d(0, -hv, -v3ur))));
                c = pc;
            }
            else
            {
                // The sharp outline lists 13 points with the first repeated at the end, so the
                // polyline is closed: outer web face, top flange, top lip, the inner faces, bottom
                // lip, bottom flange.
                Polyline pl = new Polyline();
                pl.Add(new Point3d(0, -hv, -hu));
                pl.Add(new Point3d(0, -hv, hu));
                pl.Add(new Point3d(0, hv, hu));
                pl.Add(new Point3d(0, hv, flangeHeight));
                pl.Add(new Point3d(0, hvr, flangeHeight));
                pl.Add(new Point3d(0, hvr, hur));
                pl.Add(new Point3d(0, -hvr, hur));
                pl.Add(new Point3d(0, -hvr, -hur));
                pl.Add(new Point3d(0, hvr, -hur));
                pl.Add(new Point3d(0, hvr, -flangeHeight));
                pl.Add(new Point3d(0, hv, -flangeHeight));
                pl.Add(new Point3d(0, hv, -hu));
                pl.Add(new Point3d(0, -hv, -hu));
                c = new PolylineCurve(pl);
            }
            return c;
        }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            // The filleted outline is the create curve and the sharp one the exclude curve; with
            // FilletRadius at 0 both come out sharp.
            List<Curve> create = new List<Rhino.Geometry.Curve> { getCurve(true) };
            List<Curve> exclude = new List<Rhino.Geometry.Curve> { getCurve(false) };
            mGeom = calcXSectFromCurve(create, exclude, forceSecCentroid, tol);
        }
        internal override Ifc.IfcProfileDef BuildIfcProfile(Ifc.DatabaseIfc db, string n, double scl, List<int> entIds)
        {
            // The wall thickness is WebThick, and every length including the fillet radius is
            // multiplied by scl; the profile's StepId is appended to entIds.
            Ifc.IfcCShapeProfileDef c1 = new Ifc.IfcCShapeProfileDef(db, n, LocalCentroidU * scl, LocalCentroidV * scl, WebThick * scl, Girth * scl);
            c1.InternalFilletRadius = FilletRadius * scl;
            entIds.Add(c1.StepId);
            return c1;
        }
    }
}
