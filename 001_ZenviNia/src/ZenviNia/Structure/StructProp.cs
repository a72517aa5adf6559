using System;
using System.Diagnostics;

namespace ZenviNia.Structure
{
    /// <summary>
    /// Base class for all ifc structural profile properties
    /// </summary>
    public abstract class StructProp : StructObj
    {
        /// <summary>
        /// Description string as defined in IFC standard
        /// </summary>
        public string Description { get => mStrDesription; set => mStrDesription = value; }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] string mStrDesription = "";
        public int mMatIndex = 0;
        /// <summary>
        /// A layer index of -1 means no layer has been assigned yet.
        /// </summary>
        protected int mIndCLLayer = -1, mInd3DLayer = -1;
        protected string mStrMaterial = "";
        /// <summary>
        /// The copy takes ID, name, Guid and material index only; description, material string and
        /// layer indices go back to their defaults.
        /// </summary>
        protected StructProp(StructProp p)
        {
            mID = p.ID;
            mStrName = p.Name;
            Guid = p.Guid;
            mMatIndex = p.mMatIndex;
        }
        /// <summary>
        /// Structural Profile Properties default constructor
        /// </summary>
        protected StructProp() : base()
        { }

        /// <summary>
        /// Structural Profile Properties default constructor, default name, profile and material
        /// </summary>
        /// <param name="id">Unique Identifier</param>
        protected StructProp(int id) : base(id, "") { }

        /// <summary>
        /// Structural Profile Properties default constructor, default profile and material
        /// </summary>
        /// <param name="id">Unique Identifier</param>
        /// <param name="name">Profile name</param>
        protected StructProp(int id, string name) : base(id, name) { }
        /// <summary>
        /// Structural Profile Properties default constructor, default profile
        /// </summary>
        /// <param name="ID">Unique Identifier</param>
        /// <param name="name">Profile name</param>
        /// <param name="material">Material</param>
        protected StructProp(int ID, string name, string material) : base (ID,name) { mStrMaterial = material; }

        /// <summary>
        /// Pads the ID with zeros before the name, e.g. prefixLength 3 and mID 42: floor(log10
        /// 42)=1, so 2 zeros give "0042_name", and the ID is 4 digits wide. An mID of 0 is treated
        /// as 1 so the log stays finite.
        /// </summary>
        protected virtual string genName(int prefixLength)
        {
            string name = "";
            for (int i = 0; i < prefixLength - Math.Floor(Math.Log10(mID == 0 ? 1 : mID)); i++)
                name = name + "0";
            return name + mID.ToString() + "_" + mStrName;
        }


        protected string getMaterial()
        {
            return mStrMaterial;
        }
    }

}
