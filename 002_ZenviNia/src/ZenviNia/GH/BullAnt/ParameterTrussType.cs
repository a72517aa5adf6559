/*
 * Supplies a parameter built on ggEnumParam over Truss.TRUSSTYPE, and a hidden component that
 * passes an integer through to its truss-type output, with 1 as the fallback when the optional
 * input is empty.
 */
using ZenviNia.Ifc;
using ZenviNia.Structure;
using Grasshopper.Kernel;
using System;

namespace ZenviNia.GH.BullAnt
{
    public class ParameterTrussType : ggEnumParam<Truss.TRUSSTYPE>
    {
        public ParameterTrussType() : base("Truss Types", "Truss Types") { }
        public override Guid ComponentGuid => new Guid("{C4A3F6D6-0A8F-4E11-99AF-1A5973DF0A19}");
    }
    public class ssiTrussType : GH_Component
    {
        /// <summary>
        /// The hidden and obscure flags keep this component off the toolbar.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.obscure | GH_Exposure.hidden;
        public ssiTrussType() : base("Truss Type", "Truss", "", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Truss Types", "Types", "", GH_ParamAccess.item);
            pManager[0].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Truss Type", "Type", "", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Starts at 1, so an unconnected optional input still yields a value, because GetData
            // leaves the variable unchanged when there is no data.
            Grasshopper.Kernel.Types.GH_Integer val = new Grasshopper.Kernel.Types.GH_Integer(1);
            DA.GetData(0, ref val);
            // Sends out the plain int rather than the GH_Integer wrapper.
            DA.SetData(0, val.Value);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            return base.Write(writer);
        }
        public override Guid ComponentGuid => new Guid("{6b0723f7-f7fe-4361-a7c4-f901db8f175b}");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon34;
    }
}
