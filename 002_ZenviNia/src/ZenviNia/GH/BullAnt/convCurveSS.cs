/*
 * These Grasshopper components pass a single curve to convSimplePoly with a distance tolerance and
 * an angle tolerance, and in some versions a flag and a further number. They return the resulting
 * curve and a success flag. In the visible component and the second hidden variant, a one-segment
 * polycurve result is rebuilt as a line, a full circle or a three-point arc, and a non-polycurve
 * result that reads as a two-point polyline becomes a line; other results pass through unchanged.
 * The oldest hidden variant returns the raw result without that rebuild. In every variant the
 * input curve is duplicated first, and when the conversion returns null neither output is set.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Grasshopper.Kernel.Types;
using BAC = ZenviNia.BullAnt.FenraRix;

namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Current version of the conversion, shown in the tertiary panel section. It adds a fifth
    /// optional number input that the hidden variants lack.
    /// </summary>
    public class convCurve : GH_Component
    {
        public convCurve() : base(StringTable.nqc(46506), StringTable.nqc(46416), StringTable.nqc(46443), ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter(StringTable.nqc(46377), StringTable.nqc(46280), StringTable.nqc(46377), GH_ParamAccess.item);
            // The tolerance defaults follow the active document's absolute and angle tolerances if
            // a document exists when the inputs are registered; otherwise fixed values are used.
            pManager.AddNumberParameter(StringTable.nqc(46282), StringTable.nqc(46286), StringTable.nqc(46272), GH_ParamAccess.item, Rhino.RhinoDoc.ActiveDoc == null ? 0.001 : Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            pManager.AddNumberParameter(StringTable.nqc(46298), StringTable.nqc(46314), StringTable.nqc(46316), GH_ParamAccess.item, Rhino.RhinoDoc.ActiveDoc == null ? 0.017453292519943295 : Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);
            pManager.AddBooleanParameter(StringTable.nqc(46327), StringTable.nqc(46208), StringTable.nqc(46211), GH_ParamAccess.item, false);
            // This number input has no default, so when it is left empty GetData returns false and
            // Min stays NaN.
            pManager.AddNumberParameter(StringTable.nqc(46229), StringTable.nqc(46242), StringTable.nqc(46244), GH_ParamAccess.item);
            // Inputs 1 to 4 are optional, so only the curve must be supplied.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter(StringTable.nqc(46151), StringTable.nqc(46162), StringTable.nqc(46164), GH_ParamAccess.item);
            pManager.AddBooleanParameter(StringTable.nqc(46085), StringTable.nqc(46096), StringTable.nqc(46098), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve curve = null;
            // These starting values are kept only when GetData yields nothing. Otherwise the
            // registered defaults or the connected values overwrite them.
            double tolI = 1e-5, tolA = 0.017453292519943295, Min = double.NaN;
            bool includeCurve = false;

            // Without a curve the solve ends with both outputs empty.
            if (!(DA.GetData(0, ref curve)))
                return;

            // An invalid curve produces no outputs and no runtime message.
            if (curve.IsValid)
            {
                DA.GetData(1, ref tolI);
                DA.GetData(2, ref tolA);
                DA.GetData(3, ref includeCurve);
                DA.GetData(4, ref Min);
                // The duplicate is handed to convSimplePoly, so the converter works on a copy
                // rather than on the curve held by the input parameter.
                Curve inCrv = curve.DuplicateCurve();

                Curve pc = BAC.convSimplePoly(inCrv, tolI, tolA, includeCurve, Min);
                if (pc != null)
                {
                    // The flag is set to true only for a non-null result. On failure it is left
                    // without data rather than set to false.
                    DA.SetData(1, new GH_Boolean(true));
                    PolyCurve pci = pc as PolyCurve;
                    // A result that is not a polycurve goes to the final branches. If it converts
                    // to a polyline with exactly two points, such as a single straight span, it is
                    // output as a LineCurve between its ends; anything else is output as returned.
                    if (pci != null)
                    {
                        // A one-segment polycurve is swapped for a simpler curve type, tested in
                        // order: straight within tolI, then a circle within tolI, else an arc.
                        if (pci.SegmentCount == 1)
                        {
                            // The fallback arc runs through the start, the point at half the curve
                            // length, and the end. It matches the segment's end points but not
                            // necessarily its shape between them.
                            if (pci.SegmentCurve(0).IsLinear(tolI))
                                DA.SetData(0, new GH_Curve(new LineCurve(pci.PointAtStart, pci.PointAtEnd)));
                            else if (pci.SegmentCurve(0).TryGetCircle(out Circle c, tolI))
                                DA.SetData(0, new ArcCurve(c));
                            else
                                DA.SetData(0, new ArcCurve(new Arc(pci.PointAtStart, pci.PointAtNormalizedLength(0.5), pci.PointAtEnd)));
                        } else
                            DA.SetData(0, pc);
                    } else if (pc.TryGetPolyline(out Polyline pl) && pl.Count == 2)
                        DA.SetData(0, new LineCurve(pc.PointAtStart, pc.PointAtEnd));
                    else
                        DA.SetData(0, pc);
                }
            }
        }

        public override Guid ComponentGuid { get { return new Guid(StringTable.nqc(48109)); } }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon10;
    }

    /// <summary>
    /// Hidden variant of convCurve without the fifth number input. It passes NaN in that place and
    /// otherwise runs the same output rebuild.
    /// </summary>
    public class convCurveSS2_OBSOLETE : GH_Component
    {
        public convCurveSS2_OBSOLETE() : base(StringTable.nqc(48041), StringTable.nqc(48049), StringTable.nqc(47944), ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter(StringTable.nqc(47391), StringTable.nqc(47190), StringTable.nqc(47391), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.nqc(47208), StringTable.nqc(47212), StringTable.nqc(47214), GH_ParamAccess.item, Rhino.RhinoDoc.ActiveDoc == null ? 0.001 : Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            pManager.AddNumberParameter(StringTable.nqc(41849), StringTable.nqc(41739), StringTable.nqc(41741), GH_ParamAccess.item, Rhino.RhinoDoc.ActiveDoc == null ? 0.017453292519943295 : Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);
            pManager.AddBooleanParameter(StringTable.nqc(41670), StringTable.nqc(41708), StringTable.nqc(41711), GH_ParamAccess.item, false);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter(StringTable.nqc(41715), StringTable.nqc(41639), StringTable.nqc(41657), GH_ParamAccess.item);
            pManager.AddBooleanParameter(StringTable.nqc(41528), StringTable.nqc(41416), StringTable.nqc(41418), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve curve = null;
            // These starting values are kept only when GetData returns nothing for an optional
            // input.
            double tolI = 1e-5, tolA = 0.017453292519943295;
            bool includeCurve = false;

            if (!(DA.GetData(0, ref curve)))
                return;

            if (curve.IsValid)
            {
                DA.GetData(1, ref tolI);
                DA.GetData(2, ref tolA);
                DA.GetData(3, ref includeCurve);
                Curve inCrv = curve.DuplicateCurve();
                // NaN is passed in the slot that convCurve fills from its fifth input, which
                // matches what convCurve passes when that input is empty.
                Curve pc = BAC.convSimplePoly(inCrv, tolI, tolA, includeCurve, double.NaN);
                if (pc != null)
                {
                    DA.SetData(1, new GH_Boolean(true));
                    PolyCurve pci = pc as PolyCurve;
                    if (pci != null)
                    {
                        if (pci.SegmentCount == 1)
                        {
                            if (pci.SegmentCurve(0).IsLinear(tolI))
                                DA.SetData(0, new GH_Curve(new LineCurve(pci.PointAtStart, pci.PointAtEnd)));
                            else if (pci.SegmentCurve(0).TryGetCircle(out Circle c, tolI))
                                DA.SetData(0, new ArcCurve(c));
                            else
                                DA.SetData(0, new ArcCurve(new Arc(pci.PointAtStart, pci.PointAtNormalizedLength(0.5), pci.PointAtEnd)));
                        } else
                            DA.SetData(0, pc);
                    } else if (pc.TryGetPolyline(out Polyline pl) && pl.Count == 2)
                        DA.SetData(0, new LineCurve(pc.PointAtStart, pc.PointAtEnd));
                    else
                        DA.SetData(0, pc);
                }
            }
        }

        public override Guid ComponentGuid { get { return new Guid(StringTable.nqc(41469)); } }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon10;
    }

    /// <summary>
    /// Oldest hidden variant. It passes false for the flag and NaN for the last number, and outputs
    /// the converter's result without simplifying single-segment or two-point results.
    /// </summary>
    public class convCurveSS_OBSOLETE : GH_Component
    {
        public convCurveSS_OBSOLETE() : base(StringTable.nqc(47808), StringTable.nqc(47836), StringTable.nqc(47825), ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter(StringTable.nqc(47769), StringTable.nqc(47775), StringTable.nqc(47769), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.nqc(47761), StringTable.nqc(47692), StringTable.nqc(47700), GH_ParamAccess.item, Rhino.RhinoDoc.ActiveDoc == null ? 0.001 : Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            pManager.AddNumberParameter(StringTable.nqc(47726), StringTable.nqc(47734), StringTable.nqc(47624), GH_ParamAccess.item, Rhino.RhinoDoc.ActiveDoc == null ? 0.017453292519943295 : Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter(StringTable.nqc(47582), StringTable.nqc(47594), StringTable.nqc(47596), GH_ParamAccess.item);
            pManager.AddBooleanParameter(StringTable.nqc(47517), StringTable.nqc(47528), StringTable.nqc(47267), GH_ParamAccess.item);
        }
        
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Values are read as Grasshopper wrapper types, so the geometry and numbers are taken
            // from their Value properties.
            GH_Curve myCurve = null;
            GH_Number tolL = null, tolH = null;
            if (!(DA.GetData(0, ref myCurve)))
                return;

            if (myCurve.IsValid)
            {
                // Both tolerance inputs are optional but carry registered defaults, which GetData
                // supplies when they are left unconnected.
                DA.GetData(1, ref tolL);
                DA.GetData(2, ref tolH);
                Curve inCrv = myCurve.Value.DuplicateCurve();
                Curve pc = BAC.convSimplePoly(inCrv, tolL.Value, tolH.Value, false, double.NaN);
                if (pc != null)
                {
                    DA.SetData(1, new GH_Boolean(true));
                    DA.SetData(0, new GH_Curve(pc));
                }
            }
        }

        public override Guid ComponentGuid { get { return new Guid(StringTable.nqc(47120)); } }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon10;
    }
}
