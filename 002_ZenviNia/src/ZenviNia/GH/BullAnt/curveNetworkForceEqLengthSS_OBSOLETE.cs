/*
 * Runs the same equal-length solve as curveNetworkForceEqLength but exposes only five inputs. The
 * two boolean solver arguments, which the visible component reads from Checkpoint and Flip, are
 * fixed here at true and false. SolveInstance reads the curves, an optional constraint Brep, the
 * iteration count, gradient and step, drops invalid curves, and sets the solver's LineCurves as
 * the output list. The component shares its name, nickname, description and icon with the visible
 * one, but it has its own Guid and hidden exposure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;

using ZenviNia.BullAnt;

namespace ZenviNia.GH.BullAnt
{
    public class curveNetworkForceEqLengthSS_OBSOLETE : GH_Component
    {
        public curveNetworkForceEqLengthSS_OBSOLETE()
          : base("Curve Network", "CurveNW", "Curves are connected to adjust for Euclidean Length,Ignored Force Densities", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "Curves", "Curve Network to Analyze", GH_ParamAccess.list);
            pManager.AddBrepParameter("Constraint", "Constraint", "Project onto Surface", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Iterations", "Iterations", "Maximum Number of Passes of Algorithm", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Gradient", "Gradient", "Maximum Step of Iteration", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("Step", "Step", "Scale the Step", GH_ParamAccess.item, 0.1);
            // Only the curve list is required, and Constraint, Iterations, Gradient and Step may
            // be left empty.
            pManager[1].Optional = pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "Curves", "Optimized Curve Network", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Curve> curves = new List<GH_Curve>();
            if (!DA.GetDataList(0, curves)) return;

            GH_Brep ghSurface = null;
            Brep surface = null;
            if (DA.GetData(1, ref ghSurface)) surface = ghSurface.Value;
            GH_Integer inbIterations = null;
            // Iterations falls back to 10 when unset, because it has no registered default.
            if (!DA.GetData(2, ref inbIterations)) inbIterations = new GH_Integer(10);
            // Gradient and Step are pre-filled with 10 and 0.1, so their GetData results can be
            // ignored.
            GH_Integer IterationDivision = new GH_Integer(10);
            DA.GetData(3, ref IterationDivision);
            GH_Number flLength = new GH_Number(0.1);
            DA.GetData(4, ref flLength);


            List<Curve> crvs = new List<Curve>();
            for (int index = 0; index < curves.Count; index++)
            {
                GH_Curve c = curves[index];
                // Invalid curves are dropped before the solve, so output segments need not
                // correspond one to one with the input curves.
                if (c.IsValid) crvs.Add(c.Value);
                }
                List<Line> lineGrad = new List<Line>();
                List<Point3d> stepEnds = new List<Point3d>();
                // The tolerance falls back to 0.001 when no Rhino document is active.
                double tolerance = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // Unlike the visible component, the sixth and seventh arguments are fixed at true and
            // false, so every solve through this Guid uses that combination along with 0, false
            // and empty ref lists.
            List<LineCurve> created = ZenviNia.BullAnt.FenraRix.CurveNetworkForceEqLength(crvs, inbIterations.Value, surface, IterationDivision.Value, flLength.Value, true, false, 0, false, ref lineGrad, tolerance, ref stepEnds);

            if (created != null)
            {
                List<GH_Curve> outCurves = new List<GH_Curve>(created.Count);
                for (int index = 0; index < created.Count; index++) outCurves.Add(new GH_Curve(created[index]));
                DA.SetDataList(0, outCurves);
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("3A804F44-44CE-4489-BDD9-7018E3666BB9"); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon20;
            }
        }
    }
}
