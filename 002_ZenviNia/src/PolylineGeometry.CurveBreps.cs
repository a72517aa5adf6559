/*
 * Turns a closed run of curve segments into a flat outline on a best-fit plane, optionally offset
 * and filleted, and from that outline into a flat face or a solid of given thickness centred on
 * that plane. BuildBrepFromCurve and BuildClosedCurve split their input into segments and hand
 * them to BuildOffsetCurveLoop. That method also reports the plane normal and outline centroid
 * through ref parameters, and BuildCappedBrep uses the normal to extrude. MergePolylines joins two
 * closed polylines along a shared edge. RemoveDuplicateLines and RemoveDuplicateCurves drop
 * repeats after bringing each item to a canonical direction.
 */
using System;
using System.Collections.Generic;
using Rhino.Collections;
using Rhino.Geometry;

internal static partial class PolylineGeometry
{
    internal partial class CurveBrepBuilder
    {
        internal static List<Curve> CurveBuffer;

        internal static bool HasPendingCurves = false;

        /// <summary>
        /// Accepts only closed curves and returns null otherwise; unlike BuildClosedCurve it makes
        /// no attempt to close its input. A thickness of zero yields a single planar face.
        /// </summary>
        internal static Brep BuildBrepFromCurve(Curve curve, double radius, double filletRadius, double thickness,
            double tolerance, double minSegmentLength, double angleTolerance)
        {
            if (!curve.IsClosed) return null;
            var segments = SplitIntoSegments(curve);
            return BuildCappedBrep(segments, radius, filletRadius, tolerance, thickness, minSegmentLength, angleTolerance);
        }

        internal static Curve BuildClosedCurve(Curve curve, double radius, double filletRadius, double tolerance,
            double minSegmentLength, double angleTolerance)
        {
            // Works on a copy, so the caller's curve is not changed when it is closed.
            var closed = curve.DuplicateCurve();
            if (!closed.IsClosed)
            {
                // MakeClosed is tried first; if it fails, a straight line from the end back to the
                // start is joined on, and the first joined result replaces the copy.
                if (!closed.MakeClosed(tolerance))
                {
                    var closingLine = new LineCurve(closed.PointAtEnd, closed.PointAtStart);
                    var joined = Curve.JoinCurves(new[] { closed, closingLine });
                    if (joined != null && joined.Length > 0) closed = joined[0];
                }

                // If neither attempt gives a closed curve, null is returned before any segmenting.
                if (!closed.IsClosed) return null;
            }

            var segments = SplitIntoSegments(closed);
            return BuildOffsetCurve(segments, radius, filletRadius, tolerance, minSegmentLength, angleTolerance);
        }

        /// <summary>
        /// Polylines become one LineCurve per consecutive vertex pair, so a closed polyline of 4
        /// corners (5 vertices) gives 4 lines; poly-curves are exploded into their pieces. Any
        /// other curve gives an empty list, which BuildOffsetCurveLoop rejects as fewer than two
        /// segments. Null input gives null.
        /// </summary>
        private static List<Curve> SplitIntoSegments(Curve curve)
        {
            if (curve == null) return null;
            var segments = new List<Curve>();
            if (curve.IsPolyline())
            {
                var polyline = new Polyline();
                if (curve.TryGetPolyline(out polyline))
                    for (var index = 1; index < polyline.Count; index++)
                        segments.Add(new LineCurve(polyline[index - 1], polyline[index]));
            }
            else if (curve is PolyCurve polyCurve)
            {
                if (polyCurve != null) segments.AddRange(polyCurve.Explode());
            }

            return segments;
        }

        /// <summary>
        /// Starts the loop builder with an unset normal and centroid and discards the values it
        /// writes back.
        /// </summary>
        internal static Curve BuildOffsetCurve(List<Curve> segments, double radius, double filletRadius,
            double tolerance, double minSegmentLength, double angleTolerance)
        {
            var normal = Vector3d.Unset;
            var centroid = Point3d.Unset;
            return BuildOffsetCurveLoop(segments, radius, filletRadius, tolerance, ref normal, ref centroid,
                minSegmentLength, angleTolerance);
        }

        /// <summary>
        /// Fits a plane to all segment endpoints, brings each kept segment into that plane, and
        /// chains the segments end to end by reversing them as needed. It then either joins them
        /// directly or builds the outline through CreateOffsetChain, with area checks sized from
        /// the radii. It writes the plane normal into normal and, once a planar face is made, the
        /// outline centroid into centroid; failures return null.
        /// </summary>
        private static Curve BuildOffsetCurveLoop(List<Curve> segments, double radius, double filletRadius,
            double tolerance, ref Vector3d normal, ref Point3d centroid, double minSegmentLength,
            double angleTolerance)
        {
            if (segments.Count < 2) return null;

            var plane = default(Plane);
            var segmentPlane = default(Plane);
            var endPoints = new List<Point3d>(segments.Count * 2);
            foreach (var segment in segments)
            {
                endPoints.Add(segment.PointAtStart);
                endPoints.Add(segment.PointAtEnd);
            }

            var index = 0;
            // The plane is fitted to both ends of every segment, so curved segments contribute
            // only their endpoints; projection is the flattening transform used for curves that
            // cannot be kept as they are.
            Plane.FitPlaneToPoints(endPoints, out plane);
            var projection = Transform.PlanarProjection(plane);
            var curves = new List<Curve>();
            // Segments not longer than minLength are dropped. By default minLength is the smaller
            // of a quarter of the radius and the fillet radius, e.g. radius 2 and fillet 1 give
            // min(0.5, 1) = 0.5. A positive minSegmentLength overrides it. A negative fillet
            // radius with no override makes the default negative, so length then drops nothing.
            double length = 0, minLength = Math.Min(radius / 4, filletRadius);
            if (minSegmentLength > 0.0) minLength = minSegmentLength;

            // Scans for the first segment long enough to keep; it seeds curves, and index is left
            // on it for the chaining loop below.
            while (index < segments.Count)
            {
                var first = segments[index].DuplicateCurve();
                length = first.GetLength();
                if (length > minLength)
                {
                    // Straight segments are rebuilt as lines between the closest points of their
                    // endpoints on the plane.
                    if (first.IsLinear(tolerance))
                        curves.Add(new LineCurve(plane.ClosestPoint(first.PointAtStart),
                            plane.ClosestPoint(first.PointAtEnd)));
                    else
                    {
                        // A non-straight segment is kept untouched only when it is planar, its own
                        // plane's origin lies on the fitted plane within tolerance, and its normal
                        // is parallel or antiparallel to the plane's within angleTolerance;
                        // otherwise it is projected.
                        var project = true;
                        if (first.TryGetPlane(out segmentPlane))
                            if (plane.ClosestPoint(segmentPlane.Origin).DistanceTo(segmentPlane.Origin) < tolerance)
                                if (plane.ZAxis.IsParallelTo(segmentPlane.ZAxis, angleTolerance) != 0)
                                {
                                    curves.Add(first);
                                    project = false;
                                }

                        if (project)
                        {
                            // Projection needs a deformable curve; if the segment cannot be made
                            // deformable, it is replaced by the straight chord between its
                            // projected endpoints.
                            if (!first.IsDeformable)
                            {
                                if (!first.MakeDeformable())
                                {
                                    var start = first.PointAtStart;
                                    var end = first.PointAtEnd;
                                    start.Transform(projection);
                                    end.Transform(projection);
                                    first = new LineCurve(start, end);
                                }
                                else
                                {
                                    first.Transform(projection);
                                }
                            }
                            else
                            {
                                first.Transform(projection);
                            }

                            curves.Add(first);
                        }
                    }

                    // Before any later segment is added, the first kept curve is oriented so that
                    // its end is the endpoint nearer the next raw segment. If the last segment is
                    // the first one long enough, the next segment wraps around to the first one.
                    var firstStart = curves[0].PointAtStart;
                    var firstEnd = curves[0].PointAtEnd;
                    var nextStart = segments[(index + 1) % segments.Count].PointAtStart;
                    var nextEnd = segments[(index + 1) % segments.Count].PointAtEnd;
                    if (Math.Min(firstStart.DistanceTo(nextStart), firstStart.DistanceTo(nextEnd)) <
                        Math.Min(firstEnd.DistanceTo(nextStart), firstEnd.DistanceTo(nextEnd)))
                        curves[0].Reverse();
                    // Only one seed segment is taken; the chaining loop starts at the segment
                    // after it.
                    break;
                }

                index++;
            }

            // previous indexes the last curve added. Each kept segment adds exactly one curve and
            // skipped ones leave previous unchanged, so it always equals curves.Count - 1 here.
            var previous = 0;
            for (index++; index < segments.Count; index++)
            {
                var segment = segments[index].DuplicateCurve();
                length = segment.GetLength();
                // A later segment is skipped only when it is strictly shorter than minLength.
                if (length < minLength) continue;
                // Orients the segment to continue from the previous curve: it is reversed when its
                // end, rather than its start, is nearer the previous curve's end point.
                if (segment.PointAtEnd.DistanceTo(curves[previous].PointAtEnd) <
                    segment.PointAtStart.DistanceTo(curves[previous].PointAtEnd))
                    segment.Reverse();
                if (segment.IsLinear(tolerance))
                    curves.Add(new LineCurve(plane.ClosestPoint(segment.PointAtStart),
                        plane.ClosestPoint(segment.PointAtEnd)));
                else
                {
                    // Same keep-or-project rule as for the seed segment.
                    var project = true;
                    if (segment.TryGetPlane(out segmentPlane))
                        if (plane.ClosestPoint(segmentPlane.Origin).DistanceTo(segmentPlane.Origin) < tolerance)
                            if (plane.ZAxis.IsParallelTo(segmentPlane.ZAxis, angleTolerance) != 0)
                            {
                                curves.Add(segment);
                                project = false;
                            }

                    if (project)
                    {
                        if (!segment.IsDeformable)
                        {
                            if (!segment.MakeDeformable())
                            {
                                var start = segment.PointAtStart;
                                var end = segment.PointAtEnd;
                                start.Transform(projection);
                                end.Transform(projection);
                                segment = new LineCurve(start, end);
                            }
                            else
                            {
                                segment.Transform(projection);
                            }
                        }
                        else
                        {
                            segment.Transform(projection);
                        }

                        curves.Add(segment);
                    }
                }

                previous++;
            }

            // The fitted plane's normal is handed back through the ref parameter; BuildCappedBrep
            // extrudes along it.
            normal = plane.ZAxis;
            var breps = default(Brep[]);

            // With no radius and a zero fillet radius the flattened segments are simply joined.
            // The first joined curve is returned only if it is closed, and no area checks or
            // centroid apply.
            if (radius <= 0.0 && Math.Abs(filletRadius) == 0.0)
            {
                var joinedCurves = Curve.JoinCurves(curves.ToArray(), tolerance);
                if (joinedCurves[0].IsClosed) return joinedCurves[0];
                return null;
            }

            if (curves.Count < 2) return null;

            var points = new List<Point3d>();
            // With a positive fillet radius, runs of consecutive curves whose tangents meet
            // parallel or antiparallel within angleTolerance are joined into one curve. Only real
            // corners remain, and points collects the start of each merged run as the corner list.
            if (filletRadius > 0.0)
            {
                var original = curves;
                curves = new List<Curve>();
                var last = original.Count - 1;
                var current = original[0];
                var joined = new Curve[0];
                index = 0;
                while (index < last)
                {
                    current = original[index];
                    var next = original[index + 1];
                    // Keeps absorbing the next curve while the tangent at the end of current
                    // matches the start tangent of the next curve; it stops when a join fails or
                    // the last curve is reached.
                    while (next.TangentAt(next.Domain.Min)
                               .IsParallelTo(current.TangentAt(current.Domain.Max), angleTolerance) != 0)
                    {
                        joined = Curve.JoinCurves(new CurveList(new[] { current, next }), tolerance);
                        if (joined.GetUpperBound(0) < 0) break;
                        current = joined[0];
                        index++;
                        if (index >= last) break;
                        next = original[index + 1];
                    }

                    points.Add(current.PointAtStart);
                    curves.Add(current);
                    index++;
                }

                // If the outer loop ended on the last curve without merging it, that curve is
                // added as its own run. When the inner loop consumed it, index has passed last and
                // nothing is added.
                if (index <= last)
                {
                    curves.Add(original[last]);
                    points.Add(original[last].PointAtStart);
                }

                // Wrap-around check across the seam: if the end tangent of the last run matches
                // the start tangent of the first run under the default parallel test, the two are
                // joined and the joined curve replaces the first run.
                last = curves.Count - 1;
                current = curves[0];
                var lastCurve = curves[last];
                var lastTangent = lastCurve.TangentAt(lastCurve.Domain.Max);
                if (Convert.ToBoolean(lastTangent.IsParallelTo(current.TangentAt(current.Domain.Min))))
                {
                    joined = Curve.JoinCurves(new CurveList(new[] { lastCurve, current }), tolerance);
                    if (joined.Length != 0)
                    {
                        curves.RemoveAt(last);
                        if (curves.Count == 0)
                            curves.Add(joined[0]);
                        else
                            curves[0] = joined[0];
                        points[0] = joined[0].PointAtStart;
                    }
                }

                // Repeats the first corner so the corner list describes a closed polygon.
                points.Add(points[0]);
            }
            else
            {
                // Without a positive fillet, the corner list is the start of the first curve
                // followed by the end of each curve, which already returns to the start when the
                // chain is closed.
                points.Add(curves[0].PointAtStart);
                for (var curveIndex = 0; curveIndex < curves.Count; curveIndex++) points.Add(curves[curveIndex].PointAtEnd);
            }

            // Merging can shrink the list to one curve, which is too few for an outline.
            if (curves.Count < 2) return null;

            double minArea = 0.0;

            // Closes the corner polygon if its ends are more than tolerance apart; the planar face
            // built from it supplies the area and centroid used below.
            if (points[0].DistanceTo(points[points.Count - 1]) > tolerance) points.Add(points[0]);
            var outline = new Polyline(points);
            breps = Brep.CreatePlanarBreps(new PolylineCurve(outline), tolerance);

            if (breps == null)
            {
                return null;
            }

            // Area and centroid come from the first planar face only.
            if (breps.GetUpperBound(0) >= 0)
            {
                var outlineProperties = AreaMassProperties.Compute(breps[0]);
                centroid = outlineProperties.Centroid;
                var area = Math.Abs(outlineProperties.Area);
                Curve pipe;
                // A negative fillet radius skips the area checks and passes the negative value
                // straight to CreateOffsetChain.
                if (filletRadius < 0.0)
                {
                    pipe = CreateOffsetChain(curves, points, radius, filletRadius, centroid, normal, tolerance, plane,
                        minLength, angleTolerance);
                }
                else
                {
                    // minArea is the area of a disc of the fillet radius, and the polygon must be
                    // at least that large. E.g. fillet 1 gives about 3.14, so a polygon of area 5
                    // passes this test. Because 5 is under 2 × 3.14 = 6.28, it also triggers the
                    // unfilleted trial below.
                    minArea = Math.PI * filletRadius * filletRadius;
                    if (filletRadius == 0.0)
                    {
                        // With a zero fillet the threshold is a disc of the offset radius instead,
                        // e.g. radius 2 needs an area of at least about 12.57; minArea is then
                        // reset to zero for the later checks.
                        minArea = Math.PI * radius * radius;
                        if (area < minArea) return null;

                        minArea = 0.0;
                        pipe = CreateOffsetChain(curves, points, radius, 0.0, centroid, normal, tolerance, plane,
                            minLength, angleTolerance);
                    }
                    else
                    {
                        if (area < minArea) return null;

                        if (area < 2.0 * minArea) // Check if inner surface is left after pipe
                        {
                            // For small outlines an unfilleted chain is built first. It must be
                            // closed and enclose at least minArea before the filleted chain is
                            // attempted.
                            pipe = CreateOffsetChain(curves, points, radius, 0.0, centroid, normal, tolerance, plane,
                                minLength, angleTolerance);
                            if (pipe == null || !pipe.IsClosed) return null;

                            var cap = AreaMassProperties.Compute(pipe);
                            area = Math.Abs(cap.Area);
                            if (area < minArea) return null;
                        }

                        pipe = CreateOffsetChain(curves, points, radius, filletRadius, centroid, normal, tolerance,
                            plane, minLength, angleTolerance);
                    }
                }

                if (pipe == null) return null;

                if (!pipe.IsClosed)
                {
                    return null;
                }

                // Only positive-fillet results are checked again: the final chain must enclose at
                // least minArea, and a failed area computation gives null.
                if (filletRadius > 0.0)
                {
                    var pipeProperties = AreaMassProperties.Compute(pipe);
                    if (pipeProperties == null)
                    {
                        if (!pipe.IsValid) return null;
                        return null;
                    }

                    var pipeArea = Math.Abs(pipeProperties.Area);
                    if (pipeArea < minArea) return null;
                }

                return pipe;
            }

            return null;
        }

        /// <summary>
        /// Builds the outline and makes a planar face from it, which is returned for zero
        /// thickness. Otherwise the outline is extruded along the plane normal by thickness, the
        /// open ends are capped, and the solid is flipped if it faces inward.
        /// </summary>
        internal static Brep BuildCappedBrep(List<Curve> segments, double radius, double filletRadius,
            double tolerance, double thickness, double minSegmentLength, double angleTolerance)
        {
            var normal = Vector3d.Unset;
            var centroid = Point3d.Unset;
            var outline = BuildOffsetCurveLoop(segments, radius, filletRadius, tolerance, ref normal, ref centroid,
                minSegmentLength, angleTolerance);
            var profile = outline;
            if (profile == null) return null;
            var planarBreps = Brep.CreatePlanarBreps(profile, tolerance);
            if (planarBreps == null) return null;
            if (thickness == 0.0) return planarBreps[0];

            // The normal arrives through the ref parameter and is copied and unitized so the
            // extrusion length equals thickness, e.g. thickness 4 gives a 4-unit extrusion.
            var direction = new Vector3d(normal.X, normal.Y, normal.Z);
            direction.Unitize();
            direction *= thickness;
            var extrusion = Surface.CreateExtrusion(profile, direction);
            var solid = Brep.CreateFromSurface(extrusion);
            solid = solid.CapPlanarHoles(tolerance);
            if (solid.SolidOrientation == BrepSolidOrientation.Inward) solid.Flip();
            // Moving back by half the thickness, 2 units for thickness 4, centres the solid on the
            // outline's plane. centered refers to the same Brep object as solid, so the
            // translation applies to the returned solid.
            direction *= -0.5;
            var translation = Transform.Translation(direction);
            var centered = solid;
            centered.Transform(translation);
            return solid;
        }
    }

    /// <summary>
    /// Tries a Brep union first. Both polylines become planar faces and are joined; if that gives
    /// one Brep whose edges join into one curve convertible to a polyline, that polyline is
    /// returned. Otherwise it searches for a shared segment and splices the vertex lists, and
    /// failing that it retries once the polylines are reduced.
    /// </summary>
    internal static Polyline MergePolylines(Polyline first, Polyline second, double tolerance)
    {
        var merged = new Polyline();
        var firstBreps = Brep.CreatePlanarBreps(new PolylineCurve(first), tolerance);
        var secondBreps = Brep.CreatePlanarBreps(new PolylineCurve(second), tolerance);
        if (firstBreps != null && firstBreps.Length > 0 && secondBreps != null && secondBreps.Length > 0)
        {
            var allBreps = new List<Brep>();
            allBreps.AddRange(firstBreps); allBreps.AddRange(secondBreps);
            firstBreps = Brep.JoinBreps(allBreps, tolerance);
            if (firstBreps != null && firstBreps.Length == 1)
            {
                var edges = Curve.JoinCurves(firstBreps[0].DuplicateEdgeCurves(), tolerance);
                if (edges != null && edges.Length == 1)
                {
                    if (edges[0].TryGetPolyline(out merged)) return merged;
                    merged = new Polyline();
                }
            }
        }

        // Walks each segment of first and looks for a segment of second with the same endpoints
        // within tolerance, in either direction; vertices of first before the shared segment are
        // collected into merged as the walk goes.
        for (var firstIndex = 1; firstIndex < first.Count; firstIndex++)
        {
            var previousPoint = first[firstIndex - 1];
            var currentPoint = first[firstIndex];
            for (var secondIndex = 1; secondIndex < second.Count; secondIndex++)
            {
                // Same-direction match: after the shared segment's start, second is walked
                // backwards around the loop, skipping its closing vertex and the shared segment.
                // The rest of first then follows from its current point.
                if (previousPoint.DistanceTo(second[secondIndex - 1]) < tolerance &&
                    currentPoint.DistanceTo(second[secondIndex]) < tolerance)
                {
                    merged.Add(previousPoint);
                    for (var back = secondIndex - 2; back >= 0; back--) merged.Add(second[back]);

                    for (var back = second.Count - 2; back > secondIndex; back--) merged.Add(second[back]);

                    for (; firstIndex < first.Count; firstIndex++) merged.Add(first[firstIndex]);

                    return merged;
                }

                // Opposite-direction match. E.g. first A B C D A and second B E F C B: segment BC
                // of first matches C→B at index 4 of second. merged becomes A, B, then second from
                // index 1 to 3 (E, F, C), then first from D on, giving A B E F C D A.
                if (previousPoint.DistanceTo(second[secondIndex]) >= tolerance ||
                    currentPoint.DistanceTo(second[secondIndex - 1]) >= tolerance) continue;
                merged.Add(previousPoint);
                for (var forward = secondIndex + 1; forward < second.Count; forward++) merged.Add(second[forward]);

                for (var forward = 1; forward < secondIndex; forward++) merged.Add(second[forward]);

                for (firstIndex++; firstIndex < first.Count; firstIndex++) merged.Add(first[firstIndex]);

                return merged;
            }

            // No match for this segment, so its start joins the merged outline.
            merged.Add(previousPoint);
        }

        // With no shared segment, the collected points are discarded. If reduction changed either
        // vertex count, the merge is retried on the reduced polylines; otherwise the result is
        // null.
        var reducedFirst = ReducePolyline(first, tolerance);
        var reducedSecond = ReducePolyline(second, tolerance);
        if (reducedFirst.Count != first.Count || second.Count != reducedSecond.Count)
            return MergePolylines(reducedFirst, reducedSecond, tolerance);

        return null;
    }

    /// <summary>
    /// Lines shorter than tolerance are dropped. Each remaining line is turned to point toward
    /// increasing X, or increasing Y when X agrees within tolerance, or increasing Z when X and Y
    /// both agree, so a line and its reverse compare equal. The returned lines carry this canonical
    /// direction, not their input direction.
    /// </summary>
    internal static List<Line> RemoveDuplicateLines(List<Line> lines, double tolerance)
    {
        var unique = new List<Line>();
        foreach (var line in lines)
        {
            var reverse = false;
            if (!(line.Length < tolerance))
            {
                var from = line.From;
                var to = line.To;
                if (Math.Abs(to.X - from.X) < tolerance)
                {
                    if (Math.Abs(to.Y - from.Y) < tolerance)
                    {
                        if (to.Z < from.Z) reverse = true;
                    }
                    else if (to.Y < from.Y)
                    {
                        reverse = true;
                    }
                }
                else if (to.X < from.X)
                {
                    reverse = true;
                }

                var exists = false;
                if (reverse)
                {
                    from = line.To;
                    to = line.From;
                }

                for (var index = 0; index < unique.Count; index++)
                {
                    var existing = unique[index];
                    // A line matches only when both canonical endpoints lie within tolerance of an
                    // already kept line. The scan is linear, so the whole pass is quadratic in the
                    // line count.
                    if (!(from.DistanceTo(existing.From) < tolerance) || !(to.DistanceTo(existing.To) < tolerance)) continue;
                    exists = true;
                    break;
                }

                if (!exists)
                {
                    unique.Add(new Line(from, to));
                }
            }
        }

        return unique;
    }

    /// <summary>
    /// Uses the same length filter and canonical-direction rule as RemoveDuplicateLines but returns
    /// the input curves themselves, unreversed. Straight curves compare by canonical endpoints and
    /// closed curves by AreCurvesCoincident against earlier closed ones. Open curves are compared
    /// by AreCurvesCoincident after reorienting.
    /// </summary>
    internal static List<Curve> RemoveDuplicateCurves(List<Curve> curves, double tolerance)
    {
        var unique = new List<Curve>();
        var openCurves = new List<Curve>();
        var closed = new List<Curve>();
        var straightLines = new List<Line>();
        foreach (var curve in curves)
        {
            var reverse = false;
            if (!(curve.GetLength() < tolerance))
            {
                var start = curve.PointAtStart;
                var end = curve.PointAtEnd;
                if (Math.Abs(end.X - start.X) < tolerance)
                {
                    if (Math.Abs(end.Y - start.Y) < tolerance)
                    {
                        if (end.Z < start.Z) reverse = true;
                    }
                    else if (end.Y < start.Y)
                    {
                        reverse = true;
                    }
                }
                else if (end.X < start.X)
                {
                    reverse = true;
                }

                var exists = false;
                if (curve.IsLinear(tolerance))
                {
                    if (reverse)
                    {
                        start = curve.PointAtEnd;
                        end = curve.PointAtStart;
                    }

                    for (var index = 0; index < straightLines.Count; index++)
                    {
                        var line = straightLines[index];
                        if (!(start.DistanceTo(line.From) < tolerance) || !(end.DistanceTo(line.To) < tolerance)) continue;
                        exists = true;
                        break;
                    }

                    if (!exists)
                    {
                        unique.Add(curve);
                        // Stores the canonical endpoints for later comparison, while unique keeps
                        // the original curve.
                        straightLines.Add(new Line(start, end));
                    }
                }
                else
                {
                    if (curve.IsClosed)
                    {
                        foreach (var closedCurve in closed)
                            if (AreCurvesCoincident(closedCurve, curve, tolerance, true))
                            {
                                exists = true;
                                break;
                            }

                        if (!exists)
                        {
                            unique.Add(curve);
                            closed.Add(curve);
                        }
                    }
                    else
                    {
                        // An open curve in non-canonical direction is compared through a reversed
                        // copy, so the input curve is not modified; that copy is what later curves
                        // are compared against.
                        var oriented = curve;
                        if (reverse)
                        {
                            oriented = curve.DuplicateCurve();
                            oriented.Reverse();
                        }

                        foreach (var openCurve in openCurves)
                            if (AreCurvesCoincident(oriented, openCurve, tolerance, false))
                            {
                                exists = true;
                                break;
                            }

                        if (!exists)
                        {
                            openCurves.Add(oriented);
                            unique.Add(curve);
                        }
                    }
                }
            }
        }

        return unique;
    }

    /// <summary>
    /// Cosine of one degree (the argument is π/180 radians), about 0.99985.
    /// </summary>
    internal static double DefaultTolerance = Math.Cos(0.017453292519943295);
}
