// Stand-in for the CAD program's SDK: Rhino.RhinoMath, the UnitSystem enum and IndexPair.
using System;

namespace Rhino
{
    public enum UnitSystem
    {
        None = 0,
        Microns = 1,
        Millimeters = 2,
        Centimeters = 3,
        Meters = 4,
        Kilometers = 5,
        Microinches = 6,
        Mils = 7,
        Inches = 8,
        Feet = 9,
        Miles = 10,
        CustomUnits = 11,
        Angstroms = 12,
        Nanometers = 13,
        Decimeters = 14,
        Dekameters = 15,
        Hectometers = 16,
        Megameters = 17,
        Gigameters = 18,
        Yards = 19,
        PrinterPoints = 20,
        PrinterPicas = 21,
        NauticalMiles = 22,
        AstronomicalUnits = 23,
        LightYears = 24,
        Parsecs = 25,
        Unset = 255
    }

    public struct IndexPair
    {
        public IndexPair(int i, int j)
        {
            I = i;
            J = j;
        }

        public int I { get; set; }
        public int J { get; set; }

        public override string ToString()
        {
            return I + "," + J;
        }
    }

    public static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321e+308;
        public const double ZeroTolerance = 2.3283064365386962890625e-10;
        public const double SqrtEpsilon = 1.490116119385000000e-8;
        public const double DefaultAngleTolerance = Math.PI / 180.0;

        public static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        public static bool IsValidDouble(double x)
        {
            return x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x) && Math.Abs(x) < 1e300;
        }

        public static double Clamp(double value, double min, double max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        // Length of one unit in meters (0 when the unit has no fixed length).
        static double Meters(UnitSystem u)
        {
            switch (u)
            {
                case UnitSystem.Microns: return 1e-6;
                case UnitSystem.Millimeters: return 1e-3;
                case UnitSystem.Centimeters: return 1e-2;
                case UnitSystem.Meters: return 1.0;
                case UnitSystem.Kilometers: return 1e3;
                case UnitSystem.Microinches: return 2.54e-8;
                case UnitSystem.Mils: return 2.54e-5;
                case UnitSystem.Inches: return 0.0254;
                case UnitSystem.Feet: return 0.3048;
                case UnitSystem.Miles: return 1609.344;
                case UnitSystem.Angstroms: return 1e-10;
                case UnitSystem.Nanometers: return 1e-9;
                case UnitSystem.Decimeters: return 0.1;
                case UnitSystem.Dekameters: return 10.0;
                case UnitSystem.Hectometers: return 100.0;
                case UnitSystem.Megameters: return 1e6;
                case UnitSystem.Gigameters: return 1e9;
                case UnitSystem.Yards: return 0.9144;
                case UnitSystem.PrinterPoints: return 0.0254 / 72.0;
                case UnitSystem.PrinterPicas: return 0.0254 / 6.0;
                case UnitSystem.NauticalMiles: return 1852.0;
                case UnitSystem.AstronomicalUnits: return 1.495978707e11;
                case UnitSystem.LightYears: return 9.4607304725808e15;
                case UnitSystem.Parsecs: return 3.08567758149137e16;
                default: return 0.0;
            }
        }

        // Factor that converts a length in 'from' units into 'to' units.
        public static double UnitScale(UnitSystem from, UnitSystem to)
        {
            double a = Meters(from);
            double b = Meters(to);
            if (from == to || a == 0.0 || b == 0.0)
            {
                return 1.0;
            }
            return a / b;
        }
    }
}
