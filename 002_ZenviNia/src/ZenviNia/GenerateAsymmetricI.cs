/*
 * Grasshopper component that produces an IFC I-section profile, choosing at solve time between a
 * symmetric IfcIShapeProfileDef and an IfcAsymmetricIShapeProfileDef. The second flange width and
 * thickness default to the first pair, so leaving them unconnected gives a symmetric section. An
 * optional fillet is applied to whichever profile is built, and the result is output wrapped in
 * GH_IFCProfileDef.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

using ZenviNia.Ifc;
using ZenviNia.GH.IFC;

namespace ZenviNia
{
    public class GenerateAsymmetricI : ggGH_ProfileComponent
    {
        public GenerateAsymmetricI() : base(StringTable.Get(39853), StringTable.Get(39786), StringTable.Get(39791))
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(StringTable.Get(39681), StringTable.Get(39710), StringTable.Get(39681), GH_ParamAccess.item, "");
            pManager.AddNumberParameter(StringTable.Get(33323), StringTable.Get(33313), StringTable.Get(33315), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(33334), StringTable.Get(33263), StringTable.Get(34837), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(36765), StringTable.Get(36687), StringTable.Get(36731), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(36635), StringTable.Get(36629), StringTable.Get(36648), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(36656), StringTable.Get(36572), StringTable.Get(36578), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(4106), StringTable.Get(4113), StringTable.Get(6110), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.Get(6137), StringTable.Get(6133), StringTable.Get(6137), GH_ParamAccess.item);
            // The label (0), second width (5), second flange thickness (6) and fillet (7) are
            // optional. Depth (1), web thickness (2), width (3) and flange thickness (4) are
            // required.
            pManager[6].Optional = pManager[7].Optional = pManager[0].Optional = pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter(StringTable.Get(6021), StringTable.Get(5852), StringTable.Get(5854), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string dbLabel = "";
            if (DA.GetData<string>(0, ref dbLabel) == false)
                dbLabel = "";
            double depth = 0;
            // Inputs are not read in registration order: depth comes from 1, width from 3, web
            // thickness from 2 and flange thickness from 4. Any missing input stops the solve with
            // no output.
            if (DA.GetData<double>(1, ref depth) == false)
                return;
            double width = 0;
            if (DA.GetData<double>(3, ref width) == false)
                return;
            double tw = 0;
            if (DA.GetData<double>(2, ref tw) == false)
                return;
            double tf = 0;
            if (DA.GetData<double>(4, ref tf) == false)
                return;
            // Seeding width2 and tf2 with the first values means that an unconnected input 5 or 6
            // leaves them equal to width and tf.
            double width2 = width;
            double tf2 = tf;
            DA.GetData<double>(5, ref width2);
            DA.GetData<double>(6, ref tf2);
            double fillet = 0;
            // The comparison uses an absolute tolerance of 0.00001, and both pairs must match. For
            // example, width 200 with width2 200.000005 counts as equal and takes this branch,
            // while width2 150 takes the asymmetric branch.
            if (Math.Abs(width2 - width) < 0.00001 && Math.Abs(tf2 - tf) < 0.00001) {
                // Depth before width, so equal flanges give the same section as the branch below.
                IfcIShapeProfileDef p = new IfcIShapeProfileDef(null, dbLabel, depth, width, tw, tf);
                // FilletRadius is set only when input 7 supplies a value. Otherwise it keeps
                // whatever the constructor gave it.
                if (DA.GetData<double>(7, ref fillet))
                    p.FilletRadius = fillet;
                if (p != null)
                    DA.SetData(0, new GH_IFCProfileDef(p));
            }
            else
            {
                // TopFlangeThickness is set to tf, so input 4 governs the top flange. width2 and
                // tf2 fill the constructor slots around depth and web thickness, and width is
                // passed last.
                IfcAsymmetricIShapeProfileDef p = new IfcAsymmetricIShapeProfileDef(null, dbLabel, width2, depth, tw, tf2, width) { TopFlangeThickness = tf };
                if (DA.GetData<double>(7, ref fillet))
                {
                    p.BottomFlangeFilletRadius = fillet;
                    // One input sets both the bottom flange fillet and the top flange fillet.
                    p.TopFlangeFilletRadius = fillet;
                }
                DA.SetData(0, new GH_IFCProfileDef(p));
            }
        }

        public override Guid ComponentGuid
        {
            // Saved documents resolve this component through this Guid, so the string-table entry
            // must stay the same.
            get { return new Guid(StringTable.Get(5880)); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon06;
            }
        }
    }
}
