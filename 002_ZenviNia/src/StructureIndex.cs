/*
 * Keeps a structural model's arrays of elements, nodes, lines and support nodes, plus two spatial
 * indexes that find nodes by position within a tolerance. The find-or-create methods look a point
 * up in the matching index. When no node is near, they build one in a slot the array reports free
 * and register it in both the index and the array. Adding lines and elements records their ids on
 * the nodes they touch. The removal methods lower a node's Status2 count and drop the node from
 * the index and array once nothing refers to it. Both indexes are built on first use, and
 * ResetArrays replaces the node index.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using ZenviNia.Structure;

internal class StructureIndex
{
    private SpatialIndex supportNodeIndex;
    private SpatialIndex nodeIndex;
    /// <summary>
    /// Holds every array created in the constructor, so ResetArrays can reset them all in one loop.
    /// </summary>
    internal List<IStructureArray> StructureArrays = new List<IStructureArray>();
    internal string Label = "";
    internal string Remarks = "";
    internal StructureModel Model = null;
    internal StructureArray<ZenviNia.Structure.Elements.StructElem> Elements = null;
    // Older and obfuscated names of the element array, node array and tolerance used by callers.
    internal StructureArray<ZenviNia.Structure.Elements.StructElem> mArrElements => Elements;
    internal StructureArray<ZenviNia.Structure.Elements.StructElem> chb => Elements;
    /// <summary>
    /// The default of 0.001 is the search radius for FindNodeByPoint and the tolerance given to
    /// indexes built lazily; the properties below read and write this same field.
    /// </summary>
    internal double PointTolerance = 0.001;
    internal double mNodeTol { get => PointTolerance; set => PointTolerance = value; }
    internal double Settings { get => PointTolerance; set => PointTolerance = value; }
    internal StructureArrayAdvanced<StructNode> Nodes = null;
    internal StructureArrayAdvanced<StructNode> mArrNodes => Nodes;
    internal StructureArrayAdvanced<StructNode> mNodes => Nodes;
    internal StructureArrayAdvanced<StructNode> chd => Nodes;
    internal StructureArray<StructLine> Lines = null;
    internal StructureArray<StructNode> SupportNodes = null;

    /// <summary>
    /// Each array is built with the model and appended to StructureArrays as its field is assigned.
    /// </summary>
    internal StructureIndex(StructureModel model)
    {
        this.Model = model;
        this.StructureArrays.Add(this.Elements = new StructureArray<ZenviNia.Structure.Elements.StructElem>(model));
        this.StructureArrays.Add(this.Elements = new StructureArray<ZenviNia.Structure.Elements.StructElem>(model));
        this.StructureArrays.Add(this.Nodes = new StructureArrayAdvanced<StructNode>(model));
        this.StructureArrays.Add(this.Lines = new StructureArray<StructLine>(model));
        this.StructureArrays.Add(this.SupportNodes = new StructureArray<StructNode>(model));
    }

    /// <summary>
    /// Resets every registered array with the purge flag, then replaces the node index with a new
    /// one built without an explicit tolerance; the support node index is left as it was.
    /// </summary>
    internal void ResetArrays(bool purge)
    {
        foreach (IStructureArray i in this.StructureArrays)
            i.Reset(this.Model, purge);
        this.nodeIndex = new SpatialIndex(this, true);
    }

    /// <summary>
    /// The free-slot search starts at 1, so a new node takes the lowest free id rather than
    /// continuing from a caller's counter as CreateNodeAt does.
    /// </summary>
    internal StructNode GetOrAddNode(Point3d pt)
    {
        StructNode ret = this.FindNodeByPoint(pt);
        if (ret == null)
        {
            ret = new StructNode(this.Nodes.FindFreeSlot(1), pt);
            this.AddNode(ret);
        }
        return ret;
    }
    /// <summary>
    /// nextId is the starting slot for the search and, when a node is created, comes back as one past
    /// the slot used.
    /// </summary>
    internal StructNode FindOrCreateNode(Point3d pt, ref int nextId, out bool isNewNode)
    {
        StructNode ret = this.FindNodeByPoint(pt);
        isNewNode = false;
        if (ret == null)
        {
            isNewNode = true;
            ret = this.CreateNodeAt(pt, ref nextId);
        }
        return ret;
    }
    internal StructNode findOrCreateNode(Point3d pt, ref int nextId, out bool isNewNode) { return FindOrCreateNode(pt, ref nextId, out isNewNode); }
    internal StructNode chk(Point3d pt, ref int nextId, out bool isNewNode) { return FindOrCreateNode(pt, ref nextId, out isNewNode); }
    /// <summary>
    /// A negative tol skips the lookup and always creates a node, even where one already sits;
    /// otherwise tol replaces PointTolerance as the search radius.
    /// </summary>
    internal StructNode FindOrCreateNodeWithTolerance(Point3d pt, ref int nextId, double tol, out bool isNewNode)
    {
        if (tol < 0)
        {
            isNewNode = true;
            return this.CreateNodeAt(pt, ref nextId);
        }
        StructNode ret = this.FindNodeWithinTolerance(pt, tol);
        isNewNode = false;
        if (ret == null)
        {
            isNewNode = true;
            ret = this.CreateNodeAt(pt, ref nextId);
        }
        return ret;
    }
    /// <summary>
    /// FindFreeSlot moves nextId forward to a free slot; the post-increment then leaves nextId ready for
    /// the next call.
    /// </summary>
    internal StructNode CreateNodeAt(Point3d pt, ref int nextId)
    {
        // If nextId is 5 and FindFreeSlot returns 7, the node gets id 7 and nextId comes back as
        // 8.
        nextId = this.Nodes.FindFreeSlot(nextId);
        StructNode ret = new StructNode(nextId++, pt);
        this.AddNode(ret);
        return ret;
    }

    /// <summary>
    /// Find returns a node id; any value below 1 means no node is near enough, so id 0 never names
    /// a node.
    /// </summary>
    internal StructNode FindNodeByPoint(Point3d pt)
    {
        if (this.nodeIndex == null)
            this.nodeIndex = new SpatialIndex(this, true, this.PointTolerance);
        int fuzzynum = this.nodeIndex.Find(pt, this.PointTolerance);
        if (fuzzynum >= 1)
            return this.Nodes[fuzzynum];
        return null;
    }

    internal StructNode FindNodeWithinTolerance(Point3d pt, double tol)
    {
        // Only the first search to build the index passes tol to its constructor; later searches
        // reuse that index and pass their own tol to Find.
        if (this.nodeIndex == null)
            this.nodeIndex = new SpatialIndex(this, true, tol);
        int fuzzynum = this.nodeIndex.Find(pt, tol);
        if (fuzzynum >= 1)
            return this.Nodes[fuzzynum];
        return null;
    }

    /// <summary>
    /// Support nodes live in their own array and index, apart from the regular nodes.
    /// </summary>
    internal StructNode GetOrAddSupportNode(Point3d pt)
    {
        StructNode ret = this.FindSupportNode(pt);
        if (ret == null)
        {
            ret = new StructNode(this.SupportNodes.FindFreeSlot(1), pt);
            this.AddSupportNode(ret);
        }
        return ret;
    }

    /// <summary>
    /// A negative tol forces a new support node; otherwise the lookup is FindSupportNode, which
    /// searches with the support index's stored tolerance rather than tol.
    /// </summary>
    internal StructNode GetOrAddSupportNodeWithTolerance(Point3d pt, ref int nextId, double tol, out bool isNewNode)
    {
        if (tol < 0)
        {
            isNewNode = true;
            return this.CreateSupportNodeAt(pt, ref nextId);
        }
        else
        {
            StructNode n = this.FindSupportNode(pt);
            isNewNode = false;
            if (n == null)
            {
                isNewNode = true;
                nextId = SupportNodes.FindFreeSlot(nextId);
                n = new ZenviNia.Structure.StructNode(nextId, pt);
                nextId = SupportNodes.FindFreeSlot(nextId);
                AddSupportNode(n);
                return n;
            }
            else
                return n;
        }
    }

    /// <summary>
    /// The support index is built on first use, as the node index is.
    /// </summary>
    internal StructNode FindSupportNode(Point3d pt)
    {
        if (this.supportNodeIndex == null)
            this.supportNodeIndex = new SpatialIndex(this, false, this.PointTolerance);
        // Searching with the index's stored Tolerance means a value set through SetTolerance takes
        // effect here.
        int fuzzynum = this.supportNodeIndex.Find(pt, this.supportNodeIndex.Tolerance);
        if (fuzzynum >= 1)
            return this.SupportNodes[fuzzynum];
        return null;
    }

    internal StructNode CreateSupportNodeAt(Point3d pt, ref int nextId)
    {
        nextId = this.SupportNodes.FindFreeSlot(nextId);
        StructNode ret = new StructNode(nextId++, pt);
        this.AddSupportNode(ret);
        return ret;

    }
    /// <summary>
    /// Each endpoint node that exists gets a reference to the line before the line is stored;
    /// missing endpoint nodes are skipped, and a null line returns false.
    /// </summary>
    internal bool AddLine(StructLine line)
    {
        if (line == null)
            return false;
        if (line.EndpointIndices != null)
        {
            for (int i = 0; i <= line.EndpointIndices.GetUpperBound(0); i++)
            {
                StructNode node = this.Nodes[line.EndpointIndices[i]];
                if (node != null)
                    node.AddLine(line);
            }
        }
        return this.Lines.Add(line);
    }
    /// <summary>
    /// Every node listed in nodeIds records the element's objectId. A positive orientation is read
    /// as a node id, and that node keeps the element id in ReservedIds only once. Those ids keep
    /// the node from being removed by RemoveNodeIfUnused.
    /// </summary>
    internal bool AddElement(ZenviNia.Structure.Elements.StructElem elem)
    {
        if (elem == null)
            return false;
        if (elem.nodeIds != null)
        {
            for (int i = 0; i <= elem.nodeIds.GetUpperBound(0); i++)
            {
                StructNode node = this.Nodes[elem.nodeIds[i]];
                if (node != null)
                    node.AddElementId(elem.objectId);
            }
        }
        if (elem.orientation > 0)
        {
            StructNode node = this.Nodes[elem.orientation];
            if (node != null && !node.ReservedIds.Contains(elem.objectId))
                node.ReservedIds.Add(elem.objectId);
        }
        return this.Elements.Add(elem);
    }
    internal bool addElement(ZenviNia.Structure.Elements.StructElem elem) { return AddElement(elem); }
    internal bool chu(ZenviNia.Structure.Elements.StructElem elem) { return AddElement(elem); }
    /// <summary>
    /// When a node already holds this id, its reserved ids, element ids and lines carry over to the
    /// new node, and the old one leaves the index. Replacing a node therefore keeps its
    /// connections.
    /// </summary>
    internal bool AddNode(StructNode node)
    {
        StructNode old = this.Nodes[node.objectId];
        if (old != null)
        {
            node.ReservedIds.AddRange(old.ReservedIds);
            node.ElementIds.AddRange(old.ElementIds);
            foreach (StructLine sl in old.Lines)
                node.Lines.Add(sl);
            this.nodeIndex.Remove(old);
        }
        if (this.nodeIndex == null)
            this.nodeIndex = new SpatialIndex(this, true);
        node.model = this.Model;
        this.nodeIndex.Insert(node, this.nodeIndex.Tolerance);
        return this.Nodes.Add(node);
    }

    /// <summary>
    /// Works like AddNode, but on the support node array and the support index.
    /// </summary>
    internal bool AddSupportNode(StructNode node)
    {
        StructNode old = this.SupportNodes[node.objectId];
        if (old != null)
        {
            node.ReservedIds.AddRange(old.ReservedIds);
            node.ElementIds.AddRange(old.ElementIds);
            foreach (StructLine sl in old.Lines)
                node.Lines.Add(sl);
            this.supportNodeIndex.Remove(old);
        }
        if (this.supportNodeIndex == null)
            this.supportNodeIndex = new SpatialIndex(this, false, this.PointTolerance);
        this.supportNodeIndex.Insert(node, this.supportNodeIndex.Tolerance);
        return this.SupportNodes.Add(node);
    }

    /// <summary>
    /// Removes the node from the spatial index, then from Nodes by id; renumber is passed straight
    /// to RemoveByID.
    /// </summary>
    internal bool SetNodeFlag(StructNode node, bool renumber)
    {
        SpatialIndex index = this.nodeIndex;
        StructNode n = node;
        index.Remove(n);
        this.Nodes.RemoveByID(node.objectId, renumber);
        return true;
    }
    /// <summary>
    /// Returns false when no node holds the id, leaving the index unchanged.
    /// </summary>
    internal bool SetNodeFlagById(int nodeId, bool renumber)
    {
        StructNode node = this.Nodes[nodeId];
        if (node == null)
            return false;
        this.nodeIndex.Remove(node);
        this.Nodes.RemoveByID(node.objectId, renumber);
        return true;
    }

    internal bool SetSupportNodeFlag(StructNode node, bool renumber)
    {
        SpatialIndex index = this.supportNodeIndex;
        StructNode n = node;
        index.Remove(n);
        this.SupportNodes.RemoveByID(node.objectId, renumber);
        return true;

    }
    internal bool SetSupportNodeFlagById(int nodeId, bool renumber)
    {
        StructNode node = this.SupportNodes[nodeId];
        if (node == null)
            return false;
        this.supportNodeIndex.Remove(node);
        this.SupportNodes.RemoveByID(node.objectId, renumber);
        return true;

    }
    /// <summary>
    /// Acts only once this instance's node index exists. It then writes newTol to the indexes held
    /// by Model.Database and returns true; otherwise it returns false.
    /// </summary>
    internal bool SetTolerance(double newTol)
    {
        if (this.nodeIndex != null)
        {
            this.Model.Database.nodeIndex.Tolerance = newTol;
            if (this.supportNodeIndex != null)
                this.Model.Database.supportNodeIndex.Tolerance = newTol;
            return true;
        }
        return false;
    }
    internal bool setTrees(double newTol) { return SetTolerance(newTol); }
    internal bool cib(double newTol) { return SetTolerance(newTol); }

    /// <summary>
    /// Each call lowers Status2 by one. The node is removed, without renumbering, only when no
    /// element, reserved id or line refers to it and Status2 is at most 0. For example, Status2 of
    /// 2 becomes 1 on the first call and is kept, then 0 on the second, when an empty node goes.
    /// </summary>
    internal void RemoveNodeIfUnused(StructNode node)
    {
        if (node != null)
        {
            node.Status2--;
            if (node.ElementIds.Count == 0 && node.ReservedIds.Count == 0 && node.Lines.Count == 0 && node.Status2 <= 0)
                this.SetNodeFlag(node, false);
        }
    }

    /// <summary>
    /// Endpoint ids are copied before DetachLine runs, so the nodes can still be checked
    /// afterwards. Each endpoint's Status2 drops here and again inside RemoveNodeIfUnused, so
    /// Status2 of 1 ends at -1. An unknown lineId leaves the list empty and changes nothing.
    /// </summary>
    public void RemoveLine(int lineId)
    {
        ZenviNia.Structure.StructLine sl = this.Lines[lineId];
        List<int> endIds = new List<int>();
        if (sl != null)
        {
            if (sl.EndpointIndices != null)
                endIds.AddRange(sl.EndpointIndices);
            this.DetachLine(sl, false);
        }
        for (int i = 0; i < endIds.Count; i++)
        {
            ZenviNia.Structure.StructNode node = this.Nodes[endIds[i]];
            if (node != null)
            {
                node.Status2--;
                if (node.Status2 <= 0)
                    this.RemoveNodeIfUnused(node);
            }
        }

    }

    /// <summary>
    /// Unlinks the line from each endpoint node first, then reports whether RemoveByID found it in
    /// Lines.
    /// </summary>
    internal bool DetachLine(StructLine line, bool renumber)
    {
        if (line.EndpointIndices != null)
        {
            int upper = line.EndpointIndices.GetUpperBound(0);
            for (int i = 0; i <= upper; i++)
            {
                StructNode node = this.Nodes[line.EndpointIndices[i]];
                if (node != null)
                    node.RemoveLine(line);
            }
        }
        return this.Lines.RemoveByID(line.objectId, renumber) != null;
    }

    /// <summary>
    /// Scans ids from Last down to 1, so the newest match wins. Type and third endpoint must match
    /// exactly, and the first two in either order, so endpoints [4,7,9] match node1=7, node2=4,
    /// node3=9. Reaching 0 returns null.
    /// </summary>
    internal StructLine FindLine(StructLine.LINETYPE type, int node1, int node2, int node3)
    {
        int lineId = this.Lines.Last;
        while (lineId > 0)
        {
            if (this.Lines[lineId] != null && this.Lines[lineId].LineType == type)
                if ((this.Lines[lineId].EndpointIndices[2] == node3))
                {
                    if (this.Lines[lineId].EndpointIndices[0] == node1 && this.Lines[lineId].EndpointIndices[1] == node2)
                        break;
                    if (this.Lines[lineId].EndpointIndices[0] == node2 && this.Lines[lineId].EndpointIndices[1] == node1)
                        break;
                }
            lineId--;
        }
        if (lineId < 1)
            return null;
        return this.Lines[lineId];

    }


}
