/*
 * Builds a solid IFC circular profile from a diameter and an optional name. If the diameter is
 * missing or not above zero, there is no output. Otherwise the radius is half the diameter, so D
 * 50 gives a circle of radius 25.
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
    public class GenerateCirc : ggGH_ProfileComponent
    {
        public GenerateCirc() : base("GenerateCirc", "Circ", "Generate Circular Profile")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary | GH_Exposure.obscure;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The name defaults to an empty string, so only the diameter needs to be connected.
            int i = pManager.AddTextParameter("Name", "NA", "Name of Profile", GH_ParamAccess.item, "");
            pManager.AddNumberParameter("Diameter", "D", "Diameter", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Profile", "P", "resulting IFC profile definition", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string n = "";
            double d = 0;
            DA.GetData(0, ref n);
            if (!DA.GetData(1, ref d))
                return;
            // A zero or negative diameter is rejected before any profile is built.
            if (d <= 0)
                return;
            // The IFC circle profile takes a radius, which is why the diameter is halved here.
            IfcCircleProfileDef p = new IfcCircleProfileDef(null, n, d / 2);
            if (p != null)
                DA.SetData(0, new GH_IFCProfileDef(p));
        }

        /// <summary>
        /// This GUID identifies the component in saved Grasshopper definitions.
        /// </summary>
        public override Guid ComponentGuid => new Guid("216F39C0-C0F3-4B31-8D4A-F7E4E866B684");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon04;
    }
}
