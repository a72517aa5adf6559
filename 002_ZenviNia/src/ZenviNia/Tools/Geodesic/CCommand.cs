/*
 * Runs an interactive command that previews a geodesic sphere and then adds it to the active Rhino
 * document. CCommand holds the generation settings and rounds the frequency to suit the bucky ball
 * or class setting. GetGeodesicSphere keeps the user's option choices in static fields, so they
 * carry over between runs. Generate asks for an origin and rebuilds an unscaled preview after
 * every option change. It then asks for a sphere point, whose distance from the origin sets the
 * size, and Calculate adds the final lines or Brep built through CGeodesic.
 */
using System;

namespace ZenviNia.Tools.Geodesic
{
	internal class CCommand
	{
		internal bool ParabolicFlag = false;
		internal double ParabolicRadius = 1.0;
		internal double ParabolicFocus = 0.5;
		/// <summary>
		/// The default of 3 already meets validate's multiple-of-three rule for bucky balls.
		/// </summary>
		internal int freq = 3; 
		internal BuckyClassTYPE classt = BuckyClassTYPE.ONE; 
		internal GeoTYPE polyt = GeoTYPE.ICOSAHEDRON; 
		internal long filet = 6;
		internal string filename=""; 
		internal bool verbose_flag=false; 
		internal bool sphere_flag=true;
		internal bool buckyball=true;
		internal bool faceflag=false;
		internal bool suppress_status=false;
		internal double E=1.0;
		internal CCommand()
		{
		}
		/// <summary>
		/// Clamps the frequency to at least 1 before validate, so 0 or a negative value becomes 1.
		/// Validate may raise it further: a bucky ball turns 1 into 3, and class TWO turns 1 into
		/// 2.
		/// </summary>
		internal CCommand(GeoTYPE polyType, bool buckyBall, int Frequency, BuckyClassTYPE BuckyClass)
		{
			polyt=polyType;
			classt=BuckyClass;
			buckyball=buckyBall;
			freq=Math.Max(1, Frequency);
			validate();
		}
		internal static Rhino.Commands.Result Generate()
		{
			// The tolerance is the smaller of 0.0001 and the document's absolute tolerance, so a
			// document value of 0.001 still gives 0.0001. Without an active document both defaults
			// stay.
			double tol = 0.0001;
			double angTol = Rhino.RhinoMath.ToRadians(1.0);
			Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
			if (doc != null)
			{
				tol = Math.Min(tol, doc.ModelAbsoluteTolerance);
				angTol = doc.ModelAngleToleranceRadians;
			}
			GetGeodesicSphere go = new GetGeodesicSphere();
			Rhino.Input.GetResult res = go.Get();
			// Each option click updates the settings and rebuilds the preview before asking again.
			// Any result other than a point, such as a cancel, ends the command with Failure.
			while (res == Rhino.Input.GetResult.Option)
			{
				go.processOptions(tol, angTol);
				res = go.Get();
			}
			if (res != Rhino.Input.GetResult.Point)
				return Rhino.Commands.Result.Failure;

			// The origin must be set before Calculate, because the preview lines are translated to
			// it.
			go.mOrigin = go.Point();
			go.Calculate(true, tol, angTol);

			go.SetCommandPrompt("Select Sphere point: ");
			res = go.Get();
			while (res == Rhino.Input.GetResult.Option)
			{
				go.processOptions(tol, angTol);
				res = go.Get();
			}
			if (res != Rhino.Input.GetResult.Point)
				return Rhino.Commands.Result.Failure;

			// The second point's distance from the origin becomes the scale, and Calculate(false)
			// adds the final geometry to the document.
			go.tpoint = go.Point();
			go.Calculate(false, tol, angTol);

			Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
			return Rhino.Commands.Result.Success;
		}
		internal void validate()
		{
			if (buckyball)
			{
				// Rounds the frequency up to a multiple of three, so 4 becomes 6 and 3 stays 3.
				int x = freq % 3;
				if (x != 0)
					freq += 3 - x;
				sphere_flag = true;
				classt = BuckyClassTYPE.ONE;
			}
			// This branch is reached with TWO only when there is no bucky ball, since the branch
			// above resets the class to ONE. An odd frequency goes up by one, so 5 becomes 6.
			if (classt == BuckyClassTYPE.TWO)
			{
				int x = freq % 2;
				if (x != 0)
					freq++;
			}
		}
		internal class GetGeodesicSphere : Rhino.Input.Custom.GetPoint
		{
			/// <summary>
			/// These fields are static, so the chosen options persist between command runs.
			/// </summary>
			internal static int mFreq = 3;
			internal static BuckyClassTYPE mBuckyClass = BuckyClassTYPE.ONE;
			internal static bool mBuckyBall = true;
			internal static bool mFaces = false;
			internal static GeoTYPE mType = GeoTYPE.ICOSAHEDRON;
			/// <summary>
			/// Stays Unset until the first point is picked, and until then OnDynamicDraw draws none
			/// of the sphere lines.
			/// </summary>
			internal Rhino.Geometry.Point3d mOrigin = Rhino.Geometry.Point3d.Unset;
			internal Rhino.Geometry.Point3d tpoint;
			internal System.Collections.Generic.List<Rhino.Geometry.Line> mLines = new System.Collections.Generic.List<Rhino.Geometry.Line>();
			Rhino.Input.Custom.OptionInteger mFreqOption = null;
			Rhino.Input.Custom.OptionToggle mOptClass = null;
			Rhino.Input.Custom.OptionToggle mOptBucky = null;
			Rhino.Input.Custom.OptionToggle mOptFaces = null;
			int mOptTypeIndex = -1;
			int mOptClassIndex = -1;
			int mOptBuckyIndex = -1;
			int mOptFaceIndex = -1;
			int mOptFreqIndex = -1;

			internal GetGeodesicSphere()
			{
				// The list order must match GeoTYPE's integer values, because the current index is
				// cast from mType here and cast back in processOptions.
				string[] strs = new string[] { GeoTYPE.ICOSAHEDRON.ToString(), GeoTYPE.OCTAHEDRON.ToString(), GeoTYPE.TETRAHEDRON.ToString() };
				int currentTypeIndex = (int)CCommand.GetGeodesicSphere.mType;
				mOptTypeIndex= AddOptionList("Type", strs, currentTypeIndex);

				bool currentClasstIndex = CCommand.GetGeodesicSphere.mBuckyClass == BuckyClassTYPE.ONE;
				// The class is offered only without bucky balls, since validate keeps those at
				// class ONE.
				if (!mBuckyBall)
				{
					mOptClass = new Rhino.Input.Custom.OptionToggle(currentClasstIndex, BuckyClassTYPE.TWO.ToString(), BuckyClassTYPE.ONE.ToString());
					mOptClassIndex = AddOptionToggle("Class", ref mOptClass);
				}

				// The frequency is not rounded here; CCommand's constructor adjusts it each time
				// Calculate runs.
				mFreqOption = new Rhino.Input.Custom.OptionInteger(GetGeodesicSphere.mFreq);
				mOptFreqIndex = AddOptionInteger("Freq", ref mFreqOption, "Geodesic Frequency");

				mOptBucky = new Rhino.Input.Custom.OptionToggle(CCommand.GetGeodesicSphere.mBuckyBall, "False", "True");
				mOptFaces = new Rhino.Input.Custom.OptionToggle(CCommand.GetGeodesicSphere.mFaces, "False", "True");
				mOptBuckyIndex = AddOptionToggle("Bucky", ref mOptBucky);
				mOptFaceIndex = AddOptionToggle("Faces", ref mOptFaces);

				this.PermitOrthoSnap(true);
				AcceptNumber(true, false);
				if (!mOrigin.IsValid)
					SetCommandPrompt("Select Origin:");
			}
			internal void processOptions(double tol, double angTol)
			{
				Rhino.Input.Custom.CommandLineOption opt = Option();
				if (opt.Index == mOptTypeIndex)
					CCommand.GetGeodesicSphere.mType = (GeoTYPE)opt.CurrentListOptionIndex;
				else if (opt.Index == mOptBuckyIndex)
				{
					CCommand.GetGeodesicSphere.mBuckyBall= mOptBucky.CurrentValue;
					// The Class toggle is added only once, the first time Bucky is switched off
					// when it was absent at construction.
					if (!mBuckyBall && mOptClassIndex < 0)
					{
						// This toggle lists TWO first, like the one in the constructor, and
						// processOptions reads true as ONE.
						mOptClass = new Rhino.Input.Custom.OptionToggle(CCommand.GetGeodesicSphere.mBuckyClass == BuckyClassTYPE.ONE, BuckyClassTYPE.TWO.ToString(), BuckyClassTYPE.ONE.ToString());
						mOptClassIndex = AddOptionToggle("Class", ref mOptClass);
					}
				}
				else if (opt.Index == mOptClassIndex)
					CCommand.GetGeodesicSphere.mBuckyClass = mOptClass.CurrentValue ? BuckyClassTYPE.ONE : BuckyClassTYPE.TWO;
				else if (opt.Index == mOptFaceIndex)
					CCommand.GetGeodesicSphere.mFaces = mOptFaces.CurrentValue;
				else if (opt.Index == mOptFreqIndex)
					CCommand.GetGeodesicSphere.mFreq = mFreqOption.CurrentValue;
				// Every option change, including one that matches none of the indices above,
				// rebuilds the preview.
				Calculate(true, tol, angTol);
			}
			protected override void OnMouseMove(Rhino.Input.Custom.GetPointMouseEventArgs e)
			{
				tpoint = e.Point;
			}
			protected override void OnDynamicDraw(Rhino.Input.Custom.GetPointDrawEventArgs e)
			{
				if (!mOrigin.IsValid)
				{
					base.OnDynamicDraw(e);
					return;
				}
				// The preview lines are built unscaled around the origin, so scaling them about
				// mOrigin by the cursor's distance gives the current size. For example, a cursor 5
				// units away scales them by 5.
				Rhino.Geometry.Transform xform = Rhino.Geometry.Transform.Scale(mOrigin, tpoint.DistanceTo(mOrigin));
				for (int i = 0; i < mLines.Count; i++)
				{
					Rhino.Geometry.Line l = mLines[i];
					// Line is a struct, so transforming this local copy leaves mLines unscaled for
					// the next frame.
					l.Transform(xform);
					e.Display.DrawLine(l, System.Drawing.Color.Red);
				}
			}
			internal void Calculate(bool pipeline, double tol, double angTol)
			{
				Rhino.Geometry.Transform Trans = Rhino.Geometry.Transform.Translation(mOrigin.X, mOrigin.Y, mOrigin.Z);
				// For the preview the scale is identity and OnDynamicDraw scales later. For the
				// final pass Trans*tScl applies tScl first, scaling about the world origin before
				// translating to mOrigin.
				Rhino.Geometry.Transform tScl = pipeline ? Rhino.Geometry.Transform.Identity : Rhino.Geometry.Transform.Scale(Rhino.Geometry.Point3d.Origin, tpoint.DistanceTo(mOrigin));
				// A fresh CCommand validates the frequency and class, so geo works from the
				// adjusted settings.
				CGeodesic geo = new CGeodesic(new CCommand(mType, mBuckyBall, mFreq, mBuckyClass));
				geo.topology();
				geo.spherical();
				if (geo.bucky_ball)
					geo.bucky_factor();
				else
				{
					geo.chord_factor();
					geo.face_factor();
				}
				System.Collections.Generic.List<Rhino.Geometry.Line> lines = new System.Collections.Generic.List<Rhino.Geometry.Line>();
				if (mBuckyBall)
				{
					// With Faces on, only the final pass adds a Brep, and lines stays empty so no
					// lines are added. The preview always uses wire lines.
					if (!pipeline && mFaces)
					{
						Rhino.Geometry.Brep brep = geo.rhino_buckyFaces(Trans*tScl, tol, angTol);
						Rhino.RhinoDoc.ActiveDoc.Objects.AddBrep(brep);
					}
					else
						lines = geo.rhino_bucky(Trans*tScl);
				}
				else
				{
					if (mFaces && !pipeline)
					{
						Rhino.Geometry.Brep brep = geo.rhinoBrep(Trans * tScl);
						Rhino.RhinoDoc.ActiveDoc.Objects.AddBrep(brep);
					}
					else
						lines = geo.rhino_wire(Trans*tScl);
				}
				int n = lines.Count;
				// The final pass adds each line to the document, while the preview pass replaces
				// mLines, which OnDynamicDraw reads.
				if (!pipeline)
				{
					for (int i = 0; i < n; i++)
						Rhino.RhinoDoc.ActiveDoc.Objects.AddLine(lines[i]);
				}
				else
					mLines = lines;
			}
		}
	}
}
