/*
 * Defines five Grasshopper components. Each one reads its inputs through IGH_DataAccess, unwraps
 * the Goo wrappers into RhinoCommon geometry or numbers, passes the work to a static FenraRix
 * routine and wraps a non-null result back into the output. Two hidden components split curves
 * with FenraRix.splitIntersectCurves and flatten the returned groups of curves into one output
 * list. falseColorMesh sends a mesh, a list of values, a modulus flag and an interval to
 * FenraRix.falseColorMesh. inflateSurface and inflateMesh send a base surface or mesh, a target
 * height and target geometry to the inflation routines. Where a tolerance is read, it defaults to
 * the active document's absolute tolerance, or to 0.001 when no document is open.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;
using System.Runtime.InteropServices;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using ZenviNia.BullAnt;

namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Splits the input curves against each other and against an optional second set of cutting
    /// curves.
    /// </summary>
    public class SplitIntersectSS2_OBSOLETE : GH_Component
    {
        /// <summary>
        /// The display name is the same for all three split components, so only ComponentGuid tells
        /// them apart.
        /// </summary>
        public SplitIntersectSS2_OBSOLETE()
            : base(FenraRix.ghKeyED + "OBSOLETE (SplitIntersectSS)", "Split", FenraRix.ghDescED + ".  OBSOLETE", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName)
        { }
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, while saved definitions that
        /// reference its GUID can still load it.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve(s)", "C", "Curves to split", GH_ParamAccess.list);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance.  Default is ModelAbsoluteTolerance", GH_ParamAccess.item);
            pManager.AddCurveParameter("Other Curve(s)", "OC", "Other curves to use for splitting", GH_ParamAccess.list);
            // Tolerance and other curves may be left unconnected. The curve list at index 0 is the
            // only required input.
            pManager[1].Optional = pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve(s)", "C", "New Split Curves", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Curve> lstCurve = new List<GH_Curve>();
            List<GH_Curve> lstOther = new List<GH_Curve>();

            // This default stays in place unless input 1 has data, because GetData leaves tol
            // unchanged when it returns false.
            double tol = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            List<Curve> curves = new List<Curve>(); List<Curve> otherCurves = new List<Curve>();
            // GetDataList returns false when input 0 supplies nothing, and the solve then ends
            // with no output set.
            if (!DA.GetDataList(0, lstCurve))
                return;
            DA.GetData(1, ref tol);
            DA.GetDataList(2, lstOther);
            if (lstCurve.Count > 0)
            {
                // Grasshopper lists can hold null items, and they are dropped here so that only
                // real curves reach the split routine.
                for (int i = 0; i < lstCurve.Count; i++)
                    if (lstCurve[i] != null)
                        curves.Add(lstCurve[i].Value);
                for (int o = 0; o < lstOther.Count; o++)
                    if (lstOther[o] != null)
                        otherCurves.Add(lstOther[o].Value);
                // The third argument is fixed at true here, in the position where
                // SplitIntersectSS3_OBSOLETE passes its Extend input.
                List<List<Curve>> newCurves = FenraRix.splitIntersectCurves(curves, tol, true, otherCurves);
                // A null result leaves the output unset instead of producing an empty list.
                if (newCurves != null)
                {
                    List<GH_Curve> outputCrvs = new List<GH_Curve>();
                    // The nested groups are flattened in order. For example, groups of 3 and 2
                    // curves give 5 output curves, with the first group's pieces first.
                    for (int i = 0; i < newCurves.Count; i++)
                    {
                        List<Curve> l = newCurves[i];
                        for (int j = 0; j < l.Count; j++)
                            outputCrvs.Add(new GH_Curve(l[j]));
                    }
                    DA.SetDataList(0, outputCrvs);
                }
            }
        }
        /// <summary>
        /// Saved definitions find the component by this GUID, so changing it would stop existing
        /// files from loading it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{b36bdb63-ce4a-4cbd-8c4a-4137d42e7803}");
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon30; } }
    }
    /// <summary>
    /// Performs the same split without an other-curves input, and passes null in that argument
    /// position.
    /// </summary>
    public class SplitIntersectSS_OBSOLETE : GH_Component
    {
        public SplitIntersectSS_OBSOLETE()
            : base(FenraRix.ghKeyED + "OBSOLETE (SplitIntersectSS)", "Split", FenraRix.ghDescED + ".  OBSOLETE", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName)
        { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve(s)", "C", "Curves to split", GH_ParamAccess.list);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance.  Default is ModelAbsoluteTolerance", GH_ParamAccess.item);
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve(s)", "C", "New Split Curves", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Curve> lstCurve = new List<GH_Curve>();

            double tol = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            if (!DA.GetDataList(0, lstCurve))
                return;
            DA.GetData(1, ref tol);
            // The count includes null entries, which are skipped below.
            int n = lstCurve.Count;
            if (n > 0)
            {
                List<Curve> curves = new List<Curve>();
                for (int i = 0; i < n; i++)
                    if (lstCurve[i] != null)
                        curves.Add(lstCurve[i].Value);
                // null takes the place of the other-curves list, and the third argument is again
                // fixed at true.
                List<List<Curve>> newCurves = FenraRix.splitIntersectCurves(curves, tol, true, null);

                if (newCurves != null)
                {
                    List<GH_Curve> outputCrvs = new List<GH_Curve>();
                    for (int i = 0; i < newCurves.Count; i++)
                    {
                        List<Curve> l = newCurves[i];
                        for (int j = 0; j < l.Count; j++)
                            outputCrvs.Add(new GH_Curve(l[j]));
                    }
                    DA.SetDataList(0, outputCrvs);
                }
            }
        }
        public override Guid ComponentGuid => new Guid("{b3827a7e-a031-4b56-bbe0-2d5af3bf4dd2}");
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon30; } }
    }
    /// <summary>
    /// Colours a mesh from a list of numbers by passing the mesh, the values, the modulus flag and
    /// the limit interval unchanged to FenraRix.falseColorMesh.
    /// </summary>
    public class falseColorMesh : GH_Component
    {
        public falseColorMesh()
            : base(FenraRix.ghKeyED + "false colour", "falseC", FenraRix.ghDescED + ".  False coloring of mesh by given values", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "The mesh to add texture coordinates to.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Values", "V", "The values to false color", GH_ParamAccess.list);
            // This input and the mesh input both use the nickname M.
            pManager.AddBooleanParameter("Modulus", "M", "set to true to use modulus instead of clipping", GH_ParamAccess.item, false);
            // Because of the 0 to 1 default, input 3 still yields an interval when it is left
            // unconnected.
            pManager.AddIntervalParameter("Limit Interval", "I", "The limits of the input values. Values outside the limit will be clipped.", GH_ParamAccess.item, new Interval(0, 1));
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh with vertex colors", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Mesh mesh = null; List<GH_Number> nums = new List<GH_Number>();
            GH_Boolean mod = new GH_Boolean(false);
            // The checks are nested, so the output is set only when a mesh, a value list and an
            // interval all arrive.
            if (DA.GetData(0, ref mesh))
                if (DA.GetDataList(1, nums))
                {
                    DA.GetData(2, ref mod);
                    GH_Interval I = null;
                    if (DA.GetData(3, ref I))
                    {
                        List<double> numbers = new List<double>(nums.Count);
                        // Values are unwrapped in input order, so the routine receives them
                        // index-aligned with nums.
                        for (int i = 0; i < nums.Count; i++)
                            numbers.Add(nums[i].Value);
                        Mesh rc = FenraRix.falseColorMesh(mesh.Value, numbers, mod.Value, I.Value);
                        // A null result from the routine leaves the output empty.
                        if (rc != null)
                            DA.SetData(0, new GH_Mesh(rc));
                    }
                }
        }
        public override Guid ComponentGuid => new Guid("{cb0a236b-2e05-441a-9442-8ba5b247a8ec}");
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon11; } }
    }
    /// <summary>
    /// Inflates the first face of an incoming surface toward a target height and optional target
    /// geometry through FenraRix.inflateSurface.
    /// </summary>
    public class inflateSurface : GH_Component
    {
        public inflateSurface()
            : base(FenraRix.ghKeyED + "inflate", "I", FenraRix.ghDescED + ".  Creates a surface inflation from source surface and target geometry", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Base Surface", "S", "Surface to bend", GH_ParamAccess.item);
            pManager.AddNumberParameter("Target Height", "ZL", "Target height of surface.  Note that this can be negative", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Target Geometry", "TAR", "Target geometry. Can be points, curves, surfaces or meshes", GH_ParamAccess.list);
            pManager.AddNumberParameter("Target Grid", "TRatio", "When adding target geometry, this is the minimum ratio to surface/mesh size", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Span Direction Weighting", "U", "An out-of-plane perturbation can be mathematically made to run in either the U or V directions.  When the value is true, the bias is in the U direction, when it is false, the bias is in the V direction.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Fill Target", "F", "when set to true, will subdivided the surface/mesh into smaller units and adds additional points for higher fidelity fills", GH_ParamAccess.item, false);
            // Only the base surface and the target height are required.
            pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_SurfaceParam("Surface", "S", "New Surface");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Surface Srf = null;
            List<IGH_GeometricGoo> lstGeo = new List<IGH_GeometricGoo>();
            double tolerance = (RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            if (DA.GetData(0, ref Srf))
            {
                // Only the first face of the incoming brep is used, converted to a NURBS surface.
                // Any further faces are ignored.
                NurbsSurface n = ((Surface)Srf.Value.Faces[0]).ToNurbsSurface();
                double ZL = 0;
                if (DA.GetData(1, ref ZL))
                {
                    DA.GetDataList(2, lstGeo);
                    // The value from input 3 is passed to FenraRix.inflateSurface as its tolerance
                    // argument. When input 3 is unconnected, the model tolerance is used.
                    if (!DA.GetData(3, ref tolerance))
                        tolerance = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                    bool addV = true;
                    if (!DA.GetData(4, ref addV))
                        addV = true;
                    bool Fill = false;
                    if (!DA.GetData(5, ref Fill))
                        Fill = false;
                    // lstGeo stays empty when input 2 is unconnected. Its goo items are converted
                    // to RhinoCommon geometry before the call.
                    List<GeometryBase> target = GeometryConversion.ToGeometryBases(lstGeo);
                    Surface s = FenraRix.inflateSurface(n, ZL, target, tolerance, Fill);
                    if (s != null)
                        DA.SetData(0, new GH_Surface(s));
                }
            }
        }
        public override Guid ComponentGuid => new Guid("{b9b6d737-1d52-4e3d-bd59-d107397637fb}");
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon23; } }
    }
    /// <summary>
    /// Inflates a copy of a mesh toward a target height and optional target geometry through
    /// FenraRix.inflateMesh, optionally wrapping the call in a pair of coordinate transforms.
    /// </summary>
    public class inflateMesh : GH_Component
    {
        /// <summary>
        /// The name appends the first four characters of FenraRix.ahuED, so that string must be at
        /// least four characters long, or Substring throws when the component is constructed.
        /// </summary>
        public inflateMesh()
            : base(FenraRix.ghKeyED + "inflate " + FenraRix.ahuED.Substring(0, 4), "Im", FenraRix.ghDescED + ".  Creates a mesh inflation from source mesh and target geometry", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Base " + FenraRix.ahuED, "S", "Mesh to inflate", GH_ParamAccess.item);
            pManager.AddNumberParameter("Target Height", "ZL", "Target height of surface.  Note that this can be negative", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Target Geometry", "TAR", "Target geometry. Can be points, curves, surfaces or meshes", GH_ParamAccess.list);
            pManager.AddNumberParameter("Target Grid", "TRatio", "When adding target geometry, this is the minimum ratio to surface/mesh size", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Alt. Height", "AT", "when set to true, will make mesh to all one height", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Fill Target", "F", "when set to true, will subdivided the surface/mesh into smaller units and adds additional points for higher fidelity fills", GH_ParamAccess.item, false);
            // This generic input is read as an InflateParamsGoo, and receiving it also switches on
            // the coordinate transform.
            pManager.AddGenericParameter("Transform", "X", "Optional coordinate transform", GH_ParamAccess.item);
            pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Inflated Mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Mesh Msh = null;
            List<IGH_GeometricGoo> lstGeo = new List<IGH_GeometricGoo>();
            // ZL and tolerance are kept as GH_Number goo, and their Value is read at the inflation
            // call.
            GH_Number ZL = null; GH_Number tolerance = null;
            GH_Boolean perEnd = new GH_Boolean(true);
            GH_Boolean fill = new GH_Boolean(false);
            double defaultTolerance = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            if (DA.GetData(0, ref Msh))
            {
                if (DA.GetData(1, ref ZL))
                {
                    DA.GetDataList(2, lstGeo);
                    if (!DA.GetData(3, ref tolerance))
                        tolerance = new GH_Number(defaultTolerance);
                    if (!DA.GetData(4, ref perEnd))
                        fill = new GH_Boolean(false);
                    if (!DA.GetData(5, ref fill))
                        fill = new GH_Boolean(false);
                    // When input 6 is unconnected, this freshly constructed InflateParamsGoo
                    // supplies the Stress, Ratio and Density values.
                    InflateParamsGoo inflateParams = new InflateParamsGoo();
                    bool userTransform = false;
                    if (DA.GetData(6, ref inflateParams))
                        userTransform = true;
                    // The duplicate is transformed and inflated, so the upstream mesh is left
                    // unchanged.
                    Mesh m = Msh.Value.DuplicateMesh();
                    if (userTransform)
                        m.Transform(SolviFen.SolviFen.mXformFromCAD);
                    List<GeometryBase> target = GeometryConversion.ToGeometryBases(lstGeo);
                    // Passes the height, the three values from the parameter goo, the target
                    // geometry, the tolerance and the fill flag in this order.
                    Mesh mesh = FenraRix.inflateMesh(m, ZL.Value, inflateParams.Value.Stress, inflateParams.Value.Ratio, inflateParams.Value.Density, target, tolerance.Value, fill.Value);
                    if (mesh != null)
                    {
                        if (userTransform)
                            mesh.Transform(SolviFen.SolviFen.mXformToCAD);
                        DA.SetData(0, new GH_Mesh(mesh));
                    }
                }
            }
        }
        public override Guid ComponentGuid => new Guid("{6b5456c8-4453-4061-9930-711c6bb575a8}");
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon23; } }
    }
}
