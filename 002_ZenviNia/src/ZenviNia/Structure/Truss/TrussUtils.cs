/*
 * Generates truss members between two chord curves as chord pieces, diagonals and verticals. Three
 * genTruss overloads take a division count, a division length or explicit parameters. The first
 * two turn their input into parameter arrays on the two curves and hand them to the third, which
 * lays out members for the chosen TRUSSTYPE and cuts each chord at its stations with splitChord.
 * Each overload works on copies of A and B and reverses the copy of B when A's start lies nearer
 * B's end, so both run the same way and station i on one curve faces station i on the other. The
 * out lists are always created, even when false is returned.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;

namespace ZenviNia.Structure.Truss
{
    internal static class TrussUtils
    {
        /// <summary>
        /// Divides both curves into divs equal-length parts and uses the interior points as
        /// stations; DivideByCount with false leaves out the curve ends, which the third overload
        /// handles on its own. Example: divs 4 gives three stations on each curve.
        /// </summary>
        internal static bool genTruss(Curve A, Curve B, int divs, bool frames, TRUSSTYPE nature, out List<Curve> chordsA, out List<Curve> chordsB, out List<LineCurve> diags, out List<LineCurve> verts, double tol)
        {
            chordsA = new List<Curve>();
            chordsB = new List<Curve>();
            diags = new List<LineCurve>();
            verts = new List<LineCurve>();
            if (A == null || B == null || divs < 1) return false;
            Curve a = A.DuplicateCurve(), b = B.DuplicateCurve();
            if (a.PointAtStart.DistanceTo(b.PointAtEnd) < a.PointAtStart.DistanceTo(b.PointAtStart))
                b.Reverse();
            if (nature == TRUSSTYPE.WARREN)
            {
                // Warren needs A stations staggered against B, so A is cut into 2(divs-1) parts
                // with every other interior point kept, and B into divs-1 parts. Example: divs 4
                // keeps A at 1/6, 3/6, 5/6 of its length and B at 1/3, 2/3, so A has one more
                // station and each B station sits between two A stations.
                double[] tas = a.DivideByCount((2 * (divs - 1)), false) ?? new double[0];
                List<double> tastemp = new List<double>(divs);
                for (int i = 0; i < tas.Length; i += 2)
                    tastemp.Add(tas[i]);
                double[] tbs = b.DivideByCount((divs - 1), false) ?? new double[0];
                // A and B are passed on unchanged; the third overload repeats the same reversal
                // test on fresh copies, so parameters taken on the reversed copy of B still match.
                return genTruss(A, B, tastemp.ToArray(), tbs, nature, out chordsA, out chordsB, out diags, out verts, tol);
            }
            double[] tAs = a.DivideByCount(divs, false), tBs = null;
            // With frames, each B station is where the plane through an A station, normal to A's
            // tangent there, cuts B, so verticals stand square to A. Only the first intersection
            // is used, and ParameterA is its parameter on b, the curve passed to CurvePlane; an A
            // station with no point hit adds nothing, leaving fewer B stations.
            if (frames)
            {
                List<double> ts = new List<double>(tAs.Length);
                for (int i = 0; i < tAs.Length; i++)
                {
                    Plane pl = new Plane(A.PointAt(tAs[i]), A.TangentAt(tAs[i]));
                    CurveIntersections cis = Intersection.CurvePlane(b, pl, tol);
                    if (cis != null && cis.Count > 0)
                    {
                        if (cis[0].IsPoint)
                            ts.Add(cis[0].ParameterA);
                    }
                }
                tBs = ts.ToArray();
            }
            else
                tBs = b.DivideByCount(divs, false);
            return genTruss(A, B, tAs, tBs, nature, out chordsA, out chordsB, out diags, out verts, tol);
        }
        /// <summary>
        /// Places stations every lenA along A, and every lenB along B or every lenA when lenB is
        /// not positive; DivideByLength with false leaves out the ends.
        /// </summary>
        internal static bool genTruss(Curve A, Curve B, double lenA, double lenB, TRUSSTYPE nature, out List<Curve> chordsA, out List<Curve> chordsB, out List<LineCurve> diags, out List<LineCurve> verts, double tol)
        {
            chordsA = new List<Curve>();
            chordsB = new List<Curve>();
            diags = new List<LineCurve>();
            verts = new List<LineCurve>();
            if (A == null) return false;
            if (B == null) return false;
            if (lenA <= 0) return false;
            Curve a = A.DuplicateCurve(), b = B.DuplicateCurve();
            if (a.PointAtStart.DistanceTo(b.PointAtEnd) < a.PointAtStart.DistanceTo(b.PointAtStart))
                b.Reverse();
            double[] tAs;
            double[] tBs;
            tAs = tAs = a.DivideByLength(lenA, false);
            if (lenB <= 0)
                tBs = b.DivideByLength(lenA, false);
            else
                tBs = b.DivideByLength(lenB, false);
            // When either division gives null, no intermediate stations are made: the whole curves
            // are returned as chords, with a vertical at each end where the curves are more than
            // tol apart.
            if (tAs == null || tBs == null)
            {
                chordsA.Add(A);
                chordsB.Add(B);
                if (a.PointAtStart.DistanceTo(b.PointAtStart) > tol)
                {
                    verts.Add(new LineCurve(a.PointAtStart, b.PointAtStart));
                }
                if (a.PointAtEnd.DistanceTo(b.PointAtEnd) > tol)
                {
                    verts.Add(new LineCurve(a.PointAtEnd, b.PointAtEnd));
                }
                return true;
            }
            return genTruss(A, B, tAs, tBs, nature, out chordsA, out chordsB, out diags, out verts, tol);
        }
        /// <summary>
        /// Lays out members from explicit station parameters, pairing A and B stations by index up
        /// to count, the shorter array's length. End members are added only where the curve ends
        /// are more than tol apart, so curves meeting at a point get no zero-length member there.
        /// Returns false only for a null curve or an unhandled TRUSSTYPE.
        /// </summary>
        internal static bool genTruss(Curve A, Curve B, double[] tAs, double[] tBs, TRUSSTYPE nature, out List<Curve> chordsA, out List<Curve> chordsB, out List<LineCurve> diags, out List<LineCurve> verts, double tol)
        {
            chordsA = new List<Curve>();
            chordsB = new List<Curve>();
            diags = new List<LineCurve>();
            verts = new List<LineCurve>();
            if (A == null) return false;
            if (B == null) return false;
            Curve a = A.DuplicateCurve(), b = B.DuplicateCurve();
            if (a.PointAtStart.DistanceTo(b.PointAtEnd) < a.PointAtStart.DistanceTo(b.PointAtStart))
                b.Reverse();
            int count = Math.Min(tAs.Length, tBs.Length);
            // Pratt places verticals at every station. Diagonals run from A toward the next B
            // station in the first half and from B to the next A station in the second, so they
            // mirror about the middle vertical. Example with count 5: top is 2, giving A0-B1 and
            // A1-B2, a vertical at 2, then B2-A3 and B3-A4.
            if (nature == TRUSSTYPE.PRATT)
            {
                if (a.PointAtStart.DistanceTo(b.PointAtStart) > tol)
                {
                    verts.Add(new LineCurve(a.PointAtStart, b.PointAtStart));
                    if (count > 0)
                        diags.Add(new LineCurve(a.PointAtStart, b.PointAt(tBs[0])));
                }
                int top = count / 2;
                int i = 0;
                for (; i < top; i++)
                {
                    verts.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAt(tBs[i])));
                    diags.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAt(tBs[i + 1])));
                }
                // Adds the middle vertical at station top, then steps i past it so the second loop
                // starts after the middle.
                if (count > 0)
                    verts.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAt(tBs[i])));
                i++;
                for (; i < count; i++)
                {
                    verts.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAt(tBs[i])));
                    diags.Add(new LineCurve(b.PointAt(tBs[i - 1]), a.PointAt(tAs[i])));
                }
                // The end diagonal runs from the last B station to A's end, matching the
                // second-half lean.
                if (count > 0 && a.PointAtEnd.DistanceTo(b.PointAtEnd) > tol)
                {
                    verts.Add(new LineCurve(a.PointAtEnd, b.PointAtEnd));
                    if (count > 0)
                        diags.Add(new LineCurve(b.PointAt(tBs[count - 1]), a.PointAtEnd));
                }
                // Chords are cut at every parameter in tAs and tBs, not only the first count.
                if (count > 0)
                {
                    chordsA = splitChord(a, tAs);
                    chordsB = splitChord(b, tBs);
                }
                return true;
            }
            else if (nature == TRUSSTYPE.HOWE)
            {
                if (a.PointAtStart.DistanceTo(b.PointAtStart) > tol)
                {
                    verts.Add(new LineCurve(a.PointAtStart, b.PointAtStart));
                    if (count > 0)
                        diags.Add(new LineCurve(a.PointAt(tAs[0]), b.PointAtStart));
                }
                int top = count / 2;
                int i = 0;
                for (; i < top; i++)
                {
                    verts.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAt(tBs[i])));
                    diags.Add(new LineCurve(a.PointAt(tAs[i + 1]), b.PointAt(tBs[i])));
                }
                if (count > 0)
                    verts.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAt(tBs[i])));
                i++;
                for (; i < count; i++)
                {
                    verts.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAt(tBs[i])));
                    diags.Add(new LineCurve(b.PointAt(tBs[i]), a.PointAt(tAs[i - 1])));
                }
                if (a.PointAtEnd.DistanceTo(b.PointAtEnd) > tol)
                {
                    verts.Add(new LineCurve(a.PointAtEnd, b.PointAtEnd));
                    if (count > 0)
                        diags.Add(new LineCurve(b.PointAtEnd, a.PointAt(tAs[count - 1])));
                }
                if (count > 0)
                {
                    chordsA = splitChord(a, tAs);
                    chordsB = splitChord(b, tBs);
                }
                return true;
            }
            else if (nature == TRUSSTYPE.VIERENDEEL)
            {
                if (a.PointAtStart.DistanceTo(b.PointAtStart) > tol)
                    verts.Add(new LineCurve(a.PointAtStart, b.PointAtStart));
                for (int j = 0; j < count; j++)
                {
                    verts.Add(new LineCurve(a.PointAt(tAs[j]), b.PointAt(tBs[j])));
                }
                if (a.PointAtEnd.DistanceTo(b.PointAtEnd) > tol)
                    verts.Add(new LineCurve(a.PointAtEnd, b.PointAtEnd));
                if (count > 0)
                {
                    chordsA = splitChord(a, tAs);
                    chordsB = splitChord(b, tBs);
                }
                return true;
            }
            else if (nature == TRUSSTYPE.BROWN)
            {
                if (a.PointAtStart.DistanceTo(b.PointAtStart) > tol)
                {
                    if (count > 0)
                    {
                        diags.Add(new LineCurve(a.PointAtStart, b.PointAt(tBs[0])));
                        diags.Add(new LineCurve(b.PointAtStart, a.PointAt(tAs[0])));
                    }
                    verts.Add(new LineCurve(a.PointAtStart, b.PointAtStart));
                }
                int i = 0;
                // The panel between stations i and i+1 gets A(i)-B(i+1) and B(i)-A(i+1); after the
                // loop, i is count-1, which the end panel uses.
                for (i = 0; i + 1 < count; i++)
                {
                    diags.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAt(tBs[i + 1])));
                    diags.Add(new LineCurve(b.PointAt(tBs[i]), a.PointAt(tAs[i + 1])));
                }
                if (a.PointAtEnd.DistanceTo(b.PointAtEnd) > tol)
                {
                    if (count > 0)
                    {
                        diags.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAtEnd));
                        diags.Add(new LineCurve(b.PointAt(tBs[i]), a.PointAtEnd));
                    }
                    verts.Add(new LineCurve(a.PointAtEnd, b.PointAtEnd));
                }
                if (count > 0)
                {
                    chordsA = splitChord(a, tAs);
                    chordsB = splitChord(b, tBs);
                }
                return true;
            }
            else if (nature == TRUSSTYPE.WARREN)
            {
                // With equal station counts the web zig-zags A(i)-B(i)-A(i+1) and closes with
                // A(last)-B(last).
                if (tAs.Length == tBs.Length)
                {
                    if (a.PointAtStart.DistanceTo(b.PointAtStart) > tol)
                    {
                        diags.Add(new LineCurve(a.PointAtStart, b.PointAtStart));
                        if (count > 0)
                            diags.Add(new LineCurve(b.PointAtStart, a.PointAt(tAs[0])));
                    }
                    int i = 0;
                    for (i = 0; i + 1 < count; i++)
                    {
                        diags.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAt(tBs[i])));
                        diags.Add(new LineCurve(b.PointAt(tBs[i]), a.PointAt(tAs[i + 1])));
                    }
                    if (count > 0)
                        diags.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAt(tBs[i])));
                    if (a.PointAtEnd.DistanceTo(b.PointAtEnd) > tol)
                    {
                        if (count > 0)
                        {
                            diags.Add(new LineCurve(b.PointAt(tBs[i]), a.PointAtEnd));
                            diags.Add(new LineCurve(a.PointAtEnd, b.PointAtEnd));
                        }
                    }
                }
                else if (tAs.Length > tBs.Length)
                {
                    if (a.PointAtStart.DistanceTo(b.PointAtStart) > tol)
                    {
                        diags.Add(new LineCurve(a.PointAtStart, b.PointAtStart));
                        if (count > 0)
                            diags.Add(new LineCurve(b.PointAtStart, a.PointAt(tAs[0])));
                    }
                    int i = 0;
                    for (i = 0; i < count; i++)
                    {
                        diags.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAt(tBs[i])));
                        diags.Add(new LineCurve(b.PointAt(tBs[i]), a.PointAt(tAs[i + 1])));
                    }
                    if (a.PointAtEnd.DistanceTo(b.PointAtEnd) > tol)
                    {
                        if (count > 0)
                            diags.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAtEnd));
                        diags.Add(new LineCurve(a.PointAtEnd, b.PointAtEnd));
                    }
                }
                else
                {
                    if (a.PointAtStart.DistanceTo(b.PointAtStart) > tol)
                    {
                        diags.Add(new LineCurve(a.PointAtStart, b.PointAtStart));
                        if (count > 0)
                            diags.Add(new LineCurve(b.PointAtStart, a.PointAt(tAs[0])));
                    }
                    int i = 0;
                    for (i = 0; i + 1 < count; i++)
                    {
                        diags.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAt(tBs[i])));
                        diags.Add(new LineCurve(b.PointAt(tBs[i]), a.PointAt(tAs[i + 1])));
                    }
                    if (a.PointAtEnd.DistanceTo(b.PointAtEnd) > tol)
                    {
                        if (count > 0)
                            diags.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAtEnd));
                        diags.Add(new LineCurve(a.PointAtEnd, b.PointAtEnd));
                    }
                }
                if (count > 0)
                {
                    chordsA = splitChord(a, tAs);
                    chordsB = splitChord(b, tBs);
                }
                return true;
            }
            else if (nature == TRUSSTYPE.ONEDIR)
            {
                if (a.PointAtStart.DistanceTo(b.PointAtStart) > tol)
                {
                    verts.Add(new LineCurve(a.PointAtStart, b.PointAtStart));
                    if (count > 0)
                        diags.Add(new LineCurve(a.PointAtStart, b.PointAt(tBs[0])));
                }
                int i = 0;
                for (i = 0; i + 1 < count; i++)
                {
                    verts.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAt(tBs[i])));
                    diags.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAt(tBs[i + 1])));
                }
                if (count > 0)
                    verts.Add(new LineCurve(a.PointAt(tAs[i]), b.PointAt(tBs[i])));

                if (a.PointAtEnd.DistanceTo(b.PointAtEnd) > tol)
                {
                    verts.Add(new LineCurve(a.PointAtEnd, b.PointAtEnd));
                    if (count > 0)
                        diags.Add(new LineCurve(a.PointAt(tAs[tAs.Length - 1]), b.PointAtEnd));
                }
                if (count > 0)
                {
                    chordsA = splitChord(a, tAs);
                    chordsB = splitChord(b, tBs);
                }
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Cuts c at ts, which is expected to increase as the divide calls produce, into
        /// ts.Length+1 pieces from c's start to its end; an empty ts gives an empty list. A linear
        /// curve is rebuilt as straight LineCurves, while any other curve is trimmed so its shape
        /// is kept. Example: ts at 0.25 and 0.5 of a line gives start to P(0.25), P(0.25) to P(0.5)
        /// and P(0.5) to end.
        /// </summary>
        internal static List<Curve> splitChord(Curve c, double[] ts)
        {
            if (ts.Length == 0)
                return new List<Curve>();
            // For this one-dimensional array GetUpperBound(0)+1 equals ts.Length.
            int len = ts.GetUpperBound(0) + 1;
            List<Curve> newCurves = new List<Curve>(len + 1);
            if (c.IsLinear())
            {
                newCurves.Add(new LineCurve(c.PointAtStart, c.PointAt(ts[0])));
                for (int j = 1; j < len; j++)
                    newCurves.Add(new LineCurve(c.PointAt(ts[j - 1]), c.PointAt(ts[j])));
                newCurves.Add(new LineCurve(c.PointAt(ts[len - 1]), c.PointAtEnd));
            }
            else
            {
                newCurves.Add(c.Trim(c.Domain.Min, ts[0]));
                for (int j = 1; j < len; j++)
                    newCurves.Add(c.Trim(ts[j - 1], ts[j]));
                newCurves.Add(c.Trim(ts[len - 1], c.Domain.Max));
            }
            return newCurves;
        }
    }
}
