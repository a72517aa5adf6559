/*
 * Builds an IFC I-shape profile definition from the B, T, tw and tf numbers and an optional name
 * and fillet radius, and outputs it wrapped as a GH_IFCProfileDef. The abstract base fixes the
 * category labels and supplies a shared component GUID, which the concrete component replaces with
 * its own.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using ZenviNia.GH.IFC;
using ZenviNia.Ifc;

namespace ZenviNia
{
    public abstract class ggGH_ProfileComponent : GH_Component
    {
        public ggGH_ProfileComponent(string name, string abrev, string description) : base(name, abrev, description, ComponentIdentifiers.DefaultLabel, ComponentIdentifiers.AlternateLabel) { }
        public override Guid ComponentGuid { get { return new Guid("{0b984f0d-8466-4899-8fab-14e5fdbf9052}"); } }
    }
    public class GenerateICurve : ggGH_ProfileComponent
    {
        public GenerateICurve() : base("Generate ICurve", "ICurve", "Supercedes 26.7.20 Construct PropSec indirectly") {}
        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int iN = pManager.AddTextParameter("Name", "N", "IProfile Name", GH_ParamAccess.item, "");
            int iB = pManager.AddNumberParameter("B", "B", "Width", GH_ParamAccess.item);
            int iT = pManager.AddNumberParameter("T", "T", "Thickness", GH_ParamAccess.item);
            pManager.AddNumberParameter("tw", "t-w", "Web Thickness", GH_ParamAccess.item);
            pManager.AddNumberParameter("tf", "t-f", "Flange Thickness", GH_ParamAccess.item);
            pManager.AddNumberParameter("FilletRadius", "FR", "Fillet Radius", GH_ParamAccess.item);

            // Only Name (index 0) and FilletRadius (index 5) may be left unconnected, so all four
            // dimensions must be supplied.
            pManager[0].Optional = pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("ICurve", "I", "ProfileDef constructed", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A missing name stays the empty string and a missing fillet radius leaves fr at 0,
            // but a missing dimension returns before any output is set.
            string ss = "";
            DA.GetData(0, ref ss);
            double b = 0;
            if (!DA.GetData(1, ref b))
                return;
            double t = 0;
            if (!DA.GetData(2, ref t))
                return;
            double tw = 0;
            if (!DA.GetData(3, ref tw))
                return;
            double tf = 0;
            if (!DA.GetData(4, ref tf))
                return;
            double fr = 0;
            DA.GetData(5, ref fr);
            // T is passed before B to the profile constructor, and its first argument is null.
            IfcIShapeProfileDef p = new IfcIShapeProfileDef(null, ss, t, b, tw, tf) { FilletRadius = fr };
            if (p != null)
                DA.SetData(0, new GH_IFCProfileDef(p));
        }
        public override Guid ComponentGuid { get { return new Guid("{2d52f160-17c3-4358-a7d8-26c0c398f2cd}"); } }
        protected override Bitmap Icon { get { return Properties.Resources.Icon06; } }
    }
}
