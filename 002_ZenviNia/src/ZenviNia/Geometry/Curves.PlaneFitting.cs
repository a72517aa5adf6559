/*
 * Provides planarity and point-in-polygon helpers for polylines and curves, plus routines that
 * order, snap and divide points. The isPlanar overloads funnel into the Polyline version. That
 * version tries Rhino's own plane test first, then searches vertex triples for a plane that every
 * vertex lies within tol of. getInternal and contains take such a plane and map the polygon into
 * the plane's coordinates so it lies flat. They then decide insideness by counting how many
 * segments a line from outside the bounding box crosses, with an odd count meaning inside.
 * squareAxis2dPolyline builds on simplifyPolyline, and the division methods work on single lines
 * or curves.
 */
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenviNia.Geometry
{
    internal static partial class Curves
    {
        /// <summary>
        /// Returns null for fewer than two points or when Rhino's cull yields nothing, and
        /// otherwise a polyline ordering the points along their run. Three points and collinear
        /// sets are ordered here without calling Rhino's sort.
        /// </summary>
        internal static Polyline SortAndCullPointList(IEnumerable<Point3d> pts, double tol)
        {
            //Till at least Rhino 8, there are some bugs in the core Rhino Sort and Cull code which can have possbillly unpredictable results....
            int nPts = pts.Count();
            if (nPts < 2)
                return null;
            if (nPts == 2)
                return new Polyline(pts);
            if (nPts == 3)
            {//Another simple case...
                Point3d pt0 = pts.ElementAt(0);
                Point3d pt1 = pts.ElementAt(1);
                Point3d pt2 = pts.ElementAt(2);
                // The point closest to the midpoint of the other two is taken as the middle one.
                // Example: (0,0), (10,0), (4,0) give dist01 = 1, dist12 = 7 and dist20 = 8, so the
                // order is pt0, pt2, pt1. On ties the input order is kept.
                Point3d ptMid01 = (pt0 + pt1) / 2, ptMid12 = (pt1 + pt2) / 2, ptMid20 = (pt2 + pt0) / 2;
                double dist01 = pt2.DistanceTo(ptMid01), dist12 = pt0.DistanceTo(ptMid12), dist20 = pt1.DistanceTo(ptMid20);
                if (dist01 < dist12)
                {
                    if (dist01 < dist20)
                        return new Polyline(new List<Point3d> { pt0, pt2, pt1 });
                    else
                        return new Polyline(new List<Point3d> { pt0, pt1, pt2 });
                }
                else if (dist12 < dist20)
                    return new Polyline(new List<Point3d> { pt1, pt0, pt2 });
                else
                    return new Polyline(new List<Point3d> { pt0, pt1, pt2 });
            }

            //Handle Collinear points
            Point3d ptSt = pts.First();
            // The reference line runs from the first point to the point farthest from it. Points
            // lying behind the first point get negative parameters.
            Point3d ptEnd = pts.OrderByDescending(x => x.DistanceTo(ptSt)).First();
            var l = new Line(ptSt, ptEnd);
            var allFit = true;
            double a, b;
            // a and b start inverted so they track the minimum and maximum parameter. Because the
            // first point gives 0 and the farthest gives 1, a full pass leaves a <= 0 and b >= 1.
            a = 1; b = 0;
            foreach (var pt in pts)
            {
                var parm = l.ClosestParameter(pt);
                if (parm < a)
                    a = parm;
                if (parm > b)
                    b = parm;
                // Any point farther than tol from the line stops the scan and sends the whole set
                // to Rhino's sort and cull.
                if (l.PointAt(parm).DistanceTo(pt) > tol)
                {
                    allFit = false;
                    break;
                }
            }
            // A collinear set collapses to one segment between its two extreme projections, and
            // interior points are dropped.
            if (allFit)
                return new Polyline(new List<Point3d> { l.PointAt(a), l.PointAt(b) });

            Point3d[] res = Point3d.SortAndCullPointList(pts, tol);
            if (res == null || res.Length == 0)
                return null;
            return new Polyline(res);
        }

        /// <summary>
        /// Returns a point inside a planar closed polyline in world coordinates, or Point3d.Unset
        /// when isPlanar finds no plane. If no candidate passes the crossing test, the bounding-box
        /// centre is returned whether or not it lies inside.
        /// </summary>
        internal static Point3d getInternal(Polyline pl, double tol)
        {
            var plane = isPlanar(pl, tol);
            if (!plane.IsValid)
                return Point3d.Unset;
            // A plane at height zero whose normal is within 0.1 degrees (PI/1800) of world Z, in
            // either direction, is replaced by WorldXY, so near-XY polygons are worked in world
            // axes.
            if (Math.Abs(plane.OriginZ) < tol && plane.ZAxis.IsParallelTo(Vector3d.ZAxis, Math.PI / 1800) != 0)
                plane = Plane.WorldXY;
            var ptsT = new Polyline(pl);
            // Maps the copy into the plane's coordinates so the box, lines and crossings are all
            // worked in its local XY. A result is mapped back with the opposite ChangeBasis before
            // it is returned.
            ptsT.Transform(Transform.ChangeBasis(Plane.WorldXY, plane));
            var bb = new PolylineCurve(ptsT).GetBoundingBox(true);
            var pt = bb.Center;
            //Simple raytracing against the entire polygon network is a bit expensive, so let's preprocess lines first...
            double t0, t1;
            // These are fractions of the way from an edge midpoint to the box centre. The value 1
            // tests the centre itself first, and smaller values test points ever nearer the edge.
            var extendLineAmts = new List<double> { 1, 0.5, 0.25, 0.1, 0.05 };//1 to handle pt very close to boundary...
            var segsAsLines = new List<Line>(ptsT.Count);
            for (var n = 1; n < ptsT.Count; n++)
                segsAsLines.Add(new Line(ptsT[n - 1], ptsT[n]));
            // Candidates for each edge lie on the line from that edge's midpoint to the box
            // centre, and the first candidate with an odd crossing count wins.
            for (var n = 1; n < pl.Count; n++)
            {
                var mid = (ptsT[n - 1] + ptsT[n]) / 2;
                var line = new Line(mid, pt);
                var ptB = bb.ClosestPoint(mid);
                for (var idL = 0; idL < extendLineAmts.Count; idL++)
                {
                    var d = extendLineAmts[idL];
                    var ptE = line.PointAt(d);
                    // The test line starts at the box point nearest the midpoint, and its start is
                    // pushed back by the box diagonal, so it begins outside the polygon and ends
                    // at the candidate. Example: for a square from (0,0) to (10,10), the first
                    // edge midpoint is (5,0) and d = 1 gives (5,5). The line from (5,-14.14) to
                    // (5,5) crosses only the bottom edge, so the count is 1 and (5,5) is returned.
                    var l = new Line(ptB, ptE);
                    l.Extend(bb.Diagonal.Length, 0);
                    var i = 0;
                    for (var j = 0; j < segsAsLines.Count; j++)
                    {
                        var seg = segsAsLines[j];
                        // A crossing at the candidate itself is not counted, so an edge the
                        // candidate lies on adds nothing.
                        if (Intersection.LineLine(l, seg, out t0, out t1, tol, true) && seg.PointAt(t1).DistanceTo(l.To) > tol)
                            i++;
                    }
                    if (i % 2 == 1)
                    {
                        ptE.Transform(Transform.ChangeBasis(plane, Plane.WorldXY));
                        return ptE;
                    }
                }
            }
            pt.Transform(Transform.ChangeBasis(plane, Plane.WorldXY));
            return pt;
        }

        /// <summary>
        /// Tests whether p lies inside the planar polyline pl, working in the polygon's plane, with
        /// p effectively projected onto that plane. Returns false when no three vertices give a
        /// valid plane, or when a vertex from index 3 on is more than tol off it.
        /// </summary>
        internal static bool contains(Polyline pl, Point3d p, double tol)
        {
            var plane = new Plane(pl[0], pl[1], pl[2]);
            if (!plane.IsValid)
            {//Find out plane...
                // Tries every triple i<j<k in turn, for example when the first three vertices are
                // collinear.
                for (var i = 0; i < pl.Count - 2; i++)
                {
                    for (var j = i + 1; j < pl.Count - 1; j++)
                    {
                        for (var k = j + 1; k < pl.Count; k++)
                        {
                            plane = new Plane(pl[i], pl[j], pl[k]);
                            if (plane.IsValid)
                                break;
                        }
                        if (plane.IsValid)
                            break;
                    }
                    if (plane.IsValid)
                        break;
                }
                if (!plane.IsValid)
                    return false;
            }
            for (var i = 3; i < pl.Count; i++)
            {
                var pt = Point3d.Unset;
                if (!plane.RemapToPlaneSpace(pl[i], out pt) || Math.Abs(pt.Z) > tol)//Not planar!
                    return false;
            }
            var ptsT = new Polyline(pl);
            ptsT.Transform(Transform.ChangeBasis(Plane.WorldXY, plane));
            var bb = new PolylineCurve(ptsT).GetBoundingBox(true);
            // Inflating only X and Y by 100 × tol moves bb.Min clearly outside the polygon, so the
            // ray to the point starts outside.
            var d = 100 * tol;
            bb.Inflate(d, d, 0);
            var ptT = p;
            ptT.Transform(Transform.ChangeBasis(Plane.WorldXY, plane));
            // Example: for a square from (0,0) to (10,10) and p = (5,5), the ray passes through
            // vertex (0,0). It is counted on the segment starting there but not on the one ending
            // there, so the count is 1 and p is inside.
            var l = new Line(bb.Min, ptT);
            var count = 0;
            double t0, t1;
            for (var n = 1; n < ptsT.Count; n++)
            {
                var seg = new Line(ptsT[n - 1], ptsT[n]);
                var ssi = Intersection.LineLine(l, seg, out t0, out t1, tol, true);
                if (ssi)
                {
                    var i1 = seg.PointAt(t1);
                    // Dropping hits at a segment's end counts a shared vertex only once. Hits at
                    // the tested point itself are dropped too.
                    if (i1.DistanceTo(seg.To) > tol && i1.DistanceTo(l.To) > tol)//It is not the seg end point or is not the bounding box corner!
                        count++;
                }
            }
            return count % 2 == 1;
        }

        /// <summary>
        /// Returns the points where the polyline's segments cross the plane, in segment order.
        /// Segments lying in the plane within tol are skipped, and a vertex on the plane may be
        /// reported by both segments that meet there.
        /// </summary>
        internal static List<Point3d> intersect(Polyline pl, Plane plane, double tol)
        {
            var res = new List<Point3d>();
            double d;
            for (var i = 1; i < pl.Count; i++)
            {
                var line = new Line(pl[i - 1], pl[i]);
                if (plane.ClosestPoint(line.From).DistanceTo(line.From) < tol && plane.ClosestPoint(line.To).DistanceTo(line.To) < tol)
                    continue;//Does not count if line is coincident with the plane...
                if (!Intersection.LinePlane(line, plane, out d))
                    continue;
                var pt = line.PointAt(d);
                // d is the line parameter, so 0 to 1 spans the segment. Outside that range a hit
                // still counts if it lies within tol of an end.
                if (d > 0 && d < 1)//Don't care about end points...
                    res.Add(pt);
                else if (pt.DistanceTo(line.From) < tol || pt.DistanceTo(line.To) < tol)
                    res.Add(pt);
            }
            return res;
        }

        /// <summary>
        /// Finds a curve's plane or returns Plane.Unset, trying exact cases in turn: polyline
        /// forms, Rhino's TryGetPlane, lines and arcs. As a last step it fits a plane to sampled
        /// polycurve points and requires the whole curve to lie within tol of it.
        /// </summary>
        internal static Plane isPlanar(Curve c, double tol)
        {
            var plc = c as PolylineCurve;
            if (plc != null)
                return isPlanar(plc, tol);
            var pl = new Polyline();
            if (c.TryGetPolyline(out pl))
                return isPlanar(pl, tol);
            var p = Plane.Unset;
            if (c.TryGetPlane(out p, tol))
                return p;
            if (isLinear(c, tol))
            {
                var dir = c.PointAtEnd - c.PointAtStart;
                // A line has no unique plane, so one is built through its start with the line as
                // X. The second direction is world X for a vertical line and Z × dir otherwise, so
                // a horizontal line yields a horizontal plane.
                return new Plane(c.PointAtStart, dir, dir.IsParallelTo(Vector3d.ZAxis, Math.PI / 1800) != 0 ? Vector3d.XAxis : Vector3d.CrossProduct(Vector3d.ZAxis, dir));
            }
            var arc = Arc.Unset;
            if (TryGetArc(c, tol, out arc))
                return arc.Plane;
            var pts = new List<Point3d>();
            var plcrv = c as PolyCurve;
            if (plcrv != null)
            {
                // Samples each segment's start, plus the domain midpoint of any segment isLinear
                // rejects. Such a segment must pass TryGetArc or be planar itself, or the whole
                // curve is rejected.
                for (var i = 0; i < plcrv.SegmentCount; i++)
                {
                    var seg = plcrv.SegmentCurve(i);
                    pts.Add(seg.PointAtStart);
                    if (!isLinear(seg, tol))
                    {
                        if (!TryGetArc(seg, tol, out arc) && !isPlanar(seg, tol).IsValid)
                            return Plane.Unset;//Non planar!
                        pts.Add(seg.PointAt(seg.Domain.Mid));
                    }
                }
            }
            Plane.FitPlaneToPoints(pts, out p);
            if (!p.IsValid)
                return p;
            // The box is measured in the plane's coordinates, so its Z range is the curve's offset
            // from the plane.
            var bb = c.GetBoundingBox(p);
            if (Math.Abs(bb.Min.Z) > tol || Math.Abs(bb.Max.Z) > tol)
                return Plane.Unset;
            return p;
        }

        internal static Plane isPlanar(PolylineCurve plc, double tol)
        {
            var p = Plane.Unset;
            if (plc.TryGetPlane(out p, tol))
                return p;
            var pl = plc.ToPolyline();
            return isPlanar(pl, tol);
        }

        /// <summary>
        /// Tries Rhino's plane test, then exact small cases, then planes from vertex triples. It
        /// returns the first candidate within tol of every vertex, or Plane.Unset.
        /// </summary>
        internal static Plane isPlanar(Polyline pl, double tol)
        {
            var p = Plane.Unset;
            var plc = new PolylineCurve(pl);
            if (plc.TryGetPlane(out p, tol))
                return p;
            var pt = pl[0];
            if (pl.Count < 3)
                return Plane.Unset;
            // Three points, or four whose last closes onto the first, define the plane directly.
            if (pl.Count == 3 || (pl.Count == 4 && pl[0].DistanceTo(pl[3]) < tol))
                return new Plane(pt, pl[1], pl[2]);
            var angTol = Math.PI / 36;//5 degrees
            // The fitted plane p is used only to straighten candidates in the first search. When p
            // is invalid, candidates are used as built.
            Plane.FitPlaneToPoints(pl, out p);

            for (var i = 0; i < pl.Count; i++)
            {//Try find planar points from polyline points...
                var pOrg = pl[i];
                // v1 and v2 run to the next two vertices, and on a closed polyline the wrap skips
                // the repeated closing vertex. Example: with 5 entries and pl[4] == pl[0], i = 3
                // uses pl[4] and pl[1], and i = 4 uses pl[1] and pl[2].
                var v1 = pl[i + 1 < pl.Count ? i + 1 : (pl.IsClosed ? 1 : 0)] - pOrg;
                var v2 = pl[i + 2 - (i + 2 < pl.Count ? 0 : (pl.IsClosed ? pl.Count - 1 : pl.Count))] - pOrg;
                if (v1.IsParallelTo(v2, angTol) != 0)
                    continue;
                // This is the chord midpoint toward the second vertex, taken before v2 is
                // unitized.
                var ptNext = pOrg + 0.5 * v2;
                v2.Unitize();
                var plIT = new Plane(pOrg, v1, v2);
                if (!plIT.IsValid)
                    continue;
                // Keeps only triples whose chord midpoint Rhino judges inside the polyline when
                // seen in the candidate plane.
                var pc = plc.Contains(ptNext, plIT, tol);
                if (pc != PointContainment.Inside)
                    continue;
                if (p.IsValid)
                {
                    var pt1 = pl[i] + v1;
                    var pt2 = pl[i] + v2;
                    // Projects the three points onto the fitted plane, so the candidate takes the
                    // fitted orientation but stays anchored near vertex i.
                    pOrg = p.ClosestPoint(pl[i]);
                    pt1 = p.ClosestPoint(pt1);
                    pt2 = p.ClosestPoint(pt2);
                    plIT = new Plane(pOrg, pt1 - pOrg, pt2 - pOrg);
                    if (!plIT.IsValid)
                        continue;
                }
                var success = true;
                for (var j = 0; j < pl.Count; j++)
                {
                    var pInline = pl[j];
                    ptNext = plIT.ClosestPoint(pInline);
                    var dist = ptNext.DistanceTo(pInline);
                    if (dist > tol)
                        success = false;
                }
                if (success)
                    return plIT;
            }
            // The all-triples search is cubic, so it runs only below 50 vertices; 49 vertices
            // already give 18424 triples.
            if (pl.Count < 50)
            {//Consider points not along polyline (planar)
                for (var ptA = 0; ptA < pl.Count - 2; ptA++)
                {
                    for (var ptB = ptA + 1; ptB < pl.Count - 1; ptB++)
                    {
                        for (var ptC = ptB + 1; ptC < pl.Count; ptC++)
                        {
                            var pOrg = pl[ptA];
                            var v1 = pl[ptB] - pOrg;
                            var v2 = pl[ptC] - pOrg;
                            if (v1.IsParallelTo(v2, angTol) != 0)
                                continue;
                            var ptNext = pOrg + 0.5 * v2;
                            v2.Unitize();
                            var plIT = new Plane(pOrg, v1, v2);
                            if (!plIT.IsValid)
                                continue;
                            var pc = plc.Contains(ptNext, plIT, tol);
                            if (pc != PointContainment.Inside)
                                continue;
                            var success = true;
                            for (var i = 0; i < pl.Count; i++)
                            {
                                ptNext = plIT.ClosestPoint(pl[i]);
                                var dist = ptNext.DistanceTo(pl[i]);
                                if (dist > tol)
                                    success = false;
                            }
                            if (success)
                                return plIT;
                        }
                    }
                }

                //Consider shifted axes positioning in X-Y plane...
                for (var i = 0; i < pl.Count; i++)
                {
                    var pOrg = pl[i];
                    var v1 = pl[i + 1 < pl.Count ? i + 1 : (pl.IsClosed ? 1 : 0)] - pOrg;
                    var v2 = pl[i + 2 - (i + 2 < pl.Count ? 0 : (pl.IsClosed ? pl.Count - 1 : pl.Count))] - pOrg;
                    if (v1.IsParallelTo(v2, angTol) != 0)
                        continue;
                    var ptT = pOrg + 0.5 * v2;
                    v2.Unitize();
                    var pl2 = new Plane(pOrg, v1, v2);
                    if (!pl2.IsValid)
                        continue;
                    var success = true;
                    for (var j = 0; j < pl.Count; j++)
                    {
                        pl2.RemapToPlaneSpace(pl[j], out ptT);
                        if (Math.Abs(ptT.Z) > tol)
                        {
                            success = false;
                            break;
                        }
                    }
                    if (success)
                        return pl2;
                }
            }
            return Plane.Unset;
        }

        /// <summary>
        /// Simplifies the polyline with dev, then snaps vertices so that near-horizontal and
        /// near-vertical edges become exactly axis-aligned. ptB, ptC and ptD walk as previous,
        /// current and next vertex, starting with the last vertex as ptB, and res[i - 1] is ptC's
        /// slot.
        /// </summary>
        internal static Polyline squareAxis2dPolyline(Polyline polyline, double dev, double angTol)
        {
            var res = simplifyPolyline(polyline, dev);
            var ptB = res[res.Count - 1];
            var ptC = res[0];
            var vBC = ptC - ptB;
            double d = 0;
            for (var i = 1; i < res.Count; i++)
            {
                var ptD = res[i];
                // Example: ptB = (0,0), ptC = (10,0.05) and dev = 0.1 differ by 0.05 in Y with BC
                // parallel to X, so ptC becomes (10,0).
                if (Math.Abs(ptC.Y - ptB.Y) < dev && vBC.IsParallelTo(Vector3d.XAxis, angTol) != 0)
                {
                    // Reached only when BC also counts as parallel to Y. In that case ptC's slot
                    // takes ptD moved along Y onto y = ptB.Y.
                    if (vBC.IsParallelTo(Vector3d.YAxis, angTol) != 0)
                    {
                        var plane = new Plane(ptB, Vector3d.XAxis, Vector3d.ZAxis);
                        var ln = new Line(ptD, ptD + Vector3d.YAxis);
                        if (Intersection.LinePlane(ln, plane, out d))
                            res[i - 1] = ln.PointAt(d);
                    }
                    else
                        res[i - 1] = new Point3d(ptC.X, ptB.Y, ptC.Z);
                }
                else if (Math.Abs(ptC.X - ptB.X) < dev && vBC.IsParallelTo(Vector3d.YAxis, angTol) != 0)
                {
                    if (vBC.IsParallelTo(Vector3d.XAxis, angTol) != 0)
                    {
                        var plane = new Plane(ptB, Vector3d.YAxis, Vector3d.ZAxis);
                        var ln = new Line(ptD, ptD + Vector3d.XAxis);
                        if (Intersection.LinePlane(ln, plane, out d))
                            res[i - 1] = ln.PointAt(d);
                    }
                    else
                        res[i - 1] = new Point3d(ptB.X, ptC.Y, ptC.Z);
                }
                // The walk advances with ptC as it was before snapping, and the last entry of res
                // is never moved.
                ptB = ptC;
                ptC = ptD;
                vBC = ptC - ptB;
            }

            return res;
        }

        /// <summary>
        /// Returns evenly spaced points from From to To, always including both ends. With n =
        /// Round(L/length + 0.25), L = 10 and length = 4 give 2.75, so 3 segments, while length = 6
        /// gives 1.92, so 2 segments.
        /// </summary>
        internal static List<Point3d> divideLine(Line line, double length)
        {
            var fN = line.Length / length;
            var n = (int)Math.Round(fN + 0.25, 0);
            var res = new List<Point3d>();
            res.Add(line.From);
            var seg = line.To - line.From;
            for (var i = 1; i < n; i++)
                res.Add(line.From + seg * i / n);
            res.Add(line.To);
            return res;
        }


        //Assumes the curve is not degenerate, approx > 1e-6...
        internal static List<Point3d> divideCurveCentred(Curve curve, double segmentLength)
        {
            // Divides symmetrically about the length midpoint. Each half is divided outward from
            // it, which leaves any remainder in the end segments.
            var n = (int)Math.Round(curve.GetLength() / segmentLength);
            if (n < 2)
                return new List<Point3d> { curve.PointAtStart, curve.PointAtEnd };
            var ptM = curve.PointAtNormalizedLength(0.5);
            if (n == 2)
                return new List<Point3d> { curve.PointAtStart, ptM, curve.PointAtEnd };

            var pts = new List<Point3d>();
            // DivideByCount(2, false) returns only the interior parameter, the midpoint by length,
            // where the curve is split.
            double t = curve.DivideByCount(2, false)[0];
            var firstHalf = curve.Trim(curve.Domain.Min, t);
            var secondHalf = curve.Trim(t, curve.Domain.Max);
            // For even n the midpoint is a division point, and the first half is divided in
            // reverse, from the midpoint back. Skip(1) drops the second half's copy of the
            // midpoint. Example: length 40 with segmentLength 10 gives n = 4 and points at 0, 10,
            // 20, 30 and 40.
            if (n % 2 == 0)
            {
                var ts = firstHalf.DivideByLength(segmentLength, true, true);
                pts.AddRange(ts.Select(x => firstHalf.PointAt(x)));
                ts = secondHalf.DivideByLength(segmentLength, true);
                pts.AddRange(ts.Skip(1).Select(x => secondHalf.PointAt(x)));
            }
            else
            {
                // For odd n the midpoint falls mid-segment: each half is divided at half length
                // without its ends, and every other point is kept. In the second half, divided
                // forward, this keeps points 0.5, 1.5 and so on segments past the midpoint.
                var ts = firstHalf.DivideByLength(segmentLength / 2, false, true);
                pts.Add(curve.PointAtStart);
                for (var i = 0; i < ts.Length; i += 2)
                    pts.Add(firstHalf.PointAt(ts[i]));
                ts = secondHalf.DivideByLength(segmentLength / 2, false);
                for (var i = 0; i < ts.Length; i += 2)
                    pts.Add(secondHalf.PointAt(ts[i]));
                pts.Add(curve.PointAtEnd);
            }

            return pts;
        }
    }
}
