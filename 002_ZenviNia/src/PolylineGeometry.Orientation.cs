/*
 * Derives planes and winding direction from planar curves, and rebuilds curves into lines, arcs
 * and simpler pieces. FindCurvePlane and EnsureOrientation both pick a probe point, ask the curve
 * whether it lies inside, and use the sign of a cross product to flip a plane or reverse a curve.
 * ApproximateCurve splits curves at C1 kinks. ProcessPolyCurveWithTolerance walks the exploded
 * segments and rebuilds them from a running end point, so consecutive output pieces share exact
 * endpoints. BuildPlaneFromPoints chooses a third point through a chain of fallbacks, and
 * PlaneAtParameter feeds it a curve point and its tangent.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using ZenviNia;

internal static partial class PolylineGeometry
{
    static internal Plane FindCurvePlane(Curve curve, double tolerance, double angleTolerance)
    {
        // TryGetPlane overwrites p. Whatever value it leaves is what the final fallback return
        // hands back.
        Plane p = Plane.Unset;
        if (curve.TryGetPlane(out p, tolerance))
        {
            // Polycurves are probed at each joint in turn. The first joint whose probe point is
            // clearly inside or outside decides the result.
            if (curve is PolyCurve)
            {
                PolyCurve pc = ((PolyCurve)curve).DuplicatePolyCurve();
                pc.RemoveNesting();
                // min starts at the total length and shrinks to the shortest segment, leaving out
                // the last one. It is then halved so every division point falls inside its
                // segment. Example: segments 10, 4 and 6 give min = 4 and then 2.
                double min = curve.GetLength();
                for (int i = 0; i < pc.SegmentCount - 1; i++)
                    min = Math.Min(pc.SegmentCurve(i).GetLength(), min);
                min /= 2.0;
                // cvLast is the previous segment reversed, so its first division point lies just
                // before the joint with segment i. For i = 0 the last segment plays that role,
                // which closes the loop.
                Curve cvLast = pc.SegmentCurve(pc.SegmentCount - 1).DuplicateCurve();
                cvLast.Reverse();
                for (int i = 0; i < pc.SegmentCount - 1; i++)
                {
                    Curve sc = pc.SegmentCurve(i).DuplicateCurve();
                    // With includeEnds false, the first returned parameter sits at arc length min
                    // from the start of the segment.
                    double[] t0 = sc.DivideByLength(min, false);
                    double[] t1 = cvLast.DivideByLength(min, false);
                    if (t0 != null && t1 != null && t0.Length != 0 && t1.Length != 0)
                    {
                        Point3d pt0 = sc.PointAt(t0[0]);
                        Point3d pt1 = cvLast.PointAt(t1[0]);
                        // pt is the midpoint of the two points that straddle the joint. It is
                        // tested against the curve in the plane found above.
                        Point3d pt = new Point3d((pt0.X + pt1.X) / 2.0, (pt0.Y + pt1.Y) / 2.0, (pt0.Z + pt1.Z) / 2.0);
                        PointContainment pc3 = curve.Contains(pt, p, tolerance);

                        Vector3d v = sc.TangentAt(t0[0]);
                        Vector3d v1 = pt - pt0;
                        v.Unitize(); v1.Unitize();
                        // The direction of vC relative to the plane normal tells which side of
                        // segment i the midpoint lies on.
                        Vector3d vC = Vector3d.CrossProduct(v, v1);
                        // An inside point to the left of the travel direction keeps p. Otherwise Y
                        // is negated, which flips the normal. The Outside branch mirrors this, and
                        // a point on the curve falls through to the next joint.
                        if (pc3 == PointContainment.Inside)
                            return (vC.IsParallelTo(p.ZAxis, angleTolerance) == 1) ? p : new Plane(p.Origin, p.XAxis, -p.YAxis);
                        else if (pc3 == PointContainment.Outside)
                            return (vC.IsParallelTo(p.ZAxis, angleTolerance) == 1) ? new Plane(p.Origin, p.XAxis, -p.YAxis) : p;
                    }
                    // The current segment, reversed, becomes the previous segment for the next
                    // joint.
                    cvLast = sc;
                    cvLast.Reverse();
                }
            }
            else if (curve is PolylineCurve)
            {
                Polyline pline = null;
                ((PolylineCurve)curve).TryGetPolyline(out pline);
                // Polylines delegate to FitPolylinePlane instead of the joint probe.
                return FitPolylinePlane(pline, tolerance);
            }
            else if (curve is ArcCurve)
                return new Plane(((ArcCurve)curve).PointAtStart, ((ArcCurve)curve).TangentAtStart, ((ArcCurve)curve).PointAt(((ArcCurve)curve).Domain.Mid) - ((ArcCurve)curve).PointAtStart);
        }

        // Reached for non-planar curves, for planar types not handled above, and for polycurves
        // where no probe decided the result.
        valleBex.printMessage("Planar curve required");
        return p;
    }
    static internal bool IsPlanarCircle(Curve curve, double tolerance)
    {
        // An exact circle test comes first. The bounding-box fit below covers curves that IsCircle
        // rejects.
        if (curve.IsCircle(tolerance))
            return true;
        Plane p;
        if (curve.TryGetPlane(out p, tolerance))
        {
            BoundingBox bb = curve.GetBoundingBox(p);
            // The box width along the plane's X axis is taken as the circle's diameter.
            double sideLengths = bb.Max.X - bb.Min.X;
            Point3d center = bb.Center;
            // The box center is re-expressed with a change of basis between p and world XY before
            // the test circle is built on p's axes.
            center.Transform(Transform.ChangeBasis(p, Plane.WorldXY));
            ArcCurve ac = new ArcCurve(new Circle(new Plane(center, p.XAxis, p.YAxis), sideLengths / 2.0));
            double d = 0;
            double t0, t1, u1, u2, u3;
            // d receives the maximum distance between the two curves. The curve counts as a circle
            // only when that deviation is below tolerance.
            if (Curve.GetDistancesBetweenCurves(curve, ac, tolerance, out d, out t0, out t1, out u1, out u2, out u3))
            {
                if (d < tolerance)
                    return true;
            }
        }
        return false;

    }
    static internal Curve EnsureOrientation(Curve crv, bool isLeft)
    {
        // Returns crv or a reversed duplicate, so the input curve is never reversed in place.
        Polyline pl = new Polyline();
        if (crv.TryGetPolyline(out pl))
        {
            // Each vertex triple gives a probe at the midpoint of pt0 and pt2. The first probe
            // found inside the curve decides the orientation.
            for (int i = 0; i < pl.Count - 2; i++)
            {
                Point3d pt0 = pl[i], pt1 = pl[i + 1], pt2 = pl[i + 2];
                Point3d midPt = (pt0 + pt2) / 2.0;
                // Containment is tested in the world YZ plane, which is why only the X component
                // of the cross product is read below.
                if (crv.Contains(midPt, Plane.WorldYZ) == PointContainment.Inside)
                {
                    Vector3d v0 = pt1 - pt0, v1 = pt2 - pt0;
                    v0.Unitize(); v1.Unitize();
                    Vector3d aCrossProd = Vector3d.CrossProduct(v0, v1);
                    // A positive X means pt0→pt1→pt2 turns counterclockwise when seen from +X with
                    // the probe inside. isLeft then asks for a reversed copy. Zero or negative X
                    // gives the opposite choice.
                    if (aCrossProd.X > 0)
                    {
                        if (isLeft)
                        {
                            crv = crv.DuplicateCurve();
                            crv.Reverse();
                            return crv;
                        }
                        return crv;
                    }
                    if (isLeft)
                        return crv;
                    crv = crv.DuplicateCurve();
                    crv.Reverse();
                    return crv;
                }
            }
        }
        // Non-polyline polycurves use segment endpoints. pt0 and pt1 are the ends of segment i,
        // and pt2 is the start of segment i+2.
        if (crv is PolyCurve)
        {
            for (int i = 0; i < ((PolyCurve)crv).SegmentCount - 2; i++)
            {
                Curve seg0 = ((PolyCurve)crv).SegmentCurve(i), seg2 = ((PolyCurve)crv).SegmentCurve(i + 2);
                Point3d pt0 = seg0.PointAtStart, pt1 = seg0.PointAtEnd, pt2 = seg2.PointAtStart;
                Point3d midPt = (pt0 + pt2) / 2.0;
                if (crv.Contains(midPt, Plane.WorldYZ) == PointContainment.Inside)
                {
                    Vector3d v0 = pt1 - pt0, v1 = pt2 - pt0;
                    v0.Unitize(); v1.Unitize();
                    Vector3d aCrossProd = Vector3d.CrossProduct(v0, v1);
                    if (aCrossProd.X > 0)
                    {
                        if (isLeft)
                        {
                            crv = crv.DuplicateCurve();
                            crv.Reverse();
                            return crv;
                        }
                        return crv;
                    }
                    if (isLeft)
                        return crv;
                    crv = crv.DuplicateCurve();
                    crv.Reverse();
                    return crv;
                }
            }
        }
        // If no probe lands inside, or the curve is neither kind, it is returned unchanged.
        return crv;
    }
    static internal Curve ApproximateCurve(Curve crv, double minSegmentLength, double angleDegreeTolerance)
    {
        Polyline pl = null;
        // Curves that are already polylines become a PolylineCurve directly.
        if (crv.TryGetPolyline(out pl))
            return new PolylineCurve(pl);
        // Polycurves are approximated segment by segment. A segment whose result is null is kept
        // as is. The whole result collapses to a PolylineCurve if every piece is linear.
        if(crv is PolyCurve)
        {
            PolyCurve pcOut = new PolyCurve();
            for (int i = 0; i < ((PolyCurve)crv).SegmentCount; i++) {
                Curve crvi = ((PolyCurve)crv).SegmentCurve(i);
                Curve crv2 = ApproximateCurve(crvi, minSegmentLength, angleDegreeTolerance);
                if (crv2 != null)
                    pcOut.Append(crv2);
                else
                    pcOut.Append(crvi);
            }
            if(pcOut.TryGetPolyline(out pl))
                return new PolylineCurve(pl);
            return pcOut;
        }
        // dx is 1/500 of the domain; for example, a domain of [0,10] gives dx = 0.02. Searches
        // restart at t + dx so they do not find the same kink again.
        double dx = crv.Domain.Length / 500;
        double t = 0;
        // With no C1 kink in the domain, the curve is returned unchanged at the end.
        if (crv.GetNextDiscontinuity(Continuity.C1_continuous, crv.Domain.Min, crv.Domain.Max, out t)) {
            PolyCurve pc = new PolyCurve();
            bool v = true;
            Curve crv1 = crv.Trim(crv.Domain.Min, t);
            double len = crv1.GetLength();
            // While the piece before the kink is shorter than minSegmentLength, it is extended to
            // the next kink. If no further kink exists, v becomes false and the original curve is
            // returned.
            while(len < minSegmentLength) {
                if (!crv.GetNextDiscontinuity(Continuity.C1_continuous, t + dx, crv.Domain.Max, out t)) {
                    v = false;
                    break;
                }
                crv1 = crv.DuplicateCurve().Trim(crv.Domain.Min, t);
                len = crv1.GetLength();
            }
            if (v) {
                pc.Append(crv1);
                // The remainder after the kink is approximated recursively. Its pieces are
                // appended one by one, and polyline results are split into individual Line
                // segments.
                Curve crv2 = crv.DuplicateCurve().Trim(t, crv.Domain.Max);
                Curve crv3 = ApproximateCurve(crv2, minSegmentLength, angleDegreeTolerance);
                if (crv3 == null)
                    pc.Append(crv2);
                else {
                    PolyCurve pc3 = crv3 as PolyCurve;
                    if (pc3 != null) { for (int i = 0; i < pc3.SegmentCount; i++) pc.Append(pc3.SegmentCurve(i)); }
                    else {
                        if (crv3.TryGetPolyline(out pl))
                            for (int i = 1; i < pl.Count; i++) pc.Append(new Line(pl[i - 1], pl[i]));
                        else pc.Append(crv3);
                    }
                }
                return pc;
            }
        }
        return crv;
    }
    static internal PolyCurve ProcessPolyCurve(PolyCurve pCrv, bool useArcs, bool makeClosed, double minSegmentLength, double angleTolerance) {
        // Passes NaN as circleFitTolerance and moves makeClosed to the last position.
        return ProcessPolyCurveWithTolerance(pCrv, useArcs, minSegmentLength, angleTolerance, double.NaN, makeClosed);
    }
    static internal PolyCurve ProcessPolyCurveWithTolerance(PolyCurve pCrv, bool useArcs, double minSegmentLength, double angleTolerance, double circleFitTolerance, bool makeClosed)
    {
        if (pCrv == null)
            return null;
        // Works on a flattened copy, so pCrv keeps its nesting and segments.
        PolyCurve pc = pCrv.DuplicatePolyCurve();
        pc.RemoveNesting();
        Curve[] axs = pc.Explode();
        if (axs == null || axs.Length == 0)
            return null;
        // pt is the running start point. For closed input it begins at the end point, so the first
        // piece starts exactly where the last one finishes.
        Point3d pt = pCrv.IsClosed ? pCrv.PointAtEnd : pCrv.PointAtStart;
        PolyCurve pOut = new PolyCurve();
        for (int i = 0; i < axs.Length; i++)
        {
            Curve ax = axs[i];
            Point3d pt2 = ax.PointAtEnd;
            Polyline xpl = null;
            // minSegmentLength serves as the linearity tolerance. The line runs from pt, not from
            // ax's own start, so the output stays connected.
            if (ax.IsLinear(minSegmentLength))
                pOut.Append(new Line(pt, pt2));
            else
            {
                Arc xarc;
                if (TryGetArc(ax, minSegmentLength, out xarc))
                {
                    AppendArcSegments(pOut, xarc, minSegmentLength, circleFitTolerance);
                }
                else if (ax.TryGetPolyline(out xpl))
                {
                    for (int j = 1; j < xpl.Count; j++)
                    {
                        // The last vertex is replaced by the segment's end point, so the next
                        // segment starts exactly there.
                        Point3d ptNext = j + 1 == xpl.Count ? pt2 : xpl[j];
                        pOut.Append(new Line(pt, ptNext));
                        pt = ptNext;
                    }
                }
                else
                {
                    // Other curves are approximated first. A polycurve result is processed
                    // recursively with the same settings.
                    Curve tmpMax = ApproximateCurve(ax, minSegmentLength, angleTolerance);
                    if (tmpMax != null)
                        ax = tmpMax;
                    PolyCurve pcx = ax as PolyCurve;
                    if (pcx != null)
                    {
                        pcx = ProcessPolyCurveWithTolerance(pcx, useArcs, minSegmentLength, angleTolerance, circleFitTolerance, makeClosed);
                        for (int j = 0; j < pcx.SegmentCount; j++)
                            pOut.Append(pcx.SegmentCurve(j));
                    }
                    else
                    {
                        if (ax.TryGetPolyline(out xpl))
                        {
                            for (int j = 1; j < xpl.Count; j++)
                                pOut.Append(new Line(j == 1 ? pt : xpl[j - 1], xpl[j]));
                        }
                        else
                        {
                            NurbsCurve nc = ax as NurbsCurve;
                            if (nc != null)
                            {
                                if (useArcs)
                                {
                                    // When makeClosed is set, both length limits are scaled by
                                    // ZenviNia.SolviFen.SolviFen.mScaleFromCAD. Otherwise the
                                    // factor is 1.
                                    double fScaleFromCAD = makeClosed ? ZenviNia.SolviFen.SolviFen.mScaleFromCAD : 1;
                                    ax = SimplifyCurveWithLimit(nc, minSegmentLength * fScaleFromCAD, minSegmentLength * fScaleFromCAD, angleTolerance, false, circleFitTolerance);
                                    pc = ax as PolyCurve;
                                    if (pc != null && pc.SegmentCount > 0)
                                    {
                                        for (int j = 0; j < pc.SegmentCount; j++)
                                            pOut.Append(pc.SegmentCurve(j));
                                    }
                                    else
                                        pOut.Append(ax);
                                }
                                else
                                    pOut.Append(ax);
                            }
                            else
                                pOut.Append(ax);
                        }
                    }
                }
            }
            // Advances the running point to this segment's end. ax may have been replaced by its
            // approximation above.
            pt = ax.PointAtEnd;
        }
        // A closed input whose rebuilt output opened up is closed again only if the gap is within
        // minSegmentLength.
        if(pCrv.IsClosed && !pOut.IsClosed) {
            if(pOut.IsClosable(minSegmentLength)) {
                pOut.MakeClosed(minSegmentLength);
            }
        }
        return pOut;
    }
    static internal Plane PlaneAtParameter(double t, Point3d referencePoint, double angle, Curve curve)
    {
        Vector3d dV = curve.TangentAt(t);
        Point3d crvPt = curve.PointAt(t);
        // Builds a plane through the curve point and a point one tangent ahead. It uses world Z as
        // the test direction, Y as the primary fallback and Z as the secondary fallback, then
        // rotates by angle degrees about the tangent.
        return BuildPlaneFromPoints(crvPt, crvPt + dV, referencePoint, Vector3d.Unset, angle, Vector3d.ZAxis, Vector3d.YAxis, AXIS.Y, Vector3d.ZAxis, AXIS.Z, DefaultTolerance);
    }
    internal static Plane BuildPlaneFromPoints(Point3d begin, Point3d end, Point3d refPoint, Vector3d refDirection, double angleDegrees, Vector3d testDirection, Vector3d primaryDirection, AXIS primaryAxis, Vector3d secondaryDirection, AXIS secondaryAxis, double parallelTolerance)
    {
        // The plane's X axis runs from begin to end. The code below only decides the third point:
        // refPoint, then refDirection, then a primary or secondary direction chosen by
        // testDirection.
        double angle = angleDegrees;
        Vector3d vBeginEnd = end - begin;
        vBeginEnd.Unitize();
        Vector3d vc;
        if (refPoint.IsValid)
        {
            vc = refPoint - begin;
            vc.Unitize();
            // dp is the cosine between the line and the reference, clamped to [-1,1]. A reference
            // that is too close to parallel (|dp| above parallelTolerance) is dropped. A
            // perpendicular reference gives dp = 0 and is kept.
            double dp = Vector3d.Multiply(vBeginEnd, vc);
            dp = dp < -1 ? -1 : dp > 1 ? 1 : dp;
            if (Math.Abs(dp) > parallelTolerance)
                refPoint = Point3d.Unset;
            else
            {
                // Crossing with the line turns the reference into an in-plane direction. As a
                // result, the original reference ends up as the plane's Z axis instead of its Y
                // axis.
                if (secondaryAxis == AXIS.Z)
                {
                    vc = Vector3d.CrossProduct(vc, vBeginEnd);
                    refPoint = begin + vc;
                }
            }
        }
        if (!refPoint.IsValid && refDirection.IsValid)
        {
            refPoint = begin + refDirection;
            if (secondaryAxis == AXIS.Z)
            {
                vc = refPoint - begin;
                vc = Vector3d.CrossProduct(vc, vBeginEnd);
                refPoint = begin + vc;
            }
        }
        if (!refPoint.IsValid)
        {
            // A line nearly parallel to testDirection uses primaryDirection, otherwise
            // secondaryDirection. Either one is moved into the Z role when its axis is AXIS.Z.
            // Example from PlaneAtParameter: a horizontal tangent gives dp = 0, so world Z becomes
            // the plane's normal.
            double dp = Vector3d.Multiply(vBeginEnd, testDirection);
            dp = dp < -1 ? -1 : dp > 1 ? 1 : dp;
            if (Math.Abs(dp) > parallelTolerance)
            {
                refPoint = begin + primaryDirection;
                if (primaryAxis == AXIS.Z)
                {
                    vc = refPoint - begin;
                    vc = Vector3d.CrossProduct(vc, vBeginEnd);
                    refPoint = begin + vc;
                }
            }
            else
            {
                refPoint = begin + secondaryDirection;
                if (secondaryAxis == AXIS.Z)
                {
                    Vector3d vCombine = refPoint - begin;
                    Vector3d vCross = Vector3d.CrossProduct(vCombine, vBeginEnd);
                    refPoint = begin + vCross;
                }
            }
        }
        Plane p = new Plane(begin, end, refPoint);
        // The rotation is about vBeginEnd through the plane origin, which is begin.
        if (angle != 0)
            p.Rotate(angle * valleBex.DEGREES_TO_RADIANS, vBeginEnd);
        return p;
    }
    static internal Curve FlattenToXY(Curve curve, double tolerance)
    {
        // Lines keep their endpoints with Z dropped.
        if (curve.IsLinear(tolerance))
        {
            Point3d ptStart = curve.PointAtStart, ptEnd = curve.PointAtEnd;
            return new LineCurve(new Point3d(ptStart.X, ptStart.Y, 0), new Point3d(ptEnd.X, ptEnd.Y, 0));
        }
        Circle c = Circle.Unset;
        if (curve.TryGetCircle(out c, tolerance))
        {
            // IsParallelTo is nonzero for both parallel and antiparallel normals. Such circles are
            // rebuilt flat with the same radius. Tilted circles are projected as NURBS instead.
            if (c.Plane.ZAxis.IsParallelTo(Vector3d.ZAxis) != 0)
                return new ArcCurve(new Circle(new Plane(new Point3d(c.Plane.OriginX, c.Plane.OriginY, 0), Vector3d.XAxis, Vector3d.YAxis), c.Radius));
            NurbsCurve ncCircle = c.ToNurbsCurve();
            ncCircle.Transform(Transform.PlanarProjection(Plane.WorldXY));
            return ncCircle;
        }
        Arc d = Arc.Unset;
        if (TryGetArc(curve, tolerance, out d))
        {
            if (d.IsCircle)
                return new ArcCurve(new Circle(new Plane(new Point3d(d.Plane.OriginX, d.Plane.OriginY, 0), Vector3d.XAxis, Vector3d.YAxis), d.Radius));
            // Open arcs are rebuilt through the projected start, mid and end points.
            Point3d pt1 = d.StartPoint, pt2 = d.MidPoint, pt3 = d.EndPoint;
            return new ArcCurve(new Arc(new Point3d(pt1.X, pt1.Y, 0), new Point3d(pt2.X, pt2.Y, 0), new Point3d(pt3.X, pt3.Y, 0)));
        }
        Polyline pline = new Polyline();
        if (curve.TryGetPolyline(out pline))
        {
            // Each polyline vertex keeps X and Y and gets Z = 0.
            for (int i = 0; i < pline.Count; i++)
            {
                Point3d ptx = pline[i];
                pline[i] = new Point3d(ptx.X, ptx.Y, 0);
            }
            return new PolylineCurve(pline);
        }
        if (curve is PolyCurve)
        {
            PolyCurve pc = new PolyCurve();
            for (int i = 0; i < ((PolyCurve)curve).SegmentCount; i++)
                pc.Append(FlattenToXY(((PolyCurve)curve).SegmentCurve(i), tolerance));
            return pc;
        }
        curve = curve.DuplicateCurve();
        // MakeDeformable lets the planar projection apply to curve types that cannot be
        // transformed non-uniformly as they are.
        curve.MakeDeformable();
        curve.Transform(Transform.PlanarProjection(Plane.WorldXY));
        return curve;
    }
    static internal double MeasureLength(Curve curve, double tolerance)
    {
        return curve.GetLength();
    }
    static internal bool IsSimplePolyline(Polyline polyline, double tolerance)
    {
        // Works on a copy with short segments collapsed within tolerance.
        Polyline c = new Polyline(polyline);
        c.CollapseShortSegments(tolerance);
        Point3d pt = c[0];
        // A polyline whose ends are more than tolerance apart is rejected. Three points after
        // collapsing count as simple.
        if (pt.DistanceTo(c[c.Count - 1]) > tolerance)
            return false;
        if (c.Count == 3)
            return true;
        // pp is a stack of visited vertices starting with c[1] and c[2]. Each later vertex,
        // excluding the closing one, is compared from the top of the stack down.
        List<Point3d> pp = new List<Point3d>();
        pp.Add(c[1]);
        pp.Add(c[2]);
        for (int i = 3; i < c.Count - 1; i++)
        {
            Point3d pt2 = c[i];
            bool v = false;
            for (int j = pp.Count - 1; j >= 0; j--)
            {
                pt = pp[j];
                if (pt.DistanceTo(pt2) < tolerance)
                {
                    v = true;
                    // A return to a stacked point pp[j] must be a straight backtrack. Every point
                    // stacked after j has to lie within tolerance of the infinite line from pt2
                    // through pp[j+1], or the method returns false.
                    if (j + 1 != pp.Count)
                    {
                        Line ln = new Line(pt2, pp[j + 1]);
                        for (int k = j + 1; k < pp.Count; k++)
                        {
                            pt = ln.ClosestPoint(pp[k], false);
                            if (pt.DistanceTo(pp[k]) > tolerance)
                                return false;
                        }
                        // Removes pp[j] and everything after it.
                        pp.RemoveRange(j, pp.Count - j);
                    }
                    break;
                }
            }
            if (!v)
                pp.Add(pt2);
        }
        // True only when backtracking has emptied the stack. Example: A,B,C,B,A pushes B and C,
        // then the second B matches pp[0] and clears both, so the method returns true.
        return pp.Count == 0;
    }
}
