/*
 * Builds an edge piece and a tilted strut centred in an h cube, and adds them to the output. The
 * strut is added with the second colour in every path.
 */
using System;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

internal class WedgeFrame : LatticeBase
{
    private EdgePiece m_greenSq;
    private Strut m_diamond;
    private Color gcolour = ZenviNia.valleBex.contourColour(0.0);
    private Color patterncolour = ZenviNia.valleBex.contourColour(1.0);

    internal WedgeFrame(double h, double t) : base(h, t)
    {
      m_greenSq = new EdgePiece(h, t);
      // For h = 2, the strut gets about 1.414, and half = 1 centres it at (1, 1, 1).
      double side = h / Math.Sqrt(2);
      m_diamond = new Strut(side, t);
      // atan(√2) ≈ 54.74° is the angle between a cube's space diagonal and a coordinate axis.
      double a = Math.Atan(Math.Sqrt(2));
      Transform r = Transform.Rotation(a, Vector3d.XAxis, Point3d.Origin);
      Transform x;
      double half = h / 2;
      x = Transform.Translation(half, half, half);
      // The order is: tilt about X, turn 45° about Z, then move. Both rotations are about the
      // origin, so they must come before the translation.
      m_diamond.transform(r); m_diamond.transform(Transform.Rotation(Math.PI / 4, Vector3d.ZAxis, Point3d.Origin)); m_diamond.transform(x);
      BoundingBox bb = m_greenSq.Brep.GetBoundingBox(true);
      bb.Union(m_diamond.Brep.GetBoundingBox(true));
      pb = bb.ToBrep();
    }
    protected override bool Draw(Transform centre, Transform wop)
    {
      addPart(m_greenSq, centre, gcolour, wop);
      return addPart(m_diamond, centre, patterncolour, wop);
    }
    protected override bool setupFromBlocks(Transform centre, Transform wop)
    {
      Brep tb = pb.DuplicateBrep();
      tb.Transform(wop);
      for (int i = 0; i < blockCount; i++)
      {
        Curve[] curves;
        Point3d[] points;
        // The first block with any curve or point adds both parts and returns the strut's addPart
        // result. With no hit, nothing is added and false is returned.
        if (Intersection.BrepBrep(blocks[i], tb, tolerance, out curves, out points) && (curves.Length > 0 || points.Length > 0))
        {
          addPart(m_greenSq, centre, gcolour, wop);
          return addPart(m_diamond, centre, patterncolour, wop);
        }
      }
      return false;
    }
    protected override bool Select(Transform centre, Transform wop)
    {
      Point3d p = m_greenSq.Centroid;
      p.Transform(centre);
      if (PointInBrep(p))
        addPart(m_greenSq, centre, gcolour, wop);
      p = m_diamond.Centroid;
      p.Transform(centre);
      if (PointInBrep(p))
        addPart(m_diamond, centre, patterncolour, wop);
      // true is returned even when neither centroid was inside.
      return true;
    }
}
