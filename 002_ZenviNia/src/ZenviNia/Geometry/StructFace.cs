/*
 * Indexes structural nodes or points by position in an adaptive octree, so that a point can be
 * matched to an already stored ID within a coincidence tolerance; a small holder pairing a mesh
 * face with a plane sits beside it. StructOctTree owns the root cell. It grows the root outward by
 * doubling when an inserted point falls outside it, and it remembers the bucket that last took an
 * ID so the next Insert or Find can start there. Each StructOcTreeLeaf either routes to up to
 * eight child octants (mLeaves true) or holds a bucket of IDs in mNodes. IDs are turned back into
 * coordinates through the owner's database, in mArrNodes or mArrPoints depending on mNode. A
 * bucket splits once a new ID would exceed the group size, and Find and Remove search every octant
 * within tolerance of a midpoint, so points filed on either side of a split plane are still
 * reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using System.Xml.Serialization;

namespace ZenviNia.Geometry
{
    /// <summary>
    /// The <c>MeshFaceAggregate</c> class is an object used to store an associated <see cref="MeshFace"/> and <see cref="Plane"/>.
    /// </summary>
    [Serializable]
    internal class MeshFaceAggregate
    {
        /// <summary>
        /// Both fields start as the Unset values of their types; the constructor overwrites them
        /// with the face and plane as given, without checking them.
        /// </summary>
        internal MeshFace mMeshFace = MeshFace.Unset;
        internal Plane mPlane = Plane.Unset;
        internal MeshFaceAggregate(MeshFace meshFace, Plane plane) { mMeshFace = meshFace; mPlane = plane; }
    }

/// <summary>
/// Entry point of the octree: holds the root cell and the shared settings (tolerance, first cube
/// size, bucket size, database) that every StructOcTreeLeaf reads through its owner reference.
/// Callers add nodes with Insert, look up an ID near a point with Find, and drop an ID with Remove.
/// Find returns 0 when nothing is stored within tolerance, so a match is any positive ID.
/// </summary>
internal class StructOctTree
{
    /// <summary>
    /// Used to choose the growth direction of the root and as the search tolerance in Remove; it is
    /// 0.001 unless the three-argument constructor supplies another value. Insert and Find use the
    /// tolerance passed to them instead.
    /// </summary>
    internal double mTol;
    /// <summary>
    /// Null until the first Insert; while it is null Find returns 0 and Remove does nothing.
    /// </summary>
    protected StructOcTreeLeaf mRoot;
    /// <summary>
    /// Half the edge of the first root cube, which is centred on the first inserted point. A first
    /// point at (10,0,0) therefore gives an x range of -40 to 60 and a cube 100 units wide.
    /// </summary>
    internal double mInitHalfWidth = 50; //meters
    /// <summary>
    /// Bucket capacity: a bucket already holding this many IDs splits into octants on the next new
    /// ID, unless its points are all within tolerance of the new one or it carries
    /// mPreventOverflow.
    /// </summary>
    internal int mGroupSize = 20;
    /// <summary>
    /// Database whose arrays are indexed by the stored IDs. Leaves read coordinates from it during
    /// Find and when splitting, so it must hold an entry for every inserted ID.
    /// </summary>
    internal ZenviNia.Structure.StructuralDatabase mStrMod = null;
    /// <summary>
    /// Selects which database array the IDs index: mArrNodes when true, mArrPoints when false.
    /// </summary>
    internal bool mNode = true;
    /// <summary>
    /// Bucket cell that most recently accepted a new ID; Insert and Find try it before descending
    /// from the root. After that cell splits it becomes a routing cell, so inserts through it still
    /// reach the right octant.
    /// </summary>
    internal StructOcTreeLeaf mLast = null;

    /// <summary>
    /// Sets the default tolerance of 0.001; the three-argument overload runs this first and then
    /// replaces the tolerance.
    /// </summary>
    public StructOctTree(ZenviNia.Structure.StructuralDatabase owner, bool node) { mTol = 0.001; mStrMod = owner; mNode = node; }
    public StructOctTree(ZenviNia.Structure.StructuralDatabase owner, bool node, double tol): this(owner, node) { mTol = tol; }

    internal int Find(Point3d pt, double coincidentTolerance)
    {
        double x = pt.X;
        double y = pt.Y;
        double z = pt.Z;

        if (mRoot == null) return 0;

        // The cached cell is searched only when its box covers the point within tolerance. A 0
        // from it is not final: the full search from the root still runs, because a match may sit
        // in a neighbouring cell.
        if (mLast!=null)
            if(mLast.Contains(x, y, z, coincidentTolerance))
            {
                int result = mLast.Find(x, y, z, coincidentTolerance);
                if (result > 0)
                    return result;
            }
        return mRoot.Find(x,y, z, coincidentTolerance);
    }
    /// <summary>
    /// Adds the node's ID at its point. The ID is later resolved through mStrMod, so the database
    /// must already hold the node under that ID. A bucket that already lists the ID ignores it.
    /// </summary>
    internal void Insert(ZenviNia.Structure.StructNode node, double coincidentTolerance) // build the oct-tree
    {
        Point3d pt = node.mPoint;
        double x = pt.X;
        double y = pt.Y;
        double z = pt.Z;

        // First insert: the root becomes a cube of edge 2 * mInitHalfWidth centred on the point.
        if (mRoot == null)
        {
            double X0 = x - mInitHalfWidth;
            double X1 = x + mInitHalfWidth;

            double Y0 = y - mInitHalfWidth;
            double Y1 = y + mInitHalfWidth;

            double Z0 = z - mInitHalfWidth;
            double Z1 = z + mInitHalfWidth;

            mRoot = new StructOcTreeLeaf(X0, X1, Y0, Y1, Z0, Z1, this );
            mRoot.Insert(node.ID , x, y, z, coincidentTolerance);
        }
        else
        {
            // Fast path: the last bucket that took an ID receives this one directly when its box
            // covers the point within tolerance. If that cell has since split, its Insert routes
            // the ID on to its children.
            if (mLast != null && mLast.Contains(x, y, z, coincidentTolerance))
                mLast.Insert(node.ID, x, y, z, coincidentTolerance);
            else if (mRoot.Contains(x, y, z, coincidentTolerance))
                mRoot.Insert(node.ID , x, y, z, coincidentTolerance);
            else
            {
                // Each pass builds a new root twice as wide on every axis, extended towards the
                // point, and hangs the old root in the octant it now occupies; the loop repeats
                // until the point is covered. Example: root [-50,50] on each axis and a point at
                // (120,0,0). Neither z nor y is below, at or within mTol of its lower face, and x
                // is past the upper face. The new root spans [-50,150] on each axis, the old root
                // becomes its low-x, low-y, low-z octant mA, and one pass suffices.
                while (!mRoot.Contains(x, y, z, coincidentTolerance))
                {
                    // Edge length of the current root. All three axes grow by it, so a cubic root
                    // stays cubic.
                    double offset = mRoot.mX1 - mRoot.mX0;

                    // A coordinate below the lower face, or within mTol above it, extends the box
                    // downwards on that axis; otherwise the box extends upwards. The old root
                    // fills the opposite octant: here, with all three axes extended downwards, it
                    // is the high-x, high-y, high-z child mH.
                    if (z <= mRoot.mZ0 || (z - mRoot.mZ0) <= mTol)
                    {
                        if (y <= mRoot.mY0 || (y - mRoot.mY0) <= mTol)
                        {
                            if (x <= mRoot.mX0 || (x - mRoot.mX0) <= mTol)
                            {
                                StructOcTreeLeaf rootNew = new StructOcTreeLeaf(mRoot.mX0 - offset, mRoot.mX1, mRoot.mY0 - offset, mRoot.mY1, mRoot.mZ0 - offset, mRoot.mZ1, this);
                                // Setting mLeaves makes the new root a routing cell. Its other
                                // seven octants stay null until Insert creates them on first use.
                                rootNew.mH = mRoot;
                                rootNew.mLeaves = true;
                                mRoot = rootNew;
                            }
                            else
                            {
                                StructOcTreeLeaf rootNew = new StructOcTreeLeaf(mRoot.mX0, mRoot.mX1 + offset, mRoot.mY0 - offset, mRoot.mY1, mRoot.mZ0 - offset, mRoot.mZ1, this);
                                rootNew.mG = mRoot;
                                rootNew.mLeaves = true;
                                mRoot = rootNew;
                            }
                        }
                        else
                        {
                            if (x <= mRoot.mX0 || (x - mRoot.mX0) <= mTol)
                            {
                                StructOcTreeLeaf rootNew = new StructOcTreeLeaf(mRoot.mX0 - offset, mRoot.mX1, mRoot.mY0, mRoot.mY1 + offset, mRoot.mZ0 - offset, mRoot.mZ1, this);
                                rootNew.mF = mRoot;
                                rootNew.mLeaves = true;
                                mRoot = rootNew;
                            }
                            else
                            {
                                StructOcTreeLeaf rootNew = new StructOcTreeLeaf(mRoot.mX0, mRoot.mX1 + offset, mRoot.mY0, mRoot.mY1 + offset, mRoot.mZ0 - offset, mRoot.mZ1, this);
                                rootNew.mE = mRoot;
                                rootNew.mLeaves = true;
                                mRoot = rootNew;
                            }
                        }
                    }
                    else if (z > mRoot.mZ1)
                    {
                        if (y <= mRoot.mY0 || (y - mRoot.mY0) <= mTol)
                        {
                            if (x <= mRoot.mX0 || (x - mRoot.mX0) <= mTol)
                            {
                                StructOcTreeLeaf rootNew = new StructOcTreeLeaf(mRoot.mX0 - offset, mRoot.mX1, mRoot.mY0 - offset, mRoot.mY1, mRoot.mZ0, mRoot.mZ1 + offset, this);
                                rootNew.mD = mRoot;
                                rootNew.mLeaves = true;
                                mRoot = rootNew;
                            }
                            else
                            {
                                StructOcTreeLeaf rootNew = new StructOcTreeLeaf(mRoot.mX0, mRoot.mX1 + offset, mRoot.mY0 - offset, mRoot.mY1, mRoot.mZ0, mRoot.mZ1 + offset, this);
                                rootNew.mC = mRoot;
                                rootNew.mLeaves = true;
                                mRoot = rootNew;
                            }
                        }
                        else
                        {
                            if (x <= mRoot.mX0 || (x - mRoot.mX0) <= mTol)
                            {
                                StructOcTreeLeaf rootNew = new StructOcTreeLeaf(mRoot.mX0 - offset, mRoot.mX1, mRoot.mY0, mRoot.mY1 + offset, mRoot.mZ0, mRoot.mZ1 + offset, this);
                                rootNew.mB = mRoot;
                                rootNew.mLeaves = true;
                                mRoot = rootNew;
                            }
                            else
                            {
                                StructOcTreeLeaf rootNew = new StructOcTreeLeaf(mRoot.mX0, mRoot.mX1 + offset, mRoot.mY0, mRoot.mY1 + offset, mRoot.mZ0, mRoot.mZ1 + offset, this);
                                rootNew.mA = mRoot;
                                rootNew.mLeaves = true;
                                mRoot = rootNew;
                            }
                        }
                    }
                    else
                    {
                        // With z inside the root's z range, z is still extended upwards, as in the
                        // branch above, while y and x pick the octant.
                        if (y <= mRoot.mY0 || (y - mRoot.mY0) <= mTol)
                        {
                            if (x <= mRoot.mX0 || (x - mRoot.mX0) <= mTol)
                            {
                                StructOcTreeLeaf rootNew = new StructOcTreeLeaf(mRoot.mX0 - offset, mRoot.mX1, mRoot.mY0 - offset, mRoot.mY1, mRoot.mZ0, mRoot.mZ1 + offset, this);
                                rootNew.mD = mRoot;
                                rootNew.mLeaves = true;
                                mRoot = rootNew;
                            }
                            else
                            {
                                StructOcTreeLeaf rootNew = new StructOcTreeLeaf(mRoot.mX0, mRoot.mX1 + offset, mRoot.mY0 - offset, mRoot.mY1, mRoot.mZ0, mRoot.mZ1 + offset, this);
                                rootNew.mC = mRoot;
                                rootNew.mLeaves = true;
                                mRoot = rootNew;
                            }
                        }
                        else if (y > mRoot.mY1)
                        {
                            if (x <= mRoot.mX0 || (x - mRoot.mX0) <= mTol)
                            {
                                StructOcTreeLeaf rootNew = new StructOcTreeLeaf(mRoot.mX0 - offset, mRoot.mX1, mRoot.mY0, mRoot.mY1 + offset, mRoot.mZ0, mRoot.mZ1 + offset, this);
                                rootNew.mB = mRoot;
                                rootNew.mLeaves = true;
                                mRoot = rootNew;
                            }
                            else
                            {
                                StructOcTreeLeaf rootNew = new StructOcTreeLeaf(mRoot.mX0, mRoot.mX1 + offset, mRoot.mY0, mRoot.mY1 + offset, mRoot.mZ0, mRoot.mZ1 + offset, this);
                                rootNew.mA = mRoot;
                                rootNew.mLeaves = true;
                                mRoot = rootNew;
                            }
                        }
                        else
                        {
                            // A y inside the range is treated like a y above the top face.
                            if (x <= mRoot.mX0 || (x - mRoot.mX0) <= mTol)
                            {
                                StructOcTreeLeaf rootNew = new StructOcTreeLeaf(mRoot.mX0 - offset, mRoot.mX1, mRoot.mY0, mRoot.mY1 + offset, mRoot.mZ0, mRoot.mZ1 + offset, this);
                                rootNew.mB = mRoot;
                                rootNew.mLeaves = true;
                                mRoot = rootNew;
                            }
                            else
                            {
                                StructOcTreeLeaf rootNew = new StructOcTreeLeaf(mRoot.mX0, mRoot.mX1 + offset, mRoot.mY0, mRoot.mY1 + offset, mRoot.mZ0, mRoot.mZ1 + offset, this);
                                rootNew.mA = mRoot;
                                rootNew.mLeaves = true;
                                mRoot = rootNew;
                            }
                        }
                    }
                }
                mRoot.mLeaves = true;

                mRoot.Insert(node.ID , x, y, z, coincidentTolerance);
            }
        }
    }
    /// <summary>
    /// Searches with mTol, whatever tolerance was used at insertion. Nothing happens when the point
    /// lies outside the root. Emptied cells are kept, and mLast is left unchanged.
    /// </summary>
    internal void Remove(ZenviNia.Structure.StructNode node)
    {
        Point3d pt = node.mPoint;
        double x = pt.X;
        double y = pt.Y;
        double z = pt.Z;
        if (mRoot != null && mRoot.Contains(x, y, z, mTol))
            mRoot.Remove(node.mID , x, y, z, mTol);
    }
};

/// <summary>
/// One cube of the octree. When mLeaves is false it is a bucket whose mNodes lists IDs; when true
/// it routes to octants split at its midpoints. In Insert, Find, Remove and subDivide: mA is low x,
/// low y, low z; mB is high x; mC is low x, high y; mD is high x, high y; mE to mH are the same
/// four with high z.
/// </summary>
internal class StructOcTreeLeaf
{
    internal StructOcTreeLeaf mA; internal StructOcTreeLeaf mB; internal StructOcTreeLeaf mC; internal StructOcTreeLeaf mD;
    internal StructOcTreeLeaf mE; internal StructOcTreeLeaf mF; internal StructOcTreeLeaf mG; internal StructOcTreeLeaf mH;
    internal double mX0; internal double mX1; internal double mY0; internal double mY1; internal double mZ0; internal double mZ1;
    /// <summary>
    /// Split coordinates at the centre of each axis range, computed once in the constructor.
    /// </summary>
    internal double mXMid; internal double mYMid; internal double mZMid;
    /// <summary>
    /// Lists the minimum corner, the maximum corner and the centre, each rounded to three decimals.
    /// </summary>
    public override string ToString() { return "OcTree " + Math.Round(mX0, 3).ToString() + " , " + Math.Round(mY0, 3).ToString() + " , " + Math.Round(mZ0, 3).ToString() + " : " + Math.Round(mX1, 3).ToString() + " , " + Math.Round(mY1, 3).ToString() + " , " + Math.Round(mZ1, 3).ToString() + " : " + Math.Round(mXMid, 3).ToString() + " , " + Math.Round(mYMid, 3).ToString() + " , " + Math.Round(mZMid, 3).ToString(); }
    private StructOctTree mOwner;
    /// <summary>
    /// IDs held while the cell is a bucket; cleared when an Insert splits the cell.
    /// </summary>
    protected List<int> mNodes = new List<int>();
    /// <summary>
    /// Once set true it is never reset. From then on Find, Insert and Remove ignore mNodes and
    /// route to the octants.
    /// </summary>
    internal bool mLeaves = false;
    /// <summary>
    /// Set when subdivision gave up on a cluster. The bucket then accepts IDs beyond mGroupSize
    /// without trying to split again.
    /// </summary>
    internal bool mPreventOverflow = false;
    public StructOcTreeLeaf(double x0, double x1, double y0, double y1, double z0, double z1, StructOctTree owner)
    {
        mOwner = owner;
        mA = null; mB = null; mC = null; mD = null; mE = null; mF = null; mG = null; mH = null;
        mX0 = x0; mX1 = x1; mY0 = y0; mY1 = y1; mZ0 = z0; mZ1 = z1;
        mXMid = (x0 + x1) / 2; mYMid = (y0 + y1) / 2; mZMid = (z0 + z1) / 2;
    }
    /// <summary>
    /// Tests the box grown by coincidentTol on every side, faces included. Example: a box with x in
    /// [0,10] and tol 0.001 accepts x = 10.0005 and rejects x = 10.002.
    /// </summary>
    public bool Contains(double x, double y, double z, double coincidentTol)
    {
        if (x < mX0 && mX0 - x > coincidentTol) return false;
        if (x > mX1 && x - mX1 > coincidentTol) return false;
        if (y < mY0 && mY0 - y > coincidentTol) return false;
        if (y > mY1 && y - mY1 > coincidentTol) return false;
        if (z < mZ0 && mZ0 - z > coincidentTol) return false;
        if (z > mZ1 && z - mZ1 > coincidentTol) return false;
        return true;
    }
    private void CreateSubLeafs()
    {
        mA = new StructOcTreeLeaf(mX0, mXMid, mY0, mYMid, mZ0, mZMid, mOwner);
        mB = new StructOcTreeLeaf(mXMid, mX1, mY0, mYMid, mZ0, mZMid, mOwner);
        mC = new StructOcTreeLeaf(mXMid, mX1, mYMid, mY1, mZ0, mZMid, mOwner);
        mD = new StructOcTreeLeaf(mX0, mXMid, mYMid, mY1, mZ0, mZMid, mOwner);
        mE = new StructOcTreeLeaf(mX0, mXMid, mY0, mYMid, mZMid, mZ1, mOwner);
        mF = new StructOcTreeLeaf(mXMid, mX1, mY0, mYMid, mZMid, mZ1, mOwner);
        mG = new StructOcTreeLeaf(mXMid, mX1, mYMid, mY1, mZMid, mZ1, mOwner);
        mH = new StructOcTreeLeaf(mX0, mXMid, mYMid, mY1, mZMid, mZ1, mOwner);
    }
    /// <summary>
    /// A routing cell visits, in order mA to mH, every octant that the point lies in or lies within
    /// tolerance of, and returns the first positive ID. Both sides of a midpoint must be searched
    /// because subDivide files points within tolerance above a midpoint on the low side, while
    /// Insert files them by the exact midpoint.
    /// </summary>
    internal int Find(double x, double y, double z, double coincidentTol)
    {
        if (mLeaves)
        {
            int id;
            // Example with mZMid = 0 and tol 0.001: z = 0.0005 passes both this test and the
            // z-high test below, so all eight octants may be searched.
            if (z <= mZMid || (z - mZMid) <= coincidentTol)
            {
                if (y <= mYMid || (y - mYMid) <= coincidentTol)
                {
                    if (x <= mXMid || (x - mXMid) <= coincidentTol)
                    {
                        if (mA != null)
                        {
                            id = mA.Find(x, y, z, coincidentTol);
                            if (id > 0)
                                return id;
                        }
                    }
                    if (x > mXMid || (mXMid - x) <= coincidentTol)
                    {
                        if (mB != null)
                        {
                            id = mB.Find(x, y, z, coincidentTol);
                            if (id > 0)
                                return id;
                        }
                    }
                }
                if (y > mYMid || (mYMid - y) <= coincidentTol)
                {
                    if (x <= mXMid || (x - mXMid) <= coincidentTol)
                    {
                        if (mC != null)
                        {
                            id = mC.Find(x, y, z, coincidentTol);
                            if (id > 0)
                                return id;
                        }
                    }
                    if (x > mXMid || (mXMid - x) <= coincidentTol)
                    {
                        if (mD != null)
                        {
                            id = mD.Find(x, y, z, coincidentTol);
                            if (id > 0)
                                return id;
                        }
                    }
                }
            }
            if (z > mZMid || (mZMid - z) <= coincidentTol)
            {
                if (y <= mYMid || (y - mYMid) <= coincidentTol)
                {
                    if (x <= mXMid || (x - mXMid) <= coincidentTol)
                    {
                        if (mE != null)
                        {
                            id = mE.Find(x, y, z, coincidentTol);
                            if (id > 0)
                                return id;
                        }
                    }
                    if (x > mXMid || (mXMid - x) <= coincidentTol)
                    {
                        if (mF != null)
                        {
                            id = mF.Find(x, y, z, coincidentTol);
                            if (id > 0)
                                return id;
                        }
                    }
                }
                if (y > mYMid || (mYMid - y) <= coincidentTol)
                {
                    if (x <= mXMid || (x - mXMid) <= coincidentTol)
                    {
                        if (mG != null)
                        {
                            id = mG.Find(x, y, z, coincidentTol);
                            if (id > 0)
                                return id;
                        }
                    }
                    if (x > mXMid || (mXMid - x) <= coincidentTol)
                    {
                        // The last octant's result is returned as it is, which is 0 when it has no
                        // match.
                        if (mH != null)
                            return mH.Find(x, y, z, coincidentTol);
                    }
                }
            }
            return 0;
        }
        else
        {
            // Bucket: a linear scan on squared distances, so no square root is taken, and each
            // partial sum exits early once it reaches tol². The test is strict. Example with tol
            // 0.001: an offset of 0.0006 on each axis gives 3.6e-7, then 7.2e-7, then 1.08e-6,
            // which is not below 1e-6. There is no match even though each axis alone is within
            // tolerance.
            double tol2 = coincidentTol * coincidentTol;
            for (int i = 0; i < mNodes.Count; i++)
            {
                ZenviNia.Structure.StructNode n = null;
                // IDs index mArrNodes or mArrPoints according to the owner's mNode flag; null
                // entries are skipped.
                if (mOwner.mNode)
                    n = mOwner.mStrMod.mArrNodes[mNodes[i]];
                else
                    n = mOwner.mStrMod.mArrPoints[mNodes[i]];
                if (n != null)
                {
                    Point3d p = n.mPoint;
                    double dx = (x - p.X);
                    dx *= dx;
                    if (dx < tol2)
                    {
                        double dy = y - p.Y;
                        double distSquare = dx + dy * dy;
                        if (distSquare < tol2)
                        {
                            double dz = z - p.Z;
                            distSquare += dz * dz;
                            if (distSquare < tol2)
                                return mNodes[i];
                        }
                    }
                }
            }
            return 0;
        }
    }
    /// <summary>
    /// A routing cell sends the ID down by exact midpoint comparisons, with ties going to the low
    /// side. A missing octant is created with matching bounds on first use. The tolerance is used
    /// only by the bucket that finally receives the ID.
    /// </summary>
    public void Insert(int id, double x, double y, double z, double coincidentTol)
    {
        if (mLeaves)
        {
            if (z <= mZMid)
            {
                if (y <= mYMid)
                {
                    if (x <= mXMid)
                    {
                        if (mA == null)
                            mA = new StructOcTreeLeaf(mX0, mXMid, mY0, mYMid, mZ0, mZMid, mOwner);
                        mA.Insert(id, x, y, z, coincidentTol);
                    }
                    else
                    {
                        if (mB == null)
                            mB = new StructOcTreeLeaf(mXMid, mX1, mY0, mYMid, mZ0, mZMid, mOwner);
                        mB.Insert(id, x, y, z, coincidentTol);
                    }
                }
                else
                {
                    if (x <= mXMid)
                    {
                        if (mC == null)
                            mC = new StructOcTreeLeaf(mX0, mXMid, mYMid, mY1, mZ0, mZMid, mOwner);
                        mC.Insert(id, x, y, z, coincidentTol);
                    }
                    else
                    {
                        if (mD == null)
                            mD = new StructOcTreeLeaf(mXMid, mX1, mYMid, mY1, mZ0, mZMid, mOwner);
                        mD.Insert(id, x, y, z, coincidentTol);
                    }
                }
            }
            else
            {
                if (y <= mYMid)
                {
                    if (x <= mXMid)
                    {
                        if (mE == null)
                            mE = new StructOcTreeLeaf(mX0, mXMid, mY0, mYMid, mZMid, mZ1, mOwner);
                        mE.Insert(id, x, y, z, coincidentTol);
                    }
                    else
                    {
                        if (mF == null)
                            mF = new StructOcTreeLeaf(mXMid, mX1, mY0, mYMid, mZMid, mZ1, mOwner);
                        mF.Insert(id, x, y, z, coincidentTol);
                    }
                }
                else
                {
                    if (x <= mXMid)
                    {
                        if (mG == null)
                            mG = new StructOcTreeLeaf(mX0, mXMid, mYMid, mY1, mZMid, mZ1, mOwner);
                        mG.Insert(id, x, y, z, coincidentTol);
                    }
                    else
                    {
                        if (mH == null)
                            mH = new StructOcTreeLeaf(mXMid, mX1, mYMid, mY1, mZMid, mZ1, mOwner);
                        mH.Insert(id, x, y, z, coincidentTol);
                    }
                }
            }
        }
        else if (!mNodes.Contains(id))
        {
            // The bucket is recorded for the owner's fast path before any split. If the split
            // follows, this cell becomes a router, and later inserts through mLast are routed to
            // its octants.
            mOwner.mLast = this;
            // With mGroupSize 20, the first 20 distinct IDs are added, and the 21st takes the
            // split branch.
            if (mNodes.Count < mOwner.mGroupSize || mPreventOverflow)
                mNodes.Add(id);
            else//subdivide here
            {
                List<ZenviNia.Structure.StructNode> nodes = new List<ZenviNia.Structure.StructNode>(mNodes.Count + 1);
                // aligned stays true only if every ID already here resolves to a point within
                // coincidentTol (inclusive, by DistanceTo) of the new point. In that case the
                // bucket grows past mGroupSize instead of splitting.
                bool aligned = true;
                Point3d pt = new Point3d(x, y, z);
                foreach (int nodeId in mNodes)
                {
                    ZenviNia.Structure.StructNode sn = null;
                    if (mOwner.mNode)
                        sn = mOwner.mStrMod.mArrNodes[nodeId];
                    else
                        sn = mOwner.mStrMod.mArrPoints[nodeId];
                    if (aligned)
                        if (sn.mPoint.DistanceTo(pt) > coincidentTol)
                            aligned = false;
                    nodes.Add(sn);
                }
                //if the nodes are all coincident...
                if (aligned)
                {
                    mNodes.Add(id);
                }
                else
                {
                    // The new ID joins the split as a StructNode built from the passed coordinates
                    // rather than being looked up in the database.
                    ZenviNia.Structure.StructNode n = new ZenviNia.Structure.StructNode(id, new Point3d(x, y, z));
                    nodes.Add(n);
                    // The list holds more than mGroupSize entries, so SubDivide turns this cell
                    // into a router at this level. Clear then empties the old bucket, whose IDs
                    // now live in the children.
                    SubDivide(nodes, coincidentTol);
                    mNodes.Clear();
                }
            }
        }
    }
    /// <summary>
    /// Searches like Find, visiting each octant the point is within tolerance of, and removes the
    /// first matching entry from the bucket where it is found. It returns whether an entry was
    /// removed. Empty buckets and routing cells are left in place.
    /// </summary>
    public bool Remove(int id, double x, double y, double z, double coincidentTol)
    {
        if (mLeaves)
        {
            if (z <= mZMid || (z - mZMid) <= coincidentTol)
            {
                if (y <= mYMid || (y - mYMid) <= coincidentTol)
                {
                    if (x <= mXMid || (x - mXMid) <= coincidentTol)
                    {
                        if (mA != null)
                            if (mA.Remove(id, x, y, z, coincidentTol))
                                return true;
                    }
                    if (x > mXMid || (mXMid - x) <= coincidentTol)
                    {
                        if (mB != null)
                            if (mB.Remove(id, x, y, z, coincidentTol))
                                return true;
                    }
                }
                if (y > mYMid || (y - mYMid) <= coincidentTol)
                {
                    if (x <= mXMid || (x - mXMid) <= coincidentTol)
                    {
                        if (mC != null)
                            if (mC.Remove(id, x, y, z, coincidentTol))
                                return true;
                    }
                    if (x > mXMid || (mXMid - x) <= coincidentTol)
                    {
                        if (mD != null)
                            if (mD.Remove(id, x, y, z, coincidentTol))
                                return true;
                    }
                }
            }
            if (z > mZMid || (mZMid - z) <= coincidentTol)
            {
                if (y <= mYMid || (y - mYMid) <= coincidentTol)
                {
                    if (x <= mXMid || (x - mXMid) <= coincidentTol)
                    {
                        if (mE != null)
                            if (mE.Remove(id, x, y, z, coincidentTol))
                                return true;
                    }
                    if (x > mXMid || (mXMid - x) <= coincidentTol)
                    {
                        if (mF != null)
                            if (mF.Remove(id, x, y, z, coincidentTol))
                                return true;
                    }
                }
                if (y > mYMid || (mYMid - y) <= coincidentTol)
                {
                    if (x <= mXMid || (x - mXMid) <= coincidentTol)
                    {
                        if (mG != null)
                            if (mG.Remove(id, x, y, z, coincidentTol))
                                return true;
                    }
                    if (x > mXMid || (mXMid - x) <= coincidentTol)
                    {
                        if (mH != null)
                            return mH.Remove(id, x, y, z, coincidentTol);
                    }
                }
            }
            return false;
        }
        else
        {
            if (mNodes.Contains(id))
            {
                mNodes.Remove(id);
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Starts the recursion with the node count as its own marker, so this first level already
    /// counts as one generation without shrinkage.
    /// </summary>
    public void SubDivide(List<ZenviNia.Structure.StructNode> nodes, double coincidentTol)
    {
        subDivide(nodes, coincidentTol, nodes.Count, 0);
    }
    /// <summary>
    /// generation counts how many nested levels in a row received the same number of nodes as the
    /// marker; it resets to 0 whenever a level gets fewer. After more than 10 such levels the cell
    /// stops and keeps the whole list. Example: 25 points that land in a single octant at every
    /// level, starting from a 100-unit cell, stop at a cell ten halvings down, about 0.1 units wide
    /// (100/1024).
    /// </summary>
    private void subDivide(List<ZenviNia.Structure.StructNode> nodes, double coincidentTol, int nodeCountMarker, int generation)
    {
        if (nodes.Count == nodeCountMarker)
            generation++;
        else
        {
            nodeCountMarker = nodes.Count;
            generation = 0;
        }
        if (generation > 10)
        {
            // When the cell gives up here, mLeaves is unchanged and the nodes passed in are kept
            // in mNodes.
            mPreventOverflow = true;
            for (int i = 0; i < nodes.Count; i++)
                mNodes.Add(nodes[i].mID);
            return;//all points in nodes are within the tolerance of this point
        }
        // Existing octants are dropped, so the cell's contents are rebuilt only from the list
        // passed in.
        mA = null; mB = null; mC = null; mD = null; mE = null; mF = null; mG = null; mH = null;
        // A list below mGroupSize leaves the cell as a bucket holding these IDs, with mLeaves
        // unchanged.
        if (nodes.Count < mOwner.mGroupSize)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                mNodes.Add(nodes[i].mID);
            }
        }
        else
        {
            // Otherwise the cell becomes a router. Points within coincidentTol above a midpoint go
            // to the low side: with mXMid 5 and tol 0.001, x = 5.0008 goes to an x-low octant.
            // This is why Find and Remove also look on the low side of a midpoint.
            mLeaves = true;
            List<ZenviNia.Structure.StructNode> a = new List<ZenviNia.Structure.StructNode>(); List<ZenviNia.Structure.StructNode> b = new List<ZenviNia.Structure.StructNode>();
            List<ZenviNia.Structure.StructNode> c = new List<ZenviNia.Structure.StructNode>(); List<ZenviNia.Structure.StructNode> d = new List<ZenviNia.Structure.StructNode>();
            List<ZenviNia.Structure.StructNode> e = new List<ZenviNia.Structure.StructNode>(); List<ZenviNia.Structure.StructNode> f = new List<ZenviNia.Structure.StructNode>();
            List<ZenviNia.Structure.StructNode> g = new List<ZenviNia.Structure.StructNode>(); List<ZenviNia.Structure.StructNode> h = new List<ZenviNia.Structure.StructNode>();
            for (int i = 0; i < nodes.Count; i++)
            {
                ZenviNia.Structure.StructNode n = nodes[i]; Point3d pt = n.mPoint;
                double ptx = pt.X; double pty = pt.Y; double ptz = pt.Z;
                if (ptz <= mZMid || (ptz - mZMid) <= coincidentTol)
                {
                    if (pty <= mYMid || (pty - mYMid) <= coincidentTol)
                    {
                        if (ptx <= mXMid || (ptx - mXMid) <= coincidentTol)
                            a.Add(nodes[i]);
                        else
                            b.Add(nodes[i]);
                    }
                    else
                    {
                        if (ptx <= mXMid || (ptx - mXMid) <= coincidentTol)
                            c.Add(nodes[i]);
                        else
                            d.Add(nodes[i]);
                    }
                }
                else
                {
                    if (pty <= mYMid || (pty - mYMid) <= coincidentTol)
                    {
                        if (ptx <= mXMid || (ptx - mXMid) <= coincidentTol)
                            e.Add(nodes[i]);
                        else
                            f.Add(nodes[i]);
                    }
                    else
                    {
                        if (ptx <= mXMid || (ptx - mXMid) <= coincidentTol)
                            g.Add(nodes[i]);
                        else
                            h.Add(nodes[i]);
                    }
                }
            }

            // Octants are created only for non-empty groups. Each recursion receives the shared
            // marker and generation, so a child holding all of its parent's nodes carries the
            // count on.
            if (a.Count > 0)
            {
                mA = new StructOcTreeLeaf(mX0, mXMid, mY0, mYMid, mZ0, mZMid, mOwner);
                mA.subDivide(a, coincidentTol, nodeCountMarker, generation);
            }
            if (b.Count > 0)
            {
                mB = new StructOcTreeLeaf(mXMid, mX1, mY0, mYMid, mZ0, mZMid, mOwner);
                mB.subDivide(b, coincidentTol, nodeCountMarker, generation);
            }
            if (c.Count > 0)
            {
                mC = new StructOcTreeLeaf(mX0, mXMid, mYMid, mY1, mZ0, mZMid, mOwner);
                mC.subDivide(c, coincidentTol, nodeCountMarker, generation);
            }
            if (d.Count > 0)
            {
                mD = new StructOcTreeLeaf(mXMid, mX1, mYMid, mY1, mZ0, mZMid, mOwner);
                mD.subDivide(d, coincidentTol, nodeCountMarker, generation);
            }
            if (e.Count > 0)
            {
                mE = new StructOcTreeLeaf(mX0, mXMid, mY0, mYMid, mZMid, mZ1, mOwner);
                mE.subDivide(e, coincidentTol, nodeCountMarker, generation);
            }
            if (f.Count > 0)
            {
                mF = new StructOcTreeLeaf(mXMid, mX1, mY0, mYMid, mZMid, mZ1, mOwner);
                mF.subDivide(f, coincidentTol, nodeCountMarker, generation);
            }
            if (g.Count > 0)
            {
                mG = new StructOcTreeLeaf(mX0, mXMid, mYMid, mY1, mZMid, mZ1, mOwner);
                mG.subDivide(g, coincidentTol, nodeCountMarker, generation);
            }
            if (h.Count > 0)
            {
                mH = new StructOcTreeLeaf(mXMid, mX1, mYMid, mY1, mZMid, mZ1, mOwner);
                mH.subDivide(h, coincidentTol, nodeCountMarker, generation);
            }
        }
    }
    /// <summary>
    /// Distance from the point to the farthest corner of this cell, as the square root of the
    /// squared form below.
    /// </summary>
    public double MaximumDistance(double x, double y, double z)
    {
        return Math.Sqrt(MaximumDistanceSquared(x, y, z));
    }
    /// <summary>
    /// On each axis, a coordinate below the centre is farthest from the upper bound and one above
    /// it is farthest from the lower bound; exactly at the centre, the half-width is used. This
    /// also holds for points outside the box. Example with the box [0,10] on each axis and point
    /// (2,5,12): dx = 8, dy = 5, dz = 12, giving 233.
    /// </summary>
    public double MaximumDistanceSquared(double x, double y, double z)
    {
        double dx = mXMid - mX0;
        double dy = mYMid - mY0;
        double dz = mZMid - mZ0;
        if (x < mXMid)
        {
            dx = mX1 - x;
        }
        else if (x > mXMid)
        {
            dx = x - mX0;
        }

        if (y < mYMid)
        {
            dy = mY1 - y;
        }
        else if (y > mYMid)
        {
            dy = y - mY0;
        }

        if (z < mZMid)
        {
            dz = mZ1 - z;
        }
        else if (z > mZMid)
        {
            dz = z - mZ0;
        }
            
        return dx * dx + dy * dy + dz * dz;
    }

    /// <summary>
    /// Distance from the point to the nearest point of this cell, which is 0 when the point is
    /// inside.
    /// </summary>
    public double MinimumDistance(double x, double y, double z)
    {
        return Math.Sqrt(MinimumDistanceSquared(x, y, z));
    }
    /// <summary>
    /// On each axis, the gap to the nearer face, or 0 when the coordinate lies within the range.
    /// Example with the box [0,10] and point (12,5,-3): dx = 2, dy = 0, dz = 3, giving 13, or a
    /// distance of about 3.61.
    /// </summary>
    public double MinimumDistanceSquared(double x, double y, double z)
    {
        double dx = 0;
        double dy = 0;
        double dz = 0;

        if (x < mX0)
        {
            dx = mX0 - x;
        }
        else if (x > mX1)
        {
            dx = x - mX1;
        }

        if (y < mY0)
        {
            dy = mY0 - y;
        }
        else if (y > mY1)
        {
            dy = y - mY1;
        }

        if (z < mZ0)
        {
            dz = mZ0 - z;
        }
        else if (z > mZ1)
        {
            dz = z - mZ1;
        }

        return dx * dx + dy * dy + dz * dz;
    }
}


}
