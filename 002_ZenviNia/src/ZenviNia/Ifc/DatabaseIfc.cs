// The project's own IFC model database: entity registry with STEP ids, file reading/writing, duplication and serializer helpers.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
    /// <summary>
    /// SchemaName writes IFC2x3 as "IFC2X3" and every other member under its own name, and
    /// ReadStepStream maps FILE_SCHEMA text back onto these members.
    /// </summary>
    public enum ReleaseVersion { IFC2x3, IFC4, IFC4X3_RC2, IFC4X3_RC3, IFC4X3 }
    public enum ModelView { Ifc4NotAssigned }
    /// <summary>
    /// Each reader sets this on the database: ReadJSONFile sets JSON, ReadXMLStream sets XML and
    /// ReadStepStream sets STEP.
    /// </summary>
    public enum FormatIfcSerialization { STEP, XML, JSON }

    /// <summary>
    /// Settings handed to Factory.Duplicate and on to the duplicate constructors of entity classes;
    /// only the tolerance has to be given, and the three flags start as true, false, true.
    /// </summary>
    public class DuplicateOptions
    {
        /// <summary>
        /// When Duplicate is called without options it builds them from the target database's
        /// Tolerance.
        /// </summary>
        internal double mTolerance;
        public bool DuplicateDownstream { get; set; } = true;
        public bool DuplicateHost { get; set; } = false;
        public bool DuplicatePresentationStyling { get; set; } = true;
        public DuplicateOptions(double tolerance) { mTolerance = tolerance; }
        /// <summary>
        /// All four values are plain values, so changing the copy leaves the source options
        /// unchanged.
        /// </summary>
        public DuplicateOptions(DuplicateOptions options)
        {
            mTolerance = options.mTolerance;
            DuplicateDownstream = options.DuplicateDownstream;
            DuplicateHost = options.DuplicateHost;
            DuplicatePresentationStyling = options.DuplicatePresentationStyling;
        }
    }

    /// <summary>
    /// Holds every entity under its STEP id in a sorted map, so enumeration and the written DATA
    /// section both run in ascending id order.
    /// </summary>
    public class DatabaseIfc : IEnumerable<BaseClassIfc>
    {
        private readonly SortedDictionary<int, BaseClassIfc> mEntities = new SortedDictionary<int, BaseClassIfc>();
        /// <summary>
        /// Always one above the largest id added so far: after Add with id 50, the next automatic
        /// id is 51.
        /// </summary>
        private int mNextId = 1;
        public ReleaseVersion Release { get; set; } = ReleaseVersion.IFC4;
        public FormatIfcSerialization Format { get; set; } = FormatIfcSerialization.STEP;
        public double Tolerance { get; set; } = 0.0001;
        /// <summary>
        /// π/1800 radians is 0.1 degree.
        /// </summary>
        public double ToleranceAngleRadians { get; set; } = Math.PI / 1800;
        /// <summary>
        /// Length unit of the model in metres (0.001 for millimetres, the default).
        /// </summary>
        public double ScaleSI { get; set; } = 0.001;
        public string FileName { get; set; } = "";
        public string FolderPath { get; set; } = "";
        /// <summary>
        /// Set by Add to the first IfcContext registered, or by postImport from the entities
        /// already held.
        /// </summary>
        public IfcContext Context { get; internal set; }
        public FactoryIfc Factory { get; }
        /// <summary>
        /// The factory keeps a back-reference to this database, and generate only sets its
        /// owner-history option.
        /// </summary>
        public DatabaseIfc(bool generate, ModelView view)
        {
            Factory = new FactoryIfc(this);
            Factory.Options.GenerateOwnerHistory = generate;
            Release = ReleaseVersion.IFC4;
        }
        /// <summary>
        /// Runs the generating constructor with owner history off, then loads the file into this
        /// same instance.
        /// </summary>
        public DatabaseIfc(string fileName) : this(false, ModelView.Ifc4NotAssigned)
        {
            new SerializationIfc(this).ReadFile(fileName);
        }
        /// <summary>
        /// Returns null for an unknown id instead of throwing; Factory.Duplicate resolves
        /// referenced ids through this lookup.
        /// </summary>
        public BaseClassIfc this[int stepId] { get { BaseClassIfc e; return mEntities.TryGetValue(stepId, out e) ? e : null; } }
        /// <summary>
        /// A stepId of zero or less takes the next free id; a positive id replaces whatever entity
        /// already held that id.
        /// </summary>
        internal void Add(BaseClassIfc entity, int stepId = 0)
        {
            if (stepId <= 0)
                stepId = mNextId;
            // Sets the entity's back-references, so later Duplicate calls can tell which database
            // it belongs to.
            entity.mDatabase = this;
            entity.mStepId = stepId;
            mEntities[stepId] = entity;
            // Math.Max keeps the counter from moving back: with mNextId 11, adding id 5 leaves it
            // at 11, while adding id 20 raises it to 21.
            mNextId = Math.Max(mNextId, stepId + 1);
            // Only the first context added is kept; later contexts do not replace it.
            if (Context == null && entity is IfcContext)
                Context = (IfcContext)entity;
        }
        public IEnumerator<BaseClassIfc> GetEnumerator() { return mEntities.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>
        /// Points the thread-static current database at this instance, so every entity
        /// IfcSerializer creates during parsing is registered here; the finally block restores the
        /// previous value even if parsing throws.
        /// </summary>
        public T ParseJsonObject<T>(JObject obj) where T : BaseClassIfc
        {
            DatabaseIfc previous = IfcSerializer.mCurrent;
            IfcSerializer.mCurrent = this;
            try
            {
                return IfcSerializer.ParseJsonObject<T>(obj);
            }
            finally
            {
                IfcSerializer.mCurrent = previous;
            }
        }
        public void ReadJSONFile(TextReader reader)
        {
            Format = FormatIfcSerialization.JSON;
            JToken root = JToken.ReadFrom(new JsonTextReader(reader));
            // Accepts {"data":[...]} or a bare array; an object without a "data" array is wrapped
            // as a one-element list and parsed as a single entity.
            JArray data = root is JObject ? ((JObject)root)["data"] as JArray : root as JArray;
            if (data == null && root is JObject)
                data = new JArray(root);
            // Elements that are not JSON objects, such as numbers or strings, are skipped.
            foreach (JObject obj in data.OfType<JObject>())
                ParseJsonObject<BaseClassIfc>(obj);
        }
        public void ReadXMLStream(TextReader reader)
        {
            Format = FormatIfcSerialization.XML;
            XmlDocument doc = new XmlDocument();
            doc.Load(reader);
            // Same scoping as ParseJsonObject, so each child element of the root becomes an entity
            // in this database.
            DatabaseIfc previous = IfcSerializer.mCurrent;
            IfcSerializer.mCurrent = this;
            try
            {
                foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                    IfcSerializer.ParseXml<BaseClassIfc>(e);
            }
            finally
            {
                IfcSerializer.mCurrent = previous;
            }
        }
        /// <summary>
        /// After reading: the first context becomes Context and its length unit sets ScaleSI.
        /// </summary>
        public void postImport()
        {
            // Add may already have set Context; if not, the context with the lowest id is used.
            if (Context == null)
                Context = this.OfType<IfcContext>().FirstOrDefault();
            if (Context != null && Context.UnitsInContext != null)
                ScaleSI = Context.UnitsInContext.LengthScaleSI();
        }
        /// <summary>
        /// Always writes STEP text, whatever Format holds, and the header name is the file name
        /// without folder or extension.
        /// </summary>
        public void WriteFile(string fileName)
        {
            FileName = fileName;
            FolderPath = Path.GetDirectoryName(fileName);
            File.WriteAllText(fileName, ToStepText(Path.GetFileNameWithoutExtension(fileName)), SerializationIfcSTEP.StepFileEncoding());
        }
        internal string ToStepText(string name)
        {
            StringBuilder sb = new StringBuilder();
            // The view definition in the header depends only on Release: CoordinationView_V2.0 for
            // IFC2x3 and ReferenceView_V1.2 for every later release.
            sb.Append("ISO-10303-21;\r\nHEADER;\r\nFILE_DESCRIPTION(('ViewDefinition [" + (Release == ReleaseVersion.IFC2x3 ? "CoordinationView_V2.0" : "ReferenceView_V1.2") + "]'),'2;1');\r\n");
            // The timestamp is local time with no offset.
            sb.Append("FILE_NAME(" + ParserSTEP.Quote(name) + ",'" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',(''),(''),'ZenviNia','ZenviNia','');\r\n");
            sb.Append("FILE_SCHEMA(('" + SerializationIfcSTEP.SchemaName(Release) + "'));\r\nENDSEC;\r\n\r\nDATA;\r\n");
            // Each entity writes its own record, in ascending id order.
            foreach (BaseClassIfc e in this)
                sb.Append(e.StringSTEP(Release) + "\r\n");
            sb.Append("ENDSEC;\r\n\r\nEND-ISO-10303-21;\r\n");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Copies entities from other databases into its own database and keeps a map from each source
    /// entity to its copy.
    /// </summary>
    public class FactoryIfc
    {
        public class FactoryOptions
        {
            public bool GenerateOwnerHistory { get; set; }
        }
        private readonly DatabaseIfc mDatabase;
        /// <summary>
        /// Keyed by source entity and kept for the factory's lifetime, so a source duplicated
        /// twice, or reached through several references, yields one shared copy.
        /// </summary>
        private readonly Dictionary<BaseClassIfc, BaseClassIfc> mDuplicated = new Dictionary<BaseClassIfc, BaseClassIfc>();
        public FactoryOptions Options { get; } = new FactoryOptions();
        internal FactoryIfc(DatabaseIfc db) { mDatabase = db; }
        /// <summary>
        /// Copies an entity (and what it references) into this database, once per source entity. A class's own
        /// (DatabaseIfc, T, DuplicateOptions) constructor is used when it has one; otherwise the copy is rebuilt
        /// from the entity's STEP attributes with every referenced entity duplicated first.
        /// </summary>
        public T Duplicate<T>(T entity, DuplicateOptions options = null) where T : BaseClassIfc
        {
            if (entity == null)
                return null;
            // An entity that already belongs to this database is returned as it is, not copied.
            if (entity.mDatabase == mDatabase)
                return entity;
            BaseClassIfc done;
            if (mDuplicated.TryGetValue(entity, out done))
                return done as T;
            // Without options, the target database's tolerance is used.
            if (options == null)
                options = new DuplicateOptions(mDatabase.Tolerance);
            Type type = entity.GetType();
            // Looks for a public or non-public (DatabaseIfc, runtime type, DuplicateOptions)
            // constructor on the entity's runtime class; if one exists it does the whole copy.
            ConstructorInfo ci = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(DatabaseIfc), type, typeof(DuplicateOptions) }, null);
            if (ci != null)
            {
                T result = (T)ci.Invoke(new object[] { mDatabase, entity, options });
                mDuplicated[entity] = result;
                return result;
            }
            // The attributes are written in the source database's release; an entity with no
            // database is written in this database's release.
            ReleaseVersion release = entity.mDatabase == null ? mDatabase.Release : entity.mDatabase.Release;
            string args = entity.ArgumentsSTEP(release);
            ConcurrentDictionary<int, BaseClassIfc> dict = new ConcurrentDictionary<int, BaseClassIfc>();
            // An entry for id 0 resolves to null.
            dict[0] = null;
            if (entity.mDatabase != null)
            {
                // Every "#n" reference in the attribute text is duplicated before the copy exists,
                // so referenced entities get lower ids than the entity that refers to them.
                // Example: source #20 referring to #5 and #7 in an empty target gives copies 1 and
                // 2, then 3 for #20.
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(args, "#(\\d+)"))
                {
                    int id = int.Parse(m.Groups[1].Value);
                    // Keys are source ids and values are copies, so ParseStep below resolves the
                    // source's "#5" to the copy of #5; repeated ids are duplicated once.
                    if (!dict.ContainsKey(id))
                        dict[id] = Duplicate(entity.mDatabase[id], options);
                }
            }
            // Uses the type's parameterless constructor, which may be internal.
            T copy = (T)Activator.CreateInstance(type, true);
            mDatabase.Add(copy);
            // Registered and cached before its attributes are parsed from the source's text.
            mDuplicated[entity] = copy;
            copy.ParseStep(args, release, dict);
            return copy;
        }
    }

    public static class ExtensionHelper
    {
        /// <summary>
        /// Compares without case and ignores leading dots, so ("model.IFC", "ifc") and
        /// ("model.ifc", ".IFC") both match; a null path is treated as having no extension.
        /// </summary>
        public static bool ExtensionEquals(string path, string extension)
        {
            string ext = Path.GetExtension(path ?? "");
            return string.Compare(ext.TrimStart('.'), extension.TrimStart('.'), true) == 0;
        }
        public static T GetValue<T>(this JToken token) { return token.ToObject<T>(); }
        /// <summary>
        /// The wrapper's own face (a profile's planar region), else planar faces from its closed preview curves.
        /// </summary>
        internal static Rhino.Geometry.Brep CloseCurvesToBrep(this ZenviNia.GH.IFC.GH_IFCGEntity entity)
        {
            Rhino.Geometry.Brep brep = entity.convertBrep();
            if (brep != null)
                return brep;
            List<Rhino.Geometry.Curve> closed = entity.Curves.Where(x => x.IsClosed).ToList();
            // The tolerance of the wrapped entity's database, or 1e-5 when the wrapper holds no
            // entity or the entity has no database.
            double tol = entity.Value == null || entity.Value.Database == null ? 1e-5 : entity.Value.Database.Tolerance;
            // Only closed preview curves are used, and only the first planar Brep is returned.
            Rhino.Geometry.Brep[] breps = closed.Count == 0 ? null : Rhino.Geometry.Brep.CreatePlanarBreps(closed, tol);
            return breps == null || breps.Length == 0 ? null : breps[0];
        }
    }

    public static class ParserIfc
    {
        /// <summary>
        /// Each 6-bit value from 0 to 63 is an index into this 64-character alphabet.
        /// </summary>
        private const string mBase64 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";
        /// <summary>
        /// The IFC 22 character GlobalId of a Guid: 2 bits, then 21 groups of 6 bits, big-endian.
        /// </summary>
        public static string EncodeGuid(Guid guid)
        {
            // The "N" format lists the 32 hex digits in printed order, so the bytes follow the
            // printed Guid and not the mixed byte order of Guid.ToByteArray.
            string hex = guid.ToString("N");
            byte[] bytes = new byte[16];
            for (int i = 0; i < 16; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            StringBuilder sb = new StringBuilder();
            int bit = 0;
            // 2 + 21 × 6 = 128 bits, which gives 22 characters; the first character encodes only
            // two bits, so it is one of '0' to '3'.
            for (int c = 0; c < 22; c++)
            {
                int count = c == 0 ? 2 : 6, value = 0;
                for (int k = 0; k < count; k++, bit++)
                    value = (value << 1) | ((bytes[bit / 8] >> (7 - bit % 8)) & 1);
                sb.Append(mBase64[value]);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Reads one STEP record "#12=IFCNAME(...);" into a new unregistered entity; links resolve through dict.
        /// </summary>
        public static BaseClassIfc getInstance(string line, ReleaseVersion release, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            int id;
            string typeName, args;
            // Returns null when the record cannot be split or its type name is unknown; the entity
            // gets its file id but is added to no database.
            if (!SerializationIfcSTEP.SplitRecord(line, out id, out typeName, out args))
                return null;
            Type type = IfcSerializer.FindType(typeName);
            if (type == null)
                return null;
            BaseClassIfc entity = (BaseClassIfc)Activator.CreateInstance(type, true);
            entity.mStepId = id;
            // A null dict is replaced by an empty dictionary.
            entity.ParseStep(args, release, dict ?? new ConcurrentDictionary<int, BaseClassIfc>());
            return entity;
        }
    }

    internal class SerializationIfcSTEP : SerializationIfc
    {
        public SerializationIfcSTEP(DatabaseIfc db) : base(db) { }
        /// <summary>
        /// Used both to read and to write STEP files.
        /// </summary>
        public static Encoding StepFileEncoding() { return Encoding.ASCII; }
        internal static string SchemaName(ReleaseVersion release)
        {
            return release == ReleaseVersion.IFC2x3 ? "IFC2X3" : release.ToString();
        }
        /// <summary>
        /// "#12=IFCCARTESIANPOINT((0.,1.));" gives id 12, typeName "IFCCARTESIANPOINT" and args
        /// "(0.,1.)". Taking the last ')' keeps nested lists whole, and the call fails when there
        /// is no '=', when the first '(' comes before '=', or when the id is not an integer.
        /// </summary>
        internal static bool SplitRecord(string record, out int id, out string typeName, out string args)
        {
            id = 0;
            typeName = args = "";
            int eq = record.IndexOf('='), open = record.IndexOf('('), close = record.LastIndexOf(')');
            if (eq < 0 || open < eq || close < open || !int.TryParse(record.Substring(0, eq).Trim().TrimStart('#'), out id))
                return false;
            typeName = record.Substring(eq + 1, open - eq - 1).Trim();
            args = record.Substring(open + 1, close - open - 1);
            return true;
        }
        public void ReadStepFile(string fileName)
        {
            mDatabase.FileName = fileName;
            using (StreamReader sr = new StreamReader(fileName, StepFileEncoding()))
                ReadStepStream(sr);
        }
        /// <summary>
        /// Every record is created first so that references in any order resolve; then each parses its attributes.
        /// </summary>
        public void ReadStepStream(TextReader reader)
        {
            initializeImport();
            mDatabase.Format = FormatIfcSerialization.STEP;
            string text = reader.ReadToEnd();
            List<Tuple<BaseClassIfc, string>> records = new List<Tuple<BaseClassIfc, string>>();
            ConcurrentDictionary<int, BaseClassIfc> dict = new ConcurrentDictionary<int, BaseClassIfc>();
            dict[0] = null;
            int pos = 0;
            while (pos < text.Length)
            {
                string record = ParserSTEP.StripRecord(text, ref pos);
                if (record.StartsWith("FILE_SCHEMA", StringComparison.OrdinalIgnoreCase))
                {
                    string schema = record.ToUpper();
                    // IFC4X3_RC2 and IFC4X3_RC3 are tested before IFC4X3 because each contains it;
                    // a schema not matched here becomes IFC4.
                    mDatabase.Release = schema.Contains("IFC2X3") ? ReleaseVersion.IFC2x3 : schema.Contains("IFC4X3_RC2") ? ReleaseVersion.IFC4X3_RC2 :
                        schema.Contains("IFC4X3_RC3") ? ReleaseVersion.IFC4X3_RC3 : schema.Contains("IFC4X3") ? ReleaseVersion.IFC4X3 : ReleaseVersion.IFC4;
                    continue;
                }
                int id;
                string typeName, args;
                // Header and other records that do not start with '#' are skipped.
                if (!record.StartsWith("#") || !SplitRecord(record, out id, out typeName, out args))
                    continue;
                Type type = IfcSerializer.FindType(typeName);
                BaseClassIfc entity = type == null ? null : (BaseClassIfc)Activator.CreateInstance(type, true);
                // Unknown types are recorded as null, so references to them resolve to nothing
                // instead of failing.
                dict[id] = entity;
                if (entity == null)
                    continue;
                // Keeps the ids from the file, so the numbering is kept when the model is written
                // out again.
                mDatabase.Add(entity, id);
                records.Add(Tuple.Create(entity, args));
            }
            foreach (Tuple<BaseClassIfc, string> r in records)
                r.Item1.ParseStep(r.Item2, mDatabase.Release, dict);
            finalizeImport();
        }
    }

    public static class IfcSerializer
    {
        public static string mXmlNamespace = "http://www.buildingsmart-tech.org/ifcXML/IFC4/final";
        /// <summary>
        /// Each thread has its own current database; while it is null, entities created by Create
        /// are not registered anywhere.
        /// </summary>
        [ThreadStatic]
        internal static DatabaseIfc mCurrent;
        /// <summary>
        /// Built on first lookup: upper-case class name mapped to each concrete BaseClassIfc
        /// subclass in the same namespace.
        /// </summary>
        private static Dictionary<string, Type> mTypes;
        internal static Type FindType(string name)
        {
            if (mTypes == null)
            {
                Type[] all;
                try
                {
                    all = typeof(BaseClassIfc).Assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // When some types fail to load, the ones that did load are used; the null
                    // entries are filtered below.
                    all = e.Types;
                }
                Dictionary<string, Type> types = new Dictionary<string, Type>();
                foreach (Type t in all)
                    if (t != null && t.Namespace == typeof(BaseClassIfc).Namespace && !t.IsAbstract && typeof(BaseClassIfc).IsAssignableFrom(t))
                        types[t.Name.ToUpperInvariant()] = t;
                mTypes = types;
            }
            Type type;
            // Matching ignores case, so "IfcWall" and "IFCWALL" find the same class; a null name
            // finds nothing.
            return mTypes.TryGetValue((name ?? "").ToUpperInvariant(), out type) ? type : null;
        }
        private static BaseClassIfc Create(string typeName)
        {
            Type type = FindType(typeName);
            if (type == null)
                return null;
            BaseClassIfc entity = (BaseClassIfc)Activator.CreateInstance(type, true);
            // Registered under the next free id of the current database, before any attribute is
            // parsed.
            if (mCurrent != null)
                mCurrent.Add(entity);
            return entity;
        }
        public static T ParseJsonObject<T>(JObject obj) where T : BaseClassIfc
        {
            if (obj == null)
                return null;
            // The class comes from the object's "type" value.
            BaseClassIfc entity = Create(obj["type"]?.ToString());
            if (entity == null)
                return null;
            entity.parseJSON(obj);
            // An entity whose class is not T is still created and registered, but the caller
            // receives null.
            return entity as T;
        }
        /// <summary>
        /// Objects that cannot be parsed, or that are not of type T, are left out of the list; a
        /// null array gives an empty list.
        /// </summary>
        public static List<T> extractJArray<T>(JArray array) where T : BaseClassIfc
        {
            List<T> result = new List<T>();
            if (array != null)
                foreach (JObject obj in array.OfType<JObject>())
                {
                    T t = ParseJsonObject<T>(obj);
                    if (t != null)
                        result.Add(t);
                }
            return result;
        }
        public static T ParseXml<T>(XmlElement element) where T : BaseClassIfc
        {
            if (element == null)
                return null;
            // A "type" attribute takes precedence over the element's local name.
            BaseClassIfc entity = Create(element.HasAttribute("type") ? element.GetAttribute("type") : element.LocalName);
            if (entity == null)
                return null;
            entity.ReadXml(element);
            return entity as T;
        }
    }
}
