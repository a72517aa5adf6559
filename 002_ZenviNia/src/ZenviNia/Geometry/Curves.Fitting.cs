/*
 * Rebuilds, recognises and simplifies Rhino curves: cubic refits and interpolations, line and arc
 * detection, merging runs of tangent arcs, bounded-radius arc approximation, splitting polylines
 * at corners, and curve-to-polyline conversion. TryGetArc is the shared arc test used by
 * Interpolate, trySimplifyWIP and checkPrimitive to collapse geometry into arcs.
 * convertNurbToPolyline first tries checkPrimitive for lines, arcs, polylines and polycurves, and
 * only then subdivides through recursiveNurbToPolyLine. Interpolate first tries FitCurve on a
 * chord-parameterised cubic and falls back to resampling through NurbToPolylineForInterpolated
 * when that fit is rejected.
 */
using System;
using Rhino.Geometry;
using System.Linq;
using System.Collections.Generic;
using Rhino.Collections;
using Rhino.Geometry.Collections;
using Rhino;
using Rhino.Geometry.Intersect;

namespace ZenviNia.Geometry
{   
    internal static partial class Curves
    {
        /// <summary>
        /// Same as the full overload, with no end tangents. An unset start tangent makes it use
        /// plain degree-3 interpolation.
        /// </summary>
        internal static Curve RefitByLength(Curve curve, int count, double tol)
        {
            return RefitByLength(curve, count, tol, Vector3d.Unset, Vector3d.Unset);
        }
        /// <summary>
        /// Tries sample counts 2, 4, 8 and so on up to count, and returns the first cubic
        /// interpolation whose length is within tol of the original length. If none qualifies, or
        /// count is below 2, the input curve itself is returned.
        /// </summary>
        internal static Curve RefitByLength(Curve curve, int count, double tol, Vector3d startTangent, Vector3d endTangent)
        {
            double length = curve.GetLength();
            // For count = 10 the loop tries i = 2, 4 and 8, then stops at 16.
            for(int i = 2; i<= count; i *= 2)
            {
                List<Point3d> pts = new List<Point3d>();
                pts.Add(curve.PointAtStart);
                // The false flag excludes the end parameters, giving i - 1 interior samples. The
                // explicit start and end points make i + 1 points in total.
                foreach (double par in curve.DivideByCount(i, false))
                    pts.Add(curve.PointAt(par));
                pts.Add(curve.PointAtEnd);
                // Only startTangent is checked, so both tangents are passed through whenever the
                // start tangent is valid.
                Curve ret = startTangent.IsValid ? Rhino.Geometry.Curve.CreateInterpolatedCurve(pts, 3, CurveKnotStyle.Uniform, startTangent, endTangent) : Rhino.Geometry.Curve.CreateInterpolatedCurve(pts, 3);
                double l = ret.GetLength();
                // Matching length is the only acceptance test; the shape is not compared point by
                // point.
                if (Math.Abs(l - length) < tol)
                    return ret;
            }
            // The original is returned, not the last attempt, so callers get either an accepted
            // refit or the unchanged input.
            return curve;
        }
        /// <summary>
        /// Walks the exploded atomic segments in order and rebuilds a polycurve. Runs of
        /// consecutive, tangent-continuous arcs are replaced by one three-point arc whenever it
        /// stays within tol of the run. Each appended piece has its start moved onto the previous
        /// end so the result stays connected.
        /// </summary>
        internal static Rhino.Geometry.PolyCurve trySimplifyWIP(PolyCurve pc, double tol, double angTol)
        {
            PolyCurve ret = new PolyCurve();
            // The pc as PolyCurve cast is a no-op here because pc is already typed PolyCurve.
            PolyCurve atomic = Curves.makeAtomic(pc as PolyCurve, false, false, tol, angTol);
            Curve[] segs = atomic.Explode();
            int index = 0;
            // This starts at the start of pc: the first appended segment has its
            // start moved onto this point.
            Point3d previous = pc.PointAtStart;
            // The last segment is left for the tail step after the loop, so segs[index + 1] is
            // always in range inside it.
            while(index < (segs.Length - 1))
            {
                Curve arc0 = segs[index];
                double length = arc0.GetLength();
                // A segment shorter than tol is dropped; previous is not advanced, so the next
                // appended segment starts where the dropped one began and closes the gap.
                if (length < tol)
                { }
                else
                {

                    Arc arc = Arc.Unset;
                    ArcCurve newArc = null;
                    if (Curves.TryGetArc(arc0, tol, out arc))
                    {
                        // Re-anchors the first arc so it starts exactly at the current chain end
                        // and keeps its own mid and end points.
                        arc = new Arc(previous, arc.MidPoint, arc.EndPoint);
                        Arc prevArc = arc;
                        PolyCurve pcArc = new PolyCurve();
                        pcArc.Append(arc);
                        int index2 = index + 1;
                        // TryGetArc overwrites arc with each following segment; the loop stops at
                        // the first segment that is not an arc.
                        while(Curves.TryGetArc(segs[index2], tol, out arc))
                        {
                            // A result of 1 means same direction within angTol, so a reversed
                            // tangent (-1) also ends the run.
                            if (arc.TangentAt(0).IsParallelTo(prevArc.TangentAt(prevArc.EndAngle), angTol) == 1)
                            {
                                pcArc.Append(arc);
                                // The candidate spans the whole run, from previous through the
                                // run's parametric middle to its end, as a single three-point arc.
                                ArcCurve newArc2 = new ArcCurve(new Arc(previous, pcArc.PointAt(pcArc.Domain.Mid), pcArc.PointAtEnd));
                                double maxDev = Curves.getMaxDist(newArc2, pcArc, tol);
                                // newArc keeps the last candidate that passed. A later failure
                                // breaks out with index2 on the failing segment, which is then
                                // processed again from the outer loop.
                                if (maxDev < tol)
                                    newArc = newArc2;
                                else
                                    break;
                                // Reaching the array end leaves index2 equal to segs.Length, so
                                // the tail step below appends nothing.
                                if (++index2 >= segs.Length) break;
                                prevArc = arc;
                            }
                            else
                            {
                                break;
                            }
                        }
                        if (newArc != null)
                        {
                            ret.Append(newArc);
                            // index2 is one past the last merged segment, so the continue resumes
                            // the scan just after the run.
                            index = index2;
                            previous = newArc.PointAtEnd;
                            continue;
                        }
                    }
                    // A segment that was not merged is kept as is but snapped to the current chain
                    // end.
                    arc0.SetStartPoint(previous);
                    ret.Append(arc0);
                    previous = arc0.PointAtEnd;
                }
                index++;
            }
            // Appends the final segment unless a merged run already consumed it. An empty explode
            // result gives an empty polycurve.
            if(index < segs.Length)
            {
                Curve last = segs[index];
                last.SetStartPoint(previous);
                ret.Append(last);
            }
            return ret;
        }
        /// <summary>
        /// Approximates curve by arcs whose radius stays below maxArcRadius. If the three-point arc
        /// or a control-point arc is not good enough, it splits the domain at its middle and
        /// recurses on each half, concatenating their segments.
        /// </summary>
        private static PolyCurve convertNurbToPolyArc(Curve curve, double tol, double maxArcRadius)
        {
            // NaN, a radius below tol, or double.MaxValue disables arc conversion, and the curve
            // is returned unchanged as a one-segment polycurve.
            bool noArc = double.IsNaN(maxArcRadius) || maxArcRadius < tol || maxArcRadius == double.MaxValue;
            PolyCurve ret = new PolyCurve();
            if (noArc)
            {
                ret.Append(curve);
                return ret;
            }
            Point3d middle = curve.PointAt(curve.Domain.Mid);
            Point3d pt0 = Point3d.Unset;
            Point3d pt1 = Point3d.Unset;
            // The three-point arc through start, parametric middle and end is accepted straight
            // away when its radius is under the limit.
            Arc arc = new Arc(curve.PointAtStart, middle, curve.PointAtEnd);
            if(arc.Radius < maxArcRadius)
            {
                ret.Append(arc);
                return ret;
            }
            // Intersects the line from the arc centre through the middle point with a sphere of
            // radius maxArcRadius around the start point. If there is no hit, the curve is
            // returned unchanged.
            Sphere s = new Sphere(curve.PointAtStart, maxArcRadius);
            Line l = new Line(arc.Center, middle);
            LineSphereIntersection intersect = Rhino.Geometry.Intersect.Intersection.LineSphere(l, s, out pt0, out pt1);
            if (intersect == LineSphereIntersection.None)
            {
                ret.Append(curve);
                return ret;
            }
            if (intersect == LineSphereIntersection.Multiple)
                pt0 = pt0.DistanceTo(arc.Center) < pt1.DistanceTo(arc.Center) ? pt0 : pt1;
            Vector3d dir = l.To - l.From;
            dir.Unitize();
            // The new through-point lies maxArcRadius beyond the chosen hit along the
            // centre-to-middle direction. Its arc is accepted only if getMaxDist to the curve is
            // below tol.
            Point3d ctrl = pt0 + dir * maxArcRadius;
            Arc newArc = new Arc(curve.PointAtStart, ctrl, curve.PointAtEnd);
            ArcCurve arcC = new ArcCurve(newArc);
            double maxDist = getMaxDist(curve, arcC, tol);
            if(maxDist < tol)
            {
                ret.Append(newArc);
                return ret;
            }
            // Each half is trimmed from the original domain and converted independently; the
            // halves meet at the parametric middle.
            PolyCurve subDomC = convertNurbToPolyArc(curve.Trim(curve.Domain.Min, curve.Domain.Mid), tol, maxArcRadius);
            for (int i = 0; i < subDomC.SegmentCount; i++)
                ret.Append(subDomC.SegmentCurve(i));
            subDomC = convertNurbToPolyArc(curve.Trim(curve.Domain.Mid, curve.Domain.Max), tol, maxArcRadius);
            for (int i = 0; i < subDomC.SegmentCount; i++)
                ret.Append(subDomC.SegmentCurve(i));
            return ret;
        }
        /// <summary>
        /// Refits the curve at its own degree and rejects the result when it is missing, invalid,
        /// or its length differs from the input by more than one percent.
        /// </summary>
        private static Curve FitCurve(Curve curve, double deviationTolerance, double angTol)
        {
            double length = curve.GetLength();
            Curve fit = curve.Fit(curve.Degree, deviationTolerance, angTol);
            if (fit == null || !fit.IsValid)
                return null;
            double l = fit.GetLength();
            // This is a relative length error: an input of 100 and a fit of 101.5 give eps =
            // 0.015, so the fit is rejected.
            double eps = Math.Abs(length / l - 1.0);
            if (eps > 0.01)
                return null;
            return fit;
        }
        /// <summary>
        /// Wraps a bare polyline, with no end tangents, into an InterpolatedCurveInput.
        /// </summary>
        internal static Curve Interpolate(Polyline polyline, double tol, double deviationTolerance, double angTol)
        {
            return Interpolate(new InterpolatedCurveInput(polyline), tol, deviationTolerance, angTol);
        }
        /// <summary>
        /// Interpolates the input points with a chord-parameterised cubic and simplifies it by
        /// fitting. If the fit is rejected, it resamples until the interpolated curve passes within
        /// half the deviation tolerance of every point except the first. The result is reduced to a
        /// line or an arc when it lies within tol of one.
        /// </summary>
        internal static Curve Interpolate(InterpolatedCurveInput interpolation, double tol, double deviationTolerance, double angTol)
        {
            Polyline polyline = interpolation.mPolyline;
            // Two points give a straight line, unless a supplied tangent is not parallel and in
            // the same direction as the segment.
            if (polyline.Count() == 2)
            {
                Line l = new Line(polyline[0], polyline[1]);
                if ((!interpolation.mStartTangent.IsValid || interpolation.mStartTangent.IsParallelTo(l.UnitTangent) == 1) && 
                    (!interpolation.mEndTangent.IsValid || interpolation.mEndTangent.IsParallelTo(l.UnitTangent) == 1))
                {
                    return new LineCurve(l);
                }
            }
            CurveKnotStyle cks =  CurveKnotStyle.Chord;
            // Chord knots space parameters by point distance, and the optional end tangents
            // constrain only this first interpolation.
            Curve ret = Rhino.Geometry.Curve.CreateInterpolatedCurve(polyline, 3, cks, interpolation.mStartTangent, interpolation.mEndTangent);
            Curve curve = null;
            // When FitCurve returns a curve, it becomes the result and the resampling fallback is
            // skipped.
            Curve fit = FitCurve(ret, deviationTolerance, angTol);          
            if(fit == null)
            {
                double halfTol = deviationTolerance / 2.0;
                // The factor halves from 512 down to 1, giving ten attempts from the coarsest
                // sampling to the finest.
                for (int factor = 512; factor > 0; factor /= 2)
                {
                    Polyline pl = null;
                    // The last attempt passes the plain deviation tolerance and a doubled angle
                    // tolerance; the others use factor times the tolerance and a five-fold angle
                    // tolerance.
                    if (factor == 1)
                        pl = NurbToPolylineForInterpolated(ret, deviationTolerance, deviationTolerance, angTol * 2.0);
                    else
                        pl = NurbToPolylineForInterpolated(ret, factor * deviationTolerance, deviationTolerance, angTol * 5.0);
                    // The re-interpolation ignores the end tangents, so a fallback result may
                    // leave them unmatched.
                    curve = Rhino.Geometry.Curve.CreateInterpolatedCurve(pl, 3, cks);
                    bool withinTolerance = true;
                    // Skipping the first point means only points 1 onwards are checked against
                    // halfTol. If no factor passes, the factor-1 curve is kept.
                    foreach (Point3d pt in polyline.Skip(1))
                    {
                        double t;
                        curve.ClosestPoint(pt, out t);
                        Point3d closest = curve.PointAt(t);
                        if (closest.DistanceTo(pt) > halfTol)
                        {
                            withinTolerance = false;
                            break;
                        }
                    }
                    if (withinTolerance)
                        break;
                }
                // A second fit at half the deviation tolerance is tried and used only if FitCurve
                // accepts it.
                fit = FitCurve(curve, halfTol, angTol);
                if (fit != null)
                    curve = fit;
            }
            else curve = fit;

            // Line detection comes before arc detection, so a nearly straight result becomes a
            // LineCurve rather than a huge-radius arc.
            if (isLinear(curve, tol))
                return new LineCurve(curve.PointAtStart, curve.PointAtEnd);
            Arc arc = Arc.Unset;
            if (TryGetArc(curve, tol, out arc))
                return new ArcCurve(arc);
            return curve;
        }
        /// <summary>
        /// Splits the polyline wherever the turn between consecutive segment directions exceeds
        /// continuousAngleThreshold. Each run becomes a line (two points) or a cubic interpolation,
        /// and a single run is returned without a polycurve wrapper. It needs at least two points.
        /// </summary>
        internal static Curve Interpolate(Polyline pl, double continuousAngleThreshold)
        {
            List<Curve> components = new List<Curve>();
            Vector3d prevDir = pl[1] - pl[0];
            List<Point3d> remaining = new List<Point3d>() { pl[0], pl[1] };
            Point3d previous = pl[1];
            // For (0,0), (1,0), (2,0), (2,1), a corner at (2,0) closes the run {(0,0),(1,0),(2,0)}
            // as a cubic and starts a new run at (2,0), which ends as a line to (2,1).
            for (int i = 2; i < pl.Count; i++)
            {
                Point3d pt = pl[i];
                Vector3d dir = pt - previous;
                // The absolute value is taken, so turns either way compare against the same
                // threshold.
                if (Math.Abs(BasicOpenNurbs.calcAngleBetweenVectors(prevDir, dir)) > continuousAngleThreshold)
                {
                    if (remaining.Count == 2)
                        components.Add(new LineCurve(remaining[0], remaining[1]));
                    else
                        components.Add(Curve.CreateInterpolatedCurve(remaining, 3));
                    // The corner vertex starts the next run, so neighbouring components share an
                    // end point.
                    remaining.Clear();
                    remaining.Add(previous);
                }
                remaining.Add(pt);
                prevDir = dir;
                previous = pt;
            }
            if (remaining.Count == 2)
                components.Add(new LineCurve(remaining[0], remaining[1]));
            else if (remaining.Count > 2)
                components.Add(Curve.CreateInterpolatedCurve(remaining, 3));
            if (components.Count == 1)
                return components[0];
            PolyCurve ret = new PolyCurve();
            foreach (Curve c in components)
                ret.Append(c);
            return ret;
        }

        /// <summary>
        /// Returns true when pt lies within tol of the polyline but away from every vertex; t is
        /// then the polyline parameter (segment index plus fraction). A point near a vertex counts
        /// only if some segment passes within tol of it with the projection more than tol from both
        /// of that segment's ends.
        /// </summary>
        internal static bool PointOnInternal(Polyline pl, Point3d pt, double tol, out double t)
        {
            t = pl.ClosestParameter(pt);
            if (pt.DistanceTo(pl.PointAt(t)) > tol)
                return false;
            // No vertex is within tol, so the closest point already lies inside a segment and the
            // parameter from ClosestParameter is kept.
            if (pl[pl.ClosestIndex(pt)].DistanceTo(pt) > tol)
                return true;
            // Near a vertex, the segments are searched for another one that passes through pt in
            // its interior, for example a segment that crosses the vertex region of a
            // self-intersecting polyline.
            for(int i = 1; i<pl.Count; i++)
            {
                Line seg = new Line(pl[i - 1], pl[i]);
                double tt = seg.ClosestParameter(pt);
                if(tt > 0.0 && tt < 1.0)
                {
                    Point3d p = seg.PointAt(tt);
                    if (p.DistanceTo(pt) < tol && seg.From.DistanceTo(p) > tol && seg.To.DistanceTo(p) > tol)
                    {
                        // Polyline parameters count whole segments, so tt = 0.4 on segment i = 3
                        // gives t = 2.4.
                        t = (i - 1) + tt;
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Fits an arc to a planar polyline of at least three points, or returns Arc.Unset. A
        /// polyline whose ends coincide within tol is treated as a full circle. An open one is
        /// tested against the arc through its first, middle-index and last vertices.
        /// </summary>
        internal static Arc TryFit(Polyline pl, double tol)
        {
            if(pl.Count < 3)
                return Arc.Unset;
            Plane plane = Plane.Unset;
            PolylineCurve plc = new PolylineCurve(pl);
            if (!plc.TryGetPlane(out plane, tol))
                return Arc.Unset;
            // Closedness is decided from the distance between the end points, not from the
            // polyline's own closed flag.
            bool closed = pl[0].DistanceTo(pl[pl.Count - 1]) < tol;
            if(closed)
            {
                double x = 0, y = 0, z = 0;
                // The first vertex is skipped as the duplicate of the last, so the centroid
                // averages Count - 1 distinct points.
                for (int i = 1; i < pl.Count; i++)
                {
                    Point3d pt = pl[i];
                    x += pt.X;
                    y += pt.Y;
                    z += pt.Z;
                }
                Point3d center = new Point3d(x / (pl.Count - 1), y / (pl.Count - 1), z / (pl.Count - 1));
                double dist = 0.0;
                for (int i = 1; i < pl.Count; i++)
                    dist += pl[i].DistanceTo(center);
                double avg = dist / (pl.Count - 1);
                for (int i = 1; i < pl.Count; i++)
                {
                    double d = pl[i].DistanceTo(center);
                    if (Math.Abs(d - avg) > tol)
                        return Arc.Unset;
                }
                // The circle uses the centroid as centre, the mean distance as radius and the
                // normal of the fitted plane.
                return new Arc(new Plane(center, plane.Normal), avg, 2.0*Math.PI);
            }
            else
            {
                // The middle vertex is at integer index Count / 2, for example index 2 of 5 or
                // index 3 of 6.
                Arc ret = new Arc(pl[0], pl[pl.Count / 2], pl[pl.Count - 1]);
                for (int i = 1; i < (pl.Count - 1); i++)
                {
                    if (ret.ClosestPoint(pl[i]).DistanceTo(pl[i]) > tol)
                        return Arc.Unset;
                }
                return ret;
            }
        }
        
        /// <summary>
        /// Uses tol for both the planar and linear tests and a one-degree tangent tolerance.
        /// </summary>
        internal static bool TryGetArc(Curve curve, double tol, out Arc arc)
        {
            return TryGetArc(curve, tol, tol, RhinoMath.ToRadians(1.0), out arc);
        }
        /// <summary>
        /// Recognises planar curves that are arcs or circles within tol, trying cheaper checks
        /// before sampled ones. Lines are rejected. Existing ArcCurves are returned as they are,
        /// and Rhino's own arc test is tried first at linearTol, then at tol. After that come
        /// special handling for polycurves of arc segments and for NURBS curves, then a generic
        /// closed or open deviation test.
        /// </summary>
        internal static bool TryGetArc(Curve curve, double tol, double linearTol,  double angTol, out Arc arc)
        {
            arc = Arc.Unset;
            if (curve == null)
                return false;
            Plane plane = Plane.Unset;
            if (!curve.TryGetPlane(out plane, tol))
                return false;
            // This test comes before the linear check, so an ArcCurve is accepted whatever its
            // shape.
            if (curve is ArcCurve arcCurve)
            {
                arc = arcCurve.Arc;
                return true;
            }
            if (curve.IsLinear(linearTol))
                return false;
            // The tighter linearTol is tried first, so a curve passing both tolerances gets the
            // arc fitted at the tighter one.
            if (curve.TryGetArc(out arc, linearTol))
                return true;
            if (curve.TryGetArc(out arc, tol))
                return true;
            bool closed = curve.PointAtStart.DistanceTo(curve.PointAtEnd) < tol;
            // A polycurve counts as one arc only if every segment is itself an arc and all share
            // the first segment's centre and radius within tol. Otherwise the generic test at the
            // end is used.
            if (curve is PolyCurve pc)
            {
                Arc arc0 = Arc.Unset;
                Arc arc1 = Arc.Unset;
                if (TryGetArc(pc.SegmentCurve(0), tol, linearTol, angTol, out arc0))
                {
                    bool success = true;
                    for (int ii = 1; ii < pc.SegmentCount; ii++)
                    {
                        if (!TryGetArc(pc.SegmentCurve(ii), tol, linearTol, angTol, out arc1))
                        {
                            success = false;
                            break;
                        }
                        if (arc0.Center.DistanceTo(arc1.Center) > tol || Math.Abs(arc0.Radius - arc1.Radius) > tol)
                        {
                            success = false;
                            break;
                        }
                    }
                    if (success)
                    {
                        // A closed polycurve is rebuilt from start point, start tangent and middle
                        // point, and that arc's plane and radius are then used with the angle
                        // valleBex.TWOPI.
                        if (closed)
                        {
                            arc = new Arc(curve.PointAtStart, curve.TangentAtStart, curve.PointAt(curve.Domain.Mid));
                            arc = new Arc(arc.Plane, arc.Radius, valleBex.TWOPI);
                        }
                        else
                            arc = new Arc(curve.PointAtStart, curve.PointAt(curve.Domain.Mid), curve.PointAtEnd);
                        return true;
                    }
                }
            }
            // For NURBS curves, a valid candidate arc gives the final answer here: both end
            // tangents must match within angTol, and sampled points must keep the radius within
            // tol.
            if (curve is NurbsCurve nc)
            {
                if (closed)
                {
                    arc = new Arc(curve.PointAtStart, curve.TangentAtStart, curve.PointAt(curve.Domain.Mid));
                    arc = new Arc(arc.Plane, arc.Radius, valleBex.TWOPI);
                }
                else
                    arc = new Arc(curve.PointAtStart, curve.PointAt(curve.Domain.Mid), curve.PointAtEnd);
                if(arc.IsValid)
                {
                    // The arc's start and end tangents must point the same way as the curve's, so
                    // an arc traversed in reverse is rejected.
                    if (arc.TangentAt(arc.AngleDomain.Min).IsParallelTo(curve.TangentAtStart, angTol) != 1)
                    {
                        arc = Arc.Unset;
                        return false;
                    }
                    if (arc.TangentAt(arc.AngleDomain.Max).IsParallelTo(curve.TangentAtEnd, angTol) != 1)
                    {
                        arc = Arc.Unset;
                        return false;
                    }
                    // There are 40 equal parameter steps, and the loop stops before Domain.Max, so
                    // the end point itself is not sampled.
                    double step = curve.Domain.Length / 40.0;
                    double r = arc.Radius;
                    for (double t = curve.Domain.Min; t < curve.Domain.Max; t += step)
                        if (Math.Abs(curve.PointAt(t).DistanceTo(arc.Center) - r) > tol)
                        {
                            arc = Arc.Unset;
                            return false;
                        }
                    return true;
                }
            }           
            // A curve closed within linearTol is tested as a full circle. Its centre is the
            // plane-projected bounding-box centre, its radius is the distance to the start point,
            // and it is accepted when getMaxDist is below tol.
            if(curve.PointAtStart.DistanceTo(curve.PointAtEnd) < linearTol)
            {
                BoundingBox bbox = curve.GetBoundingBox(plane);
                Point3d center = plane.PointAt(bbox.Center.X, bbox.Center.Y);
                arc = new Arc(new Plane(center, plane.Normal), curve.PointAtStart.DistanceTo(center), 2.0*Math.PI);
                double dist = getMaxDist(new ArcCurve(arc), curve, tol);
                if(dist < tol)
                    return true;
            }
            else
            {
                // An open curve must match the three-point arc at 33% and 66% of its length, and
                // getMaxDist must also be below tol.
                Point3d middle = curve.PointAt(curve.Domain.Mid);
                arc = new Arc(curve.PointAtStart, middle, curve.PointAtEnd);
                Point3d qp1 = curve.PointAtNormalizedLength(0.33);
                Point3d qp2 = curve.PointAtNormalizedLength(0.66);
                Point3d qpp1 = arc.ClosestPoint(qp1);
                Point3d qpp2 = arc.ClosestPoint(qp2);
                double maxDev = getMaxDist(new ArcCurve(arc), curve, tol);
                double e0 = qpp1.DistanceTo(qp1);
                double e1 = qpp2.DistanceTo(qp2);
                if (e0 < tol && e1 < tol && maxDev < tol)
                    return true;
            }
            arc = Arc.Unset;
            return false;
        }
        /// <summary>
        /// Same as the full overload with a minimum segment count of 1, so a straight curve may
        /// become a single segment.
        /// </summary>
        internal static Polyline convertNurbToPolyline(Curve curve, double deviationTol, double tol, double shortLength, double angTol)
        {
            return convertNurbToPolyline(curve, deviationTol, tol, shortLength, 1, angTol);
        }
        /// <summary>
        /// Converts a curve to a polyline that starts at the curve's start point. Existing
        /// polylines are returned directly, and lines, arcs, polylines and polycurves are handled
        /// by checkPrimitive. Otherwise the domain is split at the first C2 discontinuity when that
        /// point is more than twice deviationTol from both the end and the middle, and
        /// recursiveNurbToPolyLine fills each span.
        /// </summary>
        internal static Polyline convertNurbToPolyline(Curve curve, double deviationTol, double tol, double shortLength, int minSegmentCount, double angTol)
        {
            // Existing polyline geometry is returned without any deviation or length processing.
            if (curve is PolylineCurve plc)
                return plc.ToPolyline();
            Polyline pl = new Polyline();
            if(curve.TryGetPolyline(out pl))
            {
                return pl;
            }
            // The start point is added once here; every later step appends only the following
            // vertices.
            pl = new Polyline();
            pl.Add(curve.PointAtStart);
            if (checkPrimitive(curve, pl, deviationTol, shortLength, angTol, minSegmentCount))
                return pl;
            double t = 0.0;
            double start = curve.Domain.Min;
            double end = curve.Domain.Max;

            Point3d middle = curve.PointAt(curve.Domain.Mid);
            List<double> pars = new List<double>() { start };
            List<Point3d> mid = new List<Point3d>() { middle };
            // Only the first C2 discontinuity is looked for, so at most one split parameter is
            // added.
            if(curve.GetNextDiscontinuity(Continuity.C2_continuous, start, end, out t))
            {
                Point3d pt = curve.PointAt(t);
                if (pt.DistanceTo(curve.PointAtEnd) > 2.0 * deviationTol && pt.DistanceTo(middle) > 2.0 * deviationTol)
                {
                    pars.Add(t);
                    middle = pt;
                }
            }
            mid.Add(curve.PointAt(end));
            pars.Add(end);
            // More than two parameters means the discontinuity was kept as a split.
            if (pars.Count > 2)
            {
                for (int i = mid.Count - 1; i >= 0; i--)
                {
                    Point3d p = mid[i];
                    int index = i;
                    for (int j = i - 2; j >= 0; j--)
                    {
                        Line l = new Line(p, mid[j]);
                        for (int k = j + 1; k < i; k++)
                        {
                            if (mid[k].DistanceTo(l.ClosestPoint(mid[k], true)) > shortLength)
                            {
                                l = Line.Unset;
                                break;
                            }
                        }
                        if (l.IsValid)
                            index = j;
                    }
                    if (index < i)
                    {
                        for (int j = i - 1; j > index; j--)
                            pars.RemoveAt(j);
                        i = index + 1;
                    }
                }
                // Each span from one parameter to the next is subdivided on its own, starting from
                // the previous span's end point.
                if (pars.Count > 2)
                {
                    double startPar = pars[0];
                    middle = curve.PointAt(startPar);
                    for (int i = 1; i < pars.Count; i++)
                    {
                        Point3d p = curve.PointAt(pars[i]);
                        recursiveNurbToPolyLine(curve, pl, deviationTol, shortLength, angTol,
                                startPar, pars[i], middle, p);
                        startPar = pars[i];
                        middle = p;
                    }
                    return pl;
                }
            }
            // With no usable discontinuity, the whole domain is subdivided in one call.
            recursiveNurbToPolyLine(curve, pl, deviationTol, shortLength, angTol,
                    curve.Domain.Min, curve.Domain.Max,
                    curve.PointAtStart, curve.PointAtEnd);
            return pl;
        }
        /// <summary>
        /// Appends vertices after the start point already in pl and returns true when the curve was
        /// handled as a primitive. It handles a line, an arc, a curve Rhino can read as a polyline,
        /// or a polycurve, where each segment is subdivided separately. False tells the caller to
        /// do the general subdivision.
        /// </summary>
        private static bool checkPrimitive(Curve curve, Polyline pl, double deviationTol, double shortLength, double angTol, int minSegmentCount)
        {
            // The single-segment line shortcut is used only when one segment is allowed; otherwise
            // a line falls through to the later checks.
            if (minSegmentCount == 1 && curve.IsLinear(deviationTol))
            {
                pl.Add(curve.PointAtEnd);
                return true;
            }
            Arc arc = Arc.Unset;
            // The arc is detected with deviationTol as both tolerance and linear tolerance.
            if (TryGetArc(curve, deviationTol, out arc))
            {
                Polyline arcPoly = ArcToPolyline(arc, minSegmentCount, deviationTol);
                if (arcPoly != null)
                {
                    double t = 0.0;
                    // Each arc-polyline vertex after the first is projected back onto the curve,
                    // so the added vertices lie on the curve itself rather than on the fitted arc.
                    for (int i = 1; i <= arcPoly.SegmentCount; i++)
                    {
                        curve.ClosestPoint(arcPoly[i], out t);
                        pl.Add(curve.PointAt(t));
                    }
                    return true;
                }
                // When the arc could not be turned into a polyline, the conversions below are
                // tried instead.
            }
            Polyline plTmp = new Polyline();
            if (curve.TryGetPolyline(out plTmp))
            {
                // The first vertex duplicates the start point already in pl, so it is skipped.
                pl.AddRange(plTmp.Skip(1));
                return true;
            }
            // Each segment is subdivided over its own full domain from its own end points, with
            // results appended in segment order.
            if (curve is PolyCurve pc)
            {

                for(int i = 0; i<pc.SegmentCount; i++)
                {
                    Curve seg = pc.SegmentCurve(i) as Curve;
                    recursiveNurbToPolyLine(seg, pl, deviationTol, shortLength, angTol,
                        seg.Domain.Min, seg.Domain.Max,
                        seg.PointAtStart, seg.PointAtEnd);
                }
                return true;
            }
            // No primitive matched; pl still holds just the start point.
            return false;
        }
    }
}
