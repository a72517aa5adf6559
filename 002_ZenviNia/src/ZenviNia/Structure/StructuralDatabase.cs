/*
 * Stores the nodes, points, curves and elements of one StructureModel in StructureArray
 * containers, and keeps two StructOctTree indexes, one for nodes and one for points. The
 * find-or-create methods look up an existing entry near a coordinate within a tolerance before
 * taking a free ID from nextBlank. Adding a curve or element records it on each existing node
 * named in its topology IDs. Deleting and releasing undo those links, and releaseNode removes a
 * node once nothing refers to it and its mGHRefs has dropped to zero or below. Both trees are
 * built on first use when still null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using ZenviNia.Geometry;
using ZenviNia.Structure.Elements;

namespace ZenviNia.Structure
{
  internal class StructuralDatabase
  {
    /// <summary>
    /// Every container is listed here, so resetModel can reset them all together.
    /// </summary>
    internal List<IStructureArray> mStructureArrays = new List<IStructureArray>();
    internal string mFileName = "";
    internal string mFilePath = "";
    internal StructureModel mOwner = null;

    internal StructureArray<StructElem> mArrElements = null;

    /// <summary>
    /// Default search tolerance for findNode and the tolerance used when a tree is first built by a
    /// lookup.
    /// </summary>
    internal double mNodeTol = 0.001;

    internal StructureArrayAdvanced<StructNode> mArrNodes = null;
    internal StructureArray<StructLine> mArrCurves = null;

    internal StructureArray<StructNode> mArrPoints = null;

    private StructOctTree mPointTree;

    private StructOctTree mNodeTree;

    /// <summary>
    /// Creates each container with the owner and 0 and registers it in mStructureArrays.
    /// </summary>
    internal StructuralDatabase(StructureModel owner)
    {
      mOwner = owner;
      mStructureArrays.Add(mArrElements = new StructureArray<StructElem>(owner, 0));
      mStructureArrays.Add(mArrElements = new StructureArray<StructElem>(owner, 0));
      mStructureArrays.Add(mArrNodes = new StructureArrayAdvanced<StructNode>(owner, 0));
      mStructureArrays.Add(mArrCurves = new StructureArray<StructLine>(owner, 0));
      mStructureArrays.Add(mArrPoints = new StructureArray<StructNode>(owner, 0));
    }
    /// <summary>
    /// Resets every container, passing deleteObjs on, and replaces the node tree with a new, empty
    /// one.
    /// </summary>
    internal void resetModel(bool deleteObjs)
    {
      foreach (IStructureArray arr in mStructureArrays)
        arr.Reset(mOwner, deleteObjs);
      mNodeTree = new StructOctTree(this, true);
    }
    /// <summary>
    /// Reuses a node within mNodeTol. Otherwise a new node takes the ID nextBlank gives when
    /// searching from 1.
    /// </summary>
    internal StructNode findOrCreateNode(Point3d coords)
    {
      StructNode retVal = findNode(coords);
      if (retVal == null)
      {
        int iNodeLower = mArrNodes.nextBlank(1);
        retVal = new StructNode(iNodeLower, coords);
        addNode(retVal);
      }
      return retVal;
    }
    /// <summary>
    /// lowID is where the search for a free ID starts, and createNode leaves it one past the new
    /// ID, so a series of calls keeps scanning forward. created tells whether a new node was made.
    /// </summary>
    internal StructNode findOrCreateNode(Point3d coords, ref int lowID, out bool created)
    {
      StructNode node = findNode(coords);
      created = false;
      if (node == null)
      {
        created = true;
        node = createNode(coords, ref lowID);
      }
      return node;
    }
    internal StructNode findOrCreateNode(Point3d coords, ref int lowID, double coincTol, out bool created)
    {
      // A negative coincTol skips the search, so a node is created even on top of an existing one.
      if (coincTol < 0)
      {
        created = true;
        return createNode(coords, ref lowID);
      }
      StructNode node = findNode(coords, coincTol);
      created = false;
      if (node == null)
      {
        created = true;
        node = createNode(coords, ref lowID);
      }
      return node;
    }
    internal StructNode createNode(Point3d coords, ref int lowID)
    {
      // lowID becomes the ID nextBlank gives, the node takes it, and lowID then ends one past it.
      lowID = mArrNodes.nextBlank(lowID);
      StructNode result = new StructNode(lowID++, coords);
      addNode(result);
      return result;
    }
    internal StructNode findNode(Point3d coords)
    {
      if (mNodeTree == null)
      {
        mNodeTree = new StructOctTree(this, true, mNodeTol);
      }
      int id = mNodeTree.Find(coords, mNodeTol);
      // Find gives IDs from 1 up, and values below 1 mean no node lies within the tolerance.
      if (id < 1)
        return null;
      return mArrNodes[id];
    }
    internal StructNode findNode(Point3d coords, double coincTol)
    {
      // When this lookup builds the tree, the tree's tolerance comes from this coincTol rather
      // than mNodeTol.
      if (mNodeTree == null)
        mNodeTree = new StructOctTree(this, true, coincTol);
      int id = mNodeTree.Find(coords, coincTol);
      if (id < 1)
        return null;
      return mArrNodes[id];
    }

    internal StructNode findOrCreatePoint(Point3d coords)
    {
      StructNode retVal = findPoint(coords);
      if (retVal == null)
      {
        int iNodeLower = mArrPoints.nextBlank(1);
        retVal = new StructNode(iNodeLower, coords);
        addPoint(retVal);
      }
      return retVal;
    }
    /// <summary>
    /// coincTol only decides whether to search. The search itself uses the point tree's own
    /// tolerance through findPoint.
    /// </summary>
    internal StructNode findOrCreatePoint(Point3d coords, ref int lowID, double coincTol, out bool created)
    {
      if (coincTol < 0)
      {
        created = true;
        return createPoint(coords, ref lowID);
      }
      StructNode node = findPoint(coords);
      created = false;
      if (node == null)
      {
        created = true;
        lowID = mArrPoints.nextBlank(lowID);
        node = new StructNode(lowID, coords);
        lowID = mArrPoints.nextBlank(lowID);
        addPoint(node);
      }
      return node;
    }
    internal StructNode findPoint(Point3d coords)
    {
      // The point tree is built on first use, as the node tree is.
      if (mPointTree == null)
        mPointTree = new StructOctTree(this, false, mNodeTol);
      int id = mPointTree.Find(coords, mPointTree.mTol);
      if (id < 1)
        return null;
      return mArrPoints[id];
    }
    internal StructNode createPoint(Point3d coords, ref int lowID)
    {
      lowID = mArrPoints.nextBlank(lowID);
      StructNode result = new StructNode(lowID++, coords);
      addPoint(result);
      return result;
    }
    /// <summary>
    /// Links the curve to each existing node in its topology, then adds it to mArrCurves and
    /// returns what Add returns; null gives false.
    /// </summary>
    internal bool addLine(StructLine curve)
    {
      if (curve == null)
        return false;
      if (curve.mArrTopologyIDs != null)
      {
        for (int i = curve.mArrTopologyIDs.GetUpperBound(0), k = 0; k <= i; k++)
        {
          StructNode node = mArrNodes[curve.mArrTopologyIDs[k]];
          if (node != null)
            node.connectCurve(curve);
        }
      }
      return mArrCurves.Add(curve);
    }
    /// <summary>
    /// Records the element's ID on each existing topology node. The orientation node, when its ID
    /// is above 0, lists the element in mElementsOriented, and the Contains check keeps that entry
    /// unique.
    /// </summary>
    internal bool addElement(StructElem elem)
    {
      if (elem == null)
        return false;
      if (elem.mArrTopologyIDs != null)
      {
        for (int i = elem.mArrTopologyIDs.GetUpperBound(0), k = 0; k <= i; k++)
        {
          StructNode node = mArrNodes[elem.mArrTopologyIDs[k]];
          if (node != null)
          {
            node.connectElement(elem.mID);
          }
        }
      }
      int iOrientID = elem.mOrientNodeID;
      if (iOrientID > 0)
      {
        StructNode node = mArrNodes[iOrientID];
        if (node != null)
        {
          if (!node.mElementsOriented.Contains(elem.mID))
          {
            node.mElementsOriented.Add(elem.mID);
          }
        }
      }
      return mArrElements.Add(elem);
    }
    internal bool addNode(StructNode node)
    {
      // A node replacing one with the same ID takes over that node's element lists and connected
      // curves, and the old node leaves the tree, so links survive the replacement.
      StructNode prev = mArrNodes[node.mID];
      if (prev != null)
      {
        node.mElementsOriented.AddRange(prev.mElementsOriented);
        node.mElementsConnected.AddRange(prev.mElementsConnected);
        foreach (StructLine ln in prev.mCurvesConnected)
          node.mCurvesConnected.Add(ln);
        mNodeTree.Remove(prev);
      }
      if (mNodeTree == null)
        mNodeTree = new StructOctTree(this, true);
      // The node is tied to the owner model, put in the tree with the tree's tolerance, and then
      // stored in mArrNodes.
      node.mModel = mOwner;
      mNodeTree.Insert(node, mNodeTree.mTol);
      return mArrNodes.Add(node);
    }

    /// <summary>
    /// Same replacement handling as addNode, using the point tree and mArrPoints; mModel is not set
    /// here.
    /// </summary>
    internal bool addPoint(StructNode point)
    {
      StructNode prev = mArrPoints[point.mID];
      if (prev != null)
      {
        point.mElementsOriented.AddRange(prev.mElementsOriented);
        point.mElementsConnected.AddRange(prev.mElementsConnected);
        foreach (StructLine ln in prev.mCurvesConnected)
          point.mCurvesConnected.Add(ln);
        mPointTree.Remove(prev);
      }

      if (mPointTree == null)
        mPointTree = new StructOctTree(this, false, mNodeTol);
      mPointTree.Insert(point, mPointTree.mTol);
      return mArrPoints.Add(point);
    }


    /// <summary>
    /// Takes the node out of the tree and then out of mArrNodes, passing delete on to the
    /// container's Remove.
    /// </summary>
    internal bool removeNode(StructNode node, bool delete)
    {
      mNodeTree.Remove(node);
      mArrNodes.Remove(node.mID, delete);
      return true;
    }
    /// <summary>
    /// Gives false when no node has this ID.
    /// </summary>
    internal bool removeNode(int id, bool delete)
    {
      StructNode node = mArrNodes[id];
      if (node == null)
        return false;
      mNodeTree.Remove(node);
      mArrNodes.Remove(node.mID, delete);
      return true;
    }

    internal bool removePoint(StructNode point, bool delete)
    {
      mPointTree.Remove(point);
      mArrPoints.Remove(point.mID, delete);
      return true;
    }
    internal bool removePoint(int id, bool delete)
    {
      StructNode node = mArrPoints[id];
      if (node == null)
        return false;
      mPointTree.Remove(node);
      mArrPoints.Remove(node.mID, delete);
      return true;
    }

    /// <summary>
    /// Sets the tolerance of both trees. Returns false, changing nothing, when the node tree does
    /// not exist yet.
    /// </summary>
    internal bool setTrees(double tol)
    {
      if (mNodeTree != null)
      {
        mNodeTree.mTol = tol;
        if (mPointTree != null)
          mPointTree.mTol = tol;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Decrements the node's mGHRefs. The node is removed without deleting it only when no element,
    /// orientation or curve refers to it and mGHRefs is zero or below.
    /// </summary>
    internal void releaseNode(StructNode node)
    {
      if (node == null)
        return;
      node.mGHRefs--;
      if ((node.mElementsConnected.Count == 0) && (node.mElementsOriented.Count == 0) && (node.mCurvesConnected.Count == 0) && (node.mGHRefs <= 0))
      {
        removeNode(node, false);
      }
    }
    /// <summary>
    /// Copies the topology IDs before deleteCurve, so the nodes can still be visited once the curve
    /// is gone. Each node's mGHRefs drops here, and releaseNode drops it again. E.g. a node at 1
    /// goes to 0 here, then to -1 in releaseNode, and is removed if nothing else links to it.
    /// </summary>
    public void releaseCurve(int id)
    {
      StructLine line = mArrCurves[id];
      List<int> nodes = new List<int>();
      if (line != null)
      {
        if (line.mArrTopologyIDs != null)
          nodes.AddRange(line.mArrTopologyIDs);
        deleteCurve(line, false);
      }
      for (int i = 0; i < nodes.Count; i++)
      {
        StructNode node = mArrNodes[nodes[i]];
        if (node != null)
        {
          node.mGHRefs--;
          if (node.mGHRefs <= 0)
            releaseNode(node);
        }
      }
    }
    /// <summary>
    /// Unlinks the curve from each existing topology node, then removes it from mArrCurves. Returns
    /// whether Remove gave back an object.
    /// </summary>
    internal bool deleteCurve(StructLine line, bool deleteObj)
    {
      int iLast = 0;
      if (line.mArrTopologyIDs != null)
      {
        iLast = line.mArrTopologyIDs.GetUpperBound(0);
        for (int i = 0; i <= iLast; i++)
        {
          StructNode node = mArrNodes[line.mArrTopologyIDs[i]];
          if (node != null)
            node.disconnectCurve(line);
        }
      }
      return mArrCurves.Remove(line.mID, deleteObj) != null;
    }
    /// <summary>
    /// Scans from the last curve ID down to 1 for a curve of the given type whose third topology ID
    /// is node3 and whose first two are node1 and node2 in either order. Returns null when none
    /// matches. Each curve of that type must have at least three topology IDs, since index 2 is
    /// read.
    /// </summary>
    internal StructLine findLine(StructLine.LINETYPE type, int node1, int node2, int node3)
    {
      int id = mArrCurves.Last;
      while (id > 0)
      {
        StructLine sl = mArrCurves[id];
        if (sl != null)
          if (mArrCurves[id].mLineType == type)
            if (sl.mArrTopologyIDs[2] == node3)
            {
              if ((sl.mArrTopologyIDs[0] == node1) && (sl.mArrTopologyIDs[1] == node2))
                break;
              if ((sl.mArrTopologyIDs[0] == node2) && (sl.mArrTopologyIDs[1] == node1))
                break;
            }
        id--;
      }
      if (id < 1)
        return null;
      return mArrCurves[id];
    }
  }
  /// <summary>
  /// Has no members besides an empty constructor.
  /// </summary>
  internal class StructuralResultsDatabase
  {
    public StructuralResultsDatabase()
    {
    }
  }
}
