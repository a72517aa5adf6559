/*
 * Builds line and curve networks from RhinoCommon geometry: stream lines traced through sampled
 * vector directions, zigzag truss lines between point sequences or between two divided curves,
 * three families of slicing curves 60° apart over a Brep, and splits of overlapping collinear
 * lines and of curves at their crossings and kinks. trussCurves divides both curves into point
 * lists and hands them to the first dotToDot overload, which does the zigzag pairing.
 * curveListIntersectionSplit runs curveSplit once per curve, with every other curve as a cutter.
 * calcStreamLines, trussCurves and genStartEqGrid read from RhinoDoc.ActiveDoc, so they need an
 * open document. The methods share no state; each builds its result from its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Display;

namespace ZenviNia.Geometry
{
    internal static partial class Curves
    {
        /// <summary>
        /// Traces stream lines through a field given as vector lines: each line's From is a sample
        /// point and its direction is the field direction there. Returns null for fewer than two
        /// samples. A sample is used up when a curve steps onto it or passes within half the
        /// spacing of it. The outer loop runs only while more than three samples remain, so a few
        /// samples can stay untraced. mesh may be null; otherwise points found in the stepping
        /// loops are pulled onto it.
        /// </summary>
        internal static List<Curve> calcStreamLines(List<Line> vectorLines, Mesh mesh, double spacing)
        {
            if (vectorLines.Count < 2)
                return null;

            List<Point3d> startPts = new List<Point3d>(vectorLines.Count);
            List<Vector3d> ldirs = new List<Vector3d>(vectorLines.Count);

            Point3d avg = new Point3d();
            // vectorMax ends up as the longest vector length, which scales the step lengths below.
            double vectorMax = vectorLines[0].Length;
            ObjectAttributes visibleAttr = RhinoDoc.ActiveDoc.CreateDefaultAttributes();
            ObjectAttributes offAttr = RhinoDoc.ActiveDoc.CreateDefaultAttributes();
            offAttr.LayerIndex = 1;

            for (int i = 0; i < vectorLines.Count; i++)
            {
                Point3d p = vectorLines[i].From;
                avg += p;
                if (vectorLines[i].Length > vectorMax)
                    vectorMax = vectorLines[i].Length;
                startPts.Add(p);
            }

            // Step length is startSpace + length / dirMax * spacing, so it runs from spacing/4 up
            // to spacing/4 + 0.6 * spacing for the longest vector. Example: spacing 4 and longest
            // vector 3 give dirMax 5 and startSpace 1; a vector of length 3 steps 1 + 0.6 * 4 =
            // 3.4, and one of length 1.5 steps 2.2.
            double dirMax = vectorMax * 5 / 3;
            double startSpace = spacing / 4;

            Vector3d ldir;
            for (int i = 0; i < vectorLines.Count; i++)
            {
                ldir = vectorLines[i].To - vectorLines[i].From;
                double normLen = ldir.Length;
                ldir.Unitize();
                ldir = ldir * (startSpace + normLen / dirMax * spacing);
                ldirs.Add(ldir);
            }

            // The first seed is the sample nearest the centroid of all sample points.
            Point3d centroid = avg / vectorLines.Count;
            Point3d p0 = startPts[0];
            double minDist = p0.DistanceTo(centroid);
            int minCentroid = 0;
            for (int i = 1; i < startPts.Count; i++)
            {
                double dist = startPts[i].DistanceTo(centroid);
                if (dist < minDist)
                {
                    minDist = dist;
                    minCentroid = i;
                }
            }

            List<Curve> paths = new List<Curve>();
            // hspacing is the capture radius: stepping continues only while some remaining sample
            // lies within it of the new point.
            double hspacing = 0.5 * spacing;
            double shSpacing = 0.75 * spacing;

            // Each pass builds one curve. It steps forwards from the seed, then backwards from it,
            // removes samples near the new curve and picks the next seed.
            while (startPts.Count > 3)
            {
                p0 = startPts[minCentroid];
                // pdir and lastpt keep the seed's direction and position, so the backward pass can
                // restart from the seed after the forward pass has moved p0.
                Vector3d pdir = ldir = ldirs[minCentroid];
                Point3d lastpt = p0;
                int pn = minCentroid;
                startPts.RemoveAt(minCentroid);
                ldirs.RemoveAt(minCentroid);

                List<Point3d> pts = new List<Point3d>();
                pts.Add(p0);
                Vector3d pldir = ldir;
                Point3d basedir = p0;
                Vector3d sdir = ldir;
                // The first forward step goes straight along the seed direction; the backward pass
                // takes the same step negated.
                p0 += sdir;

                //iterate forwards

                minDist = startPts[0].DistanceTo(p0);
                // Nearest-sample search by linear scan; each stepping stage repeats it against the
                // current p0.
                minCentroid = 0;
                for (int i = 1; i < startPts.Count; i++)
                {
                    double dist = startPts[i].DistanceTo(p0);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        minCentroid = i;
                    }
                }

                // If no sample lies near the first step, the forward side adds nothing and the
                // curve so far holds only the seed.
                if (minDist < hspacing)
                {
                    ldir = ldirs[minCentroid];
                    startPts.RemoveAt(minCentroid);
                    ldirs.RemoveAt(minCentroid);
                    pts.Add(p0);

                    // Stepping is capped at 10000 steps, so a field that never runs out of nearby
                    // samples still ends.
                    for (int j = 0; j < 10000; j++)
                    {
                        // Field directions can point either way, so two candidates are built: p1
                        // follows ldir and p2 goes against it. Each blends in a quarter of the
                        // previous step to soften turns.
                        Vector3d v1 = ldir * 0.75 + pldir / 4;
                        Vector3d v2 = pldir / 4 - ldir * 0.75;
                        Point3d p1 = p0 + v1;
                        Point3d p2 = p0 + v2;

                        // The candidate farther from the previous point (basedir) wins, so the
                        // path keeps moving away from where it came from. pldir records which sign
                        // of ldir was used. Example: if ldir points back along the path, p1 lands
                        // nearer basedir, so p2 is taken and pldir becomes -ldir.
                        if (basedir.DistanceTo(p1) < basedir.DistanceTo(p2))
                        {
                            basedir = p0;
                            p0 = p2;
                            pldir = -ldir;
                        }
                        else
                        {
                            basedir = p0;
                            p0 = p1;
                            pldir = ldir;
                        }

                        // The search below reads startPts[0], so an empty list must end the curve
                        // first.
                        if (startPts.Count < 1)
                        {
                            break;
                        }

                        if (mesh != null)
                            mesh.ClosestPoint(p0, out p0, spacing);

                        minCentroid = 0;
                        minDist = startPts[0].DistanceTo(p0);
                        for (int i = 1; i < startPts.Count; i++)
                        {
                            double dist = startPts[i].DistanceTo(p0);
                            if (dist < minDist)
                            {
                                minCentroid = i;
                                minDist = dist;
                            }
                        }
                        // The curve ends at the last accepted point; this p0 is not added.
                        if (minDist > hspacing)
                        {
                            break;
                        }

                        // The matched sample's direction steers the next step.
                        ldir = ldirs[minCentroid];

                        bool closedLoop = false;
                        // The scan stops at Count - 3, so the three newest appended points, which
                        // lie next to p0, are left out. The curve stops when it comes back within
                        // spacing of its earlier part.
                        for (int i = 0; i < pts.Count - 3; i++)
                        {
                            if (pts[i].DistanceTo(p0) < spacing)
                            {
                                closedLoop = true;
                                break;
                            }
                        }
                        if (closedLoop)
                        {
                            break;
                        }

                        // Each sample is removed once it is matched, so it feeds at most one step
                        // of one curve.
                        pts.Add(p0);
                        startPts.RemoveAt(minCentroid);
                        ldirs.RemoveAt(minCentroid);
                    }
                }

                //iterate backwards
                if (startPts.Count > 0)
                {
                    // The backward pass restarts at the seed, steps against sdir and sets pldir to
                    // -pdir. The candidate test then prefers moving away from the forward part,
                    // and points are prepended so pts stays in order along the curve.
                    basedir = lastpt;
                    p0 = lastpt;
                    p0 = p0 - sdir;
                    pldir = -pdir;

                    minDist = startPts[0].DistanceTo(p0);
                    minCentroid = 0;
                    for (int i = 1; i < startPts.Count; i++)
                    {
                        double dist = startPts[i].DistanceTo(p0);
                        if (dist < minDist)
                        {
                            minDist = dist;
                            minCentroid = i;
                        }
                    }

                    if (minDist < hspacing)
                    {
                        ldir = ldirs[minCentroid];
                        startPts.RemoveAt(minCentroid);
                        ldirs.RemoveAt(minCentroid);
                        // Prepending keeps the backward points ahead of the seed in pts.
                        pts.Insert(0, p0);

                        for (int j = 0; j < 10000; j++)
                        {
                            Vector3d v1 = ldir * 0.75 + pldir / 4;
                            Vector3d v2 = pldir / 4 - ldir * 0.75;
                            Point3d p1 = p0 + v1;
                            Point3d p2 = p0 + v2;

                            if (basedir.DistanceTo(p1) < basedir.DistanceTo(p2))
                            {
                                basedir = p0;
                                p0 = p2;
                                pldir = -ldir;
                            }
                            else
                            {
                                basedir = p0;
                                p0 = p1;
                                pldir = ldir;
                            }

                            if (startPts.Count < 1)
                            {
                                break;
                            }

                            if (mesh != null)
                                mesh.ClosestPoint(p0, out p0, spacing);

                            minCentroid = 0;
                            minDist = startPts[0].DistanceTo(p0);
                            for (int i = 1; i < startPts.Count; i++)
                            {
                                double dist = startPts[i].DistanceTo(p0);

                                if (dist < minDist)
                                {
                                    minCentroid = i;
                                    minDist = dist;
                                }
                            }

                            ldir = ldirs[minCentroid];

                            if (minDist > hspacing)
                            {
                                break;
                            }

                            bool closedLoop = false;
                            // Starts at 3, so the three newest prepended points, which always lie
                            // near the tip, are left out.
                            for (int i = 3; i < pts.Count; i++)
                            {
                                if (pts[i].DistanceTo(p0) < spacing)
                                {
                                    closedLoop = true;
                                    break;
                                }
                            }
                            if (closedLoop)
                            {
                                break;
                            }

                            pts.Insert(0, p0);
                            startPts.RemoveAt(minCentroid);
                            ldirs.RemoveAt(minCentroid);
                        }
                    }
                }

                // pts become the control points of the curve. If creation gives null, the pass
                // adds no path, but its samples stay used up.
                Curve c = Curve.CreateControlPointCurve(pts);
                if (c == null)
                {
                    continue;
                }
                paths.Add(c);

                // With fewer than three samples left, no further curve is started.
                if (startPts.Count < 3)
                {
                    break;
                }

                //refine start points
                minCentroid = 0;
                // Walking from the end keeps the indices still to visit valid while RemoveAt
                // shifts later entries.
                for (int i = startPts.Count - 1; i >= 0; i--)
                {
                    Point3d p = startPts[i];
                    // ClosestPoint with a maximum distance returns true only when the curve lies
                    // within hspacing. Those samples are dropped, so later curves don't run next
                    // to this one.
                    if (c.ClosestPoint(p, out double t, hspacing) == true)
                    {
                        startPts.RemoveAt(i);
                        ldirs.RemoveAt(i);
                    }
                }

                // Picks the next seed: the sample whose distance to its nearest path is largest,
                // with ties going to the lower index and index 0 as the default. Example: sample 0
                // is 2 from its nearest path. Sample 1 at 3 and 5 from two paths gives 3 > 2 and
                // is taken. Sample 2 at 4 and 1 is then rejected, since 1 < 3.
                minDist = double.MaxValue;
                minCentroid = 0;
                if (startPts.Count > 0 && paths.Count > 0)
                {
                    Point3d pt = startPts[0];
                    for (int i = 0; i < paths.Count; i++)
                    {
                        paths[i].ClosestPoint(pt, out double t);
                        double minDistComp = paths[i].PointAt(t).DistanceTo(pt);
                        if (minDistComp < minDist)
                            minDist = minDistComp;
                    }

                    for (int i = 1; i < startPts.Count; i++)
                    {
                        pt = startPts[i];
                        bool fitsIn = true;
                        paths[0].ClosestPoint(pt, out double t);
                        double mindist = paths[0].PointAt(t).DistanceTo(pt);
                        if (mindist > minDist)
                        {
                            double mindistCompMax = minDist;
                            double nearestDist = mindist;
                            int startMinCentroid = i;

                            for (int j = 1; j < paths.Count; j++)
                            {
                                paths[j].ClosestPoint(pt, out t);
                                mindist = paths[j].PointAt(t).DistanceTo(pt);
                                if (mindist < minDist)
                                {
                                    fitsIn = false;
                                    break;
                                }
                                else
                                {
                                    nearestDist = Math.Min(mindist, nearestDist);
                                    if (nearestDist > mindistCompMax)
                                        mindistCompMax = nearestDist;
                                }
                            }

                            if (fitsIn && mindistCompMax > minDist)
                            {
                                minDist = mindistCompMax;
                                minCentroid = startMinCentroid;
                            }
                        }
                    }
                }
            }

            // The list may be empty when every pass fails to build a curve.
            return paths;
        }

        /// <summary>
        /// Zigzags between two point sequences: list1[i] to list2[j], then back to list1[i + step],
        /// with step = cull + 1. j starts at cull. Example with cull 0 and three points each:
        /// 1[0]-2[0], 2[0]-1[1], 1[1]-2[1], 2[1]-1[2], then the closing 1[2]-2[2]. With cull 1 the
        /// lines run 1[0]-2[1], 2[1]-1[2], and so on.
        /// </summary>
        internal static List<Line> dotToDot(List<Point3d> pts1, List<Point3d> pts2, int cull, bool sort)
        {
            List<Point3d> list1 = new List<Point3d>();
            List<Point3d> list2 = new List<Point3d>();
            if (sort)
            {
                list1 = pointUtils.sortPoints(pts1);
                list2 = pointUtils.sortPoints(pts2);
                // After sorting, list2 is reversed when list1's last point is nearer list2's first
                // point, so both sequences run the same way. Both lists must be non-empty here.
                if (list1[0].DistanceTo(list2[0]) > list1[list1.Count - 1].DistanceTo(list2[0]))
                    list2.Reverse();
            }
            else
            {
                list1.AddRange(pts1);
                list2.AddRange(pts2);
            }
            List<Line> returns = new List<Line>();
            int i = 0, j = cull;
            int iStep = cull + 1;
            // iMax stops the loop early enough that list1[i] is still in range after i advances
            // inside it.
            int iMax = list1.Count - iStep;
            int jMax = list2.Count;

            while (i < iMax && j < jMax)
            {
                returns.Add(new Line(list1[i], list2[j]));
                i += iStep;

                returns.Add(new Line(list2[j], list1[i]));
                j += iStep;
            }

            // Adds the closing line when both indices are still in range after the loop.
            if (i < list1.Count && j < jMax)
                returns.Add(new Line(list1[i], list2[j]));

            return returns;
        }
        /// <summary>
        /// Links matching indices across consecutive point lists: returns[j] collects the lines
        /// from the j-th point of each list to the j-th point of the next, forming one chain per
        /// index.
        /// </summary>
        internal static List<List<Line>> dotToDot(List<List<Point3d>> points, bool wrap)
        {
            List<Point3d> prevList = new List<Point3d>();
            if (wrap)
                prevList = points[points.Count - 1];
            int cull = 0;

            List<List<Line>> returns = new List<List<Line>>();
            for (int i = 0; i < points.Count; i++)
            {
                List<Point3d> s = points[i];
                // A null entry breaks every chain; the list after it links to nothing.
                if (s == null)
                {
                    prevList = new List<Point3d>();
                    continue;
                }

                // Only indices present in both lists are linked. Example: lists of 5 then 3 points
                // give lines for j = 0..2.
                int sCount = Math.Min(s.Count, prevList.Count);
                for (int j = 0; j < sCount; j++)
                {
                    if (j >= returns.Count)
                        returns.Add(new List<Line>());
                    returns[j].Add(new Line(prevList[j], s[j]));
                }

                prevList = s;
            }

            return returns;
        }

        /// <summary>
        /// Divides two curves into points and zigzags truss lines between them. The split points
        /// force divisions at given spots, and dividePoints returns c1's points followed by c2's.
        /// </summary>
        internal static List<Line> trussCurves(Curve c1, Curve c2, double divideLen1, double divideLen2, int cull, List<Point3d> splitPoints, out List<Point3d> dividePoints)
        {
            List<double> t1 = new List<double>();
            List<double> t2 = new List<double>();
            t1.Add(c1.Domain.Min);
            t1.Add(c1.Domain.Max);
            t2.Add(c2.Domain.Min);
            t2.Add(c2.Domain.Max);

            double t = 0;
            // A split point counts for a curve only when it lies within twice the model absolute
            // tolerance of that curve.
            double absTol = 2 * RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            int splitCount = splitPoints.Count;
            for (int i = 0; i < splitCount; i++)
            {
                Point3d pt = splitPoints[i];
                if (c1.ClosestPoint(pt, out t, absTol))
                    t1.Add(t);
                if (c2.ClosestPoint(pt, out t, absTol))
                    t2.Add(t);
            }

            // The domain ends are in the lists, so the sorted spans cover each whole curve. A span
            // whose trim gives null is skipped.
            t1.Sort();
            t2.Sort();

            List<Point3d> d1 = new List<Point3d>();
            List<Point3d> d2 = new List<Point3d>();
            double length = 0;

            Point3d[] divider = new Point3d[0];
            double[] divideNum = new double[0];
            splitCount = t1.Count;
            for (int i = 1; i < splitCount; i++)
            {
                Curve c = c1.DuplicateCurve();
                c = c.Trim(t1[i - 1], t1[i]);
                if (c == null)
                    continue;
                d1.Add(c.PointAtStart);

                length = c.GetLength();
                // Each span gets floor(length / divideLen) segments. Example: a span of length 10
                // with divideLen1 3 gives 3 segments; its start plus the 2 interior points sit at
                // 0, 3.33 and 6.67 along it.
                int n1 = (int)(length / divideLen1);
                divideNum = c.DivideByCount(n1, false, out divider);
                if (divider != null)
                    d1.AddRange(divider);
            }
            // Each span adds only its start, so the curve's end point is appended once after all
            // spans.
            d1.Add(c1.PointAtEnd);
            splitCount = t2.Count;
            divider = new Point3d[0];
            divideNum = new double[0];
            for (int i = 1; i < splitCount; i++)
            {
                Curve c = c2.DuplicateCurve();
                c = c.Trim(t2[i - 1], t2[i]);
                if (c == null)
                    continue;
                d2.Add(c.PointAtStart);

                length = c.GetLength();
                int n1 = (int)(length / divideLen2);
                divideNum = c.DivideByCount(n1, false, out divider);
                if (divider != null)
                    d2.AddRange(divider);
            }

            d2.Add(c2.PointAtEnd);
            dividePoints = new List<Point3d>();
            dividePoints.AddRange(d1);
            dividePoints.AddRange(d2);

            // sort is false because d1 and d2 are already in order along their curves.
            List<Line> dadLines = dotToDot(d1, d2, cull, false);
            return dadLines;
        }

        /// <summary>
        /// Slices a Brep with three families of parallel planes whose normals lie 60° apart in
        /// plane p, giving equilateral-grid curves. Each family's curves are ordered along its step
        /// direction, and the families come back in the order: Y planes, then the 30° normals, then
        /// the 150° normals.
        /// </summary>
        internal static List<Curve> genStartEqGrid(Brep target, Plane p, double size)
        {
            // gridH is the row height of equilateral triangles of side size; every family is
            // spaced by it.
            double gridH = Math.Sqrt(3) / 2 * size;
            double intTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            double s33 = Math.Sqrt(3);

            // basetock carries the Brep into plane p's local coordinates, so the cuts can use
            // simple planes there; stockbase maps each cut curve back.
            Transform basetock = Transform.ChangeBasis(Plane.WorldXY, p);
            Brep baseTargetb = target.DuplicateBrep();
            baseTargetb.Transform(basetock);
            Transform stockbase = Transform.ChangeBasis(p, Plane.WorldXY);

            BoundingBox b = baseTargetb.GetBoundingBox(true);
            // The box Brep is used only to tell when a walk of planes has left the target's
            // extent.
            Brep bbox = b.ToBrep();

            List<Curve> crvs = new List<Curve>();
            double h = 0;

            double minY = b.Min.Y;
            double maxY = b.Max.Y;

            Curve[] crv;
            Rhino.Geometry.Point3d[] pts;
            Plane cut_pl;
            List<Curve> cr = new List<Curve>();
            // Planes run down from local Y = 0 with curves inserted at the front, then up from
            // gridH appended, so cr ends in increasing Y. The grid is anchored at the plane
            // origin.
            while (h > minY)
            {
                cut_pl = new Plane(new Point3d(0, h, 0), Vector3d.YAxis);
                if (Rhino.Geometry.Intersect.Intersection.BrepPlane(baseTargetb, cut_pl, intTol, out crv, out pts))
                {
                    int crvCount = crv.GetUpperBound(0) + 1;
                    for (int i = 0; i < crvCount; i++)
                    {
                        Curve c = crv[i];
                        c.Transform(stockbase);
                        cr.Insert(0, c);
                    }
                }
                h -= gridH;
            }

            h = gridH;
            while (h < maxY)
            {
                cut_pl = new Plane(new Point3d(0, h, 0), Vector3d.YAxis);
                if (Rhino.Geometry.Intersect.Intersection.BrepPlane(baseTargetb, cut_pl, intTol, out crv, out pts))
                {
                    int crvCount = crv.GetUpperBound(0) + 1;
                    for (int i = 0; i < crvCount; i++)
                    {
                        Curve c = crv[i];
                        c.Transform(stockbase);
                        cr.Add(c);
                    }
                }
                h += gridH;
            }

            crvs.AddRange(cr);
            cr.Clear();

            Point3d rh = new Point3d(0, 0, 0);
            // pv is the plane normal at 30° and rv steps against it. Both have length size * √3 /
            // 2 = gridH. Example: size 4 gives rv = (-3, -√3), length √12 ≈ 3.46.
            Vector3d rv = new Vector3d(-size * 3 / 4, -size * s33 / 4, 0);
            Vector3d pv = new Vector3d(size * 3 / 4, size * s33 / 4, 0);
            // The first plane is the grid plane nearest the box centre, so it always meets the box.
            rh += rv * Math.Round((b.Center - rh) * rv / (rv * rv));
            // Example of the rounding: size 4 and box centre (9, 0) give (9 * -3) / 12 = -2.25,
            // which rounds to -2, so rh = (6, 2√3).
            Point3d rStart = rh;

            // The walk stops at the first plane that misses both the target and its box. A plane
            // in a gap inside the box cuts nothing but the walk goes on.
            while (true)
            {
                cut_pl = new Plane(rh, pv);

                if (Rhino.Geometry.Intersect.Intersection.BrepPlane(baseTargetb, cut_pl, intTol, out crv, out pts))
                {
                    int crvCount = crv.GetUpperBound(0) + 1;
                    for (int i = 0; i < crvCount; i++)
                    {
                        Curve c = crv[i];
                        c.Transform(stockbase);
                        cr.Insert(0, c);
                    }
                }
                else if (!Rhino.Geometry.Intersect.Intersection.BrepPlane(bbox, cut_pl, intTol, out crv, out pts))
                {
                    break;
                }
                rh += rv;
            }
            // The second walk goes the other way and appends curves, so the family stays in one
            // order.
            rv.Reverse();
            rh = rStart;
            // Starts one step out, because the first plane was cut by the loop above.
            rh += rv;
            while (true)
            {
                cut_pl = new Plane(rh, pv);
                if (Rhino.Geometry.Intersect.Intersection.BrepPlane(baseTargetb, cut_pl, intTol, out crv, out pts))
                {
                    int crvCount = crv.GetUpperBound(0) + 1;
                    for (int i = 0; i < crvCount; i++)
                    {
                        Curve c = crv[i];
                        c.Transform(stockbase);
                        cr.Add(c);
                    }
                }
                else if (!Rhino.Geometry.Intersect.Intersection.BrepPlane(bbox, cut_pl, intTol, out crv, out pts))
                {
                    break;
                }
                rh += rv;
            }


            crvs.AddRange(cr);
            cr.Clear();

            rh = new Point3d(0, 0, 0);
            // The third family mirrors the second, with its normal at 150°.
            rv = new Vector3d(size * 3 / 4, -size * s33 / 4, 0);
            pv = new Vector3d(-size * 3 / 4, size * s33 / 4, 0);
            rh += rv * Math.Round((b.Center - rh) * rv / (rv * rv));
            rStart = rh;

            while (true)
            {
                cut_pl = new Plane(rh, pv);

                if (Rhino.Geometry.Intersect.Intersection.BrepPlane(baseTargetb, cut_pl, intTol, out crv, out pts))
                {
                    int crvCount = crv.GetUpperBound(0) + 1;
                    for (int i = 0; i < crvCount; i++)
                    {
                        Curve c = crv[i];
                        c.Transform(stockbase);
                        cr.Insert(0, c);
                    }
                }
                else if (!Rhino.Geometry.Intersect.Intersection.BrepPlane(bbox, cut_pl, intTol, out crv, out pts))
                {
                    break;
                }
                rh += rv;
            }
            rv.Reverse();
            rh = rStart;
            rh += rv;
            while (true)
            {
                cut_pl = new Plane(rh, pv);
                if (Rhino.Geometry.Intersect.Intersection.BrepPlane(baseTargetb, cut_pl, intTol, out crv, out pts))
                {
                    int crvCount = crv.GetUpperBound(0) + 1;
                    for (int i = 0; i < crvCount; i++)
                    {
                        Curve c = crv[i];
                        c.Transform(stockbase);
                        cr.Add(c);
                    }
                }
                else if (!Rhino.Geometry.Intersect.Intersection.BrepPlane(bbox, cut_pl, intTol, out crv, out pts))
                {
                    break;
                }
                rh += rv;
            }

            crvs.AddRange(cr);
            return crvs;
        }

        /// <summary>
        /// Splits overlapping collinear lines at their shared points and drops duplicates. Each
        /// round takes the longest remaining line. It is either output unchanged or replaced by
        /// pieces that go back into the pool.
        /// </summary>
        internal static List<Line> LinesToSegments(List<Line> lines, double intersectTol)
        {
            if (lines == null || lines.Count < 0)
                return new List<Line>();

            // Lines shorter than intersectTol are dropped. Ascending order puts the longest line
            // last.
            List<Line> sortedLines = lines.OrderBy(x => x.Length).ToList();
            List<Line> lns = new List<Line>();
            int start = 0;
            while (start < sortedLines.Count && sortedLines[start].Length < intersectTol) start++;
            for (int i = start; i < sortedLines.Count; i++)
                lns.Add(sortedLines[i]);
            double angleTolerance = RhinoMath.ToRadians(0.1);

            List<Line> returns = new List<Line>();
            while (lns.Count > 0)
            {
                int j = lns.Count - 1;
                Line large = lns[j];
                bool setInSet = false;
                List<Line> nextLines = new List<Line>();
                for (int i = 0; i < j; ++i)
                {
                    Line ln = lns[i];
                    // Short lines, including short pieces from earlier rounds, are dropped here.
                    if (ln.Length < intersectTol)
                        continue;

                    // Once large has been split, the rest pass through to the next round, except
                    // exact duplicates of large.
                    if (setInSet)
                    {
                        if ((large.From.DistanceTo(ln.From) < intersectTol && large.To.DistanceTo(ln.To) < intersectTol)
                            || (large.From.DistanceTo(ln.To) < intersectTol && large.To.DistanceTo(ln.From) < intersectTol))
                            continue;
                        nextLines.Add(lns[i]);
                        continue;
                    }

                    // A line with the same ends as large, in either orientation, is a duplicate
                    // and is dropped.
                    if ((large.From.DistanceTo(ln.From) < intersectTol && large.To.DistanceTo(ln.To) < intersectTol)
                        || (large.From.DistanceTo(ln.To) < intersectTol && large.To.DistanceTo(ln.From) < intersectTol))
                        continue;

                    Vector3d lnDir = large.To - large.From;
                    Vector3d curveDir = ln.To - ln.From;
                    lnDir.Unitize();
                    curveDir.Unitize();
                    // IsParallelTo gives 1 for parallel, -1 for antiparallel and 0 otherwise,
                    // within 0.1°. Antiparallel lines are flipped so both run the same way.
                    if (0 != lnDir.IsParallelTo(curveDir, angleTolerance))
                    {
                        if (-1 == lnDir.IsParallelTo(curveDir, angleTolerance))
                            ln.Flip();
                        // Projections are clamped to the segment, so a projection that meets an
                        // endpoint of ln means that endpoint lies on large.
                        Point3d closestFrom = large.ClosestPoint(ln.From, true);
                        Point3d closestTo = large.ClosestPoint(ln.To, true);
                        // ln starts on large. Example: large (0,0)-(10,0) and ln (2,0)-(5,0) give
                        // (0,0)-(2,0), (2,0)-(5,0) and (5,0)-(10,0), with ln covered by the middle
                        // piece. ln (8,0)-(13,0) gives (0,0)-(8,0), (8,0)-(10,0) and
                        // (10,0)-(13,0).
                        if (closestFrom.DistanceTo(large.To) > intersectTol && closestFrom.DistanceTo(ln.From) < intersectTol)
                        {
                            if (closestFrom.DistanceTo(large.From) > intersectTol)
                                nextLines.Add(new Line(large.From, closestFrom));

                            if (closestTo.DistanceTo(ln.To) < intersectTol)
                            {
                                nextLines.Add(new Line(closestFrom, closestTo));
                                if (closestTo.DistanceTo(large.To) > intersectTol)
                                    nextLines.Add(new Line(closestTo, large.To));
                                setInSet = true;
                            }
                            else
                            {
                                nextLines.Add(new Line(closestFrom, large.To));
                                nextLines.Add(new Line(large.To, ln.To));
                                setInSet = true;
                            }
                        }
                        else if (closestTo.DistanceTo(ln.To) < intersectTol && closestTo.DistanceTo(large.From) > intersectTol)
                        {
                            nextLines.Add(new Line(ln.From, large.From));
                            nextLines.Add(new Line(large.From, closestTo));
                            if (closestTo.DistanceTo(large.To) > intersectTol)
                                nextLines.Add(new Line(closestTo, large.To));
                            setInSet = true;
                        }
                        else
                            nextLines.Add(ln);
                    }
                    else
                        nextLines.Add(ln);
                }
                // large is output only when no other line overlapped it.
                if (!setInSet)
                    returns.Add(large);

                // Re-sorting puts the longest remaining line or piece last for the next round.
                lns = nextLines.OrderBy(x => x.Length).ToList();
            }

            return returns;
        }

        /// <summary>
        /// Cuts a curve at its crossings with the splitters, at its C0 breaks and, with splitPoly,
        /// at polyline vertices or polycurve segment ends. Pieces that are nearly straight become
        /// straight lines.
        /// </summary>
        internal static List<Curve> curveSplit(Curve curve, List<Curve> splitters, double intersectTol, double tol, bool splitPoly)
        {
            List<Curve> returns = new List<Curve>();
            List<double> t = new List<double>();

            double length = 0;
            double t1 = 0;
            foreach (Curve c in splitters)
            {
                // Point events add one parameter; overlaps add both ends of the overlap on this
                // curve.
                CurveIntersections intersection = Intersection.CurveCurve(curve, c, intersectTol, intersectTol);
                if (intersection.Count == 0)
                    continue;

                foreach (IntersectionEvent pt in intersection)
                {
                    if (pt.IsPoint)
                        t.Add(pt.ParameterA);
                    else
                    {
                        t.Add(pt.OverlapA[0]);
                        t.Add(pt.OverlapA[1]);
                    }
                }
            }

            double d = curve.Domain.Min;
            double max = curve.Domain.Max;
            double tlast = d;
            // Each call finds the next C0 break after tlast, such as a kink or a gap between
            // segments, until none is left.
            while (curve.GetNextDiscontinuity(Continuity.C0_continuous, tlast, max, out t1))
            {
                t.Add(t1);
                tlast = t1;
            }

            if (splitPoly)
            {
                if (curve.IsPolyline())
                {
                    Polyline pl = null;
                    if (curve.TryGetPolyline(out pl))
                    {
                        int count = pl.Count;
                        for (int i = 0; i < count; i++)
                        {
                            curve.ClosestPoint(pl[i], out t1);
                            t.Add(t1);
                        }
                    }
                }
                else if (curve is PolyCurve)
                {
                    PolyCurve pc = (PolyCurve)curve;
                    if (pc != null)
                    {
                        int sc = pc.SegmentCount;
                        for (int i = 0; i < sc; i++)
                            t.Add(pc.SegmentDomain(i).Max);
                    }
                }
            }

            // After sorting, a parameter exactly at the domain start is skipped, because it would
            // cut off an empty piece.
            t.Sort();

            Point3d spt = curve.PointAtStart;
            t1 = curve.Domain.Min;
            int start = 0;
            if (t.Count > 0)
            {
                if (t[0] == t1)
                    start = 1;
            }
            int j = t.Count;
            for (int i = start; i < j; i++)
            {
                d = t[i];
                Point3d epnt = curve.PointAt(d);
                // Cut points within intersectTol of the previous cut are skipped, which merges
                // duplicate parameters from overlaps and from several splitters.
                if (epnt.DistanceTo(spt) <= intersectTol)
                    continue;

                Curve c = curve.Trim(t1, d);
                length = c.GetLength();
                double chord = c.PointAtStart.DistanceTo(c.PointAtEnd);
                // A piece whose length exceeds its chord by less than tol becomes a straight line.
                // Example: length 10.001 and chord 10 with tol 0.01 give a LineCurve.
                if (length - chord < tol)
                    c = new LineCurve(c.PointAtStart, c.PointAtEnd);

                returns.Add(c);
                spt = epnt;
                t1 = d;
            }

            Point3d ept = curve.PointAtEnd;

            // The tail piece is added when it is longer than intersectTol, or when a closed curve
            // has given no other piece.
            if (ept.DistanceTo(spt) > intersectTol || (returns.Count == 0 && curve.IsClosed))
            {
                Curve c = curve.Trim(t1, curve.Domain.Max);
                returns.Add(c);
            }

            return returns;
        }
        /// <summary>
        /// Splits each curve against every other curve in the list plus otherSplit. returns[i]
        /// holds the pieces of curves[i], and every pair of curves is intersected twice, once in
        /// each direction.
        /// </summary>
        internal static List<List<Curve>> curveListIntersectionSplit(List<Curve> curves, double intersectTol, double tol, bool splitPoly, List<Curve> otherSplit)
        {
            List<List<Curve>> returns = new List<List<Curve>>();

            for (int i = 0; i < curves.Count; i++)
            {
                List<Curve> c = new List<Curve>();
                if (otherSplit != null)
                    c.AddRange(otherSplit);
                for (int j = 0; j < curves.Count; j++)
                {
                    if (j != i)
                        c.Add(curves[j]);
                }

                returns.Add(curveSplit(curves[i], c, intersectTol, tol, splitPoly));
            }
            return returns;
        }
    }
}
