/*
 * Defines three solid cross-sections: a trapezoid tapering from a top width to a bottom width, a
 * diamond, and an ellipse. In each, LocalCentroidU holds the depth along Z and the widths lie
 * along Y. Each class can make a new section in three ways: by interpolating toward a second
 * section of the same class, by scaling, or by a uniform scale. Each class builds its closed
 * outline curve in the YZ plane, and calcXSectFromCurve turns that curve into mGeom. The taper and
 * diamond also build a four-vertex mesh for the face, its edges and the caps.
 */
using bullant.hd;
using ZenviNia.SolviFen;
using Newtonsoft.Json;
using Rhino;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using System.Collections.Generic;

namespace ZenviNia.Structure.Props
{
	/// <summary>
	/// Trapezoid whose top edge, at +depth/2, has width WidthTop and whose bottom edge, at
	/// -depth/2, has width WidthBottom.
	/// </summary>
	public class StructTaperProperties : StructBasePropertiesTypPerim
	{
		internal double WidthTop;
		internal double WidthBottom;
		public StructTaperProperties(StructTaperProperties p) : base(p)
		{
			WidthTop = p.WidthTop;
			WidthBottom = p.WidthBottom;
		}


		/// <summary>
		/// The depth goes into LocalCentroidU; no LocalCentroidV is set here.
		/// </summary>
		public StructTaperProperties(string name, double depth, double widthTop, double widthBot) : base(name)
		{
				LocalCentroidU = depth;
			WidthTop = widthTop;
			WidthBottom = widthBot;
		}

		/// <summary>
		/// Linear interpolation toward sect2, where scale 0 returns this section's sizes and 1
		/// returns sect2's; for example, depth 300 toward 500 at 0.25 gives 350. The cast throws if
		/// sect2 is a different section class. The result carries an empty name.
		/// </summary>
		public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
		{
			StructTaperProperties s2 = (StructTaperProperties)sect2;
			double depth = LocalCentroidU + (s2.LocalCentroidU - LocalCentroidU) * scale;
			double width1 = WidthTop + (s2.WidthTop - WidthTop) * scale;
			double width2 = WidthBottom + (s2.WidthBottom - WidthBottom) * scale;
			return new StructTaperProperties("", depth, width1, width2);
		}

		/// <summary>
		/// Multiplies depth and both widths by the same factor, so it gives the same result as
		/// scale.
		/// </summary>
		public override StructBaseProperties extrapSect2d(double scale)
		{
			return new StructTaperProperties("", LocalCentroidU * scale, WidthTop * scale, WidthBottom * scale);
		}

		public override StructBaseProperties scale(double scale)
		{
			return new StructTaperProperties("", LocalCentroidU * scale, WidthTop * scale, WidthBottom * scale);
		}

		protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
		{
			// Every coordinate below is multiplied by sf, which is fixed at 1.
			double sf = 1;
			List<Point3d> vertices = new List<Point3d>();
			vertices.Add(new Point3d(0, sf * WidthTop / 2, sf * LocalCentroidU / 2));
			vertices.Add(new Point3d(0, -sf * WidthTop / 2, sf * LocalCentroidU / 2));
			vertices.Add(new Point3d(0, -sf * WidthBottom / 2, -sf * LocalCentroidU / 2));
			vertices.Add(new Point3d(0, sf * WidthBottom / 2, -sf * LocalCentroidU / 2));
			// Repeating the first vertex closes the polyline, so calcXSectFromCurve receives a
			// closed outline.
			vertices.Add(new Point3d(0, sf * WidthTop / 2, sf * LocalCentroidU / 2));
			PolylineCurve pc = new PolylineCurve(vertices);
			List<Curve> curves = new List<Curve>(new Curve[] { pc });
			mGeom = calcXSectFromCurve(curves, null, forceSecCentroid, tol);
		}

		internal override bool GenerateSectionMeshes(double scale, ref Mesh meshFull, ref Mesh meshEdgesFull, ref Mesh meshCap, ref Mesh meshEdgesCap)
		{
			// The four corners are listed without a repeated vertex. The closing edge comes from
			// the last pair, 3 to 0, in lineEnds.
			List<Point3d> vertices = new List<Point3d>(4);
			vertices.Add(new Point3d(0, - WidthTop / 2, LocalCentroidU / 2));
			vertices.Add(new Point3d(0, WidthTop / 2, LocalCentroidU / 2));
			vertices.Add(new Point3d(0, WidthBottom / 2, -LocalCentroidU / 2));
			vertices.Add(new Point3d(0, -WidthBottom / 2, -LocalCentroidU / 2));
			List<int> index = new List<int>(new int[] { 0, 1, 2, 3 });
			// Each pair of indices is one edge, which gives four edges around the quad.
			List<int> lineEnds = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 0 });
			StructBaseProperties.StructSectMesh ssm = new StructBaseProperties.StructSectMesh(vertices, index, lineEnds);
			meshFull = GeomXsect.BuildSectMesh(ssm, 1);
			// An empty index list gives a mesh built only from the edge pairs, with no filled
			// face.
			meshEdgesFull = GeomXsect.BuildSectMesh(new StructSectMesh(vertices, new List<int>(), lineEnds), 1);
			// The caps are copies of the full face and edge meshes, so changing one does not
			// affect the other.
			meshCap = meshFull.DuplicateMesh();
			meshEdgesCap = meshEdgesFull.DuplicateMesh();
			return true;
		}

		public override string ToString()
		{
			// Catalogue sections show their catalogue name. Any other section shows its sizes, for
			// example "Taper: 300x200x100" for depth, top width and bottom width.
			if (mIsCatalogue)
				return mName;
			return "Taper: " + LocalCentroidU.ToString(valleBex.CurrentNumberFormat) + "x" + WidthTop.ToString(valleBex.CurrentNumberFormat) + "x" + WidthBottom.ToString(valleBex.CurrentNumberFormat);
		}
	}

	/// <summary>
	/// Rhombus whose vertices sit at the midpoints of a depth-by-width box. For example, depth 200
	/// and width 100 enclose an area of 200 × 100 / 2 = 10000.
	/// </summary>
	public class StructDiamProperties : StructBasePropertiesTyp
	{


		public StructDiamProperties(string name, double depth, double width) : base(name)
		{
				LocalCentroidU = depth;
				LocalCentroidV = width;
		}

        public StructDiamProperties(StructDiamProperties p) : base(p)
        {
			LocalCentroidU= p.LocalCentroidU;
			LocalCentroidV = p.LocalCentroidV;
		}

		public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
		{
			StructDiamProperties s2 = (StructDiamProperties)sect2;
			double depth = LocalCentroidU + (s2.LocalCentroidU - LocalCentroidU) * scale;
			double width = LocalCentroidV + (s2.LocalCentroidV - LocalCentroidV) * scale;
			return new StructDiamProperties("", depth, width);
		}

		public override StructBaseProperties extrapSect2d(double scale)
		{
			return new StructDiamProperties("", LocalCentroidU * scale, LocalCentroidV * scale);
		}

		public override StructBaseProperties scale(double scale)
		{
			return new StructDiamProperties("", LocalCentroidU * scale, LocalCentroidV * scale);
		}

		protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
		{
			List<Point3d> vertices = new List<Point3d>();
			// The vertices go around the outline and return to the first point to close it.
			vertices.Add(new Point3d(0, LocalCentroidV / 2, 0));
			vertices.Add(new Point3d(0, 0, -LocalCentroidU / 2));
			vertices.Add(new Point3d(0, -LocalCentroidV / 2, 0));
			vertices.Add(new Point3d(0, 0, LocalCentroidU / 2));
			vertices.Add(new Point3d(0, LocalCentroidV / 2, 0));
			PolylineCurve pc = new PolylineCurve(vertices);
			List<Curve> curves = new List<Curve>(new Curve[] { pc });
			mGeom = calcXSectFromCurve(curves, null, forceSecCentroid, tol);
		}

		internal override bool GenerateSectionMeshes(double scale, ref Mesh meshFull, ref Mesh meshEdgesFull, ref Mesh meshCap, ref Mesh meshEdgesCap)
		{
			// These are the same four tips as the outline, in the opposite winding and without the
			// closing repeat.
			List<Point3d> vertices = new List<Point3d>(4);
			vertices.Add(new Point3d(0, LocalCentroidV / 2, 0));
			vertices.Add(new Point3d(0, 0, LocalCentroidU / 2));
			vertices.Add(new Point3d(0, -LocalCentroidV / 2, 0));
			vertices.Add(new Point3d(0, 0, -LocalCentroidU / 2));
			List<int> index = new List<int>(new int[] { 0, 1, 2, 3 });
			List<int> lineEnds = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 0 });
			meshFull = GeomXsect.BuildSectMesh(new StructSectMesh(vertices, index, lineEnds), 1);
			meshEdgesFull = GeomXsect.BuildSectMesh(new StructSectMesh(vertices, new List<int>(), lineEnds), 1);
			meshCap = meshFull.DuplicateMesh();
			meshEdgesCap = meshEdgesFull.DuplicateMesh();
			return true;
		}

		public override string ToString()
		{
			if (mIsCatalogue)
				return mName;
			return "Diam: " + LocalCentroidU.ToString(valleBex.CurrentNumberFormat) + "+" + LocalCentroidV.ToString(valleBex.CurrentNumberFormat) + StringTable.nqc(1919);
		}
	}


	/// <summary>
	/// Solid ellipse with semi-axes of width/2 along Y and depth/2 along Z.
	/// </summary>
	public class StructEllipseProperties : StructBasePropertiesTyp
	{
		public StructEllipseProperties(string name, double depth, double width) : base(name)
		{
				LocalCentroidU = depth;
				LocalCentroidV = width;
		}

        public StructEllipseProperties(StructEllipseProperties p) : base(p)
        {
        }

		public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
		{
			StructEllipseProperties s2 = (StructEllipseProperties)sect2;
			double depth = LocalCentroidU + (s2.LocalCentroidU - LocalCentroidU) * scale;
			double width = LocalCentroidV + (s2.LocalCentroidV - LocalCentroidV) * scale;
			return new StructEllipseProperties("", depth, width);
		}

		public override StructBaseProperties extrapSect2d(double scale)
		{
			return new StructEllipseProperties("", LocalCentroidU * scale, LocalCentroidV * scale);
		}

		public override StructBaseProperties scale(double scale)
		{
			return new StructEllipseProperties("", LocalCentroidU * scale, LocalCentroidV * scale);
		}

		protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
		{
			
			// On Plane.WorldYZ the first radius runs along world Y and the second along world Z.
			// This matches the width and depth axes used by the other sections.
			Ellipse ej = new Ellipse(Plane.WorldYZ, LocalCentroidV / 2, LocalCentroidU / 2);
			// The ellipse is converted to a NURBS curve so it can be passed in the same curve list
			// used by the polyline sections.
			NurbsCurve nc = ej.ToNurbsCurve();
			List<Curve> curves = new List<Curve>(new Curve[] { nc });
			mGeom = calcXSectFromCurve(curves, null, forceSecCentroid, tol);
		}
		public override string ToString()
		{
			if (mIsCatalogue)
				return mName;
			return "Ellipse: " + LocalCentroidU.ToString(valleBex.CurrentNumberFormat) + "x" + LocalCentroidV.ToString(valleBex.CurrentNumberFormat) + StringTable.nqc(8102);
		}

		internal override Ifc.IfcProfileDef BuildIfcProfile(Ifc.DatabaseIfc db, string sname, double scale, List<int> RefIds)
		{
			// The IFC profile takes semi-axes, so each size is halved and then multiplied by
			// scale; for example, width 200 at scale 0.001 gives 0.1. The new entity's StepId is
			// added to RefIds.
			Ifc.IfcEllipseProfileDef ep = new Ifc.IfcEllipseProfileDef(db, sname, LocalCentroidV / 2 * scale, LocalCentroidU / 2 * scale);
			RefIds.Add(ep.StepId);
			return ep;
		}
	}
}
