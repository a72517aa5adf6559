// Stand-in for the CAD program's SDK: brep, surface and mesh intersections, computed on facets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        private static Curve[] ChainToCurves(List<FacetMath.Seg> segs, double tol)
        {
            return FacetMath.Chain(segs, tol).Where(c => c.Count >= 2).Select(FacetMath.CurveFromPoints).Where(c => c != null).ToArray();
        }

        private static List<FacetMath.Seg> TriangleSetIntersection(List<Point3d[]> a, List<Point3d[]> b, double tol)
        {
            List<BoundingBox> bb = b.Select(t =>
            {
                BoundingBox x = FacetMath.Bounds(t);
                x.Inflate(tol);
                return x;
            }).ToList();
            List<FacetMath.Seg> segs = new List<FacetMath.Seg>();
            BoundingBox all = FacetMath.Bounds(b.SelectMany(t => t));
            all.Inflate(tol);
            foreach (Point3d[] ta in a)
            {
                BoundingBox ab = FacetMath.Bounds(ta);
                if (!Brep.Overlap(ab, all))
                    continue;
                for (int j = 0; j < b.Count; j++)
                {
                    if (!Brep.Overlap(ab, bb[j]))
                        continue;
                    if (FacetMath.TriangleTriangle(ta, b[j], tol, out FacetMath.Seg s))
                        segs.Add(s);
                }
            }
            return segs;
        }

        public static bool BrepBrep(Brep brepA, Brep brepB, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            intersectionCurves = new Curve[0];
            intersectionPoints = new Point3d[0];
            if (brepA == null || brepB == null)
                return false;
            double tol = Math.Max(tolerance, 1e-9);
            // Intersection points always come back empty, and the curves are chained straight
            // segments from triangle-to-triangle crossings, so they only approximate the exact
            // surface intersection RhinoCommon computes.
            intersectionCurves = ChainToCurves(TriangleSetIntersection(brepA.Triangles(), brepB.Triangles(), tol), tol);
            return true;
        }

        public static bool BrepPlane(Brep brep, Plane plane, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            intersectionCurves = new Curve[0];
            intersectionPoints = new Point3d[0];
            if (brep == null || !plane.IsValid)
                return false;
            double tol = Math.Max(tolerance, 1e-9);
            List<FacetMath.Seg> segs = new List<FacetMath.Seg>();
            // As in BrepBrep, the section is built from cuts of single triangles, so the curves
            // are only as accurate as the facets and intersectionPoints stays empty.
            foreach (Point3d[] t in brep.Triangles())
            {
                if (FacetMath.TrianglePlane(t, plane, tol, out FacetMath.Seg s))
                    segs.Add(s);
            }
            intersectionCurves = ChainToCurves(segs, tol);
            return true;
        }

        // Crossings and overlaps of a curve with a surface (through the surface's faceted brep).
        public static CurveIntersections CurveSurface(Curve curve, Surface surface, double tolerance, double overlapTolerance)
        {
            // overlapTolerance is never read in this stub, whereas RhinoCommon uses it to decide
            // overlaps; crossings found on the facets are refined against the surface, but
            // overlaps are not.
            List<IntersectionEvent> events = new List<IntersectionEvent>();
            Brep brep = surface == null ? null : Brep.CreateFromSurface(surface);
            if (curve == null || brep == null || !CurveBrep(curve, brep, tolerance, out Curve[] overlaps, out Point3d[] points))
                return new CurveIntersections(events);
            foreach (Point3d hit in points)
            {
                curve.ClosestPoint(hit, out double t);
                t = RefineCrossing(curve, surface, t);
                Point3d p = curve.PointAt(t);
                surface.ClosestPoint(p, out double u, out double v);
                events.Add(new IntersectionEvent { m_pA = p, m_pA2 = p, m_pB = surface.PointAt(u, v), m_pB2 = surface.PointAt(u, v), m_a0 = t, m_a1 = t, m_b0 = u, m_b1 = v });
            }
            foreach (Curve o in overlaps)
            {
                curve.ClosestPoint(o.PointAtStart, out double t0);
                curve.ClosestPoint(o.PointAtEnd, out double t1);
                surface.ClosestPoint(o.PointAtStart, out double u, out double v);
                events.Add(new IntersectionEvent { m_type = IntersectionEventType.Overlap, m_pA = o.PointAtStart, m_pA2 = o.PointAtEnd, m_pB = o.PointAtStart, m_pB2 = o.PointAtEnd, m_a0 = Math.Min(t0, t1), m_a1 = Math.Max(t0, t1), m_b0 = u, m_b1 = v });
            }
            events.Sort((a, b) => a.m_a0.CompareTo(b.m_a0));
            return new CurveIntersections(events);
        }

        // Moves a crossing found on the facets onto the true surface: bisection on the curve parameter of the signed distance
        // to the surface, within a bracket of the curve's sample spacing; the facet answer stays when no sign change is found.
        private static double RefineCrossing(Curve curve, Surface surface, double t)
        {
            Func<double, double> g = x =>
            {
                Point3d c = curve.PointAt(x);
                surface.ClosestPoint(c, out double u, out double v);
                return FacetMath.Dot(c - surface.PointAt(u, v), surface.NormalAt(u, v));
            };
            Interval dom = curve.Domain;
            double h = dom.Length / 64, g0 = g(t);
            if (g0 == 0)
                return t;
            foreach (double other in new[] { t - h, t + h })
            {
                double a = t, b = Math.Max(dom.Min, Math.Min(dom.Max, other)), ga = g0;
                if (a == b || ga * g(b) > 0)
                    continue;
                for (int i = 0; i < 60; i++)
                {
                    double m = 0.5 * (a + b), gm = g(m);
                    if (ga * gm <= 0)
                        b = m;
                    else
                    {
                        a = m;
                        ga = gm;
                    }
                }
                return 0.5 * (a + b);
            }
            return t;
        }

        // Bisection on [t0, t1] for the parameter where the curve passes through the facet's plane; the chord answer t
        // stays when the curve does not change side over the interval.
        private static double CrossingOnFacet(Curve curve, Plane facet, double t0, double t1, double t)
        {
            double f0 = facet.DistanceTo(curve.PointAt(t0)), f1 = facet.DistanceTo(curve.PointAt(t1));
            if (!facet.IsValid || f0 * f1 > 0)
                return t;
            for (int k = 0; k < 60; k++)
            {
                double m = 0.5 * (t0 + t1), fm = facet.DistanceTo(curve.PointAt(m));
                if (f0 * fm <= 0)
                    t1 = m;
                else
                {
                    t0 = m;
                    f0 = fm;
                }
            }
            return 0.5 * (t0 + t1);
        }

        // Crossing points of a sampled curve with the brep facets, and the stretches of the curve lying on the brep.
        public static bool CurveBrep(Curve curve, Brep brep, double tolerance, out Curve[] overlapCurves, out Point3d[] intersectionPoints)
        {
            overlapCurves = new Curve[0];
            intersectionPoints = new Point3d[0];
            if (curve == null || brep == null)
                return false;
            double tol = Math.Max(tolerance, 1e-9);
            List<Point3d[]> tris = brep.Triangles();
            Interval dom = curve.Domain;
            // A curve that is not a polyline is tested only at 129 evenly spaced samples.
            // Crossings and overlaps that fall between two samples can therefore be missed, unlike
            // RhinoCommon's exact curve and brep intersection.
            int n = curve.IsLinear(1e-9) ? 1 : 128;
            if (curve.TryGetPolyline(out Polyline pl))
                n = Math.Max(1, pl.Count - 1);
            List<double> ts = new List<double>();
            List<Point3d> pts = new List<Point3d>();
            if (curve.TryGetPolyline(out pl))
            {
                for (int i = 0; i < pl.Count; i++)
                {
                    curve.ClosestPoint(pl[i], out double t);
                    ts.Add(t);
                    pts.Add(pl[i]);
                }
            }
            else
            {
                for (int i = 0; i <= n; i++)
                {
                    double t = dom.Min + (dom.Max - dom.Min) * i / n;
                    ts.Add(t);
                    pts.Add(curve.PointAt(t));
                }
            }
            bool[] on = pts.Select(p => tris.Any(t => FacetMath.ClosestOnTriangle(p, t[0], t[1], t[2]).DistanceTo(p) <= tol)).ToArray();
            List<Curve> overlaps = new List<Curve>();
            List<(double t0, double t1)> overlapRanges = new List<(double, double)>();
            for (int i = 0; i < pts.Count; i++)
            {
                if (!on[i])
                    continue;
                int j = i;
                while (j + 1 < pts.Count && on[j + 1] && tris.Any(t => FacetMath.ClosestOnTriangle(pts[j] + (pts[j + 1] - pts[j]) * 0.5, t[0], t[1], t[2]).DistanceTo(pts[j] + (pts[j + 1] - pts[j]) * 0.5) <= tol))
                    j++;
                if (j > i)
                {
                    Curve piece = curve.Trim(new Interval(ts[i], ts[j]));
                    if (piece != null)
                        overlaps.Add(piece);
                    overlapRanges.Add((ts[i], ts[j]));
                }
                i = j;
            }
            List<Point3d> hits = new List<Point3d>();
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                Vector3d d = pts[i + 1] - pts[i];
                foreach (Point3d[] t in tris)
                {
                    double s = FacetMath.RayTriangle(pts[i], d, t[0], t[1], t[2]);
                    if (double.IsNaN(s) || s < -1e-9 || s > 1 + 1e-9)
                        continue;
                    Point3d h = pts[i] + d * s;
                    double th = ts[i] + (ts[i + 1] - ts[i]) * s;
                    if (overlapRanges.Any(r => th >= r.t0 - 1e-9 && th <= r.t1 + 1e-9))
                        continue;
                    // a curved stretch between two samples: the crossing is moved from the chord onto the curve itself
                    if (n > 1 && !curve.IsLinear(1e-9))
                        h = curve.PointAt(CrossingOnFacet(curve, new Plane(t[0], t[1], t[2]), ts[i], ts[i + 1], th));
                    if (hits.All(q => q.DistanceTo(h) > tol))
                        hits.Add(h);
                }
            }
            overlapCurves = overlaps.ToArray();
            intersectionPoints = hits.ToArray();
            return true;
        }

        // Each point is moved along the direction (both ways) onto every brep facet the line meets.
        public static Point3d[] ProjectPointsToBreps(IEnumerable<Brep> breps, IEnumerable<Point3d> points, Vector3d direction, double tolerance)
        {
            if (breps == null || points == null || direction.Length <= 0)
                return null;
            // Points are projected onto the facet triangles rather than the exact surfaces
            // RhinoCommon projects onto, so the results lie on the mesh approximation.
            List<Point3d[]> tris = breps.Where(b => b != null).SelectMany(b => b.Triangles()).ToList();
            List<Point3d> result = new List<Point3d>();
            foreach (Point3d p in points)
            {
                List<Point3d> hits = new List<Point3d>();
                foreach (Point3d[] t in tris)
                {
                    double s = FacetMath.RayTriangle(p, direction, t[0], t[1], t[2]);
                    if (double.IsNaN(s))
                        continue;
                    Point3d h = p + direction * s;
                    if (hits.All(q => q.DistanceTo(h) > Math.Max(tolerance, 1e-9)))
                        hits.Add(h);
                }
                result.AddRange(hits);
            }
            return result.ToArray();
        }
    }
}
