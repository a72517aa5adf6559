using bullant.hd;
using Newtonsoft.Json;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using System.Collections.Generic;

namespace ZenviNia.Structure.Props
{
	/// <summary>
	/// I-section with sloped flanges. Depth is stored in LocalCentroidU and overall width in
	/// LocalCentroidV. The outline is built from the precomputed fillet, root, tip and arc-end
	/// points, which only the catalogue constructor fills in; scale and extrapSect2d carry them over.
	/// </summary>
	public class StructINUFlange : StructIProperties
    {
		internal double RootRadius2;
		internal double WebHeight;
		internal double FlangeOffset;
		internal double FilletStartY;
		internal double FilletStartZ;
		internal double RootY;
		internal double RootZ;
		internal double TipY;
		internal double TipZ;
		internal double ArcEndY;
		internal double ArcEndZ;

        /// <summary>
        /// Copy constructor. It copies only the fields this class adds; the base copy handles the
        /// rest.
        /// </summary>
        public StructINUFlange(StructINUFlange p) : base(p)
        {
			RootRadius2 = p.RootRadius2;
			WebHeight = p.WebHeight;
			FlangeOffset = p.FlangeOffset;
			FilletStartY = p.FilletStartY;
			FilletStartZ = p.FilletStartZ;
			RootY = p.RootY;
			RootZ = p.RootZ;
			TipY = p.TipY;
			TipZ = p.TipZ;
			ArcEndY = p.ArcEndY;
			ArcEndZ = p.ArcEndZ;
		}

        /// <summary>
        /// Sets the dimensions only. The outline points (FilletStartY through ArcEndZ) stay at
        /// zero, so the drawn outline collapses toward the origin at those corners.
        /// </summary>
        public StructINUFlange(double depth, double width, double webThick, double FlangeThick, double rad1, double rad2, double dweb, double xFlangeLoc) : base()
		{

				LocalCentroidU = depth;
				LocalCentroidV = width;
				WebThick = webThick;
				cmd = FlangeThick;
				RootRadius = rad1;
					RootRadius2 = rad2;
					WebHeight = dweb;
					FlangeOffset = xFlangeLoc;
		}

		/// <summary>
		/// Catalogue row in fixed column order. dims needs at least 30 entries or indexing throws.
		/// Entries 22 to 29 are the outline points that genGeomXSectWorker draws.
		/// </summary>
		public StructINUFlange(string name, double[] dims)
		{

				mName = name;
				weight = dims[0]; 
				LocalCentroidU = dims[1];                  
				LocalCentroidV = dims[2];
				WebThick = dims[3];
				cmd = dims[4];
				RootRadius = dims[5];
				RootRadius2 = dims[6];
				WebHeight = dims[7];
				FlangeOffset = dims[8];
				CrossSectionArea  = dims[9];  
				MomentOfInertiaY = dims[10];
				Welyy = dims[11];
				Wplyy= dims[12];
				RadiusOfGyrationY = dims[13];
				ShearAreaZ = dims[14];
				MomentOfInertiaZ = dims[15];
				Welzz = dims[16];
				PlasticSectionModulusZ = dims[17];
				RadiusOfGyrationZ = dims[18];
				SectionS = dims[19];
				TorsionalConstantX = dims[20];
				WarpingConstant = dims[21];
				FilletStartY = dims[22];
				FilletStartZ = dims[23];
				RootY = dims[24];
				RootZ = dims[25];
				TipY = dims[26];
				TipZ = dims[27];
				ArcEndY = dims[28];
				ArcEndZ = dims[29];
		}

		/// <summary>
		/// Linear interpolation of depth and width: scale 0 gives this section, 1 gives sect2, and
		/// values outside that range extrapolate. Thicknesses and radii are kept from this section.
		/// Throws if sect2 is not a StructIProperties.
		/// </summary>
		public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
		{
			StructIProperties a = (StructIProperties)sect2;
			double b = LocalCentroidU + (a.LocalCentroidU - LocalCentroidU) * scale;
			double c = LocalCentroidV + (a.LocalCentroidV - LocalCentroidV) * scale;
			// FlangeOffset is rederived from the new width, e.g. width 200 and web 8 give (200 -
			// 8) / 4 = 48. The outline points are carried over by carryOutline.
			return carryOutline(new StructINUFlange(b, c, WebThick, cmd, RootRadius, RootRadius2, WebHeight, (c - WebThick) / 4));
		}

		/// <summary>
		/// Scales only depth and width; web, flange and radii keep their absolute size.
		/// </summary>
		public override StructBaseProperties extrapSect2d(double scale)
		{
			return carryOutline(new StructINUFlange(LocalCentroidU * scale, LocalCentroidV * scale, WebThick, cmd, RootRadius, RootRadius2, WebHeight, (LocalCentroidV * scale - WebThick)/4));
		}

		/// <summary>
		/// Gives r, a section of new depth and width with this section's web, flange and radii, this
		/// section's outline points moved with the faces they lie on: the root, tip and arc-end
		/// points near the flange tip with the outer corner, the fillet start beside the web with
		/// the flange only. The straight part of the web grows with the depth.
		/// </summary>
		private StructINUFlange carryOutline(StructINUFlange r)
		{
			double du = (r.LocalCentroidU - LocalCentroidU) / 2, dv = (r.LocalCentroidV - LocalCentroidV) / 2;
			r.WebHeight = WebHeight + 2 * du;
			r.FilletStartY = FilletStartY;
			r.FilletStartZ = FilletStartZ + du;
			r.RootY = RootY + dv;
			r.RootZ = RootZ + du;
			r.TipY = TipY + dv;
			r.TipZ = TipZ + du;
			r.ArcEndY = ArcEndY + dv;
			r.ArcEndZ = ArcEndZ + du;
			return r;
		}

		/// <summary>
		/// Uniform scale of every dimension, unlike extrapSect2d(double), which keeps thicknesses
		/// fixed. The outline points are scaled too.
		/// </summary>
		public override StructBaseProperties scale(double scale)
		{
			StructINUFlange r = new StructINUFlange(LocalCentroidU * scale, LocalCentroidV * scale, WebThick * scale, cmd * scale, RootRadius * scale, RootRadius2 * scale, WebHeight * scale, FlangeOffset * scale);
			r.FilletStartY = FilletStartY * scale;
			r.FilletStartZ = FilletStartZ * scale;
			r.RootY = RootY * scale;
			r.RootZ = RootZ * scale;
			r.TipY = TipY * scale;
			r.TipZ = TipZ * scale;
			r.ArcEndY = ArcEndY * scale;
			r.ArcEndZ = ArcEndZ * scale;
			return r;
		}

		/// <summary>
		/// Traces one closed loop in the YZ plane, starting up the right face of the web. Each
		/// segment begins at the previous end point, so the segments must stay in this order for
		/// the PolyCurve to join.
		/// </summary>
		protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
		{
			// zs and zt are the middle points of the four web-to-flange fillet arcs; Y and Z signs
			// are flipped per quadrant.
			double xs = 0, zs = WebThick / 2 + RootRadius * ArcSettings.MidpointFactor, zt = WebHeight / 2 + RootRadius - RootRadius * ArcSettings.MidpointFactor;
			Point3d s, n, t;
			PolyCurve pc = new PolyCurve();
			Point3d start = new Point3d(0, WebThick / 2, -WebHeight / 2);
			Point3d end = new Point3d(0, WebThick / 2, WebHeight / 2);
			LineCurve l1 = new LineCurve(start, end);
			pc.Append(l1);

			s = end; n = new Point3d(xs, zs, zt); t = new Point3d(0, FilletStartY, FilletStartZ); pc.Append(new ArcCurve(new Arc(s, n, t)));
			s = t; t = new Point3d(0, RootY, RootZ); pc.Append(new LineCurve(s, t));
			s = t; n = new Point3d(0, TipY, TipZ); t = new Point3d(0, ArcEndY, ArcEndZ); pc.Append(new ArcCurve(new Arc(s, n, t)));
			// The flange tip runs straight to the outer corner; the top face spans the full width
			// at +depth/2.
			s = t; t = new Point3d(0, LocalCentroidV / 2, LocalCentroidU / 2); pc.Append(new LineCurve(s, t));
			s = t; t = new Point3d(0, -LocalCentroidV / 2, LocalCentroidU / 2); pc.Append(new LineCurve(s, t));
			s = t; t = new Point3d(0, -ArcEndY, ArcEndZ); pc.Append(new LineCurve(s, t));
			s = t; n = new Point3d(0, -TipY, TipZ); t = new Point3d(0, -RootY, RootZ); pc.Append(new ArcCurve(new Arc(s, n, t)));
			s = t; t = new Point3d(0, -FilletStartY, FilletStartZ); pc.Append(new LineCurve(s, t));

			// Left side mirrors the right by negating Y; the lower half below then mirrors the
			// upper by negating Z.
			s = t; n = new Point3d(0, -zs, zt); t = new Point3d(0, -WebThick / 2, WebHeight / 2); pc.Append(new ArcCurve(new Arc(s, n, t)));
			s = t; t = new Point3d(0, -WebThick / 2, -WebHeight / 2); pc.Append(new LineCurve(s, t));
			s = t; n = new Point3d(0, -zs, -zt); t = new Point3d(0, -FilletStartY, -FilletStartZ); pc.Append(new ArcCurve(new Arc(s, n, t)));
			s = t; t = new Point3d(0, -RootY, -RootZ); pc.Append(new LineCurve(s, t));
			s = t; n = new Point3d(0, -TipY, -TipZ); t = new Point3d(0, -ArcEndY, -ArcEndZ); pc.Append(new ArcCurve(new Arc(s, n, t)));
			s = t; t = new Point3d(0, -LocalCentroidV / 2, -LocalCentroidU / 2); pc.Append(new LineCurve(s, t));
			s = t; t = new Point3d(0, LocalCentroidV / 2, -LocalCentroidU / 2); pc.Append(new LineCurve(s, t));
			s = t; t = new Point3d(0, ArcEndY, -ArcEndZ); pc.Append(new LineCurve(s, t));
			s = t; n = new Point3d(0, TipY, -TipZ); t = new Point3d(0, RootY, -RootZ); pc.Append(new ArcCurve(new Arc(s, n, t)));
			s = t; t = new Point3d(0, FilletStartY, -FilletStartZ); pc.Append(new LineCurve(s, t));
			// The last fillet ends exactly at start, closing the loop.
			s = t; n = new Point3d(0, zs, -zt); pc.Append(new ArcCurve(new Arc(s, n, start)));
			List<Curve> curves = new List<Curve>(new Curve[] { pc });
			mGeom = calcXSectFromCurve(curves, null, forceSecCentroid, tol);
		}
	}
}
