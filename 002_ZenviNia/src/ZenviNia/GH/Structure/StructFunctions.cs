/*
 * Wraps structural section properties and their parameter sets as Grasshopper goo so they can pass
 * through component parameters. GH_StructPropSecParams holds a parameter set and reports itself
 * valid. GH_StructPropSec extends GH_StructProp with duplication, serialization of its string
 * form, a cast to itself and an IConvertible view built on the section's ID.
 */
using System;

using Grasshopper.Kernel.Types;

using IM = IndexMesh;

using ZenviNia.Structure;

namespace ZenviNia.GH.Structure
{
    internal class GH_StructPropSecParams : GH_Goo<ZenviNia.Structure.Props.StructPropSec.Parameters>
    {
        public GH_StructPropSecParams(ZenviNia.Structure.Props.StructPropSec.Parameters val) : base(val) { }
        public override IGH_Goo Duplicate()
        {   return new GH_StructPropSecParams(Value);
        }
        public override bool IsValid { get { return true; } }
        public override string ToString()
        {   return "StructPropSecParams"; }
        public override string TypeDescription { get { return "StructPropSecParams"; } }
        public override string TypeName { get { return "StructPropSecParams"; } }
    }
    internal class GH_StructPropSec : GH_StructProp, IConvertible
    {
        internal GH_StructPropSec(ZenviNia.Structure.Props.StructPropSec p) : base(p) { }
        public GH_StructPropSec() { Value = null; }
        /// <summary>
        /// Copy constructor used by Duplicate; it takes over the other wrapper's Value as it is
        /// rather than building a new section.
        /// </summary>
        internal GH_StructPropSec(GH_StructPropSec r) { Value = r.Value; }

        public override IGH_Goo Duplicate()
        {   return new GH_StructPropSec(this);
        }
        public override string TypeDescription { get { return "Structural Section Property"; } }
        public override string TypeName { get { return "StructPropSec"; } }
        /// <summary>
        /// Writes only this goo's ToString() result, under a SectionProp entry in a new
        /// ReferenceData chunk, and always reports success.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {   GH_IO.Serialization.GH_IWriter gh_IWriter = writer.CreateChunk("ReferenceData");
            gh_IWriter.SetString("SectionProp", ToString());
            return true;
        }
        /// <summary>
        /// target is reset to default first. A request for GH_StructPropSec itself returns this
        /// instance, boxed through object so the generic cast compiles; every other type is handled
        /// by GH_StructProp.
        /// </summary>
        public override bool CastTo<T>(ref T target)
        {   target = default;
            if(typeof(T) == typeof(GH_StructPropSec))
            {   object t = this;
                target = (T)t;
                return true;
            }
            return base.CastTo<T>(ref target);
        }
        #region IConvertible
        TypeCode IConvertible.GetTypeCode() { return TypeCode.Int32; }

        bool IConvertible.ToBoolean(IFormatProvider provider) { return false; }

        byte IConvertible.ToByte(IFormatProvider provider) { return 0; }

        char IConvertible.ToChar(IFormatProvider provider) { return 'a'; }

        DateTime IConvertible.ToDateTime(IFormatProvider provider) { return DateTime.Now; }

        decimal IConvertible.ToDecimal(IFormatProvider provider) { throw new NotSupportedException(); }

        double IConvertible.ToDouble(IFormatProvider provider) { return Value.ID; }

        short IConvertible.ToInt16(IFormatProvider provider) { return (short)Value.ID; }

        int IConvertible.ToInt32(IFormatProvider provider) { return Value.ID; }

        long IConvertible.ToInt64(IFormatProvider provider) { return Value.ID; }

        sbyte IConvertible.ToSByte(IFormatProvider provider) { throw new NotSupportedException(); }

        float IConvertible.ToSingle(IFormatProvider provider) { throw new NotSupportedException(); }

        string IConvertible.ToString(IFormatProvider provider) { throw new NotSupportedException(); }

        object IConvertible.ToType(Type conversionType, IFormatProvider provider) { throw new NotSupportedException(); }

        ushort IConvertible.ToUInt16(IFormatProvider provider) { throw new NotSupportedException(); }

        uint IConvertible.ToUInt32(IFormatProvider provider) { throw new NotSupportedException(); }

        ulong IConvertible.ToUInt64(IFormatProvider provider) { throw new NotSupportedException(); }
        #endregion

    }
    /// <summary>
    /// Adds only a constructor. The inherited Duplicate returns a plain GH_StructPropSec, not this
    /// subtype.
    /// </summary>
    internal class GH_StructPropSecCable : GH_StructPropSec
    {   internal GH_StructPropSecCable(ZenviNia.Structure.Props.StructPropSec sp) : base(sp) { }
    }
    /// <summary>
    /// Like the cable variant, this adds only a constructor, and duplicates come back as the base
    /// section type.
    /// </summary>
    internal class GH_StructPropSecTendon : GH_StructPropSec
    {   internal GH_StructPropSecTendon(ZenviNia.Structure.Props.StructPropSec sp) : base(sp) { }
    }
}
