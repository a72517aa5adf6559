/*
 * Turns curves into polylines and polylines back into lines, circles and arcs, and adds a few
 * helpers for extending, closing and slicing profiles. recursiveNurbToPolyLine splits a curve at
 * parameter midpoints until each piece is close enough to its chord, and appends the piece end
 * points to a shared polyline. polylineToPolycurve goes the other way. It tries a single line,
 * then a full circle or a single arc, and then uses detectPcArc to find arc runs, with simplified
 * line runs between them. confirmIsCircle, shiftClosedEndPoint and convert support that path; the
 * remaining methods stand alone and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino;

namespace ZenviNia.Geometry
{
    internal static partial class Curves
    {
        /// <summary>
        /// Subdivides curve over [intervalStart, intervalEnd], whose end points are start and end.
        /// It appends end to pl once a piece passes one of the straightness tests, so the left half
        /// always recurses first and points arrive in parameter order. The shown branches add only
        /// piece end points, never start.
        /// </summary>
        static private void recursiveNurbToPolyLine(Curve curve, Polyline pl, double deviationTol, double shortLength, double angTol, double intervalStart, double intervalEnd, Point3d start, Point3d end)
        {
            // A null trim ends this branch without adding any point.
            Curve crv = curve.Trim(intervalStart, intervalEnd);
            if (crv == null)
                return;
            double length = LengthApproximate(crv, deviationTol);
            if (length < shortLength)
            { return; }//This is done as a tolerance based interpretation of short whereas Grasshoppper uses a length base interpretation

            // When checkPrimitive reports true, the piece counts as handled and is not subdivided
            // further.
            if (checkPrimitive(crv, pl, deviationTol, shortLength, angTol, 1))
                return;

            // Parameter midpoint, not arc-length midpoint, so pieces can differ in length on
            // unevenly parameterised curves.
            double intervalMid = (intervalStart + intervalEnd) / 2;
            Line chardLine = new Line(start, end);

            // These shortcuts are skipped only when a closed curve is processed over its whole
            // loop: its start and end coincide, so the chord has zero length and any piece would
            // look like a short line.
            if (!curve.IsClosed || !(curve.PointAtStart.DistanceTo(curve.PointAt(intervalStart)) < deviationTol) || !(curve.PointAtEnd.DistanceTo(curve.PointAt(intervalEnd)) < deviationTol))
            {
                if (crv.IsLinear(deviationTol))
                {
                    pl.Add(end);
                    return;
                }
                double curveLength = crv.GetLength();
                double lineLength = chardLine.Length;
                // Cheap pre-test: the curve is only a little longer than its chord. For example, a
                // curve length of 10.02 against a chord of 10.0 passes when shortLength is 0.05,
                // and then nine interior points are checked against the finite chord.
                if (Math.Abs(curveLength - lineLength) < shortLength)
                {
                    double[] parameters = crv.DivideByCount(10, false);
                    bool isWithin = true;
                    foreach (double t in parameters)
                    {
                        Point3d pt = crv.PointAt(t);
                        Point3d closestPT = chardLine.ClosestPoint(pt, true);
                        double d = pt.DistanceTo(closestPT);
                        if (d > deviationTol)
                        {
                            isWithin = false;
                            break;
                        }
                    }
                    if (isWithin)
                    {
                        pl.Add(end);
                        return;
                    }
                }
            }
            // Second chance for nearly straight pieces: the chord direction is compared with the
            // start tangent of curve, the untrimmed input.
            if (BasicOpenNurbs.calcAngleBetweenVectors(chardLine.Direction, curve.TangentAtStart) < angTol)
            {
                // Step of one tenth of the trimmed domain, so about nine interior parameters are
                // sampled.
                double interval = (crv.Domain.Max - crv.Domain.Min) / 10;
                bool faulted = false;
                for (double t = crv.Domain.Min + interval; t < crv.Domain.Max; t += interval)
                {
                    Point3d pt = crv.PointAt(t);
                    // Here the distance is measured to the unbounded line through the chord, not
                    // to the segment.
                    if (pt.DistanceTo(chardLine.ClosestPoint(pt, false)) > deviationTol)
                    {
                        faulted = true;
                        break;
                    }
                }
                if (!faulted)
                {
                    pl.Add(end);
                    return;
                }
            }
            // Split point on the original curve, so both halves stay in curve's parameter space.
            Point3d mid = curve.PointAt(intervalMid);
            recursiveNurbToPolyLine(curve, pl, deviationTol, shortLength, angTol, intervalStart, intervalMid, start, mid);
            recursiveNurbToPolyLine(curve, pl, deviationTol, shortLength, angTol, intervalMid, intervalEnd, mid, end);
        }

        /// <summary>
        /// Builds one line segment per consecutive vertex pair; a polyline with fewer than two
        /// points gives an empty PolyCurve.
        /// </summary>
        internal static PolyCurve convert(Polyline pline)
        {
            PolyCurve pc = new PolyCurve();
            for (int i = 1; i < pline.Count; i++)
                pc.Append(new Line(pline[i - 1], pline[i]));
            return pc;
        }


        /// <summary>
        /// Closes an open profile in place by appending segments from its end back to its start,
        /// and returns true on every path. It tries four cases in order: both ends on the same
        /// outer side of bbToVoid, both ends nearest the same bounding-box corner, a chord parallel
        /// to dir, and finally a detour pushed out along dir.
        /// </summary>
        internal static bool closeCutterProfileXY(PolyCurve polycurve, Vector3d dir, double tol, BoundingBox bbToVoid)
        {
            BoundingBox bb = polycurve.GetBoundingBox(true);
            Point3d bbMin = bb.Min;
            Point3d bbMax = bb.Max;
            Point3d pt0 = polycurve.PointAtStart;
            Point3d pt1 = polycurve.PointAtEnd;
            Point3d pt = Point3d.Unset;
            // Both ends lie beyond the same X or Y face of bbToVoid, so a straight closing line
            // stays outside that box.
            if (bbToVoid.IsValid && ((pt1.Y < bbToVoid.Min.Y && pt0.Y < bbToVoid.Min.Y) || (pt1.Y > bbToVoid.Max.Y && pt0.Y > bbToVoid.Max.Y) || (pt1.X < bbToVoid.Min.X && pt0.X < bbToVoid.Min.X) || (pt1.X > bbToVoid.Max.X && pt0.X > bbToVoid.Max.X)))
            {
                polycurve.Append(new Line(pt1, pt0));
                return true;
            }

            // Finds, separately for each end, the nearest of four corners: Min, Max and the two
            // mixed X/Y corners. For a profile flat in XY these are the four corners of its box.
            Point3d closestCornerStart = bb.Min;
            Point3d closestCornerEnd = bb.Min;
            double dist = pt0.DistanceTo(bb.Min);
            double dist2 = pt1.DistanceTo(bb.Min);
            double dist3 = pt0.DistanceTo(bb.Max);
            if (dist3 < dist)
            {
                dist = dist3;
                closestCornerStart = bb.Max;
            }
            dist3 = pt1.DistanceTo(bb.Max);
            if (dist3 < dist2)
            {
                dist2 = dist3;
                closestCornerEnd = bb.Max;
            }
            Point3d extra = bb.Corner(false, true, false);
            dist3 = pt0.DistanceTo(extra);
            if (dist3 < dist)
            {
                dist = dist3;
                closestCornerStart = extra;
            }
            dist3 = pt1.DistanceTo(extra);
            if (dist3 < dist2)
            {
                dist2 = dist3;
                closestCornerEnd = extra;
            }
            extra = bb.Corner(true, false, false);
            dist3 = pt0.DistanceTo(extra);
            if (dist3 < dist)
            {
                dist = dist3;
                closestCornerStart = extra;
            }
            dist3 = pt1.DistanceTo(extra);
            if (dist3 < dist2)
            {
                dist2 = dist3;
                closestCornerEnd = extra;
            }
            // Both ends share a nearest corner, so the profile is closed around that corner with
            // two segments.
            if (closestCornerStart.DistanceTo(closestCornerEnd) < tol)
            {
                polycurve.Append(new Line(pt1, closestCornerStart));
                polycurve.Append(new Line(closestCornerStart, pt0));
                return true;
            }

            Vector3d unit = dir;
            unit.Unitize();
            // IsParallelTo returns nonzero for parallel and anti-parallel vectors; the tolerance
            // is π/1800, that is 0.1 degrees.
            if ((pt1 - pt0).IsParallelTo(dir, Math.PI / 1800) != 0)
            {
                polycurve.Append(new Line(pt1, pt0));
                return true;
            }
            // Pushes both ends along dir by 1.2 times the box diagonal, so the closing edge lies
            // beyond the profile. For example, a diagonal of 10 gives an offset of 12.
            Point3d end1 = polycurve.PointAtEnd + unit * bb.Diagonal.Length * 1.2;
            Point3d end2 = polycurve.PointAtStart + unit * bb.Diagonal.Length * 1.2;
            polycurve.Append(new Line(polycurve.PointAtEnd, end1));
            polycurve.Append(new Line(end1, end2));
            polycurve.Append(new Line(end2, polycurve.PointAtStart));
            return true;
        }

        /// <summary>
        /// Lengthens the arc by arc length. The length is turned into an angle, so a radius of 5
        /// and a length of 2 give 0.4 rad per chosen end. Arc is a value type, so the caller's arc
        /// is left unchanged.
        /// </summary>
        internal static Arc extend(Arc arc, CurveEnd curveEnd, double length)
        {
            double angLength = length / arc.Radius;
            Arc result = arc;
            if (curveEnd == CurveEnd.Start || curveEnd == CurveEnd.Both)
                result.StartAngle = result.StartAngle - angLength;
            if (curveEnd == CurveEnd.End || curveEnd == CurveEnd.Both)
                result.EndAngle = result.EndAngle + angLength;
            return result;
        }
        /// <summary>
        /// Returns a new PolyCurve in which only the first and/or last segment is extended, and the
        /// middle segments are appended as they are. When Extend returns null, the unextended
        /// segment is kept. For CurveEnd.None the input object itself is returned.
        /// </summary>
        internal static PolyCurve extend(PolyCurve polycurve, CurveEnd curveEnd, double length, CurveExtensionStyle style, double tol)
        {
            if (curveEnd == CurveEnd.None)
                return polycurve;
            PolyCurve clone = new PolyCurve();
            Curve segment = polycurve.SegmentCurve(0);
            // A single segment is extended at the requested end or ends in one call.
            if (polycurve.SegmentCount == 1)
            {
                Curve crv = segment.Extend(curveEnd, length, style);
                if (crv == null)
                    clone.Append(segment);
                else
                    clone.Append(crv);
                return clone;
            }
            if (curveEnd == CurveEnd.Both || curveEnd == CurveEnd.Start)
            {
                Curve extended = segment.Extend(CurveEnd.Start, length, style);
                if (extended == null)
                    clone.Append(segment);
                else
                    clone.Append(extended);
            }
            else
                clone.Append(segment);
            for (int i = 1; i < polycurve.SegmentCount - 1; i++)
                clone.Append(polycurve.SegmentCurve(i));
            if (curveEnd == CurveEnd.Both || curveEnd == CurveEnd.End)
            {
                segment = polycurve.SegmentCurve(polycurve.SegmentCount - 1);
                Curve extended = segment.Extend(CurveEnd.End, length, style);
                if (extended == null)
                    clone.Append(segment);
                else
                    clone.Append(extended);
            }
            else
            {
                clone.Append(polycurve.SegmentCurve(polycurve.SegmentCount - 1));
            }
            return clone;
        }
        /// <summary>
        /// Rotates a closed polyline, whose last point equals its first, so that it starts at the
        /// interior vertex with the largest turning angle. Segments parallel to the current
        /// direction are skipped without updating unit, so a collinear run is compared as one
        /// direction. The turn at vertex 0 is never measured.
        /// </summary>
        internal static Polyline shiftClosedEndPoint(Polyline polyline)
        {
            int poorestLocation = 0;
            Vector3d unit = polyline[1] - polyline[0];
            double largestAngle = 0;
            for (int i = 2; i < polyline.Count; i++)
            {
                Vector3d segment = polyline[i] - polyline[i - 1];
                if (segment.IsParallelTo(unit, Math.PI / 1800) == 1)
                    continue;
                double angle = BasicOpenNurbs.calcAngleBetweenVectors(unit, segment);
                if (angle > largestAngle)
                {
                    poorestLocation = i - 1;
                    largestAngle = angle;
                }
                unit = segment;
            }
            // No turn larger than 0 was found, so the order is kept.
            if (poorestLocation == 0)
                return polyline;
            Polyline result = new Polyline();
            // Copies from the new start through the closing point, then points 1 to
            // poorestLocation, skipping index 0 because it duplicates the last point. For example,
            // with five points and poorestLocation 2 the result is p2, p3, p4, p1, p2.
            for (int i = poorestLocation; i < polyline.Count; i++)
                result.Add(polyline[i]);
            for (int i = 1; i <= poorestLocation; i++)
                result.Add(polyline[i]);
            return result;
        }

        /// <summary>
        /// Recovers geometry from a polyline in this order: a single line, then a full circle for
        /// closed input with more than eight points, then a single arc for open input with more
        /// than eight points, and otherwise alternating arcs and simplified line runs. If no arc is
        /// found, it falls back to plain segments in the original vertex order.
        /// </summary>
        internal static PolyCurve polylineToPolycurve(Polyline polyline, double angTolRadians, double tol, double adjLenFactor) //pyramid should be v small angle while smalltooth should be v large angle
        {
            PolyCurve pc = null;
            Line ln = new Line(polyline[0], polyline[polyline.Count - 1]);
            bool allWithinTol = true;
            // Circle tests use half the tolerance, which is stricter than the tolerance used for
            // the line and arc tests.
            double devTol = tol / 2;
            for (int i = 1; i < polyline.Count - 1; i++)
            {
                Point3d pt = polyline[i];
                Point3d pt2 = ln.ClosestPoint(pt, true);
                double length = pt2.DistanceTo(pt);
                if (length > tol)
                { allWithinTol = false; break; }
            }
            if (allWithinTol)
            {
                pc = new PolyCurve();
                pc.Append(ln);
                return pc;
            }
            Polyline pl = polyline;
            Arc a = Arc.Unset;
            if (polyline.IsClosedWithinTolerance(devTol) && polyline.Count > 8)
            {
                // First guess: a circle through points at roughly 0, 1/3 and 2/3 of the way
                // around.
                a = new Arc(polyline[0], polyline[(int)(polyline.Count / 3)], polyline[(int)(polyline.Count * 2 / 3)]);
                Circle c = new Circle(a);
                bool fits = true;
                for (int i = 0; i < polyline.Count; i++)
                {
                    Point3d pt = polyline[i];
                    double length = pt.DistanceTo(c.ClosestPoint(pt));
                    if (length > devTol)
                    {
                        // The fit is rebuilt through the first point, the last point and the
                        // midpoint between the offending point and its projection; fits then
                        // reflects the interior check of the latest rebuild.
                        a = new Arc(polyline[0], (pt + c.ClosestPoint(pt)) / 2, polyline[polyline.Count - 1]); ;
                        c = new Circle(a);
                        fits = true;
                        for (int j = 1; j < polyline.Count - 1; j++)
                        {
                            pt = polyline[j];
                            length = pt.DistanceTo(c.ClosestPoint(pt));
                            if (length > devTol)
                            {
                                fits = false;
                                break;
                            }
                        }
                    }
                }
                if (fits)
                {
                    if (confirmIsCircle(polyline, c, tol))
                    {
                        pc = new PolyCurve();
                        pc.Append(new ArcCurve(c));
                        return pc;
                    }
                }
                bool isCircle = true;
                // Second circle attempt: the longest line from any first-half vertex to the three
                // vertices near the opposite index n/2 is taken as a diameter.
                Line longest = new Line(polyline[0], polyline[polyline.Count / 2]);
                for (int i = 0; i < polyline.Count / 2; i++)
                {
                    Point3d pt = polyline[i];
                    int j = polyline.Count / 2;
                    Line l = new Line(pt, polyline[j - 1]);
                    if (l.Length > longest.Length)
                        longest = l;
                    l = new Line(pt, polyline[j]);
                    if (l.Length > longest.Length)
                        longest = l;
                    l = new Line(pt, polyline[j + 1]);
                    if (l.Length > longest.Length)
                        longest = l;
                }
                double radius = longest.Length / 2;
                Point3d cen = (longest.From + longest.To) / 2;

                // Every vertex except the closing duplicate must be within 2·tol of that radius.
                for (int i = 0; i < polyline.Count - 1; i++)
                {
                    double d = Math.Abs(polyline[i].DistanceTo(cen) - radius);
                    if (d > 2 * tol)
                    {
                        isCircle = false;
                        break;
                    }
                }
                if (isCircle)
                {
                    // The plane passes through the centre, point 0 and the point about a quarter
                    // of the way around, which fixes the circle's orientation.
                    Circle circle = new Circle(new Plane(cen, polyline[0], polyline[(int)(polyline.Count / 4)]), radius);
                    if (confirmIsCircle(polyline, circle, tol))
                    {
                        PolyCurve result = new PolyCurve();
                        result.Append(new ArcCurve(circle));
                        return result;
                    }
                }
                // No circle fits, so the seam is moved to the sharpest corner before the arc scan,
                // which starts at index 0.
                pl = shiftClosedEndPoint(polyline);
            }
            else if (pl.Count > 8)
            {
                // Open case: an arc through the first, middle and last points, with up to two
                // refits through the midpoint of the worst point and its projection.
                a = new Arc(pl[0], pl[(int)(pl.Count / 2)], pl[pl.Count - 1]);
                bool curveFits = true;
                for (int i = 1; i < polyline.Count - 1; i++)
                {
                    Point3d pt = polyline[i];
                    double length = pt.DistanceTo(a.ClosestPoint(pt));
                    if (length > tol)
                    {
                        a = new Arc(pl[0], (pt + a.ClosestPoint(pt)) / 2, pl[polyline.Count - 1]);
                        curveFits = true;
                        for (int j = 1; j < polyline.Count - 1; j++)
                        {
                            pt = polyline[j];
                            length = pt.DistanceTo(a.ClosestPoint(pt));
                            if (length > tol)
                            {
                                a = new Arc(pl[0], (pt + a.ClosestPoint(pt)) / 2, pl[polyline.Count - 1]);
                                for (int k = 1; k < polyline.Count - 1; k++)
                                {
                                    pt = polyline[k];
                                    length = pt.DistanceTo(a.ClosestPoint(pt));
                                    if (length > tol)
                                    {
                                        curveFits = false;
                                        break;
                                    }

                                }
                            }
                        }
                    }
                }
                if (curveFits)
                {
                    pc = new PolyCurve();
                    pc.Append(a);
                    return pc;
                }
            }

            int startIndx = 0;
            int endIndx = 0;
            // detectPcArc leaves endIndx unchanged when it finds nothing, so the tail step below
            // still starts after the last arc found.
            a = detectPcArc(pl, ref startIndx, ref endIndx, tol, adjLenFactor, angTolRadians);
            if (!a.IsValid)
                return convert(polyline);
            pc = new PolyCurve();
            if (startIndx > 0)
            {
                // The lead-in run includes vertex startIndx, so the lines meet the arc's first
                // point.
                Polyline simpl = simplifyPolyline(pl.Take(startIndx + 1), tol);
                if (simpl != null)
                {
                    for (int j = 1; j < simpl.Count; j++)
                        pc.Append(new Line(simpl[j - 1], simpl[j]));
                }
            }
            pc.Append(a);

            int j1 = endIndx;
            startIndx = endIndx;
            a = detectPcArc(pl, ref startIndx, ref endIndx, tol, adjLenFactor, angTolRadians);
            while (a.IsValid)
            {
                if (j1 < startIndx)
                {
                    // GetRange takes both ends inclusive, from the end of the previous arc to the
                    // start of the next.
                    Polyline simpl = simplifyPolyline(pl.GetRange(j1, startIndx - j1 + 1), tol);
                    if (simpl != null)
                    {
                        for (int j = 1; j < simpl.Count; j++)
                            pc.Append(new Line(simpl[j - 1], simpl[j]));
                    }
                }
                pc.Append(a);
                j1 = endIndx;
                startIndx = endIndx;
                a = detectPcArc(pl, ref startIndx, ref endIndx, tol, adjLenFactor, angTolRadians);
            }
            if (endIndx + 1 < pl.Count)
            {
                // Skip(endIndx) keeps the last arc's end vertex, so the trailing lines join it.
                Polyline simpl = simplifyPolyline(pl.Skip(endIndx), tol);
                if (simpl != null)
                {
                    for (int j = 1; j < simpl.Count; j++)
                        pc.Append(new Line(simpl[j - 1], simpl[j]));
                }
            }
            return pc;
        }

        /// <summary>
        /// Checks the midpoint of every edge, not just the vertices, so a polygon whose corners lie
        /// on the circle but whose edges sag too far is rejected. For a square inside a unit circle
        /// the edge midpoints sit about 0.293 off the circle. The first iteration compares pl[0]
        /// with itself.
        /// </summary>
        private static bool confirmIsCircle(Polyline pl, Circle c, double devTol)
        {
            Point3d pt = pl[0];
            foreach (Point3d pt2 in pl)
            {
                Point3d mid = (pt2 + pt) / 2;
                Point3d cp = c.ClosestPoint(mid);
                double length = mid.DistanceTo(cp);
                if (length > devTol)
                {
                    return false;
                }
                pt = pt2;
            }
            return true;
        }
        /// <summary>
        /// Finds the first arc starting at or after startPos. It needs two consecutive turns within
        /// angTolRadians, grows the run while turns stay small, and then shrinks its end j until an
        /// arc through pl[i], a refined midpoint and pl[j] fits every interior vertex within tol.
        /// On success it sets startPos and endPos; otherwise it returns Arc.Unset and leaves both
        /// refs unchanged.
        /// </summary>
        private static Arc detectPcArc(Polyline pl, ref int startPos, ref int endPos, double tol, double adjLenFactor, double angTolRadians)
        {
            // The length-ratio test applies only when adjLenFactor > 1 and both segments exceed
            // 3·tol. For example, with tol 0.1 and factor 2, segments of 1.0 and 2.5 differ by 2.5
            // times and stop the run.
            double minSegLength = 3 * tol;
            // Stops at Count−3 so that pl[i + 3] exists; fewer than four points yields no arc.
            for (int i = startPos; i < pl.Count - 3; i++)
            {
                Point3d pt1 = pl[i];
                Point3d pt3 = pl[i + 2];
                Point3d pt2 = pl[i + 1];
                Point3d pt4;
                Vector3d v2 = pt3 - pt2;
                Vector3d v1 = pt2 - pt1;
                if (adjLenFactor > 1 && v1.Length > minSegLength && v2.Length > minSegLength && (v2.Length > adjLenFactor * v1.Length || v1.Length > adjLenFactor * v2.Length))
                    continue;

                double ang = BasicOpenNurbs.calcAngleBetweenVectors(v1, v2);
                if (ang > angTolRadians)
                    continue;
                v1 = v2;
                v2 = pl[i + 3] - pt3;
                if (adjLenFactor > 1 && v1.Length > minSegLength && v2.Length > minSegLength && (v2.Length > adjLenFactor * v1.Length || v1.Length > adjLenFactor * v2.Length))
                    continue;

                ang = BasicOpenNurbs.calcAngleBetweenVectors(v1, v2);
                if (ang > angTolRadians)
                    continue;
                int j = 0;
                j = i + 3;
                // j ends at the first vertex where the turn or the length ratio breaks, or at
                // Count−1.
                for (; j < pl.Count - 1; j++)
                {
                    pt2 = pl[j - 1];
                    pt3 = pl[j];
                    pt4 = pl[j + 1];
                    v1 = pt3 - pt2;
                    v2 = pt4 - pt3;
                    if (adjLenFactor > 1 && v1.Length > minSegLength && v2.Length > minSegLength && (v2.Length > adjLenFactor * v1.Length || v1.Length > adjLenFactor * v2.Length))
                    {
                        break;
                    }
                    ang = BasicOpenNurbs.calcAngleBetweenVectors(v1, v2);
                    if (ang > angTolRadians)
                    {
                        break;
                    }
                }
                int lenghty = j;
                // An arc must span at least three segments, from i to i + 3.
                while (j > i + 2)
                {
                    pt3 = pl[j];
                    Point3d mid = pl[(j + i) / 2];
                    Line chord = new Line(pt1, pt3);
                    // The middle vertex sits within tol of the chord, so this span is too flat for
                    // an arc and is shortened.
                    if (chord.ClosestPoint(mid, true).DistanceTo(mid) < tol)
                    {
                        j--;
                        continue;
                    }
                    Arc arc = new Arc(pt1, mid, pt3);
                    bool fits = true;
                    double maxDiff = 0;
                    for (int p = j - 1; p > i; p--)
                    {
                        Point3d pt = pl[p];
                        Point3d closestPt = arc.ClosestPoint(pt);
                        double diff = pt.DistanceTo(closestPt);
                        if (diff > maxDiff)
                        {
                            maxDiff = diff;
                            mid = (pt + closestPt) / 2;
                        }
                    }
                    arc = new Arc(pt1, mid, pt3);
                    for (int p = j - 1; p > i; p--)
                    {
                        Point3d closestPt = arc.ClosestPoint(pl[p]);
                        double diff = closestPt.DistanceTo(pl[p]);
                        if (diff > tol)
                        {
                            fits = false;
                            // A failure at the full run length drops the end by three in total
                            // (here plus the j-- below), and later failures drop it by one.
                            if (j == lenghty)
                                j -= 2;
                            break;
                        }
                    }
                    if (fits)
                    {
                        endPos = j;
                        startPos = i;
                        return arc;
                    }

                    j--;
                }
            }
            return Arc.Unset;
        }
        /// <summary>
        /// Reduces a closed outline, traced out and back, to one centre line. It takes the shortest
        /// edge as the starting cap and averages vertex pairs walked in opposite directions from
        /// its two ends.
        /// </summary>
        internal static Polyline detectAverage(Polyline closed)// assuming 2 directions of polylines and choose one representative
        {
            int s1 = 1;
            double diff = closed[1].DistanceTo(closed[0]);
            for (int i = 2; i < closed.Count; i++)
            {
                double l = closed[i].DistanceTo(closed[i - 1]);
                if (l < diff)
                {
                    diff = l;
                    s1 = i;
                }
            }
            Polyline result = new Polyline();
            // Each output point averages one vertex from each side. For example, nine points
            // (eight distinct) give four output points.
            int limit = (closed.Count - 1) / 2;
            // When the shortest edge ends at the closing point, index 0 is used because it is the
            // same point.
            int s2 = s1 == closed.Count - 1 ? 0 : s1;
            int s3 = s1 - 1;
            for (int i = 0; i < limit; i++)
            {
                result.Add((closed[s2] + closed[s3]) / 2);
                s2++;
                s3--;
                // Indices wrap around the duplicated closing point: s2 goes from Count−1 back to
                // 0, and s3 goes from −1 to Count−2.
                if (s2 == closed.Count - 1)
                    s2 = 0;
                if (s3 < 0)
                    s3 = closed.Count - 2;
            }
            return result;
        }
        /// <summary>
        /// Returns one plane per segment, at the segment midpoint, or null when the polyline is not
        /// planar or any turn measured about the plane normal exceeds π.
        /// </summary>
        internal static List<Plane> concavePolylinePlanes(Polyline pl, double tol)
        {
            Plane worldXY = isPlanar(pl, tol);
            if (!worldXY.IsValid)
                return null;
            double ang = Math.PI;
            // The first turn is measured from the segment running from the last point to pl[0].
            Vector3d v0 = pl[0] - pl[pl.Count - 1];
            Vector3d normal = worldXY.Normal;
            List<Plane> planes = new List<Plane>();
            for (int i = 1; i < pl.Count; i++)
            {
                Point3d now = pl[i];
                Point3d prev = pl[i - 1];
                Vector3d v1 = now - prev;
                double pang = BasicOpenNurbs.calcAngleBetweenVectors(normal, v0, v1);
                if (pang > ang)
                    return null;
                v0 = v1;
                // The plane normal is v1 × normal, perpendicular to the segment within the
                // polyline's plane. For v1 along +X and normal +Z it points along −Y, to the right
                // of travel.
                Vector3d dir = Vector3d.CrossProduct(v1, normal);
                Plane plane = new Plane((now + prev) / 2, dir);
                planes.Add(plane);
            }
            return planes;
        }
    }
}
