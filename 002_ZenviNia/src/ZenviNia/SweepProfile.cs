/*
 * Grasshopper components that sweep a structural section along a spine curve and output the result
 * as a Brep or a Mesh. The visible component and a hidden duplicate run identical SolveInstance
 * logic. That logic reads the curve, classifies the section input, turns the optional Limit input
 * into an offset point, reads the rotation angle and insertion point, and passes everything to
 * FenraRix.sweepProfileDOC. Input indexes 0 to 4 are fixed by registration order, and
 * SolveInstance reads them by those numbers.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using ZenviNia.Generic;
using ZenviNia.Ifc;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using Types = Grasshopper.Kernel.Types;

namespace ZenviNia
{
	/// <summary>
	/// Visible sweep component, placed in the tertiary toolbar group.
	/// </summary>
	public class SweepProfile : GH_Component
    {
        public SweepProfile() : base("Sweep Profile", "Sweep", "Sweep a section as defined in " + StructureModel.mCatalogue.TITLE + " along a curve", ComponentIdentifiers.DefaultLabel, ComponentIdentifiers.AlternateLabel) { }

        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Spine curve defining axis along which sweep occurs", GH_ParamAccess.item);
            pManager.AddGenericParameter("Section", "Sec", "StructProfile", GH_ParamAccess.item);
			pManager.AddGeometryParameter("Limit", "Lim", "Preview is constrained to this geometry", GH_ParamAccess.item);
            pManager.AddNumberParameter("Rotation angle", "Rot", "Rotation angle in degree", GH_ParamAccess.item);
            // The enum names are attached to the Insertion input, so a user can choose a cardinal
            // point by name instead of by raw number.
            string [] names = Enum.GetNames(typeof(IfcCardinalPointReference)) ;
            // The default of 5 means that with nothing connected, GetData(4) still returns 5,
            // which is cast to IfcCardinalPointReference.
            pManager.AddIntegerParameter("Insertion", "Ins", "Insertion point - recomend use params", GH_ParamAccess.item, 5);
            ZenviNia.GH.ggGHBasic.AddNamedValues(pManager[4] as Grasshopper.Kernel.Parameters.Param_Integer, names);

            // Only the curve and section are required; the Limit, rotation and insertion inputs
            // may be left empty.
            pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "Geo", "Output geometry", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve crv = null;
            // Without a curve nothing is output.
            if (!DA.GetData(0, ref crv))
                return;
            StructPropSec profile = null ;
            Brep limit = null;
            Curve curve = null;
            Types.GH_Number oAngle = null;
            IGH_Goo gh_Prof = null;
			// The section is classified only for a valid curve. The curve is duplicated first, so
			// later steps do not act on the instance held by the input.
			if (crv.IsValid && DA.GetData(1, ref gh_Prof))
            {
                crv = crv.DuplicateCurve();
                // A StructObjGoo supplies the profile; if its value is not a StructPropSec,
                // profile stays null. Otherwise a Brep cast fills limit, and then a Curve cast
                // fills curve. Each branch leaves the other two variables null.
                if (gh_Prof is StructObjGoo)
                    profile = (gh_Prof as StructObjGoo).Value as StructPropSec;
                else if (gh_Prof.CastTo(out limit)){}
                else if (gh_Prof.CastTo(out curve)){}
                else
                {
                    // A section of any other type stops the solve with an error and no output.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "StructProfile Type (" + gh_Prof.GetType() + ") not recognised");
                    return;
				}
            }
            IGH_GeometricGoo gh_Geo = null;
            Point3d offset = Point3d.Unset ;
            // The Limit input sets offset, which stays Point3d.Unset when nothing is given. A
            // GH_Point is used as an absolute point. A vector is scaled by the curve length and
            // added to the curve start: (0,0,1) on a 10-long curve starting at the origin gives
            // (0,0,10). Anything else castable to a point is added to the curve start as a
            // relative offset.
            if (DA.GetData(2, ref gh_Geo))
            {
                if (gh_Geo is Types.GH_Point pt)
                    offset = pt.Value;
                else if (gh_Geo.CastTo<Types.GH_Vector>(out Types.GH_Vector gh_Vec))
                    offset = crv.PointAtStart + gh_Vec.Value * crv.GetLength();
                else if (gh_Geo.CastTo(out Types.GH_Point gh_Point) )
                    offset = crv.PointAtStart + gh_Point.Value;
                else
                {
                    double t = 0, distance = 0;
                    Brep b = null;
                    // For a Brep, the point nearest to the curve's mid-parameter point is found,
                    // and it is pushed along the surface normal by the curve length. If
                    // ClosestPoint fails, offset keeps whatever value the call left in it.
                    if (gh_Geo.CastTo(out b))
                    {
                        b = b.DuplicateBrep();
                        ComponentIndex ci;
                        if (b.ClosestPoint(crv.PointAt(crv.Domain.Mid), out offset, out ci, out t, out distance, 0, out Vector3d normal))
                            offset = offset + (normal) * crv.GetLength();
                    }
                }
            }
            // A missing angle becomes 0 degrees.
            if (!DA.GetData(3, ref oAngle))
                oAngle = new Types.GH_Number(0);
            // MID is used only when GetData(4) returns false; otherwise the integer is cast
            // directly.
            IfcCardinalPointReference insPt = IfcCardinalPointReference.MID;
            int i = 0;
            if (DA.GetData(4, ref i))
            {
                try
                {
                    insPt = (IfcCardinalPointReference)i;
                }
                catch (Exception ) { }
            }
            // Only a Brep or a Mesh result is written; any other type, or null, leaves the output
            // empty.
            GeometryBase sweep = ZenviNia.BullAnt.FenraRix.sweepProfileDOC(crv, profile, curve, limit, offset, oAngle.Value, insPt);
            if (sweep is Brep)
                DA.SetData(0, new Types.GH_Brep((Brep)sweep));
            else if (sweep is Mesh)
                DA.SetData(0, new Types.GH_Mesh((Mesh)sweep));
        }

        /// <summary>
        /// Saved documents refer to the component by this Guid, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("B0AAA0D0-9017-4E9F-8EE6-771E9E6BFCD1"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ZenviNia.Properties.Resources.Icon33;
            }
        }
    }

    /// <summary>
    /// Hidden copy of the sweep component with its own Guid. It keeps the same solve logic, so
    /// documents that contain it still load and compute, but it does not appear on the toolbar.
    /// </summary>
    public class SweepProfile_OBSOLETE : GH_Component
    {
        public SweepProfile_OBSOLETE() : base("SweepSection", "SweepSection", "Sweep a section along a path", ComponentIdentifiers.DefaultLabel, ComponentIdentifiers.AlternateLabel ) { }

        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve C", "CC", "Profile curve", GH_ParamAccess.item);
            pManager.AddGenericParameter("Profile Section", "PS", "StructProfile", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Limit", "L", "Limiting", GH_ParamAccess.item);
            pManager.AddNumberParameter("Angle", "A", "Angle", GH_ParamAccess.item);
            // The insertion input is built by hand, with persistent data 5 and the enum names
            // attached, and is added as the fifth parameter, index 4.
            Param_Integer gh_int = new Param_Integer();
            gh_int.SetPersistentData(new Types.GH_Integer(5));
            ZenviNia.GH.ggGHBasic.AddNamedValues(gh_int, Enum.GetNames(typeof(IfcCardinalPointReference)));
            pManager.AddParameter(gh_int);

            pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Output", "O", "Output", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve crv = null;
            if (!DA.GetData(0, ref crv))
                return;
            StructPropSec profile = null;
            Brep limit = null;
            Curve curve = null;
            Types.GH_Number oAngle = null;
            IGH_Goo gh_Prof = null;
            if (crv.IsValid && DA.GetData(1, ref gh_Prof))
            {
                crv = crv.DuplicateCurve();
                if (gh_Prof is StructObjGoo)
                    profile = (gh_Prof as StructObjGoo).Value as StructPropSec;
                else if (gh_Prof.CastTo(out limit)) { }
                else if (gh_Prof.CastTo(out curve)) { }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "StructProfile Type (" + gh_Prof.GetType() + ") not recognised");
                    return;
                }
            }
            IGH_GeometricGoo gh_Geo = null;
            Point3d offset = Point3d.Unset;
            if (DA.GetData(2, ref gh_Geo))
            {
                if (gh_Geo is Types.GH_Point pt)
                    offset = pt.Value;
                else if (gh_Geo.CastTo<Types.GH_Vector>(out Types.GH_Vector gh_Vec))
                    offset = crv.PointAtStart + gh_Vec.Value * crv.GetLength();
                else if (gh_Geo.CastTo(out Types.GH_Point gh_Point))
                    offset = crv.PointAtStart + gh_Point.Value;
                else
                {
                    double t = 0, distance = 0;
                    Brep b = null;
                    if (gh_Geo.CastTo(out b))
                    {
                        b = b.DuplicateBrep();
                        ComponentIndex ci;
                        if (b.ClosestPoint(crv.PointAt(crv.Domain.Mid), out offset, out ci, out t, out distance, 0, out Vector3d normal))
                            offset = offset + (normal) * crv.GetLength();
                    }
                }
            }
            if (!DA.GetData(3, ref oAngle))
                oAngle = new Types.GH_Number(0);
            IfcCardinalPointReference insPt = IfcCardinalPointReference.MID;
            int i = 0;
            if (DA.GetData(4, ref i))
            {
                try
                {
                    insPt = (IfcCardinalPointReference)i;
                }
                catch (Exception) { }
            }
            GeometryBase sweep = ZenviNia.BullAnt.FenraRix.sweepProfileDOC(crv, profile, curve, limit, offset, oAngle.Value, insPt);
            if (sweep is Brep)
                DA.SetData(0, new Types.GH_Brep((Brep)sweep));
            else if (sweep is Mesh)
                DA.SetData(0, new Types.GH_Mesh((Mesh)sweep));
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("AB361B8F-EBCF-459D-AF9C-4E61A3CAF026"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ZenviNia.Properties.Resources.Icon33;
            }
        }
    }
}
