// The project's own IFC entity root: database membership, STEP id, and the STEP/JSON/XML serialisation virtuals.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
    /// <summary>
    /// BaseClassIfc is the root of the IFC entities: each one holds its owning database, STEP id,
    /// GlobalId and Name, and the two empty interfaces serve as marker types. The constructor that
    /// takes a database adds the new entity to it. Output takes three routes: STEP text from
    /// StepClassName plus the BuildStringSTEP arguments, JSON through getJson and the virtual
    /// setJSON, and XML through GetXML and the virtual WriteXml. Input mirrors them: ParseStep goes
    /// to ReadStep, parseJSON goes to parseJsonAttribute, and ReadXml reads attributes. The base
    /// versions of these handle only GlobalId and Name.
    /// </summary>
    public interface IfcLayeredItem { }
    public interface IfcStyleAssignmentSelect { }

    [Serializable]
    public abstract class BaseClassIfc
    {
        public class SetJsonOptions
        {
            public enum JsonStyle { JSON, Repository }
            public JsonStyle Style { get; set; } = JsonStyle.JSON;
        }
        internal DatabaseIfc mDatabase = null;
        internal int mStepId = 0;
        internal string mGlobalId = "";
        private string mName = "";
        public int StepId { get { return mStepId; } }
        public DatabaseIfc Database { get { return mDatabase; } }
        /// <summary>
        /// Null is stored as the empty string, so Name is never null; setJSON and WriteXml then
        /// skip it as empty.
        /// </summary>
        public string Name { get { return mName; } set { mName = value ?? ""; } }
        public string GlobalId { get { return mGlobalId; } }
        public virtual string StepClassName { get { return GetType().Name; } }

        protected BaseClassIfc() { }
        /// <summary>
        /// A new entity always lives in a database: without one given, it gets a fresh default database.
        /// </summary>
        protected BaseClassIfc(DatabaseIfc db)
        {
            (db ?? new DatabaseIfc(false, ModelView.Ifc4NotAssigned)).Add(this);
        }
        /// <summary>
        /// The copy first joins db, or a fresh default database, through the one-argument
        /// constructor, and then takes the source's Name and GlobalId, so both entities carry the
        /// same GlobalId.
        /// </summary>
        protected BaseClassIfc(DatabaseIfc db, BaseClassIfc e) : this(db)
        {
            mName = e.mName;
            mGlobalId = e.mGlobalId;
        }
        protected void setGlobalId(string globalId) { mGlobalId = globalId; }
        /// <summary>
        /// Gives null when the dictionary is null, when the id is absent, or when the stored entity
        /// is not a T.
        /// </summary>
        protected static T Link<T>(ConcurrentDictionary<int, BaseClassIfc> dict, int id) where T : class
        {
            BaseClassIfc e;
            return dict != null && dict.TryGetValue(id, out e) ? e as T : null;
        }
        /// <summary>
        /// Null becomes "$", the STEP unset value; otherwise the result is "#" plus the step id, so
        /// id 42 gives "#42".
        /// </summary>
        protected static string Ref(BaseClassIfc e) { return e == null ? "$" : "#" + e.StepId; }
        /// <summary>
        /// Ids 3 and 7 give "(#3,#7)"; an empty list gives "()".
        /// </summary>
        protected static string RefList(IEnumerable<BaseClassIfc> list) { return "(" + string.Join(",", list.Select(x => "#" + x.StepId)) + ")"; }

        // STEP
        protected virtual string BuildStringSTEP(ReleaseVersion release) { return ""; }
        /// <summary>
        /// TrimStart drops leading commas, so a builder can put a comma before every argument:
        /// ",'x',$" becomes "'x',$".
        /// </summary>
        internal string ArgumentsSTEP(ReleaseVersion release) { return BuildStringSTEP(release).TrimStart(','); }
        /// <summary>
        /// An entity with no database is written as IFC4.
        /// </summary>
        public string StringSTEP() { return StringSTEP(mDatabase == null ? ReleaseVersion.IFC4 : mDatabase.Release); }
        /// <summary>
        /// For example, step id 5, class IfcWall and arguments "'x',$" give "#5=IFCWALL('x',$);".
        /// </summary>
        internal string StringSTEP(ReleaseVersion release) { return "#" + mStepId + "=" + StepClassName.ToUpperInvariant() + "(" + ArgumentsSTEP(release) + ");"; }
        /// <summary>
        /// pos moves forward through str and must not pass length; the base version only hands on
        /// to ReadStep.
        /// </summary>
        internal virtual void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            ReadStep(str, ref pos, release, length, dictionary);
        }
        internal virtual void ReadStep(string arg, ref int pos, ReleaseVersion schema, int length, ConcurrentDictionary<int, BaseClassIfc> dictionary) { }
        /// <summary>
        /// Parses the whole args string, starting at position 0.
        /// </summary>
        internal void ParseStep(string args, ReleaseVersion release, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            int pos = 0;
            ParseStep(args, ref pos, release, args.Length, dictionary);
        }

        // JSON
        public JObject getJson(BaseClassIfc host, SetJsonOptions options)
        {
            JObject obj = new JObject();
            obj["type"] = StepClassName;
            // The id is written only once the entity has a positive step id.
            if (mStepId > 0)
                obj["id"] = mStepId;
            setJSON(obj, host, options);
            return obj;
        }
        protected virtual void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
        {
            if (!string.IsNullOrEmpty(mGlobalId))
                obj["globalId"] = mGlobalId;
            if (!string.IsNullOrEmpty(mName))
                obj["Name"] = mName;
        }
        internal virtual void parseJSON(JObject obj) { parseJsonAttribute(obj); }
        internal virtual void parseJsonAttribute(JObject obj)
        {
            JToken token = obj["globalId"];
            if (token != null)
                mGlobalId = token.ToString();
            token = obj["Name"];
            if (token != null)
                Name = token.ToString();
        }

        // XML
        public XmlElement GetXML(XmlDocument doc, string name, BaseClassIfc host, Dictionary<string, XmlElement> processed)
        {
            XmlElement element = doc.CreateElement(string.IsNullOrEmpty(name) ? StepClassName : name, IfcSerializer.mXmlNamespace);
            string id = "i" + mStepId;
            element.SetAttribute("type", StepClassName);
            // A later visit with the same "i"+step id key writes only a ref attribute, so a shared
            // entity is written out in full only once.
            if (processed.ContainsKey(id))
            {
                element.SetAttribute("ref", id);
                return element;
            }
            element.SetAttribute("id", id);
            // The entity is registered before WriteXml runs, so any reference back to it during
            // its own writing comes out as a ref and not as endless nesting.
            processed[id] = element;
            WriteXml(element, host, processed);
            return element;
        }
        public XmlElement getXML(XmlDocument doc, string name, BaseClassIfc host, Dictionary<string, XmlElement> processed) { return GetXML(doc, name, host, processed); }
        public XmlElement getXmlElement(XmlDocument doc, string name, BaseClassIfc host, Dictionary<string, XmlElement> processed) { return GetXML(doc, name, host, processed); }
        public XmlElement StringXML(XmlDocument doc, string name, BaseClassIfc host, Dictionary<string, XmlElement> processed) { return GetXML(doc, name, host, processed); }
        protected void setAttribute(XmlElement element, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                element.SetAttribute(name, value);
        }
        internal virtual void WriteXml(XmlElement element, BaseClassIfc host, Dictionary<string, XmlElement> processed)
        {
            setAttribute(element, "globalId", mGlobalId);
            setAttribute(element, "Name", mName);
        }
        internal virtual void ReadXml(XmlElement element)
        {
            if (element.HasAttribute("globalId"))
                mGlobalId = element.GetAttribute("globalId");
            if (element.HasAttribute("Name"))
                Name = element.GetAttribute("Name");
        }

        /// <summary>
        /// Same class with the same STEP attributes (references compared by id).
        /// </summary>
        internal virtual bool IsEquivalentTo(BaseClassIfc obj, double tolerance)
        {
            if (ReferenceEquals(this, obj))
                return true;
            // Two entities match when their IFC4 argument text is equal, so references count as
            // equal when their step ids match.
            return obj != null && obj.GetType() == GetType() && obj.ArgumentsSTEP(ReleaseVersion.IFC4) == ArgumentsSTEP(ReleaseVersion.IFC4);
        }
        /// <summary>
        /// Gives the full STEP line, written under the database's release.
        /// </summary>
        public override string ToString() { return StringSTEP(); }
    }
}
