/*
 * A hidden Grasshopper component that reads a curve list, an optional tolerance, an Extend flag
 * and optional cutting curves. It drops null items and calls FenraRix.splitIntersectCurves with
 * these inputs. The returned groups of curves are joined in order into one output list. A null
 * result or a missing curve input leaves the output unset. The tolerance defaults to the active
 * document's absolute tolerance, or to 0.001 with no document open.
 */
using ZenviNia.BullAnt;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace ZenviNia.GH.BullAnt
{
    public class SplitIntersectSS3_OBSOLETE : GH_Component
    {
        public SplitIntersectSS3_OBSOLETE() : base(FenraRix.ghKeyED + "OBSOLETE (SplitIntersectSS)", "Split", FenraRix.ghDescED + ".  OBSOLETE", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve(s)", "C", "Curves to split", GH_ParamAccess.list);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance.  Default is ModelAbsoluteTolerance", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Extend", "E", "if true, extends the splitting curvers as tangent lines", GH_ParamAccess.item, false);
            pManager.AddCurveParameter("Other Curve(s)", "OC", "Other curves to use for splitting", GH_ParamAccess.list);
            // Only the curve list is required, and Extend also falls back to its registered
            // default of false.
            pManager[1].Optional = pManager[2].Optional = pManager[3].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve(s)", "C", "New Split Curves", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Curve> lstCurve = new List<GH_Curve>();
            List<GH_Curve> lstOther = new List<GH_Curve>();
            double tol = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            List<Curve> curves = new List<Curve>(); List<Curve> otherCurves = new List<Curve>();
            if (!DA.GetDataList(0, lstCurve))
                return;
            DA.GetData(1, ref tol);
            // This stays false unless input 2 supplies a value. Its Value fills the argument that
            // the other two split components fix at true.
            GH_Boolean extend = new GH_Boolean(false);
            DA.GetData(2, ref extend);
            DA.GetDataList(3, lstOther);
            if (lstCurve.Count > 0)
            {
                for (int i = 0; i < lstCurve.Count; i++)
                    if (lstCurve[i] != null)
                        curves.Add(lstCurve[i].Value);
                for (int o = 0; o < lstOther.Count; o++)
                    if (lstOther[o] != null)
                        otherCurves.Add(lstOther[o].Value);
                // For example, if the routine returns groups of 2, 4 and 1 curves, the loop below
                // outputs 7 curves in that order.
                List<List<Curve>> newCurves = FenraRix.splitIntersectCurves(curves, tol, extend.Value, otherCurves);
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
        /// <summary>
        /// This GUID is the only thing that distinguishes the component from the two others with
        /// the same display name.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{9b06cb4f-ed23-4c10-b225-9f3ad4faac6a}"); } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon30; } }
    }
}
