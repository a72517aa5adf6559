/*
 * Holds small mutable records for points, index ranges and search state, plus a point type that
 * turns its degree angles and radius into Cartesian coordinates and measures straight-line
 * distance. DistanceTo reads X, Y and Z, which stay zero until ComputeCartesian runs.
 */
using System;

class Point3D
{
    internal double X;
    internal double Y;
    internal double Z;
}
class Interval2
{
    internal long Start;
    internal long End;
}
class IndexPair2
{
    internal long Low;
    internal long High;
}
class Triplet
{
    internal long First, Second, Third;    
}
class SearchCursor
{
    internal double Offset = 0;
    internal Int64 FirstIndex = -1;
    internal Int64 LastIndex = -1;
    internal double Scale = 0;
    internal Int64 StartIndex = -1;
    internal Int64 EndIndex = -1;
}

class SphericalPoint 
{
    internal long Id, Index;
    internal double X = 0;
    internal double Y = 0;
    internal double Z = 0;
    internal double PolarAngle = 0;
    internal double AzimuthAngle = 0;
    internal double Radius = 0;

    /// <summary>
    /// Polar angle is measured from the Z axis and azimuth within the XY plane, both in degrees.
    /// </summary>
    internal void ComputeCartesian(SphericalPoint other)
    {
        this.X = this.Radius * this.SafeAbs(System.Math.Cos(this.AzimuthAngle * ZenviNia.valleBex.DEGREES_TO_RADIANS) * System.Math.Sin(this.PolarAngle * ZenviNia.valleBex.DEGREES_TO_RADIANS));
        this.Y = this.Radius * this.SafeAbs(System.Math.Sin(this.AzimuthAngle * ZenviNia.valleBex.DEGREES_TO_RADIANS) * System.Math.Sin(this.PolarAngle * ZenviNia.valleBex.DEGREES_TO_RADIANS));
        this.Z = this.Radius * this.SafeAbs(System.Math.Cos(this.PolarAngle * ZenviNia.valleBex.DEGREES_TO_RADIANS));
    }
    /// <summary>
    /// Only values in (-1e-13, 0) flip sign, e.g. -5e-17 becomes 5e-17; larger negatives pass
    /// unchanged.
    /// </summary>
    internal double SafeAbs(double value)
    {
        double original = value;
        if (original < 0 && value > -0.0000000000001)
        {
            value = System.Math.Abs(value);
        }
            return value;
    }

    /// <summary>
    /// Uses only the two arguments, e.g. (0,0,0) to (3,4,0) gives 5.
    /// </summary>
    internal double DistanceTo(SphericalPoint from, SphericalPoint to)
    {
        double dx2 = System.Math.Pow(to.X - from.X, 2);
        double dy2 = System.Math.Pow(to.Y - from.Y, 2);
        double dz2 = System.Math.Pow(to.Z - from.Z, 2);
        double distance = System.Math.Pow(dx2 + dy2 + dz2, 0.5);
        return distance;
    }


}
