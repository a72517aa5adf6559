/*
 * Builds a solid IFC rectangle profile from a required X dimension, an optional Y dimension and an
 * optional name. Y falls back to X. If either value is zero or less, the method stops without
 * output.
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
    public class GenerateRect : ggGH_ProfileComponent
    {
        public GenerateRect() : base("GenerateRect", "Rect", "Generate Rectangular Profile")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary | GH_Exposure.obscure;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            int i = pManager.AddTextParameter("Name", "NA", "Name of Profile", GH_ParamAccess.item, "");
            i = pManager.AddNumberParameter( "XDim", "XD", "Profile Dimension in X Direction, default to YDim if not defined", GH_ParamAccess.item);
            pManager.AddNumberParameter("YDim", "YD", "Profile Dimension in Y Direction", GH_ParamAccess.item);
            // The name at index 0 and YDim at index 2 are optional; XDim is the only required
            // input.
            pManager[0].Optional = pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Profile", "P", "resulting IFC profile definition", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string n = "";
            double x = 0;
            DA.GetData(0, ref n);
            if (!DA.GetData(1, ref x))
                return;
            if (x <= 0) return;
            // y starts equal to x, so an empty YDim input leaves it unchanged. For example, XD 300
            // alone gives 300 by 300, while XD 300 with YD 150 gives y 150.
            double y = x;
            DA.GetData(2, ref y);
            // y is checked after it is read, so a connected YDim of zero or less also ends the
            // solve.
            if (y <= 0) return;
            // Y is passed ahead of X in the constructor call.
            IfcRectangleProfileDef p = new IfcRectangleProfileDef(null, n, y, x);
            if (p != null)
                DA.SetData(0, new GH_IFCProfileDef(p));
        }

        /// <summary>
        /// This GUID identifies the component in saved Grasshopper definitions.
        /// </summary>
        public override Guid ComponentGuid => new Guid("33519EA6-51AA-4B9B-A49A-A3FBBB8B5F71");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon05;
    }
}
