/*
 * Describes a structural cross-section and builds its geometry. The section is held as a
 * definition string and, once resolved, as a StructBaseProperties object in sectionProperties.
 * Text records are read by Parse, ParseFields and initFromFields, which set the id, label,
 * definition, type, cost, cardinal point and flags, and for explicit records the numeric
 * properties. initSection turns definition (or, failing that, label) into sectionProperties and
 * optionally generates its cross-section geometry. Callers can also assign the section directly
 * through SetFromBaseProperties or SetFromGeometry, which switch parsing off. The geometry methods
 * (profile curves, meshes, breps, extrusions, Rhino block definitions) share one lazy pattern: if
 * geometryGenerated is false they call initSection(true), and they return null or Guid.Empty while
 * sectionProperties is still null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Diagnostics;
using System.ComponentModel;
using ZenviNia.Utilities;
using ZenviNia.Ifc;
using ZenviNia.SolviFen;
using ZenviNia.Structure.Elements;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Collections;
using Rhino.Display;

namespace ZenviNia.Structure.Props
{
    /// <summary>
    /// Section property built on StructProp. Besides the resolved section it caches the depth,
    /// width and Rhino instance definition, which are not recomputed once set.
    /// </summary>
    [Serializable]
    public class StructPropSec : StructProp
    {
        /// <summary>
        /// Plain container for section settings; the full constructor copies each argument into its
        /// matching field and the empty one keeps the field defaults.
        /// </summary>
        public class Parameters
        {
            internal int objectId = 1;
            internal Color color = Color.Empty;
            internal TYPE sectionType = TYPE.NA;
            internal Section_Analysis analysis = null;
            internal double cost = 0.0, tolerance = 0.0;
            internal bool principal = false;
            internal PlateType plateType = PlateType.NO_PLATE;
            internal bool calculateTorsion = false;

            public Parameters(int loid, TYPE type, Section_Analysis mod, bool principal, double cost, double tol, System.Drawing.Color col, PlateType plateType, bool calculateJ) { objectId = loid; this.cost = cost; sectionType = type; this.principal = principal; this.plateType = plateType; calculateTorsion = calculateJ; analysis = mod; tolerance = tol; color = col; }
            public Parameters() { }
        }
        /// <summary>
        /// Per-section set of numeric values, each starting at 1, together with a validity flag.
        /// </summary>
        public class Section_Analysis : StructObj
        {
            internal bool valid = true;
            internal double area = 1, i1 = 1, i2 = 1, torsion = 1, shear1 = 1, shear2 = 1, mass = 1, reserved = 1, weight = 1;

            public Section_Analysis() { }
            /// <summary>
            /// Writes area, i1, i2, torsion, shear1 and shear2 tab-separated, using
            /// valleBex.CurrentNumberFormat; mass, weight and reserved are not written.
            /// </summary>
            public override string ToString()
            {
                return area.ToString(valleBex.CurrentNumberFormat) + "\t" + i1.ToString(valleBex.CurrentNumberFormat) + "\t" + i2.ToString(valleBex.CurrentNumberFormat) + "\t" + torsion.ToString(valleBex.CurrentNumberFormat) + "\t" + shear1.ToString(valleBex.CurrentNumberFormat) + "\t" + shear2.ToString(valleBex.CurrentNumberFormat);
            }
            /// <summary>
            /// Copies every value plus valid from psm; reserved is not copied and keeps its default
            /// of 1.
            /// </summary>
            public Section_Analysis(Section_Analysis psm) { area = psm.area; i1 = psm.i1; i2 = psm.i2; torsion = psm.torsion; shear1 = psm.shear1; shear2 = psm.shear2; mass = psm.mass; weight = psm.weight; valid = psm.valid; }
            /// <summary>
            /// Argument order differs from field order: JMod goes to torsion, I1Mod to i1 and I2Mod
            /// to i2.
            /// </summary>
            public Section_Analysis(double areaMod, double shear1Mod, double shear2Mod, double JMod, double I1Mod, double I2Mod, double massMod, double weightMod) { area = areaMod; shear1 = shear1Mod; shear2 = shear2Mod; torsion = JMod; i1 = I1Mod; i2 = I2Mod; mass = massMod; weight = weightMod; }
        }
        public enum PlateType { NO_PLATE, FLAME_CUT, AS_ROLLED };
        public enum TYPE { NA, WELDED, ROLLED, FORMED };

        /// <summary>
        /// Resolved section. It stays null until initSection parses the text, a Set* method assigns
        /// it, or an explicit record fills it.
        /// </summary>
        internal StructBaseProperties sectionProperties;
        internal double cost = 0;
        internal Section_Analysis analysis = null;
        /// <summary>
        /// When true, initSection returns before parsing, so any sectionProperties set by the
        /// constructor or by initFromFields are kept as given.
        /// </summary>
        public bool mIsExplicit { get => mIsExplicit1; set => mIsExplicit1 = value; }
        internal bool analysisRequired = false;
        /// <summary>
        /// Holds the genGeometry argument of the last initSection call; while false, every geometry
        /// accessor reruns initSection(true).
        /// </summary>
        internal bool geometryGenerated = false;
        /// <summary>
        /// Profile solid moved into CAD space with SolviFen.mXformToCAD; a null solid is passed
        /// through as null.
        /// </summary>
        public Brep Face
        {
            get
            {
                Brep b = GetProfileSolid();
                if (b == null)
                    return null;
                b.Transform(SolviFen.SolviFen.mXformToCAD);
                return b;
            }
        }
        internal bool capEnds = true;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mIsExplicit1 = false;
        /// <summary>
        /// Getter returns the stored definition text when there is no section, when the section is
        /// catalogue, explicit or StructGeomProperties, when its ToString is empty, or when
        /// anything throws; only in the remaining cases does it return the section's generated
        /// string. The setter clears mIsExplicit and geometryGenerated so that the next access
        /// reruns initSection; an existing sectionProperties is not cleared, so the new text is
        /// parsed only once it is null (for example after ResetSection).
        /// </summary>
        public string Definition
        {
            get 
            {
                try
                {
                    if (sectionProperties == null)
                        return definition;
                    if (sectionProperties.mIsCatalogue || sectionProperties.mIsExplicit || sectionProperties as StructGeomProperties != null)
                        return definition;

                    string s = sectionProperties.ToString();
                    if (s == "")
                        return definition;
                    return s;
                }
                catch (Exception) { }
                return definition;
            }
            set { mIsExplicit = false; geometryGenerated = false; definition = value; }
        }
        /// <summary>
        /// Gates parsing in initSection. SetFromBaseProperties and SetFromGeometry turn it off so a
        /// definition they assign is not parsed again.
        /// </summary>
        internal bool parseDefinition = true;
        internal string definition = "";
        /// <summary>
        /// Cardinal point shared by IP and CardinalPoint. The geometry methods treat a DEFAULT
        /// argument as a request to use this value.
        /// </summary>
        private IfcCardinalPointReference mLoc = IfcCardinalPointReference.DEFAULT;
        // FenraRix names the cardinal point IP.
        internal IfcCardinalPointReference IP { get { return mLoc; } set { mLoc = value; } }
        public IfcCardinalPointReference CardinalPoint
        {
            get { return mLoc; }
            set { mLoc = value; }
        }
        public bool Cap
        {
            get { return capEnds; }
            set { capEnds = value; }
        }
        /// <summary>
        /// Read from the ACCEPT field of object records and carried over by the copy constructor.
        /// </summary>
        protected ACCEPT mPrincipal = ACCEPT.NO;
        internal TYPE sectionType;
        internal PlateType plateType = PlateType.NO_PLATE;
        internal bool hasPlate = false;
        /// <summary>
        /// When true, GetOrCreateInstanceDefinition and the straight-line path of
        /// CreateGeometryAlongCurve produce meshes instead of breps; it is set when a record
        /// carries the mesh key.
        /// </summary>
        public bool Mesh { get; set; }
        public bool Fillets { get; set; }
        public bool IsCatalogue
        {
            get { return ComputeIsCatalogue(); }
        }
        /// <summary>
        /// Lazy caches. A value of zero or less means "not yet computed", so a section that really
        /// measures 0 is recomputed on every call.
        /// </summary>
        private double _depth = 0, _width = 0;
        /// <summary>
        /// Block definition cached after the first lookup or creation in
        /// GetOrCreateInstanceDefinition.
        /// </summary>
        private InstanceDefinition instanceDefinition;


        #region FindBinding
        /// <summary>
        /// Returns a new list with one entry per IfcCardinalPointReference value, in the enum's
        /// declaration order, suitable as a data-binding source.
        /// </summary>
        public static System.ComponentModel.BindingList<IfcCardinalPointReference> findBindingList()
        {
            System.ComponentModel.BindingList<IfcCardinalPointReference> ips = new System.ComponentModel.BindingList<IfcCardinalPointReference>();
            foreach(IfcCardinalPointReference cpr in Enum.GetValues(typeof(IfcCardinalPointReference)))
                ips.Add(cpr);
            return ips;
        }
        /// <summary>
        /// Called by every constructor, so Fillets starts true even in copies.
        /// </summary>
        private void init()
        {
            Fillets = true;
        }
        #endregion
        /// <summary>
        /// Ensures the geometry is generated, then builds an IFC profile in a new DatabaseIfc on
        /// every read; the result is null when no section can be resolved.
        /// </summary>
        public IfcProfileDef Profile
        {
            get 
            {
                if (!geometryGenerated || sectionProperties == null)
                    initSection(true);

                if (sectionProperties == null) return null;
                return sectionProperties.BuildIfcProfile(new DatabaseIfc(false, ModelView.Ifc4NotAssigned), label, 1, new List<int>()); 
            }
        }
        /// <summary>
        /// Copies most settings. analysis is deep-copied, but sectionProperties is assigned by
        /// reference, so both objects share one section. plateType, hasPlate, Mesh,
        /// geometryGenerated and the caches are not copied, and init resets Fillets to true.
        /// </summary>
        public StructPropSec(StructPropSec sps) : base(sps)
        {
            mPrincipal = sps.mPrincipal;
            sectionType = sps.sectionType; cost = sps.cost;
            if (sps.analysis != null)
                analysis = new Section_Analysis(sps.analysis);
            analysisRequired = sps.analysisRequired;
            capEnds = sps.capEnds;
            mIsExplicit = sps.mIsExplicit;
            mLoc = sps.mLoc;
            parseDefinition = sps.parseDefinition;
            definition = sps.definition;
            sectionProperties = sps.sectionProperties;
            init();
        }
        public StructPropSec() : base() { init(); }
        internal StructPropSec(int ID) : base(ID) { init(); }
        internal StructPropSec(int ID, string name) : base(ID, name) { init(); }
        public StructPropSec(int ID, string name, string material, TYPE type, double cost)
            : base(ID, name, material)
        { sectionType = type; this.cost = cost; init(); }
        internal StructPropSec(int ID, string name, string material) : base(ID, name, material) { init(); }
        /// <summary>
        /// Explicit section. IyyMod and IzzMod are multiplied by A before being passed on, while
        /// IxxMod is passed unchanged; for example A = 0.01 and IyyMod = 0.5 give 0.005. Because
        /// mIsExplicit is set, initSection will not replace these values by parsing.
        /// </summary>
        internal StructPropSec(int ID, string name, string material, double A, double depth, double width, double IxxMod, double IyyMod, double IzzMod)
            : this(ID, name, material) 
        {
            Description = Properties.Resources.CUSTOM_DESC; 
            init();
            mIsExplicit = true;
            sectionProperties = new StructBaseProperties(name, A, depth, width, IxxMod, IyyMod*A, IzzMod*A);
        }


        /// <summary>
        /// Resolves the section without generating geometry (initSection(false)) and reports its
        /// catalogue flag; the result is false when nothing can be resolved.
        /// </summary>
        internal virtual bool ComputeIsCatalogue() 
        { 
            if (!geometryGenerated) 
                initSection(false); 
            
            if (sectionProperties != null) 
                return sectionProperties.mIsCatalogue;
            return false; 
        }

        #region Archving

        /// <summary>
        /// Removes the ggBrep and KEY_IK markers, then splits the name at its first non-letter: the
        /// leading letters become flange and the rest becomes web. For example "AB305" gives flange
        /// "AB" and web "305"; a name with no digits leaves web empty. A name that ends up empty
        /// leaves the object unchanged.
        /// </summary>
        internal virtual void SetDefinitionName(string strName)
        {
            string strTmp = strName.Replace(GGKeywords.ggBrep, "");
            strName = strTmp;
            strTmp = strName.Replace(Properties.Resources.KEY_IK, "");
            strName = strTmp;

            if (String.IsNullOrEmpty(strName))
                return;

            string flange = "", web = "";
            int len = strName.Length;
            for (int i = 0; i < len; i++)
            {
                char c = strName[i];
                if (char.IsLetter(c))
                    flange += c.ToString();
                else
                {
                    web = strName.Substring(i);
                    break;
                }
            }
            // For a tee prefix (matched case-insensitively), the web part is moved in front of the
            // letters that follow the first two characters of flange, and flange is reduced to the
            // prefix.
            if (flange.StartsWith(Properties.Resources.PREF_TEE, true, System.Globalization.CultureInfo.CurrentCulture))
            {
                strName = Properties.Resources.PREF_TEE + web + flange.Substring(2);
                flange = Properties.Resources.PREF_TEE;
            }
            // Goes through the Definition setter, which also clears mIsExplicit and
            // geometryGenerated.
            Definition = Properties.Resources.PREF_IMPORT + flange + Properties.Resources.KEY_GGBREP + strName;

            parseDefinition = true;
        }
        /// <summary>
        /// After this call, the next access reparses the definition from scratch.
        /// </summary>
        internal virtual void ResetSection() { geometryGenerated = false; sectionProperties = null; }
        #endregion
        /// <summary>
        /// Method to force generate all section properties
        /// </summary>
        internal void ComputeSectionAttributes()
        {
            // Only the section is resolved here; cross-section geometry is not generated before
            // computeAttributes runs.
            if (!geometryGenerated)
                initSection(false);
            if (sectionProperties != null)
                sectionProperties.computeAttributes();
        }
        internal void DoNothing() 
        { }
        /// <summary>
        /// Order matters. The flag is recorded first, so geometryGenerated becomes true even when a
        /// negative objectId or an explicit section makes the method return early. Parsing runs
        /// only while sectionProperties is null and parseDefinition is set; the label is used as a
        /// fallback when the definition does not parse.
        /// </summary>
        public virtual void initSection(bool genGeometry)
        {
            geometryGenerated = genGeometry;
            if (objectId < 0)
                return;
            if (this.mIsExplicit)
                return;
            if (sectionProperties == null && parseDefinition && !String.IsNullOrEmpty(definition))
            {
                sectionProperties = StructBaseProperties.Parse(definition);
                if (sectionProperties == null && !String.IsNullOrEmpty(label))
                    sectionProperties = StructBaseProperties.Parse(label);
            }
            if (!genGeometry)
                return;
            // Geometry generation uses a 0.0001 tolerance. A missing section is reported through
            // valleBex.printMessage, and any exception thrown here is discarded.
            try
            {
                if (sectionProperties != null)
                    sectionProperties.genGeomXSect(false, 0.0001);
                else
                    valleBex.printMessage(Properties.Resources.GROUP_NUM + objectId.ToString() + Properties.Resources.NO_SECP + Definition);
            }
            catch (Exception) { }
        }

        #region Parsing
        /// <summary>
        /// Splits the record on GGKeywords.ggIJK_SEP and hands the fields to ParseFields.
        /// </summary>
        internal static StructPropSec Parse(string str) { return ParseFields(str.Split(GGKeywords.ggIJK_SEP).ToList()); }
        /// <summary>
        /// The first field, cut at its marker and compared case-insensitively, chooses the path. A
        /// section or object header builds a new section from all fields. A group header looks for
        /// the first later field beginning with the object header (upper-cased), parses from there
        /// recursively, and then takes objectId from field 1 and label from field 3. For example,
        /// fields [group header, "5", x, "B1", object header, ...] give objectId 5 and label "B1".
        /// Any other header returns null.
        /// </summary>
        internal static StructPropSec ParseFields(List<string> reqs)
        {
            if (reqs == null)
                return null;
            string str = TextParser.TruncateAtMarker(reqs[0]);
            if (string.Compare(str, Properties.Resources.HDR_SECS, true) == 0 || string.Compare(str, Properties.Resources.HDR_OBJ, true) == 0 || string.Compare(str, Properties.Resources.HDR_OBJS, true) == 0)
            {
                StructPropSec sp = new StructPropSec();
                sp.initFromFields(reqs);
                return sp;
            }
            else if (string.Compare(str, Properties.Resources.HDR_GROUP, true) == 0)
            {
                List<string> contents = new List<string>(); contents.AddRange(reqs);
                for (int i2 = 1; i2 < reqs.Count; i2++)
                {
                    if (reqs[i2].ToUpper().StartsWith(Properties.Resources.HDR_OBJ))
                    {
                        StructPropSec sp = ParseFields(contents.GetRange(i2, reqs.Count - i2));
                        sp.objectId = int.Parse(reqs[1]);
                        sp.label = reqs[3];
                        return sp;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Object layout: id, label, two fields that are skipped, definition, ACCEPT name, TYPE
        /// name, cost, then an optional explicit marker. The id and label are parsed outside the
        /// try, so a bad value there throws; any failure inside the try silently leaves the
        /// remaining fields unread.
        /// </summary>
        protected override void initFromFields(List<string> arrText)
        {
            int index = 1, count = arrText.Count;
            if (count < 1)
                return;
            string str = TextParser.TruncateAtMarker(arrText[0]);
            if (string.Compare(str, Properties.Resources.HDR_SECS, true) == 0)
            {
            }
            else if (string.Compare(str, Properties.Resources.HDR_OBJ, true) == 0)
            {
                objectId = int.Parse(arrText[index++]);
                label = arrText[index++];
                index+=2;
                try
                {
                    definition = arrText[index++];
                    mPrincipal = (ACCEPT)Enum.Parse(typeof(ACCEPT), arrText[index++]);
                    sectionType = (TYPE)Enum.Parse(typeof(TYPE), arrText[index++]);
                    cost = double.Parse(arrText[index++], valleBex.CurrentNumberFormat);
                    // After the explicit marker, six numbers follow: area, Iy, Iz, J, and two
                    // shear factors that are multiplied by the area. For example, a factor of 0.8
                    // with an area of 0.02 gives 0.016.
                    if (index < count)
                        if (string.Compare(arrText[index++], Properties.Resources.HDR_OBJ_EXPLICIT, true) == 0)
                        {
                            mIsExplicit = true;
                            if (sectionProperties == null)
                            {
                                sectionProperties = new StructBaseProperties();
                                sectionProperties.mIsExplicit = true;
                            }
                            sectionProperties.CrossSectionArea = double.Parse(arrText[index++], valleBex.CurrentNumberFormat); sectionProperties.MomentOfInertiaY = double.Parse(arrText[index++], valleBex.CurrentNumberFormat); sectionProperties.MomentOfInertiaZ = double.Parse(arrText[index++], valleBex.CurrentNumberFormat);
                            sectionProperties.TorsionalConstantX = double.Parse(arrText[index++], valleBex.CurrentNumberFormat); sectionProperties.ShearDeformationAreaY = sectionProperties.CrossSectionArea * double.Parse(arrText[index++], valleBex.CurrentNumberFormat); sectionProperties.ShearDeformationAreaZ = sectionProperties.CrossSectionArea * double.Parse(arrText[index++], valleBex.CurrentNumberFormat);
                        }
                }
                catch (Exception) { }
            }
            else if (string.Compare(TextParser.TruncateAtMarker(arrText[0]), Properties.Resources.HDR_GROUP, true) == 0)
            {
                objectId = int.Parse(arrText[index++]);
                label = arrText[index++];
                definition = arrText[index++];
                sectionType = (TYPE)Enum.Parse(typeof(TYPE), arrText[index++]);
                cost = double.Parse(arrText[index++], valleBex.CurrentNumberFormat);
                if (index < count)
                {
                    mIsExplicit = true;
                    if (sectionProperties == null)
                    {
                        sectionProperties = new StructBaseProperties();
                        sectionProperties.mIsExplicit = true;
                    }
                    sectionProperties.CrossSectionArea = double.Parse(arrText[index++], valleBex.CurrentNumberFormat); sectionProperties.MomentOfInertiaY = double.Parse(arrText[index++], valleBex.CurrentNumberFormat); sectionProperties.MomentOfInertiaZ = double.Parse(arrText[index++], valleBex.CurrentNumberFormat);
                    sectionProperties.TorsionalConstantX = double.Parse(arrText[index++], valleBex.CurrentNumberFormat); sectionProperties.ShearDeformationAreaY = sectionProperties.CrossSectionArea * double.Parse(arrText[index++], valleBex.CurrentNumberFormat); sectionProperties.ShearDeformationAreaZ = sectionProperties.CrossSectionArea * double.Parse(arrText[index++], valleBex.CurrentNumberFormat);
                }
            }
            // The key/value options come from the text after the colon in the first field, and the
            // whole of that text is kept as comment.
            string s = TextParser.TextAfterColon(arrText[0]), val;
            val = TextParser.GetKeyedValue(s, Properties.Resources.KEY_IP);
            try
            {
                // If TryParse fails, mLoc is set to the enum's zero value, not left unchanged.
                if (!String.IsNullOrEmpty(val))
                    Enum.TryParse<IfcCardinalPointReference>(val, out mLoc);
            }
            catch (Exception) { }
            // The mere presence of the cap key, whatever its value, switches end caps off; the
            // mesh key likewise switches Mesh on.
            val = TextParser.GetKeyedValue(s, Properties.Resources.KEY_CAP);
            if (val != null)
                capEnds = false;
            val = TextParser.GetKeyedValue(s, Properties.Resources.KEY_MESH);
            if (val != null)
                Mesh = true;
            comment = s;
        }
        #endregion
        #region Writing

        /// <summary>
        /// Appends NAME_GRP and the current Definition to the base name.
        /// </summary>
        protected override string genName(int prefixLength)
        { return base.genName(prefixLength) + Properties.Resources.NAME_GRP + Definition; }
        #endregion
        #region Geometry
        /// <summary>
        /// Pipe-separated key made of the name prefix, a StringTable prefix with objectId, the
        /// label, the definition and the cardinal point, plus cap and mesh markers when those
        /// settings are not the defaults. Pipes inside the label become spaces so that fields do
        /// not run together. Each combination therefore maps to its own block definition name in
        /// GetOrCreateInstanceDefinition.
        /// </summary>
        internal string BuildKey()
        {
            char separator = '|';
            string str = namePrefix + separator + StringTable.nqc(683) + objectId.ToString() + separator + label.Replace(separator, ' ') + separator + Definition + separator + mLoc.ToString();
            if (!capEnds)
                str += separator + GGKeywords.ggCap;
            if (Mesh)
                str += separator + GGKeywords.ggMesh;
            return str;
        }
        /// <summary>
        /// Generates the geometry if needed, then stores the section depth in _depth; later calls
        /// return the cached value as long as it is positive.
        /// </summary>
        internal double GetCachedDepth()
        { 
            if (_depth <= 0)
            {
                if (!geometryGenerated)
                    initSection(true);
                if (sectionProperties != null)
                    _depth = sectionProperties.getDepth();
            }
            return _depth; 
        }
        /// <summary>
        /// Same caching pattern as GetCachedDepth, but stored in _width.
        /// </summary>
        internal double GetCachedDepthSecond()
        {
            if (_width <= 0)
            {
                if (!geometryGenerated)
                    initSection(true);
                if (sectionProperties != null)
                    _width = sectionProperties.getDepth();
            }
            return _width;
        }
        /// <summary>
        /// Outer profile at the stored cardinal point, honouring Fillets.
        /// </summary>
        internal Curve GetOuterProfileCurve()
        {
            if (!geometryGenerated)
                initSection(true);
            if (sectionProperties != null)
                return sectionProperties.getOuterProfileCurveSI(mLoc, Fillets);
            return null;
        }
        /// <summary>
        /// A DEFAULT argument is replaced by mLoc before the section mesh is requested.
        /// </summary>
        internal Mesh GetMesh(IfcCardinalPointReference ip)
        {
            if (ip == IfcCardinalPointReference.DEFAULT)
                ip = mLoc;
            if (!geometryGenerated)
                initSection(true);
            if (sectionProperties != null)
                return sectionProperties.getMesh(ip, capEnds, Fillets);
            return null;
        }
        internal Brep GetBrep(IfcCardinalPointReference ip)
        {
            if (ip == IfcCardinalPointReference.DEFAULT)
                ip = mLoc;
            if (!geometryGenerated)
                initSection(true);
            if (sectionProperties != null)
                return sectionProperties.GetBrep(ip, capEnds, Fillets);
            return null;
        }
        internal List<Curve> GetDefaultProfileCurves() { return GetProfileCurves(IfcCardinalPointReference.DEFAULT); }
        /// <summary>
        /// Profile curves in section coordinates; a DEFAULT argument means mLoc. Returns null when
        /// no section resolves.
        /// </summary>
        internal List<Curve> GetProfileCurves(IfcCardinalPointReference end)
        {
            if (!geometryGenerated)
                initSection(true);
            if (sectionProperties != null)
                return sectionProperties.getProfileCurvesSI(end == IfcCardinalPointReference.DEFAULT ? mLoc : end, Fillets);
            return null;
        }
        internal Brep GetProfileSolid()
        {
            List<Curve> crvs = GetProfileCurves(IfcCardinalPointReference.DEFAULT);
            if (crvs != null && crvs.Count > 0)
            {
            }
            return null;
        }
        #region Add3DObj
        #region Class
        /// <summary>
        /// Resolves the block in three steps: the cached definition, then one already in doc under
        /// BuildKey's name, then a new one. A new block is made by adding a mesh or brep (depending
        /// on Mesh) to doc and replacing that object with an instance on the layer from get3DLayer.
        /// Returns null when there is no section or the added object cannot be found.
        /// </summary>
        internal InstanceDefinition GetOrCreateInstanceDefinition(RhinoDoc doc)
        {
            if (instanceDefinition != null)
                return instanceDefinition;
            if (!geometryGenerated)
                initSection(true);
            if (sectionProperties == null)
                return null;
            string key = BuildKey();
            InstanceDefinition existing = doc.InstanceDefinitions.Find(key, false);
            if (existing != null)
            {
                instanceDefinition = existing;
                return existing;
            }
            int layer = get3DLayer(doc);
            RhinoObject obj;
            if (Mesh)
            {
                Mesh msh = sectionProperties.getMesh(mLoc, capEnds, Fillets);
                Guid idMesh = doc.Objects.AddMesh(msh);
                obj = doc.Objects.Find(idMesh);
            }
            else
            {
                Brep b = sectionProperties.GetBrep(mLoc, capEnds, Fillets);
                Guid idBrep = doc.Objects.AddBrep(b);
                obj = doc.Objects.Find(idBrep);
            }
            if (obj == null)
                return null;
            SolviFen.SolviFen.ReplaceObjectWithInstance(doc, obj, key, layer);
            instanceDefinition = doc.InstanceDefinitions.Find(key);
            return instanceDefinition;
        }
        /// <summary>
        /// Accepts def only when it starts with a fixed StringTable prefix. It does not reset
        /// geometryGenerated or sectionProperties.
        /// </summary>
        internal bool TrySetDefinition(string def)
        {
            if (def.StartsWith(StringTable.nqc(311)))
            {
                definition = def;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Turns off parsing and geometryGenerated first. If def parses on its own, that result is
        /// used and sm and d are ignored. Otherwise sm's type selects how it is copied, and its
        /// dimensions are scaled by d: an I-section 300 deep with d = 0.001 becomes 0.3 deep.
        /// Returns false only when def does not parse and sm is null.
        /// </summary>
        internal bool SetFromBaseProperties(StructBaseProperties sm, string def, double d)
        {
            geometryGenerated = false;
            parseDefinition = false;
            StructBaseProperties parsed = StructBaseProperties.Parse(def);
            if (parsed != null)
            {
                sectionProperties = parsed;
                return true;
            }
            // A welded box is stored by reference and not scaled.
            if (sm is StructWeldedBox)
            {
                sectionProperties = sm;
                definition = sectionProperties.ToString();
                return true;
            }
            else if (sm  is StructIProperties)
            {
                sectionProperties = new StructIProperties(def, (sm as StructIProperties).Depth * d, (sm as StructIProperties).Width * d, (sm as StructIProperties).WebThickness * d, (sm as StructIProperties).FlangeThickness * d, (sm as StructIProperties).FilletRadius * d);
                definition = sectionProperties.ToString();
                return true;
            }
            else if (sm is StructRHSProperties)
            {
                // The sixth RHS argument is (r - WebThickness) * d; for example r = 10, t = 4 and
                // d = 0.001 give 0.006.
                sectionProperties = new StructRHSProperties(def, (sm as StructRHSProperties).Depth * d, (sm as StructRHSProperties).Width * d, (sm as StructRHSProperties).WebThickness * d, (sm as StructRHSProperties).FlangeThickness * d, (sm as StructRHSProperties).r * d, ((sm as StructRHSProperties).r - (sm as StructRHSProperties).WebThickness) * d);
                definition = sectionProperties.ToString();
                return true;
            }
            else if (sm is StructRectProperties)
            {
                sectionProperties = new StructRectProperties(def, (sm as StructRectProperties).Depth * d, (sm as StructRectProperties).Width * d);
                definition = sectionProperties.ToString();
                return true;
            }
            else if (sm is StructAngleDoubleProperties)
            {
                sectionProperties = new StructAngleDoubleProperties((StructAngleDoubleProperties)sm);
                definition = SolviFen.SolviFen.DOUBLE_ANGLE;
                parseDefinition = false;
                return true;
            }
            else if (sm is StructAngleProperties)
            {
                sectionProperties = new StructAngleProperties(def, (sm as StructAngleProperties).Depth * d, (sm as StructAngleProperties).Width * d, (sm as StructAngleProperties).WebThickness * d, (sm as StructAngleProperties).FlangeThickness * d, (sm as StructAngleProperties).RootRadius * d, (sm as StructAngleProperties).EdgeRadius * d);
                definition = sectionProperties.ToString();
                return true;
            }
            else if (sm is StructChannelDoubleProperties)
            {
                sectionProperties = new StructChannelDoubleProperties((StructChannelDoubleProperties)sm);
                definition = SolviFen.SolviFen.DOUBLE_CHANNEL;
                parseDefinition = false;
                return true;
            }
            else if (sm is StructCProperties)
            {
                sectionProperties = new StructCProperties(def, (sm as StructCProperties).Depth * d, (sm as StructCProperties).Width * d, (sm as StructCProperties).Girth * d, (sm as StructCProperties).WebThickness * d, (sm as StructCProperties).r * d);
                definition = sectionProperties.ToString();
                return true;
            }
            else if (sm is StructChannelProperties)
            {
                sectionProperties = new StructChannelProperties(def, (sm as StructChannelProperties).Depth * d, (sm as StructChannelProperties).Width * d, (sm as StructChannelProperties).WebThickness * d, (sm as StructChannelProperties).FlangeThickness * d, (sm as StructChannelProperties).RootRadius * d, (sm as StructChannelProperties).ToeRadius * d);
                definition = sectionProperties.ToString();
                return true;
            }
            else if (sm is StructCHSProperties)
            {
                sectionProperties = new StructCHSProperties(def, (sm as StructCHSProperties).Diameter * d, (sm as StructCHSProperties).Thickness * d);
                definition = sectionProperties.ToString();
                return true;
            }
            else if (sm is StructCircProperties)
            {
                sectionProperties = new StructCircProperties(def, (sm as StructCircProperties).Diameter * d);
                definition = sectionProperties.ToString();
                return true;
            }
            else if (sm is StructTapIProperties)
            {
                sectionProperties = new StructTapIProperties((sm as StructTapIProperties).Title, (sm as StructTapIProperties).LocalCentroidU, (sm as StructTapIProperties).TopWidth, (sm as StructTapIProperties).BottomWidth, (sm as StructTapIProperties).WebThickTop, (sm as StructTapIProperties).cnt, (sm as StructTapIProperties).TopFlangeThickness, (sm as StructTapIProperties).BottomFlangeThickness);
                definition = sectionProperties.ToString();
                return true;
            }
            else if (sm is StructTapTeeProperties)
            {
                sectionProperties = new StructTapTeeProperties(def, (sm as StructTapTeeProperties).LocalCentroidU, (sm as StructTapTeeProperties).LocalCentroidV, (sm as StructTapTeeProperties).WebThickTop, (sm as StructTapTeeProperties).WebThickBot, (sm as StructTapTeeProperties).cmd);
                definition = sectionProperties.ToString();
                return true;
            }
            else if (sm is StructUserCurveProperties)
            {
                sectionProperties = new StructUserCurveProperties((StructUserCurveProperties)sm);
                definition = sm.ToString();
                return true;
            }
            else if (sm is StructGeoAngle)
            {
                sectionProperties = new StructGeoAngle((sm as StructGeoAngle));
                definition = sm.ToString();
                return true;
            }
            else if (sm != null)
            {
                sectionProperties = sm;
                definition = sm.ToString();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds a section from a planar curve or a single-face planar brep; any other input
        /// returns false. Both paths first re-express the geometry between world YZ and its own
        /// plane (or world XY) unless it already sits at x = 0 facing along X. IsParallelTo returns
        /// 0 when the vectors are not parallel.
        /// </summary>
        internal bool SetFromGeometry(GeometryBase geometry, double tolerance, double angleTolerance)
        {
            geometryGenerated = false;
            parseDefinition = false;
            Plane plane = Plane.Unset;
            if (geometry is Curve)
            {
                Curve crv = ((Curve)geometry).DuplicateCurve();
                if (!crv.TryGetPlane(out plane))
                    return false;
                // A circular curve becomes a solid round section using the circle's diameter.
                if (crv.IsCircle(tolerance))
                {
                    Circle circle;
                    if (crv.TryGetCircle(out circle))
                    {
                        sectionProperties = new StructCircProperties("", circle.Diameter);
                        definition = sectionProperties.ToString();
                        return true;
                    }
                }
                if (Math.Abs(plane.OriginX) > tolerance || plane.ZAxis.IsParallelTo(Vector3d.XAxis, angleTolerance) == 0)
                {
                    if (Math.Abs(plane.OriginZ) < tolerance && plane.ZAxis.IsParallelTo(Vector3d.ZAxis, angleTolerance) != 0)
                        crv.Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY));
                    else
                        crv.Transform(Transform.ChangeBasis(Plane.WorldYZ, plane));
                }
                // If FindCurvePoint yields a point, the curve becomes a rectangle with depth pt.Y
                // and width pt.X. Otherwise the curve is converted to a polyline perimeter
                // section.
                Point2d pt = ZenviNia.Geometry.BasicOpenNurbs.FindCurvePoint(crv, tolerance);
                if (pt != Point2d.Unset)
                {
                    sectionProperties = new StructRectProperties("", pt.Y, pt.X);
                    definition = sectionProperties.ToString();
                    return true;
                }
                Polyline polyline = PolylineGeometry.ConvertToPolyline(crv, tolerance, tolerance, angleTolerance);
                sectionProperties = new StructGeoPerim(polyline, 1);
                definition = sectionProperties.Title;
                return true;
            }
            if (geometry is Brep)
            {
                Brep brep = geometry as Brep;
                if (brep.Faces.Count == 1)
                {
                    brep = brep.DuplicateBrep();
                    brep.Faces.ShrinkFaces();
                    if (brep.Faces[0].TryGetPlane(out plane, tolerance))
                    {
                        if (Math.Abs(plane.OriginX) > tolerance || plane.ZAxis.IsParallelTo(Vector3d.XAxis, angleTolerance) == 0)
                        {
                            if (Math.Abs(plane.OriginZ) < tolerance && plane.ZAxis.IsParallelTo(Vector3d.ZAxis, angleTolerance) != 0)
                                brep.Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY));
                            else
                                brep.Transform(Transform.ChangeBasis(Plane.WorldYZ, plane));
                        }
                        // The edges of the single face are joined into loops. The longest loop is
                        // taken as the outer boundary and goes first in the list; the others
                        // follow as holes. For example, loops of length 2.0 and 0.5 give outer
                        // index 0 and one hole.
                        int[] edgeIndices = brep.Faces[0].AdjacentEdges();
                        List<Curve> edges = new List<Curve>(edgeIndices.Length);
                        for (int i = 0; i < edgeIndices.Length; i++)
                            edges.Add(brep.Edges[edgeIndices[i]].DuplicateCurve());
                        Curve[] joined = Curve.JoinCurves(edges, tolerance);
                        int outer = 0;
                        double maxLength = joined[0].GetLength();
                        for (int i = 1; i < joined.Length; i++)
                        {
                            double length = joined[i].GetLength();
                            if (length > maxLength)
                            {
                                maxLength = length;
                                outer = i;
                            }
                        }
                        List<Polyline> polylines = new List<Polyline>();
                        polylines.Add(PolylineGeometry.ConvertToPolyline(joined[outer], tolerance, tolerance, angleTolerance));
                        for (int i = 0; i < joined.Length; i++)
                        {
                            if (i != outer)
                                polylines.Add(PolylineGeometry.ConvertToPolyline(joined[i], tolerance, tolerance, angleTolerance));
                        }
                        sectionProperties = new StructGeoPerim(polylines, tolerance, 1);
                        definition = sectionProperties.Title;
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns Guid.Empty when there is no section, no curves or an invalid extrusion.
        /// existingId is deleted only after the extrusion is valid, so the old object survives a
        /// failure. All objects go to RhinoDoc.ActiveDoc.
        /// </summary>
        internal Guid AddExtrusionFromLine(Line line, Point3d insPoint, double multiplier, Guid existingId, ObjectAttributes attributes, IfcCardinalPointReference end)
        {
            if (!geometryGenerated)
                initSection(true);
            if (sectionProperties == null)
                return Guid.Empty;
            LineCurve lineCurve = new LineCurve(line);
            double scale = SolviFen.SolviFen.mScaleToCAD;
            Plane pl = PolylineGeometry.PlaneAtParameter(lineCurve.Domain.Min, insPoint, multiplier, lineCurve);
            List<Curve> crvs = GetProfileCurves(end);
            if (crvs == null)
                return Guid.Empty;
            Extrusion extrusion = new Extrusion();
            // Line endpoints are scaled by mScaleToCAD; if that value were 1000, a line to (3,0,0)
            // would end at (3000,0,0).
            Point3d from = line.From * scale, to = line.To * scale;
            extrusion.SetPathAndUp(from, to, pl.ZAxis);
            // Rightmost factor first: profiles are moved from the section's YZ frame to XY, then
            // scaled to CAD units. The first curve is the outer profile and the rest are holes.
            Transform xform = Transform.Scale(Point3d.Origin, scale) * Transform.ChangeBasis(Plane.WorldXY, Plane.WorldYZ);
            Curve crv = crvs[0];
            crv.Transform(xform);
            extrusion.SetOuterProfile(crv, capEnds);
            for (int i = 1; i < crvs.Count; i++)
            {
                crv = crvs[i];
                crv.Transform(xform);
                extrusion.AddInnerProfile(crv);
            }
            if (!extrusion.IsValid)
                return Guid.Empty;
            if (existingId != Guid.Empty)
                Rhino.RhinoDoc.ActiveDoc.Objects.Delete(existingId, true);
            if (attributes != null)
                return Rhino.RhinoDoc.ActiveDoc.Objects.AddExtrusion(extrusion, attributes);
            return Rhino.RhinoDoc.ActiveDoc.Objects.AddExtrusion(extrusion);
        }
        /// <summary>
        /// Always uses mLoc for the cardinal point, unlike CreateGeometryAlongCurve, which accepts
        /// an override.
        /// </summary>
        internal Brep CreateBrepFromCurve(Curve cu, Point3d insPoint, double multiplier, double tolerance)
        {
            if (!geometryGenerated)
                initSection(true);
            if (sectionProperties == null)
                return null;
            return CreateBrepAlongCurve(sectionProperties.mGeom, cu, insPoint, multiplier, tolerance, mLoc, capEnds, Fillets);
        }
        /// <summary>
        /// Takes the frame at parameter dAngle on crv and converts its origin from CAD units. The
        /// profile is placed in that frame and then transformed to CAD with mXformToCAD. outline
        /// selects the outer curve; otherwise a planar section brep is returned. Null section data
        /// gives null.
        /// </summary>
        internal static GeometryBase CreateGeometry(StructBaseProperties sm, Curve crv, double dAngle, Point3d insPoint, double multiplierIn, IfcCardinalPointReference end, bool outline, bool fillets)
        {
            if (sm == null)
                return null;
            Plane pl = PolylineGeometry.PlaneAtParameter(dAngle, insPoint, multiplierIn, crv);
            insPoint = pl.Origin;
            insPoint.Transform(SolviFen.SolviFen.mXformFromCAD);

            pl = new Plane(insPoint, pl.XAxis, pl.YAxis);
            Transform xform = Transform.ChangeBasis(pl, Plane.WorldXY);
            if (outline)
            {
                Curve c1 = sm.getOuterProfileCurveSI(end, fillets);
                if (c1 == null)
                    return null;
                c1.Transform(SolviFen.SolviFen.mXformToCAD * xform);
                return c1;
            }
            Brep b1 = sm.GetBrepSect(end, fillets);
            if (b1 == null)
                return null;
            b1.Transform(SolviFen.SolviFen.mXformToCAD * xform);
            return b1;
        }
        /// <summary>
        /// Always asks for fillets, whatever Fillets is set to. The curve is duplicated before
        /// transforming, so the returned object is separate from the one getOuterProfileCurveSI
        /// returned.
        /// </summary>
        internal Curve GetOuterProfileCurveAt(Curve c1, Point3d insPoint, double multiplierIn)
        {
            if (!geometryGenerated)
                initSection(true);
            if (sectionProperties == null)
                return null;
            Curve crv = sectionProperties.getOuterProfileCurveSI(mLoc, true);
            if (crv == null)
                return null;
            crv = crv.DuplicateCurve();
            Plane pl = PolylineGeometry.PlaneAtParameter(c1.Domain.Min, insPoint, multiplierIn, c1);
            Transform xform = Transform.ChangeBasis(pl, Plane.WorldXY);
            crv.Transform(xform);
            return crv;
        }
        /// <summary>
        /// For a straight curve with Mesh set, the section mesh is scaled along X by the curve
        /// length (a 4.5-long line stretches it 4.5 times) and then placed in the start frame. In
        /// every other case, including a null mesh, a brep is built; the section geometry is
        /// generated at 0.001 first if it is missing.
        /// </summary>
        internal virtual GeometryBase CreateGeometryAlongCurve(Curve cu, Point3d insPoint, double multiplier, double tolerance, bool createMesh, IfcCardinalPointReference end)
        {
            if (!geometryGenerated)
                initSection(true);
            if (sectionProperties == null)
                return null;
            if (cu.IsLinear(tolerance))
            {
                if (Mesh)
                {
                    Mesh msh = sectionProperties.getMesh(end == IfcCardinalPointReference.DEFAULT ? mLoc : end, capEnds, Fillets);
                    if (msh != null)
                    {
                        double length = cu.GetLength();
                        Transform len = Transform.Scale(Plane.WorldXY, length, 1, 1);
                        Plane pl = PolylineGeometry.PlaneAtParameter(cu.Domain.Min, insPoint, multiplier, cu);
                        Transform xform = Transform.ChangeBasis(pl, Plane.WorldXY);
                        msh.Transform(xform * len);
                        return msh;
                    }
                }
            }
            if (end == IfcCardinalPointReference.DEFAULT)
                end = mLoc;
            if (sectionProperties.mGeom == null)
            {
                sectionProperties.genGeomXSect(true, 0.001);
            }
            Brep b = CreateBrepAlongCurve(sectionProperties.mGeom, cu, insPoint, multiplier, tolerance, end, capEnds, Fillets);
            return b;
        }
        /// <summary>
        /// A temporary StructElem carries multiplierIn as RotationStore and supplies the frame at
        /// the curve start. Returns null for missing geometry or a missing curve.
        /// </summary>
        internal static Brep CreateBrepAlongCurve(GeomXsect geom, Curve cu, Point3d insPoint, double multiplierIn, double doTolerance, IfcCardinalPointReference end, bool caps, bool fillets)
        {
            if (geom == null)
                return null;
            StructElem elem = new StructElem();
            elem.RotationStore = multiplierIn;
            if (cu == null)
                return null;
            Plane pl = elem.CreatePlaneAtCurve(cu.Domain.Min, insPoint, cu);
            // Straight path: the section brep is stretched along X by the curve length, placed in
            // the start frame, and flipped if it points inward.
            if (cu.IsLinear(doTolerance))
            {
                Brep bb1 = geom.GetBrep(end, caps, fillets);
                bb1.Transform(Transform.ChangeBasis(pl, Plane.WorldXY) * Transform.Scale(Plane.WorldXY, cu.GetLength(), 1, 1));
                if (bb1.SolidOrientation == BrepSolidOrientation.Inward)
                    bb1.Flip();
                return bb1;
            }
            // Curved path: each section curve is swept along cu, and a single failed sweep returns
            // null. When caps are on, the naked edges of each sweep are joined, and the first two
            // loops are collected as start and end caps, so that holes come out as openings in the
            // planar cap breps.
            List<Curve> crvs = geom.GetSectCurves(end, fillets);
            if (crvs == null || crvs.Count < 1)
                return null;
            if (crvs[0] == null)
                return null;
            Brep b = null;
            Transform xform = Transform.ChangeBasis(pl, Plane.WorldXY);
            List<Curve> caps1 = new List<Curve>();
            List<Curve> caps2 = new List<Curve>();
            List<Brep> lbs = new List<Brep>();
            for (int i = 0; i < crvs.Count; i++)
            {
                Curve c = crvs[i];
                c.Transform(xform);
                b = SolviFen.SolviFen.SweepSingleRail(cu, c, false, Vector3d.Unset, doTolerance, Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);
                if (b == null)
                {
                    return null;
                }
                lbs.Add(b);
                if (caps)
                {
                    List<Curve> nakedCrvs = ZenviNia.Geometry.BasicOpenNurbs.GetNakedEdgeCurves(b);
                    if (nakedCrvs != null)
                    {
                        Curve[] joined = Curve.JoinCurves(nakedCrvs, doTolerance);
                        int count = joined.Length;
                        if (count >= 2)
                        {
                            caps1.Add(joined[0]);
                            caps2.Add(joined[1]);
                        }
                    }
                }
            }
            if (caps)
            {
                Brep[] bb = Brep.CreatePlanarBreps(caps1, doTolerance);
                if (bb != null)
                {
                    if (bb.GetUpperBound(0) >= 0)
                        lbs.AddRange(bb);
                    bb = Brep.CreatePlanarBreps(caps2, doTolerance);
                    if (bb != null)
                        if (bb.GetUpperBound(0) >= 0)
                            lbs.AddRange(bb);
                }
            }
            // Sweeps and caps are joined with 2.1 times the tolerance and only the first joined
            // brep is kept; if nothing joins, b is still the last sweep. Kinked faces are split
            // and the solid is oriented outward.
            Brep[] joinedBreps = Brep.JoinBreps(lbs, 2.1 * doTolerance);
            if (joinedBreps != null && joinedBreps.Length > 0)
                b = joinedBreps[0];
            if (b == null)
                return null;
            b.Faces.SplitKinkyFaces();
            if (b.SolidOrientation == BrepSolidOrientation.Inward)
                b.Flip();
            return b;
        }
        /// <summary>
        /// Returns the inherited mInd3DLayer; doc is not read.
        /// </summary>
        public int get3DLayer(RhinoDoc doc)
        {
            return mInd3DLayer;
        }
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Maps each InsertPoint to the IfcCardinalPointReference of the same name; any unmatched
        /// value yields DEFAULT.
        /// </summary>
        public static IfcCardinalPointReference convert(InsertPoint ip)
        {
            if (ip == InsertPoint.BOTLEFT)
                return IfcCardinalPointReference.BOTLEFT;
            if (ip == InsertPoint.BOTMID)
                return IfcCardinalPointReference.BOTMID;
            if (ip == InsertPoint.BOTRIGHT)
                return IfcCardinalPointReference.BOTRIGHT;
            if (ip == InsertPoint.CENTROID)
                return IfcCardinalPointReference.CENTROID;
            if (ip == InsertPoint.DEFAULT)
                return IfcCardinalPointReference.DEFAULT;
            if (ip == InsertPoint.MID)
                return IfcCardinalPointReference.MID;
            if (ip == InsertPoint.MIDLEFT)
                return IfcCardinalPointReference.MIDLEFT;
            if (ip == InsertPoint.MIDRIGHT)
                return IfcCardinalPointReference.MIDRIGHT;
            if (ip == InsertPoint.TOPLEFT)
                return IfcCardinalPointReference.TOPLEFT;
            if (ip == InsertPoint.TOPMID)
                return IfcCardinalPointReference.TOPMID;
            if (ip == InsertPoint.TOPRIGHT)
                return IfcCardinalPointReference.TOPRIGHT;
            return IfcCardinalPointReference.DEFAULT;
        }
    }
}
