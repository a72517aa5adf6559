using System;
using System.Linq;
using System.Collections.Generic;

using Rhino;
using Rhino.Render;
using static System.Linq.Enumerable;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.DocObjects.Tables;
using Rhino.Geometry.Intersect;
using static ZenviNia.Geometry.BasicOpenNurbs;
using static ZenviNia.valleBex;

namespace ZenviNia.Geometry {
	public static class BasicOpenNurbs {
		/// <summary>
		/// Returns whether the two planes are same plane within tolerance 
		/// <para>For finite planes, this method compares only the plane equations, not the actual rectangle of the planes</para>
		/// </summary>
		static internal bool ArePlanesCoplanar(Plane pln, Plane other, double tolerance, double angleTolerance)
		{
			// The origin of other is expressed in pln's frame; its local Z is the signed distance
			// from pln, so coplanarity first needs that distance within tolerance.
			pln.RemapToPlaneSpace(other.Origin, out Point3d ptPlaneSpace);
			if (Math.Abs(ptPlaneSpace.Z) > tolerance) // compare origin
				return false;
			// IsParallelTo returns 1 only for same-direction normals; antiparallel normals (-1)
			// are treated as not coplanar.
			if (pln.Normal.IsParallelTo(other.Normal, angleTolerance) == 1)
				return true; //using planes not planar bounded planes
			return false;
		}
		/// <summary>
		/// Returns whether the two planes are coincident within tolerance
		/// </summary>
		static internal bool PlanesCoincide(Plane pln, Plane other, double tolerance)
		{ //origins match && xaxis dir match && yaxis dir match
			if(pln.Origin.DistanceTo(other.Origin) <= tolerance && pln.XAxis.IsParallelTo(other.XAxis) == 1 && pln.YAxis.IsParallelTo(other.YAxis) == 1)
				return true;
			return false;
		}
		static internal Plane ToLocalPlane(Plane pln, Plane other)
		{
			bool rc = pln.RemapToPlaneSpace(other.Origin, out Point3d origin);
			pln.RemapToPlaneSpace(other.Origin + other.XAxis, out Point3d ptx);
			pln.RemapToPlaneSpace(other.Origin + other.YAxis, out Point3d pty);
			return new Plane(origin, ptx, pty);
		}
		static internal Plane TransformPlaneWithMirror(Plane pln, Transform transform, double tol, out Transform xform)
		{
			Point3d origin = pln.Origin;
			Point3d x = origin + pln.XAxis, y = origin + pln.YAxis, z = origin + pln.ZAxis;
			origin.Transform(transform);
			x.Transform(transform);
			y.Transform(transform);
			z.Transform(transform);
			Vector3d v1 = x - origin, v2 = y - origin, v3 = z - origin;
			Plane ret = new Plane(origin, v1, v2);
			Vector3d n = Vector3d.CrossProduct(v1, v2);
			xform = Transform.Identity;
			// A mirroring transform flips the transformed Z relative to X cross Y. One in-plane
			// axis is negated to restore a right-handed plane, and xform returns the matching
			// world mirror so callers can apply the same flip to geometry.
			if (v3.IsParallelTo(ret.ZAxis, tol) == -1)
			{
				// A negative M00 means X was reflected, so X is negated and the YZ mirror is used;
				// otherwise Y is negated with the ZX mirror.
				if (transform.M00 < 0)
				{
					ret = new Plane(origin, -v1, v2);
					xform = Transform.Mirror(Rhino.Geometry.Plane.WorldYZ);
				}
				else
				{
					ret = new Plane(origin, v1, -v2);
					xform = Transform.Mirror(Rhino.Geometry.Plane.WorldZX);
				}
			}
			return ret;
		}
		/// <summary>
		/// Returns all points of intersection/touch of plane with bounding box
		/// </summary>
		/// <param name="bb">BoundingBox to intersect with</param>
		/// <param name="pln">Plane to intersect with</param>
		/// <param name="infiniteLine">whether to apply the infinite line intersection</param>
		/// <returns>points of intersection to plane, could be empty</returns>
		public static List<Point3d> intersectBBPlane(BoundingBox bb, Plane pln, bool infiniteLine)
		{
			List<Point3d> wps = new List<Point3d>();
			Point3d p1 = bb.Corner(true, true, true), p2 = bb.Corner(false, true, true), p3 = bb.Corner(false, false, true), p4 = bb.Corner(true, false, true),
				p5 = bb.Corner(true, true, false), p6 = bb.Corner(false, true, false), p7 = bb.Corner(false, false, false), p8 = bb.Corner(true, false, false);
			Line ln = new Line(p1, p2);
			double t = 0;
			if (Intersection.LinePlane(ln, pln, out t) && (infiniteLine || (t >= 0 && t <= 1)))
				wps.Add(ln.PointAt(t));
			ln = new Line(p2, p3);
			if (Intersection.LinePlane(ln, pln, out t) && (infiniteLine || (t >= 0 && t <= 1)))
				wps.Add(ln.PointAt(t));
			ln = new Line(p3, p4);
			if (Intersection.LinePlane(ln, pln, out t) && (infiniteLine || (t >= 0 && t <= 1)))
				wps.Add(ln.PointAt(t));
			ln = new Line(p4, p1);
			if (Intersection.LinePlane(ln, pln, out t) && (infiniteLine || (t >= 0 && t <= 1)))
				wps.Add(ln.PointAt(t));

			ln = new Line(p1, p5);
			if (Intersection.LinePlane(ln, pln, out t) && (infiniteLine || (t >= 0 && t <= 1)))
				wps.Add(ln.PointAt(t));
			ln = new Line(p2, p6);
			if (Intersection.LinePlane(ln, pln, out t) && (infiniteLine || (t >= 0 && t <= 1)))
				wps.Add(ln.PointAt(t));
			ln = new Line(p3, p7);
			if (Intersection.LinePlane(ln, pln, out t) && (infiniteLine || (t >= 0 && t <= 1)))
				wps.Add(ln.PointAt(t));
			ln = new Line(p4, p8);
			if (Intersection.LinePlane(ln, pln, out t) && (infiniteLine || (t >= 0 && t <= 1)))
				wps.Add(ln.PointAt(t));

			ln = new Line(p5, p6);
			if (Intersection.LinePlane(ln, pln, out t) && (infiniteLine || (t >= 0 && t <= 1)))
				wps.Add(ln.PointAt(t));
			ln = new Line(p6, p7);
			if (Intersection.LinePlane(ln, pln, out t) && (infiniteLine || (t >= 0 && t <= 1)))
				wps.Add(ln.PointAt(t));
			ln = new Line(p7, p8);
			if (Intersection.LinePlane(ln, pln, out t) && (infiniteLine || (t >= 0 && t <= 1)))
				wps.Add(ln.PointAt(t));
			ln = new Line(p8, p5);// p1,p2,p3,p4,p5,p6,p7,p8
			if (Intersection.LinePlane(ln, pln, out t) && (infiniteLine || (t >= 0 && t <= 1)))
				wps.Add(ln.PointAt(t));
			return wps;
		}



		static internal Arc CreateTangentArc(Point3d origin, Vector3d preDirection, Point3d pt)
		{
			Vector3d chord = pt - origin;
			if (Math.Abs(preDirection.IsParallelTo(chord)) == 1)
				return Arc.Unset;

			// sita is the angle between the incoming tangent and the chord; parallel or
			// antiparallel cases returned Unset above because no unique arc exists.
			var sita = Math.Acos(Vector3d.Multiply(preDirection, chord) / preDirection.Length / chord.Length);     //turning angle
			//Direction of center
			var mid = calcMidPoint(origin, pt);
			// Crossing twice gives a vector in the arc plane perpendicular to the chord, on the
			// side the tangent turns toward, where the arc's middle lies.
			var perpenDir = Vector3d.CrossProduct(chord, preDirection);
			var centerDir = Vector3d.CrossProduct(chord, -perpenDir);
			centerDir.Unitize();
			var cof = chord.Length / (2 * Math.Sin(sita));
			Point3d center = mid + centerDir * cof * (1 - Math.Cos(sita));

			return new Arc(origin, center, pt);
		}
		static internal double TriangleArea(Point3d p1, Point3d p2, Point3d p3)
		{
			var a = p1.DistanceTo(p2);
			var b = p2.DistanceTo(p3);
			var c = p3.DistanceTo(p1);
			var p = (a + b + c) / 2;
			// Heron's formula. Example: a 3-4-5 triangle gives p = 6 and sqrt(6*3*2*1) = 6.
			// Degenerate triangles give 0, and rounding can push the product slightly negative,
			// yielding NaN.
			return Math.Sqrt(p * (p - a) * (p - b) * (p - c));
		}
		/// <summary>
		/// Generates a solid brep box from 2 opposing corners
		/// </summary>
		/// <returns>Brep box</returns>
		public static Brep genBrepBox(Point3d pt1, Point3d pt2)
		{
			BoundingBox bb = BoundingBox.Empty;
			bb.Union(pt1);
			bb.Union(pt2);
			return bb.ToBrep();
		}
		/// <summary>
		/// Gets list of edges from brep
		/// </summary>
		/// <param name="brep">Brep with edges</param>
		/// <returns>Null if brep is null otherwise extracted brep edges as curves</returns>
		public static List<Curve> getEdges(Brep brep)
		{
			if (brep == null)
				return null;
			List<Curve> ret = new List<Curve>();
			for (int i = 0; i < brep.Edges.Count; i++)
				ret.Add(brep.Edges[i]);
			return ret;
		}
		/// <summary>
		/// Gets list of edges from brep that are naked edges
		/// </summary>
		/// <param name="brep">Brep with edges</param>
		/// <returns>Null if brep is null otherwise extracted brep edges as curves</returns>
		public static List<Curve> GetNakedEdgeCurves(Brep brep)
		{
			if (brep == null)
				return null;
			List<Curve> ret = new List<Curve>();
			for (int i = 0; i < brep.Edges.Count; i++)
			{
				BrepEdge edge = brep.Edges[i];
				// An edge used by exactly one trim borders only one face, which makes it naked.
				if (edge.TrimCount == 1)
					ret.Add(edge);
			}
			return ret;
		}
		static internal Point2d FindCurvePoint(Curve cv, double tol)
		{
			return Point2d.Unset;
		}
		static internal List<Polyline> SplitPolylineByAngle(Polyline polyline, double maxAngle)
		{
			List<Polyline> ret = new List<Polyline>();
			List<Point3d> pts = new List<Point3d>();
			pts.Add(polyline[0]);
			// Needs at least two points; the first turn is measured at polyline[1]. Every split
			// repeats the corner point so consecutive pieces share it.
			Vector3d prev = polyline[1] - polyline[0];
			Point3d pt1 = polyline[1];
			for (int i = 1, iLen = polyline.Count - 1; i < iLen; i++)
			{
				Point3d pt2 = polyline[i + 1];
				Vector3d curv = pt2 - pt1;
				double angle = calcAngleBetweenVectors(prev, curv);
				pts.Add(pt1);
				if (angle > maxAngle)
				{
					ret.Add(new Polyline(pts));
					pts.Clear();
					pts.Add(pt1);
				}
				pt1 = pt2; prev = curv;
			}
			pts.Add(polyline.Last);
			ret.Add(new Polyline(pts));
			return ret;
		}
		/// <summary>
		/// Checks whether two bounding boxes are separated (at tolerance value)
		/// </summary>
		/// <param name="BB1">First bounding box</param>
		/// <param name="BB2">Second bounding box</param>
		/// <param name="tol">Tolerance</param>
		/// <returns>Whether BB1 and BB2 are separated (including at tolerence value tol)</returns>
		static internal bool AreBoxesSeparated(BoundingBox BB1, BoundingBox BB2, double tol)
		{
			// Separation requires a gap larger than tol on some axis, on either side, so boxes
			// that merely touch or overlap are not separated.
			if (BB1.Min.X - tol > BB2.Max.X || BB1.Min.Y - tol > BB2.Max.Y || BB1.Min.Z - tol > BB2.Max.Z)
				return true;
			if (BB1.Max.X + tol < BB2.Min.X || BB1.Max.Y + tol < BB2.Min.Y || BB1.Max.Z + tol < BB2.Min.Z)
				return true;
			return false;
		}
		static internal bool IsWorldPlaneTransform(Transform trans, double tol)
		{
			Plane wpln;
			return TryGetWorldPlane(trans, tol, out wpln);
		}
		static internal bool TryGetWorldPlane(Transform trans, double tol, out Plane wpln)
		{
			Point3d origin = Point3d.Origin; Point3d x = new Point3d(1, 0, 0); Point3d y = new Point3d(0, 1, 0); Point3d z = new Point3d(0, 0, 1);
			origin.Transform(trans); x.Transform(trans); y.Transform(trans); z.Transform(trans);
			// The transform passes only if mapping the unit points matches the transformed WorldXY
			// frame; shear or non-unit scale moves those points off the plane's unit axes and
			// fails.
			wpln = Plane.WorldXY; wpln.Transform(trans);
			if (origin.DistanceTo(wpln.Origin) > tol)
				return false;
			if (x.DistanceTo(wpln.PointAt(1, 0, 0)) > tol)
				return false;
			if (y.DistanceTo(wpln.PointAt(0, 1, 0)) > tol)
				return false;
			if (z.DistanceTo(wpln.PointAt(0, 0, 1)) > tol)
				return false;
			return true;
		}

		static internal bool LayerHasObjects(RhinoDoc dDoc, Layer l)
		{
			// Objects directly on the layer count first; otherwise child layers are searched
			// recursively, so any depth of descendants is covered.
			RhinoObject[] objs = dDoc.Objects.FindByLayer(l);
			if (objs != null && objs.Length > 0)
				return true;
			Layer[] ch = l.GetChildren();
			if (ch != null && ch.Length > 0)
			{
				for (int i = 0; i < ch.Length; i++)
				{
					if (LayerHasObjects(dDoc, ch[i]))
						return true;
				}
			}
			return false;
		}
		static internal bool BoxesOverlap(BoundingBox bb, BoundingBox other, double tol)
		{
			// Overlap is rejected only when the gap on an axis exceeds tol, so boxes up to tol
			// apart still count as overlapping.
			if (bb.Max.X + tol < other.Min.X || bb.Min.X > other.Max.X + tol)
				return false;
			if (bb.Max.Y + tol < other.Min.Y || bb.Min.Y > other.Max.Y + tol)
				return false;
			if (bb.Max.Z + tol < other.Min.Z || bb.Min.Z > other.Max.Z + tol)
				return false;
			return true;
		}
		static internal bool BoundingBoxIntersects(BoundingBox bb, BoundingBox other)
		{
			Point3d[] pts = other.GetCorners();
			foreach (Point3d pt in pts)
			{
				// Corner containment is a quick accept; the intersection test below also catches
				// crossings where no corner lies inside.
				if (bb.Contains(pt, false))
					return true;
			}
			BoundingBox bb2 = BoundingBox.Intersection(bb, other);
			return bb2.IsValid;
		}
		static internal bool BoxIntersects(Box bb, Box other, double tol)
		{
			Point3d[] pts = other.GetCorners();
			foreach (Point3d pt in pts)
			{
				if (bb.Contains(pt, false))
					return true;
			}
			BoundingBox bb2 = BoundingBox.Intersection(bb.BoundingBox, other.BoundingBox);
			return bb2.IsValid;
		}

		static internal bool ContainsMeshObject(InstanceDefinition ide)
		{
			RhinoObject[] objs = ide.GetObjects();
			foreach (RhinoObject ro in objs)
			{
				if (ro == null)
					continue;
				if (ro is MeshObject)
					return true;
				if (ro is InstanceObject)
				{
					InstanceObject io = ro as InstanceObject;
					if (ContainsMeshObject(io.InstanceDefinition))
						return true;
				}
			}
			return false;
		}
		static internal List<Guid> ExplodeInstanceObjects(RhinoDoc dDoc, InstanceDefinition ide, Transform xform)
		{
			if (ide == null)
				return new List<Guid>();
			List<Guid> rc = new List<Guid>();
			RhinoObject[] objs = ide.GetObjects();
			foreach (RhinoObject ro in objs)
			{
				if (ro == null)
					continue;
				if (ro is InstanceObject)
				{
					InstanceObject io = ro as InstanceObject;
					if (ContainsMeshObject(io.InstanceDefinition))
						rc.AddRange(ExplodeInstanceObjects(dDoc, io.InstanceDefinition, xform * io.InstanceXform));
					else
						rc.Add(dDoc.Objects.AddInstanceObject(io.InstanceDefinition.Index, xform * io.InstanceXform, io.Attributes));
				}
				else if (ro is MeshObject)
				{
					Mesh pmesh = (ro as MeshObject).MeshGeometry;
					pmesh.Transform(xform);
					// Only meshes with fewer than 150 faces get true for the second argument;
					// larger meshes take the other conversion mode. Meshes that fail to convert
					// yield null and are dropped, so the returned id list can be shorter than the
					// definition's object count.
					Brep brep = MeshBrepConverter.ConvertMeshToBrep(pmesh, pmesh.Faces.Count < 150, false, dDoc.ModelAbsoluteTolerance, Math.PI / 3);
					if (brep != null)
						rc.Add(dDoc.Objects.AddBrep(brep, ro.Attributes));
				}
				else
				{
					GeometryBase gb = ro.Geometry;
					gb.Transform(xform);
					rc.Add(dDoc.Objects.Add(gb, ro.Attributes));
				}
			}
			return rc;
		}
		/// <summary>
		/// Returns the draft plane given a base point from origin and the angle from true north (rad)
		/// </summary>
		/// <param name="basePoint">Base point defining the draft plane</param>
		/// <param name="trueNorthAngle">Angle to rotate from true north</param>
		/// <returns>Plane defining the equivalent draft frame</returns>
		public static Plane FromBasePoint(Point3d basePoint, double trueNorthAngle)
		{
			Vector3d xx = Vector3d.XAxis;
			Vector3d yy = Vector3d.YAxis;
			xx.Rotate(trueNorthAngle, Vector3d.ZAxis);
			yy.Rotate(trueNorthAngle, Vector3d.ZAxis);
			double sin = Math.Sin(trueNorthAngle);
			double cos = Math.Cos(trueNorthAngle);

			// basePoint is rotated by the same angle as the axes, and the negated result becomes
			// the origin, so the base point maps to the world origin in the draft frame.
			Point3d pt = new Point3d((basePoint.X * cos) - (basePoint.Y * sin), (basePoint.X * sin) + (basePoint.Y * cos), basePoint.Z);
			return new Plane(-pt, xx, yy);
		}
		/// <summary>
		/// If the point cloud contains exactly 3 points, then returns a plane through those exact points.
		/// </summary>
		/// <param name="points">A collection of points</param>
		/// <returns>Plane of bestfit through points on success, Plane.Unset on failure</returns>
		public static Plane FitPlane(IEnumerable<Point3d> points)
		{
			// The library fit is tried first; the covariance fallback below runs only when it
			// reports Failure. Fewer than 3 points can never span a plane, so they return Unset.
			if (Plane.FitPlaneToPoints(points, out Plane rc) != PlaneFitResult.Failure)
				return rc;
			if (points.Count() < 3)
				return Plane.Unset;
			Point3d sum = Point3d.Origin;
			foreach (Point3d p in points)
				sum = new Point3d(sum.X + p.X, sum.Y + p.Y, sum.Z + p.Z);
			Point3d centroid = sum / points.Count();    // Calc centroid
			// Calc full 3x3 covariance matrix,excluding symmetries:
			double xx = 0.0f; double xy = 0.0f; double xz = 0.0f;
			double yy = 0.0f; double yz = 0.0f; double zz = 0.0f;
			foreach (Point3d p in points)
			{
				Vector3d r = p - centroid;
				xx += r.X * r.X;
				xy += r.X * r.Y;
				xz += r.X * r.Z;
				yy += r.Y * r.Y;
				yz += r.Y * r.Z;
				zz += r.Z * r.Z;
			}
			// Each det_ is the 2x2 minor of the covariance matrix with one axis dropped; the
			// largest minor gives the best-conditioned normal solve. Example: points in the XY
			// plane give zz = xz = yz = 0, so only det_z is positive and the normal comes out
			// along Z.
			double det_x = yy * zz - yz * yz;
			double det_y = xx * zz - xz * xz;
			double det_z = xx * yy - xy * xy;

			double det_max = Math.Max(Math.Max(det_x, det_y), det_z);
			if (det_max <= 0.0f)
				return Plane.Unset; // The points don't span a plane
			Vector3d dir = Vector3d.Unset;
			if (Math.Abs(det_max - det_x) < 0.001)
				dir = new Vector3d(det_x, xz * yz - xy * zz, xy * yz - xz * yy);
			else if (Math.Abs(det_max - det_y) < 0.001)
				dir = new Vector3d(xz * yz - xy * zz, det_y, xy * xz - yz * xx);
			else
				dir = new Vector3d(xy * yz - xz * yy, xy * xz - yz * xx, det_z);
			double tol = 0.0017453292519943296; // 0.1 degrees
			// Near-vertical normals snap to the world XY axes, and near-horizontal ones get a
			// vertical Y axis, so fitted planes keep a predictable orientation instead of an
			// arbitrary in-plane X.
			if (dir.IsParallelTo(Vector3d.ZAxis, tol) != 0)
				return new Plane(centroid, Vector3d.XAxis, Vector3d.YAxis);
			else if (dir.IsPerpendicularTo(Vector3d.ZAxis, tol))
				return new Plane(centroid, Vector3d.CrossProduct(dir, Vector3d.ZAxis), Vector3d.ZAxis);
			return new Plane(centroid, dir);
		}
		public static double distSq(Point3d p1, Point3d p2) { return Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2) + Math.Pow(p1.Z - p2.Z, 2); }
		public static Point3d calcMidPoint(Point3d pt1, Point3d pt2)
		{
			return new Point3d((pt1.X + pt2.X) / 2.0, (pt1.Y + pt2.Y) / 2.0, (pt1.Z + pt2.Z) / 2.0);
		}
		public static double calcAngleBetweenVectors(Vector2d a, Vector2d b)
		{
			return Vector3d.VectorAngle(new Vector3d(a.X, a.Y, 0), new Vector3d(b.X, b.Y, 0));
		}
		public static double calcAngleBetweenVectors(Vector3d x, Vector3d y)
		{
			double b = Vector3d.Multiply(x, y);
			double d = b / x.Length / y.Length;
			// The cosine is clamped to [-1, 1] for the same rounding reason before Acos.
			return Math.Acos(Math.Max(-1.0, Math.Min(1, d)));
		}
		public static double calcAngleBetweenVectors(Vector3d Z, Vector3d xy1, Vector3d xy2)
		{
			Point3d a1 = Point3d.Origin;
			Vector3d s = xy1;
			Vector3d xy1_ = Vector3d.CrossProduct(Z, xy1);
			Plane P = new Plane(a1, s, xy1_);
			bool flag = P.RemapToPlaneSpace(new Point3d(xy2.X, xy2.Y, xy2.Z), out Point3d xy2Pt);
			// Atan2 gives -pi..pi; negative results are shifted by TWOPI, so this returns 0..2pi
			// measured counter-clockwise about Z from xy1.
			double pipi = Math.Atan2(xy2Pt.Y, xy2Pt.X);
			return pipi < 0 ? TWOPI + pipi : pipi;
		}

		public static double calcAngleBetweenVectors2(Vector3d Z, Vector3d xy1, Vector3d xy2)
		{
			Point3d a1 = Point3d.Origin;
			Vector3d s = xy1;
			Vector3d xy1_ = Vector3d.CrossProduct(Z, xy1);
			Plane P = new Plane(a1, s, xy1_);
			P.RemapToPlaneSpace(new Point3d(xy2.X, xy2.Y, xy2.Z), out Point3d xy2Pt);
			return Math.Atan2(xy2Pt.Y, xy2Pt.X);
		}

		public static double calcAngleBetweenXYVectors(Vector3d v1, Vector3d v2)
		{
			return calcAngleBetweenVectors(Vector3d.ZAxis, new Vector3d(v1.X, v1.Y, 0), new Vector3d(v2.X, v2.Y, 0));
		}
		static double getAngle(Vector3d a, Vector3d b)
		{
			Vector3d x = a;
			Vector3d y = b;
			x.Unitize(); y.Unitize();
			double d = Vector3d.Multiply(x, y);      // Dot project
			// Clamping keeps Acos inside its domain when rounding makes the dot product of unit
			// vectors slightly exceed 1 in magnitude.
			if (d < -1) d = -1; else if (d > 1) d = 1;
			return Math.Acos(d);          // ^^ Floating points can sometimes insert tiny *delta* error
		}
		/// <summary>
		/// Computes a vector which represents the bisector of the 2 input vectors
		/// </summary>
		public static Vector3d bisector(Vector3d v1, Vector3d v2)
		{
			bool u1 = v1.Unitize();
			bool u2 = v2.Unitize();
			// v1 plus half the difference is the midpoint of the two unit vectors; for opposite
			// vectors it is zero and Unitize leaves it zero.
			Vector3d vDif = new Vector3d(v2.X - v1.X, v2.Y - v1.Y, v2.Z - v1.Z);
			Vector3d b = new Vector3d(v1.X + 0.5 * vDif.X, v1.Y + 0.5 * vDif.Y, v1.Z + 0.5 * vDif.Z);
			b.Unitize();
			return b;
		}
		internal static AXIS identifyAxis(Vector3d v)
		{
			double ax = Math.Abs(v.X);
			double ay = Math.Abs(v.Y);
			double az = Math.Abs(v.Z);

			if (az > ax)
			{
				if (az > ay) return AXIS.Z; return AXIS.Y;
			}
			else if (ax > ay) return AXIS.X; return AXIS.Y;
		}
		public static string VecToString(Vector3d vec)
		{
			return vec.X.ToString(niDOT) + "$0" + vec.Y.ToString(niDOT) + "$0" + vec.Z.ToString(niDOT);
		}
		public static Vector3d VecFromString(string str)
		{
			if (str == null || str == "")
				return Vector3d.Unset;
			// Split on the whole "$0" separator written by VecToString, so indices 0..2 hold
			// the X, Y and Z values.
			string[] sArr = str.Split(new string[] { "$0" }, StringSplitOptions.None);
			return new Vector3d(double.Parse(sArr[0], niDOT), double.Parse(sArr[1], niDOT), double.Parse(sArr[2], niDOT));
		}
	}
}
