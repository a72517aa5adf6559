/*
 * A hidden Grasshopper component that builds truss members from an upper and a lower chord curve.
 * It reads both chords, a web spacing, an optional chord member spacing and a truss type index.
 * These go to FenraRix.genTruss, which fills four curve lists through out parameters. Outputs are
 * written only when genTruss returns true, and each one only when its list is non-empty.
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
public class trussCurvesDistSS_OBSOLETE : GH_Component
{
   public trussCurvesDistSS_OBSOLETE( ) : base("trussCurvesDistSS", "trussCurveSpacingDist", "Generate Truss from curves given number of web member divisions", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
   /// <summary>
   /// Hidden exposure keeps the component off the toolbar.
   /// </summary>
   public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
   protected override void RegisterInputParams(GH_InputParamManager pManager)
   {
      int iIndex = pManager.AddCurveParameter("Upper Chord", "Upper Chord", "Upper Chord", GH_ParamAccess.item);
      iIndex = pManager.AddCurveParameter("Lower Chord", "Lower Chord", "Lower Chord", GH_ParamAccess.item);
      iIndex = pManager.AddNumberParameter("Web Spacing", "Web Spacing", "Web Spacing", GH_ParamAccess.item);
      iIndex = pManager.AddNumberParameter("Chord Member Spacing", "Chord Member Spacing", "Chord Member Spacing", GH_ParamAccess.item);
      ParameterTrussType param = new ParameterTrussType();
      int iTry = pManager.AddParameter(param, "Truss Type", "Truss Type", "Truss Type", GH_ParamAccess.item);
      // Enum.GetNames returns names ordered by underlying value, which matches the integer cast
      // back to TRUSSTYPE further down.
      ggGHBasic.AddNamedValues(param, Enum.GetNames(typeof(ZenviNia.Structure.Truss.TRUSSTYPE)));
      // Only the chord member spacing is optional; the truss type is still a declared input.
      pManager[3].Optional = true;
   }
   protected override void RegisterOutputParams(GH_OutputParamManager pManager)
   {
      int iIndex = pManager.AddCurveParameter("Upper Chord", "Upper Chord", "Upper Chord", GH_ParamAccess.list);
      iIndex = pManager.AddCurveParameter("Lower Chord", "Lower Chord", "Lower Chord", GH_ParamAccess.list);
      pManager.Register_LineParam("Webs Verticals", "Webs Verticals", "Webs Verticals", GH_ParamAccess.list);
      pManager.Register_LineParam("Webs Diagonals", "Webs Diagonals", "Webs Diagonals", GH_ParamAccess.list);
   }
   protected override void SolveInstance(IGH_DataAccess DA)
   {
      Curve crvCTop = null;
      if (!DA.GetData(0, ref crvCTop))
         return;
      Curve crvCBot = null;
      if (!DA.GetData(1, ref crvCBot))
         return;
      double dDivisionDistTop = 0;
      if (!DA.GetData(2, ref dDivisionDistTop))
         return;
      // A zero or negative spacing ends the solve with no output.
      if (dDivisionDistTop <= 0)
         return;
      // The bottom spacing defaults to the top spacing. For example, a web spacing of 2.5 with
      // input 3 empty gives 2.5 for both chords.
      double dDivisionDistBot = dDivisionDistTop;
      DA.GetData(3, ref dDivisionDistBot);
      if (dDivisionDistBot <= 0)
         return;

      // PRATT is used when no truss type value is read.
      ZenviNia.Structure.Truss.TRUSSTYPE trusstype = ZenviNia.Structure.Truss.TRUSSTYPE.PRATT;
      int iTrussType = 0;
      if (DA.GetData(4, ref iTrussType))
      {
         try
         {
            // The integer read from the Truss Type input is converted directly to the enum.
            trusstype = (ZenviNia.Structure.Truss.TRUSSTYPE)iTrussType;
         }
         catch (Exception) { }
      }

      // These lists are replaced by genTruss through its out parameters, so their initial values
      // are not used.
      List<Curve> lCurvesUpper = new List<Curve>();
      List<Curve> lCurvesLower = new List<Curve>();
      List<LineCurve> llToWeb1 = new List<LineCurve>();
      List<LineCurve> llToWeb2 = new List<LineCurve>();
      if (FenraRix.genTruss(crvCTop, crvCBot, dDivisionDistTop, dDivisionDistBot, trusstype, out lCurvesUpper, out lCurvesLower, out llToWeb1, out llToWeb2))
      {
         // An empty list leaves that output unset rather than set to an empty list.
         if (lCurvesUpper.Count > 0)
            DA.SetDataList(0, lCurvesUpper);
         if (lCurvesLower.Count > 0)
            DA.SetDataList(1, lCurvesLower);
         if (llToWeb1.Count > 0)
            DA.SetDataList(2, llToWeb1);
         if (llToWeb2.Count > 0)
            DA.SetDataList(3, llToWeb2);
      }
   }
   public override Guid ComponentGuid { get { return new Guid("ca42db87-c0fd-485e-959d-7f03eb059432"); } }
   protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon21; } }
}
}
