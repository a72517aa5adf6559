/*
 * Grasshopper components that pass curve and dome inputs to the FenraRix routines and write the
 * results to their outputs. Each component registers its inputs in a fixed order, reads them back
 * by that same index in SolveInstance, and writes everything to output 0. The polyline and
 * polycurve components reshape an existing curve. The three dome components turn a centre, radius,
 * solid type, frequency and class into a dome, and the two hidden ones can also return a closed
 * Brep. The integer parameter class reads an older stored chunk so that saved definitions still
 * load.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using Rhino.Geometry;
using Rhino;

using ZenviNia.BullAnt;
using ZenviNia.Tools;

namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Takes a curve that is exactly a polyline and outputs a simplified version of it, with the
    /// work done by FenraRix.simplifyPolyline.
    /// </summary>
    public class simpPL : GH_Component
    {
        public simpPL() : base("simpPL", "simpPL", "simpPL", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve", GH_ParamAccess.item);

            // The default tolerance is read once, when the inputs are registered, from the active
            // document's absolute tolerance; 0.001 is used when no Rhino document is open, and
            // later changes to the document tolerance do not change this default.
            double RADTOL = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance", GH_ParamAccess.item, RADTOL);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) { pManager.AddCurveParameter("Curve", "C", "Curve", GH_ParamAccess.item); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Curve gCurve = null; GH_Number gnTol = null;
            int Index = 0;
            // Index++ ties each read to the registration order (0 = curve, 1 = tolerance); a
            // missing or invalid curve leaves the output empty.
            if (DA.GetData(Index++, ref gCurve) && gCurve.IsValid)
            {
                DA.GetData(Index++, ref gnTol);

                Polyline pl = new Polyline();
                // TryGetPolyline succeeds only when the curve is already a polyline; other curves
                // get a warning and no output.
                if (!gCurve.Value.TryGetPolyline(out pl))
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Not Polyline");
                else
                {
                    // The simplified polyline is wrapped back into a PolylineCurve so it can leave
                    // through the curve output.
                    Polyline plNew = FenraRix.simplifyPolyline(pl, gnTol.Value);
                    DA.SetData(0, new GH_Curve(new PolylineCurve(plNew)));
                }
            }
        }
        /// <summary>
        /// Grasshopper uses this fixed Guid to match the component in saved definitions, so it must
        /// stay the same.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("8139F2DA-C18E-4E8F-88C3-4E7115F147BA"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.Icon14; } }
    }
    /// <summary>
    /// Rebuilds a curve as a PolyCurve of n pieces, where each piece is a line or a three-point arc
    /// through samples taken along the curve.
    /// </summary>
    public class polyCurve : GH_Component
    {
        public polyCurve() : base("Polycurve from Curve", "CtoPoly", "PolyCurve from Curve", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve", GH_ParamAccess.item);
            // Each output segment uses two samples (a midpoint and an end), so the curve is
            // divided into twice this count.
            pManager.AddIntegerParameter("Segments", "SS", "Number of Segments", GH_ParamAccess.item, 10);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) { pManager.AddCurveParameter("PolyCurve", "PC", "PolyCurve", GH_ParamAccess.item); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Curve gCurve = null;
            GH_Integer nSegs = null;
            int Index = 0;
            // All three reads must succeed and the curve must be valid; otherwise nothing is
            // written.
            if (DA.GetData(Index++, ref gCurve) && gCurve.IsValid && DA.GetData(Index++, ref nSegs))
            {
                Curve C = gCurve.Value;
                int n = nSegs.Value;
                Point3d[] pts = new Point3d[0];
                List<Point3d> lPoints = new List<Point3d>();
                if (C.IsClosed)
                {
                    // A closed curve divided into 2n spans gives 2n points with no repeated end,
                    // so the first point is added again to close the loop: n = 10 gives 20 + 1 =
                    // 21 points.
                    C.DivideByCount(n * 2, true, out pts);
                    lPoints = new List<Point3d>(pts);
                    lPoints.Add(pts[0]);
                }
                else
                {
                    // An open curve is divided into 2n spans with the ends included, so the 2n + 1
                    // points run from the start of the curve to its end and give n segments.
                    C.DivideByCount(n * 2, true, out pts);
                    lPoints = new List<Point3d>(pts);
                }
                PolyCurve pc = new PolyCurve();
                // The first segment starts at the curve start, which is the first division point
                // in both the open and closed cases.
                Point3d start = C.PointAtStart;

                // The tolerance that decides whether a midpoint is close enough to the chord to
                // use a line instead of an arc.
                double RADTOL = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                // Steps by two so that each pass uses the odd point s-1 as the midpoint and the
                // even point s as the end: with n = 2 the points 0..4 give passes at s = 2 and s =
                // 4, which is two segments.
                for (int s = 2; s < lPoints.Count; s += 2)
                {
                    Line l = new Line(start, lPoints[s]);
                    // ClosestPoint with false measures against the infinite line through start and
                    // end; a midpoint within tolerance means the three points are collinear, which
                    // would make a three-point arc degenerate.
                    if(l.ClosestPoint(lPoints[s-1], false).DistanceTo(lPoints[s - 1]) < RADTOL)
                        pc.Append(l);
                    else
                        pc.Append(new Arc(start, lPoints[s - 1], lPoints[s]));
                    // The end of this segment becomes the start of the next, which keeps the
                    // PolyCurve continuous.
                    start = lPoints[s];
                }
                DA.SetData(0, new GH_Curve(pc));
            }
        }
        public override Guid ComponentGuid { get { return new Guid("B756507F-9397-439E-BB69-F80ABF34ED52"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.Icon10; } }
    }
    /// <summary>
    /// Hidden dome component that only returns the dome's edge curves; it always passes false for
    /// the Brep request and ignores the Brep it gets back.
    /// </summary>
    public class GeodesicDomeSS_OBSOLETE : GH_Component
    {
        public GeodesicDomeSS_OBSOLETE() : base("SS Geodesic Dome", "SSDome", "SS Geodesic Dome", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Index is overwritten on each registration so that named values attach to the integer
            // input that was just added.
            int Index = pManager.AddPointParameter("Centre", "Pt", "Centre", GH_ParamAccess.item);
            Index = pManager.AddNumberParameter("Radius", "R", "Radius", GH_ParamAccess.item);
            Index = pManager.AddIntegerParameter("GeoType", "GT", "Geo Type", GH_ParamAccess.item, 0);
            (pManager[Index] as Param_Integer).AddNamedValue("TETRAHEDRON", (int)ZenviNia.Tools.Geodesic.GeoTYPE.TETRAHEDRON);
            (pManager[Index] as Param_Integer).AddNamedValue("OCTAHEDRON", (int)ZenviNia.Tools.Geodesic.GeoTYPE.OCTAHEDRON);
            (pManager[Index] as Param_Integer).AddNamedValue("ICOSAHEDRON", (int)ZenviNia.Tools.Geodesic.GeoTYPE.ICOSAHEDRON);

            pManager.AddBooleanParameter("RemoveLowPoints", "RL", "Remove Low Nodes", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("Frequency", "F", "Frequency", GH_ParamAccess.item, 3);
            Index = pManager.AddIntegerParameter("Bucklminster Type", "BM", "Bucklminster Type", GH_ParamAccess.item, 1);
            (pManager[Index] as Param_Integer).AddNamedValue("ONE", (int)ZenviNia.Tools.Geodesic.BuckyClassTYPE.ONE);
            (pManager[Index] as Param_Integer).AddNamedValue("TWO", (int)ZenviNia.Tools.Geodesic.BuckyClassTYPE.TWO);

            // GeoType, Frequency and the class type are optional; the solve falls back to its
            // local defaults when they are empty.
            pManager[2].Optional = pManager[4].Optional = pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) { pManager.AddCurveParameter("Curves", "C", "Curves", GH_ParamAccess.list); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Starting values that stay in place when an optional input supplies nothing.
            Point3d pt = Point3d.Origin;
            double dRadius = 1;
            int n = 0;
            int freq = 3;
            ZenviNia.Tools.Geodesic.BuckyClassTYPE bm = Geodesic.BuckyClassTYPE.ONE;
            ZenviNia.Tools.Geodesic.GeoTYPE gt = Geodesic.GeoTYPE.ICOSAHEDRON;
            bool lowRemoved = true;
            // A centre point and a strictly positive radius are both required; without them the
            // output is left empty.
            if (DA.GetData(0, ref pt) && !(pt == null || !pt.IsValid) && DA.GetData(1, ref dRadius) && dRadius > 0)
            {
                if (DA.GetData(2, ref n))
                {  try { gt = (ZenviNia.Tools.Geodesic.GeoTYPE)n; } catch(Exception) { } }
                DA.GetData(3, ref lowRemoved);
                DA.GetData(4, ref freq);
                // n is reused here for the class type after it has been used for the solid type.
                if (DA.GetData(5, ref n))
                { try { bm = (ZenviNia.Tools.Geodesic.BuckyClassTYPE)n; } catch (Exception) { } }

                List<Curve> lC = new List<Curve>();
                Brep breps = null;
                // geodesicDome fills lC through ref and returns whether it succeeded; the output
                // is set only on success.
                if (FenraRix.geodesicDome(pt, dRadius, gt, lowRemoved, freq, false, bm, ref lC, ref breps))
                    DA.SetDataList(0, lC);
            }
        }
        public override Guid ComponentGuid { get { return new Guid("EF5B97F6-A6D1-49B8-BE47-DFAB043FF77D"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.Icon22; } }
    }
    /// <summary>
    /// Hidden dome component with a BodyBrep switch; its generic geometry output carries either one
    /// Brep or the list of curves.
    /// </summary>
    public class GeodesicDomeSS2_OBSOLETE : GH_Component
    {
        public GeodesicDomeSS2_OBSOLETE() : base("SS Geodesic Dome BODY", "SSDome", "SS Geodesic Dome BODY", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            int Index = pManager.AddPointParameter("Centre", "Pt", "Centre", GH_ParamAccess.item);
            Index = pManager.AddNumberParameter("Radius", "R", "Radius", GH_ParamAccess.item);
            Index = pManager.AddIntegerParameter("GeoType", "GT", "Geo Type", GH_ParamAccess.item);
                (pManager[Index] as Param_Integer).AddNamedValue("TETRAHEDRON", (int)ZenviNia.Tools.Geodesic.GeoTYPE.TETRAHEDRON);
                (pManager[Index] as Param_Integer).AddNamedValue("OCTAHEDRON", (int)ZenviNia.Tools.Geodesic.GeoTYPE.OCTAHEDRON);
                (pManager[Index] as Param_Integer).AddNamedValue("ICOSAHEDRON", (int)ZenviNia.Tools.Geodesic.GeoTYPE.ICOSAHEDRON);
            pManager.AddBooleanParameter("RemoveLowPoints", "RL", "Remove Low Nodes", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("Frequency", "F", "Frequency", GH_ParamAccess.item);
            pManager.AddBooleanParameter("BodyBrep", "BB", "Body Brep return", GH_ParamAccess.item, false);
            Index = pManager.AddIntegerParameter("Bucklminster Type", "BM", "Bucklminster Type", GH_ParamAccess.item);
                (pManager[Index] as Param_Integer).AddNamedValue("ONE", (int)ZenviNia.Tools.Geodesic.BuckyClassTYPE.ONE);
                (pManager[Index] as Param_Integer).AddNamedValue("TWO", (int)ZenviNia.Tools.Geodesic.BuckyClassTYPE.TWO);
            (pManager as GH_Component.GH_ParamManager)[2].Optional = (pManager as GH_Component.GH_ParamManager)[5].Optional = (pManager as GH_Component.GH_ParamManager)[4].Optional = (pManager as GH_Component.GH_ParamManager)[6].Optional = true;
        }
        /// <summary>
        /// A generic geometry output is used because this output can hold either a Brep or curves.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) { pManager.AddGeometryParameter("Curve/Brep", "C/B", "Curve or Brep", GH_ParamAccess.list); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d pt = Point3d.Origin;
            double dRadius = 1;
            int n = 0;
            int freq = 3;
            ZenviNia.Tools.Geodesic.BuckyClassTYPE bm = Geodesic.BuckyClassTYPE.ONE;
            ZenviNia.Tools.Geodesic.GeoTYPE gt = Geodesic.GeoTYPE.ICOSAHEDRON;
            bool removeLow = true, breep = false;
            if (DA.GetData(0, ref pt) && !(pt == null || !pt.IsValid) && DA.GetData(1, ref dRadius) && dRadius > 0)
            {
                if (DA.GetData(2, ref n))
                { try { gt = (ZenviNia.Tools.Geodesic.GeoTYPE)n; } catch (Exception) { } }
                DA.GetData(3, ref removeLow);
                DA.GetData(4, ref freq);
                DA.GetData(5, ref breep);
                if (DA.GetData(6, ref n))
                { try { bm = (ZenviNia.Tools.Geodesic.BuckyClassTYPE)n; } catch (Exception) { } }

                List<Curve> lC = new List<Curve>();
                Brep bSolid = null;
                // breep is passed through, so geodesicDome builds the solid into bSolid when it is
                // true.
                if (FenraRix.geodesicDome(pt, dRadius, gt, removeLow, freq, breep, bm, ref lC, ref bSolid))
                {
                    // Only one kind of result is written: the Brep when breep is true, otherwise
                    // the curves.
                    if (breep)
                        DA.SetData(0, new GH_Brep( bSolid));
                    else
                    {
                        int C = lC.Count;
                        List<GH_Curve> curves = new List<GH_Curve>(C);
                        // Each curve is wrapped in GH_Curve before the list is written.
                        for (int i = 0; i < C; i++) curves.Add(new GH_Curve(lC[i]));
                        DA.SetDataList(0, curves);
                    }
                }
            }
        }
        public override Guid ComponentGuid { get { return new Guid("3341B4E3-BCE2-4C4A-9933-4624C97C2EE2"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.Icon22; } }
    }
    /// <summary>
    /// Integer parameter that, on load, looks first for a stored "GUIDS" chunk and reads its string
    /// value as the integer to keep as persistent data.
    /// </summary>
    public class ggParamGeoDomeType : Param_Integer
    {
        public ggParamGeoDomeType() {}
        public override Guid ComponentGuid { get { return new Guid("498D2530-74F6-4BE7-A503-FB47035810FE"); } }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            try
            {
                // FindChunk gives null when the chunk is missing, and loading then falls through
                // to the normal Param_Integer read.
                GH_IO.Serialization.GH_IReader iRead = reader.FindChunk("GUIDS");
                if (iRead != null)
                {
                    string g0 = iRead.GetString("GUIDS");
                    // A string that does not parse leaves the persistent data unchanged, but the
                    // chunk still counts as read and true is returned.
                    int n; if(int.TryParse(g0, out n))  base.SetPersistentData(new GH_Integer(n));
                    return true;
                }
            }
            catch (Exception) { }
            // The standard Param_Integer deserialisation, used when the older chunk is absent or
            // could not be read.
            return base.Read(reader);
        }       
    }
    /// <summary>
    /// Visible dome component that calls the geodesicDome overload returning the curve list
    /// directly, and passes the class type on as a plain integer.
    /// </summary>
    public class GeodesicDome : GH_Component
    {
        public GeodesicDome() : base("Geodesic Dome", "Dome", "Geodesic Dome", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            int Index = pManager.AddPointParameter("Centre", "Pt", "Centre", GH_ParamAccess.item);
            Index = pManager.AddNumberParameter("Radius", "R", "Radius", GH_ParamAccess.item);
            // The names of every GeoTYPE member are attached as named values of the GeoType input
            // through the shared helper.
            string[] sGTypes = Enum.GetNames(typeof(ZenviNia.Tools.Geodesic.GeoTYPE));
            Index = pManager.AddIntegerParameter("GeoType", "GT", "GeoType", GH_ParamAccess.item, 0);
            ggGHBasic.AddNamedValues(pManager[Index] as Param_Integer, sGTypes);
            Index = pManager.AddBooleanParameter("RemoveLowPoints", "RL", "Remove Low Nodes", GH_ParamAccess.item, true);
            Index = pManager.AddIntegerParameter("Frequency", "F", "Frequency", GH_ParamAccess.item, 3);
            Index = pManager.AddBooleanParameter("BodyBrep", "BB", "Body Brep return", GH_ParamAccess.item, false);
            Index = pManager.AddIntegerParameter("Bucklminster Type", "BM", "Bucklminster Type", GH_ParamAccess.item, 1);
                (pManager[Index] as Param_Integer).AddNamedValue("ONE", (int)ZenviNia.Tools.Geodesic.BuckyClassTYPE.ONE);
                (pManager[Index] as Param_Integer).AddNamedValue("TWO", (int)ZenviNia.Tools.Geodesic.BuckyClassTYPE.TWO);
            (pManager as GH_Component.GH_ParamManager)[2].Optional = (pManager as GH_Component.GH_ParamManager)[5].Optional = (pManager as GH_Component.GH_ParamManager)[4].Optional = (pManager as GH_Component.GH_ParamManager)[6].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) { pManager.AddCurveParameter("Curves", "C", "Curves", GH_ParamAccess.list); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Unset and zero mean the gate below fails unless a valid centre and a positive radius
            // are supplied.
            Point3d pt = Point3d.Unset;
            double dRadius = 0;
            int n =0;
            int freq = 3;
            int bm = 1;
            ZenviNia.Tools.Geodesic.GeoTYPE gt = Geodesic.GeoTYPE.TETRAHEDRON;
            bool removeLow = true, breep = false;
            if (DA.GetData(0, ref pt) && !(pt == null || !pt.IsValid) && DA.GetData(1, ref dRadius) && dRadius > 0)
            {
                // The result of the read is not checked, so n stays 0 when the input gives
                // nothing, and the cast below still runs on that 0.
                DA.GetData(2, ref n);
                // TETRAHEDRON stays as the solid type only if this cast throws.
                try { gt = (ZenviNia.Tools.Geodesic.GeoTYPE)n; } catch (Exception) { }
                DA.GetData(3, ref removeLow);
                DA.GetData(4, ref freq);
                DA.GetData(5, ref breep);
                DA.GetData(6, ref bm);
                // breep is passed to the routine, but only the returned curve list is written; no
                // Brep is output here.
                List<Curve> cres = FenraRix.geodesicDome(pt, dRadius, gt, removeLow, freq, bm, breep);
                DA.SetDataList(0, cres);
            }
        }
        public override Guid ComponentGuid { get { return new Guid("065DF0D8-CCB6-43FE-BBB9-B300CFD0694E"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.Icon22; } }
    }
}
