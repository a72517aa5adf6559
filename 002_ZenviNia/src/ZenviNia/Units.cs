/*
 * Defines unit enums for structural quantities alongside parallel factor tables that are indexed
 * by each enum member's integer value, so member order and table order must stay aligned. A factor
 * gives how many of that unit make one SI unit; for example, LengthFactors[Centimetre] is 100.
 * Static getters index these tables. Instances record a chosen set of units, and static helpers
 * map Rhino unit systems and text labels onto the enums.
 */
using System;

using ZenviNia.Ifc;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino;
using Grasshopper.Kernel.Geometry;

namespace ZenviNia
{
    public class Units
    {
        public enum Acceleration
        {
            MetrePerSecondSquared, CentimetrePerSecondSquared, MillimetrePerSecondSquared, FootPerSecondSquared, InchPerSecondSquared, StandardGravity, PicoGravity, MilliGravity, Gal, user
        }
        public enum Area
        {
            SquareMetre, SquareMillimetre, SquareFoot, inch2, SquareYard
        }
        public enum Force
        {
            Newton, KiloNewton, MegaNewton, PoundForce, Kip
        }
        public enum ForcePerLength
        {
            NewtonPerMetre, KiloNewtonPerMetre, PoundsPerInch, PoundsPerFoot, KipPerInch, KipPerFoot
        }
        public enum Length
        {
            Metre, Centimetre, Millimetre, Foot, inch
        }
        public enum Mass
        {
            Kilogram, Tonne, KiloTonne, Gram, Pound, ShortTon, slug
        }
        public enum Moment
        {
            NewtonMetre, NewtonMillimetre, KiloNewtonMetre, PoundForceFoot, PoundForceInch, KipInch, user
        }
        public enum MomentPerLength
        {
            NewtonMetrePerMetre, NewtonMillimetrePerMillimetre, KiloNewtonMetrePerMetre, PoundForceFootPerFoot, PoundForceInchPerInch, KipInchPerInch, user
        }
        public enum Stress
        {
            Pascal, KiloPascal, MegaPascal, GigaPascal, NewtonPerSquareMetre, NewtonPerSquareMillimetre, kipin2, PoundForcePerSquareInch, PoundForcePerSquareFoot, KilopoundPerSquareInch, user
        }
        public enum Temperature
        {
            Kelvin, Celsius, Fahrenheit, user
        }
        public enum Time
        {
            Second, Millisecond, min, Hour, Day, user
        }
        public enum Volume
        {
            CubicMetre, CubicCentimetre, CubicMillimetre, CubicYard, CubicFoot, inch3, litre, USgallon
        }
        internal enum UnitMode
        {
            Option0, Option1, Option2, Option3, Option4, Option5, Option6, Option7, Option8
        }
        /// <summary>
        /// MetreToFeet is initialized after FeetToMetre in textual order, so it comes out as 1 /
        /// 0.3048 ≈ 3.28084.
        /// </summary>
        public static double FeetToMetre = 0.3048, MetreToFeet = 1 / FeetToMetre;
        /// <summary>
        /// The blank sixth label pairs with the sixth ForceFactors entry, a slot one past the last
        /// Force member that ParseForce fills in at run time.
        /// </summary>
        private static string[] sFORCEUNITLABEL = new string[] { "N", "kN", "MN", "lb", "kip", "" };
        internal static double[] ForceFactors = new double[] { 1, 0.001, 0.000001, 0.22480894387, 0.00022480894387, 0 };
        internal static double[] MomentFactors = new double[] { 1, 1000, .001, 0.73756214728, 8.8507457676, 0.0088507457676, 0 };
        internal static double[] MomentPerLengthFactors = new double[] { 1, 1, 0.001, 0.22480894387, 0.22480894387, 0.00022480894387, 0 };
        /// <summary>
        /// ParseLength compares only the first five labels, so the blank last entry is never
        /// matched.
        /// </summary>
        private static string[] sLENGTHUNITLABEL = new string[] { "m", "cm", "mm", "ft", "in", "" };
        internal static double[] LengthFactors = new double[] { 1, 100, 1000, Units.MetreToFeet, 39.3708, 0 };
        internal static double[] AreaFactors = new double[] { 1, 1000000, 10.7639111056, 39.3708 * 39.3708, 1.19599005 };
        internal static double[] VolumeFactors = new double[] { 1, 1000000, 1000000000, 1.30795062, 35.3146667, 61023.7441, 1000, 264.172052 };
        internal static double[] MassFactors = new double[] { 1, 0.001, 0.000001, 1000, 2.20462262185, 2.20462262185 / 2000, 0.0685401 };
        internal static double[] TemperatureFactors = new double[] { 1, 1, 0.55555, 1 };
        internal static double[] StressFactors = new double[] { 1, 0.001, 0.000001, 0.000000001, 1, 0.000001, 1.4503773800721813e-07, 0.00014503773800721815, 0.020884417972831127, 1.4503773800721813e-07, 1 };
        internal static double[] dACCELERATIONUNITF = new double[] { 1, 1000, 175.13, 14.59389, 175130, 14594 };
        /// <summary>
        /// Static initializers run in textual order, so this table must stay below ForceFactors and
        /// LengthFactors or the type initializer would read null arrays. For example,
        /// KiloNewtonPerMetre is 0.001 / 1 = 0.001, and PoundsPerInch is 0.22480894387 / 39.3708 ≈
        /// 0.00571.
        /// </summary>
        internal static double[] ForcePerLengthFactors = new double[] {
            ForceFactors[(int)Force.Newton] / LengthFactors[(int)Length.Metre],
            ForceFactors[(int)Force.KiloNewton] / LengthFactors[(int)Length.Metre],
            ForceFactors[(int)Force.PoundForce] / LengthFactors[(int)Length.inch],
            ForceFactors[(int)Force.PoundForce] / LengthFactors[(int)Length.Foot],
            ForceFactors[(int)Force.Kip] / LengthFactors[(int)Length.inch],
            ForceFactors[(int)Force.Kip] / LengthFactors[(int)Length.Foot] };

        /// <summary>
        /// These getters do no range check: an enum value cast from an integer past the end of its
        /// table throws IndexOutOfRangeException.
        /// </summary>
        public static double getForceUnitFactor(Force f)
        {
            return ForceFactors[(int)f];
        }
        public static double getMomentUnitFactor(Moment m)
        {
            return MomentFactors[(int)m];
        }
        public static double getMomentPerLengthUnitFactor(MomentPerLength m)
        {
            return MomentPerLengthFactors[(int)m];
        }
        public static double GetPressureUnitFactor(Stress s)
        {
            return StressFactors[(int)s];
        }
        /// <summary>
        /// This getter reads ForcePerLengthFactors, indexed by the ForcePerLength value, which has six
        /// members against the table's six entries.
        /// </summary>
        public static double getForcePerLengthUnitFactor(ForcePerLength s)
        {
            return ForcePerLengthFactors[(int)s];
        }
        public static double getMassFactor(Mass m)
        {
            return MassFactors[(int)m];
        }
        public static double getLengthUnitFactor(Length l)
        {
            return LengthFactors[(int)l];
        }
        public static double getAreaUnitFactor(Area a)
        {
            return AreaFactors[(int)a];
        }
        public static double getVolumeUnitFactor(Volume v)
        {
            return VolumeFactors[(int)v];
        }

        /// <summary>
        /// Every default is the SI unit, and CurrentMode starts at Option0.
        /// </summary>
        internal Force ForceUnit = Force.Newton;
        internal Length LargeLength = Length.Metre;
        internal Length SmallLength = Length.Metre;
        internal Length SectionLength = Length.Metre;
        internal Mass MassUnit = Mass.Kilogram;
        internal Time TimeUnit = Time.Second;
        internal Temperature TemperatureUnit = Temperature.Kelvin;
        internal Stress StressUnit = Stress.Pascal;
        internal Acceleration AccelerationUnit = Acceleration.MetrePerSecondSquared;
        internal UnitMode CurrentMode = UnitMode.Option0;
        public Units()
        {
        }
        /// <summary>
        /// TimeUnit, AccelerationUnit and CurrentMode are not parameters here and keep their
        /// defaults.
        /// </summary>
        public Units(Force forceUnit, Length lengthLarge, Length lengthSmall, Length lengthSect, Stress stress, Mass mass, Temperature temp)
        {
            this.ForceUnit = forceUnit;
            this.LargeLength = lengthLarge;
            this.SmallLength = lengthSmall;
            this.SectionLength = lengthSect;
            this.StressUnit = stress;
            this.MassUnit = mass;
            this.TemperatureUnit = temp;
        }
        /// <summary>
        /// Of the three length fields, only LargeLength is reported.
        /// </summary>
        public override string ToString()
        {
            return " length:" + this.LargeLength.ToString() + " force:" + this.ForceUnit.ToString() + " stress:" + this.StressUnit.ToString() + " mass:" + this.MassUnit.ToString();
        }

        /// <summary>
        /// Five Rhino unit systems map directly; any other system, such as Kilometers, falls back
        /// to Metre.
        /// </summary>
        internal static Length GetLengthFromUnitSystem(Rhino.UnitSystem r)
        {
            switch (r)
            {
                case Rhino.UnitSystem.Meters:
                    return Length.Metre;
                case Rhino.UnitSystem.Centimeters:
                    return Length.Centimetre;
                case Rhino.UnitSystem.Millimeters:
                    return Length.Millimetre;
                case Rhino.UnitSystem.Feet:
                    return Length.Foot;
                case Rhino.UnitSystem.Inches:
                    return Length.inch;
            }
            return Length.Metre;
        }

        /// <summary>
        /// Uses the same mapping and the same Metre fallback as GetLengthFromUnitSystem, but
        /// returns the IFC length enum.
        /// </summary>
        internal static IfcUnitAssignment.Length GetIfcLengthFromUnitSystem(Rhino.UnitSystem r)
        {
            switch (r)
            { 
                case Rhino.UnitSystem.Meters:
                    return IfcUnitAssignment.Length.Metre;
                case Rhino.UnitSystem.Centimeters:
                    return IfcUnitAssignment.Length.Centimetre;
                case Rhino.UnitSystem.Millimeters:
                    return IfcUnitAssignment.Length.Millimetre;
                case Rhino.UnitSystem.Feet:
                    return IfcUnitAssignment.Length.Foot;
                case Rhino.UnitSystem.Inches:
                    return IfcUnitAssignment.Length.Inch;
            }
            return IfcUnitAssignment.Length.Metre;
        }
        /// <summary>
        /// Labels are matched ignoring case, then quote marks and "feet" are checked, and anything
        /// else gives Metre. For example, "MM" matches index 2 and gives Millimetre, and an empty
        /// string gives Metre.
        /// </summary>
        internal static Length ParseLength(string str, double d)
        {
            for (int i = 0; i < sLENGTHUNITLABEL.GetUpperBound(0); i++)
                if (string.Compare(str, sLENGTHUNITLABEL[i], true) == 0)
                    return (Length)i;
            if (string.Compare(str, "\"", true) == 0)
                return Length.inch;
            if (string.Compare(str, "'", true) == 0)
                return Length.Foot;
            if (string.Compare(str, "feet", true) == 0)
                return Length.Foot;
            return Length.Metre;
        }

        /// <summary>
        /// Matching ignores case. When no label matches, i ends on the last slot, so the shared
        /// static label and factor at that slot are overwritten with the given string and factor
        /// for every later caller, and that slot is returned.
        /// </summary>
        internal static Force ParseForce(string str, double d)
        {
            int i = 0;
            for (; i < sFORCEUNITLABEL.GetUpperBound(0); i++)
                if (string.Compare(str, sFORCEUNITLABEL[i], true) == 0)
                    return (Force)i;
            // For example, ParseForce("X", 2.0) sets label slot 5 to "X" and ForceFactors[5] to
            // 2.0, then returns (Force)5. A later call with "X" still checks only slots 0 to 4, so
            // it writes slot 5 again.
            sFORCEUNITLABEL[i] = str;
            ForceFactors[i] = d;
            return (Force)i;
        }
        internal static Stress ParseStress(string str, double d)
        {
            Stress stress;
            // This overload of Enum.Parse is case-sensitive and also accepts numeric text, so "2"
            // gives MegaPascal. Null text or an unknown name throws, and that is turned into user.
            try { stress = (Stress)System.Enum.Parse(typeof(Stress), str); }
            catch (Exception) { stress = Stress.user; }
            return stress;
        }
        /// <summary>
        /// Trim throws on null input. The symbol checks run in sequence and each match overwrites
        /// d. A string equal, ignoring case, to DefaultMillimetreSymbol gives 0.001,
        /// DefaultInchSymbol2 gives 0.3048, and DefaultInchSymbol gives 0.0254.
        /// </summary>
        public static double getXformUnitToSI(string strUnit)
        {
            strUnit = strUnit.Trim();
            double d = 1;
            string str = strUnit;
            if (string.Compare(FeetAndInchesForm.DefaultMillimetreSymbol, str, true) == 0)
                d = 0.001;
            if (string.Compare(FeetAndInchesForm.DefaultCentimetreSymbol, str, true) == 0)
                d = 0.01;
            if (string.Compare(FeetAndInchesForm.DefaultInchSymbol2, str, true) == 0)
                d = 0.3048;
            if (string.Compare(FeetAndInchesForm.DefaultInchSymbol, str, true) == 0)
                d = 0.0254;
            // The warning is printed only when no symbol matched and the text is not the metre
            // symbol; the metre symbol keeps 1 silently.
            if (d == 1 && string.Compare(FeetAndInchesForm.DefaultMetreSymbol, str, true) != 0)
                valleBex.printMessage("Length unit " + str + " not found using metres instead");
            return d;
        }
    }
}
