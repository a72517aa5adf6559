/*
 * Provides IFC helpers: string-keyed dictionaries per geometry, material and presentation entity
 * kind; a cached test of whether a .NET type equals or derives from a given type and matches an
 * optional predefined string; and a reader that loads a file into a DatabaseIfc. Reading goes
 * getStreamReader → ReadFile(FileStreamIfc) → the format reader. XML and JSON loads are wrapped by
 * initializeImport and finalizeImport, which swap and restore the thread culture and the
 * owner-history option.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ZenviNia.Ifc
{
	/// <summary>
	/// Every dictionary is created empty with the instance.
	/// </summary>
	internal class DuplicateCommonDictionaries
	{
		internal Dictionary<string, IfcCartesianPoint> mPoints = new Dictionary<string, IfcCartesianPoint>();
		internal Dictionary<string, IfcVector> mVectors = new Dictionary<string, IfcVector>();
		internal Dictionary<string, IfcLine> mLines = new Dictionary<string, IfcLine>();
		internal Dictionary<string, IfcCircle> mCircles = new Dictionary<string, IfcCircle>();
		internal Dictionary<string, IfcPolyline> mPolylines = new Dictionary<string, IfcPolyline>();
		internal Dictionary<string, IfcCompositeCurve> mCompositeCurves = new Dictionary<string, IfcCompositeCurve>();
		internal Dictionary<string, IfcCompositeCurveSegment> mCompositeCurveSegments = new Dictionary<string, IfcCompositeCurveSegment>();
		internal Dictionary<string, IfcTrimmedCurve> mTrimmedCurves = new Dictionary<string, IfcTrimmedCurve>();
		internal Dictionary<string, IfcPolyLoop> mLoops = new Dictionary<string, IfcPolyLoop>();
		internal Dictionary<string, IfcFaceBound> mFaceBounds = new Dictionary<string, IfcFaceBound>();
		internal Dictionary<string, IfcFace> mFaces = new Dictionary<string, IfcFace>();
		internal Dictionary<string, IfcConnectedFaceSet> mFaceSets = new Dictionary<string, IfcConnectedFaceSet>();
		internal Dictionary<string, IfcAxis2Placement3D> mPlacements3D = new Dictionary<string, IfcAxis2Placement3D>();
		internal Dictionary<string, IfcAxis2Placement2D> mPlacements2D = new Dictionary<string, IfcAxis2Placement2D>();
		internal Dictionary<string, IfcMaterialLayer> mMaterialLayers = new Dictionary<string, IfcMaterialLayer>();
		internal Dictionary<string, IfcMaterialLayerSet> mMaterialLayerSets = new Dictionary<string, IfcMaterialLayerSet>();
		internal Dictionary<string, IfcMaterialLayerSetUsage> mMaterialLayerSetUsages = new Dictionary<string, IfcMaterialLayerSetUsage>();
		internal Dictionary<string, IfcProfileDef> mProfiles = new Dictionary<string, IfcProfileDef>();
		internal Dictionary<string,IfcColourRgb> mColours = new Dictionary<string,IfcColourRgb>();
		internal Dictionary<string,IfcPresentationStyle> mPresentationStyles = new Dictionary<string,IfcPresentationStyle>();
		internal Dictionary<string,IfcPresentationStyleAssignment> mPresentationStyleAssignments = new Dictionary<string,IfcPresentationStyleAssignment>();
		internal Dictionary<string, IfcSurfaceStyleRendering> mSurfaceStyleRenderings = new Dictionary<string, IfcSurfaceStyleRendering>();
		internal Dictionary<string, IfcSurfaceStyleShading> mSurfaceStyleShadings = new Dictionary<string, IfcSurfaceStyleShading>();
	}	
	
	/// <summary>
	/// Caches answers in two sets, so repeated checks on the same type skip reflection.
	/// </summary>
	internal class ApplicableType
	{
        private Type mType = null;
        private string mPredefined = "";
        private HashSet<Type> mApplicable = new HashSet<Type>();
        private HashSet<Type> mNotApplicableTo = new HashSet<Type>();
        internal ApplicableType(Type type) {
            mType = type;
            mApplicable.Add(type);
        }
		internal ApplicableType(Type type, string predefined):this(type) 
		{
			mPredefined = predefined;
		}
		/// <summary>
		/// Checks the positive cache, then the negative cache, then IsSubclassOf, which is strict,
		/// so mType itself matches only through its preseeded entry. Example: for
		/// ApplicableType(typeof(A)) with B : A, the first call with B caches it as applicable,
		/// while an unrelated C is cached as not applicable.
		/// </summary>
		internal bool isApplicable(Type type) 
		{ 
			if (mApplicable.Contains(type))
				return true;
			 if (mNotApplicableTo.Contains(type))
				return false;
			if (type.IsSubclassOf(mType)) 
			{
				mApplicable.Add(type);
				return true;
			}
			mNotApplicableTo.Add(type);
			return false;
		}
		/// <summary>
		/// Also requires predefined to equal mPredefined ignoring case, unless mPredefined is
		/// empty, which accepts any value. This overload never reads or fills mNotApplicableTo, so
		/// an unrelated type is tested by reflection on each call.
		/// </summary>
		internal bool isApplicable(Type type,string predefined) 
		{ 
			if(mApplicable.Contains(type))
				return (string.IsNullOrEmpty(mPredefined) || string.Compare(predefined, mPredefined, true) == 0);
			if(type.IsSubclassOf(mType)) 
			{
				mApplicable.Add(type);
				return (string.IsNullOrEmpty(mPredefined) || string.Compare(predefined, mPredefined, true) == 0);
			}
			return false;
		}
		/// <summary>
		/// Example: a type named Foo with predefined BAR gives Foo\BAR.
		/// </summary>
		internal string ApplicableTypeString() 
		{
			return mType.Name + (string.IsNullOrEmpty(mPredefined) ? "" : "\\" + mPredefined);
		}
    }
    internal class SerializationIfc
    {
        /// <summary>
        /// For zip input, mArchive holds the archive that the entry stream reads from; Dispose
        /// closes the reader before the archive.
        /// </summary>
        internal class FileStreamIfc : IDisposable
        {
            internal FormatIfcSerialization mFormat;
            internal System.IO.TextReader mTextReader;
            internal IDisposable mArchive;
            internal FileStreamIfc(FormatIfcSerialization format, System.IO.TextReader sr)
            {
                mFormat = format;
                mTextReader = sr;
            }
            void IDisposable.Dispose()
            {
                if (mTextReader != null)
                    mTextReader.Close();
                if (mArchive != null)
                    mArchive.Dispose();
            }
        }
        protected DatabaseIfc mDatabase = null;
        protected System.Globalization.CultureInfo mCachedCulture = null;
        private bool mCachedOwnerHistoryOption = false;
        internal SerializationIfc(DatabaseIfc db)
        {
            mDatabase = db;
        }
        /// <summary>
        /// Anything not matched as XML or JSON is treated as STEP.
        /// </summary>
        private FormatIfcSerialization detectFormat(string fileName)
        {
            if (ExtensionHelper.ExtensionEquals(fileName, ".xml") || ExtensionHelper.ExtensionEquals(fileName, ".ifcxml"))
                return FormatIfcSerialization.XML;
            if (ExtensionHelper.ExtensionEquals(fileName, ".json") || ExtensionHelper.ExtensionEquals(fileName, "ifcjson"))
                return FormatIfcSerialization.JSON;
            return FormatIfcSerialization.STEP;
        }
        /// <summary>
        /// A .zip or .ifczip must hold exactly one entry; otherwise the archive is closed and null
        /// returned. The entry's lower-cased name chooses the format. STEP uses the encoding from
        /// StepFileEncoding. The archive stays open inside the returned object because the entry
        /// stream depends on it, so the caller must dispose the result.
        /// </summary>
        internal SerializationIfc.FileStreamIfc getStreamReader(string fileName)
        {
            mDatabase.FileName = fileName;
            mDatabase.FolderPath = System.IO.Path.GetDirectoryName(fileName);
			System.IO.StreamReader file = null;
			if (ExtensionHelper.ExtensionEquals(fileName, ".zip") || ExtensionHelper.ExtensionEquals(fileName, ".ifczip")) 
			{
				System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(fileName);
				if (archive.Entries.Count != 1) 
				{
					archive.Dispose();
					return null;
				}
				string newFileName = archive.Entries[0].Name.ToLower();
                FormatIfcSerialization form = detectFormat(newFileName);
                if (form == FormatIfcSerialization.STEP)
                {
                    System.Text.Encoding encoding = SerializationIfcSTEP.StepFileEncoding();
                    file = new System.IO.StreamReader(archive.Entries[0].Open(), encoding);
                }
                else
                    file = new System.IO.StreamReader(archive.Entries[0].Open());
                return new SerializationIfc.FileStreamIfc(form, file) { mArchive = archive };
			}
			FormatIfcSerialization format = detectFormat(fileName);
            if(format == FormatIfcSerialization.STEP)
            {
                System.Text.Encoding encoding = SerializationIfcSTEP.StepFileEncoding();
                file = new System.IO.StreamReader(fileName, encoding);
            }
            else
                file = new System.IO.StreamReader(fileName);
            return new SerializationIfc.FileStreamIfc(format, file);
        }
        internal void ReadFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return;

            mDatabase.FolderPath = System.IO.Path.GetDirectoryName(filePath);
			// A .ifc path goes straight to the STEP reader by path; other paths are opened, read
			// and disposed, and a null stream reads nothing.
			if(ExtensionHelper.ExtensionEquals(filePath, ".ifc"))			
				new SerializationIfcSTEP(mDatabase).ReadStepFile(filePath);			
			else 
				using(SerializationIfc.FileStreamIfc file = getStreamReader(filePath))
					ReadFile(file);
        }
        internal void ReadFile(SerializationIfc.FileStreamIfc fs)
        {
            if (fs == null)
                return;
            switch (fs.mFormat)
            {
                case FormatIfcSerialization.XML:
                    initializeImport();
                    mDatabase.ReadXMLStream(fs.mTextReader);
                    finalizeImport();
                    break;
                case FormatIfcSerialization.JSON:
                    initializeImport();
                    mDatabase.ReadJSONFile(fs.mTextReader);
                    finalizeImport();
                    break;
                default:
                    ReadFile(fs.mTextReader);
                    break;
            }
        }
        /// <summary>
        /// Peek picks the parser without consuming the character: '{' means JSON, '&lt;' means XML,
        /// anything else STEP. An empty reader returns null.
        /// </summary>
        internal IfcContext ReadFile(System.IO.TextReader sr)
        {
            int iter = sr.Peek();
            if (iter < 0)
                return null;
            if(iter == '{')
            {
                ReadFile(new SerializationIfc.FileStreamIfc(FormatIfcSerialization.JSON, sr));
                return mDatabase.Context;
            }
            if (iter == '<')
            {
                ReadFile(new SerializationIfc.FileStreamIfc(FormatIfcSerialization.XML, sr));
                return mDatabase.Context;
            }
            new SerializationIfcSTEP(mDatabase).ReadStepStream(sr);
            return mDatabase.Context;
        }
        /// <summary>
        /// Must run before finalizeImport, which restores the values saved here. en-US culture
        /// makes culture-dependent number parsing use '.' as the decimal separator.
        /// </summary>
        protected void initializeImport()
        {
            mDatabase.Release = ReleaseVersion.IFC2x3;
            mCachedOwnerHistoryOption = mDatabase.Factory.Options.GenerateOwnerHistory;
            mDatabase.Factory.Options.GenerateOwnerHistory = false;
            mCachedCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
        }
        /// <summary>
        /// Restores culture first, then runs postImport, then restores the owner-history option.
        /// </summary>
        protected void finalizeImport()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = mCachedCulture;
            mDatabase.postImport();
            mDatabase.Factory.Options.GenerateOwnerHistory = mCachedOwnerHistoryOption;
        }
    }
}
