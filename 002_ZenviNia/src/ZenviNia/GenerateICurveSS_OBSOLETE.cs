using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

using ZenviNia.Ifc;
using ZenviNia.GH.IFC;

using Grasshopper.Kernel.Types;
using ZenviNia.Structure.Props;

namespace ZenviNia
{
    public class GenerateICurveSS_OBSOLETE : GH_Component
    {
        public GenerateICurveSS_OBSOLETE() : base(StringTable.Get(40958), StringTable.Get(40835), StringTable.Get(40875), ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName)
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
            pManager.AddNumberParameter(StringTable.Get(40797), StringTable.Get(40814), StringTable.Get( 40717), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(40766), StringTable.Get(34340), StringTable.Get(34354), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(34247), StringTable.Get(34267), StringTable.Get(34256), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(34200), StringTable.Get(34207), StringTable.Get(34194), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(34228), StringTable.Get(34005), StringTable.Get(34228), GH_ParamAccess.item);
            pManager.AddBooleanParameter(StringTable.Get(34007), StringTable.Get(34040), StringTable.Get(34007), GH_ParamAccess.item, true);
            pManager.AddPlaneParameter(StringTable.Get(34042), StringTable.Get(34032), StringTable.Get(34034), GH_ParamAccess.item);
            // The fillet, the curve/face switch and the plane are optional. The four dimensions (0
            // to 3) must be connected.
            pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter(StringTable.Get(33924), StringTable.Get(33941), StringTable.Get(33911), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double height = 0;
            if (DA.GetData<double>(0, ref height) == false)
                return;
            double width = 0;
            if (DA.GetData<double>(1, ref width) == false)
                return;
            double thickness = 0;
            if (DA.GetData<double>(2, ref thickness) == false)
                return;
            double thickness2 = 0;
            if (DA.GetData<double>(3, ref thickness2) == false)
                return;
            double fillet = 0;
            DA.GetData<double>(4, ref fillet);

            // Every length, including the fillet, uses the same factor. For example, a factor of
            // 0.001 turns a height of 300 into 0.3.
            double scale = ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
            GH_Boolean createCurve = new GH_Boolean(true);
            // If the boolean input is not set, createCurve keeps its true default and a curve is
            // produced.
            DA.GetData<GH_Boolean>(5, ref createCurve);
            GH_Plane location = null;
            // When no plane is supplied, location stays null, which leaves the geometry where
            // StructIProperties builds it.
            DA.GetData<GH_Plane>(6, ref location);

            // The arguments follow input order: height, width, thickness, thickness2 and fillet,
            // each scaled. The label is empty.
            StructIProperties p = new StructIProperties("", height * scale, width * scale, thickness * scale, thickness2 * scale, fillet * scale);
            if (p != null)
            {
                if (createCurve.Value)
                {
                    // The call uses the document's absolute tolerance and the MID cardinal point
                    // reference. A null result is skipped, so output 0 stays empty.
                    Curve m = p.Profile(Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, IfcCardinalPointReference.MID, true);
                    if (m != null)
                    {
                        if(location != null)
                            m.Transform(Transform.ChangeBasis(location.Value, Plane.WorldXY));
                        DA.SetData(0, new GH_Curve(m));
                    }
                }
                else
                {
                    // The face branch uses the same tolerance, cardinal point and plane handling
                    // as the curve branch, but outputs a Brep.
                    Brep m = p.Face(Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, IfcCardinalPointReference.MID, true);
                    if (m != null)
                    {
                        if(location != null)
                            m.Transform(Transform.ChangeBasis(location.Value, Plane.WorldXY));
                        DA.SetData(0, new GH_Brep(m));
                    }
                }
            }
        }

        public override Guid ComponentGuid
        {
            // Saved documents resolve this component through this Guid, so the string-table entry
            // must not change.
            get { return new Guid(StringTable.Get(46078)); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon06;
            }
        }
    }
}
