/*
 * Keeps a growable octree of integer node ids, placed by their coordinates, so that a point can be
 * matched to an existing id within a tolerance. SpatialIndex owns the root cell. It builds that
 * cell lazily around the first inserted point and grows it outward by doubling whenever a point
 * falls outside. OctreeNode does the recursive splitting, lookup and removal. Leaf cells store
 * only ids and read coordinates back through the index's Model, from Nodes or SupportNodes
 * depending on UsePrimaryNodes, so the model must hold every stored id. LastNode is shared state:
 * a leaf that accepts a new id records itself there, and the next Insert or Find tries that cell
 * before descending from the root.
 */
using System;
using System.Collections.Generic;
using ZenviNia.Structure;
using Rhino.Geometry;

/// <summary>
/// Front end of the point index. The settings read by every cell (Tolerance, CellSize,
/// cubeCapacity, Model, UsePrimaryNodes) live here, and each OctreeNode keeps a reference back to
/// this object.
/// </summary>
internal class SpatialIndex
{
    /// <summary>
    /// Used by Remove and for choosing the growth direction in Insert. Insert and Find use the tol
    /// or epsilon passed to them instead.
    /// </summary>
    internal double Tolerance;
    /// <summary>
    /// Null until the first Insert. Each growth pass in Insert replaces it with a larger enclosing
    /// cell, and the old root becomes one of that cell's children.
    /// </summary>
    protected OctreeNode Root;
    /// <summary>
    /// Half the edge of the first root cube, so the first point gets a cube of side 100 centred on
    /// it.
    /// </summary>
    internal double CellSize = 50;
    /// <summary>
    /// Leaf size at which a split is tried. A leaf can exceed it when all its points lie within
    /// tolerance of a new one, or once its depth has been exceeded.
    /// </summary>
    internal int cubeCapacity = 20;
    /// <summary>
    /// Source of coordinates for ids stored in leaves. Leaf ids index Model.Nodes or
    /// Model.SupportNodes directly.
    /// </summary>
    internal StructureIndex Model = null;
    internal bool UsePrimaryNodes = true;
    /// <summary>
    /// Leaf that most recently accepted a new id. Insert and Find try it first before descending
    /// from Root.
    /// </summary>
    internal OctreeNode LastNode = null;

    /// <summary>
    /// A function for creating an empty octree.
    /// </summary>
    public SpatialIndex(StructureIndex model, bool usePrimaryNodes)
    {
        // Default tolerance. The three-argument constructor overwrites it after this constructor
        // has run.
        Tolerance = 0.001;
        Model = model;
        UsePrimaryNodes = usePrimaryNodes;
    }

    /// <summary>
    /// A function for creating an empty octree with a specified tolerance.
    /// </summary>
    public SpatialIndex(StructureIndex model, bool usePrimaryNodes, double epsilon) : this(model, usePrimaryNodes)
    {
        Tolerance = epsilon;
    }
    /// <summary>
    /// Returns the id of a stored point strictly closer than epsilon to location, or 0 when there
    /// is none or the tree is empty, so 0 is the not-found value. The cached LastNode is tried
    /// first, and only a positive hit there ends the search; otherwise the whole tree is searched
    /// from Root.
    /// </summary>
    internal int Find(Rhino.Geometry.Point3d location, double epsilon)
    {
        double x = location.X, y = location.Y, z = location.Z;

        if (Root == null)
            return 0;

        if (LastNode != null)
            if (LastNode.IsWithin(x, y, z, epsilon))
            {
                int pn = LastNode.FindNodeIdAt(x, y, z, epsilon);
                if (pn > 0) return pn;
            }
        return Root.FindNodeIdAt(x, y, z, epsilon);
    }

    /// <summary>
    /// Adds the node's ID at its Coordinates. It tries, in order, the first-root case, the cached
    /// LastNode, the current root, and finally growing the root until the point fits. tol widens
    /// every containment test and is passed on to the leaf closeness test in OctreeNode.Add.
    /// </summary>
    internal void Insert(StructNode inn, double tol)
    {
        Rhino.Geometry.Point3d pt = inn.Coordinates;
        double x = pt.X;
        double y = pt.Y;
        double z = pt.Z;
        if (Root == null)
        {

            // Example: a first point (10, 0, 0) with CellSize 50 gives a root spanning x -40..60,
            // y -50..50 and z -50..50.
            double minx = x - CellSize;
            double maxx = x + CellSize;

            double miny = y - CellSize;
            double maxy = y + CellSize;

            double minz = z - CellSize;
            double maxz = z + CellSize;

            Root = new OctreeNode(minx, maxx, miny, maxy, minz, maxz, this);
            Root.Add(inn.ID, x, y, z, tol);
            return;
        }

        //if there is a previous node,check if it still holds the item
        if (LastNode != null && LastNode.IsWithin(x, y, z, tol))
        {
            // LastNode may have been split since it was cached; Add then routes the id down into
            // its children.
            LastNode.Add(inn.ID, x, y, z, tol);
            return;
        }

        if (Root.IsWithin(x, y, z, tol))
        {
            Root.Add(inn.ID, x, y, z, tol);
            return;
        }

        //if it doesn't fit expand the root
        while (Root.IsWithin(x, y, z, tol) == false)
        {
            //make space for a new box - same size as root
            double space = Root.MaxX - Root.MinX;

            // Z is tested first. A point below MinZ, or within Tolerance above it, grows the cube
            // downward on z.
            if (z <= Root.MinZ || (z - Root.MinZ) <= Tolerance)
            {
                //panel below
                if (y <= Root.MinY || (y - Root.MinY) <= Tolerance)
                {
                    //panel below front
                    if (x <= Root.MinX || (x - Root.MinX) <= Tolerance)
                    {
                        //make a new cube on lower left front
                        //the current cube will be on the upper right back
                        OctreeNode newRoot = new OctreeNode(Root.MinX - space, Root.MaxX,
                                                       Root.MinY - space, Root.MaxY,
                                                       Root.MinZ - space, Root.MaxZ, this);
                        // The new midpoint on each axis equals the old root's inner edge, so the
                        // old root fills exactly the high-x, high-y, high-z octant; child names
                        // read x, y, z in that order.
                        newRoot.HighHighHighChild = Root;
                        // Marked as split so that Add and FindNodeIdAt descend instead of treating
                        // the new root as a leaf. Its other seven children are created by Add on
                        // demand.
                        newRoot.IsSubdivided = true;
                        Root = newRoot;
                    }
                    else
                    {
                        //make a new cube on lower right front;
                        OctreeNode newRoot = new OctreeNode(Root.MinX, Root.MaxX + space,
                                                       Root.MinY - space, Root.MaxY,
                                                       Root.MinZ - space, Root.MaxZ, this);
                        // Grown toward -y and -z but +x, so the old root lands in the low-x,
                        // high-y, high-z octant.
                        newRoot.LowHighHighChild = Root;
                        newRoot.IsSubdivided = true;
                        Root = newRoot;
                    }
                }
                else
                {
                    //panel below back
                    if (x <= Root.MinX || (x - Root.MinX) <= Tolerance)
                    {
                        //make new cube on lower left back
                        OctreeNode newRoot = new OctreeNode(Root.MinX - space, Root.MaxX,
                                                       Root.MinY, Root.MaxY + space,
                                                       Root.MinZ - space, Root.MaxZ, this);
                        newRoot.HighLowHighChild = Root;
                        newRoot.IsSubdivided = true;
                        Root = newRoot;
                    }
                    else
                    {
                        //make new cube on lower right back
                        OctreeNode newRoot = new OctreeNode(Root.MinX, Root.MaxX + space,
                                                       Root.MinY, Root.MaxY + space,
                                                       Root.MinZ - space, Root.MaxZ, this);
                        newRoot.LowLowHighChild = Root;
                        newRoot.IsSubdivided = true;
                        Root = newRoot;
                    }
                }
            }
            else if (z > Root.MaxZ)
            {
                //panel above
                if (y <= Root.MinY || (y - Root.MinY) <= Tolerance)
                {
                    //panel above front
                    if (x <= Root.MinX || (x - Root.MinX) <= Tolerance)
                    {
                        //make new cube on upper left front
                        OctreeNode newRoot = new OctreeNode(Root.MinX - space, Root.MaxX,
                                                       Root.MinY - space, Root.MaxY,
                                                       Root.MinZ, Root.MaxZ + space, this);
                        newRoot.HighHighLowChild = Root;
                        newRoot.IsSubdivided = true;
                        Root = newRoot;
                    }
                    else
                    {
                        //make new cube on upper right front
                        OctreeNode newRoot = new OctreeNode(Root.MinX, Root.MaxX + space,
                                                       Root.MinY - space, Root.MaxY,
                                                       Root.MinZ, Root.MaxZ + space, this);
                        newRoot.LowHighLowChild = Root;
                        newRoot.IsSubdivided = true;
                        Root = newRoot;
                    }
                }
                else
                {
                    //panel above back
                    if (x <= Root.MinX || (x - Root.MinX) <= Tolerance)
                    {
                        //make new cube on upper left back
                        OctreeNode newRoot = new OctreeNode(Root.MinX - space, Root.MaxX,
                                                       Root.MinY, Root.MaxY + space,
                                                       Root.MinZ, Root.MaxZ + space, this);
                        newRoot.HighLowLowChild = Root;
                        newRoot.IsSubdivided = true;
                        Root = newRoot;
                    }
                    else
                    {
                        //make new cube on upper right back
                        OctreeNode newRoot = new OctreeNode(Root.MinX, Root.MaxX + space,
                                                       Root.MinY, Root.MaxY + space,
                                                       Root.MinZ, Root.MaxZ + space, this);
                        newRoot.LowLowLowChild = Root;
                        newRoot.IsSubdivided = true;
                        Root = newRoot;
                    }
                }
            }
            else if (y <= Root.MinY || (y - Root.MinY) <= Tolerance)
            {
                //panel 3 front
                if (x <= Root.MinX || (x - Root.MinX) <= Tolerance)
                {
                    //make new cube on left front
                    OctreeNode newRoot = new OctreeNode(Root.MinX - space, Root.MaxX,
                                                Root.MinY - space, Root.MaxY,
                                                Root.MinZ, Root.MaxZ + space, this);
                    newRoot.HighHighLowChild = Root;
                    newRoot.IsSubdivided = true;
                    Root = newRoot;
                }
                else
                {
                    //make new cube on right front
                    OctreeNode newRoot = new OctreeNode(Root.MinX, Root.MaxX + space,
                                                Root.MinY - space, Root.MaxY,
                                                Root.MinZ, Root.MaxZ + space, this);
                    newRoot.LowHighLowChild = Root;
                    newRoot.IsSubdivided = true;
                    Root = newRoot;
                }
            }
            else if (y > Root.MaxY)
            {
                //panel 3 back
                if (x <= Root.MinX || (x - Root.MinX) <= Tolerance)
                {
                    //make new cube on left back
                    OctreeNode newRoot = new OctreeNode(Root.MinX - space, Root.MaxX,
                                                Root.MinY, Root.MaxY + space,
                                                Root.MinZ, Root.MaxZ + space, this);
                    newRoot.HighLowLowChild = Root;
                    newRoot.IsSubdivided = true;
                    Root = newRoot;
                }
                else
                {
                    //make new cube on right back
                    OctreeNode newRoot = new OctreeNode(Root.MinX, Root.MaxX + space,
                                                Root.MinY, Root.MaxY + space,
                                                Root.MinZ, Root.MaxZ + space, this);
                    newRoot.LowLowLowChild = Root;
                    newRoot.IsSubdivided = true;
                    Root = newRoot;
                }
            }
            else if (x <= Root.MinX || (x - Root.MinX) <= Tolerance)
            {
                //make new cube on left
                OctreeNode newRoot = new OctreeNode(Root.MinX - space, Root.MaxX,
                                            Root.MinY, Root.MaxY + space,
                                            Root.MinZ, Root.MaxZ + space, this);
                newRoot.HighLowLowChild = Root;
                newRoot.IsSubdivided = true;
                Root = newRoot;
            }
            else
            {
                //make new cube on right
                OctreeNode nodes = new OctreeNode(Root.MinX, Root.MaxX + space,
                                            Root.MinY, Root.MaxY + space,
                                            Root.MinZ, Root.MaxZ + space, this);
                nodes.LowLowLowChild = Root;
                nodes.IsSubdivided = true;
                Root = nodes;
            }
        }
        // Reached only after at least one growth pass, so the root is already a split cell. Add
        // then routes the id into the matching octant and creates that child if it is absent.
        Root.IsSubdivided = true;
        Root.Add(inn.ID, x, y, z, tol);
    }
    /// <summary>
    /// Removes the node's objectId from the leaf that holds it, using the index's Tolerance to
    /// steer the descent. A point outside the root, or an empty tree, is ignored. LastNode is left
    /// unchanged and empty cells are not pruned.
    /// </summary>
    internal void Remove(StructNode inn)
    {
        Rhino.Geometry.Point3d pt = inn.Coordinates;
        double x = pt.X;
        double y = pt.Y;
        double z = pt.Z;
        bool inside = Root != null && Root.IsWithin(x, y, z, Tolerance);
        if (!inside)
            return;
        Root.Remove(inn.objectId, x, y, z, Tolerance);
    }
}
/// <summary>
/// One cubic cell of the tree. It is either a leaf holding ids in NodeIds or, once IsSubdivided, a
/// parent whose eight optional children split it at the midpoints. Child names give the x, y and z
/// halves in that order, so LowHighLowChild covers MinX..MidX, MidY..MaxY and MinZ..MidZ.
/// </summary>
internal class OctreeNode
{
    /// <summary>
    /// Children stay null until a point lands in their octant, and every lookup checks for null.
    /// </summary>
    internal OctreeNode LowLowLowChild;
    internal OctreeNode HighLowLowChild;
    internal OctreeNode LowHighLowChild;
    internal OctreeNode HighHighLowChild;
    internal OctreeNode LowLowHighChild;
    internal OctreeNode HighLowHighChild;
    internal OctreeNode LowHighHighChild;
    internal OctreeNode HighHighHighChild;
    internal double MinX;
    internal double MaxX;
    internal double MinY;
    internal double MaxY;
    internal double MinZ;
    internal double MaxZ;
    /// <summary>
    /// Split planes, fixed at construction from the bounds. In Add, a point exactly on a midpoint
    /// belongs to the low half.
    /// </summary>
    internal double MidX;
    internal double MidY;
    internal double MidZ;
    /// <summary>
    /// The owning index, shared by every cell, which supplies the capacity, the model lookup and
    /// the LastNode cache.
    /// </summary>
    private SpatialIndex root;
    public override string ToString()
    {
        // Prints the min, max and mid corners rounded to three decimals, with the groups separated
        // by colons.
        return "Bounds: " + Math.Round(MinX, 3).ToString() + ", " + Math.Round(MinY, 3).ToString() + ", " + Math.Round(MinZ, 3).ToString() + ":" + Math.Round(MaxX, 3).ToString() + ", " + Math.Round(MaxY, 3).ToString() + ", " + Math.Round(MaxZ, 3).ToString() + ":" + Math.Round(MidX, 3).ToString() + ", " + Math.Round(MidY, 3).ToString() + ", " + Math.Round(MidZ, 3).ToString();
    }
    /// <summary>
    /// Ids stored in this cell; they are read only while the cell is a leaf.
    /// </summary>
    protected List<int> NodeIds = new List<int>();
    internal bool IsSubdivided = false;
    /// <summary>
    /// Set when splitting stopped making progress. Such a leaf accepts any number of ids without
    /// splitting again.
    /// </summary>
    internal bool DepthExceeded = false;
    public OctreeNode(double minx, double maxx, double miny, double maxy, double minz, double maxz, SpatialIndex root)
    {
        this.root = root;
        LowLowLowChild = null;
        HighLowLowChild = null;
        LowHighLowChild = null;
        HighHighLowChild = null;
        LowLowHighChild = null;
        HighLowHighChild = null;
        LowHighHighChild = null;
        HighHighHighChild = null;
        MinX = minx;
        MaxX = maxx;
        MinY = miny;
        MaxY = maxy;
        MinZ = minz;
        MaxZ = maxz;
        MidX = (minx + maxx) / 2;
        MidY = (miny + maxy) / 2;
        MidZ = (minz + maxz) / 2;
    }
    /// <summary>
    /// Inside test that lets a point lie up to tol outside any face. Example: with MaxX 50 and tol
    /// 0.001, x 50.0005 is inside and x 50.002 is not.
    /// </summary>
    public bool IsWithin(double x, double y, double z, double tol)
    {
        if (x < MinX && MinX - x > tol) return false;
        if (x > MaxX && x - MaxX > tol) return false;
        if (y < MinY && MinY - y > tol) return false;
        if (y > MaxY && y - MaxY > tol) return false;
        if (z < MinZ && MinZ - z > tol) return false;
        if (z > MaxZ && z - MaxZ > tol) return false;
        return true;
    }
    /// <summary>
    /// A leaf compares each stored point to (x, y, z) by squared distance, strictly below tol
    /// squared, and returns the first match. A parent visits every child whose half, widened by
    /// tol, contains the point. Returns 0 when nothing matches.
    /// </summary>
    internal int FindNodeIdAt(double x, double y, double z, double tol)
    {
        if (!IsSubdivided)
        {
            double tolSquared = tol * tol;
            for (int i = 0; i < NodeIds.Count; i++)
            {
                // Coordinates are read from the model at lookup time, and a null model entry is
                // skipped.
                StructNode node = root.UsePrimaryNodes ? root.Model.Nodes[NodeIds[i]] : root.Model.SupportNodes[NodeIds[i]];
                if (node == null)
                    continue;
                Point3d p = node.Coordinates;
                // The squared distance is built one axis at a time and abandoned once it reaches
                // the limit. Example: tol 0.001 gives a limit of 1e-6; dx = dy = 0.0008 adds
                // 6.4e-7 twice to reach 1.28e-6, so the point is rejected before z is read.
                double dx = x - p.X;
                double distSquared = dx * dx;
                if (distSquared >= tolSquared)
                    continue;
                double dy = y - p.Y;
                distSquared += dy * dy;
                if (distSquared >= tolSquared)
                    continue;
                double dz = z - p.Z;
                distSquared += dz * dz;
                if (distSquared < tolSquared)
                    return NodeIds[i];
            }
            return 0;
        }

        int found;
        // Near a midpoint both flags can be true, because the tol neighbourhood straddles the
        // split, and then both halves are searched.
        bool lowX = x <= MidX || x - MidX <= tol;
        bool highX = x > MidX || MidX - x <= tol;
        bool lowY = y <= MidY || y - MidY <= tol;
        bool highY = y > MidY || MidY - y <= tol;
        if (z <= MidZ || z - MidZ <= tol)
        {
            if (lowY)
            {
                if (lowX && LowLowLowChild != null)
                {
                    found = LowLowLowChild.FindNodeIdAt(x, y, z, tol);
                    // Only a positive id ends the search; a 0 from one child moves on to the next
                    // candidate.
                    if (found > 0) return found;
                }
                if (highX && HighLowLowChild != null)
                {
                    found = HighLowLowChild.FindNodeIdAt(x, y, z, tol);
                    if (found > 0) return found;
                }
            }
            if (highY)
            {
                if (lowX && LowHighLowChild != null)
                {
                    found = LowHighLowChild.FindNodeIdAt(x, y, z, tol);
                    if (found > 0) return found;
                }
                if (highX && HighHighLowChild != null)
                {
                    found = HighHighLowChild.FindNodeIdAt(x, y, z, tol);
                    if (found > 0) return found;
                }
            }
        }
        // Not an else: a z within tol of MidZ searches both the low-z and the high-z children.
        if (z > MidZ || MidZ - z <= tol)
        {
            if (lowY)
            {
                if (lowX && LowLowHighChild != null)
                {
                    found = LowLowHighChild.FindNodeIdAt(x, y, z, tol);
                    if (found > 0) return found;
                }
                if (highX && HighLowHighChild != null)
                {
                    found = HighLowHighChild.FindNodeIdAt(x, y, z, tol);
                    if (found > 0) return found;
                }
            }
            if (highY)
            {
                if (lowX && LowHighHighChild != null)
                {
                    found = LowHighHighChild.FindNodeIdAt(x, y, z, tol);
                    if (found > 0) return found;
                }
                if (highX && HighHighHighChild != null)
                    return HighHighHighChild.FindNodeIdAt(x, y, z, tol);
            }
        }
        return 0;
    }
    /// <summary>
    /// A parent routes the id by strict comparison with the midpoints and creates the child on
    /// first use. A leaf ignores an id it already holds. Otherwise it stores the id, or, when full,
    /// either keeps the id anyway or splits itself. tol decides whether a full leaf's points are
    /// indistinguishable from the new one.
    /// </summary>
    public void Add(int item, double x, double y, double z, double tol)
    {
        if (IsSubdivided)
        {
            // A point on a midpoint goes to the low child; no tolerance is applied when routing
            // here.
            if (z <= MidZ)
            {
                if (y <= MidY)
                {
                    if (x <= MidX)
                    {
                        // Each child takes exactly its half of this cell's bounds on every axis.
                        if (LowLowLowChild == null) LowLowLowChild = new OctreeNode(MinX, MidX, MinY, MidY, MinZ, MidZ, root);
                        LowLowLowChild.Add(item, x, y, z, tol);
                    }
                    else
                    {
                        if (HighLowLowChild == null) HighLowLowChild = new OctreeNode(MidX, MaxX, MinY, MidY, MinZ, MidZ, root);
                        HighLowLowChild.Add(item, x, y, z, tol);
                    }
                }
                else
                {
                    if (x <= MidX)
                    {
                        if (LowHighLowChild == null) LowHighLowChild = new OctreeNode(MinX, MidX, MidY, MaxY, MinZ, MidZ, root);
                        LowHighLowChild.Add(item, x, y, z, tol);
                    }
                    else
                    {
                        if (HighHighLowChild == null) HighHighLowChild = new OctreeNode(MidX, MaxX, MidY, MaxY, MinZ, MidZ, root);
                        HighHighLowChild.Add(item, x, y, z, tol);
                    }
                }
            }
            else
            {
                if (y <= MidY)
                {
                    if (x <= MidX)
                    {
                        if (LowLowHighChild == null) LowLowHighChild = new OctreeNode(MinX, MidX, MinY, MidY, MidZ, MaxZ, root);
                        LowLowHighChild.Add(item, x, y, z, tol);
                    }
                    else
                    {
                        if (HighLowHighChild == null) HighLowHighChild = new OctreeNode(MidX, MaxX, MinY, MidY, MidZ, MaxZ, root);
                        HighLowHighChild.Add(item, x, y, z, tol);
                    }
                }
                else
                {
                    if (x <= MidX)
                    {
                        if (LowHighHighChild == null) LowHighHighChild = new OctreeNode(MinX, MidX, MidY, MaxY, MidZ, MaxZ, root);
                        LowHighHighChild.Add(item, x, y, z, tol);
                    }
                    else
                    {
                        if (HighHighHighChild == null) HighHighHighChild = new OctreeNode(MidX, MaxX, MidY, MaxY, MidZ, MaxZ, root);
                        HighHighHighChild.Add(item, x, y, z, tol);
                    }
                }
            }
        }
        else if (!NodeIds.Contains(item))
        {
            // Recorded before any split, so after a rebuild LastNode is a parent cell, which
            // Insert and Find handle by descending.
            root.LastNode = this;
            // A leaf whose depth was exceeded grows without limit.
            if (NodeIds.Count < root.cubeCapacity || DepthExceeded)
            {
                NodeIds.Add(item);
            }
            else
            {
                //take the new position and test all items in this list
                List<StructNode> nodetemp = new List<StructNode>(NodeIds.Count + 1);
                // Turns false at the first stored point farther than tol from the new one; after
                // that the remaining points are only collected.
                bool allclose = true;
                Point3d ptpt = new Point3d(x, y, z);

                if (root.UsePrimaryNodes)
                {
                    foreach (int i in NodeIds)
                    {
                        // Each stored id's model entry supplies the coordinates for both the
                        // closeness test and the rebuild.
                        StructNode sn = root.Model.Nodes[i];
                        if (allclose == true)
                        {
                            if (sn.Coordinates.DistanceTo(ptpt) > tol)
                                allclose = false;
                        }
                        nodetemp.Add(sn);
                    }

                }
                else
                {
                    foreach (int i in NodeIds)
                    {
                        StructNode sn = root.Model.SupportNodes[i];
                        if (allclose == true)
                        {
                            if (sn.Coordinates.DistanceTo(ptpt) > tol)
                                allclose = false;
                        }
                        nodetemp.Add(sn);
                    }

                }
                //if they are all close
                if (allclose)
                {
                    // Every stored point lies within tol of the new one, so splitting could not
                    // separate them, and the leaf is allowed to exceed cubeCapacity.
                    NodeIds.Add(item);
                }
                else
                {
                    // The new id's position comes from the arguments rather than the model,
                    // wrapped in a temporary StructNode for the split.
                    StructNode newnode = new StructNode(item, new Point3d(x, y, z));
                    nodetemp.Add(newnode);
                    // The list holds at least cubeCapacity + 1 points and the first subdivide pass
                    // sees count 1, so this cell always becomes a parent here.
                    Rebuild(nodetemp, tol);
                    // Drops the leaf's old ids, which are stale because every point has been
                    // copied into the new children.
                    NodeIds.Clear();
                }
            }
        }
    }
    /// <summary>
    /// Descends into every child whose half, widened by tol, contains the point, and removes the id
    /// from the first leaf that holds it; returns whether anything was removed. At the leaf only
    /// the id matters, and the coordinates only choose where to look.
    /// </summary>
    public bool Remove(int item, double x, double y, double z, double tol)
    {
        if (!IsSubdivided)
        {
            if (NodeIds.Contains(item))
            {
                NodeIds.Remove(item);
                return true;
            }
            return false;
        }

        // Searching both sides near a midpoint also reaches ids that subdivide placed on the low
        // side by tolerance.
        if (z <= MidZ || z - MidZ <= tol)
        {
            if (y <= MidY || y - MidY <= tol)
            {
                if (x <= MidX || x - MidX <= tol)
                {
                    if (LowLowLowChild != null && LowLowLowChild.Remove(item, x, y, z, tol)) return true;
                }
                if (x > MidX || MidX - x <= tol)
                {
                    if (HighLowLowChild != null && HighLowLowChild.Remove(item, x, y, z, tol)) return true;
                }
            }
            if (y > MidY || y - MidY <= tol)
            {
                if (x <= MidX || x - MidX <= tol)
                {
                    if (LowHighLowChild != null && LowHighLowChild.Remove(item, x, y, z, tol)) return true;
                }
                if (x > MidX || MidX - x <= tol)
                {
                    if (HighHighLowChild != null && HighHighLowChild.Remove(item, x, y, z, tol)) return true;
                }
            }
        }
        if (z > MidZ || MidZ - z <= tol)
        {
            if (y <= MidY || y - MidY <= tol)
            {
                if (x <= MidX || x - MidX <= tol)
                {
                    if (LowLowHighChild != null && LowLowHighChild.Remove(item, x, y, z, tol)) return true;
                }
                if (x > MidX || MidX - x <= tol)
                {
                    if (HighLowHighChild != null && HighLowHighChild.Remove(item, x, y, z, tol)) return true;
                }
            }
            if (y > MidY || MidY - y <= tol)
            {
                if (x <= MidX || x - MidX <= tol)
                {
                    if (LowHighHighChild != null && LowHighHighChild.Remove(item, x, y, z, tol)) return true;
                }
                if (x > MidX || MidX - x <= tol)
                {
                    // Last candidate, so its result is returned directly.
                    if (HighHighHighChild != null) return HighHighHighChild.Remove(item, x, y, z, tol);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Redistributes locList into this cell and starts the no-progress counter fresh by passing the
    /// list's own count as the previous count.
    /// </summary>
    public void Rebuild(List<StructNode> locList, double tol)
    {
        subdivide(locList, tol, locList.Count, 0);
    }

    /// <summary>
    /// Recursive split. A list smaller than cubeCapacity becomes this leaf's ids. Otherwise the
    /// points are sorted into eight octant lists, and each non-empty list goes to a new child along
    /// with the counters.
    /// </summary>
    private void subdivide(List<StructNode> locList, double tol, int lastLocCount, int count)
    {
        //check if the list count is the same as last iteration before, if so up count
        //this is done to catch when many points are in the same bounds, causing
        //the list count to always remain the same - as bounds becomes smaller and smaller
        //the likelyhood of 1 floating point differance breaking this loops becomes possible
        //so this count:lastloc check caps a maximum bounds beyound which items are
        //considered overlapping.
        if (locList.Count == lastLocCount)
        {
            // Example with cubeCapacity 20 and 25 coincident points: Rebuild's call reaches count
            // 1, and each child level that receives all 25 adds one. The tenth level below reaches
            // 11 and stores all 25 as a depth-exceeded leaf.
            count += 1;
        }
        else
        {
            // Any shrink resets the counter, so only consecutive levels without progress are
            // counted.
            lastLocCount = locList.Count;
            count = 0;
        }

        //if the incoming list hasn't reduced count after 10 iters 
        //this is done to catch 'overlap' scenarios - which can happen with large point clouds and 
        //tiny tolerances
        if (count > 10)
        {
            // IsSubdivided stays false, so this cell remains a leaf that Add fills past capacity.
            DepthExceeded = true;
            for (int i = 0; i < locList.Count; i++)
            {
                NodeIds.Add(locList[i].objectId);
            }
        }
        else
        {
            // Discards any existing children; the new layout is built only from locList.
            LowLowLowChild = null;
            HighLowLowChild = null;
            LowHighLowChild = null;
            HighHighLowChild = null;
            LowLowHighChild = null;
            HighLowHighChild = null;
            LowHighHighChild = null;
            HighHighHighChild = null;

            // A list smaller than capacity keeps the cell a leaf; a list of exactly cubeCapacity
            // items is still split.
            if (locList.Count < root.cubeCapacity)
            {
                for (int i = 0; i < locList.Count; i++)
                {
                    NodeIds.Add(locList[i].objectId);
                }
            }
            else
            {
                IsSubdivided = true;
                List<StructNode> l1 = new List<StructNode>();
                List<StructNode> l2 = new List<StructNode>();
                List<StructNode> l3 = new List<StructNode>();
                List<StructNode> l4 = new List<StructNode>();
                List<StructNode> l5 = new List<StructNode>();
                List<StructNode> l6 = new List<StructNode>();
                List<StructNode> l7 = new List<StructNode>();
                List<StructNode> l8 = new List<StructNode>();

                for (int i = 0; i < locList.Count; i++)
                {
                    StructNode info = locList[i];
                    Point3d p = info.Coordinates;
                    double x = p.X;
                    double y = p.Y;
                    double z = p.Z;
                    //sort into lists
                    if (z <= MidZ || (z - MidZ) <= tol)
                    {
                        if (y <= MidY || (y - MidY) <= tol)
                        {
                            if (x <= MidX || (x - MidX) <= tol)
                                l1.Add(locList[i]);
                            else
                                l2.Add(locList[i]);
                        }
                        else
                        {
                            if (x <= MidX || (x - MidX) <= tol)
                                l3.Add(locList[i]);
                            else
                                l4.Add(locList[i]);
                        }
                    }
                    else
                    {
                        if (y <= MidY || (y - MidY) <= tol)
                        {
                            if (x <= MidX || (x - MidX) <= tol)
                                l5.Add(locList[i]);
                            else
                                l6.Add(locList[i]);
                        }
                        else
                        {
                            if (x <= MidX || (x - MidX) <= tol)
                                l7.Add(locList[i]);
                            else
                                l8.Add(locList[i]);
                        }
                    }
                }

                //new nodes and iterate
                if (l1.Count > 0)
                {
                    // Only non-empty octants get a child, and each child receives this level's
                    // lastLocCount and count so the progress check spans levels.
                    LowLowLowChild = new OctreeNode(MinX, MidX, MinY, MidY, MinZ, MidZ, root);
                    LowLowLowChild.subdivide(l1, tol, lastLocCount, count);
                }

                if (l2.Count > 0)
                {
                    HighLowLowChild = new OctreeNode(MidX, MaxX, MinY, MidY, MinZ, MidZ, root);
                    HighLowLowChild.subdivide(l2, tol, lastLocCount, count);
                }

                if (l3.Count > 0)
                {
                    LowHighLowChild = new OctreeNode(MinX, MidX, MidY, MaxY, MinZ, MidZ, root);
                    LowHighLowChild.subdivide(l3, tol, lastLocCount, count);
                }

                if (l4.Count > 0)
                {
                    HighHighLowChild = new OctreeNode(MidX, MaxX, MidY, MaxY, MinZ, MidZ, root);
                    HighHighLowChild.subdivide(l4, tol, lastLocCount, count);
                }

                if (l5.Count > 0)
                {
                    LowLowHighChild = new OctreeNode(MinX, MidX, MinY, MidY, MidZ, MaxZ, root);
                    LowLowHighChild.subdivide(l5, tol, lastLocCount, count);
                }

                if (l6.Count > 0)
                {
                    HighLowHighChild = new OctreeNode(MidX, MaxX, MinY, MidY, MidZ, MaxZ, root);
                    HighLowHighChild.subdivide(l6, tol, lastLocCount, count);
                }

                if (l7.Count > 0)
                {
                    LowHighHighChild = new OctreeNode(MinX, MidX, MidY, MaxY, MidZ, MaxZ, root);
                    LowHighHighChild.subdivide(l7, tol, lastLocCount, count);
                }

                if (l8.Count > 0)
                {
                    HighHighHighChild = new OctreeNode(MidX, MaxX, MidY, MaxY, MidZ, MaxZ, root);
                    HighHighHighChild.subdivide(l8, tol, lastLocCount, count);
                }
            }
        }
    }
    /// <summary>
    /// Square root of SquaredDistanceToPoint.
    /// </summary>
    public double DistanceToPoint(double x, double y, double z)
    {
        return Math.Sqrt(SquaredDistanceToPoint(x, y, z));
    }
    /// <summary>
    /// Squared distance from the point to the cell corner farthest from it. On each axis it
    /// measures to the face on the far side of the midpoint, or half the width when the point sits
    /// on the midpoint. Example: a cell of 0..10 on every axis and the point (2, 5, 5) give 8² + 5²
    /// + 5² = 114.
    /// </summary>
    public double SquaredDistanceToPoint(double x, double y, double z)
    {
        double dnx = MidX - MinX;
        if (x < MidX) dnx = MaxX - x;
        else if (x > MidX) dnx = x - MinX;

        double dny = MidY - MinY;
        if (y < MidY) dny = MaxY - y;
        else if (y > MidY) dny = y - MinY;

        double dnz = MidZ - MinZ;
        if (z < MidZ) dnz = MaxZ - z;
        else if (z > MidZ) dnz = z - MinZ;

        return dnx * dnx + dny * dny + dnz * dnz;
    }
    /// <summary>
    /// Square root of SquaredDistanceToBounds.
    /// </summary>
    public double DistanceToBounds(double x, double y, double z)
    {
        return Math.Sqrt(SquaredDistanceToBounds(x, y, z));
    }
    /// <summary>
    /// Squared distance from the point to the nearest point of the cell, and zero when the point is
    /// inside; each axis contributes only its overshoot. Example: a cell of 0..10 and the point
    /// (13, -4, 5) give 9 + 16 + 0 = 25, a distance of 5.
    /// </summary>
    public double SquaredDistanceToBounds(double x, double y, double z)
    {
        double dnx = 0;
        if (x < MinX) dnx = MinX - x;
        else if (x > MaxX) dnx = x - MaxX;

        double dny = 0;
        if (y < MinY) dny = MinY - y;
        else if (y > MaxY) dny = y - MaxY;

        double dnz = 0;
        if (z < MinZ) dnz = MinZ - z;
        else if (z > MaxZ) dnz = z - MaxZ;

        return dnx * dnx + dny * dny + dnz * dnz;
    }
}
