/*
 * Base for IFC representation items: it tracks the item's presentation layer assignment, the
 * styled item that applies to it, and the shape models it belongs to, and carries these through
 * duplication, equivalence checks, JSON and XML. The nested GeometryOptions and
 * GeometryGenerateOptions bundle the tolerances and flags used when geometry is produced. Their
 * copy constructors copy the stored settings, and CreateCopy returns a copy of the concrete type.
 * Links to layers and styles are mostly made from the other side: readers and the duplication
 * constructor add this item to a layer's AssignedItems or set a styled item's Item, rather than
 * writing the fields here.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Xml;

namespace ZenviNia.Ifc
{
  [Serializable]
  public abstract class IfcRepresentationItem : BaseClassIfc, IfcLayeredItem
  {
    public abstract class GeometryOptions
    {
      /// <summary>
      /// The default angle tolerance equals π/1800 radians, which is 0.1 degree; a zero deviation
      /// tolerance means DeviationTolerance falls back to the tolerance.
      /// </summary>
      private double mTolerance = 0.000001, mDeviationTolerance = 0, mAngTol = 0.0017453292519943296, mShortLineLength = 0;
      private bool mExtrusionFaceBased = false;

      protected bool mPermanentChange = false;
      private double mTargetExtrusionDepth = double.NaN;

      private IfcProfileDef mNominatedProfile = null;
      /// <summary>
      /// A default of 22 degrees, converted to radians.
      /// </summary>
      private double mMeshUnweldAngle = 22 * Math.PI / 180.0;
      private int mMaxFacesFacetedAsBrep = 0;
      private bool mGenerateAdvancedBreparation = false, mForce = false, mImproveAdvancedBreps = false;
      internal Guid itemGuid = Guid.Empty;
      internal bool ValidateGeometry { get; set; } = true;
      protected GeometryOptions() { }
      protected GeometryOptions(double deviationTolerance, double tolerance, double angTolerance)
      {
        mTolerance = tolerance;
        // The deviation tolerance also seeds the short line length, so both start equal.
        mDeviationTolerance = mShortLineLength = deviationTolerance;
        mAngTol = angTolerance;
      }
      protected GeometryOptions(GeometryOptions options)
      {
        mTolerance = options.mTolerance;
        mDeviationTolerance = options.mDeviationTolerance;
        mAngTol = options.mAngTol;
        mShortLineLength = options.mShortLineLength;
        mExtrusionFaceBased = options.mExtrusionFaceBased;
        mPermanentChange = options.mPermanentChange;
        mTargetExtrusionDepth = options.mTargetExtrusionDepth;
        mNominatedProfile = options.mNominatedProfile;
        mGenerateAdvancedBreparation = options.mGenerateAdvancedBreparation;
        mForce = options.mForce;
        mMeshUnweldAngle = options.mMeshUnweldAngle;
        mMaxFacesFacetedAsBrep = options.mMaxFacesFacetedAsBrep;
        mImproveAdvancedBreps = options.mImproveAdvancedBreps;
        // These two are auto-properties, so they are copied through their properties rather than
        // through backing fields.
        MaxArcRadius = options.MaxArcRadius;
        SplitKinkyMaximumFaceCount = options.SplitKinkyMaximumFaceCount;
      }
      /// <summary>
      /// Never returns less than Tolerance: with a stored deviation of 0 and a tolerance of
      /// 0.000001, it returns 0.000001.
      /// </summary>
      public double DeviationTolerance { get { return Math.Max(mDeviationTolerance, mTolerance); } set { mDeviationTolerance = value; } }
      public double AngleTolerance { get { return mAngTol; } set { mAngTol = value; } }
      public double ShortLineLength { get { return mShortLineLength; } set { mShortLineLength = value; } }
      public double Tolerance
      {
        get { return mTolerance; }
        set
        {
          mTolerance = value;
          // Raising the tolerance pulls the stored deviation up with it, for example from 0.001 to
          // 0.01 when Tolerance is set to 0.01; lowering the tolerance leaves the deviation
          // unchanged.
          if (mDeviationTolerance < mTolerance)
            mDeviationTolerance = mTolerance;
        }
      }
      public double TargetExtrusionDepth { get { return mTargetExtrusionDepth; } set { mTargetExtrusionDepth = value; } }
      public double MaxArcRadius { get; set; } = double.NaN;
      public bool ExtrusionFaceBased { get { return mExtrusionFaceBased; } set { mExtrusionFaceBased = value; } }
      /// <summary>
      /// Nominating a non-null profile turns face-based extrusion off; assigning null leaves that
      /// flag as it was.
      /// </summary>
      public IfcProfileDef NominatedProfile { get { return mNominatedProfile; } set { if (value != null) mExtrusionFaceBased = false; mNominatedProfile = value; } }
      public int MaxFacesFacetedAsBrep { get { return mMaxFacesFacetedAsBrep; } set { mMaxFacesFacetedAsBrep = value; } }
      public double MeshUnweldAngleRadians { get { return mMeshUnweldAngle; } set { mMeshUnweldAngle = value; } }
      public bool GenerateAdvancedBreps { get { return mGenerateAdvancedBreparation; } set { mGenerateAdvancedBreparation = value; } }
      public bool ForceVertical { get { return mForce; } set { mForce = value; } }
      public bool TryToImproveAdvancedBreps { get { return mImproveAdvancedBreps; } set { mImproveAdvancedBreps = value; } }
      public int SplitKinkyMaximumFaceCount { get; set; } = 100;
      /// <summary>
      /// Serializes the options with Json.NET, giving a readable dump of their public settings.
      /// </summary>
      public override string ToString() { string sA = JsonConvert.SerializeObject(this); return sA; }
      internal abstract GeometryOptions CreateCopy();
    }
    public class GeometryGenerateOptions : GeometryOptions
    {
      private bool mConnectedFaceSetWithCurveAsMesh = false;
      internal IfcStyledItem.StyleSettings StyleContext { get; set; } = null;
      internal bool retainSourceGeometry = false;
      private bool mPrecise = true, mFix = false;
      public bool ConnectedFaceSetsAsMesh { get { return mConnectedFaceSetWithCurveAsMesh; } set { mConnectedFaceSetWithCurveAsMesh = value; } }
      public bool Precise { get { return mPrecise; } set { mPrecise = value; } }
      public bool FixAndImproveGeometry { get { return mFix; } set { mFix = value; } }
      public bool IgnoreUnsuccessfulBooleanDifference { get; set; } = false;
      public bool ReviewIneffectiveBooleans { get; set; } = true;
      public bool ProfileFillets { get; set; } = true;
      public bool EnforceSolids { get; set; } = true;
      /// <summary>
      /// Without a database, the deviation tolerance and the tolerance both default to 0.00001, and
      /// the angle tolerance to one degree in radians.
      /// </summary>
      public GeometryGenerateOptions(DatabaseIfc db) : base(db == null ? 0.00001 : db.Tolerance, db == null ? 0.00001 : db.Tolerance, db == null ? Math.PI / 180 : db.ToleranceAngleRadians) { }
      public GeometryGenerateOptions(double deviationTolerance, double tolerance, double angTol) : base(deviationTolerance, tolerance, angTol) { }
      /// <summary>
      /// Takes the shared settings from any options subtype and sets Precise; the settings specific
      /// to generation keep their defaults.
      /// </summary>
      public GeometryGenerateOptions(GeometryOptions options, bool precise) : base(options) { Precise = precise; }
      public GeometryGenerateOptions(GeometryGenerateOptions options) : base(options)
      {
        mConnectedFaceSetWithCurveAsMesh = options.mConnectedFaceSetWithCurveAsMesh;
        mPrecise = options.mPrecise;
        mFix = options.mFix;
        StyleContext = options.StyleContext;
        IgnoreUnsuccessfulBooleanDifference = options.IgnoreUnsuccessfulBooleanDifference;
        ReviewIneffectiveBooleans = options.ReviewIneffectiveBooleans;
        ProfileFillets = options.ProfileFillets;
        EnforceSolids = options.EnforceSolids;
        retainSourceGeometry = options.retainSourceGeometry;
      }
      /// <summary>
      /// The copy refers to the same StyleContext object as the source, because the copy
      /// constructor copies that reference.
      /// </summary>
      internal override GeometryOptions CreateCopy() { return new GeometryGenerateOptions(this); }
    }
    private IfcPresentationLayerAssignment mLayerAssignment = null;
    internal IfcStyledItem mStyledByItem = null;
    public IfcPresentationLayerAssignment LayerAssignment { get { return mLayerAssignment; } set { mLayerAssignment = value; } }
    /// <summary>
    /// A non-null value is linked by setting its Item to this item rather than by writing
    /// mStyledByItem here; null only clears the field.
    /// </summary>
    public IfcStyledItem StyledByItem
    {
      get { return mStyledByItem; }
      set
      {
        if (value != null)
          value.Item = this;
        else
          mStyledByItem = null;
      }
    }
    /// <summary>
    /// The shape models that use this item; the set is exposed directly and callers add to it or
    /// remove from it.
    /// </summary>
    private HashSet<IfcShapeModel> mRepresents = new HashSet<IfcShapeModel>();
    public HashSet<IfcShapeModel> Represents { get { return mRepresents; } }
    protected IfcRepresentationItem() : base() { }
    protected IfcRepresentationItem(DatabaseIfc db, IfcRepresentationItem i, DuplicateOptions options) : base(db, i)
    {
      // Styling is copied only when DuplicatePresentationStyling is set; otherwise the duplicate
      // has no layer or style.
      if (options.DuplicatePresentationStyling)
      {
        if (i.mLayerAssignment != null)
        {
          // The layer is duplicated with DuplicateDownstream off, and this new item is then added
          // to the copy's assigned items.
          IfcPresentationLayerAssignment layer = db.Factory.Duplicate<IfcPresentationLayerAssignment>(i.mLayerAssignment, new DuplicateOptions(db.Tolerance) { DuplicateDownstream = false });
          layer.AssignedItems.Add(this);
        }
        if (i.mStyledByItem != null)
        {
          IfcStyledItem si = db.Factory.Duplicate<IfcStyledItem>(i.mStyledByItem, options);
          si.Item = this;
        }
      }
    }
    protected IfcRepresentationItem(DatabaseIfc db) : base(db) { }
    /// <summary>
    /// Two items match here only when neither has a styled item, or when both have styled items
    /// that are equivalent within tolerance; an object that is not a representation item never
    /// matches. Only after this check does the base comparison run.
    /// </summary>
    internal override bool IsEquivalentTo(BaseClassIfc obj, double tolerance)
    {
      IfcRepresentationItem ri = obj as IfcRepresentationItem;
      if(ri != null)
      {
        if (mStyledByItem != null)
        {
          if (ri.mStyledByItem == null)
            return false;
          else if(!mStyledByItem.IsEquivalentTo(ri.mStyledByItem, tolerance))
            return false;
        }
        else if (ri.mStyledByItem != null)
          return false;
      }
      else
        return false;
      return base.IsEquivalentTo(obj, tolerance);
    }


    /// <summary>
    /// First asks the subclass for a copy through DuplicateWorker. If one comes back, the styled
    /// item is duplicated with the factory's default options and pointed at the copy. Otherwise the
    /// general factory duplication of this item runs with the given options.
    /// </summary>
    internal IfcRepresentationItem DuplicateItem(DatabaseIfc db, DuplicateOptions options)
    {
      IfcRepresentationItem item = DuplicateWorker(db, options);
      if (item != null)
      {
        if (mStyledByItem != null)
          db.Factory.Duplicate<IfcStyledItem>(mStyledByItem).Item = item;

        return item;
      }
      return db.Factory.Duplicate<IfcRepresentationItem>(this, options);
    }
    /// <summary>
    /// Returning null sends DuplicateItem down the factory path unless a subclass overrides this
    /// method.
    /// </summary>
    protected virtual IfcRepresentationItem DuplicateWorker(DatabaseIfc db, DuplicateOptions options) { return null; }
    internal override void parseJsonAttribute(JObject jObject)
    {
      base.parseJsonAttribute(jObject);
      // Each layer parsed from the LayerAssignment array is linked by adding this item to its
      // AssignedItems.
      List<IfcPresentationLayerAssignment> alLayerAssignments = IfcSerializer.extractJArray<IfcPresentationLayerAssignment>(jObject["LayerAssignment"] as JArray);
      foreach(IfcPresentationLayerAssignment a in alLayerAssignments)
        a.AssignedItems.Add(this);
      JObject stObj = jObject["StyledByItem"] as JObject;
      if (stObj == null)
        return;
      // Goes through the StyledByItem setter, so the link is made by setting the parsed styled
      // item's Item.
      StyledByItem = IfcSerializer.ParseJsonObject<IfcStyledItem>(stObj);
    }
    protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
    {
      base.setJSON(obj, host, options);
      if (mLayerAssignment != null)
        obj["LayerAssignment"] = new JArray(mLayerAssignment.getJson(this, options));
      if (mStyledByItem == null)
        return;
      obj["StyledByItem"] = mStyledByItem.getJson(this, options);
    }
    internal override void ReadXml(XmlElement xmlElement)
    {
      base.ReadXml(xmlElement);

      foreach (XmlNode x in xmlElement.ChildNodes)
      {
        string sName = x.Name;
        // Element names are matched without regard to case, so the lowercase wrappers written by
        // WriteXml are found here.
        if (string.Compare(sName, "LayerAssignment", StringComparison.OrdinalIgnoreCase) == 0)
        {
          List<IfcPresentationLayerAssignment> alLayers = new List<IfcPresentationLayerAssignment>(x.ChildNodes.Count);
          foreach (XmlNode xChild in x.ChildNodes)
          {
            IfcPresentationLayerAssignment layer = IfcSerializer.ParseXml<IfcPresentationLayerAssignment>(xChild as XmlElement);
            // Only layers that parse to a non-null result are linked to this item.
            if (layer != null)
              layer.AssignedItems.Add(this);
          }
        }
        else if (string.Compare(sName, "StyledByItem", StringComparison.OrdinalIgnoreCase) == 0)
        {
          foreach (XmlNode xChild in x.ChildNodes)
          {
            IfcStyledItem si = IfcSerializer.ParseXml<IfcStyledItem>(xChild as XmlElement);
            if (si != null)
              si.Item = this;
          }
        }
      }
    }
    internal override void WriteXml(XmlElement element, BaseClassIfc host, Dictionary<string, XmlElement> dictionary)
    {
      base.WriteXml(element, host, dictionary);

      if (mLayerAssignment != null)
      {
        // The layer goes inside a "layerassignment" wrapper element, which ReadXml recognises when
        // reading the XML back.
        XmlElement layerElement = element.OwnerDocument.CreateElement("layerassignment", IfcSerializer.mXmlNamespace);
        element.AppendChild(layerElement);
        layerElement.AppendChild(mLayerAssignment.getXmlElement(element.OwnerDocument, "", this, dictionary));
      }
      // With no styled item, nothing more is written and no "styledbyitem" wrapper is created.
      if (mStyledByItem == null)
        return;
      XmlElement siElement = element.OwnerDocument.CreateElement("styledbyitem", IfcSerializer.mXmlNamespace);
      element.AppendChild(siElement);
      siElement.AppendChild(mStyledByItem.getXmlElement(element.OwnerDocument, "", this, dictionary));
    }
  }
}
