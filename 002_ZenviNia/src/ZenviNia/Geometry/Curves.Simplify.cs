/*
 * Simplifies curves within a deviation tolerance. It turns arcs and circles into polylines,
 * free-form curves into polylines or line-and-arc polycurves, and polycurves into a single cubic.
 * It also removes short segments from closed planar outlines, builds fillet arcs and runs an
 * interactive zigzag command. NurbToPolyline and the two internal convertNurbToPolyArc overloads
 * all feed the private convertNurbToPolyArc, which either samples into a polyline or fits arcs.
 * Arc fitting bisects the parameter domain through recursiveNurbToPolyArc, which appends pieces in
 * curve order to one shared PolyCurve and can extend its last segment instead of adding a new one.
 * removePlanarPolyCurveShortSegments closes the gaps left by removed segments through
 * intersectAndTrim.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime;

namespace ZenviNia.Geometry
{
	internal static partial class Curves
	{
		#region STATIC FUNCTIONS
		/// <summary>
		/// Asks for two curves one after the other and divides each one by the Divs option. It then
		/// adds lines to the active document that zigzag between the two curves, and always returns
		/// Success once both picks succeed.
		/// </summary>
		internal static Result zigCurves()
		{
			GetObject go = new GetObject();

			// Divs starts at 25 and can be changed at either prompt; each option click re-prompts
			// and reads the new value.
			int divisions = 25;
			OptionInteger divisionOption = new OptionInteger(divisions);
			int divIndex = go.AddOptionInteger("Divs", ref divisionOption);
			go.GeometryFilter = ObjectType.Curve;
			go.SetCommandPrompt("Select first curve:");
			GetResult res = go.GetMultiple(1, 1);
			while (res == GetResult.Option)
			{
				if (go.Option().Index == divIndex) divisions = divisionOption.CurrentValue;
				res = go.GetMultiple(1, 1);
			}
			if (go.CommandResult() != Result.Success) return go.CommandResult();

			// Snapshot of the count in force when the first curve was picked, so a Divs change at
			// the second prompt only affects the second curve.
			int divs1 = divisions;
			Curve curve1 = go.Object(0).Curve();

			//second selection
			go.DisablePreSelect();
			go.SetCommandPrompt("Select second curve:");
			res = go.GetMultiple(1, 1);
			while (res == GetResult.Option)
			{
				if (go.Option().Index == divIndex) divisions = divisionOption.CurrentValue;
				res = go.GetMultiple(1, 1);
			}
			if (go.CommandResult() != Result.Success) return go.CommandResult();
			Curve curve2 = go.Object(0).Curve();

			Point3d[] points1 = new Point3d[0];
			Point3d[] points2 = new Point3d[0];
			// With includeEnds true, an open curve divided by n gives n+1 points, indexed 0..n.
			double[] paras1 = curve1.DivideByCount(divs1, true, out points1);
			double[] paras2 = curve2.DivideByCount(divisions, true, out points2);
			// Trace with both counts at 4: i=0 adds lines p1[0]-p2[1] and p2[1]-p1[2]; i=2 adds
			// p1[2]-p2[3] and p2[3]-p1[4], so the zigzag runs from the first curve's start to its
			// end.
			for (int i = 0; i < Math.Min(divisions, divs1); i += 2)
			{
				RhinoDoc.ActiveDoc.Objects.AddLine(points1[i], points2[i + 1]);
				// Adds the return stroke only when index i+2 exists on the first curve.
				if(i+2 <= divs1 && i+1 < divisions)
					RhinoDoc.ActiveDoc.Objects.AddLine(points2[i + 1], points1[i+2]);
			}
			return Result.Success;
		}
		internal static Polyline CircleToPolyline(Circle circle, int minSegmentCount, double tol)
		{
			// A circle is handled as a full-turn arc so that ArcToPolyline covers both cases.
			return ArcToPolyline(new Arc(circle, 2 * Math.PI), minSegmentCount, tol);
		}
		internal static Polyline ArcToPolyline(Arc arc, int minSegmentCount, double tol)
		{
			if (arc.Length < tol) return null;
			Interval angleDomain = arc.AngleDomain;
			// Turn angle per segment at which the chord sags exactly tol below the arc; its sign
			// follows the angle domain. Example: radius 10, tol 0.01 gives 2*acos(0.999) ≈ 0.0894
			// rad.
			double step = 2 * Math.Acos(1 - tol / arc.Radius) * (angleDomain.Max > angleDomain.Min ? 1 : -1);
			double startAngle = angleDomain.Min;
			// Continuing the example, a half circle needs 1 + 3.1416/0.0894 ≈ 36.1, so 36 segments
			// unless minSegmentCount is larger.
			int segmentCount = Math.Max((int)(1 + arc.Angle / step), minSegmentCount);
			if (arc.IsCircle)
			{
				// A closed circle gets at least 8 segments, spread evenly over valleBex.TWOPI.
				segmentCount = Math.Max(segmentCount, Math.Max(minSegmentCount, 8));
				step = valleBex.TWOPI / segmentCount;
			}
			else
			{
				// Two segments need only start, mid and end, which the arc supplies directly.
				if (segmentCount == 2)
				{
					Polyline threePoints = new Polyline();
					threePoints.Add(arc.StartPoint);
					threePoints.Add(arc.MidPoint);
					threePoints.Add(arc.EndPoint);
					return threePoints;
				}
				// Spreads the segments evenly so that none is shorter than the rest.
				step = arc.AngleDomain.Length / segmentCount;
			}
			Polyline pl = new Polyline();
			// The ends come from the arc itself, and only the interior points are computed from
			// angles.
			pl.Add(arc.StartPoint);
			for (int i = 1; i < segmentCount; i++)
				pl.Add(arc.PointAt(startAngle + i * step));
			pl.Add(arc.EndPoint);
			return pl;
		}
		/// <summary>
		/// Replaces each segment with a line when it is near-straight, with a three-point arc when
		/// it is near-circular, or otherwise with a copy. Every replacement starts at the running
		/// start point.
		/// </summary>
		internal static PolyCurve RebuildPolyCurve(PolyCurve polycurve, double deviationTol, double angTol)
		{
			PolyCurve pc = new PolyCurve();
			Point3d start = polycurve.PointAtStart;
			for (int i = 0; i < polycurve.SegmentCount; i++)
			{
				Arc arc = Arc.Unset;
				Curve cv = polycurve.SegmentCurve(i);
				if (isLinear(cv, deviationTol))
					pc.Append(new Line(start, cv.PointAtEnd));
				else if (TryGetArc(cv, deviationTol, out arc))
					pc.Append(new Arc(start, cv.PointAt(cv.Domain.Mid), cv.PointAtEnd));
				else
				{
					Curve copy = cv.DuplicateCurve();
					copy.SetStartPoint(start);
					pc.Append(copy);
				}
				// The running start comes from the source segment's end, so each rebuilt piece
				// keeps the original joints.
				start = cv.PointAtEnd;
			}
			return pc;
		}
		/// <summary>
		/// Refits the polycurve as one cubic interpolated through points sampled on every segment.
		/// Sampling is refined per segment until the samples' midpoints lie within half the
		/// tolerance. Returns the FitCurve result, or the interpolated curve if FitCurve gives
		/// null, or null on failure.
		/// </summary>
		internal static Curve PolyCurveToNurbs(PolyCurve curve, double deviationTol, double angTol)
		{
			double devTol = deviationTol / 2;
			int count = curve.SegmentCount;
			List<Curve> curves = new List<Curve>(count);
			for (int i = 0; i < count; i++)
				curves.Add(curve.SegmentCurve(i));
			// Every segment starts with 4 divisions.
			List<int> pointCounts = Enumerable.Repeat(4, count).ToList();
			Point3d start = curve.PointAtStart;
			// At most six rounds, so a segment is sampled with up to 4*2^5 = 128 divisions before
			// null is returned.
			for(int itr =0; itr < 6; itr++)
			{
				List<Point3d> pts = new List<Point3d>();
				pts.Add(start);
				for (int i = 0; i < count; i++)
				{
					Curve segment = curves[i];
					double[] paras = segment.DivideByCount(pointCounts[i], true);
					// Skips each segment's first parameter because that point is the end of the
					// previous segment, or the start point added above.
					pts.AddRange(paras.Skip(1).Select(t => segment.PointAt(t)));
				}
				Curve interpolated = Curve.CreateInterpolatedCurve(pts, 3);
				if (interpolated == null)
					return null;
				bool valid = true;
				for(int i=0; i<count; i++)
				{
					Curve segment = curves[i];
					// Doubling the divisions and reading the odd indices yields the parameters
					// halfway between the points just interpolated.
					int divs = pointCounts[i] * 2;
					double[] paras = segment.DivideByCount(divs, true);
					for (int j = 1; j < paras.Length; j += 2)
					{
						double para = paras[j];
						double t = 0.0;
						Point3d mp = segment.PointAt(para);
						// When given a maximum distance, ClosestPoint returns false if no curve
						// point lies within devTol.
						if (!interpolated.ClosestPoint(mp, out t, devTol))
						{
							// Only the first failing segment is refined in a round; the others
							// keep their counts and are still checked.
							pointCounts[i] = divs;
							valid = false;
							break;
						}
					}
				}
				if (valid)
				{
					Curve nurb = FitCurve(interpolated, devTol, angTol);
					if (nurb != null) return nurb;
					else return interpolated;
				}
			}
			return null;
		}
		internal static Polyline NurbToPolylineForInterpolated(Curve curve, double deviationTol, double shortLength, double angTol)
		{
			// Takes the tolerance polyline and splits any edge longer than five times its shortest
			// edge, so the point spacing is more even for interpolation.
			Polyline pl = NurbToPolyline(curve, deviationTol, shortLength, angTol);
			double minDist = double.MaxValue;
			Point3d prev = pl[0];
			Point3d startPoint = prev;
			foreach(Point3d pt in pl.Skip(1))
			{
				double dist = pt.DistanceTo(prev);
				if (dist < minDist)
					minDist = dist;
				prev = pt;
			}
			double maxDist = 5 * minDist;
			double param = 0.0;
			List<Point3d> newPts = new List<Point3d>();
			newPts.Add(startPoint);
			prev = startPoint;
			foreach (Point3d pt in pl.Skip(1))
			{
				double dist = pt.DistanceTo(prev);
				double div = dist / maxDist;
				if (div > 1)
				{
					// Example: shortest edge 1 gives maxDist 5; an edge of length 12 gives div 2.4
					// and iCount 3, which adds two points at 1/3 and 2/3.
					int iCount = 1 + (int)div;
					Vector3d vec = pt - prev;
					for (int i = 1; i < iCount; i++)
					{
						Point3d iPt = prev + vec * (i / (double)iCount);
						// Each added point is pulled onto the curve so that it does not sit on the
						// straight chord.
						curve.ClosestPoint(iPt, out param);
						iPt = curve.PointAt(param);
						newPts.Add(iPt);
					}
				}
				newPts.Add(pt);
				prev = pt;
			}
			return new Polyline(newPts);
		}
		internal static Polyline NurbToPolyline(Curve curve, double deviationTol, double shortLength, double angTol)
		{
			if (curve == null) return null;
			double subDomain = curve.Domain.Length / 500;
			Polyline pl = new Polyline();
			// A curve that is already a polyline is returned as is; otherwise sampling runs in
			// polyline mode with no arc radius limit.
			if (curve.TryGetPolyline(out pl)) return pl;
			pl = new Polyline();
			pl.Add(curve.PointAtStart);
			Curve pc = null;
			pc = convertNurbToPolyArc(curve, deviationTol, shortLength, angTol, true, double.NaN);
			if (pc == null) return null;
			if (pc.TryGetPolyline(out pl))
				return pl;
			return null;
		}
		internal static Curve convertNurbToPolyArc(Curve curve, double deviationTol, double shortLength, double angTol, bool polyline)
		{
			// Both overloads start the result at the curve's own start point.
			return convertNurbToPolyArc(curve, deviationTol, shortLength, angTol, curve.PointAtStart, polyline, double.NaN);
		}
		internal static Curve convertNurbToPolyArc(Curve curve, double deviationTol, double shortLength, double angTol, bool polyline, double maxArcRadius)
		{
			return convertNurbToPolyArc(curve, deviationTol, shortLength, angTol, curve.PointAtStart, polyline, maxArcRadius);
		}
		/// <summary>
		/// Treats a curve as straight when RhinoCommon says so within tol, or when its length
		/// exceeds its chord by less than tol/1000. For example, with tol 0.01 the excess must stay
		/// under 0.00001.
		/// </summary>
		internal static bool isLinear(Curve curve, double tol)
		{
			if (curve.IsLinear(tol)) return true;
			Line line = new Line(curve.PointAtStart, curve.PointAtEnd);
			if (curve is ArcCurve)
			{
				double a = (curve as ArcCurve).Arc.Length - line.Length;
				if (Math.Abs(a - line.Length) * 1000 < tol) return true;
			}
			double curveL = curve.GetLength();
			double del = curveL - line.Length;
			if (Math.Abs(del) * 1000 < tol) return true;
			return false;
		}
		private static Curve convertNurbToPolyArc(Curve curve, double deviationTol, double shortLength, double angTol, Point3d start, bool polyline, double maxArcRadius)
		{
			// In both modes a near-straight curve becomes a single line between its ends.
			if (isLinear(curve, deviationTol)) return new LineCurve(curve.PointAtStart, curve.PointAtEnd);
			else if (polyline)
			{
				Polyline pl = new Polyline();
				pl.Add(curve.PointAtStart);
				if (curve is PolyCurve)
				{
					for (int i = 0; i < (curve as PolyCurve).SegmentCount; i++)
					{
						Curve segment = (curve as PolyCurve).SegmentCurve(i);
						// Polycurve segments shorter than shortLength are dropped, so the next
						// kept segment joins straight from the last point taken.
						if (LengthApproximate(segment, deviationTol) < shortLength)
							continue;
						Polyline se = new Polyline();
						se.Add(segment.PointAtStart);
						recursiveNurbToPolyLine(segment, se, deviationTol, shortLength, angTol, segment.Domain.Min, segment.Domain.Max, segment.PointAtStart, segment.PointAtEnd);
						// Drops the first point of each sampled segment because it repeats the
						// previous segment's last point.
						if (se.Count > 1)
							pl.AddRange(se.Skip(1));
					}
					return new PolylineCurve(pl);
				}
				else
				{
					recursiveNurbToPolyLine(curve, pl, deviationTol, shortLength, angTol, curve.Domain.Min, curve.Domain.Max, curve.PointAtStart, curve.PointAtEnd);
					return new PolylineCurve(pl);
				}
			}
			else
			{
				Arc arc;
				PolyCurve pc2 = curve as PolyCurve;
				if (TryGetArc(curve, deviationTol, out arc))
				{
					// NaN for maxArcRadius means no limit; a larger arc goes to the three-argument
					// convertNurbToPolyArc overload.
					if (!double.IsNaN(maxArcRadius) && arc.Radius > maxArcRadius)
						return convertNurbToPolyArc(curve, deviationTol, maxArcRadius);
					else
						return new ArcCurve(arc);
				}
				else if (pc2 != null)
				{
					// Works on a flattened copy so that nested polycurves yield their leaf
					// segments and the input is left unchanged.
					pc2 = pc2.DuplicatePolyCurve();
					pc2.RemoveNesting();
					List<Curve> crvs = new List<Curve>();
					// st carries the end of the previous output piece, so every replacement line
					// or arc starts exactly where the last one ended.
					Point3d st = start;
					for (int i = 0; i < pc2.SegmentCount; i++)
					{
						Curve cv = pc2.SegmentCurve(i);
						if (cv.IsLinear(deviationTol))
						{
							crvs.Add(new LineCurve(st, cv.PointAtEnd));
							st = cv.PointAtEnd;
							continue;
						}

						LineCurve lc = new LineCurve(st, cv.PointAtEnd);
						// A segment that fails IsLinear still becomes a chord when getMaxDist
						// against it stays under deviationTol.
						double maxDist = getMaxDist(lc, cv, deviationTol);
						if (maxDist < deviationTol)
						{
							crvs.Add(new LineCurve(st, cv.PointAtEnd));
							st = cv.PointAtEnd;
							continue;
						}
						else if (cv.IsArc(deviationTol))
						{
							arc = new Arc(st, cv.PointAt(cv.Domain.Mid), cv.PointAtEnd);
							if (!double.IsNaN(maxArcRadius) && arc.Radius > maxArcRadius)
							{
								PolyCurve limitPc = convertNurbToPolyArc(cv, deviationTol, maxArcRadius);
								for (int j = 0; j < limitPc.SegmentCount; j++)
									crvs.Add(limitPc.SegmentCurve(j));
							}
							else
								crvs.Add(new ArcCurve(arc));
							st = cv.PointAtEnd;
							continue;
						}
						PolyCurve recurPc = new PolyCurve();
						// Segments that are neither straight nor arcs are split recursively; st
						// then moves to wherever that output ends.
						recursiveNurbToPolyArc(cv, recurPc, deviationTol, angTol, cv.Domain.Min, cv.Domain.Max, st, cv.PointAtEnd, maxArcRadius, shortLength);
						for (int j = 0; j < recurPc.SegmentCount; j++)
							crvs.Add(recurPc.SegmentCurve(j));
						st = recurPc.PointAtEnd;
					}
					Curve[] joinedCrvs = Curve.JoinCurves(crvs, deviationTol);
					if (joinedCrvs == null || joinedCrvs.Length < 1)
						return null;
					return joinedCrvs[0];
				}
				double length = curve.GetLength();
				// RhinoCommon's ToArcsAndLines is tried first; the recursive splitter runs only if
				// that gives nothing valid.
				pc2 = curve.ToArcsAndLines(deviationTol, angTol, shortLength, length);
				if (pc2 != null && pc2.IsValid)
					return pc2;
				pc2 = new PolyCurve();
				if (curve.IsClosed)
				{
					// For a closed curve, recursion runs from start back to start, and SetEndPoint
					// then forces the result to close.
					recursiveNurbToPolyArc(curve, pc2, deviationTol, angTol, curve.Domain.Min, curve.Domain.Max, start, start, maxArcRadius, shortLength);
					if (!pc2.IsClosed)
						pc2.SetEndPoint(pc2.PointAtStart);
				}
				else
				{
					recursiveNurbToPolyArc(curve, pc2, deviationTol, angTol, curve.Domain.Min, curve.Domain.Max, start, curve.PointAtEnd, maxArcRadius, shortLength);
					// If recursion appended nothing, one three-point arc through the curve's
					// start, parameter middle and end stands in for the whole curve.
					if (pc2.SegmentCount == 0)
					{
						arc = new Arc(curve.PointAtStart, curve.PointAt(curve.Domain.Mid), curve.PointAtEnd);
						if (!double.IsNaN(maxArcRadius) && arc.Radius > maxArcRadius)
						{
							PolyCurve recurPc = convertNurbToPolyArc(curve, deviationTol, maxArcRadius);
							for (int j = 0; j < recurPc.SegmentCount; j++)
								pc2.Append(recurPc.SegmentCurve(j));
						}
						else
							pc2.Append(arc);
					}
				}
				return pc2;
			}
		}
		/// <summary>
		/// Appends lines and arcs for the parameter interval [intervalStart, intervalEnd] to pc,
		/// from point start to point end. Returns the parameter where its output ends, which is
		/// intervalEnd at every leaf, so a caller can continue the next interval from there. Pieces
		/// are appended left to right, and that order lets a new piece extend pc's last segment.
		/// </summary>
		private static double recursiveNurbToPolyArc(Curve curve, PolyCurve pc, double deviationTol, double angTol, double intervalStart, double intervalEnd, Point3d start, Point3d end, double maxArcRadius, double shortLength)
		{
			// One thousandth of the domain is the step used to probe past kinks and to read
			// tangents on either side.
			double subDomain = curve.Domain.Length / 1000;
			double minLength = 0;
			double intervalMid = (intervalStart + intervalEnd) / 2;
			// First looks for a tangent break (C1 discontinuity) that lies more than subDomain
			// inside the interval.
			if(curve.GetNextDiscontinuity(Continuity.C1_continuous, intervalStart + subDomain, intervalEnd, out minLength))
			{
				if(intervalEnd - minLength > subDomain)
				{
					Curve trimCurve = curve.DuplicateCurve().Trim(intervalStart, minLength);
					if (trimCurve != null)
					{
						double trimLength = trimCurve.PointAtStart.DistanceTo(trimCurve.PointAtEnd);
						bool found = true;
						// Moves on to later breaks until the piece from intervalStart has a chord
						// of at least deviationTol. This keeps tiny pieces from being split off.
						while(trimLength < deviationTol)
						{
							if (!curve.GetNextDiscontinuity(Continuity.C1_continuous, minLength + subDomain, intervalEnd, out minLength))
							{
								found = false;
								break;
							}
							trimCurve = curve.DuplicateCurve().Trim(intervalStart, minLength);
							if (trimCurve == null)
							{
								found = false;
								break;
							}
							trimLength = trimCurve.PointAtStart.DistanceTo(trimCurve.PointAtEnd);
						}
						trimCurve = found ? curve.Trim(minLength, intervalEnd) : null;
						double trLength = trimCurve != null ? trimCurve.GetLength() : 0;
						if (found && trLength > deviationTol)
						{
							// Splits at the break only when the tangents just before and after it
							// differ by more than angTol; IsParallelTo returns 1 only for
							// same-direction vectors.
							Vector3d tan1 = curve.TangentAt(minLength - subDomain);
							Vector3d tan2 = curve.TangentAt(minLength + subDomain);
							if (tan1.IsParallelTo(tan2, angTol) != 1)
							{
								Point3d minP = curve.PointAt(minLength);
								// The left side runs first, and the right side starts at the
								// parameter the left side returns.
								minLength = recursiveNurbToPolyArc(curve, pc, deviationTol, angTol, intervalStart, minLength,
									start, minP, maxArcRadius, shortLength);
								return recursiveNurbToPolyArc(curve, pc, deviationTol, angTol, minLength, intervalEnd,
									minP, end, maxArcRadius, shortLength);
							}
						}
					}
				}
			}
			Curve nl = curve.DuplicateCurve();
			// Trims only when the interval differs from the full domain by more than 1e-5.
			if(Math.Abs(intervalStart - nl.Domain.Min) > 0.00001 || Math.Abs(intervalEnd - nl.Domain.Max) > 0.00001)
				nl = nl.Trim(intervalStart, intervalEnd);
			double nlLength = nl.GetLength();
			Point3d mid = curve.PointAt(intervalMid);
			Point3d midPt = mid;
			Arc arc = new Arc(start, midPt, end);
			// Pieces shorter than twice shortLength are not split further: a three-point arc is
			// used, or a line when the three points give no valid arc.
			if (nlLength < 2*shortLength)
			{
				if (arc.IsValid)
					AppendArc(pc, arc, deviationTol, maxArcRadius);
				else
					pc.Append(new Line(start, end));
				return intervalEnd;
			}
			// On a closed curve these chord tests are skipped, so its pieces come only from the
			// arc tests or further splitting.
			if (!curve.IsClosed)
			{
				Line ln = new Line(start, end);
				if (nl.IsLinear(deviationTol))
				{
					if (pc.SegmentCount > 0)
					{
						Curve cLast = pc.SegmentCurve(pc.SegmentCount - 1);
						if (cLast.IsLinear(deviationTol))
						{
							Line l2 = new Line(cLast.PointAtStart, end);
							// When the previous piece is also straight and start lies on the line
							// through its start and end, that piece is stretched to end instead of
							// adding a collinear line.
							if (start.DistanceTo(l2.ClosestPoint(start, true)) < deviationTol)
							{
								if (pc.SetEndPoint(end))
									ln = Line.Unset;
							}
						}
					}
					if (ln.IsValid)
						pc.Append(new LineCurve(ln));
					return intervalEnd;
				}
				LineCurve lc = new LineCurve(ln);
				double maxD = getMaxDist(lc, nl, deviationTol);
				if (maxD < deviationTol)
				{
					pc.Append(ln);
					return intervalEnd;
				}
			}
			Arc arc2 = Arc.Unset;
			// Intervals shorter than 2*subDomain are forced through the arc branch so that
			// recursion stops.
			if (TryGetArc(nl, deviationTol, out arc2) || intervalEnd - intervalStart < 2 * subDomain)
			{
				if (pc.SegmentCount > 0)
				{
					Curve cLast = pc.SegmentCurve(pc.SegmentCount - 1);
					Arc arc3;
					if (cLast.TryGetArc(out arc3, deviationTol))
					{
						// An arc sharing its center with the previous arc, within tolerance,
						// extends that arc instead of adding a new one.
						if (arc3.Center.DistanceTo(arc.Center) < deviationTol)
						{
							if (pc.SetEndPoint(end))
							{
								arc = Arc.Unset;
								return intervalEnd;
							}
						}
					}
				}
				if (arc.IsValid)
				{
					AppendArc(pc, arc, deviationTol, maxArcRadius);
					return intervalEnd;
				}
			}
			Vector3d tan3 = arc.TangentAt(arc.StartAngle);
			Vector3d tan4 = arc.TangentAt(arc.EndAngle);
			// A three-point arc still qualifies when its end tangents match the piece's end
			// tangents within angTol and its deviation stays under deviationTol.
			if (tan3.IsParallelTo(nl.TangentAtStart, angTol) == 1 && tan4.IsParallelTo(nl.TangentAtEnd, angTol) == 1)
			{

				double maxD = getMaxDist(new ArcCurve(arc), nl, deviationTol);
				if (maxD < deviationTol)
				{
					if (pc.SegmentCount > 0)
					{
						Curve cLast = pc.SegmentCurve(pc.SegmentCount - 1);
						Arc arc3 = Arc.Unset;
						if (cLast.TryGetArc(out arc3, deviationTol))
						{
							if (arc3.Center.DistanceTo(arc.Center) < deviationTol)
							{
								if (pc.SetEndPoint(end))
									arc = Arc.Unset;
							}
						}
					}
					if (arc.IsValid)
					{
						AppendArc(pc, arc, deviationTol, maxArcRadius);
					}
					return intervalEnd;
				}
			}
			// Otherwise bisects at the parameter midpoint; the midpoint's curve position becomes
			// the shared joint of both halves.
			intervalMid = recursiveNurbToPolyArc(curve, pc, deviationTol, angTol, intervalStart, intervalMid,
				start, midPt, maxArcRadius, shortLength);
			return recursiveNurbToPolyArc(curve, pc, deviationTol, angTol, intervalMid, intervalEnd,
				midPt, end, maxArcRadius, shortLength);
		}

		private static void AppendArc(PolyCurve pc, Arc arc, double deviationTol, double maxArcRadius)
		{
			// NaN disables the radius limit; a larger arc is replaced by the segments of the
			// three-argument convertNurbToPolyArc overload.
			if (!double.IsNaN(maxArcRadius) && arc.Radius > maxArcRadius)
			{
				PolyCurve recurPc = convertNurbToPolyArc(new ArcCurve(arc), deviationTol, maxArcRadius);
				for (int j = 0; j < recurPc.SegmentCount; j++)
					pc.Append(recurPc.SegmentCurve(j));
			}
			else
				pc.Append(arc);
		}

		/// <summary>
		/// Drops segments not longer than minLength and closes each gap this leaves by extending
		/// and intersecting the neighboring segments, wrapping from last to first. Returns null
		/// when no segment was dropped, fewer than three remain, or an exception occurs. Returns
		/// the input unchanged if a gap cannot be closed.
		/// </summary>
		internal static PolyCurve removePlanarPolyCurveShortSegments(PolyCurve pc, double minLength, double tol)
		{
			try
			{
				List<Curve> crvs = new List<Curve>();
				for (int i = 0; i < pc.SegmentCount; i++)
				{
					Curve crv = pc.SegmentCurve(i);
					if (crv == null)
						continue;
					double length = LengthApproximate(crv, tol);
					if (length > minLength)
						crvs.Add(crv);
				}
				if (crvs.Count < 3 || crvs.Count == pc.SegmentCount)
					return null;
				// A gap counts only above a tenth of tol.
				double tol2 = tol / 10;
				// Starting from the last kept curve makes the first comparison the wrap-around
				// joint with the first curve.
				Curve crvA = crvs[crvs.Count - 1];
				for (int i = 0; i < crvs.Count; i++)
				{
					Curve crvB = crvs[i];
					if(crvA.PointAtEnd.DistanceTo(crvB.PointAtStart) > tol2)
					{
						if(!intersectAndTrim(ref crvA, ref crvB, tol, minLength))
							return pc;
						if(crvA != null)
							crvs[i == 0 ? crvs.Count - 1: i - 1] = crvA;
						if(crvB != null) crvs[i] = crvB;
					}
					crvA = crvB;
				}
				Curve crvC = crvs[0];
				// The closing joint is checked again, because trimming in the loop may have moved
				// the last curve's end.
				if(crvA.PointAtEnd.DistanceTo(crvC.PointAtStart) > tol2)
				{
					if (!intersectAndTrim(ref crvA, ref crvC, tol, minLength))
						return pc;
					crvs[crvs.Count - 1] = crvA;
					crvs[0] = crvC;
				}
				PolyCurve pc2 = new PolyCurve();
				foreach (Curve crv in crvs)
					pc2.Append(crv);
				if (pc.IsClosed)
				{
					if (!pc2.IsClosed)
					{
						// A closed input stays closed when the rebuilt curve can be closed within
						// tol.
						if (pc2.IsClosable(tol))
						{
							pc2.MakeClosed(tol);
						}
					}
				}
				return pc2;
			}
			catch { }
			return null;
		}

		/// <summary>
		/// Builds a radius-sized arc tangent to the corner legs pt1→pt2 and pt2→pt3 in the XY
		/// plane. Example: pt1 (0,0), pt2 (10,0), pt3 (10,10), radius 2 give center (8,2) and
		/// tangent points (8,0) and (10,2).
		/// </summary>
		internal static Arc FilletAngle(Point2d pt1, Point2d pt2, Point2d pt3, double radius)
		{
			Vector3d vec12 = new Vector3d(pt2.X - pt1.X, pt2.Y - pt1.Y, 0);
			Vector3d vec23 = new Vector3d(pt3.X - pt2.X, pt3.Y - pt2.Y, 0);
			vec12.Unitize();
			vec23.Unitize();
			Vector3d vec3d = Vector3d.CrossProduct(vec12, vec23);
			// Crossing with the turn normal rotates each leg direction 90° toward the inside of
			// the corner, for both left and right turns.
			Vector3d vecNeg = Vector3d.CrossProduct(vec3d, vec12);
			Vector3d vecPos = Vector3d.CrossProduct(vec3d, vec23);
			vecNeg.Unitize();
			vecPos.Unitize();
			vecNeg = vecNeg * radius;
			vecPos = vecPos * radius;
			Line line1 = new Line(new Point3d(pt1.X + vecNeg.X, pt1.Y + vecNeg.Y, 0), vec12);
			Line line2 = new Line(new Point3d(pt2.X + vecPos.X, pt2.Y + vecPos.Y, 0), vec23);
			double t1 = 0;
			double t2 = 0;
			// Each leg is offset inward by radius; the crossing of the two offset lines is the
			// fillet center.
			Intersection.LineLine(line1, line2, out t1, out t2);
			Point3d mid = line1.PointAt(t1);
			// Moving back from the center by the offsets gives the tangent point on each leg.
			Point3d p1 = new Point3d(mid.X - vecNeg.X, mid.Y - vecNeg.Y, 0);
			Point3d p2 = new Point3d(mid.X - vecPos.X, mid.Y - vecPos.Y, 0);
			Vector3d m1 = p1 - mid;
			Vector3d m2 = p2 - mid;
			// The plane's X axis points at the first tangent point, so the arc starts there and
			// sweeps toward the second.
			Plane plane = new Plane(mid, m1, m2);
			double angle = BasicOpenNurbs.calcAngleBetweenVectors(m2, m1);
			Arc arc = new Arc(new Circle(plane, radius), angle);
			return arc;
		}
		/// <summary>
		/// Smoothly extends previous at its end and current at its start, intersects them and trims
		/// both to the crossing. Tries a second, longer extension before giving up and returning
		/// false.
		/// </summary>
		private static bool intersectAndTrim(ref Curve previous, ref Curve current, double tol, double extensionLength)
		{
			previous = previous.Extend(CurveEnd.End, extensionLength, CurveExtensionStyle.Smooth);
			current = current.Extend(CurveEnd.Start, extensionLength, CurveExtensionStyle.Smooth);
			if (previous == null || current == null)
				return false;
			CurveIntersections ci = Intersection.CurveCurve(previous, current, tol, tol);
			if (ci == null || ci.Count == 0)
			{
				previous = previous.Extend(CurveEnd.End, extensionLength, CurveExtensionStyle.Smooth);
				current = current.Extend(CurveEnd.Start, extensionLength, CurveExtensionStyle.Smooth);
				if (previous == null || current == null)
					return false;
				ci = Intersection.CurveCurve(previous, current, tol, tol);
			}
			if (ci == null || ci.Count == 0)
				return false;
			// Picks the intersection earliest along current, so current keeps as much of its
			// length as possible.
			IntersectionEvent evt = ci.OrderBy(x => x.ParameterB).First();
			previous = previous.Trim(previous.Domain.Min, evt.ParameterA);
			current = current.Trim(evt.ParameterB, current.Domain.Max);
			return true;
		}
		#endregion
	}
}
