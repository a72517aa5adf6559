/*
 * Builds truss members between two chord curves. The entry methods choose division parameters on
 * each chord, either by count or by length, and pass them to BuildTrussMembers. That method adds
 * straight members between the chords for the requested truss type and splits each chord at its
 * own parameters. Every method works on duplicates and flips the second copy when its end lies
 * nearer the first chord's start, so both chords run the same way. Each step repeats the same
 * test, so parameters taken on a flipped copy still match later. Results come back through four
 * out lists: the two split chords, outDraw and outLines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using ZenviNia.Structure;

internal static class TrussBuilder
{
    /// <summary>
    /// Returns false with empty lists for null chords or a count below one. Any exception is
    /// rethrown as a new Exception whose message carries the original message and inner exception
    /// text, not the original exception object.
    /// </summary>
    internal static bool TryCreateTrussByCount(Rhino.Geometry.Curve crv0, Rhino.Geometry.Curve crv1, int divisions, bool project, Truss.TRUSSTYPE trussType, out List<Rhino.Geometry.Curve> outCrvs0, out List<Rhino.Geometry.Curve> outCrvs1, out List<Rhino.Geometry.LineCurve> outDraw, out List<Rhino.Geometry.LineCurve> outLines, double tol)
    {
        try
        {
            outCrvs0 = new List<Rhino.Geometry.Curve>();
            outCrvs1 = new List<Rhino.Geometry.Curve>();
            outDraw = new List<Rhino.Geometry.LineCurve>();
            outLines = new List<Rhino.Geometry.LineCurve>();
            if (crv0 == null || crv1 == null || divisions < 1) return false;

            Rhino.Geometry.Curve tCrv0 = crv0.DuplicateCurve();
            Rhino.Geometry.Curve tCrv1 = crv1.DuplicateCurve();
            // Flipping makes index i on both chords lie toward the same end of the truss;
            // BuildTrussMembers runs this test again on its own copies, so tas1 refers to the same
            // parameterisation there.
            if (tCrv0.PointAtStart.DistanceTo(tCrv1.PointAtEnd) < tCrv0.PointAtStart.DistanceTo(tCrv1.PointAtStart))
                tCrv1.Reverse();

            // Warren staggers the nodes: the first chord is divided into 2*(divisions-1)
            // equal-length parts and every second interior parameter kept, while the second is
            // divided into divisions-1 parts. For divisions = 4 the first chord gets 5 interior
            // parameters, of which indices 0, 2 and 4 are kept (one sixth, half and five sixths
            // along). The second gets 2 (one third and two thirds along), so the first list is one
            // longer and BuildTrussMembers takes its unequal Warren branch.
            if (trussType == Truss.TRUSSTYPE.WARREN)
            {
                // A null division result becomes an empty array, so BuildTrussMembers then finds
                // no interior nodes for that chord.
                double[] tasAll = tCrv0.DivideByCount(2 * (divisions - 1), false) ?? new double[0];
                List<double> tasWarren0 = new List<double>(divisions);
                for (int i = 0; i < tasAll.Length; i += 2)
                    tasWarren0.Add(tasAll[i]);
                double[] tasWarren1 = tCrv1.DivideByCount(divisions - 1, false) ?? new double[0];
                return BuildTrussMembers(crv0, crv1, tasWarren0.ToArray(), tasWarren1, trussType, out outCrvs0, out outCrvs1, out outDraw, out outLines, tol);
            }

            // Other types divide both chords into the same count; with ends excluded each list
            // holds divisions-1 interior parameters, e.g. 3 for divisions = 4.
            double[] tas0 = tCrv0.DivideByCount(divisions, false);
            double[] tas1 = null;
            // With project set, the second chord's nodes are where it crosses the plane through
            // each first-chord node, with the first chord's tangent as normal, instead of an equal
            // split of the second chord.
            if (project)
            {
                List<double> tts = new List<double>(tas0.Length);
                for (int i = 0; i < tas0.Length; i++)
                {
                    Rhino.Geometry.Plane pl = new Plane(crv0.PointAt(tas0[i]), crv0.TangentAt(tas0[i]));
                    Rhino.Geometry.Intersect.CurveIntersections ccx = Rhino.Geometry.Intersect.Intersection.CurvePlane(tCrv1, pl, tol);
                    if (ccx != null && ccx.Count > 0)
                    {
                        // Only the first intersection is used, and only when it is a point; a node
                        // with no such crossing is dropped. tas1 can then be shorter than tas0,
                        // and later second-chord parameters pair by index with earlier first-chord
                        // ones.
                        if (ccx[0].IsPoint) tts.Add(ccx[0].ParameterA);
                    }
                }
                tas1 = tts.ToArray();
            }
            else
                tas1 = tCrv1.DivideByCount(divisions, false);
            return BuildTrussMembers(crv0, crv1, tas0, tas1, trussType, out outCrvs0, out outCrvs1, out outDraw, out outLines, tol);
        }
        catch (Exception e)
        {
            throw (new Exception("Fabrication: " + e.Message + "InnerException: " + e.InnerException));
        }
    }
    /// <summary>
    /// Returns false for null chords or a non-positive divLength0; a non-positive divLength1 makes
    /// the second chord use divLength0 too.
    /// </summary>
    internal static bool TryCreateTrussByLength(Rhino.Geometry.Curve crv0, Rhino.Geometry.Curve crv1, double divLength0, double divLength1, Truss.TRUSSTYPE trussType, out List<Rhino.Geometry.Curve> outCrvs0, out List<Rhino.Geometry.Curve> outCrvs1, out List<Rhino.Geometry.LineCurve> outDraw, out List<Rhino.Geometry.LineCurve> outLines, double tol)
    {
        outCrvs0 = new List<Rhino.Geometry.Curve>();
        outCrvs1 = new List<Rhino.Geometry.Curve>();
        outDraw = new List<Rhino.Geometry.LineCurve>();
        outLines = new List<Rhino.Geometry.LineCurve>();
        if (crv0 == null) return false;
        if (crv1 == null) return false;
        if (divLength0 <= 0) return false;

        Rhino.Geometry.Curve tCrv0 = crv0.DuplicateCurve();
        Rhino.Geometry.Curve tCrv1 = crv1.DuplicateCurve();

        if (tCrv0.PointAtStart.DistanceTo(tCrv1.PointAtEnd) < tCrv0.PointAtStart.DistanceTo(tCrv1.PointAtStart))
            tCrv1.Reverse();
        double[] tas0 = tCrv0.DivideByLength(divLength0, false);
        double[] tas1 = null;
        if (divLength1 <= 0)
            tas1 = tCrv1.DivideByLength(divLength0, false);
        else
            tas1 = tCrv1.DivideByLength(divLength1, false);
        // When either division yields null, no nodes are made. The chords come back whole, only
        // the end members joining chord ends further apart than tol are added, and the call still
        // returns true.
        if (tas0 == null || tas1 == null)
        {
            outCrvs0.Add(crv0);
            outCrvs1.Add(crv1);
            if (tCrv0.PointAtStart.DistanceTo(tCrv1.PointAtStart) > tol)
            {
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtStart, tCrv1.PointAtStart));
            }
            if (tCrv0.PointAtEnd.DistanceTo(tCrv1.PointAtEnd) > tol)
            {
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtEnd, tCrv1.PointAtEnd));
            }
            return true;
        }
        return BuildTrussMembers(crv0, crv1, tas0, tas1, trussType, out outCrvs0, out outCrvs1, out outDraw, out outLines, tol);
    }
    /// <summary>
    /// Joins first-chord node i to second-chord node i and adds diagonals by truss type, using only
    /// the first min(tas0.Length, tas1.Length) index pairs. End members are added only where the
    /// chord ends are further apart than tol, so chords meeting at a point get none. The chords are
    /// split at all their own parameters only when divs is above zero; otherwise the chord lists
    /// stay empty. An unknown type returns false with all lists empty.
    /// </summary>
    internal static bool BuildTrussMembers(Rhino.Geometry.Curve crv0, Rhino.Geometry.Curve crv1, double[] tas0, double[] tas1, Truss.TRUSSTYPE trussType, out List<Rhino.Geometry.Curve> outCrvs0, out List<Rhino.Geometry.Curve> outCrvs1, out List<Rhino.Geometry.LineCurve> outDraw, out List<Rhino.Geometry.LineCurve> outLines, double tol)
    {
        outCrvs0 = new List<Rhino.Geometry.Curve>();
        outCrvs1 = new List<Rhino.Geometry.Curve>();
        outDraw = new List<Rhino.Geometry.LineCurve>();
        outLines = new List<Rhino.Geometry.LineCurve>();
        if (crv0 == null) return false;
        if (crv1 == null) return false;

        Rhino.Geometry.Curve tCrv0 = crv0.DuplicateCurve();
        Rhino.Geometry.Curve tCrv1 = crv1.DuplicateCurve();
        if (tCrv0.PointAtStart.DistanceTo(tCrv1.PointAtEnd) < tCrv0.PointAtStart.DistanceTo(tCrv1.PointAtStart))
            tCrv1.Reverse();
        int divs = Math.Min(tas0.Length, tas1.Length);
        // Pratt diagonals run from first-chord node i to second-chord node i+1 up to the middle,
        // then from second-chord node i-1 to first-chord node i. For divs = 4 the lower loop
        // covers i = 0 and 1, the middle member sits at index 2 and the upper loop covers i = 3,
        // so the diagonals meet at second-chord node 2.
        if (trussType == Truss.TRUSSTYPE.PRATT)
        {
            if (tCrv0.PointAtStart.DistanceTo(tCrv1.PointAtStart) > tol)
            {
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtStart, tCrv1.PointAtStart));
                if ((divs > 0)) outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtStart, tCrv1.PointAt(tas1[0])));
            }
            int divsLowerHalf = divs / 2;
            int i = 0;
            for (i = 0; i < divsLowerHalf; i++)
            {
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i])));
                outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i + 1])));
            }
            // The middle member is added outside the loops, and i is stepped past it so the upper
            // loop starts one beyond; with divs = 1 this is the only member made between the ends.
            if (divs > 0) outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i])));
            i++;
            for (; i < divs; i++)
            {
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i])));
                outDraw.Add(new Rhino.Geometry.LineCurve(tCrv1.PointAt(tas1[i - 1]), tCrv0.PointAt(tas0[i])));
            }

            // Unlike Howe, Vierendeel, Brown and OneDir, the Pratt end member also needs at least
            // one node.
            if (divs > 0 && tCrv0.PointAtEnd.DistanceTo(tCrv1.PointAtEnd) > tol)
            {
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtEnd, tCrv1.PointAtEnd));
                if ((divs > 0)) outDraw.Add(new Rhino.Geometry.LineCurve(tCrv1.PointAt(tas1[divs - 1]), tCrv0.PointAtEnd));
            }
            if (divs > 0)
            {
                outCrvs0 = SplitCurve(tCrv0, tas0);
                outCrvs1 = SplitCurve(tCrv1, tas1);
            }
            return true;
        }
        // Howe mirrors Pratt: diagonals run from second-chord node i to first-chord node i+1 up to
        // the middle, then from second-chord node i to first-chord node i-1, so for divs = 4 they
        // meet at first-chord node 2.
        if (trussType == Truss.TRUSSTYPE.HOWE)
        {
            if (tCrv0.PointAtStart.DistanceTo(tCrv1.PointAtStart) > tol)
            {
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtStart, tCrv1.PointAtStart));
                if ((divs > 0)) outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[0]), tCrv1.PointAtStart));
            }
            int divsLowerHalf = divs / 2;
            int i = 0;
            for (i = 0; i < divsLowerHalf; i++)
            {
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i])));
                outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i + 1]), tCrv1.PointAt(tas1[i])));
            }
            if (divs > 0) outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i])));
            i++;
            for (; i < divs; i++)
            {
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i])));
                outDraw.Add(new Rhino.Geometry.LineCurve(tCrv1.PointAt(tas1[i]), tCrv0.PointAt(tas0[i - 1])));
            }

            if (tCrv0.PointAtEnd.DistanceTo(tCrv1.PointAtEnd) > tol)
            {
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtEnd, tCrv1.PointAtEnd));
                if ((divs > 0)) outDraw.Add(new Rhino.Geometry.LineCurve(tCrv1.PointAtEnd, tCrv0.PointAt(tas0[divs - 1])));
            }
            if ((divs > 0))
            {
                outCrvs0 = SplitCurve(tCrv0, tas0);
                outCrvs1 = SplitCurve(tCrv1, tas1);
            }
            return true;
        }
        // Vierendeel has no diagonals: only members joining equal-index nodes plus the end
        // members, all in outLines.
        if (trussType == Truss.TRUSSTYPE.VIERENDEEL)
        {
            if (tCrv0.PointAtStart.DistanceTo(tCrv1.PointAtStart) > tol)
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtStart, tCrv1.PointAtStart));
            for (int i = 0; i < divs; i++)
            {
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i])));
            }
            if (tCrv0.PointAtEnd.DistanceTo(tCrv1.PointAtEnd) > tol)
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtEnd, tCrv1.PointAtEnd));
            if ((divs > 0))
            {
                outCrvs0 = SplitCurve(tCrv0, tas0);
                outCrvs1 = SplitCurve(tCrv1, tas1);
            }
            return true;
        }
        // Brown crosses two diagonals in every panel, first-chord i to second-chord i+1 and
        // second-chord i to first-chord i+1, with the chord ends standing in for the missing nodes
        // in the end panels. outLines holds only the end members.
        if (trussType == Truss.TRUSSTYPE.BROWN)
        {
            if (tCrv0.PointAtStart.DistanceTo(tCrv1.PointAtStart) > tol)
            {
                if ((divs > 0))
                {
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtStart, tCrv1.PointAt(tas1[0])));
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv1.PointAtStart, tCrv0.PointAt(tas0[0])));
                }
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtStart, tCrv1.PointAtStart));
            }
            int i = 0;
            for (i = 0; i + 1 < divs; i++)
            {
                outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i + 1])));
                outDraw.Add(new Rhino.Geometry.LineCurve(tCrv1.PointAt(tas1[i]), tCrv0.PointAt(tas0[i + 1])));
            }
            // After the loop i equals divs-1, the last node pair, which the closing cross starts
            // from.
            if (tCrv0.PointAtEnd.DistanceTo(tCrv1.PointAtEnd) > tol)
            {
                if ((divs > 0))
                {
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAtEnd));
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv1.PointAt(tas1[i]), tCrv0.PointAtEnd));
                }
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtEnd, tCrv1.PointAtEnd));
            }
            if ((divs > 0))
            {
                outCrvs0 = SplitCurve(tCrv0, tas0);
                outCrvs1 = SplitCurve(tCrv1, tas1);
            }
            return true;
        }
        // Warren puts every member into outDraw, including the end members and those joining
        // equal-index nodes, and leaves outLines empty, forming one zigzag; which branch runs
        // depends on which node list is longer.
        if (trussType == Truss.TRUSSTYPE.WARREN)
        {
            // Equal counts: the zigzag runs first-chord start, second-chord start, first-chord
            // node 0, second-chord node 0, first-chord node 1 and so on, and closes at the first
            // chord's end.
            if (tas0.Length == tas1.Length)
            {
                if (tCrv0.PointAtStart.DistanceTo(tCrv1.PointAtStart) > tol)
                {
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtStart, tCrv1.PointAtStart));
                    if ((divs > 0))
                    {
                        outDraw.Add(new Rhino.Geometry.LineCurve(tCrv1.PointAtStart, tCrv0.PointAt(tas0[0])));
                     }
                }
                int i = 0;
                for (i = 0; i + 1 < divs; i++)
                {
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i])));
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv1.PointAt(tas1[i]), tCrv0.PointAt(tas0[i + 1])));
                }
                if ((divs > 0))
                {
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i])));
                 }
                if (tCrv0.PointAtEnd.DistanceTo(tCrv1.PointAtEnd) > tol)
                {
                    if ((divs > 0))
                    {
                     outDraw.Add(new Rhino.Geometry.LineCurve(tCrv1.PointAt(tas1[i]), tCrv0.PointAtEnd));
                        outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtEnd, tCrv1.PointAtEnd));
                    }
                }
            }
            else if (tas0.Length > tas1.Length)
            {
                if (tCrv0.PointAtStart.DistanceTo(tCrv1.PointAtStart) > tol)
                {
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtStart, tCrv1.PointAtStart));
                    if ((divs > 0))
                    {
                         outDraw.Add(new Rhino.Geometry.LineCurve(tCrv1.PointAtStart, tCrv0.PointAt(tas0[0])));
                    }
                }
                int i = 0;
                for (i = 0; i < divs; i++)
                {
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i])));
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv1.PointAt(tas1[i]), tCrv0.PointAt(tas0[i + 1])));
                }
                if (tCrv0.PointAtEnd.DistanceTo(tCrv1.PointAtEnd) > tol)
                {
                    if ((divs > 0))
                    {
                         outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAtEnd));
                    }
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtEnd, tCrv1.PointAtEnd));
                }
            }
            else
            {
                if (tCrv0.PointAtStart.DistanceTo(tCrv1.PointAtStart) > tol)
                {
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtStart, tCrv1.PointAtStart));
                    if ((divs > 0))
                    {
                         outDraw.Add(new Rhino.Geometry.LineCurve(tCrv1.PointAtStart, tCrv0.PointAt(tas0[0])));
                    }
                }
                int i = 0;
                for (i = 0; i + 1 < divs; i++)
                {
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i])));
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv1.PointAt(tas1[i]), tCrv0.PointAt(tas0[i + 1])));
                }
                if (tCrv0.PointAtEnd.DistanceTo(tCrv1.PointAtEnd) > tol)
                {
                    if ((divs > 0))
                    {
                         outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAtEnd));
                    }
                    outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtEnd, tCrv1.PointAtEnd));
                }
            }
            if ((divs > 0))
            {
                outCrvs0 = SplitCurve(tCrv0, tas0);
                outCrvs1 = SplitCurve(tCrv1, tas1);
            }
            return true;
        }
        // All diagonals lean the same way, from first-chord node i to second-chord node i+1; the
        // start diagonal leaves the first chord's start and the last one reaches the second
        // chord's end.
        if (trussType == Truss.TRUSSTYPE.ONEDIR)
        {
            if (tCrv0.PointAtStart.DistanceTo(tCrv1.PointAtStart) > tol)
            {
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtStart, tCrv1.PointAtStart));
                if ((divs > 0))
                {
                     outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtStart, tCrv1.PointAt(tas1[0])));
                 }
            }
            int i = 0;
            for (i = 0; i + 1 < divs; i++)
            {
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i])));
                outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i + 1])));
            }
            if (divs > 0) outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[i]), tCrv1.PointAt(tas1[i])));
            if (tCrv0.PointAtEnd.DistanceTo(tCrv1.PointAtEnd) > tol)
            {
                outLines.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAtEnd, tCrv1.PointAtEnd));
                if ((divs > 0))
                {
                     // This takes the last first-chord parameter, not index divs-1, so when tas0
                     // is longer the closing diagonal starts past the last equal-index member.
                     outDraw.Add(new Rhino.Geometry.LineCurve(tCrv0.PointAt(tas0[tas0.Length - 1]), tCrv1.PointAtEnd));
                }
            }
            if ((divs > 0))
            {
                outCrvs0 = SplitCurve(tCrv0, tas0);
                outCrvs1 = SplitCurve(tCrv1, tas1);
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Cuts the curve into tas.Length + 1 pieces, from its start through the parameters in the
    /// order given to its end; an empty array gives an empty list. For tas = {0.25, 0.5, 0.75} on
    /// domain [0, 1] the pieces span [0, 0.25], [0.25, 0.5], [0.5, 0.75] and [0.75, 1].
    /// </summary>
    internal static List<Rhino.Geometry.Curve> SplitCurve(Rhino.Geometry.Curve crv0, double[] tas)
    {
        if (tas.Length == 0)
            return (new List<Rhino.Geometry.Curve>());
        int divs = tas.GetUpperBound(0) + 1;
        List<Rhino.Geometry.Curve> crvs = new List<Rhino.Geometry.Curve>(divs + 1);
        // A linear curve is rebuilt as LineCurves between the points at the parameters instead of
        // trimmed copies.
        if (crv0.IsLinear())
        {
            crvs.Add(new Rhino.Geometry.LineCurve(crv0.PointAtStart, crv0.PointAt(tas[0])));
            for (int i = 1; i < divs; i++)
                crvs.Add(new Rhino.Geometry.LineCurve(crv0.PointAt(tas[i - 1]), crv0.PointAt(tas[i])));
            crvs.Add(new Rhino.Geometry.LineCurve(crv0.PointAt(tas[divs - 1]), crv0.PointAtEnd));
        }
        else
        {
            crvs.Add(crv0.Trim(crv0.Domain.Min, tas[0]));
            for (int i = 1; i < divs; i++)
                crvs.Add(crv0.Trim(tas[i - 1], tas[i]));
            crvs.Add(crv0.Trim(tas[divs - 1], crv0.Domain.Max));
        }
        return crvs;
    }
}
