/*
 * Relaxes a network of curves by force density. SolveInstance gathers the curves and the optional
 * settings, fills in a default for each setting that is not supplied and drops invalid curves. It
 * passes everything, with the document tolerance, to FenraRix.CurveNetworkForceDensity and sets
 * the returned line segments, wrapped as GH_Curve, as the output list. Inputs are read by index,
 * so the order in RegisterInputParams must match the indices used in SolveInstance. Only the curve
 * list is required, and a missing list ends the solve with no output.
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
    public class curveNetworkForceDensity : GH_Component
    {
        public curveNetworkForceDensity()
          : base("Curve Network", "CurveNW", "Curves are connected to adjust force density of each segment relative to length", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "Curves", "Curve Network to Analyze", GH_ParamAccess.list);
            pManager.AddNumberParameter("Force Target", "Force Target", "Target Force Density of Each Curve", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Force Length", "Force Length", "Force the final parameter to be Euclidean Length", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Fix Boundaries", "Fix Boundaries", "The first point of each boundary is fixed in space", GH_ParamAccess.item);
            pManager.AddBrepParameter("Fix Brep", "Fix Brep", "Brep used to fix the network", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Steps", "Steps", "Number of Steps of Algorithm", GH_ParamAccess.item);
            // The 10 is the registered default, so GetData at index 6 normally succeeds even when
            // nothing is wired in.
            pManager.AddIntegerParameter("Iterations", "Iterations", "Maximum Number of Passes of Algorithm", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("angularBias", "angularBias", "Retain almost length 0 to Force Angle based Bias", 0);
            // Inputs 1 to 7 are all optional, and only the curve list at index 0 must be supplied.
            pManager[1].Optional = pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = pManager[7].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {  
            pManager.AddCurveParameter("Curves", "Curves", "Optimized Curve Network", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Curve> curves = new List<GH_Curve>();
            if (!DA.GetDataList(0, curves)) return;
            GH_Number force = null;
            // A force density of 0.3 is used when no value is given.
            if (!DA.GetData(1, ref force)) force = new GH_Number(0.3);
            GH_Boolean forceLength = null;
            if (!DA.GetData(2, ref forceLength)) forceLength = new GH_Boolean(false);
            GH_Boolean bFixBounds = null;
            if (!DA.GetData(3, ref bFixBounds)) bFixBounds = new GH_Boolean(false);
            GH_Brep ghFixBrep = null;
            Brep fixBrep = null;
            // fixBrep stays null when no Brep is connected, and that null is passed to the solver
            // unchanged.
            if (DA.GetData(4, ref ghFixBrep)) fixBrep = ghFixBrep.Value;
            GH_Integer iif = null;
            // Steps default to 10, the same as the Iterations default.
            if (!DA.GetData(5, ref iif)) iif = new GH_Integer(10);
            // The value is pre-filled with 10, so the result of the next GetData can be ignored: a
            // failed read keeps the default.
            GH_Integer iIterations = new GH_Integer(10);
            DA.GetData(6, ref iIterations);
            GH_Number gnAngularBias = new GH_Number(2.0);
            // 2.0 is assigned both before and after the read, so a missing value yields 2.0 either
            // way.
            if (!DA.GetData(7, ref gnAngularBias)) gnAngularBias = new GH_Number(2.0);
            List<Curve> crvs = new List<Curve>();
            for (int index = 0; index < curves.Count; index++)
            {
                GH_Curve c = curves[index];
                // Invalid curves are skipped, so crvs can be shorter than the input and its
                // indices no longer match the input positions.
                if (c.IsValid) crvs.Add(c.Value);
            }

            double tolerance = RhinoDoc.ActiveDoc == null ? 0.00001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // The argument order follows the solver's signature, not the input order: steps (iif)
            // come before bFixBounds, and tolerance comes last.
            List<LineCurve> created = ZenviNia.BullAnt.FenraRix.CurveNetworkForceDensity(crvs, force.Value, forceLength.Value, iif.Value, bFixBounds.Value, fixBrep, iIterations.Value, gnAngularBias.Value, tolerance);
            if (created != null)
            {
                List<GH_Curve> outCurves = new List<GH_Curve>(created.Count);
                for (int index = 0; index < created.Count; index++) outCurves.Add(new GH_Curve(created[index]));
                DA.SetDataList(0, outCurves);
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("B0DC3E2D-F379-481F-96D5-AB39B8993CF2"); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon19;
            }
        }
    }
}
