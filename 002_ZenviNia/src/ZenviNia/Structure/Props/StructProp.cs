using System;
using Rhino.Geometry;

namespace ZenviNia.Structure.Props
{
    public abstract class StructProp : StructObj
    {
        public string Description { get { return mDescription; } set { mDescription = value; } }
        private string mDescription = "";
        protected string getMaterial()
        {
            return mStrMaterial;
        }
        public int mMatIndex = 0;
        protected int mIndCLLayer = -1, mInd3DLayer = -1;
        protected string mStrMaterial = "";
        protected StructProp(StructProp p)
        {
            objectId = p.ID;
            label = p.Name;
            Guid = p.Guid;
            mMatIndex = p.mMatIndex;
        }
        protected StructProp() { }
        protected StructProp(int id) : base(id, "") { }
        protected StructProp(int id, string name) :base (id, name) { }
        /// <summary>
        /// The material argument is stored in mStrMaterial.
        /// </summary>
        protected StructProp(int ID, string name, string material) : base(ID, name) { mStrMaterial = material; }
        protected virtual string genName(int prefixLength)
        {
            string strPrefix = StringTable.nqc(972);
            // Pads the number with filler tokens to the prefix length; with prefixLength 3 and
            // objectId 5 the loop runs four times, and objectId 0 is counted as one digit like 1.
            for (int i = 0; i < prefixLength - Math.Floor(Math.Log10(objectId == 0 ? 1 : objectId)); i++)
                strPrefix += StringTable.nqc(961);
            return strPrefix + objectId.ToString() + StringTable.nqc(963) + label;
        }
    }
}
