/*
 * Grasshopper components that place a profile along a curve: two hidden sweep components marked
 * obsolete, and a component that orients a profile. Each SolveInstance reads the path curve and a
 * profile given as section properties, a Brep or a Curve. It turns the optional inputs into a
 * point, a number and a cardinal point, and hands them to FenraRix, which returns the geometry.
 * The sweeps output a Brep or Mesh and the orienter a Brep or Curve. Any other result, or an early
 * return on missing or invalid input, leaves the output empty.
 */
using System;
using System.Drawing;
using ZenviNia.Ifc;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using ZenviNia.BullAnt;
using ZenviNia.Structure.Props;
using ZenviNia.GH.IFC;

namespace ZenviNia
{
    /// <summary>
    /// Sweeps a profile along input 0, with an optional start point derived from input 2, a number
    /// from input 3 and a flag that chooses the cardinal point.
    /// </summary>
    public class SweepProfileSS2_OBSOLETE : GH_Component
    {
        public SweepProfileSS2_OBSOLETE() : base("Sweep profile" + ggString.OBSOLETE, "Sweep", "Sweep profile along curve considering offset start and end", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int iP = pManager.AddCurveParameter("Curve", "C", "Profile Curve", GH_ParamAccess.item);
            int p = pManager.AddGenericParameter("Profile", "P", "Profile Curve, PropSec or Steel Profile", GH_ParamAccess.item);
            int s = pManager.AddGeometryParameter("Path", "P", "Line or Curve along which to sweep profile", GH_ParamAccess.item);
            pManager.AddNumberParameter("StartPoint", "SP", "Default is Atstart", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Atstart", "AS", "Is Start or Insert point of profile to be placed at start of path", GH_ParamAccess.item, true);
            // Path, StartPoint and Atstart may be left unconnected, and Atstart defaults to true.
            pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Resultant", "R", "Brep or Mesh depending on availabiltiy of exact solution", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Curve prof = null;
            if (!DA.GetData(0, ref prof))
                return;
            IGH_Goo profile = null;
            // Because || short-circuits, an invalid curve returns before the profile input is
            // read.
            if (!prof.IsValid || !DA.GetData(1, ref profile))
                return;
            StructPropSec ProfileSection = null;
            Curve profileCurve = null;
            Brep profileBrep = null;
            // Only the first matching kind is used: section properties, then Brep, then Curve, and
            // anything else returns without output. Goo whose value is not a StructPropSec leaves
            // ProfileSection null.
            if (profile is StructObjGoo)
                ProfileSection = ((StructObjGoo)profile).Value as StructPropSec;
            else if (profile.CastTo<Brep>(out profileBrep)) { }
            else if (profile.CastTo<Curve>(out profileCurve)) { }
            else
                return;
            IGH_GeometricGoo u = null;
            GH_Number sla = null;
            Point3d startPoint = Point3d.Unset;
            // Input 2 becomes a point related to the curve, and if it is missing or matches none
            // of the kinds, startPoint stays Unset.
            if (DA.GetData(2, ref u))
            {
                GH_Point sl = u as GH_Point;
                if (sl != null)
                    startPoint = sl.Value;
                else if (u.CastTo<GH_Vector>(out GH_Vector v))
                    startPoint = prof.Value.PointAtStart + v.Value * prof.Value.GetLength();
                else if (u.CastTo<GH_Point>(out GH_Point hgp))
                    startPoint = prof.Value.PointAtStart + hgp.Value * prof.Value.GetLength();
                else if (u.CastTo<Brep>(out Brep c))   //find closest point
                {
                    // The Brep point closest to the curve's parameter midpoint is pushed along the
                    // surface normal there by the curve length, and the push is applied only when
                    // ClosestPoint succeeds.
                    if (c.ClosestPoint(prof.Value.PointAt(prof.Value.Domain.Mid), out startPoint, out ComponentIndex ci, out double s, out double t, 0, out Vector3d norm))
                        startPoint += norm * prof.Value.GetLength();
                }
            }
            // A missing number becomes 0 and is passed to the sweep as its numeric argument.
            if (!DA.GetData(3, ref sla))
                sla = new GH_Number(0);
            GH_Boolean bb = new GH_Boolean(true);
            DA.GetData(4, ref bb);

            Curve cc = prof.Value;
            // True selects IfcCardinalPointReference.MID, and false passes that enum's default
            // value.
            var sweep = FenraRix.sweepProfileDOC(cc, ProfileSection, profileCurve, profileBrep, startPoint, sla.Value, bb.Value ? IfcCardinalPointReference.MID : default(IfcCardinalPointReference));
            if (sweep is Brep)
                DA.SetData(0, new GH_Brep((Brep)sweep));
            else if (sweep is Mesh)
                DA.SetData(0, new GH_Mesh((Mesh)sweep));
        }
        public override Guid ComponentGuid { get { return new Guid("{5a41c01c-d0b1-42aa-9a39-c5bf72f77a78}"); } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon33; } }
    }
    /// <summary>
    /// Sweep variant in which the profile must be a Brep or Curve and the cardinal point is always
    /// MID.
    /// </summary>
    public class SweepProfileSS_OBSOLETE : GH_Component
    {
        public SweepProfileSS_OBSOLETE() : base("Sweep profile" + ggString.OBSOLETE, "Sweep" + ggString.OBSOLETE, "Sweep profile along curve considering simple offset", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) {}
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int iP = pManager.AddCurveParameter("Curve", "C", "Profile Curve", GH_ParamAccess.item);
            int p = pManager.AddGenericParameter("Profile", "P", "Profile Curve, Brep or Steel Profile", GH_ParamAccess.item);
            int s = pManager.AddPointParameter("Offset", "O", "Line or Curve along which to sweep profile", GH_ParamAccess.item);
            pManager.AddNumberParameter("Rot", "R", "Degree Rotation off Profile curve plane, default 0", GH_ParamAccess.item);
            // Offset and Rot may be left unconnected: a missing offset stays Unset and a missing
            // rotation becomes 0.
            pManager[2].Optional = pManager[3].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Resultant", "R", "Brep or Mesh depending on availabiltiy of exact solution", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Curve prof = null;
            if (!DA.GetData(0, ref prof))
                return;
            IGH_Goo profile = null;
            if (!prof.IsValid || !DA.GetData(1, ref profile))
                return;
            StructPropSec ProfileSection = null;
            Curve profileCurve = null;
            Brep profileBrep = null;
            // There is no StructObjGoo test here, so ProfileSection stays null and the profile
            // must cast to Brep or Curve, or the method returns.
            if (profile.CastTo<Brep>(out profileBrep)){ }
            else if (profile.CastTo<Curve>(out profileCurve)){ }
            else
                return;
            GH_Point gp = null;
            Point3d offSet = Point3d.Unset;
            if (DA.GetData(2, ref gp))
                offSet = gp.Value;
            GH_Number rot = null;
            if (!DA.GetData(3, ref rot))
                rot = new GH_Number(0);

            Curve cc = prof.Value;
            // rot.Value goes in the same argument position where the other sweep passes its
            // StartPoint number.
            var sweep = FenraRix.sweepProfileDOC(cc, ProfileSection, profileCurve, profileBrep, offSet, rot.Value, IfcCardinalPointReference.MID);
            if (sweep is Brep)
                DA.SetData(0, new GH_Brep((Brep)sweep));
            else if (sweep is Mesh)
                DA.SetData(0, new GH_Mesh((Mesh)sweep));
        }
        public override Guid ComponentGuid { get { return new Guid("{2e08f570-1762-4bb0-a0df-a65d3b41f47e}"); } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon33; } }
    }
    /// <summary>
    /// Places a profile on a curve and returns it as a Brep or Curve, passing rotation, direction,
    /// offset, insert point and the Middle and Centroid flags through to FenraRix.
    /// </summary>
    public class ProfileOnCurve : GH_Component
    {
        public ProfileOnCurve() : base("Profile on curve", "Profile", "Orient a profile at point of curve", ComponentIdentifiers.DefaultLabel, ComponentIdentifiers.AlternateLabel) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int p = pManager.AddGenericParameter("Profile", "P", "Brep, Curve, StructuralProfile or IFC.ProfileDef", GH_ParamAccess.item);
            int c = pManager.AddCurveParameter("Curve", "C", "Curve.  Where not specified perpendicular for circular & planar profile", GH_ParamAccess.item);
            int d = pManager.AddNumberParameter("Rotation", "R", "Rotation of Profile overriding all other calcs", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Vector", "V", "Vector or Point in direction profile points towards", GH_ParamAccess.item);
            pManager.AddNumberParameter("Offset", "O", "Offset on profile along vector", GH_ParamAccess.item);
            // Input 5 is a custom insert-point parameter with a persistent value of 6 and the
            // InsertPoint enum names as its named values.
            GH.ParameterInsertPoint insertPoint = new GH.ParameterInsertPoint();
            insertPoint.SetPersistentData(new GH_Integer(6));
            GH.ggGHBasic.AddNamedValues(insertPoint, Enum.GetNames(typeof(InsertPoint)));
            pManager.AddParameter(insertPoint);
            pManager.AddBooleanParameter("Middle", "M", "Profile curve is middle of profile which is true for StructProfile and Brep types", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Centroid", "C", "Whether to adjust X & Y of profile so it is centered on the centroid (if true) or 0,0", GH_ParamAccess.item, true);
            // Inputs 3 to 7 may be left unconnected, and Middle and Centroid default to true.
            pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = pManager[7].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddGeometryParameter("Oriented", "O", "Oriented profile", GH_ParamAccess.item); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve curve = null;
            // The curve is read first, so a missing or invalid curve returns before the profile is
            // read.
            if (!DA.GetData(1, ref curve))
                return;
            IGH_Goo profData = null;
            if (!curve.IsValid || !DA.GetData(0, ref profData))
                return;
            int id = 0;
            StructPropSec section = null;

            Curve profileCurve = null;
            Brep profileBrep = null;
            // Section properties are passed on as they are, while Brep, Curve or an integer ID are
            // accepted through casts; text only produces a hint before returning.
            if (profData is StructObjGoo)
                section = ((StructObjGoo)profData).Value as StructPropSec;
            else if (profData is GH_StructProfile)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Struct Profile not supported, Use Proxy object");
                return;
            }
            else if (profData.CastTo<Brep>(out profileBrep)){ }
            else if (profData.CastTo<Curve>(out profileCurve)) { }
            else if (profData.CastTo<int>(out id)) { }
            else
            {
                if (profData.CastTo<string>(out string text))
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Use ConstructStructuralProfile to convert text to profile");
                return;
            }

            // Rotation starts at 0 and keeps that value if input 2 yields nothing.
            GH_Number gn = new GH_Number(0);
            DA.GetData(2, ref gn);
            IGH_GeometricGoo vec = null;
            double offset = 0;
            InsertPoint pt = InsertPoint.MID;
            Point3d direction = Point3d.Unset;
            // Direction stays Unset when input 3 is missing or fits none of the kinds. Vectors and
            // point-like values are scaled by the curve length from the curve start, and a Brep
            // gives its closest point to the curve midpoint, pushed along the normal.
            if (DA.GetData(3, ref vec))
            {
                // A direct GH_Point input is used as the direction point as is.
                if (vec is GH_Point)
                    direction = ((GH_Point)vec).Value;
                else if (vec.CastTo(out GH_Vector v))
                    direction = curve.PointAtStart + v.Value * curve.GetLength();
                else if (vec.CastTo(out GH_Point p))
                    direction = curve.PointAtStart + p.Value*curve.GetLength();
                else if (vec.CastTo<Brep>(out Brep b))   //find closest point
                { 
                    if (b.ClosestPoint(curve.PointAt(curve.Domain.Mid), out direction, out ComponentIndex ci, out double s, out double t, 0, out Vector3d norm))
                        direction += norm * curve.GetLength();
                }
            }
            if (!DA.GetData(4, ref offset))
                offset = 0;
            int ip = 0;
            pt = InsertPoint.MID;
            // The integer is cast to InsertPoint, and pt stays MID when the input gives nothing.
            if (DA.GetData(5, ref ip))
                try { pt = (InsertPoint)ip; } catch (Exception) { }
            bool middle = true;
            bool centroid = true;
            DA.GetData(6, ref middle);
            DA.GetData(7, ref centroid);

            IfcCardinalPointReference cpr = IfcCardinalPointReference.MID;
            // The insert point maps to a cardinal point by enum name, e.g. InsertPoint.MID becomes
            // IfcCardinalPointReference.MID. A name with no match makes TryParse set cpr to that
            // enum's default value, not MID.
            Enum.TryParse<IfcCardinalPointReference>(pt.ToString(), out cpr);

            // The argument order puts centroid before middle, the reverse of the order they were
            // read in.
            var ov = FenraRix.orientProfileOnCurveDOC(curve, gn.Value, section, profileCurve, profileBrep, direction, offset, cpr, centroid, middle);
            // A Brep or Curve result is wrapped for output, and anything else, including null,
            // leaves it empty.
            if (ov is Brep)
                DA.SetData(0, new GH_Brep((Brep)ov));
            else if (ov is Curve)
                DA.SetData(0, new GH_Curve((Curve)ov));
        }
        public override Guid ComponentGuid { get { return new Guid("{4aaae8ec-2dbf-452c-92b8-c5fdfb4da05b}"); } }
        protected override Bitmap Icon { get { return Properties.Resources.Icon13; } }
    }
}
