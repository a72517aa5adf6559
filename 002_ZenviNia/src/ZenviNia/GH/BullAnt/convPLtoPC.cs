/*
 * This Grasshopper component takes a curve that can be read as a polyline and passes it, with a
 * distance tolerance and an angle tolerance, to convPolyline2PolyCurve, then outputs the resulting
 * curve. A curve that is not a polyline produces an error message on the component and no output.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Grasshopper.Kernel.Types;
using BAC = ZenviNia.BullAnt.FenraRix;

namespace ZenviNia.GH.BullAnt
{
    public class convPLtoPC : GH_Component
    {
        public convPLtoPC() : base(StringTable.nqc(47694), StringTable.nqc(47742), StringTable.nqc(47635), ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter(StringTable.nqc(47572), StringTable.nqc(44745), StringTable.nqc(47572), GH_ParamAccess.item);
            // Both tolerance inputs default to the active document's tolerances, or to fixed
            // values when no document is open. They are not marked optional, but the defaults fill
            // them when left unconnected.
            pManager.AddNumberParameter(StringTable.nqc(44747), StringTable.nqc(44751), StringTable.nqc(44737), GH_ParamAccess.item, Rhino.RhinoDoc.ActiveDoc == null ? 0.001 : Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            pManager.AddNumberParameter(StringTable.nqc(44683), StringTable.nqc(44695), StringTable.nqc(49634), GH_ParamAccess.item, Rhino.RhinoDoc.ActiveDoc == null ? 0.017453292519943295 : Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddCurveParameter(StringTable.nqc(49549), StringTable.nqc(49496), StringTable.nqc(49518), GH_ParamAccess.item);

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Curve curve = null;
            GH_Number tolL = null, tolH = null;
            if (!(DA.GetData(0, ref curve)))
                return;

            if (curve.IsValid)
            {
                DA.GetData(1, ref tolL);
                DA.GetData(2, ref tolH);
                // The empty polyline is replaced through the out argument of TryGetPolyline.
                Polyline pl = new Polyline();
                // Only curves that TryGetPolyline accepts, such as a polyline curve, are
                // converted. Any other curve raises an error on the component.
                if (curve.Value.TryGetPolyline(out pl))
                {
                    Curve pc = BAC.convPolyline2PolyCurve(pl, tolL.Value, tolH.Value);
                    DA.SetData(0, new GH_Curve(pc));
                } else
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.nqc(49459));
            }
        }

        public override Guid ComponentGuid { get { return new Guid(StringTable.nqc(49362)); } }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon10;
    }
}
