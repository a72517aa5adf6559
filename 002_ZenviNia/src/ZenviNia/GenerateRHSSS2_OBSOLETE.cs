/*
 * Hidden Grasshopper component that outputs an IFC profile definition for a rectangular section.
 * With a positive thickness it builds a hollow rectangle profile with fillet radii. Without
 * thickness data it builds a solid rectangle. The result is wrapped as GH_IFCProfileDef.
 */
using System;
using Grasshopper.Kernel;
using ZenviNia.Structure; using ZenviNia.Ifc;
using GGIfcExchange = ZenviNia.Exchange;
using ZenviNia.GH.IFC;
using System.Drawing;
using Grasshopper.Kernel.Types;
using Rhino.Geometry; using ZenviNia.SolviFen;

namespace ZenviNia
{
    public class GenerateRHSSS2_OBSOLETE : GH_Component
    {
        public GenerateRHSSS2_OBSOLETE()
          : base("Generate RHS Steel Section [IFC]", "RHSIFC", "Generates IFCProfileDef of Rectangular Hollow Steel Section", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName)
        {
        }

        public override GH_Exposure Exposure
        {
            // Hidden exposure keeps the component off the toolbar, while saved definitions that
            // use it can still load.
            get { return GH_Exposure.hidden ; }
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            int pindex = pManager.AddNumberParameter("Depth", "Depth", "Depth (for steel sections, in the y direction)", GH_ParamAccess.item);
            int sindex = pManager.AddNumberParameter("Width", "Width", "Width (for steel sections, in the z direction)", GH_ParamAccess.item);
            int tindex = pManager.AddNumberParameter("Thickness", "Thickness", "Thickness (for steel sections)", GH_ParamAccess.item);
            pManager.AddNumberParameter("O. Radius", "O. Radius", "Outer Radius", GH_ParamAccess.item);
            pManager.AddNumberParameter("I. Radius", "I. Radius", "Inner Radius", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "Plane", "Plane to orient column", GH_ParamAccess.item);
            // Inputs 1, 3, 4 and 5 are optional; inputs 0 and 2 are not.
            pManager[1].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Profile", "IfcProfile", "IfcProfileDef", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double width = 0, thick = 0, inner = 0, depth = 0;
            GH_Plane plane = null;
            // Input 0 is read into width, and both dimensions must be positive or nothing is
            // output.
            if (!DA.GetData<double>(0, ref width)) return;
            if (width <= 0) return;
            // If input 1 is absent, depth2 keeps the value of input 0, so the profile is square.
            double depth2 = width; DA.GetData<double>(1, ref depth2); if (depth2 <= 0) return;
            if (DA.GetData<double>(2, ref thick))
            {
                if (thick > 0)
                {
                    DA.GetData<double>(3, ref inner);
                    // If input 4 is absent, the inner fillet is derived from input 3 minus the
                    // thickness. For example, radius 3 and thickness 1 give 2. If input 3 is not
                    // larger than the thickness, the inner fillet stays 0.
                    if (!DA.GetData<double>(4, ref depth))
                        if (inner > thick) depth = inner - thick;
                    DA.GetData<GH_Plane>(5, ref plane);
                    // Input 3 (inner) becomes the outer fillet radius, and input 4 or its derived
                    // value (depth) becomes the inner one.
                    IfcRectangleHollowProfileDef prof = new IfcRectangleHollowProfileDef(null, "", depth2, width, thick) { OuterFilletRadius = inner, InnerFilletRadius = depth };
                    if (prof != null) DA.SetData(0, new GH_IFCProfileDef(prof));
                }
            }
            else
            {
                // This branch runs only when input 2 yields no value; a thickness of zero or less
                // produces no output at all.
                IfcRectangleProfileDef prof = new IfcRectangleProfileDef(null, "", depth2, width);
                if (prof != null) DA.SetData(0, new GH_IFCProfileDef(prof));
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies saved instances of the component by this GUID, so changing it
            // would orphan existing definitions.
            get { return new Guid("{3ac26d10-c6f6-4abd-8c5a-76a64a64f63d}"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ZenviNia.Properties.Resources.Icon05;
            }
        }
    }
}
