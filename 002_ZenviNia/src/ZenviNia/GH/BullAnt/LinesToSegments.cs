/*
 * A Grasshopper component that reads curves and a tolerance. It requires every curve to be linear
 * within that tolerance and replaces each one with a straight Line between its endpoints. The
 * lines go to FenraRix.LinesToSegments with the same tolerance, and the returned list is output. A
 * single non-linear curve stops the whole solve with a warning and no output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Geometry;
using ZenviNia.BullAnt;
using ZenviNia.Structure;
using ZenviNia.Ifc;
using static ZenviNia.Ifc.DatabaseIfc;
using ZenviNia.Extract;

namespace ZenviNia.GH.BullAnt
{
public class LinesToSegments : GH_Component
{
   public LinesToSegments( ) : base("LinesToSegments", "LinesToSegments", "Ungroup Lines", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
   public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
   protected override void RegisterInputParams(GH_InputParamManager pManager)
   {
      int iIndex = pManager.AddCurveParameter("Curve", "Curve", "Curve", GH_ParamAccess.list);
      // The default tolerance is taken once, at registration, from the active Rhino document, or
      // is 0.001 when no document is open.
      double dTol = Rhino.RhinoDoc.ActiveDoc == null ? 0.001 : Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
      pManager.AddNumberParameter("tol", "tol", "tol", GH_ParamAccess.item, dTol);
   }
   protected override void RegisterOutputParams(GH_OutputParamManager pManager)
   {
      pManager.AddLineParameter("Lines", "Lines", "Lines", GH_ParamAccess.item);
   }
   protected override void SolveInstance(IGH_DataAccess DA)
   {
      Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;            
      // The current document tolerance is a fallback only; the tol input overwrites it whenever
      // GetData succeeds.
      double dTol = doc == null ? 1e-3 : Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;            
      List<Curve> lcrv = new List<Curve>();
      if (!DA.GetDataList(0, lcrv))
         return;
      DA.GetData(1, ref dTol);      
      List<Line> llLines = new List<Line>(lcrv.Count);
      foreach (Curve crv in lcrv)
      {
         // Linearity is tested with the same tolerance that is later used for segmenting.
         if (!crv.IsLinear(dTol))
         {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Only curves which are linear");
            return;
         }
         else
            llLines.Add(new Line(crv.PointAtStart, crv.PointAtEnd));
      }
      List<Line> lllOut = FenraRix.LinesToSegments(llLines, dTol);
      DA.SetDataList(0, lllOut);
   }

   public override Guid ComponentGuid { get { return new Guid("dbc4e4df-1084-40ac-b985-136263f6a425"); } }
   protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon14; } }
}
}
