/*
 * Builds the section catalogue lazily: the first read of RegionCollections, or a call to
 * getRegionTitles or bzy, fills the shared catalogues dictionary. Filling reads the CSV embedded
 * in the assembly, then the catalogue files. Data is nested three levels deep: region title, then
 * family (StructPropCollection), then individual sections. The short-named members are aliases
 * that call the same lookups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using ZenviNia.Structure.Props;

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
            // Fill on first use, so an empty catalogue is never returned before loading.
            if (catalogues == null)
            {
                fillCatalogueCollection();
            }

            // Titles come back in the dictionary's sorted key order.
            return catalogues.Values.Select(u => u.Title).ToList();
        }

        // Other names the callers use for the members above and in StructCatalogueCollection.FilesAndLookup.cs.
        internal string TITLE => StringTable.Get(nameof(TITLE));
        internal static readonly string id = StringTable.Get(nameof(id)), ie = StringTable.Get(nameof(ie));
        internal SortedDictionary<string, StructRegCollection> collectionList => RegionCollections;
        /// <summary>
        /// Each read builds a new list, so adding to or removing from it leaves the catalogue
        /// unchanged.
        /// </summary>
        internal List<StructRegCollection> list => RegionCollections.Values.ToList();
        internal StructRegCollection searchTitle(string title) => GetRegCollection(title);
        internal StructBaseProperties searchSection(string title) => FindSectionProperties(title);
        internal StructBaseProperties bzz(string title) => FindSectionProperties(title);
        /// <summary>
        /// Unlike the other aliases, this one forces the fill itself before searching.
        /// </summary>
        internal List<StructBaseProperties> bzy(string region, string pattern) { if (catalogues == null) fillCatalogueCollection(); return FindPropertiesByPattern(region, pattern); }
        internal void addMenu(ToolStripMenuItem it, EventHandler evh) => AddMenuItems(it, evh);

        /// <summary>The region holding a section of this title, or null.</summary>
        internal StructRegCollection GetRegion(string sectionTitle)
        {
            // Reading RegionCollections triggers the fill. The first region in key order whose
            // families contain the title wins.
            foreach (StructRegCollection reg in RegionCollections.Values)
                foreach (StructPropCollection spc in reg.profileList.Values)
                    if (spc.mSectLib.ContainsKey(sectionTitle))
                        return reg;
            return null;
        }

        internal const string StandardSectionsResource = "ZenviNia.SectionCatalogue.Sections.csv";

        /// <summary>
        /// Loads the standard sections that ship inside the plug-in, then the user's own catalogue
        /// files (*.ifc, *.3dm) from the profile folder, which replace a shipped region of the same
        /// title.
        /// </summary>
        private void fillCatalogueCollection()
        {
            // Always starts from a new dictionary. Shipped data goes in first so that files loaded
            // afterwards can replace regions with the same title.
            catalogues = new SortedDictionary<string, StructRegCollection>();
            using (Stream s = typeof(StructCatalogueCollection).Assembly.GetManifestResourceStream(StandardSectionsResource))
            {
                // A missing resource only prints a message, and the catalogue files are still
                // loaded.
                if (s != null)
                {
                    using (StreamReader sr = new StreamReader(s))
                        ReadStandardSections(sr);
                }
                else
                    valleBex.printMessage("Section catalogue data not found: " + StandardSectionsResource);
            }
            LoadCatalogueFiles("");
        }

        /// <summary>
        /// Reads lines "Region;Family;Abbrev;Shape;Unit;Designation;dimensions...;mass" (see the data
        /// file's header). Dimensions are given in mm or inches and stored in metres; the mass is
        /// stored in kg/m.
        /// </summary>
        internal void ReadStandardSections(TextReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with '#' are skipped.
                if (line.Length == 0 || line[0] == '#')
                    continue;
                string[] f = line.Split(';');
                // Six text fields plus at least one dimension and the mass make eight. Shorter
                // rows are ignored.
                if (f.Length < 8)
                    continue;
                // Only "in" (any case) selects inches; every other unit text is treated as
                // millimetres.
                bool inch = string.Compare(f[4], "in", true) == 0;
                double unit = inch ? 0.0254 : 0.001;
                // Every field from index 6 onwards is parsed. A non-numeric value throws and stops
                // the whole read.
                double[] v = f.Skip(6).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                // The last value is the mass, so it is dropped here. For example, with inches,
                // dimensions 10 and 0.5 become 0.254 and 0.0127.
                double[] d = v.Take(v.Length - 1).Select(x => x * unit).ToArray();
                string name = f[5];
                StructBaseProperties prop = null;
                switch (f[3].ToUpperInvariant())
                {
                    case "I":
                        // Shapes need five or six dimensions. A row with fewer makes the d[]
                        // indexing throw.
                        prop = new StructIProperties(name, d[0], d[1], d[2], d[3], d[4]) { SectionType = StructPropSec.TYPE.ROLLED };
                        break;
                    case "C":
                        prop = new StructChannelProperties(name, d[0], d[1], d[2], d[3], d[4], d[5]);
                        break;
                    case "L":
                        prop = new StructAngleProperties(name, d[0], d[1], d[2], d[2], d[3], d[4]);
                        break;
                    case "CHS":
                        prop = new StructCHSProperties(name, d[0], d[1]);
                        break;
                    case "RHS":
                        prop = new StructRHSProperties(name, d[0], d[1], d[2], d[2], d[3], d[4]);
                        break;
                }
                // Unrecognised shape codes are skipped silently.
                if (prop == null)
                    continue;
                // The mass is taken from the last field and multiplied by the fixed factor only
                // for inch rows.
                prop.weight = v[v.Length - 1] * (inch ? 1.48816394 : 1);
                prop.mIsCatalogue = true;
                StructRegCollection reg;
                // A region is created by the first row that names it and reused by later rows.
                if (!catalogues.TryGetValue(f[0], out reg))
                {
                    reg = new StructRegCollection(f[0]);
                    catalogues[f[0]] = reg;
                }
                // A family is looked up by name, so only its first row sets the abbreviation.
                StructPropCollection spc = reg.FindProfile(f[1]);
                if (spc == null)
                {
                    spc = new StructPropCollection(f[1], f[2]);
                    reg.AddProfile(spc);
                }
                spc.AddSection(prop);
            }
        }
    }
}
