/*
 * Builds the 3D geometry of an alignment gradient curve from two parts: a horizontal base curve,
 * and vertical profile segments whose 2D curves use distance along the alignment as X and height
 * as Y. STEP, JSON and XML serialization write and read the base curve and an optional end point,
 * and the STEP layout changes with the release. ComputePlane samples a single distance. It takes a
 * plane on the base curve there and adds the height and slope of the matching vertical segment.
 * GenerateCurve passes the work to CurveBuilder, which walks the horizontal and vertical curves
 * together and starts a new PolylineFrame at every break in either; each frame is then fitted to a
 * curve and added to one PolyCurve.
 */
using ZenviNia.Ifc;
using ZenviNia.STEP;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Xml;
using System.Linq;

namespace ZenviNia.Ifc
{
	[Serializable]
	public class IfcGradientCurve : IfcCompositeCurve
	{
		public IfcGradientCurve() : base() { }
		/// <summary>
		/// Copies the base curve and end point into the target database. It then duplicates the
		/// hosting linear element, or failing that the hosting positioning element, with
		/// DuplicateHost set.
		/// </summary>
		internal IfcGradientCurve(DatabaseIfc db, IfcGradientCurve d, DuplicateOptions options) : base(db, d, options) 
		{
			mBaseCurve = db.Factory.Duplicate(d.mBaseCurve) as IfcBoundedCurve;
			mEndPoint = db.Factory.Duplicate(d.mEndPoint) as IfcPlacement;
			IfcLinearElement le = d.FindHost<IfcLinearElement>();
			if (le != null)
				db.Factory.Duplicate(le, new DuplicateOptions(options) { DuplicateHost = true });
			else
			{
				IfcPositioningElement pe = d.FindHost<IfcPositioningElement>();
				if (pe != null)
					db.Factory.Duplicate(pe, new DuplicateOptions(options) { DuplicateHost = true });
			}
		}
		private IfcBoundedCurve mBaseCurve = null;
		public IfcBoundedCurve BaseCurve { get { return mBaseCurve; } set { mBaseCurve = value; } } /* IfcBoundedCurve */
		private IfcPlacement mEndPoint = null;
		public IfcPlacement EndPoint { get { return mEndPoint; } set { mEndPoint = value; } }  /* IfcPlacement */
		/// <summary>
		/// Segments are the vertical profile segments passed to the composite-curve base; baseCurve
		/// is the horizontal geometry they are measured along.
		/// </summary>
		public IfcGradientCurve(IfcBoundedCurve baseCurve, IEnumerable<IfcCurveSegment> segments) : base(segments) { BaseCurve = baseCurve; }
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			obj["BaseCurve"] = BaseCurve.getJson(this, options);
			if (EndPoint != null)
				obj["EndPoint"] = EndPoint.getJson(this, options);
		}
		internal override void parseJSON(JObject json)
		{
			base.parseJSON(json);
			JObject jBaseCurve = json["BaseCurve"] as JObject;
			if (jBaseCurve != null)
				BaseCurve = IfcSerializer.ParseJsonObject<IfcBoundedCurve>(jBaseCurve);
			JObject jEnd = json["EndPoint"] as JObject;
			if (jEnd != null)
				EndPoint = IfcSerializer.ParseJsonObject<IfcPlacement>(jEnd);
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Releases before IFC4X3_RC3 leave out the inherited attributes, and only IFC4X3_RC2
			// writes the segment list after the base curve; ParseStep reads the same order back.
			string ret = (release < ReleaseVersion.IFC4X3_RC3 ? "" : base.BuildStringSTEP(release)) + "," + mBaseCurve.StepId + (release == ReleaseVersion.IFC4X3_RC2 ? ",(" + string.Join(",", Segments.ConvertAll(x => x.StepId.ToString())) + ")" : "");
			return ret + (mEndPoint == null ? ",$" : "," + mEndPoint.StepId);
		}
		internal override void ParseStep(string str, ref int ipos, ReleaseVersion release, int forward, ConcurrentDictionary<int, BaseClassIfc> dict)
		{
			if (release != ReleaseVersion.IFC4X3_RC2)
				base.ParseStep(str, ref ipos, release, forward, dict);
			BaseCurve = dict[ParserSTEP.StripLink(str, ref ipos, forward)] as IfcBoundedCurve;
			if (release == ReleaseVersion.IFC4X3_RC2)
				Segments.AddRange(ParserSTEP.StripListLink(str, ref ipos, forward).ConvertAll(x => dict[x] as IfcCurveSegment));
			// A link not present in dict leaves EndPoint null instead of throwing.
			EndPoint = dict.TryGetValue(ParserSTEP.StripLink(str, ref ipos, forward), out BaseClassIfc endPoint) ? endPoint as IfcPlacement : null;
		}

		internal override void WriteXml(XmlElement node, BaseClassIfc host, Dictionary<string, XmlElement> dUsed)
		{
			base.WriteXml(node, host, dUsed);
			node.AppendChild(BaseCurve.GetXML(node.OwnerDocument, "BaseCurve", this, dUsed));
			if(EndPoint != null)
				node.AppendChild(EndPoint.GetXML(node.OwnerDocument, "EndPoint", this, dUsed));
		}
		internal override void ReadXml(XmlElement node)
		{
			base.ReadXml(node);
			foreach (XmlNode child in node.ChildNodes)
			{
				// Names are compared lower-cased, so element case does not matter, and unknown
				// children are ignored.
				switch (child.Name.ToLower())
				{
					case "basecurve": BaseCurve = IfcSerializer.ParseXml<IfcBoundedCurve>(child as XmlElement); break;
					case "endpoint": EndPoint = IfcSerializer.ParseXml<IfcPlacement>(child as XmlElement); break;
				}
			}
		}
		internal override Rhino.Geometry.Curve GenerateCurve(GeometryGenerateOptions options, IfcProduct.GeometryCache cache)
		{
			// NaN bounds ask CurveBuilder for the whole range, from the first vertical curve to
			// the last.
			List<PolylineFrame> boxes = GenerateSegments(options, double.NaN, double.NaN, cache);
			if (boxes == null || boxes.Count == 0)
				return null;
			double tolA = options.AngleTolerance;
			Rhino.Geometry.PolyCurve plc = new Rhino.Geometry.PolyCurve();
			foreach (PolylineFrame box in boxes)
			{
				Rhino.Geometry.Curve crv = PolylineGeometry.FitPolylineCurve(box, options.Tolerance, options.DeviationTolerance, tolA);
				plc.Append(crv);
			}
			return plc;
		}
		/// <summary>
		/// Returns plane wth x axis as the 2d curve tangent at the x axis = horizontal parameter
		/// </summary>
		internal Rhino.Geometry.Plane ComputePlane(double x, out Rhino.Geometry.Point3d pt, out Rhino.Geometry.Vector3d vTangent, GeometryGenerateOptions options, IfcProduct.GeometryCache cache)
		{
			pt = Rhino.Geometry.Point3d.Unset;
			vTangent = Rhino.Geometry.Vector3d.Unset;
			IfcCurve crv = BaseCurve;
			if (crv != null)
			{
				Rhino.Geometry.Plane p2 = crv.getPlane(x, out pt, out vTangent, options, cache);
				if (!p2.IsValid)
					return Rhino.Geometry.Plane.Unset;
				// Chooses the last vertical segment whose start lies more than the tolerance
				// before x. With starts at 0, 100 and 200, x = 150 picks the one at 100, while x =
				// 100 picks the one at 0 and lands on its end.
				IfcCurveSegment seg1 = Segments.First() as IfcCurveSegment;
				foreach (IfcCurveSegment seg in Segments.Skip(1))
				{
					if (seg.Placement.Plane().Origin.X + options.Tolerance > x)
						break;
					seg1 = seg;
				}
				Rhino.Geometry.Curve c2D = null;
				// The 2D curve is cached per segment, so repeated samples reuse it.
				if (cache != null)
					c2D = cache.getCurve(seg1);
				if (c2D == null)
				{
					c2D = seg1.generateCurve(options, cache);
					if(cache != null)
						cache.setCurve(seg1, c2D);
				}
				if (c2D == null || !c2D.IsValid)
					return Rhino.Geometry.Plane.Unset;
				double z = c2D.PointAtStart.Y;
				vTangent = c2D.TangentAtStart;
				// Near the segment start the start height and tangent are kept, and near its end
				// the end values are used. Otherwise the plane X = x cuts the curve, and anything
				// other than exactly one hit gives Unset.
				if (x > c2D.PointAtStart.X + options.Tolerance)
				{
					if (Math.Abs(x - c2D.PointAtEnd.X) < options.Tolerance)
					{
						z = c2D.PointAtEnd.Y;
						vTangent = c2D.TangentAtEnd;
					}
					else
					{
						Rhino.Geometry.Intersect.CurveIntersections xects = Rhino.Geometry.Intersect.Intersection.CurvePlane(c2D, new Rhino.Geometry.Plane(new Rhino.Geometry.Point3d(x, 0, 0), Rhino.Geometry.Vector3d.YAxis, Rhino.Geometry.Vector3d.ZAxis), options.Tolerance);
						if (xects != null && xects.Count == 1)
						{
							Rhino.Geometry.Intersect.IntersectionEvent xect = xects.First();
							z = xect.PointA.Y;
							vTangent = c2D.TangentAt(xect.ParameterA);
						}
						else
						{
							return Rhino.Geometry.Plane.Unset;
						}
					}
				}
				pt = new Rhino.Geometry.Point3d(p2.Origin.X, p2.Origin.Y, z);
				// The angle from the 2D tangent tilts the horizontal frame about p2's Y axis, so
				// the plane's X axis follows the slope. vTangent is still returned as the untilted
				// horizontal direction.
				double angle = Geometry.BasicOpenNurbs.calcAngleBetweenXYVectors(vTangent, Rhino.Geometry.Vector3d.XAxis);
				Rhino.Geometry.Plane p = new Rhino.Geometry.Plane(pt, p2.XAxis, p2.YAxis);
				p.Rotate(angle, p2.YAxis);
				vTangent = p2.XAxis;
				return p;
			}
			else
				return Rhino.Geometry.Plane.Unset;
		}
		internal List<PolylineFrame> GenerateSegments(GeometryGenerateOptions options, double minX, double maxX, IfcProduct.GeometryCache cache)
		{
			return new CurveBuilder(this).GenerateCurves(options, minX, maxX, cache);
		}
		/// <summary>
		/// Keeps the walking state for one pass; GenerateSegments creates a new builder for each
		/// call.
		/// </summary>
		internal class CurveBuilder
		{
			private IfcGradientCurve mCurve = null;
			private List<IfcSegment> mSegmentsXY = new List<IfcSegment>();
			private List<Rhino.Geometry.Curve> mCurvesXY = new List<Rhino.Geometry.Curve>();
			private List<Rhino.Geometry.Curve> mCurvesH = new List<Rhino.Geometry.Curve>();

			private int mindexXY = 0, mindexH = 0;
			/// <summary>
			/// mL is the distance at the start of the current horizontal curve and m_lHMax the
			/// distance at its end. mLh is where the current vertical curve starts, mX is where the
			/// next frame begins, and frames stop at mXmax.
			/// </summary>
			private double mL = 0, mLh = 0, mX = 0, mXmax = 0;
			private double m_lHMax = 0;
			private Rhino.Geometry.Curve mcurveXY = null, mcurveH = null;
			IfcRepresentationItem.GeometryGenerateOptions mOptions;
			IfcProduct.GeometryCache mCache;
			/// <summary>
			/// mOrigin is the 3D start of the next frame. mTangent is its plan direction and mXaxis
			/// the vertical tangent there, both carried over from the previous frame.
			/// </summary>
			private Rhino.Geometry.Point3d mOrigin = Rhino.Geometry.Point3d.Unset;
			private Rhino.Geometry.Vector3d mTangent = Rhino.Geometry.Vector3d.Unset, mXaxis = Rhino.Geometry.Vector3d.Unset;
			internal CurveBuilder(IfcGradientCurve c) { mCurve = c; }
			internal List<PolylineFrame> GenerateCurves(IfcRepresentationItem.GeometryGenerateOptions options, double minX, double maxX, IfcProduct.GeometryCache cache)
			{
				mOptions = options;
				mCache = cache;
				// Only a composite base curve is handled; any other bounded curve gives null.
				IfcCompositeCurve icc = mCurve.BaseCurve as IfcCompositeCurve;
				if (icc == null)
					return null;
				List<Rhino.Geometry.Curve> crvsXY = icc.Segments.ConvertAll(x => x.generateCurve(mOptions, mCache));
				mSegmentsXY.AddRange(icc.Segments);
				// A trailing null curve is dropped. mSegmentsXY keeps every segment, so the
				// indices still line up for the curves that are kept.
				if (crvsXY.Last() == null)
					crvsXY.RemoveAt(crvsXY.Count - 1);
				foreach (Rhino.Geometry.Curve crv in crvsXY)
				{
					mCurvesXY.Add(crv);
				}
				mCurvesH = mCurve.Segments.ConvertAll(x => x.generateCurve(mOptions, mCache));
				if (mCurvesH.Last() == null)
					mCurvesH.RemoveAt(mCurvesH.Count - 1);
				if (!double.IsNaN(minX))
					mX = minX;
				else
					mX = mCurvesH.First().PointAtStart.X;
				// Skips horizontal curves that end before mX and adds their lengths to mL. With
				// lengths 50 and 80 and mX = 60, mL becomes 50, index 1 becomes current, and the
				// origin is placed at arc length 10.
				double lengthXY = mCurvesXY[mindexXY].GetLength();
				while (mL + lengthXY + mOptions.DeviationTolerance < mX)
				{
					mL += lengthXY;
					lengthXY = mCurvesXY[++mindexXY].GetLength();
				}
				mcurveXY = mCurvesXY[mindexXY];
				m_lHMax = mL + mcurveXY.GetLength();
				mOrigin = mcurveXY.PointAtStart;
				mTangent = mcurveXY.TangentAtStart;
				if (mX > mL + mOptions.DeviationTolerance)
				{
					double mp;
					mcurveXY.LengthParameter(mX - mL, out mp);
					mOrigin = mcurveXY.PointAt(mp);
					mTangent = mcurveXY.TangentAt(mp);
				}
				if (double.IsNaN(maxX))
					mXmax = mCurvesH.Last().PointAtEnd.X;
				else
					mXmax = maxX;

				// Finds the vertical curve that covers mX, stopping at the last one if mX lies
				// beyond them all.
				while (mCurvesH[mindexH].PointAtEnd.X + mOptions.DeviationTolerance < mX)
				{
					if (mindexH + 1 == mCurvesH.Count)
						break;
					mindexH++;
				}
				mcurveH = mCurvesH[mindexH];
				mOrigin.Z = mcurveH.PointAtStart.Y;
				mXaxis = mcurveH.TangentAtStart;
				if (mX > mcurveH.PointAtStart.X + mOptions.DeviationTolerance)
				{
					mOrigin.Z = GetH(mX, options.DeviationTolerance, out double endh);
					mXaxis = mcurveH.TangentAt(endh);
				}
				List<PolylineFrame> ret = new List<PolylineFrame>();
				// Each NextBox call advances the shared state, so frames are taken in order until
				// it returns null.
				PolylineFrame box = NextBox(mOptions.DeviationTolerance);
				while (box != null)
				{
					ret.Add(box);
					box = NextBox(mOptions.DeviationTolerance);
				}
				return ret;
			}
			/// <summary>
			/// Returns the height of the vertical curve at the distance x, with the curve parameter there
			/// </summary>
			private double GetH(double x, double tol, out double xEnd)
			{
				// Inputs within tol past either end are clamped to that end's height and
				// parameter. Otherwise the plane X = x cuts the curve, and the first hit gives the
				// result, or NaN if there is none. Only the current mcurveH is searched.
				double xMax = x + tol;
				if (xMax > mcurveH.PointAtEnd.X)
				{
					xEnd = mcurveH.Domain.Max;
					return mcurveH.PointAtEnd.Y ;
				}
				double xMin = x - tol;
				if (xMin < mcurveH.PointAtStart.X)
				{
					xEnd = mcurveH.Domain.Min;
					return mcurveH.PointAtStart.Y;
				}
				Rhino.Geometry.Plane p = new Rhino.Geometry.Plane(new Rhino.Geometry.Point3d(x, 0, 0), Rhino.Geometry.Vector3d.YAxis, Rhino.Geometry.Vector3d.ZAxis);
				Rhino.Geometry.Intersect.CurveIntersections xects = Rhino.Geometry.Intersect.Intersection.CurvePlane(mcurveH, p, tol);
				if (xects != null && xects.Count > 0)
				{
					xEnd = xects[0].ParameterA;
					return (xects[0]).PointA.Y;
				}
				xEnd = double.NaN;
				return double.NaN;
			}
			private PolylineFrame NextBox(double tol)
			{
				if (mX + tol > mXmax)
					return null;
				// Once the start reaches the end of the current horizontal curve, moves on to the
				// next one, which starts at the previous end distance.
				if (mX + tol > m_lHMax)
				{
					mindexXY++;
					if (mindexXY == mCurvesXY.Count)
						return null;
					mcurveXY = mCurvesXY[mindexXY];
					mL = m_lHMax;
					m_lHMax = mL + mcurveXY.GetLength();
					if (mL > mXmax - tol)
						return null;
				}
				// Moves to the next vertical curve the same way; mLh becomes its start distance.
				if (mX > mcurveH.PointAtEnd.X - tol)
				{
					mindexH++;
					if (mindexH == mCurvesH.Count)
						return null;
					mcurveH = mCurvesH[mindexH];
					mLh = mcurveH.PointAtStart.X;
					if (mLh > mXmax - tol)
						return null;
				}
				Rhino.Geometry.Vector3d tangent = Rhino.Geometry.Vector3d.Unset;
				Rhino.Geometry.Point3d end = mcurveXY.PointAtEnd;
				Rhino.Geometry.Vector3d leading = mTangent;
				Rhino.Geometry.Vector3d xaxis = mXaxis;
				// A straight vertical segment has a single slope, so its start tangent is used as
				// the frame's start slope.
				if (mcurveH is Rhino.Geometry.LineCurve)
					xaxis = mcurveH.TangentAtStart;
				Rhino.Geometry.Vector3d trailing = mcurveXY.TangentAtEnd, endX = Rhino.Geometry.Vector3d.XAxis;
				
				double z = m_lHMax;
				double startXY = double.NaN, endXY = double.NaN, startH = double.NaN, endH = double.NaN;
				Rhino.Geometry.Curve xy = mcurveXY, horiz = mcurveH;
				// Start parameters are set only when the frame begins inside a curve, so that both
				// curves can be trimmed to the frame's range below.
				if (mL < mX - tol)
					xy.LengthParameter(mX - mL, out startXY);
				if (mLh < mX - tol)
				{
					GetH(mX, tol, out startH);
					xaxis = mcurveH.TangentAt(startH);
				}
				// The horizontal curve ends first, so the frame ends there. After a clothoid, the
				// end point and trailing tangent come from the start of the next curve; otherwise
				// that curve's start tangent is kept for the next frame.
				if (z < mcurveH.PointAtEnd.X)
				{
					if (mindexXY + 1 < mCurvesXY.Count)
					{
						IfcCurveSegment iccs = mSegmentsXY[mindexXY] as IfcCurveSegment;
						Rhino.Geometry.Curve nextCurveXY = mCurvesXY[(mindexXY) + 1];
						if (iccs != null && iccs.ParentCurve is IfcClothoid)
						{
							end = nextCurveXY.PointAtStart;
							trailing = nextCurveXY.TangentAtStart;
						}
						else
						{
							tangent = nextCurveXY.TangentAtStart;
						}
					}
					end.Z = GetH(z, tol, out endH);
					endX = mcurveH.TangentAt(endH);
				}
				else
				{
					// The vertical curve ends first or at the same point. A length within 5 tol of
					// the horizontal curve's length counts as its end; otherwise the horizontal
					// curve is cut at length z - mL.
					double length = xy.GetLength();
					z = mcurveH.PointAtEnd.X;
					double hLength = z - mL;
					if (Math.Abs(length - hLength) < 5 * tol)
					{
						endXY = double.NaN;
						end = mCurvesXY[mindexXY].PointAtEnd;
						trailing = mCurvesXY[mindexXY].TangentAtEnd;
					}
					else
					{
						xy.LengthParameter(z - mL, out endXY);
						end = mCurvesXY[mindexXY].PointAt(endXY);
						trailing = mCurvesXY[mindexXY].TangentAt(endXY);
					}
					end.Z = mcurveH.PointAtEnd.Y;
					endX = mcurveH.TangentAtEnd;
				}
				if (!double.IsNaN(startXY) || !double.IsNaN(endXY))
					xy = xy.Trim(double.IsNaN(startXY) ? xy.Domain.Min : startXY, double.IsNaN(endXY) ? xy.Domain.Max : endXY);
				if (!double.IsNaN(startH) || !double.IsNaN(endH))
					horiz = horiz.Trim(double.IsNaN(startH) ? horiz.Domain.Min : startH, double.IsNaN(endH) ? horiz.Domain.Max : endH);
				Rhino.Geometry.Polyline plxy = PolylineGeometry.ConvertToPolyline(xy, tol, tol, 2 * Math.PI / 180);
				Rhino.Geometry.Polyline plh = PolylineGeometry.ConvertToPolyline(horiz, tol, tol, 2 * Math.PI / 180);
				// A vertical vertex closer than a tenth of the horizontal polyline's length to a
				// horizontal vertex is skipped.
				double dMinPlSegment = plxy.Length / 10;
				List<Rhino.Geometry.Point3d> pts = new List<Rhino.Geometry.Point3d>();
				pts.Add(mOrigin);
				int indexH = 1;
				Rhino.Geometry.Point3d ptH = plh[indexH];
				// Merges vertices in order of distance. Before each horizontal vertex at distance
				// key, earlier vertical vertices are placed on the plan curve with their own
				// height. The vertex itself then takes its height from GetH. For example, with
				// dMinPlSegment 10 and key 150, a vertex at 120 is added and one at 145 is
				// skipped.
				for (int i = 1; i < plxy.Count - 1; i++)
				{
					mcurveXY.ClosestPoint(plxy[i], out double t);
					// The length is measured along the untrimmed curve from its domain start, so
					// adding mL turns it into alignment distance.
					double key = mL + mcurveXY.GetLength(new Rhino.Geometry.Interval(mcurveXY.Domain.Min, t));
					while (ptH.X + dMinPlSegment < key)
					{
						Rhino.Geometry.Point3d temp = mcurveXY.PointAtLength(ptH.X - mL);
						temp.Z = ptH.Y;
						pts.Add(temp);
						ptH = plh[++indexH];
					}
					while (ptH.X < key + dMinPlSegment)
					{
						indexH++;
						if (indexH >= plh.Count)
							break;
						ptH = plh[indexH];
					}
					Rhino.Geometry.Point3d next = plxy[i];
					next.Z = GetH(key, tol, out t);
					pts.Add(next);
				}
				while (ptH.X + dMinPlSegment < z)
				{
					Rhino.Geometry.Point3d temp = mcurveXY.PointAtLength(ptH.X - mL);
					temp.Z = ptH.Y;
					pts.Add(temp);
					indexH++;
					if (indexH >= plh.Count)
						break;
					ptH = plh[indexH];
				}
				pts.Add(end);

				// The angle of the vertical tangent in the distance-height plane is the gradient.
				// Leading and trailing are rotated by it about their horizontal perpendiculars so
				// they follow the slope.
				double angleXaxis = Rhino.Geometry.Vector3d.VectorAngle(Rhino.Geometry.Vector3d.XAxis, xaxis, Rhino.Geometry.Plane.WorldXY);
				// mTangent is set before trailing is tilted, so it keeps the plan direction for
				// the next frame.
				if (tangent.IsValid)
				{
					mTangent = tangent;
					mTangent.Z = trailing.Z;
				}
				else
					mTangent = trailing;
				Rhino.Geometry.Vector3d verticalShift = Rhino.Geometry.Vector3d.CrossProduct(leading, Rhino.Geometry.Vector3d.ZAxis);
				leading.Rotate(angleXaxis, verticalShift);
				angleXaxis = Rhino.Geometry.Vector3d.VectorAngle(Rhino.Geometry.Vector3d.XAxis, endX, Rhino.Geometry.Plane.WorldXY);
				verticalShift = Rhino.Geometry.Vector3d.CrossProduct(trailing, Rhino.Geometry.Vector3d.ZAxis);
				trailing.Rotate(angleXaxis, verticalShift);
				// The next frame starts where this one ends, at distance z, and uses this end's
				// vertical tangent.
				mOrigin = pts.Last();
				mXaxis = endX;
				mX = z;
				Rhino.Geometry.Polyline crvpl = new Rhino.Geometry.Polyline(pts);
				PolylineFrame ret = new PolylineFrame(crvpl, leading, trailing);
				return ret;
			}
		}
	}
}
