/*
 * Builds simpler or denser approximations of Rhino curves: polylines sampled from arcs and
 * circles, line-and-arc polycurves built by recursive splitting, interpolated smooth curves
 * checked against their source, and segment rings with short pieces dropped and gaps re-joined.
 * BuildSimplifiedCurve is the hub. SimplifyCurve and SimplifyCurveWithLimit reach it directly, and
 * ConvertToPolyline and ToDensePolyline reach it through SimplifyCurveWithLimit. It hands spans
 * that are not plain lines or arcs to the recursive AppendApproximatedSegments, which appends
 * through AppendArcSegments. Wherever maxRadius is passed, NaN means no limit; otherwise arcs
 * wider than it are replaced by SplitToBoundedArcs output. DrawInterleavedLines is an interactive
 * command that adds zigzag lines between two picked curves.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using static ZenviNia.valleBex;
using static System.Math;

internal static partial class PolylineGeometry
{

    /// <summary>
    /// Divides each picked curve by its own count and adds lines A0-B1-A2-B3… zigzagging between
    /// them. Example with both counts 4 on open curves (5 points each): i=0 adds A0-B1 and B1-A2;
    /// i=2 adds A2-B3 and B3-A4, the second because i+2=4 is not above countA.
    /// </summary>
    internal static Rhino.Commands.Result DrawInterleavedLines(RhinoDoc doc)
    {
        var objects = new Rhino.Input.Custom.GetObject();
        var count = 25;
        var optionInt1 = new Rhino.Input.Custom.OptionInteger(count);
        // One integer option serves both picks. Its value when each pick finishes becomes that
        // curve's count, so changing it during the second prompt affects only the second curve.
        var optionIndex = objects.AddOptionInteger("Count_1", ref optionInt1);
        objects.GeometryFilter = ObjectType.Curve;
        objects.SetCommandPrompt("Select first curve");
        var result = objects.GetMultiple(1, 1);
        // Choosing the option returns GetResult.Option instead of an object, so the prompt repeats
        // until a curve is picked or the command ends.
        while (result == Rhino.Input.GetResult.Option)
        {
            if (objects.Option().Index == optionIndex)
            {
                count = optionInt1.CurrentValue;
            }
            result = objects.GetMultiple(1, 1);
        }
        // Cancel or failure is passed straight back, and nothing is added to the document.
        var command_result = objects.CommandResult();
        if (command_result != Rhino.Commands.Result.Success)
        {
            return command_result;
        }
        var countA = count;
        var curveA = objects.Object(0).Curve();
        // Pre-selection is turned off so the second prompt needs a fresh pick instead of taking
        // objects that are already selected.
        objects.DisablePreSelect();
        objects.SetCommandPrompt("Select second curve");
        result = objects.GetMultiple(1, 1);
        while (result == Rhino.Input.GetResult.Option)
        {
            if (objects.Option().Index == optionIndex)
            {
                count = optionInt1.CurrentValue;
            }
            result = objects.GetMultiple(1, 1);
        }
        command_result = objects.CommandResult();
        if (command_result != Rhino.Commands.Result.Success)
        {
            return command_result;
        }
        var countB = count;
        var curveB = objects.Object(0).Curve();
        var ptArrayA = new Point3d[0];
        var ptArrayB = new Point3d[0];
        var divParamsA = curveA.DivideByCount(countA, true, out ptArrayA);
        var divParamsB = curveB.DivideByCount(countB, true, out ptArrayB);
        int i;
        // The loop steps by two, pairing each even point of A with the next odd point of B. The
        // guard below drops the return leg when A has no point at i+2 or when i+1 reaches countB.
        for (i = 0; i < System.Math.Min(countB, countA); i += 2)
        {
            doc.Objects.AddLine(ptArrayA[i], ptArrayB[i + 1]);
            if ((i + 2 <= countA) && (i + 1 < countB))
            {
                doc.Objects.AddLine(ptArrayB[i + 1], ptArrayA[i + 2]);
            }
        }
        return Rhino.Commands.Result.Success;
    }

    internal static Polyline CircleToPolyline(Circle circle, int minSegmentCount, double pointSpacing)
    {
        // The circle is passed on as a 2π arc, so ArcToPolyline's IsCircle branch spaces its
        // points evenly round it.
        return ArcToPolyline(new Arc(circle, 2 * System.Math.PI), minSegmentCount, pointSpacing);
    }

    /// <summary>
    /// pointSpacing acts as the maximum sagitta. A chord spanning central angle θ strays from its
    /// arc by r(1−cos(θ/2)), so θ = 2·acos(1 − pointSpacing/r). An arc shorter than pointSpacing
    /// gives null.
    /// </summary>
    internal static Polyline ArcToPolyline(Arc arc, int minSegmentCount, double pointSpacing)
    {
        if (arc.Length < pointSpacing)
        {
            return null;
        }
        var t = arc.AngleDomain;
        // The angle step takes the sign of the domain's direction.
        var sgn = t.Max > t.Min ? 1 : -1;
        var angle = 2 * System.Math.Acos((1 - pointSpacing / arc.Radius)) * sgn;
        var start = t.Min;
        // Example: r=10 and pointSpacing 0.1 give acos(0.99)≈0.1415, so θ≈0.283. A quarter arc of
        // 1.571 rad then yields (int)(1+5.55)=6 segments, unless minSegmentCount is larger.
        var ptCount = System.Math.Max((int)(1 + arc.Angle / angle), minSegmentCount);
        if (arc.IsCircle)
        {
            // Circles get at least 8 segments and an exactly even step, so the final EndPoint
            // closes the polyline on its start.
            ptCount = System.Math.Max(ptCount, System.Math.Max(minSegmentCount, 8));
            angle = TWOPI / ptCount;
        }
        else
        {
            // With only two segments, the arc's start, midpoint and end are used directly.
            if (ptCount == 2)
            {
                var resultOpen = new Polyline();
                resultOpen.Add(arc.StartPoint);
                resultOpen.Add(arc.MidPoint);
                resultOpen.Add(arc.EndPoint);
                return resultOpen;
            }
            // The step is recomputed as domain length over the count, so the segments are equal
            // and the loop's last point falls one step before the end.
            angle = arc.AngleDomain.Length / ptCount;
        }
        var result = new Polyline
        {
            arc.StartPoint
        };
        // Interior points i=1..ptCount−1 plus both ends give ptCount+1 points and ptCount
        // segments.
        for (int i = 1; i < ptCount; i++)
        {
            result.Add(arc.PointAt(start + i * angle));
        }
        result.Add(arc.EndPoint);
        return result;
    }

    /// <summary>
    /// Rebuilds the polycurve segment by segment. Each new segment starts at pt, the end of the
    /// previous source segment, so the result stays connected even where the source had small gaps.
    /// Linear segments become lines, and arc-like ones become a three-point arc through the
    /// segment's parameter midpoint. Any other segment is copied with its start moved to pt.
    /// </summary>
    internal static PolyCurve ReplaceSegmentsWithArcs(PolyCurve poly, double linTol, double arcTol)
    {
        var result = new PolyCurve();
        var pt = poly.PointAtStart;
        for (int i = 0; i < poly.SegmentCount; i++)
        {
            var seg = poly.SegmentCurve(i);
            Arc arc = Arc.Unset;
            if (IsNearlyLinear(seg, linTol))
            {
                result.Append(new Line(pt, seg.PointAtEnd));
            }
            else if (TryGetArc(seg, linTol, out arc))
            {
                result.Append(new Arc(pt, seg.PointAt(seg.Domain.Mid), seg.PointAtEnd));

            }
            else
            {
                var tmp = seg.DuplicateCurve();
                tmp.SetStartPoint(pt);
                result.Append(tmp);
            }
            pt = seg.PointAtEnd;
        }
        return result;
    }

    /// <summary>
    /// Interpolates a degree-3 curve through points sampled on every segment and checks it at the
    /// midpoints between those samples, using tl, half of maxAllowedDiff. Each segment starts at 4
    /// divisions, and a segment that fails the check doubles its count for the next attempt. By the
    /// sixth attempt a segment can reach 128 divisions; if none passes, the result is null.
    /// </summary>
    internal static Curve FitSmoothCurve(PolyCurve edge, double maxAllowedDiff, double scale)
    {
        var tl = maxAllowedDiff / 2;
        var segcount = edge.SegmentCount;
        var curves = new List<Curve>(segcount);
        for (int j = 0; j < segcount; j++)
            curves.Add(edge.SegmentCurve(j));
        var counts = Enumerable.Repeat(4, segcount).ToList();
        var start = edge.PointAtStart;
        for (var attempts = 0; attempts < 6; attempts++)
        {
            var joinctrl = new List<Point3d> { start };
            for (int j = 0; j < segcount; j++)
            {
                var duo = curves[j];
                var divs = duo.DivideByCount(counts[j], true);
                // Each segment's first division point is skipped because it repeats the previous
                // segment's end, which is already the last point in the list.
                joinctrl.AddRange(from d in divs.Skip(1)
                                  select duo.PointAt(d));
            }
            var cse = Curve.CreateInterpolatedCurve(joinctrl, 3);
            if (cse == null)
                return null;
            var match = true;
            int k;
            for (int j = 0; j < segcount; j++)
            {
                var duo = curves[j];
                var doubled = counts[j] * 2;
                // Dividing by twice the count puts the odd-indexed points halfway in parameter
                // between the points that were interpolated. These points were not used to build
                // cse.
                var divs = duo.DivideByCount(doubled, true);
                for (k = 1; k < divs.Length; k += 2)
                {
                    var div = divs[k];
                    double parm = 0;
                    var pt = duo.PointAt(div);
                    // ClosestPoint with a maximum distance returns false when no curve point lies
                    // within tl, which marks this segment as too coarse. The break stops checking
                    // this segment only; later segments are still checked and may double too.
                    if (!cse.ClosestPoint(pt, out parm, tl))
                    {
                        counts[j] = doubled;
                        match = false;
                        break;
                    }
                }
            }
            if (match)
            {
                // Once every segment passes, FitCurveWithinLength is tried with the same tolerance
                // and scale. The plain interpolated curve is the fallback if it returns null.
                var csn = FitCurveWithinLength(cse, tl, scale);
                if (csn != null)
                    return csn;
                return cse;
            }
        }
        return null;
    }

    /// <summary>
    /// Simplifies the curve to a polyline, then splits any segment longer than five times the
    /// shortest one. Example: a shortest segment of 1 gives a limit of 5. A 12-long segment then
    /// has cnt 2.4 and num 3, so points at 1/3 and 2/3 of its chord are inserted.
    /// </summary>
    internal static Polyline ToDensePolyline(Curve curve, double maxAllowedDiff, double minAllowedPolySeparation, double groupAngle)
    {
        var result = ConvertToPolyline(curve, maxAllowedDiff, minAllowedPolySeparation, groupAngle);
        // Holds the shortest segment length once this loop ends.
        double avelen = double.MaxValue;

        var start = result[0];
        var prevpt = start;
        foreach (var pt in result.Skip(1))
        {
            var len = pt.DistanceTo(prevpt);
            if (len < avelen)
                avelen = len;
            prevpt = pt;
        }
        var minlen = 5 * avelen;
        double parm = 0;
        var res = new List<Point3d> { start };
        prevpt = start;
        foreach (var pt in result.Skip(1))
        {
            var len = pt.DistanceTo(prevpt);
            var cnt = len / minlen;
            if (cnt > 1)
            {
                var num = 1 + (int)cnt;
                var vc = pt - prevpt;
                for (int i = 1; i < num; i++)
                {
                    var ptBetween = prevpt + vc * ((double)i / num);
                    // Each inserted point is pulled onto the source curve through its closest
                    // point, so new vertices lie on the curve and not on the chord.
                    curve.ClosestPoint(ptBetween, out parm);
                    ptBetween = curve.PointAt(parm);
                    res.Add(ptBetween);
                }
            }
            res.Add(pt);
            prevpt = pt;
        }
        return new Polyline(res);
    }

    /// <summary>
    /// Returns the curve's own polyline when it already is one. Otherwise it simplifies with
    /// allowFlip set and no radius limit, which makes BuildSimplifiedCurve produce a PolylineCurve
    /// (or a LineCurve for nearly straight input), and extracts that polyline. Null input or a
    /// failed simplification gives null.
    /// </summary>
    internal static Polyline ConvertToPolyline(Curve crv, double linTol, double groupSep, double groupAngle)
    {
        if (crv == null)
            return null;
        Polyline pl;
        if (crv.TryGetPolyline(out pl))
            return pl;
        Curve copy = null;
        copy = SimplifyCurveWithLimit(crv, linTol, groupSep, groupAngle, true, double.NaN);
        if (copy == null)
            return null;
        if (copy.TryGetPolyline(out pl))
            return pl;
        return null;
    }

    internal static Curve SimplifyCurve(Curve crv, double linTol, double groupSep, double groupAngle, bool allowFlip)
    {
        // Both entry points start the chain at the curve's own start point; this one passes NaN,
        // so no radius limit applies.
        return BuildSimplifiedCurve(crv, linTol, groupSep, groupAngle, crv.PointAtStart, allowFlip, double.NaN);
    }

    internal static Curve SimplifyCurveWithLimit(Curve crv, double linTol, double groupSep, double groupAngle, bool allowFlip, double maxRadius)
    {
        return BuildSimplifiedCurve(crv, linTol, groupSep, groupAngle, crv.PointAtStart, allowFlip, maxRadius);
    }

    /// <summary>
    /// Accepts in stages. First comes RhinoCommon's IsLinear test. Next, the point at the parameter
    /// midpoint must lie within tolerance of the chord segment. Only then is CurveHausdorffDistance
    /// compared with the chord.
    /// </summary>
    internal static bool IsNearlyLinear(Curve crv, double tolerance)
    {
        if (crv.IsLinear(tolerance))
            return true;
        var line = new Line(crv.PointAtStart, crv.PointAtEnd);
        if (crv is ArcCurve arcCurve)
        {
            var diff = arcCurve.Arc.Length - line.Length;
            if (System.Math.Abs(diff - line.Length) * 1000 < tolerance)
                return true;
        }
        var mid = crv.PointAt(crv.Domain.Mid);
        var closest = line.ClosestPoint(mid, true);
        if (mid.DistanceTo(closest) > tolerance)
            return false;
        return CurveHausdorffDistance(crv, new LineCurve(crv.PointAtStart, crv.PointAtEnd), tolerance) < tolerance;
    }

    /// <summary>
    /// Picks the first representation that fits: a line; then, with allowFlip, a polyline; then one
    /// arc; then per-segment lines and arcs for polycurves; then ToArcsAndLines; and finally
    /// recursive approximation. startPoint replaces the curve's start wherever a chain is built.
    /// </summary>
    private static Curve BuildSimplifiedCurve(Curve crv, double linTol, double groupSep, double groupAngle, Point3d startPoint, bool allowFlip, double maxRadius)
    {
        if (IsNearlyLinear(crv, linTol))
            return new LineCurve(crv.PointAtStart, crv.PointAtEnd);
        if (allowFlip)
        {
            var pl = new Polyline();
            pl.Add(crv.PointAtStart);
            // Segments whose MeasureLength is below groupSep add no points, so the polyline runs
            // straight from the last kept point to the next kept segment's points.
            if (crv is PolyCurve blah)
            {
                for (int i = 0; i < blah.SegmentCount; i++)
                {
                    var nc = blah.SegmentCurve(i);
                    if (MeasureLength(nc, linTol) < groupSep)
                        continue;
                    var pl2 = new Polyline();
                    pl2.Add(nc.PointAtStart);
                    SubdivideCurveToPolyline(nc, pl2, linTol, groupSep, groupAngle, nc.Domain.Min, nc.Domain.Max, nc.PointAtStart, nc.PointAtEnd);
                    // The sub-polyline's first point repeats the end already in pl, so only the
                    // rest is added.
                    if (pl2.Count > 1)
                        pl.AddRange(pl2.Skip(1));
                }
                return new PolylineCurve(pl);
            }
            else
            {
                SubdivideCurveToPolyline(crv, pl, linTol, groupSep, groupAngle, crv.Domain.Min, crv.Domain.Max, crv.PointAtStart, crv.PointAtEnd);
                return new PolylineCurve(pl);
            }
        }
        Arc b;
        if (TryGetArc(crv, linTol, out b))
        {
            if ((!double.IsNaN(maxRadius)) && (b.Radius > maxRadius))
                return SplitToBoundedArcs(crv, linTol, maxRadius);
            return new ArcCurve(b);
        }

        var copy = crv as PolyCurve;
        var curves = new List<Curve>();
        // For a polycurve each segment is refitted starting from the previous result's end point,
        // which keeps the run continuous. A segment that gets too large a radius is replaced by
        // its own split arcs.
        if ((object)copy != null)
        {
            // The duplicate is flattened, so nested polycurves are visited as single segments and
            // the input stays unchanged.
            copy = copy.DuplicatePolyCurve();
            copy.RemoveNesting();
            var start = startPoint;
            for (int i = 0; i < copy.SegmentCount; i++)
            {
                var duo = copy.SegmentCurve(i);
                if (duo.IsLinear(linTol))
                {
                    curves.Add(new LineCurve(start, duo.PointAtEnd));
                    start = duo.PointAtEnd;
                    continue;
                }
                var lc2 = new LineCurve(start, duo.PointAtEnd);
                // A segment that fails IsLinear can still lie within linTol of its chord by
                // CurveHausdorffDistance, and is then replaced by that chord.
                var dv = CurveHausdorffDistance(lc2, duo, linTol);
                if (dv < linTol)
                {
                    curves.Add(new LineCurve(start, duo.PointAtEnd));
                    start = duo.PointAtEnd;
                    continue;
                }
                if (duo.IsArc(linTol))
                {
                    // The arc is refitted through start instead of the segment's own start, so it
                    // meets the previous piece exactly.
                    b = new Arc(start, duo.PointAt(duo.Domain.Mid), duo.PointAtEnd);
                    if ((!double.IsNaN(maxRadius)) && (b.Radius > maxRadius))
                    {
                        var split = SplitToBoundedArcs(duo, linTol, maxRadius);
                        for (int j = 0; j < split.SegmentCount; j++)
                            curves.Add(split.SegmentCurve(j));
                    }
                    else
                        curves.Add(new ArcCurve(b));
                    start = duo.PointAtEnd;
                }
                else
                {
                    var pc = new PolyCurve();
                    AppendApproximatedSegments(duo, pc, linTol, groupAngle, duo.Domain.Min, duo.Domain.Max, start, duo.PointAtEnd, maxRadius, groupSep);
                    for (int j = 0; j < pc.SegmentCount; j++)
                        curves.Add(pc.SegmentCurve(j));
                    // The next segment continues from wherever this approximation ended.
                    start = pc.PointAtEnd;
                }
            }
            // Joining can yield several pieces if gaps exceed linTol; only the first is returned.
            var res = Curve.JoinCurves(curves, linTol);
            if ((res == null) || (res.Length < 1))
                return null;
            return res[0];
        }
        double len = crv.GetLength();
        // ToArcsAndLines gets groupAngle as its angle tolerance, groupSep as the minimum segment
        // length and the whole length as the maximum. Its result is used when it is valid.
        copy = crv.ToArcsAndLines(linTol, groupAngle, groupSep, len);
        if ((copy != null) && copy.IsValid)
            return copy;
        copy = new PolyCurve();
        if (crv.IsClosed)
        {
            // For a closed curve the span starts and ends at startPoint. The end is forced back
            // onto the start if the appended pieces do not close.
            AppendApproximatedSegments(crv, copy, linTol, groupAngle, crv.Domain.Min, crv.Domain.Max, startPoint, startPoint, maxRadius, groupSep);
            if (!copy.IsClosed)
                copy.SetEndPoint(copy.PointAtStart);
        }
        else
        {
            AppendApproximatedSegments(crv, copy, linTol, groupAngle, crv.Domain.Min, crv.Domain.Max, startPoint, crv.PointAtEnd, maxRadius, groupSep);
            // If the recursion appended nothing, a three-point arc through the start, parameter
            // midpoint and end is used. It is split when its radius exceeds maxRadius.
            if (copy.SegmentCount == 0)
            {
                b = new Arc(crv.PointAtStart, crv.PointAt(crv.Domain.Mid), crv.PointAtEnd);
                if ((!double.IsNaN(maxRadius)) && (b.Radius > maxRadius))
                {
                    var temp = SplitToBoundedArcs(crv, linTol, maxRadius);
                    for (int i = 0; i < temp.SegmentCount; i++)
                        copy.Append(temp.SegmentCurve(i));
                }
                else
                    copy.Append(b);
            }
        }
        return copy;
    }

    /// <summary>
    /// Recursively approximates the parameter span [start, end] with lines and arcs appended to
    /// res. spt and ept are the points the span must start and end at. It returns end so callers
    /// can chain the next span. A span is first split at a sharp C1 kink. Otherwise it is kept
    /// whole as an arc when short, as a line when straight (open curves only), or as an arc when
    /// one fits, and halved at its parameter midpoint when none of these applies.
    /// </summary>
    private static double AppendApproximatedSegments(Curve crv, PolyCurve res, double lineTol, double groupangle, double start, double end, Point3d spt, Point3d ept, double maxRadius, double groupSeperation)
    {
        // shrt, a thousandth of the domain, is used to step past a discontinuity, to sample
        // tangents on either side of it, and as the smallest span still worth halving.
        var shrt = crv.Domain.Length / 1000;
        var parm = 0.0;
        var between = (start + end) / 2;
        if (crv.GetNextDiscontinuity(Continuity.C1_continuous, start + shrt, end, out parm))
        {
            // A discontinuity within shrt of end is ignored, so a kink is used only when something
            // remains after it.
            if (end - parm > shrt)
            {
                var temp = crv.DuplicateCurve().Trim(start, parm);
                if (temp != null)
                {
                    var id = temp.PointAtStart.DistanceTo(temp.PointAtEnd);
                    var fine = true;
                    // A piece whose chord is shorter than lineTol is too small to stand alone, so
                    // the split moves on to the next discontinuity. Running out of
                    // discontinuities, or a failed trim, cancels the split.
                    while (id < lineTol)
                    {
                        if (!crv.GetNextDiscontinuity(Continuity.C1_continuous, parm + shrt, end, out parm))
                        {
                            fine = false;
                            break;
                        }
                        temp = crv.DuplicateCurve().Trim(start, parm);
                        if (temp == null)
                        {
                            fine = false;
                            break;
                        }
                        id = temp.PointAtStart.DistanceTo(temp.PointAtEnd);
                    }
                    temp = crv.Trim(parm, end);
                    var len = temp.GetLength();
                    if (fine && (len > lineTol))
                    {
                        var t1 = crv.TangentAt(parm - shrt);
                        var t2 = crv.TangentAt(parm + shrt);
                        // IsParallelTo returns 1 only when the tangents agree within groupangle,
                        // so any other value is a real corner. The span is then handled as two
                        // spans that meet at the curve point on the kink.
                        if (t1.IsParallelTo(t2, groupangle) != 1)
                        {
                            var mid1 = crv.PointAt(parm);
                            parm = AppendApproximatedSegments(crv, res, lineTol, groupangle, start, parm, spt, mid1, maxRadius, groupSeperation);
                            return AppendApproximatedSegments(crv, res, lineTol, groupangle, parm, end, mid1, ept, maxRadius, groupSeperation);
                        }
                    }
                }
            }
        }
        var c2 = crv.DuplicateCurve();
        // Trimming is skipped when the span already covers the whole domain within 1e-5.
        if ((System.Math.Abs(start - c2.Domain.Min) > 1E-05) || (System.Math.Abs(end - c2.Domain.Max) > 1E-05))
            c2 = c2.Trim(start, end);
        var l0 = c2.GetLength();
        var mid = crv.PointAt(between);
        var arc = new Arc(spt, mid, ept);
        // Spans shorter than twice groupSeperation become a single arc through their midpoint, or
        // a line when those three points give no valid arc.
        if (l0 < (2 * groupSeperation))
        {
            if (arc.IsValid)
                AppendArcSegments(res, arc, lineTol, maxRadius);
            else
                res.Append(new Line(spt, ept));
            return end;
        }
        // The line tests apply only when the whole curve is open, so every sub-span of a closed
        // curve skips them.
        if (!crv.IsClosed)
        {
            var line = new Line(spt, ept);
            if (c2.IsLinear(lineTol))
            {
                // A straight span that continues the previous line segment extends that segment's
                // end to ept instead of adding a new one. This happens when spt lies within
                // lineTol of the line from that segment's start to ept.
                if (res.SegmentCount > 0)
                {
                    var duo = res.SegmentCurve(res.SegmentCount - 1);
                    if (duo.IsLinear(lineTol))
                    {
                        var l2 = new Line(duo.PointAtStart, ept);
                        if (spt.DistanceTo(l2.ClosestPoint(spt, true)) < lineTol)
                            if (res.SetEndPoint(ept))
                                line = Line.Unset;
                    }
                }
                if (line.IsValid)
                    res.Append(new LineCurve(line));
                return end;
            }
            var lc2 = new LineCurve(line);
            var dv = CurveHausdorffDistance(lc2, c2, lineTol);
            if (dv < lineTol)
            {
                res.Append(line);
                return end;
            }
        }
        var fitArc = Arc.Unset;
        // Spans narrower than 2·shrt in parameter are also taken as the arc, which ends the
        // recursion even if no arc fits.
        if (TryGetArc(c2, lineTol, out fitArc) || (end - start) < (2 * shrt))
        {
            if (res.SegmentCount > 0)
            {
                var duo = res.SegmentCurve(res.SegmentCount - 1);
                Arc arc2;
                // An arc whose centre lies within lineTol of the previous arc segment's centre is
                // merged into it by moving that segment's end to ept.
                if (duo.TryGetArc(out arc2, lineTol))
                    if (arc2.Center.DistanceTo(arc.Center) < lineTol)
                        if (res.SetEndPoint(ept))
                            arc = Arc.Unset;
            }
            if (arc.IsValid)
            {
                AppendArcSegments(res, arc, lineTol, maxRadius);
                return end;
            }
        }
        var tan1 = arc.TangentAt(arc.StartAngle);
        var tan2 = arc.TangentAt(arc.EndAngle);
        // The three-point arc is still accepted if its end tangents match the span's within
        // groupangle and its Hausdorff distance stays below lineTol.
        if ((tan1.IsParallelTo(c2.TangentAtStart, groupangle) == 1) && (tan2.IsParallelTo(c2.TangentAtEnd, groupangle) == 1))
        {
            var md = CurveHausdorffDistance(new ArcCurve(arc), c2, lineTol);
            if (md < lineTol)
            {
                if (res.SegmentCount > 0)
                {
                    var duo = res.SegmentCurve(res.SegmentCount - 1);
                    var newarc = Arc.Unset;
                    if (duo.TryGetArc(out newarc, lineTol))
                        if (newarc.Center.DistanceTo(arc.Center) < lineTol)
                            if (res.SetEndPoint(ept))
                                arc = Arc.Unset;
                }
                if (arc.IsValid)
                {
                    AppendArcSegments(res, arc, lineTol, maxRadius);
                }
                return end;
            }
        }
        // When nothing fits, the span is halved at its parameter midpoint. The first half is
        // appended before the second, and both share the curve point at the midpoint.
        between = AppendApproximatedSegments(crv, res, lineTol, groupangle, start, between, spt, mid, maxRadius, groupSeperation);
        return AppendApproximatedSegments(crv, res, lineTol, groupangle, between, end, mid, ept, maxRadius, groupSeperation);
    }
    /// <summary>
    /// Appends the arc, or its SplitToBoundedArcs pieces when maxRadius is set (not NaN) and the
    /// radius exceeds it.
    /// </summary>
    private static void AppendArcSegments(PolyCurve res, Arc arc, double lineTol, double maxRadius)
    {
        if (!double.IsNaN(maxRadius))
            if (arc.Radius > maxRadius)
            {
                var temp = SplitToBoundedArcs(new ArcCurve(arc), lineTol, maxRadius);
                for (int i = 0; i < temp.SegmentCount; i++)
                    res.Append(temp.SegmentCurve(i));
                return;
            }
        res.Append(arc);
    }

    /// <summary>
    /// Drops segments no longer than minLength and reconnects the rest as a ring.
    /// ExtendToIntersection is used on every joint whose gap exceeds a tenth of tolerance. The
    /// result is null when fewer than three segments remain, when nothing was dropped, or on any
    /// exception. poly itself is returned when a joint cannot be reconnected.
    /// </summary>
    internal static PolyCurve FilterAndJoinSegments(PolyCurve poly, double minLength, double tolerance)
    {
        try
        {
            var segments = new List<Curve>();
            for (int i = 0; i < poly.SegmentCount; i++)
            {
                var seg = poly.SegmentCurve(i);
                if (seg == null)
                    continue;
                var len = MeasureLength(seg, tolerance);
                if (len > minLength)
                    segments.Add(seg);
            }
            if ((segments.Count < 3) || (segments.Count == poly.SegmentCount))
                return null;
            var gapTol = tolerance / 10;
            // Starting prev at the last segment makes the first pass handle the joint from the
            // last segment to the first, whether or not poly is closed.
            var prev = segments[segments.Count - 1];
            for (int s = 0; s < segments.Count; s++)
            {
                var current = segments[s];
                if (prev.PointAtEnd.DistanceTo(current.PointAtStart) > gapTol)
                {
                    if (!ExtendToIntersection(ref prev, ref current, tolerance, minLength))
                        return poly;
                    if (prev != null)
                        segments[s == 0 ? segments.Count - 1 : s - 1] = prev;
                    if (current != null)
                        segments[s] = current;
                }
                prev = current;
            }
            var first = segments[0];
            // The wrap-around joint is checked again because the first and last segments may have
            // been replaced at their other joints during the loop.
            if (prev.PointAtEnd.DistanceTo(first.PointAtStart) > gapTol)
            {
                if (!ExtendToIntersection(ref prev, ref first, tolerance, minLength))
                    return poly;
                segments[segments.Count - 1] = prev;
                segments[0] = first;
            }
            var result = new PolyCurve();
            foreach (var segment in segments)
                result.Append(segment);
            // Closure is restored only when poly was closed and the result's ends lie within
            // tolerance.
            if (poly.IsClosed && !result.IsClosed && result.IsClosable(tolerance))
                result.MakeClosed(tolerance);
            return result;
        }
        catch
        {
            return null;
        }
    }
}
