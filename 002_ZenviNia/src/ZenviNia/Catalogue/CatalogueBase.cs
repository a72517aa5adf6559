/*
 * Provides generic plumbing for loading catalogues from XML. CatalogueLoader finds its sources:
 * files in a directory that match a name pattern, or else embedded resources whose names start
 * with a prefix. It reads each source as text and turns it into an object through a Serializer.
 * CatalogueBase.load drives the loader and must call HasSources before LoadItems, because
 * HasSources fills the source list and picks file or embedded mode. Each loaded object is
 * converted into a CatalogueRegionCollection and stored under its Name. Collection<T> is a
 * separate tree of keyed items that can be searched recursively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Serialization;


namespace ZenviNia.Catalogue
{
    public abstract class Collection<T> where T : new()
    {
        /// <summary>
        /// Child collections keyed by name, each holding its own items and children, so the tree
        /// can be any depth.
        /// </summary>
        public Dictionary<string, Collection<T>> NestedCollections = new Dictionary<string, Collection<T>>();
        public Dictionary<string, T> Items = new Dictionary<string, T>();

        protected Collection()
        {
        }

        /// <summary>
        /// Checks this level's own items first, then searches children depth-first in dictionary
        /// enumeration order, and returns the first match. A key found at this level hides the same
        /// key further down. When nothing matches, the result is default(T). A null key makes
        /// TryGetValue throw ArgumentNullException.
        /// </summary>
        public T Find(string key)
        {
            T item;
            if (Items.TryGetValue(key, out item))
                return item;
            foreach (Collection<T> nested in NestedCollections.Values)
            {
                item = nested.Find(key);
                if (item != null)
                    return item;
            }
            return default(T);
        }

        /// <summary>
        /// Returns only the names of the immediate child collections, not item keys and not deeper
        /// levels.
        /// </summary>
        public List<string> FirstGenerationKeys()
        {
            return NestedCollections.Keys.ToList();
        }

        /// <summary>
        /// Collects descendants' keys before this level's own keys, and keeps duplicates. Example:
        /// root item a, child item b, grandchild item c gives [c, b, a].
        /// </summary>
        public List<string> AllItemKeys()
        {
            List<string> result = new List<string>();
            foreach (Collection<T> nested in NestedCollections.Values)
                result.AddRange(nested.AllItemKeys()); // allow recursive
            result.AddRange(Items.Keys);
            return result;
        }
    }



    public abstract class Serializer<T>
    {
        protected Serializer()
        {

        }

        /// <summary>
        /// Builds a new XmlSerializer for typeof(T) on every call. Malformed XML or a root element
        /// that does not match T surfaces as InvalidOperationException from XmlSerializer.
        /// </summary>
        public T Deserialize(string input)
        {
            XmlSerializer  ser = new XmlSerializer  (typeof(T));
            using (StringReader sr = CreateStringReader(input))
            {
                return (T)ser.Deserialize(sr);
            }

        }

        /// <summary>
        /// Virtual hook so a subclass can supply its own reader over the input before
        /// deserialization.
        /// </summary>
        public virtual StringReader CreateStringReader(string input)
        {
            return new StringReader(input);
        }

        /// <summary>
        /// Serializes using the object's runtime type rather than T, so a derived instance is
        /// written with its own members. A null argument throws at GetType. Because the output goes
        /// to a StringWriter, the XML declaration reports utf-16.
        /// </summary>
        public virtual string Serialize(T ObjectToSerialize)
        {
            XmlSerializer  xmlSerializer = new XmlSerializer (ObjectToSerialize.GetType());
            //Create StringWriter object
            StringWriter textWriter = new StringWriter();
            try
            {
                xmlSerializer.Serialize(textWriter, ObjectToSerialize);
                return textWriter.ToString();
            }
            finally
            {
                if (textWriter != null)
                    textWriter.Dispose();
            }
        }
    }

    public class CatalogueLoader<T> where T : IExternalRegionCollection
    {
        /// <summary>
        /// Assigned only when the constructor receives a non-empty directory; otherwise it stays
        /// null.
        /// </summary>
        public string LoadDirectory;
        /// <summary>
        /// Holds the source list: full file paths in file mode, or manifest resource names in
        /// embedded mode. HasSources fills it.
        /// </summary>
        public List<string> Suffixs = new List<string>();
        /// <summary>
        /// FileSuffix is not set by the constructor, so it stays null unless assigned;
        /// concatenating a null adds nothing to the search pattern.
        /// </summary>
        public string FilePrefix, FileSuffix;
        public bool EmbeddedResourseavailable;
        public ExternalRegionCatalogueFilter ExternalRegionFilter;
        public Serializer<T> Serializer;
        /// <summary>
        /// Selects file mode (true) or embedded mode (false). HasSources switches it to false for
        /// good when no files match and embedded resources are allowed.
        /// </summary>
        private bool fileDirectoryProvided = false;

        public CatalogueLoader(Serializer<T> serializer, ExternalRegionCatalogueFilter externalCatalogueFilter, string loadDirectory, string libraryPrefix, bool embeddedResourseavailable)
        {
            ExternalRegionFilter = externalCatalogueFilter;
            if (!string.IsNullOrEmpty(loadDirectory))
            {
                fileDirectoryProvided = true;
                LoadDirectory = loadDirectory;
            }

            FilePrefix = libraryPrefix;
            Serializer = serializer;
            EmbeddedResourseavailable = embeddedResourseavailable;
        }
        /// <summary>
        /// Depends on HasSources having run first. In file mode, a deserialization failure is
        /// reported through valleBex.printMessage and that source is skipped, but read errors from
        /// File.ReadAllText still propagate. In embedded mode, deserialization errors are not
        /// caught. Empty content is skipped in both modes.
        /// </summary>
        internal virtual List<T> LoadItems()
        {
            List<T> libs = new List<T>();
            foreach (string suffix in Suffixs)
            {
                if (fileDirectoryProvided)
                {
                    string path = ReadFileText(suffix);
                    if (!string.IsNullOrEmpty(path))
                    {
                        try
                        {
                            libs.Add(DeserializeItem(path));
                        }
                        catch (Exception e)
                        {
                            valleBex.printMessage(e.Message);
                        }
                    }
                }
                else
                {
                    if (EmbeddedResourseavailable)
                    {
                        string fileListingData =ReadEmbeddedText(suffix);
                        if (!string.IsNullOrEmpty(fileListingData))
                            libs.Add(DeserializeItem(fileListingData));
                    }
                }
            }
            return libs;
        }
        /// <summary>
        /// An empty directory falls back to embedded resources. A missing directory makes
        /// Directory.GetFiles throw, so this method throws before any fallback happens. Returns
        /// true when at least one source name is found.
        /// </summary>
        internal bool HasSources()
        {
            if (fileDirectoryProvided)
                Suffixs = GetFileNames();
            if (Suffixs.Count == 0 && EmbeddedResourseavailable)
            {
                fileDirectoryProvided = false;
                Suffixs = GetEmbeddedResourceNames();
            }
            if (Suffixs.Count > 0)
                return true;
            return false;
        }
        /// <summary>
        /// Builds a Directory.GetFiles pattern in which only '*' is a wildcard. Example: prefix
        /// "sec" and suffix ".xml" give "sec_.*.xml", which matches names that start with "sec_."
        /// and end in ".xml".
        /// </summary>
        private string getFilePrefix()
        {
            return FilePrefix + "_.*" + FileSuffix;
        }
        internal virtual List<string> GetFileNames()
        {
            string[] fileEntries = Directory.GetFiles(LoadDirectory, getFilePrefix());
            return fileEntries.ToList();
        }
        /// <summary>
        /// Matches resource names in the assembly that contains this code when FilePrefix sits at
        /// position 0, ignoring case under the current culture. A null FilePrefix makes IndexOf
        /// throw.
        /// </summary>
        internal virtual List<string> GetEmbeddedResourceNames()
        {
            Assembly thisExe = Assembly.GetExecutingAssembly();
            List<string> filter = thisExe.GetManifestResourceNames().Where(_ => _.IndexOf(FilePrefix, StringComparison.CurrentCultureIgnoreCase) == 0).ToList();
            return filter;
        }
        /// <summary>
        /// Example: "lib.sections.xml" splits into three parts and becomes "sections.*xml". A name
        /// with no dot leaves one part, so ElementAt(-1) throws.
        /// </summary>
        private static string normFile(string file)
        {
            string[] tmp = file.Split('.');
            return tmp.ElementAt(tmp.Length - 2) + ".*" + tmp.Last();
        }
        /// <summary>
        /// Virtual so a subclass can replace the deserialization step used by LoadItems.
        /// </summary>
        internal virtual T DeserializeItem(string content)
        {
            return Serializer.Deserialize(content);
        }
        internal string ReadFileText(string path)
        {
            string content = string.Empty;
            content = File.ReadAllText(path);
            return content;
        }
        /// <summary>
        /// A missing resource gives a null stream, which makes the StreamReader constructor throw.
        /// The catch then reports it and returns an empty string, which LoadItems skips.
        /// </summary>
        internal string ReadEmbeddedText(string filter)
        {
            Assembly thisExe = Assembly.GetExecutingAssembly();
            string content = string.Empty;
            try
            {
                System.IO.Stream file = thisExe.GetManifestResourceStream(filter);
                using (StreamReader sr = new StreamReader(file))
                {
                    content = sr.ReadToEnd();
                }
            }
            catch (Exception)
            {
                valleBex.printMessage("Embedded resource file retrieval exception");
            }
            return content;
        }
    }

    public abstract class CatalogueBase<T> where T : class, ICatalogueCollectionItem,new()
    {
        List<string> Suffixs = new List<string>();
        /// <summary>
        /// Keyed by each region collection's Name. Dictionary.Add throws ArgumentException on a
        /// duplicate name, which aborts load partway through and keeps the entries already added.
        /// </summary>
        public Dictionary<string, CatalogueRegionCollection<T>> RegionCollections = new Dictionary<string, CatalogueRegionCollection<T>>();
        protected CatalogueBase()
        {
        }
        /// <summary>
        /// Returns the full name of the runtime subclass, not of CatalogueBase.
        /// </summary>
        public string Type { get { return GetType().ToString(); } }
        /// <summary>
        /// Returns true whenever RegionCollections holds anything. Since nothing clears it,
        /// collections from an earlier load call also count.
        /// </summary>
        public virtual bool load<U>(CatalogueLoader<U> loadInformation)where U:IExternalRegionCollection
        {
            if (!loadInformation.HasSources())
            {
                valleBex.printMessage("Not found in Specified directory " + loadInformation.LoadDirectory);
                return false;
            }
            foreach (U xsec in loadInformation.LoadItems())
            {
                // Each loaded external object converts itself into a region collection, using the
                // loader's filter.
                CatalogueRegionCollection<T> rc = xsec.convert<T>(loadInformation.ExternalRegionFilter);
                RegionCollections.Add(rc.Name, rc);
            }
            if (RegionCollections.Count > 0)
                return true;
            return false;
        }
        /// <summary>
        /// These base versions return a new empty list, leaving real lookup to subclasses that
        /// override them.
        /// </summary>
        public virtual List<T> searchCatalogue(string Region, string Collection, string ItemName)
        {
            List<T> foundmatches = new List<T>();
            return foundmatches;
        }
        public virtual List<T> searchCatalogue(string Region, string ItemName)
        {
            List<T> foundmatches = new List<T>();
            return foundmatches;
        }
        public virtual List<T> searchCatalogue(string ItemName)
        {
            List<T> foundmatches = new List<T>();
            return foundmatches;
        }
        /// <summary>
        /// Base version returns an empty list whatever the flag is.
        /// </summary>
        public virtual List<string> getMappingNames(bool extendedMapping)
        {
            List<string> mns = new List<string>();
          
            return mns;
        }
    }
    public class CatalogueRegionCollection<T> where T : class, ICatalogueCollectionItem, new()
    {
        public string Name = "";
        internal Dictionary<string, CatalogueCollection<T>> collections = new Dictionary<string, CatalogueCollection<T>>();

        public CatalogueRegionCollection()
        {
        }
    }
    /// <summary>
    /// Has no members; it is only passed through to each external collection's convert call.
    /// </summary>
    public class ExternalRegionCatalogueFilter
    {
        public ExternalRegionCatalogueFilter() { }
    }
    public class CatalogueCollection<T> where T:ICatalogueCollectionItem
    {
        public string Name = "";
        internal Dictionary<string, T> items = new Dictionary<string, T>();
        public CatalogueCollection()
        {
        }
    }


}
