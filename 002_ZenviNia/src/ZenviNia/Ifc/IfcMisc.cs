// The project's own IFC resources: profile properties and measures, materials, presentation, external references.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
    public interface IfcValue
    {
        object Value { get; }
    }
    /// <summary>
    /// A typed STEP value such as IFCAREAMEASURE(12.5); text values keep their raw text.
    /// </summary>
    [Serializable]
    public class IfcMeasureValue : IfcValue
    {
        /// <summary>
        /// mTypeName is the STEP keyword written before the parenthesis. mRaw is the text between
        /// the parentheses, so a value whose Measure is NaN can still be written back as it was
        /// read.
        /// </summary>
        internal string mTypeName, mRaw;
        public double Measure { get; set; }
        /// <summary>
        /// When Measure is NaN, Value returns the raw text instead of the number, so text and
        /// unparsed values still report what was read.
        /// </summary>
        public object Value { get { return double.IsNaN(Measure) ? (object)mRaw : Measure; } }
        /// <summary>
        /// The raw text is filled from the formatted number, so a constructed value never has a
        /// null mRaw. Parse then overwrites it with the text as read.
        /// </summary>
        internal IfcMeasureValue(string typeName, double measure) { mTypeName = typeName; Measure = measure; mRaw = ParserSTEP.DoubleToString(measure); }
        /// <summary>
        /// A numeric Measure is reformatted on every write, so changing Measure after parsing
        /// changes the output. For example, an area of 12.5 gives "IFCAREAMEASURE(" plus
        /// DoubleToString(12.5) plus ")". A NaN Measure writes mRaw back unchanged.
        /// </summary>
        internal string ToSTEP() { return mTypeName + "(" + (double.IsNaN(Measure) ? mRaw : ParserSTEP.DoubleToString(Measure)) + ")"; }
        /// <summary>
        /// Expects a field such as IFCAREAMEASURE(12.5). A field without '(' returns null, so "$"
        /// yields no value.
        /// </summary>
        internal static IfcMeasureValue Parse(string field)
        {
            int open = field.IndexOf('(');
            if (open < 0)
                return null;
            // The keyword is trimmed and upper-cased before matching, so "IfcAreaMeasure (" still
            // selects the area subclass.
            string type = field.Substring(0, open).Trim().ToUpperInvariant();
            // The text runs up to the last ')'. For IFCAREAMEASURE(12.5), open is 14 and the last
            // ')' is at 19, so 19 - 14 - 1 = 4 characters give "12.5". A field with '(' but no ')'
            // makes the length negative, and Substring throws.
            string raw = field.Substring(open + 1, field.LastIndexOf(')') - open - 1);
            double d = ParserSTEP.ParseDouble(raw);
            // Three keywords map to their subclasses. Any other keyword gets a base instance that
            // keeps its own name, so unknown measure types are still written back under the
            // keyword they were read with.
            IfcMeasureValue value = type == "IFCAREAMEASURE" ? new IfcAreaMeasure(d) : type == "IFCMASSPERLENGTHMEASURE" ? new IfcMassPerLengthMeasure(d) :
                type == "IFCMOMENTOFINERTIAMEASURE" ? new IfcMomentOfInertiaMeasure(d) : new IfcMeasureValue(type, d);
            // The parsed text replaces the formatted number, so a NaN result round-trips verbatim
            // through ToSTEP.
            value.mRaw = raw;
            return value;
        }
    }
    /// <summary>
    /// Each subclass only fixes the keyword passed to the base constructor. Its Measure, Value and
    /// writing behave as in IfcMeasureValue.
    /// </summary>
    [Serializable]
    public class IfcAreaMeasure : IfcMeasureValue { public IfcAreaMeasure(double value) : base("IFCAREAMEASURE", value) { } }
    [Serializable]
    public class IfcMassPerLengthMeasure : IfcMeasureValue { public IfcMassPerLengthMeasure(double value) : base("IFCMASSPERLENGTHMEASURE", value) { } }
    [Serializable]
    public class IfcMomentOfInertiaMeasure : IfcMeasureValue { public IfcMomentOfInertiaMeasure(double value) : base("IFCMOMENTOFINERTIAMEASURE", value) { } }

    [Serializable]
    public abstract class IfcProperty : BaseClassIfc
    {
        protected IfcProperty() { }
        /// <summary>
        /// The name is assigned after the database-registering base constructor has run.
        /// </summary>
        protected IfcProperty(DatabaseIfc db, string name) : base(db) { Name = name; }
    }
    [Serializable]
    public class IfcPropertySingleValue : IfcProperty
    {
        public IfcValue NominalValue { get; set; }
        internal IfcPropertySingleValue() { }
        public IfcPropertySingleValue(DatabaseIfc db, string name, IfcValue value) : base(db, name) { NominalValue = value; }
        /// <summary>
        /// Writes Name, then "$" for the description, then the nominal value, then "$" for the
        /// unit. Only an IfcMeasureValue is written. A null value, or any other IfcValue, becomes
        /// "$".
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            IfcMeasureValue m = NominalValue as IfcMeasureValue;
            return base.BuildStringSTEP(release) + "," + ParserSTEP.Quote(Name) + ",$," + (m == null ? "$" : m.ToSTEP()) + ",$";
        }
        /// <summary>
        /// Reads the name, skips the description field, and hands the nominal value field to
        /// IfcMeasureValue.Parse. A "$" there leaves NominalValue null.
        /// </summary>
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            Name = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
            ParserSTEP.StripField(str, ref pos, length);
            NominalValue = IfcMeasureValue.Parse(ParserSTEP.StripField(str, ref pos, length));
        }
    }

    /// <summary>
    /// A named set of properties attached to a profile (IFC4 IfcProfileProperties).
    /// </summary>
    [Serializable]
    public class IfcProfileProperties : BaseClassIfc
    {
        /// <summary>
        /// The properties are kept in insertion order, which is the order RefList writes them.
        /// </summary>
        internal List<IfcProperty> mProperties = new List<IfcProperty>();
        internal IfcProfileDef mProfileDefinition = null;
        public override string StepClassName { get { return "IfcProfileProperties"; } }
        /// <summary>
        /// A new dictionary is built on every call, so editing it does not change mProperties. When
        /// two properties share a name, the later one in the list wins.
        /// </summary>
        public Dictionary<string, IfcProperty> Properties
        {
            get
            {
                Dictionary<string, IfcProperty> result = new Dictionary<string, IfcProperty>();
                foreach (IfcProperty p in mProperties)
                    result[p.Name] = p;
                return result;
            }
        }
        internal IfcProfileProperties() { }
        /// <summary>
        /// Registering in profile.mHasProperties gives the profile a back link to this set. A null
        /// profile fails already at profile.Database.
        /// </summary>
        public IfcProfileProperties(string name, IfcProfileDef profile) : base(profile.Database)
        {
            Name = name;
            mProfileDefinition = profile;
            profile.mHasProperties.Add(this);
        }
        /// <summary>
        /// Looks up the first single-value property whose name matches exactly. It returns NaN when
        /// there is none or when its value is not a measure. For example, an unset "ShearAreaY"
        /// reads as NaN.
        /// </summary>
        protected double GetMeasure(string name)
        {
            IfcPropertySingleValue p = mProperties.OfType<IfcPropertySingleValue>().FirstOrDefault(x => x.Name == name);
            IfcMeasureValue m = p == null ? null : p.NominalValue as IfcMeasureValue;
            return m == null ? double.NaN : m.Measure;
        }
        /// <summary>
        /// Replaces the value of the first property with that name, or appends a new property
        /// created in this object's database. Repeated sets of one name therefore never add
        /// duplicates.
        /// </summary>
        protected void SetMeasure(string name, IfcMeasureValue value)
        {
            IfcPropertySingleValue p = mProperties.OfType<IfcPropertySingleValue>().FirstOrDefault(x => x.Name == name);
            if (p != null)
                p.NominalValue = value;
            else
                mProperties.Add(new IfcPropertySingleValue(mDatabase, name, value));
        }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // Field order is Name, "$" for the description, the property list, then the profile
            // reference. ParseStep reads the fields in the same order.
            return base.BuildStringSTEP(release) + "," + ParserSTEP.Quote(Name) + ",$," + RefList(mProperties) + "," + Ref(mProfileDefinition);
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            Name = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
            ParserSTEP.StripField(str, ref pos, length);
            // Links that resolve to null are filtered out, so the list holds only properties found
            // in the dictionary.
            mProperties = ParserSTEP.StripListLink(str, ref pos, length).Select(x => Link<IfcProperty>(dict, x)).Where(x => x != null).ToList();
            mProfileDefinition = Link<IfcProfileDef>(dict, ParserSTEP.StripLink(str, ref pos, length));
            // Restores the same profile back link that the public constructor adds.
            if (mProfileDefinition != null)
                mProfileDefinition.mHasProperties.Add(this);
        }
    }
    /// <summary>
    /// The standard mechanical property set of a profile; each value set becomes a single-value property.
    /// </summary>
    [Serializable]
    public class Pset_ProfileMechanical : IfcProfileProperties
    {
        /// <summary>
        /// The set's name is fixed, and every property below is stored as a single-value property
        /// under its own name.
        /// </summary>
        public Pset_ProfileMechanical(IfcProfileDef profile) : base("Pset_ProfileMechanical", profile) { }
        /// <summary>
        /// Each getter returns NaN until set. Each setter wraps the number in the measure type
        /// whose keyword is written. For example, CrossSectionArea = 12.5 adds or updates
        /// "CrossSectionArea" holding IFCAREAMEASURE(12.5).
        /// </summary>
        public double MassPerLength { get { return GetMeasure("MassPerLength"); } set { SetMeasure("MassPerLength", new IfcMassPerLengthMeasure(value)); } }
        public double CrossSectionArea { get { return GetMeasure("CrossSectionArea"); } set { SetMeasure("CrossSectionArea", new IfcAreaMeasure(value)); } }
        public double MomentOfInertiaY { get { return GetMeasure("MomentOfInertiaY"); } set { SetMeasure("MomentOfInertiaY", new IfcMomentOfInertiaMeasure(value)); } }
        public double MomentOfInertiaZ { get { return GetMeasure("MomentOfInertiaZ"); } set { SetMeasure("MomentOfInertiaZ", new IfcMomentOfInertiaMeasure(value)); } }
        public double TorsionalConstantX { get { return GetMeasure("TorsionalConstantX"); } set { SetMeasure("TorsionalConstantX", new IfcMomentOfInertiaMeasure(value)); } }
        public double ShearAreaY { get { return GetMeasure("ShearAreaY"); } set { SetMeasure("ShearAreaY", new IfcAreaMeasure(value)); } }
        public double ShearAreaZ { get { return GetMeasure("ShearAreaZ"); } set { SetMeasure("ShearAreaZ", new IfcAreaMeasure(value)); } }
    }
    /// <summary>
    /// The IFC2x3 structural profile properties record (21 optional values after ProfileName and ProfileDefinition).
    /// </summary>
    [Serializable]
    public class IfcStructuralProfileProperties : IfcProfileProperties
    {
        /// <summary>
        /// There are 21 slots, all NaN at first. Slots 4, 5, 7, 8, 12 and 13 are exposed as
        /// properties; the others are only carried from ParseStep to BuildStringSTEP.
        /// </summary>
        internal double[] mValues = Enumerable.Repeat(double.NaN, 21).ToArray();
        public override string StepClassName { get { return "IfcStructuralProfileProperties"; } }
        public double CrossSectionArea { get { return mValues[4]; } set { mValues[4] = value; } }
        public double TorsionalConstantX { get { return mValues[5]; } set { mValues[5] = value; } }
        public double MomentOfInertiaY { get { return mValues[7]; } set { mValues[7] = value; } }
        public double MomentOfInertiaZ { get { return mValues[8]; } set { mValues[8] = value; } }
        public double ShearDeformationAreaZ { get { return mValues[12]; } set { mValues[12] = value; } }
        public double ShearDeformationAreaY { get { return mValues[13]; } set { mValues[13] = value; } }
        internal IfcStructuralProfileProperties() { }
        /// <summary>
        /// The set takes its name from the profile it describes.
        /// </summary>
        public IfcStructuralProfileProperties(IfcProfileDef profile) : base(profile.Name, profile) { }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // base.BuildStringSTEP is not called, so the IfcProfileProperties layout is not used.
            // The record is ProfileName, ProfileDefinition, then all 21 slots in index order.
            return "," + ParserSTEP.Quote(Name) + "," + Ref(mProfileDefinition) + string.Concat(mValues.Select(v => "," + ParserSTEP.DoubleToString(v)));
        }
        /// <summary>
        /// Reads the same layout BuildStringSTEP writes, without calling base. The fields must stay
        /// in this order, and the 21 doubles fill mValues slot by slot.
        /// </summary>
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            Name = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
            mProfileDefinition = Link<IfcProfileDef>(dict, ParserSTEP.StripLink(str, ref pos, length));
            // Adds the profile back link just as the IfcProfileProperties constructor does.
            if (mProfileDefinition != null)
                mProfileDefinition.mHasProperties.Add(this);
            for (int i = 0; i < mValues.Length; i++)
                mValues[i] = ParserSTEP.StripDouble(str, ref pos, length);
        }
    }

    [Serializable]
    public abstract class IfcExternalReference : BaseClassIfc, IfcResourceObjectSelect
    {
        internal string mLocation = "", mIdentification = "";
        /// <summary>
        /// This list is filled by IfcExternalReferenceRelationship through the HasExternalReference
        /// property, and is not written by BuildStringSTEP.
        /// </summary>
        private readonly List<IfcExternalReferenceRelationship> mHasExternalReference = new List<IfcExternalReferenceRelationship>();
        public string Identification { get { return mIdentification; } set { mIdentification = value; } }
        public List<IfcExternalReferenceRelationship> HasExternalReference { get { return mHasExternalReference; } }
        protected IfcExternalReference() { }
        protected IfcExternalReference(DatabaseIfc db) : base(db) { }
        /// <summary>
        /// Field order is Location, Identification, Name. Subclasses append their fields after
        /// these.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            return base.BuildStringSTEP(release) + "," + ParserSTEP.Quote(mLocation) + "," + ParserSTEP.Quote(mIdentification) + "," + ParserSTEP.Quote(Name);
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            mLocation = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
            mIdentification = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
            Name = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
        }
    }
    [Serializable]
    public class IfcClassificationReference : IfcExternalReference
    {
        internal string mDescription = "", mSort = "";
        public string Sort { get { return mSort; } set { mSort = value; } }
        internal IfcClassificationReference() { }
        public IfcClassificationReference(DatabaseIfc db) : base(db) { }
        /// <summary>
        /// After the base fields, the next field is always written as "$" and skipped on read,
        /// followed by Description and Sort.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            return base.BuildStringSTEP(release) + ",$," + ParserSTEP.Quote(mDescription) + "," + ParserSTEP.Quote(mSort);
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            ParserSTEP.StripField(str, ref pos, length);
            mDescription = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
            mSort = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
        }
    }
    /// <summary>
    /// Links an external reference to resource objects; each related object lists it in HasExternalReference.
    /// </summary>
    [Serializable]
    public class IfcExternalReferenceRelationship : BaseClassIfc
    {
        /// <summary>
        /// The reference is set once, by either the constructor or ParseStep. RelatingReference
        /// exposes no setter.
        /// </summary>
        internal IfcExternalReference mRelatingReference = null;
        internal List<BaseClassIfc> mRelatedResourceObjects = new List<BaseClassIfc>();
        public IfcExternalReference RelatingReference { get { return mRelatingReference; } }
        internal IfcExternalReferenceRelationship() { }
        public IfcExternalReferenceRelationship(IfcExternalReference reference, IfcResourceObjectSelect related) : base(reference.Database)
        {
            mRelatingReference = reference;
            // The cast requires the related object to be a BaseClassIfc, or it throws
            // InvalidCastException. Registering this relationship on the object gives it a back
            // link.
            mRelatedResourceObjects.Add((BaseClassIfc)related);
            related.HasExternalReference.Add(this);
        }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // Writes Name, "$" for the description, the relating reference, then the related
            // objects.
            return base.BuildStringSTEP(release) + "," + ParserSTEP.Quote(Name) + ",$," + Ref(mRelatingReference) + "," + RefList(mRelatedResourceObjects);
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            Name = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
            ParserSTEP.StripField(str, ref pos, length);
            mRelatingReference = Link<IfcExternalReference>(dict, ParserSTEP.StripLink(str, ref pos, length));
            // Related links that resolve to null are dropped before the back links are rebuilt.
            mRelatedResourceObjects = ParserSTEP.StripListLink(str, ref pos, length).Select(x => Link<BaseClassIfc>(dict, x)).Where(x => x != null).ToList();
            // Only related objects implementing IfcResourceObjectSelect get the back link. Other
            // objects stay in the list without one.
            foreach (IfcResourceObjectSelect related in mRelatedResourceObjects.OfType<IfcResourceObjectSelect>())
                related.HasExternalReference.Add(this);
        }
    }

    [Serializable]
    public class IfcMaterial : BaseClassIfc { internal IfcMaterial() { } }
    [Serializable]
    public class IfcMaterialLayer : BaseClassIfc { internal IfcMaterialLayer() { } }
    [Serializable]
    public class IfcMaterialLayerSet : BaseClassIfc { internal IfcMaterialLayerSet() { } }
    [Serializable]
    public class IfcMaterialLayerSetUsage : BaseClassIfc { internal IfcMaterialLayerSetUsage() { } }
    [Serializable]
    public class IfcMaterialProfileSet : BaseClassIfc { internal IfcMaterialProfileSet() { } }
    [Serializable]
    public class IfcMaterialProfile : BaseClassIfc
    {
        internal string mDescription = "", mCategory = "";
        /// <summary>
        /// The material is held as a BaseClassIfc link, so any entity read at that position is kept
        /// as it is.
        /// </summary>
        internal BaseClassIfc mMaterial = null;
        internal IfcProfileDef mProfile = null;
        /// <summary>
        /// NaN marks an unset priority and is written as "$".
        /// </summary>
        internal double mPriority = double.NaN;
        public IfcProfileDef Profile { get { return mProfile; } }
        internal IfcMaterialProfile() { }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // Order is Name, Description, Material, Profile, Priority, Category. A set priority is
            // truncated to an integer, so 2.7 is written as "2". The NaN check keeps an unset
            // value from being cast.
            return base.BuildStringSTEP(release) + "," + ParserSTEP.Quote(Name) + "," + ParserSTEP.Quote(mDescription) + "," + Ref(mMaterial) + "," + Ref(mProfile) + "," +
                (double.IsNaN(mPriority) ? "$" : ((int)mPriority).ToString(CultureInfo.InvariantCulture)) + "," + ParserSTEP.Quote(mCategory);
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            Name = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
            mDescription = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
            mMaterial = Link<BaseClassIfc>(dict, ParserSTEP.StripLink(str, ref pos, length));
            mProfile = Link<IfcProfileDef>(dict, ParserSTEP.StripLink(str, ref pos, length));
            // The priority is read as a double and is only turned into an integer when written.
            mPriority = ParserSTEP.StripDouble(str, ref pos, length);
            mCategory = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
        }
    }

    [Serializable]
    public class IfcColourRgb : BaseClassIfc { internal IfcColourRgb() { } }
    [Serializable]
    public class IfcSurfaceStyleShading : BaseClassIfc { internal IfcSurfaceStyleShading() { } }
    [Serializable]
    public class IfcSurfaceStyleRendering : IfcSurfaceStyleShading { internal IfcSurfaceStyleRendering() { } }
    [Serializable]
    public class IfcPresentationStyle : BaseClassIfc { internal IfcPresentationStyle() { } }
    [Serializable]
    public class IfcPresentationStyleAssignment : BaseClassIfc { internal IfcPresentationStyleAssignment() { } }

    /// <summary>
    /// A layer; adding an item to AssignedItems makes this the item's LayerAssignment.
    /// </summary>
    [Serializable]
    public class IfcPresentationLayerAssignment : BaseClassIfc
    {
        /// <summary>
        /// Collection&lt;T&gt; routes Add and Insert through InsertItem, so either one sets the
        /// item's LayerAssignment to this layer. Replacing an item by index or removing it does not
        /// call this override.
        /// </summary>
        public class ItemCollection : Collection<IfcRepresentationItem>
        {
            private readonly IfcPresentationLayerAssignment mLayer;
            internal ItemCollection(IfcPresentationLayerAssignment layer) { mLayer = layer; }
            protected override void InsertItem(int index, IfcRepresentationItem item)
            {
                base.InsertItem(index, item);
                item.LayerAssignment = mLayer;
            }
        }
        internal string mDescription = "", mIdentifier = "";
        private readonly ItemCollection mAssignedItems;
        public ItemCollection AssignedItems { get { return mAssignedItems; } }
        /// <summary>
        /// The collection is created with a reference back to this layer, which it assigns to each
        /// inserted item.
        /// </summary>
        internal IfcPresentationLayerAssignment() { mAssignedItems = new ItemCollection(this); }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // Order is Name, Description, the assigned items, then Identifier.
            return base.BuildStringSTEP(release) + "," + ParserSTEP.Quote(Name) + "," + ParserSTEP.Quote(mDescription) + "," + RefList(mAssignedItems) + "," + ParserSTEP.Quote(mIdentifier);
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            Name = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
            mDescription = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
            // Parsed items go through the collection's Add, so each one gets this layer as its
            // LayerAssignment, just like items added in code.
            foreach (IfcRepresentationItem item in ParserSTEP.StripListLink(str, ref pos, length).Select(x => Link<IfcRepresentationItem>(dict, x)).Where(x => x != null))
                mAssignedItems.Add(item);
            mIdentifier = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
        }
    }
    /// <summary>
    /// Applies presentation styles to one representation item; setting Item makes this its StyledByItem.
    /// </summary>
    [Serializable]
    public class IfcStyledItem : IfcRepresentationItem
    {
        public class StyleSettings { }
        private IfcRepresentationItem mItem = null;
        internal List<BaseClassIfc> mStyles = new List<BaseClassIfc>();
        public IfcRepresentationItem Item
        {
            get { return mItem; }
            // The old item's StyledByItem is cleared only while it still points here. An item
            // already restyled by another IfcStyledItem keeps that link.
            set
            {
                if (mItem != null && mItem.mStyledByItem == this)
                    mItem.mStyledByItem = null;
                mItem = value;
                if (value != null)
                    value.mStyledByItem = this;
            }
        }
        internal IfcStyledItem() { }
        /// <summary>
        /// Items are equivalent when they share a Name and have the same number of styles, with
        /// each style equivalent to the one at the same position. The styled Item itself is not
        /// compared, and styles [A, B] against [B, A] only match if A and B are equivalent to each
        /// other.
        /// </summary>
        internal override bool IsEquivalentTo(BaseClassIfc obj, double tolerance)
        {
            IfcStyledItem other = obj as IfcStyledItem;
            return other != null && other.Name == Name && other.mStyles.Count == mStyles.Count && mStyles.Zip(other.mStyles, (a, b) => a.IsEquivalentTo(b, tolerance)).All(x => x);
        }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // Order is Item, Styles, Name. ParseStep reads the fields in the same order.
            return base.BuildStringSTEP(release) + "," + Ref(mItem) + "," + RefList(mStyles) + "," + ParserSTEP.Quote(Name);
        }
        internal override void ParseStep(string str, ref int pos, ReleaseVersion release, int length, ConcurrentDictionary<int, BaseClassIfc> dict)
        {
            base.ParseStep(str, ref pos, release, length, dict);
            // Parsing assigns through the Item property rather than the field, so the parsed item
            // gets this as its StyledByItem.
            Item = Link<IfcRepresentationItem>(dict, ParserSTEP.StripLink(str, ref pos, length));
            // Style links that resolve to null are dropped, so the list length can be smaller than
            // the list in the file.
            mStyles = ParserSTEP.StripListLink(str, ref pos, length).Select(x => Link<BaseClassIfc>(dict, x)).Where(x => x != null).ToList();
            Name = ParserSTEP.Decode(ParserSTEP.StripString(str, ref pos, length));
        }
    }
}
