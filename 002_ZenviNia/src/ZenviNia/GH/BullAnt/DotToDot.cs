/*
 * A Grasshopper component that joins two point lists with lines. It reads both lists, an integer
 * method and a separate flag, converts the points to Rhino Point3d values and passes everything to
 * FenraRix.connectPoints with a fixed tolerance. The lines that call returns are wrapped and
 * written to the single output. Nothing is output when either list is empty or the call returns
 * null.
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
public class dotToDot : GH_Component
{
   public dotToDot( ) : base("dotToDot", "dotToDot", "Connect Point Sets with Lines", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
   public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
   protected override void RegisterInputParams(GH_InputParamManager pManager)
   {
      int iIndex = pManager.AddPointParameter("Points", "Points", "Points", GH_ParamAccess.list);
      iIndex = pManager.AddPointParameter("Points2", "Points2", "Points2", GH_ParamAccess.list);
      pManager.AddIntegerParameter("Method", "Method", "Method", GH_ParamAccess.item, 1);
      pManager.AddBooleanParameter("Separate", "Separate", "Separate", GH_ParamAccess.item, false);
      // Method and Separate have defaults, so only the two point inputs must be connected for the
      // component to solve.
      pManager[3].Optional = pManager[2].Optional = true;
   }
   protected override void RegisterOutputParams(GH_OutputParamManager pManager)
   {
      pManager.Register_LineParam("Lines", "Lines", "Lines");
   }
   protected override void SolveInstance(IGH_DataAccess DA)
   {
      List<GH_Point> ghptsNodes = new List<GH_Point>();
      List<GH_Point> ghptsVertebrae = new List<GH_Point>();
      // A missing first or second point list ends the solve before any output is set.
      if (!DA.GetDataList(0, ghptsNodes))
         return;
      if (!DA.GetDataList(1, ghptsVertebrae))
         return;
      GH_Integer igMethod = null;
      // If GetData yields no value, the method falls back to 0 rather than to the registered
      // default of 1.
      if (!DA.GetData(2, ref igMethod))
         igMethod = new GH_Integer(0);
      GH_Boolean ghbSeparate = null;
      if (!DA.GetData(3, ref ghbSeparate))
         ghbSeparate = new GH_Boolean(false);
      // This tolerance is fixed and does not follow the Rhino document's model tolerance.
      const double dTol = 1e-5;
      if (ghptsNodes.Count > 0)
      {
         List<Point3d> lpt = ghptsNodes.ConvertAll(p => p.Value);
         if (ghptsVertebrae.Count > 0)
         {
            List<Point3d> lptEnd = ghptsVertebrae.ConvertAll(p => p.Value);
            List<Line> llines = FenraRix.connectPoints(lpt, lptEnd, igMethod.Value, ghbSeparate.Value, dTol);
            // A null result leaves the output unset, so downstream components get no data rather
            // than an empty list.
            if (llines != null)
            {
               GH_Structure<GH_Line> ghstrLines = new GH_Structure<GH_Line>();
               // Each line is appended without an explicit path, so the tree keeps the order
               // connectPoints returned.
               for (int i = 0; i < llines.Count; ++i)
                  ghstrLines.Append(new GH_Line(llines[i]));
               DA.SetDataTree(0, ghstrLines);
            }
         }
      }
   }
   public override Guid ComponentGuid { get { return new Guid("e8fd0309-bc98-4b76-83b6-469c1b566f68"); } }
   protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon17; } }
}
}
