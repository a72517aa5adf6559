/*
 * Recognises arcs in RhinoCommon curves, turns curves into polylines, and reshapes open curves and
 * polylines. TryFitArc tests a curve for an arc in stages, from exact RhinoCommon checks down to
 * point sampling and a Hausdorff comparison. ConvertCurveToPolyline starts the polyline with the
 * curve's start point. AppendCurvePoints and SubdivideCurveToPolyline then call each other, adding
 * only later points, until each piece is straight, arc-like or shorter than lengthTolerance. The
 * remaining helpers each do one edit: close a PolyCurve, extend an arc or a PolyCurve's end
 * segments, rotate a polyline to its sharpest bend, or offset a triangle's edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto;
using Eto.Forms;
using Eto.Drawing;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using Rhino.DocObjects;
using Rhino.Display;

static partial class PolylineGeometry
{
    /// <summary>
    /// Returns true with arc set when cc is planar within pointareTolerance and arc-like; otherwise
    /// returns false with arc reset to Arc.Unset. Polycurves must have segments that share one
    /// centre and radius. Other curves are accepted by tangent and radius sampling, or by a
    /// Hausdorff test against a guessed circle or three-point arc.
    /// </summary>
    internal static bool TryFitArc(Curve cc, double pointareTolerance, double lengthTolerance, double angleTolerance, out Arc arc)
    {
        arc = Arc.Unset;
        if (cc == null) return false;
        Plane pn = Plane.Unset;
        // Non-planar curves are rejected before any arc test, and pn is reused below as the plane
        // for the closed-curve guess.
        if (!cc.TryGetPlane(out pn, pointareTolerance)) return false;
        ArcCurve ac = cc as ArcCurve;
        if (ac != null) { arc = ac.Arc; return true; }
        // Straight curves are never reported as arcs, even though a degenerate arc could match
        // them.
        if (cc.IsLinear(lengthTolerance))  return false;
        if (cc.TryGetArc(out arc, lengthTolerance)) return true;
        // Retries with pointareTolerance so that whichever tolerance is looser gets a chance.
        if (cc.TryGetArc(out arc, pointareTolerance)) return true;
        // Closed-ness is judged by endpoint distance, not by cc.IsClosed.
        bool isclosed = cc.PointAtStart.DistanceTo(cc.PointAtEnd) < pointareTolerance;
        PolyCurve pc = cc as PolyCurve;
        if (pc != null)
        {
            Arc a0 = Arc.Unset, a1 = Arc.Unset;
            if (TryFitArc(pc.SegmentCurve(0), pointareTolerance, lengthTolerance, angleTolerance, out a0))
            {
                bool ok = true;
                for (int i = 1; i < pc.SegmentCount; i++)
                {
                    if (!TryFitArc(pc.SegmentCurve(i), pointareTolerance, lengthTolerance, angleTolerance, out a1))
                    {
                        ok = false;
                        break;
                    }
                    // Every segment is compared with the first segment's arc a0, so all segments
                    // must share one centre and radius within pointareTolerance.
                    if (a0.Center.DistanceTo(a1.Center) > pointareTolerance || Math.Abs(a0.Radius - a1.Radius) > pointareTolerance)
                    {
                        ok = false;
                        break;
                    }
                }

                if (ok)
                {
                    if (isclosed)
                    {
                        // A closed curve's start and end coincide, so the arc is built from start
                        // point, start tangent and midpoint instead, then rebuilt on the same
                        // plane and radius with the full angle ZenviNia.valleBex.TWOPI.
                        arc = new Arc(cc.PointAtStart, cc.TangentAtStart, cc.PointAt(cc.Domain.Mid));
                        arc = new Arc(arc.Plane, arc.Radius, ZenviNia.valleBex.TWOPI);
                    }
                    else arc = new Arc(cc.PointAtStart, cc.PointAt(cc.Domain.Mid), cc.PointAtEnd);
                    return true;
                }
            }
        }
        
        NurbsCurve nc = cc as NurbsCurve;
        if (nc != null)
        {
            if (isclosed)
            {
                arc = new Arc(cc.PointAtStart, cc.TangentAtStart, cc.PointAt(cc.Domain.Mid));
                arc = new Arc(arc.Plane, arc.Radius, ZenviNia.valleBex.TWOPI);
            }
            else arc = new Arc(cc.PointAtStart, cc.PointAt(cc.Domain.Mid), cc.PointAtEnd);
            if (arc.IsValid)
            {
                // IsParallelTo returns 1 only for same-direction tangents, so an arc running
                // opposite to the curve is rejected.
                if (arc.TangentAt(arc.AngleDomain.Min).IsParallelTo(cc.TangentAtStart, angleTolerance) != 1)
                {
                    arc = Arc.Unset;
                    return false;
                }
                if (arc.TangentAt(arc.AngleDomain.Max).IsParallelTo(cc.TangentAtEnd, angleTolerance) != 1)
                {
                    arc = Arc.Unset;
                    return false;
                }
                // Samples about 40 parameters; any point whose distance to the centre differs from
                // the radius by more than pointareTolerance rejects the fit.
                double step = cc.Domain.Length / 40.0;
                double radius = arc.Radius;
                for (double t = cc.Domain.Min; t < cc.Domain.Max; t += step)
                    if (Math.Abs(cc.PointAt(t).DistanceTo(arc.Center) - radius) > pointareTolerance)
                    {
                        arc = Arc.Unset;
                        return false;
                    }
                return true;
            }
        }            

        //There is no good way to know if curve is a piece of arc or just a similar NURBS 
        //so we need to use guessing... 
        if (cc.PointAtStart.DistanceTo(cc.PointAtEnd) < lengthTolerance)
        {// then is closed
            //is convex shape - let's give it some chance
            BoundingBox bb = cc.GetBoundingBox(pn);
            // The bounding box is taken in plane coordinates, so its X and Y centre are mapped
            // back to a world point on pn.
            Point3d center = pn.PointAt(bb.Center.X, bb.Center.Y);

            Vector3d dir = cc.PointAtStart - center;
            dir.Unitize();
            Vector3d ortyh = Vector3d.CrossProduct(pn.Normal, dir);
            // The circle's x-axis points at the curve start, so the circle starts where the curve
            // starts; radius is the start point's distance from the box centre.
            arc = new Arc(new Plane(center, dir, ortyh), cc.PointAtStart.DistanceTo(center), 2 * Math.PI);
            Vector3d sta = arc.TangentAt(0);
            double a0 = ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(pn.Normal, sta, cc.TangentAtStart);
            double a1 = ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(pn.Normal, -sta, cc.TangentAtStart);
            double fa = Math.Abs(ZenviNia.valleBex.TWOPI - a0);
            if (fa < a0) a0 = fa;
            fa = Math.Abs(ZenviNia.valleBex.TWOPI - a1);
            if (fa < a1) a1 = fa;
            // Compares the curve's start tangent with both possible circle directions and flips
            // the y-axis when the reversed direction is closer. Angles near the full turn count as
            // small, by taking the smaller of angle and TWOPI minus angle.
            if (a1 < a0) arc = new Arc(new Plane(center, dir, -ortyh), cc.PointAtStart.DistanceTo(center), 2 * Math.PI);
            double difference = CurveHausdorffDistance(new ArcCurve(arc), cc, pointareTolerance);
            if (difference < pointareTolerance) return true;
        }
        else
        {
            //lame check - just for quads/cubics/etc.
            //divide 3 times
            Point3d mid = cc.PointAt(cc.Domain.Mid);
            arc = new Arc(cc.PointAtStart, mid, cc.PointAtEnd);
            // Besides the overall Hausdorff distance, points at 33% and 66% of the curve's length
            // must lie within pointareTolerance of the three-point arc.
            Point3d mid3_0 = cc.PointAtNormalizedLength(0.33);
            Point3d mid3_1 = cc.PointAtNormalizedLength(0.66);
            Point3d aclps0 = arc.ClosestPoint(mid3_0);
            Point3d aclps1 = arc.ClosestPoint(mid3_1);
            double difference = CurveHausdorffDistance(new ArcCurve(arc), cc, pointareTolerance);
            double dist0 = aclps0.DistanceTo(mid3_0);
            double dist1 = aclps1.DistanceTo(mid3_1);
            if(dist0 < pointareTolerance && dist1 < pointareTolerance && difference < pointareTolerance )
                return true;
        }
        arc = Arc.Unset; return false;
    }

    /// <summary>
    /// Same as ConvertCurveToPolyline with counter 1, which lets AppendCurvePoints take its
    /// straight-line shortcut.
    /// </summary>
    internal static Polyline ConvertToPolyline(Curve cc, double pointareTolerance, double angleTolerance, double lengthTolerance, double minMaxLenRatio) { return ConvertCurveToPolyline(cc, pointareTolerance, angleTolerance, lengthTolerance, 1, minMaxLenRatio); }
    internal static Polyline ConvertCurveToPolyline(Curve cc, double pointareTolerance, double angleTolerance, double lengthTolerance, int counter, double minMaxLenRatio)
    {
        PolylineCurve pc = cc as PolylineCurve;
        // Polyline curves and curves RhinoCommon can read as polylines are returned directly, with
        // no resampling.
        if (pc != null) return pc.ToPolyline();

        Polyline res = new Polyline();
        if (cc.TryGetPolyline(out res)) { return res; }

        res = new Polyline();
        // The start point is added once here, because AppendCurvePoints and
        // SubdivideCurveToPolyline only ever append the points after a span's start.
        res.Add(cc.PointAtStart);
        

        // minMaxLenRatio is passed in the helpers' angleTolerance position. AppendCurvePoints
        // appends only when it returns true, so on false res still holds just the start point.
        if (AppendCurvePoints(cc, res, pointareTolerance, lengthTolerance, minMaxLenRatio, counter)) return res;

        //detect discontinuity points & reapproximate
        double t_tan = 0.0;
        double minT = cc.Domain.Min, maxT = cc.Domain.Max;
        // valid_p starts with the curve's midpoint, while valid_t starts with the domain minimum.
        Point3d lp = cc.PointAt(cc.Domain.Mid);

        List<double> valid_t = new List<double>(){minT};
        List<Point3d> valid_p = new List<Point3d>(){lp};
        
        Point3d tp; 
        // Only the first C2 discontinuity after minT is looked for. It is kept only if its point
        // is more than twice pointareTolerance from both the end point and the midpoint held in
        // lp.
        if (cc.GetNextDiscontinuity(Continuity.C2_continuous, minT, maxT, out t_tan))
        {
            tp = cc.PointAt(t_tan);

            //dont include if points are too close
            if(tp.DistanceTo(cc.PointAtEnd) > 2 * pointareTolerance 
                && tp.DistanceTo(lp) > 2 * pointareTolerance)
            {
                valid_t.Add(t_tan);
                lp = tp;
            }
        }            
        valid_p.Add(cc.PointAt(maxT));
        valid_t.Add(maxT);

        //remove invalid in a row
        if (valid_t.Count > 2)
        {
            // Walks back from each index i to find the earliest index whose chord to valid_p[i]
            // keeps every valid_p point in between within lengthTolerance. The parameters strictly
            // between the two are removed from valid_t.
            for (int i = valid_p.Count - 1; i >= 0; i--)
            {
                lp = valid_p[i];
                int first_valid = i;
                for (int inbtwn = i - 2; inbtwn >= 0; inbtwn--)
                {
                    Line ln1 = new Line(lp, valid_p[inbtwn]);
                    for (int i_pt = inbtwn + 1; i_pt < i; i_pt++)
                    {
                        Point3d tp1 = valid_p[i_pt];
                        if (tp1.DistanceTo(ln1.ClosestPoint(tp1, true)) > lengthTolerance)
                        {
                            ln1 = Line.Unset;
                            break;
                        }
                    }
                    if (ln1.IsValid) first_valid = inbtwn;
                }
                if (first_valid < i)
                {
                    for (int i_rem = i - 1; i_rem > first_valid; i_rem--)
                        valid_t.RemoveAt(i_rem);
                    // Setting i to first_valid + 1 makes the loop's decrement resume at
                    // first_valid, so removed entries are not revisited.
                    i = first_valid + 1;
                }

            }
        }

        // With an interior parameter kept, each span between consecutive parameters is subdivided
        // separately and appended in order, so the polyline passes through the discontinuity.
        if (valid_t.Count > 2)
        {
            double tp0 = valid_t[0];
            lp = cc.PointAt(tp0);
            for (int i = 1; i < valid_t.Count; i++)
            {
                
                Point3d tp1 = cc.PointAt(valid_t[i]);
                SubdivideCurveToPolyline(cc, res, pointareTolerance, lengthTolerance, minMaxLenRatio, tp0, valid_t[i], lp, tp1);

                tp0 = valid_t[i];
                lp = tp1;
            }
            return res;
        }
        //failed to get good apprx
        SubdivideCurveToPolyline(cc, res, pointareTolerance, lengthTolerance, minMaxLenRatio, cc.Domain.Min, cc.Domain.Max, cc.PointAtStart, cc.PointAtEnd);
        return res;
    }

    //---

    static bool AppendCurvePoints(Curve cc, Polyline res, double spacing, double lengthTolerance, double angleTolerance, int type)
    {
        // Appends every point of cc after its start, returning true, or appends nothing and
        // returns false. The linear shortcut applies only when type is 1.
        if (type == 1 && cc.IsLinear(spacing))
        {
            res.Add(cc.PointAtEnd);
            return true;
        }
        Arc arc = Arc.Unset;
        if (TryGetArc(cc, spacing, out arc))
        {
            // The arc helpers ArcToPolyline and TryGetArc are called with type and spacing as
            // given; a null result falls through to the polyline test.
            Polyline pp = ArcToPolyline(arc, type, spacing);
            if (pp != null)
            {
                double t = 0;
                for (int i = 1; i <= pp.SegmentCount; i++)
                {
                    // Each arc vertex after the first is snapped to its closest point on cc, so
                    // the output lies on the curve rather than on the fitted arc.
                    cc.ClosestPoint(pp[i], out t);
                    res.Add(cc.PointAt(t));
                }
                return true;
            }
        }

        Polyline ppl = new Polyline();
        if (cc.TryGetPolyline(out ppl))
        {
            res.AddRange(ppl.Skip(1));
            return true;
        }

        PolyCurve pc = cc as PolyCurve;
        if (pc != null)
        {
            // Each polycurve segment is subdivided over its own full domain, appending in segment
            // order.
            for (int i = 0; i < pc.SegmentCount; i++)
            {
                Curve ci = pc.SegmentCurve(i);
                SubdivideCurveToPolyline(ci, res, spacing, lengthTolerance, angleTolerance, ci.Domain.Min, ci.Domain.Max, ci.PointAtStart, ci.PointAtEnd);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Appends the points after pt0 for the span [t0, t1] of cc, where pt0 and pt1 are the span's
    /// end points. Spans shorter than lengthTolerance add nothing. Otherwise it tries the
    /// arc/polyline shortcuts, then straightness tests, and finally halves the span; for example,
    /// t0 = 0 and t1 = 1 recurse on [0, 0.5] then [0.5, 1].
    /// </summary>
    static void SubdivideCurveToPolyline(
        Curve cc, Polyline res,
        double spacing, double lengthTolerance, double angleTolerance, double t0, double t1, Point3d pt0, Point3d pt1)
    {
        Curve o = cc.Trim(t0, t1);
        if (o == null) return;
        double dist = MeasureLength(o, spacing);
        if (dist < lengthTolerance) return;

        // Type 1 lets the trimmed piece take the linear shortcut before the more expensive tests
        // below.
        if (AppendCurvePoints(o, res, spacing, lengthTolerance, angleTolerance, 1)) return;

        double mid = (t0 + t1) / 2.0;
        Line diag = new Line(pt0, pt1);
        // When cc is closed and the span covers it end to end, pt0 and pt1 nearly coincide, so the
        // chord is degenerate and the chord-based straightness tests are skipped.
        if ((cc.IsClosed && cc.PointAtStart.DistanceTo(cc.PointAt(t0)) < spacing && cc.PointAtEnd.DistanceTo(cc.PointAt(t1)) < spacing) == false)
        {
            if (o.IsLinear(spacing))
            {
                res.Add(pt1);
                return;
            }

            double curve_len = o.GetLength();
            double diag_len = diag.Length;

            if (Math.Abs(curve_len - diag_len) < lengthTolerance)
            {
                // When arc length and chord length agree within lengthTolerance, the 9 interior
                // points from DivideByCount must also lie within spacing of the chord segment
                // before the span counts as straight.
                double[] t_arr = o.DivideByCount(10, false);
                bool tdiag = true;
                foreach (double pa in t_arr)
                {
                    Point3d ol = o.PointAt(pa);
                    Point3d cl = diag.ClosestPoint(ol, true);
                    double d = ol.DistanceTo(cl);
                    if (d > spacing)
                    {
                        tdiag = false;
                        break;
                    }
                }
                if (tdiag)
                {
                    res.Add(pt1);
                    return;
                }
            }
        }
        // The angle test uses the whole curve's start tangent, not the trimmed piece's. The
        // samples are then checked against the unbounded chord line, and the flag same becomes
        // true when any sample strays more than spacing.
        if (ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(diag.Direction, cc.TangentAtStart) < angleTolerance)
        {
            double increment = (o.Domain.Max - o.Domain.Min) / 10.0;
            bool same = false;
            for (double loop = o.Domain.Min + increment; loop < o.Domain.Max; loop += increment)
            {
                Point3d ol = o.PointAt(loop);
                if (ol.DistanceTo(diag.ClosestPoint(ol, false)) > spacing)
                {
                    same = true;
                    break;
                }
            }
            if (!same)
            {
                res.Add(pt1);
                return;
            }
        }
        // Bisecting at the parameter midpoint and recursing left half first keeps points in curve
        // order.
        Point3d tp = cc.PointAt(mid);
        SubdivideCurveToPolyline(cc, res, spacing, lengthTolerance, angleTolerance, t0, mid, pt0, tp);
        SubdivideCurveToPolyline(cc, res, spacing, lengthTolerance, angleTolerance, mid, t1, tp, pt1);
    }
    internal static PolyCurve PolylineToPolyCurve(Polyline a)
    {
        PolyCurve pc = new PolyCurve();
        // Builds one line segment per consecutive vertex pair; fewer than two vertices give an
        // empty PolyCurve.
        for (int u = 1; u < a.Count; u++) pc.Append(new Line(a[u - 1], a[u]));
        return pc;
    }

    /// <summary>
    /// Closes open curve a in place by appending line segments, and returns true on every path. The
    /// bounding box is read before any append, so later offsets use the curve's original size.
    /// </summary>
    internal static bool CloseCurveWithBox(PolyCurve a, Vector3d studcutdirection, double pointareTolerance, BoundingBox layout)
    {
        BoundingBox slayout = a.GetBoundingBox(true);
        Point3d becc = a.PointAtStart, becn = a.PointAtEnd;
        Point3d p0, p1;
        // If both ends lie past the same side of a valid layout box in X or Y, a single straight
        // closing line is used.
        if (layout.IsValid)
            if ((becn.Y < layout.Min.Y && becc.Y < layout.Min.Y)//deal with straight edges very naively
                || (becn.Y > layout.Max.Y && becc.Y > layout.Max.Y)
                || (becn.X < layout.Min.X && becc.X < layout.Min.X)
                || (becn.X > layout.Max.X && becc.X > layout.Max.X))
            {
                a.Append(new Line(becn, becc));
                return true;
            }
        // For each end, picks the nearest of four corners of the curve's bounding box: Min, Max
        // and the two mixed corners from Corner.
        p0 = slayout.Min;
        p1 = slayout.Min;
        double d0t = becc.DistanceTo(slayout.Min);
        double d1t = becn.DistanceTo(slayout.Min);
        double d0t1 = becc.DistanceTo(slayout.Max);
        if (d0t1 < d0t) { d0t = d0t1; p0 = slayout.Max; }
        d0t1 = becn.DistanceTo(slayout.Max);
        if (d0t1 < d1t) { d1t = d0t1; p1 = slayout.Max; }
        Point3d p2 = slayout.Corner(false, true, false);
        d0t1 = becc.DistanceTo(p2);
        if (d0t1 < d0t) { d0t = d0t1; p0 = p2; }
        d0t1 = becn.DistanceTo(p2);
        if (d0t1 < d1t) { d1t = d0t1; p1 = p2; }
        p2 = slayout.Corner(true, false, false);
        d0t1 = becc.DistanceTo(p2);
        if (d0t1 < d0t) { d0t = d0t1; p0 = p2; }
        d0t1 = becn.DistanceTo(p2);
        if (d0t1 < d1t) { d1t = d0t1; p1 = p2; }
        // When both ends are nearest the same corner, the curve is closed through that corner with
        // two lines.
        if (p0.DistanceTo(p1) < pointareTolerance)
        { //could just treat points that are corner of bb
            a.Append(new Line(becn, p0));
            a.Append(new Line(p0, becc));
            return true;
        }
        Vector3d v = studcutdirection;
        v.Unitize();
        // A closing chord parallel or antiparallel to studcutdirection is used directly as one
        // line.
        if ((becn - becc).IsParallelTo(studcutdirection, 0.0017453292519943296) != 0)
        {
            a.Append(new Line(becn, becc));
            return true;
        }

        // Otherwise both ends are pushed along the unit cut direction by 1.2 times the box
        // diagonal, for example 12 for a diagonal of 10, and joined by three lines.
        Point3d p3 = a.PointAtEnd + v * slayout.Diagonal.Length * 1.2;
        Point3d p4 = a.PointAtStart + v * slayout.Diagonal.Length * 1.2;
        a.Append(new Line(a.PointAtEnd, p3)); a.Append(new Line(p3, p4)); a.Append(new Line(p4, a.PointAtStart));
        return true;
    }
    
    internal static Arc ExtendArcEnd(Arc roof, Rhino.Geometry.CurveEnd end, double dx)
    {
        // Arc is a struct, so r is a copy and roof is left unchanged.
        Arc r = roof;
        // Converts the arc length dx to an angle; radius 5 and dx 1 give 0.2 rad added at each
        // chosen end, and a negative dx shortens the arc.
        double d = dx / roof.Radius;
        

        if (end == Rhino.Geometry.CurveEnd.Start || end == Rhino.Geometry.CurveEnd.Both)
            r.StartAngle = r.StartAngle - d;
        if (end == Rhino.Geometry.CurveEnd.End || end == Rhino.Geometry.CurveEnd.Both)
        {
            r.EndAngle = r.EndAngle + d;
        }
        return r;
    }
    internal static PolyCurve ExtendPolyCurveEnd(PolyCurve a, Rhino.Geometry.CurveEnd end, double dx, Rhino.Geometry.CurveExtensionStyle style, double rangelength)
    {
        // CurveEnd.None returns the same instance a; otherwise a new PolyCurve is built.
        if(end != CurveEnd.None)
        {
            PolyCurve res = new PolyCurve();
            Curve f = a.SegmentCurve(0);
            // A single segment is extended at whichever end or ends were asked for. In every case
            // a null from Extend keeps the original segment.
            if (a.SegmentCount == 1)
            {
                Curve curveSeg1 = f.Extend(end, dx, style);
                if (curveSeg1 == null) res.Append(f); else res.Append(curveSeg1);
                return res;
            }
            if (end == CurveEnd.Both || end == CurveEnd.Start)
            {
                Curve first = f.Extend(CurveEnd.Start, dx, style);
                if (first == null) res.Append(f);
                else res.Append(first);
            }
            else res.Append(f);

            // Interior segments are appended unchanged; only the first and last segments are
            // extended.
            for (int c = 1; c < (a.SegmentCount - 1); c++) res.Append(a.SegmentCurve(c));
            f = a.SegmentCurve((a.SegmentCount - 1));
            if ((end == CurveEnd.Both) || (end == CurveEnd.End))
            {
                Curve curvedend = f.Extend(CurveEnd.End, dx, style);
                if (curvedend == null) res.Append(f);
                else res.Append(curvedend);
            }
            else res.Append(f);

            return res;
        }
        return a;
    }

    /// <summary>
    /// Finds the vertex with the largest turn between consecutive segments and reorders the
    /// polyline to begin there. The input needs at least two points.
    /// </summary>
    internal static Polyline TrimToSharpestBend(Polyline a)
    {
        Vector3d lastvec = a[1] - a[0];
        double maxang = 0;
        int ind = 0;
        for (int u = 2; u < a.Count; u++)
        {
            Vector3d vec = a[u] - a[u - 1];
            // Segments parallel to the last direction are skipped without updating lastvec, so a
            // run of collinear points is measured as one direction.
            if (vec.IsParallelTo(lastvec, 0.0017453292519943296) == 1) continue;
            double ang = ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(lastvec, vec);
            if (ang > maxang)
            {
                ind = u - 1;
                maxang = ang;
            }
            lastvec = vec;
        }
        // ind stays 0 only when no turn angle above zero was found; the smallest index a bend can
        // get is 1.
        if (ind == 0) return a;// ok has no sharp changes of directions
        Polyline b = new Polyline();
        // Output is a[ind..Count-1] followed by a[1..ind]. With five points where a[4] equals a[0]
        // and ind 2, it gives a2, a3, a4, a1, a2, which starts and ends at the bend.
        for (int u = ind; u < a.Count; u++) b.Add(a[u]);
        for (int u = 1; u <= ind; u++) b.Add(a[u]);
        return b;
    }


    /// <summary>
    /// Builds each triangle edge at z = 0 and shifts it by height, then returns the intersections
    /// of adjacent shifted edges as the new corners.
    /// </summary>
    internal static Triangle3d CreateOffsetTriangle(Point2d a, Point2d b, Point2d c, double height)
    {
        Line l0 = new Line(a.X, a.Y, 0, b.X, b.Y, 0);
        Line l1 = new Line(b.X, b.Y, 0, c.X, c.Y, 0);
        Line l2 = new Line(c.X, c.Y, 0, a.X, a.Y, 0);
        // Crossing Z with an edge's unit tangent turns it 90 degrees to the left, so for a
        // counter-clockwise triangle a positive height moves the edges inward.
        Vector3d vx = Vector3d.CrossProduct(Vector3d.ZAxis, l0.UnitTangent);
        Vector3d vy = Vector3d.CrossProduct(Vector3d.ZAxis, l1.UnitTangent);
        Vector3d vz = Vector3d.CrossProduct(Vector3d.ZAxis, l2.UnitTangent);
        l0.Transform(Transform.Translation(height * vx));
        l1.Transform(Transform.Translation(height * vy));
        l2.Transform(Transform.Translation(height * vz));
        double t0, t1;
        // Each corner is the meeting point of its two adjacent shifted edges, such as l2 and l0
        // for corner a, read through the returned line parameters.
        Rhino.Geometry.Intersect.Intersection.LineLine(l2, l0, out  t0, out  t1);
        Point3d a3 = l0.PointAt(t1);
        Rhino.Geometry.Intersect.Intersection.LineLine(l0, l1, out  t0, out  t1);
        Point3d b3 = l0.PointAt(t0);
        Rhino.Geometry.Intersect.Intersection.LineLine(l1, l2, out  t0, out  t1);
        Point3d c3 = l2.PointAt(t1);
        return new Triangle3d(a3, b3, c3);
    }
}
