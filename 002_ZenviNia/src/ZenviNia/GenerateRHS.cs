/*
 * Builds an IFC rectangular profile. It is hollow when the thickness input holds a positive value
 * and solid when that input is empty. XDim is required, and YDim falls back to XDim, which gives a
 * square. Corner radii apply only to the hollow case. When no inner radius is supplied, it is
 * derived from the outer radius minus the thickness.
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
    public class GenerateRHS : ggGH_ProfileComponent
    {
        public GenerateRHS() : base("GenerateRHS", "RHS", "Generate RHS Rectangular Profile Profile")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary | GH_Exposure.obscure;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            int i = pManager.AddTextParameter("Name", "NA", "Name of Profile", GH_ParamAccess.item, "");
            i = pManager.AddNumberParameter("XDim", "XD", "Profile Dimension in X Direction, default to YDim if not defined", GH_ParamAccess.item);
            i = pManager.AddNumberParameter("YDim", "YD", "Profile Dimension in Y Direction", GH_ParamAccess.item);
            i = pManager.AddNumberParameter("WallThickness", "WT", "WallThickness, default to 10 if not defined", GH_ParamAccess.item);
            i = pManager.AddNumberParameter("FilletRadiusOuter", "FRO", "Radius of Outer Corners, must be negative or be zero", GH_ParamAccess.item);
            pManager.AddNumberParameter("FilletRadiusInner", "FRI", "Radius of Inner Corners, must be negative or bbe zero", GH_ParamAccess.item);
            // Every input except XDim at index 1 is optional.
            pManager[0].Optional = pManager[4].Optional = pManager[5].Optional = pManager[3].Optional = pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Profile", "P", "resulting IFC profile definition", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double x = 0, y = 0, t = 0, fo = 0, fi = 0;
            string n = "";
            DA.GetData(0, ref n);
            if (!DA.GetData(1, ref x))
                return;
            if (x <= 0) return;
            // y is set to x before YDim is read, so an unconnected YDim leaves them equal. For
            // example, XD 100 alone gives a 100 by 100 section.
            y = x;
            DA.GetData(2, ref y);
            if (y <= 0) return;
            // The branch depends on whether the thickness input holds data, not on its value. A
            // connected thickness of zero or less runs neither profile, while an unconnected one
            // gives the solid rectangle.
            if (DA.GetData(3, ref t))
            {
                if (t > 0)
                {
                    DA.GetData(4, ref fo);
                    // An inner radius is derived only when none is supplied and the outer radius
                    // exceeds the thickness. For example, FRO 15 with WT 5 gives FRI 10, while FRO
                    // 4 with WT 5 leaves FRI at 0.
                    if (!DA.GetData(5, ref fi))
                        if (fo > t)
                            fi = fo - t;
                    // Y is passed before X, in the same argument order used for the solid
                    // rectangle below.
                    IfcRectangleHollowProfileDef p = new IfcRectangleHollowProfileDef(null, n, y, x, t) { OuterFilletRadius = fo, InnerFilletRadius = fi };
                    if (p != null)
                        DA.SetData(0, new GH_IFCProfileDef(p));
                }
            }
            else
            {
                // The solid rectangle ignores both fillet inputs.
                IfcRectangleProfileDef p = new IfcRectangleProfileDef(null, n, y, x);
                if (p != null)
                    DA.SetData(0, new GH_IFCProfileDef(p));
            }
        }

        public override Guid ComponentGuid => new Guid("6C7C426C-E9D3-4F1C-9A69-22C81495FF3C");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon05;
    }
}
