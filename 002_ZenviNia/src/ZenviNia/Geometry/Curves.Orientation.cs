/*
 * Simplifies, classifies and orients Rhino curves for the rest of the ZenviNia geometry code, all
 * as static helpers on the partial Curves class. The methods recognise circles and slivers,
 * reverse closed profiles to a requested turning direction in the YZ plane, and split curves into
 * lines, arcs and simpler pieces. makeAtomic chains ShatterDiscontinuity, TryGetArc and the NURBS
 * conversion so that each segment it emits starts where the previous one ended. GetOrientation
 * builds element reference planes, falling back from an explicit point to an orient vector and
 * then to vertical or non-vertical defaults. The static dVerticalTolCos field and the CellFillet
 * static fields are shared state used by other members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;

namespace ZenviNia.Geometry
{
    internal static partial class Curves
    {
        /// <summary>
        /// Tries RhinoCommon's IsCircle first; if that fails for a planar curve, builds a test
        /// circle from the curve's plane-aligned bounding box and accepts the curve when the
        /// largest gap between the two stays under tol.
        /// </summary>
        internal static bool isCircle(Curve c, double tol)
        {
            if (c.IsCircle(tol))
                return true;
            if (c.TryGetPlane(out Plane pln, tol))
            {
                BoundingBox bb = c.GetBoundingBox(pln) ;
                // The box width along the plane's X axis is used as the diameter, so r holds the
                // diameter and is halved when the circle is built.
                double r = (bb.Max.X - bb.Min.X);
                Point3d pt = bb.Center;
                // The box center is mapped through the change of basis between the curve plane and
                // WorldXY before it becomes the circle center.
                pt.Transform(Transform.ChangeBasis(pln, Plane.WorldXY));
                ArcCurve ac = new ArcCurve(new Circle(new Plane(pt, pln.XAxis, pln.YAxis), r / 2d));
                double dist0, dist1, dist2, t0, t1, t2 ;
                // With these out arguments dist0 receives the maximum distance between the curves,
                // so every point of c must lie within tol of the test circle.
                if (Curve.GetDistancesBetweenCurves(c, ac, tol, out dist0, out dist1, out t0, out dist2, out t1, out t2))
                {
                    if (dist0 < tol)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Reverses a closed curve that lies in the YZ plane so that it turns clockwise or
        /// counterclockwise as requested, seen along the X axis. A reversed result is always a
        /// duplicate, so the caller's curve is never mutated. If no usable corner is found, crv is
        /// returned unchanged.
        /// </summary>
        internal static Curve orientYZCurve(Curve crv, bool clockwise)
        {
            Polyline poly = new Polyline();
            if (crv.TryGetPolyline(out poly))
            {
                // Walks each run of three consecutive vertices A, B, C and uses the first one
                // whose chord midpoint (A+C)/2 lies inside the curve, so the corner at B is convex
                // and its turn shows the orientation of the whole loop.
                for (int i = 0; i < poly.Count - 2; i++)
                {
                    Point3d ptA = poly[i];
                    Point3d ptB = poly[i + 1];
                    Point3d ptC = poly[i + 2];
                    Point3d pt = (ptA + ptC) / 2d;
                    if (crv.Contains(pt, Plane.WorldYZ) == PointContainment.Inside)
                    {
                        Vector3d vi = ptB - ptA;
                        Vector3d vj = ptC - ptA;
                        vi.Unitize();
                        vj.Unitize();
                        // The cross product of AB and AC points along the YZ normal; for example
                        // A=(0,0,0), B=(0,1,0), C=(0,1,1) gives (1,0,0)/√2, so X>0 means
                        // counterclockwise.
                        vi = Vector3d.CrossProduct(vi, vj);
                        if (vi.X > 0)
                        {
                            if (clockwise)
                            {
                                crv = crv.DuplicateCurve();
                                crv.Reverse() ;
                            }
                        }
                        else if (!clockwise)
                        {
                            crv = crv.DuplicateCurve();
                            crv.Reverse();
                        }
                        return crv;
                    }
                }
            }
            // Fallback for non-polyline polycurves: uses the start and end of segment i and the
            // start of segment i+2 as the three test points, with the same inside test and sign
            // rule as above.
            if (crv is PolyCurve)
            {
                PolyCurve pc = (PolyCurve)crv;
                for (int i = 0; i < pc.SegmentCount - 2; i++)
                {
                    Curve c1 = pc.SegmentCurve(i);
                    Point3d ptA = c1.PointAtStart;
                    Point3d ptB = c1.PointAtEnd;
                    c1 = pc.SegmentCurve(i + 2);
                    Point3d ptC = c1.PointAtStart;
                    Point3d pt = (ptA + ptC) / 2d;
                    if (crv.Contains(pt, Plane.WorldYZ) == PointContainment.Inside)
                    {
                        Vector3d vi = ptB - ptA;
                        Vector3d vj = ptC - ptA;
                        vi.Unitize();
                        vj.Unitize();
                        vi = Vector3d.CrossProduct(vi, vj);
                        if (vi.X > 0)
                        {
                            if (clockwise)
                            {
                                crv = crv.DuplicateCurve();
                                crv.Reverse();
                            }
                        }
                        else if (!clockwise)
                        {
                            crv = crv.DuplicateCurve();
                            crv.Reverse();
                        }
                        return crv;
                    }
                }
            }
            return crv;
        }
        /// <summary>
        /// Splits a curve at its C1 discontinuities. Polylines come back as PolylineCurve,
        /// polycurves are rebuilt segment by segment, and any other curve is cut at its first kink
        /// that leaves a leading piece at least tol long, with the rest handled recursively.
        /// </summary>
        internal static Curve ShatterDiscontinuity(Curve c, double tol, double angTol)
        {
            Polyline poly = null;
            if (c.TryGetPolyline(out poly))
                return new PolylineCurve(poly);

            if (c is PolyCurve)
            {
                PolyCurve res = (PolyCurve)c;
                PolyCurve pc = new PolyCurve();
                // Each segment is processed recursively; the original segment is appended whenever
                // the recursive call yields null.
                for (int i = 0; i < res.SegmentCount; i++)
                {
                    Curve cs = res.SegmentCurve(i);
                    Curve crv = ShatterDiscontinuity(cs, tol, angTol);
                    if (crv != null)
                        pc.Append(crv);
                    else
                        pc.Append(cs);
                }
                // If the rebuilt pieces turn out to be all straight, a single PolylineCurve is
                // returned instead of the polycurve.
                if (pc.TryGetPolyline(out poly))
                    return new PolylineCurve(poly);
                return pc;
            }
            else
            {
                // Search step used to move past a discontinuity whose leading piece is too short;
                // for a domain of [0,10] it is 0.02.
                double dt = c.Domain.Length / 500d;
                double t = 0;
                if (c.GetNextDiscontinuity(Continuity.C1_continuous, c.Domain.Min, c.Domain.Max, out t))
                {
                    PolyCurve res = new PolyCurve();
                    bool flag = true;
                    PolyCurve pc = new PolyCurve();
                    Curve cs = c.Trim(c.Domain.Min, t);
                    double len = cs.GetLength();
                    // Short leading pieces are not split off: the search resumes just past t and
                    // the leading piece is re-trimmed from the domain start, so it grows until its
                    // length reaches tol.
                    while (len < tol)
                    {
                        if (!c.GetNextDiscontinuity(Continuity.C1_continuous, t + dt, c.Domain.Max, out t))
                        {
                            // No later discontinuity exists, so the curve is not split and c is
                            // returned as it is.
                            flag = false;
                            break;
                        }
                        cs = c.DuplicateCurve();
                        cs = cs.Trim(c.Domain.Min, t);
                        len = cs.GetLength();
                    }
                    if (flag)
                    {
                        res.Append(cs);
                        // The remainder after t is shattered recursively, and its segments or
                        // polyline edges are appended one by one so that res stays a single flat
                        // polycurve.
                        Curve cx = c.DuplicateCurve().Trim(t, c.Domain.Max);
                        Curve crv = ShatterDiscontinuity(cx, tol, angTol);
                        if (crv == null)
                            res.Append(cx);
                        else
                        {
                            PolyCurve pc1 = crv as PolyCurve;
                            if (pc1 != null)
                            {
                                for (int i = 0; i < pc1.SegmentCount; i++)
                                    res.Append(pc1.SegmentCurve(i));
                            }
                            else
                            {

                                Polyline poly1 = null;
                                if (crv.TryGetPolyline(out poly1))
                                {
                                    for (int i = 1; i < poly1.Count; i++)
                                        res.Append(new Line(poly1[i - 1], poly1[i]));
                                }
                                else
                                    res.Append(crv);
                            }
                        }
                        return res;
                    }
                }
                // Reached when c has no C1 discontinuity or only tiny leading pieces.
                return c;
            }
        }
        /// <summary>
        /// Convenience overload with no radius limit: passes NaN as maxRadius and reorders the
        /// arguments for the full overload.
        /// </summary>
        internal static PolyCurve makeAtomic(PolyCurve pc, bool convertNurbs, bool siUnits, double tol, double angTol)
        {
            return makeAtomic(pc, convertNurbs, tol, angTol, double.NaN, siUnits);
        }
        /// <summary>
        /// Rebuilds a polycurve from simple segments only: lines, arcs and, when convertNurbs is
        /// set, pieces from the NURBS conversion. It works on a flattened duplicate, so the input
        /// is left untouched. Returns null for null input or when exploding yields nothing.
        /// </summary>
        internal static PolyCurve makeAtomic(PolyCurve polycurve, bool convertNurbs, double tol, double angTol, double maxRadius, bool siUnits)
        {
            if (polycurve == null)
                return null;
            PolyCurve pc = polycurve.DuplicatePolyCurve();
            pc.RemoveNesting();
            Curve[] crvs = pc.Explode();
            if (crvs == null || crvs.Length == 0)
                return null;
            // ptStart tracks the end of the previous segment, so each new line starts exactly
            // where the last piece ended; for a closed input the end point is taken as the start
            // of the first segment.
            Point3d ptStart = polycurve.IsClosed ? polycurve.PointAtEnd : polycurve.PointAtStart;
            PolyCurve res = new PolyCurve();
            for (int i = 0; i < crvs.Length; i++)
            {
                Curve cs = crvs[i];
                Point3d pt = cs.PointAtEnd;
                Polyline poly = null;
                // Straight segments are replaced by a single line from ptStart to the segment end,
                // which removes any gap or overlap within tolerance.
                if (cs.IsLinear(tol))
                    res.Append(new Line(ptStart, pt));
                else
                {
                    Arc arc;
                    if (TryGetArc(cs, tol, out arc))
                        AppendArc(res, arc, tol, maxRadius);
                    else if (cs.TryGetPolyline(out poly))
                    {
                        // The first and last polyline edges are snapped to ptStart and to the
                        // segment end point, keeping the chain joined.
                        for (int j = 1; j < poly.Count; j++)
                            res.Append(new Line(j == 1 ? ptStart : poly[j - 1], j + 1 == poly.Count ? pt : poly[j]));
                    }
                    else
                    {
                        // Curves that are neither linear, arcs nor polylines are first split at
                        // their kinks; a resulting polycurve is handled by a recursive call and
                        // its segments are appended in order.
                        Curve crv = ShatterDiscontinuity(cs, tol, angTol);
                        if (crv != null)
                            cs = crv;
                        PolyCurve c = cs as PolyCurve;
                        if (c != null)
                        {
                            c = makeAtomic(c, convertNurbs, tol, angTol, maxRadius, siUnits);
                            for (int j = 0; j < c.SegmentCount; j++)
                                res.Append(c.SegmentCurve(j));
                        }
                        else
                        {
                            if (cs.TryGetPolyline(out poly))
                            {
                                for (int j = 1; j < poly.Count; j++)
                                    res.Append(new Line(j == 1 ? ptStart : poly[j - 1], poly[j]));
                            }
                            else
                            {
                                NurbsCurve nc = cs as NurbsCurve;
                                if (nc != null)
                                {
                                    if (convertNurbs)
                                    {
                                        // In SI mode the tolerance is scaled by
                                        // SolviFen.mScaleFromCAD before conversion; otherwise the
                                        // model tolerance is used unchanged.
                                        double modelToUnits = siUnits ? ZenviNia.SolviFen.SolviFen.mScaleFromCAD : 1;
                                        cs = convertNurbToPolyArc(nc, tol * modelToUnits, tol *modelToUnits, angTol, false, maxRadius);
                                        pc = cs as PolyCurve;
                                        // An empty or non-polycurve conversion result is appended
                                        // as a single curve.
                                        if (pc != null && pc.SegmentCount > 0)
                                        {
                                            for (int j = 0; j < pc.SegmentCount; j++)
                                                res.Append(pc.SegmentCurve(j));
                                        }
                                        else
                                            res.Append(cs);
                                    }
                                    else
                                        res.Append(cs);
                                }
                                else
                                    res.Append(cs);
                            }
                        }
                    }
                }
                // cs may now be the shattered or converted curve, so the next segment starts from
                // the end of whatever was actually processed.
                ptStart = cs.PointAtEnd;
            }
            // Closure of the input is restored only when the rebuilt chain can be closed within
            // tol; otherwise the open result is returned.
            if (polycurve.IsClosed && !res.IsClosed)
            {
                if (res.IsClosable(tol))
                {
                    res.MakeClosed(tol);
                }
            }
            return res;
        }
        /// <summary>
        /// Builds the reference plane at parameter t, with the element axis along the tangent,
        /// using world Z as vertical, Y as the default orientation for vertical elements and Z for
        /// the others.
        /// </summary>
        internal static Plane GetOrientationOnCurve(double t, Point3d pointk, double dOrientAngle, Curve crv)
        {
            Vector3d tan = crv.TangentAt(t);
            Point3d pt = crv.PointAt(t);
            return GetOrientation(pt, pt + tan, pointk, Vector3d.Unset, dOrientAngle, Vector3d.ZAxis, Vector3d.YAxis, AXIS.Y, Vector3d.ZAxis, AXIS.Z, dVerticalTolCos);
        }
        /// <summary>
        /// Returns a plane with its origin at pointi, X toward pointj, and the third point chosen
        /// in this order of priority: pointk, then orient, then defaults picked by whether the
        /// element is within the vertical tolerance. Finally the plane is rotated by dOrientAngle
        /// degrees about the element axis.
        /// </summary>
        internal static Plane GetOrientation(Point3d pointi, Point3d pointj, Point3d pointk, Vector3d orient, double dOrientAngle, Vector3d vertical, Vector3d vertElemOrient, AXIS orientAxisVertical, Vector3d nonVertElemOrient, AXIS orientAxisNonVertical, double dVerticalTolCos)
        {
            double dOrientationAngle = dOrientAngle;
            Vector3d elemAxis = pointj - pointi;
            Vector3d localUVecOrient, axisOrient;
            localUVecOrient = axisOrient = new Vector3d();

            elemAxis.Unitize();

            double cos;
            if (pointk.IsValid)
            {
                // The dot product of the two unit vectors is clamped to [-1,1] against rounding
                // before comparison.
                axisOrient = pointk - pointi;
                axisOrient.Unitize();
                cos = Vector3d.Multiply(elemAxis, axisOrient);
                cos = cos < -1 ? -1 : cos > 1 ? 1 : cos;
                // A pointk nearly collinear with the element axis cannot define a plane, so it is
                // discarded and the later fallbacks take over.
                if (Math.Abs(cos) > dVerticalTolCos)
                    pointk = Point3d.Unset;
                else
                {
                    // When the orientation gives the Z axis, the third point is moved along
                    // orientation × axis, so that the given direction becomes the plane normal
                    // instead of its Y axis.
                    if (orientAxisNonVertical == AXIS.Z)
                    {
                        axisOrient = Vector3d.CrossProduct(axisOrient, elemAxis);
                        pointk = pointi + axisOrient;
                    }
                }
            }
            // The orient vector is used only when no valid pointk survived; here it is not checked
            // for being parallel to the element axis.
            if ((!pointk.IsValid) && orient.IsValid)
            {
                pointk = pointi + orient;
                if (orientAxisNonVertical == AXIS.Z)
                {
                    axisOrient = pointk - pointi;
                    axisOrient = Vector3d.CrossProduct(axisOrient, elemAxis);
                    pointk = pointi + axisOrient;
                }
            }
            if (!pointk.IsValid)
            {
                cos = Vector3d.Multiply(elemAxis, vertical);
                cos = cos < -1 ? -1 : cos > 1 ? 1 : cos;
                // With dVerticalTolCos = cos 1° ≈ 0.99985, an element counts as vertical when its
                // axis is within about 1° of the vertical vector, pointing either way.
                if (Math.Abs(cos) > dVerticalTolCos)
                {
                    pointk = pointi + vertElemOrient;
                    if (orientAxisVertical == AXIS.Z)
                    {
                        axisOrient = pointk - pointi;
                        axisOrient = Vector3d.CrossProduct(axisOrient, elemAxis);
                        pointk = pointi + axisOrient;
                    }
                }
                else
                {
                    pointk = pointi + nonVertElemOrient;
                    if (orientAxisNonVertical == AXIS.Z)
                    {
                        axisOrient = pointk - pointi;
                        localUVecOrient = Vector3d.CrossProduct(axisOrient, elemAxis);
                        pointk = pointi + localUVecOrient;
                    }
                }
            }
            // The plane is built through three points, so pointk only fixes the side and direction
            // of the Y axis and need not be perpendicular to the element.
            Plane eleRefPln = new Plane(pointi, pointj, pointk );
            // The angle is in degrees and is converted with valleBex.DEGREES_TO_RADIANS before
            // rotating about the element axis.
            if (dOrientationAngle != 0)
                eleRefPln.Rotate(dOrientationAngle * valleBex.DEGREES_TO_RADIANS, elemAxis);
            return eleRefPln;
        }
        /// <summary>
        /// Projects a curve onto the world XY plane at Z=0, keeping exact lines, circles and arcs
        /// where it can. Other polycurves are flattened segment by segment, and any other curve is
        /// projected as a deformable duplicate.
        /// </summary>
        internal static Curve XYFlatten(Curve c, double tol)
        {
            if (c.IsLinear(tol))
                return new LineCurve(new Point3d(c.PointAtStart.X, c.PointAtStart.Y, 0), new Point3d(c.PointAtEnd.X, c.PointAtEnd.Y, 0));
            Circle circ = Circle.Unset;
            if (c.TryGetCircle(out circ, tol))
            {
                // IsParallelTo returns non-zero for both parallel and antiparallel normals, so
                // circles lying flat either way up are rebuilt exactly; a tilted circle is
                // projected as NURBS because its projection is an ellipse.
                if (circ.Plane.ZAxis.IsParallelTo(Vector3d.ZAxis) != 0)
                    return new ArcCurve(new Circle(new Plane(new Point3d(circ.Plane.OriginX, circ.Plane.OriginY, 0), Vector3d.XAxis, Vector3d.YAxis), circ.Radius));
                NurbsCurve ncCircle = circ.ToNurbsCurve();
                ncCircle.Transform(Transform.PlanarProjection(Plane.WorldXY));
                return ncCircle;
            }
            Arc arc = Arc.Unset;
            if (TryGetArc(c, tol, out arc))
            {
                if (arc.IsCircle)
                    return new ArcCurve(new Circle(new Plane(new Point3d(arc.Plane.OriginX, arc.Plane.OriginY, 0), Vector3d.XAxis, Vector3d.YAxis), arc.Radius));
                // A partial arc is rebuilt as the circular arc through its projected start, middle
                // and end points.
                Point3d pt0 = arc.StartPoint, pt1 = arc.MidPoint, pt2 = arc.EndPoint;
                return new ArcCurve(new Arc(new Point3d(pt0.X, pt0.Y, 0), new Point3d(pt1.X, pt1.Y, 0), new Point3d(pt2.X, pt2.Y, 0)));
            }
            Polyline polyline = new Polyline();
            if (c.TryGetPolyline(out polyline))
            {
                for (int i = 0; i < polyline.Count; i++)
                {
                    Point3d pt = polyline[i];
                    polyline[i] = new Point3d(pt.X, pt.Y, 0);
                }
                return new PolylineCurve(polyline);
            }
            PolyCurve pc = c as PolyCurve;
            if (pc != null)
            {
                PolyCurve pcres = new PolyCurve();
                for (int i = 0; i < pc.SegmentCount; i++)
                    pcres.Append(XYFlatten(pc.SegmentCurve(i), tol));
                return pcres;
            }
            Curve c1 = c.DuplicateCurve();
            c1.MakeDeformable();
            c1.Transform(Transform.PlanarProjection(Plane.WorldXY));
            return c1;
        }
        /// <summary>
        /// Returns the full RhinoCommon length from GetLength.
        /// </summary>
        internal static double LengthApproximate(Curve c, double tol)
        {
            return c.GetLength();
        }
        /// <summary>
        /// Decides whether a closed polyline encloses no area within tol, for example a path that
        /// goes out and retraces itself. Open polylines return false, and a closed one with three
        /// points (A, B, A) is always a sliver.
        /// </summary>
        internal static bool isSliver(Polyline polyline, double tol)
        {
            Polyline poly = new Polyline(polyline);
            poly.CollapseShortSegments(tol);
            if (poly[0].DistanceTo(poly[poly.Count - 1]) > tol)
                return false;
            if (poly.Count == 3)
                return true;
            // pts works as a stack of the outward path; a vertex that comes back near an earlier
            // stack point must retrace the points above it, which are then popped.
            List<Point3d> pts = new List<Point3d>();
            pts.Add(poly[1]);
            pts.Add(poly[2]);
            // Example A,B,C,B,A: pts=[B,C]; at i=3 B matches pts[0], C lies on line B–C, so C is
            // popped, leaving [B] and a result of true.
            for (int i = 3; i < poly.Count - 1; i++)
            {
                Point3d pt = poly[i];
                bool bParallel = false;
                for (int j = pts.Count - 1; j >= 0; j--)
                {
                    if (pts[j].DistanceTo(pt) < tol)
                    {
                        bParallel = true;
                        if (j + 1 != pts.Count)
                        {
                            Line l1 = new Line(pt, pts[j + 1]);
                            for (int k = j + 1; k < pts.Count; k++)
                            {
                                // Any popped point off the line from the returning vertex to the
                                // next stack point means the path does not retrace, so the shape
                                // has area.
                                if (l1.ClosestPoint(pts[k], false).DistanceTo(pts[k]) > tol)
                                    return false;
                            }
                            pts.RemoveRange(j + 1, pts.Count - j - 1);
                            break;
                        }
                    }

                    if (bParallel)
                        break;
                }
                if (!bParallel)
                    pts.Add(pt);
            }

            // A true sliver folds back to a single remaining point.
            return pts.Count == 1;
        }
        /// <summary>
        /// Merges two polylines that share an edge into one outline. It first tries joining planar
        /// Breps and reading back a single joined edge polyline, then splices the point lists at
        /// the first shared edge. Returns null when no shared edge exists even after simplifying.
        /// </summary>
        internal static Polyline unionPolylines(Polyline a, Polyline b, double tol)
        {
            Polyline c = new Polyline();
            Brep[] breps = Brep.CreatePlanarBreps(new PolylineCurve(a), tol);
            Brep[] breps1 = Brep.CreatePlanarBreps(new PolylineCurve(b), tol);
            if (breps != null && breps.Length > 0 && breps1 != null && breps1.Length > 0)
            {
                List<Brep> brps = new List<Brep>();
                brps.AddRange(breps);
                brps.AddRange(breps1);
                breps = Brep.JoinBreps(brps, tol);
                if (breps != null && breps.Length == 1)
                {
                    Curve[] crvs = Curve.JoinCurves(breps[0].DuplicateEdgeCurves(), tol);
                    if (crvs != null && crvs.Length == 1)
                    {
                        if (crvs[0].TryGetPolyline(out c))
                            return c;
                        c = new Polyline();
                    }
                }
            }
            // Walks the edges of a, collecting its points until an edge matches an edge of b
            // within tol, in either direction.
            for (int i = 1; i < a.Count; i++)
            {
                Point3d pt0 = a[i - 1], pt1 = a[i];
                for (int j = 1; j < b.Count; j++)
                {
                    // Same direction: b is traversed backwards around the shared edge, skipping
                    // b's last point, and then the rest of a is appended.
                    if (pt0.DistanceTo(b[j - 1]) < tol && pt1.DistanceTo(b[j]) < tol)
                    {
                        c.Add(pt0);
                        for (int k = j - 2; k >= 0; k--)
                            c.Add(b[k]);
                        for (int k = b.Count - 2; k > j; k--)
                            c.Add(b[k]);
                        for (; i < a.Count; i++)
                            c.Add(a[i]);
                        return c;
                    }
                    // Opposite direction: b is traversed forward from past the shared edge,
                    // wrapping from index 1, and a resumes after the shared edge.
                    if (pt0.DistanceTo(b[j]) < tol && pt1.DistanceTo(b[j - 1]) < tol)
                    {
                        c.Add(pt0);
                        for (int k = j + 1; k < b.Count; k++)
                            c.Add(b[k]);
                        for (int k = 1; k < j; k++)
                            c.Add(b[k]);
                        i++;
                        for (; i < a.Count; i++)
                            c.Add(a[i]);
                        return c;
                    }
                }
                c.Add(pt0);
            }
            // If simplifying removed points from either input, the splice is retried on the
            // simplified polylines; otherwise the recursion stops with null.
            Polyline a1 = simplifyPolyline(a, tol), b1 = simplifyPolyline(b, tol);
            if (a1.Count != a.Count || b.Count != b1.Count)
                return unionPolylines(a1, b1, tol);
            return null;
        }
        /// <summary>
        /// Drops lines shorter than tol and lines whose endpoints match an earlier line within tol
        /// in either direction. Lines are stored in a canonical direction, so some results are
        /// reversed relative to the input.
        /// </summary>
        internal static List<Line> removeDuplicates(List<Line> lines, double tol)
        {
            List<Line> res = new List<Line>();
            foreach (Line l in lines)
            {
                bool bReverse = false;
                if (l.Length < tol)
                    continue;
                Point3d pt0 = l.From, pt1 = l.To;
                // Canonical direction increases in X, then in Y when X is equal within tol, then
                // in Z; for example (5,0,0)→(1,0,0) becomes (1,0,0)→(5,0,0).
                if (Math.Abs(pt1.X - pt0.X) < tol)
                {
                    if (Math.Abs(pt1.Y - pt0.Y) < tol)
                    {
                        if (pt1.Z < pt0.Z)
                            bReverse = true;
                    }
                    else if (pt1.Y < pt0.Y)
                        bReverse = true;
                }
                else if (pt1.X < pt0.X)
                    bReverse = true;
                bool bSimilar = false;
                if (bReverse)
                {
                    pt0 = l.To;
                    pt1 = l.From;
                }
                for (int j = 0; j < res.Count; j++)
                {
                    Line l1 = res[j];
                    if (pt0.DistanceTo(l1.From) < tol && pt1.DistanceTo(l1.To) < tol)
                    {
                        bSimilar = true;
                        break;
                    }
                }
                if (!bSimilar)
                {
                    res.Add(new Line(pt0, pt1));

                }
            }
            return res;
        }
        /// <summary>
        /// Removes short and repeated curves while returning the original curve objects. Linear
        /// curves are compared by canonical endpoints, closed curves by isSimilar with the closed
        /// flag, and open curves by isSimilar against stored copies reversed into canonical
        /// direction.
        /// </summary>
        internal static List<Curve> removeDuplicates(List<Curve> curves, double tol)
        {
            List<Curve> res = new List<Curve>();
            List<Curve> closedCurves = new List<Curve>();
            List<Curve> openCurves = new List<Curve>();
            List<Line> lines = new List<Line>();
            foreach (Curve c in curves)
            {
                bool bReverse = false;
                if (c.GetLength() < tol)
                    continue;
                Point3d pt0 = c.PointAtStart, pt1 = c.PointAtEnd;
                if (Math.Abs(pt1.X - pt0.X) < tol)
                {
                    if (Math.Abs(pt1.Y - pt0.Y) < tol)
                    {
                        if (pt1.Z < pt0.Z)
                            bReverse = true;
                    }
                    else if (pt1.Y < pt0.Y)
                        bReverse = true;
                }
                else if (pt1.X < pt0.X)
                    bReverse = true;
                bool bSimilar = false;
                if (c.IsLinear(tol))
                {
                    if (bReverse)
                    {
                        pt0 = c.PointAtEnd;
                        pt1 = c.PointAtStart;
                    }
                    for (int j = 0; j < lines.Count; j++)
                    {
                        Line l = lines[j];
                        if (pt0.DistanceTo(l.From) < tol && pt1.DistanceTo(l.To) < tol)
                        {
                            bSimilar = true;
                            break;
                        }
                    }
                    if (!bSimilar)
                    {
                        res.Add(c);
                        // Only the canonical line goes into the comparison list, while res keeps
                        // the curve as it was given.
                        lines.Add(new Line(pt0, pt1));
                    }
                }
                else
                {
                    if (c.IsClosed)
                    {
                        foreach (Curve c1 in closedCurves)
                        {
                            if (isSimilar(c1, c, tol, true))
                            {
                                bSimilar = true;
                                break;
                            }
                        }
                        if (!bSimilar)
                        {
                            res.Add(c);
                            closedCurves.Add(c);
                        }
                    }
                    else
                    {
                        Curve c1 = c;
                        // The reversed duplicate is used only for comparison and storage; res
                        // receives the unreversed curve.
                        if (bReverse)
                        {
                            c1 = c.DuplicateCurve();
                            c1.Reverse();
                        }
                        foreach (Curve ot in openCurves)
                        {
                            if (isSimilar(c1, ot, tol, false))
                            {

                                bSimilar = true;
                                break;
                            }
                        }
                        if (!bSimilar)
                        {
                            openCurves.Add(c1);
                            res.Add(c);
                        }
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Cosine of 1°, used as the threshold for treating an element axis as vertical.
        /// </summary>
        internal static double dVerticalTolCos = Math.Cos(1 * valleBex.DEGREES_TO_RADIANS);
        internal partial class CellFillet
        {
            /// <summary>
            /// Static fields shared by all CellFillet calls, so their values persist between calls.
            /// </summary>
            internal static List<Curve> mInputCurves = null;
            internal static bool bCellCurve = false;
            /// <summary>
            /// Accepts only closed curves and returns null for open ones; otherwise the curve's
            /// segments go to cellFillet along with the thickness.
            /// </summary>
            internal static Brep polyFillet(Curve curve, double offset, double radius, double thickness, double tol, double lenTol, double angTol)
            {
                if (!curve.IsClosed)
                    return null;
                List<Curve> oCrvs = polySegments(curve);
                return cellFillet(oCrvs, offset, radius, tol, thickness, lenTol, angTol);
            }
            /// <summary>
            /// Works on a duplicate, closing it with MakeClosed or, failing that, by joining a
            /// straight line from end to start; returns null if the curve is still open.
            /// </summary>
            internal static Curve polyFillet (Curve c, double offset, double radius, double tol, double lenTol, double angTol)
            {
                Curve c1 = c.DuplicateCurve();
                if (!c1.IsClosed)
                {
                    if (!c1.MakeClosed(tol))
                    {
                        LineCurve l = new LineCurve(c1.PointAtEnd, c1.PointAtStart);
                        Curve[] crvs = Curve.JoinCurves(new Curve[] { c1, l });
                        if (crvs != null && crvs.Length > 0)
                            c1 = crvs[0];
                    }
                    if (!c1.IsClosed)
                        return null;
                }
                List<Curve> oCrvs = polySegments(c1);
                return cellFillet(oCrvs, offset, radius, tol, lenTol, angTol);
            }
        }
    }
}
