/*
 * Describes the restraint of a steel member as a named StructObj holding a list of Restraint
 * records. Each record marks a node or a line at a reference position, with a height and a
 * description. Four static factories build preset sets from only an id, using the preset's name as
 * the object name. Restraint.ToString writes one record as tab-separated text.
 */
using System.Collections.Generic;

namespace ZenviNia.Structure.Elements
{
    public class SteelRestraint : StructObj
    {
        public enum CommonRestraint
        {
            Composite,
            SimplySupported,
            CantileverEnd1,
            CantileverEnd2,
        }
        internal static SteelRestraint CreateComposite(int a)
        {
            // Builds three records: node restraints at Bottom and Top, plus a line restraint at
            // 0.5L. All three have zero height.
            return new SteelRestraint(a, "Composite", new List<SteelRestraint.Restraint>() { new Restraint(true, "Bottom", 0.0, "Steel compression flange/Composite slab"), new Restraint(true, "Top", 0.0, "Steel compression flange/Composite slab"), new Restraint(false, "0.5L", 0, "Restrained locally") });
        }
        internal static SteelRestraint CreateSimplySupported(int a)
        {
            return new SteelRestraint(a, "SimplySupported", new List<SteelRestraint.Restraint>() { new Restraint(true, "Start", 0.0, "Steel Compression flange"), new Restraint(true, "End", 0.0, "Steel Compression flange") });
        }
        internal static SteelRestraint CreateCantileverEnd1(int a)
        {
            return new SteelRestraint(a, "CantileverEnd1", new Restraint(true, "Top", 0.0, "Steel Compression flange"));
        }
        internal static SteelRestraint CreateCantileverEnd2(int a)
        {
            // Builds the same single Top node record as CantileverEnd1, so the two presets differ
            // only in their object name.
            return new SteelRestraint(a, "CantileverEnd2", new Restraint(true, "Top", 0.0, "Steel Compression flange"));
        }

        /// <summary>
        /// Starts empty and is filled by the two internal constructors; the public parameterless
        /// constructor leaves it empty.
        /// </summary>
        internal List<Restraint> Restraints = new List<Restraint>();
        public SteelRestraint()
            : base()
        {
        }    
        internal SteelRestraint(int a, string b, Restraint c)
            : base(a, b)
        {
            Restraints.Add(c);
        }
        internal SteelRestraint(int a, string b, List<Restraint> c)
            : base(a, b)
        {
            Restraints.AddRange(c);
        }
        public class Restraint
        {
            /// <summary>
            /// True is written as NODE and false as LINE by ToString.
            /// </summary>
            internal bool Node = true;
            internal string Reference = "Undef";
            internal double Height = 0;
            internal string Description = "";
            public Restraint(bool node, string reference, double height, string desc)
            {
                Node = node;
                Reference = reference;
                // The comparison ignores case, so any casing of "undef" is normalised; for example
                // "UNDEF" becomes "Undef". Other references are kept as given.
                if (string.Compare(Reference,"undef",true)==0)
                    Reference = "Undef";
                Height = height;
                Description = desc;
            }
            public override string ToString()
            {
                // Tab-separated record: NODE or LINE, reference, height, description. Height uses
                // valleBex.niDOT, giving the same output text whatever the culture.
                return (Node ? "NODE\t" : "LINE\t") + Reference + "\t" + Height.ToString(valleBex.niDOT) + "\t" + Description;
            }
        }
    }
}
