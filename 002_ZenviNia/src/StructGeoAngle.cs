/*
 * Builds a text name in mName from polyline cross-sections. Each vertex adds its Y and Z
 * coordinates, formatted with valleBex.CurrentNumberFormat and joined by StringTable tokens, so X
 * is ignored and the section is read in the YZ plane. The single-polyline constructor puts b
 * first. The list constructor writes a scale header and then one block per perimeter. Segment2d
 * only holds two 2D points and a thickness.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using ZenviNia;
using ZenviNia.Ifc;
using ZenviNia.Structure.Props;
using Rhino.Geometry.Collections;

internal class StructGeoAngle : StructGeomProperties
{
    internal StructGeoAngle() {}
    internal StructGeoAngle(StructGeoAngle a) : base(a) { }
    internal StructGeoAngle(string a, double b) : base(a, b) { }
    internal StructGeoAngle(Polyline p, double b)
    {
        mName = StringTable.nqc(1016) + b.ToString(valleBex.CurrentNumberFormat) + StringTable.nqc(1012) + p[0].Y.ToString(valleBex.CurrentNumberFormat) + StringTable.nqc(909) + p[0].Z.ToString(valleBex.CurrentNumberFormat);
        for (int i = 1; i < p.Count; i++)
        {
            // Each vertex is compared with the previous polyline vertex, not the last one written.
            // With three points 0.3 mm apart in a row, only the first is written, even though the
            // third is 0.6 mm from it.
            if (p[i].DistanceTo(p[i - 1]) > 0.0005)//0.5mm in metres
                mName += StringTable.nqc(911) + p[i].Y.ToString(valleBex.CurrentNumberFormat) + StringTable.nqc(909) + p[i].Z.ToString(valleBex.CurrentNumberFormat);
        }
        mName += StringTable.nqc(900);
    }
    internal StructGeoAngle(List<Polyline> perims, List<double> scales)
    {
        double scale = scales != null && scales.Count >= 1 ? scales[0] : 1 / 100.0;
        mName = StringTable.nqc(951) + scale.ToString(valleBex.CurrentNumberFormat) + StringTable.nqc(835);
        for (int i = 0; i < perims.Count; i++)
        {
            if (scales != null && scales.Count > i)
            {
                double temp = scales[i];
                // A scale token is written only when a scale differs by more than 0.0001 from the
                // last one written. For scales [0.01, 0.01, 0.02], 0.01 goes in the header and
                // 0.02 before the third perimeter. Perimeters beyond the end of scales keep the
                // last scale, which is 0.01 when the list is null or empty.
                if (Math.Abs(temp - scale) > 0.0001)
                {
                    mName += StringTable.nqc(837) + temp.ToString(valleBex.CurrentNumberFormat) + StringTable.nqc(835);
                    scale = temp;
                }
            }
            Polyline p = perims[i];
            mName += StringTable.nqc(859) + p[0].Y.ToString(valleBex.CurrentNumberFormat) + StringTable.nqc(872) + p[0].Z.ToString(valleBex.CurrentNumberFormat);
            for (int j = 1; j < p.Count; j++)
            {
                if (p[j].DistanceTo(p[j - 1]) > 0.0005) mName += StringTable.nqc(867) + p[j].Y.ToString(valleBex.CurrentNumberFormat) + StringTable.nqc(872) + p[j].Z.ToString(valleBex.CurrentNumberFormat);
            }
            mName += StringTable.nqc(835);
        }
    }
    internal class Segment2d
    {
        internal Point2d StartPoint;
        internal Point2d EndPoint;
        internal double Thickness;
        internal Segment2d(Point2d pt1, Point2d pt2, double scale) { StartPoint = pt1; EndPoint = pt2; Thickness = scale; }
    }
}
