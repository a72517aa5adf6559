/*
 * Holds per-node settings as six named components X, Y, Z, XX, YY and ZZ. StructNodeRestraint
 * stores them as flags and StructNodeSupport as numbers that default to zero, and each type's
 * Duplicate builds a new instance from its six values.
 */
using Rhino;
using Rhino.Geometry;

using Newtonsoft.Json.Serialization;

namespace ZenviNia.Structure
{
    public class StructNodeRestraint
    {
        public bool X;
        public bool Y;
        public bool Z;
        public bool XX;
        public bool YY;
        public bool ZZ;

        public StructNodeRestraint() { }
        /// <summary>
        /// The last three flags default to false, so passing three true values gives the same flags
        /// as Pin.
        /// </summary>
        public StructNodeRestraint(bool X, bool Y, bool Z, bool XX = false, bool YY = false, bool ZZ = false)
        {
            this.X = X;
            this.Y = Y;
            this.Z = Z;
            this.XX = XX;
            this.YY = YY;
            this.ZZ = ZZ;
        }
        public StructNodeRestraint Duplicate()
        {
            return new StructNodeRestraint(X, Y, Z, XX, YY, ZZ);
        }
        /// <summary>
        /// Pin sets X, Y and Z only, while Encastre sets all six.
        /// </summary>
        public static StructNodeRestraint Pin()
        {
            return new StructNodeRestraint(true, true, true, false, false, false);
        }
        public static StructNodeRestraint Encastre()
        {
            return new StructNodeRestraint(true, true, true, true, true, true);
        }
        /// <summary>
        /// Writes the six flags in X, Y, Z, XX, YY, ZZ order as 1 or 0, so Pin gives 111000;
        /// ToArray uses the same order.
        /// </summary>
        public override string ToString()
        {
            return (X ? "1" : "0") + (Y ? "1" : "0") + (Z ? "1" : "0") + (XX ? "1" : "0") + (YY ? "1" : "0") + (ZZ ? "1" : "0");
        }
        public bool[] ToArray()
        {
            return new bool[] {X, Y, Z, XX, YY, ZZ };
        }
    }
    public class StructNodeSupport
    {
        public double X = 0, Y = 0, Z = 0, XX = 0, YY = 0, ZZ = 0;

        public StructNodeSupport() { }
        public StructNodeSupport Duplicate()
        {
            return new StructNodeSupport(X, Y, Z, XX, YY, ZZ);
        }
        public StructNodeSupport(double X, double Y, double Z, double XX, double YY, double ZZ)
        {
            this.X = X;
            this.Y = Y;
            this.Z = Z;
            this.XX = XX;
            this.YY = YY;
            this.ZZ = ZZ;
        }
    }
}
