/*
 * Produces channel geometry directly in Rhino instead of as an IFC definition. Every length is
 * multiplied by the CAD scale factor and passed to StructChannelProperties. That object then
 * returns either a closed profile curve or a planar face, located by its MID cardinal point. The
 * result can be remapped onto an optional plane. Height, width and thickness are required, and the
 * radii, the curve/face switch and the plane are optional.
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
using ZenviNia.Structure.Props;

namespace ZenviNia
{
    public class GenerateChannelCurveSS_OBSOLETE : GH_Component
    {
        public GenerateChannelCurveSS_OBSOLETE() : base("GenerateChannel", "Channel", "Generate Channel Profile with Square Roots", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            int i = pManager.AddNumberParameter("Height", "H", "Channel Height or Depth.  Measured along major axis", GH_ParamAccess.item);
            i = pManager.AddNumberParameter("Width", "W", "Channel Width or Breadth", GH_ParamAccess.item);
            i = pManager.AddNumberParameter("Thickness", "T", "Thickness of Section", GH_ParamAccess.item);
            pManager.AddNumberParameter("FilletRadius", "FT", "Radius at End of Flange", GH_ParamAccess.item);
            pManager.AddNumberParameter("EdgeRadius", "ER", "EdgeRadius", GH_ParamAccess.item);
            // The switch defaults to true, so the output is a curve unless false is supplied.
            pManager.AddBooleanParameter("Curve", "C", "True to generate curve or false for surface", GH_ParamAccess.item, true);
            pManager.AddPlaneParameter("Plane", "P", "Plane Upon Which to Draw", GH_ParamAccess.item);
            pManager[3].Optional = true;
            // Indices 3 to 6 (fillet radius, edge radius, curve switch and plane) may all be left
            // unconnected.
            pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Profile", "P", "resulting surface or curve of profile", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // s scales every input length before it reaches StructChannelProperties. For example,
            // if s were 0.001, a height of 200 would become 0.2.
            double h = 0, w = 0, t = 0, tf = 0, te = 0, s = SolviFen.SolviFen.mScaleFromCAD;
            // gen starts as true, so the curve branch is chosen if the switch input supplies
            // nothing.
            GH_Boolean gen = new GH_Boolean(true);
            GH_Plane pl = null;
            if (!DA.GetData(0, ref h))
                return;
            if (!DA.GetData(1, ref w))
                return;
            if (!DA.GetData(2, ref t))
                return;
            // Unconnected radii stay 0, and they are still scaled and passed on.
            DA.GetData(3, ref tf);
            DA.GetData(4, ref te);
            DA.GetData(5, ref gen);
            DA.GetData(6, ref pl);
            // The name is empty, and the single thickness is passed twice, followed by the fillet
            // and edge radii, with all lengths multiplied by s.
            StructChannelProperties p = new StructChannelProperties("", h * s, w * s, t * s, t * s, tf * s, te * s);
            if (p != null)
            {
                if (gen.Value)
                {
                    // The active Rhino document's absolute tolerance is passed to the profile
                    // builder, so the output curve depends on the open model's tolerance setting.
                    Curve c = p.Profile(Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, Ifc.IfcCardinalPointReference.MID, true);
                    if (c != null)
                    {
                        // The curve is built in the world XY frame and is remapped only when a
                        // plane was supplied.
                        if (pl != null) c.Transform(Transform.ChangeBasis(pl.Value, Plane.WorldXY));
                        DA.SetData(0, new GH_Curve(c));
                    }
                }
                else
                {
                    // In the face branch, the same tolerance and cardinal point produce a planar
                    // Brep in place of the curve.
                    Brep b = p.Face(Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, Ifc.IfcCardinalPointReference.MID, true);
                    if (b != null)
                    {
                        if (pl != null) b.Transform(Transform.ChangeBasis(pl.Value, Plane.WorldXY));
                        DA.SetData(0, new GH_Brep(b));
                    }
                }
            }
        }

        public override Guid ComponentGuid => new Guid("5f668e8e-9da3-43f1-bb29-7c7b67e0dc42");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon03;
    }
}
