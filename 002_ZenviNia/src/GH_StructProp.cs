/*
 * Wraps a structural object as a Grasshopper goo value so it can pass through component
 * parameters. The internal constructor stores a StructPropSec as the value, Duplicate builds a new
 * wrapper around the same Value, and Write stores only the object's string form. Through
 * IConvertible the object turns into a number taken from its ID; the remaining conversions either
 * throw InvalidCastException or return a fixed value. The two subclasses add only constructors.
 */
using System;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using ZenviNia.GH.Structure;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;

internal class StructObjGoo : GH_StructProp, IConvertible
{
    /// <summary>
    /// The explicit cast to StructObj throws InvalidCastException if the given object is not a
    /// StructObj at run time.
    /// </summary>
    internal StructObjGoo(StructPropSec m) : base((StructObj)m)
    {
    }
    public StructObjGoo()
    {
        Value = null;
    }
    internal StructObjGoo(StructObjGoo ts)
    {
        Value = ts.Value;
    }
    public override IGH_Goo Duplicate()
    {
        return new StructObjGoo(this);
    }
    public override string TypeDescription
    {
        get
        {
            return StringTable.nqc(59844);
        }
    }

    public override string TypeName
    {
        get
        {
            return StringTable.nqc(4712);
        }
    }

    public override bool Write(GH_IWriter writer)
    {
        // Only the text from ToString goes into the new chunk, under a single key, and the method
        // returns true without checking the write.
        GH_IWriter chunk = writer.CreateChunk(StringTable.nqc(4325));
        chunk.SetString(StringTable.nqc(4230), ToString());
        return true;
    }
    public override bool CastTo<Q>(ref Q target)
    {
        // Target starts as default(Q); asking for StructObjGoo returns this same instance, and
        // every other type is handed to the base class.
        target = default(Q);
        if (typeof(Q) == typeof(StructObjGoo))
            target = (Q)(object)this;
        else
            return base.CastTo<Q>(ref target);
        return true;
    }
    TypeCode IConvertible.GetTypeCode()
    {
        return TypeCode.Int32;
    }

    bool IConvertible.ToBoolean(IFormatProvider provider)
    {
        return false;
    }

    byte IConvertible.ToByte(IFormatProvider provider)
    {
        return 0;
    }

    char IConvertible.ToChar(IFormatProvider provider)
    {
        return 'a';
    }

    DateTime IConvertible.ToDateTime(IFormatProvider provider)
    {
        return DateTime.Now;
    }

    decimal IConvertible.ToDecimal(IFormatProvider provider)
    {
        throw new InvalidCastException();
    }

    double IConvertible.ToDouble(IFormatProvider provider)
    {
        // The ID-based conversions read Value.ID, so they need a Value; a wrapper made by the
        // parameterless constructor has Value null.
        return Value.ID;
    }

    short IConvertible.ToInt16(IFormatProvider provider)
    {
        // In an unchecked context the cast keeps only the low 16 bits, so an ID of 70000 comes
        // back as 4464.
        return (short)Value.ID;
    }

    int IConvertible.ToInt32(IFormatProvider provider)
    {
        return Value.ID;
    }

    long IConvertible.ToInt64(IFormatProvider provider)
    {
        return Value.ID;
    }

    sbyte IConvertible.ToSByte(IFormatProvider provider)
    {
        throw new InvalidCastException();
    }

    float IConvertible.ToSingle(IFormatProvider provider)
    {
        throw new InvalidCastException();
    }

    string IConvertible.ToString(IFormatProvider provider)
    {
        throw new InvalidCastException();
    }

    object IConvertible.ToType(Type conversionType, IFormatProvider provider)
    {
        throw new InvalidCastException();
    }

    ushort IConvertible.ToUInt16(IFormatProvider provider)
    {
        throw new InvalidCastException();
    }

    uint IConvertible.ToUInt32(IFormatProvider provider)
    {
        throw new InvalidCastException();
    }

    ulong IConvertible.ToUInt64(IFormatProvider provider)
    {
        throw new InvalidCastException();
    }
}
internal class StructPropSecGoo : StructObjGoo
{
    internal StructPropSecGoo(StructPropSec m) : base(m)
    {
    }
}
internal class StructPropSecGooAlt : StructObjGoo
{
    internal StructPropSecGooAlt(StructPropSec m) : base(m)
    {
    }
}
