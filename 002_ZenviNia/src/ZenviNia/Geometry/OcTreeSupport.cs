// Octree support types: the octant enum, the branch and location interfaces and the location base.
using Rhino.Geometry;

namespace ZenviNia.Geometry
{
    /// <summary>
    /// The eight octants of a branch, under two names each (letters A..H and the axis names), plus
    /// Multiple for items that straddle a midplane and so stay at the branch itself.
    /// </summary>
    public enum OcTreeZone
    {
        A = 0, Min = A,
        B = 1, XMax = B,
        C = 2, YMax = C,
        D = 3, XYMax = D,
        E = 4, ZMax = E,
        F = 5, XzMax = F,
        G = 6, YzMax = G,
        H = 7, XYzMax = H,
        Multiple = 8
    }

    public interface IOcTreeBranch
    {
        double XMid { get; }
        double YMid { get; }
        double ZMid { get; }
    }

    public interface ILocation
    {
        Point3d Location { get; }
        OcTreeZone Zone(IOcTreeBranch branch);
    }

    public interface ICoincident<T>
    {
        bool Coincident(T other, double tol);
        bool Coincident(T other, double xyTol, double zTol);
    }

    /// <summary>
    /// Base of the location types the tree stores. The concrete type supplies the location, the
    /// coincidence tests and the zone through ILocation and ICoincident; the members here let the
    /// generic tree code reach them through its constraint.
    /// </summary>
    public abstract class NodeGeometry<T> where T : NodeGeometry<T>
    {
        protected NodeGeometry() { }

        public Point3d Location { get { return ((ILocation)this).Location; } }

        public bool Coincident(T other, double tol)
        {
            return ((ICoincident<T>)this).Coincident(other, tol);
        }

        public bool Coincident(T other, double xyTol, double zTol)
        {
            return ((ICoincident<T>)this).Coincident(other, xyTol, zTol);
        }

        public OcTreeZone Zone(IOcTreeBranch branch)
        {
            return ((ILocation)this).Zone(branch);
        }
    }
}
