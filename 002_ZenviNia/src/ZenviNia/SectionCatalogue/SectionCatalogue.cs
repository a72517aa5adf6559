/*
 * Keeps a two-level catalogue of structural cross-sections: StructRegCollection holds
 * StructPropCollection categories keyed by title, and each category holds section properties keyed
 * by section title. Lookups work from the outer collection down through each category. They can
 * match an exact or case-insensitive name, a regex, a name normalised against the category
 * abbreviation, or the nearest depth and width within a tolerance. The same hierarchy builds
 * WinForms menus, with one submenu per category and one item per section, all sharing one click
 * handler. It also exports every section to an IFC database as a profile carrying a classification
 * reference and a mechanical property set.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZenviNia.Structure.Props;
using System.Windows.Forms;
using System;
using ZenviNia.Ifc;

namespace ZenviNia.SectionCatalogue
{
    public class StructRegCollection
    {
        public string mStrTitle;
        public string Title => mStrTitle;
        public override string ToString()
        {
            return mStrTitle;
        }
        public int currIndex = 0;
        public SortedDictionary<string, StructPropCollection> profileList = new SortedDictionary<string, StructPropCollection>();
        public StructRegCollection(string Denom) => mStrTitle = Denom;

        internal bool AddProfile(StructPropCollection p)
        {
            // The dictionary is keyed by title, so a second profile with the same title replaces
            // the first; the result is always true.
            profileList[p.mStrTitle] = p;
            return true;
        }
        internal StructPropCollection FindProfile(string profileName)
        {
            // A linear scan is used because the dictionary's own key lookup is case-sensitive,
            // while this comparison ignores case; a null or empty name returns null without
            // scanning.
            if (string.IsNullOrEmpty(profileName))
                return null;
            foreach (StructPropCollection prop in profileList.Values)
                if (string.Compare(prop.mStrTitle, profileName, true) == 0)
                    return prop;
            return null;
        }

        internal List<StructBaseProperties> MatchProperties(Regex re)
        {
            // Results come in category title order and, within each category, in section title
            // order, because both levels are sorted dictionaries.
            List<StructBaseProperties> result = new List<StructBaseProperties>();
            foreach (StructPropCollection p in profileList.Values)
                result.AddRange(p.MatchSections(re));
            return result;
        }
 
        internal StructBaseProperties FindSection(string profileType, string profileName)
        {
            string p = profileName;
            string d = profileType;
            // Any type starting with "IfcRd_" collapses to exactly "IfcRd_" so that it can equal a
            // category abbreviation below.
            if (d.StartsWith("IfcRd_", StringComparison.InvariantCultureIgnoreCase))
                d = "IfcRd_";
            if (string.Compare(d, "steel", true) == 0)
                p = p.Replace("cantTO", "");
            if (string.Compare(d, "IfcRd_", true) == 0)
            {
                p = p.Replace("cantTO", "");
                p = p.Replace("StR", "");
                p = p.Replace("Rd", "");
            }
            foreach (StructPropCollection cat in profileList.Values)
            {
                // An empty type matches every category, which the RHS fallback below relies on.
                if (string.Compare(cat.abrev, d, true) == 0 || string.IsNullOrEmpty(d))
                {
                    StructBaseProperties end = null;
                    if (cat.mSectLib.TryGetValue(p, out end))
                        return end;
                    // The replacements change p cumulatively and the change carries into later
                    // categories: for "StR200" the tries are "StR200", then "Rd200", then "StR200"
                    // again.
                    p = p.Replace("StR", "Rd");
                    if (cat.mSectLib.TryGetValue(p, out end))
                        return end;
                    p = p.Replace("Rd", "StR");
                    if (cat.mSectLib.TryGetValue(p, out end))
                        return end;
                }
            }
            // The RHS fallback reruns the search across all categories with the prefix removed and
            // a suffix added, e.g. "RHS100x50" becomes FindSection("", "100x50x3.5"); it cannot
            // recurse again because the inner type is empty.
            if (string.Compare("RHS", profileType, true) == 0 && profileName.StartsWith("RHS"))
                return FindSection("", profileName.Substring(3) + "x3.5");
            return null;
        }

        /// <summary>
        /// The first category that returns a non-empty name wins; "" means a null query or no
        /// section within tolerance.
        /// </summary>
        internal string FindMatchingName(StructIProperties prop, double tol)
        {
            if (prop == null)
                return "";
            foreach (StructPropCollection col in profileList.Values)
            {
                string s = col.FindNearbySection(prop, tol);
                if (s != "")
                    return s;
            }
            return "";
        }
        /// <summary>
        /// BuildMenu creates a new item, whereas PopulateMenu refills an existing one after
        /// clearing its old children; both nest one submenu per category.
        /// </summary>
        internal ToolStripMenuItem BuildMenu(EventHandler handler)
        {
            ToolStripMenuItem tsmi = new ToolStripMenuItem(mStrTitle);
            List<ToolStripMenuItem> child = new List<ToolStripMenuItem>();
            foreach (StructPropCollection prop in profileList.Values)
                child.Add(prop.BuildMenuItem(handler));
            tsmi.DropDownItems.AddRange(child.ToArray());
            return tsmi;
        }
        internal void PopulateMenu(ToolStripMenuItem tsmi, EventHandler handler)
        {
            tsmi.Text = mStrTitle;
            tsmi.DropDownItems.Clear();
            List<ToolStripMenuItem> child = new List<ToolStripMenuItem>();
            foreach (StructPropCollection prop in profileList.Values)
                child.Add(prop.BuildMenuItem(handler));
            tsmi.DropDownItems.AddRange(child.ToArray());
            return;
        }

        /// <summary>
        /// Every category writes its sections using this collection's title as the classification
        /// name.
        /// </summary>
        internal void WriteToDatabase(IfcProjectLibrary lib, double eps)
        {
            foreach (StructPropCollection p in profileList.Values)
                p.WriteProfiles(lib.Database, mStrTitle, eps);
        }
    }
    /// <summary>
    /// abrev is both compared with profile types in FindSection and stamped onto each added section
    /// as its catalogue group.
    /// </summary>
    public class StructPropCollection
    {
        public string mStrTitle;
        public string abrev;
        public override string ToString()
        {
            return mStrTitle;
        }
        public int currIndex = 0;
        public SortedDictionary<string, StructBaseProperties> mSectLib = new SortedDictionary<string, StructBaseProperties>();
        internal StructPropCollection(string t, string a)
        {
            mStrTitle = t;
            abrev = a;
        }
        internal bool AddSection(StructBaseProperties prop)
        {
            // The group is set before keying; a section with an existing title replaces the
            // earlier one.
            prop.CatagogueGroup = abrev;
            mSectLib[prop.Title] = prop;
            return true;
        }
        internal List<StructBaseProperties> MatchSections(Regex re)
        {
            List<StructBaseProperties> results = new List<StructBaseProperties>();
            foreach (StructBaseProperties p in mSectLib.Values)
            {
                if (re.IsMatch(p.Title))
                    results.Add(p);
            }
            return results;
        }
        internal StructBaseProperties GetSection(string name)
        {
            StructBaseProperties s;
            if (mSectLib.TryGetValue(name, out s))
                return s;
            return null;
        }
        /// <summary>
        /// A section matches when its depth and width are each strictly within tol of the query;
        /// the first match in scan order is returned.
        /// </summary>
        internal string FindNearbySection(StructIProperties ip, double tol)
        {
            if (ip == null || mSectLib.Count == 0)
                return "";
            {
                // Only the first section is checked for I-section properties; any later section
                // that is not one is skipped in the loops below.
                List<StructBaseProperties> vals = System.Linq.Enumerable.ToList(mSectLib.Values);
                StructIProperties v = vals[0] as StructIProperties;
                if (v != null)
                {
                    // Scan direction depends on the first section in title order: if the first
                    // section's depth is 100 and the query depth is 40, then 80 < 100 and the scan
                    // runs from the last section backwards. Direction only matters when several
                    // sections fall within tolerance, because titles, not depths, set the order.
                    if (2 * ip.Depth < v.Depth)
                        for (int i = (vals.Count - 1); i >= 0; --i)
                        {
                            v = vals[i] as StructIProperties;
                            if (v == null)
                                continue;
                            double dh = v.Depth - ip.Depth;
                            if (dh < tol && dh > -tol)
                                if (Math.Abs(v.Width - ip.Width) < tol)
                                    return v.Title;
                        }
                    else
                        for (int i = 0; i < vals.Count; ++i)
                        {
                            v = vals[i] as StructIProperties;
                            if (v == null)
                                continue;
                            double dh = v.Depth - ip.Depth;
                            if (dh < tol && dh > -tol)
                                if (Math.Abs(v.Width - ip.Width) < tol)
                                    return v.Title;
                        }
                }
                // "" is returned when the first section is not an I-section or nothing is within
                // tolerance.
                return "";
            }
        }
        internal ToolStripMenuItem BuildMenuItem(EventHandler handler)
        {
            ToolStripMenuItem tsmi = new ToolStripMenuItem(mStrTitle);
            List<ToolStripMenuItem> child = new List<ToolStripMenuItem>(mSectLib.Count);
            foreach (StructBaseProperties prop in mSectLib.Values)
                child.Add(new ToolStripMenuItem(prop.Title, null, handler));
            tsmi.DropDownItems.AddRange(child.ToArray());
            return tsmi;
        }
        internal void PopulateMenuItems(ToolStripMenuItem tsmi, EventHandler handler)
        {
            tsmi.Text = mStrTitle;
            tsmi.DropDownItems.Clear();
            List<ToolStripMenuItem> child = new List<ToolStripMenuItem>();
            foreach (StructBaseProperties prop in mSectLib.Values)
                child.Add(new ToolStripMenuItem(prop.Title, null, handler));
            tsmi.DropDownItems.AddRange(child.ToArray());
            return;
        }

        /// <summary>
        /// Each section is built into an IFC profile; sections that yield no profile are skipped
        /// and get neither a classification reference nor a property set.
        /// </summary>
        internal void WriteProfiles(DatabaseIfc m, string classReference, double epsilon)
        {
            foreach (StructBaseProperties s in mSectLib.Values)
            {
                IfcProfileDef def = s.BuildIfcProfile(m, s.Title, epsilon, new List<int>());
                if (def == null)
                    continue;
                // The classification reference links the profile to the section title, the
                // caller's class name and this category's abbreviation.
                new IfcExternalReferenceRelationship(new IfcClassificationReference(m) { Identification = s.Title, Name = classReference, Sort = abrev },def);
                Pset_ProfileMechanical sm = new Pset_ProfileMechanical(def);
                // Only positive values are written, so zero or negative properties stay unset in
                // the property set rather than being stored as zero.
                if (s.weight > 0)
                    sm.MassPerLength = s.weight;
                if (s.CrossSectionArea > 0)
                    sm.CrossSectionArea = s.CrossSectionArea;
                if (s.MomentOfInertiaY > 0)
                    sm.MomentOfInertiaY = s.MomentOfInertiaY;
                if (s.MomentOfInertiaZ > 0)
                    sm.MomentOfInertiaZ = s.MomentOfInertiaZ;
                if (s.TorsionalConstantX > 0)
                    sm.TorsionalConstantX = s.TorsionalConstantX;
                if (s.ShearDeformationAreaY > 0)
                    sm.ShearAreaY = s.ShearDeformationAreaY;
                if (s.ShearDeformationAreaZ > 0)
                    sm.ShearAreaZ = s.ShearDeformationAreaZ;
            }
        }
    }
}
