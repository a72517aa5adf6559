using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;

namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Merges matching items based on comparison of input strings
    /// </summary>
    public class CreateTree : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the CreateTree class.
        /// </summary>
        public CreateTree() : base("Create Tree", "CreTree", "Create Grasshopper data tree based on input strings", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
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
            pManager.AddTextParameter("Tree Paths", "P", "Tree Paths", GH_ParamAccess.list);
            pManager.AddGenericParameter("Items", "I", "Input items to merge", GH_ParamAccess.list);
        }
        /// <summary>
        /// Registers the output parameters.
        /// </summary>
        /// <param name="pManager">The manager.</param>
        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Paths", "Paths", "Paths", GH_ParamAccess.list);
            pManager.AddGenericParameter("Trees", "Tre", "Trees", GH_ParamAccess.tree);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_String> targetPaths = new List<GH_String>();
            if (DA.GetDataList(0, targetPaths))
            {
                List<IGH_Goo> items = new List<IGH_Goo>();
                if (DA.GetDataList(1, items))
                {
                    // Paths and items are paired by index; extras on the longer list are ignored.
                    int count = Math.Min(targetPaths.Count, items.Count);
                    if (count == 0)
                        return;
                    List<string> treepaths = new List<string>();
                    // The first item seeds branch 0 so the loop can compare against the last used
                    // path.
                    treepaths.Add(targetPaths[0].Value);
                    List<List<IGH_Goo>> listOfItems = new List<List<IGH_Goo>>();
                    listOfItems.Add(new List<IGH_Goo>());
                    listOfItems[0].Add(items[0]);
                    int itemIndex = 0;
                    for (int i = 1; i < count; ++i)
                    {
                        string path = targetPaths[i].Value;
                        // Checking the last used path first avoids the linear search when
                        // consecutive items share a path, which is the common sorted case.
                        if (string.Compare(treepaths[itemIndex], path) == 0)
                            listOfItems[itemIndex].Add(items[i]);
                        else
                        {
                            bool found = false;
                            for (int j = 0; j < treepaths.Count; ++j)
                                if (string.Compare(treepaths[j], path) == 0)
                                {
                                    itemIndex = j;
                                    listOfItems[j].Add(items[i]);
                                    found = true;
                                    break;
                                }
                            if (!found)
                            {
                                // A new path gets the next branch index, so branch numbers follow
                                // first appearance, e.g. paths A,B,A give A on {0} and B on {1}.
                                itemIndex = treepaths.Count;
                                treepaths.Add(path);
                                listOfItems.Add(new List<IGH_Goo>());
                                listOfItems[itemIndex].Add(items[i]);
                            }
                        }
                    }
                    GH_Structure<IGH_Goo> tree = new GH_Structure<IGH_Goo>();
                    GH_Structure<GH_String> paths = new GH_Structure<GH_String>();
                    for (int i = 0; i < treepaths.Count; ++i)
                    {
                        // Each Paths branch holds the single text that named the matching Trees
                        // branch, linking the two outputs by branch index.
                        paths.Append(new GH_String(treepaths[i]), new GH_Path(i));
                        tree.AppendRange(listOfItems[i], new GH_Path(i));
                    }
                    DA.SetDataTree(0, paths);
                    DA.SetDataTree(1, tree);
                }
            }
        }
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{8BB96A56-0FEF-417B-8D20-7258461CB135}");
        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon04;
    }
}
