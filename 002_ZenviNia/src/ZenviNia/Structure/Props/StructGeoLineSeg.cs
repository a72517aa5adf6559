/*
 * Defines line-segment section properties whose name string encodes thin-walled polylines drawn in
 * the section's YZ plane. The polyline constructors build mName from each vertex's Y and Z,
 * formatted with valleBex.ni: an M token for the first point, L tokens for later points and T
 * tokens for wall thickness. The remaining constructors pass straight to StructGeomProperties.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace ZenviNia.Structure.Props
{
    internal class SectionElevation
    {
        internal double edgeOffsetTop;
        internal double edgeOffsetBottom;
        internal double[] intermediateEdges;
        internal SectionElevation() { }
    }

    internal class StructGeoLineSeg : StructGeomProperties
    {
        internal class UPLineSeg
        {
            internal Point2d mStart;
            internal Point2d mEnd;
            internal double mThick;
            internal UPLineSeg(Point2d start, Point2d end, double t)
            {
                mStart = start;
                mEnd = end;
                mThick = t;
            }
        }
        internal StructGeoLineSeg() : base() { }
        internal StructGeoLineSeg(StructGeoLineSeg p) : base(p) { }
        internal StructGeoLineSeg(String def, double scaleFactor) : base(def, scaleFactor) { }
        /// <summary>
        /// Only Y and Z are read, so the polyline's X coordinate is ignored. Example: points
        /// (0,0,0), (0,1,0), (0,1,2) with thickness 0.01 give GEO L(m) T(0.01) M(0|0) L(1|0)
        /// L(1|2), with numbers as valleBex.ni prints them.
        /// </summary>
        internal StructGeoLineSeg(Polyline plYZ, double thickness)
        {
            mName = "GEO L(m) T(" + thickness.ToString(valleBex.ni) + ") M(" + plYZ[0].Y.ToString(valleBex.ni) + "|" + plYZ[0].Z.ToString(valleBex.ni);
            // A vertex within 0.0005 of the previous polyline vertex (not the previous one
            // written) is skipped, so repeated points add no zero-length segment.
            for (int i = 1; i < plYZ.Count; i++)
                if (plYZ[i].DistanceTo(plYZ[i - 1]) > 0.0005)
                    mName += ") L(" + plYZ[i].Y.ToString(valleBex.ni) + "|" + plYZ[i].Z.ToString(valleBex.ni);
            mName += ")";
        }
        internal StructGeoLineSeg(List<Polyline> plYZs, List<double> thicknesses)
        {
            // With no thicknesses the header uses 0.01.
            double thickness = (thicknesses == null || thicknesses.Count < 1 ? 0.01 : thicknesses[0]);
            mName = "GEO L(m) T(" + thickness.ToString(valleBex.ni) + ")";
            for (int j = 0; j < plYZs.Count; j++)
            {
                if (thicknesses != null && thicknesses.Count > j)
                {
                    double thicknessIn = thicknesses[j];
                    // A T token is written only when the thickness changes by more than 0.0001,
                    // and polylines beyond the list keep the last thickness. Example: thicknesses
                    // 0.02, 0.02, 0.03 give header T(0.02) and a single T(0.03) before the third
                    // polyline.
                    if (Math.Abs(thicknessIn - thickness) > 0.0001)
                    {
                        mName += " T(" + thicknessIn.ToString(valleBex.ni) + ")";
                        thickness = thicknessIn;
                    }
                }
                Polyline plYZ = plYZs[j];
                // Each polyline opens its own M token, so separate polylines stay separate runs of
                // segments.
                mName += " M(" + plYZ[0].Y.ToString(valleBex.ni) + "|" + plYZ[0].Z.ToString(valleBex.ni);
                for (int i = 1; i < plYZ.Count; i++)
                    if (plYZ[i].DistanceTo(plYZ[i - 1]) > 0.0005)
                        mName += ") L(" + plYZ[i].Y.ToString(valleBex.ni) + "|" + plYZ[i].Z.ToString(valleBex.ni);
                mName += ")";
            }
        }
    }
}
