/*
 * Grasshopper component that turns an integer from 0 to 10 into an IfcCardinalPointReference and
 * outputs it wrapped as a GH_StructPropInsertPoint. It is meant to feed the insertion point of a
 * profile sweep. It is hidden from the toolbar.
 */
using System;
using Grasshopper.Kernel;
using ZenviNia.Ifc;
using ZenviNia.GH;
using Types = Grasshopper.Kernel.Types;

namespace ZenviNia
{
    public class baInsertPoint : GH_Component
    {
        public baInsertPoint() : base("InsertPoint", "InsertPoint", "Insert Point", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }

        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The optional integer defaults to 0 and is used as the raw enum value.
            int i = pManager.AddIntegerParameter("Ref", "R", "Reference of insert point as per .Net enumerator index", GH_ParamAccess.item, 0);
            pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Point", "Pt", "Insert Point to define loactaion of a StructProfile sweep", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Starting with 0 means an empty input yields value 0. GetData's result is not
            // checked.
            Types.GH_Integer gh_Int = new Types.GH_Integer(0);
            DA.GetData(0, ref gh_Int);
            // Values below 0 or above 10 return without setting the output, so downstream receives
            // nothing. For example, 11 gives no output, and 4 is cast to enum value 4.
            if (gh_Int.Value < 0|| gh_Int.Value > 10)
                return;
            DA.SetData(0, new GH_StructPropInsertPoint((IfcCardinalPointReference)gh_Int.Value));
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            return base.Write(writer);
        }
        /// <summary>
        /// Saved documents refer to the component by this Guid, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("6BA7F648-1CF4-44CA-A293-3A2D9008CD8F"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.Icon01; } }
    }
}
