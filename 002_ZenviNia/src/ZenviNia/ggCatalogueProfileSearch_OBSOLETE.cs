/*
 * Grasshopper components that query the shared catalogue StructureModel.mCatalogue. Two of them
 * pass a region and a search term to bzy and wrap each result as a GH_StructProfile. The third
 * lists the catalogue's region titles. The hidden component always passes an empty region; the
 * visible search component lets the user supply one and defaults to an empty string. The component
 * descriptions are built from the catalogue's TITLE, so the catalogue must exist when a component
 * is constructed.
 */
using System;
using Grasshopper.Kernel;
using ZenviNia.Structure;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using System.Drawing;
using ZenviNia.Ifc;

namespace ZenviNia
{
	/// <summary>
	/// Hidden search component with one input. It always calls bzy with an empty region string.
	/// </summary>
	public class ggCatalogueProfileSearch_OBSOLETE : ggGH_ProfileComponent
    {
        public ggCatalogueProfileSearch_OBSOLETE()
          : base("Sections search Catalogue", "CatProfSearch", "Search for Sections in " + StructureModel.mCatalogue.TITLE)
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Search", "Term", "Search term", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Result", "[,]", "The list of results returned", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string search = "";
            // With no search term the solve returns and the output stays empty.
            if (!DA.GetData(0, ref search))
                return;

            // Each bzy result is wrapped one-to-one, so the output list has the same length and
            // order as the results.
            DA.SetDataList(0, StructureModel.mCatalogue.bzy("", search).ConvertAll(x => new GH_StructProfile(x)));
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("E9EFF23F-C8F7-47A8-A7CA-EB80656076CD"); }
        }

        protected override Bitmap Icon
        {
            get
            {
                return ZenviNia.Properties.Resources.Icon07;
            }
        }
    }

    /// <summary>
    /// Visible search component. Its inputs are region (index 0, optional) and search term (index
    /// 1, required).
    /// </summary>
    public class ggCatalogueProfileSearch : ggGH_ProfileComponent
    {
        public ggCatalogueProfileSearch()
          : base("Search Catalogue", "CatProfSearch", "Search for profiles in " + StructureModel.mCatalogue.TITLE)
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The region parameter's index is captured here so it can be marked optional after the
            // search input is added.
            int i = pManager.AddTextParameter("Region", "Reg", "The Region used to search for profiles." + Environment.NewLine + "Passing an empty string use all the regions", GH_ParamAccess.item);
            pManager.AddTextParameter("Search", "Term", "Search term.", GH_ParamAccess.item);
            pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Result", "[,]", "The list of results returned", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string search = "";
            string region = "" ;
            // The search term is read first because it is required; without it nothing is output.
            if (!DA.GetData(1, ref search))
                return;
            // An unconnected region becomes an empty string, which is the same value the hidden
            // component passes. The input description states this covers all regions.
            if(!DA.GetData(0, ref region))
                region = "";
            DA.SetDataList(0, StructureModel.mCatalogue.bzy(region, search).ConvertAll(x => new GH_StructProfile(x)));
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("41C5B208-44ED-481C-8DE3-358CE7951D35"); }
        }

        protected override Bitmap Icon
        {
            get
            {
                return ZenviNia.Properties.Resources.Icon07;
            }
        }
    }

    /// <summary>
    /// Component with no inputs that outputs the region titles, which can feed the Region input of
    /// the search component.
    /// </summary>
    public class ggCatalogueProfileCatalogRegionTitles : ggGH_ProfileComponent
    {
        public ggCatalogueProfileCatalogRegionTitles()
          : base("Catalogue Regions", "RegionTitles", "All Region in catalogue")
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Region", "Reg", "All Regions", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The list is passed through unchanged, so an empty catalogue gives an empty output
            // list.
            DA.SetDataList(0, StructureModel.mCatalogue.getRegionTitles());
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("E9C36134-96D3-4905-B4B7-E1B380FB9CB9"); }
        }

        protected override Bitmap Icon
        {
            get
            {
                return ZenviNia.Properties.Resources.Icon07;
            }
        }
    }
}
