// The project's own IFC objects: root entities, products, contexts and units, element types and relationships.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
    /// <summary>
    /// Where a member's axis meets its section: IFC numbering, DEFAULT = 0, BOTLEFT = 1 ... TOPRIGHT = 9, CENTROID = 10.
    /// </summary>
    public enum IfcCardinalPointReference { DEFAULT, BOTLEFT, BOTMID, BOTRIGHT, MIDLEFT, MID, MIDRIGHT, TOPLEFT, TOPMID, TOPRIGHT, CENTROID }

    /// <summary>
    /// Entities with a GlobalId, owner history, Name and Description (the first four STEP attributes).
    /// </summary>
    [Serializable]
    public abstract class IfcRoot : BaseClassIfc
    {
        /// <summary>
        /// Starts as an empty string rather than null, so BuildStringSTEP has a value to pass to
        /// Quote on an entity that never had a description set.
        /// </summary>
        internal string mDescription = "";
        /// <summary>
        /// Leaves mGlobalId unset; ParseStep reads it from the first attribute after the base
        /// fields.
        /// </summary>
        protected IfcRoot() { }
        /// <summary>
        /// A fresh Guid is encoded by ParserIfc.EncodeGuid, so each entity created through this
        /// constructor gets its own GlobalId.
        /// </summary>
        protected IfcRoot(DatabaseIfc db) : base(db) { mGlobalId = ParserIfc.EncodeGuid(Guid.NewGuid()); }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // Writes GlobalId, then OwnerHistory as $ (unset), then Name and Description. GlobalId
            // goes between literal quotes and not through Quote. ParseStep must read the fields in
            // this same order.
            return base.BuildStringSTEP(release) + ",'" + mGlobalId + "',$," + ParserSTEP.Quote(Name) + "," + ParserSTEP.Quote(mDescription);
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            // The base attributes come first in the record, so the base parse has to advance pos
            // past them before this class reads its own fields.
            base.ParseStep(str, ref pos, release, length, dict);
            mGlobalId = ParserSTEP.StripString(str, ref pos, length);
            // The OwnerHistory field is read and thrown away, which keeps pos in step with the $
            // that BuildStringSTEP writes in that position.
            ParserSTEP.StripField(str, ref pos, length);
            // Name and Description are decoded after being stripped, so escaped characters in the
            // file become plain text in memory.
            Name = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
            mDescription = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
        }
    }

    [Serializable]
    public abstract class IfcProduct : IfcRoot
    {
        /// <summary>
        /// Curves already generated for entities during one solution, so each is generated once.
        /// </summary>
        public class GeometryCache
        {
            /// <summary>
            /// A ConcurrentDictionary lets several threads read and write the cache at once;
            /// entries are keyed by entity reference.
            /// </summary>
            private readonly ConcurrentDictionary<BaseClassIfc, Curve> mCurves = new ConcurrentDictionary<BaseClassIfc, Curve>();
            public Curve getCurve(BaseClassIfc entity)
            {
                Curve c;
                // Returns null on a miss. A curve stored as null cannot be told apart from one
                // that was never stored.
                return mCurves.TryGetValue(entity, out c) ? c : null;
            }
            /// <summary>
            /// The indexer replaces any earlier curve for the same entity, so the last write wins.
            /// </summary>
            public void setCurve(BaseClassIfc entity, Curve curve) { mCurves[entity] = curve; }
        }
        protected IfcProduct() { }
    }
    [Serializable]
    public abstract class IfcElement : IfcProduct { protected IfcElement() { } }
    [Serializable]
    public abstract class IfcSpatialElement : IfcProduct { protected IfcSpatialElement() { } }
    [Serializable]
    public abstract class IfcPositioningElement : IfcProduct { protected IfcPositioningElement() { } }
    [Serializable]
    public abstract class IfcLinearElement : IfcPositioningElement { protected IfcLinearElement() { } }
    [Serializable]
    public class IfcGroup : IfcRoot { internal IfcGroup() { } }

    /// <summary>
    /// A representation (set of items) and the products that use it.
    /// </summary>
    [Serializable]
    public abstract class IfcShapeModel : BaseClassIfc
    {
        /// <summary>
        /// Read-only field created once; OfProducts hands out this same list, so callers add and
        /// remove products on it directly.
        /// </summary>
        private readonly List<IfcProduct> mOfProducts = new List<IfcProduct>();
        public List<IfcProduct> OfProducts { get { return mOfProducts; } }
        protected IfcShapeModel() { }
    }

    [Serializable]
    public abstract class IfcContext : IfcRoot
    {
        /// <summary>
        /// Stays null until a subclass constructor or ParseStep sets it; Ref(mUnitsInContext) then
        /// writes whatever is held.
        /// </summary>
        internal IfcUnitAssignment mUnitsInContext = null;
        private readonly List<IfcRelDeclares> mDeclares = new List<IfcRelDeclares>();
        public IfcUnitAssignment UnitsInContext { get { return mUnitsInContext; } }
        public List<IfcRelDeclares> Declares { get { return mDeclares; } }
        protected IfcContext() { }
        protected IfcContext(DatabaseIfc db, string name) : base(db) { Name = name; }
        /// <summary>
        /// The four $ fill ObjectType, LongName, Phase and RepresentationContexts, which lie
        /// between Description and UnitsInContext in the IFC context record.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",$,$,$,$," + Ref(mUnitsInContext); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            // Skips the same four fields that BuildStringSTEP writes as $, so the next field read
            // is the unit assignment link.
            for (int i = 0; i < 4; i++)
                ParserSTEP.StripField(str, ref pos, length);
            mUnitsInContext = Link<IfcUnitAssignment>(dict, ParserSTEP.StripLink(str, ref pos, length));
        }
    }
    [Serializable]
    public class IfcProjectLibrary : IfcContext
    {
        internal IfcProjectLibrary() { }
        /// <summary>
        /// A library in the given length unit; the database's ScaleSI follows that unit.
        /// </summary>
        public IfcProjectLibrary(DatabaseIfc db, string name, IfcUnitAssignment.Length units) : base(db, name)
        {
            // The unit assignment must be built before the scale is read from it. For example,
            // Millimetre gives an SI unit with prefix MILLI, so ScaleSI becomes 0.001.
            mUnitsInContext = new IfcUnitAssignment(mDatabase, units);
            // This sets the scale on the whole shared database, not only on this library, so a
            // second library in another unit replaces it.
            mDatabase.ScaleSI = mUnitsInContext.LengthScaleSI();
        }
    }

    [Serializable]
    public class IfcUnitAssignment : BaseClassIfc
    {
        public enum Length { Millimetre, Centimetre, Metre, Inch, Foot }
        /// <summary>
        /// Holds SI units and conversion-based units mixed together, in file order; LengthScaleSI
        /// depends on that order.
        /// </summary>
        internal List<BaseClassIfc> mUnits = new List<BaseClassIfc>();
        internal IfcUnitAssignment() { }
        public IfcUnitAssignment(DatabaseIfc db, Length length) : base(db)
        {
            // Inch and foot have no SI prefix, so they are built as a conversion-based unit: a
            // metre SI unit, a measure holding 0.0254 or 0.3048, and a named unit that points at
            // that measure.
            if (length == Length.Inch || length == Length.Foot)
            {
                IfcSIUnit metre = new IfcSIUnit(mDatabase, "LENGTHUNIT", "", "METRE");
                IfcMeasureWithUnit factor = new IfcMeasureWithUnit(mDatabase, new IfcMeasureValue("IFCLENGTHMEASURE", length == Length.Inch ? 0.0254 : 0.3048), metre);
                mUnits.Add(new IfcConversionBasedUnit(mDatabase, "LENGTHUNIT", length == Length.Inch ? "INCH" : "FOOT", factor));
            }
            else
                mUnits.Add(new IfcSIUnit(mDatabase, "LENGTHUNIT", length == Length.Millimetre ? "MILLI" : length == Length.Centimetre ? "CENTI" : "", "METRE"));
        }
        /// <summary>
        /// Metres per model length unit (1 when no length unit is assigned).
        /// </summary>
        internal double LengthScaleSI()
        {
            // Scans in list order and returns on the first length unit found. Any later length
            // units are ignored.
            foreach (BaseClassIfc u in mUnits)
            {
                IfcSIUnit si = u as IfcSIUnit;
                if (si != null && si.mUnitType == "LENGTHUNIT")
                    return si.Scale();
                IfcConversionBasedUnit cb = u as IfcConversionBasedUnit;
                if (cb != null && cb.mUnitType == "LENGTHUNIT" && cb.mConversionFactor != null)
                    return cb.mConversionFactor.mValue.Measure * (cb.mConversionFactor.mUnit == null ? 1 : cb.mConversionFactor.mUnit.Scale());
            }
            // Also reached when the list is empty, or when a conversion-based length unit has no
            // factor.
            return 1;
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + RefList(mUnits); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            // Links that do not resolve to an entity are dropped, so the list can be shorter than
            // the one in the file.
            mUnits = ParserSTEP.StripListLink(str, ref pos, length).Select(x => Link<BaseClassIfc>(dict, x)).Where(x => x != null).ToList();
        }
    }
    [Serializable]
    public class IfcSIUnit : BaseClassIfc
    {
        internal string mUnitType = "", mPrefix = "", mUnitName = "";
        internal IfcSIUnit() { }
        internal IfcSIUnit(DatabaseIfc db, string unitType, string prefix, string name) : base(db) { mUnitType = unitType; mPrefix = prefix; mUnitName = name; }
        /// <summary>
        /// Prefixes other than these four, including the empty one, give 1. For example, CENTI
        /// gives 0.01.
        /// </summary>
        internal double Scale() { return mPrefix == "MILLI" ? 0.001 : mPrefix == "CENTI" ? 0.01 : mPrefix == "KILO" ? 1000 : mPrefix == "DECI" ? 0.1 : 1; }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // Dimensions are written as *. Unit type and name are written as dotted enums, and an
            // empty prefix is written as $.
            return base.BuildStringSTEP(release) + ",*,." + mUnitType + ".," + (string.IsNullOrEmpty(mPrefix) ? "$" : "." + mPrefix + ".") + ",." + mUnitName + ".";
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            // Skips the Dimensions field.
            ParserSTEP.StripField(str, ref pos, length);
            mUnitType = ParserSTEP.StripEnum(str, ref pos, length);
            // Strips any $, so an unset prefix ends up as the empty string that Scale treats as 1
            // and BuildStringSTEP writes back as $.
            mPrefix = ParserSTEP.StripEnum(str, ref pos, length).Replace("$", "");
            mUnitName = ParserSTEP.StripEnum(str, ref pos, length);
        }
    }
    [Serializable]
    public class IfcMeasureWithUnit : BaseClassIfc
    {
        internal IfcMeasureValue mValue = null;
        internal IfcSIUnit mUnit = null;
        internal IfcMeasureWithUnit() { }
        internal IfcMeasureWithUnit(DatabaseIfc db, IfcMeasureValue value, IfcSIUnit unit) : base(db) { mValue = value; mUnit = unit; }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + mValue.ToSTEP() + "," + Ref(mUnit); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            // The value is parsed from the raw field text, type name included, rather than from a
            // link.
            mValue = IfcMeasureValue.Parse(ParserSTEP.StripField(str, ref pos, length));
            // The unit is linked only as an IfcSIUnit. LengthScaleSI reads its Scale and treats a
            // null unit as 1.
            mUnit = Link<IfcSIUnit>(dict, ParserSTEP.StripLink(str, ref pos, length));
        }
    }
    [Serializable]
    public class IfcConversionBasedUnit : BaseClassIfc
    {
        internal string mUnitType = "";
        internal IfcMeasureWithUnit mConversionFactor = null;
        internal IfcConversionBasedUnit() { }
        internal IfcConversionBasedUnit(DatabaseIfc db, string unitType, string name, IfcMeasureWithUnit factor) : base(db) { mUnitType = unitType; Name = name; mConversionFactor = factor; }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // Dimensions are written as $, followed by unit type, name and a link to the
            // conversion factor.
            return base.BuildStringSTEP(release) + ",$,." + mUnitType + ".," + ParserSTEP.Quote(Name) + "," + Ref(mConversionFactor);
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            // Skips Dimensions, which keeps the reader aligned with the $ that BuildStringSTEP
            // writes.
            ParserSTEP.StripField(str, ref pos, length);
            mUnitType = ParserSTEP.StripEnum(str, ref pos, length);
            Name = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
            mConversionFactor = Link<IfcMeasureWithUnit>(dict, ParserSTEP.StripLink(str, ref pos, length));
        }
    }

    [Serializable]
    public abstract class IfcElementType : IfcRoot
    {
        /// <summary>
        /// The predefined type starts as NOTDEFINED and keeps that value when the file gives none.
        /// </summary>
        internal string mTag = "", mElementType = "", mPredefinedType = "NOTDEFINED";
        private readonly List<IfcRelNests> mIsNestedBy = new List<IfcRelNests>();
        public List<IfcRelNests> IsNestedBy { get { return mIsNestedBy; } }
        /// <summary>
        /// The material (for example an IfcMaterialProfile) associated by an IfcRelAssociatesMaterial.
        /// </summary>
        public BaseClassIfc MaterialSelect { get; internal set; }
        protected IfcElementType() { }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // The three $ stand for ApplicableOccurrence, HasPropertySets and RepresentationMaps,
            // which come before Tag in the type record. The predefined type is written as a dotted
            // enum.
            return base.BuildStringSTEP(release) + ",$,$,$," + ParserSTEP.Quote(mTag) + "," + ParserSTEP.Quote(mElementType) + ",." + mPredefinedType + ".";
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            // Skips those three fields so that Tag is the next string read.
            for (int i = 0; i < 3; i++)
                ParserSTEP.StripField(str, ref pos, length);
            mTag = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
            mElementType = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
            string predefined = ParserSTEP.StripEnum(str, ref pos, length);
            // An empty enum field keeps the NOTDEFINED default instead of storing an empty string.
            if (!string.IsNullOrEmpty(predefined))
                mPredefinedType = predefined;
        }
    }
    [Serializable]
    public class IfcBeamType : IfcElementType { internal IfcBeamType() { } }
    [Serializable]
    public class IfcColumnType : IfcElementType { internal IfcColumnType() { } }
    [Serializable]
    public class IfcMemberType : IfcElementType { internal IfcMemberType() { } }
    [Serializable]
    public class IfcSlabType : IfcElementType { internal IfcSlabType() { } }
    [Serializable]
    public class IfcWallType : IfcElementType { internal IfcWallType() { } }

    [Serializable]
    public class IfcRelDeclares : IfcRoot
    {
        internal IfcContext mRelatingContext = null;
        private List<BaseClassIfc> mRelatedDefinitions = new List<BaseClassIfc>();
        public List<BaseClassIfc> RelatedDefinitions { get { return mRelatedDefinitions; } }
        internal IfcRelDeclares() { }
        /// <summary>
        /// The relating context comes before the list of related definitions, which is the order
        /// ParseStep reads them.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + Ref(mRelatingContext) + "," + RefList(mRelatedDefinitions); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mRelatingContext = Link<IfcContext>(dict, ParserSTEP.StripLink(str, ref pos, length));
            // Related definitions that do not resolve are dropped.
            mRelatedDefinitions = ParserSTEP.StripListLink(str, ref pos, length).Select(x => Link<BaseClassIfc>(dict, x)).Where(x => x != null).ToList();
            // Registers this relation on the context so it can be reached through Declares.
            // Nothing is added when the context link did not resolve.
            if (mRelatingContext != null)
                mRelatingContext.Declares.Add(this);
        }
    }
    [Serializable]
    public class IfcRelNests : IfcRoot
    {
        internal BaseClassIfc mRelatingObject = null;
        private List<BaseClassIfc> mRelatedObjects = new List<BaseClassIfc>();
        public List<BaseClassIfc> RelatedObjects { get { return mRelatedObjects; } }
        internal IfcRelNests() { }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + Ref(mRelatingObject) + "," + RefList(mRelatedObjects); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mRelatingObject = Link<BaseClassIfc>(dict, ParserSTEP.StripLink(str, ref pos, length));
            mRelatedObjects = ParserSTEP.StripListLink(str, ref pos, length).Select(x => Link<BaseClassIfc>(dict, x)).Where(x => x != null).ToList();
            // Only an element type on the relating side gets the back-link in IsNestedBy.
            // Relations nesting other objects are stored but not linked back.
            IfcElementType type = mRelatingObject as IfcElementType;
            if (type != null)
                type.IsNestedBy.Add(this);
        }
    }
    [Serializable]
    public class IfcRelAssociatesMaterial : IfcRoot
    {
        internal List<BaseClassIfc> mRelatedObjects = new List<BaseClassIfc>();
        internal BaseClassIfc mRelatingMaterial = null;
        internal IfcRelAssociatesMaterial() { }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + RefList(mRelatedObjects) + "," + Ref(mRelatingMaterial); }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mRelatedObjects = ParserSTEP.StripListLink(str, ref pos, length).Select(x => Link<BaseClassIfc>(dict, x)).Where(x => x != null).ToList();
            mRelatingMaterial = Link<BaseClassIfc>(dict, ParserSTEP.StripLink(str, ref pos, length));
            // Each related element type gets this material. A type named by several material
            // relations keeps the one parsed last.
            foreach (IfcElementType type in mRelatedObjects.OfType<IfcElementType>())
                type.MaterialSelect = mRelatingMaterial;
        }
    }
}
