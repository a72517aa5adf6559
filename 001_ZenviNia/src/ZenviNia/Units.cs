/*
 * Unit enums with parallel conversion tables, plus an instance that records a chosen set of units.
 * Each factor array is indexed by its enum's ordinal and gives how many of that unit equal one SI
 * unit, so multiplying an SI value by the factor converts it into that unit. getXformUnitToSI goes
 * the other way and gives metres per unit. The tables are static and shared by all instances, and
 * AddForceUnit writes into them at runtime.
 */
using System;

using Rhino;

using ZenviNia.Ifc;

namespace ZenviNia
{
    public class Units
    {
        public enum Acceleration
        {
            ms2, cms2, mms2, fts2, ins2, g, pg, mg, Gal, user
        }
        public enum Temperature { K, C, F, user}
        public enum Mass { kg, t, kt, g, lb, ton, slug }
        public enum Stress { Pa, kPa, MPa, GPa, Nm2, Nmm2, kipin2, PSI, PSF, ksi, user }
        public enum Time { s, ms, min, h, d, user }
        public enum Moment { Nm, Nmm, kNm, lbfFt, lbfIn, kipIn, user }
        public enum MomentPerLength { NmPERm, NmmPERmm, kNmPERm, lbfFtPerFt, lbfInPerIn, kipInPerIn, user }
        public enum Force { N, kN, MN, lbf, kip  }
        public enum Length { m, cm, mm, ft, inch}
        public enum Area { m2, mm2, ft2, inch2, yd2 }
        public enum Volume { m3, cm3, mm3, yd3, ft3, inch3,  litre, USgallon }
        public enum ForcePerLength { NewtonPerMetre,KiloNewtonPerMetre,PoundsPerInch,PoundsPerFoot, KipPerInch, KipPerFoot }
        /// <summary>
        /// Declared before the tables that use it, because static fields initialise in text order.
        /// Moving it below LengthUnitFactors or ForcePerLengthUnitFactors would compute those
        /// entries from 0.
        /// </summary>
        public static double FeetToMetre = 0.3048;
        public static double MetreToFeet = 1 / FeetToMetre;

        /// <summary>
        /// Each getter casts the enum to an index into its table. For example,
        /// getLengthUnitFactor(Length.ft) reads LengthUnitFactors[3] = 1/0.3048 ≈ 3.2808, so 2 m
        /// becomes about 6.56 ft.
        /// </summary>
        public static double getForceUnitFactor(Force f)
        { return ForceUnitFactors[(int)f];}
        public static double getMomentUnitFactor(Moment m)
        { return MomentUnitFactors[(int)m];}
        public static double getMomentPerLengthUnitFactor(MomentPerLength m)
        { return MomentPerLengthUnitFactors[(int)m]; }

        public static double GetPressureUnitFactor(Stress s)
        {
            return StressUnitFactors[(int)s];
        }
        public static double getForcePerLengthUnitFactor(ForcePerLength s)
        {
            return ForcePerLengthUnitFactors[(int)s];
        }
        public static double getMassFactor(Mass m)
        { return MassUnitFactors[(int)m]; }
        public static double getLengthUnitFactor(Length l)
        { return LengthUnitFactors[(int)l]; }
        public static double getAreaUnitFactor(Area a)
        { return AreaUnitFactors[(int)a]; }
        public static double getVolumeUnitFactor(Volume v)
        { return VolumeUnitFactors[(int)v]; }
        /// <summary>
        /// These names run parallel to ForceUnitFactors; the extra sixth slot of each array has no
        /// enum member and is filled by AddForceUnit.
        /// </summary>
        static string[] m_sForceUnits = new string[] { "N", "kN", "MN", "lbf", "kip", "" };
        internal static double[] ForceUnitFactors = { 1, 1e-3, 1e-6, 0.22480894387, 0.00022480894387,  0 };
        internal static double[] MomentUnitFactors = { 1, 1000, 0.001, 0.73756214728, 8.8507457676, 0.0088507457676, 0 };
        internal static double[] MomentPerLengthUnitFactors = { 1, 1, 0.001, 0.22480894387, 0.22480894387, 0.00022480894387, 0 };
        
        /// <summary>
        /// Only centimetres, millimetres, feet and inches map to their own members; every other
        /// Rhino unit system, metres included, returns Length.m.
        /// </summary>
        internal static Length RhinoToLengthUnit(Rhino.UnitSystem s)
        {
            if (s ==Rhino.UnitSystem.Centimeters)
                return Length.cm;
            else if (s == Rhino.UnitSystem.Millimeters)
                return Length.mm;
            else if (s == Rhino.UnitSystem.Feet)
                return Length.ft;
            else if (s == Rhino.UnitSystem.Inches)
                return Length.inch;
            return Length.m;
        }
        /// <summary>
        /// Same mapping as RhinoToLengthUnit, but to IFC length members; any other unit system
        /// becomes Metre.
        /// </summary>
        internal static Ifc.IfcUnitAssignment.Length RhinoToIfcLengthUnit(Rhino.UnitSystem s)
        {
            if (s == Rhino.UnitSystem.Centimeters)
                return Ifc.IfcUnitAssignment.Length.Centimetre;
            else if (s == Rhino.UnitSystem.Millimeters)
                return Ifc.IfcUnitAssignment.Length.Millimetre;
            else if (s == Rhino.UnitSystem.Feet)
                return Ifc.IfcUnitAssignment.Length.Foot;
            else if (s == Rhino.UnitSystem.Inches)
                return Ifc.IfcUnitAssignment.Length.Inch;
            return Ifc.IfcUnitAssignment.Length.Metre;
        }

        static string[] m_sLengthUnits = new string[] { "m", "cm", "mm", "ft", "inch", "" };
        internal static double[] LengthUnitFactors = { 1, 100, 1000, 1/FeetToMetre, 39.3708, 0 };
        internal static double[] AreaUnitFactors = {  1, 1e6, 10.7639111056, 1550.0031, 1.19599005 };
        internal static double[] VolumeUnitFactors = { 1, 1e6, 1e9, 1.30795062, 35.3146667, 61023.7441, 1000, 264.172052 };
        /// <summary>
        /// The ton entry is short tons per kilogram: 2.20462262185 / 2000 ≈ 0.0011023.
        /// </summary>
        internal static double[] MassUnitFactors = {  1, 1e-3, 1e-6, 1e3, 2.20462262185, 2.20462262185 / 2000, 0.0685401 };

        internal static double[] TemperatureUnitFactors = {  1, 1, 0.55555, 1 };

        internal static double[] StressUnitFactors = { 1, 1e-3, 1e-6, 1e-9, 1, 1e-6, 1.4503773800721813e-7, 0.00014503773800721815, 0.020884417972831127, 1.4503773800721813e-07, 1 };
        /// <summary>
        /// Per-length entries combine a force factor and a length factor. For example,
        /// PoundsPerFoot = 0.22480894387 lbf per N × 0.3048 m per ft ≈ 0.06852 lbf/ft for 1 N/m.
        /// </summary>
        internal static double[] ForcePerLengthUnitFactors = { 1, 1e-3, 0.22480894387 / 39.3708, 0.22480894387 * FeetToMetre, 0.00022480894387 / 39.3708, 0.00022480894387 * FeetToMetre };

        public static double getXformUnitToSI(string strUnit)
        {
            // Trim throws on a null strUnit. Matching ignores case, so " FT " yields 0.3048; only
            // "mm", "cm", "ft", "in" and "m" are recognised, and any other text returns 1 after
            // printing a message.
            string ff = strUnit.Trim();
            double xunit = 1;
            if (string.Compare("mm", ff, true) == 0)
                xunit = 1e-3;
            if (string.Compare("cm", ff, true) == 0)
                xunit = 1e-2;
            if (string.Compare("ft", ff, true) == 0)
                xunit = FeetToMetre;
            if (string.Compare("in", ff, true) == 0)
                xunit = 0.0254;
            if (xunit == 1 && string.Compare("m", ff, true) != 0)
                valleBex.printMessage("Did not understand units for importing param file: "+ff+".  Assuming units of metres...");

            return xunit;


        }
        internal static Length ParseLengthUnit(string strUnit, double defaultValue)
        {
            int i;
            // GetUpperBound(0) is 5, so the loop covers indices 0 to 3 (m, cm, mm, ft). "inch" and
            // "foot" are caught by the checks below, and anything else, such as "yd", yields
            // Length.m.
            for (i = 0; i < m_sLengthUnits.GetUpperBound(0) - 1; i++)
                if (string.Compare(strUnit, m_sLengthUnits[i], true) == 0)
                    return (Length)i;

            if (string.Compare(strUnit, "inch", true) == 0)
                return Length.inch;
            if (string.Compare(strUnit, "ft", true) == 0)
                return Length.ft;
            if (string.Compare(strUnit, "foot", true) == 0)
                return Length.ft;
            return Length.m;

        }
        /// <summary>
        /// Matches the name against the known force units, ignoring case. On a miss the loop exits
        /// with i at 5, so the name and factor are written to the trailing slot, and that slot is returned.
        /// </summary>
        internal static  Force AddForceUnit(string strUnit, double defaultValue)
        {
            int i;
            // The bound of 5 lets the loop cover all five named units. The trailing slot is never
            // searched, so a repeated unknown name is rewritten each time, and a second, different
            // name replaces the first for every caller holding (Force)5.
            for (i = 0; i < m_sForceUnits.GetUpperBound(0); i++)
            {
                if (string.Compare(strUnit, m_sForceUnits[i], true) == 0)
                    return (Force)i;
            }
            m_sForceUnits[i] = strUnit;
            ForceUnitFactors[i] = defaultValue;
            return (Force)i;
        }
       internal static  Stress ParseStressUnit(string strUnit, double defaultValue)
        {
            try
            {
                // Enum.Parse is case-sensitive and also accepts numeric text, so "MPa" gives
                // Stress.MPa and "3" gives Stress.GPa. "mpa", empty text or null throw and fall
                // through to Stress.user.
                return (Stress)Enum.Parse(typeof(Stress), strUnit);
            }catch (Exception) { }
            return Stress.user;
        }

        /// <summary>
        /// Instances default to SI units throughout, and each default member that has a table maps
        /// to a factor of 1.
        /// </summary>
        internal Force ForceUnit = Force.N;
        
        internal Length LengthLargeUnit = Length.m;
        internal Length LengthSmallUnit = Length.m;
        internal Length LengthSectUnit = Length.m;
        internal  Mass MassUnit = Mass.kg;
        internal Time TimeUnit = Time.s;
        internal  Temperature TemperatureUnit = Temperature.K;
        internal Stress StressUnit = Stress.Pa;
        internal Acceleration AccelerationUnit = Acceleration.ms2;
        internal enum UnitOption { Option0, Option1, Option2, Option3, Option4, Option5, Option6, Option7, Option8 }
        internal UnitOption DefaultOption = UnitOption.Option0;

        public Units()
        { }
        /// <summary>
        /// Time, acceleration and DefaultOption are not parameters, so they keep their SI or
        /// Option0 defaults.
        /// </summary>
        public Units(Force forceUnit, Length lengthLarge, Length lengthSmall, Length lengthSect, Stress stress, Mass mass, Temperature temp)
        {
            ForceUnit = forceUnit;
            LengthLargeUnit = lengthLarge;
            LengthSmallUnit = lengthSmall;
            LengthSectUnit = lengthSect;
            StressUnit = stress;
            MassUnit = mass;
            TemperatureUnit = temp;
        }
        /// <summary>
        /// Lists only the large length, force, stress and mass units.
        /// </summary>
        public override string ToString()
        {
            return "Length: "+LengthLargeUnit.ToString()+"    Force: "+ForceUnit.ToString()+"    Stress: "+StressUnit.ToString()+"    Mass: "+MassUnit.ToString();
        }
    }
}
