/*
 * Wraps an enum value of type T as Grasshopper data and saves it as text. mName, the enum type's
 * name, is both the chunk name and the key inside it. Write stores Value.ToString(), and Read
 * parses that text back with Enum.Parse.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
namespace ZenviNia.GH
{
    public abstract class GH_SSIEnum<T> : GH_Goo<T>
    {
        protected string mName = "GH_SSIEnum";
        /// <summary>
        /// The initial "GH_SSIEnum" name is always replaced here, so chunks carry the enum type's
        /// own name.
        /// </summary>
        public GH_SSIEnum(T t) : base(t) { mName = typeof(T).Name; }
        public override string ToString()
        {
            return Value.ToString();
        }
        public override IGH_Goo Duplicate()
        {
            return this;
        }
        public override bool IsValid
        {
            get { return true; }
        }
        public override string TypeDescription
        {
            get { return mName; }
        }
        public override string TypeName
        {
            get { return mName; }
        }
        public override bool Read(GH_IReader reader)
        {
            GH_IReader subset = reader.FindChunk(mName);
            // A missing chunk or text that fails to parse leaves Value unchanged, because the
            // exception is swallowed and Read still returns true.
            try { if (subset != null) Value = (T)Enum.Parse(typeof(T), subset.GetString(mName)); }
            catch (Exception) { }
            return true;
        }
        public override bool Write(GH_IWriter writer)
        {
            GH_IWriter subset = writer.CreateChunk(mName);
            subset.SetString(mName, Value.ToString());
            return true;
        }
    }
}
