/*
 * Draws a circular hollow section as a Rhino planar Brep instead of an IFC definition. It builds
 * an outer circle and an inner circle on the world YZ plane and joins them into one planar face
 * that has a hole. If a plane is supplied, the face is then remapped onto it. Both the diameter
 * and the thickness are required, and both must be above zero before any geometry is made.
 */
using System;

using Eto.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Grasshopper.Kernel.Types.Transforms;
using Grasshopper.GUI.Canvas;
using GH_IO.Serialization;
using GH_IO;
using Rhino.Display;
using Rhino.Collections;
using Rhino.Runtime;

namespace ZenviNia
{
    public class GenerateCHSSS_OBSOLETE : GH_Component
    {
        public GenerateCHSSS_OBSOLETE() : base("Generate CHS", "CHS", "Generate CHS", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            int i = pManager.AddNumberParameter("Diameter", "D", "Diameter", GH_ParamAccess.item);
            i = pManager.AddNumberParameter("WallThickness", "WT", "WallThickness", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "Plane Upon Which to Draw", GH_ParamAccess.item);
            // Only the plane at index 2 is optional; the diameter and thickness have no defaults.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Curve", "C", "resulting surface or curve of profile", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double s = SolviFen.SolviFen.mScaleFromCAD;
            double db = 0, tf = 0;
            GH_Plane pl = null;
            if (!DA.GetData(0, ref db))
                return;
            // The thickness is required here, unlike in the IFC variants, so a missing thickness
            // gives no output at all instead of a solid circle.
            if (!DA.GetData(1, ref tf))
                return;
            if (db > 0 && tf>0)
            {
                // The plane is read only after both dimensions pass their checks; pl stays null
                // when no plane is connected.
                DA.GetData(2, ref pl);
                Circle o = new Circle(Plane.WorldYZ, db / 2);
                // Inner radius is D / 2 - T, so D 100, T 10 gives 40, a wall of 10.
                Circle i = new Circle(Plane.WorldYZ, db / 2 - tf);
                // CreatePlanarBreps treats the nested closed curves as one boundary with an inner
                // loop, so the result is a ring-shaped face. Only the first Brep in the returned
                // array is used.
                Brep c = Brep.CreatePlanarBreps(new CurveList(new Curve[] { new ArcCurve(o), new ArcCurve(i) }))[0];
                if (c != null)
                {
                    if (pl != null)
                        c.Transform(Transform.ChangeBasis(pl.Value, Plane.WorldXY));
                    DA.SetData(0, new GH_Brep(c));
                }
            }
        }

        public override Guid ComponentGuid => new Guid("1D7C28B5-2008-45D7-A0A1-6CF17931D1CA");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon04;
    }
}
