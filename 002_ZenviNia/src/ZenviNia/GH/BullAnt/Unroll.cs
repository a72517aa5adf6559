/*
 * A Grasshopper component unrolls one Brep flat with RhinoCommon's Unroller and carries optional
 * curves and points along with the faces. SolveInstance reads the Brep, drops invalid curves and
 * points, and passes them with the weld flag to UnrollBrepOutput, which forwards to UnrollBrep.
 * UnrollBrep registers the following geometry on the Unroller before calling PerformUnroll. It
 * then refills two lists owned by the caller with the resulting curves and points, which
 * SolveInstance sends to outputs 1 and 2.
 */
using System;
using System.Collections.Generic;

using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ZenviNia.Ifc;
using Rhino.Geometry;
using System.Linq;
using ZenviNia.Tools;
using ZenviNia.Properties;

namespace ZenviNia.GH.BullAnt
{
    public class Unroll : GH_Component
    {
        ///<Summary>Constructor</Summary>
        public Unroll() : base(Resources.m_53, Resources.m_2, Resources.m_7, ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        ///<Summary>Expose</Summary>
        public override GH_Exposure Exposure { get { return  GH_Exposure.primary; } }

        ///<Summary>Register Input Parameters.</Summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter(Resources.m_16, Resources.m_35, Resources.m_62, GH_ParamAccess.item);
            pManager.AddCurveParameter(Resources.m_22, Resources.m_31, Resources.m_60, GH_ParamAccess.list);
            pManager.AddPointParameter(Resources.v_42, Resources.v_54, Resources.v_69, GH_ParamAccess.list);
            // Curves and points are optional, so a bare Brep can be unrolled with no following
            // geometry.
            pManager[1].Optional = pManager[2].Optional = true;
            // The weld flag defaults to false, which ends up as exploded output in UnrollBrep.
            pManager.AddBooleanParameter(Resources.m_78, Resources.m_74, Resources.m_78, GH_ParamAccess.item, false);
        }

        ///<Summary>Register Output Parameters.</Summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter(Resources.m_73, Resources.m_70, Resources.m_71, GH_ParamAccess.item);
            pManager.AddCurveParameter(Resources.m_75, Resources.m_72, Resources.v_13, GH_ParamAccess.list);
            pManager.AddPointParameter(Resources.m_59, Resources.s_38, Resources.s_40, GH_ParamAccess.list);
        }

        ///<summary>SolveInstance</summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Grasshopper.Kernel.Types.GH_Brep ghBrep = null;
            // Nothing is output unless a Brep is read.
            if (DA.GetData(0, ref ghBrep))
            {
                List<GH_Curve> ghCurves = new List<GH_Curve>();
                List<GH_Point> ghPoints = new List<GH_Point>();
                DA.GetDataList(1, ghCurves);
                DA.GetDataList(2, ghPoints);
                List<Curve> curves = new List<Curve>(ghCurves.Count);
                List<Curve> followingCurves = new List<Curve>();
                List<Point3d> pts = new List<Point3d>(ghPoints.Count);
                List<Point3d> followPts = new List<Point3d>();

                // Invalid curve and point goo is skipped rather than handed to the Unroller.
                for (int c = 0; c < ghCurves.Count; c++)
                    if (ghCurves[c].IsValid)
                        curves.Add(ghCurves[c].Value);
                for (int c = 0; c < ghPoints.Count; c++)
                    if (ghPoints[c].IsValid)
                        pts.Add(ghPoints[c].Value);

                // ghWeld starts as false, so the flag stays false if the read fails.
                GH_Boolean ghWeld = new GH_Boolean(false);
                DA.GetData(3, ref ghWeld);

                // followPts and followingCurves start empty, and UnrollBrep fills them only when
                // the unroll returns Breps.
                Brep[] breps = UnrollBrepOutput(ghBrep.Value, pts, curves, followPts, followingCurves, ghWeld.Value);
                DA.SetDataList(0, breps);
                // Outputs 1 and 2 are set only when some geometry followed the unroll; otherwise
                // they stay empty.
                if (followingCurves.Count > 0)
                    DA.SetDataList(1, followingCurves);
                if (followPts.Count > 0)
                    DA.SetDataList(2, followPts);
            }
        }

        ///<summary>Server Reference</summary>
        public override Guid ComponentGuid { get { return new Guid("{0a9e1fba-4343-4dac-b7de-a27ff8c6ef73}"); } } //Unroll

        ///<summary>Icon</summary>
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon15; } }
        /// <summary>
        /// pts and curves may be null and are then skipped, but followPts and followingCurves are
        /// used without a check, so the caller must pass non-null lists. On success both lists are
        /// cleared and replaced with the curves and points from PerformUnroll. When PerformUnroll
        /// returns null, this method returns null and the lists keep what they held.
        /// </summary>
        internal static Brep[] UnrollBrep(Brep ghBrep, List<Point3d> pts, List<Curve> curves, List<Point3d> followPts, List<Curve> followingCurves, bool weld)
        {
            Unroller unr = new Unroller(ghBrep);
            if (pts != null)
            {
                // Following geometry has to be added before PerformUnroll so that it is unrolled
                // together with the faces.
                for (int i = 0; i < pts.Count; i++)
                    unr.AddFollowingGeometry(pts[i]);
            }
            if(curves!=null)
            {
                for (int c = 0; c < curves.Count; c++)
                    unr.AddFollowingGeometry(curves[c]);
            }
            // The weld argument is passed inverted as ExplodeOutput.
            unr.ExplodeOutput = !weld;
            Curve[] ghLines;
            Point3d[] ghPoints;
            TextDot[] dots;
            // The text dots produced by the unroll are not used.
            var unrolled = unr.PerformUnroll(out ghLines, out ghPoints, out dots);
            if (unrolled != null)
            {
                followingCurves.Clear();
                followPts.Clear();
                followingCurves.AddRange(ghLines);
                followPts.AddRange(ghPoints);
                return unrolled;
            }
            return null;
        }
        /// <summary>
        /// Passes every argument through to UnrollBrep and returns its result unchanged.
        /// </summary>
        internal static Brep[] UnrollBrepOutput(Brep ghBrep, List<Point3d> pts, List<Curve> curves, List<Point3d> followPts, List<Curve> followingCurves, bool weld)
        {
            return UnrollBrep(ghBrep, pts, curves, followPts, followingCurves, weld);
        }
    }
}
