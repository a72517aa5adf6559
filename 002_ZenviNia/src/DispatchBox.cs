/*
 * Box-shaped dispatch region: the given box is grown by the extents on every side. Points are
 * tested by containment, and bounding boxes are tested for separation against its world-aligned
 * bounds.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

internal class DispatchBox : ZenviNia.Geometry.DispatchDefinition
{
    internal Box Box = Box.Unset;
    internal DispatchBox(Box box, double extents) : base(extents)
    {
        // Each interval widens by extents at both ends in the box's own plane. For example, X from
        // 0 to 10 with extents 1 becomes -1 to 11.
        Interval dimX = new Interval(box.X.Min - extents, box.X.Max + extents);
        Interval dimY = new Interval(box.Y.Min - extents, box.Y.Max + extents);
        Interval dimZ = new Interval(box.Z.Min - extents, box.Z.Max + extents);
        Box = new Box(box.Plane, dimX, dimY, dimZ);
    }

    private DispatchBox(DispatchBox dispatch, double scaleFactor)
        : base(dispatch, dispatch.SearchDistance * scaleFactor)
    {
        Box box = dispatch.Box;
        // Scaling is about the world origin, so the box's plane moves as well as its size. The
        // search distance is scaled through the base constructor.
        box.Transform(Transform.Scale(Point3d.Origin, scaleFactor));
        Box = box;
    }

    /// <summary>
    /// true if pt is inside the Dispatch Box.
    /// </summary>
    /// <param name="pt"></param>
    /// <returns></returns>
    public override bool testPoint(Point3d pt)
    { return Box.Contains(pt); }

    /// <summary>
    /// true if the bounding box is separated from the Dispatch Box.
    /// </summary>
    /// <param name="boundingBox"></param>
    /// <param name="tol"></param>
    /// <returns></returns>
    public override bool IsDisjoint(BoundingBox boundingBox, double tol)
    { return ZenviNia.Geometry.BasicOpenNurbs.AreBoxesSeparated(boundingBox, Box.BoundingBox, tol); }

    public override List<Brep> GetBreps(BoundingBox boundingBox)
    {
        List<Brep> result = new List<Brep>();
        result.Add(Box.ToBrep());
        return result;
    }

    internal override ZenviNia.Geometry.DispatchDefinition CreateScaled(double scaleFactor)
    { return new DispatchBox(this, scaleFactor); }
}
