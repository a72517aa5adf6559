/*
 * Builds the struts of a geodesic dome as a list of curves from a center, radius and shape
 * settings, and offers a second component that passes a shape selector integer straight through.
 * The dome component gathers its seven inputs, stops early on a missing or invalid center or a
 * non-positive radius, and hands the rest to FenraRix.geodesicDome. Its base-shape input is filled
 * with every GeoTYPE member by name, so the user picks a name and SolveInstance receives that
 * member's integer. Both components are hidden from the toolbar but keep fixed ComponentGuid
 * values, which Grasshopper uses to match components in saved definitions.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using GH_IO.Serialization;
using Rhino.NodeInCode;
using ZenviNia.Tools;
using ZenviNia.BullAnt;
using GeoTYPE = ZenviNia.Tools.Geodesic.GeoTYPE;

namespace ZenviNia.GH.BullAnt
{
    public class GeodesicDomeSS3_OBSOLETE : GH_Component
    {
        public GeodesicDomeSS3_OBSOLETE() : base("Geodesic Dome", "Dome", "Axis Aligned Geodesic Dome Generator", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The parameter is created before registration so each GeoTYPE name can be attached as
            // a named value on it.
            ggParamGeoDomeType param = new ggParamGeoDomeType();
            pManager.AddPointParameter("Center", "Center", "Geodesic Dome Centre", GH_ParamAccess.item);
            pManager.AddNumberParameter("Radius", "Radius", "Geodesic Dome Radius", GH_ParamAccess.item);
            // Each enum member is registered with its integer value, and SolveInstance casts that
            // integer back to GeoTYPE.
            foreach (GeoTYPE type in Enum.GetValues(typeof(GeoTYPE)))
                param.AddNamedValue(type.ToString(), (int)type);
            pManager.AddParameter(param, "Base Shape", "Base", "Geodesic Base Shape Indicator", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Axis", "Axis", "Dome Orientation Axis Indicator", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("Frequency", "Freq", "Geodesic Dome Frequency", GH_ParamAccess.item, 3);
            pManager.AddBooleanParameter("Dual", "Dual", "Dome Tessellation Indicator", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Division", "Div", "Dome Subdivision Number", GH_ParamAccess.item, 1);
            // Only Center and Radius are required; the shape, axis, frequency, dual and division
            // inputs may be left unconnected.
            pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddCurveParameter("Struts", "Struts", "Geodesic Dome Struts", GH_ParamAccess.list); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These locals hold the values used when an optional input supplies nothing, matching
            // the registered defaults of true, 3, false and 1.
            Point3d pt = Point3d.Unset;
            double radius = 0;
            int iGdome = 0;
            GeoTYPE gdome = GeoTYPE.ICOSAHEDRON;
            bool bAxis = true, bDual = false;
            int Tf = 3, subdiv = 1;
            // Any of these checks failing leaves the Struts output empty; for example a radius of
            // 0 or -2 produces no curves.
            if (!DA.GetData(0, ref pt)) return;
            if (!pt.IsValid || !DA.GetData(1, ref radius)) return;
            if (radius <= 0) return;
            // With no base shape supplied, gdome stays ICOSAHEDRON.
            if (DA.GetData(2, ref iGdome))
            {
                try
                {
                    gdome = (GeoTYPE)iGdome;
                }
                catch (Exception)
                {
                }
            }
            // The return values are ignored here because each of these inputs has a registered
            // default.
            DA.GetData(3, ref bAxis);
            DA.GetData(4, ref Tf);
            DA.GetData(5, ref bDual);
            DA.GetData(6, ref subdiv);
            // FenraRix.geodesicDome takes the division count before the dual flag, which is the
            // reverse of the input order.
            List<Curve> members = FenraRix.geodesicDome(pt, radius, gdome, bAxis, Tf, subdiv, bDual);
            DA.SetDataList(0, members);
        }
        public override Guid ComponentGuid { get { return new Guid("DE36BA40-1C58-419C-8381-3E91C6B8CDC0"); } }
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.Icon22;
    }
    public class ssiGeoDomeType : GH_Component
    {
        public ssiGeoDomeType() : base("Geodesic Dome Type", "Type", "Geodesic Shape Indicator", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager) { pManager.AddIntegerParameter("Shape", "Shape", "Geodesic Dome Shape", GH_ParamAccess.item, 0); }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddGenericParameter("Shape", "Shape", "Geodesic Dome Shape", GH_ParamAccess.item); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The value is read as GH_Integer and the plain int inside it is written out.
            GH_Integer arg0 = new GH_Integer(1);
            DA.GetData(0, ref arg0);
            DA.SetData(0, arg0.Value);
        }
        public override bool Write(GH_IWriter writer) { return base.Write(writer); }
        public override Guid ComponentGuid { get { return new Guid("A085A51A-B9AE-44D6-BFD6-7C25AAE6DE1B"); } }
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.Icon22;
    }
}
