/*
 * Stores items with 3D locations in a point octree: each branch is an axis-aligned box split at
 * the midpoint of every axis into up to eight children. Insert fills a leaf until it would exceed
 * groupSize non-coincident nodes, then hands its own list to SubDivide, which routes each node to
 * a child by the zone the node reports for this branch and recurses. Children exist only for
 * octants that received nodes, so every walk checks each child for null. Removal, tolerance-based
 * coincidence search, box and Z-band collection descend from a branch and prune children by zone
 * or bounds, while the distance helpers and CollectBoxes serve callers that rank or draw branches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Diagnostics;

namespace ZenviNia.Geometry
{
  /// <summary>
  /// One branch of the octree; it is a leaf while isSubdivided is false and otherwise holds up to
  /// eight child branches plus any nodes whose zone matched none of them. Item identity is checked
  /// with Equals on TItem, and position comes from the Location point and Coincident tests of
  /// TLocation.
  /// </summary>
  public class OcTreeBranch<TItem, TLocation> : IOcTreeBranch where TItem : IComparable where TLocation : NodeGeometry<TLocation>
  {
    internal OcTreeBranch<TItem, TLocation> ChildXLoYLoZLo;
    internal OcTreeBranch<TItem, TLocation> ChildXHiYLoZLo;
    internal OcTreeBranch<TItem, TLocation> ChildXLoYHiZLo;
    internal OcTreeBranch<TItem, TLocation> ChildXHiYHiZLo;
    internal OcTreeBranch<TItem, TLocation> ChildXLoYLoZHi;
    internal OcTreeBranch<TItem, TLocation> ChildXHiYLoZHi;
    internal OcTreeBranch<TItem, TLocation> ChildXLoYHiZHi;
    internal OcTreeBranch<TItem, TLocation> ChildXHiYHiZHi;

    /// <summary>
    /// The raw bound fields are hidden from the debugger so that only the X0..ZMid properties show.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double x_0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double x_1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double y_0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double y_1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double z_0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double z_1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double xmid;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double ymid;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double zmid;
    public override string ToString()
    {
      return "[" + X0.ToString() + ", " + Y0.ToString() + ", " + Z0.ToString() + "} to [" + X1.ToString() + ", " + Y1.ToString() + ", " + Z1.ToString() + "] - [" + XMid.ToString() + ", " + YMid.ToString() + ", " + ZMid.ToString();
    }

    /// <summary>
    /// Bounds and midpoints are public to read but are written only through SetBounds, which keeps
    /// each midpoint equal to the average of its two bounds.
    /// </summary>
    public double X0 { get { return x_0; } private set { x_0 = value; } }
    public double X1 { get { return x_1; } private set { x_1 = value; } }
    public double Y0 { get { return y_0; } private set { y_0 = value; } }
    public double Y1 { get { return y_1; } private set { y_1 = value; } }
    public double Z0 { get { return z_0; } private set { z_0 = value; } }
    public double Z1 { get { return z_1; } private set { z_1 = value; } }
    public double XMid { get { return xmid; } private set { xmid = value; } }
    public double YMid { get { return ymid; } private set { ymid = value; } }
    public double ZMid { get { return zmid; } private set { zmid = value; } }

    /// <summary>
    /// In a leaf this holds every node of the branch; in a subdivided branch it holds only nodes
    /// whose zone was none of A to H.
    /// </summary>
    internal List<TreeNode<TItem, TLocation>> nodes = new List<TreeNode<TItem, TLocation>>();
    /// <summary>
    /// Can be true while some children are still null, because SubDivide and Insert create children
    /// only for octants that receive nodes.
    /// </summary>
    internal bool isSubdivided = false;
    /// <summary>
    /// Set only by the six-argument constructor; FindNodesInBox and LineIntersects test against it
    /// rather than against the coordinate fields.
    /// </summary>
    private BoundingBox box = BoundingBox.Empty;

    /// <summary>
    /// Leaves all bounds at zero and box empty.
    /// </summary>
    public OcTreeBranch() { }
    public OcTreeBranch(double x0, double x1, double y0, double y1, double z0, double z1)
    {
      SetBounds(x0, x1, y0, y1, z0, z1);
      box = new BoundingBox(new Point3d(x0, y0, z0), new Rhino.Geometry.Point3d(x1, y1, z1));
    }
    /// <summary>
    /// Clears all eight child references, so calling it on a populated branch detaches the subtree;
    /// nodes and box are left as they are. Example: a = 0, b = 10 gives XMid = 5.
    /// </summary>
    internal void SetBounds(double a, double b, double c, double d, double e, double f)
    {
      ChildXLoYLoZLo = null; ChildXHiYLoZLo = null; ChildXLoYHiZLo = null; ChildXHiYHiZLo = null; ChildXLoYLoZHi = null; ChildXHiYLoZHi = null; ChildXLoYHiZHi = null; ChildXHiYHiZHi = null;
      X0 = a; X1 = b; Y0 = c; Y1 = d; Z0 = e; Z1 = f;
      XMid = (a + b) / 2;
      YMid = (c + d) / 2;
      ZMid = (e + f) / 2;
    }

    /// <summary>
    /// A point passes when it lies outside the bounds by no more than xyTol on X and Y and no more
    /// than zTol on Z. Example: X0 = 0, xyTol = 0.1, X = -0.05 passes; X = -0.2 fails. Uses the
    /// coordinate fields, not box.
    /// </summary>
    public bool Contains(Point3d p, double xyTol, double zTol)
    {
      if (p.X < X0 && X0 - p.X > xyTol) return false;
      if (p.X > X1 && p.X - X1 > xyTol) return false;
      if (p.Y < Y0 && Y0 - p.Y > xyTol) return false;
      if (p.Y > Y1 && p.Y - Y1 > xyTol) return false;
      if (p.Z < Z0 && Z0 - p.Z > zTol) return false;
      if (p.Z > Z1 && p.Z - Z1 > zTol) return false;
      return true;
    }
    /// <summary>
    /// Same test as the overload above, with one tolerance applied to all three axes.
    /// </summary>
    public bool Contains(Point3d p, double tol)
    {
      if (p.X < X0 && X0 - p.X > tol) return false;
      if (p.X > X1 && p.X - X1 > tol) return false;
      if (p.Y < Y0 && Y0 - p.Y > tol) return false;
      if (p.Y > Y1 && p.Y - Y1 > tol) return false;
      if (p.Z < Z0 && Z0 - p.Z > tol) return false;
      if (p.Z > Z1 && p.Z - Z1 > tol) return false;
      return true;
    }

    private void createBranches()
    {
      ChildXLoYLoZLo = new OcTreeBranch<TItem, TLocation>(X0, XMid, Y0, YMid, Z0, ZMid);
      ChildXHiYLoZLo = new OcTreeBranch<TItem, TLocation>(XMid, X1, Y0, YMid, Z0, ZMid);
      ChildXLoYHiZLo = new OcTreeBranch<TItem, TLocation>(XMid, X1, YMid, Y1, Z0, ZMid);
      ChildXHiYHiZLo = new OcTreeBranch<TItem, TLocation>(X0, XMid, YMid, Y1, Z0, ZMid);
      ChildXLoYLoZHi = new OcTreeBranch<TItem, TLocation>(X0, XMid, Y0, YMid, ZMid, Z1);
      ChildXHiYLoZHi = new OcTreeBranch<TItem, TLocation>(XMid, X1, Y0, YMid, ZMid, Z1);
      ChildXLoYHiZHi = new OcTreeBranch<TItem, TLocation>(XMid, X1, YMid, Y1, ZMid, Z1);
      ChildXHiYHiZHi = new OcTreeBranch<TItem, TLocation>(X0, XMid, YMid, Y1, ZMid, Z1);
    }

    /// <summary>
    /// Gathers, from this branch and its subtree, the nodes whose Z lies in the query band widened
    /// by interval on both sides; the result is a new list built by concatenating each level's
    /// matches.
    /// </summary>
    internal List<TreeNode<TItem, TLocation>> CollectNodesInZRange(double lowerZ, double upperZ, double interval)
    {
      List<TreeNode<TItem, TLocation>> rc = new List<TreeNode<TItem, TLocation>>();
      foreach (TreeNode<TItem, TLocation> node in nodes)
      {
        Point3d p = node.Location.Location;
        // Example: lowerZ = 10, upperZ = 20, interval = 1 accepts Z from 9 to 21 inclusive.
        if (p.Z + interval >= lowerZ && p.Z <= upperZ + interval)
          rc.Add(node);
      }
      if (isSubdivided)
      {
        // Child pruning widens each slab by the interval, matching the node test, so a child is
        // visited whenever its slab reaches the widened band.
        if (ChildXLoYLoZLo != null && ChildXLoYLoZLo.Z0 - interval <= upperZ && ChildXLoYLoZLo.Z1 + interval >= lowerZ)
          rc.AddRange(ChildXLoYLoZLo.CollectNodesInZRange(lowerZ, upperZ, interval));
        if (ChildXHiYLoZLo != null && ChildXHiYLoZLo.Z0 - interval <= upperZ && ChildXHiYLoZLo.Z1 + interval >= lowerZ)
          rc.AddRange(ChildXHiYLoZLo.CollectNodesInZRange(lowerZ, upperZ, interval));
        if (ChildXLoYHiZLo != null && ChildXLoYHiZLo.Z0 - interval <= upperZ && ChildXLoYHiZLo.Z1 + interval >= lowerZ)
          rc.AddRange(ChildXLoYHiZLo.CollectNodesInZRange(lowerZ, upperZ, interval));
        if (ChildXHiYHiZLo != null && ChildXHiYHiZLo.Z0 - interval <= upperZ && ChildXHiYHiZLo.Z1 + interval >= lowerZ)
          rc.AddRange(ChildXHiYHiZLo.CollectNodesInZRange(lowerZ, upperZ, interval));
        if (ChildXLoYLoZHi != null && ChildXLoYLoZHi.Z0 - interval <= upperZ && ChildXLoYLoZHi.Z1 + interval >= lowerZ)
          rc.AddRange(ChildXLoYLoZHi.CollectNodesInZRange(lowerZ, upperZ, interval));
        if (ChildXHiYLoZHi != null && ChildXHiYLoZHi.Z0 - interval <= upperZ && ChildXHiYLoZHi.Z1 + interval >= lowerZ)
          rc.AddRange(ChildXHiYLoZHi.CollectNodesInZRange(lowerZ, upperZ, interval));
        if (ChildXLoYHiZHi != null && ChildXLoYHiZHi.Z0 - interval <= upperZ && ChildXLoYHiZHi.Z1 + interval >= lowerZ)
          rc.AddRange(ChildXLoYHiZHi.CollectNodesInZRange(lowerZ, upperZ, interval));
        if (ChildXHiYHiZHi != null && ChildXHiYHiZHi.Z0 - interval <= upperZ && ChildXHiYHiZHi.Z1 + interval >= lowerZ)
          rc.AddRange(ChildXHiYHiZHi.CollectNodesInZRange(lowerZ, upperZ, interval));
      }
      return rc;
    }

    /// <summary>
    /// Appends to two parallel lists: one Box per reported region and, at the same index, the
    /// number of nodes it holds. Nodes kept directly on a subdivided branch are not counted
    /// anywhere. With always false only non-empty leaves are reported; with always true every
    /// octant of a subdivided branch is reported.
    /// </summary>
    internal void CollectBoxes(ref List<Box> boxes, ref List<int> sizes, bool always)
    {
      if (isSubdivided)
      {
        // A missing child is reported as its octant with count 0 only when always is set; the
        // octant bounds here match those Insert uses when it creates that child.
        if (ChildXLoYLoZLo != null) ChildXLoYLoZLo.CollectBoxes(ref boxes, ref sizes, always);
        else if (always)
        {
          boxes.Add(new Box(Plane.WorldXY, new Interval(X0, XMid), new Interval(Y0, YMid), new Interval(Z0, ZMid)));
          sizes.Add(0);
        }
        if (ChildXHiYLoZLo != null) ChildXHiYLoZLo.CollectBoxes(ref boxes, ref sizes, always);
        else if (always)
        {
          boxes.Add(new Box(Plane.WorldXY, new Interval(XMid, X1), new Interval(Y0, YMid), new Interval(Z0, ZMid)));
          sizes.Add(0);
        }
        if (ChildXLoYHiZLo != null) ChildXLoYHiZLo.CollectBoxes(ref boxes, ref sizes, always);
        else if (always)
        {
          boxes.Add(new Box(Plane.WorldXY, new Interval(X0, XMid), new Interval(YMid, Y1), new Interval(Z0, ZMid)));
          sizes.Add(0);
        }
        if (ChildXHiYHiZLo != null) ChildXHiYHiZLo.CollectBoxes(ref boxes, ref sizes, always);
        else if (always)
        {
          boxes.Add(new Box(Plane.WorldXY, new Interval(XMid, X1), new Interval(YMid, Y1), new Interval(Z0, ZMid)));
          sizes.Add(0);
        }
        if (ChildXLoYLoZHi != null) ChildXLoYLoZHi.CollectBoxes(ref boxes, ref sizes, always);
        else if (always)
        {
          boxes.Add(new Box(Plane.WorldXY, new Interval(X0, XMid), new Interval(Y0, YMid), new Interval(ZMid, Z1)));
          sizes.Add(0);
        }
        if (ChildXHiYLoZHi != null) ChildXHiYLoZHi.CollectBoxes(ref boxes, ref sizes, always);
        else if (always)
        {
          boxes.Add(new Box(Plane.WorldXY, new Interval(XMid, X1), new Interval(Y0, YMid), new Interval(ZMid, Z1)));
          sizes.Add(0);
        }
        if (ChildXLoYHiZHi != null) ChildXLoYHiZHi.CollectBoxes(ref boxes, ref sizes, always);
        else if (always)
        {
          boxes.Add(new Box(Plane.WorldXY, new Interval(X0, XMid), new Interval(YMid, Y1), new Interval(ZMid, Z1)));
          sizes.Add(0);
        }
        if (ChildXHiYHiZHi != null) ChildXHiYHiZHi.CollectBoxes(ref boxes, ref sizes, always);
        else if (always)
        {
          boxes.Add(new Box(Plane.WorldXY, new Interval(XMid, X1), new Interval(YMid, Y1), new Interval(ZMid, Z1)));
          sizes.Add(0);
        }
      }
      else if (always || nodes.Count > 0)
      {
        // Leaf case: the whole branch box with its node count; empty leaves reach here only when
        // always is set.
        Box b = new Box(Plane.WorldXY, new Interval(X0, X1), new Interval(Y0, Y1), new Interval(Z0, Z1));
        boxes.Add(b);
        sizes.Add(nodes.Count);
      }
    }

    /// <summary>
    /// In a subdivided branch the node is passed to the child for its zone, creating that child on
    /// first use; in a leaf it is added directly and may trigger SubDivide. groupSize is the count
    /// a leaf may hold before splitting, and tol is passed on to coincidence tests.
    /// </summary>
    public void Insert(TreeNode<TItem, TLocation> node, double tol, int groupSize)
    {
      if (isSubdivided)
      {
        // ZoneOf classifies the node against this branch; a zone other than A to H leaves the node
        // in this branch's own list rather than in any child.
        OcTreeZone z = node.ZoneOf(this);
        if (z == Geometry.OcTreeZone.A)
        {
          if (ChildXLoYLoZLo == null) ChildXLoYLoZLo = new OcTreeBranch<TItem, TLocation>(X0, XMid, Y0, YMid, Z0, ZMid);
          ChildXLoYLoZLo.Insert(node, tol, groupSize);
        }
        else if (z == OcTreeZone.B)
        {
          if (ChildXHiYLoZLo == null) ChildXHiYLoZLo = new OcTreeBranch<TItem, TLocation>(XMid, X1, Y0, YMid, Z0, ZMid);
          ChildXHiYLoZLo.Insert(node, tol, groupSize);
        }
        else if (z == OcTreeZone.C)
        {
          if (ChildXLoYHiZLo == null) ChildXLoYHiZLo = new OcTreeBranch<TItem, TLocation>(X0, XMid, YMid, Y1, Z0, ZMid);
          ChildXLoYHiZLo.Insert(node, tol, groupSize);
        }
        else if (z == OcTreeZone.D)
        {
          if (ChildXHiYHiZLo == null) ChildXHiYHiZLo = new OcTreeBranch<TItem, TLocation>(XMid, X1, YMid, Y1, Z0, ZMid);
          ChildXHiYHiZLo.Insert(node, tol, groupSize);
        }
        else if (z == OcTreeZone.E)
        {
          if (ChildXLoYLoZHi == null) ChildXLoYLoZHi = new OcTreeBranch<TItem, TLocation>(X0, XMid, Y0, YMid, ZMid, Z1);
          ChildXLoYLoZHi.Insert(node, tol, groupSize);
        }
        else if (z == OcTreeZone.F)
        {
          if (ChildXHiYLoZHi == null) ChildXHiYLoZHi = new OcTreeBranch<TItem, TLocation>(XMid, X1, Y0, YMid, ZMid, Z1);
          ChildXHiYLoZHi.Insert(node, tol, groupSize);
        }
        else if (z == OcTreeZone.G)
        {
          if (ChildXLoYHiZHi == null) ChildXLoYHiZHi = new OcTreeBranch<TItem, TLocation>(X0, XMid, YMid, Y1, ZMid, Z1);
          ChildXLoYHiZHi.Insert(node, tol, groupSize);
        }
        else if (z == OcTreeZone.H)
        {
          if (ChildXHiYHiZHi == null) ChildXHiYHiZHi = new OcTreeBranch<TItem, TLocation>(XMid, X1, YMid, Y1, ZMid, Z1);
          ChildXHiYHiZHi.Insert(node, tol, groupSize);
        }
        else nodes.Add(node);
      }
      else
      {
        // Starts true so that an empty leaf, or one whose nodes all coincide with the new node,
        // always accepts it without splitting.
        bool coincident = true;
        foreach (TreeNode<TItem, TLocation> n in nodes)
        {
          // An item already present in this leaf is dropped without change, even if its new
          // location differs.
          if (n.Item.Equals(node.Item)) return;
          if (coincident)
          {
            if (!n.Location.Coincident(node.Location, tol)) coincident = false;
          }
        }
        // Example with groupSize 4: the fourth node is added because the count was 3; the fifth
        // finds 4 and goes to the split path.
        if (coincident || nodes.Count < groupSize)
        {
          nodes.Add(node);
        }
        else
        {
          // The node is added first so SubDivide redistributes it together with the existing ones;
          // with 5 nodes against groupSize 4 the leaf-size test in SubDivide fails and a split
          // happens.
          nodes.Add(node);
          SubDivide(nodes, 0, tol, groupSize);
        }
      }
    }

    /// <summary>
    /// Removes the first node whose item equals the given one, searching this branch's list first
    /// and then only the single child picked by the node's zone. Returns false when nothing
    /// matches. Emptied children are not pruned and branches are not merged back into leaves.
    /// </summary>
    public bool Remove(TreeNode<TItem, TLocation> node, double tol)
    {
      TItem pt = node.Item;
      OcTreeZone z;
      for (int i = 0; i < nodes.Count; ++i)
      {
        // Matching is by item, not by location.
        if (nodes[i].Item.Equals(pt))
        {
          nodes.Remove(nodes[i]);
          return true;
        }
      }
      // The descent relies on ZoneOf giving the same zone as when the node was inserted; a node
      // stored under a different child is not found.
      z = node.ZoneOf(this);
      if (z == Geometry.OcTreeZone.A)
      {
        if (ChildXLoYLoZLo != null && ChildXLoYLoZLo.Remove(node, tol)) return true;
      }
      else if (z == OcTreeZone.B)
      {
        if (ChildXHiYLoZLo != null && ChildXHiYLoZLo.Remove(node, tol)) return true;
      }
      else if (z == OcTreeZone.C)
      {
        if (ChildXLoYHiZLo != null && ChildXLoYHiZLo.Remove(node, tol)) return true;
      }
      else if (z == OcTreeZone.D)
      {
        if (ChildXHiYHiZLo != null && ChildXHiYHiZLo.Remove(node, tol)) return true;
      }
      else if (z == OcTreeZone.E)
      {
        if (ChildXLoYLoZHi != null && ChildXLoYLoZHi.Remove(node, tol)) return true;
      }
      else if (z == OcTreeZone.F)
      {
        if (ChildXHiYLoZHi != null && ChildXHiYLoZHi.Remove(node, tol)) return true;
      }
      else if (z == OcTreeZone.G)
      {
        if (ChildXLoYHiZHi != null && ChildXLoYHiZHi.Remove(node, tol)) return true;
      }
      else if (z == OcTreeZone.H)
      {
        if (ChildXHiYHiZHi != null && ChildXHiYHiZHi.Remove(node, tol)) return true;
      }
      return false;
    }


    /// <summary>
    /// Rebuilds this branch from listnodes: it either keeps them all as a leaf or partitions them
    /// by zone and recurses into new children, passing level + 1 downward.
    /// </summary>
    public void SubDivide(List<TreeNode<TItem, TLocation>> listnodes, int level, double tol, int groupSize)
    {
      // The copy is required because Insert passes this branch's own nodes list, which is cleared
      // on the next step.
      List<TreeNode<TItem, TLocation>> tmp = new List<TreeNode<TItem, TLocation>>();
      tmp.AddRange(listnodes);
      nodes.Clear();
      // Any previous children are discarded so the rebuild starts from an empty branch.
      ChildXLoYLoZLo = null; ChildXHiYLoZLo = null; ChildXLoYHiZLo = null; ChildXHiYHiZLo = null; ChildXLoYLoZHi = null; ChildXHiYLoZHi = null; ChildXLoYHiZHi = null; ChildXHiYHiZHi = null;
      isSubdivided = false;
      // At or under groupSize, or when all nodes are coincident, the node stays a leaf, which also
      // ends the recursion.
      if (tmp.Count <= groupSize || tmp.All(t => t.Location.Coincident(tmp[0].Location, tol)))
      {
        for (int i = 0; i < tmp.Count; ++i)
          nodes.Add(tmp[i]);
      }
      else
      {
        // Set before partitioning; the later assignments in each child block set the same value
        // again.
        isSubdivided = true;
        List<TreeNode<TItem, TLocation>> As = new List<TreeNode<TItem, TLocation>>();
        List<TreeNode<TItem, TLocation>> Bs = new List<TreeNode<TItem, TLocation>>();
        List<TreeNode<TItem, TLocation>> Cs = new List<TreeNode<TItem, TLocation>>();
        List<TreeNode<TItem, TLocation>> Ds = new List<TreeNode<TItem, TLocation>>();
        List<TreeNode<TItem, TLocation>> Es = new List<TreeNode<TItem, TLocation>>();
        List<TreeNode<TItem, TLocation>> Fs = new List<TreeNode<TItem, TLocation>>();
        List<TreeNode<TItem, TLocation>> Gs = new List<TreeNode<TItem, TLocation>>();
        List<TreeNode<TItem, TLocation>> Hs = new List<TreeNode<TItem, TLocation>>();
        // Each node lands in exactly one group, or stays on this branch if its zone is none of A
        // to H.
        for (int i = 0; i < tmp.Count; ++i)
        {
          TreeNode<TItem, TLocation> n = tmp[i];
          OcTreeZone z = n.ZoneOf(this);
          if (z == Geometry.OcTreeZone.A) As.Add(tmp[i]);
          else if (z == OcTreeZone.B) Bs.Add(tmp[i]);
          else if (z == OcTreeZone.C) Cs.Add(tmp[i]);
          else if (z == OcTreeZone.D) Ds.Add(tmp[i]);
          else if (z == OcTreeZone.E) Es.Add(tmp[i]);
          else if (z == OcTreeZone.F) Fs.Add(tmp[i]);
          else if (z == OcTreeZone.G) Gs.Add(tmp[i]);
          else if (z == OcTreeZone.H) Hs.Add(tmp[i]);
          else
          {
            nodes.Add(tmp[i]);
          }
        }
        // A child is created only for a non-empty group, so octants without nodes stay null.
        if (As.Count > 0)
        {
          ChildXLoYLoZLo = new OcTreeBranch<TItem, TLocation>(X0, XMid, Y0, YMid, Z0, ZMid);
          isSubdivided = true;
          ChildXLoYLoZLo.SubDivide(As, level + 1, tol, groupSize);
        }
        if (Bs.Count > 0)
        {
          ChildXHiYLoZLo = new OcTreeBranch<TItem, TLocation>(XMid, X1, Y0, YMid, Z0, ZMid);
          isSubdivided = true;
          ChildXHiYLoZLo.SubDivide(Bs, level + 1, tol, groupSize);
        }
        if (Cs.Count > 0)
        {
          ChildXLoYHiZLo = new OcTreeBranch<TItem, TLocation>(X0, XMid, YMid, Y1, Z0, ZMid);
          isSubdivided = true;
          ChildXLoYHiZLo.SubDivide(Cs, level + 1, tol, groupSize);
        }
        if (Ds.Count > 0)
        {
          ChildXHiYHiZLo = new OcTreeBranch<TItem, TLocation>(XMid, X1, YMid, Y1, Z0, ZMid);
          isSubdivided = true;
          ChildXHiYHiZLo.SubDivide(Ds, level + 1, tol, groupSize);
        }
        if (Es.Count > 0)
        {
          ChildXLoYLoZHi = new OcTreeBranch<TItem, TLocation>(X0, XMid, Y0, YMid, ZMid, Z1);
          isSubdivided = true;
          ChildXLoYLoZHi.SubDivide(Es, level + 1, tol, groupSize);
        }
        if (Fs.Count > 0)
        {
          ChildXHiYLoZHi = new OcTreeBranch<TItem, TLocation>(XMid, X1, Y0, YMid, ZMid, Z1);
          isSubdivided = true;
          ChildXHiYLoZHi.SubDivide(Fs, level + 1, tol, groupSize);
        }
        if (Gs.Count > 0)
        {
          ChildXLoYHiZHi = new OcTreeBranch<TItem, TLocation>(X0, XMid, YMid, Y1, ZMid, Z1);
          isSubdivided = true;
          ChildXLoYHiZHi.SubDivide(Gs, level + 1, tol, groupSize);
        }
        if (Hs.Count > 0)
        {
          ChildXHiYHiZHi = new OcTreeBranch<TItem, TLocation>(XMid, X1, YMid, Y1, ZMid, Z1);
          isSubdivided = true;
          ChildXHiYHiZHi.SubDivide(Hs, level + 1, tol, groupSize);
        }
      }
    }

    /// <summary>
    /// Square root of MaximumDistanceSquared.
    /// </summary>
    public double MaximumDistance(double x, double y, double z)
    {
      return Math.Sqrt(MaximumDistanceSquared(x, y, z));
    }
    /// <summary>
    /// Per axis, the distance from the coordinate to the farther face of the box, or half the
    /// extent when the coordinate sits exactly on the midpoint. Example on X with X0 = 0, X1 = 10:
    /// x = 2 gives dx = 8, x = 5 gives 5, x = 12 gives 12. Returns the squared sum to avoid a
    /// square root.
    /// </summary>
    public double MaximumDistanceSquared(double x, double y, double z)
    {
      double dx = XMid - X0;
      if (x < XMid) dx = X1 - x;
      else if (x > XMid) dx = x - X0;

      double dy = YMid - Y0;
      if (y < YMid) dy = Y1 - y;
      else if (y > YMid) dy = y - Y0;

      double dz = ZMid - Z0;
      if (z < ZMid) dz = Z1 - z;
      else if (z > ZMid) dz = z - Z0;

      return (dx * dx + dy * dy + dz * dz);
    }
    /// <summary>
    /// Square root of MinimumDistanceSquared.
    /// </summary>
    public double MinimumDistance(double x, double y, double z)
    {
      return Math.Sqrt(MinimumDistanceSquared(x, y, z));
    }
    /// <summary>
    /// Per axis, the gap from the coordinate to the nearer face, or zero when the coordinate is
    /// within the bounds, so any point inside the box gives 0. Example on X with X0 = 0, X1 = 10: x
    /// = -3 gives dx = 3, x = 4 gives 0.
    /// </summary>
    public double MinimumDistanceSquared(double x, double y, double z)
    {
      double dx = 0;
      if (x < X0) dx = X0 - x;
      else if (x > X1) dx = x - X1;

      double dy = 0;
      if (y < Y0) dy = Y0 - y;
      else if (y > Y1) dy = y - Y1;

      double dz = 0;
      if (z < Z0) dz = Z0 - z;
      else if (z > Z1) dz = z - Z1;

      return (dx * dx + dy * dy + dz * dz);
    }

    /// <summary>
    /// Returns the first node whose location is coincident with pt within tol, checking this
    /// branch's own nodes before any child, or null when none is found.
    /// </summary>
    internal TreeNode<TItem, TLocation> FindCoincident(TLocation pt, double tol)
    {
      TreeNode<TItem, TLocation> rc = null;
      for (int i = 0; i < nodes.Count; ++i)
      {
        TreeNode<TItem, TLocation> node = nodes[i];
        if (node.Location.Coincident(pt, tol)) return node;
      }
      if (isSubdivided)
      {
        Point3d p = pt.Location;
        // Each half is searched when the point is on its side of the midpoint or within tol of it,
        // so near a midplane both halves are visited. Example: ZMid = 5, tol = 0.1, Z = 5.05
        // searches the lower half (5.05 - 5 <= 0.1) and the upper half (5.05 > 5); near all three
        // midplanes up to eight children are searched.
        if (p.Z <= ZMid || p.Z - ZMid <= tol)//lower half
        {
          if (p.Y <= YMid || p.Y - YMid <= tol)//front half
          {
            if (p.X <= XMid || p.X - XMid <= tol)//left half
            {
              if (ChildXLoYLoZLo != null)
              {
                rc = ChildXLoYLoZLo.FindCoincident(pt, tol);
                if (rc != null)
                  return rc;
              }
            }
            if (p.X > XMid || XMid - p.X <= tol)//right half
            {
              if (ChildXHiYLoZLo != null)
              {
                rc = ChildXHiYLoZLo.FindCoincident(pt, tol);
                if (rc != null)
                  return rc;
              }
            }
          }
          if (p.Y > YMid || YMid - p.Y <= tol)//back half
          {
            if (p.X <= XMid || p.X - XMid <= tol)//left half
            {
              if (ChildXLoYHiZLo != null)
              {
                rc = ChildXLoYHiZLo.FindCoincident(pt, tol);
                if (rc != null)
                  return rc;
              }
            }
            if (p.X > XMid || XMid - p.X <= tol)//right half
            {
              if (ChildXHiYHiZLo != null)
              {
                rc = ChildXHiYHiZLo.FindCoincident(pt, tol);
                if (rc != null)
                  return rc;
              }
            }
          }
        }
        if (p.Z > ZMid || ZMid - p.Z <= tol)//upper half
        {
          if (p.Y <= YMid || p.Y - YMid <= tol)//front half
          {
            if (p.X <= XMid || p.X - XMid <= tol)//left half
            {
              if (ChildXLoYLoZHi != null)
              {
                rc = ChildXLoYLoZHi.FindCoincident(pt, tol);
                if (rc != null)
                  return rc;
              }
            }
            if (p.X > XMid || XMid - p.X <= tol)//right half
            {
              if (ChildXHiYLoZHi != null)
              {
                rc = ChildXHiYLoZHi.FindCoincident(pt, tol);
                if (rc != null)
                  return rc;
              }
            }
          }
          if (p.Y > YMid || YMid - p.Y <= tol)//back half
          {
            if (p.X <= XMid || p.X - XMid <= tol)//left half
            {
              if (ChildXLoYHiZHi != null)
              {
                rc = ChildXLoYHiZHi.FindCoincident(pt, tol);
                if (rc != null) return rc;
              }
            }
            if (p.X > XMid || XMid - p.X <= tol)//right half
            {
              if (ChildXHiYHiZHi != null)
                return ChildXHiYHiZHi.FindCoincident(pt, tol);
            }
          }
        }
        return null;
      }
      else return null;
    }
    /// <summary>
    /// Same search as FindCoincident, but X and Y use tol while Z uses ztol, both for the midplane
    /// checks and for the Coincident test on each node.
    /// </summary>
    internal TreeNode<TItem, TLocation> FindCoincidentWithZTolerance(TLocation pt, double tol, double ztol)
    {
      TreeNode<TItem, TLocation> rc = null;
      for (int i = 0; i < nodes.Count; ++i)
      {
        TreeNode<TItem, TLocation> node = nodes[i];
        if (node.Location.Coincident(pt, tol, ztol)) return node;
      }
      if (isSubdivided)
      {
        Point3d p = pt.Location;
        // Only the Z midplane check uses ztol; the X and Y checks below use tol.
        if (p.Z <= ZMid || p.Z - ZMid <= ztol)//lower half
        {
          if (p.Y <= YMid || p.Y - YMid <= tol)//front half
          {
            if (p.X <= XMid || p.X - XMid <= tol)//left half
            {
              if (ChildXLoYLoZLo != null)
              {
                rc = ChildXLoYLoZLo.FindCoincidentWithZTolerance(pt, tol, ztol);
                if (rc != null)
                  return rc;
              }
            }
            if (p.X > XMid || XMid - p.X <= tol)//right half
            {
              if (ChildXHiYLoZLo != null)
              {
                rc = ChildXHiYLoZLo.FindCoincidentWithZTolerance(pt, tol, ztol);
                if (rc != null)
                  return rc;
              }
            }
          }
          if (p.Y > YMid || YMid - p.Y <= tol)//back half
          {
            if (p.X <= XMid || p.X - XMid <= tol)//left half
            {
              if (ChildXLoYHiZLo != null)
              {
                rc = ChildXLoYHiZLo.FindCoincidentWithZTolerance(pt, tol, ztol);
                if (rc != null)
                  return rc;
              }
            }
            if (p.X > XMid || XMid - p.X <= tol)//right half
            {
              if (ChildXHiYHiZLo != null)
              {
                rc = ChildXHiYHiZLo.FindCoincidentWithZTolerance(pt, tol, ztol);
                if (rc != null)
                  return rc;
              }
            }
          }
        }
        if (p.Z > ZMid || ZMid - p.Z <= ztol)//upper half
        {
          if (p.Y <= YMid || p.Y - YMid <= tol)//front half
          {
            if (p.X <= XMid || p.X - XMid <= tol)//left half
            {
              if (ChildXLoYLoZHi != null)
              {
                rc = ChildXLoYLoZHi.FindCoincidentWithZTolerance(pt, tol, ztol);
                if (rc != null)
                  return rc;
              }
            }
            if (p.X > XMid || XMid - p.X <= tol)//right half
            {
              if (ChildXHiYLoZHi != null)
              {
                rc = ChildXHiYLoZHi.FindCoincidentWithZTolerance(pt, tol, ztol);
                if (rc != null)
                  return rc;
              }
            }
          }
          if (p.Y > YMid || YMid - p.Y <= tol)//back half
          {
            if (p.X <= XMid || p.X - XMid <= tol)//left half
            {
              if (ChildXLoYHiZHi != null)
              {
                rc = ChildXLoYHiZHi.FindCoincidentWithZTolerance(pt, tol, ztol);
                if (rc != null) return rc;
              }
            }
            if (p.X > XMid || XMid - p.X <= tol)//right half
            {
              if (ChildXHiYHiZHi != null)
                return ChildXHiYHiZHi.FindCoincidentWithZTolerance(pt, tol, ztol);
            }
          }
        }
        return null;
      }
      else return null;
    }
    /// <summary>
    /// Collects the nodes of this subtree whose points lie inside bbox, boundary included. The two
    /// branches below do the same work; the second only adds a check that this branch's box
    /// overlaps the query, so non-overlapping subtrees are skipped.
    /// </summary>
    internal List<TreeNode<TItem, TLocation>> FindNodesInBox(BoundingBox bbox)
    {
      List<TreeNode<TItem, TLocation>> rc = new List<TreeNode<TItem, TLocation>>();
      // Non-strict containment of the query box inside this branch's box, so a query that fits
      // within the branch goes straight to the node checks.
      if (box.Contains(bbox, false))
      {
        foreach (TreeNode<TItem, TLocation> node in nodes)
        {
          Point3d p = node.Location.Location;
          if (bbox.Contains(p, false)) rc.Add(node);
        }
        if (isSubdivided)
        {
          if (ChildXLoYLoZLo != null) rc.AddRange(ChildXLoYLoZLo.FindNodesInBox(bbox));
          if (ChildXHiYLoZLo != null) rc.AddRange(ChildXHiYLoZLo.FindNodesInBox(bbox));
          if (ChildXLoYHiZLo != null) rc.AddRange(ChildXLoYHiZLo.FindNodesInBox(bbox));
          if (ChildXHiYHiZLo != null) rc.AddRange(ChildXHiYHiZLo.FindNodesInBox(bbox));
          if (ChildXLoYLoZHi != null) rc.AddRange(ChildXLoYLoZHi.FindNodesInBox(bbox));
          if (ChildXHiYLoZHi != null) rc.AddRange(ChildXHiYLoZHi.FindNodesInBox(bbox));
          if (ChildXLoYHiZHi != null) rc.AddRange(ChildXLoYHiZHi.FindNodesInBox(bbox));
          if (ChildXHiYHiZHi != null) rc.AddRange(ChildXHiYHiZHi.FindNodesInBox(bbox));
        }
      }
      else
      {
        // An invalid intersection means the two boxes do not overlap, and the subtree contributes
        // nothing.
        BoundingBox inter = BoundingBox.Intersection(box, bbox);
        if (inter.IsValid)
        {
          foreach (TreeNode<TItem, TLocation> node in nodes)
          {
            Point3d p = node.Location.Location;
            if (bbox.Contains(p, false)) rc.Add(node);
          }
          if (isSubdivided)
          {
            if (ChildXLoYLoZLo != null) rc.AddRange(ChildXLoYLoZLo.FindNodesInBox(bbox));
            if (ChildXHiYLoZLo != null) rc.AddRange(ChildXHiYLoZLo.FindNodesInBox(bbox));
            if (ChildXLoYHiZLo != null) rc.AddRange(ChildXLoYHiZLo.FindNodesInBox(bbox));
            if (ChildXHiYHiZLo != null) rc.AddRange(ChildXHiYHiZLo.FindNodesInBox(bbox));
            if (ChildXLoYLoZHi != null) rc.AddRange(ChildXLoYLoZHi.FindNodesInBox(bbox));
            if (ChildXHiYLoZHi != null) rc.AddRange(ChildXHiYLoZHi.FindNodesInBox(bbox));
            if (ChildXLoYHiZHi != null) rc.AddRange(ChildXLoYHiZHi.FindNodesInBox(bbox));
            if (ChildXHiYHiZHi != null) rc.AddRange(ChildXHiYHiZHi.FindNodesInBox(bbox));
          }
        }
      }
      return rc;
    }
    /// <summary>
    /// True when either end of the line lies in this branch's box, boundary included, or when
    /// RhinoCommon's line-box intersection within tol reports a hit.
    /// </summary>
    public bool LineIntersects(Line line, double tol)
    {
      // The endpoint checks return before the intersection call is made.
      if (box.Contains(line.From, false)) return true;
      if (box.Contains(line.To, false)) return true;
      Interval inter = Interval.Unset;
      bool intersect = Rhino.Geometry.Intersect.Intersection.LineBox(line, box, tol, out inter);
      if (intersect) return true;
      return false;
    }
  }
}
