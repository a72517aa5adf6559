/*
 * Builds an IFC U-shape (channel) profile from a name, height, width and a single thickness, with
 * optional fillet and edge radii. SolveInstance stops if the height, width or thickness is
 * missing. It then constructs the profile and afterwards assigns each radius only when its input
 * holds data. Unconnected radii therefore keep the values set by the profile's constructor.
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
using ZenviNia.Ifc;
using ZenviNia.GH.IFC;

namespace ZenviNia
{
    public class GenerateChannel : ggGH_ProfileComponent
    {
        public GenerateChannel() : base("GenerateChannel", "Channel", "Generate Channel Profile")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary | GH_Exposure.obscure;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            int i = 0;
            // The name defaults to an empty string and is also marked optional at index 0, so it
            // may be left unconnected.
            pManager.AddTextParameter("Name", "NA", "Name of Profile", GH_ParamAccess.item, "");
            i = pManager.AddNumberParameter("Height", "H", "Channel Height or Depth.  Measured along major axis", GH_ParamAccess.item);
            i = pManager.AddNumberParameter("Width", "W", "Channel Width or Breadth", GH_ParamAccess.item);
            i = pManager.AddNumberParameter("FlangeThickness", "TF", "Thickness of Flange", GH_ParamAccess.item);
            i = pManager.AddNumberParameter("FilletRadius", "FT", "Radius at Web-Flange connection", GH_ParamAccess.item);
            i = pManager.AddNumberParameter("EdgeRadius", "FB", "Radius at Edge", GH_ParamAccess.item);
            pManager[0].Optional = true;
            // Indices 4 and 5 are the fillet and edge radii. Height, width and thickness at
            // indices 1 to 3 stay required.
            pManager[4].Optional = pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Profile", "P", "resulting IFC profile definition", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string n = "";
            double h = 0, w = 0, t = 0, r = 0, e = 0, s = SolviFen.SolviFen.mScaleFromCAD;
            DA.GetData(0, ref n);
            // Only the presence of each value is checked here; the values are passed to the
            // profile exactly as entered.
            if (!DA.GetData(1, ref h))
                return;
            if (!DA.GetData(2, ref w))
                return;
            if (!DA.GetData(3, ref t))
                return;
            // The one flange thickness input is passed for both the web and flange thickness
            // arguments, so both come out equal. The height is the profile's depth.
            IfcUShapeProfileDef p = new IfcUShapeProfileDef(null, n, h, w, t, t);
            // Each radius is set after construction and only when its input has data. For example,
            // connecting FT 12 while leaving FB open sets FilletRadius to 12 and leaves EdgeRadius
            // unchanged.
            if (DA.GetData(4, ref r))
                p.FilletRadius = r;
            if (DA.GetData(5, ref e))
                p.EdgeRadius = e;
            if (p != null)
                DA.SetData(0, new GH_IFCProfileDef(p));
        }

        /// <summary>
        /// This GUID identifies the component in saved Grasshopper definitions.
        /// </summary>
        public override Guid ComponentGuid => new Guid("3BB8AE39-D176-4ADE-88E7-C2A6C8511C77");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon03;
    }
}
