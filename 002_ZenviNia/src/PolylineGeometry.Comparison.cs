/*
 * Geometry helpers for Rhino and Grasshopper: joining loose lines into polylines, thinning and
 * simplifying point runs, fitting rectangles, checking NURBS knot spacing, and comparing curves or
 * polylines within a tolerance. All methods are static and hold no shared state. Comparison routes
 * build on each other: CurveHausdorffDistance falls back to PolylineHausdorffDistance or calls
 * itself on sub-segments, ArePolyCurvesMatch probes through ClosestPointOnPolyCurve, and
 * AreCurvesCoincident calls itself once with a reversed copy. Most comparisons first try
 * Curve.GetDistancesBetweenCurves and only use their own sampling when that call fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.Collections;

internal static partial class PolylineGeometry
{
    /// <summary>
    /// Converts a list of lines into polylines, best effort.
    /// </summary>
    /// <param name="curves"> The lines to convert </param>
    /// <param name="tolerance"> Tolerance for removing duplicate lines </param>
    /// <returns> The re-joined polylines on success, null on failure </returns>
    internal static List<Polyline> JoinLinesToPolylines(List<Line> curves, double tolerance)
    {
        var stripped = RemoveDuplicateLines(curves, tolerance);

        var polys = new List<Polyline>();
        try
        {
            // Lines come from RemoveDuplicateLines with the same tolerance and are wrapped as
            // LineCurve objects so JoinCurves can chain them end to end; a null or empty join
            // result is reported as null, like every other failure here.
            var joinedcurves = Curve.JoinCurves(stripped.Select(l => new LineCurve(l)));
            if (joinedcurves == null || joinedcurves.Length == 0) return null;

            foreach (var crv in joinedcurves)
            {
                var pline = new Polyline();
                // Every joined curve must convert to a polyline; the first one that does not
                // aborts the call, so callers get either all polylines or null. The Polyline made
                // above is replaced by the out value.
                if (crv.TryGetPolyline(out pline))
                    polys.Add(pline);
                else
                    return null;
            }
            return polys;
        }
        catch (Exception)
        {
            // Exceptions from joining or conversion are swallowed and turned into the same null
            // result.
            return null;
        }
    }


    /// <summary>
    /// Gets the bounding box of a polyline on a plane
    /// </summary>
    /// <param name="p"> The Polyline to get the bounding box of </param>
    /// <param name="plane"> The plane to use as XY </param>
    /// <returns> The Bounding box </returns>
    internal static BoundingBox GetBoundingBoxInPlane(Polyline p, Plane plane)
    {
        // Starting from Empty means a polyline with no points, or with none that remap, yields an
        // invalid box.
        var bbox = BoundingBox.Empty;
        var pOnPlane = Point3d.Unset;
        foreach (var point in p)
            if (plane.RemapToPlaneSpace(point, out pOnPlane)) bbox.Union(pOnPlane);
        return bbox;
    }


    /// <summary>
    /// Creates a polyline from a point list, merging adjacent points that are close to another
    /// </summary>
    /// <param name="pointlist">The list to construct the polyline from</param>
    /// <param name="minDist">The minimum distance which is used for culling/merging points</param>
    /// <returns>The culled polyline</returns>
    internal static Polyline RemoveClosePoints(IEnumerable<Point3d> pointlist, double minDist)
    {
        // The list allows indexed access; an empty input throws at First() below.
        var points = pointlist.ToList();

        var n = points.Count;
        // When the ends lie within minDist, the run is treated as closed: trailing points crowding
        // the start are dropped and the start is re-added once at the end. Example with 6 points,
        // minDist 0.5, point 5 equal to point 0, point 4 at 0.1 from it and point 3 far away: l
        // goes 4 to 3, n becomes 4, so indices 1 to 3 are scanned.
        if (pointlist.First().DistanceTo(pointlist.Last()) < minDist)
        {
            var l = n - 2;
            var x = points[l].DistanceTo(pointlist.First());
            // l never drops below 1, so n is at least 2 and index 1 is always examined.
            while (x < minDist && l > 0)
            {
                l -= 1;
                x = points[l].DistanceTo(pointlist.First());
            }
            n = l + 1;
        }

        var pLine = new Polyline();
        var cur = pointlist.First();
        pLine.Add(cur);

        // Each point is compared with the last kept point, not its predecessor, so a chain of
        // small steps is skipped until one lands at least minDist from the kept point.
        for (int i = 1; i < n; i++)
        {
            var pt = points[i];

            var dist = pt.DistanceTo(cur);
            if (dist < minDist)
            {
                continue;
            }

            pLine.Add(pt);
            cur = pt;
        }

        // The closing vertex is an exact copy of the first point, so the result is closed exactly.
        if (pointlist.First().DistanceTo(pointlist.Last()) < minDist)
        {
            pLine.Add(pointlist.First());
        }

        return pLine;
    }


    /// <summary>
    /// Given a series of points forming a polyline, merges two or more near linear segments into longer segments,
    /// keeping every point within the tolerance of the resulting segments.
    /// </summary>
    /// <param name="points"> The points forming the polyline </param>
    /// <param name="tolerance"> The maximum deviation of a point from the reduced polyline </param>
    /// <returns> The reduced polyline </returns>
    internal static Polyline ReducePolyline(IEnumerable<Point3d> points, double tolerance)
    {
        Polyline reduced;
        // Every path through the body ends in break or return on its first pass; break hands back
        // `reduced`.
        for (; ; )
        {
            var lpoints = new Polyline(points);
            reduced = new Polyline();


            if (lpoints.Count == 2)
            {
                reduced.Add(lpoints[0]);
                reduced.Add(lpoints[1]);
                break;
            }

            if (lpoints.Count == 3)
            {
                var line = new Line(lpoints[0], lpoints[2]);
                // The middle point is measured against the finite chord; if it strays beyond
                // tolerance, the three input points are returned unchanged.
                if (line.ClosestPoint(lpoints[1], true).DistanceTo(lpoints[1]) > tolerance) return lpoints;
                reduced.Add(lpoints[0]);
                reduced.Add(lpoints[2]);
                break;
            }

            var best = lpoints[0];
            // The test line runs from the first point to the input point farthest from it.
            var martini = points.OrderByDescending(p => p.DistanceTo(best)).First();
            var l = new Line(best, martini);

            double tmin = 1, tmax = 0;
            bool straight = true;
            // Points are tested against the infinite line, and tmin and tmax track the span of
            // their projections, so the returned segment can extend past either end of the test
            // line.
            for (int i = 0; i < lpoints.Count; i++)
            {
                var t = l.ClosestParameter(lpoints[i]);
                if (lpoints[i].DistanceTo(l.PointAt(t)) > tolerance)
                {
                    straight = false;
                    break;
                }
                if (t < tmin) tmin = t; else if (t > tmax) tmax = t;
            }
            // Example, tolerance 0.1: (0,0),(3,0.02),(7,-0.02),(10,0) all lie near the line to
            // (10,0), so the result is the segment (0,0)-(10,0).
            if (straight)
            {
                var reducedpoints = new Polyline();
                reducedpoints.Add(l.PointAt(tmin));
                reducedpoints.Add(l.PointAt(tmax));
                return reducedpoints;
            }

            var furthest = lpoints[lpoints.Count - 1];
            var appfurthest = false;

            // Walking back from the end, appfurthest turns true only if the last point is within
            // tolerance of the first, meaning the run returns to its start; such runs are passed
            // through TrimToSharpestBend first.
            for (int i = lpoints.Count - 1; i > 0; i--)
            {
                if (lpoints[i].DistanceTo(lpoints[0]) > tolerance)
                {
                    furthest = lpoints[i];
                    break;
                }
                appfurthest = true;
            }

            if (appfurthest) lpoints = TrimToSharpestBend(lpoints);

            var accepted = 0;

            reduced.Add(lpoints[0]);

            // Greedy growth: from the last accepted index, the segment end is pushed forward while
            // every skipped point stays within tolerance of the trial line, then the farthest good
            // end is kept and becomes the new anchor.
            for (int start = 1; start < lpoints.Count; start++)
            {
                // Points too close to the last kept point are skipped, but the final index is
                // never skipped, so the last point is always kept.
                while (lpoints[start].DistanceTo(reduced[reduced.Count - 1]) < tolerance)
                {
                    if (start == lpoints.Count - 1)
                    {
                        break;
                    }
                    start += 1;
                }

                for (int end = start + 1; end < lpoints.Count; end++)
                {
                    var attempt = new Line(lpoints[accepted], lpoints[end]);

                    straight = true;
                    for (int i = accepted + 1; i < end; i++)
                    {
                        // Here the trial line is infinite (false), unlike the finite chord used
                        // for three points.
                        if (attempt.ClosestPoint(lpoints[i], false).DistanceTo(lpoints[i]) > tolerance)
                        {
                            straight = false;
                            break;
                        }
                    }

                    if (!straight)
                    {
                        break;
                    }
                    start = end;
                }
                // Example, tolerance 0.1, points (0,0),(1,0),(2,0),(3,1): (0,0)-(2,0) covers
                // (1,0); (0,0)-(3,1) misses it by about 0.32, so (2,0) is kept, then (3,1), giving
                // (0,0),(2,0),(3,1).
                reduced.Add(lpoints[start]);
                accepted = start;
            }
            break;
        }
        return reduced;
    }


    internal static double PolylineHausdorffDistance(Polyline polyline0, Polyline polyline1, double tolerance)
    {
        double maxDist0, minDist1, t;
        // Only the maximum distance is used; t receives all the discarded parameters.
        if (Curve.GetDistancesBetweenCurves(
           new PolylineCurve(polyline0),
           new PolylineCurve(polyline1),
           tolerance, out maxDist0, out t, out t, out minDist1, out t, out t)
           )
        {
            return maxDist0;
        }
        // Fallback measures only from each vertex to the other polyline, in both directions, and
        // keeps the largest gap, so deviation between vertices is not sampled.
        double MaxDist = 0;
        foreach (var point in polyline0)
        {
            double newDist = polyline1.ClosestPoint(point).DistanceTo(point);
            MaxDist = (newDist > MaxDist) ? newDist : MaxDist;
        }
        foreach (var point1 in polyline1)
        {
            double newDist = polyline0.ClosestPoint(point1).DistanceTo(point1);
            MaxDist = (newDist > MaxDist) ? newDist : MaxDist;
        }
        return MaxDist;
    }

    internal static bool AreCurvesCoincident(Curve c, Curve crv, double tol, bool st)
    {
        var p = c.PointAtStart;
        // With st set and c open, a start meeting crv's end means the curves run opposite ways;
        // crv is reversed on a copy and compared again with st false, so this happens at most
        // once.
        if (st && p.DistanceTo(crv.PointAtEnd) < tol)
        {
            if (!c.IsClosed)
            {
                var rev = crv.DuplicateCurve();
                rev.Reverse();
                return AreCurvesCoincident(c, rev, tol, false);
            }
        }

        // Both corners of the accurate bounding boxes must agree within tol; this cheap test
        // rejects most non-matches early.
        var BBox = c.GetBoundingBox(true);
        var cbox = crv.GetBoundingBox(true);
        if (BBox.Min.DistanceTo(cbox.Min) > tol || BBox.Max.DistanceTo(cbox.Max) > tol)
            return false;

        if (c.TryGetPolyline(out Polyline p1) && crv.TryGetPolyline(out Polyline p2))
        {
            // Polylines must agree in vertex count and closure before any vertex comparison.
            if (p1.Count != p2.Count || p1.IsClosed != p2.IsClosed) return false;
            if (p1[0].DistanceTo(p2[0]) > tol)
            {
                // Closed polylines may start at a different vertex, so a start mismatch falls
                // through to the general distance test instead of failing.
                if (!p1.IsClosed) return false;
            }
            else
            {
                // Equal starts mean vertices are compared pairwise by index, and all must agree
                // within tol.
                for (int i = 1; i < p1.Count; i++)
                {
                    if (p1[i].DistanceTo(p2[i]) > tol) return false;
                }
                return true;
            }
        }

        // A failed distance computation counts as not coincident; otherwise the largest gap must
        // be under tol.
        if (!Curve.GetDistancesBetweenCurves(c, crv, tol, out double maxdist, out double maxA, out double maxB, out double mindist, out double minA, out double minB))
            return false;
        return maxdist < tol;
    }

    internal static bool ArePolylinesClose(Polyline polyline0, Polyline polyline1, double tolerance)
    {
        // Only vertices are tested, in both directions, and the first one beyond tolerance stops
        // the check.
        foreach (var point in polyline0)
        {
            if (polyline1.ClosestPoint(point).DistanceTo(point) > tolerance) return false;
        }
        foreach (var point1 in polyline1)
        {
            if (polyline0.ClosestPoint(point1).DistanceTo(point1) > tolerance) return false;
        }
        return true;
    }

    internal static Point3d ClosestPointOnPolyCurve(PolyCurve poly, Point3d probepoint, double tolerance)
    {
        double t = 0;
        // Returns Point3d.Unset when no closest parameter is found, so every caller checks IsValid
        // before measuring.
        if (poly.ClosestPoint(probepoint, out t))
        {
            var p = poly.PointAt(t);
            return p;
        }
        return Point3d.Unset;
    }

    internal static bool ArePolyCurvesMatch(PolyCurve polyA, PolyCurve polyB, double tolerance)
    {
        // Each segment of polyA is probed at its start, end and midpoint against polyB; a segment
        // that is neither linear nor an arc makes the curves not match.
        for (int i = 0; i < polyA.SegmentCount; i++)
        {
            var seg = polyA.SegmentCurve(i);
            if (seg.IsLinear(tolerance))
            {
                var t = ClosestPointOnPolyCurve(polyB, seg.PointAtStart, tolerance); //probe for a point on the other.
                if (!t.IsValid || t.DistanceTo(seg.PointAtStart) > tolerance)
                    return false;

                t = ClosestPointOnPolyCurve(polyB, seg.PointAtEnd, tolerance);
                if (!t.IsValid || t.DistanceTo(seg.PointAtEnd) > tolerance)
                    return false;

                // For a linear segment the midpoint is the endpoint average.
                var mid = (seg.PointAtStart + seg.PointAtEnd) / 2.0;
                t = ClosestPointOnPolyCurve(polyB, mid, tolerance);
                if (!t.IsValid || t.DistanceTo(mid) > tolerance)
                    return false;

            }
            else if (TryGetArc(seg, tolerance, out Arc arc))
            {
                // Arc segments are probed at their own start, end and midpoint, so the bulge side
                // is checked too.
                var t = ClosestPointOnPolyCurve(polyB, arc.StartPoint, tolerance);
                if (!t.IsValid || t.DistanceTo(arc.StartPoint) > tolerance)
                    return false;

                t = ClosestPointOnPolyCurve(polyB, arc.EndPoint, tolerance);
                if (!t.IsValid || t.DistanceTo(arc.EndPoint) > tolerance)
                    return false;

                t = ClosestPointOnPolyCurve(polyB, arc.MidPoint, tolerance);
                if (!t.IsValid || t.DistanceTo(arc.MidPoint) > tolerance)
                    return false;
            }
            else
            {
                return false;
            }
        }

        // The same probe runs from polyB to polyA, so extra geometry on either side is caught.
        for (int i = 0; i < polyB.SegmentCount; i++)
        {
            var seg = polyB.SegmentCurve(i);
            if (seg.IsLinear(tolerance))
            {
                var t = ClosestPointOnPolyCurve(polyA, seg.PointAtStart, tolerance); //probe for a point on the other.
                if (!t.IsValid || t.DistanceTo(seg.PointAtStart) > tolerance)
                    return false;

                t = ClosestPointOnPolyCurve(polyA, seg.PointAtEnd, tolerance);
                if (!t.IsValid || t.DistanceTo(seg.PointAtEnd) > tolerance)
                    return false;

                var mid = (seg.PointAtStart + seg.PointAtEnd) / 2.0;
                t = ClosestPointOnPolyCurve(polyA, mid, tolerance);
                if (!t.IsValid || t.DistanceTo(mid) > tolerance)
                    return false;
            }
            else if (TryGetArc(seg, tolerance, out Arc arc))
            {
                var t = ClosestPointOnPolyCurve(polyA, arc.StartPoint, tolerance);
                if (!t.IsValid || t.DistanceTo(arc.StartPoint) > tolerance)
                    return false;

                t = ClosestPointOnPolyCurve(polyA, arc.EndPoint, tolerance);
                if (!t.IsValid || t.DistanceTo(arc.EndPoint) > tolerance)
                    return false;

                t = ClosestPointOnPolyCurve(polyA, arc.MidPoint, tolerance);
                if (!t.IsValid || t.DistanceTo(arc.MidPoint) > tolerance)
                    return false;
            }
            else
            {
                return false;
            }
        }

        return true;
    }


    internal static double CurveHausdorffDistance(Curve c, Curve b, double tolerance)
    {
        if (Curve.GetDistancesBetweenCurves(c, b, tolerance, out double maxDist0, out double t0, out double t1, out double minDist1, out double s0, out double s1))
        {
            return maxDist0;
        }
        // With two polycurves, segments are matched by type; each segment of c can match at most
        // one segment of b, since matched ones are removed.
        if (c is PolyCurve polyC && b is PolyCurve polyB)
        {

            //per curve type:
            var MaxDistance = 0.0;

            var lines = new List<Line>();
            var arcs = new List<Arc>();
            var curves = new List<Curve>();

            for (int i = 0; i < polyC.SegmentCount; i++)
            {
                var seg = polyC.SegmentCurve(i);
                if (seg.IsLinear(tolerance))
                    lines.Add(new Line(seg.PointAtStart, seg.PointAtEnd));
                else if (TryGetArc(seg, tolerance, out Arc arc))
                    arcs.Add(arc);
                else
                    curves.Add(seg);
            }

            for (int j = 0; j < polyB.SegmentCount; j++)
            {
                var seg = polyB.SegmentCurve(j);
                var start = seg.PointAtStart;
                var end = seg.PointAtEnd;

                if (seg.IsLinear(tolerance))
                {
                    var match = false;
                    for (int k = 0; k < lines.Count; k++)
                    {
                        var candidateMatch = lines[k];

                        var FromDist = candidateMatch.From.DistanceTo(start);
                        var ToDist = candidateMatch.To.DistanceTo(end);
                        // Direction is swapped only when both ends miss; e.g. (0,0)-(10,0) against
                        // a segment from (10,0) to (0,0) gives 10 and 10, then 0 and 0 after
                        // swapping.
                        if (FromDist > tolerance && ToDist > tolerance)
                        {
                            FromDist = candidateMatch.From.DistanceTo(end);
                            ToDist = candidateMatch.To.DistanceTo(start);
                        }
                        if (FromDist < tolerance && ToDist < tolerance)
                        {
                            MaxDistance = Math.Max(ToDist, Math.Max(FromDist, MaxDistance));
                            lines.RemoveAt(k);
                            match = true;
                            break;
                        }
                    }
                    // Any unmatched segment returns Double.MaxValue, which is larger than any
                    // tolerance.
                    if (!match)
                        return Double.MaxValue;
                }
                else if (TryGetArc(seg, tolerance, out Arc segArc))
                {
                    var match = false;
                    for (int l = 0; l < arcs.Count; l++)
                    {
                        var candidateMatch = arcs[l];
                        var FromDist = candidateMatch.StartPoint.DistanceTo(start);
                        var ToDist = candidateMatch.EndPoint.DistanceTo(end);
                        if (FromDist > tolerance && ToDist > tolerance)
                        {
                            FromDist = candidateMatch.StartPoint.DistanceTo(end);
                            ToDist = candidateMatch.EndPoint.DistanceTo(start);
                        }
                        if (FromDist < tolerance && ToDist < tolerance)
                        {
                            // Arcs sharing endpoints can still bulge opposite ways, so their
                            // midpoints must agree too.
                            var midDist = candidateMatch.MidPoint.DistanceTo(segArc.MidPoint);
                            if (midDist < tolerance)
                            {
                                MaxDistance = Math.Max(midDist, Math.Max(ToDist, Math.Max(FromDist, MaxDistance)));
                                arcs.RemoveAt(l);
                                match = true;
                                break;
                            }
                        }
                    }
                    if (!match)
                        return Double.MaxValue;
                }
                else
                {
                    var match = false;
                    for (int m = 0; m < curves.Count; m++)
                    {
                        // Other segments are compared recursively; their distance decides the
                        // match but is not added to MaxDistance.
                        if (CurveHausdorffDistance(seg, curves[m], tolerance) < tolerance)
                        {
                            match = true;
                            curves.RemoveAt(m);
                            break;
                        }
                    }
                    if (!match)
                        return Double.MaxValue;
                }
            }
            return MaxDistance;
        }
        else
        {
            var polylineA = new Polyline();
            var polylineB = new Polyline();
            if (c.TryGetPolyline(out polylineA) &&
               b.TryGetPolyline(out polylineB))
            {
                // When both curves convert to polylines, the polyline measure is used.
                return PolylineHausdorffDistance(polylineA, polylineB, tolerance);
            }
            else
            {
                // Last resort: endpoints and points at equal domain fractions are paired, so the
                // result depends on how both curves are parameterized.
                var strtdist = c.PointAtStart.DistanceTo(b.PointAtStart);
                strtdist = Math.Max(c.PointAtEnd.DistanceTo(b.PointAtEnd), strtdist);

                var p = 20;
                var tc = (c.Domain.Max - c.Domain.Min) / p;
                var tb = (b.Domain.Max - b.Domain.Min) / p;

                // With p = 20, i runs from 1 to 18, sampling fractions 0.05 through 0.90 of each
                // domain.
                for (int i = 1; i < p - 1; i++)
                {
                    double test;

                    var cp = c.PointAt(c.Domain.Min + tc * i);
                    var bp = b.PointAt(b.Domain.Min + tb * i);
                    test = cp.DistanceTo(bp);
                    strtdist = Math.Max(test, strtdist);
                }
                return strtdist;
            }
        }
    }

    internal static bool HasValidKnotVector(NurbsCurve crv)
    {
        // Rhino stores CV count plus degree minus 1 knots; e.g. degree 3 with 7 points needs 9
        // knots.
        var n = crv.Knots.Count == crv.Points.Count + crv.Degree - 1;
        if (n)
        {
            var periodic = crv.IsPeriodic;
            if (periodic)
            {
                // For periodic curves every span is compared with the first one. A span differing
                // from it by more than 1% of its length fails.
                var pattern = crv.Knots[1] - crv.Knots[0];
                var knotsn = crv.Knots.Count;
                var pMeshd = pattern / 100;
                for (var i = 2; i < knotsn; i++)
                    if (Math.Abs(crv.Knots[i] - crv.Knots[i - 1] - pattern) > pMeshd)
                        return false;

            }
            else
            {
                // Non-periodic curves must be clamped: the first and last knot values each repeat
                // exactly degree times.
                if (crv.Knots.KnotMultiplicity(0) != crv.Degree) return false;
                if (crv.Knots.KnotMultiplicity(crv.Knots.Count - 1) != crv.Degree) return false;

                // Interior spans must match the first one within 1%. Example: knots
                // 0,0,0,1,2,3,4,4,4 at degree 3 give pattern 1, knotsn 7, and i from 4 to 6 checks
                // spans 1,1,1, so the result is true.
                var pattern = crv.Knots[crv.Degree] - crv.Knots[crv.Degree - 1];
                var knotsn = crv.Knots.Count - crv.Degree + 1;
                var pMeshd = pattern / 100;

                for (var i = crv.Degree + 1; i < knotsn; i++)
                    if (Math.Abs(crv.Knots[i] - crv.Knots[i - 1] - pattern) > pMeshd)
                        return false;
            }
        }
        // True only when the count check passed and no span check returned false.
        return n;
    }

    /// <summary>
    /// Fits a rectangle to a closed four-segment polyline lying in the world XY plane
    /// </summary>
    /// <param name="p"> The Polyline to fit the rectangle to </param>
    /// <param name="tolerance"> The allowed deviation of the polyline from the rectangle </param>
    /// <returns> The rectangle, or Rectangle3d.Unset when the polyline is no such rectangle </returns>
    internal static Rectangle3d FitRectangleToPolyline(Polyline p, double tolerance)
    {
        if (p.IsClosed && p.SegmentCount == 4)
        {
            // Besides fit error, the plane origin must lie near Z = 0 and its normal must be
            // parallel or antiparallel to world Z within the given angle in radians; a nonzero
            // IsParallelTo result accepts both.
            if (Rectangle3d.CreateFromPolyline(p, out var error, out var normdeviation) is var pl && pl.IsValid && error < tolerance && Math.Abs(pl.Plane.OriginZ) < tolerance && pl.Plane.ZAxis.IsParallelTo(Vector3d.ZAxis, 0.0017453292519943296) != 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    var corner = pl.Corner(i);
                    // Every fitted corner must have a polyline vertex within tolerance, using the
                    // nearest vertex index.
                    if (p[p.ClosestIndex(corner)].DistanceTo(corner) > tolerance) return Rectangle3d.Unset;
                }
                return pl;
            }
        }
        return Rectangle3d.Unset;
    }
    /// <summary>
    /// Fits a rectangle to a closed four-segment polyline
    /// </summary>
    /// <param name="p"> The Polyline to fit the rectangle to </param>
    /// <param name="tolerance"> The allowed deviation of the polyline from the rectangle </param>
    /// <returns> The rectangle, or Rectangle3d.Unset when the polyline is no such rectangle </returns>
    internal static Rectangle3d FitAxisRectangleToPolyline(Polyline p, double tolerance)
    {
        if (p.IsClosed && p.SegmentCount == 4)
        {
            // Same test as FitRectangleToPolyline, but with no condition on the plane's position
            // or orientation.
            if (Rectangle3d.CreateFromPolyline(p, out var error, out var normdeviation) is var pl && pl.IsValid && error < tolerance)
            {
                for (int i = 0; i < 4; i++)
                {
                    var corner = pl.Corner(i);
                    if (p[p.ClosestIndex(corner)].DistanceTo(corner) > tolerance) return Rectangle3d.Unset;
                }
                return pl;
            }
        }
        return Rectangle3d.Unset;
    }
}
