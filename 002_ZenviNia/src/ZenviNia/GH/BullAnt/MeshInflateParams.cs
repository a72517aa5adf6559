/*
 * Grasshopper component that gathers decay time, Poisson ratio, pressure adjustment, a pressure
 * unit and a verify flag, and emits them as an InflateParamsGoo for a solver. All five inputs have
 * defaults. If any single read fails, SolveInstance returns with no output. The unit index is cast
 * to Units.Stress, and unless that unit is Pascal, decay time and pressure adjustment are both
 * divided by the unit's pressure factor. Poisson ratio is passed through unscaled.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace ZenviNia.GH.BullAnt
{
    public class MeshInflateParams : GH_Component
    {
        public MeshInflateParams()
          : base("Inflate Params", "InflateParams",
              "Inflate Parameters required for Mesh Inflation",
              ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Decay Time", "DecayTime", "Decay Time", GH_ParamAccess.item, 1000);
            pManager.AddNumberParameter("Poisson Ratio", "PoissonRatio", "Poisson Ratio", GH_ParamAccess.item, 0.25);
            pManager.AddNumberParameter("Pressure Adjustment", "PressureAdjustment", "Pressure Adjustment", GH_ParamAccess.item, 0);
            // The unit input is a ParameterStress preset to 1, with the Units.Stress names
            // attached as named values. Users pick a unit by name while SolveInstance reads it as
            // an integer index.
            ParameterStress par = new ParameterStress();
            par.SetPersistentData(1);
            ggGHBasic.AddNamedValues(par, Enum.GetNames(typeof(Units.Stress)));
            pManager.AddParameter(par, "Pressure Unit", "PU", "Pressure Unit", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Verify Results (Estimate)", "VerifyResults", "Estimate resulting face normal deviation and apparent force.  Value 0 = off, non zero will result in recomputating after deformation solver to determine deviation and apparent force (ultimate accuracy)", GH_ParamAccess.item, true);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Params", "Params", "Params", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess da)
        {
            GH_Number decayTime = null, poisson = null, pres = null;
            Units.Stress u = Units.Stress.KiloPascal;
            int iU = 0;
            GH_Boolean verify = null;
            if (!(da.GetData(0, ref decayTime) && da.GetData(1, ref poisson) && da.GetData(2, ref pres) && da.GetData(3, ref iU) && da.GetData(4, ref verify)))
                return;
            // The factor stays 1 for Pascal. Otherwise it is the reciprocal of the unit factor: if
            // that factor were 1000, a decay time of 1000 would become 1 and an adjustment of 5
            // would become 0.005.
            double dFactor = 1;
            try
            {
                u = (Units.Stress)iU;
            }
            catch (Exception)
            {
            }
            if (u != Units.Stress.Pascal)
                dFactor = 1 / Units.GetPressureUnitFactor(u);
            // Decay time and pressure adjustment are both unit scaled. Verify Results is read but
            // InflateParams has no field for it, so it is not passed on.
            InflateParams ip = new InflateParams(decayTime.Value * dFactor, poisson.Value, pres.Value * dFactor);
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Inflate Parameters created, connect to Solver");
            // The generic output carries the goo. The Remark above appears on every solve that
            // gets this far.
            da.SetData(0, new InflateParamsGoo(ip));
        }
        public override System.Guid ComponentGuid
        {
            // This fixed GUID is how saved definitions find the component, so it must stay
            // unchanged for existing files to load it.
            get { return new System.Guid("a636243d-9a4c-4da0-b23a-0930f7bfaa51"); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.Icon23; }
        }
    }
}
