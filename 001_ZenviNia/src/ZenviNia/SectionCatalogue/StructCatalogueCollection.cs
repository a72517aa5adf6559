/*
 * Builds the region dictionary on first use and lists each region's buv value in the dictionary's
 * key order.
 */
using System.Linq;
using System.Collections.Generic;

namespace ZenviNia.SectionCatalogue
{
    public partial class StructCatalogueCollection
    {
        internal void Reset() { }
        internal System.Collections.Generic.SortedDictionary<string, StructRegCollection> Regions
        {
            get
            {
                // fillCatalogueCollection is called only while bun is null; the getter then
                // returns bun as it stands.
                bool b = bun == null;
                if (b)
                {
                    fillCatalogueCollection();
                }
                return bun;
            }
        }
        public System.Collections.Generic.List<string> getRegionTitles()
        {
            var bun = Regions;
            var bup = bun.Values;
            // Yields one buv per region, ordered by the SortedDictionary's keys rather than by
            // insertion.
            var result = bup.Select(e => e.buv).ToList();
            return result;
        }
    }
}
