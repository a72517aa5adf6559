/*
 * Converts Grasshopper geometry goo into RhinoCommon geometry, keeping only points, curves and
 * Breps.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

internal class GeometryConversion
{
    /// <summary>
    /// Null entries and goo that casts to none of the three types are dropped, so the result can be
    /// shorter than the input and its indices need not match the input's.
    /// </summary>
    internal static List<GeometryBase> ToGeometryBases(List<IGH_GeometricGoo> goos)
    {
        int count = goos.Count;
        List<GeometryBase> result = new List<GeometryBase>();
        for (int i = 0; i < count; i++)
        {
            IGH_GeometricGoo goo = goos[i];
            if (goo == null)
                continue;
            Point3d point;
            Curve curve;
            Brep brep;
            // Casts are tried in the order point, curve, Brep; a point is wrapped in a new Point
            // object, while curves and Breps are added as CastTo returns them.
            if (goo.CastTo<Point3d>(out point))
                result.Add(new Rhino.Geometry.Point(point));
            else if (goo.CastTo<Curve>(out curve))
                result.Add(curve);
            else if (goo.CastTo<Brep>(out brep))
                result.Add(brep);
        }
        return result;
    }
}
