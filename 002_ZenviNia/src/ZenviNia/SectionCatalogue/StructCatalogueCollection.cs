using System.Collections.Generic;
using System.Linq;

namespace ZenviNia.SectionCatalogue
{
    public partial class StructCatalogueCollection
    {
        /// <summary>Dictionary of Catalogue items.</summary>
        internal SortedDictionary<string, StructRegCollection> RegionCollections { get { if (catalogues == null) { fillCatalogueCollection(); } return catalogues; } }
        internal void ResetCatalogue() { }
        /// <summary>Get titles of all regions in catalogue.</summary>
        public List<string> getRegionTitles()
        {
            // Loads the catalogue on first call, as the RegionCollections property also does.
            if (catalogues == null)
            {
                fillCatalogueCollection();
            }

            // Titles come back in the sorted order of the dictionary keys, which need not match
            // alphabetical order of the titles themselves.
            return catalogues.Values.Select(u => u.Title).ToList();
        }
    }
}
