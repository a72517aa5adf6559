/*
 * Builds an IFC circular profile definition from a diameter. A positive wall thickness gives a
 * hollow circle, and otherwise the circle is solid. SolveInstance reads the optional name and
 * requires a diameter above zero. It then halves the diameter to get the radius and sends the
 * wrapped profile to the single output.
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
    public class GenerateCHS : ggGH_ProfileComponent
    {
        public GenerateCHS() : base("Generate CHS", "CHS", "Generate CHS")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary | GH_Exposure.obscure;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The name input defaults to an empty string, so a profile is still produced when
            // nothing is connected to it.
            int i = pManager.AddTextParameter("Name", "NA", "Name of Profile", GH_ParamAccess.item, "");
            i = pManager.AddNumberParameter("Diameter", "D", "Diameter", GH_ParamAccess.item);
            pManager.AddNumberParameter("WallThickness", "WT", "WallThickness", GH_ParamAccess.item);
            // Only the wall thickness at index 2 is optional; the diameter has no default, so it
            // must be connected.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Profile", "P", "resulting IFC profile definition", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string n = "";
            double d = 0, t = 0;
            DA.GetData(0, ref n);
            // If the diameter is missing or not above zero, the method returns early and the
            // output stays empty. No error is raised.
            if (!DA.GetData(1, ref d))
                return;
            if (d <= 0)
                return;
            DA.GetData(2, ref t);
            // A thickness of zero or less selects the solid circle, and so does an unconnected
            // thickness input, because t then stays 0. For example, D 200 with WT 8 gives a hollow
            // profile of radius 100 and wall 8. D 200 with no WT gives a solid circle of radius
            // 100.
            if (t > 0)
            {
                IfcCircleHollowProfileDef p2 = new IfcCircleHollowProfileDef(null, n, d / 2, t);
                if (p2 != null)
                    DA.SetData(0, new GH_IFCProfileDef(p2));
            }
            else
            {
                IfcCircleProfileDef p = new IfcCircleProfileDef(null, n, d / 2);
                if (p != null)
                    DA.SetData(0, new GH_IFCProfileDef(p));
            }
        }

        /// <summary>
        /// Grasshopper uses this GUID to identify the component in saved definitions, so it must
        /// not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("E30FB065-9E4D-4F92-B210-7A3C9E9CD391");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon04;
    }
}
