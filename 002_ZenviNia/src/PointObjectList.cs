/*
 * Holds Rhino point objects and answers questions about their locations. It can return the nearest
 * object or its index to a given point, the locations as plain Point3d values, or a sorted copy of
 * those locations with near-duplicates removed. It also sorts the objects in place. Every query
 * reads each object's PointGeometry.Location. Of the methods here, only the two sort methods
 * change the list, and only its order.
 */
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.Geometry;

/// <summary>
/// List of PointObjects.
/// </summary>
class PointObjectList : List<PointObject>
{
  internal PointObjectList() : base()
  {
    // Starts with room for 64 entries; the list still grows past that as items are added.
    Capacity = 64;
  }

  internal PointObjectList(PointObject[] pA) : base()
  {
    // Capacity matches the source length, so the copy loop never reallocates.
    Capacity = pA.Length;
    for (int i = 0; i < pA.Length; i++) base.Add(pA[i]);
  }

  internal PointObjectList(List<PointObject> pL) : base()
  {
    Capacity = pL.Count;

    for (int i = 0; i < pL.Count; i++) base.Add(pL[i]);
  }

  /// <summary>
  /// Conversion.
  /// </summary>
  internal PointObject[] ToArray()
  {
    PointObject[] pA = new PointObject[Count];

    for (int i = 0; i < Count; i++) pA[i] = this[i];

    return pA;
  }

  internal List<Point3d> GetLocations()
  {
    List<Point3d> pl = new List<Point3d>();

    for (int i = 0; i < Count; i++) pl.Add(this[i].PointGeometry.Location);

    return pl;
  }

  internal PointObject FindClosest(Point3d p3d)
  {
    double minDist;
    PointObject nearestPOb;


    // An empty list gives null; otherwise the first object seeds the running minimum.
    if (Count == 0) return null;

    minDist = this[0].PointGeometry.Location.DistanceTo(p3d);
    nearestPOb = this[0];

    for (int i = 1; i < Count; i++)
    {
      double d = this[i].PointGeometry.Location.DistanceTo(p3d);

      // The strict comparison keeps the earliest of equally near objects, e.g. two points both at
      // distance 2 leave the lower index as the winner.
      if (d < minDist)
      {
        minDist = d;
        nearestPOb = this[i];
      }
    }

    return nearestPOb;
  }

  /// <returns>
  /// Индекс ближайшей точки Rhino. 
  /// </returns>
  internal int FindClosestIndex(Point3d p3d)
  {
    double minDist;
    int ind;


    // Returns -1 when the list is empty, so callers must check before indexing with the result.
    if (Count == 0) return -1;

    minDist =
      this[0].PointGeometry.Location.DistanceTo(p3d);

    ind = 0;

    for (var i = 1; i < Count; i++)
    {
      double d =
        this[i].PointGeometry.Location.DistanceTo(p3d);

      if (d < minDist)
      {
        minDist = d;
        ind = i;
      }
    }

    return ind;
  }

  // Other names of SortAndCull.
  internal List<Point3d> GetPoints(double tol) => SortAndCull(tol);
  internal List<Point3d> GetCulledLocations(double tol) => SortAndCull(tol);

  /// <summary>
  /// Корректно со своими точками.
  /// </summary>
  /// <returns>
  /// Координаты очищенных точек.
  /// </returns>
  internal List<Point3d> SortAndCull(double tol)
  {
    List<Point3d> pl3ds;


    // Works on a fresh copy of the locations, so the list's own order and contents stay untouched
    // while RhinoCommon sorts them and removes near-duplicates within tol.
    pl3ds = new List<Point3d>(
      Point3d.SortAndCullPointList(GetLocations(), tol));

    return pl3ds;
  }

  /// <remarks>
  /// Обрабатывает свои точки.
  /// </remarks>
  internal void SortAscending()
  {
    // Sorts in place by X, then Y, then Z.
    Sort(CompareAscending);
  }

  internal void SortDescending()
  {
    Sort(CompareDescending);
  }

  static int CompareAscending(PointObject pOb1, PointObject pOb2)
  {
    Point3d p1 = pOb1.PointGeometry.Location;
    Point3d p2 = pOb2.PointGeometry.Location;


    // Lexicographic order: X decides first, Y breaks X ties, and Z breaks both. For example,
    // (1,2,5) comes before (1,3,0) because 2 < 3.
    if (p1.X < p2.X) return -1;

    if ((p1.X == p2.X) &&
       ((p1.Y < p2.Y) ||
       ((p1.Y == p2.Y) && (p1.Z < p2.Z))))
    {
      return -1;
    }

    if (p2.X < p1.X) return +1;

    if ((p2.X == p1.X) &&
       ((p2.Y < p1.Y) ||
       ((p2.Y == p1.Y) && (p2.Z < p1.Z))))
    {
      return +1;
    }

    return 0;
  }

  static int CompareDescending(PointObject pOb1, PointObject pOb2)
  {
    Point3d p1 = pOb1.PointGeometry.Location;
    Point3d p2 = pOb2.PointGeometry.Location;


    // Mirrors CompareAscending with every comparison flipped, so (1,3,0) now precedes (1,2,5);
    // identical locations compare as 0.
    if (p1.X > p2.X) return -1;

    if ((p1.X == p2.X) &&
       ((p1.Y > p2.Y) ||
       ((p1.Y == p2.Y) && (p1.Z > p2.Z))))
    {
      return -1;
    }

    if (p2.X > p1.X) return +1;

    if ((p2.X == p1.X) &&
       ((p2.Y > p1.Y) ||
       ((p2.Y == p1.Y) && (p2.Z > p1.Z))))
    {
      return +1;
    }

    return 0;
  }
}
