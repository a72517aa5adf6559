/*
 * Converts a list of Grasshopper geometric goo into Rhino geometry, keeping points, curves and
 * breps.
 */
using System.Collections.Generic;

using RH = Rhino; 
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using Grasshopper.Kernel.Types;

using IM;
using ZenviNia.Structure;
using ZenviNia.Ifc;

namespace ZenviNia.GH.BullAnt
{
    internal class MelmeBexGH
    {
        internal static List<GeometryBase> convertGoo(List<IGH_GeometricGoo> gg)
        {
            int num = gg.Count;
            List<GeometryBase> geo = new List<GeometryBase>();
            for (int i = 0; i < num; i++)
            {   IGH_GeometricGoo subg = gg[i];
                // Null items are skipped. Casts are tried as point, then curve, then brep, so an
                // item is added once, as the first kind that succeeds. A point value is wrapped in
                // a new Point object, and items that cast to none of these are dropped.
                if (subg != null)
                {   if (subg.CastTo(out Point3d pt)) geo.Add(new Point(pt));
                    else if(subg.CastTo(out Curve cv)) geo.Add(cv);
                    else if(subg.CastTo(out Brep bp)) geo.Add(bp);
            }   }
            return geo;
        }
    }
}
