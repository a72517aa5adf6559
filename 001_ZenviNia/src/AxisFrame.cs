/*
 * Builds one cell from a slab, three posts and a ball, and adds those parts to the output in one
 * of three ways. Draw adds every part. setupFromBlocks adds every part only when the cell's
 * bounding box touches a block. Select adds each part whose moved centroid lies inside. The
 * constructor places every part once and stores the box of their union in pb, which only
 * setupFromBlocks reads.
 */
using System;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

internal class AxisFrame : LatticeBase
{
    private Post m_brBeam;
    private Post m_bbBeam;
    private Post m_screw;
    private Slab m_brPanel;
    private Ball checkBeam;
    private Color gcolour = ZenviNia.valleBex.contourColour(0.0);
    private Color patterncolour = ZenviNia.valleBex.contourColour(0.5);
    private Color shapecolour = ZenviNia.valleBex.contourColour(1.0);

    internal AxisFrame(double h, double t) : base(h, t)
    {
      m_brPanel = new Slab(LongSide, t);
      // Each post takes LongSide / Slab.SidesPerLongSide; for example, LongSide 12 with
      // SidesPerLongSide 4 would give 3.
      m_brBeam = new Post(LongSide / Slab.SidesPerLongSide, t);
      Transform r = Transform.Rotation(Math.PI / 4, Vector3d.XAxis, Point3d.Origin);
      Transform x;
      x = Transform.Translation(0, LongSide / 2, LongSide / 2);
      // The rotation about the origin comes before the move, so the post turns where it was built;
      // translating first would swing it around the origin. The move to (0, LongSide/2,
      // LongSide/2) is the centre of the x = 0 face of a LongSide cube, and the next two posts
      // repeat this about Y and Z for the y = 0 and z = 0 faces.
      m_brBeam.transform(r); m_brBeam.transform(x);
      m_bbBeam = new Post(LongSide / Slab.SidesPerLongSide, t);
      r = Transform.Rotation(Math.PI / 4, Vector3d.YAxis, Point3d.Origin);
      m_bbBeam.transform(r);
      x = Transform.Translation(LongSide / 2, 0, LongSide / 2);
      m_bbBeam.transform(x);
      m_screw = new Post(LongSide / Slab.SidesPerLongSide, t);
      r = Transform.Rotation(Math.PI / 4, Vector3d.ZAxis, Point3d.Origin);
      m_screw.transform(r);
      x = Transform.Translation(LongSide / 2, LongSide / 2, 0);
      m_screw.transform(x);
      // The ball takes 2√2, about 2.83, times the post argument (3 gives about 8.49), and it moves
      // to the middle of the same cube.
      checkBeam = new Ball(LongSide / Slab.SidesPerLongSide * 2 * Math.Sqrt(2), t);
      x = Transform.Translation(LongSide / 2, LongSide / 2, LongSide / 2);
      checkBeam.transform(x);
      BoundingBox bb = m_brBeam.Brep.GetBoundingBox(true);
      bb.Union(m_bbBeam.Brep.GetBoundingBox(true));
      bb.Union(m_screw.Brep.GetBoundingBox(true));
      bb.Union(m_brPanel.Brep.GetBoundingBox(true));
      bb.Union(checkBeam.Brep.GetBoundingBox(true));
      pb = bb.ToBrep();
    }
    protected override bool Draw(Transform centre, Transform wop)
    {
      addPart(m_brPanel, centre, gcolour, wop);
      addPart(m_brBeam, centre, patterncolour, wop);
      addPart(m_bbBeam, centre, patterncolour, wop);
      addPart(m_screw, centre, patterncolour, wop);
      return addPart(checkBeam, centre, shapecolour, wop);
    }
    protected override bool setupFromBlocks(Transform centre, Transform wop)
    {
      // Transforming a copy by wop leaves the stored pb unmoved for the next call.
      Brep tb = pb.DuplicateBrep();
      tb.Transform(wop);
      for (int i = 0; i < blockCount; i++)
      {
        Curve[] curves;
        Point3d[] points;
        // The first block with at least one intersection curve or point adds all five parts and
        // ends the loop. Later blocks are not tested, and with no blocks or no hit nothing is
        // added.
        if (Intersection.BrepBrep(blocks[i], tb, tolerance, out curves, out points) && (curves.Length > 0 || points.Length > 0))
        {
          addPart(m_brPanel, centre, gcolour, wop);
          addPart(m_brBeam, centre, patterncolour, wop);
          addPart(m_bbBeam, centre, patterncolour, wop);
          addPart(m_screw, centre, patterncolour, wop);
          return addPart(checkBeam, centre, shapecolour, wop);
        }
      }
      return false;
    }
    protected override bool Select(Transform centre, Transform wop)
    {
      // Point3d is a struct, so moving this local copy by centre leaves the part's own centroid
      // unchanged.
      Point3d p = m_brPanel.Centroid;
      p.Transform(centre);
      if (PointInBrep(p))
        addPart(m_brPanel, centre, gcolour, wop);
      p = m_brBeam.Centroid;
      p.Transform(centre);
      if (PointInBrep(p))
        addPart(m_brBeam, centre, patterncolour, wop);
      p = m_bbBeam.Centroid;
      p.Transform(centre);
      if (PointInBrep(p))
        addPart(m_bbBeam, centre, patterncolour, wop);
      p = m_screw.Centroid;
      p.Transform(centre);
      if (PointInBrep(p))
        addPart(m_screw, centre, patterncolour, wop);
      p = checkBeam.Centroid;
      p.Transform(centre);
      if (PointInBrep(p))
        addPart(checkBeam, centre, shapecolour, wop);
      // true is returned even when no part was added.
      return true;
    }
}
