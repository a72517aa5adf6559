/*
 * A Grasshopper component that reads a tree of points and connects them by sets. Each input branch
 * becomes one list of Point3d, and the list of lists goes to FenraRix.connectPoints together with
 * the mostRecentPair flag. Each list of lines it returns is written as branch {i}. Sets are
 * matched by position, so the output paths are flat indices and not copies of the input paths.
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
public class dotToDotPointSets : GH_Component
{
   public dotToDotPointSets( ) : base("dotToDot Points", "dotToDot", "Connect Point Sets with Lines", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
   public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
   protected override void RegisterInputParams(GH_InputParamManager pManager)
   {
      int iIndex = pManager.AddPointParameter("points", "points", "points", GH_ParamAccess.tree);
      pManager.AddBooleanParameter("mostRecentPair", "mostRecentPair", "mostRecentPair", GH_ParamAccess.item, true);
   }
   protected override void RegisterOutputParams(GH_OutputParamManager pManager)
   {
      pManager.Register_LineParam("Lines", "Lines", "Lines");
   }
   protected override void SolveInstance(IGH_DataAccess DA)
   {
      GH_Structure<GH_Point> ghstrPoints = new GH_Structure<GH_Point>();
      // This starts as true to match the registered default, so it stays true if GetData supplies
      // nothing.
      GH_Boolean ghbPairLast = new GH_Boolean(true);
      if (!DA.GetDataTree(0, out ghstrPoints))
         return;
      // The return value is ignored because the flag already holds a usable value.
      DA.GetData(1, ref ghbPairLast);
      
      List<List<Point3d>> llptSets = new List<List<Point3d>>();
      for (int i = 0; i < ghstrPoints.Branches.Count; ++i)
      {
         List<GH_Point> lptBranch = ghstrPoints.Branches[i];
         // A null branch still adds an empty set, so set index i always matches branch index i.
         // For example, three branches with the middle one null give sets of sizes n, 0 and m.
         if (lptBranch == null)
            llptSets.Add(new List<Point3d>());
         else
         {
            List<Point3d> lpt = new List<Point3d>(lptBranch.Count);
            for (int k = 0; k < lptBranch.Count; ++k)
               lpt.Add(lptBranch[k].Value);
            llptSets.Add(lpt);
         }
      }
      // The result is walked without a null check, with one output branch per returned list.
      List<List<Line>> llines = FenraRix.connectPoints(llptSets, ghbPairLast.Value);
      GH_Structure<GH_Line> ghstrLines = new GH_Structure<GH_Line>();
      for (int i = 0; i < llines.Count; ++i)
      {
         List<Line> lline = llines[i];
         List<GH_Line> lgh = new List<GH_Line>(lline.Count);
         for (int k = 0; k < lline.Count; ++k)
            lgh.Add(new GH_Line(lline[k]));
         // Path {i} uses only the result index, so input branches {0;2} and {0;5} come out as {0}
         // and {1}.
         ghstrLines.AppendRange(lgh, new GH_Path(i));
      }      
      DA.SetDataTree(0, ghstrLines);
   }
   public override Guid ComponentGuid { get { return new Guid("58269b0a-b6f4-4bd2-85d6-d5f83103cef6"); } }
   protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon18; } }
}
}
