/*
 * Hidden Grasshopper component that builds a Brep for a rectangular hollow steel section. It takes
 * the same inputs as its IFC counterpart. Every dimension is multiplied by the shared
 * SolviFen.mScaleFromCAD factor and passed to StructRHSProperties. That object produces the face
 * about its mid cardinal point at the active document's tolerance. The result is then optionally
 * placed on a supplied plane.
 */
using System;
using Grasshopper.Kernel;
using ZenviNia.Structure; using ZenviNia.Ifc;
using ZenviNia.Structure.Props;
using GGIfcExchange = ZenviNia.Exchange;
using System.Drawing;
using Grasshopper.Kernel.Types;
using Rhino.Geometry; using ZenviNia.SolviFen;

namespace ZenviNia
{
    public class GenerateRHSSS_OBSOLETE : GH_Component
    {
        public GenerateRHSSS_OBSOLETE()
          : base("Generate RHS Steel Section", "RHS", "Generates Brep of Rectangular Hollow Steel Section", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName)
        {
        }

        public override GH_Exposure Exposure
        {
          // Hidden exposure keeps the component off the toolbar, while existing definitions can
          // still load it.
          get { return GH_Exposure.hidden; }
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
            pManager.AddGeometryParameter("Brep", "Brep", "Geometry", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double width = 0, thick = 0, inner = 0, depth = 0;
            // The factor is read once per solution, so every dimension in this call uses the same
            // scale. For example, a factor of 0.001 turns 200 into 0.2.
            double scale = SolviFen.SolviFen.mScaleFromCAD;
            GH_Plane plane = null;
            if (!DA.GetData<double>(0, ref width)) return;
            if (width <= 0) return;
            // If input 1 is absent, depth2 keeps the value of input 0, so the section is square; a
            // non-positive value stops the solve.
            double depth2 = width; DA.GetData<double>(1, ref depth2); if (depth2 <= 0) return;
            if (DA.GetData<double>(2, ref thick))
            {
                if (thick > 0)
                {
                    DA.GetData<double>(3, ref inner);
                    // Absent radius inputs leave their values at 0, which is then passed to
                    // StructRHSProperties unchanged.
                    DA.GetData<double>(4, ref depth);
                    DA.GetData<GH_Plane>(5, ref plane);
                    // The scaled thickness is passed twice, once for each of the two thickness
                    // arguments. Input 3 (inner) and input 4 (depth) go last.
                    StructRHSProperties prop = new StructRHSProperties("", width * scale, depth2 * scale, thick * scale, thick * scale, (inner * scale), (depth * scale));
                    if (prop != null)
                    {
                        // The geometry uses the active Rhino document's absolute tolerance and is
                        // built about the mid cardinal point.
                        Brep brep = prop.Face(Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, IfcCardinalPointReference.MID, true);
                        if (brep != null)
                        {
                            // Only a supplied plane triggers the change of basis between that
                            // plane and world XY; otherwise the Brep stays at its built position.
                            if (plane != null) brep.Transform(Transform.ChangeBasis(plane.Value, Plane.WorldXY));
                            DA.SetData(0, new GH_Brep(brep));
                        }
                    }
                }
                else return;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies saved instances of the component by this GUID, so changing it
            // would orphan existing definitions.
            get { return new Guid("{b40fed00-6ba5-45ca-bb8e-0a4423c5951f}"); }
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
