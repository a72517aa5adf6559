using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ZenviNia.Geometry
{
    public class OcTree<TItem, TLocation> where TItem :  IComparable where TLocation : NodeGeometry<TLocation>
    {
        internal double Tolerance = 1e-8;
        protected OcTreeBranch<TItem, TLocation> mRoot = null;
        internal int MaxNodeItems = 20;
        protected double mInitHalfWidth = 50;


        /// <summary>
        /// The tolerance is never below 1e-8, so later "within tolerance" tests always have some
        /// width even when zero or a negative value is passed.
        /// </summary>
        public OcTree(double tol) { Tolerance = Math.Max(1e-8, tol); }

        public OcTree(double tol, BoundingBox bb) : this(tol)
        {
            // If the box is invalid or under ten tolerances wide in X or Y, the root stays null
            // and AddNode builds it later around the first point. Z is not checked, so a flat box
            // in the XY plane is accepted.
            if (!bb.IsValid || Math.Abs(bb.Diagonal.X) <= 10 * tol || Math.Abs(bb.Diagonal.Y) <= 10 * tol)
                return;
            mRoot = new OcTreeBranch<TItem, TLocation>(bb.Min.X, bb.Max.X, bb.Min.Y, bb.Max.Y, bb.Min.Z, bb.Max.Z);
        }

        /// <summary>
        /// Builds a root from two opposite corners, given in any order, and pads any axis thinner
        /// than the tolerance so the root always has volume.
        /// </summary>
        internal OcTree(double tol, int maxLeaf, Point3d p0, Point3d p1) : this(tol)
        {
            MaxNodeItems = maxLeaf;
            Point3d min = new Point3d(Math.Min(p0.X, p1.X), Math.Min(p0.Y, p1.Y), Math.Min(p0.Z, p1.Z));
            Point3d max = new Point3d(Math.Max(p0.X, p1.X), Math.Max(p0.Y, p1.Y), Math.Max(p0.Z, p1.Z));
            double dx = Math.Abs(min.X - max.X);
            double dy = Math.Abs(min.Y - max.Y);
            double dz = Math.Abs(min.Z - max.Z);
            tol = Tolerance;
            if (dx < tol)
            {
                if (dy < tol)
                {
                    // If all three axes are flat, the root becomes a cube ten tolerances wide.
                    if(dz < tol)
                        max = min + new Vector3d(10 * tol, 10 * tol, 10 * tol);
                    else
                    {
                        // If only Z has extent, X and Y take Z's length. For example, (0,0,0) to
                        // (0,0,4) becomes a 4x4x4 box.
                        max.X += dz;
                        max.Y += dz;
                    }
                }
                else
                {
                    if (dz < tol)
                    {
                        // If only Y has extent, X and Z take Y's length.
                        max.X += dy;
                        max.Z += dy;
                    }
                    else
                        max.X += Math.Min(dy, dz);
                }
            }
            else if (dy < tol)
            {
                if (dz < tol)
                {
                    // If only X has extent, Y and Z take X's length.
                    max.Y += dx;
                    max.Z += dx;
                }
                else
                    max.Y += Math.Min(dx, dz);
            }else if(dz < tol)
                max.Z += Math.Min(dx, dy);
            mRoot = new OcTreeBranch<TItem, TLocation>(min.X, max.X, min.Y, max.Y, min.Z, max.Z);
        }
        /// <summary>
        /// Inserts a node, creating the root or growing it outward until it contains the node's
        /// location.
        /// </summary>
        internal void AddNode(TreeNode<TItem, TLocation> node)
        {
            Point3d location = node.Location.Location;
            double x = location.X;
            double y = location.Y;
            double z = location.Z;
            if (mRoot == null)
            {
                // The first node gets a cube 2*mInitHalfWidth wide (100 by default) centred on it.
                double x0 = x - mInitHalfWidth;
                double x1 = x + mInitHalfWidth;
                double y0 = y - mInitHalfWidth;
                double y1 = y + mInitHalfWidth;
                double z0 = z - mInitHalfWidth;
                double z1 = z + mInitHalfWidth;
                mRoot = new OcTreeBranch<TItem, TLocation>(x0, x1, y0, y1, z0, z1);
                mRoot.Insert(node, Tolerance, MaxNodeItems);
            }
            else if (mRoot.Contains(location, Tolerance))
                mRoot.Insert(node, Tolerance, MaxNodeItems);
            else if (!mRoot.isSubdivided && mRoot.nodes.Count < MaxNodeItems)
            {
                // The root is still one leaf with spare room, so it is refitted to its points plus
                // the new one, padded by a tenth of the diagonal on each side. For example, points
                // at (0,0,0) and (10,0,0) give a diagonal of 10 and X bounds of -1 to 11.
                BoundingBox bb = BoundingBox.Empty;
                bb.Union(location);
                foreach (TreeNode < TItem, TLocation > tn in mRoot.nodes)
                    bb.Union(tn.Location.Location);
                bb.Inflate(bb.Diagonal.Length / 10);
                mRoot.SetBounds(bb.Min.X, bb.Max.X, bb.Min.Y, bb.Max.Y, bb.Min.Z, bb.Max.Z);
                mRoot.Insert(node, Tolerance, MaxNodeItems);
            }
            else
            {
                // Each pass doubles the root toward the new point, and the old root becomes the
                // octant on the opposite side. Every extent doubles each pass, so the loop ends
                // for any finite location.
                while (!mRoot.Contains(location, Tolerance))
                {
                    double dx = mRoot.X1 - mRoot.X0;
                    double dy = mRoot.Y1 - mRoot.Y0;
                    double dz = mRoot.Z1 - mRoot.Z0;
                    // A flat root takes its Z extent from the larger of X and Y so that it can grow.
                    if (dz <= 0)
                        dz = Math.Max(dx, dy);
                    // A coordinate within tolerance of a lower face counts as below it, so growth
                    // goes toward that face rather than away from it.
                    if (z <= mRoot.Z0 || (z - mRoot.Z0 <= Tolerance && z - mRoot.Z0 >= -Tolerance))
                    {
                        if (y <= mRoot.Y0 || (y - mRoot.Y0 <= Tolerance && y - mRoot.Y0 >= -Tolerance))
                        {
                            if (x <= mRoot.X0 || (x - mRoot.X0 <= Tolerance && x - mRoot.X0 >= -Tolerance))
                                mRoot = new OcTreeBranch<TItem, TLocation>(mRoot.X0 - dx, mRoot.X1, mRoot.Y0 - dy, mRoot.Y1, mRoot.Z0 - dz, mRoot.Z1)
                                { ChildXHiYHiZHi = mRoot, isSubdivided = true };
                            else
                                mRoot = new OcTreeBranch<TItem, TLocation>(mRoot.X0, mRoot.X1 + dx, mRoot.Y0 - dy, mRoot.Y1, mRoot.Z0 - dz, mRoot.Z1)
                                { ChildXLoYHiZHi = mRoot,  isSubdivided = true };
                        }
                        else
                        {
                            if (x <= mRoot.X0 || (x - mRoot.X0 <= Tolerance && x - mRoot.X0 >= -Tolerance))
                                mRoot = new OcTreeBranch<TItem, TLocation>(mRoot.X0 - dx, mRoot.X1, mRoot.Y0, mRoot.Y1 + dy, mRoot.Z0 - dz, mRoot.Z1)
                                { ChildXHiYLoZHi = mRoot, isSubdivided = true };
                            else
                                mRoot = new OcTreeBranch<TItem, TLocation>(mRoot.X0, mRoot.X1 + dx, mRoot.Y0, mRoot.Y1 + dy, mRoot.Z0 - dz, mRoot.Z1)
                                { ChildXLoYLoZHi = mRoot, isSubdivided = true };
                        }
                    }
                    else if (z > mRoot.Z1)
                    {
                        if (y <= mRoot.Y0 || (y - mRoot.Y0 <= Tolerance && y - mRoot.Y0 >= -Tolerance))
                        {
                            if (x <= mRoot.X0 || (x - mRoot.X0 <= Tolerance && x - mRoot.X0 >= -Tolerance))
                            {
                                mRoot = new OcTreeBranch<TItem, TLocation>(mRoot.X0 - dx, mRoot.X1, mRoot.Y0 - dy, mRoot.Y1, mRoot.Z0, mRoot.Z1 + dz)
                                { ChildXHiYHiZLo = mRoot, isSubdivided = true };
                            }
                            else
                                mRoot = new OcTreeBranch<TItem, TLocation>(mRoot.X0, mRoot.X1 + dx, mRoot.Y0 - dy, mRoot.Y1, mRoot.Z0, mRoot.Z1 + dz)
                                { ChildXLoYHiZLo = mRoot, isSubdivided = true };
                        }
                        else
                        {
                            if (x <= mRoot.X0 || (x - mRoot.X0 <= Tolerance && x - mRoot.X0 >= -Tolerance))
                                mRoot = new OcTreeBranch<TItem, TLocation>(mRoot.X0 - dx, mRoot.X1, mRoot.Y0, mRoot.Y1 + dy, mRoot.Z0, mRoot.Z1 + dz)
                                { ChildXHiYLoZLo = mRoot, isSubdivided = true };
                            else
                                mRoot = new OcTreeBranch<TItem, TLocation>(mRoot.X0, mRoot.X1 + dx, mRoot.Y0, mRoot.Y1 + dy, mRoot.Z0, mRoot.Z1 + dz)
                                { ChildXLoYLoZLo = mRoot, isSubdivided = true };
                        }
                    }
                    else
                    {
                        if (y <= mRoot.Y0 || (y - mRoot.Y0 <= Tolerance && y - mRoot.Y0 >= -Tolerance))
                        {
                            if (x <= mRoot.X0 || (x - mRoot.X0 <= Tolerance && x - mRoot.X0 >= -Tolerance))
                                mRoot = new OcTreeBranch<TItem, TLocation>(mRoot.X0 - dx, mRoot.X1, mRoot.Y0 - dy, mRoot.Y1, mRoot.Z0, mRoot.Z1 + dz)
                                { ChildXHiYHiZLo = mRoot, isSubdivided = true };
                            else
                                mRoot = new OcTreeBranch<TItem, TLocation>(mRoot.X0, mRoot.X1 + dx, mRoot.Y0 - dy, mRoot.Y1, mRoot.Z0, mRoot.Z1 + dz)
                                { ChildXLoYHiZLo = mRoot, isSubdivided = true };
                        }
                        else if (y > mRoot.Y1)
                        {
                            if (x <= mRoot.X0 || (x - mRoot.X0 <= Tolerance && x - mRoot.X0 >= -Tolerance))
                                mRoot = new OcTreeBranch<TItem, TLocation>(mRoot.X0 - dx, mRoot.X1, mRoot.Y0, mRoot.Y1 + dy, mRoot.Z0, mRoot.Z1 + dz)
                                { ChildXHiYLoZLo = mRoot, isSubdivided = true };
                            else
                                mRoot = new OcTreeBranch<TItem, TLocation>(mRoot.X0, mRoot.X1 + dx, mRoot.Y0, mRoot.Y1 + dy, mRoot.Z0, mRoot.Z1 + dz)
                                { ChildXLoYLoZLo = mRoot, isSubdivided = true };
                        }
                        else if (x <= mRoot.X0 || (x - mRoot.X0 <= Tolerance && x - mRoot.X0 >= -Tolerance))
                            mRoot = new OcTreeBranch<TItem, TLocation>(mRoot.X0 - dx, mRoot.X1, mRoot.Y0, mRoot.Y1 + dy, mRoot.Z0, mRoot.Z1 + dz)
                            { ChildXHiYLoZLo = mRoot, isSubdivided = true };
                        else
                            mRoot = new OcTreeBranch<TItem, TLocation>(mRoot.X0, mRoot.X1 + dx, mRoot.Y0, mRoot.Y1 + dy, mRoot.Z0, mRoot.Z1 + dz)
                            { ChildXLoYLoZLo = mRoot, isSubdivided = true };
                    }
                }
                // The grown root holds its contents only through children, so it must be marked
                // subdivided before inserting.
                mRoot.isSubdivided = true ;
                mRoot.Insert(node, Tolerance, MaxNodeItems);
            }
        }

        /// <summary>
        /// Replaces levels with a new list that runs parallel to the returned boxes. With no root,
        /// both lists are empty.
        /// </summary>
        internal List<Box> GetBoxes(ref List<int> levels, bool leaves)
        {
            List<Box> boxes = new List<Box>();
            levels = new List<int>();
            if (mRoot != null)
                mRoot.CollectBoxes(ref boxes, ref levels, leaves);
            return boxes;
        }

        internal TreeNode<TItem, TLocation> FindNode(TLocation location)
        {
            return mRoot == null ? null : mRoot.FindCoincident(location, Tolerance);
        }
        /// <summary>
        /// The search tolerance applies along Z together with measurement; the tree's own Tolerance
        /// is not used here.
        /// </summary>
        internal TreeNode<TItem, TLocation> FindNodeNear(TLocation location, double tol, double measurement)
        {
            return mRoot == null ? null : mRoot.FindCoincidentWithZTolerance(location, tol, measurement);
        }
        internal TreeNode<TItem, TLocation> FindNodeWithin(TLocation location, double tol)
        {
            return mRoot == null ? null : mRoot.FindCoincident(location, tol);
        }
        /// <summary>
        /// Returns an empty list rather than null when the tree is empty.
        /// </summary>
        internal List<TreeNode<TItem, TLocation>> FindNodesInRange(double x, double tol)
        {
            if (mRoot == null)
                return new List<TreeNode<TItem, TLocation>>();
            return mRoot.CollectNodesInZRange(x, tol, Tolerance);
        }

        /// <summary>
        /// A null node is ignored. The root must exist, or reading its bounds fails.
        /// </summary>
        internal void RemoveNode(TreeNode<TItem, TLocation> node)
        {
            if (node != null && mRoot.Contains(node.Location.Location, Tolerance))
                mRoot.Remove(node, Tolerance);
        }
    }

    public class NodeOctree : OcTree<int, PointLocation>
    {
        /// <summary>
        /// Holds the largest id passed to AddPoint, and AddPoints draws new ids from it.
        /// </summary>
        internal int NextPointId = 0;
        internal int mHighest { get => NextPointId; set => NextPointId = value; }

        public NodeOctree(double tol) : base(tol) { }
        public NodeOctree(double tol, BoundingBox bb) : base(tol, bb) { }
        internal NodeOctree(double tol, int maxLeaf, Point3d p0, Point3d p1) : base(tol, maxLeaf, p0, p1)
        { }
        /// <summary>
        /// Wraps the point in a node under the given id and stores it without checking for a
        /// coincident point.
        /// </summary>
        internal TreeNode<int, PointLocation> AddPoint(int id, Point3d pt)
        {
            TreeNode<int, PointLocation> tn = new TreeNode<int, PointLocation>(id, new PointLocation(pt));
            if (id > NextPointId)
                NextPointId = id;
            AddNode(tn);
            return tn;
        }
        // Older names of AddPoint, AddNode, FindPoint, AddPoints, GetAllPoints, GetPointsInBox and GetBoxes.
        internal TreeNode<int, PointLocation> Insert(int id, Point3d pt) { return AddPoint(id, pt); }
        internal void Insert(TreeNode<int, PointLocation> node) { AddNode(node); }
        internal TreeNode<int, PointLocation> Find(Point3d pt) { return FindPoint(pt); }
        internal void AddRange(IEnumerable<Point3d> points) { AddPoints(points); }
        internal List<Point3d> Points() { return GetAllPoints(); }
        internal List<Point3d> IncludedPoints(BoundingBox bb) { return GetPointsInBox(bb); }
        internal List<Box> ReportAllBoxes(ref List<int> counts, bool always) { return GetBoxes(ref counts, always); }
        internal List<Box> getLeaves(ref List<int> counts, bool always) { return GetBoxes(ref counts, always); }

        internal TreeNode<int, PointLocation> FindPoint(Point3d pt)
        {
            return FindNodeWithin(new PointLocation(pt), Tolerance);
        }
        internal TreeNode<int, PointLocation> FindPointNear(Point3d pt, double tol, double measurement)
        {
            return FindNodeNear(new PointLocation(pt), tol, measurement);
        }
        internal TreeNode<int, PointLocation> FindPointWithin(Point3d pt, double tol)
        {
            return FindNodeWithin(new PointLocation(pt), tol);
        }

        /// <summary>
        /// Finds, among points within about constraint of the line, the one nearest the line on the
        /// start side and the one nearest on the end side. Either output stays null when none
        /// qualifies.
        /// </summary>
        internal void FindNearestToLine(Line line, double constraint, out TreeNode<int, PointLocation> node1, out TreeNode<int, PointLocation> node2)
        {
            // The limits start one percent above constraint, so a point at exactly constraint
            // distance is still accepted.
            double distToStart = 1.01 * constraint;
            double distToEnd = 1.01 * constraint;
            node1 = null;
            node2 = null;
            // If the root box is not within constraint of the line, both outputs are left null. An
            // empty tree has no root, so this call needs at least one stored point.
            if (!mRoot.LineIntersects(line, constraint))
                return;
            FindNearestToLine(line, mRoot, ref distToStart, ref distToEnd, ref node1, ref node2);
        }

        private void FindNearestToLine(Line line, OcTreeBranch<int, PointLocation> octree, ref double l0, ref double l1, ref TreeNode<int, PointLocation> node1, ref TreeNode<int, PointLocation> node2)
        {
            foreach (TreeNode<int, PointLocation> tn in octree.nodes)
            {
                Point3d p = tn.Location.Location;
                double t = line.ClosestParameter(p);
                Point3d pt = line.PointAt(t);
                double l = p.DistanceTo(pt);
                // The closest parameter decides the side: 0 is the start and 1 is the end. A point
                // exactly midway goes to the end side.
                double p1 = Math.Abs(t);
                double p2 = Math.Abs(t - 1);
                if (p1 < p2)
                {
                    if (l < l0)
                    {
                        node1 = tn;
                        l0 = l;
                    }
                }
                else if (l < l1)
                {
                    node2 = tn;
                    l1 = l;
                }
            }
            // Children are skipped when they are farther from the line than the worse of the two
            // current distances.
            double closest = Math.Max(l0, l1);
            if (octree.ChildXLoYLoZLo != null && octree.ChildXLoYLoZLo.LineIntersects(line, closest))
                FindNearestToLine(line, octree.ChildXLoYLoZLo, ref l0, ref l1, ref node1, ref node2);
            if (octree.ChildXHiYLoZLo != null && octree.ChildXHiYLoZLo.LineIntersects(line, closest))
                FindNearestToLine(line, octree.ChildXHiYLoZLo, ref l0, ref l1, ref node1, ref node2);
            if (octree.ChildXLoYHiZLo != null && octree.ChildXLoYHiZLo.LineIntersects(line, closest))
                FindNearestToLine(line, octree.ChildXLoYHiZLo, ref l0, ref l1, ref node1, ref node2);
            if (octree.ChildXHiYHiZLo != null && octree.ChildXHiYHiZLo.LineIntersects(line, closest))
                FindNearestToLine(line, octree.ChildXHiYHiZLo, ref l0, ref l1, ref node1, ref node2);
            if (octree.ChildXLoYLoZHi != null && octree.ChildXLoYLoZHi.LineIntersects(line, closest))
                FindNearestToLine(line, octree.ChildXLoYLoZHi, ref l0, ref l1, ref node1, ref node2);
            if (octree.ChildXHiYLoZHi != null && octree.ChildXHiYLoZHi.LineIntersects(line, closest))
                FindNearestToLine(line, octree.ChildXHiYLoZHi, ref l0, ref l1, ref node1, ref node2);
            if (octree.ChildXLoYHiZHi != null && octree.ChildXLoYHiZHi.LineIntersects(line, closest))
                FindNearestToLine(line, octree.ChildXLoYHiZHi, ref l0, ref l1, ref node1, ref node2);
            if (octree.ChildXHiYHiZHi != null && octree.ChildXHiYHiZHi.LineIntersects(line, closest))
                FindNearestToLine(line, octree.ChildXHiYHiZHi, ref l0, ref l1, ref node1, ref node2);
        }

        /// <summary>
        /// A point within Tolerance of a stored point is merged into it and gets no id. Duplicates
        /// within the same input merge as well, because each accepted point is stored before the
        /// next one is checked.
        /// </summary>
        internal void AddPoints(IEnumerable<Point3d> points)
        {
            foreach(Point3d pt in points)
            {
                PointLocation pl = new PointLocation(pt);
                if (FindPointWithin(pl.Location, Tolerance) == null)
                    AddPoint(++NextPointId, pl.Location);
            }
        }

        /// <summary>
        /// Returns an empty list when nothing has been added.
        /// </summary>
        internal List<Point3d> GetAllPoints()
        {
            if (mRoot == null)
                return new List<Point3d>();
            return GetAllPoints(mRoot);
        }
        /// <summary>
        /// A subdivided branch gathers points only from its children; a leaf returns its own
        /// points.
        /// </summary>
        private List<Point3d> GetAllPoints(OcTreeBranch<int, PointLocation> octree)
        {
            List<Point3d> pts = new List<Point3d>();
            if (octree.isSubdivided)
            {
                if (octree.ChildXLoYLoZLo != null)
                    pts.AddRange(GetAllPoints(octree.ChildXLoYLoZLo));
                if (octree.ChildXHiYLoZLo != null)
                    pts.AddRange(GetAllPoints(octree.ChildXHiYLoZLo));
                if (octree.ChildXLoYHiZLo != null)
                    pts.AddRange(GetAllPoints(octree.ChildXLoYHiZLo));
                if (octree.ChildXHiYHiZLo != null)
                    pts.AddRange(GetAllPoints(octree.ChildXHiYHiZLo));
                if (octree.ChildXLoYLoZHi != null)
                    pts.AddRange(GetAllPoints(octree.ChildXLoYLoZHi));
                if (octree.ChildXHiYLoZHi != null)
                    pts.AddRange(GetAllPoints(octree.ChildXHiYLoZHi));
                if (octree.ChildXLoYHiZHi != null)
                    pts.AddRange(GetAllPoints(octree.ChildXLoYHiZHi));
                if (octree.ChildXHiYHiZHi != null)
                    pts.AddRange(GetAllPoints(octree.ChildXHiYHiZHi));
            }
            else
                pts.AddRange(octree.nodes.Select(x => x.Location.Location));
            return pts;
        }

        /// <summary>
        /// Returns only the locations of the matching nodes, not their ids.
        /// </summary>
        internal List<Point3d> GetPointsInBox(BoundingBox bb)
        {
            if (mRoot == null)
                return new List<Point3d>();
            return mRoot.FindNodesInBox(bb).ConvertAll(x => x.Location.Location);
        }
    }
}
