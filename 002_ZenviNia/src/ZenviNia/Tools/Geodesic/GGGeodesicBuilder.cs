/*
 * Data records for building a sphere-based mesh: spherical-coordinate points, index pairs for
 * labels and chords, three-corner faces, and peak angle and index tracking. A point type turns its
 * own theta, phi and radius into X, Y, Z and measures the straight distance between two converted
 * points.
 */
using System;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using ZenviNia.SolviFen;
using static ZenviNia.valleBex;


namespace ZenviNia.Tools.Geodesic
{
    internal class CPoints
    {
        internal double phi;
        internal double theta;
        internal double radius;
    }

    internal class CLabels
    {
        internal long A;
        internal long B;
    }

    internal class CChords
    {
        internal long start;
        internal long end;
    }

    internal class CFaces
    {
        internal long cornerA;
        internal long cornerB;
        internal long cornerC;
    }

    internal class CThetaTruncation
    {
        internal double InitialPeakTheta = 0, PeakTheta = 0;
        internal long InitialPeakA = -1, InitialPeakB = -1, PeakA = -1, PeakB = -1;
    }

    internal class CCartesian
    {
        internal double X = 0, Y = 0, Z = 0, theta = 0, phi = 0, radius = 0;
        internal long a, b;

        /// <summary>
        /// Theta is taken from the +Z axis and phi around it, after scaling by DEGREES_TO_RADIANS:
        /// theta 0 gives (0, 0, radius) for any phi. Only this instance's own fields are read.
        /// </summary>
        internal void SphericalToCartesian(CCartesian Point)
        {
            X = radius * clean_float(Math.Cos(phi * DEGREES_TO_RADIANS) * Math.Sin(theta * DEGREES_TO_RADIANS));
            Y = radius * clean_float(Math.Sin(phi * DEGREES_TO_RADIANS) * Math.Sin(theta * DEGREES_TO_RADIANS));
            Z = radius * clean_float(Math.Cos(theta * DEGREES_TO_RADIANS));
        }

        internal double clean_float(double fp_number)
        {
            // Only negatives closer to zero than 1e-13 are flipped to positive, so rounding noise
            // isn't signed; anything larger passes unchanged.
            if (fp_number < 0 && fp_number > -1.0e-13) fp_number = Math.Abs(fp_number);
            return fp_number;
        }

        /// <summary>
        /// Both points must already hold Cartesian values: (0,0,1) to (1,0,0) gives √2 ≈ 1.414.
        /// </summary>
        internal double chord(CCartesian A, CCartesian B)
        {
            double x0 = Math.Pow((B.X - A.X), 2.0);
            double y0 = Math.Pow((B.Y - A.Y), 2.0);
            double z0 = Math.Pow((B.Z - A.Z), 2.0);
            double chord = Math.Pow(x0 + y0 + z0, 0.5);
            return chord;
        }
    }
}
