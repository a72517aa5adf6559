/*
 * Builds an undirected graph over the structure's nodes by linking the corner nodes of each
 * element along its edges, and records each accepted link with its distance in a flat list. The
 * constructor runs the whole build, so mNodeNetwork and mConnListDist are complete once it
 * returns. Nodes are indexed by their slot in the node database, and slot 0 is never filled. Edges
 * follow the element topology in order: a three-node element gives a-b, b-c and a-c, and a
 * four-node element gives a-b, b-c, c-d and a-d. Dummy elements are skipped unless the caller asks
 * for them, and ConnList can then order the links by distance.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using ZenviNia.Structure.Elements;

namespace ZenviNia.Structure.Models
{
    internal class NetworkSrfModel
    {
        internal StructureAnalysisModel mStructModel;
        internal int mFirstNode;
        internal bool mIncDummy;
        /// <summary>
        /// Indexed by node database slot, and slots whose node is null stay null.
        /// </summary>
        internal NetworkNode[] mNodeNetwork = new NetworkNode[0];
        /// <summary>
        /// Holds one entry for each link accepted from an element edge, with the distance returned
        /// by addNeighbourDist and the IDs of both nodes.
        /// </summary>
        internal ConnList mConnListDist = new ConnList();
        internal NetworkSrfModel(StructureAnalysisModel model, bool includeDummy)
        {
            mStructModel = model;
            mIncDummy = includeDummy;
            connectNetwork();
        }
        /// <summary>
        /// The return value is always true, and the constructor ignores it.
        /// </summary>
        private bool connectNetwork()
        {
            // The loops here treat Last as the highest valid index, so the array gets Last + 1
            // slots and can be indexed directly by slot number.
            int upper = mStructModel.mDatabase.mArrNodes.Last;
            mNodeNetwork = new NetworkNode[upper + 1];
            // If every slot is null, the scan finds nothing and the first node stays at 1.
            mFirstNode = 1;
            for (int i = 1; i <= upper; i++)
            {
                if (mStructModel.mDatabase.mArrNodes[i] != null)
                {
                    mFirstNode = i;
                    break;
                }
            }
            for (int i = mFirstNode; i <= mStructModel.mDatabase.mArrNodes.Last; i++)
            {
                StructNode thisNode = mStructModel.mDatabase.mArrNodes[i];
                if (thisNode != null)
                {
                    Point3d pt = thisNode.mPoint;
                    // The node keeps its own ID, while its position in the array is its database
                    // slot.
                    mNodeNetwork[i] = new NetworkNode(thisNode.mID, pt);
                }
            }

            int lastN = mStructModel.mDatabase.mArrElements.Last;
            for (int i = 1; i <= lastN; i++)
            {
                StructElem elem = mStructModel.mDatabase.mArrElements[i];
                if (elem != null)
                {
                    // A dummy element joins the graph only when the model was built with
                    // includeDummy set.
                    if (!elem.mDummy || mIncDummy)
                    {
                        NetworkNode aNode = mNodeNetwork[elem.mArrTopologyIDs[0]];
                        NetworkNode bNode = mNodeNetwork[elem.mArrTopologyIDs[1]];
                        // The reverse link and the list entry are added only when this call
                        // returns a positive distance, so a pair refused from a's side is never
                        // added from b's side either.
                        double d = aNode.addNeighbourDist(bNode, elem.mID);
                        if (d > 0)
                        {
                            bNode.addNeighbourDist(aNode, elem.mID);
                            ConnectivityDist conDist = new ConnectivityDist(d, aNode.mID, bNode.mID);
                            mConnListDist.Add(conDist);
                        }

                        // This is the count of topology IDs, one more than the upper bound; a
                        // count of two means a line element that contributes only the a-b edge.
                        int upperID = elem.mArrTopologyIDs.GetUpperBound(0) + 1;
                        if (upperID > 2)
                        {
                            //10-12-2014 Assumes same CCW for neighbouring elements
                            NetworkNode cNode = mNodeNetwork[elem.mArrTopologyIDs[2]];
                            d = bNode.addNeighbourDist(cNode, elem.mID);
                            if (d > 0)
                            {
                                cNode.addNeighbourDist(bNode, elem.mID);
                                ConnectivityDist conDist = new ConnectivityDist(d, bNode.mID, cNode.mID);
                                mConnListDist.Add(conDist);
                            }

                            // A fourth corner closes the loop with c-d and a-d, and otherwise the
                            // triangle is closed with a-c.
                            if (upperID > 3)
                            {
                                NetworkNode dNode = mNodeNetwork[elem.mArrTopologyIDs[3]];
                                d = cNode.addNeighbourDist(dNode, elem.mID);
                                if (d > 0)
                                {
                                    dNode.addNeighbourDist(cNode, elem.mID);
                                    ConnectivityDist conDist = new ConnectivityDist(d, cNode.mID, dNode.mID);
                                    mConnListDist.Add(conDist);
                                }

                                d = aNode.addNeighbourDist(dNode, elem.mID);
                                if (d > 0)
                                {
                                    dNode.addNeighbourDist(aNode, elem.mID);
                                    ConnectivityDist conDist = new ConnectivityDist(d, aNode.mID, dNode.mID);
                                    mConnListDist.Add(conDist);
                                }
                            }
                            else
                            {
                                d = aNode.addNeighbourDist(cNode, elem.mID);
                                if (d > 0)
                                {
                                    cNode.addNeighbourDist(aNode, elem.mID);
                                    ConnectivityDist conDist = new ConnectivityDist(d, aNode.mID, cNode.mID);
                                    mConnListDist.Add(conDist);
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
        internal class ConnectivityDist
        {
            internal double mDist;
            internal int mNode1;
            internal int mNode2;
            internal ConnectivityDist(double dist, int ID1, int ID2)
            {
                mDist = dist;
                mNode1 = ID1;
                mNode2 = ID2;
            }
        }

        /// <summary>
        /// Both sorts use List.Sort, which is not stable, so links with equal distance may come out
        /// in any order.
        /// </summary>
        internal class ConnList : List<ConnectivityDist>
        {
            internal void SortDescending()
            {
                Sort(compare_Descending);
            }
            /// <summary>
            /// Returns -1 when A is longer, which puts the longest link first; for example,
            /// distances 2, 5 and 3 sort to 5, 3 and 2.
            /// </summary>
            private static int compare_Descending(ConnectivityDist A, ConnectivityDist B)
            {
                if (A.mDist > B.mDist)
                    return -1;
                else if (A.mDist < B.mDist)
                    return 1;
                return 0;
            }
            internal void SortAscending()
            {
                Sort(compare_Ascending);
            }
            private static int compare_Ascending(ConnectivityDist A, ConnectivityDist B)
            {
                if (A.mDist < B.mDist)
                    return -1;
                else if (A.mDist > B.mDist)
                    return 1;
                return 0;
            }
        }
    }
}
