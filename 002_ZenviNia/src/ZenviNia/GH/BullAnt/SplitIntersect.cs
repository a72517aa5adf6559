/*
 * A Grasshopper component that splits curves. It reads the curves to split, an optional tolerance,
 * a segment flag and optional splitting curves, and drops any null entries from both lists.
 * FenraRix.splitIntersectCurves receives the two lists, the tolerance and the flag. Each list of
 * curves it returns is written as output branch {i}, and nothing is written when it returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Eto.Forms;
using Rhino.Geometry;
using ZenviNia.BullAnt;
using ZenviNia.Structure;
using ZenviNia.Ifc;
using static ZenviNia.Ifc.DatabaseIfc;
using ZenviNia.Extract;

namespace ZenviNia.GH.BullAnt
{
public class SplitIntersect : GH_Component
{
   public SplitIntersect( ) : base("SplitIntersect", "SplitIntersect", "SplitIntersect", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
   public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
   protected override void RegisterInputParams(GH_InputParamManager pManager)
   {
      int iIndex = pManager.AddCurveParameter("curves", "curves", "curves", GH_ParamAccess.list);
      double dTol = Rhino.RhinoDoc.ActiveDoc == null ? 0.001 : Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
      iIndex = pManager.AddNumberParameter("tol", "tol", "tol", GH_ParamAccess.item, dTol);
      pManager.AddBooleanParameter("segment", "segment", "segment", GH_ParamAccess.item, false);
      pManager.AddCurveParameter("splitting curves", "splitting curves", "splitting curves", GH_ParamAccess.list);
      // Only the first curves input is required; tolerance, segment and splitting curves all have
      // defaults or may be empty.
      pManager[3].Optional = pManager[2].Optional = pManager[1].Optional = true;
   }
   protected override void RegisterOutputParams(GH_OutputParamManager pManager)
   {
      pManager.AddCurveParameter("curves", "curves", "curves", GH_ParamAccess.list);
   }
   protected override void SolveInstance(IGH_DataAccess DA)
   {
      List<GH_Curve> lgc = new List<GH_Curve>();
      List<GH_Curve> lghSplit = new List<GH_Curve>();
      Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
      // The document tolerance is used only if reading input 1 fails; otherwise the value
      // registered at load time or a connected value replaces it.
      double dTol = doc == null ? 1e-3 : Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
      List<Curve> crvsSplit = new List<Curve>();
      List<Curve> crvs = new List<Curve>();
      if (!DA.GetDataList(0, lgc))
         return;
      DA.GetData(1, ref dTol);
      GH_Boolean ghSegment = new GH_Boolean(false);
      DA.GetData(2, ref ghSegment);
      // The return value is ignored, so with no splitting curves the crvs list stays empty and is
      // still passed on.
      DA.GetDataList(3, lghSplit);
      // GetDataList can succeed with zero items, so an empty input list also ends the solve here.
      if (lgc.Count <= 0)
         return;
      for (int i = 0; i < lgc.Count; ++i)
         if (lgc[i] != null)
            crvsSplit.Add(lgc[i].Value);
      for (int i = 0; i < lghSplit.Count; ++i)
         if (lghSplit[i] != null)
            crvs.Add(lghSplit[i].Value);
      List<List<Curve>> llcrv = FenraRix.splitIntersectCurves(crvsSplit, dTol, ghSegment.Value, crvs);
      GH_Structure<GH_Curve> ghc = new GH_Structure<GH_Curve>();
      if (llcrv != null)
      {
         for (int i = 0; i < llcrv.Count; ++i)
         {
            List<Curve> lcrv = llcrv[i];
            List<GH_Curve> lgh = new List<GH_Curve>(lcrv.Count);
            for (int k = 0; k < lcrv.Count; ++k)
               lgh.Add(new GH_Curve(lcrv[k]));
            // Each result list becomes branch {i}, indexed only by its position in the returned
            // list.
            ghc.AppendRange(lgh, new GH_Path(i));
         }
         DA.SetDataTree(0, ghc);
      }
   }
   public override Guid ComponentGuid { get { return new Guid("8e1f4b2f-adeb-4f10-acd8-f2b5a0ec7446"); } }
   protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon30; } }
}
}
