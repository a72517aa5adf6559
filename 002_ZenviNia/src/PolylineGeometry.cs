/*
 * Static RhinoCommon helpers that turn lines, points, curves and breps into linework; they keep no
 * shared state, so each call stands alone. One routine walks from line start to line start in
 * zigzag steps and fits control-point curves through the points it visits. Two curves can be
 * divided into point rows and joined by zigzag lines through the point-zipping helper. A brep can
 * be sliced by three plane families, with a box test ending each sweep. Collinear overlaps can be
 * broken into shared pieces, and curves can be cut wherever they meet their neighbours, one curve
 * at a time.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

internal static partial class PolylineGeometry
{
    /// <summary>
    /// Needs at least two lines and returns null otherwise. Each line's start becomes a candidate
    /// point and its direction a step vector. A walk heads along the seed's step and hops on to
    /// whichever unused start lies within spacing/2 of the walker, then repeats backward from the
    /// seed. Each walk becomes one control-point curve, and starts lying within spacing/2 of that
    /// curve are consumed before the next seed is chosen.
    /// </summary>
    internal static List<Curve> ChainLinesIntoCurves(List<Line> lines, Mesh mesh, double spacing) {
        if (lines.Count < 2) return null;
        List<Point3d> starts = new List<Point3d>(lines.Count);
        List<Vector3d> steps = new List<Vector3d>(lines.Count);
        Point3d sum=new Point3d();
        double maxLength = lines[0].Length;
        for (int i = 0; i < lines.Count; i++) {
            var start = lines[i].From;
            sum += start;
            if (lines[i].Length > maxLength) maxLength = lines[i].Length;
            starts.Add(start);
        }
        // Step length grows linearly with line length, from spacing/4 for a zero-length line up to
        // spacing/4 + 0.6*spacing for the longest. With spacing 4 and a longest line of 3,
        // lengthScale is 5, so a length-3 line gets a step of 1 + 3/5*4 = 3.4.
        double lengthScale = maxLength * 5.0 / 3.0;
        double baseStep = spacing / 4.0;
        for (int i = 0; i < lines.Count; i++) {
            var line = lines[i];
            var dir = line.To - line.From;
            var len = dir.Length;
            dir.Unitize();
            dir *= baseStep + len / lengthScale * spacing;
            steps.Add(dir);
        }
        // The first chain is seeded at the start point nearest the centroid of all starts.
        Point3d centroid = sum / lines.Count;
        Point3d current = starts[0];
        double minDistance = current.DistanceTo(centroid);
        int index = 0;
        for (int i = 1; i < starts.Count; i++) {
            var dist = starts[i].DistanceTo(centroid);
            if (dist < minDistance) {
                minDistance = dist;
                index = i;
            }
        }
        var curves = new List<Curve>();
        // A start counts as reached when the walker comes within half the spacing of it.
        double snapDistance = spacing / 2.0;

        // Each pass builds one curve. The loop ends when three or fewer starts remain, or through
        // the break below when fewer than three are left once a curve is added.
        while (starts.Count > 3) {
            current = starts[index];
            Vector3d step = steps[index];
            Vector3d startStep = step;
            Point3d startPoint = current;
            // The seed is consumed so no later search can snap back to it.
            starts.RemoveAt(index);
            steps.RemoveAt(index);
            List<Point3d> path = new List<Point3d>();
            path.Add(current);

            Vector3d previousStep = step;
            Point3d previous = current;
            // The first forward probe lies one whole step from the seed. It is kept as a path
            // point only if some remaining start lies within snapDistance of it, and that start's
            // step then drives the zigzag.
            current += startStep;
            minDistance = starts[0].DistanceTo(current);
            index = 0;
            for (int i = 1; i < starts.Count; i++) {
                var dist = starts[i].DistanceTo(current);
                if (dist < minDistance) {
                    minDistance = dist;
                    index = i;
                }
            }
            if (minDistance < snapDistance) {
                step = steps[index];
                starts.RemoveAt(index);
                steps.RemoveAt(index);
                path.Add(current);
                for (int i = 0; i < 10000; i++) {
                    // Each move blends three quarters of the reached start's step with a quarter
                    // of the last move, either with or against the step, and takes the candidate
                    // farther from the previous point. For example, with step and previousStep
                    // both (2,0,0) and the previous point 2 behind, toward is (2,0,0) and away is
                    // (-1,0,0). They lie 4 and 1 from the previous point, so toward is taken.
                    Vector3d toward = step * 0.75 + previousStep / 4;
                    Vector3d away = previousStep / 4 - step * 0.75;
                    Point3d candidateA = current + toward;
                    Point3d candidateB = current + away;
                    if (previous.DistanceTo(candidateA) < previous.DistanceTo(candidateB)) {
                        previous = current;
                        current = candidateB;
                        previousStep = -step;
                    }
                    else {
                        previous = current;
                        current = candidateA;
                        previousStep = step;
                    }
                    if (starts.Count < 1) {
                        break;
                    }
                    // When a mesh is given, the walker is pulled to its closest mesh point if one
                    // lies within spacing; otherwise it stays where the blend put it.
                    if (mesh != null && mesh.ClosestPoint(current, out Point3d pulled, spacing) >= 0) current = pulled;
                    index = 0;
                    minDistance = starts[0].DistanceTo(current);
                    for (int k = 1; k < starts.Count; k++) {
                        double distance = starts[k].DistanceTo(current);
                        if (distance < minDistance) {
                            index = k;
                            minDistance = distance;
                        }
                    }
                    // The chain ends when no remaining start is within snapDistance of the new
                    // position.
                    if (minDistance > snapDistance) {
                        break;
                    }
                    step = steps[index];
                    // The chain also ends if the new point comes within spacing of any path point
                    // other than the three most recently added, which stops a curve from looping
                    // back onto itself.
                    bool selfHit = false;
                    for (int k = 0; k < path.Count - 3; k++) {
                        if (path[k].DistanceTo(current) < spacing) {
                            selfHit = true;
                            break;
                        }
                    }
                    if (selfHit) {
                        break;
                    }
                    // Only a point that passes every check is kept, and only then is the start it
                    // reached consumed.
                    path.Add(current);
                    starts.RemoveAt(index);
                    steps.RemoveAt(index);

                }
            }
            // The backward walk mirrors the forward one, starting one step against the seed's
            // step. It inserts points at the head of the path so the finished path runs in a
            // single order.
            if (starts.Count > 0) {
                previous = startPoint;
                current = startPoint - startStep;
                previousStep = -startStep;
                minDistance = starts[0].DistanceTo(current);
                index = 0;
                for (int i = 1; i < starts.Count; i++) {
                    double dist = starts[i].DistanceTo(current);
                    if (dist < minDistance) {
                        minDistance = dist;
                        index = i;
                    }
                }
                if (minDistance < snapDistance) {
                    step = steps[index];
                    starts.RemoveAt(index);
                    steps.RemoveAt(index);
                    path.Insert(0, current);
                    for (int i = 0; i < 10000; i++) {
                        Vector3d toward = step * 0.75 + previousStep / 4;
                        Vector3d away = previousStep / 4 - step * 0.75;
                        Point3d candidateA = current + toward;
                        Point3d candidateB = current + away;
                        if (previous.DistanceTo(candidateA) < previous.DistanceTo(candidateB)) {
                            previous = current;
                            current = candidateB;
                            previousStep = -step;
                        }
                        else {
                            previous = current;
                            current = candidateA;
                            previousStep = step;
                        }
                        if (starts.Count < 1) {
                            break;
                        }

                        if (mesh != null && mesh.ClosestPoint(current, out Point3d pulled, spacing) >= 0) current = pulled;
                        
                        index = 0;
                        minDistance = starts[0].DistanceTo(current);
                        for (int k = 1; k < starts.Count; k++) {
                            double distance = starts[k].DistanceTo(current);
                            if (distance < minDistance) {
                                index = k;
                                minDistance = distance;
                            }
                        }
                        if (minDistance > snapDistance) {
                            break;
                        }
                        step = steps[index];
                        bool selfHit = false;
                        // This check begins at index 3, as the backward walk prepends, so the
                        // three most recent points at the head of the path are skipped.
                        for (int k = 3; k < path.Count; k++) {
                            if (path[k].DistanceTo(current) < spacing) {
                                selfHit = true;
                                break;
                            }
                        }
                        if (selfHit) {
                            break;
                        }
                        path.Insert(0, current);
                        starts.RemoveAt(index);
                        steps.RemoveAt(index);
                    }
                }
            }
            
            // The path serves as control points, so the curve approximates the walk rather than
            // passing through every point. If CreateControlPointCurve returns null, nothing is
            // added and the trimming below is skipped for this pass.
            Curve curve = Curve.CreateControlPointCurve(path);
            if (curve == null) continue;

            curves.Add(curve);

            if (starts.Count < 3) {
                break;
            }
            // Every remaining start within snapDistance of the new curve counts as covered and is
            // removed. The loop runs backwards so removals do not shift indices still to be
            // visited.
            index = 0;
            for (int i = starts.Count - 1; i >= 0; i--) {
                Point3d probe = starts[i];
                if (curve.ClosestPoint(probe, out var t, snapDistance)) {
                    starts.RemoveAt(i);
                    steps.RemoveAt(i);
                }
            }
            // Picks the next seed. The threshold starts as starts[0]'s distance to its nearest
            // curve. A later start becomes the seed only when no curve lies nearer to it than the
            // threshold and the best distance recorded across the curves exceeds the threshold,
            // which then rises to that value. With one curve, the inner loop over curves does not
            // run, best equals the threshold, and index stays 0.
            minDistance = double.MaxValue;
            index = 0;
            if (starts.Count > 0) {
                Point3d probe = starts[0];
                for (int i = 0; i < curves.Count; i++) {
                    curves[i].ClosestPoint(probe, out var t);
                    double distance = curves[i].PointAt(t).DistanceTo(probe);
                    if (distance < minDistance) minDistance = distance;
                }
                for (int i = 1; i < starts.Count; i++) {
                    probe = starts[i];
                    bool farFromAll = true;

                    curves[0].ClosestPoint(probe, out var t);
                    double distance = curves[0].PointAt(t).DistanceTo(probe);
                    if (distance>minDistance) {
                        double best = minDistance;
                        double nearest = distance;
                        int candidate = i;
                        for (int j = 1; j < curves.Count; j++) {
                            curves[j].ClosestPoint(probe,out t);
                            distance = curves[j].PointAt(t).DistanceTo(probe);
                            if (distance < minDistance) {
                                farFromAll = false;
                                break;
                            }
                            else {
                                nearest = Math.Min(distance, nearest);
                                if (nearest>best) best = nearest;
                            }
                        }
                        if (farFromAll && best>minDistance) {
                            minDistance = best;
                            index = candidate;
                        }
                    }
                }
            }
        }
        return curves;
    }
    
    /// <summary>
    /// Builds a zigzag between two point rows, from first[i] to second[j] and then back to
    /// first[i+skip+1], with j starting at skip and both indices advancing by skip+1. With five
    /// points in each row and skip 1 the lines run f0 to s1, s1 to f2, f2 to s3 and s3 to f4. No
    /// closing line from f4 is added, because s5 does not exist.
    /// </summary>
    internal static List<Line> ZipPointListsToLines(List<Point3d> first, List<Point3d> second, int skip, bool cull, double tolerance) {
        List<Point3d> firstPoints = new List<Point3d>();
        List<Point3d> secondPoints = new List<Point3d>();
        // With cull on, both rows are thinned by GeometryTools.CullNearbyPoints. The second row is
        // reversed when its first point is nearer the end of the first row than its start, so both
        // rows run the same way; this reads index 0 of both culled lists, so neither may be empty.
        if (cull) {
            firstPoints = GeometryTools.CullNearbyPoints(first, tolerance);
            secondPoints = GeometryTools.CullNearbyPoints(second, tolerance);
            if (firstPoints[0].DistanceTo(secondPoints[0]) > firstPoints[firstPoints.Count - 1].DistanceTo(secondPoints[0])) secondPoints.Reverse();
        }
        else {
            firstPoints.AddRange(first);
            secondPoints.AddRange(second);
        }
        List<Line> lines = new List<Line>();
        int i = 0;
        int j = skip;
        int stride = skip + 1;
        // Stopping i at Count minus stride keeps firstPoints[i] valid after i advances inside the
        // loop.
        int firstLimit = firstPoints.Count - stride;
        int secondCount = secondPoints.Count;
        while (i < firstLimit && j < secondCount) {
            lines.Add(new Line(firstPoints[i], secondPoints[j]));
            i += stride;
            lines.Add(new Line(secondPoints[j], firstPoints[i]));
            j += stride;
        }
        // After the loop, one more line from the first row to the second is added if both indices
        // are still in range, so the zigzag can end on either row.
        bool lastLoopEnd = i < firstPoints.Count && j < secondCount;
        if (lastLoopEnd) lines.Add(new Line(firstPoints[i], secondPoints[j]));

        return lines;
    }

    /// <summary>
    /// Joins the points of successive rows by index, so column k collects the lines from point k of
    /// one row to point k of the next, reaching only as far as the shorter row of each pair. When
    /// closed is set, the last row serves as the row before the first, so the first row connects
    /// back to it. A null row breaks the chain, and the row after it starts with no predecessor.
    /// </summary>
    internal static List<List<Line>> ConnectPointRows(List<List<Point3d>> rows, bool closed) {
        List<Point3d> previous = new List<Point3d>();
        if (closed) previous = rows[rows.Count - 1];
        List<List<Line>> columns = new List<List<Line>>();
        for (int f = 0; f < rows.Count; f++) {
            var row = rows[f];
            if (row == null) {
                previous = new List<Point3d>();
                continue;
            }
            int count = Math.Min(row.Count, previous.Count);
            for (int k = 0; k < count; k++) {
                // A column list is created the first time its index is reached. Because row
                // lengths can vary, positions within different columns need not belong to the same
                // pair of rows.
                if (k >= columns.Count) columns.Add(new List<Line>());
                columns[k].Add(new Line(previous[k], row[k]));
            }
            previous = row;
        }
        return columns;
    }

    /// <summary>
    /// Divides both curves into points and zigzags between them. Each split point within tolerance
    /// of a curve adds a cut there, alongside the domain ends. Each piece between sorted cuts gives
    /// its start point plus the interior points of dividing it into floor(length/spacing) parts; a
    /// piece 10 long with spacing 3 gets 3 parts, so its start and 2 interior points. The out list
    /// holds the first curve's points followed by the second's.
    /// </summary>
    internal static List<Line> ConnectCurvesByDivision(Curve first, Curve second, double firstSpacing, double secondSpacing, int skip, List<Point3d> splitPoints, double tolerance, out List<Point3d> points) {
        List<double> firstParams = new List<double>(), secondParams = new List<double>();
        firstParams.Add(first.Domain.Min);
        firstParams.Add(first.Domain.Max);
        secondParams.Add(second.Domain.Min);
        secondParams.Add(second.Domain.Max);
        double param = 0;
        int count = splitPoints.Count;
        for(int n=0;n<count;n++) {
            var point = splitPoints[n];
            if (first.ClosestPoint(point, out param, tolerance)) firstParams.Add(param);
            if (second.ClosestPoint(point, out param, tolerance)) secondParams.Add(param);
        }
        firstParams.Sort();
        secondParams.Sort();
        List<Point3d> firstPoints = new List<Point3d>(), secondPoints = new List<Point3d>();
        double length = 0;
        Point3d[] divisionPoints = new Point3d[0];
        double[] divisionParams = new double[0];
        count = firstParams.Count;
        for (int n=1;n<count;n++) {
            Curve piece = first.DuplicateCurve();
            piece = piece.Trim(firstParams[n - 1], firstParams[n]);
            // Pieces for which Trim returns null are skipped and add no points.
            if (piece == null) continue;
            firstPoints.Add(piece.PointAtStart);
            length = piece.GetLength();
            int divisions = (int)(length / firstSpacing);
            divisionParams = piece.DivideByCount(divisions, false, out divisionPoints);
            // Division points are added only when DivideByCount returns them.
            if (divisionPoints != null) firstPoints.AddRange(divisionPoints);
        }
        firstPoints.Add(first.PointAtEnd);
        count = secondParams.Count;
        divisionPoints = new Point3d[0];
        divisionParams = new double[0];
        for (int n = 1; n < count; n++) {
            Curve piece = second.DuplicateCurve();
            piece = piece.Trim(secondParams[n-1], secondParams[n]);
            if (piece == null) continue;
            secondPoints.Add(piece.PointAtStart);
            length = piece.GetLength();
            int divisions = (int)(length / secondSpacing);
            divisionParams = piece.DivideByCount(divisions, false, out divisionPoints);
            if (divisionPoints != null) secondPoints.AddRange(divisionPoints);
        }
        secondPoints.Add(second.PointAtEnd);
        points = new List<Point3d>();
        points.AddRange(firstPoints);
        points.AddRange(secondPoints);
        // Culling is off here, so the rows are zipped in the order they were built.
        return ZipPointListsToLines(firstPoints,secondPoints,skip,false,tolerance);
    }

    /// <summary>
    /// Cuts the brep with three families of parallel planes whose normals lie in basePlane's XY
    /// plane at 90, 30 and 150 degrees from its X axis, each spaced sqrt(3)/2 times size. The brep
    /// is re-expressed in basePlane's coordinates so the planes can be built from world axes, and
    /// every section is mapped back before it is stored. The result holds the 90-degree family
    /// first, then the 30-degree one, then the 150-degree one, each ordered along its normal.
    /// </summary>
    internal static List<Curve> SliceBrepToHatch(Brep source, Plane basePlane, double size) {
        double rowSpacing = Math.Sqrt(3) / 2 * size;
        // The intersection tolerance scales with size, so size 1 gives 0.0001.
        double tolerance = size / 10000;
        double sqrt3 = Math.Sqrt(3);
        Transform transfromFrom = Transform.ChangeBasis(Plane.WorldXY, basePlane);
        Brep brep = source.DuplicateBrep();
        brep.Transform(transfromFrom);
        
        // The variable is reused for the reverse mapping, from basePlane's coordinates back to
        // world.
        transfromFrom = Transform.ChangeBasis(basePlane, Plane.WorldXY);

        BoundingBox bounds = brep.GetBoundingBox(true);
        Brep boundsBrep = bounds.ToBrep();

        List<Curve> result = new List<Curve>();
        double offset = 0;

        double min = bounds.Min.Y;
        double max = bounds.Max.Y;


        Curve[] sections = new Curve[0];
        Point3d[] sectionPoints = new Point3d[0];
        var plane = new Plane(new Point3d(0,offset,0), new Vector3d(0,1,0));

        var ic = new List<Curve>();
        // Y-normal planes run from y = 0 downward while above the box minimum and are inserted at
        // the front, so the family ends up in increasing y. The upward pass starts one row above
        // 0, so the y = 0 plane is cut only once.
        while (offset > min) {
            plane = new Plane(new Point3d(0, offset, 0), Vector3d.YAxis);
            if (Rhino.Geometry.Intersect.Intersection.BrepPlane(brep, plane, tolerance, out sections, out sectionPoints)) {
                int count = sections.GetUpperBound(0) + 1;
                for (int k = 0; k < count; k++) {
                    var section = sections[k];
                    section.Transform(transfromFrom);
                    ic.Insert(0, section);
                }
            }
            offset -= rowSpacing;
        }
        offset = rowSpacing;
        while (offset < max) {
            plane = new Plane(new Point3d(0, offset, 0), Vector3d.YAxis);
            if (Rhino.Geometry.Intersect.Intersection.BrepPlane(brep, plane, tolerance, out sections, out sectionPoints)) {
                int count = sections.GetUpperBound(0) + 1;
                for (int k = 0; k < count; k++) {
                    var section = sections[k];
                    section.Transform(transfromFrom);
                    ic.Add(section);
                }
            }
            offset += rowSpacing;
        }
        result.AddRange(ic);
        ic.Clear();
        Point3d origin = new Point3d(0, 0, 0);
        // The step (-3/4, -sqrt(3)/4)·size has length sqrt(12)/4·size, the same sqrt(3)/2·size as
        // rowSpacing, and points against the 30-degree normal.
        Vector3d step = new Vector3d(-size * 3 / 4, -size * sqrt3 / 4, 0);
        Vector3d normal = new Vector3d(size * 3 / 4, size * sqrt3 / 4, 0);
        // Sweeps planes against the normal from the origin, inserting sections at the front. The
        // loop has no count limit and ends only through the break below.
        while (true) {
            plane = new Plane(origin, normal);
            if (Rhino.Geometry.Intersect.Intersection.BrepPlane(brep,plane , tolerance, out sections, out sectionPoints)) {
                int count = sections.GetUpperBound(0) + 1;
                for (int k = 0; k < count; k++) {
                    var section = sections[k];
                    section.Transform(transfromFrom);
                    ic.Insert(0, section);
                }
            }
            else {
                // A plane that misses the brep but still cuts its bounding box may reach the brep
                // again further on. The sweep stops only once it has passed the box.
                if (!Rhino.Geometry.Intersect.Intersection.BrepPlane(boundsBrep, plane, tolerance, out sections, out sectionPoints) && IsBoxBehind(bounds, origin, step)) {
                    break;
                }
            }
            origin += step;
        }
        // With the step reversed and the origin one step out, planes are swept along the normal
        // starting next to the origin and appended. The origin plane is therefore cut once, and
        // the family runs in increasing order along the normal.
        step.Reverse();
        origin = new Point3d() + step;
        while (true) {
            plane = new Plane(origin, normal);
            if (Rhino.Geometry.Intersect.Intersection.BrepPlane(brep, plane, tolerance, out sections, out sectionPoints)) {
                int count = sections.GetUpperBound(0) + 1;
                for (int k = 0; k < count; k++) {
                    var section = sections[k];
                    section.Transform(transfromFrom);
                    ic.Add(section);
                }
            }
            else {
                if (!Rhino.Geometry.Intersect.Intersection.BrepPlane(boundsBrep, plane, tolerance, out sections, out sectionPoints) && IsBoxBehind(bounds, origin, step)) {
                    break;
                }
            }
            origin += step;
        }
        result.AddRange(ic);
        ic.Clear();
        origin = new Point3d(0, 0, 0);
        // The second diagonal family is mirrored across the Y axis, with the same spacing and a
        // normal at 150 degrees, and is swept the same two ways.
        step = new Vector3d(size * 3 / 4, -size * sqrt3 / 4, 0);
        normal = new Vector3d(-size * 3 / 4, size * sqrt3 / 4, 0);
        while (true) {
            plane = new Plane(origin, normal);
            if (Rhino.Geometry.Intersect.Intersection.BrepPlane(brep, plane, tolerance, out sections, out sectionPoints)) {
                int count = sections.GetUpperBound(0) + 1;
                for (int k = 0; k < count; k++) {
                    var section = sections[k];
                    section.Transform(transfromFrom);
                    ic.Insert(0, section);
                }
            }
            else {
                if (!Rhino.Geometry.Intersect.Intersection.BrepPlane(boundsBrep, plane, tolerance, out sections, out sectionPoints) && IsBoxBehind(bounds, origin, step)) {
                    break;
                }
            }
            origin += step;
        }
        step.Reverse();
        origin = new Point3d() + step;
        while (true) {
            plane = new Plane(origin, normal);
            if (Rhino.Geometry.Intersect.Intersection.BrepPlane(brep, plane, tolerance, out sections, out sectionPoints)) {
                int count = sections.GetUpperBound(0) + 1;
                for (int k = 0; k < count; k++) {
                    var section = sections[k];
                    section.Transform(transfromFrom);
                    ic.Add(section);
                }
            }
            else {
                if (!Rhino.Geometry.Intersect.Intersection.BrepPlane(boundsBrep, plane, tolerance, out sections, out sectionPoints) && IsBoxBehind(bounds, origin, step)) {
                    break;
                }
            }
            origin += step;
        }
        result.AddRange(ic);
        return result;
    }

    /// <summary>
    /// True when every corner of the box lies on or behind the plane through origin, seen along step.
    /// </summary>
    private static bool IsBoxBehind(BoundingBox box, Point3d origin, Vector3d step) {
        foreach (Point3d corner in box.GetCorners()) {
            if ((corner - origin) * step > 0) return false;
        }
        return true;
    }

    /// <summary>
    /// Splits collinear overlapping lines at the ends of their overlaps so each shared stretch is
    /// kept once. Lines shorter than tolerance are dropped. The longest remaining line is compared
    /// with the rest; when one overlaps it, the pair is replaced by pieces that go back into the
    /// pool, and a line that overlaps nothing is emitted as it is. For (0,0)-(10,0) and (4,0)-(6,0)
    /// the pool becomes (0,0)-(4,0), (4,0)-(6,0) and (6,0)-(10,0).
    /// </summary>
    internal static List<Line> MergeOverlappingLines(List<Line> lines, double tolerance) {
        if (lines == null) {
            return new List<Line>();
        }
        if (lines.Count < 0) {
            return new List<Line>();
        }
        List<Line> sorted = lines.OrderBy(line => line.Length).ToList();
        List<Line> remaining = new List<Line>();
        int start = 0;
        // Sorting ascending puts all short lines first, so skipping the leading run drops every
        // line under tolerance.
        for (; start < sorted.Count && sorted[start].Length < tolerance; start++) { }
        for (; start < sorted.Count; start++) remaining.Add(sorted[start]);
        // Lines count as parallel within 0.1 degrees, expressed in radians.
        double angleTolerance = 0.1 * (Math.PI / 180);
        List<Line> result = new List<Line>();
        while (remaining.Count > 0) {
            int lastIndex = remaining.Count - 1;
            // The last entry of the ascending pool is the longest line still in it.
            Line current = remaining[lastIndex];
            bool merged = false;
            List<Line> next = new List<Line>();
            for (int k = 0; k < lastIndex; k++) {
                Line other = remaining[k];
                if (other.Length < tolerance) continue;
                // Once current has been split, its pieces stand in for it, so the rest of the pool
                // is only cleared of exact copies of current in either direction. Every other line
                // passes through unchanged.
                if (merged) {
                    if (!(current.From.DistanceTo(other.From) < tolerance && current.To.DistanceTo(other.To) < tolerance || current.From.DistanceTo(other.To) < tolerance && current.To.DistanceTo(other.From) < tolerance)) next.Add(remaining[k]);
                    continue;
                }
                // Before any split, a copy of current in either direction is dropped by not
                // passing it on.
                if (current.From.DistanceTo(other.From) < tolerance && current.To.DistanceTo(other.To) < tolerance || current.From.DistanceTo(other.To) < tolerance && current.To.DistanceTo(other.From) < tolerance) {
                    continue;
                }
                Vector3d currentDir = current.To - current.From, otherDir = other.To - other.From;
                currentDir.Unitize();
                otherDir.Unitize();
                if (currentDir.IsParallelTo(otherDir, angleTolerance) != 0) {
                    // IsParallelTo gives -1 for opposite directions, and flipping other makes both
                    // run the same way, so its From end comes first along current's direction.
                    if (currentDir.IsParallelTo(otherDir, angleTolerance) == -1) other.Flip();
                    // Both ends of other are projected onto the finite segment of current, so a
                    // projection lies within tolerance of its end only when that end lies on
                    // current.
                    Point3d projectedFrom = current.ClosestPoint(other.From, true), projectedTo = current.ClosestPoint(other.To, true);
                    // Case one: other starts on current, before current's end. Current is cut at
                    // that start and, if other also ends on it, at that end too, giving up to
                    // three pieces. If other runs past current.To, the stretch from current.To to
                    // other.To is added as a piece instead.
                    if (projectedFrom.DistanceTo(current.To) > tolerance && projectedFrom.DistanceTo(other.From) < tolerance) {
                        if (projectedFrom.DistanceTo(current.From) > tolerance) next.Add(new Line(current.From, projectedFrom));
                        if (projectedTo.DistanceTo(other.To) < tolerance) {
                            next.Add(new Line(projectedFrom, projectedTo));
                            if (projectedTo.DistanceTo(current.To) > tolerance) next.Add(new Line(projectedTo, current.To));
                            merged = true;
                            continue;
                        }
                        next.Add(new Line(projectedFrom, current.To));
                        next.Add(new Line(current.To, other.To));
                        merged = true;
                        continue;
                    }
                    // Case two: other ends on current but starts before current.From. The part of
                    // other before current becomes a piece, and current is cut at other's end.
                    if (projectedTo.DistanceTo(other.To) < tolerance && projectedTo.DistanceTo(current.From) > tolerance) {
                        next.Add(new Line(other.From, current.From));
                        next.Add(new Line(current.From, projectedTo));
                        if (projectedTo.DistanceTo(current.To) > tolerance) next.Add(new Line(projectedTo, current.To));
                        merged = true;
                        continue;
                    }
                }
                // Non-parallel lines, and parallel lines that do not overlap current, stay in the
                // pool unchanged.
                next.Add(other);
            }
            if (!merged) result.Add(current);
            // The pool is re-sorted so the next pass again takes the longest line, which may be
            // one of the new pieces.
            remaining = next.OrderBy(line => line.Length).ToList();
        }
        return result;
    }

    /// <summary>
    /// Cuts the curve at each point where it meets a cutter and at both ends of each overlap with
    /// one. It also cuts at every C0 break and, when splitAtVertices is set, at polyline vertices
    /// or polycurve segment ends. A cut is ignored when its point lies within tolerance of the last
    /// kept cut, so coincident parameters yield no tiny pieces. A piece whose length exceeds its
    /// chord by less than straightenTolerance is replaced with a straight line.
    /// </summary>
    internal static List<Curve> SplitCurveAtIntersections(Curve curve, List<Curve> cutters, double tolerance, double straightenTolerance, bool splitAtVertices) {
        List<Curve> segments = new List<Curve>();
        List<double> parameters = new List<double>();

        double length = 0, t = 0, searchStart = 0, next = 0;
        for (int k = 0; k < cutters.Count; k++) {
            Curve cutter = cutters[k];
            CurveIntersections intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(curve, cutter, tolerance, tolerance);
            if (intersections.Count == 0) {
                continue;
            }
            for (int n = 0; n < intersections.Count; n++) {
                IntersectionEvent intersection = intersections[n];
                if (intersection.IsPoint) parameters.Add(intersection.ParameterA);
                else {
                    parameters.Add(intersection.OverlapA[0]);
                    parameters.Add(intersection.OverlapA[1]);
                }
            }
        }
        searchStart = curve.Domain.Min;
        next = curve.Domain.Max;
        t = searchStart;
        // The discontinuity search resumes from each parameter found until none remains before the
        // domain end.
        while (curve.GetNextDiscontinuity(Continuity.C0_continuous, searchStart, next, out t)) {
            parameters.Add(t);
            searchStart = t;
        }
        if (splitAtVertices) {
            if (curve.IsPolyline()) {
                Polyline polyline = null;
                if (curve.TryGetPolyline(out polyline)) {
                    for (int k = 0; k < polyline.Count; k++) {
                        // Vertex parameters come from projecting each vertex back onto the curve.
                        curve.ClosestPoint(polyline[k], out t);
                        parameters.Add(t);
                    }
                }
            }
            else if (curve is PolyCurve) {
                var polyCurve = (PolyCurve)curve;
                if (polyCurve != null) {
                    int segmentCount = polyCurve.SegmentCount;
                    for (int k = 0; k < segmentCount; k++) {
                        // Each segment's end parameter becomes a cut, and the last of them is the
                        // domain end itself.
                        parameters.Add(polyCurve.SegmentDomain(k).Max);
                    }
                }
            }
        }
        parameters.Sort();
        Point3d last = curve.PointAtStart;
        t = curve.Domain.Min;
        int index = 0;
        if (parameters.Count > 0) {
            // A cut at the very start would give an empty first piece, so it is skipped.
            if (parameters[0] == t) index = 1;
        }
        int count = parameters.Count;
        for (; index < count; index++) {
            next = parameters[index];
            Point3d point = curve.PointAt(next);
            if (point.DistanceTo(last) > tolerance) {
                Curve piece = curve.Trim(t, next);
                length = piece.GetLength();
                double chord = piece.PointAtStart.DistanceTo(piece.PointAtEnd);
                // For example, a piece 10.02 long with a 10.0 chord and straightenTolerance 0.05
                // becomes a LineCurve.
                if (length - chord < straightenTolerance) piece = new LineCurve(piece.PointAtStart, piece.PointAtEnd);
                segments.Add(piece);
                last = point;
                t = next;
            }
        }
        Point3d end = curve.PointAtEnd;
        // The tail from the last cut to the domain end is added when the end lies beyond tolerance
        // from the last kept point. It is also added when a closed curve produced no pieces, so a
        // closed curve with no effective cut is still returned whole. The tail is never
        // straightened.
        if (end.DistanceTo(last) > tolerance || (segments.Count == 0 && curve.IsClosed)) {
            Curve tail = curve.Trim(t, curve.Domain.Max);
            segments.Add(tail);
        }
        return segments;
    }

    /// <summary>
    /// Splits each curve against the extra cutters plus every other curve in the list, so group i
    /// holds the pieces of curves[i]. Each curve is intersected with all the others, so the work
    /// grows with the square of the count.
    /// </summary>
    internal static List<List<Curve>> GroupCurvesByNeighbor(List<Curve> curves, double tolerance, double straightenTolerance, bool splitAtVertices, List<Curve> extraCutters) {
        List<List<Curve>> groups = new List<List<Curve>>();
        for (int i = 0; i < curves.Count; i++) {
            List<Curve> cutters = new List<Curve>();
            if (extraCutters != null) {
                cutters.AddRange(extraCutters);
            }
            for (int j = 0; j < curves.Count; j++) {
                if (j == i) continue;
                cutters.Add(curves[j]);
            }
            groups.Add(SplitCurveAtIntersections(curves[i], cutters, tolerance, straightenTolerance, splitAtVertices));
        }
        return groups;
    }
    /// <summary>
    /// Drops each vertex within tol of the vertex kept before it.
    /// </summary>
    internal static Polyline CullDuplicatePoints(Polyline pl, double tol)
    {
        Polyline culled = new Polyline();
        // Each point is compared with the last kept point, not its original neighbour. With tol 1
        // and points at x = 0, 0.6 and 1.2, the 0.6 point is dropped and 1.2 is kept, since it
        // lies 1.2 from 0. The first point is always kept, and an empty polyline gives an empty
        // one.
        foreach (Point3d pt in pl)
            if (culled.Count == 0 || culled[culled.Count - 1].DistanceTo(pt) > tol)
                culled.Add(pt);
        return culled;
    }
}
