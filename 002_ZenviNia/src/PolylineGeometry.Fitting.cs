/*
 * Builds and simplifies curve geometry with RhinoCommon: fillet arcs between two polyline edges,
 * curve pairs extended and trimmed until they meet, curves refitted as degree-3 curves, and
 * polylines turned into lines, arcs or interpolated curves. FitPolylineCurve is the main polyline
 * path. It interpolates the polyline and tries FitCurveWithinLength. If that fails, it
 * interpolates denser and denser resamplings until every vertex lies close to the curve. At the
 * end it collapses the result to a line or an arc when IsNearlyLinear or TryGetArc accepts it.
 * ArcifyPolyCurve also relies on TryGetArc, which forwards to TryFitArc with a one-degree angle
 * tolerance. The methods shown keep no fields; each returns new geometry or fills its out and ref
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Collections;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

internal static partial class PolylineGeometry
{
    /// <summary>
    /// Builds the arc of radius d tangent to edges a→b and b→c. Both edges are offset by d toward
    /// the inside of the turn, the offsets are intersected to find the centre, and the centre is
    /// projected back onto each edge to get the tangent points. Example: a=(0,0), b=(10,0),
    /// c=(10,10), d=2 gives offsets y=2 and x=8, centre (8,2), and tangent points (8,0) and (10,2).
    /// </summary>
    internal static Arc FilletArc(Point2d a, Point2d b, Point2d c, double d)
    {
        var v1 = b.X - a.X;
        var v2 = b.Y - a.Y;
#pragma warning disable IDE0059 // 删除不必要的赋值
        var v3 = 0D;
#pragma warning restore IDE0059 // 删除不必要的赋值
        var v1w = new Vector3d(v1, v2, v3);
        var v4 = c.X - b.X;
        var v5 = c.Y - b.Y;
        var v6 = 0D;
        var v2w = new Vector3d(v4, v5, v6);
        _ = v1w.Unitize();
        _ = v2w.Unitize();
        // The cross product points along +Z or −Z depending on the turn direction, so crossing it
        // with each edge direction always gives the in-plane normal on the inner side of the
        // corner.
        var normalv = Vector3d.CrossProduct(v1w, v2w);
        var normvad = Vector3d.CrossProduct(normalv, v1w);
        var normvbc = Vector3d.CrossProduct(normalv, v2w);
        _ = normvad.Unitize();
        _ = normvbc.Unitize();
        normvad *= d;
        normvbc *= d;
        var line1 = new Line(
            new Point3d(a.X + normvad.X, a.Y + normvad.Y, 0),
          v1w);
        var line2 = new Line(
            new Point3d(b.X + normvbc.X, b.Y + normvbc.Y, 0),
          v2w);
        // LineLine treats both lines as infinite, so the unit-length spans still meet at the
        // centre even when it lies far beyond them; the success flag is ignored.
        _ = Intersection.LineLine(line1, line2, out var centreParameter, out _);
        var intersectPoint = line1.PointAt(centreParameter);
        // Stepping back from the centre by each offset vector lands on the tangent points, p1 on
        // edge a→b and p2 on edge b→c.
        var p1 = new Point3d(intersectPoint.X - normvad.X, intersectPoint.Y - normvad.Y, 0);
        var p2 = new Point3d(intersectPoint.X - normvbc.X, intersectPoint.Y - normvbc.Y, 0);
        var v1wnew = p1 - intersectPoint;
        var v2wnew = p2 - intersectPoint;
        // The plane's X axis points at p1, so the arc starts at the tangent point on the first
        // edge and sweeps toward p2 in the plane's YZ orientation.
        var basePlane = new Plane(intersectPoint, v1wnew, v2wnew);
        var sweepAngle = ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(v2wnew, v1wnew);
        var result = new Arc(new Circle(basePlane, d), sweepAngle);
        return result;
    }

    /// <summary>
    /// Lengthens curve1 at its end and curve2 at its start by extendDistance, at most twice, until
    /// they intersect. It then trims both curves so they meet at that point. On a false return the
    /// ref arguments may already hold the extended curves or null.
    /// </summary>
    static bool ExtendToIntersection(ref Curve curve1, ref Curve curve2, double tol, double extendDistance)
    {
        curve1 = curve1.Extend(CurveEnd.End, extendDistance, CurveExtensionStyle.Smooth);
        curve2 = curve2.Extend(CurveEnd.Start, extendDistance, CurveExtensionStyle.Smooth);
        if (curve1 == null || curve2 == null) return false;
        var events = Intersection.CurveCurve(curve1, curve2, tol, tol);
        // A second extension adds another extendDistance, so the total reach is twice
        // extendDistance before giving up.
        if (events == null || events.Count == 0)
        {
            curve1 = curve1.Extend(CurveEnd.End, extendDistance, CurveExtensionStyle.Smooth);
            curve2 = curve2.Extend(CurveEnd.Start, extendDistance, CurveExtensionStyle.Smooth);
            if (curve1 == null || curve2 == null) return false;
            events = Intersection.CurveCurve(curve1, curve2, tol, tol);
        }
        if (events == null || events.Count == 0) return false;
        // With several crossings, the one earliest along curve2 is taken, keeping the longest
        // remaining part of curve2.
        var e = events.OrderBy(i => i.ParameterB).First();
        // curve1 keeps its part before the crossing and curve2 its part after it, so the end of
        // one meets the start of the other.
        curve1 = curve1.Trim(curve1.Domain.Min, e.ParameterA);
        curve2 = curve2.Trim(e.ParameterB, curve2.Domain.Max);
        return true;
    }

    internal static Curve FitCurve(Curve curve, int maxIterations, double tol)
    {
        return FitCurveWithTangents(curve, maxIterations, tol, new Vector3d(Vector3d.Unset), new Vector3d(Vector3d.Unset));
    }

    /// <summary>
    /// Resamples the curve at 2, 4, 8, … divisions while the count is at most maxIterations; for
    /// example, maxIterations 16 tries 2, 4, 8 and 16. Each sample set is interpolated at degree 3,
    /// and the first result whose length is within tol of the original is returned. Otherwise the
    /// input curve is returned unchanged, which also happens when maxIterations is below 2.
    /// </summary>
    internal static Curve FitCurveWithTangents(Curve curve, int maxIterations, double tol, Vector3d tangentStart, Vector3d tangentEnd)
    {
        var startlength = curve.GetLength();
        for (var divideCount = 2; divideCount <= maxIterations; divideCount *= 2)
        {
            var points = new List<Point3d>();
            points.Add(curve.PointAtStart);
            // DivideByCount without ends gives divideCount−1 interior parameters, so each attempt
            // interpolates divideCount+1 points.
            foreach (var t in curve.DivideByCount(divideCount, false)) points.Add(curve.PointAt(t));
            points.Add(curve.PointAtEnd);
            // Only tangentStart is checked, so FitCurve's unset vectors choose the interpolation
            // without end tangents.
            var newcrv = tangentStart.IsValid
                ? Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Uniform, tangentStart, tangentEnd)
                : Curve.CreateInterpolatedCurve(points, 3);
            var length = newcrv.GetLength();
            if (Math.Abs(length - startlength) < tol)
                return newcrv;
        }

        return curve;
    }

    /// <summary>
    /// Walks the exploded segments of the processed polycurve. Runs of arc segments that are
    /// tangent-continuous are merged into one arc while that arc stays within minDist (Hausdorff)
    /// of the run; other segments are copied. pt always holds the end of the last appended piece,
    /// and each new piece's start is moved onto it so the result stays connected.
    /// </summary>
    internal static PolyCurve ArcifyPolyCurve(PolyCurve curve, double minDist, double angleTol)
    {
        var result = new PolyCurve();
        var segments = ProcessPolyCurve(curve, false, false, minDist, angleTol).Explode();
        var pt = curve.PointAtStart;
        var k = 0;
        for (; k < segments.Length - 1; k++)
        {
            var seg = segments[k];
            var length = seg.GetLength();
            // Segments shorter than minDist are dropped; the next appended piece is pulled back to
            // pt to bridge the gap.
            if (length < minDist)
            {
                continue;
            }

            var arc = Arc.Unset;
            ArcCurve longestArc = null;
            if (TryGetArc(seg, minDist, out arc))
            {
                // The fitted arc is rebuilt to start at pt so it joins the previous piece.
                arc = new Arc(pt, arc.MidPoint, arc.EndPoint);
                var lastArc = arc;
                var pcv = new PolyCurve();
                _ = pcv.Append(arc);
                var j = k + 1;
                while (TryGetArc(segments[j], minDist, out arc))
                {
                    // The run stops at the first segment that is not an arc within minDist, or
                    // whose start tangent does not point the same way as the previous arc's end
                    // tangent.
                    if (arc.TangentAt(0.0).IsParallelTo(lastArc.TangentAt(lastArc.EndAngle), angleTol) != 1)
                        break;
                    _ = pcv.Append(arc);
                    // A single candidate arc from pt through the midpoint of the whole run to its
                    // end; the last candidate that stayed within minDist is kept.
                    var arcCurve = new ArcCurve(new Arc(pt, pcv.PointAt(pcv.Domain.Mid), pcv.PointAtEnd));
                    var dist = CurveHausdorffDistance(arcCurve, pcv, minDist);
                    if (dist < minDist)
                        longestArc = arcCurve;
                    else
                        break;
                    if (++j >= segments.Length)
                        break;
                    lastArc = arc;
                }

                if (longestArc != null)
                {
                    _ = result.Append(longestArc);
                    // Sets k so that the loop's k++ resumes at j, the first segment not merged
                    // into longestArc.
                    k = j - 1;
                    pt = longestArc.PointAtEnd;
                    continue;
                }
            }

            // Reached when no merge happened, so the original segment is used, only snapped to pt.
            seg.SetStartPoint(pt);
            _ = result.Append(seg);
            pt = seg.PointAtEnd;
        }

        // The last segment is never examined by the loop; it is appended here after being snapped
        // to pt, whatever its length.
        if (k < segments.Length)
        {
            var end = segments[k];
            end.SetStartPoint(pt);
            _ = result.Append(end);
        }

        return result;

    }

    /// <summary>
    /// Recursively replaces the curve with arcs. A three-point arc through the start, domain
    /// midpoint and end is used directly when its radius is below minDist. Otherwise a bulged arc
    /// within tol of the curve is tried. Failing both, the curve is halved at its domain midpoint
    /// and each half is processed again.
    /// </summary>
    private static PolyCurve SplitToBoundedArcs(Curve curve, double tol, double minDist)
    {
        var result = new PolyCurve();
        var nanDist = double.IsNaN(minDist);
        // A NaN, below-tol or double.MaxValue minDist disables splitting and returns the curve as
        // its only segment.
        var outOfRange = minDist < tol || minDist == double.MaxValue;
        if (nanDist || outOfRange)
        {
            _ = result.Append(curve);
            return result;
        }
        var pointAt = curve.PointAt(curve.Domain.Mid);
        var hitPoint = Point3d.Unset;
        var otherHit = Point3d.Unset;
        var arc = new Arc(curve.PointAtStart, pointAt, curve.PointAtEnd);
        if (arc.Radius < minDist)
        {
            _ = result.Append(arc);
            return result;
        }
        var sphere = new Sphere(curve.PointAtStart, minDist);
        var line = new Line(arc.Center, pointAt);
        // The sphere of radius minDist at the start point is intersected with the line from the
        // arc centre to the curve's midpoint.
        var lineSphereIntersection = Intersection.LineSphere(line, sphere, out hitPoint, out otherHit);
        if (lineSphereIntersection == LineSphereIntersection.None)
        {
            _ = result.Append(curve);
            return result;
        }
        if (lineSphereIntersection == LineSphereIntersection.Multiple)
            hitPoint = ((hitPoint.DistanceTo(arc.Center) < otherHit.DistanceTo(arc.Center)) ? hitPoint : otherHit);
        var direction = line.To - line.From;
        _ = direction.Unitize();
        // The new middle point lies minDist past the hit, along the direction from the centre
        // toward the curve midpoint.
        var pointNew = hitPoint + direction * minDist;
        var arcNew = new Arc(curve.PointAtStart, pointNew, curve.PointAtEnd);
        var newArcCurve = new ArcCurve(arcNew);
        var distNew = CurveHausdorffDistance(curve, newArcCurve, tol);
        if (distNew < tol)
        {
            _ = result.Append(arcNew);
            return result;
        }
        // Both halves are split at the original domain midpoint, and their segments are appended
        // in order so the result runs start to end.
        var firstHalf = SplitToBoundedArcs(curve.Trim(curve.Domain.Min, curve.Domain.Mid), tol, minDist);
        for (var i = 0; i < firstHalf.SegmentCount; i++)
            _ = result.Append(firstHalf.SegmentCurve(i));
        var secondHalf = SplitToBoundedArcs(curve.Trim(curve.Domain.Mid, curve.Domain.Max), tol, minDist);
        for (var j = 0; j < secondHalf.SegmentCount; j++)
            _ = result.Append(secondHalf.SegmentCurve(j));
        return result;
    }

    /// <summary>
    /// Calls Curve.Fit with minDist as the fit tolerance and tol as the angle tolerance. The fit is
    /// rejected when it fails or when its length differs from the original by more than 1%.
    /// Example: length 100 and fitted length 101.5 give |100/101.5 − 1| ≈ 0.0148, so null is
    /// returned; a fitted length of 100.5 gives ≈ 0.005, which is accepted.
    /// </summary>
    private static Curve FitCurveWithinLength(Curve curve, double minDist, double tol)
    {
        var length = curve.GetLength();
        var curveNew = curve.Fit(curve.Degree, minDist, tol);
        if (curveNew == null || !curveNew.IsValid)
            return null;
        var lengthNew = curveNew.GetLength();
        var oscillation = (Math.Abs((length / lengthNew) - 1.0)) > 0.01;
        if (!oscillation) return curveNew;
        return null;
    }

    internal static Curve PolylineToCurve(Polyline polyline, double tol, double minDist, double maxDist)
    {
        return FitPolylineCurve(new PolylineFrame(polyline), tol, minDist, maxDist);
    }

    /// <summary>
    /// Converts the frame's path into a single curve. A two-point path whose tangents are unset or
    /// point along it becomes a line. Otherwise the curve is a degree-3 interpolation, refitted or
    /// resampled until every vertex after the first lies within minDist/2. The result is then
    /// reduced to a line or an arc when possible.
    /// </summary>
    internal static Curve FitPolylineCurve(PolylineFrame frame, double tol, double minDist, double maxDist)
    {
        var polyline = frame.Path;
        if(polyline.Count() == 2)
        {
            Polyline line = new Polyline();
            line.Add(polyline[0]);
            line.Add(polyline[1]);
            Line _line = new Line(line[0], line[1]);
            if (!frame.StartTangent.IsValid || (frame.StartTangent.IsParallelTo(_line.UnitTangent) == 1))
            {
                if (!frame.EndTangent.IsValid || (frame.EndTangent.IsParallelTo(_line.UnitTangent) == 1))
                {
                    return new LineCurve(_line);
                }
            }
        }
        var knotStyle = CurveKnotStyle.Chord;
        var smoothCrv = Curve.CreateInterpolatedCurve(polyline, 3, knotStyle, frame.StartTangent, frame.EndTangent);
        Curve crv = null;
        // maxDist is passed as Curve.Fit's angle tolerance and minDist as its fit tolerance.
        var _crv = FitCurveWithinLength(smoothCrv, minDist, maxDist);
        double length;
        if (_crv == null)
        {
            length = smoothCrv.GetLength();
            var middist = minDist / 2;
            // Resampling starts coarse at divideCount 512 and halves each round through 1, ten
            // attempts in all. If none fits, crv keeps the count-1 attempt.
            var divideCount = 512;
            while (divideCount > 0)
            {
                Polyline plnew = null;
                if (divideCount == 1)
                    plnew = ToDensePolyline(smoothCrv, minDist, minDist, maxDist * 2);
                else
                    plnew = ToDensePolyline(smoothCrv, divideCount * minDist, minDist, maxDist * 5);

                crv = Curve.CreateInterpolatedCurve(plnew, 3, knotStyle);
                var fits = true;
                // Each vertex except the first must lie within half of minDist of the new curve
                // for the attempt to be accepted.
                foreach (var pt in polyline.Skip(1))
                {
                    _ = crv.ClosestPoint(pt, out var t);
                    var crvpt = crv.PointAt(t);
                    var dist = crvpt.DistanceTo(pt);
                    if (dist > middist)
                    {
                        fits = false;
                        break;
                    }
                }

                if (fits)
                {
                    break;
                }
                divideCount = divideCount / 2;
            }
            // A closer refit using middist as the fit tolerance replaces crv only if Curve.Fit
            // succeeds and keeps the length within 1%.
            var refit = FitCurveWithinLength(crv, middist, maxDist);
            if (refit != null) crv = refit;
        }
        else crv = _crv;
        // The final curve is reduced to a line when IsNearlyLinear accepts it, then to an arc when
        // TryGetArc fits one within tol.
        if (IsNearlyLinear(crv, tol)) return new LineCurve(crv.PointAtStart, crv.PointAtEnd);
        var arc = Arc.Unset;
        if (TryGetArc(crv, tol, out arc)) return new ArcCurve(arc);
        else return crv;
    }

    /// <summary>
    /// Splits a polyline (needs at least two points) at vertices where the returned turning angle
    /// exceeds tol. Each run of two points becomes a line, and each longer run a degree-3
    /// interpolated curve. Example: (0,0),(1,0),(2,0),(2,1) with a small tol yields a curve through
    /// the first three points and a line from (2,0) to (2,1).
    /// </summary>
    internal static Curve SplitPolylineByAngle(Polyline polyline, double tol)
    {
        var pcrvs = new List<Curve>();
        var lastVector = polyline[1] - polyline[0];
        var seg = new List<Point3d>
        {
            polyline[0],
            polyline[1]
        };
        var lastPa = polyline[1];
        for (var i = 2; i < polyline.Count; i++)
        {
            var pb = polyline[i];
            var newVector = pb - lastPa;
            if (Math.Abs(ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(lastVector, newVector)) > tol)
            {

                // The corner vertex lastPa ends the closed run and also starts the next one, so
                // consecutive pieces share endpoints.
                if (seg.Count == 2)
                    pcrvs.Add(new LineCurve(seg[0], seg[1]));
                else
                    pcrvs.Add(Curve.CreateInterpolatedCurve(seg, 3));

                seg.Clear();
                seg.Add(lastPa);
            }
            seg.Add(pb);
            lastVector = newVector;
            lastPa = pb;
        }
        if (seg.Count == 2)
            pcrvs.Add(new LineCurve(seg[0], seg[1]));
        else if (seg.Count > 2)
            pcrvs.Add(Curve.CreateInterpolatedCurve(seg, 3));
        // A single run is returned as it is, not wrapped in a PolyCurve.
        if (pcrvs.Count == 1) return pcrvs[0];
        var result = new PolyCurve();
        foreach (var curve in pcrvs)
            result.Append(curve);
        return result;
    }

    /// <summary>
    /// Returns true with a polyline parameter when the point lies within tol of the polyline but
    /// not within tol of any vertex. Parameters count whole segments plus the fraction along the
    /// current one.
    /// </summary>
    internal static bool TryGetDeviationParameter(Polyline polyline, Point3d point, double tol, out double parameter)
    {
        parameter = polyline.ClosestParameter(point);
        if (point.DistanceTo(polyline.PointAt(parameter)) > tol)
            return false;
        // The nearest vertex is beyond tol, so the closest parameter lies inside a segment and is
        // used as it is.
        if (polyline[polyline.ClosestIndex(point)].DistanceTo(point) > tol)
            return true;
        // Near a vertex, a segment whose interior is within tol of the point and whose projection
        // is more than tol from both of its ends is looked for.
        for (var i = 1; i < polyline.Count; i++)
        {
            var segment = new Line(polyline[i - 1], polyline[i]);
            var segmentParameter = segment.ClosestParameter(point);
            if (segmentParameter > 0 && segmentParameter < 1)
            {
                var segmentPoint = segment.PointAt(segmentParameter);
                if (segmentPoint.DistanceTo(point) < tol && segment.From.DistanceTo(segmentPoint) > tol && segment.To.DistanceTo(segmentPoint) > tol)
                {
                    // Example: a projection 0.25 along the segment from vertex 2 to vertex 3 (i=3)
                    // gives parameter 2.25.
                    parameter = i - 1 + segmentParameter;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Fits a circle or arc to a planar polyline with at least three points. When the first and
    /// last points coincide within tol, a full circle is returned. Otherwise a three-point arc is
    /// returned that every interior vertex lies within tol of. Arc.Unset is returned when the
    /// points are too few, not planar, or off the circle or arc.
    /// </summary>
    internal static Arc FitArcToPoints(Polyline polyline, double tol)
    {
        if (polyline.Count() < 3)
            return Rhino.Geometry.Arc.Unset;
        var plForNurb = Plane.Unset;
        var polylineCurve = new PolylineCurve(polyline);
        if (!polylineCurve.TryGetPlane(out plForNurb, tol))
            return Rhino.Geometry.Arc.Unset;
        bool closed;
        if (polyline[0].DistanceTo(polyline[polyline.Count() - 1]) < tol)
            closed = true;
        else
            closed = false;
        //check if the polyline is arc-like
        if (closed)
        {
            // Index 0 is skipped because it repeats the last point, so each vertex counts once in
            // the centroid and the mean radius.
            var x = 0D;
            var y = 0D;
            var z = 0D;
            for (int i = 1; i < polyline.Count(); i++)
            {
                x += polyline[i].X;
                y += polyline[i].Y;
                z += polyline[i].Z;
            }
            var center = new Point3d(x / (polyline.Count() - 1), y / (polyline.Count() - 1), z / (polyline.Count() - 1));
            var distsum = 0D;
            for (int i = 1; i < polyline.Count(); i++)
            {
                distsum += polyline[i].DistanceTo(center);
            }
            var distave = distsum / (polyline.Count() - 1);
            for (int i = 1; i < polyline.Count(); i++)
            {
                var dist = polyline[i].DistanceTo(center);
                if (Math.Abs(dist - distave) > tol)
                    return Rhino.Geometry.Arc.Unset;
            }
            //generate a new arc
            var realArc = new Arc(new Plane(center, plForNurb.Normal), distave, 2 * Math.PI);
            return realArc;
        }
        else
        {
            // The estimate passes through the first, middle (index Count/2, e.g. 2 of 5) and last
            // points; the loop then checks the vertices strictly between the ends.
            var arcEst = new Arc(polyline[0], polyline[polyline.Count / 2], polyline[polyline.Count - 1]);
            for (int i = 1; i < polyline.Count() - 1; i++)
            {
                if (arcEst.ClosestPoint(polyline[i]).DistanceTo(polyline[i]) > tol)
                    return Rhino.Geometry.Arc.Unset;
            }
            return arcEst;
        }
    }

    /// <summary>
    /// Uses tol for both distance tolerances passed to TryFitArc, and one degree expressed in
    /// radians (π/180 ≈ 0.01745) as the angle tolerance.
    /// </summary>
    internal static bool TryGetArc(Curve curve, double tol, out Arc arc)
    {
        return TryFitArc(curve, tol, tol, 1 * Math.PI / 180, out arc);
    }
}
