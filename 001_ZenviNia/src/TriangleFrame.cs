/*
 * Builds four struts of length LongSide from h, one of them shifted and two of them mirrored
 * across the plane z = R, and sets W, L and H from h. The parts are protected, so a subclass can
 * swap them after this constructor runs and reuse Draw, setupFromBlocks and Select unchanged.
 */
using System;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

internal class TriangleFrame : LatticeBase
{
    protected Strut RodA;
    protected Strut RodB;
    protected Strut RodC;
    protected Color StartColour = ZenviNia.valleBex.contourColour(0.0);
    protected Color Shade1 = ZenviNia.valleBex.contourColour(1.0 / 3);
    protected Color Shade2 = ZenviNia.valleBex.contourColour(2.0 / 3);
    protected Color EndColour = ZenviNia.valleBex.contourColour(1.0);

    internal TriangleFrame(double h, double t) : base(h, t)
    {
      m_largeSc = new Strut(LongSide, t);
      RodA = new Strut(LongSide, t);
      RodB = new Strut(LongSide, t);
      RodC = new Strut(LongSide, t);

      // s is the height of an equilateral triangle of side h, and R is half the height of a
      // regular tetrahedron of edge h. For h = 2: v = 1, s ≈ 1.732 and R ≈ 0.816, giving W = 2, L
      // ≈ 3.464 and H ≈ 3.266.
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
      // The shift moves only x and y, and the mirror changes only z (z becomes 2R − z). The two
      // therefore commute, and RodC lies where RodA would if it were also mirrored.
      RodC.transform(shift * mirror);
      BoundingBox bb = m_largeSc.Brep.GetBoundingBox(true);
      bb.Union(RodA.Brep.GetBoundingBox(true));
      bb.Union(RodB.Brep.GetBoundingBox(true));
      bb.Union(RodC.Brep.GetBoundingBox(true));
      pb = bb.ToBrep();
    }
    protected override bool Draw(Transform centre, Transform wop)
    {
      // A null m_largeSc makes Draw return false before anything is added.
      if (m_largeSc == null)
        return false;
      addPart(m_largeSc, centre, StartColour, wop);
      addPart(RodA, centre, Shade1, wop);
      addPart(RodB, centre, Shade2, wop);
      return addPart(RodC, centre, EndColour, wop);
    }
    protected override bool setupFromBlocks(Transform centre, Transform wop)
    {
      if (m_largeSc == null) return false;
      Brep tb = pb.DuplicateBrep();
      tb.Transform(wop);
      for (int i = 0; i < blockCount; i++)
      {
        Curve[] curves;
        Point3d[] points;
        if (Intersection.BrepBrep(blocks[i], tb, tolerance, out curves, out points) && (curves.Length > 0 || points.Length > 0))
        {
          addPart(m_largeSc, centre, StartColour, wop);
          addPart(RodA, centre, Shade1, wop);
          addPart(RodB, centre, Shade2, wop);
          return addPart(RodC, centre, EndColour, wop);
        }
      }
      return false;
    }
    /// <summary>
    /// Each part whose centroid falls inside is added.
    /// </summary>
    protected override bool Select(Transform centre, Transform wop)
    {
      Point3d p = m_largeSc.Centroid;
      p.Transform(centre);
      if (PointInBrep(p))
        addPart(m_largeSc, centre, StartColour, wop);
      p = RodA.Centroid;
      p.Transform(centre);
      if (PointInBrep(p))
        addPart(RodA, centre, Shade1, wop);
      p = RodB.Centroid;
      p.Transform(centre);
      if (PointInBrep(p))
        addPart(RodB, centre, Shade2, wop);
      p = RodC.Centroid;
      p.Transform(centre);
      if (PointInBrep(p))
        addPart(RodC, centre, EndColour, wop);
      // true is returned even when no centroid was inside.
      return true;
    }
}
