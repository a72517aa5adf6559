/*
 * Describes a channel (U) section: depth in LocalCentroidU, width in LocalCentroidV, web and
 * flange thicknesses, optional root and toe radii, and an optional flange taper with its pivot. It
 * derives new sections by blending or scaling and builds closed outline curves in the YZ plane,
 * with the web on the −Y side and the flanges opening toward +Y. It also builds a simple
 * eight-point mesh preview, prints a "UC" text form and exports an IFC U-shape profile. On the
 * tapered path getCurve temporarily overwrites the radius fields and restores them before
 * returning, so those fields are shared state during that call.
 */
using ZenviNia.Ifc;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenviNia.Structure.Props
{
    public class StructChannelProperties : StructBasePropertiesTypPerim
    {
        public double RootRadius { get { return FilletRadius; } } // web root radius
        public double ToeRadius { get { return EdgeRadius; } } // flange toe radius
        internal double FilletRadius = 0; // web root radius
        internal double EdgeRadius = 0; // flange toe radius
        /// <summary>
        /// Taper of the inner flange faces in degrees; getCurve converts it to radians, and zero
        /// selects the parallel-flange outline.
        /// </summary>
        internal double FlangeAngle = 0;
        /// <summary>
        /// Y coordinate of the point about which the inner flange face is rotated when FlangeAngle
        /// is nonzero.
        /// </summary>
        internal double PivotY = 0;
        public StructChannelProperties() : base("") { }
        public StructChannelProperties(string name, double depth, double width, double webThick, double flangeThick)
            : base(name)
        {
            // Depth goes to LocalCentroidU, width to LocalCentroidV, and cmd receives the flange
            // thickness; radii and taper stay zero.
            LocalCentroidU = depth;
            LocalCentroidV = width;
            WebThick = webThick;
            cmd = flangeThick;
        }
        internal StructChannelProperties(StructChannelProperties props)
            : base(props)
        {
            // Thicknesses are read through the public WebThickness and FlangeThickness getters and
            // stored in WebThick and cmd.
            WebThick = props.WebThickness;
            cmd = props.FlangeThickness;
            FilletRadius = props.FilletRadius;
            EdgeRadius = props.EdgeRadius;
            FlangeAngle = props.FlangeAngle;
            PivotY = props.PivotY;
        }
        public StructChannelProperties(string name, double depth, double width, double webThick, double flangeThick, double rootRadius, double toeRadius)
            : this(name, depth, width, webThick, flangeThick)
        {
            FilletRadius = rootRadius;
            EdgeRadius = toeRadius;
        }
        public StructChannelProperties(string name, double depth, double width, double webThick, double flangeThick, double rootRadius, double toeRadius, double flangeAngle)
            : this(name, depth, width, webThick, flangeThick, rootRadius, toeRadius) { FlangeAngle = flangeAngle; }
        internal StructChannelProperties(string str) : base("")
        {
            mName = str;
            // Skips the first two characters and reads four 'x'-separated numbers as depth, width,
            // web thickness and flange thickness, each divided by 1000. Extra parts are ignored,
            // while fewer than four parts or an unparsable number makes the constructor throw.
            string data = str.Substring(2, str.Length - 2);
            string[] values = data.Split('x');
            LocalCentroidU = (double.Parse(values[0], valleBex.CurrentNumberFormat)) / 1000;
            LocalCentroidV = (double.Parse(values[1], valleBex.CurrentNumberFormat)) / 1000;
            WebThick = (double.Parse(values[2], valleBex.CurrentNumberFormat)) / 1000;
            cmd = (double.Parse(values[3], valleBex.CurrentNumberFormat)) / 1000;
        }
        internal StructChannelProperties(string name, double[] vals)
            : base(name)
        {
            // vals holds depth, width, web thickness, flange thickness, root radius and toe
            // radius; when it has more than six entries, entries 6 and 7 supply the flange angle
            // and the pivot.
            LocalCentroidU = vals[0];
            LocalCentroidV = vals[1];
            WebThick = vals[2];
            cmd = vals[3];
            FilletRadius = vals[4];
            EdgeRadius = vals[5];
            if (vals.Length > 6)
            {
                FlangeAngle = vals[6];
                PivotY = vals[7];
            }
        }
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructChannelProperties another = (StructChannelProperties)sect2;
            // Blends depth and width linearly toward sect2 (scale 0 keeps this one, 1 gives
            // sect2's); thicknesses, radii and the flange taper are kept unchanged.
            double d = LocalCentroidU + (another.LocalCentroidU - LocalCentroidU) * scale;
            double e = LocalCentroidV + (another.LocalCentroidV - LocalCentroidV) * scale;
            return new StructChannelProperties("", d, e, WebThickness, FlangeThickness, FilletRadius, EdgeRadius, FlangeAngle) { PivotY = PivotY };
        }
        public override StructBaseProperties extrapSect2d(double scale)
        {
            // Scales only depth and width and carries thicknesses, radii, taper and pivot over
            // unchanged, e.g. scale 2 turns 0.2 × 0.075 into 0.4 × 0.15 with a web of 0.005 kept.
            return new StructChannelProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThickness, FlangeThickness, FilletRadius, EdgeRadius, FlangeAngle) { PivotY = PivotY };
        }
        public override StructBaseProperties scale(double scale)
        {
            // Scales every length, including the radii and the pivot, but not FlangeAngle, because
            // uniform scaling leaves angles unchanged.
            return new StructChannelProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThickness * scale, FlangeThickness * scale, FilletRadius * scale, EdgeRadius * scale, FlangeAngle) { PivotY = PivotY * scale };
        }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            // getCurve(true) gives the outline with radii and goes in the first list;
            // getCurve(false) gives the sharp-cornered outline in the second list. Both lists are
            // passed to calcXSectFromCurve.
            Curve curve = getCurve(true), fillets = getCurve(false);
            List<Curve> nofill = new List<Curve>(new Curve[] { curve });
            List<Curve> fill = new List<Curve>(new Curve[] { fillets });
            mGeom = calcXSectFromCurve(nofill, fill, forceSecCentroid, tol);
        }
        /// <summary>
        /// For parallel flanges, returns a closed curve that starts and ends at the top toe corner
        /// (V/2, U/2); fillets false, or both radii zero, yields the plain nine-point polyline.
        /// </summary>
        protected virtual Curve getCurve(bool fillets)
        {
            Curve c = null;
            if (FlangeAngle == 0)
            {
                if (!fillets || (EdgeRadius == 0 && FilletRadius == 0))
                {
                    // Example with depth 0.2, width 0.075, web 0.005 and flange 0.01: the path
                    // runs round the outside, then back along the inner faces. The lower inner
                    // corner is at y = −0.0375 + 0.005 = −0.0325, z = −0.1 + 0.01 = −0.09, and the
                    // ninth point repeats the first to close the loop.
                    List<Point3d> vertices = new List<Point3d>();
                    vertices.Add(new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2));
                    vertices.Add(new Point3d(0, -LocalCentroidV / 2, LocalCentroidU / 2));
                    vertices.Add(new Point3d(0, -LocalCentroidV / 2, -LocalCentroidU / 2));
                    vertices.Add(new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2));

                    vertices.Add(new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2 + FlangeThickness));
                    vertices.Add(new Point3d(0, -LocalCentroidV / 2 + WebThickness, -LocalCentroidU / 2 + FlangeThickness));
                    vertices.Add(new Point3d(0, -LocalCentroidV / 2 + WebThickness, LocalCentroidU / 2 - FlangeThickness));
                    vertices.Add(new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2 - FlangeThickness));
                    vertices.Add(new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2));
                    c = new PolylineCurve(vertices);
                }
                else
                {
                    PolyCurve poly = new PolyCurve();
                    Point3d start = new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2), end = new Point3d(0, -LocalCentroidV / 2, LocalCentroidU / 2);
                    poly.Append(new Line(start, end));
                    start = end;
                    end = new Point3d(0, -LocalCentroidV / 2, -LocalCentroidU / 2);
                    poly.Append(new Line(start, end));
                    start = end;
                    end = new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2);
                    poly.Append(new Line(start, end));
                    // Arguments are evaluated left to right, so the line starts at the old end,
                    // and the assignment moves end to the flange tip for the next segment.
                    if (EdgeRadius == 0)
                        poly.Append(new Line(end, end = new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2 + FlangeThickness)));
                    else
                    {
                        start = end;
                        // The toe corner is rounded by a quarter arc: a line runs up to EdgeRadius
                        // below the inner flange face, then an arc leaving along +Z ends
                        // EdgeRadius in from the tip.
                        end = new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2 + FlangeThickness - EdgeRadius);
                        poly.Append(new Line(start, end));
                        start = end;
                        end = new Point3d(0, LocalCentroidV / 2 - EdgeRadius, -LocalCentroidU / 2 + FlangeThickness);
                        poly.Append(new Arc(start, Vector3d.ZAxis, end));
                    }
                    if (FilletRadius == 0)
                    {
                        start = end;
                        end = new Point3d(0, -LocalCentroidV / 2 + WebThickness, -LocalCentroidU / 2 + FlangeThickness);
                        poly.Append(new Line(start, end));
                        start = end;
                        end = new Point3d(0, -LocalCentroidV / 2 + WebThickness, LocalCentroidU / 2 - FlangeThickness);
                        poly.Append(new Line(start, end));
                    }
                    else
                    {
                        // The root fillet starts FilletRadius out from the web along the inner
                        // flange face and arcs, with start tangent −Y, onto the web face. The web
                        // line then ends at the mirror in z of that point, which relies on the
                        // section being centred at z = 0.
                        start = end;
                        end = new Point3d(0, -LocalCentroidV / 2 + WebThickness + FilletRadius, -LocalCentroidU / 2 + FlangeThickness);
                        poly.Append(new Line(start, end));
                        start = end;
                        end = new Point3d(0, -LocalCentroidV / 2 + WebThickness, -LocalCentroidU / 2 + FlangeThickness + FilletRadius);
                        poly.Append(new Arc(start, new Vector3d(0, -1, 0), end));
                        start = end;
                        end = new Point3d(0, end.Y, -end.Z);
                        poly.Append(new Line(start, end));
                        start = end;
                        end = new Point3d(0, -LocalCentroidV / 2 + WebThickness + FilletRadius, LocalCentroidU / 2 - FlangeThickness);
                        poly.Append(new Arc(start, Vector3d.ZAxis, end));
                    }
                    if (EdgeRadius == 0)
                    {
                        start = end;
                        end = new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2 - FlangeThickness);
                        poly.Append(new Line(start, end));
                    }
                    else
                    {
                        // The top toe mirrors the bottom one: the line stops EdgeRadius short of
                        // the tip, and the arc, starting along +Y, rises to EdgeRadius beyond the
                        // inner flange face.
                        start = end;
                        end = new Point3d(0, LocalCentroidV / 2 - EdgeRadius, LocalCentroidU / 2 - FlangeThickness);
                        poly.Append(new Line(start, end));
                        start = end;
                        end = new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2 - FlangeThickness + EdgeRadius);
                        poly.Append(new Arc(start, Vector3d.YAxis, end));
                    }
                    poly.Append(new Line(end, new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2)));

                    c = poly;
                }
            }
            else
            {
                // When fillets is false the radii are zeroed, so the fillet calls below use radius
                // 0; they are restored once the outline is built, so the object keeps its values.
                double savedEdgeRadius = EdgeRadius, savedFilletRadius = FilletRadius;
                if (!fillets)
                {
                    EdgeRadius = 0;
                    FilletRadius = 0;
                }
                PolyCurve poly = new PolyCurve();
                Point3d end = new Point3d(0, -LocalCentroidV / 2, -LocalCentroidU / 2), start = new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2);
                poly.Append(new Line(end, start));
                // flange is the vertical toe edge of the bottom flange. The curve named web lies
                // along the inner face of the bottom flange, from the back edge to y =
                // LocalCentroidV, long enough to meet the toe edge after rotation.
                Curve flange = new LineCurve(start, new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2 + FlangeThickness));
                Curve web = new LineCurve(new Point3d(0, -LocalCentroidV / 2, -LocalCentroidU / 2 + FlangeThickness), new Point3d(0, LocalCentroidV, -LocalCentroidU / 2 + FlangeThickness));
                Point3d rotPt = new Point3d(0, PivotY, -LocalCentroidU / 2 + FlangeThickness);
                // Rotates that inner face about the X axis through the pivot by −FlangeAngle,
                // converted from degrees to radians, tilting it into the tapered flange face.
                web.Transform(Rhino.Geometry.Transform.Rotation(-FlangeAngle * Math.PI / 180, Vector3d.XAxis, rotPt));
                double webt, flanget;
                Plane p = new Plane();
                // GetFilletPoints returns webt as the tangent parameter on flange and flanget as
                // the one on web. The fillets, the sloped face and the web face are appended only
                // when this call succeeds.
                if (Curve.GetFilletPoints(flange, web, EdgeRadius, flange.Domain.Min, web.Domain.Min, out webt, out flanget, out p))
                {
                    Line line = new Line(start, flange.PointAt(webt));
                    poly.Append(line);
                    Arc arc = new Arc(flange.PointAt(webt), Vector3d.ZAxis, start = web.PointAt(flanget));
                    poly.Append(arc);
                    // flange2 runs along the inner web face for the full depth; its fillet with
                    // the sloped face, seeded at both mid parameters, gives the root tangent
                    // points.
                    Curve flange2 = new LineCurve(new Point3d(0, -LocalCentroidV / 2 + WebThickness, -LocalCentroidU / 2), new Point3d(0, -LocalCentroidV / 2 + WebThickness, LocalCentroidU / 2));
                    Curve.GetFilletPoints(flange2, web, FilletRadius, flange2.Domain.Mid, web.Domain.Mid, out webt, out flanget, out p);
                    Line line2 = new Line(start, web.PointAt(flanget));
                    Point3d centre2 = flange2.PointAt(webt);

                    poly.Append(line2);
                    // arc2 is built from the web-face point, heading −Z, to the sloped face, then
                    // reversed as arcInv so that the path runs from the sloped face onto the web.
                    Arc arc2 = new Arc(centre2, new Vector3d(0, 0, -1), web.PointAt(flanget));
                    Arc arcInv = new Arc(arc2.EndPoint, arc2.MidPoint, arc2.StartPoint);
                    poly.Append(arcInv);
                    // Mirroring in the world XY plane flips z, so the top half is made from the
                    // bottom pieces. arc2 already runs from web to face, while line3, arc3 and
                    // line5 are built reversed before mirroring, so the path continues toward the
                    // top toe.
                    Rhino.Geometry.Transform mirror = Rhino.Geometry.Transform.Mirror(Plane.WorldXY);

                    Line line4 = new Line(centre2, new Point3d(0, centre2.Y, -centre2.Z));
                    poly.Append(line4);
                    arc2.Transform(mirror);
                    poly.Append(arc2);
                    Line line3 = new Line(web.PointAt(flanget), start);
                    line3.Transform(mirror);
                    poly.Append(line3);
                    Arc arc3 = new Arc(arc.EndPoint, arc.MidPoint, arc.StartPoint);
                    arc3.Transform(mirror);
                    poly.Append(arc3);
                    Line line5 = new Line(line.To, line.From);
                    line5.Transform(mirror);
                    poly.Append(line5);
                }
                FilletRadius = savedFilletRadius;
                EdgeRadius = savedEdgeRadius;
                end = new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2);
                start = new Point3d(0, -LocalCentroidV / 2, LocalCentroidU / 2);
                // The top edge, then the back edge down to the first point, close the outline.
                poly.Append(new Line(end, start));
                poly.Append(new Line(start, new Point3d(0, -LocalCentroidV / 2, -LocalCentroidU / 2)));
                c = poly;
            }
            return c;
        }
        internal override bool GenerateSectionMeshes(double u, ref Mesh xshapePlanView, ref Mesh xshapeElView, ref Mesh xshapePlanFull, ref Mesh xshapeElFull)
        {
            // Builds an eight-point outline that ignores radii and taper. face holds three quads:
            // top flange 0,1,6,7, web 1,2,5,6 and bottom flange 2,3,4,5. Only the plan meshes get
            // these faces.
            double hv = LocalCentroidV / 2;
            double hu = LocalCentroidU / 2;
            // −hv2 equals −V/2 + WebThickness, the inner web face.
            double hv2 = LocalCentroidV / 2 - WebThickness;
            double hu2 = LocalCentroidU / 2 - FlangeThickness;

            List<Point3d> vertices = new List<Point3d>(8);

            vertices.Add(new Point3d(0, hv, hu));
            vertices.Add(new Point3d(0, -hv, hu));
            vertices.Add(new Point3d(0, -hv, -hu));
            vertices.Add(new Point3d(0, hv, -hu));
            vertices.Add(new Point3d(0, hv, -hu2));
            vertices.Add(new Point3d(0, -hv2, -hu2));
            vertices.Add(new Point3d(0, -hv2, hu2));
            vertices.Add(new Point3d(0, hv, hu2));
            List<int> face = new List<int>(new int[] { 0, 1, 6, 7, 1, 2, 5, 6, 2, 3, 4, 5 });
            List<int> curve = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 0 });
            StructSectMesh m = new StructSectMesh(vertices, face, curve);
            xshapePlanView = GeomXsect.BuildSectMesh(m, 1);
            m = new StructSectMesh(vertices, new List<int>(), curve);
            xshapeElView = GeomXsect.BuildSectMesh(m, 1);
            xshapeElFull = xshapeElView.DuplicateMesh();
            xshapePlanFull = xshapePlanView.DuplicateMesh();
            return true;
        }
        public override string ToString()
        {
            if (mIsCatalogue)
                return mName;
            // Non-catalogue sections print "UC depth x width x web x flange" in the current number
            // format.
            return "UC " + LocalCentroidU.ToString(valleBex.CurrentNumberFormat) + 'x' + LocalCentroidV.ToString(valleBex.CurrentNumberFormat) + 'x' + WebThickness.ToString(valleBex.CurrentNumberFormat) + 'x' + FlangeThickness.ToString(valleBex.CurrentNumberFormat);
        }
        internal override ZenviNia.Ifc.IfcProfileDef BuildIfcProfile(ZenviNia.Ifc.DatabaseIfc m, string name, double scale, List<int> newlines)
        {
            // Exports depth, width and both thicknesses as an IFC U-shape profile with the radii
            // set on it, every length multiplied by scale, and appends the new StepId to newlines.
            IfcUShapeProfileDef ipd = new IfcUShapeProfileDef(m, name, LocalCentroidU * scale, LocalCentroidV * scale, WebThickness * scale, FlangeThickness * scale);
            ipd.FilletRadius = FilletRadius * scale;
            ipd.EdgeRadius = EdgeRadius * scale;
            newlines.Add(ipd.StepId);
            return ipd;
        }
    }
}
