/*
 * Static helpers for planar polyline and curve geometry in Rhino: a point-in-polygon test,
 * self-intersection and polyline–plane intersection checks, plane fitting, axis snapping and
 * division of lines and curves into near-equal steps. Plane fitting is a chain: FitCurvePlane
 * handles general curves and passes polylines to FitPolylineCurvePlane and FitPolylinePlane, which
 * both end in FitPolylinePlaneWithTolerance; SignedArea2d then orients the plane of a closed loop.
 * The helpers share no state. SnapPolylineToAxes changes vertices in place, but only on the
 * polyline returned by ReducePolyline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Collections;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

#region ---------------------------------Some useful for Grasshopper scripting----------------------------

#region Utility functions

internal static partial class PolylineGeometry
{
    /// <summary>
    /// Tests if a point lies inside a polyline
    /// </summary>
    internal static bool IsPointInsidePolyline(Polyline poly, Point3d origin, Plane pln, double tol)
    {
        // Every vertex from index 3 on must lie within tol of pln, measured as the Z of its plane
        // coordinates; if one doesn't, or its remap fails, the point counts as outside.
        for (int i = 3; i < poly.Count; i++)
        {
            Point3d pt = Point3d.Unset;
            bool valid = pln.RemapToPlaneSpace(poly[i], out pt);
            if (!valid || Math.Abs(pt.Z) > tol) return false;
        }
        
        Polyline tmp = new Polyline(poly);
        // ChangeBasis(WorldXY, pln) re-expresses the copy in pln's coordinates, so the loop lies
        // near Z = 0 and the test becomes 2D; origin gets the same transform below so both share
        // one frame.
        tmp.Transform(Transform.ChangeBasis(Plane.WorldXY, pln));
        BoundingBox bbox = new PolylineCurve(tmp).GetBoundingBox(true);
        double dist = 100 * tol;
        // Inflating X and Y by 100 * tol (1.0 for tol 0.01) puts bbox.Min outside the loop, so the
        // ray from it to the test point starts in the exterior.
        bbox.Inflate(dist, dist, 0);
        Point3d orig = origin;
        orig.Transform(Transform.ChangeBasis(Plane.WorldXY, pln));
        Line testLine = new Line(bbox.Min, orig);
        int count = 0;
        for (int i = 1; i < tmp.Count; i++)
        {
            Line l = new Line(tmp[i-1], tmp[i]);
            double a, b;
            if (Intersection.LineLine(testLine, l, out a, out b, tol, true))
            {
                Point3d p = l.PointAt(b);
                // A hit at a segment's end vertex is skipped because the next segment reports the
                // same vertex as its start, so a crossing through a vertex counts once; hits at
                // the test point itself are ignored too.
                if (p.DistanceTo(l.To) > tol && p.DistanceTo(testLine.To) > tol) count++;
            }
        }
        // Even-odd rule: an odd number of crossings between the outside start and the test point
        // means the point is inside.
        return count % 2 == 1;
    }
    
    /// <summary>
    /// Tests if polyline is self intersecting
    /// </summary>
    internal static bool HasSelfIntersection(Polyline poly, double tol)
    {
        // Segments come from consecutive vertices, so the polyline needs at least two points or
        // segments[0] below throws.
        List<Line> segments = new List<Line>();
        Point3d pt = poly[0];
        foreach (Point3d pt1 in poly.Skip(1))
        {
            segments.Add(new Line(pt, pt1));
            pt = pt1;
        }
        Line reference = segments[0];
        bool _isClosed = poly.IsClosed;
        int start = 2;
        Line segment;
        // On a closed polyline the last segment ends at the first segment's start vertex, so k
        // leaves it out of the comparison with segment 0 to avoid a hit at that shared vertex.
        int k = _isClosed ? 1 : 0;
        for (int i = start; i < segments.Count - k; i++)
        {            
            segment = segments[i];
            if (LinesIntersectWithinTolerance(segment, reference, tol)) return true;
        }
        
        // Each segment j is tested only against segments at least two places ahead, since
        // neighbours share a vertex and always touch; with 5 segments this loop checks pairs
        // (1,3), (1,4) and (2,4).
        for (int j = 1; j < segments.Count; j++)
        {
            reference = segments[j];
            for (int i = j + 2; i < segments.Count; i++)
            {
                segment = segments[i];
                if (LinesIntersectWithinTolerance(segment, reference, tol)) return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Confirms a LineLine hit on the finite segments by measuring the gap between the two closest
    /// points, so skew segments passing farther apart than tol are rejected.
    /// </summary>
    private static bool LinesIntersectWithinTolerance(Line line, Line other, double tol)
    {
        double a, b;
        if (Rhino.Geometry.Intersect.Intersection.LineLine(line, other, out a, out b, tol, true))
        {
            Point3d pt1 = line.PointAt(a);
            Point3d pt2 = other.PointAt(b);
            double d = pt1.DistanceTo(pt2);
            if (d < tol) return true;
        }
        return false;
    }
    
    /// <summary>
    /// Return the intersection points between a polyline and a plane
    /// </summary>
    internal static List<Point3d> IntersectPolylineWithPlane(Polyline poly, Plane plane, double tol)
    {
        List<Point3d> pts = new List<Point3d>();
        double a;
        for (int i = 1; i < poly.Count; i++)
        {
            Point3d pt1 = poly[i-1];
            Point3d pt2 = poly[i];
            Point3d pt = plane.ClosestPoint(pt1);
            // A segment with both ends within tol of the plane lies in it and has no single
            // crossing point, so it is skipped.
            if (pt.DistanceTo(pt1) < tol && plane.ClosestPoint(pt2).DistanceTo(pt2) < tol)
            {
                continue;
            }
            Line line = new Line(pt1, pt2);
            if (Intersection.LinePlane(line, plane, out a))
            {
                pt = line.PointAt(a);
                // a is the parameter on the infinite line, so 0 < a < 1 is a crossing inside the
                // segment; a crossing just outside that range is kept only when it lies within tol
                // of an endpoint.
                if (a > 0 && a < 1) pts.Add(pt);
                else if (pt.DistanceTo(pt1) < tol || pt.DistanceTo(pt2) < tol) pts.Add(pt);
            }
        }
        return pts;
    }
    
    /// <summary>
    /// Intended to replace Plane.FitPlaneToPoints(), which gets (0,0,0) as normal for many valid cases.
    /// </summary>
    internal static Plane FitCurvePlane(Curve crv, double planeTol)
    {
        // Cases run from most specific to most general: polyline curves, other polylines, planar
        // curves, nearly straight curves, arcs, then polycurves built from such pieces.
        PolylineCurve polycrv = crv as PolylineCurve;
        if (polycrv != null)
        {
            return FitPolylineCurvePlane(polycrv, planeTol);
        }
        Polyline poly = new Polyline();
        if (crv.TryGetPolyline(out poly))    return FitPolylinePlane(poly, planeTol);
        
        Plane pln = Plane.Unset;
        if (crv.TryGetPlane(out pln, planeTol)) return pln;       
        
        if (IsNearlyLinear(crv, planeTol))
        {
            Vector3d v = crv.PointAtEnd - crv.PointAtStart;
            // A straight curve has no single plane, so one is built with X along the chord; Y is
            // world X when the chord is parallel to world Z within the small angle tolerance,
            // otherwise Z × chord, which is horizontal and perpendicular to the chord.
            return new Plane(crv.PointAtStart, v, v.IsParallelTo(Vector3d.ZAxis, 0.0017453292519943296) != 0 ? Vector3d.XAxis : Vector3d.CrossProduct(Vector3d.ZAxis, v));
        }
        
        Arc arc = Arc.Unset;
        if (TryGetArc(crv, planeTol, out arc)) return arc.Plane;

        List<Point3d> pts = new List<Point3d>();
        PolyCurve pc = crv as PolyCurve;
        if (pc != null)
        {
            // Each segment adds its start point, and curved segments also their parameter midpoint
            // so the points follow the bend; a segment that cannot itself be fitted, tested
            // recursively, makes the whole curve unfittable.
            for (int i = 0; i < pc.SegmentCount; i++)
            {
                Curve segment = pc.SegmentCurve(i);
                pts.Add(segment.PointAtStart); 
                if (IsNearlyLinear(segment, planeTol)) continue;
                if (TryGetArc(segment, planeTol, out arc)) pts.Add(segment.PointAt(segment.Domain.Mid));
                else if (FitCurvePlane(segment, planeTol).IsValid)    pts.Add( segment.PointAt(segment.Domain.Mid));
                else return Plane.Unset;
            }
        }
        
        Plane.FitPlaneToPoints(pts, out pln);
        if (!pln.IsValid) return pln;

        // check to see that this plane actually fits
        var bbox = crv.GetBoundingBox(pln);
        if (Math.Abs(bbox.Min.Z) > planeTol || Math.Abs(bbox.Max.Z) > planeTol)
            return Plane.Unset;

        return pln;
    }
    
    internal static Plane FitPolylineCurvePlane(PolylineCurve crv, double planeTol)
    {
        Plane pln = Plane.Unset;
        // RhinoCommon's planarity test is tried first; the vertex search is only the fallback.
        if (crv.TryGetPlane(out pln, planeTol)) return pln;
        Polyline poly = crv.ToPolyline();
        return FitPolylinePlane(poly, planeTol);
    }

    internal static Plane FitPolylinePlane(Polyline poly, double tol)
    {
        return FitPolylinePlaneWithTolerance(poly, tol, tol);
    }
    internal static Plane FitPolylinePlaneWithTolerance(Polyline poly, double planeTol, double colinearTol)
    {
        Point3d pt0 = poly[0];
        if (poly.Count < 3) return Plane.Unset;
        // Three points, or a triangle whose fourth point returns to the first, give the plane
        // through the first three vertices directly.
        if (poly.Count == 3 || (poly.Count == 4 && poly[0].DistanceTo(poly[3]) < planeTol)) return new Plane(pt0, poly[1], poly[2]);
        PolylineCurve crv = new PolylineCurve(poly);
        List<Point2d> pts= new List<Point2d>();
        double angTol = 1*Math.PI/180;       
        // A negative colinearTol selects best-fit mode: candidate planes are scored by the summed
        // absolute distance of all vertices, and the lowest score wins instead of the first within
        // tolerance.
        if (colinearTol < 0)
        {
            double maxError = double.MaxValue;
            Plane pln = Plane.Unset;
            for (int i = 0; i < poly.Count-1; i++)
            {
                Point3d pt = poly[i];
                // For the last vertex the direction wraps: to index 1 on a closed polyline,
                // because the final point repeats index 0, or to index 0 on an open one.
                Vector3d d1 = poly[i + 1 < poly.Count ? i + 1 : (poly.IsClosed ? 1 : 0) ] - pt;
            
                for (int j = i+2 ; j < poly.Count; j++)
                {
                    Vector3d d2 = poly[j] - pt;
                    // A candidate plane needs two non-parallel directions; pairs within 1 degree
                    // of each other are skipped.
                    if (d1.IsParallelTo(d2, angTol) != 0) continue;
                    d2.Unitize();
                    Plane p = new Plane(pt, d1, d2);
                    if (!p.IsValid) continue;
                    
                    double error = 0;
                    var pts2 = new List<Point2d>();
                    foreach (Point3d pt1 in poly)
                    {
                        Point3d mapped;
                        p.RemapToPlaneSpace(pt1, out mapped);
                        pts2.Add(new Point2d(mapped.X,mapped.Y));
                        error += Math.Abs(mapped.Z);
                    }
                    if (error < maxError)
                    {
                        maxError = error;
                        pts = pts2;
                        pln = p;
                    }
                }
                if (!pln.IsValid) return pln;
                if (poly.IsClosed)
                {
                    double area =  SignedArea2d(pts);
                    // Negating the Y axis reverses the plane normal, so a loop that runs clockwise
                    // in the plane comes out counterclockwise.
                    if (area < 0) pln = new Plane(pln.Origin, pln.XAxis, -pln.YAxis);
                }
                return pln;
            }
            return Plane.Unset;
        }
        // Tolerance mode returns the first candidate plane for which every vertex lies within
        // colinearTol; if none qualifies, the result is Plane.Unset.
        for (int i = 0; i < poly.Count; i++)
        {
            Point3d pt = poly[i];
            Vector3d d1 = poly[i + 1 < poly.Count ? i + 1 : (poly.IsClosed ? 1 : 0) ] - pt;
            for (int j = i+2 ; j < poly.Count; j++)
            {
                Vector3d d2 = poly[j] - pt;
                if (d1.IsParallelTo(d2, angTol) != 0) continue;
                d2.Unitize();
                Plane p = new Plane(pt, d1, d2);
                if (!p.IsValid) continue;
                pts.Clear();
                foreach (Point3d pt1 in poly)
                {
                    Point3d mapped;
                    p.RemapToPlaneSpace(pt1, out mapped);
                    // One vertex off the plane rejects the candidate; clearing pts marks the
                    // failure for the check below.
                    if (Math.Abs(mapped.Z) > colinearTol)
                    {
                        pts.Clear();
                        break;
                    }
                    pts.Add(new Point2d(mapped.X,mapped.Y));
                }
                if (pts.Count > 0)
                {
                    if (poly.IsClosed)
                    {
                        double area =  SignedArea2d(pts);
                        if (area < 0) p = new Plane(p.Origin, p.XAxis, -p.YAxis);
                    }
                    return p;
                }
            }
        }
        return Plane.Unset;
    }
    /// <summary>
    /// Shoelace formula over the closed loop, starting with the last point as predecessor so the
    /// closing edge is included; a positive result means counterclockwise. Example:
    /// (0,0),(1,0),(1,1),(0,1) sums 0 + 0 + 1 + 1 = 2, area 1.
    /// </summary>
    private static double SignedArea2d(List<Point2d> pts)
    {
        double area = 0;
        Point2d pt1 = pts.Last();
        foreach (Point2d pt0 in pts)
        {
            area += (pt1.X * pt0.Y - pt0.X * pt1.Y);
            pt1 = pt0;
        }
        return area/2;
    }
    /// <summary>
    /// creates a polyline where edges that are off-axis within Atol become axis-aligned
    /// </summary>
    /// <param name="polyline"></param>
    /// <param name="Atol">offset tolerance</param>
    internal static Polyline SnapPolylineToAxes(Polyline polyline, double Atol, double Ctol)
    {
        // Atol is a coordinate distance and Ctol the angle tolerance passed to IsParallelTo.
        Polyline poly = ReducePolyline(polyline, Atol);
        // The walk starts with the closing edge from the last vertex to the first; at step i, pt1
        // is poly[i-1], the vertex that may move, and pt0 is the vertex before it.
        Point3d pt0 = poly[poly.Count-1];
        Point3d pt1 = poly[0];
        Vector3d e = pt1 - pt0;
        double eDis = 0;
        for (int i = 1; i < poly.Count; i++)
        {
            // A nearly horizontal edge (Y gap under Atol, direction parallel to X) gets its end
            // vertex's Y set to pt0.Y; a nearly vertical one gets X set to pt0.X; either way the
            // edge becomes exactly axis-aligned.
            Point3d pt = poly[i];
            // move points to aligned vertices
            if (Math.Abs(pt1.Y-pt0.Y) < Atol && e.IsParallelTo(Vector3d.XAxis, Ctol) != 0)
            {
                // If the edge also passes the Y-parallel test, the vertex instead goes where a
                // Y-direction line through the next vertex meets the plane y = pt0.Y.
                if (e.IsParallelTo(Vector3d.YAxis, Ctol) != 0)
                {
                    Plane pl = new Plane(pt0, Vector3d.XAxis, Vector3d.ZAxis);
                    Line line = new Line(pt, pt + Vector3d.YAxis);
                    if (Intersection.LinePlane(line, pl, out eDis)) poly[i-1] = line.PointAt(eDis);
                }
                else poly[i-1] = new Point3d(pt1.X, pt0.Y, pt1.Z);
            }
            else if (Math.Abs(pt1.X-pt0.X) < Atol && e.IsParallelTo(Vector3d.YAxis, Ctol) != 0)
            {
                // Mirror case for vertical edges: the vertex goes where an X-direction line
                // through the next vertex meets the plane x = pt0.X.
                if (e.IsParallelTo(Vector3d.XAxis, Ctol) != 0)
                {
                    Plane pl = new Plane(pt0, Vector3d.YAxis, Vector3d.ZAxis);
                    Line line = new Line(pt, pt + Vector3d.XAxis);
                    if (Intersection.LinePlane(line, pl, out eDis)) poly[i-1] = line.PointAt(eDis);
                }
                else
                    poly[i-1] = new Point3d(pt0.X, pt1.Y, pt1.Z);
            }
            pt0 = pt1;
            pt1 = pt;
            // pt0 and pt1 are local copies, so the next edge direction comes from the vertex
            // values read before this step's snapping.
            e = pt1 - pt0;
        }
        return poly;
    }
    
    internal static List<Point3d> DivideLineByLength(Line line, double dist)
    {
        double d = line.Length/dist;
        // Adding 0.25 before rounding pushes the count up: length 10 with dist 3 gives 3.33 + 0.25
        // → 4 steps of 2.5, while dist 4 gives 2.75 → 3 steps of about 3.33.
        int i = (int)Math.Round(d + 0.25, 0);
        List<Point3d> points = new List<Point3d>();
        // With a count of 0 or 1 the loop adds nothing and only the two endpoints are returned.
        points.Add(line.From);
        Vector3d v = line.To - line.From;
        for (int j = 1; j < i; j++)
        {
            points.Add(line.From + v * j / i);
        }
        points.Add(line.To);
        return points;
    }
    /// <summary>
    /// Makes two overlapping or crossing lines meet at one point: a line lying wholly along other
    /// comes back as Line.Unset, an end overlap is split at the midpoint of the shared stretch, and
    /// a crossing trims both lines to the intersection.
    /// </summary>
    private static Tuple<Line, Line> TrimOverlappingLines(Line line, Line other, double tol)
    {
        Point3d p1 = other.ClosestPoint(line.From, true);
        Point3d p2 = other.ClosestPoint(line.To, true);
        // Both endpoints projecting to nearly one point means line is near perpendicular to other
        // or very short, so nothing is trimmed.
        if (p1.DistanceTo(p2) < tol)
            return new Tuple<Line, Line>(line, other);
       
        // Check for endpoint intersections
        if (p1.DistanceTo(line.From) < tol)
        {
            if (p2.DistanceTo(line.To) < tol)
                return new Tuple<Line, Line>(Line.Unset, other);
            // line.From lies on other, so the overlap runs from line.From to the end of other
            // nearer line.To; sp is its midpoint and each line keeps its own side.
            if (line.To.DistanceTo(other.To) < line.To.DistanceTo(other.From))
            {
                Point3d sp = ( other.To + line.From ) / 2;
                return new Tuple<Line, Line>(new Line(sp, line.To), new Line(other.From, sp));
            }
            else
            {
                Point3d sp = ( other.From + line.From ) / 2;
                return new Tuple<Line, Line>(new Line(sp, line.To), new Line(sp, other.To));
            }
            
        }
        // The same split as above, for line.To lying on other.
        if (p2.DistanceTo(line.To) < tol)
        {
            if (line.From.DistanceTo(other.To) < line.From.DistanceTo(other.From))
            {
                Point3d sp = ( line.To + other.To ) / 2;
                return new Tuple<Line, Line>(new Line(line.From, sp), new Line(other.From, sp));
            }
            else
            {
                Point3d sp = ( line.To + other.From ) / 2;
                return new Tuple<Line, Line>(new Line(line.From, sp), new Line(sp, other.To));
            }
        }
        double a = 0;
        double b = 0;
        if (Intersection.LineLine(line, other, out a, out b, tol, true))
        {
            Point3d pt = line.PointAt(a);
            // Each line keeps the piece from its endpoint farther from the crossing up to the
            // crossing point.
            if (pt.DistanceTo(line.To) < pt.DistanceTo(line.From))
                if (pt.DistanceTo(other.To) < pt.DistanceTo(other.From))
                    return new Tuple<Line, Line>(new Line(line.From, pt), new Line(other.From, pt));
                else
                    return new Tuple<Line, Line>(new Line(line.From, pt), new Line(pt, other.To));
            else
                if (pt.DistanceTo(other.To) < pt.DistanceTo(other.From))
                    return new Tuple<Line, Line>(new Line(pt, line.To), new Line(other.From, pt));
                else
                    return new Tuple<Line, Line>(new Line(pt, line.To), new Line(pt, other.To));
        }
        else
            return new Tuple<Line, Line>(line, other);
    }

    /// <summary>
    /// Divide curve by length
    /// </summary>
    internal static List<Point3d> DivideCurveByLength(Curve curve, double dist)
    {
        // n is the target number of steps, length / dist rounded.
        int n = (int) Math.Round(curve.GetLength() / dist);
        if (n < 2) return new List<Point3d>(){curve.PointAtStart, curve.PointAtEnd};
        Point3d pt = curve.PointAtNormalizedLength(0.5);
        if (n == 2) return new List<Point3d>(){curve.PointAtStart, pt, curve.PointAtEnd};
        
        // DivideByCount(2, false) returns only the interior parameter, the point at half the arc
        // length, so both halves are equally long.
        double num = curve.DivideByCount(2, false)[0];
        Curve half1 = curve.Trim(curve.Domain.Min, num);
        Curve half2 = curve.Trim(num, curve.Domain.Max);
        
        List<Point3d> points = new List<Point3d>();
        // Divide curve by length generates odd and even mismatch. Trim at Domain.Mid creates 2 pts at the seam, which needs to be managed.
        if (n % 2 == 0)
        {
            // Even n: each half is measured from the seam outward with ends included, so the seam
            // is a division point and any leftover falls at the curve ends; Skip(1) drops the seam
            // that half2 repeats. Length 12 with dist 3 gives points at 0, 3, 6, 9 and 12.
            double[] p = half1.DivideByLength(dist, true, true);
            points.AddRange(from e in p select half1.PointAt(e));
            p = half2.DivideByLength(dist, true);
            points.AddRange(from e in p.Skip(1) select half2.PointAt(e));
        }
        else
        {
            // Odd n: dividing at dist/2 and keeping every other point puts the seam midway between
            // two points. Length 10 with dist 2 gives n = 5; each half yields points 1 and 3 from
            // the seam, so 2, 4, 6 and 8 plus both ends.
            double[] p = half1.DivideByLength(dist/2, false, true);
            points.Add(curve.PointAtStart);
            for (int i = 0; i < p.Length; i+=2) points.Add(half1.PointAt(p[i]));
            p = half2.DivideByLength(dist/2, false);
            for (int i = 0; i < p.Length; i+=2) points.Add(half2.PointAt(p[i]));
            points.Add(curve.PointAtEnd);
        }
        return points;
    }
}
#endregion
#endregion
