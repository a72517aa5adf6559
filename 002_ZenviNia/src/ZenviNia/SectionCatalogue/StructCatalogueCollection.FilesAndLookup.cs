/*
 * Builds and queries an in-memory set of steel section catalogues, keyed by title in the sorted
 * `catalogues` dictionary. LoadCatalogueFiles fills it from a folder of IFC files and Rhino 3dm
 * files. GetRegCollection, LookupProperties and FindMatchingName fill it lazily through
 * fillCatalogueCollection when it is still null. FindSectionProperties turns a shorthand section
 * name into a catalogue name plus a section type, then calls LookupProperties. LookupProperties
 * searches every catalogue and falls back to alternate names or to sections parsed from the title
 * text. WriteCatalogueFiles writes each region collection out as one IFC project library file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using ZenviNia.Ifc;
using ZenviNia.Structure.Props;
using ZenviNia.STEP;

using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using ZenviNia.SolviFen;

namespace ZenviNia.SectionCatalogue
{

    public partial class StructCatalogueCollection
    {
        /// <summary>
        /// FindMatchingName turns a value into a catalogue key by replacing underscores with
        /// spaces, so ASIC_Metric looks up "ASIC Metric". All searches every catalogue, and None
        /// always yields an empty string.
        /// </summary>
        public enum Region { All, None, ASIC_Imperial, ASIC_Metric, British, EuroProfile, Ruggan, Finland }

        /// <summary>
        /// Returns a fixed Profiles subfolder under the roaming application-data folder.
        /// LoadCatalogueFiles uses it when no path is given.
        /// </summary>
        public static string getUserProfDir() { string str = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "bullant Platform", "Profiles");  return str; }

        /// <summary>
        /// Returns false only when the folder is missing; otherwise it returns true even if no file
        /// loaded. An IFC or 3dm catalogue whose title is already present replaces the existing
        /// entry.
        /// </summary>
        internal bool LoadCatalogueFiles(string path)
        {
            string rootDir = (string.IsNullOrEmpty(path) ? getUserProfDir() : path);
            if (!Directory.Exists(rootDir))
                return false;
            DirectoryInfo dirInfo = new DirectoryInfo(rootDir);
            // All IFC files are read before the 3dm files, so a 3dm catalogue with the same title
            // wins.
            FileInfo[] dirFiles = dirInfo.GetFiles("*.ifc");

			foreach(FileInfo fi in dirFiles)
            {
                string fname = System.IO.Path.Combine(rootDir, fi.Name);
                string sort = System.IO.Path.GetFileNameWithoutExtension(fi.Name);
                try
                {
                    // The try covers each IFC file on its own, so an exception abandons only that
                    // file and the loop moves on to the next.
                    DatabaseIfc db = new DatabaseIfc(fname);

					IfcProjectLibrary ifcProj = db.Context as IfcProjectLibrary;
					StructRegCollection newReg = null;
					string title = fi.Name;
					bool isGeometry = false;

					List<IfcElementType> allTypes = new List<IfcElementType>();
					// Collects the element types declared by the project library. When the context
					// is not a project library or declares none, this branch is skipped and only
					// the loose profile definitions below are read.
					if (ifcProj != null) allTypes.AddRange(ifcProj.Declares.SelectMany(x => x.RelatedDefinitions).OfType<IfcElementType>());
					if (allTypes.Count > 0)
					{
						// This registry is keyed by the project library's name, not by the file
						// name.
						newReg = new StructRegCollection(ifcProj.Name);
						catalogues[newReg.mStrTitle] = newReg;

						foreach (IfcRelDeclares rel in ifcProj.Declares)
						{
							foreach (IfcElementType et in rel.RelatedDefinitions.OfType<IfcElementType>())
							{
								// A type with nested types becomes a group named after the parent
								// type. Each nested type that carries a material profile adds one
								// section to that group.
								if (et.IsNestedBy.Count() > 0)
								{
									foreach (IfcRelNests nest in et.IsNestedBy)
									{
										StructPropCollection characteristic = newReg.FindProfile(et.Name);
										if (characteristic == null)
										{
											characteristic = new StructPropCollection(et.Name, "");
											newReg.AddProfile(characteristic);
										}
										foreach (IfcElementType et1 in nest.RelatedObjects.OfType<IfcElementType>())
										{
											IfcMaterialProfile mpSide = et1.MaterialSelect as IfcMaterialProfile;
											if(mpSide != null)
											{
												// isGeometry is set as soon as a material profile is
												// seen, even if FromIfcProfile then returns null.
												// This alone decides whether the loose-profile scan
												// below is skipped.
												isGeometry = true;
												IfcProfileDef profDef = mpSide.Profile;
												StructBaseProperties spp = StructBaseProperties.FromIfcProfile(profDef);
												if (spp != null)
												{ 
													spp.mIsCatalogue = true;
													characteristic.AddSection(spp);
												}
											}
										}
									}
								}
								else
								{
									// An un-nested type's profile goes into a single group named
									// after the project library itself.
									IfcMaterialProfile mp = et.MaterialSelect as IfcMaterialProfile;
									if (mp != null)
									{
										isGeometry = true;
										IfcProfileDef profDef = mp.Profile;
										StructBaseProperties spp = StructBaseProperties.FromIfcProfile(profDef);
										if (spp != null)
										{
											StructPropCollection characteristic = newReg.FindProfile(ifcProj.Name);
											if(characteristic == null)
											{
												characteristic = new StructPropCollection(ifcProj.Name, "");
												newReg.AddProfile(characteristic);	
											}
											spp.mIsCatalogue = true;
											characteristic.AddSection(spp);
										}
									}
								}
							}
						}
					}
					// Files already read through declared types are finished here, so their
					// profile definitions are not read a second time.
					if(isGeometry)
					{
						continue;
					}
					// Each profile definition in the file is placed by its first external
					// reference. The reference name gives the catalogue title. A classification
					// reference's Sort gives the group; otherwise the name of the reference's own
					// first external reference does. With no references, a file "Metric.ifc" puts
					// every profile in catalogue "Metric", group "Metric".
					List<IfcProfileDef> ifcProfDefs = db.OfType<IfcProfileDef>().ToList();
					foreach (IfcProfileDef pd in ifcProfDefs)
					{
						title = sort;
						string character = sort;
						if (pd.HasExternalReference.Count > 0)
						{
							IfcExternalReference er = pd.HasExternalReference.First().RelatingReference;
							if (er != null)
							{
								title = er.Name;
								IfcClassificationReference cr = er as IfcClassificationReference;
								if (cr != null)
									character = cr.Sort;
								else if (er.HasExternalReference.Count > 0)
								{
									IfcExternalReference gr = er.HasExternalReference.First().RelatingReference;
									if (gr != null)
										character = gr.Name;
								}

							}
						}
						// Existing catalogues are reused here, so several files or references can
						// add to the same catalogue title.
						if (!catalogues.TryGetValue(title, out newReg))
						{
							newReg = new StructRegCollection(title);
							catalogues[title] = newReg;
						}
						StructPropCollection spc = newReg.FindProfile(character);
						if (spc == null)
						{
							spc = new StructPropCollection(character, "");
							newReg.profileList[character] = spc;
						}
						StructBaseProperties profile = StructBaseProperties.FromIfcProfile(pd);
						if (profile != null)
						{
							profile.mIsCatalogue = true;
							spc.AddSection(profile);
						}
					}
                }
                catch(Exception)
                {
                    
                }
            }
            dirFiles = dirInfo.GetFiles("*.3dm");
			foreach(FileInfo fi in dirFiles)
            {
                // Strips the four-character ".3dm" extension, so "Steel.3dm" gives the title
                // "Steel".
                string titl = fi.Name.Substring(0, fi.Name.Length - 4);
                string fname = System.IO.Path.Combine(rootDir, fi.Name);

                File3dm model = File3dm.Read(fname);
                if (model == null)
                    continue;

                // Geometry is scaled to metres. A model in millimetres gives a scale of 0.001, so
                // a 200 mm flange becomes 0.2.
                double scale = RhinoMath.UnitScale(model.Settings.ModelUnitSystem, UnitSystem.Meters);
                double globaltol = model.Settings.ModelAbsoluteTolerance * 2.1 * scale;
                Transform xform = Transform.Scale(Plane.WorldXY, scale, scale, scale);

                StructRegCollection newReg = new StructRegCollection(titl);
                // pln is shared across all objects in the file and is overwritten by each
                // successful TryGetPlane.
                Plane pln = Plane.Unset;
                foreach (File3dmObject o in model.Objects)
                {
                    // Each object's layer name is the group name within this file's catalogue.
                    string layerName = model.Layers[o.Attributes.LayerIndex].Name;
                    // Find or create the section
                    StructPropCollection spc = newReg.FindProfile(layerName);
                    if (spc == null)
                    {
                        // Only the new group's name and description get W_SHAPE rewritten as
                        // WSHAPE. The lookup above still uses the raw layer name.
                        string str = layerName.Replace("W_SHAPE", "WSHAPE");
                        spc = new StructPropCollection(str, str);
                        newReg.AddProfile(spc);
                    }

                    // Underscores become spaces and percent signs become hyphens, so an object
                    // named "W10_33%5" is labelled "W10 33-5".
                    string label = o.Attributes.Name.Replace('_', ' ');
                    label = label.Replace('%', '-');

                    if (label == "")
                    {
                        valleBex.printMessage("Empty label: " + layerName + " in file " + titl + ". Ignoring object");
                        continue;
                    }

                    Curve curve = o.Geometry as Curve;
                    if(curve != null)
                    {
                        // The curve is duplicated so that the transforms below do not alter the
                        // model that was read.
                        curve = curve.DuplicateCurve();
                        if (!curve.IsPlanar())
                        {
                            valleBex.printMessage("Curve " + label + " not planar in file " + fi.Name + " Ignoring curve");
                            continue;
                        }
                        if (curve.TryGetPlane(out pln))
                        {
                            // IsParallelTo returns 1 or -1 for parallel or antiparallel, so a
                            // curve lying in a plane normal to world Z is re-based between the
                            // world XY and YZ frames. A curve in any other plane is left as drawn.
                            if(pln.ZAxis.IsParallelTo(Vector3d.ZAxis) != 0)
                                curve.Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY));
                        }
                        curve.Transform(xform);
                        StructUserCurveProperties prop = new StructUserCurveProperties(label, new List<Curve>() { curve });
                        if (prop != null)
                            spc.AddSection(prop);
                        continue;
                    }
                    Brep brep = o.Geometry as Brep;
                    if(brep != null)
                    {
                        brep = brep.DuplicateBrep();
                        brep.Transform(xform);
                        // A brep contributes its border curves as one section. Planarity and
                        // orientation are judged on the first border only, and the chosen
                        // re-basing is applied to every border.
                        List<Curve> crvJoin = SolviFen.SolviFen.duplicateBrepBorders(brep);
                        if(crvJoin != null)
                        {
                            Curve c1 = crvJoin[0];
                            if (!c1.IsPlanar())
                            {
                                valleBex.printMessage("Curve " + label + " not planar in file " + fi.Name + " Ignoring curve");
                                continue;
                            }

                            if (c1.TryGetPlane(out pln))
                            {
                                if(pln.ZAxis.IsParallelTo(Vector3d.ZAxis) != 0)
                                {
                                    for(int i = 0; i < crvJoin.Count; i++)
                                        crvJoin[i].Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY));
                                }
                            }
                            StructUserCurveProperties prop = new StructUserCurveProperties(label, crvJoin);
                            if (prop != null)
                                spc.AddSection(prop);
                        }
                        continue;
                    }

                }
                // A 3dm catalogue is registered only if at least one object created a group.
                if (newReg.profileList.Count > 0)
                    catalogues[newReg.mStrTitle] = newReg;
            }
            return true;
        }
        /// <summary>
        /// Null until filled, either by LoadCatalogueFiles or lazily through
        /// fillCatalogueCollection. Its sorted key order decides which catalogue wins when several
        /// hold a matching section.
        /// </summary>
        private SortedDictionary<string, StructRegCollection> catalogues = null;
        /// <summary>
        /// Tries the title as given, then once more with every " - " replaced by " to ", so "100 -
        /// 200" is retried as "100 to 200". The replacement cannot create a new " - ", so there are
        /// at most two lookups. An empty or null title returns null.
        /// </summary>
        internal StructRegCollection GetRegCollection(string src)
        {
            if(!string.IsNullOrEmpty(src))
            {
                bool emptySource = false;
                while (!emptySource)
                {
                    emptySource = true;
                    if (catalogues == null)
                        fillCatalogueCollection();

                    StructRegCollection reg = null;
                    if (catalogues.TryGetValue(src, out reg))
                        return reg;
                    if (src.Contains(" - "))
                    {
                        src = src.Replace(" - ", " to ");
                        emptySource = false;
                    }
                }

            }
            return null;
        }
        /// <summary>
        /// The user pattern is turned into a regex by valleBex.RegexPattern and matched without
        /// regard to case. An empty source gathers matches from every catalogue, while a named
        /// source that is absent throws.
        /// </summary>
        internal List<StructBaseProperties> FindPropertiesByPattern(string src, string strRegexMatch)
        {
            string strRegex = valleBex.RegexPattern(strRegexMatch);
            Regex regExp = new Regex(strRegex, RegexOptions.IgnoreCase);
            List<StructBaseProperties> ret = new List<StructBaseProperties>();
            if(string.IsNullOrEmpty(src))
            {
                foreach (StructRegCollection reg in catalogues.Values)
                    ret.AddRange(reg.MatchProperties(regExp));
            }
            else
            {
                StructRegCollection reg;
                if (!catalogues.TryGetValue(src, out reg))
                    throw new Exception("Cannot locate catalogue: " + src);

                ret.AddRange(reg.MatchProperties(regExp));
            }
            return ret;
        }
        /// <summary>
        /// Titles shorter than two characters return null. This guarantees src[1] exists for the
        /// "U" plus digit test below.
        /// </summary>
        internal StructBaseProperties FindSectionProperties(string title)
        {
            int pos = 0;

            if (title == "")
                return null;
            if (title.Length < 2)
                return null;

            string src = title;

            // A standard suffix is moved to the front, so "200UB25-ASIC" becomes "ASIC-200UB25". A
            // leading U followed by a digit becomes UKB-, so "U305" becomes "UKB-305". "MTS100x5"
            // becomes "MTTS-100x5-SHS".
            if (src.EndsWith("-ASIC"))
                src = "ASIC-" + src.Substring(0, src.Length - 5);
            else if (src.EndsWith("-BS"))
                src = "BS-" + src.Substring(0, src.Length - 3);
            else if (src.EndsWith("-NZS"))
                src = "NZS-" + src.Substring(0, src.Length - 4);
            else if (src[0] == 'U' && char.IsDigit(src[1]))
                src = "UKB-" + src.Substring(1);
            else if (src.StartsWith("MTS"))
                src = "MTTS-" + src.Substring(3) + "-SHS";
            else if (src.StartsWith("MRS"))
                src = "MTTS-" + src.Substring(3) + "-RHS";
            else if (src.StartsWith("MCHS"))
                src = "MTTS-" + src.Substring(4) + "-CHS";

            string type = "";
            if (src.StartsWith("PFC"))
                type = "PFC";
            else if (src.StartsWith("WB"))
                type = "WB";
            else {
	            // The type is the text between the leading digits and the next digit. For
	            // "200UB25", pos skips "200" to 3, end stops at the "2" at index 5, and the type
	            // is "UB". A name of digits only yields an empty type.
	            if (Char.IsDigit(src[0]))
	            {
		            pos = 1;
		            while (char.IsDigit(src[pos]))
		            {
			            pos++;
			            if (pos == src.Length)
				            break;
		            }
	            }

	            int end = pos;
	            for (; end < src.Length; end++)
		            if (char.IsDigit(src[end]))
			            break;
	            type = src.Substring(pos, end - pos);
            }
            if (src.StartsWith("FTA"))
            {
                StructBaseProperties b = LookupProperties("FTA-" + type, src);
                if(b != null)
                    return b;
            }
            // Names starting with FTA also reach this check, after the FTA lookup fails. "FT50" is
            // searched under source "FT" as "FT50FT".
            if (src.StartsWith("FT")) {
	            StructBaseProperties b = LookupProperties("FT", $"FT{src.Substring(2)}FT");
	            if (b != null)
		            return b;
            }
            try
            {

                StructBaseProperties prof = LookupProperties(type, src);
                if (prof != null)
                {
                    // A successful lookup is retitled with the caller's original shorthand, not
                    // the rewritten name.
                    prof.Title = title;
                    return prof;
                }

                // This case is handled by recursing on "GRP", whose parsed type is "GRP" itself.
                if (String.Compare(src, "grp350-400", true) == 0)
                    return FindSectionProperties("GRP");

                // Generic PG, LG Sections
                if (src.StartsWith("PG") || src.StartsWith("LG") || src.StartsWith("LA") || src.StartsWith("PG"))
                {
                    string first = src.Substring(0, 2);
                    // The split is on 'x', so only names that break into exactly two
                    // parts are tried against the AS1594 plate catalogues.
                    string[] vals = src.Substring(2).Split("x".ToCharArray());
                    if (vals.Length == 2)
                    {
                        // "PG100x10" is tried as source "AS1594PG" with title "100PG10".
                        prof = LookupProperties("AS1594" + first, vals[0] + first + vals[1]);
                        if (prof != null)
                            return prof;
                    }
                }
                // As a last resort, the AS1594 prefix is tried with the parsed type. Any exception
                // thrown by these lookups is caught, and the method then returns null.
                prof = LookupProperties("AS1594" + type, src);
                if (prof != null)
                    return prof;
            }
            catch (Exception)
            {
            }

            return null;
        }
        /// <summary>
        /// The first catalogue in key order whose FindSection matches wins. Otherwise alternate
        /// names are tried, and finally a section is built from the title text itself.
        /// </summary>
        internal StructBaseProperties LookupProperties(string sort, string title)
        {
            // "BSA100" is redirected to source ASI as "ASI100". A title without the BSA prefix
            // instead loses its last three characters.
            if (sort == "BSA")
                return LookupProperties("ASI", "ASI" + (title.ToUpper().StartsWith("BSA") ? title.Substring(3) : title.Substring(0, title.Length - 3)));

            // Backslashes become forward slashes in both source and title, so "AISC\HSS" and
            // "AISC/HSS" look up alike.
            string source = sort.Replace('\\', '/');
            if (source == "AISC/CHSROUND")
                source = "AISC/HSS";
            string str1 = title.Replace('\\', '/');

            if (catalogues == null)
                fillCatalogueCollection();

            if (source == "AS/NZS")
            {
                #region AS/NZS Extra Fittings
                // An AS/NZS title that splits on 'x' into two parts is treated as a circular
                // hollow section; any other count is treated as a rectangular one.
                string[] vals = title.Split("x".ToCharArray());
                if (vals != null)
                {
                    if (vals.Length == 2)
                        source = "AISC/CHS";
                    else
                        source = "AISC/HSS";
                }
                #endregion
            }

            foreach (StructRegCollection reg in catalogues.Values)
            {
                StructBaseProperties bp = reg.FindSection(source, str1);
                if (bp != null)
                {
                    // The found section is flagged as a catalogue section before it is returned.
                    bp.mIsCatalogue = true;
                    return bp;
                }
            }
            if (String.Compare(source, "AISC/HSS", true) == 0)
            {
                // The lowercased title's trailing numeric suffix is replaced by a fixed alternate.
                // The second chain runs on the result of the first. The rewritten name is then
                // searched in uppercase, and a hit is retitled with the caller's title.
                string alt = str1.ToLower();
                if (alt.EndsWith("x22000"))
                    alt = alt.Substring(0, alt.Length - 5) + "600x25";
                else if (alt.EndsWith("x21600"))
                    alt = alt.Substring(0, alt.Length - 6) + "400x25";
                else if (alt.EndsWith("x20000"))
                    alt = alt.Substring(0, alt.Length - 4) + "500x20";
                else if (alt.EndsWith("x21200"))
                    alt = alt.Substring(0, alt.Length - 6) + "400x25";
                else if (alt.EndsWith("x21000"))
                    alt = alt.Substring(0, alt.Length - 5) + "300x20";
                else if (alt.EndsWith("x20900"))
                    alt = alt.Substring(0, alt.Length - 3) + "90x5";
                else if (alt.EndsWith("x23000"))
                    alt = alt.Substring(0, alt.Length - 5) + "100x25";

                if (alt.EndsWith("x22300"))
                    alt = alt.Substring(0, alt.Length - 4) + "600x25";
                else if (alt.EndsWith("x21900"))
                    alt = alt.Substring(0, alt.Length - 4) + "400x25";
                else if (alt.EndsWith("x22500"))
                    alt = alt.Substring(0, alt.Length - 4) + "500x20";
                else if (alt.EndsWith("x21900"))
                    alt = alt.Substring(0, alt.Length - 4) + "400x25";
                else if (alt.EndsWith("x21300"))
                    alt = alt.Substring(0, alt.Length - 4) + "300x20";
                else if (alt.EndsWith("x20500"))
                    alt = alt.Substring(0, alt.Length - 4) + "90x5";
                else if (alt.EndsWith("x23500"))
                    alt = alt.Substring(0, alt.Length - 4) + "100x25";
                foreach (StructRegCollection reg in catalogues.Values)
                {
                    StructBaseProperties bp = reg.FindSection(source, alt.ToUpper());
                    if (bp != null)
                    {
                        bp.mIsCatalogue = true;
                        bp.Title = title;
                        return bp;
                    }
                }

            }

            // No catalogue matched, so a hollow section is built from the title text and flagged
            // as a catalogue section.
            if (String.Compare(source, "AISC/HSSODD", true) == 0
             || String.Compare(source, "AISC/HSSROUND", true) == 0
             || String.Compare(source, "AS/NZS", true) == 0)
            {
                // Try a manual build
                return new StructRHSProperties(str1) { mIsCatalogue = true, Title = str1 };
            }
            else if (String.Compare(source, "AISC/PIPE", true) == 0
            || String.Compare(source, "AISC/CHS", true) == 0
            || String.Compare(source, "AS/NZS", true) == 0
            || String.Compare(source, "AISG", true) == 0)
            {
                // TryParse may return null, and that null is returned to the caller as the miss
                // result.
                StructCHSProperties chs = StructCHSProperties.TryParse(str1);
                if (chs != null) { chs.mIsCatalogue = true; chs.Title = str1; }
                return chs;
            }
            else
            {
                // CHS-style sources, or a title equal to its source, are parsed as circular
                // sections. A failed parse falls through to the angle and generic cases below.
                if (String.Compare(str1, source, true) == 0
                || String.Compare(source, "CHSROUND", true) == 0
                || String.Compare(source, "CHSOD", true) == 0
                || String.Compare(source, "PIPE", true) == 0
                || String.Compare(source, "PIPE-ASTM", true) == 0)
                {
                    StructCHSProperties prop = StructCHSProperties.TryParse(str1);
                    if (prop != null)
                    {
                        prop.mIsCatalogue = true;
                        prop.Title = str1;
                        return prop;
                    }
                }
                if (String.Compare(source, "L", true) == 0)
                {
                    StructAngleProperties prop = new StructAngleProperties(str1);
                    prop.mIsCatalogue = true;
                    prop.Title = str1;
                    return prop;
                }
                else if (String.Compare(source, "ANGLE", true) == 0)
                    return LookupProperties("", "L" + str1 + "x12");// Generic Angle link section

                // One generic retry is made with an empty source. On that pass, source is empty
                // and this line returns null, so the recursion stops.
                if (!string.IsNullOrEmpty(source))
                    return LookupProperties("", str1);

                return null;
            }
        }
        /// <summary>
        /// Returns the first non-empty name from the catalogues' own matching within the tolerance
        /// ratio, or "" when none match. All searches in sorted key order; a single region searches
        /// only its own catalogue.
        /// </summary>
        internal string FindMatchingName(StructIProperties prof, double dTolRatio, Region src)
        {
            if (src == Region.None)
                return "";
            if (prof == null)
                return "";
            if (catalogues == null)
                fillCatalogueCollection();

            if (src == Region.All)
            {
                foreach (StructRegCollection cat in catalogues.Values)
                {
                    string cand = cat.FindMatchingName(prof, dTolRatio);
                    if(cand != "")
                    {
                        return cand;
                    }
                }
            }
            else
            {
                string title = src.ToString().Replace('_', ' ');
                StructRegCollection reg = null;
                if (catalogues.TryGetValue(title, out reg))
                {
                    string val = reg.FindMatchingName(prof, dTolRatio);
                    if (val != "")
                        return val;
                }
            }
            return "";
        }
        /// <summary>
        /// One menu is built per region collection, and all of them are added to the drop-down in a
        /// single AddRange.
        /// </summary>
        internal void AddMenuItems(ToolStripMenuItem it, EventHandler evh)
        {
            List<ToolStripMenuItem> newItems = new List<ToolStripMenuItem>();
            foreach (StructRegCollection reg in RegionCollections.Values.ToList())
                newItems.Add(reg.BuildMenu(evh));
            it.DropDownItems.AddRange(newItems.ToArray());
        }
        internal void WriteCatalogueFiles(string path)
        {
            foreach (StructRegCollection cat in RegionCollections.Values)
            {
                DatabaseIfc db = new DatabaseIfc(false, ModelView.Ifc4NotAssigned);
                // Only a collection titled "Inch", in any case, is written in inches with a factor
                // of 25.4. All others use millimetres and a factor of 1.
                IfcUnitAssignment.Length units = string.Compare("Inch", cat.mStrTitle, true) == 0 ? IfcUnitAssignment.Length.Inch : IfcUnitAssignment.Length.Millimetre;
                IfcProjectLibrary proj = new IfcProjectLibrary(db, cat.mStrTitle, units);
                cat.WriteToDatabase(proj, units == IfcUnitAssignment.Length.Inch ? 25.4 : 1);
                // Each collection becomes "<title>.ifc" in the given folder, overwriting any file
                // of that name.
                db.WriteFile(System.IO.Path.Combine(path, cat.mStrTitle + ".ifc"));
            }
        }

    }
}
