/*
 * Reads a section name into rectangular segments and writes them out as one IFC composite profile.
 * The string constructor checks for a prefix token, reads an optional unit in brackets, and then
 * splits the rest into pieces. Each piece gives start X and Y, end X and Y, and a thickness, and
 * all five are multiplied by the unit factor. BuildIfcProfile asks each segment for a rectangle
 * profile placed at its midpoint and turned to follow it, then combines them. Every created
 * entity's StepId is added to m_ls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Geometry;
using ZenviNia;
using ZenviNia.Ifc;
using ZenviNia.Structure.Props;

internal class StructGeoCompound : StructGeomProperties
{
    internal List<RectangleSegment> Segments = new List<RectangleSegment>();
    internal StructGeoCompound() : base () {}
    internal StructGeoCompound(StructGeoCompound a) : base(a) { }
    internal StructGeoCompound(string a, double b) : base(a, b) 
    {
        if (a.Length < 6)
            return;
        if (!a.StartsWith(StringTable.nqc(7186)))
            return;
        double factor = 1;
        // Index 5 is safe to read because of the length check above. The unit text runs from index
        // 6 to the first ')', and factor is the inverse of that unit's length factor.
        if (a[5] == '(')
        {
            int index = a.IndexOf(')');
            string units = a.Substring(6, index - 6);
            Units.Length u = Units.ParseLength(units, 1);
            factor = 1 / Units.getLengthUnitFactor(u);
        }
        string[] fastlList = a.Split(StringTable.nqc(7210).ToCharArray());
        foreach (string s in fastlList.Skip(1))
        {
            string trimmed = s.Replace(StringTable.nqc(7207), "");
            // After the token is removed, the first and last characters are dropped. The piece
            // must then split into at least five numbers, or dl[4] throws.
            string[] dl = trimmed.Substring(1, trimmed.Length - 2).Split(StringTable.nqc(7225).ToCharArray());
            double x = parseDouble(dl[0]), y = parseDouble(dl[1]), xx = parseDouble(dl[2]), yy = parseDouble(dl[3]), scale = parseDouble(dl[4]);
            x *= factor;
            y *= factor;
            xx *= factor;
            yy *= factor;
            Segments.Add(new RectangleSegment(new Point2d(x, y), new Point2d(xx, yy), scale * factor));
        }
    }
    double parseDouble(string a)
    {
        // A comma anywhere in the text switches parsing to niCOMMA; otherwise niDOT is used. Text
        // that fails to parse becomes 0 instead of throwing.
        if( a.Contains(','))
        {
            double b;
            if (double.TryParse(a, System.Globalization.NumberStyles.Any, ZenviNia.valleBex.niCOMMA, out b))
                return b;
            return 0;
        }
        double c;
        if (double.TryParse(a, System.Globalization.NumberStyles.Any, ZenviNia.valleBex.niDOT, out c))
            return c;
        return 0;
    }
    internal override IfcProfileDef BuildIfcProfile(DatabaseIfc m, string name, double unit, List<int> m_ls)
    {
        List<IfcProfileDef> defs = new List<IfcProfileDef>();
        foreach (RectangleSegment p in Segments)
        {
            IfcProfileDef def = p.CreateProfile(m, unit, m_ls);
            if (def != null)
                defs.Add(def);
        }
        // If no segment yields a profile, including when Segments is empty, the base class builds
        // the profile.
        if (defs.Count > 0)
        {
            IfcCompositeProfileDef cpd = new IfcCompositeProfileDef(name, defs);
            m_ls.Add(cpd.StepId);
            AddStepProperties(cpd, unit, m_ls);
            return cpd;
        }
        return base.BuildIfcProfile(m, name, unit, m_ls);
    }
    internal class RectangleSegment
    {
        internal Point2d StartPoint;
        internal Point2d EndPoint;
        internal double Thickness;
        internal RectangleSegment(Point2d pt1, Point2d pt2, double scale) { StartPoint = pt1; EndPoint = pt2; Thickness = scale; }
        internal IfcProfileDef CreateProfile(DatabaseIfc m, double unit, List<int> m_ls)
        {
            double xx = StartPoint.X;
            double yy = StartPoint.Y;
            double zz = 0;
            double x = EndPoint.X;
            double y = EndPoint.Y;
            double z = 0;
            Line l = new Line(xx, yy, zz, x, y, z);
            // Width is the thickness and depth the segment length, both converted by unit; the
            // midpoint is converted too.
            IfcRectangleProfileDef rp = new IfcRectangleProfileDef(m, "", Thickness * unit, l.Length * unit);
            // psublist refers to the same list object as m_ls, so this Add also records the
            // rectangle in m_ls.
            List<int> psublist = m_ls;
            psublist.Add(rp.StepId);
            Point3d p = (l.From + l.To) / 2;
            IfcCartesianPoint a2p1 = new IfcCartesianPoint(m, p.X * unit, p.Y * unit);
            m_ls.Add(a2p1.StepId);
            IfcAxis2Placement2D pos = new IfcAxis2Placement2D(a2p1);
            m_ls.Add(pos.StepId);
            // The cross product of the tangent with Z gives the reference direction. For a segment
            // from (0,0) to (2,0), the tangent (1,0,0) crossed with (0,0,1) is (0,-1,0), which is
            // perpendicular to the segment.
            Vector3d tang = Vector3d.CrossProduct(l.UnitTangent, Vector3d.ZAxis);
            IfcDirection dir = new IfcDirection(m, tang.X, tang.Y);
            pos.RefDirection = dir;
            m_ls.Add(dir.StepId);
            rp.Position = pos;
            return rp;
        }
    }
}
