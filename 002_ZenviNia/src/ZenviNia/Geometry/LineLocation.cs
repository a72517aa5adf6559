using System;
using Rhino.Geometry;

namespace ZenviNia.Geometry
{
    /// <summary>
    /// Implementation of a Location for a line.
    /// </summary>
    public class LineLocation : NodeGeometry<LineLocation>, ICoincident<LineLocation>, ILocation
    {
        /// <summary>
        /// Starts unset; Zone and Coincident read its endpoints, so it must be assigned before the
        /// node enters a tree.
        /// </summary>
        internal Line Segment = Line.Unset;
        /// <summary>
        /// MidPoint of Line
        /// </summary>
        public Point3d Location { get { return Segment.PointAt(0.5); } }

        /// <summary>
        /// Defines if a location is within a certain tolerance of another.  If so marks each as Coincident.  Used when building a Tree to preclude duplication of individual items.
        /// </summary>
        /// <param name="location">Location to test coincidence</param>
        /// <param name="tol">Tolerance</param>
        /// <returns></returns>
        public bool Coincident(LineLocation location, double tol)
        {
            // Endpoints are compared in both pairings, so a line and its reverse count as
            // coincident.
            Line other = location.Segment; 
            // Both distances must be strictly below tol, so a tolerance of zero never matches, not
            // even identical lines.
            return (Segment.From.DistanceTo(other.From) < tol && Segment.To.DistanceTo(other.To) < tol) ||
                    (Segment.From.DistanceTo(other.To) < tol && Segment.To.DistanceTo(other.From) < tol);
        }

        /// <summary>
        /// Defines if a location is within a certain tolerance of another in the XY plane or in a more limited range in the Z.  If so marks each as Coincident.  Used when building a Tree to preclude duplication of individual items. Segmentation for curves in Z is limited, it needs to be for Tree to build
        /// </summary>
        /// <param name="location">Location to test coincidence</param>
        /// <param name="xyTol">Tolerance in XY plane</param>
        /// <param name="zTol">Tolerance in Z plane</param>
        public bool Coincident(LineLocation location, double xyTol, double zTol)
        {
            Line a = Segment;
            Line b = location.Segment;
            Point3d c = a.From, d = b.From, e = a.To, f = b.To;
            // Each endpoint pair must pass both tests: Z gap below zTol and planar XY distance
            // below xyTol. For example, with xyTol 0.1 and zTol 0.01, ends 0.05 apart in XY and
            // 0.005 in Z match, but 0.02 in Z does not.
            if ((Math.Abs(c.Z - d.Z) < zTol && new Point3d(c.X, c.Y, 0).DistanceTo(new Point3d(d.X, d.Y, 0)) < xyTol && Math.Abs(e.Z - f.Z) < zTol && new Point3d(e.X, e.Y, 0).DistanceTo(new Point3d(f.X, f.Y, 0)) < xyTol) ||
                (Math.Abs(c.Z - f.Z) < zTol && new Point3d(c.X, c.Y, 0).DistanceTo(new Point3d(f.X, f.Y, 0)) < xyTol && Math.Abs(e.Z - d.Z) < zTol && new Point3d(e.X, e.Y, 0).DistanceTo(new Point3d(d.X, d.Y, 0)) < xyTol))
                return true;
            return false;
        }

        /// <summary>
        /// The Line is tested against a branch.  If it spans more than one zone Multiple is provided
        /// </summary>
        /// <param name="branch">Parent Branch which defines the Zone Range</param>
        /// <returns></returns>
        public OcTreeZone Zone(IOcTreeBranch branch)
        {
            // Zones are chosen from From, and To is only checked for crossing the same midplanes;
            // a line is Multiple as soon as it straddles any one of them.
            Point3d a = Segment.From, b = Segment.To;
            // Equal to the midpoint counts as the low side, matching PointLocation.Zone.
            if (a.Z <= branch.ZMid)
            {
                // Crossing is tested with a strict comparison on each side, so an end lying
                // exactly on a midplane stays in From's zone rather than making the line Multiple.
                if (b.Z > branch.ZMid) return OcTreeZone.Multiple;
                if (a.Y <= branch.YMid)
                {
                    if (b.Y > branch.YMid) return OcTreeZone.Multiple;
                    if (a.X <= branch.XMid) return (b.X > branch.XMid ? OcTreeZone.Multiple : OcTreeZone.Min);
                    return (b.X < branch.XMid ? OcTreeZone.Multiple : OcTreeZone.XMax);
                }
                if (b.Y < branch.YMid) return OcTreeZone.Multiple;
                if (a.X <= branch.XMid) return (b.X > branch.XMid ? OcTreeZone.Multiple : OcTreeZone.YMax);
                return (b.X < branch.XMid ? OcTreeZone.Multiple : OcTreeZone.XYMax);
            }
            if (b.Z < branch.ZMid) return OcTreeZone.Multiple;
            if (a.Y <= branch.YMid)
            {
                if (b.Y > branch.YMid) return OcTreeZone.Multiple;
                if (a.X <= branch.XMid) return (b.X > branch.XMid ? OcTreeZone.Multiple : OcTreeZone.ZMax);
                return (b.X < branch.XMid ? OcTreeZone.Multiple : OcTreeZone.XzMax);
            }
            if (b.Y < branch.YMid) return OcTreeZone.Multiple;
            if (a.X <= branch.XMid) return (b.X > branch.XMid ? OcTreeZone.Multiple : OcTreeZone.YzMax);
            return (b.X < branch.XMid ? OcTreeZone.Multiple : OcTreeZone.XYzMax);
        }
    }
}
