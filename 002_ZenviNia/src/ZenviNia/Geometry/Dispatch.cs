using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenviNia.Geometry
{
    /// <summary>
    /// Top level abstract class for Dispatch in ZenviNia
    /// </summary>
    public abstract class DispatchDefinition
    {
        /// <summary>
        /// Margin each region adds around its shape; the scaled copies multiply it by the scale
        /// factor.
        /// </summary>
        internal double SearchDistance = 0;
        /// <summary>
        /// Empty Name unless supplied.  Name is useful to humans in filing dispatch types
        /// </summary>
        public string Name = "";
        /// <summary>
        /// Empty Descripiton unless supplied.  Description is useful to humans in filing dispatch types
        /// </summary>
        public string Description = "";

        /// <summary>
        /// Tests if a point lies within the dispatch
        /// </summary>
        /// <param name="pt">Point to test</param>
        /// <returns>true if within the dispatch</returns>
        public abstract bool testPoint(Point3d pt);
        /// <summary>
        /// Tests if a bounding box lies wholly outside the dispatch
        /// </summary>
        /// <param name="boundingBox">Bounding box to test</param>
        /// <param name="tol">Tolerance</param>
        /// <returns>False is any part is within the defined bounds of the dispatch</returns>
        public abstract bool IsDisjoint(BoundingBox boundingBox, double tol);
        /// <summary>
        /// Used in rendering the breps for debug
        /// </summary>
        /// <param name="boundingBox"></param>
        /// <returns></returns>
        public abstract List<Brep> GetBreps(BoundingBox boundingBox);

        /// <summary>
        /// Method which defines if a ZenviNia.Ifc.IfcElement could be in the Dispatch.
        /// </summary>
        public Func<ZenviNia.Ifc.IfcElement, bool> DelegateAcceptElementAsIntersect = null;
        /// <summary>
        /// Method which defines if a ZenviNia.Ifc.IfcProduct could be in the Dispatch based upon its' bounding box mid point.
        /// </summary>
        public Func<ZenviNia.Ifc.IfcProduct, bool> DelegateAcceptProductBoundingBoxMid = null;
        /// <summary>
        /// Method which defines if a ZenviNia.Ifc.IfcElement is excluded from the dispatch routine
        /// </summary>
        public Func<ZenviNia.Ifc.IfcElement, bool> DelegateIsExcludedElement = null;

        /// <summary>
        /// Base class constructor that takes a query distance (search distance/extents)
        /// </summary>
        /// <param name="searchDistance"></param>
        protected DispatchDefinition(double searchDistance)
        { SearchDistance = searchDistance; }

        /// <summary>
        /// Copy constructor used when scaling. It carries over Name and Description but leaves the
        /// three accept and exclude delegates null, so they must be set again on the copy.
        /// </summary>
        protected DispatchDefinition(DispatchDefinition definition, double searchDistance)
        {
            Name = definition.Name; Description = definition.Description;
            SearchDistance = searchDistance;
        }


        /// <summary>
        /// overrides ToString() method
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Falls back to a fixed label when Name is null or empty.
            return string.IsNullOrEmpty(Name) ? "Dispatch" : Name;
        }

        /// <summary>
        /// Returns a new region scaled about the world origin with its search distance scaled by
        /// the same factor; the original is left as it is.
        /// </summary>
        internal abstract DispatchDefinition CreateScaled(double scaleFactor);
    }

    /// <summary>
    /// A half space defined relative to a plane, with the plane origin pushed back by the search distance along its normal
    /// </summary>
    public class DispatchHalfSpaced : DispatchDefinition
    {
        internal Plane Plane = Plane.Unset;

        public DispatchHalfSpaced(Plane plane, double searchDistance) : base (searchDistance)
        {//need a solid half space so push origin in search distance
            // The origin moves searchDistance against the normal, so points up to that distance
            // behind the given plane still test as inside. For example, normal +Z, origin Z 0 and
            // distance 2 give a plane at Z -2.
            Plane = new Plane(plane.Origin - searchDistance*plane.Normal, plane.XAxis, plane.YAxis);
        }

        private DispatchHalfSpaced(DispatchHalfSpaced dispatch, double scaleFactor)
            : base(dispatch, dispatch.SearchDistance * scaleFactor)
        {
            // Only the origin is scaled, about the world origin. The axes are kept, so the
            // orientation is kept and the offset scales with the factor.
            Plane = new Plane(dispatch.Plane.Origin*scaleFactor, dispatch.Plane.XAxis, dispatch.Plane.YAxis);
        }

        /// <summary>
        /// Tests a Rhino.Geometry.Point3d in halfspace. True if on the positive side of the plane
        /// </summary>
        /// <param name="pt">Point to test</param>
        /// <returns>true if inHalfSpace</returns>
        public override bool testPoint(Point3d pt)
        {
            Point3d ptN = Point3d.Unset;
            // A point that cannot be remapped counts as outside.
            if (Plane.RemapToPlaneSpace(pt, out ptN))
                return ptN.Z > 0;
            return false;
        }

        /// <summary>
        /// Tests a boundingBox against the plane
        /// </summary>
        /// <param name="boundingBox">Bounding box to test</param>
        /// <param name="tol">Tollerance for intersection tests</param>
        /// <returns>True if the bounding box does not intersect the plane</returns>
        public override bool IsDisjoint(BoundingBox boundingBox, double tol)
        {
            // Invalid boxes and failed conversions report "not disjoint", so the caller keeps the
            // candidate.
            if (!boundingBox.IsValid) return false;
            Brep brep = boundingBox.ToBrep();
            if (brep == null) return false;
            Curve[] curves = null;
            Point3d[] ipts = null;
            // Disjoint only when every corner lies on the negative side of the plane, beyond the
            // tolerance. A crossing or a box on the positive side is not disjoint.
            foreach (Point3d corner in boundingBox.GetCorners())
                if (Plane.DistanceTo(corner) > -tol) return false;
            return true;
        }

        public override List<Brep> GetBreps(BoundingBox boundingBox)
        {
            List<Brep> result = new List<Brep>();
            // Plane is trimmed to the given box so that it can be drawn.
            PlaneSurface ps = PlaneSurface.CreateThroughBox(Plane, boundingBox);
            result.Add(((Surface)ps).ToBrep());
            return result;
        }

        internal override DispatchDefinition CreateScaled(double scaleFactor)
        {
            return new DispatchHalfSpaced(this, scaleFactor);
        }
    }
}
