using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using System;
using Grasshopper.Kernel.Types;

namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Maps paths based on given input strings
    /// </summary>
    public class DynamicPathMapper : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DynamicPathMapper class.
        /// </summary>
        public DynamicPathMapper() : base("Path Mapper", "Path Map", "Map Grasshopper data tree according to input string filter", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        /// <summary>
        /// Exposure for component if placed on ribbon bar
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Registers the input parameters.
        /// </summary>
        /// <param name="pManager">The manager.</param>
        protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Tree", "Tre", "Tree", GH_ParamAccess.tree);
           pManager.AddTextParameter("Find", "F", "Find string", GH_ParamAccess.item);
            pManager.AddTextParameter("Replace", "R", "String to replace with", GH_ParamAccess.item);
        }
        /// <summary>
        /// Registers the output parameters.
        /// </summary>
        /// <param name="pManager">The manager.</param>
        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Tree", "Tre", "Returned items", GH_ParamAccess.tree);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> structure;
            GH_Structure<IGH_Goo> result = new GH_Structure<IGH_Goo>();
            if (DA.GetDataTree(0, out structure))
            {
                string findStr = "";
                if (DA.GetData(1, ref findStr))
                {
                    string replaceStr = "";
                    if (DA.GetData(2, ref replaceStr))
                    {
                        // The find pattern is applied to each existing branch path and the replace
                        // pattern builds the new path.
                        GH_Lexer lex = new GH_Lexer(findStr);
                        GH_Lexer lex2 = new GH_Lexer(replaceStr);
                        // Items are written into result, so structure is left unchanged.
                        GH_Lexer.PerformLexicalReplace(lex, lex2, structure, result);
                        // Output is only set when all three inputs are present; otherwise the
                        // output stays empty.
                        DA.SetDataTree(0, result);
                    }
                }
            }
        }
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{1A234072-9CE7-4754-BF9E-D9E1A79C754F}");
        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon04;
    }
}
