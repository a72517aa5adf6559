/*
 * Offsets a list of planar profile curves and joins them, in list order, into one curve.
 * Consecutive curves are trimmed at their crossings and joined with fillet arcs of radius draft,
 * or joined directly when draft is zero. The chain is then closed at a self-intersection with one
 * last fillet. A negative draft skips the fillets and returns a closed cubic interpolated through
 * the middles of the curves. CreateOffsetChain carries the growing chain in one variable, passes
 * it by ref into TryFilletCurves for each next curve, and finishes with TrimToFillet. The
 * remaining helpers add breps or curves to a Rhino document. The others each build a fresh
 * StructureAnalysisModel and PanelSurfaceBuilder from input curves and return one kind of
 * extracted result.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using ZenviNia.Structure;

internal static partial class PolylineGeometry
{
    public enum FilletMode
    {
        Default, Start, End, Both
    }

    internal partial class CurveBrepBuilder
    {
        /// <summary>
        /// Offsets a collection of profile curves and joins the offsets with fillet arcs into one curve.
        /// With a negative fillet radius, a closed curve is interpolated through the midpoints of the offsets instead.
        /// </summary>
        /// <param name="profiles">
        /// The profile curves
        /// </param>
        /// <param name="p">
        /// The points near which the profiles are filleted to each other
        /// </param>
        /// <param name="offsetInterval">
        /// The offset distance of the profiles, also used to extend them; zero or less uses the profiles as they are
        /// </param>
        /// <param name="draft">
        /// The fillet radius
        /// </param>
        /// <param name="planePoint">
        /// The point that sets the side of the offset
        /// </param>
        /// <param name="planeDirection">
        /// The normal of the offset plane
        /// </param>
        /// <param name="tol">
        /// The tolerance
        /// </param>
        /// <param name="plane">
        /// The plane used when the closing fillet is made
        /// </param>
        /// <param name="bend">
        /// Not used
        /// </param>
        /// <param name="angleTol">
        /// Not used
        /// </param>
        /// <returns>A Curve that joins the offset profile curves</returns>
        private static Curve CreateOffsetChain(
     List<Curve> profiles,
     List<Point3d> p,
     double offsetInterval,
     double draft,
     Point3d planePoint,
     Vector3d planeDirection,
     double tol,
     Plane plane,
     double bend,
     double angleTol)
        {
            // i is shared by the midpoint loop and both fillet loops. j only holds the upper bound
            // of an offset result, with -1 standing for a null result.
            int i, j;
            int profileCount = profiles.Count;
            List<Curve> offsetProfiles = new List<Curve>();

            // A zero or negative interval skips offsetting. The same value is still passed as the
            // extension length in the fillet loops, and only the final end extension checks it.
            bool isSolid = (offsetInterval <= 0);
            if (isSolid)
            {
                offsetProfiles.AddRange(profiles);
            }
            else
            {
                // Do the regular offset 
                Curve[] offsets = new Curve[0];

                for (int c = 0; c < profileCount; c++)
                {
                    // Each profile is offset on the side of planePoint, in the plane with normal
                    // planeDirection, and only the first returned piece is used.
                    offsets = profiles[c].Offset(planePoint, planeDirection, offsetInterval, tol, CurveOffsetCornerStyle.Sharp);
                    // GetUpperBound(0) is Length - 1, so an empty array also gives -1. A profile
                    // whose offset returns null or no curves is dropped, so offsetProfiles can
                    // hold fewer curves than profiles.
                    j = offsets == null ? -1 : offsets.GetUpperBound(0);
                    if (j < 0)
                        continue;

                    Curve offset = offsets[0];

                    // Offsets are simplified where possible: a linear offset becomes a line
                    // between its ends, and an arc becomes a three-point arc through start,
                    // parameter midpoint and end.
                    if (offset.IsLinear(tol))
                        offsetProfiles.Add(new LineCurve(offset.PointAtStart, offset.PointAtEnd));
                    else if (offset.IsArc(tol))
                        offsetProfiles.Add(
                           new ArcCurve(new Arc(offset.PointAtStart, offset.PointAt(offset.Domain.Mid), offset.PointAtEnd)));
                    else
                    {
                        // Any other offset is still replaced by the three-point arc when their
                        // lengths differ by less than tol. For example, with lengths 10.0003 and
                        // 10.0001 and tol 0.001, the difference 0.0002 keeps the arc.
                        ArcCurve arc = new ArcCurve(new Arc(offset.PointAtStart, offset.PointAt(offset.Domain.Mid), offset.PointAtEnd));
                        if (Math.Abs(offset.GetLength() - arc.GetLength()) < tol)
                            offsetProfiles.Add(arc);
                        else
                            offsetProfiles.Add(offset);
                    }
                }
            }

            // Holds the growing joined chain from the first successful fillet onward. It is also
            // what the method returns.
            Curve lastOffsetProfile = null;

            // A negative draft returns here, so the fillet loops, the final extension and
            // TrimToFillet never run. With no offset profiles left, indexing offsetProfiles[0]
            // throws.
            if (draft < 0)
            {
                // Interpolate a closed curve through the middles of the offset profiles
                Curve current = offsetProfiles[0];
                // Middles are taken at the parameter midpoint of each domain, not at half the arc
                // length.
                Point3d mid = current.PointAt(current.Domain.Mid);
                Vector3d tangent = current.TangentAt(current.Domain.Mid);
                List<Point3d> midPoints = new List<Point3d>(offsetProfiles.Count);
                midPoints.Add(mid);
                for (i = 1; i < offsetProfiles.Count; i++)
                {
                    current = offsetProfiles[i];
                    mid = current.PointAt(current.Domain.Mid);
                    midPoints.Add(mid);
                }
                // Repeating the first point closes the point list; three curves give four points,
                // the last equal to the first. The first curve's tangent is used for both end
                // tangents, so the interpolated cubic meets itself smoothly.
                midPoints.Add(midPoints[0]);
                return Curve.CreateInterpolatedCurve(midPoints, 3, CurveKnotStyle.Chord, tangent, tangent);
            }

            // found and foundte mark the first pair that fillets. A successful search leaves
            // foundte at the index of the curve joined onto curve i, and the later loop continues
            // from the curve after it.
            bool found = false;
            int foundte = 0;
            // Recounted because dropped offsets can make this smaller than the input count.
            profileCount = offsetProfiles.Count;
            Curve nextOffsetProfile;
            // Tries each curve as a start until one fillets onto a later curve. For example, if
            // curve 0 fillets with neither 1 nor 2 but does with 3, the chain is 0 joined to 3,
            // and curves 1 and 2 are left out. With fewer than two curves this loop does not run,
            // and lastOffsetProfile is still null when it reaches the extension and TrimToFillet.
            for (i = 0; i < profileCount - 1; i++)
            {
                lastOffsetProfile = offsetProfiles[i];
                // Extend can return null when the curve cannot be extended, and the profile is
                // then kept unextended.
                lastOffsetProfile = lastOffsetProfile.Extend(CurveEnd.End, offsetInterval, CurveExtensionStyle.Smooth) ?? offsetProfiles[i];
                // Curves that are linear at the default tolerance are rebuilt as plain lines
                // before they are filleted.
                if (lastOffsetProfile.IsLinear())
                    lastOffsetProfile = new LineCurve(lastOffsetProfile.PointAtStart, lastOffsetProfile.PointAtEnd);

                // The inner search runs up to and including the last profile.
                for (foundte = i + 1; foundte < profileCount; foundte++)
                {
                    nextOffsetProfile = offsetProfiles[foundte];
                    // Candidates are extended at both ends, so their start can reach the chain and
                    // their end has length left for the curve after them.
                    nextOffsetProfile = nextOffsetProfile.Extend(CurveEnd.Both, offsetInterval, CurveExtensionStyle.Smooth) ?? offsetProfiles[foundte];
                    if (nextOffsetProfile.IsLinear())
                        nextOffsetProfile = new LineCurve(nextOffsetProfile.PointAtStart, nextOffsetProfile.PointAtEnd);

                    // p is indexed by the position in offsetProfiles, so it must hold at least
                    // profileCount points. A failed attempt can still leave lastOffsetProfile
                    // trimmed at a crossing, and that trimmed curve is what the next candidate
                    // meets.
                    if (TryFilletCurves(ref lastOffsetProfile, nextOffsetProfile, draft, p[foundte], tol))
                    {
                        found = true;
                        break;
                    }
                }

                // Only the first successful pair starts the chain.
                if (found)
                    break;
            }

            // When no pair filleted, foundte equals profileCount after the loops, so this loop
            // does not run.
            for (i = foundte + 1; i < profileCount; i++)
            {
                // Each remaining curve is filleted onto the chain, and a failed fillet is not
                // checked here.
                nextOffsetProfile = offsetProfiles[i];
                nextOffsetProfile = nextOffsetProfile.Extend(CurveEnd.Both, offsetInterval, CurveExtensionStyle.Smooth) ?? offsetProfiles[i];
                if (nextOffsetProfile.IsLinear())
                    nextOffsetProfile = new LineCurve(nextOffsetProfile.PointAtStart, nextOffsetProfile.PointAtEnd);

                // Fillet the next profile curve onto the connected curve
                TryFilletCurves(ref lastOffsetProfile, nextOffsetProfile, draft, p[i], tol);
                // After each addition the chain is tested for crossing itself. The first crossing
                // stops the loop, so for curves 0 to 4, a crossing found after adding 3 leaves 4
                // out.
                Rhino.Geometry.Intersect.CurveIntersections dwe = Rhino.Geometry.Intersect.Intersection.CurveSelf(lastOffsetProfile, tol);
                if (dwe.Count > 0)
                {
                    break;
                }
            }

            // Extends only the tail of the chain, in a straight line, before TrimToFillet searches
            // its self-intersections. A null result keeps the chain unextended.
            if (offsetInterval > 0)
            {
                // Extend the connected profile curves by offsetInterval 
                Curve tempOffset = lastOffsetProfile.Extend(CurveEnd.End, offsetInterval, CurveExtensionStyle.Line);
                if (tempOffset != null)
                    lastOffsetProfile = tempOffset;
            }

            // planePoint picks which self-intersection closes the chain. The returned flag is not
            // checked, and TrimToFillet can set the curve to null, so this method can return null.
            TrimToFillet(ref lastOffsetProfile, draft, tol, planePoint, plane);
            return lastOffsetProfile;
        }

        // Trims two curves at their intersection nearest to the given point and joins them with a fillet arc of radius draft

        private static bool
          TryFilletCurves(
          ref Curve curveA,
      Curve curveB,
      double draft,
      Point3d intersectionPoint,
      double intTol)
        {
            // Pt stays Unset only when the two curves have no intersection. In that case the
            // fallback hints further down are used.
            Point3d Pt = Point3d.Unset;
            double minDist = double.MaxValue;
            double tA = 0.0;
            double tB = 0.0;
            Plane tempFilletPlane = default(Plane);
            // For example, intTol 0.01 gives a gap of 0.021. It decides whether the two points of
            // an intersection event count as one point, and it is also the join tolerance when
            // draft is zero and the end-matching distance for the arc.
            double allowablePtGap = 2.1 * intTol;
            Point3d center = intersectionPoint;

            // Cut off the curves at the actual intersection point 
            Rhino.Geometry.Intersect.CurveIntersections tempFilletInterList = Rhino.Geometry.Intersect.Intersection.CurveCurve(curveA, curveB, intTol, intTol);
            // The event whose PointA is nearest intersectionPoint wins. The first event always
            // beats double.MaxValue, so Pt is always set in this branch.
            if (tempFilletInterList.Count > 0)
            {
                // Loop through the intersections and take the one closest to the intersectionPoint that was passed in 
                for (int i = 0; i < tempFilletInterList.Count; i++)
                {
                    Rhino.Geometry.Intersect.IntersectionEvent inter = tempFilletInterList[i];
                    Point3d allPt1 = inter.PointA;
                    Point3d allPt2 = inter.PointB;

                    // Where the two intersection points differ, use their midpoint 
                    if (allPt1.DistanceTo(intersectionPoint) < minDist)
                    {
                        minDist = allPt1.DistanceTo(intersectionPoint);
                        if (allPt1.DistanceTo(allPt2) < allowablePtGap)
                        {
                            Pt = allPt1;
                            center = Pt;
                        }
                        else
                        {
                            center = new Point3d(
                               (allPt1.X + allPt2.X) / 2.0,
                               (allPt1.Y + allPt2.Y) / 2.0,
                               (allPt1.Z + allPt2.Z) / 2.0);
                            Pt = center;
                        }
                    }
                }
                // Trim the profiles at the intersection point 
                curveA.ClosestPoint(Pt, out tA);
                curveB.ClosestPoint(Pt, out tB);
                // Example: A on [0,10] with tA 3 and B on [0,8] with tB 6. Here the crossing lies
                // in A's first half and B's second half, so neither curve is trimmed and the
                // fillet search starts from A's end (10) and B's start (0). Otherwise A keeps
                // [min, tA] and B keeps [tB, max].
                if (draft > 0 && curveA.Domain.Mid > tA && curveB.Domain.Mid < tB)
                {
                    tA = curveA.Domain.Max;
                    tB = curveB.Domain.Min;
                }
                else
                {
                    curveA = curveA.Trim(curveA.Domain.Min, tA);
                    curveB = curveB.Trim(tB, curveB.Domain.Max);
                }
            }
            else
            {
                // if we didn't find any intersections, just bail 
                if (draft == 0) return false;
                tA = curveA.Domain.Max;
                tB = curveB.Domain.Min;
            }

            // A zero draft joins the trimmed pieces with a corner and reports success even if the
            // join returns nothing. In that case curveA stays the trimmed A.
            if (draft == 0)
            {
                Curve[] tempArray = Curve.JoinCurves(new CurveList(new Curve[2] { curveA, curveB }), 2.1 * intTol);

                if (tempArray.GetUpperBound(0) >= 0)
                    curveA = tempArray[0];
                return true;
            }
            // A's tangent is reversed so that both directions point away from the crossing, along
            // the kept parts of the two curves.
            Vector3d vecA = curveA.TangentAt(tA);
            Vector3d vecB = curveB.TangentAt(tB);
            vecA.Reverse();
            vecA.Unitize();
            vecB.Unitize();
            // With no crossing, the hints move to the points nearest to 1.5 × draft along each
            // direction from intersectionPoint. For example, draft 2 looks 3 units out.
            if (Pt == Point3d.Unset)
            {
                Point3d ptA = center + vecA * draft * 1.5;
                curveA.ClosestPoint(ptA, out tA);
                Point3d ptB = center + vecB * draft * 1.5;
                curveB.ClosestPoint(ptB, out tB);
            }

            // Make sure the fillet ends up on the detected intersection curves 
            double tempFilletStart = 0.0;
            double tempFilletEnd = 0.0;
            // GetFilletPoints gives the tangent parameter on each curve and a plane whose origin
            // is the fillet centre. A is then cut to end, and B to start, at those parameters.
            if (Rhino.Geometry.Curve.GetFilletPoints(
                 curveA,
                 curveB,
                 draft,
                 tA, tB, // restrict intersections on intersection curves
                 out tempFilletStart,
                 out tempFilletEnd,
                 out tempFilletPlane))
            {

                curveA = curveA.Trim(curveA.Domain.Min, tempFilletStart);
                curveB = curveB.Trim(tempFilletEnd, curveB.Domain.Max);

                Point3d pt0 = new Point3d();
                Point3d pt1 = new Point3d();


                // Be certain to match the fillet starts and ends with the curves 

                pt0 = curveA.PointAt(tempFilletStart);
                pt1 = curveB.PointAt(tempFilletEnd);

                // The sweep angle comes from the unit vectors from the centre to the two tangent
                // points. For example, perpendicular vectors give a dot product of 0 and an angle
                // of π/2.
                vecA = pt0 - tempFilletPlane.Origin;
                vecB = pt1 - tempFilletPlane.Origin;
                vecA.Unitize();
                vecB.Unitize();

                double angle = Math.Acos(Vector3d.Multiply(vecA, vecB));
                // The arc starts on the plane's X axis and sweeps by angle. If one of its ends
                // lands on a tangent point but the other misses, it is rebuilt with the opposite
                // sweep; if neither end matches, it is kept as is.
                ArcCurve filletArc = new ArcCurve(new Arc(tempFilletPlane, draft, angle));
                double epsilon = allowablePtGap;
                if (filletArc.PointAtStart.DistanceTo(pt0) < epsilon)
                {
                    if (filletArc.PointAtEnd.DistanceTo(pt1) > epsilon)
                        filletArc = new ArcCurve(new Arc(tempFilletPlane, draft, -angle));
                }
                else if (filletArc.PointAtStart.DistanceTo(pt1) < epsilon)
                {
                    if (filletArc.PointAtEnd.DistanceTo(pt0) > epsilon)
                        filletArc = new ArcCurve(new Arc(tempFilletPlane, draft, -angle));
                }
                else if (filletArc.PointAtEnd.DistanceTo(pt0) < epsilon)
                {
                    if (filletArc.PointAtStart.DistanceTo(pt1) > epsilon)
                        filletArc = new ArcCurve(new Arc(tempFilletPlane, draft, -angle));
                }
                else if (filletArc.PointAtEnd.DistanceTo(pt1) < epsilon)
                {
                    if (filletArc.PointAtStart.DistanceTo(pt0) > epsilon)
                        filletArc = new ArcCurve(new Arc(tempFilletPlane, draft, -angle));
                }


                // Join the resulting fillet arc with the 
                // trimmed profile curves 
                Curve[] tempArray2 = Curve.JoinCurves(new CurveList(new Curve[3] { curveA, filletArc, curveB }), intTol);
                if (tempArray2.GetUpperBound(0) >= 0)
                    curveA = tempArray2[0];

                return true;
            }

            // Reached when no fillet fits. curveA may already have been trimmed at the crossing.
            return false;
        }
        /// <summary>
        /// Trims the curve at its self intersection nearest to a point and closes it with a fillet arc
        /// </summary>
        /// <param name="curve">
        /// The curve to trim
        /// </param>
        /// <param name="draft">
        /// The fillet radius
        /// </param>
        /// <param name="tol">
        /// The tolerance
        /// </param>
        /// <param name="pointc">
        /// The point that picks the self intersection
        /// </param>
        /// <param name="startPlane">
        /// The plane whose normal is used for the fallback circle
        /// </param>
        /// <returns>
        /// True if the fillet was made
        /// </returns>
        private static bool TrimToFillet(
              ref Curve curve,
              double draft,
              double tol,
              Point3d pointc,
              Plane startPlane)
        {
            // start and end become the parameter hints for the closing fillet on the loop.
            double start, end;
            double startLimit = 0.0;
            double endLimit = 0.0;
            // Self-intersections of the chain; the one whose PointA is nearest pointc is used.
            CurveIntersections si = Rhino.Geometry.Intersect.Intersection.CurveSelf(curve, tol);

            if (si.Count > 0)
            {
                int p = 0;
                double dist = si[0].PointA.DistanceTo(pointc);
                for (int i = 1; i < si.Count; i++)
                {

                    double dist1 = si[i].PointA.DistanceTo(pointc);
                    if (dist1 < dist)
                    {
                        dist = dist1;
                        p = i;
                    }


                }
                start = si[p].ParameterA;
                end = si[p].ParameterB;
                var pt1 = si[p].PointA;
                // Keeps the part between the two parameters of the chosen crossing, so both ends
                // of the remaining loop sit at the crossing.
                curve = curve.Trim(start, end);
                start = curve.Domain.Min;
                end = curve.Domain.Max;
                // A zero draft returns the loop with a sharp corner at the crossing.
                if (draft == 0) return true;
                // If the two end tangents match within tol, the loop already closes smoothly. The
                // limits then stay 0.0 and start and end span the whole domain.
                Vector3d vecA = curve.TangentAt(start);
                Vector3d vecB = curve.TangentAt(end);
                Vector3d vv = vecA - vecB;
                if (!vv.IsTiny(tol))
                {
                    vecA.Reverse();
                    vecA.Unitize();
                    vecB.Unitize();
                    // angle holds the dot product of the two unit directions, so the offset
                    // distance below is draft × cosine². For example, draft 2 and directions 60°
                    // apart give 2 × 0.5 × 0.5 = 0.5.
                    double angle = Vector3d.Multiply(vecA, vecB);
                    Vector3d axis = Vector3d.CrossProduct(vecA, vecB);
                    // Both directions point out of the loop, and the line cl runs from the
                    // crossing along their sum.
                    Vector3d ll = vecA + vecB;
                    Point3d bm = curve.PointAt(start);
                    LineCurve cl = new LineCurve(bm, bm + ll);
                    Curve[] cs = new Curve[0];
                    // Both limits start equal to start, so a limit that is never found fails the
                    // "> start" tests below.
                    startLimit = start;
                    endLimit = start;
                    GeometryBase[] x = new GeometryBase[] { curve };
                    bool found = true;
                    // The line is offset to each side by the same distance and extended at its
                    // start by a line until it meets the curve. The point where it meets becomes
                    // startLimit on one side and endLimit on the other, when it lies within 2 ×
                    // tol of the curve.
                    cs = cl.Offset(bm, axis, (draft * angle * angle), tol, CurveOffsetCornerStyle.Sharp);

                    if (cs == null) found = false;
                    else
                    {
                        if (cs.GetUpperBound(0) >= 0)
                        {
                            Curve pr = cs[0];
                            found = true;


                            Curve ex = (pr).ExtendByLine(CurveEnd.Start, x);
                            if (ex != null)
                                pr = ex;
                            if (pr == null)
                                found = false;
                            else if (!(curve.ClosestPoint(pr.PointAtStart, out startLimit, 2 * tol))) found = false;
                        }
                        cs = cl.Offset(bm, axis, -(draft * angle * angle), tol, CurveOffsetCornerStyle.Sharp);
                        if (found)
                        {
                            if (cs != null && cs.GetUpperBound(0) >= 0)
                            {
                                Curve pr = cs[0];
                                Curve ex = (pr).ExtendByLine(CurveEnd.Start, x);
                                if (ex != null)
                                    pr = ex;
                                if (pr == null)
                                    found = false;
                                else if (!(curve.ClosestPoint(pr.PointAtStart, out endLimit, 2 * tol))) found = false;

                            }
                        }

                    }
                    if (found)
                    {
                        // Both limits found: they become the hints, smaller first. One limit
                        // found: it replaces whichever end it is nearer. For example, with start
                        // 0, end 10 and startLimit 3, 3 − 0 < 10 − 3, so start becomes 3.
                        if (startLimit > start && endLimit > start)
                        {
                            start = Math.Min(startLimit, endLimit);
                            end = Math.Max(startLimit, endLimit);
                        }
                        else if (startLimit > start)
                        {

                            if (startLimit - start < end - startLimit)
                                start = startLimit;
                            else
                                end = startLimit;
                        }
                        else if (endLimit > start)
                        {

                            if (endLimit - start < end - endLimit)
                                start = endLimit;
                            else
                                end = endLimit;
                        }
                    }
                    else
                    {

                        // Fallback: a circle of radius draft, centred on the crossing and parallel
                        // to startPlane. The smallest and largest curve parameters where it cuts
                        // the curve become start and end.
                        Circle actualCircle = new Circle(new Plane(startPlane.Origin, startPlane.ZAxis) { Origin = pt1 }, draft);
                        Curve cir = new ArcCurve(actualCircle);
                        CurveIntersections nv = Rhino.Geometry.Intersect.Intersection.CurveCurve(curve, cir, tol, tol);
                        if (nv.Count > 0)
                        {
                            start = nv[0].ParameterA;
                            end = nv[0].ParameterA;
                            for (int i = 1; i < nv.Count; i++)
                            {
                                double dd = nv[i].ParameterA;
                                if (dd < start)
                                    start = dd;

                                if (dd > end)
                                    end = dd;
                            }
                        }
                    }
                }
            }
            else
            {
                // Without a self-intersection the whole curve is used untrimmed, and both limits
                // stay 0.0.
                start = curve.Domain.Min;
                end = curve.Domain.Max;
            }



            Plane pl = new Plane();
            double startPara = 0.0;
            double endPara = 0.0;
            // For example, a domain of [0, 50] gives 0.25. Fillet points closer together than
            // this, or no fillet points at all, trigger a second search whose hints sit draft / 2
            // in from each end, in parameter units. If that also fails, the curve becomes null.
            double c2 = (curve.Domain.Max - curve.Domain.Min) / 200.0;
            if (!(Rhino.Geometry.Curve.GetFilletPoints(curve, curve, draft, start, end, out startPara, out endPara, out pl)) || Math.Abs(startPara - endPara) < c2)
                if (!Rhino.Geometry.Curve.GetFilletPoints(curve, curve, draft, curve.Domain.Min + draft / 2, curve.Domain.Max - draft / 2, out startPara, out endPara, out pl))
                {
                    curve = null;
                    return false;
                }
            double t2 = curve.Domain.Mid;
            // When both fillet points fall on the same half of the domain, the curve is cut to the
            // limits where that gives a curve, and the search is run again.
            if (startPara > t2 && endPara > t2 || startPara < t2 && endPara < t2)
            {
                // A null trim result keeps the curve as it was. A failed search here returns false
                // without nulling the curve.
                Curve trimmedToLimits = curve.Trim(startLimit, endLimit);
                if (trimmedToLimits != null)
                    curve = trimmedToLimits;
                if (!Rhino.Geometry.Curve.GetFilletPoints(curve, curve, draft, start, end, out startPara, out endPara, out pl))
                    return false;
            }
            // The fillet points are read before trimming, while startPara and endPara still refer
            // to the untrimmed curve. The trim keeps the span between them.
            Point3d pp0 = curve.PointAt(startPara);
            Point3d pp1 = curve.PointAt(endPara);
            curve = curve.Trim(startPara, endPara);
            Vector3d vecAA = pp0 - pl.Origin;
            Vector3d vecBB = pp1 - pl.Origin;
            vecAA.Unitize();
            vecBB.Unitize();

            // As in TryFilletCurves, the sweep comes from the unit vectors from the fillet centre
            // to the two tangent points.
            double angleBB = Math.Acos(Vector3d.Multiply(vecAA, vecBB));

            ArcCurve filletArc1 = new ArcCurve(new Arc(pl, draft, angleBB));
            // gg is 2.1 × tol, the same end-matching distance as allowablePtGap. An arc end within
            // it counts as landing on a tangent point, and one miss flips the sweep.
            double gg = 2.1 * tol;
            if (filletArc1.PointAtStart.DistanceTo(pp0) < gg)
            {
                if (filletArc1.PointAtEnd.DistanceTo(pp1) > gg)
                    filletArc1 = new ArcCurve(new Arc(pl, draft, -angleBB));
            }
            else if (filletArc1.PointAtStart.DistanceTo(pp1) < gg)
            {
                if (filletArc1.PointAtEnd.DistanceTo(pp0) > gg)
                    filletArc1 = new ArcCurve(new Arc(pl, draft, -angleBB));
            }
            else if (filletArc1.PointAtEnd.DistanceTo(pp0) < gg)
            {
                if (filletArc1.PointAtStart.DistanceTo(pp1) > gg)
                    filletArc1 = new ArcCurve(new Arc(pl, draft, -angleBB));
            }
            else if (filletArc1.PointAtEnd.DistanceTo(pp1) < gg)
            {
                if (filletArc1.PointAtStart.DistanceTo(pp0) > gg)
                    filletArc1 = new ArcCurve(new Arc(pl, draft, -angleBB));
            }
            // Only the first joined curve is kept. The method returns true even if the join
            // returns nothing, leaving the trimmed curve without its arc.
            Curve[] backBP = Curve.JoinCurves(new CurveList(new Curve[2] { curve, filletArc1 }), tol * 2.1);
            if (backBP.GetUpperBound(0) >= 0)
                curve = backBP[0];
            return true;

        }
        /// <summary>
        /// Adds the breps to a document
        /// </summary>
        /// <param name="brep">
        /// The breps to be added
        /// </param>
        /// <param name="fileDoc">
        /// The Rhino document we want to add to
        /// </param>
        internal static void AddBreps(List<Brep> brep, Rhino.RhinoDoc fileDoc)
        {
            // Null entries are skipped, and each brep is added to the document's object table in
            // list order.
            for (int i = 0; i < brep.Count; i++) if (brep[i] is Brep brep4)
                    if (brep4 != null)
                        fileDoc.Objects.AddBrep(brep4);
        }
        /// <summary>
        /// Adds each non-null curve to the document's object table, in list order.
        /// </summary>
        internal static void AddCurves(List<Curve> curve, Rhino.RhinoDoc fileDoc)
        {
            for (int i = 0; i < curve.Count; i++) if (curve[i] is Curve curve1)
                    if (curve1 != null)
                        fileDoc.Objects.AddCurve(curve1);
        }
        /// <summary>
        /// Each call builds a new model and builder, so no state is kept between calls. The
        /// geometry and curve variants pass -1 to ImportCurves, where the scaled and brep variants
        /// pass tol.
        /// </summary>
        internal static List<GeometryBase> CreateStructureGeometry(List<Curve> stringCurves, int cycles, bool draw, bool offsetConforms, double creep)
        {
            StructureAnalysisModel AnalysisModel = new StructureAnalysisModel();
            AnalysisModel.ImportCurves(stringCurves, true, -1);
            PanelSurfaceBuilder toolkit = new PanelSurfaceBuilder(AnalysisModel, false, true, false, cycles);
            return toolkit.ExtractGeometry(draw, cycles, offsetConforms, creep);
        }
        /// <summary>
        /// Same setup as CreateStructureGeometry; only the extraction call differs, taking just
        /// creep.
        /// </summary>
        internal static List<Curve> CreateStructureCurves(List<Curve> stringCurves, int cycles, double creep)
        {
            StructureAnalysisModel AnalysisModel = new StructureAnalysisModel();
            AnalysisModel.ImportCurves(stringCurves, true, -1);
            PanelSurfaceBuilder toolkit = new PanelSurfaceBuilder(AnalysisModel, false, true, false, cycles);
            return toolkit.GetPolyCurves(creep);
        }
        internal static Mesh CreateStructureMesh(List<Curve> stringCurves, double tol)
        {
            StructureAnalysisModel AnalysisModel = new StructureAnalysisModel();
            AnalysisModel.ImportCurves(stringCurves, true, -1);
            // The builder is given a fixed 4 here, where the other methods pass their cycles
            // argument.
            PanelSurfaceBuilder toolkit = new PanelSurfaceBuilder(AnalysisModel, false, true, false, 4);
            return toolkit.BuildMesh(tol);
        }
        internal static List<Curve> CreateScaledStructureCurves(List<Curve> stringCurves, double scale, double distance, int cycles, double creap, double tol, double atol)
        {


            StructureAnalysisModel AnalysisModel = new StructureAnalysisModel();
            // This variant and CreateStructureBreps pass the caller's tol into ImportCurves.
            AnalysisModel.ImportCurves(stringCurves, true, tol);
            PanelSurfaceBuilder toolkit = new PanelSurfaceBuilder(AnalysisModel, false, true, false, cycles);
            return toolkit.ExtractBoundaryCurves(scale, distance, creap, tol, atol);
        }
        internal static List<Brep> CreateStructureBreps(List<Curve> stringCurves, double size, double connection, double scale, int cycles, double creap, double tol, double atol)
        {
            StructureAnalysisModel AnalysisModel = new StructureAnalysisModel();
            AnalysisModel.ImportCurves(stringCurves, true, tol);
            PanelSurfaceBuilder toolkit = new PanelSurfaceBuilder(AnalysisModel, false, true, false, cycles);
            // size, connection and scale are passed straight to ExtractSurfaces along with the
            // tolerances.
            return toolkit.ExtractSurfaces(size, connection, scale, creap, tol, atol);
        }
    }
}
