/*
 * Gives the pressure at a point for tributary loading. The base returns 0, one subclass returns a
 * fixed value, and one reads the height of a Brep. ComputePressure is the single entry point, and
 * only the Brep case uses the tolerance.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using ZenviNia.SolviFen;

namespace ZenviNia.Structure.Models
{
    public abstract class TribLoadDefinition
    {
        internal virtual double ComputePressure(Rhino.Geometry.Point3d pt, double tol)
        {
            return 0;
        }
    }
    public class TribLoadConstantPressure : TribLoadDefinition
    {
        double mPressure = 0;
        public TribLoadConstantPressure(double pressure)
        {
            mPressure = pressure;
        }

        internal override double ComputePressure(Rhino.Geometry.Point3d pt, double tol)
        {
            return mPressure;
        }
    }
    public class TribLoadByBrep : TribLoadDefinition
    {
        Brep mBrep = null;
        Plane mSRef = Plane.WorldXY;
        Plane mLRef = Plane.WorldXY;

        public TribLoadByBrep(Brep brep, Rhino.Geometry.Plane sRef, Rhino.Geometry.Plane lRef)
        {
            mBrep = brep;
            mSRef = sRef;
            mLRef = lRef;
        }
        /// <summary>
        /// Works in the coordinates of lRef, the local plane.
        /// </summary>
        internal override double ComputePressure(Rhino.Geometry.Point3d pt, double tol)
        {
            // Finds the (u, v) of pt's projection on sRef and maps them onto lRef. For example, u
            // = 2 and v = 3 give lRef.Origin + 2·X + 3·Y. A unit line along lRef's Z axis then
            // starts from that point.
            mSRef.ClosestParameter(pt, out double u, out double v);
            Point3d p = mLRef.PointAt(u, v);
            Curve c = new LineCurve(p, p + mLRef.ZAxis);
            // The line is moved into CAD space before it is tested against the Brep.
            c.Transform(SolviFen.SolviFen.mXformToCAD);
            Curve[] overlaps = null;
            Point3d[] pts = null;
            Point3d xp;
            // Uses the first intersection point when the unit segment hits the Brep.
            if (Intersection.CurveBrep(c, mBrep, tol, out overlaps, out pts) && pts.Length > 0)
                xp = pts[0];
            else
            {
                // When the segment misses, it is extended backwards, then forwards, up to the
                // Brep. The method returns 0 if neither extension reaches it.
                Curve cx = c.ExtendByLine(CurveEnd.Start, new Brep[1] { mBrep });
                if (cx != null)
                    xp = cx.PointAtStart;
                else
                {
                    cx = c.ExtendByLine(CurveEnd.End, new Brep[1] { mBrep });
                    if (cx == null)
                        return 0;
                    else
                        xp = cx.PointAtEnd;
                }
            }
            // Converts the hit point back from CAD space, then into lRef coordinates. The returned
            // Z is the hit's signed height along lRef's normal.
            xp.Transform(SolviFen.SolviFen.mXformFromCAD);
            xp.Transform(Transform.ChangeBasis(Plane.WorldXY, mLRef));
            return xp.Z;
        }
    }
}
