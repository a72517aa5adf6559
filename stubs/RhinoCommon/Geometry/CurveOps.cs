// Stand-in for the CAD program's SDK: Curve construction, joining, extending, offsetting and filleting (on fine polylines where needed).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;
using Rhino.Geometry.Intersect;

namespace Rhino.Geometry
{
    public abstract partial class Curve
    {
        // ----- construction -----

        public static Curve CreateControlPointCurve(IEnumerable<Point3d> points, int degree)
        {
            return NurbsCurve.Create(false, degree, points);
        }

        public static Curve CreateControlPointCurve(IEnumerable<Point3d> points)
        {
            return CreateControlPointCurve(points, 3);
        }

        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree)
        {
            return CreateInterpolatedCurve(points, degree, CurveKnotStyle.Chord);
        }

        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots)
        {
            return CreateInterpolatedCurve(points, degree, knots, Vector3d.Unset, Vector3d.Unset);
        }

        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots, Vector3d startTangent, Vector3d endTangent)
        {
            if (points == null)
            {
                return null;
            }
            return NurbsCurve.Interpolate(points.ToList(), Math.Max(1, degree), knots, startTangent, endTangent);
        }

        // ----- joining -----

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
        {
            return JoinCurves(inputCurves, 0.0, false);
        }

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            return JoinCurves(inputCurves, joinTolerance, false);
        }

        // Chains curves whose ends meet within the tolerance (reversing pieces unless the direction is kept).
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection)
        {
            List<Curve> pool = inputCurves.Where(c => c != null && c.IsValid).Select(c => c.DuplicateCurve()).ToList();
            double tol = joinTolerance > 0 ? joinTolerance : JoinTol;
            bool[] used = new bool[pool.Count];
            List<Curve> result = new List<Curve>();
            for (int s = 0; s < pool.Count; s++)
            {
                if (used[s])
                {
                    continue;
                }
                used[s] = true;
                List<Curve> chain = new List<Curve> { pool[s] };
                bool closed = pool[s].IsClosed;
                // grow at the end, then at the start
                foreach (bool atEnd in new[] { true, false })
                {
                    while (!closed)
                    {
                        Point3d tip = atEnd ? chain[chain.Count - 1].PointAtEnd : chain[0].PointAtStart;
                        int best = NextInChain(pool, used, tip, atEnd, tol, preserveDirection, out bool rev);
                        if (best < 0) break;
                        used[best] = true;
                        if (rev) pool[best].Reverse();
                        chain.Insert(atEnd ? chain.Count : 0, pool[best]);
                        if (chain[chain.Count - 1].PointAtEnd.DistanceTo(chain[0].PointAtStart) <= tol && chain.Count > 1) closed = true;
                    }
                }
                result.Add(BuildChain(chain, tol));
            }
            return result.ToArray();
        }

        // The unused open curve whose fitting end (its start when growing at the chain's end, else its end) is nearest
        // the tip within tol; rev: only its other end fits, so it must be reversed.
        static int NextInChain(List<Curve> pool, bool[] used, Point3d tip, bool atEnd, double tol, bool preserveDirection, out bool rev)
        {
            int best = -1;
            rev = false;
            double bd = tol;
            for (int i = 0; i < pool.Count; i++)
            {
                if (used[i] || pool[i].IsClosed) continue;
                double d = (atEnd ? pool[i].PointAtStart : pool[i].PointAtEnd).DistanceTo(tip);
                if (d <= bd) { bd = d; best = i; rev = false; }
                if (!preserveDirection)
                {
                    d = (atEnd ? pool[i].PointAtEnd : pool[i].PointAtStart).DistanceTo(tip);
                    if (d < bd) { bd = d; best = i; rev = true; }
                }
            }
            return best;
        }

        static Curve BuildChain(List<Curve> chain, double tol)
        {
            bool closeIt = chain.Count > 1 && chain[chain.Count - 1].PointAtEnd.DistanceTo(chain[0].PointAtStart) <= tol;
            if (chain.Count == 1)
            {
                return chain[0];
            }
            bool allPoly = chain.All(c => c is LineCurve || c is PolylineCurve || (c is PolyCurve && c.IsPolyline()) || (c is NurbsCurve && c.Degree == 1));
            if (allPoly)
            {
                List<Point3d> pts = new List<Point3d>();
                foreach (Curve c in chain)
                {
                    Polyline p;
                    c.TryGetPolyline(out p);
                    if (pts.Count == 0)
                    {
                        pts.AddRange(p);
                    }
                    else
                    {
                        pts.AddRange(p.Skip(1));
                    }
                }
                if (closeIt)
                {
                    pts[pts.Count - 1] = pts[0];
                }
                return new PolylineCurve(pts);
            }
            PolyCurve pc = new PolyCurve();
            foreach (Curve c in chain)
            {
                PolyCurve inner = c as PolyCurve;
                if (inner != null)
                {
                    foreach (Curve s in inner.Explode())
                    {
                        pc.Append(s);
                    }
                }
                else
                {
                    pc.Append(c);
                }
            }
            if (closeIt)
            {
                pc.SetEndPoint(pc.PointAtStart);
            }
            return pc;
        }

        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
        {
            if (side == CurveEnd.None || length == 0)
            {
                return DuplicateCurve();
            }
            if (IsClosed)
            {
                return null;
            }
            double l0 = (side == CurveEnd.Start || side == CurveEnd.Both) ? length : 0;
            double l1 = (side == CurveEnd.End || side == CurveEnd.Both) ? length : 0;
            LineCurve lc = this as LineCurve;
            if (lc != null)
            {
                Line l = lc.Line;
                l.Extend(l0, l1);
                Interval d = Domain;
                double scale = d.Length / Math.Max(1e-300, lc.Line.Length);
                return new LineCurve(l, d.T0 - l0 * scale, d.T1 + l1 * scale);
            }
            ArcCurve ac = this as ArcCurve;
            if (ac != null && style != CurveExtensionStyle.Line)
            {
                Arc a = ac.Arc;
                double r = a.Radius;
                double a0 = a.StartAngle - l0 / r, a1 = a.EndAngle + l1 / r;
                if (a1 - a0 > 2 * Math.PI)
                {
                    return null;
                }
                a.AngleDomain = new Interval(a0, a1);
                return new ArcCurve(a);
            }
            PolyCurve pc = new PolyCurve();
            if (l0 > 0)
            {
                pc.Append(ExtensionPiece(false, l0, style));
            }
            pc.Append(this);
            if (l1 > 0)
            {
                pc.Append(ExtensionPiece(true, l1, style));
            }
            return pc;
        }

        // Line (or arc following the end curvature) running out of one end; for the start it points into the curve's start.
        Curve ExtensionPiece(bool atEnd, double length, CurveExtensionStyle style)
        {
            Interval d = Domain;
            double t = atEnd ? d.T1 : d.T0;
            Point3d p = PointAt(t);
            Vector3d tan = TangentAt(t);
            if (!atEnd)
            {
                tan = -tan;
            }
            Vector3d k = style == CurveExtensionStyle.Line ? Vector3d.Zero : CurvatureAt(t);
            Curve piece;
            if (k.Length > 1e-9)
            {
                double r = 1.0 / k.Length;
                Vector3d toCenter = k;
                toCenter.Unitize();
                Point3d c = p + toCenter * r;
                Plane pl = new Plane(c, p - c, tan);
                Arc arc = new Arc(pl, r, Math.Min(2 * Math.PI, length / r));
                piece = new ArcCurve(arc);
            }
            else
            {
                piece = new LineCurve(p, p + tan * length);
            }
            if (!atEnd)
            {
                piece.Reverse();
            }
            return piece;
        }

        public Curve Extend(CurveEnd side, CurveExtensionStyle style, IEnumerable<GeometryBase> geometry)
        {
            return ExtendToGeometry(side, style, geometry);
        }

        public Curve ExtendByLine(CurveEnd side, IEnumerable<GeometryBase> geometry)
        {
            return ExtendToGeometry(side, CurveExtensionStyle.Line, geometry);
        }

        // Extends the chosen end(s) up to the nearest hit with the boundary objects; null when nothing is hit.
        Curve ExtendToGeometry(CurveEnd side, CurveExtensionStyle style, IEnumerable<GeometryBase> geometry)
        {
            List<GeometryBase> geo = geometry == null ? new List<GeometryBase>() : geometry.Where(g => g != null).ToList();
            if (geo.Count == 0 || IsClosed)
            {
                return null;
            }
            BoundingBox box = GetBoundingBox(true);
            foreach (GeometryBase g in geo)
            {
                box.Union(g.GetBoundingBox(true));
            }
            double reach = 2 * box.Diagonal.Length + 1.0;
            double l0 = 0, l1 = 0;
            bool any = false;
            if (side == CurveEnd.Start || side == CurveEnd.Both)
            {
                double h = HitDistance(false, reach, style, geo);
                if (h > 0)
                {
                    l0 = h;
                    any = true;
                }
            }
            if (side == CurveEnd.End || side == CurveEnd.Both)
            {
                double h = HitDistance(true, reach, style, geo);
                if (h > 0)
                {
                    l1 = h;
                    any = true;
                }
            }
            if (!any)
            {
                return null;
            }
            Curve c = this;
            if (l0 > 0)
            {
                c = c.Extend(CurveEnd.Start, l0, style);
            }
            if (l1 > 0 && c != null)
            {
                c = c.Extend(CurveEnd.End, l1, style);
            }
            return c;
        }

        // Distance along the extension to the first hit (0 when none).
        double HitDistance(bool atEnd, double reach, CurveExtensionStyle style, List<GeometryBase> geo)
        {
            Curve ext = ExtensionPiece(atEnd, reach, style);
            if (!atEnd)
            {
                ext.Reverse();
            }
            double tol = 1e-9 * Math.Max(1, reach);
            double best = double.MaxValue;
            Point3d from = ext.PointAtStart;
            foreach (GeometryBase g in geo)
            {
                List<Point3d> hits = new List<Point3d>();
                Curve gc = g as Curve;
                Brep gb = g as Brep;
                Surface gs = g as Surface;
                Point gp = g as Point;
                if (gc != null)
                {
                    CurveIntersections ci = Intersection.CurveCurve(ext, gc, tol, tol);
                    if (ci != null)
                    {
                        hits.AddRange(ci.Select(e => e.PointA));
                    }
                }
                else if (gb != null || gs != null)
                {
                    Curve[] oc;
                    Point3d[] op;
                    if (Intersection.CurveBrep(ext, gb ?? gs.ToBrep(), tol, out oc, out op))
                    {
                        hits.AddRange(op);
                        hits.AddRange(oc.Select(x => x.PointAtStart));
                    }
                }
                else if (gp != null)
                {
                    double t;
                    if (ext.ClosestPoint(gp.Location, out t) && ext.PointAt(t).DistanceTo(gp.Location) <= 1e-6 * Math.Max(1, reach))
                    {
                        hits.Add(ext.PointAt(t));
                    }
                }
                foreach (Point3d h in hits)
                {
                    double t;
                    ext.ClosestPoint(h, out t);
                    double s = ext.GetLength(new Interval(ext.Domain.T0, t));
                    if (s > tol && s < best)
                    {
                        best = s;
                    }
                }
            }
            return best == double.MaxValue ? 0 : best;
        }

        // ----- offset -----

        public Curve[] Offset(Point3d directionPoint, Vector3d normal, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            // The tolerance argument is never read in this stub, whereas RhinoCommon uses it as
            // the accuracy to which the offset curve is fitted.
            double t;
            ClosestPoint(directionPoint, out t);
            Vector3d side = Vector3d.CrossProduct(TangentAt(t), normal);
            double s = (directionPoint - PointAt(t)) * side >= 0 ? 1 : -1;
            return OffsetCore(normal, s * distance, cornerStyle);
        }

        // Offsets the fine polyline to the side tangent x normal by the (signed) distance; sharp corners meet by line-line intersection.
        Curve[] OffsetCore(Vector3d normal, double distance, CurveOffsetCornerStyle cornerStyle)
        {
            Vector3d n = normal;
            if (!n.Unitize() || distance == 0)
            {
                return null;
            }
            ArcCurve ac = this as ArcCurve;
            if (ac != null && ac.Arc.Plane.ZAxis.IsParallelTo(n, 1e-6) != 0)
            {
                Arc a = ac.Arc;
                double sgn = a.Plane.ZAxis * n > 0 ? 1 : -1;
                // tangent x normal points away from the center when the arc turns counter-clockwise about n
                double r = a.Radius + sgn * distance;
                if (r <= 0)
                {
                    return null;
                }
                a.Radius = r;
                return new Curve[] { new ArcCurve(a) };
            }
            List<Point3d> pts = SamplePoints();
            bool closed = IsClosed;
            List<Point3d> clean = new List<Point3d>();
            foreach (Point3d p in pts)
            {
                if (clean.Count == 0 || clean[clean.Count - 1].DistanceTo(p) > 1e-12)
                {
                    clean.Add(p);
                }
            }
            if (closed && clean.Count > 1 && clean[0].DistanceTo(clean[clean.Count - 1]) <= 1e-9)
            {
                clean.RemoveAt(clean.Count - 1);
            }
            int segCount = closed ? clean.Count : clean.Count - 1;
            if (segCount < 1)
            {
                return null;
            }
            List<Line> segs = new List<Line>();
            for (int i = 0; i < segCount; i++)
            {
                Point3d a = clean[i], b = clean[(i + 1) % clean.Count];
                Vector3d d = b - a;
                Vector3d off = Vector3d.CrossProduct(d, n);
                off.Unitize();
                segs.Add(new Line(a + off * distance, b + off * distance));
            }
            List<Point3d> res = new List<Point3d>();
            for (int i = 0; i < segs.Count; i++)
            {
                if (i == 0 && !closed)
                {
                    res.Add(segs[0].From);
                    continue;
                }
                Line prev = segs[(i - 1 + segs.Count) % segs.Count], cur = segs[i];
                res.Add(CornerPoint(prev, cur, cornerStyle, n, distance));
            }
            if (closed)
            {
                res.Add(res[0]);
            }
            else
            {
                res.Add(segs[segs.Count - 1].To);
            }
            if (res.Count == 2)
            {
                return new Curve[] { new LineCurve(res[0], res[1]) };
            }
            return new Curve[] { new PolylineCurve(res) };
        }

        /// <summary>
        /// The style, normal and distance arguments are not read, so Round, Smooth and Chamfer all
        /// give the same sharp corner in this stub, whereas RhinoCommon fills the corners with an
        /// arc, a blend or a straight cut for those styles.
        /// </summary>
        static Point3d CornerPoint(Line prev, Line cur, CurveOffsetCornerStyle style, Vector3d n, double distance)
        {
            Vector3d a = prev.Direction, b = cur.Direction;
            if (a.IsParallelTo(b, 1e-6) == 1)
            {
                return 0.5 * (prev.To + cur.From);
            }
            double s, t;
            if (Intersection.LineLine(prev, cur, out s, out t))
            {
                return 0.5 * (prev.PointAt(s) + cur.PointAt(t));
            }
            return 0.5 * (prev.To + cur.From);
        }

        // ----- distances and fillets -----

        public static bool GetDistancesBetweenCurves(Curve curveA, Curve curveB, double tolerance, out double maxDistance, out double maxDistanceParameterA, out double maxDistanceParameterB, out double minDistance, out double minDistanceParameterA, out double minDistanceParameterB)
        {
            // The tolerance argument is not read here. Both results come from sampled points on
            // each curve and their closest points on the other curve. A true maximum or minimum
            // that falls between samples can therefore be missed, unlike RhinoCommon, which
            // computes these distances to within the tolerance.
            maxDistance = minDistance = 0;
            maxDistanceParameterA = maxDistanceParameterB = minDistanceParameterA = minDistanceParameterB = 0;
            if (curveA == null || curveB == null)
            {
                return false;
            }
            maxDistance = -1;
            minDistance = double.MaxValue;
            foreach (bool swap in new[] { false, true })
            {
                foreach ((double ta, double tb, double d) in SampledDistances(swap ? curveB : curveA, swap ? curveA : curveB))
                {
                    double pa = swap ? tb : ta, pb = swap ? ta : tb;
                    if (d > maxDistance)
                    {
                        maxDistance = d;
                        maxDistanceParameterA = pa;
                        maxDistanceParameterB = pb;
                    }
                    if (d < minDistance)
                    {
                        minDistance = d;
                        minDistanceParameterA = pa;
                        minDistanceParameterB = pb;
                    }
                }
            }
            return true;
        }

        // Same as above plus the mean of the sampled distances (the plug-in calls this seven-result form).
        public static bool GetDistancesBetweenCurves(Curve curveA, Curve curveB, double tolerance, out double maxDistance, out double maxDistanceParameterA, out double maxDistanceParameterB, out double minDistance, out double minDistanceParameterA, out double minDistanceParameterB, out double meanDistance)
        {
            meanDistance = 0;
            if (!GetDistancesBetweenCurves(curveA, curveB, tolerance, out maxDistance, out maxDistanceParameterA, out maxDistanceParameterB, out minDistance, out minDistanceParameterA, out minDistanceParameterB))
            {
                return false;
            }
            double sum = 0;
            int n = 0;
            foreach ((double ta, double tb, double d) in SampledDistances(curveA, curveB))
            {
                sum += d;
                n++;
            }
            meanDistance = n > 0 ? sum / n : 0;
            return true;
        }

        // Each sample of a (four per sample span) with its closest parameter on b and the distance between them.
        static IEnumerable<(double ta, double tb, double d)> SampledDistances(Curve a, Curve b)
        {
            foreach (double ta in Densify(a.SampleParameters(), 4))
            {
                Point3d p = a.PointAt(ta);
                b.ClosestPoint(p, out double tb);
                yield return (ta, tb, b.PointAt(tb).DistanceTo(p));
            }
        }

        internal static List<double> Densify(List<double> ts, int per)
        {
            List<double> r = new List<double>();
            for (int i = 0; i < ts.Count - 1; i++)
            {
                for (int k = 0; k < per; k++)
                {
                    r.Add(ts[i] + (ts[i + 1] - ts[i]) * k / per);
                }
            }
            r.Add(ts[ts.Count - 1]);
            return r;
        }

        // Fillet arc of the given radius tangent to both curves, on the side facing the other base point.
        public static bool GetFilletPoints(Curve curve0, Curve curve1, double radius, double t0Base, double t1Base, out double t0, out double t1, out Plane filletPlane)
        {
            t0 = t1 = 0;
            filletPlane = Plane.Unset;
            if (curve0 == null || curve1 == null || !(radius > 0))
            {
                return false;
            }
            Point3d p0 = curve0.PointAt(t0Base), p1 = curve1.PointAt(t1Base);
            Vector3d d0 = curve0.TangentAt(t0Base), d1 = curve1.TangentAt(t1Base);
            List<Point3d> all = curve0.SamplePoints();
            all.AddRange(curve1.SamplePoints());
            Plane pl;
            Vector3d n = Vector3d.CrossProduct(d0, d1);
            if (Plane.FitPlaneToPoints(all, out pl) == PlaneFitResult.Success)
            {
                n = pl.ZAxis;
            }
            if (!n.Unitize())
            {
                return false;
            }
            // side of each curve on which the center lies; when the base points meet (both at the corner), the side is
            // read from the far part of the other curve instead
            Point3d r0 = p0, r1 = p1;
            if (p0.DistanceTo(p1) <= 1e-6 * radius)
            {
                Interval i0 = curve0.Domain, i1 = curve1.Domain;
                r0 = curve0.PointAt(0.5 * (t0Base + (t0Base - i0.Min > i0.Max - t0Base ? i0.Min : i0.Max)));
                r1 = curve1.PointAt(0.5 * (t1Base + (t1Base - i1.Min > i1.Max - t1Base ? i1.Min : i1.Max)));
            }
            double s0 = (r1 - p0) * Vector3d.CrossProduct(n, d0) >= 0 ? 1 : -1;
            double s1 = (r0 - p1) * Vector3d.CrossProduct(n, d1) >= 0 ? 1 : -1;
            List<Line> o0 = OffsetSegments(curve0, n, s0 * radius);
            List<Line> o1 = OffsetSegments(curve1, n, s1 * radius);
            bool same = ReferenceEquals(curve0, curve1);
            Point3d best = Point3d.Unset, foot0 = Point3d.Unset, foot1 = Point3d.Unset;
            double bestScore = double.MaxValue;
            for (int i = 0; i < o0.Count; i++)
            {
                for (int j = 0; j < o1.Count; j++)
                {
                    if (same && Math.Abs(i - j) <= 0)
                    {
                        continue;
                    }
                    double a, b;
                    if (!Intersection.LineLine(o0[i], o1[j], out a, out b))
                    {
                        continue;
                    }
                    if (a < -1e-9 || a > 1 + 1e-9 || b < -1e-9 || b > 1 + 1e-9)
                    {
                        continue;
                    }
                    Point3d c = o0[i].PointAt(a);
                    if (c.DistanceTo(o1[j].PointAt(b)) > 1e-6 * Math.Max(1, radius))
                    {
                        continue;
                    }
                    // the tangent points: the center moved back off each offset segment (on one closed curve the
                    // center alone is as near to both sides); the pair whose tangent points lie nearest the base points wins
                    Vector3d f0 = Vector3d.CrossProduct(n, o0[i].Direction), f1 = Vector3d.CrossProduct(n, o1[j].Direction);
                    f0.Unitize();
                    f1.Unitize();
                    Point3d g0 = c - f0 * (s0 * radius), g1 = c - f1 * (s1 * radius);
                    double score = g0.DistanceTo(p0) + g1.DistanceTo(p1);
                    if (score < bestScore)
                    {
                        bestScore = score;
                        best = c;
                        foot0 = g0;
                        foot1 = g1;
                    }
                }
            }
            if (!best.IsValid)
            {
                return false;
            }
            curve0.ClosestPoint(foot0, out t0);
            curve1.ClosestPoint(foot1, out t1);
            Point3d q0 = curve0.PointAt(t0), q1 = curve1.PointAt(t1);
            filletPlane = new Plane(best, q0 - best, q1 - best);
            return filletPlane.IsValid;
        }

        static List<Line> OffsetSegments(Curve c, Vector3d n, double distance)
        {
            List<Point3d> pts = c.SamplePoints();
            List<Line> r = new List<Line>();
            for (int i = 0; i < pts.Count - 1; i++)
            {
                Vector3d d = pts[i + 1] - pts[i];
                Vector3d off = Vector3d.CrossProduct(n, d);
                if (!off.Unitize())
                {
                    continue;
                }
                r.Add(new Line(pts[i] + off * distance, pts[i + 1] + off * distance));
            }
            return r;
        }
    }
}
