/*
 * Builds a cell from two slabs, two pins and four corner pieces, tilts and moves them into place,
 * and sets W, L and H from LongSide. Draw and setupFromBlocks add all eight parts in the same
 * order with eight evenly spaced contour colours. setupFromBlocks does so only when the union box
 * pb, moved by wop, meets a block. Select tests each part's centroid on its own.
 */
using System;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

internal class LatticeFrame : LatticeBase
{
    private Slab m_brPanel;
    private Slab m_bbPanel;
    private Pin m_screw;
    private Pin m_bbScrew;
    private CornerPiece bl5x;
    private CornerPiece bl3x;
    private CornerPiece br5x;
    private CornerPiece bl1x;
    private Color gcolour = ZenviNia.valleBex.contourColour(0.0);
    private Color dtcolour = ZenviNia.valleBex.contourColour(0.14);
    private Color divcolour = ZenviNia.valleBex.contourColour(0.28);
    private Color dmcolour = ZenviNia.valleBex.contourColour(0.43);
    private Color dbcolour = ZenviNia.valleBex.contourColour(0.57);
    private Color shapecolour = ZenviNia.valleBex.contourColour(0.71);
    private Color ddcolour = ZenviNia.valleBex.contourColour(0.86);
    private Color endcolour = ZenviNia.valleBex.contourColour(1.0);

    internal LatticeFrame(double h, double t) : base(h, t)
    {
      // edge scales the pins and R scales the corner pieces; for example, SidesPerLongSide 3 gives
      // R = √2 ≈ 1.414, so each corner piece gets LongSide / 1.414.
      double edge = Slab.SidesPerLongSide * Pin.Length;
      double R = Slab.SidesPerLongSide / 3.0 * Math.Sqrt(2);
      m_brPanel = new Slab(LongSide, t);
      bl5x = new CornerPiece((LongSide / R), t);
      bl3x = new CornerPiece((LongSide / R), t);
      m_screw = new Pin((LongSide / edge), t);
      m_bbPanel = new Slab(LongSide, t);
      br5x = new CornerPiece((LongSide / R), t);
      bl1x = new CornerPiece((LongSide / R), t);
      m_bbScrew = new Pin((LongSide / edge), t);
      Transform r = Transform.Rotation(Math.PI / 4, Vector3d.XAxis, Point3d.Origin);
      m_brPanel.transform(r);
      m_screw.transform(r);
      m_bbPanel.transform(r);
      m_bbScrew.transform(r);
      // The size factor is 1 + 1/edge; with LongSide 10 and edge 10 it is 1.1, so W = 11 and H = L
      // = 11/√2 ≈ 7.78. H must be set here because the translations below read it.
      H = LongSide * (1 + 1 / edge) / Math.Sqrt(2);
      L = H;
      double pointFactor = LongSide / Slab.SidesPerLongSide * (1 + 3 / Math.Sqrt(2));
      W = LongSide * (1 + 1 / edge);
      Transform x = Transform.Translation(0, H / 2, H / 2);
      m_screw.transform(x);
      // LongSide·(1 + 1/edge)/2 equals W/2, so the second pin sits halfway along x.
      x = Transform.Translation(LongSide * (1 + 1 / edge) / 2, 0, 0);
      m_bbScrew.transform(x);
      r = Transform.Rotation(Math.PI / 4, Vector3d.ZAxis, Point3d.Origin);
      // Rotations do not commute: each corner piece is first turned ±45° about Z and only then 90°
      // about Y, so swapping these blocks would change their final directions.
      bl5x.transform(r);
      br5x.transform(r);
      r = Transform.Rotation(-Math.PI / 4, Vector3d.ZAxis, Point3d.Origin);
      bl3x.transform(r);
      bl1x.transform(r);
      r = Transform.Rotation(Math.PI / 2, Vector3d.YAxis, Point3d.Origin);
      bl3x.transform(r);
      bl1x.transform(r);
      bl5x.transform(r);
      br5x.transform(r);
      x = Transform.Translation(pointFactor / 2, 0, H / 2);
      bl3x.transform(x);
      bl1x.transform(x);
      // totalFactor equals W/2, and topCentre equals H/2.
      double totalFactor = LongSide / 2 * (1 + 1 / edge);
      double topCentre = H / 2;
      x = Transform.Translation(totalFactor / 2, topCentre, 0);
      bl5x.transform(x);
      br5x.transform(x);
      // The moves add up: br5x ends at (3W/4, H, H/2), and bl1x ends at (pointFactor/2 + W/2, H/2,
      // H). The second slab, only tilted until now, goes to (W/2, H/2, H/2).
      x = Transform.Translation(totalFactor, topCentre, topCentre);
      m_bbPanel.transform(x);
      br5x.transform(x);
      bl1x.transform(x);
      BoundingBox bb = m_brPanel.Brep.GetBoundingBox(true);
      bb.Union(m_bbPanel.Brep.GetBoundingBox(true));
      bb.Union(m_screw.Brep.GetBoundingBox(true));
      bb.Union(m_bbScrew.Brep.GetBoundingBox(true));
      bb.Union(bl5x.Brep.GetBoundingBox(true));
      bb.Union(bl3x.Brep.GetBoundingBox(true));
      bb.Union(br5x.Brep.GetBoundingBox(true));
      bb.Union(bl1x.Brep.GetBoundingBox(true));
      pb = bb.ToBrep();
    }
    protected override bool Draw(Transform centre, Transform wop)
    {
      addPart(m_brPanel, centre, gcolour, wop);
      addPart(bl5x, centre, dtcolour, wop);
      addPart(bl3x, centre, divcolour, wop);
      addPart(m_screw, centre, dmcolour, wop);
      addPart(m_bbPanel, centre, dbcolour, wop);
      addPart(br5x, centre, shapecolour, wop);
      addPart(bl1x, centre, ddcolour, wop);
      addPart(m_bbScrew, centre, endcolour, wop);
      // Returns true whatever each addPart call gives back.
      return true;
    }
    protected override bool setupFromBlocks(Transform centre, Transform wop)
    {
      Brep tb = pb.DuplicateBrep();
      tb.Transform(wop);
      for (int i = 0; i < blockCount; i++)
      {
        Curve[] curves;
        Point3d[] points;
        // The first block with any intersection curve or point adds all eight parts and returns
        // true, and later blocks are skipped. With no hit, nothing is added and false is returned.
        if (Intersection.BrepBrep(blocks[i], tb, tolerance, out curves, out points) && (curves.Length > 0 || points.Length > 0))
        {
          addPart(m_brPanel, centre, gcolour, wop);
          addPart(bl5x, centre, dtcolour, wop);
          addPart(bl3x, centre, divcolour, wop);
          addPart(m_screw, centre, dmcolour, wop);
          addPart(m_bbPanel, centre, dbcolour, wop);
          addPart(br5x, centre, shapecolour, wop);
          addPart(bl1x, centre, ddcolour, wop);
          addPart(m_bbScrew, centre, endcolour, wop);
          return true;
        }
      }
      return false;
    }
    protected override bool Select(Transform centre, Transform wop)
    {
      // Each centroid is copied, moved by centre rather than wop, and tested on its own. The
      // colours passed here are the ones listed below for each part.
      Point3d k = m_brPanel.Centroid;
      k.Transform(centre);
      if (PointInBrep(k)) addPart(m_brPanel, centre, gcolour, wop);
      k = bl5x.Centroid;
      k.Transform(centre);
      if (PointInBrep(k)) addPart(bl5x, centre, dtcolour, wop);
      k = bl3x.Centroid;
      k.Transform(centre);
      if (PointInBrep(k)) addPart(bl3x, centre, dtcolour, wop);
      k = m_screw.Centroid;
      k.Transform(centre);
      if (PointInBrep(k)) addPart(m_screw, centre, divcolour, wop);
      k = m_bbPanel.Centroid;
      k.Transform(centre);
      if (PointInBrep(k)) addPart(m_bbPanel, centre, dmcolour, wop);
      k = br5x.Centroid;
      k.Transform(centre);
      if (PointInBrep(k)) addPart(br5x, centre, dbcolour, wop);
      k = bl1x.Centroid;
      k.Transform(centre);
      if (PointInBrep(k)) addPart(bl1x, centre, dbcolour, wop);
      k = m_bbScrew.Centroid;
      k.Transform(centre);
      if (PointInBrep(k)) addPart(m_bbScrew, centre, shapecolour, wop);
      return true;
    }
}
