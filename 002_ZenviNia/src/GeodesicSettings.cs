/*
 * Runs an interactive Rhino command that builds geodesic geometry from two picks: a base point,
 * then a point whose distance from it sets the size. RunCommand drives a GetPoint subclass and
 * keeps calling Get while the user changes command-line options. The option values live in static
 * fields of the getter, and each change rebuilds unscaled preview lines that OnDynamicDraw scales
 * by the mouse distance. The final pick rebuilds the geometry at full size and adds lines or breps
 * to the active document. The settings constructor normalizes the frequency before a GeodesicMesh
 * reads it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ZenviNia.Tools.Geodesic;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

internal class GeodesicSettings
{
	internal class GeodesicPointGetter : GetPoint
	{
		/// <summary>
		/// Stays Unset until the first pick, and OnDynamicDraw draws nothing while it is Unset;
		/// afterwards it is the scaling centre for the preview and the translation target for the
		/// built geometry.
		/// </summary>
		internal Point3d BasePoint = Point3d.Unset;

		/// <summary>
		/// Follows the mouse and is overwritten by the second pick; its distance to BasePoint is
		/// the scale factor for both the preview and the final geometry.
		/// </summary>
		internal Point3d MousePoint;

		/// <summary>
		/// Preview lines built with identity scaling; each BuildGeometry call with drawLine true
		/// replaces this list.
		/// </summary>
		internal List<Line> Lines = new List<Line>();

		private OptionInteger frequencyOption = null;

		private OptionToggle buckyClassOption = null;

		private OptionToggle buckyOption = null;

		private OptionToggle solidOption = null;

		/// <summary>
		/// Each index stays -1 while its option is not registered, so HandleOption compares against
		/// it without a match.
		/// </summary>
		private int geoTypeIndex = -1;

		private int buckyClassIndex = -1;

		private int buckyIndex = -1;

		private int solidIndex = -1;

		private int frequencyIndex = -1;

		/// <summary>
		/// These are static, so the last chosen values carry over to later runs of the command in
		/// the same session.
		/// </summary>
		internal static int Frequency = 3;

		internal static BuckyClassTYPE BuckyClassValue = BuckyClassTYPE.ONE;

		internal static bool IsBucky = true;

		internal static bool IsSolid = false;

		internal static GeoTYPE GeoTypeValue = GeoTYPE.ICOSAHEDRON;

		internal GeodesicPointGetter()
		{
			string[] listValues = new string[3]
			{
				GeoTYPE.ICOSAHEDRON.ToString(),
				GeoTYPE.OCTAHEDRON.ToString(),
				GeoTYPE.TETRAHEDRON.ToString()
			};
			// The list order must follow GeoTYPE's numeric order, since the index is cast from the
			// enum here and back to GeoTYPE in HandleOption.
			int listCurrentIndex = (int)GeoTypeValue;
			geoTypeIndex = AddOptionList(StringTable.nqc(60841), listValues, listCurrentIndex);
			bool currentValue = BuckyClassValue == BuckyClassTYPE.ONE;
			// The class is offered only without bucky mode, since NormalizeFrequency keeps bucky
			// domes at class ONE.
			if (!IsBucky)
			{
				buckyClassOption = new OptionToggle(currentValue, BuckyClassTYPE.TWO.ToString(), BuckyClassTYPE.ONE.ToString());
				buckyClassIndex = AddOptionToggle(StringTable.nqc(60649), ref buckyClassOption);
			}
			frequencyOption = new OptionInteger(Frequency);
			frequencyIndex = AddOptionInteger(StringTable.nqc(60655), ref frequencyOption, StringTable.nqc(60644));
			// Both toggles share the same off and on labels.
			buckyOption = new OptionToggle(IsBucky, StringTable.nqc(60663), StringTable.nqc(60557));
			solidOption = new OptionToggle(IsSolid, StringTable.nqc(60663), StringTable.nqc(60557));
			buckyIndex = AddOptionToggle(StringTable.nqc(60546), ref buckyOption);
			solidIndex = AddOptionToggle(StringTable.nqc(60568), ref solidOption);
			PermitOrthoSnap(boolVal: true);
			AcceptNumber(acceptNumber: true, acceptUndoRedo: false);
			if (!BasePoint.IsValid)
			{
				SetCommandPrompt(StringTable.nqc(60574));
			}
		}

		internal void HandleOption(double atolerance, double angleTolerance)
		{
			CommandLineOption commandLineOption = Option();
			if (commandLineOption.Index == geoTypeIndex)
			{
				GeoTypeValue = (GeoTYPE)commandLineOption.CurrentListOptionIndex;
			}
			else if (commandLineOption.Index == buckyIndex)
			{
				IsBucky = buckyOption.CurrentValue;
				// The class toggle is registered only once, the first time bucky mode is switched
				// off. While BasePoint is still unset the prompt stays unchanged and this getter is
				// reused. Here the toggle values are ordered TWO/ONE with current true for ONE, as in
				// the constructor.
				if (!IsBucky && buckyClassIndex < 0)
				{
					buckyClassOption = new OptionToggle(BuckyClassValue == BuckyClassTYPE.ONE, BuckyClassTYPE.TWO.ToString(), BuckyClassTYPE.ONE.ToString());
					buckyClassIndex = AddOptionToggle(StringTable.nqc(60605), ref buckyClassOption);
				}
			}
			else if (commandLineOption.Index == buckyClassIndex)
			{
				// The toggle's true side stands for ONE, matching how it was created.
				BuckyClassValue = (buckyClassOption.CurrentValue ? BuckyClassTYPE.ONE : BuckyClassTYPE.TWO);
			}
			else if (commandLineOption.Index == solidIndex)
			{
				IsSolid = solidOption.CurrentValue;
			}
			else if (commandLineOption.Index == frequencyIndex)
			{
				Frequency = frequencyOption.CurrentValue;
			}
			// The preview lines are rebuilt after every option change, so the next dynamic draw
			// reflects the new settings.
			BuildGeometry(drawLine: true, atolerance, angleTolerance);
		}

		protected override void OnMouseMove(GetPointMouseEventArgs e)
		{
			MousePoint = e.Point;
		}

		protected override void OnDynamicDraw(GetPointDrawEventArgs e)
		{
			if (!BasePoint.IsValid)
			{
				return;
			}
			// Example: a base point at (0,0,0) and the mouse at (3,4,0) give a factor of 5.
			Transform transform = Transform.Scale(BasePoint, MousePoint.DistanceTo(BasePoint));
			for (int i = 0; i < Lines.Count; i++)
			{
				Line line = Lines[i];
				// Line is a struct, so only the local copy is transformed; the stored Lines stay
				// unscaled and each frame rescales them.
				line.Transform(transform);
				e.Display.DrawLine(line, Color.Red);
			}
			base.OnDynamicDraw(e);
		}

		internal void BuildGeometry(bool drawLine, double atolerance, double angleTolerance)
		{
			// Geometry is built at the origin, scaled, then translated. The product translation *
			// scaling applies the scale first and then the move to BasePoint.
			Transform translation = Transform.Translation(BasePoint.X, BasePoint.Y, BasePoint.Z);
			Transform scaling;
			if (drawLine)
			{
				scaling = Transform.Identity;
			}
			else
			{
				// The geometry is scaled about the origin before the move; for example, a base
				// point at (10,0,0) and a pick at (13,4,0) scale by 5 and then shift by (10,0,0).
				scaling = Transform.Scale(Point3d.Origin, MousePoint.DistanceTo(BasePoint));
			}
			// The settings constructor clamps and rounds the frequency, so the mesh may use a
			// larger value than the option shows.
			GeodesicMesh geodesicMesh = new GeodesicMesh(new GeodesicSettings(GeoTypeValue, IsBucky, Frequency, BuckyClassValue));
			geodesicMesh.ComputeFrequencyCounts();
			geodesicMesh.BuildVertexTable();
			// skipTriangleCenters selects either filtered edges alone or full edge and face
			// tables.
			if (geodesicMesh.skipTriangleCenters)
			{
				geodesicMesh.BuildFilteredEdges();
			}
			else
			{
				geodesicMesh.BuildEdgeTable();
				geodesicMesh.BuildFaceTable();
			}
			List<Line> lines = new List<Line>();
			if (IsBucky)
			{
				// A solid is made only on the final build, and the preview always shows lines;
				// when a brep is added, lines stays empty, so the loop below adds nothing.
				if (!drawLine && IsSolid)
				{
					Brep brep = geodesicMesh.CreateSegmentBrep(translation * scaling, atolerance, angleTolerance);
					RhinoDoc.ActiveDoc.Objects.AddBrep(brep);
				}
				else
				{
					lines = geodesicMesh.GetOrientedSegmentLines(translation * scaling);
				}
			}
			else if (IsSolid && !drawLine)
			{
				Brep sphere = geodesicMesh.CreateJoinedSphereBrep(translation * scaling);
				RhinoDoc.ActiveDoc.Objects.AddBrep(sphere);
			}
			else
			{
				lines = geodesicMesh.GetSegmentLines(translation * scaling);
			}
			int count = lines.Count;
			// Preview builds only store the lines and add nothing to the document.
			if (drawLine)
			{
				Lines = lines;
				return;
			}
			for (int i = 0; i < count; i++)
			{
				RhinoDoc.ActiveDoc.Objects.AddLine(lines[i]);
			}
		}
	}

	internal bool IsEnabled = false;

	internal double Radius = 1.0;

	internal double Ratio = 0.5;

	internal int Frequency = 3;

	internal BuckyClassTYPE BuckyClass = BuckyClassTYPE.ONE;

	internal GeoTYPE GeoType = GeoTYPE.ICOSAHEDRON;

	internal long Divisions = 6L;

	internal string Label = "";

	internal bool IsClosed = false;

	internal bool IsNormalized = true;

	internal bool Triangulate = true;

	internal bool IsPreview = false;

	internal bool IsSelected = false;

	internal double Scale = 1.0;

	internal GeodesicSettings()
	{
	}

	/// <summary>
	/// The bucky flag becomes Triangulate, and the frequency is raised to at least 1 before
	/// rounding.
	/// </summary>
	internal GeodesicSettings(GeoTYPE geoType, bool buckyClassSwitch, int frequency, BuckyClassTYPE buckyClassType)
	{
		GeoType = geoType;
		BuckyClass = buckyClassType;
		Triangulate = buckyClassSwitch;
		Frequency = Math.Max(1, frequency);
		NormalizeFrequency();
	}

	internal static Result RunCommand()
	{
		// These defaults apply without an active document; a document can only tighten the linear
		// tolerance below 0.0001, while its angle tolerance replaces the one-degree default.
		double tolerance = 0.0001;
		double angleTolerance = Math.PI / 180.0;
		RhinoDoc activeDoc = RhinoDoc.ActiveDoc;
		if (activeDoc != null)
		{
			tolerance = Math.Min(tolerance, activeDoc.ModelAbsoluteTolerance);
			angleTolerance = activeDoc.ModelAngleToleranceRadians;
		}
		GeodesicPointGetter geodesicPointGetter = new GeodesicPointGetter();
		GetResult getResult = geodesicPointGetter.Get();
		// Options chosen before the first pick only change the static settings, because the
		// preview stays hidden until BasePoint is set.
		while (getResult == GetResult.Option)
		{
			geodesicPointGetter.HandleOption(tolerance, angleTolerance);
			getResult = geodesicPointGetter.Get();
		}
		// Any result other than a point ends the command with nothing added.
		if (getResult != GetResult.Point)
		{
			return Result.Failure;
		}
		// BasePoint is set before the preview is built, so the lines are translated to it.
		geodesicPointGetter.BasePoint = geodesicPointGetter.Point();
		geodesicPointGetter.BuildGeometry(drawLine: true, tolerance, angleTolerance);
		geodesicPointGetter.SetCommandPrompt(StringTable.nqc(60803));
		getResult = geodesicPointGetter.Get();
		while (getResult == GetResult.Option)
		{
			geodesicPointGetter.HandleOption(tolerance, angleTolerance);
			getResult = geodesicPointGetter.Get();
		}
		if (getResult != GetResult.Point)
		{
			return Result.Failure;
		}
		// The picked point, not the last mouse position, fixes the final size.
		geodesicPointGetter.MousePoint = geodesicPointGetter.Point();
		geodesicPointGetter.BuildGeometry(drawLine: false, tolerance, angleTolerance);
		RhinoDoc.ActiveDoc.Views.Redraw();
		return Result.Success;
	}

	internal void NormalizeFrequency()
	{
		// Bucky mode rounds Frequency up to a multiple of 3 and forces class ONE, so the parity
		// step below runs only without it; for example, 4 becomes 6 and 1 becomes 3.
		if (Triangulate)
		{
			int remainder = Frequency % 3;
			if (remainder != 0)
			{
				Frequency += 3 - remainder;
			}
			IsNormalized = true;
			BuckyClass = BuckyClassTYPE.ONE;
		}
		// Class TWO rounds Frequency up to an even value: 5 becomes 6, while 4 stays 4.
		if (BuckyClass != BuckyClassTYPE.TWO)
		{
			return;
		}
		int parity = Frequency % 2;
		if (parity != 0)
		{
			Frequency++;
		}
	}
}
