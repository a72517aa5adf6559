/*
 * Defines the abstract base for structure objects: an integer id, a name, group, Guid, dummy flag,
 * colour, status and parent Guid, plus the model that is current when the object is created.
 * Derived types get construction from an id and name, two copy constructors and .NET
 * serialization. Serialization stores ToString() under one key, and reading splits that text on
 * tabs and hands the fields to the virtual initFromFields. StructMergeableGeometry adds a
 * Mergeable flag on top.
 */
using System;
using System.Collections.Generic;
using Rhino;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Render;

namespace ZenviNia.Structure
{
    public abstract class StructObj : IStructObj, ISerializable, IDisposable
    {
        /// <summary>
        /// Copies only ID, Name, Guid and Dummy; other fields keep their initial values, including
        /// a new parent Guid and the current model.
        /// </summary>
        protected StructObj(IStructObj structObj)
        {
            objectId = structObj.ID;
            label = structObj.Name;
            guid = structObj.Guid;
            dummyFlag = structObj.Dummy;
        }
        /// <summary>
        /// Copies every base field except model, which its initializer reads again from
        /// ModelState.CurrentModel instead of taking it from the source.
        /// </summary>
        protected StructObj(StructObj structObj)
        {
            objectId = structObj.objectId;
            label = structObj.label;
            guid = structObj.guid;
            dummyFlag = structObj.dummyFlag;
            comment = structObj.comment;
            namePrefix = structObj.namePrefix;
            colour = structObj.colour;
            Status = structObj.Status;
            group = structObj.group;
            parentGuid = structObj.parentGuid;
        }
        protected StructObj() { }
        /// <summary>
        /// A null or empty name leaves label as the empty string; otherwise '^' and '~' become '_',
        /// e.g. "A^1~b" gives "A_1_b".
        /// </summary>
        protected StructObj(int ID, string name)
            : this()
        {
            objectId = ID;
            if (string.IsNullOrEmpty(name)) return;
            label = name.Replace("^", "_").Replace("~", "_");
        }
        protected StructObj(int ID)
            : this() { objectId = ID; }
        protected StructObj(int ID, string name, System.Drawing.Color color)
            : this(ID, name) { colour = color; }
        /// <summary>
        /// initFromFields is virtual and called from this base constructor, so a derived override
        /// runs before the derived constructor body.
        /// </summary>
        public StructObj(SerializationInfo info, StreamingContext context)
        {
            List<string> fields = info.GetString(PluginIdentifiers.PluginAuthor).Split('\t').ToList();
            initFromFields(fields);
        }
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(PluginIdentifiers.PluginAuthor, ToString());
        }

        public class StructAtts
        {
            public StructAtts() { }
            /// <summary>
            /// Copies colour, name, group, low id and dummy but not mGlobalID, which stays
            /// Guid.Empty.
            /// </summary>
            public StructAtts(StructObj.StructAtts atts) 
            {
                Colour = atts.Colour;
                mName = atts.mName;
                mGroup = atts.mGroup;
                mLowID = atts.mLowID;
                mDummy = atts.mDummy;
            }
            public StructAtts(int lowID, string name, int group, System.Drawing.Color col, bool dummy) 
            {
                mLowID = lowID;
                mName = name;
                mGroup = group;
                Colour = col;
                mDummy = dummy;
            }
            public Guid mGlobalID = Guid.Empty;
            internal System.Drawing.Color Colour = System.Drawing.Color.Empty;
            private string mName = "";
            public string Name { get => mName; set => mName = value; }
            public int mGroup = 1;
            public int mLowID = 1;
            public bool mDummy = false;
        }
        public enum STATUS { ACTIVE = 0, EXTERNAL = 1 }
        public STATUS Status { get; set; } = STATUS.ACTIVE;

        internal int objectId;
        public int ID { get => objectId; set => objectId = value; }
        // Older and obfuscated names of the id used by callers.
        internal int mID { get => objectId; set => objectId = value; }
        internal int cjj { get => objectId; set => objectId = value; }
        internal int group = 1;
        public int GroupID { get => group; set => group = value; }
        internal string label = "";
        public string Name { get => label; set => label = value; }
        internal string comment = "";
        internal string namePrefix = "";
        /// <summary>
        /// Each new object gets a fresh Guid here unless a constructor copies one in; parentGuid
        /// below starts the same way.
        /// </summary>
        private Guid guid = Guid.NewGuid();
        public Guid Guid { get => guid; set => guid = value; }
        public bool Dummy { get => dummyFlag; set => dummyFlag = value; }
        internal bool mDummy { get => dummyFlag; set => dummyFlag = value; }
        internal bool dummyFlag = false;
        public System.Drawing.Color Color { get => colour; set => colour = value; }
        internal System.Drawing.Color colour = System.Drawing.Color.Empty;

        internal Guid parentGuid = Guid.NewGuid();
        internal StructureModel model = ModelState.CurrentModel;

        /// <summary>
        /// Returns null rather than an empty list when TextParser yields no fields, so callers must
        /// check for null.
        /// </summary>
        public static List<string> getFields(string strDef)
        {
            List<string> fields = TextParser.SplitArguments(strDef);
            if (fields.Count >= 1) return fields;
            return null;
        }
        protected virtual void initFromFields(List<string> fields) { }
        public void Dispose() { }
        /// <summary>
        /// removeHigher is ignored here, and the base one-argument overload returns false, so
        /// nothing is deleted unless a derived type overrides it.
        /// </summary>
        public virtual bool deleteObj(RhinoDoc doc, bool removeHigher) { return deleteObj(doc); }
        public virtual bool deleteObj(RhinoDoc doc) { return false; }
        public virtual string genName() { return ""; }
        public virtual string genNamePref() { return ""; }
        internal bool IsLocked()
        {
            return false;
        }
        internal static string DefaultPrefix = "1050";
        internal string GetDisplayPrefix()
        {
            string guid = "";
            return guid;
        }
        /// <summary>
        /// Uses genName, which gives an empty name unless overridden.
        /// </summary>
        internal void ApplyName(Rhino.DocObjects.ObjectAttributes atts)
        {
            atts.Name = genName();
        }
        /// <summary>
        /// An empty name falls back to the runtime type name, e.g. id 7 gives "7 " followed by that
        /// name.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name)) return objectId.ToString() + " " + GetType().Name;
            else return objectId.ToString() + " " + Name;
        }
        /// <summary>
        /// A trailing "L" negates the number and scales it by 0.001, so "250L" gives -0.25. Without
        /// the suffix the value is parsed as is. Both forms use valleBex.CurrentNumberFormat.
        /// </summary>
        internal static double ParseLength(string stringValue)
        {
            return stringValue.EndsWith("L") ? (-0.001 * double.Parse(stringValue.Substring(0, stringValue.Length - 1), valleBex.CurrentNumberFormat)) : double.Parse(stringValue, valleBex.CurrentNumberFormat);
        }
        internal void SetColorFromRgb(int col)
        {
            Color = valleBex.ColorFromRGB(col);
        }
    }
    public abstract class StructMergeableGeometry : StructObj
    {
        /// <summary>
        /// Starts true and is carried over only by the StructMergeableGeometry copy constructor;
        /// the IStructObj and id constructors leave it true.
        /// </summary>
        internal bool Mergeable = true;
        protected StructMergeableGeometry() { }
        protected StructMergeableGeometry(IStructObj structObj)
            : base(structObj) { }
        protected StructMergeableGeometry(StructMergeableGeometry structObj)
            : base(structObj) { Mergeable = structObj.Mergeable; }
        protected StructMergeableGeometry(int id)
            : base(id) { }
    }
}
