/*
 * Replaces the parent's four struts with lids of length LongSide after the base constructor has
 * run, then repeats the same shift and mirror placement. W, L, H and pb are recomputed from the
 * lids, so the inherited Draw, setupFromBlocks and Select now act on the lids.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

internal class TriangleSubFrame : TriangleFrame
{
    internal TriangleSubFrame(double h, double t) : base(h, t)
    {
      m_largeSc = new Lid(LongSide, t);
      RodA = new Lid(LongSide, t);
      RodB = new Lid(LongSide, t);
      RodC = new Lid(LongSide, t);

      double v = h / 2;
      double s = h * Math.Sqrt(3) / 2;
      double R = h * Math.Sqrt(2.0 / 3) / 2;
      W = v * 2;
      L = s * 2;
      H = R * 4;
      Transform shift = Transform.Translation(-v, s, 0);
      RodA.transform(shift);
      Transform mirror = Transform.Mirror(new Plane(new Point3d(0, 0, R), Vector3d.ZAxis));
      RodB.transform(mirror);
      RodC.transform(shift * mirror);
      BoundingBox bb = m_largeSc.Brep.GetBoundingBox(true);
      bb.Union(RodA.Brep.GetBoundingBox(true));
      bb.Union(RodB.Brep.GetBoundingBox(true));
      bb.Union(RodC.Brep.GetBoundingBox(true));
      pb = bb.ToBrep();
    }
}
