/*
 * Adjusts a curve network toward equal Euclidean segment lengths. SolveInstance reads the curves,
 * an optional constraint Brep and several numeric and boolean settings, drops invalid curves and
 * calls FenraRix.CurveNetworkForceEqLength with the document tolerance. The solver also takes
 * lineGrad and stepEnds by ref. They are created empty here and not read afterwards, so only the
 * returned LineCurves reach the output. Inputs are read by position, so the order in
 * RegisterInputParams and the indices in SolveInstance must stay in step.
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
    public class curveNetworkForceEqLength : GH_Component
    {
        public curveNetworkForceEqLength()
          : base("Curve Network", "CurveNW", "Curves are connected to adjust for Euclidean Length,Ignored Force Densities", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "Curves", "Curve Network to Analyze", GH_ParamAccess.list);
            pManager.AddBrepParameter("Constraint", "Constraint", "Project onto Surface", GH_ParamAccess.item);
            // Iterations has no registered default, and SolveInstance supplies 10 when nothing is
            // given.
            pManager.AddIntegerParameter("Iterations", "Iterations", "Maximum Number of Passes of Algorithm", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Gradient", "Gradient", "Maximum Step of Iteration", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("Step", "Step", "Scale the Step", GH_ParamAccess.item, 0.1);
            pManager.AddBooleanParameter("Checkpoint", "Checkpoint", "Checkpoint the curve every iteration", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Flip", "Flip", "Project Off the Surface", GH_ParamAccess.item, false);
            // Every input after the curve list at index 0 is optional.
            pManager[1].Optional = pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = true;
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
            // surface stays null without a constraint Brep, and the null is forwarded unchanged.
            if (DA.GetData(1, ref ghSurface)) surface = ghSurface.Value;
            GH_Integer inbIterations = null;
            if (!DA.GetData(2, ref inbIterations)) inbIterations = new GH_Integer(10);
            // Pre-filling with 10 and 0.1, the same as the registered defaults, means a failed
            // GetData below leaves a usable value.
            GH_Integer IterationDivision = new GH_Integer(10);
            DA.GetData(3, ref IterationDivision);
            GH_Number flLength = new GH_Number(0.1);
            DA.GetData(4, ref flLength);

            // The Checkpoint input at index 5 is read into labORTHOGONAL and passed in the
            // solver's sixth argument position.
            GH_Boolean labORTHOGONAL = new GH_Boolean(false);
            DA.GetData(5, ref labORTHOGONAL);
            // The Flip input at index 6 becomes the seventh solver argument.
            GH_Boolean project = new GH_Boolean(false);
            DA.GetData(6, ref project);

             List<Curve> crvs = new List<Curve>();
            for (int index = 0; index < curves.Count; index++)
            {
                GH_Curve c = curves[index];
                if (c.IsValid) crvs.Add(c.Value);
                }
                List < Line > lineGrad = new List<Line>();
                List<Point3d> stepEnds = new List<Point3d>();
                // The fallback tolerance with no open document is 0.001 here, a hundred times the
                // 0.00001 used by the force density and meshing components.
                double tolerance = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // The constants 0 and false after project are fixed solver arguments that are not
            // exposed as inputs.
            List<LineCurve> created = ZenviNia.BullAnt.FenraRix.CurveNetworkForceEqLength(crvs, inbIterations.Value, surface, IterationDivision.Value, flLength.Value, labORTHOGONAL.Value, project.Value, 0, false, ref lineGrad, tolerance, ref stepEnds);

            if (created != null)
            {
                List<GH_Curve> outCurves = new List<GH_Curve>(created.Count);
                for (int index = 0; index < created.Count; index++) outCurves.Add(new GH_Curve(created[index]));
                DA.SetDataList(0, outCurves);
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("3EB3DC01-82A0-4ABE-BFA1-B52D75EA6FA9"); }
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
