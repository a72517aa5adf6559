/*
 * Static entry points that turn Rhino-side input into structural sections, polyhedra, curve
 * networks, trusses, geodesic domes and relaxed or inflated meshes. Most methods pass their
 * arguments to helpers such as PolylineGeometry, MeshUtilities, MeshBrepConverter, TrussBuilder
 * and GeometryTools, adding null and count guards and taking tolerances from the active Rhino
 * document when none is given. The section methods build a StructPropSec from a profile string,
 * catalogue entry, base properties, or a planar curve or Brep. That geometry is moved into section
 * space with SolviFen's mXformFromCAD or mScaleFromCAD, and swept results are scaled back with
 * mScaleToCAD. The inflation and relaxation methods first sort restraint geometry into point,
 * curve and Brep lists, and one inflateMesh overload repeats the solve, adjusting pressure until
 * the height meets a target. The only state in the class is the static message flag and the
 * string-table fields.
 */
using ZenviNia.Ifc;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using Rhino;
using System.Windows.Forms;

namespace ZenviNia.BullAnt
{
	public class FenraRix
	{
		/// <summary>
		/// Static, so it starts true once per process; showMessage clears it.
		/// </summary>
		private static bool mbShowMessage = true;
		// Name and description prefixes of the older components, from the hidden string table.
		internal static readonly string ghKeyED = StringTable.Get(nameof(ghKeyED)), ghDescED = StringTable.Get(nameof(ghDescED)), ahuED = StringTable.Get(nameof(ahuED));

		private static void showMessage()
		{
			// The flag is cleared before the modal box is shown, so it is already false while the
			// dialog is open.
			mbShowMessage = false;
			string message = StringTable.nqc(60757);
			MessageBox.Show(message, StringTable.nqc(60589), MessageBoxButtons.OK);
		}

		/// <summary>
		/// Defaults are 0.0001 and one degree in radians (pi/180), used when no document is open.
		/// </summary>
		private static void getTolerances(out double absTol, out double angTol)
		{
			absTol = 0.0001;
			angTol = 0.017453292519943295;
			RhinoDoc activeDoc = RhinoDoc.ActiveDoc;
			if (activeDoc == null)
				return;
			// The absolute tolerance takes the smaller of the default and the document value, so a
			// document tolerance of 0.001 still gives 0.0001 while 0.00001 gives 0.00001. The
			// angle tolerance takes the document value outright.
			absTol = Math.Min(absTol, activeDoc.ModelAbsoluteTolerance);
			angTol = activeDoc.ModelAngleToleranceRadians;
		}

		/// <summary>
		/// Builds a section with id 0 directly from already parsed base properties. Returns null
		/// when SetFromBaseProperties rejects them, before any caller sees a half-built section.
		/// </summary>
		public static StructPropSec allocateSection(StructBaseProperties profile, string name, int loPropID, string material, bool cap, bool mesh, bool fillets)
		{
			StructPropSec structPropSec = new StructPropSec(0, name, material);
			structPropSec.Mesh = mesh;
			structPropSec.Fillets = fillets;
			structPropSec.Cap = cap;
			if (!structPropSec.SetFromBaseProperties(profile, "", 1.0))
				return null;
			return structPropSec;
		}

		/// <summary>
		/// The profile text is first parsed as a section definition; only if that yields nothing is
		/// it looked up with the catalogue's bzz. If both fail, the result is null.
		/// </summary>
		public static StructPropSec allocateSection(string profile, string name, int loPropID, string material, bool cap, bool mesh, bool fillets)
		{
			StructBaseProperties structBaseProperties = StructBaseProperties.Parse(profile);
			if (structBaseProperties == null)
			{
				structBaseProperties = StructureModel.mCatalogue.bzz(profile);
				if (structBaseProperties == null)
					return null;
			}
			// A name starting with either string-table prefix is itself parsed as a definition and
			// replaced by that definition's Title; if the parse fails, the name stays unchanged.
			if (name.StartsWith(StringTable.nqc(60595)) || name.StartsWith(StringTable.nqc(60597)))
			{
				StructBaseProperties nameProperties = StructBaseProperties.Parse(name);
				if (nameProperties != null)
					name = nameProperties.Title;
			}
			StructPropSec structPropSec = new StructPropSec(0, name, material);
			// sectionProperties is filled from the parse above, parseDefinition is turned off, and
			// the raw profile text is kept as the definition.
			structPropSec.sectionProperties = structBaseProperties;
			structPropSec.parseDefinition = false;
			structPropSec.definition = profile;
			structPropSec.Mesh = mesh;
			structPropSec.Fillets = fillets;
			structPropSec.Cap = cap;
			return structPropSec;
		}

		/// <summary>
		/// Parameterless overload that does no work and returns true.
		/// </summary>
		public static bool allocateSection()
		{
			return true;
		}

		/// <summary>
		/// Builds a section with id 0 from drawn profile geometry. Returns null if SetFromGeometry
		/// fails, and Mesh, Fillets and Cap are only set on success.
		/// </summary>
		public static StructPropSec allocateSectionDOC(GeometryBase profile, string name, int loPropID, string material, bool cap, bool mesh, bool fillets)
		{
			StructPropSec structPropSec = new StructPropSec(0, name, material);
			// The duplicate takes the CAD-to-section transform, so the caller's geometry is left
			// where it was.
			GeometryBase geometry = profile.Duplicate();
			geometry.Transform(SolviFen.SolviFen.mXformFromCAD);
			double absTol = 0.0001;
			// Fallback angle tolerance is a tenth of a degree (pi/1800), used only when no
			// document is open.
			double angTol = 0.0017453292519943296;
			RhinoDoc activeDoc = RhinoDoc.ActiveDoc;
			if (activeDoc != null)
			{
				// The document tolerance is scaled into section units to match the transformed
				// geometry; for example, 0.01 with a scale of 1000 becomes 10.
				absTol = activeDoc.ModelAbsoluteTolerance * SolviFen.SolviFen.mScaleFromCAD;
				angTol = activeDoc.ModelAngleToleranceRadians;
			}
			if (!structPropSec.SetFromGeometry(geometry, absTol, angTol))
				return null;
			structPropSec.Mesh = mesh;
			structPropSec.Fillets = fillets;
			structPropSec.Cap = cap;
			return structPropSec;
		}

		/// <summary>
		/// Profile source precedence: a planar propCurve first, then propBrep, then the caller's
		/// bp. The path is scaled into section units, swept, and the result is scaled back to CAD
		/// units.
		/// </summary>
		public static GeometryBase sweepProfileDOC(Curve curve, StructPropSec bp, Curve propCurve, Brep propBrep, Point3d orientPt, double orientAngle, IfcCardinalPointReference ip)
		{
			if (curve == null)
				return null;
			Point3d orientPoint = Point3d.Unset;
			double scale = SolviFen.SolviFen.mScaleFromCAD;
			// Planarity tolerance is 0.0001 in section units expressed in CAD units; with a scale
			// of 1000 this is 0.0000001. Needs an active document on the next line.
			double tol = 0.0001 / scale;
			double modelAngleToleranceRadians = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
			if (orientPt.IsValid)
			{
				// The orient point is scaled like the path; an invalid point passes on as
				// Point3d.Unset.
				orientPoint = scale * orientPt;
			}
			IfcCardinalPointReference savedIP = (bp != null) ? bp.IP : IfcCardinalPointReference.DEFAULT;
			if (propCurve != null)
			{
				// A non-planar propCurve leaves bp as supplied, and if that is null the method
				// returns null further down.
				if (propCurve.IsPlanar(tol))
				{
					Curve profile = propCurve.DuplicateCurve();
					Plane plane = default(Plane);
					profile.TryGetPlane(out plane);
					// IsParallelTo gives 1 or -1 for parallel or antiparallel and 0 otherwise. A
					// profile in world XY through the origin is turned into world YZ. One already
					// in YZ at X near 0 with its normal along X is left alone. Any other plane is
					// mapped from itself onto world YZ.
					if (Math.Abs(plane.OriginZ) < tol && plane.ZAxis.IsParallelTo(Vector3d.ZAxis, modelAngleToleranceRadians) != 0)
					{
						profile.Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY));
					}
					else if (!(Math.Abs(plane.Origin.X) < tol) || plane.ZAxis.IsParallelTo(Vector3d.XAxis, modelAngleToleranceRadians) == 0)
					{
						profile.Transform(Transform.ChangeBasis(Plane.WorldYZ, plane));
					}
					// The CAD-to-section transform is applied after the plane fix, so the profile
					// lands in section space in the YZ frame.
					profile.Transform(SolviFen.SolviFen.mXformFromCAD);
					bp = new StructPropSec();
					bp.parseDefinition = false;
					// savedIP holds the new section's default IP so the cardinal point can be put
					// back after the sweep. When bp is supplied by the caller, savedIP holds the
					// caller's IP, which is put back after the sweep.
					savedIP = bp.IP;
					bp.IP = ip;
					// The single reoriented curve becomes a user-curve section with an empty name.
					bp.sectionProperties = new StructUserCurveProperties("", new List<Curve> { profile });
				}
			}
			else if (propBrep != null)
			{
				Brep brep = propBrep.DuplicateBrep();
				brep.Transform(SolviFen.SolviFen.mXformFromCAD);
				Plane facePlane = Plane.Unset;
				// Only the first face's plane decides the reorientation, using the same three
				// cases as the curve branch; if that face is not planar, the Brep keeps its
				// transformed position.
				if (brep.Faces[0].TryGetPlane(out facePlane))
				{
					if (Math.Abs(facePlane.OriginZ) < tol && facePlane.ZAxis.IsParallelTo(Vector3d.ZAxis, modelAngleToleranceRadians) != 0)
					{
						brep.Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY));
					}
					else if (!(Math.Abs(facePlane.Origin.X) < tol) || facePlane.ZAxis.IsParallelTo(Vector3d.XAxis, modelAngleToleranceRadians) == 0)
					{
						brep.Transform(Transform.ChangeBasis(Plane.WorldYZ, facePlane));
					}
				}
				// The borders of the transformed Brep become the section outline. When no borders
				// come back, bp keeps the caller's section.
				List<Curve> borders = SolviFen.SolviFen.duplicateBrepBorders(brep);
				if (borders != null)
				{
					bp = new StructPropSec();
					bp.parseDefinition = false;
					savedIP = bp.IP;
					bp.IP = ip;
					bp.sectionProperties = new StructUserCurveProperties("", borders);
				}
			}
			else if (bp == null)
				return null;
			// Covers a non-planar curve or a border-less Brep when the caller gave no section.
			if (bp == null)
				return null;
			Curve path = curve.DuplicateCurve();
			path.Scale(scale);
			// The sweep tolerance is fixed at 0.0001 in section units, and ip is both set on the
			// section and passed to the sweep.
			GeometryBase geometryBase = bp.CreateGeometryAlongCurve(path, orientPoint, orientAngle, 0.0001, true, ip);
			// The cardinal point is put back before the null check, so it is restored even when
			// the sweep fails.
			bp.IP = savedIP;
			if (geometryBase == null)
				return null;
			// The result is scaled back to CAD units, undoing the scaling of the path.
			geometryBase.Scale(SolviFen.SolviFen.mScaleToCAD);
			return geometryBase;
		}

		/// <summary>
		/// Overload without a caller section: only a planar propCurve or a Brep with borders gives
		/// a result, always with the default cardinal point.
		/// </summary>
		public static GeometryBase sweepProfileDOC(Curve curve, int propID, Curve propCurve, Brep propBrep, Point3d orientPt, double orientAngle)
		{
			if (curve == null)
				return null;
			Point3d orientPoint = Point3d.Unset;
			double scale = SolviFen.SolviFen.mScaleFromCAD;
			if (orientPt.IsValid)
			{
				orientPoint = scale * orientPt;
			}
			StructPropSec structPropSec = null;
			// This overload uses the document tolerance in CAD units for the planarity test and
			// multiplies it by scale for the sweep.
			double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
			if (propCurve != null)
			{
				if (propCurve.IsPlanar(tol))
				{
					Curve profile = propCurve.DuplicateCurve();
					Plane plane = default(Plane);
					profile.TryGetPlane(out plane);
					// Unlike the other overload, there is no separate world-XY case; any plane
					// other than the YZ plane at X near 0 is mapped from itself onto world YZ.
					if (!(Math.Abs(plane.Origin.X) < tol) || plane.ZAxis.IsParallelTo(Vector3d.XAxis, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
					{
						profile.Transform(Transform.ChangeBasis(Plane.WorldYZ, plane));
					}
					profile.Transform(SolviFen.SolviFen.mXformFromCAD);
					structPropSec = new StructPropSec();
					structPropSec.parseDefinition = false;
					structPropSec.IP = IfcCardinalPointReference.DEFAULT;
					structPropSec.sectionProperties = new StructUserCurveProperties("", new List<Curve> { profile });
				}
			}
			else if (propBrep != null)
			{
				// The Brep is only moved into section space; its face plane is not reoriented
				// here.
				Brep brep = propBrep.DuplicateBrep();
				brep.Transform(SolviFen.SolviFen.mXformFromCAD);
				List<Curve> borders = SolviFen.SolviFen.duplicateBrepBorders(brep);
				if (borders != null)
				{
					structPropSec = new StructPropSec();
					structPropSec.parseDefinition = false;
					structPropSec.IP = IfcCardinalPointReference.DEFAULT;
					structPropSec.sectionProperties = new StructUserCurveProperties("", borders);
				}
			}
			if (structPropSec == null)
				return null;
			Curve path = curve.DuplicateCurve();
			path.Scale(scale);
			// Sweep tolerance is the document tolerance in section units; for example, 0.001 with
			// a scale of 1000 gives 1.
			GeometryBase geometryBase = structPropSec.CreateGeometryAlongCurve(path, orientPoint, orientAngle, tol * scale, true, IfcCardinalPointReference.DEFAULT);
			if (geometryBase == null)
				return null;
			geometryBase.Scale(SolviFen.SolviFen.mScaleToCAD);
			return geometryBase;
		}

		/// <summary>
		/// Places the profile at parameter t on the curve instead of sweeping it. The curve is
		/// passed unscaled, and the result is returned without scaling back to CAD units.
		/// </summary>
		public static GeometryBase orientProfileOnCurveDOC(Curve curve, double t, StructPropSec bp, Curve propCurve, Brep propBrep, Point3d orientPt, double orientAngle, IfcCardinalPointReference ip, bool fillets, bool genCurve)
		{
			if (curve == null)
				return null;
			Point3d orientPoint = Point3d.Unset;
			// Only the orient point is moved, with the full CAD-to-section transform rather than
			// the plain scale used by the sweep methods.
			if (orientPt != Point3d.Unset)
			{
				orientPoint = new Point3d(orientPt.X, orientPt.Y, orientPt.Z);
				orientPoint.Transform(SolviFen.SolviFen.mXformFromCAD);
			}
			// A section property is oriented as it is; a curve or Brep profile replaces it.
			StructPropSec section = bp;
			double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
			double angTol = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
			if (propCurve != null)
			{
				if (propCurve.IsPlanar(tol))
				{
					Curve profile = propCurve.DuplicateCurve();
					Plane plane = default(Plane);
					profile.TryGetPlane(out plane);
					// Same three-case plane handling as in the first sweepProfileDOC, using
					// document tolerances.
					if (Math.Abs(plane.OriginZ) < tol && plane.ZAxis.IsParallelTo(Vector3d.ZAxis, angTol) != 0)
					{
						profile.Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY));
					}
					else if (!(Math.Abs(plane.Origin.X) < tol) || plane.ZAxis.IsParallelTo(Vector3d.XAxis, angTol) == 0)
					{
						profile.Transform(Transform.ChangeBasis(Plane.WorldYZ, plane));
					}
					profile.Transform(SolviFen.SolviFen.mXformFromCAD);
					section = new StructPropSec();
					section.parseDefinition = false;
					section.IP = ip;
					section.sectionProperties = new StructUserCurveProperties("", new List<Curve> { profile });
				}
			}
			else if (propBrep != null)
			{
				Brep brep = propBrep.DuplicateBrep();
				brep.Transform(SolviFen.SolviFen.mXformFromCAD);
				List<Curve> borders = SolviFen.SolviFen.duplicateBrepBorders(brep);
				if (borders != null)
				{
					section = new StructPropSec();
					section.parseDefinition = false;
					section.IP = ip;
					section.sectionProperties = new StructUserCurveProperties("", borders);
				}
			}
			// Null only when no bp was given and neither profile source produced a section.
			if (section == null)
			{
				return null;
			}
			// When bp is used as is, initSection runs on the caller's own object;
			// sectionProperties is read only after this call.
			section.initSection(true);
			if (section.sectionProperties != null)
				return StructPropSec.CreateGeometry(section.sectionProperties, curve, t, orientPoint, orientAngle, ip, genCurve, fillets);
			return null;
		}

		/// <summary>
		/// Maps each of the fourteen listed types to a builder constructed with size and tol, and
		/// returns its ResultBrep. Any other value gives null, and a new builder is built on every
		/// call.
		/// </summary>
		public static Brep getPolyhedron(Tools.PolyHedron.PolyHedronTYPE type, double size, double tol)
		{
			if (type == Tools.PolyHedron.PolyHedronTYPE.DiPyramid)
				return new SquarePyramid(size, tol).ResultBrep;
			if (type == Tools.PolyHedron.PolyHedronTYPE.Cube)
				return new CubeBrep(size, tol).ResultBrep;
			if (type == Tools.PolyHedron.PolyHedronTYPE.Cuboctahedron)
				return new Cuboctahedron2(size, tol).ResultBrep;
			if (type == Tools.PolyHedron.PolyHedronTYPE.Dodecahedron)
				return new Dodecahedron2(size, tol).ResultBrep;
			if (type == Tools.PolyHedron.PolyHedronTYPE.Tetrahedron)
				return new Tetrahedron2(size, tol).ResultBrep;
			if (type == Tools.PolyHedron.PolyHedronTYPE.Tetrakaidecahedron)
				return new SnubCubeSolid(size, tol).ResultBrep;
			if (type == Tools.PolyHedron.PolyHedronTYPE.TruncatedCube)
				return new ChamferedCubeBrep(size, tol).ResultBrep;
			if (type == Tools.PolyHedron.PolyHedronTYPE.TruncatedCuboctahedron)
				return new TruncatedCuboctahedron2(size, tol).ResultBrep;
			if (type == Tools.PolyHedron.PolyHedronTYPE.TruncatedOctahedron)
				return new RhombicShapeBrep(size, tol).ResultBrep;
			if (type == Tools.PolyHedron.PolyHedronTYPE.TruncatedTetrahedron)
				return new TruncatedTetrahedronBrep(size, tol).ResultBrep;
			if (type == Tools.PolyHedron.PolyHedronTYPE.RegularOctohedron)
				return new Octahedron(size, tol).ResultBrep;
			if (type == Tools.PolyHedron.PolyHedronTYPE.BiSymmetricHendecahedron)
				return new DomeSolid(size, tol).ResultBrep;
			if (type == Tools.PolyHedron.PolyHedronTYPE.SphenoidHendecahedron)
				return new HalfDomeSolid(size, tol).ResultBrep;
			if (type == Tools.PolyHedron.PolyHedronTYPE.RhombicDodecahemioctahedron)
				return new TruncatedOctahedronSolid(size, tol).ResultBrep;
			return null;
		}

		/// <summary>
		/// Must keep the same type-to-builder pairing as getPolyhedron, so the wireframe matches
		/// the solid; it returns the builder's EdgeLines.
		/// </summary>
		public static List<Line> getPolyhedronWireFrame(Tools.PolyHedron.PolyHedronTYPE type, double size, double tol)
		{
			if (type == Tools.PolyHedron.PolyHedronTYPE.DiPyramid)
				return new SquarePyramid(size, tol).EdgeLines;
			if (type == Tools.PolyHedron.PolyHedronTYPE.Cube)
				return new CubeBrep(size, tol).EdgeLines;
			if (type == Tools.PolyHedron.PolyHedronTYPE.Cuboctahedron)
				return new Cuboctahedron2(size, tol).EdgeLines;
			if (type == Tools.PolyHedron.PolyHedronTYPE.Dodecahedron)
				return new Dodecahedron2(size, tol).EdgeLines;
			if (type == Tools.PolyHedron.PolyHedronTYPE.Tetrahedron)
				return new Tetrahedron2(size, tol).EdgeLines;
			if (type == Tools.PolyHedron.PolyHedronTYPE.Tetrakaidecahedron)
				return new SnubCubeSolid(size, tol).EdgeLines;
			if (type == Tools.PolyHedron.PolyHedronTYPE.TruncatedCube)
				return new ChamferedCubeBrep(size, tol).EdgeLines;
			if (type == Tools.PolyHedron.PolyHedronTYPE.TruncatedCuboctahedron)
				return new TruncatedCuboctahedron2(size, tol).EdgeLines;
			if (type == Tools.PolyHedron.PolyHedronTYPE.TruncatedOctahedron)
				return new RhombicShapeBrep(size, tol).EdgeLines;
			if (type == Tools.PolyHedron.PolyHedronTYPE.TruncatedTetrahedron)
				return new TruncatedTetrahedronBrep(size, tol).EdgeLines;
			if (type == Tools.PolyHedron.PolyHedronTYPE.RegularOctohedron)
				return new Octahedron(size, tol).EdgeLines;
			if (type == Tools.PolyHedron.PolyHedronTYPE.BiSymmetricHendecahedron)
				return new DomeSolid(size, tol).EdgeLines;
			if (type == Tools.PolyHedron.PolyHedronTYPE.SphenoidHendecahedron)
				return new HalfDomeSolid(size, tol).EdgeLines;
			if (type == Tools.PolyHedron.PolyHedronTYPE.RhombicDodecahemioctahedron)
				return new TruncatedOctahedronSolid(size, tol).EdgeLines;
			return null;
		}

		/// <summary>
		/// Null entries in objs are skipped. With a valid orient, duplicates are moved into
		/// orient's local frame and the bounding box is measured there. mapBack lets the pattern
		/// builder return results to orient. Without one, the original Breps are used in world
		/// coordinates.
		/// </summary>
		public static List<Brep> packPolys(Tools.PolyHedron.Polys polyType, Tools.PolyHedron.Arrange arr, Tools.PolyHedron.Nature nature, List<Brep> objs, double size, Plane orient, double tol, ref List<Line> lines)
		{
			BoundingBox boundingBox = BoundingBox.Empty;
			List<Brep> breps = new List<Brep>();
			// A zero translation is the identity, used when orient is invalid.
			Transform mapBack = Transform.Translation(0.0, 0.0, 0.0);
			if (orient.IsValid)
			{
				mapBack = Transform.ChangeBasis(orient, Plane.WorldXY);
				Transform toLocal = Transform.ChangeBasis(Plane.WorldXY, orient);
				for (int i = 0; i < objs.Count; i++)
				{
					Brep brep = objs[i];
					if (brep != null)
					{
						brep = brep.DuplicateBrep();
						brep.Transform(toLocal);
						breps.Add(brep);
						boundingBox.Union(brep.GetBoundingBox(true));
					}
				}
			}
			else
			{
				for (int j = 0; j < objs.Count; j++)
				{
					Brep brep = objs[j];
					if (brep != null)
					{
						breps.Add(brep);
						boundingBox.Union(brep.GetBoundingBox(true));
					}
				}
			}
			// The combined bounding box sets the packing extent; lines is filled by reference.
			return PatternBuilder.CreatePattern(polyType, arr, boundingBox, nature, breps, size, mapBack, tol, ref lines, false);
		}

		public static List<List<Curve>> splitIntersectCurves(List<Curve> curves, double intersectTol, bool splitPoly, List<Curve> splitCurves)
		{
			// A zero or negative tolerance is replaced by the document tolerance; for example, 0
			// becomes 0.001 in a document set to 0.001. The same value serves both tolerance
			// arguments.
			double tol = intersectTol;
			if (tol <= 0.0)
				tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
			return PolylineGeometry.GroupCurvesByNeighbor(curves, tol, tol, splitPoly, splitCurves);
		}

		public static List<Line> LinesToSegments(List<Line> lines, double intersectTol)
		{
			// Same non-positive tolerance fallback as splitIntersectCurves.
			double tol = intersectTol;
			if (tol <= 0.0)
				tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
			return PolylineGeometry.MergeOverlappingLines(lines, tol);
		}

		/// <summary>
		/// Only PolyCurve and PolylineCurve inputs are processed; other curve types and any
		/// exception give null. lenTol fills both length tolerance slots.
		/// </summary>
		public static Curve cellFillet(Curve curve, double offset, double radius, double lenTol, double angTol)
		{
			try
			{
				if (curve == null)
					return null;
				if (curve is PolyCurve || curve is PolylineCurve)
					return PolylineGeometry.CurveBrepBuilder.BuildClosedCurve(curve, offset, radius, lenTol, lenTol, angTol);
				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Solid variant of the curve overload, adding thickness, with the same type filter and
		/// exception-to-null handling.
		/// </summary>
		public static Brep cellFillet(Curve curve, double offset, double radius, double thickness, double lenTol, double angTol)
		{
			try
			{
				if (curve == null)
					return null;
				if (curve is PolyCurve || curve is PolylineCurve)
					return PolylineGeometry.CurveBrepBuilder.BuildBrepFromCurve(curve, offset, radius, thickness, lenTol, lenTol, angTol);
				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static Curve convSimplePoly(Curve c, double tol, double angTolRadians, bool polyline, double maxArcRadius)
		{
			// tol fills both tolerance slots of the helper.
			return PolylineGeometry.SimplifyCurveWithLimit(c, tol, tol, angTolRadians, polyline, maxArcRadius);
		}
		public static Curve convPolyline2PolyCurve(Polyline pl, double devtol, double angTolRadians)
		{
			// The helper takes the angle tolerance before the deviation, which then fills two
			// slots.
			return PolylineGeometry.FitPolyCurve(pl, angTolRadians, devtol, devtol);
		}
		public static Polyline simplifyPolyline(Polyline pl, double devtol)
		{
			return PolylineGeometry.ReducePolyline(pl, devtol);
		}
		public static List<Curve> removeDuplicates(List<Curve> cs, double devtol)
		{
			return PolylineGeometry.RemoveDuplicateCurves(cs, devtol);
		}
		public static Mesh curveNetworkMesh(List<Curve> curveNetwork, double tol)
		{
			return PolylineGeometry.CurveBrepBuilder.CreateStructureMesh(curveNetwork, tol);
		}
		public static List<GeometryBase> curveNetworkPatch(List<Curve> curveNetwork, bool invert, int maxEdgeCount, bool surface, double tol)
		{
			return PolylineGeometry.CurveBrepBuilder.CreateStructureGeometry(curveNetwork, maxEdgeCount, invert, surface, tol);
		}
		public static List<Curve> curveNetworkFillet(List<Curve> curveNetwork, double offset, double radius, int maxEdgeCount, double lenTol)
		{
			double absTol;
			double angTol;
			// Absolute and angle tolerances come from getTolerances, so they follow the open
			// document when there is one.
			FenraRix.getTolerances(out absTol, out angTol);
			return PolylineGeometry.CurveBrepBuilder.CreateScaledStructureCurves(curveNetwork, offset, radius, maxEdgeCount, lenTol, absTol, angTol);
		}

		public static List<Curve> curveNetworkPolygons(List<Curve> curveNetwork, int maxEdgeCount, double tol)
		{
			return PolylineGeometry.CurveBrepBuilder.CreateStructureCurves(curveNetwork, maxEdgeCount, tol);
		}

		public static List<Brep> curveNetworkFillet(List<Curve> curveNetwork, double offset, double radius, int maxEdges, double solidThickness, double lenTol)
		{
			double absTol;
			double angTol;
			FenraRix.getTolerances(out absTol, out angTol);
			// Brep variant: solidThickness is passed before maxEdges, the reverse of the caller's
			// order.
			return PolylineGeometry.CurveBrepBuilder.CreateStructureBreps(curveNetwork, offset, radius, solidThickness, maxEdges, lenTol, absTol, angTol);
		}

		public static List<Line> connectPoints(List<Point3d> p1, List<Point3d> p2, int cull, bool sort, double tol)
		{
			return PolylineGeometry.ZipPointListsToLines(p1, p2, cull, sort, tol);
		}

		public static List<Line> connectCurves(Curve c1, Curve c2, double divideLen1, double divideLen2, int cull, List<Point3d> splitPoints, double tol, out List<Point3d> resPoints)
		{
			return PolylineGeometry.ConnectCurvesByDivision(c1, c2, divideLen1, divideLen2, cull, splitPoints, tol, out resPoints);
		}
		public static List<List<Line>> connectPoints(List<List<Point3d>> points, bool wrap)
		{
			return PolylineGeometry.ConnectPointRows(points, wrap);
		}
		public static bool genTruss(Curve A, Curve B, int divs, bool frames, Structure.Truss.TRUSSTYPE nature, out List<Curve> chordA, out List<Curve> chordB, out List<LineCurve> diags, out List<LineCurve> verts)
		{
			// Truss building uses a fixed absolute tolerance of 0.00001, independent of the
			// document.
			double absTol = 0.00001;
			return TrussBuilder.TryCreateTrussByCount(A, B, divs, frames, nature, out chordA, out chordB, out diags, out verts, absTol);
		}
		/// <summary>
		/// Length-based variant: len1 and len2 set the spacing along A and B instead of a count.
		/// </summary>
		public static bool genTruss(Curve A, Curve B, double len1, double len2, Structure.Truss.TRUSSTYPE nature, out List<Curve> chordA, out List<Curve> chordB, out List<LineCurve> diags, out List<LineCurve> verts)
		{
			double absTol = 0.00001;
			return TrussBuilder.TryCreateTrussByLength(A, B, len1, len2, nature, out chordA, out chordB, out diags, out verts, absTol);
		}
		/// <summary>
		/// The mesh must be built in order: frequency counts, vertex table, then either filtered
		/// edges or edge and face tables. buckyClass is cast straight to BuckyClassTYPE.
		/// </summary>
		public static List<Curve> geodesicDome(Point3d origin, double radius, Tools.Geodesic.GeoTYPE type, bool buckyBall, int frequency, int buckyClass, bool lines)
		{
			double absTol;
			double angTol;
			FenraRix.getTolerances(out absTol, out angTol);
			// translation * scaling scales about the world origin first, then moves: with radius 5
			// and origin (1,2,3), the unit vertex (0,0,1) lands at (1,2,8).
			Transform translation = Transform.Translation(origin.X, origin.Y, origin.Z);
			Transform scaling = Transform.Scale(Plane.WorldXY, radius, radius, radius);
			GeodesicSettings geodesic = new GeodesicSettings(type, buckyBall, frequency, (Tools.Geodesic.BuckyClassTYPE)buckyClass);
			GeodesicMesh geodesicMesh = new GeodesicMesh(geodesic);
			geodesicMesh.ComputeFrequencyCounts();
			geodesicMesh.BuildVertexTable();
			if (geodesicMesh.skipTriangleCenters)
			{
				geodesicMesh.BuildFilteredEdges();
			}
			else
			{
				geodesicMesh.BuildEdgeTable();
				geodesicMesh.BuildFaceTable();
			}
			List<Curve> curves = new List<Curve>();
			// Triangulated settings use the oriented line and curve builders; others use the plain
			// segment builders.
			if (geodesic.Triangulate)
			{
				if (lines)
				{
					// lines gives straight LineCurves per segment; otherwise curves are built to
					// the document tolerances.
					curves = geodesicMesh.GetOrientedSegmentLines(translation * scaling).ConvertAll<Curve>((Line a) => new LineCurve(a));
				}
				else
				{
					curves = geodesicMesh.CreateOrientedCurves(translation * scaling, absTol, angTol);
				}
				return curves;
			}
			if (lines)
			{
				curves = geodesicMesh.GetSegmentLines(translation * scaling).ConvertAll<Curve>((Line a) => new LineCurve(a));
			}
			else
			{
				curves = geodesicMesh.CreateSegmentCurves(translation * scaling, absTol, angTol);
			}
			return curves;
		}

		/// <summary>
		/// Fills either brep or lines depending on faces and leaves the other as the caller passed
		/// it. Returns true on every path.
		/// </summary>
		public static bool geodesicDome(Point3d origin, double radius, Tools.Geodesic.GeoTYPE type, bool buckyBall, int frequency, bool faces, Tools.Geodesic.BuckyClassTYPE buckyClass, ref List<Curve> lines, ref Brep brep)
		{
			double absTol;
			double angTol;
			FenraRix.getTolerances(out absTol, out angTol);
			Transform translation = Transform.Translation(origin.X, origin.Y, origin.Z);
			Transform scaling = Transform.Scale(Plane.WorldXY, radius, radius, radius);
			GeodesicSettings geodesic = new GeodesicSettings(type, buckyBall, frequency, buckyClass);
			GeodesicMesh geodesicMesh = new GeodesicMesh(geodesic);
			geodesicMesh.ComputeFrequencyCounts();
			geodesicMesh.BuildVertexTable();
			if (geodesicMesh.skipTriangleCenters)
			{
				geodesicMesh.BuildFilteredEdges();
			}
			else
			{
				geodesicMesh.BuildEdgeTable();
				geodesicMesh.BuildFaceTable();
			}
			if (geodesic.Triangulate)
			{
				if (faces)
				{
					brep = geodesicMesh.CreateSegmentBrep(translation * scaling, absTol, angTol);
				}
				else
				{
					lines = geodesicMesh.GetOrientedSegmentLines(translation * scaling).ConvertAll<Curve>((Line a) => new LineCurve(a));
				}
				return true;
			}
			if (faces)
			{
				brep = geodesicMesh.CreateJoinedSphereBrep(translation * scaling);
			}
			else
			{
				lines = geodesicMesh.GetSegmentLines(translation * scaling).ConvertAll<Curve>((Line a) => new LineCurve(a));
			}
			return true;
		}
		public static List<LineCurve> CurveNetworkForceDensity(List<Curve> curves, double edgeRatio, bool locPlane, int numLoops, bool eqLength, Brep targetSrf, int maxFaceEdgeCount, double eqLengthPower, double tol)
		{
			// Fewer than four curves or fewer than one loop gives null without relaxing.
			if (curves.Count < 4)
				return null;
			if (numLoops < 1)
				return null;
			return MeshUtilities.RelaxStructuralLines(curves, edgeRatio, locPlane, numLoops, eqLength, targetSrf, maxFaceEdgeCount, eqLengthPower, tol);
		}
		public static List<LineCurve> CurveNetworkForceEqLength(List<Curve> curves, int numLoops, Brep targetSrf, int maxFaceEdgeCount, double ratio, bool repelFirstIntern, bool repelShort, double targLen, bool eq, ref List<Line> resid, double collapseTol, ref List<Point3d> restraintPts)
		{
			// Same guards as CurveNetworkForceDensity; resid and restraintPts are filled by
			// reference.
			if (curves.Count < 4)
				return null;
			if (numLoops < 1)
				return null;
			return MeshUtilities.SolveStructuralLinesClamped(curves, numLoops, targetSrf, maxFaceEdgeCount, ratio, repelFirstIntern, repelShort, eq, targLen, ref resid, collapseTol, ref restraintPts);
		}
		public static Mesh repelVerts(Mesh mesh, double edgeRatio, bool localPlane, int numLoops, bool eqLength, Brep targetSrf)
		{
			if (mesh == null)
				return null;
			// With no loops the input mesh itself is returned; otherwise a duplicate is smoothed,
			// so the input is left unchanged. edgeRatio is narrowed to float.
			if (numLoops < 1)
				return mesh;
			return MeshUtilities.SmoothMeshVertices(mesh.DuplicateMesh(), (float)edgeRatio, localPlane, numLoops, eqLength, targetSrf);
		}
		public static NurbsSurface inflateSurface(NurbsSurface srf, double pressure, List<GeometryBase> restraints, double restraintProximity, bool redraw)
		{
			return BrepEdgeEditing.ConformNurbsSurface(srf, pressure, restraints, restraintProximity, redraw);
		}
		/// <summary>
		/// Restraints are split by type into points, curves and Breps; any other geometry type is
		/// ignored.
		/// </summary>
		public static Mesh inflateMesh(Mesh mesh, double pressure, double E, double poisson, double density, List<GeometryBase> restraints, double restraintProximity, bool redraw)
		{
			if (mesh == null)
				return null;
			List<Point3d> points = new List<Point3d>();
			List<Curve> curves = new List<Curve>();
			List<Brep> breps = new List<Brep>();
			if (restraints != null)
			{
				foreach (GeometryBase geometryBase in restraints)
				{
					if (geometryBase is Rhino.Geometry.Point)
					{
						points.Add(((Rhino.Geometry.Point)geometryBase).Location);
					}
					else if (geometryBase is Curve)
					{
						curves.Add((Curve)geometryBase);
					}
					else if (geometryBase is Brep)
					{
						breps.Add((Brep)geometryBase);
					}
				}
			}
			Mesh inflated = MeshUtilities.TryBuildMesh(mesh, pressure, E, poisson, density, points, curves, breps, restraintProximity, redraw);
			if (inflated == null)
				return null;
			// If the result has more faces than the input but the same vertex count, its vertex
			// positions are copied onto a duplicate of the input so the input's faces are kept.
			// For example, 100 faces and 121 vertices in and 200 faces and 121 vertices out gives
			// the copy.
			if (inflated.Faces.Count <= mesh.Faces.Count || inflated.Vertices.Count != mesh.Vertices.Count)
			{
				return inflated;
			}
			Mesh copy = mesh.DuplicateMesh();
			for (int i = 0; i < inflated.Vertices.Count; i++)
			{
				copy.Vertices.SetVertex(i, inflated.Vertices[i]);
			}
			return copy;
		}
		/// <summary>
		/// Repeats the solve, scaling pressure by target over measured height until the height is
		/// within accept of targetHeight.
		/// </summary>
		public static Mesh inflateMesh(Mesh mesh, Plane basePlane, double targetHeight, double accept, int permissibleLoops, double initialPressure, out double pressure, List<GeometryBase> restraints, double restraintProximity, bool redraw)
		{
			pressure = initialPressure;
			// A near-zero starting pressure becomes 100 times the document tolerance, for example
			// 0.1 at 0.001. pressure is set before the mesh null check, so the out value always
			// has a value.
			if (Math.Abs(pressure) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
			{
				pressure = 100 * RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
			}
			if (mesh == null)
				return null;
			List<Point3d> points = new List<Point3d>();
			List<Curve> curves = new List<Curve>();
			List<Brep> breps = new List<Brep>();
			if (restraints != null)
			{
				foreach (GeometryBase geometryBase in restraints)
				{
					if (geometryBase is Rhino.Geometry.Point)
					{
						points.Add(((Rhino.Geometry.Point)geometryBase).Location);
					}
					else if (geometryBase is Curve)
					{
						curves.Add((Curve)geometryBase);
					}
					else if (geometryBase is Brep)
					{
						breps.Add((Brep)geometryBase);
					}
				}
			}
			// Material values are fixed here: E 1000, Poisson 0.25, density 0.
			Mesh inflated = MeshUtilities.TryBuildMesh(mesh, pressure, 1000.0, 0.25, 0.0, points, curves, breps, restraintProximity, redraw);
			if (inflated == null)
				return null;
			int loop = 0;
			double height = 0.0;
			if (basePlane.IsValid)
			{
				Box worldBox = Box.Empty;
				BoundingBox boundingBox = inflated.GetBoundingBox(basePlane, out worldBox);
				// With a base plane, height is measured in plane coordinates as the larger of the
				// top Z and the negated bottom Z, so bulging to either side counts.
				height = Math.Max(boundingBox.Max.Z, -boundingBox.Min.Z);
			}
			else
			{
				// Without a plane, height is the largest distance from any inflated vertex to the
				// original mesh.
				foreach (Point3d vertex in inflated.Vertices.ToList<Point3f>().ConvertAll<Point3d>((Point3f a) => new Point3d((double)a.X, (double)a.Y, (double)a.Z)))
				{
					Point3d closest = mesh.ClosestPoint(vertex);
					double distance = closest.DistanceTo(vertex);
					if (distance > height)
					{
						height = distance;
					}
				}
			}
			// With zero or negative permissibleLoops the loop never runs and the result is null;
			// otherwise up to permissibleLoops + 1 heights are checked.
			while (loop <= permissibleLoops && permissibleLoops > 0)
			{
				if (height < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
				{
					return null;
				}
				// Converges once the measured height is within accept of the target. If more faces
				// came back than the input had with the same vertex count, the vertices are
				// copied onto the input topology.
				if (Math.Abs(targetHeight - height) < accept)
				{
					if (inflated.Faces.Count > mesh.Faces.Count && inflated.Vertices.Count == mesh.Vertices.Count)
					{
						Mesh copy = mesh.DuplicateMesh();
						for (int i = 0; i < inflated.Vertices.Count; i++)
						{
							copy.Vertices.SetVertex(i, inflated.Vertices[i]);
						}
						return copy;
					}
					return inflated;
				}
				// Stops before another rebuild on the last pass, so at most permissibleLoops
				// rebuilds follow the first solve.
				if (loop == permissibleLoops)
					break;
				// Proportional update: target 2 with measured height 1 doubles the pressure, for
				// example from 0.5 to 1.
				pressure *= targetHeight / height;
				inflated = MeshUtilities.TryBuildMesh(mesh, pressure, 1000.0, 0.25, 0.0, points, curves, breps, restraintProximity, redraw);
				if (inflated == null)
					return null;
				height = 0.0;
				if (basePlane.IsValid)
				{
					Box worldBox = Box.Empty;
					BoundingBox boundingBox = inflated.GetBoundingBox(basePlane, out worldBox);
					height = Math.Max(boundingBox.Max.Z, -boundingBox.Min.Z);
				}
				else
				{
					foreach (Point3d vertex in inflated.Vertices.ToList<Point3f>().ConvertAll<Point3d>((Point3f a) => new Point3d((double)a.X, (double)a.Y, (double)a.Z)))
					{
						Point3d closest = mesh.ClosestPoint(vertex);
						double distance = closest.DistanceTo(vertex);
						if (distance > height)
						{
							height = distance;
						}
					}
				}
				loop++;
			}
			return null;
		}
		/// <summary>
		/// Thin wrapper with a null guard; the relax settings come entirely from p.
		/// </summary>
		public static Mesh minShapeMesh(Mesh mesh, Geometry.MeshRelaxParams p)
		{
			if (mesh == null)
				return null;
			return MeshUtilities.RelaxMesh(mesh, p);
		}

		public static Mesh minShapeMesh(Mesh mesh, List<GeometryBase> restraints, double restraintProximity, List<double> strengthFactors, List<Curve> modifyCurves, List<Curve> displacements, Geometry.MeshRelaxParams p, bool redraw)
		{
			if (mesh == null)
				return null;
			List<Point3d> points = new List<Point3d>();
			List<Curve> curves = new List<Curve>();
			List<Brep> breps = new List<Brep>();
			if (restraints != null)
			{
				foreach (GeometryBase geometryBase in restraints)
				{
					if (geometryBase is Rhino.Geometry.Point)
					{
						points.Add(((Rhino.Geometry.Point)geometryBase).Location);
					}
					else if (geometryBase is Curve)
					{
						curves.Add((Curve)geometryBase);
					}
					else if (geometryBase is Brep)
					{
						breps.Add((Brep)geometryBase);
					}
				}
			}
			// A null strengthFactors becomes a single factor of 1.0, and null displacements become
			// an empty list; modifyCurves passes through unchanged.
			return MeshUtilities.RelaxMeshWithLists(mesh, points, curves, breps, restraintProximity, (strengthFactors == null) ? new List<double> { 1.0 } : strengthFactors, modifyCurves, (displacements == null) ? new List<Curve>() : displacements, p, redraw);
		}
		public static Mesh meshBrep(Brep brep, double size, double tol)
		{
			return MeshBrepConverter.CreatePatchFromBrep(brep, size, tol);
		}
		public static Mesh resizeMesh(Mesh mesh, double size, int maxLoops)
		{
			if (mesh == null)
				return null;
			// With no loops the input mesh itself is returned.
			if (maxLoops < 1)
				return mesh;
			return MeshUtilities.RefineMeshEdges(mesh, size, maxLoops);
		}
		public static List<LineCurve> compMesh(Polyline e1, List<Polyline> ie, Brep orig)
		{
			return MeshBrepConverter.ExtractCornerLines(e1, ie, orig);
		}
		/// <summary>
		/// Needs at least one value. Values are normalised by the range between their minimum and
		/// maximum and spread over intvl, or over 0 to 1 when intvl is invalid. For example, values
		/// 2, 4, 6 give 0, 0.5, 1, or 0.2, 0.5, 0.8 over 0.2 to 0.8.
		/// </summary>
		public static Mesh falseColorMesh(Mesh m, List<double> vals, bool absolute, Interval intvl)
		{
			if (vals.Count == 0)
				return null;
			Mesh mesh = m.DuplicateMesh();
			// Only the first count values are coloured, but every value in vals still counts
			// toward min and max.
			int count = Math.Min(mesh.Vertices.Count, vals.Count);
			List<double> values;
			double min;
			double max;
			if (absolute)
			{
				// In absolute mode, magnitudes go into a new list, so vals itself is not changed.
				double value = Math.Abs(vals[0]);
				min = value;
				max = value;
				values = new List<double>(vals.Count);
				values.Add(value);
				for (int i = 1; i < vals.Count; i++)
				{
					value = Math.Abs(vals[i]);
					if (value < min)
					{
						min = value;
					}
					if (value > max)
					{
						max = value;
					}
					values.Add(value);
				}
			}
			else
			{
				values = vals;
				max = vals[0];
				min = vals[0];
				for (int j = 1; j < vals.Count; j++)
				{
					if (vals[j] < min)
					{
						min = vals[j];
					}
					if (vals[j] > max)
					{
						max = vals[j];
					}
				}
			}
			// Equal min and max, including a single value, gives null, since the range would be
			// zero.
			if (max == min)
			{
				return null;
			}
			double range = max - min;
			double low = 0.0;
			double high = 1.0;
			if (intvl.IsValid)
			{
				low = intvl.Min;
				high = intvl.Max;
			}
			double span = high - low;
			int k = 0;
			// Existing colours are cleared so colour k lines up with vertex k.
			mesh.VertexColors.Clear();
			for (; k < count; k++)
			{
				mesh.VertexColors.Add(valleBex.contourColour(low + (values[k] - min) / range * span));
			}
			// Vertices without a matching value get Color.Empty, so there is one colour for every
			// vertex.
			for (; k < mesh.Vertices.Count; k++)
			{
				mesh.VertexColors.Add(Color.Empty);
			}
			return mesh;
		}
		public static List<Polyline> meshPaths(Mesh mesh, double angTol)
		{
			if (mesh == null)
				return null;
			// Null mesh gives null; otherwise edge loops are traced within angTol.
			return MeshBrepConverter.TraceEdgeLoops(mesh, angTol);
		}
		public static List<Curve> calcStreamLines(List<Line> vectorLines, Mesh mesh, double spacing)
		{
			// Vector lines are chained into curves over the mesh at the given spacing.
			return PolylineGeometry.ChainLinesIntoCurves(vectorLines, mesh, spacing);
		}
		public static List<Box> ocTree(List<Point3d> points, int maxLeafPoints, Plane basePlane, Point3d oppCrnr, bool empty, double tol, ref List<int> leafCounts)
		{
			// leafCounts is filled by reference alongside the returned leaf boxes.
			return GeometryTools.BuildOctreeBoxes(points, maxLeafPoints, basePlane, oppCrnr, empty, tol, ref leafCounts);
		}
	}
}
