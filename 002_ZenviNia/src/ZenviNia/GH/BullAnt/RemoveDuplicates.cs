/*
 * A Grasshopper component that reads a list of curves and a tolerance and passes both unchanged to
 * FenraRix.removeDuplicates. It outputs the list that call returns. The default tolerance is the
 * active document's absolute tolerance at registration time, or 0.001 when no document is open.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using ZenviNia.BullAnt;
using ZenviNia.Structure;
using ZenviNia.Ifc;
using static ZenviNia.Ifc.DatabaseIfc;
using ZenviNia.Extract;

namespace ZenviNia.GH.BullAnt
{
   public class RemoveDuplicates : GH_Component
   {
      public RemoveDuplicates() : base("RemoveDuplicates", "RemoveDuplicates", "Ungroup Lines", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
      public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
      protected override void RegisterInputParams(GH_InputParamManager pManager)
      {
         int iIndex = pManager.AddCurveParameter("Curve", "Curve", "Curve", GH_ParamAccess.list);
         double dTol = Rhino.RhinoDoc.ActiveDoc == null ? 0.001 : Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
         pManager.AddNumberParameter("tol", "tol", "tol", GH_ParamAccess.item, dTol);
      }
      protected override void RegisterOutputParams(GH_OutputParamManager pManager)
      {
         pManager.AddCurveParameter("Curve", "Curve", "Curve", GH_ParamAccess.item);
      }
      protected override void SolveInstance(IGH_DataAccess DA)
      {
         GH_Number ghTol = null;
         List<Curve> curves = new List<Curve>();
         if (!DA.GetDataList(0, curves))
            return;
         // The tolerance is read as a GH_Number, and the registered default supplies a value when
         // nothing is connected.
         DA.GetData(1, ref ghTol);
         // The curves are not checked or converted here, so which ones survive depends entirely on
         // removeDuplicates and the given tolerance.
         List<Curve> lcr = FenraRix.removeDuplicates(curves, ghTol.Value);
         DA.SetDataList(0, lcr);
      }

      public override Guid ComponentGuid { get { return new Guid("279bad26-adc3-4df0-8367-124a7dd5a17b"); } }
      protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon14; } }
   }
}
