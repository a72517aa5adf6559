/*
 * Turns point polylines into simpler geometry. FitPolyCurve tries, in order, a single line, a full
 * circle, one arc, and then a chain of arcs found by FindNextArcSegment, with the straight
 * stretches between arcs reduced to lines. Each arc candidate goes through three points, and its
 * middle point is then moved halfway toward the vertex that fits worst. The other helpers take the
 * same kind of input: they pair the vertices of a closed loop into a midline, build a plane along
 * each segment, order or collapse loose points, and find a point inside a planar outline by
 * counting crossings with the even-odd rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using ZenviNia.Geometry;

internal static partial class PolylineGeometry
{

/// <summary>
/// Returns at the first stage that fits: a line when every interior vertex lies within tol of the
/// chord, a circle for closed inputs of more than 8 vertices, or one arc for open inputs of more
/// than 8 vertices. Otherwise it returns arcs from FindNextArcSegment joined by reduced line runs,
/// or PolylineToPolyCurve(pl) when no arc is found. minR and maxR go to FindNextArcSegment as its
/// angle limit and its length-ratio limit.
/// </summary>
internal static PolyCurve FitPolyCurve(Polyline pl, double minR, double tol, double maxR)
    {
        PolyCurve pc = null;
        Line l = new Line(pl[0], pl[pl.Count - 1]);
        bool islin = true;
        // The closed-loop checks use half the tolerance.
        double edtol2 = tol / 2;
        for (int i = 1; i < pl.Count - 1; i++)
        {
            if (l.ClosestPoint(pl[i], true).DistanceTo(pl[i]) > tol)
            {
                islin = false;
                break;
            }
        }
        if (islin)
        {
            pc = new PolyCurve();
            pc.Append(l);
            return pc;
        }
        Polyline a = pl;
        Arc aa = Arc.Unset;
        if (pl.IsClosedWithinTolerance(edtol2) && pl.Count > 8)
        {
            // The circle starts from three vertices a third of the loop apart; for 12 vertices
            // these are pl[0], pl[4] and pl[8].
            aa = new Arc(pl[0], pl[(int)(pl.Count / 3.0)], pl[pl.Count * 2 / 3]);
            Circle c = new Circle(aa);
            bool islc = true;
            for (int i = 0; i < pl.Count; i++)
            {
                Point3d p = pl[i];
                double d = p.DistanceTo(c.ClosestPoint(p));
                if (d > edtol2)
                {
                    // On a deviating vertex the circle is rebuilt through the end vertices and the
                    // point halfway between that vertex and the current circle, then every
                    // interior vertex is rechecked. The outer loop keeps scanning with the new
                    // circle, so islc reflects only the last rebuild.
                    aa = new Arc(pl[0], (p + c.ClosestPoint(p)) / 2, pl[pl.Count - 1]);
                    c = new Circle(aa);
                    islc = true;
                    for (int j = 1; j < pl.Count - 1; j++)
                    {
                        p = pl[j];
                        d = p.DistanceTo(c.ClosestPoint(p));
                        if (d > edtol2)
                        {
                            islc = false;
                            break;
                        }
                    }
                }
            }

            if (islc)
            {
                // The confirming test works on segment midpoints, so chords that cut inside the
                // circle also count.
                if (IsPolylineNearCircle(pl, c, tol))
                {
                    pc = new PolyCurve();
                    pc.Append(new ArcCurve(c));

                    return pc;
                }
            }
            islin = true;
            // Looks for the longest chord from a first-half vertex to the three vertices around
            // index Count/2; for 20 vertices, each pl[i] with i < 10 is paired with pl[9], pl[10]
            // and pl[11].
            l = new Line(pl[0], pl[pl.Count / 2]);
            for (int i = 0; i < pl.Count / 2; i++)
            {
                Point3d p = pl[i];
                int max = pl.Count / 2;
                Line l1 = new Line(p, pl[max - 1]);
                if (l1.Length > l.Length) l = l1;
                l1 = new Line(p, pl[max]);
                if (l1.Length > l.Length) l = l1;
                l1 = new Line(p, pl[max + 1]);
                if (l1.Length > l.Length) l = l1;
            }

            // The longest chord is treated as a diameter: each vertex except the last must lie
            // within 2*tol of that radius from its midpoint.
            Point3d cpt = (l.From + l.To) / 2;
            double cr = l.Length / 2;
            for (int i = 0; i < pl.Count - 1; i++)
            {
                double d = Math.Abs(pl[i].DistanceTo(cpt) - cr);
                if (d > 2 * tol)
                {
                    islin = false;
                    break;
                }
            }

            if (islin)
            {
                // The plane's x-axis points toward pl[0], and pl[Count/4] fixes which way the
                // circle turns.
                Circle cir = new Circle(new Plane( cpt, pl[0], pl[pl.Count / 4] ), cr);
                if (IsPolylineNearCircle(pl, cir, tol))
                {
                    PolyCurve pc2 = new PolyCurve();
                    pc2.Append(new ArcCurve(cir));
                    return pc2;
                }
            }
            // When no circle fits, the arc-chain search below runs on TrimToSharpestBend's result
            // instead of pl.
            a = TrimToSharpestBend(pl);
        }
        else if (a.Count > 8)
        {
            // For an open input the arc goes through the first, middle and last vertex and is
            // rebuilt at most twice toward a deviating vertex; a vertex that still misses after
            // the second rebuild clears isla.
            aa = new Arc(a[0], a[a.Count / 2], a[a.Count - 1]);
            bool isla = true;



            for (int i = 1; i < pl.Count - 1; i++)
            {
                Point3d p = pl[i];
                double d = p.DistanceTo(aa.ClosestPoint(p));
                if (d > tol)
                {
                    aa = new Arc(a[0], (p + aa.ClosestPoint(p)) / 2, a[a.Count - 1]);
                    isla = true;
                    for (int j = 1; j < pl.Count - 1; j++)
                    {
                        p = pl[j];
                        d = p.DistanceTo(aa.ClosestPoint(p));
                        if (d > tol)
                        {
                            aa = new Arc(a[0], (p + aa.ClosestPoint(p)) / 2, a[a.Count - 1]);

                            for (int k = 1; k < pl.Count - 1; k++)
                            {
                                p = pl[k];
                                d = p.DistanceTo(aa.ClosestPoint(p));
                                if (d > tol)
                                {
                                    isla = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (isla)
            {
                pc = new PolyCurve();
                pc.Append(aa);
                return pc;
            }
        }
        // startidx and endidx come back as the vertex range each arc replaces. The span before the
        // first arc, the gaps between arcs and the tail are reduced with ReducePolyline and
        // appended as lines in order. Example: arcs over 3..9 and 12..18 in 25 vertices give lines
        // over a[0..3], an arc, lines over a[9..12], an arc, then lines over a[18..24].
        int startidx = 0, endidx = 0;
        aa = FindNextArcSegment(a, ref startidx, ref endidx, tol, maxR, minR);
        // The fallback converts pl, not the trimmed a.
        if (!aa.IsValid) return PolylineToPolyCurve(pl);
        else
        {
            pc = new PolyCurve();
            if (startidx > 0)
            {
                Polyline pl0 = ReducePolyline(a.Take(startidx + 1), tol);
                if (pl0 != null)
                {
                    for (int i = 1; i < pl0.Count; i++)
                        pc.Append(new Line(pl0[i - 1], pl0[i]));
                }
            }
            pc.Append(aa);
            // sidx holds the previous arc's end; when the next arc starts at that same vertex, no
            // gap lines are added.
            int sidx = endidx;
            startidx = endidx;
            aa = FindNextArcSegment(a, ref startidx, ref endidx, tol, maxR, minR);
            while (aa.IsValid)
            {
                if (sidx < startidx)
                {
                    Polyline pl0 = ReducePolyline(a.GetRange(sidx, startidx - sidx + 1), tol);
                    if (pl0 != null)
                    {
                        for (int i = 1; i < pl0.Count; i++)
                            pc.Append(new Line(pl0[i - 1], pl0[i]));
                    }
                }
                pc.Append(aa);
                sidx = endidx;
                startidx = endidx;
                aa = FindNextArcSegment(a, ref startidx, ref endidx, tol, maxR, minR);
            }

            // A failed search leaves endidx at the last arc's end, so the tail starts at that
            // vertex.
            if (endidx + 1 < a.Count)
            {
                Polyline pl0 = ReducePolyline(a.Skip(endidx), tol);
                if (pl0 != null)
                {
                    for (int i = 1; i < pl0.Count; i++)
                        pc.Append(new Line(pl0[i - 1], pl0[i]));
                }
            }
            return pc;
        }
    }
    /// <summary>
    /// Checks the midpoint between each vertex and the previous vertex, not the vertices themselves.
    /// With pt equal to prev the first test is the start point itself.
    /// </summary>
    private static bool IsPolylineNearCircle (Polyline pl, Circle c, double tol)
    {
        // Any midpoint farther than tol from the circle rejects it.
        Point3d prev = pl[0];
        foreach (Point3d pt in pl)
        {
            Point3d midPoint = (pt + prev) / 2;
            Point3d circlePoint = c.ClosestPoint(midPoint);
            double d = midPoint.DistanceTo(circlePoint);
            if (d > tol) return false;
            prev = pt;
        }
        return true;
    }
    /// <summary>
    /// Scans from starti for a vertex i where two consecutive turns pass both limits, then extends
    /// the run while later turns pass. It then shrinks the run's end until one arc fits every
    /// vertex between within tol. On success starti and endi get the arc's first and last vertex
    /// indices; on failure both stay as passed and Arc.Unset is returned.
    /// </summary>
    private static Arc FindNextArcSegment(Polyline pl, ref int starti, ref int endi, double tol, double maxr, double minr)
    {
        double t = 3.0 * tol;
        for (int i = starti; i < pl.Count - 3; i++)
        {
            Point3d pp = pl[i];
            Point3d pm = pl[i + 1];
            Point3d pn = pl[i + 2];
            Vector3d vn = pn - pm;
            Vector3d vp = pm - pp;
            // The length-ratio test applies only when maxr > 1 and both segments are longer than
            // 3*tol; with maxr 2, segments of lengths 1 and 3 fail because 3 > 2*1.
            if (maxr > 1.0 && vp.Length > t && vn.Length > t && (vn.Length > maxr * vp.Length || vp.Length > maxr * vn.Length))
                continue;

            double angle = BasicOpenNurbs.calcAngleBetweenVectors(vp, vn);
            // The angle from calcAngleBetweenVectors is compared with minr; a larger turn rules
            // out this start vertex.
            if (angle > minr) continue;

            vp = vn;
            vn = pl[i + 3] - pn;
            if (maxr > 1.0 && vp.Length > t && vn.Length > t && (vn.Length > maxr * vp.Length || vp.Length > maxr * vn.Length))
                continue;

            angle = BasicOpenNurbs.calcAngleBetweenVectors(vp, vn);
            if (angle > minr) continue;

            int endi2 = 0;
            endi2 = i + 3;
            // The run grows one vertex at a time and stops at the first vertex whose turn fails
            // either test, or at Count-1.
            for (; endi2 < pl.Count - 1; endi2++)
            {
                pm = pl[endi2 - 1];
                pn = pl[endi2];
                Point3d pq = pl[endi2 + 1];
                vp = pn - pm;
                vn = pq - pn;
                if (maxr > 1.0 && vp.Length > t && vn.Length > t && (vn.Length > maxr * vp.Length || vp.Length > maxr * vn.Length))
                {
                    break;
                }
                angle = BasicOpenNurbs.calcAngleBetweenVectors(vp, vn);
                if (angle > minr)
                {
                    break;
                }
            }

            // bestendi2 marks the first attempt: failing there drops the end by three vertices
            // (two here plus one below), while later failures drop it by one.
            int bestendi2 = endi2;
            while (endi2 > i + 2)
            {
                pn = pl[endi2];
                Point3d pm2 = pl[(endi2 + i) / 2];
                Line l = new Line(pp, pn);
                // A middle vertex within tol of the infinite chord means the span is nearly
                // straight, so the end shrinks without building an arc.
                if (l.ClosestPoint(pm2, true).DistanceTo(pm2) < tol) { endi2--; continue; }
                Arc aa = new Arc(pp, pm2, pn);
                bool islc = true;

                double maxdist = 0;
                // The worst-fitting interior vertex pulls the middle arc point halfway toward it.
                for (int j = endi2 - 1; j > i; j--)
                {
                    Point3d p = pl[j];
                    Point3d pm3 = aa.ClosestPoint(p);
                    double d = pm3.DistanceTo(p);
                    if (d > maxdist)
                    {
                        maxdist = d;
                        pm2 = (pm3 + p) / 2;
                    }
                }
                aa = new Arc(pp, pm2, pn);
                for (int j = endi2 - 1; j > i; j--)
                {
                    Point3d p = aa.ClosestPoint(pl[j]);
                    double d = p.DistanceTo(pl[j]);
                    if (d > tol)
                    {
                        islc = false;
                        if (endi2 == bestendi2) endi2 -= 2;
                        break;
                    }
                }
                if (islc == false) { endi2--; continue; }
                endi = endi2; starti = i;
                return aa;
            }
        }
        return Arc.Unset;
    }

    /// <summary>
    /// Expects a closed polyline whose last vertex repeats the first. It starts at the shortest
    /// segment, which ends at pti, walks outward both ways and averages each pair, giving
    /// (Count-1)/2 midpoints. With 9 vertices and shortest segment pl[3]-pl[4], the pairs are
    /// (4,3), (5,2), (6,1) and (7,0).
    /// </summary>
    internal static Polyline MidpointPolyline(Polyline pl)
    {
        int pti = 1;
        double mindist = pl[0].DistanceTo(pl[1]);
        for (int i = 2; i < pl.Count; i++)
        {
            Point3d pi = pl[i];
            double d = pi.DistanceTo(pl[i - 1]);
            if (d < mindist) { mindist = d; pti = i; }
        }
        Polyline pl2 = new Polyline();
        int i0 = (pl.Count - 1) / 2;
        // If the shortest segment is the closing one, i1 starts at 0, because the last vertex
        // duplicates the first.
        int i1 = pti == pl.Count - 1 ? 0 : pti;
        int i2 = pti - 1;
        for (int i = 0; i < i0; i++)
        {
            pl2.Add((pl[i1] + pl[i2]) / 2);
            i1++;
            i2--;
            // Both indices wrap past the duplicate last vertex.
            if (i1 == pl.Count - 1) i1 = 0;
            if (i2 < 0) i2 = pl.Count - 2;
        }
        return pl2;
    }

    /// <summary>
    /// Returns one plane per segment, centred on the segment midpoint, with normal dir × fitted
    /// normal, so each plane contains the segment direction and the fitted normal. Returns null if
    /// the plane fit fails or if any segment's angle test against the closing vector exceeds π.
    /// </summary>
    internal static List<Plane> GetSegmentPlanes(Polyline pl, double edtol)
    {
        Plane pln = FitPolylinePlane(pl, edtol);
        if (!pln.IsValid) return null;
        double maxangle = Math.PI;
        Vector3d closing = pl[0] - pl[pl.Count - 1];
        Vector3d normal = pln.Normal;
        List<Plane> planes = new List<Plane>();
        for (int i = 1; i < pl.Count; i++)
        {
            Point3d pt = pl[i];
            Point3d prev = pl[i - 1];
            Vector3d dir = pt - prev;
            if (BasicOpenNurbs.calcAngleBetweenVectors(normal, closing, dir) > maxangle) return null;
            Vector3d xaxis = Vector3d.CrossProduct(dir, normal);
            planes.Add(new Plane((pt + prev) / 2, xaxis));
        }
        return planes;
    }

    internal static Polyline SimplifyToPolyline(IEnumerable<Point3d> pts, double tol)
    {
        // pts is enumerated several times, so a lazy sequence is evaluated again on each pass.
        int count = pts.Count();
        if (count < 2) return null;
        if (count == 2) return new Polyline(pts);
        // Of three points, the one closest to the midpoint of the other two goes in the middle.
        // For p0 (0,0), p1 (2,0) and p2 (1,0.1), d2 = 0.1 is smallest, which gives p0, p2, p1.
        if (count == 3)
        {
            Point3d p0 = pts.ElementAt(0);
            Point3d p1 = pts.ElementAt(1);
            Point3d p2 = pts.ElementAt(2);
            Point3d m01 = (p0 + p1) / 2;
            Point3d m12 = (p1 + p2) / 2;
            Point3d m20 = (p2 + p0) / 2;
            double d2 = p2.DistanceTo(m01);
            double d0 = p0.DistanceTo(m12);
            double d1 = p1.DistanceTo(m20);
            if (d2 < d0)
            {
                if (d2 < d1)
                    return new Polyline { p0, p2, p1 };
                return new Polyline { p0, p1, p2 };
            }
            if (d0 < d1)
                return new Polyline { p1, p0, p2 };
            return new Polyline { p0, p1, p2 };
        }
        // If every point lies within tol of the line from the first point to the farthest one, the
        // result is a two-point line between the extreme parameters; points behind the first point
        // give negative t.
        Point3d origin = pts.First();
        Point3d far = pts.OrderByDescending(p => p.DistanceTo(origin)).First();
        Line ln = new Line(origin, far);
        bool islin = true;
        double tmin = 1.0, tmax = 0.0;
        foreach (Point3d pt in pts)
        {
            double t = ln.ClosestParameter(pt);
            if (t < tmin) tmin = t;
            else if (t > tmax) tmax = t;
            if (ln.PointAt(t).DistanceTo(pt) > tol)
            {
                islin = false;
                break;
            }
        }
        if (islin)
            return new Polyline { ln.PointAt(tmin), ln.PointAt(tmax) };
        // Otherwise the result is whatever Point3d.SortAndCullPointList returns for tol; null or
        // empty gives null.
        Point3d[] culled = Point3d.SortAndCullPointList(pts, tol);
        if (culled == null || culled.Length == 0) return null;
        return new Polyline(culled);
    }

    /// <summary>
    /// Works in the fitted plane's coordinates. For each segment midpoint it tries points from the
    /// bounding-box centre (fraction 1.0) back toward the midpoint (0.05), and returns the first
    /// one with an odd crossing count, mapped back to world. The loop body always returns, so it
    /// runs at most once. It falls back to the box centre, and returns Point3d.Unset when no plane
    /// fits.
    /// </summary>
    internal static Point3d FindInteriorPoint(Polyline crv, double edtol)
    {
        Plane pln = FitPolylinePlane(crv, edtol);
        while (pln.IsValid == true)
        {
            // When the fitted plane sits at world z within edtol and its normal is within π/1800
            // (0.1 degree) of Z, world XY is used directly.
            if (Math.Abs(pln.OriginZ) < edtol && pln.ZAxis.IsParallelTo(Vector3d.ZAxis, Math.PI / 1800) != 0) pln = Plane.WorldXY;
            Polyline crv2 = new Polyline(crv);
            crv2.Transform(Transform.ChangeBasis(Plane.WorldXY, pln));
            BoundingBox bb = crv2.ToPolylineCurve().GetBoundingBox(true);
            Point3d cb = bb.Center;
            List<double> to = new List<double> { 1.0, 0.5, 0.25, 0.1, 0.05 };
            List<Line> lines = new List<Line>(crv2.Count);
            for (int i = 1; i < crv2.Count; i++) lines.Add(new Line(crv2[i - 1], crv2[i]));
            for (int i = 1; i < crv2.Count; i++)
            {
                Point3d newpoint = (crv2[i - 1] + crv2[i]) / 2;
                Line ln = new Line(newpoint, cb);
                Point3d ori = bb.ClosestPoint(newpoint);
                for (int j = 0; j < to.Count; j++)
                {
                    Point3d pt = ln.PointAt(to[j]);
                    Line ln2 = new Line(ori, pt);
                    // The start is pushed back by the box diagonal, so the test line begins beyond
                    // the segment midpoint and runs up to the candidate pt.
                    ln2.Extend(bb.Diagonal.Length, 0);
                    int count = 0;
                    for (int k = 0; k < lines.Count; k++)
                    {
                        Line rha_l1 = lines[k];
                        if (Intersection.LineLine(ln2, rha_l1, out _, out double b, edtol, true))
                            if (rha_l1.PointAt(b).DistanceTo(ln2.To) > edtol) count++;
                    }
                    if (count % 2 == 1)
                    {
                        pt.Transform(Transform.ChangeBasis(pln, Plane.WorldXY));
                        return pt;
                    }
                }
            }

            cb.Transform(Transform.ChangeBasis(pln, Plane.WorldXY));
            return cb;
        }
        return Point3d.Unset;
    }
    internal static bool AllPointsInside(Polyline a, Polyline b, Plane pln, double edtol)
    {
        // Tests only the vertices of b, so an empty b gives true.
        foreach (var pt in b)
        {
            if (!IsPointInsidePolyline(a, pt, pln, edtol)) return false;
        }
        return true;
    }

    internal static bool IsPointInside(Polyline crv, Point3d pointToCheck, double edtol)
    {
        // The plane comes from FitPolylinePlaneWithTolerance with -1.0, then the single-point test
        // runs in it.
        Plane plane = FitPolylinePlaneWithTolerance(crv, edtol, -1.0);
        return IsPointInsidePolyline(crv, pointToCheck, plane, edtol);
    }
}
