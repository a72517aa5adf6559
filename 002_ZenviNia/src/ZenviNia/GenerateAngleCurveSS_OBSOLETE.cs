/*
 * Hidden legacy component that builds an angle section directly as Rhino geometry instead of as an
 * IFC profile object. Every dimension is multiplied by the SolviFen mScaleFromCAD factor and
 * passed to StructAngleProperties. A boolean input then chooses whether that object returns a
 * profile curve or a Brep face. An optional plane moves the result from its built position onto
 * that plane. The modelling tolerance is read from Rhino.RhinoDoc.ActiveDoc at solve time.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

using ZenviNia.Ifc;
using ZenviNia.GH.IFC;

using Grasshopper.Kernel.Types;
using ZenviNia.Structure.Props;

namespace ZenviNia
{
    public class GenerateAngleCurveSS_OBSOLETE : GH_Component
    {
        public GenerateAngleCurveSS_OBSOLETE() : base(StringTable.Get(39986), StringTable.Get(33730), StringTable.Get(33752), ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName)
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter(StringTable.Get(33763), StringTable.Get(33785), StringTable.Get(33787), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(33678), StringTable.Get(33670), StringTable.Get(33688), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(33709), StringTable.Get(33703), StringTable.Get(33709), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(33721), StringTable.Get(33719), StringTable.Get(33721), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(33609), StringTable.Get(33605), StringTable.Get(33609), GH_ParamAccess.item);
            pManager.AddBooleanParameter(StringTable.Get(33624), StringTable.Get(33641), StringTable.Get(33624), GH_ParamAccess.item, true);
            pManager.AddPlaneParameter(StringTable.Get(33643), StringTable.Get(33633), StringTable.Get(33635), GH_ParamAccess.item);
            // The two radii, the curve/face switch and the plane are optional. The boolean also
            // has its own default of true.
            pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter(StringTable.Get(33653), StringTable.Get(33539), StringTable.Get(33653), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double width = 0;
            if (DA.GetData<double>(0, ref width) == false)
                return;
            double height = 0;
            if (DA.GetData<double>(1, ref height) == false)
                return;
            double thickness = 0;
            if (DA.GetData<double>(2, ref thickness) == false)
                return;
            double fillet = 0;
            double edgeRadius = 0;
            DA.GetData<double>(3, ref fillet);
            DA.GetData<double>(4, ref edgeRadius);
            // The same factor scales every length. For example, a factor of 0.5 turns a width of
            // 200 into 100 before the section is built.
            double scale = ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
            GH_Boolean createCurve = new GH_Boolean(true);
            // If the boolean input is not set, createCurve keeps its true default and a curve is
            // produced.
            DA.GetData<GH_Boolean>(5, ref createCurve);
            GH_Plane location = null;
            // When no plane is supplied, location stays null, which later skips the transform and
            // leaves the geometry where it was built.
            DA.GetData<GH_Plane>(6, ref location);

            // Thickness is passed twice, so both legs get the same scaled thickness. The label is
            // empty.
            StructAngleProperties p = new StructAngleProperties("", width * scale, height * scale, thickness * scale, thickness * scale, fillet * scale, edgeRadius * scale);
            if (p != null)
            {
                if (createCurve.Value)
                {
                    // The active document's absolute tolerance and the MID cardinal point
                    // reference are passed in. A null result is skipped, so output 0 stays empty.
                    Curve m = p.Profile(Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, IfcCardinalPointReference.MID, true);
                    if(m != null)
                    {
                        if (location != null)
                            m.Transform(Transform.ChangeBasis(location.Value, Plane.WorldXY));
                        DA.SetData(0, new GH_Curve(m));
                    }
                }
                else
                {
                    // The face branch mirrors the curve branch, using the same tolerance, cardinal
                    // point and plane handling, but outputs a Brep.
                    Brep m = p.Face(Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, IfcCardinalPointReference.MID, true);
                    if (m != null)
                    {
                        if (location != null)
                            m.Transform(Transform.ChangeBasis(location.Value, Plane.WorldXY));
                        DA.SetData(0, new GH_Brep(m));
                    }
                }
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component in saved documents by this Guid.
            get { return new Guid(StringTable.Get(33541)); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon02;
            }
        }
    }
}
