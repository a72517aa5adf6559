/*
 * Pairs an integer value with a 3D point, both set once by the constructor.
 */
using Rhino.Geometry;


namespace ZenviNia.SolviFen
{
    internal class ggDisplaySphereContour
    {
        internal Point3d mPoint;
        internal int mVal;
        internal ggDisplaySphereContour(int val, Point3d point)
        {
            mPoint = point;
            mVal = val;

        }


    }
}
