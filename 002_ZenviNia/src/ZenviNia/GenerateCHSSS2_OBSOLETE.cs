/*
 * Does the same work as the named circular-section component, but has no name input, so every
 * profile it creates has an empty name. It reads a required diameter and an optional wall
 * thickness. It then outputs either a hollow or a solid IFC circle profile whose radius is half
 * the diameter.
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
    public class GenerateCHSSS2_OBSOLETE : GH_Component
    {
        public GenerateCHSSS2_OBSOLETE() : base("Generate CHS", "CHS", "Generate CHS", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        /// <summary>
        /// Hidden exposure keeps the component off the Grasshopper toolbar.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Diameter", "D", "Diameter", GH_ParamAccess.item);
            pManager.AddNumberParameter("WallThickness", "WT", "WallThickness", GH_ParamAccess.item);
            // Index 1, the wall thickness, is optional; the diameter at index 0 is required.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Profile", "P", "resulting IFC profile definition", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double db = 0, t = 0;
            // A missing or non-positive diameter ends the solve with no output.
            if (!DA.GetData(0, ref db))
                return;
            if (db <= 0)
                return;
            DA.GetData(1, ref t);
            // When the thickness is unconnected, t stays 0 and the solid branch runs. For example,
            // D 60 with WT 4 gives a hollow circle of radius 30 and wall 4, while D 60 alone gives
            // a solid circle of radius 30.
            if (t > 0)
            {
                IfcCircleHollowProfileDef p2 = new IfcCircleHollowProfileDef(null, "", db / 2, t);
                if (p2 != null)
                    DA.SetData(0, new GH_IFCProfileDef(p2));
            }
            else
            {
                IfcCircleProfileDef p = new IfcCircleProfileDef(null, "", db / 2);
                if (p != null)
                    DA.SetData(0, new GH_IFCProfileDef(p));
            }
        }

        public override Guid ComponentGuid => new Guid("E3FBAC71-84F4-4D1A-932A-D6654B3B005D");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon04;
    }
}
