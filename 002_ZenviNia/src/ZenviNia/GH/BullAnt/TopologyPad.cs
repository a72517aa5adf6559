/*
 * Wraps FenraRix curve-network routines as Grasshopper components. Each component reads a list of
 * curves plus options, drops null or invalid curves, calls a FenraRix method and wraps the
 * non-null results as Grasshopper geometry. The patch and polygon components also pass the active
 * document's absolute tolerance, while the fillet components choose a curve-returning or a
 * brep-returning FenraRix overload by their Round input. The _OBSOLETE classes are hidden from the
 * toolbar and read a different set of inputs from their visible counterparts.
 */
using ZenviNia.BullAnt;
using ZenviNia.Ifc;
using ZenviNia.STEP;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Grasshopper component that hands a list of curves to FenraRix.curveNetworkPatch and outputs
    /// either breps or curves, depending on the Planar input.
    /// </summary>
    public class CurveNetworkPatch : GH_Component
    {
        /// <summary>
        /// Tertiary places the component in the third group of its subcategory panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public CurveNetworkPatch() : base("Curve Network", "Srf", "", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "Crvs", "", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Trim", "Trim", "", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Planar", "Plr", "", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("Divisions", "Divs", "", GH_ParamAccess.item, 0);
            // Trim, Planar and Divisions are optional, so only the curve list has to be connected
            // for the component to solve.
            pManager[1].Optional = pManager[2].Optional = pManager[3].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Result", "Res", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // GetDataList fills this list; if it yields nothing, the method returns before any
            // output is set.
            List<GH_Curve> crvs = new List<GH_Curve>();
            // The loop body runs once, because every path through it ends in a return.
            while (true)
            {
                // These initial values of true, true and 10 stand only when GetData yields
                // nothing; otherwise the registered defaults of false, true and 0 replace them.
                GH_Boolean trim = new GH_Boolean(true), planar = new GH_Boolean(true); GH_Integer div = new GH_Integer(10);
                if (!DA.GetDataList(0, crvs))
                    return;
                DA.GetData(1, ref trim);
                DA.GetData(2, ref planar);
                DA.GetData(3, ref div);

                List<Curve> curves = new List<Curve>();
                for (int i = 0; i < crvs.Count; i++)
                {
                    GH_Curve ghc = crvs[i];
                    // Null entries and curves that fail Rhino's validity check are dropped, so the
                    // list passed on may be shorter than the input, or even empty.
                    if (ghc != null && ghc.IsValid)
                        curves.Add(ghc.Value);
                }
                // Uses the document's model absolute tolerance, and falls back to 0.00001 when
                // there is no active document.
                double tol = Rhino.RhinoDoc.ActiveDoc == null ? 0.00001 : Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                List<GeometryBase> breps = FenraRix.curveNetworkPatch(curves, trim.Value, div.Value, planar.Value, tol);
                // Planar decides how the results are read: when it is true, every returned item is
                // treated as a Brep; when it is false, as a Curve.
                if (planar.Value)
                {
                    List<GH_Brep> cs = new List<GH_Brep>(breps.Count);
                    for (int c = 0; c < breps.Count; c++)
                    {
                        // A null element becomes a null Brep, which the check below skips.
                        Brep crv = (Brep)breps[c];
                        if (crv != null)
                            cs.Add(new GH_Brep(crv));
                    }
                    DA.SetDataList(0, cs);
                }
                else
                {
                    // The non-planar branch wraps the same results as curves instead.
                    List<GH_Curve> cs = new List<GH_Curve>(breps.Count);
                    for (int c = 0; c < breps.Count; c++)
                    {
                        Curve crv = (Curve)breps[c];
                        if (crv != null)
                            cs.Add(new GH_Curve(crv));
                    }
                    DA.SetDataList(0, cs);
                }
                return;
            }
        }
        /// <summary>
        /// Grasshopper identifies saved instances by this Guid, so changing it stops existing
        /// definitions from finding this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{09d6591d-a148-4bab-bf77-2d63fc2dac16}");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon28;
    }
    /// <summary>
    /// Hidden variant with no Planar input: it always calls curveNetworkPatch with planar set to
    /// false and wraps every result as a curve.
    /// </summary>
    public class CurveNetworkPatchSS_OBSOLETE : GH_Component
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden | GH_Exposure.obscure;
        public CurveNetworkPatchSS_OBSOLETE() : base("Curve Network", "Srf", "", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "Crvs", "", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Trim", "Trim", "", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Divisions", "Divs", "", GH_ParamAccess.item, 0);
            pManager[1].Optional = pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Result", "Res", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Curve> crvs = new List<GH_Curve>();
            while (true)
            {
                // Trim falls back to true and Divisions to 10 only if GetData yields nothing; the
                // registered defaults are false and 0.
                GH_Boolean trim = new GH_Boolean(true); GH_Integer div = new GH_Integer(10);
                if (!DA.GetDataList(0, crvs))
                    return;
                DA.GetData(1, ref trim);
                DA.GetData(2, ref div);

                List<Curve> curves = new List<Curve>();
                for (int i = 0; i < crvs.Count; i++)
                {
                    GH_Curve ghc = crvs[i];
                    if (ghc != null && ghc.IsValid)
                        curves.Add(ghc.Value);
                }
                double tol = Rhino.RhinoDoc.ActiveDoc == null ? 0.00001 : Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                // The fourth argument is fixed at false, the value that the visible component's
                // curve branch also passes.
                List<GeometryBase> breps = FenraRix.curveNetworkPatch(curves, trim.Value, div.Value, false, tol);
                List<GH_Curve> cs = new List<GH_Curve>(breps.Count);
                for (int c = 0; c < breps.Count; c++)
                {
                    Curve crv = (Curve)breps[c];
                    if (crv != null)
                        cs.Add(new GH_Curve(crv));
                }
                DA.SetDataList(0, cs);
                return;
            }
        }
        public override Guid ComponentGuid => new Guid("{2b34afb9-12dc-4f43-aa69-477a71b12c89}");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon28;
    }
    
    /// <summary>
    /// Component that turns a curve network into boundary polygons through
    /// FenraRix.curveNetworkPolygons.
    /// </summary>
    public class CurveNetworkPolygon : GH_Component
    {
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public CurveNetworkPolygon() : base("Curve Network Polygon", "NetPoly", "", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "Crvs", "", GH_ParamAccess.list);
            // This default of 10 matches the local fallback below, so an unconnected Divisions
            // input gives 10 either way.
            pManager.AddIntegerParameter("Divisions", "Divs", "", GH_ParamAccess.item, 10);
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Result", "Res", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Curve> crvs = new List<GH_Curve>();
            while (true)
            {
                GH_Integer div = new GH_Integer(10);
                if (!DA.GetDataList(0, crvs))
                    return;
                // No other option is read; tolerance comes from the document, as in the patch
                // components.
                DA.GetData(1, ref div);

                List<Curve> curves = new List<Curve>();
                for (int i = 0; i < crvs.Count; i++)
                {
                    GH_Curve ghc = crvs[i];
                    if (ghc != null && ghc.IsValid)
                        curves.Add(ghc.Value);
                }
                List<GH_Curve> cs = new List<GH_Curve>();
                double tol = Rhino.RhinoDoc.ActiveDoc == null ? 0.00001 : Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                // The method returns curves directly, so no cast is needed as in the patch
                // components, but null entries are still skipped below.
                List<Curve> result = FenraRix.curveNetworkPolygons(curves, div.Value, tol);
                for(int i=0; i<result.Count; i++)
                {
                    Curve crv = result[i];
                    if (crv != null)
                        cs.Add(new GH_Curve(crv));
                }
                // The output is set only when at least one polygon comes back; otherwise it stays
                // empty.
                if(cs.Count >0)
                    DA.SetDataList(0, cs);
                return;
            }
        }
        public override Guid ComponentGuid => new Guid("{cedf3282-b1c6-49fb-b351-6b987acef973}");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon29;
    }
    /// <summary>
    /// Fillets a curve network through FenraRix.curveNetworkFillet, choosing its curve-returning or
    /// brep-returning overload by the Round input.
    /// </summary>
    public class CurveNetworkFillet : GH_Component
    {
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public CurveNetworkFillet() : base("Fillet Curve Network", "Fillet", "", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "Crvs", "", GH_ParamAccess.list);
            pManager.AddNumberParameter("Radius", "Rad", "Radius", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Setback", "Sb", "", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("Round", "Rnd", "Round", GH_ParamAccess.item, false);
            pManager.AddNumberParameter("Angle", "Ang", "Vertical angle", GH_ParamAccess.item,0);
            pManager.AddIntegerParameter("Divisions", "Divs", "", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("Height", "Height", "Height", GH_ParamAccess.item, 0);
            // Every input except the curves is optional and has a registered default: radius,
            // setback, angle and height are 0, Round is false and Divisions is 10.
            pManager[1].Optional = pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Result", "Res", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Curve> crvs = new List<GH_Curve>();
            while (true)
            {
                // Reads into plain value types rather than goo wrappers; these initial values
                // stand only when GetData yields nothing.
                double rad = 0, setback = 0; bool round = false; int div = 10; double ang =0, height = 0;
                if (!DA.GetDataList(0, crvs))
                    return;
                DA.GetData(1, ref rad);
                DA.GetData(2, ref setback);
                DA.GetData(3, ref round);
                DA.GetData(4, ref ang);
                DA.GetData(5, ref div);
                DA.GetData(6, ref height);

                List<Curve> curves = new List<Curve>();
                for (int i = 0; i < crvs.Count; i++)
                {
                    GH_Curve ghc = crvs[i];
                    if (ghc != null && ghc.IsValid)
                        curves.Add(ghc.Value);
                }
                // Results are collected in a data tree; Append without a path puts each item into
                // a single branch, and the tree is then set on the list-access output.
                GH_Structure<IGH_GeometricGoo> str = new GH_Structure<IGH_GeometricGoo>();
                // When Round is true, the five-argument overload is called; it returns curves and
                // takes no angle, so the Angle input only matters when Round is false.
                if (round)
                {
                    List<Curve> result = FenraRix.curveNetworkFillet(curves, rad, setback, div, height);
                    for (int i = 0; i < result.Count; i++)
                    {
                        Curve crv = result[i];
                        if (crv != null)
                            str.Append(new GH_Curve(crv));
                    }
                }
                else
                {
                    // The six-argument overload also takes the vertical angle and returns breps.
                    List<Brep> result = FenraRix.curveNetworkFillet(curves, rad, setback, div, ang, height);
                    for (int i = 0; i < result.Count; i++)
                    {
                        Brep crv = result[i];
                        if (crv != null)
                            str.Append(new GH_Brep(crv));
                    }
                }
                // The tree is set only when at least one non-null result was appended.
                if(str.DataCount >0)
                    DA.SetDataTree(0, str);
                return;
            }
        }
        public override Guid ComponentGuid => new Guid("{cd072e25-5530-4795-98bf-29113f8856c3}");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon27;
    }
    /// <summary>
    /// Hidden variant whose inputs have no registered defaults and whose Detail flag replaces a
    /// divisions count; height is always passed as 0.
    /// </summary>
    public class CurveNetworkFilletSS2_OBSOLETE : GH_Component
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden | GH_Exposure.obscure;
        public CurveNetworkFilletSS2_OBSOLETE() : base("Fillet Curve Network", "Fillet", "", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "Crvs", "", GH_ParamAccess.list);
            pManager.AddNumberParameter("Radius", "Rad", "Radius", GH_ParamAccess.item);
            pManager.AddNumberParameter("Setback", "Sb", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Round", "Rnd", "Round", GH_ParamAccess.item);
            pManager.AddNumberParameter("Angle", "Ang", "Vertical angle", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Detail", "Detail", "Detail", GH_ParamAccess.item);
            pManager[1].Optional = pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Result", "Res", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Curve> crvs = new List<GH_Curve>();
            while (true)
            {
                // The goo wrappers start as null; each GetData that fails below installs a
                // fallback, so none of them is null when read later.
                GH_Number rad = null, setback = null; GH_Boolean round = null; GH_Number ang = null; GH_Boolean detail = null;
                if (!DA.GetDataList(0, crvs))
                    return;
                if (!DA.GetData(1, ref rad))
                    rad = new GH_Number(0);
                if (!DA.GetData(2, ref setback))
                    setback = new GH_Number(0);
                // Round falls back to true here, whereas the visible component defaults to false,
                // so an unconnected Round input selects the curve overload in this variant.
                if (!DA.GetData(3, ref round))
                    round = new GH_Boolean(true);
                if (!DA.GetData(4, ref ang))
                    ang = new GH_Number(0);
                // Detail falls back to true, which selects 20 divisions below.
                if (!DA.GetData(5, ref detail))
                    detail = new GH_Boolean(true);
                List<Curve> curves = new List<Curve>();
                // Invalid or null curves are filtered out here as in the other components; this
                // variant passes no tolerance.
                for (int i = 0; i < crvs.Count; i++)
                {
                    GH_Curve ghc = crvs[i];
                    if (ghc != null && ghc.IsValid)
                        curves.Add(ghc.Value);
                }
                GH_Structure<IGH_GeometricGoo> str = new GH_Structure<IGH_GeometricGoo>();
                if(round.Value)
                {
                    // Detail sets the division count: true gives 20 and false gives
                    // Int32.MaxValue. The final 0 is the height argument.
                    List<Curve> result = FenraRix.curveNetworkFillet(curves, rad.Value, setback.Value, detail.Value ? 20 : Int32.MaxValue, 0);
                    for (int i = 0; i < result.Count; i++)
                    {
                        Curve crv = result[i];
                        if (crv != null)
                            str.Append(new GH_Curve(crv));
                    }
                }
                else
                {
                    // Uses the same division mapping; ang is read only in this brep branch, and
                    // height is again 0.
                    List<Brep> result = FenraRix.curveNetworkFillet(curves, rad.Value, setback.Value, detail.Value ? 20 : Int32.MaxValue, ang.Value, 0);
                    for (int i = 0; i < result.Count; i++)
                    {
                        Brep crv = result[i];
                        if (crv != null)
                            str.Append(new GH_Brep(crv));
                    }
                }
                // As in the visible component, an empty result leaves the output unset.
                if(str.DataCount >0)
                    DA.SetDataTree(0, str);
                return;
            }
        }
        public override Guid ComponentGuid => new Guid("{647b742c-b355-4dbe-b359-e2e1e70d97b6}");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon27;
    }
}
