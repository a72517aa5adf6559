/*
 * Holds one node of a member network with its adjacent nodes, and orders those neighbours by angle
 * around the node in a locally fitted plane. Neighbours come in through one of three add methods.
 * sortNeighbours then fits a plane through unit directions to them, turns its normal to agree with
 * mAdjNorm, stores each neighbour's angle and sorts by it. The normal it settles on is pushed to
 * neighbours not yet sorted, whose IDs it returns, so orientation can spread from node to node.
 * The clockwise and anticlockwise lookups rely on that ascending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using ZenviNia.Geometry;

namespace ZenviNia.Structure
{
    internal class NetworkNode : StructNode
    {
        internal List<NeighbourNode> neighbours = new List<NeighbourNode>();
        /// <summary>
        /// sortNeighbours reallocates this and adjCentroid to one slot per neighbour without
        /// filling them, so their lengths match the neighbour count only as of the last sort.
        /// </summary>
        internal NeighbourGap[] gap;
        internal Point3d[] adjCentroid;
        internal double mPerimProximity;
        internal double mMaxNeighbourPerimProximity;
        /// <summary>
        /// mSorted is cleared by addNeighbour and set by sortNeighbours; while it is true,
        /// sortNeighbours does nothing and returns null.
        /// </summary>
        internal bool mSorted = false, mPerim = false;
        /// <summary>
        /// mAdjNorm is the preferred normal side for the next sort; sortNeighbours writes its
        /// chosen normal to mNormal and also to the mAdjNorm of neighbours not yet sorted.
        /// </summary>
        internal Vector3d mNormal = Vector3d.Unset, mShift = Vector3d.Unset, mAdjNorm = Vector3d.Unset;
        internal Brep mTribArea = null;
        internal NetworkNode[] mPerimNeighbours = new NetworkNode[2];
        /// <summary>
        /// addNeighbourDist and addNeighbourLocalPlane increment this even when the neighbour is
        /// already present, but addNeighbour increments it only for a new one.
        /// </summary>
        internal int numElemsConnected = 0;
        /// <summary>
        /// sortNeighbours replaces this with a plane at mPoint normal to mNormal;
        /// addNeighbourLocalPlane measures angles in whatever plane is stored here at the time.
        /// </summary>
        internal Plane mLocPlane = Plane.Unset;
        public NetworkNode() { }
        internal NetworkNode(int nodeID, Point3d pt) : base(nodeID, pt) { }

        /// <summary>
        /// Appends adjNode unless a neighbour with the same mID is present. It returns 0 for a
        /// duplicate and otherwise the straight distance between the two node points; the stored
        /// angle is 0 and mSorted is left unchanged.
        /// </summary>
        internal double addNeighbourDist(NetworkNode adjNode, int elemID)
        {
            numElemsConnected++;
            NeighbourNode node = new NeighbourNode(adjNode, 0, elemID);
            for (int i = 0, icount = neighbours.Count; i < icount; i++)
                if (neighbours[i].node.mID == node.node.mID)
                    return 0;
            neighbours.Add(node);
            return mPoint.DistanceTo(node.node.mPoint);
        }
        /// <summary>
        /// Inserts adjNode at its angle in mLocPlane, which keeps the list in ascending angle order
        /// provided it already was; returns false when the same mID is met before the insertion
        /// point.
        /// </summary>
        internal bool addNeighbourLocalPlane(NetworkNode adjNode, int elemId)
        {
            numElemsConnected++;
            // Projects the neighbour onto the plane, then re-expresses it in plane coordinates so
            // X and Y run along the plane axes with the node at the origin.
            Point3d pt = mLocPlane.ClosestPoint(adjNode.mPoint);
            Transform change = Transform.ChangeBasis(Plane.WorldXY, mLocPlane);
            pt.Transform(change);
            Vector3d v = new Vector3d(pt.X, pt.Y, pt.Z);
            v.Unitize();
            // acos gives 0..π, and a negative local Y maps that to 2π minus it, so angles run 0 to
            // 2π anticlockwise from local X. Example: direction (0,-1) gives acos(0)=π/2, then
            // 3π/2.
            double planeAngle = Math.Acos(v * Vector3d.XAxis);
            if (v.Y < 0) planeAngle = 2 * Math.PI - planeAngle;
            NeighbourNode node = new NeighbourNode(adjNode, planeAngle, elemId);
            for (int i = 0, icount = neighbours.Count; i < icount; i++)
            {
                if (neighbours[i].node.mID == node.node.mID)
                    return false;
                // Inserts before the first neighbour with a larger angle, so equal angles go after
                // existing ones.
                if (planeAngle < neighbours[i].planeAngle)
                {
                    neighbours.Insert(i, node);
                    return true;
                }
            }
            neighbours.Add(node);
            return true;
        }
        /// <summary>
        /// Appends with angle 0 and clears mSorted so the next sortNeighbours call recomputes the
        /// order.
        /// </summary>
        internal bool addNeighbour(NetworkNode adjNode, int elemId)
        {
            mSorted = false;
            for (int i = 0; i < neighbours.Count; i++)
                if (neighbours[i].node.mID == adjNode.mID)
                    return false;
            numElemsConnected++;
            neighbours.Add(new NeighbourNode(adjNode, 0, elemId));
            return true;
        }
        /// <summary>
        /// Returns null if already sorted; otherwise returns the IDs of neighbours whose own
        /// mSorted flag is false.
        /// </summary>
        internal List<int> sortNeighbours()
        {
            if (mSorted)
                return null;
            Point3d ptO = mPoint;
            List<Point3d> vs = new List<Point3d>();
            gap = new NeighbourGap[neighbours.Count];
            adjCentroid = new Point3d[neighbours.Count];
            // Uses unit direction points around mPoint so near and far neighbours weigh equally in
            // the plane fit.
            for (int i = 0; i < neighbours.Count; i++)
            {
                Point3d pt = neighbours[i].node.mPoint;
                Vector3d v = pt - ptO;
                v.Unitize();
                vs.Add(ptO + v);
            }
            // Adding the node itself means two neighbours already give three points for the fit.
            vs.Add(ptO);
            mLocPlane = new Plane();
            Vector3d vPreferred = mAdjNorm;
            if (!vPreferred.IsValid)
                vPreferred = new Vector3d(0, 0, 1);

            // With one neighbour (two points) no plane is fitted, and the normal stays mAdjNorm or
            // world Z.
            if ( vs.Count > 2)
            {
                Plane.FitPlaneToPoints(vs, out mLocPlane);
                vPreferred = mLocPlane.ZAxis;
                vPreferred.Unitize();
            }
            // Turns the normal to the same side as mAdjNorm: an anti-parallel normal is reversed
            // outright, and a non-parallel one is reversed when the angle between them exceeds
            // π/2.
            if( mAdjNorm.IsValid)
            {
                int iPara = vPreferred.IsParallelTo(mAdjNorm);
                if (iPara == -1)
                    vPreferred.Reverse();
                else if( iPara == 0)
                {
                    double angDeg = BasicOpenNurbs.calcAngleBetweenVectors(vPreferred, mAdjNorm);
                    if (angDeg > Math.PI / 2)
                        vPreferred.Reverse();
                }
            }
            else
                mAdjNorm = vPreferred;
            mNormal = vPreferred;
            // RhinoCommon chooses this plane's X axis, where angles start, from the normal.
            mLocPlane = new Plane(ptO, vPreferred);
            Transform change = Transform.ChangeBasis(Plane.WorldXY, mLocPlane);
            for (int i = 0; i < neighbours.Count; i++)
            {
                // The first neighbours.Count entries of vs match the neighbour list by index.
                Point3d pt = mLocPlane.ClosestPoint(vs[i]);
                pt.Transform(change);
                Vector3d v = new Vector3d(pt.X, pt.Y, pt.Z);
                v.Unitize();
                double planeAngle = Math.Acos(v * Vector3d.XAxis);
                if (v.Y < 0) planeAngle = 2 * Math.PI - planeAngle;
                neighbours[i].planeAngle = planeAngle;
            }
            // Ties compare equal and List.Sort is not stable, so neighbours in the same direction
            // may come out in either order.
            neighbours.Sort(NeighbourNode.CompareByPlaneAngle);
            mSorted = true;
            List<int> newSorted = new List<int>(neighbours.Count);
            // Neighbours not yet sorted inherit this normal as their preferred side, so their own
            // normals will face the same way when sorted.
            for (int i = 0; i < neighbours.Count; i++)
                if (!neighbours[i].node.mSorted)
                {
                    neighbours[i].node.mAdjNorm = vPreferred;
                    newSorted.Add(neighbours[i].node.mID);
                }
            return newSorted;
        }
        /// <summary>
        /// Finds the neighbour whose mID is iNode and returns the index one before it, wrapping
        /// from the first entry to the last. The result is an index into neighbours, not a node ID.
        /// If iNode is absent the loop ends at Count and the last index is returned.
        /// </summary>
        internal int getNextClockwise(int iNode)
        {
            int ind = 0, iCountEdge = neighbours.Count;
            for (; ind < iCountEdge; ind++)
            {
                if (neighbours[ind].node.mID == iNode)
                {
                    break;
                }
            }
            if (ind == 0)
                ind = iCountEdge;
            return ind - 1;
        }
        /// <summary>
        /// Returns the index one after the neighbour whose mID is iNode, wrapping from the last
        /// entry to 0.
        /// </summary>
        internal int getNextAntiClockwise(int iNode)
        {
            int ind = 0, iCountEdge = neighbours.Count;
            for (; ind < iCountEdge; ind++)
            {
                if (neighbours[ind].node.mID == iNode)
                {
                    break;
                }
            }
            if (ind == (iCountEdge - 1)) return 0;
            else return ind + 1;
        }
        public override string ToString()
        {
            string ret = "NetworkNode " + mID.ToString() + " nn ";
            for (int i = 0; i < neighbours.Count; i++)
                ret += neighbours[i].node.mID.ToString() + " ";
            return ret;
        }
    }

    /// <summary>
    /// Links a neighbouring node to the element joining it to the owning node and to its angle
    /// around that node.
    /// </summary>
    internal class NeighbourNode
    {
        internal NetworkNode node;
        /// <summary>
        /// Radians in [0, 2π) once set from a local plane; it is 0 when the neighbour was added by
        /// addNeighbour or addNeighbourDist.
        /// </summary>
        internal double planeAngle;
        internal int mElemID;

        public override string ToString()
        {
            return "NN " + node.mID.ToString() + " " + planeAngle.ToString() + " " + mElemID.ToString();
        }
        internal NeighbourNode(NetworkNode Node, double PlaneAngle, int elemID)
        {
            node = Node;
            planeAngle = PlaneAngle;
            mElemID = elemID;
        }
        /// <summary>
        /// Gives ascending order by planeAngle for List.Sort.
        /// </summary>
        internal static int CompareByPlaneAngle(NeighbourNode a, NeighbourNode b)
        {
            return a.planeAngle < b.planeAngle ? -1 : (a.planeAngle > b.planeAngle ? 1 : 0);
        }
    }
}
