/*
 * Builds mass properties from text records. Parse splits a string with getFields and passes the
 * fields to CreateFromFields, which returns null for null input or when the leading field does not
 * match the mass keyword. Parsed properties always get an empty colour.
 */
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using System.Collections.Generic ;
namespace ZenviNia.Structure.Props
{
    using ZenviNia.Structure.Elements;
    using System.Drawing;

    /// <summary>class StructPropMass</summary>
    public class StructPropMass : StructProp
    {
        /// <summary>
        /// Stays 0 for 11-field records, because CreateFromFields reads the type only from other
        /// records.
        /// </summary>
        internal int MassType = 0;
        internal double Mass, MassX, MassY, MassZ, InertiaX, InertiaY, InertiaZ;
        /// <summary>Constructor</summary>
        public StructPropMass()
        { }
        internal StructPropMass(int id, string name, System.Drawing.Color col, int massType, double mass, double massX, double massY, double massZ, double inertiaX, double inertiaY, double inertiaZ) : base(id, name)
        {
            colour = col;
            MassType = massType;
            Mass = mass;
            MassX = massX;
            MassY = massY;
            MassZ = massZ;
            InertiaX = inertiaX;
            InertiaY = inertiaY;
            InertiaZ = inertiaZ;
        }
        /// <summary>
        /// Only the mass and colour are set here, so MassType and the six other values keep their
        /// defaults of 0.
        /// </summary>
        internal StructPropMass(int id, string name, double mass, System.Drawing.Color col) : base(id, name)
        {
            colour = col;
            Mass = mass;
        }
        internal static StructPropMass Parse(string str)
        {
            return CreateFromFields(getFields(str));
        }
        internal static StructPropMass CreateFromFields(List<string> arrText)
        {
            // This loop runs at most once: it breaks on null input, and otherwise every switch
            // branch returns.
            for (; ; )
            {
                if (arrText == null)
                    break;
                switch (TextParser.TruncateAtMarker(arrText[0]))
                {
                    // The comparison ignores case and is made after TruncateAtMarker. A record
                    // with any other leading word yields null instead of throwing.
                    case var expression when string.Compare(expression, StringTable.nqc(361), true) != 0:
                        return null;
                    default:
                        int i = 0;
                        // Unless the record has 11 fields or field 3 matches the reference keyword,
                        // field 4 is read as an integer mass type, so it must then be an integer.
                        if (arrText.Count != 11 && string.Compare(arrText[3], StringTable.nqc(370), true) != 0) i = int.Parse(arrText[4]);
                        // With 11 fields, fields 1 and 2 give the id and name, and fields 4 to 10
                        // give the seven doubles in constructor order. Field 3 is never read, and
                        // each number is parsed with valleBex.CurrentNumberFormat.
                        if (arrText.Count == 11) return new StructPropMass(int.Parse(arrText[1]), arrText[2], System.Drawing.Color.Empty, i, double.Parse(arrText[4], valleBex.CurrentNumberFormat), double.Parse(arrText[5], valleBex.CurrentNumberFormat), double.Parse(arrText[6], valleBex.CurrentNumberFormat), double.Parse(arrText[7], valleBex.CurrentNumberFormat), double.Parse(arrText[8], valleBex.CurrentNumberFormat), double.Parse(arrText[9], valleBex.CurrentNumberFormat), double.Parse(arrText[10], valleBex.CurrentNumberFormat));
                        // Other records shift the seven doubles one place, to fields 5 to 11, so
                        // that field 4 can hold the mass type read above.
                        return new StructPropMass(int.Parse(arrText[1]), arrText[2], System.Drawing.Color.Empty, i, double.Parse(arrText[5], valleBex.CurrentNumberFormat), double.Parse(arrText[6], valleBex.CurrentNumberFormat), double.Parse(arrText[7], valleBex.CurrentNumberFormat), double.Parse(arrText[8], valleBex.CurrentNumberFormat), double.Parse(arrText[9], valleBex.CurrentNumberFormat), double.Parse(arrText[10], valleBex.CurrentNumberFormat), double.Parse(arrText[11], valleBex.CurrentNumberFormat));
                }
            }
            // Reached only when arrText is null.
            return null;
        }
    }
}
