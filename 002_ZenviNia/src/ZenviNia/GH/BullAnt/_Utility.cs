/*
 * Wraps FenraRix geometry routines as Grasshopper components that fillet one curve into a joint
 * region, fillet a list of curves, or mesh a network of curves. Each SolveInstance reads its
 * inputs, puts defaults in place of optional inputs that supply nothing, takes a tolerance from
 * the active Rhino document when there is one, and forwards everything to a FenraRix overload. In
 * the fillet components the Closed flag picks between an overload that returns a Curve and one
 * that returns a Brep, and the result is wrapped in GH_Curve, GH_Brep or GH_Mesh. A null result
 * from FenraRix leaves the output empty rather than raising an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino.Geometry;
using System.Drawing;
using Rhino.NodeInCode;
using ZenviNia.Tools;
using ZenviNia.BullAnt;

namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Produces one joint for one input curve, either as a curve when Closed is true or as a Brep
    /// when it is false.
    /// </summary>
    public class CellFillet : GH_Component
    {
        public CellFillet() : base("Cell Fillet", "Fillet", "Join 2 Cells via a filet region", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "Curves", "Curve to Fillet", GH_ParamAccess.item);
            pManager.AddNumberParameter("Spacing", "Spacing", "Spacing (in world units) from 1st curve", GH_ParamAccess.item);
            pManager.AddNumberParameter("Spacing", "Spacing", "Spacing (in world units) from 2nd curve", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Closed", "Closed", "True to generate a closed shape", GH_ParamAccess.item);
            pManager.AddNumberParameter("Offset", "Offset", "Offset (in world units) on the fillet boundary", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Offset", "Offset", "Offset (in world units) on the 2nd fillet region", GH_ParamAccess.item, 0);
            // Only the curve is required; both spacings, the Closed flag and both offsets are
            // optional.
            pManager[1].Optional = pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddGeometryParameter("Joint", "Joint", "Joint Geometry", GH_ParamAccess.item); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve curve = null;
            bool bClosed = false;
            double spacing1 = 0, spacing2 = 0, offsetX = 0;
            // The fallback angle tolerance, in radians, used when no Rhino document is active.
            double tol = 0.017453292519943295;
            // The active document is read once, so the null check and the tolerance read use the
            // same document.
            Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
            if (doc != null)
                tol = doc.ModelAngleToleranceRadians;
            // A missing or invalid curve ends the solve with no output.
            if (!DA.GetData(0, ref curve)) return;
            if (!curve.IsValid) return;
            if (!DA.GetData(1, ref spacing1)) spacing1 = 0;
            if (!DA.GetData(2, ref spacing2)) spacing2 = 0;
            // An unconnected Closed input becomes true, not the false the local starts with, so by
            // default the Curve branch runs.
            if (!DA.GetData(3, ref bClosed)) bClosed = true;
            if (!DA.GetData(4, ref offsetX)) offsetX = 0;
            double offset = 0;
            // Input 5 feeds both branches, while input 4 is only used by the Brep branch.
            DA.GetData(5, ref offset);
            if (bClosed)
            {
                // The Curve overload gets spacing1, spacing2, the input 5 offset and the angle
                // tolerance, and input 4 plays no part here.
                Curve rv = FenraRix.cellFillet(curve, spacing1, spacing2, offset, tol);
                if (rv != null)
                    DA.SetData(0, new GH_Curve(rv));
            }
            else
            {
                // The Brep overload gets the boundary offset from input 4 followed by the input 5
                // offset, then the tolerance.
                Brep rc = FenraRix.cellFillet(curve, spacing1, spacing2, offsetX, offset, tol);
                if (rc != null)
                    DA.SetData(0, new GH_Brep(rc));
            }
        }
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.Icon16;
        public override Guid ComponentGuid { get { return new Guid("43FC66E4-2086-4A77-B787-4590119CB0C0"); } }
    }
    /// <summary>
    /// Hidden variant with one offset input. For the same curve and spacings it calls the same
    /// FenraRix overloads with fixed zeros in place of the missing offset.
    /// </summary>
    public class CellFilletSS_OBSOLETE : GH_Component
    {
        public CellFilletSS_OBSOLETE() : base("Cell Fillet", "Fillet", "Join 2 Cells via a filet region", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "Curves", "Curve to Fillet", GH_ParamAccess.item);
            pManager.AddNumberParameter("Spacing", "Spacing", "Spacing (in world units) to 1st ", GH_ParamAccess.item);
            pManager.AddNumberParameter("Spacing", "Spacing", "Spacing (in world units) to 2nd ", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Filleted", "Filleted", "True to fillet", GH_ParamAccess.item);
            pManager.AddNumberParameter("Offset", "Offset", "Spacing (in world units) to 2nd ", GH_ParamAccess.item, 0);
            pManager[1].Optional = pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddGeometryParameter("Joint", "Joint", "Joint Geometry", GH_ParamAccess.item); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve curve = null;
            bool bClosed = false;
            double spacing1 = 0, spacing2 = 0, offset = 0;
            double tol = 0.017453292519943295;
            if (Rhino.RhinoDoc.ActiveDoc != null)
                tol = Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
            if (!DA.GetData(0, ref curve)) return;
            if (!curve.IsValid) return;
            if (!DA.GetData(1, ref spacing1)) spacing1 = 0;
            if (!DA.GetData(2, ref spacing2)) spacing2 = 0;
            // As in CellFillet, a missing flag selects the closed Curve result.
            if (!DA.GetData(3, ref bClosed)) bClosed = true;
            if (!DA.GetData(4, ref offset)) offset = 0;
            if (bClosed)
            {
                // The closed path always passes 0 as the offset, so input 4 has no effect when
                // Closed is true.
                Curve rv = FenraRix.cellFillet(curve, spacing1, spacing2, 0, tol);
                if (rv != null)
                    DA.SetData(0, new GH_Curve(rv));
            }
            else
            {
                // The open path passes the input 4 offset as the first offset and 0 as the second.
                Brep rc = FenraRix.cellFillet(curve, spacing1, spacing2, offset, 0, tol);
                if (rc != null)
                    DA.SetData(0, new GH_Brep(rc));
            }
        }
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.Icon16;
        public override Guid ComponentGuid { get { return new Guid("54AFAB3E-B1BF-400F-A76C-6457ACE02C0A"); } }
    }
    /// <summary>
    /// Hidden component that fillets a whole list of curves at once and outputs one joint per
    /// region returned by FenraRix.curveNetworkFillet.
    /// </summary>
    public class CurveNetworkFilletSS_OBSOLETE : GH_Component
    {
        public CurveNetworkFilletSS_OBSOLETE() : base("Curve Network Fillet", "CNFillet", "Joint Curves via a Fillet Regions", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "Curves", "Source Curves to Fillet", GH_ParamAccess.list);
            pManager.AddNumberParameter("Spacing", "Spacing", "Spacing (in world units) to 1st Fillet Curve", GH_ParamAccess.item);
            pManager.AddNumberParameter("Spacing", "Spacing", "Spacing (in world units) to 2nd Fillet Curve", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Closed", "Closed", "True to generate a closed shape", GH_ParamAccess.item);
            pManager.AddNumberParameter("Offset", "Offset", "Offset (in world units) on the fillet boundary", GH_ParamAccess.item, 0);
            pManager[1].Optional = pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddGeometryParameter("Joints", "Joints", "Joint Geometry", GH_ParamAccess.list); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Curve> lcurves = new List<GH_Curve>();
            // With no curves supplied the whole solve is skipped and nothing is output.
            if (DA.GetDataList(0, lcurves))
            {
                // Inputs are read as goo objects so a missing value can be replaced by a newly
                // built GH_Number or GH_Boolean holding the default.
                GH_Number ghsp1 = null, ghsp2 = null, ghOffset = null;
                GH_Boolean ghbClosed = null;
                if (!DA.GetData(1, ref ghsp1)) ghsp1 = new GH_Number(0);
                if (!DA.GetData(2, ref ghsp2)) ghsp2 = new GH_Number(0);
                if (!DA.GetData(3, ref ghbClosed)) ghbClosed = new GH_Boolean(true);
                if (!DA.GetData(4, ref ghOffset)) ghOffset = new GH_Number(0);
                List<Curve> curves = new List<Curve>();
                // Null and invalid curves are dropped before filleting, so the network can be
                // smaller than the input list.
                foreach (GH_Curve ghc in lcurves) if (ghc != null) if (ghc.IsValid) curves.Add(ghc.Value);
                List<IGH_GeometricGoo> members = new List<IGH_GeometricGoo>();
                if (ghbClosed.Value)
                {
                    // The constants 20 and 0 are passed unchanged whatever the inputs, and the
                    // offset input is not used on this closed path.
                    List<Curve> regions = FenraRix.curveNetworkFillet(curves, ghsp1.Value, ghsp2.Value, 20, 0);
                    foreach (Curve c in regions)
                        if (c != null) members.Add(new GH_Curve(c));
                }
                else
                {
                    // The Brep overload also gets the offset input, placed between the constant 20
                    // and the trailing 0.
                    List<Brep> regions = FenraRix.curveNetworkFillet(curves, ghsp1.Value, ghsp2.Value, 20, ghOffset.Value, 0);
                    foreach (Brep b in regions)
                        if (b != null) members.Add(new GH_Brep(b));
                }
                // If every region came back null, the output is left unset instead of holding an
                // empty list.
                if (members.Count > 0)
                    DA.SetDataList(0, members);
            }
        }
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.Icon27;
        public override Guid ComponentGuid { get { return new Guid("A101E202-03A1-4A14-9E84-4B02B3F26C5B"); } }

    }
    /// <summary>
    /// Combines a list of curves into a single mesh through FenraRix.curveNetworkMesh.
    /// </summary>
    public class CurveNetworkToMesh : GH_Component
    {
        public CurveNetworkToMesh() : base("Curve Network to Mesh", "CNMesh", "Generate a Mesh from Skew Curves", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager) { pManager.AddCurveParameter("Curves", "Curves", "Source Curves to combine into a single Mesh", GH_ParamAccess.list); }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddGeometryParameter("Mesh", "Mesh", "Curve Network Mesh", GH_ParamAccess.item); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> curves = new List<Curve>();
            // GetDataList returns false when no curves arrive, and then nothing is output.
            bool b = DA.GetDataList(0, curves);
            if (b)
            {
                // This is a distance tolerance, unlike the angle tolerance in the fillet
                // components, and it falls back to 0.00001 when no document is active.
                double tol = Rhino.RhinoDoc.ActiveDoc == null ? 0.00001 : Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                Mesh mesh = FenraRix.curveNetworkMesh(curves, tol);
                // A null mesh from FenraRix leaves the output empty.
                if (mesh != null)
                    DA.SetData(0, new GH_Mesh(mesh));
            }
        }
        public override Guid ComponentGuid { get { return new Guid("670667EB-4951-4A9E-B8F8-B52930D82FF2"); } }
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.Icon27;
    }
}
