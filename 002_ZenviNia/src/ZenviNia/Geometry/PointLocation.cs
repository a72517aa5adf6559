using System;
using Rhino.Geometry;

namespace ZenviNia.Geometry
{
   
    /// <summary>
    /// Point location for the tree; a point always falls in exactly one of the eight zones, never
    /// Multiple.
    /// </summary>
    public class PointLocation : NodeGeometry<PointLocation>, ICoincident<PointLocation>, ILocation
    {
        /// <summary>
        /// Defines a Location from XYZ
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <param name="z">z</param>
        public PointLocation(double x, double y, double z)
        { Location = new Point3d(x, y, z); }

        /// <summary>
        /// Defines a Location from Rhino.Geometry.Point3d
        /// </summary>
        /// <param name="location">Rhino.Geometry.Point3d</param>
        public PointLocation(Point3d location)
        { Location = location; }

        /// <summary>
        /// Location defined by Rhino.Geometry.Point3d
        /// </summary>
        public Point3d Location { get; set; } = Point3d.Unset;

        /// <summary>
        /// Defines if a location is within a certain tolerance of another.  If so marks each as Coincident.  Used when building a Tree to preclude duplication of individual items.
        /// </summary>
        /// <param name="other">Location to test coincidence</param>
        /// <param name="tol">Tolerance</param>
        /// <returns></returns>
        public bool Coincident(PointLocation other, double tol)
        {
            Point3d pt = other.Location;
            // Strict comparison, so a tolerance of zero never matches.
            return Location.DistanceTo(pt) < tol;
        }

        /// <summary>
        /// Defines if a location is within a certain tolerance of another in the XY plane or in a more limited range in the Z.  If so marks each as Coincident.  Used when building a Tree to preclude duplication of individual items. Segmentation for curves in Z is limited, it needs to be for Tree to build
        /// </summary>
        /// <param name="location">Location to test coincidence</param>
        /// <param name="xyTol">Tolerance in XY plane</param>
        /// <param name="zTol">Tolerance in Z plane</param>
        public bool Coincident(PointLocation location, double xyTol, double zTol)
        {
            Point3d other = location.Location;
            Point3d c = Location;
            // Z and planar XY are tested separately, so the matching region is a cylinder rather
            // than a sphere. For example, xyTol 1 and zTol 0.1 match a point 0.9 away in XY but
            // reject one 0.2 away in Z.
            return Math.Abs(other.Z - c.Z) < zTol && new Point3d(c.X, c.Y, 0).DistanceTo(new Point3d(other.X, other.Y, 0)) < xyTol;
        }


        /// <summary>
        /// Location is tested against a branch and the zone containing it is provided
        /// </summary>
        /// <param name="branch">Parent Branch which defines the Zone Range</param>
        /// <returns></returns>
        public OcTreeZone Zone(IOcTreeBranch branch)
        {
            Point3d pt = Location;
            // Values on a midplane go to the lower side on each axis, so the zone is always one of
            // the eight, never Multiple.
            if (pt.Z <= branch.ZMid)
            {
                if (pt.Y <= branch.YMid)
                    return (pt.X <= branch.XMid ? OcTreeZone.Min : OcTreeZone.XMax);
                return (pt.X <= branch.XMid ? OcTreeZone.YMax : OcTreeZone.XYMax);
            }
            if (pt.Y <= branch.YMid)
                return (pt.X <= branch.XMid ? OcTreeZone.ZMax : OcTreeZone.XzMax);
            return (pt.X <= branch.XMid ? OcTreeZone.YzMax : OcTreeZone.XYzMax);
        }
        /// <summary>
        /// Overrides ToString() method
        /// </summary>
        /// <returns>Location as a string</returns>
        public override string ToString()
        {
            return Location.ToString();
        }
    }
}
