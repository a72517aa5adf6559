/*
 * Static helpers that compare, simplify and classify Rhino lines, polylines and curves within a
 * tolerance. Pairs of lines are trimmed so they meet, line lists are deduplicated and joined into
 * polylines, and point sequences are thinned to fewer vertices where the dropped points lie within
 * a deviation. The comparison methods (isSimilar, isCoincident, getMaxDist) first try a polyline
 * conversion or Rhino's curve distance routine, then fall back to checking sample points. The
 * PolyCurve versions work segment by segment, sorting each segment into line, arc (via TryGetArc)
 * or other curve. The rectangle and plane helpers recognise closed four-segment polylines and
 * choose a plane normal from which side of the curve a test point lies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Geometry.Intersect;
using Rhino;
using Rhino.Collections;

namespace ZenviNia.Geometry
{
    #region Static Class
    static partial class Curves
    {
        /// <summary>
        /// Returns the two lines adjusted so they share an endpoint, or unchanged when no joining
        /// case applies. closestEnd1 and closestEnd2 are line1's ends projected onto the infinite
        /// line through line2. If the two projections land within tol of each other, line1 is short
        /// or nearly perpendicular to line2, so nothing is changed.
        /// </summary>
        private static Tuple<Line, Line> simplifyLines(Line line1, Line line2, double tol)
        {
            Point3d closestEnd1 = line2.ClosestPoint(line1.From, true);
            Point3d closestEnd2 = line2.ClosestPoint(line1.To, true);
            if (closestEnd1.DistanceTo(closestEnd2) < tol)
                return new Tuple<Line, Line>(line1, line2);

            // line1.From lies on line2's infinite line. If line1.To does too, the lines are
            // collinear, and line1 comes back as Line.Unset so that only line2 is kept.
            if (closestEnd1.DistanceTo(line1.From) < tol)
            {
                if (closestEnd2.DistanceTo(line1.To) < tol)
                    return new Tuple<Line, Line>(Line.Unset, line2);

                // Both lines are cut at the average of line1.From and whichever end of line2 is
                // nearer line1.To. For example, with line2 (0,0)-(10,0) and line1 (9.9,0)-(9.9,5),
                // mid is (9.95,0), giving (9.95,0)-(9.9,5) and (0,0)-(9.95,0).
                if (line1.To.DistanceTo(line2.To) < line1.To.DistanceTo(line2.From))
                {
                    Point3d mid = (line2.To + line1.From) / 2;
                    return new Tuple<Line, Line>(new Line(mid, line1.To), new Line(line2.From, mid));
                }
                else
                {
                    Point3d mid = (line2.From + line1.From) / 2;
                    return new Tuple<Line, Line>(new Line(mid, line1.To), new Line(mid, line2.To));
                }
            }
            else if (closestEnd2.DistanceTo(line1.To) < tol)
            {
                if (line1.From.DistanceTo(line2.To) < line1.From.DistanceTo(line2.From))
                {
                    Point3d mid = (line1.To + line2.To) / 2;
                    return new Tuple<Line, Line>(new Line(line1.From, mid), new Line(line2.From, mid));
                }
                else
                {
                    Point3d mid = (line1.To + line2.From) / 2;
                    return new Tuple<Line, Line>(new Line(line1.From, mid), new Line(mid, line2.To));
                }
            }

            // With finiteSegments true, Rhino accepts only closest points that lie on both
            // segments and are within tol of each other, so only lines that cross or nearly cross
            // get past this point.
            double num1 = 0;
            double num2 = 0;
            if (Rhino.Geometry.Intersect.Intersection.LineLine(line1, line2, out num1, out num2, tol, true))
            {
                // At the crossing, each line keeps the end farther from mid and loses its shorter
                // tail. For example, if mid is nearer line1.To, line1 becomes From-mid.
                Point3d mid = line1.PointAt(num1);
                if (mid.DistanceTo(line1.To) < mid.DistanceTo(line1.From))
                {
                    if (mid.DistanceTo(line2.To) < mid.DistanceTo(line2.From))
                        return new Tuple<Line, Line>(new Line(line1.From, mid), new Line(line2.From, mid));
                    return new Tuple<Line, Line>(new Line(line1.From, mid), new Line(mid, line2.To));
                }
                else if (mid.DistanceTo(line2.To) < mid.DistanceTo(line2.From))
                    return new Tuple<Line, Line>(new Line(mid, line1.To), new Line(line2.From, mid));
                else
                    return new Tuple<Line, Line>(new Line(mid, line1.To), new Line(mid, line2.To));
            }

            // The lines neither touch end to line nor cross within tol, so both are returned as
            // given.
            return new Tuple<Line, Line>(line1, line2);
        }
        /// <summary>
        /// Returns null, not an empty list, when nothing joins, when any joined curve is not a
        /// polyline, or when an exception is thrown. tol is passed only to removeDuplicates.
        /// JoinCurves is called without a tolerance, so joining uses its own default.
        /// </summary>
        internal static List<Polyline> tryJoin(List<Line> lines, double tol)
        {
            List<Line> unique = Curves.removeDuplicates(lines, tol);
            List<Polyline> polys = new List<Polyline>();
            try
            {
                Curve[] arr = Curve.JoinCurves(unique.Select(x => new LineCurve(x)));
                if (arr == null || arr.Length == 0)
                    return null;
                foreach (Curve crv in arr)
                {
                    Polyline pl = new Polyline();
                    // A single joined curve that is not a polyline makes the whole result null,
                    // even if the other curves converted.
                    if (crv.TryGetPolyline(out pl))
                        polys.Add(pl);
                    else
                        return null;
                }
                return polys;
            }
            catch (Exception ) { }
            return null;     
        }
        /// <summary>
        /// Builds the box from the polyline's vertices expressed in pln's local coordinates, so the
        /// box is aligned to that plane. Vertices that fail to remap are skipped. With no vertices
        /// the result stays BoundingBox.Empty, which is not valid.
        /// </summary>
        internal static BoundingBox getBoundingBox(Polyline pl, Plane pln)
        {
            BoundingBox bb = BoundingBox.Empty;
            Point3d pt = Point3d.Unset;
            foreach (Point3d pt1 in pl)
                if (pln.RemapToPlaneSpace(pt1, out pt))
                    bb.Union(pt);
            return bb;
        }
        /// <summary>
        /// Thins a point sequence so that dropped points lie within dev of the kept segments. Two
        /// points are copied as they are. Three points become the outer pair if the middle point is
        /// within dev of their segment. A sequence that stays within dev of one straight line
        /// becomes a single segment. Any other sequence is reduced greedily.
        /// </summary>
        internal static Polyline simplifyPolyline(IEnumerable<Point3d> polyline, double dev)
        {
            Point3d start;
            Polyline pl = new Polyline(polyline), ret = new Polyline();
            if (pl.Count == 2)
            {
                ret.Add(pl[0]);
                ret.Add(pl[1]);
                return ret;
            }
            if (pl.Count == 3)
            {
                Line line = new Line(pl[0], pl[2]);
                if (line.ClosestPoint(pl[1], true).DistanceTo(pl[1]) > dev)
                    return pl;
                ret.Add(pl[0]);
                ret.Add(pl[2]);
                return ret;
            }
            start = pl[0];
            // end is the input point farthest from the first point, so start-end spans the whole
            // set when the points are nearly collinear.
            Point3d end = polyline.OrderByDescending(x => x.DistanceTo(start)).First();
            Line ln = new Line(start, end);
            double min = 1, max = 0;
            bool found = true;
            for (int p = 0; p < pl.Count; p++)
            {
                // ClosestParameter treats the line as infinite, so t can fall below 0 or above 1
                // for points beyond start or end. min and max keep the extreme projections. The
                // first point has t = 0, which sets min to 0.
                double t = ln.ClosestParameter(pl[p]);
                if (pl[p].DistanceTo(ln.PointAt(t)) > dev)
                {
                    found = false;
                    break;
                }
                if (t < min)
                    min = t;
                else if (t > max)
                    max = t;
            }
            // Every point was within dev of the line, so the result runs between the extreme
            // projections. For example, points (0,0),(5,0.01),(10,0),(3,0) with dev 0.1 give t
            // values 0, 0.5, 1, 0.3 and the segment (0,0)-(10,0).
            if (found)
            {
                Polyline temp = new Polyline();
                temp.Add(ln.PointAt(min));
                temp.Add(ln.PointAt(max));
                return temp;
            }
            Point3d last = pl[pl.Count - 1];
            bool iterate = false;
            // The scan stops at once if the last vertex is more than dev from the first. iterate
            // therefore ends true only when the sequence returns to its start, and only then are
            // the points passed to shiftClosedEndPoint.
            for (int p = pl.Count - 1; p > 0; p--)
                if (pl[p].DistanceTo(pl[0]) > dev)
                {
                    last = pl[p];
                    break;
                }
                else
                    iterate = true;
            if (iterate)
                pl = shiftClosedEndPoint(pl);
            // i1 is the index of the last kept vertex and i2 is the index of the candidate for the
            // next one. Each pass of the outer loop adds one vertex to ret.
            int i1 = 0, i2 = 1;
            ret.Add(pl[0]);
            while (i2 < pl.Count)
            {
                // Skips vertices within dev of the last kept point but never moves past the final
                // index, so i2 always stays a valid index.
                while (pl[i2].DistanceTo(ret[ret.Count - 1]) < dev)
                    if (i2 == pl.Count - 1)
                        break;
                    else
                        i2++;
                // Pushes i2 forward while every vertex strictly between i1 and p lies within dev
                // of the infinite line through pl[i1] and pl[p]. For example,
                // (0,0),(1,0.01),(2,0),(3,1) with dev 0.1 extends to (2,0), then stops because
                // (1,0.01) is about 0.31 from the line to (3,1). The result is (0,0),(2,0),(3,1).
                for (int p = i2 + 1; p < pl.Count; p++)
                {
                    Line temp = new Line(pl[i1], pl[p]);
                    found = true;
                    for (int q = i1 + 1; q < p; q++)
                    {
                        if (temp.ClosestPoint(pl[q], false).DistanceTo(pl[q]) > dev)
                        {
                            found = false;
                            break;
                        }
                    }
                    if (!found)
                        break;
                    i2 = p;
                }
                ret.Add(pl[i2]);
                i1 = i2;
                i2 = i2 + 1;
            }
            return ret;
        }
        /// <summary>
        /// Decides whether two curves have nearly the same shape. When checkReverse is set, a open,
        /// and a's start lies near b's end, the test is re-run once on a reversed copy of b,
        /// passing false so the recursion cannot repeat.
        /// </summary>
        internal static bool isSimilar(Curve a, Curve b, double tol, bool checkReverse)
        {
            if (checkReverse && a.PointAtStart.DistanceTo(b.PointAtEnd) < tol && !a.IsClosed)
            {
                Curve temp = b.DuplicateCurve();
                temp.Reverse();
                return isSimilar(a, temp, tol, false);
            }
            // A cheap first rejection: both corners of the exact bounding boxes must agree within
            // tol.
            BoundingBox bbA = a.GetBoundingBox(true), bbB = b.GetBoundingBox(true);
            if (bbA.Min.DistanceTo(bbB.Min) > tol || bbA.Max.DistanceTo(bbB.Max) > tol)
                return false;
            Polyline plA, plB;
            if (a.TryGetPolyline(out plA) && b.TryGetPolyline(out plB))
            {
                // Polylines must match in vertex count and closure. If the first vertices agree,
                // the remaining vertices are compared pair by pair and that result is final.
                if (plA.Count != plB.Count || plA.IsClosed != plB.IsClosed)
                    return false;
                if (plA[0].DistanceTo(plB[0]) > tol)
                {//see if 1 is closed
                    // Closed polylines whose first vertices differ may start at different places
                    // on the same loop, so they go on to the distance test below instead of being
                    // rejected.
                    if (!plA.IsClosed)
                        return false;
                }
                else
                {
                    for (int x = 1; x < plA.Count; x++)
                        if (plA[x].DistanceTo(plB[x]) > tol)
                            return false;
                    return true;
                }
            }
            double t0 = 0, t1 = 0, t2 = 0, t3 = 0, d0 = 0, d1 = 0;
            // d0 receives the maximum distance between the curves. The curves are similar only if
            // that maximum is under tol. If Rhino cannot compute the distances, the result is
            // false.
            if (Curve.GetDistancesBetweenCurves(a, b, tol, out d0, out t0, out t1, out d1, out t2, out t3))
                if (d0 < tol)
                    return true;
            return false;
        }
        /// <summary>
        /// Tests only vertices in both directions: each vertex of one polyline must be within tol
        /// of the other polyline. Points between vertices are not sampled.
        /// </summary>
        internal static bool isCoincident(Polyline first, Polyline second, double tol)
        {
            foreach (Point3d pt in first)
                if (second.ClosestPoint(pt).DistanceTo(pt) > tol)
                    return false;
            foreach (Point3d pt in second)
                if (first.ClosestPoint(pt).DistanceTo(pt) > tol)
                    return false;
            return true;
        }
        /// <summary>
        /// Returns Point3d.Unset when no closest point is found. Callers check IsValid before using
        /// the distance.
        /// </summary>
        internal static Point3d ClosestPoint(PolyCurve pc, Point3d pt, double tol)
        {
            double par = 0;
            if (pc.ClosestPoint(pt, out par))
                return pc.PointAt(par);
            return Point3d.Unset;
        }
        /// <summary>
        /// Each segment of one curve is sampled at its start, end and midpoint, and each sample
        /// must be within tol of the other curve. This is done first one way and then the other. A
        /// segment that is neither linear nor accepted by TryGetArc makes the result false.
        /// </summary>
        internal static bool isCoincident(PolyCurve first, PolyCurve second, double tol)
        {
            for (int count = 0; count < first.SegmentCount; count++)
            {
                Curve seg = first.SegmentCurve(count);
                if (seg.IsLinear(tol))
                {
                    Point3d pt = ClosestPoint(second, seg.PointAtStart, tol);
                    if (!pt.IsValid || pt.DistanceTo(seg.PointAtStart) > tol)
                        return false;
                    pt= ClosestPoint(second, seg.PointAtEnd, tol);
                    if (!pt.IsValid || pt.DistanceTo(seg.PointAtEnd) > tol)
                        return false;
                    Point3d start = seg.PointAtStart, end = seg.PointAtEnd;
                    // For a linear segment the midpoint is the average of its ends, so it always
                    // lies on the segment.
                    Point3d mid = (start + end) / 2;
                    pt = ClosestPoint(second, mid, tol);
                    if (!pt.IsValid || pt.DistanceTo(mid) > tol)
                        return false;
                }
                else
                {
                    Arc a = Arc.Unset;
                    if (TryGetArc(seg, tol, out a))
                    {
                        Point3d pt = ClosestPoint(second, a.StartPoint, tol);
                        if (!pt.IsValid || pt.DistanceTo(a.StartPoint) > tol)
                            return false;
                        pt = ClosestPoint(second, a.EndPoint, tol);
                        if (!pt.IsValid || pt.DistanceTo(a.EndPoint) > tol)
                            return false;
                        pt = ClosestPoint(second, a.MidPoint, tol);
                        if (!pt.IsValid || pt.DistanceTo(a.MidPoint) > tol)
                            return false;
                    }
                    else
                        return false;
                }
            }
            // The same checks are repeated from second to first, so a part of second lying away
            // from first is also caught.
            for (int count = 0; count < second.SegmentCount; count++)
            {
                Curve seg = second.SegmentCurve(count);
                if (seg.IsLinear(tol))
                {
                    Point3d pt = ClosestPoint(first, seg.PointAtStart, tol);
                    if (!pt.IsValid || pt.DistanceTo(seg.PointAtStart) > tol)
                        return false;
                    pt = ClosestPoint(first, seg.PointAtEnd, tol);
                    if (!pt.IsValid || pt.DistanceTo(seg.PointAtEnd) > tol)
                        return false;
                    Point3d start = seg.PointAtStart, end = seg.PointAtEnd;
                    Point3d mid = (start + end) / 2;
                    pt = ClosestPoint(first, mid, tol);
                    if (!pt.IsValid || pt.DistanceTo(mid) > tol)
                        return false;
                }
                else
                {
                    Arc a = Arc.Unset;
                    if (TryGetArc(seg, tol, out a))
                    {
                        Point3d pt = ClosestPoint(first, a.StartPoint, tol);
                        if (!pt.IsValid || pt.DistanceTo(a.StartPoint) > tol)
                            return false;
                        pt = ClosestPoint(first, a.EndPoint, tol);
                        if (!pt.IsValid || pt.DistanceTo(a.EndPoint) > tol)
                            return false;
                        pt = ClosestPoint(first, a.MidPoint, tol);
                        if (!pt.IsValid || pt.DistanceTo(a.MidPoint) > tol)
                            return false;
                    }
                    else
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Prefers the maximum distance from GetDistancesBetweenCurves. If that fails, returns the
        /// largest distance from any vertex of one polyline to the other polyline, measured both
        /// ways.
        /// </summary>
        internal static double getMaxDist(Polyline first, Polyline second, double tol)
        {
            double dist = 0, t0 = 0, t1 = 0, t2 = 0, t3 = 0, t4 = 0, t5 = 0;
            if (Curve.GetDistancesBetweenCurves(new PolylineCurve(first), new PolylineCurve(second), tol, out dist, out t0, out t1, out t2, out t3, out t4, out t5))
                return dist;
            double max = 0;
            foreach (Point3d pt in first)
            {
                double d = second.ClosestPoint(pt).DistanceTo(pt);
                max = Math.Max(d, max);
            }
            foreach (Point3d pt in second)
            {
                double d = first.ClosestPoint(pt).DistanceTo(pt);
                max = Math.Max(d, max);
            }
            return max;
        }
        /// <summary>
        /// Measures how far apart two curves are. double.MaxValue is returned when PolyCurve
        /// segments cannot be paired. Order of attempts: Rhino's distance routine, then segment
        /// matching for two PolyCurves, then the polyline overload, then sampling at matching
        /// parameters.
        /// </summary>
        internal static double getMaxDist(Curve first, Curve second, double tol)
        {
            double dist = 0, maxDist = 0, t0 = 0, t1 = 0, t2 = 0, t3 = 0, t4 = 0, t5 = 0;
            if (Curve.GetDistancesBetweenCurves(first, second, tol, out maxDist, out t0, out t1, out t2, out t3, out t4, out t5))
                return maxDist;
            PolyCurve pcA = first as PolyCurve, pcB = second  as PolyCurve;
            if (pcA != null && pcB != null)
            {
                List<Line> liA = new List<Line>();
                List<Arc> arA = new List<Arc>();
                List<Curve> crvs = new List<Curve>();
                // first's segments are sorted into lines, arcs and other curves, so that each
                // segment of second is compared only with unused segments of the same kind.
                for (int count = 0; count < pcA.SegmentCount; count++)
                {
                    Curve seg = pcA.SegmentCurve(count);
                    if (seg.IsLinear(tol))
                        liA.Add(new Line(seg.PointAtStart, seg.PointAtEnd));
                    else
                    {
                        Arc a = Arc.Unset;
                        if (TryGetArc(seg, tol, out a))
                            arA.Add(a);
                        else
                            crvs.Add(seg);
                    }
                }
                for (int count = 0; count < pcB.SegmentCount; count++)
                {
                    Curve seg = pcB.SegmentCurve(count);
                    Point3d plt0 = seg.PointAtStart, plt1 = seg.PointAtEnd;
                    if (seg.IsLinear(tol))
                    {
                        bool found = false;
                        for(int l =0; l < liA.Count;l++)
                        {
                            Line ln = liA[l];
                            double d0 = ln.From.DistanceTo(plt0);
                            double d1 = ln.To.DistanceTo(plt1);
                            // Ends are compared in the same direction first. If both pairs are far
                            // apart, the comparison is repeated with the direction flipped, so
                            // reversed segments still match. The same check is used for arcs
                            // below.
                            if (d0 > tol && d1 > tol)
                            {
                                d0 = ln.From.DistanceTo(plt1);
                                d1 = ln.To.DistanceTo(plt0);
                            }
                            if (d0 < tol && d1 < tol)
                            {
                                dist = Math.Max(d1, Math.Max(d0, dist));
                                // A matched segment is removed so it cannot pair with a second
                                // segment. dist keeps the largest endpoint deviation seen.
                                liA.RemoveAt(l);
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                            return double.MaxValue;
                    }
                    else
                    {
                        Arc a0 = Arc.Unset;
                        if(TryGetArc(seg, tol, out a0))
                        {
                            bool found = false;
                            for (int l = 0; l < arA.Count; l++)
                            {
                                Arc a1 = arA[l];
                                double d0 = a1.StartPoint.DistanceTo(plt0);
                                double d1 = a1.EndPoint.DistanceTo(plt1);
                                if (d0 > tol && d1 > tol)
                                {
                                    d0 = a1.StartPoint.DistanceTo(plt1);
                                    d1 = a1.EndPoint.DistanceTo(plt0);
                                }
                                if (d0 < tol && d1 < tol)
                                {
                                   // Arcs whose ends agree must also agree at their midpoints, so
                                   // that an arc is not matched with the opposite arc of the same
                                   // circle.
                                   double dm= a1.MidPoint.DistanceTo(a0.MidPoint);
                                    if (dm < tol)
                                    {
                                        dist = Math.Max(dm, Math.Max(d1, Math.Max(d0, dist)));
                                        arA.RemoveAt(l);
                                        found = true;
                                        break;
                                    }
                                }
                            }
                            if (!found)
                                return double.MaxValue;
                        }
                        else
                        {
                            bool found = false;
                            for (int l = 0; l < crvs.Count; l++)
                                if (getMaxDist(seg, crvs[l], tol) < tol)
                                {
                                    found = true;
                                    crvs.RemoveAt(l);
                                    break;
                                }
                            if (!found)
                                return double.MaxValue;
                        }
                    }
                }
                return dist;
            }
            Polyline pA = null, pB = null;
            if (first.TryGetPolyline(out pA) && second.TryGetPolyline(out pB))
            {
                return getMaxDist(pA, pB, tol);
            }            
            // Last resort: compares points at the same fraction of each curve's domain. Because
            // the test uses parameters and not arc length, curves with uneven parameterisation can
            // report a large distance even when their shapes match.
            dist = first.PointAtStart.DistanceTo(second.PointAtStart);
            dist = Math.Max(first.PointAtEnd.DistanceTo(second.PointAtEnd), dist);
            int iter = 20;
            double incr0 = (first.Domain.Max - first.Domain.Min) / iter;
            double incr1 = (second.Domain.Max - second.Domain.Min) / iter;
            // a runs from 1 to iter - 2, giving 18 interior samples. For example, with domains
            // [0,1] and [0,10], a = 3 compares first.PointAt(0.15) with second.PointAt(1.5).
            for (int a = 1; a < iter - 1; a++)
            {
                Point3d pt0 = first.PointAt(first.Domain.Min + (incr0 * a));
                Point3d pt1 = second.PointAt(second.Domain.Min + (incr1 * a));
                dist = Math.Max(pt0.DistanceTo(pt1), dist);
            }
            return dist;
        }
        /// <summary>
        /// Checks for equal knot spacing, with each span allowed to differ from the reference span
        /// by 1% of it. In Rhino's knot list, which has no end knots beyond the degree, the count
        /// must be points + degree - 1.
        /// </summary>
        internal static bool isNurbUniform(NurbsCurve nc)
        {
            if (nc.Knots.Count != nc.Points.Count + nc.Degree - 1)
                return false;
            if (nc.IsPeriodic)
            {
                // Periodic curves: every span must match the first span.
                double baseVal = nc.Knots[1] - nc.Knots[0];
                int count = nc.Knots.Count;
                double tol = baseVal / 100;
                for (int t = 2; t < count; t++)
                    if (Math.Abs(nc.Knots[t] - nc.Knots[t - 1] - baseVal) > tol)
                        return false;
            }
            else
            {
                // Non-periodic curves must be clamped, so the first and last knots repeat degree
                // times. Only the interior spans are then compared. For example, degree 3 with
                // knots 0,0,0,1,2,3,4,4,4 gives baseVal 1, and t runs from 4 to 6 while count is
                // 7.
                if (nc.Knots.KnotMultiplicity(0) != nc.Degree)
                    return false;
                if (nc.Knots.KnotMultiplicity(nc.Knots.Count - 1) != nc.Degree)
                    return false;
                double baseVal = nc.Knots[nc.Degree] - nc.Knots[nc.Degree - 1];
                int count = nc.Knots.Count - nc.Degree + 1;
                double tol = baseVal / 100;
                for (int t = nc.Degree + 1; t < count; t++)
                    if (Math.Abs(nc.Knots[t] - nc.Knots[t - 1] - baseVal) > tol)
                        return false;
            }
            return true;
        }
        /// <summary>
        /// Returns Rectangle3d.Unset unless the closed four-segment polyline fits a rectangle
        /// within tol. That rectangle's plane origin must also have Z within tol of zero, and its
        /// normal must be parallel or antiparallel to world Z within 0.1 degree. Callers test
        /// IsValid.
        /// </summary>
        internal static Rectangle3d IsXYRectangle(Polyline pl, double tol)
        {
            if (pl.IsClosed && pl.SegmentCount == 4)
            {
                double dev1 = 0, dev2 = 0;
                Rectangle3d rect = Rectangle3d.CreateFromPolyline(pl, out dev1, out dev2);
                if (rect.IsValid && dev1 < tol && Math.Abs(rect.Plane.OriginZ) < tol && rect.Plane.ZAxis.IsParallelTo(Vector3d.ZAxis, 0.0017453292519943296) != 0)
                {
                    // Each fitted corner must lie within tol of one of the polyline's vertices, so
                    // the fit cannot hide a shifted or skewed vertex.
                    for (int count = 0; count < 4; count++)
                    {
                        Point3d pt = rect.Corner(count);
                        if (pl[pl.ClosestIndex(pt)].DistanceTo(pt) > tol)
                            return Rectangle3d.Unset;
                    }
                    return rect;
                }
            }
            return Rectangle3d.Unset;
        }
        /// <summary>
        /// Works the same way as IsXYRectangle but does not check the plane's height or
        /// orientation, so it accepts rectangles in any plane.
        /// </summary>
        internal static Rectangle3d IsRectangle(Polyline pl, double tol)
        {
            if (pl.IsClosed && pl.SegmentCount == 4)
            {
                double dev1 = 0, dev2 = 0;
                Rectangle3d rect = Rectangle3d.CreateFromPolyline(pl, out dev1, out dev2);
                if (rect.IsValid && dev1 < tol)
                {
                    for (int count = 0; count < 4; count++)
                    {
                        Point3d pt = rect.Corner(count);
                        if (pl[pl.ClosestIndex(pt)].DistanceTo(pt) > tol)
                            return Rectangle3d.Unset;
                    }
                    return rect;
                }
            }
            return Rectangle3d.Unset;
        }
        /// <summary>
        /// Finds the curve's plane and, for PolyCurves, flips it so that the curve runs
        /// counterclockwise about the returned Z axis. A PolylineCurve gets its plane from
        /// isPlanar, and an ArcCurve from its start, start tangent and mid point. If none of these
        /// branches returns, result from TryGetPlane is returned after a message is printed.
        /// </summary>
        internal static Plane getPlane(Curve crv, double tol, double angTol)
        {
            Plane result = Plane.Unset;
            if (crv.TryGetPlane(out result, tol))
            {
                PolyCurve pc = crv as PolyCurve;
                if (pc != null)
                {
                    pc = pc.DuplicatePolyCurve();
                    pc.RemoveNesting();
                    // minLen becomes half the shortest length among the segments other than the
                    // last. The whole length is the starting value. Half of this length is stepped
                    // along both edges that meet at a vertex.
                    double minLen =pc.GetLength();
                    for (int count = 0; count < pc.SegmentCount - 1; count++)
                        minLen = Math.Min(pc.SegmentCurve(count).GetLength(), minLen);
                    minLen /= 2;
                    // rev walks backward along the segment that ends at the current segment's
                    // start. For the first segment that is the reversed last segment, which meets
                    // it at the curve's start when the curve is closed.
                    Curve rev = pc.SegmentCurve(pc.SegmentCount - 1).DuplicateCurve();
                    rev.Reverse();
                    for (int count = 0; count < pc.SegmentCount - 1; count++)
                    {
                        Curve seg = pc.SegmentCurve(count).DuplicateCurve();
                        double[] pars = seg.DivideByLength(minLen, false);
                        double[] parsRev = rev.DivideByLength(minLen, false);
                        if (pars != null && parsRev != null && pars.Length > 0 && parsRev.Length > 0)
                        {
                            Point3d pt0 = seg.PointAt(pars[0]);
                            Point3d pt1 = rev.PointAt(parsRev[0]);
                            // pt is the average of two points, one minLen along each edge from the
                            // shared vertex, so it lies on one side of the corner. The Contains
                            // test tells which side that is.
                            Point3d pt = new Point3d((pt0.X + pt1.X) / 2, (pt0.Y + pt1.Y) / 2, (pt0.Z + pt1.Z) / 2);
                            PointContainment pc0 = crv.Contains(pt, result, tol);
                            Vector3d v0 = seg.TangentAt(pars[0]), v1 = pt - pt0;
                            v0.Unitize();
                            v1.Unitize();
                            Vector3d v2 = Vector3d.CrossProduct(v0, v1);
                            // v2 = tangent × (direction to pt). If pt is inside and v2 points
                            // along Z, the inside is on the left of the direction of travel, which
                            // means counterclockwise, so the plane is kept. Otherwise the Y axis
                            // is negated, which flips Z.
                            if (pc0 == PointContainment.Inside)
                            {
                                if (v2.IsParallelTo(result.ZAxis, angTol) == 1)
                                    return result;
                                return new Plane(result.Origin, result.XAxis, -result.YAxis);
                            }
                            else if (pc0 == PointContainment.Outside)
                            {
                                if (v2.IsParallelTo(result.ZAxis, angTol) == 1)
                                    return new Plane(result.Origin, result.XAxis, -result.YAxis);
                                 return result;
                            }
                        }
                        // Corners that give neither Inside nor Outside are skipped. The next
                        // corner then uses this segment, reversed, as its backward edge. seg is a
                        // duplicate, so reversing it leaves pc unchanged.
                        rev = seg;
                        rev.Reverse();
                    }
                }
                PolylineCurve plc = crv as PolylineCurve;
                if (plc != null)
                {
                    Polyline pl = null;
                    plc.TryGetPolyline(out pl);
                    return isPlanar(pl, tol);
                }
                ArcCurve ac = crv as ArcCurve;
                if (ac != null)
                    return new Plane(ac.PointAtStart, ac.TangentAtStart, ac.PointAt(ac.Domain.Mid) - ac.PointAtStart);
            }
            valleBex.printMessage("Default!");
            return result;
        }
    }
    #endregion
}
