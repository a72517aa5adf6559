/*
 * Places two balls built with the same LongSide argument, one offset diagonally from the other,
 * and adds them to the output. Draw and setupFromBlocks return false without adding anything when
 * m_largeSc is null.
 */
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

internal class PairFrame : LatticeBase
{
    private Ball m_smallSc;
    private Color gcolour = ZenviNia.valleBex.contourColour(0.0);
    private Color patterncolour = ZenviNia.valleBex.contourColour(1.0);

    internal PairFrame(double h, double t) : base(h, t)
    {
      // m_largeSc is inherited, and this class assigns it.
      m_largeSc = new Ball(LongSide, t);
      m_smallSc = new Ball(LongSide, t);
      // The offset is h/2 on every axis, not LongSide; for example, h = 4 moves the second ball to
      // (2, 2, 2).
      Transform shift = Transform.Translation(h / 2, h / 2, h / 2);
      m_smallSc.transform(shift);
      BoundingBox bb = m_largeSc.Brep.GetBoundingBox(true);
      bb.Union(m_smallSc.Brep.GetBoundingBox(true));
      pb = bb.ToBrep();
    }
    protected override bool Draw(Transform centre, Transform wop)
    {
      if (m_largeSc == null)
        return false;
      addPart(m_largeSc, centre, gcolour, wop);
      return addPart(m_smallSc, centre, patterncolour, wop);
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
        // Only the first block giving a curve or point counts. Both balls are added, and the
        // second ball's addPart result is returned.
        if (Intersection.BrepBrep(blocks[i], tb, tolerance, out curves, out points) && (curves.Length > 0 || points.Length > 0))
        {
          addPart(m_largeSc, centre, gcolour, wop);
          return addPart(m_smallSc, centre, patterncolour, wop);
        }
      }
      return false;
    }
    /// <summary>
    /// Each ball whose centroid falls inside is added; the call returns true when any ball
    /// is added.
    /// </summary>
    protected override bool Select(Transform centre, Transform wop)
    {
      bool added = false;
      Point3d p = m_largeSc.Centroid;
      p.Transform(centre);
      if (PointInBrep(p))
        added = addPart(m_largeSc, centre, gcolour, wop);

      p = m_smallSc.Centroid;
      p.Transform(centre);
      if (PointInBrep(p))
        added |= addPart(m_smallSc, centre, patterncolour, wop);
      return added;
    }
}
