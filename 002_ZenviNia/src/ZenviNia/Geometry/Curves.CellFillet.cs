/*
 * Turns a loop of boundary curves into a closed planar outline that is inset and optionally
 * rounded, and optionally into a face or a thickened solid. The private cellFillet fits a plane to
 * every curve endpoint and projects the curves onto it. It drops short curves, chains the rest in
 * one direction and, when rounding, merges tangent neighbours. It then builds a corner polygon to
 * get the cell's area and centroid. cellFilletCalc offsets each curve toward that centroid and
 * links neighbours through filletCurves, which trims two curves at their crossing and joins them
 * directly or through an arc; area checks against πr² reject cells too small for the radius.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Collections;
using Rhino.Runtime;
using ZenviNia.Geometry;

namespace ZenviNia.Geometry
{
	internal static partial class Curves
	{
		internal partial class CellFillet
		{
			/// <summary>
			/// Splits a polyline-like curve into one LineCurve per consecutive vertex pair, or a
			/// PolyCurve into its exploded pieces; any other curve gives an empty list, and null
			/// gives null. A polyline of 4 vertices yields 3 lines.
			/// </summary>
			private static List<Curve> polySegments(Curve curve)
			{
				if (null == curve)
					return null;
				List<Curve> crvs = new List<Curve>();
				if(curve.IsPolyline())
				{
					Polyline pl = new Polyline();
					if(curve.TryGetPolyline(out pl))
					{
						for (int i = 1; i < pl.Count; i++)
							crvs.Add(new LineCurve(pl[i - 1], pl[i]));
					}
				}
				else if (curve is PolyCurve)
				{
					PolyCurve pc = curve as PolyCurve ;
					if (null != pc)
					{
						crvs.AddRange(pc.Explode());
					}
				}
				return crvs;
			}
			/// <summary>
			/// Curve-returning entry point; norm and ptC start unset, and the values the worker
			/// writes into them are discarded here.
			/// </summary>
			internal static Curve cellFillet(List<Curve> crvs, double offset, double radius, double tol, double lenTol, double angTol)
			{
				Vector3d norm = Vector3d.Unset;
				Point3d ptC = Point3d.Unset;
				return cellFillet(crvs, offset, radius, tol, ref norm, ref ptC, lenTol, angTol);
			}
			/// <summary>
			/// Returns the closed outline or null on any failure; on success norm holds the fitted
			/// plane's normal and ptC the centroid of the corner polygon, which the Brep overload
			/// uses for extrusion.
			/// </summary>
			private static Curve cellFillet(List<Curve> crvs, double offset, double radius, double tol, ref Vector3d norm, ref Point3d ptC, double lengthTol, double angTol)
			{
				if (crvs.Count < 2)
					return null;
				Curve rc = null;
				Plane pl;
				Plane plCrv = new Plane();
				// Two endpoints per curve feed the plane fit, so every curve weighs equally
				// whatever its length.
				List<Point3d> points = new List<Point3d>(crvs.Count * 2);
				for (int i = 0; i < crvs.Count; i++)
				{
					points.Add(crvs[i].PointAtStart);
					points.Add(crvs[i].PointAtEnd);
				}
				int j;

				Plane.FitPlaneToPoints(points, out pl);

				Transform tform = Transform.PlanarProjection(pl);
				List<Curve> SC = new List<Curve>();
				double length = 0;
				// Curves no longer than dMinSeg are dropped. With offset 1 and radius 2 this is
				// min(0.25, 2) = 0.25; a positive lengthTol replaces it outright.
				double dMinSeg = Math.Min(offset / 4, radius);
				if (lengthTol > 0)
					dMinSeg = lengthTol;
				// Finds the first curve long enough to keep and seeds SC with it, so later curves
				// have an end to orient against; if none qualifies, SC stays empty.
				for (j = 0; j < crvs.Count; j++)
				{
					Curve dup = crvs[j].DuplicateCurve();
					length = dup.GetLength();
					if (length > dMinSeg)
					{
						// Linear curves are flattened by projecting only their endpoints; a planar
						// curve whose plane lies on the fitted plane with a parallel or
						// antiparallel normal is kept unchanged; anything else is projected, and
						// if it cannot be made deformable it becomes a line between its projected
						// ends.
						if (dup.IsLinear(tol))
							SC.Add(new LineCurve(pl.ClosestPoint(dup.PointAtStart), pl.ClosestPoint(dup.PointAtEnd)));
						else
						{
							bool transform = true;
							if(dup.TryGetPlane(out plCrv))
							{
								if (pl.ClosestPoint(plCrv.Origin).DistanceTo(plCrv.Origin) < tol)
								{
									Vector3d vcz = pl.ZAxis;
									if (vcz.IsParallelTo(plCrv.ZAxis, angTol) != 0)
                                    {
										SC.Add(dup);
										transform = false;
                                    }
								}
							}
							if(transform)
							{
								if (!dup.IsDeformable)
								{
									if (!dup.MakeDeformable())
									{
										Point3d pt1 = dup.PointAtStart, pt2 = dup.PointAtEnd;
										pt1.Transform(tform);
										pt2.Transform(tform);
										dup = new LineCurve(pt1, pt2);
									}
									else
										dup.Transform(tform);
								}
								else
									dup.Transform(tform);
								SC.Add(dup);
							}
						}
						// Orients the seed so its end faces the next input curve: if its start is
						// closer to either endpoint of that curve than its end is, it is reversed.
						// The modulo lets the last curve look at the first.
						Point3d pt0 = SC[0].PointAtStart, pt0B = SC[0].PointAtEnd, pt1A = crvs[(j + 1) % crvs.Count].PointAtStart, pt1B = crvs[(j + 1) % crvs.Count].PointAtEnd;
						if (Math.Min(pt0.DistanceTo(pt1A), pt0.DistanceTo(pt1B)) < Math.Min(pt0B.DistanceTo(pt1A), pt0B.DistanceTo(pt1B)))
							SC[0].Reverse();
						break;
					}
				}
				// k indexes the last curve added to SC and advances only when a curve is kept, so
				// skipped short pieces do not break the chaining.
				int k = 0;
				j++;
				while (j < crvs.Count)
				{
					Curve dup = crvs[j].DuplicateCurve();
					length = dup.GetLength();
					if (length < dMinSeg)
					{
					}
					else
					{
						// Reverses dup when its end is nearer the chain's current end than its
						// start is, so every kept curve runs the same way around the loop.
						if (dup.PointAtEnd.DistanceTo(SC[k].PointAtEnd) < dup.PointAtStart.DistanceTo(SC[k].PointAtEnd))
							dup.Reverse();
						if (dup.IsLinear(tol))
							SC.Add(new LineCurve(pl.ClosestPoint(dup.PointAtStart), pl.ClosestPoint(dup.PointAtEnd)));
						else
						{
							bool transform = true;
							if (dup.TryGetPlane(out plCrv))
							{
								if (pl.ClosestPoint(plCrv.Origin).DistanceTo(plCrv.Origin) < tol)
								{
									Vector3d vcz = pl.ZAxis;
									if (vcz.IsParallelTo(plCrv.ZAxis, angTol) != 0)
									{
										SC.Add(dup);
										transform = false;
									}
								}
							}
							if (transform)
							{
								if (!dup.IsDeformable)
								{
									if (!dup.MakeDeformable())
									{
										Point3d pt1 = dup.PointAtStart, pt2 = dup.PointAtEnd;
										pt1.Transform(tform);
										pt2.Transform(tform);
										dup = new LineCurve(pt1, pt2);
									}
									else
										dup.Transform(tform);
								}
								else
									dup.Transform(tform);

								SC.Add(dup);
							}
						}
						k++;
					}
					j++;
				}
				norm = pl.ZAxis;
				Brep[] breps = null;
				// With neither offset nor rounding the projected pieces are only joined, and the
				// first join result is returned only if it is closed.
				if (offset <= 0 && radius == 0)
				{
					Curve[] crvsJoin = Curve.JoinCurves(SC, tol);
					if (crvsJoin[0].IsClosed)
						return crvsJoin[0];
					else
						return null;
				}
				if (SC.Count < 2)
					return null;
				List<Point3d> poly = new List<Point3d>();
				if (radius > 0)
				{ // join tangent segments
					List<Curve> lineList = SC;
					SC = new List<Curve>();
					int ilast = lineList.Count - 1;
					Curve cInitial = lineList[0];
					for (j = 0; j < ilast; j++)
					{
						cInitial = lineList[j];
						Curve cNext = lineList[j + 1];
						while (cNext.TangentAt(cNext.Domain.Min).IsParallelTo(cInitial.TangentAt(cInitial.Domain.Max), angTol) != 0)
						{
							Curve[] cReturn = Curve.JoinCurves(new CurveList(new Curve[] { cInitial, cNext }), tol);
							if (cReturn.GetUpperBound(0) >= 0)
							{
								cInitial = cReturn[0];
								j++;
								if (j < ilast)
									cNext = lineList[j + 1];
								else
									break;
							}
							else
								break;
						}
						poly.Add(cInitial.PointAtStart);
						SC.Add(cInitial);
					}
					// j equals ilast only when the last curve was not absorbed by a merge, in
					// which case it is appended alone.
					if (j <= ilast)
					{
						SC.Add(lineList[ilast]);
						poly.Add(lineList[ilast].PointAtStart);
					}
					ilast = SC.Count - 1;
					cInitial = SC[0];
					Curve cLast = SC[ilast];
					// The loop also wraps: if the last curve flows tangentially into the first,
					// using the default angle tolerance rather than angTol, the two are joined
					// into the first slot and the first corner moves to the joined curve's start.
					if (cLast.TangentAt(cLast.Domain.Max).IsParallelTo(cInitial.TangentAt(cInitial.Domain.Min)) != 0)
					{
						Curve[] cReturn = Curve.JoinCurves(new CurveList(new Curve[] { cLast, cInitial }), tol);
						if (cReturn.Length > 0)
						{
							SC.RemoveAt(ilast);
							if (SC.Count == 0)
								SC.Add(cReturn[0]);
							else
								SC[0] = cReturn[0];
							poly[0] = cReturn[0].PointAtStart;
						}
					}
					poly.Add(poly[0]);
				}
				else
				{
					// Without rounding the polygon is the first start followed by every curve's
					// end, so for a continuous chain poly[i] with i ≥ 1 is the corner leading into
					// SC[i].
					poly.Add(SC[0].PointAtStart);
					for (j = 0; j < SC.Count; j++)
						poly.Add(SC[j].PointAtEnd);
				}
				if (SC.Count < 2)
					return null;
				double totalArea = 0;
				// The polygon must be closed for CreatePlanarBreps to give a face.
				if (poly[0].DistanceTo(poly[poly.Count - 1]) > tol)
					poly.Add(poly[0]);
				Polyline pline = new Polyline(poly);
				// A face from the corner polygon gives an approximate cell area and the centroid
				// that later decides which side counts as inward for offsets.
				breps = Brep.CreatePlanarBreps(new PolylineCurve(pline), tol);
				if (breps == null)
				{
                    return null;
				}
				else if (breps.GetUpperBound(0) >= 0)
				{
					AreaMassProperties mp = AreaMassProperties.Compute(breps[0]);
					ptC = mp.Centroid;
					Double area = Math.Abs(mp.Area);
					// A negative radius skips every size check and asks for a smooth interpolated
					// outline.
					if (radius < 0) 
						rc = cellFilletCalc(SC, poly, offset, radius, ptC, norm, tol, pl, dMinSeg, angTol);
					else
					{
						totalArea = Math.PI * radius * radius;
						// Radius 0 means sharp corners, and the cell must hold at least a circle
						// whose radius is the offset.
						if (radius == 0)
						{
							totalArea = Math.PI * offset * offset;
							if (area < totalArea)
								return null;
							totalArea = 0;
							rc = cellFilletCalc(SC, poly, offset, 0, ptC, norm, tol, pl, dMinSeg, angTol);
						}
						else
						{
							// Example: radius 2 gives πr² ≈ 12.57. Area 10 is rejected. Area 20,
							// which is below 25.13, first gets a sharp offset outline whose area
							// must still reach 12.57. Area 30 goes straight to filleting.
							if (area < totalArea)
								return null;
							else if (area < 2 * totalArea)
							{
								rc = cellFilletCalc(SC, poly, offset, 0, ptC, norm, tol, pl, dMinSeg, angTol);
								if (!rc.IsClosed)
									return null;
								AreaMassProperties mpRC = AreaMassProperties.Compute(rc);
								area = Math.Abs(mpRC.Area);
								if (area < totalArea)
									return null;
							}
							rc = cellFilletCalc(SC, poly, offset, radius, ptC, norm, tol, pl, dMinSeg, angTol);
						}
					}
					if (rc == null)
						return null;
					else if (rc.IsClosed == false)
					{
						return null;
					}
					else if (radius > 0)
					{
						// The rounded result must itself enclose at least πr², since filleting and
						// offsetting shrink the cell.
						AreaMassProperties mpRC = AreaMassProperties.Compute(rc);
						if (mpRC == null)
						{
							if (rc.IsValid)
								return null;
							else
								return null;
						}
						double areaFillet = Math.Abs(mpRC.Area);
						if (areaFillet < totalArea)
							return null;
					}
					return rc;
				}
				else
					return null;
			}
			/// <summary>
			/// Returns a planar face from the outline, or, with nonzero thckSolid, a capped
			/// extrusion along the fitted normal, flipped if it faces inward. The solid is moved
			/// back by half its thickness so it is centred on the cell plane: with thckSolid 4 it
			/// spans −2 to +2 along the normal.
			/// </summary>
			internal static Brep cellFillet(List<Curve> crvs, double offset, double radius, double tol, double thckSolid, double lenTol, double angTol)
			{
				Vector3d norm = Vector3d.Unset;
				Point3d ptC = Point3d.Unset;
				Curve rc = cellFillet(crvs, offset, radius, tol,ref norm, ref ptC, lenTol, angTol);
				if(null == rc)
					return null;
				Brep[] breps = Rhino.Geometry.Brep.CreatePlanarBreps(rc, tol);
				if (breps != null)
				{
					if (thckSolid == 0)
						return breps[0];
					else
					{
						Vector3d vector = new Vector3d(norm.X, norm.Y, norm.Z);
						vector.Unitize();
						vector *= thckSolid;
						Surface extrusionSrf = Surface.CreateExtrusion(rc, vector);
						Brep rc1 = Brep.CreateFromSurface(extrusionSrf);
						rc1 = rc1.CapPlanarHoles(tol);
						if (rc1.SolidOrientation == Rhino.Geometry.BrepSolidOrientation.Inward)
							rc1.Flip();
						vector *= -0.5;
						Transform move = Transform.Translation(vector);
						rc1.Transform(move);
						return rc1;
					}
				}
				else return null;
			}
			/// <summary>
			/// Builds the outline from the chained curves by offsetting them toward ptC. It then
			/// either interpolates through their midpoints (negative radius) or links them pairwise
			/// with trimmed corners or arcs; points[i] serves as the hint for which crossing of
			/// curve i with its predecessor to keep.
			/// </summary>
			private static Curve cellFilletCalc(List<Curve> crvs, List<Point3d> points, double dOffset, double radius, Point3d ptC, Vector3d norm, double tol, Plane pl, double lenTol, double angTol)
			{
				int imax, i;
				int nCurvs = crvs.Count;
				List<Curve> C = new List<Curve>();
				if (dOffset <= 0)
					C.AddRange(crvs);
                else
                {
					Curve[] offsets = new Curve[0];
					for (i = 0; i < nCurvs; ++i)
					{
						// ptC picks the offset side, so each piece moves toward the centroid; only
						// the first result piece is used, and a curve whose offset fails is left
						// out of C.
						offsets = crvs[i].Offset(ptC, norm, dOffset, tol, CurveOffsetCornerStyle.None);
						imax = offsets == null ? -1 : offsets.GetUpperBound(0);
						if (imax >= 0)
						{
							Curve offSeg = offsets[0];
							// Offset results are rebuilt as exact lines, or as three-point arcs
							// through start, mid-domain point and end, when they match within tol;
							// a general curve gets the arc only when the two lengths agree within
							// tol.
							if (offSeg.IsLinear(tol))
								C.Add(new LineCurve(offSeg.PointAtStart, offSeg.PointAtEnd));
							else if (offSeg.IsArc(tol))
								C.Add(new ArcCurve(new Arc(offSeg.PointAtStart, offSeg.PointAt(offSeg.Domain.Mid), offSeg.PointAtEnd)));
							else
							{
								ArcCurve crv = new ArcCurve(new Arc(offSeg.PointAtStart, offSeg.PointAt(offSeg.Domain.Mid), offSeg.PointAtEnd));
								if (Math.Abs(offSeg.GetLength() - crv.GetLength()) < tol)
									C.Add(crv);
								else
								{
									C.Add(offSeg);
								}
							}
						}
					}
                }
				Curve rc = null;
				if (radius < 0)
				{
					// A closed degree-3 curve through each curve's midpoint, with the first point
					// repeated at the end and the first curve's mid tangent used at both ends so
					// start and end tangents agree.
					Curve ci = C[0];
					Point3d pt = ci.PointAt(ci.Domain.Mid);
					Vector3d tng = ci.TangentAt(ci.Domain.Mid);
					List<Point3d> pts = new List<Point3d>(C.Count);
					pts.Add(pt);
					for (i = 1; i < C.Count; ++i)
					{
						ci = C[i];
						pt = ci.PointAt(ci.Domain.Mid);
						pts.Add(pt);
					}
					pts.Add(pts[0]);
					return Curve.CreateInterpolatedCurve(pts, 3, CurveKnotStyle.Chord, tng, tng);
				}
				else
				{ // extend until filleting requires both existing curves to be trimmed
					// Searches for the first pair (i, lastEx) that can be linked, after which rc
					// holds C[i] joined to C[lastEx]. Extending by dOffset lets neighbours whose
					// offsets no longer reach each other cross again; when Extend gives null the
					// unextended curve is used.
					bool linked = false;
					int lastEx = 0;
					nCurvs = C.Count;
					for (i = 0; i < nCurvs - 1 && !linked; i++)
					{
						rc = (Curve)C[i];
						rc = rc.Extend(CurveEnd.End, dOffset, CurveExtensionStyle.Smooth) ?? (Curve)C[i];
						if (rc.IsLinear())
							rc = new LineCurve(rc.PointAtStart, rc.PointAtEnd);
						// On success the break skips the increment, so lastEx names the curve just
						// linked.
						for (lastEx = i + 1; lastEx < nCurvs && !linked; lastEx++)
						{
							Curve cx = (Curve)C[lastEx];
							cx = cx.Extend(CurveEnd.Both, dOffset, CurveExtensionStyle.Smooth) ?? (Curve)C[lastEx];
							if (cx.IsLinear())
								cx = new LineCurve(cx.PointAtStart, cx.PointAtEnd);
							if (filletCurves(ref rc, cx, radius, points[lastEx], tol))
							{
								linked = true;
								break;
							}
						}
						if (linked)
						{
							break;
						}
					}
					// Each remaining curve is filleted onto the growing chain in order; a false
					// return is ignored, and the loop stops as soon as the chain crosses itself.
					for (i = lastEx+1; i < nCurvs; ++i)
					{
						Curve ci = (Curve)C[i];
						ci = ci.Extend(CurveEnd.Both, dOffset, CurveExtensionStyle.Smooth) ?? (Curve)C[i];
						if (ci.IsLinear())
							ci = new LineCurve(ci.PointAtStart, ci.PointAtEnd);
						filletCurves(ref rc, ci, radius, points[i], tol);
						CurveIntersections cself = Intersection.CurveSelf(rc, tol);
						if (cself.Count > 0)
						{
							break;
						}
					}
					// Extends the chain's open end in a straight line before filletCurveClose
					// closes it with the same radius and plane.
					if (dOffset > 0)
					{
						Curve rc1 = rc.Extend(CurveEnd.End, dOffset, CurveExtensionStyle.Line);
						if (null != rc1)
							rc = rc1;
					}
					filletCurveClose(ref rc, radius, tol, ptC, pl);
					return rc;
				}
			}
			/// <summary>
			/// Links c1's end to c2's start by finding their crossing nearest ptNear, trimming both
			/// there and joining them directly (radius 0) or through an arc of the given radius; on
			/// success c1 holds the joined curve.
			/// </summary>
			private static bool filletCurves(ref Curve c1, Curve c2, double radius, Point3d ptNear, double tol)
			{
				Point3d pt1Near = Point3d.Unset;
				double d1 = double.MaxValue;
				Plane circlePlane = new Plane();
				// Points closer than 2.1·tol count as one location, both for crossing events and
				// for matching arc ends.
				double gap = 2.1 * tol; //distance below which intersections are dealt with
				Point3d ptInt = ptNear;
				double c1End = 0, c2End = 0;
				double t1 = 0, t2 = 0;
				CurveIntersections ccx = Intersection.CurveCurve(c1, c2, tol, tol);
				if (ccx.Count > 0)
				{
					for (int j = 0; j < ccx.Count; j++)
					{
						IntersectionEvent ce = ccx[j];
						Point3d pt1 = ce.PointA;
                        Point3d pt2 = ce.PointB;
						// Keeps the event nearest ptNear. d1 starts at MaxValue, so the first
						// event is always taken and pt1Near is set whenever a crossing exists. An
						// overlap event, whose A and B points lie further apart than gap, is
						// reduced to their midpoint.
						if (pt1.DistanceTo(ptNear) < d1)
						{
							d1 = pt1.DistanceTo(ptNear);
							if (pt1.DistanceTo(pt2) < gap)
							{
								pt1Near = pt1;
								ptInt = pt1Near;
							}
							else
							{
								ptInt = new Point3d((pt1.X + pt2.X) / 2, (pt1.Y + pt2.Y) / 2, (pt1.Z + pt2.Z) / 2);
								pt1Near = ptInt;
							}

						}
					}
					c1.ClosestPoint(pt1Near, out t1);
					c2.ClosestPoint(pt1Near, out t2);
					// For a fillet, a crossing in c1's first half and c2's second half is not cut
					// at; the fillet search starts from c1's end and c2's start instead. Otherwise
					// c1 keeps its part before the crossing and c2 its part after it.
					if (radius > 0 && c1.Domain.Mid > t1 && c2.Domain.Mid < t2)
					{
						t1 = c1.Domain.Max;
						t2 = c2.Domain.Min;
					}
					else
					{
						c1 = c1.Trim(c1.Domain.Min, t1);
						c2 = c2.Trim(t2, c2.Domain.Max);
					}
				}
				else
				{
					// Without a crossing a sharp corner cannot form, so radius 0 fails, while a
					// fillet is still tried from the curve ends.
					if (radius == 0)
						return false;
					else
					{
						t1 = c1.Domain.Max;
						t2 = c2.Domain.Min;
					}
				}
				c1End = t1;
				c2End = t2;
				if (radius == 0)
				{
					// True is returned even when the join yields nothing, leaving c1 trimmed but
					// unjoined.
					Curve[] cjoin = Curve.JoinCurves(new CurveList(new Curve[] { c1, c2 }), gap);
					if(cjoin.GetUpperBound(0) >= 0)
						c1 = cjoin[0];
					return true;
				}
				else
				{
					Vector3d vt1 = c1.TangentAt(t1);
					Vector3d vt2 = c2.TangentAt(t2);
					// vt1 points back along c1 and vt2 forward along c2 from the chosen
					// parameters.
					vt1.Reverse();
					vt1.Unitize();
					vt2.Unitize();
					// Only when no crossing was found are seed parameters taken 1.5·radius from
					// ptNear along those directions: radius 2 gives points 3 units back toward c1
					// and 3 units ahead toward c2.
					if (pt1Near == Point3d.Unset)
					{
						ptInt = ptNear + vt1 * radius * 1.5;
						c1.ClosestPoint(ptInt, out t1);
						ptInt = ptNear + vt2 * radius * 1.5;
						c2.ClosestPoint(ptInt, out t2);
					}
					if (Curve.GetFilletPoints(c1, c2, radius, t1, t2, out c1End, out c2End, out circlePlane))// Determine/Impose filleting
					{
						c1 = c1.Trim(c1.Domain.Min, c1End);
						c2 = c2.Trim(c2End, c2.Domain.Max);
						Point3d pt1 = c1.PointAt(c1End);
						Point3d pt2 = c2.PointAt(c2End);
						vt1 = pt1 - circlePlane.Origin;
						vt2 = pt2 - circlePlane.Origin;
						vt1.Unitize();
						vt2.Unitize();
						// The dot product of the unit radius vectors is the cosine of the arc's
						// sweep; perpendicular lines give vectors 90° apart and a quarter arc.
						double dAngle = Math.Acos(Vector3d.Multiply(vt1, vt2));
						// The arc sweeps dAngle from the plane's X axis; the branches below find
						// which tangent point its start lands on and, if its end misses the other
						// point, rebuild it sweeping the opposite way.
						ArcCurve arcC = new ArcCurve(new Arc(circlePlane, radius, dAngle));
						//Ensure arc is correct orientation/direction, may need flip!
						if (arcC.PointAtStart.DistanceTo(pt1) < gap)
						{
							if (arcC.PointAtEnd.DistanceTo(pt2) > gap)
								arcC = new ArcCurve(new Arc(circlePlane, radius, -dAngle));
						}
						else if (arcC.PointAtStart.DistanceTo(pt2) < gap)
						{
							if (arcC.PointAtEnd.DistanceTo(pt1) > gap)
								arcC = new ArcCurve(new Arc(circlePlane, radius, -dAngle));
						}
						else if (arcC.PointAtEnd.DistanceTo(pt1) < gap)
						{
							if (arcC.PointAtStart.DistanceTo(pt2) > gap)
								arcC = new ArcCurve(new Arc(circlePlane, radius, -dAngle));
						}
						else if (arcC.PointAtEnd.DistanceTo(pt2) < gap)
						{
							if (arcC.PointAtStart.DistanceTo(pt1) > gap)
								arcC = new ArcCurve(new Arc(circlePlane, radius, -dAngle));
						}
						// The join needs c1, arc and c2 to meet within tol; if it fails, c1 stays
						// the trimmed first curve and true is still returned.
						Curve[] cjoin = Curve.JoinCurves(new CurveList(new Curve[] { c1, arcC, c2 }), tol);
						if (cjoin.GetUpperBound(0) >= 0)
							c1 = cjoin[0];
						return true;
					}
					else
						return false;
				}
			}
		}
	}
}
