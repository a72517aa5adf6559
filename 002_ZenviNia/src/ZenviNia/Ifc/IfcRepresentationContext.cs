/*
 * Stores the two optional text attributes of an IFC representation context, an identifier and a
 * type, and carries them between the object and its JSON, STEP and XML forms. Each JSON and XML
 * reader or writer calls the base class first for the shared attributes and then handles these two
 * strings. An empty string counts as unset: STEP writes it as "$" and JSON leaves the key out.
 */
using ZenviNia.STEP;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Xml;

namespace ZenviNia.Ifc
{
  [Serializable]
  public abstract class IfcRepresentationContext : BaseClassIfc
  {
    /// <summary>
    /// Both fields start as empty strings rather than null, so the IsNullOrEmpty checks in the
    /// writers treat a never-set value and an empty one the same way.
    /// </summary>
    internal string mContextIdentifier = "", mContextType = "";
    public string ContextIdentifier { get { return mContextIdentifier; } set { mContextIdentifier = value; } }
    public string ContextType { get { return mContextType; } set { mContextType = value; } }
    protected IfcRepresentationContext() : base() { }
    protected IfcRepresentationContext(DatabaseIfc db) : base(db) { }
    protected IfcRepresentationContext(DatabaseIfc db, IfcRepresentationContext c, DuplicateOptions options) : base(db, c) { mContextIdentifier = c.mContextIdentifier; mContextType = c.mContextType; }
    internal override void parseJsonAttribute(JObject jObject)
    {
      base.parseJsonAttribute(jObject);
      JToken jtFA = jObject["ContextIdentifier"];
      if(jtFA != null)
        ContextIdentifier = jtFA.GetValue<string>();
      jtFA = jObject["ContextType"];
      if (jtFA != null)
        ContextType = jtFA.GetValue<string>();
    }
    protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
    {
      base.setJSON(obj, host, options);
      // In plain JSON style, a missing GlobalId gets a new GUID in ParserIfc encoding before the
      // attributes are written, so the JSON object always has an identifier.
      if (options.Style == SetJsonOptions.JsonStyle.JSON && string.IsNullOrEmpty(mGlobalId))
        setGlobalId(ParserIfc.EncodeGuid(Guid.NewGuid()));
      string sA = ContextIdentifier;
      if (!string.IsNullOrEmpty(sA))
        obj["ContextIdentifier"] = sA;
      string sType = ContextType;
      // An empty type returns early, so no ContextType key is written at all.
      if (string.IsNullOrEmpty(sType)) return;
      obj["ContextType"] = sType;
    }
    protected override string BuildStringSTEP(ReleaseVersion release)
    {
      // An identifier "Body" with no type yields the quoted, encoded identifier followed by ",$",
      // keeping the attribute order that ReadStep expects.
      return (string.IsNullOrEmpty(mContextIdentifier) ? "$" : "'" + ParserSTEP.Encode(mContextIdentifier) + "'") + "," +
        (string.IsNullOrEmpty(mContextType) ? "$" : "'" + ParserSTEP.Encode(mContextType) + "'");
    }
    internal override void ReadStep(string arg, ref int pos, ReleaseVersion schema, int length, System.Collections.Concurrent.ConcurrentDictionary<int, BaseClassIfc> dictionary)
    {
      // Reads the identifier first and the type second, and each StripString call moves pos past
      // one attribute; this order must match BuildStringSTEP.
      mContextIdentifier = ParserSTEP.Decode(ParserSTEP.StripString(arg, ref pos, length));
      mContextType = ParserSTEP.Decode(ParserSTEP.StripString(arg, ref pos, length));
    }
    internal override void ReadXml(XmlElement xmlElement)
    {
      base.ReadXml(xmlElement);
      if (xmlElement.HasAttribute("contextidentifier"))
        ContextIdentifier = xmlElement.Attributes["contextidentifier"].Value;
      if (xmlElement.HasAttribute("contexttype"))
        ContextType = xmlElement.Attributes["contexttype"].Value;
      // Child elements are read after the attributes, matching names in any case, so a child
      // element's value replaces an attribute of the same name.
      foreach (XmlNode x in xmlElement.ChildNodes)
      {
        string sName = x.Name;
        if (string.Compare(sName, "ContextIdentifier", true) == 0)
          mContextIdentifier = x.InnerText;
        else if (string.Compare(sName, "ContextType", true) == 0)
          ContextType = x.InnerText;
      }
    }
    internal override void WriteXml(XmlElement element, BaseClassIfc host, Dictionary<string, XmlElement> dictionary)
    {
      base.WriteXml(element, host, dictionary);
      setAttribute(element, "contextidentifier", ContextIdentifier);
      setAttribute(element, "contexttype", ContextType);
    }
  }
}
