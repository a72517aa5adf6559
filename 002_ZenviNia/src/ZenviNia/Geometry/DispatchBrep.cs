/*
 * Dispatch region built from one or more breps, each paired with its bounding box grown by twice
 * the search distance. Points are filtered by those boxes, then accepted when near a brep's
 * surface or inside it. A bounding box is disjoint only if it is separated from every grown box.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Collections.Generic;

namespace ZenviNia.Geometry
{
    /// <summary>
    /// A Dispatch defined from a Rhino Brep.  Usually defined by a closed polysurface or polyface.
    /// </summary>
    public class DispatchBrep : DispatchDefinition
    {
        /// <summary>
        /// Kept index-aligned with m_breps, so entry i of each list belongs together.
        /// </summary>
        private List<BoundingBox> m_boundingBoxes = new List<BoundingBox>();
        private List<Brep> m_breps = new List<Brep>();

        /// <summary>
        /// Dispatch from a Rhino Brep.
        /// </summary>
        /// <param name="brep">Rhino.Geometry.Brep</param>
        /// <param name="searchDistance">Extents</param>
        public DispatchBrep(Brep brep, double searchDistance) : base(searchDistance)
        {
            m_breps.Add(brep);
            BoundingBox b = brep.GetBoundingBox(true);
            // Inflate adds the amount on each side, so with search distance 1 a box from 0 to 10
            // becomes -2 to 12.
            b.Inflate(2 * searchDistance);
            m_boundingBoxes.Add(b);
        }

        private DispatchBrep(DispatchBrep dispatch, double scaleFactor) : base(dispatch, dispatch.SearchDistance * scaleFactor)
        {
            foreach (Brep dp in dispatch.m_breps)
            {
                Brep brep = dp.DuplicateBrep();
                brep.Scale(scaleFactor);
                m_breps.Add(brep);
                BoundingBox bbox = brep.GetBoundingBox(true);
                // SearchDistance already holds the scaled value set by the base constructor, so
                // the boxes grow by the new distance.
                bbox.Inflate(2 * SearchDistance);
                m_boundingBoxes.Add(bbox);
            }
        }

        internal DispatchBrep(IEnumerable<Brep> breps, double searchDistance) : base(searchDistance)
        {
            foreach (Brep b in breps)
            {
                m_breps.Add(b);
                BoundingBox bbox = b.GetBoundingBox(true);
                bbox.Inflate(2 * searchDistance);
                m_boundingBoxes.Add(bbox);
            }
        }

        public override bool testPoint(Point3d pt)
        {
            for (int i = 0; i < m_breps.Count; i++)
            {
                BoundingBox b = m_boundingBoxes[i];
                if (b.Contains(pt))
                {
                    Brep brep = m_breps[i];
                    // A point within the search distance of the surface counts even when it lies
                    // just outside the solid.
                    if (brep.ClosestPoint(pt).DistanceTo(pt) < SearchDistance)
                        return true;
                    if(brep.IsPointInside(pt, SearchDistance, false))
                        return true;
                }
            }
            return false;
            
        }

        public override bool IsDisjoint(BoundingBox boundingBox, double tol)
        {
            foreach (BoundingBox b in m_boundingBoxes)
                if(!BasicOpenNurbs.AreBoxesSeparated(boundingBox,b,tol))
                    return false;
            // This is also reached when there are no breps, so an empty dispatch is disjoint from
            // every box.
            return true;
        }

        public override List<Brep> GetBreps(BoundingBox boundingBox)
        {
            return m_breps;
        }

        internal override DispatchDefinition CreateScaled(double scaleFactor)
        {
            return new DispatchBrep(this, scaleFactor);
        }
    }
}
