/*
 * Builds a connectivity graph over the model's nodes and elements. The constructor stores the
 * model and the hidden-element flag and runs Build straight away. Build makes one SurfaceNode2 per
 * existing node, indexed by node number. It then links each element's nodes around its outline,
 * recording an Edge each time AddNeighborByDistance reports a positive distance. EdgeList can sort
 * those edges by length in either direction.
 */
using System.Collections.Generic ;
using System.ServiceModel;
using System.Security ;
using System.Windows.Forms ;
using Eto.Forms ;

using Rhino ;
using Rhino.DocObjects ;
using Rhino.DocObjects.Tables ;
using Rhino.Commands ;
using Rhino.Input ;
using Rhino.Display ;
using Rhino.Geometry ;
using Rhino.Geometry.Intersect ;

using Grasshopper.Kernel ;
using Grasshopper.Kernel.Data ;
using Grasshopper.Kernel.Types ;
using Grasshopper.Kernel.Special ;

using Newtonsoft.Json ;
using Newtonsoft.Json.Linq ;

using rg = Rhino.Geometry;
using ZenviNia.Structure.Elements;
using ZenviNia.Structure.Props;

/// <summary>
/// Plain holder of analysis settings. Scale defaults to 1 and IsEnabled to true; every other flag
/// defaults to false and every other number to 0.
/// </summary>
internal class AnalysisOptions
{
    internal rg.Vector3d Direction;
    internal bool IsFixed = false, IsReleased = false, HasOffset = false, IsRigid = false, IsLocked = false, IsSymmetric = false;
    internal double Start = 0, End = 0, Scale = 1;
    internal bool IsInverted = false, IsEnabled = true;
}

internal class ConnectivityGraph
{
    internal ZenviNia.Structure.StructureAnalysisModel Model;
    /// <summary>
    /// Indexed directly by node number, so slot 0 and the slots of absent nodes stay null.
    /// </summary>
    internal SurfaceNode2[] Nodes = new SurfaceNode2[0];
    internal int FirstNodeIndex;
    internal bool IncludeHidden;
    internal EdgeList Edges = new EdgeList();
    /// <summary>
    /// Build runs during construction, so Nodes and Edges are complete once the object exists, and
    /// later changes to IncludeHidden have no effect.
    /// </summary>
    internal ConnectivityGraph(ZenviNia.Structure.StructureAnalysisModel model, bool includeHidden)
    {
        Model = model;
        IncludeHidden = includeHidden;
        Build();
    }

    private bool Build()
    {
        int lastNode = Model.Database.chd.Last;
        // One extra slot lets the last node number be used as an index. For example, a Last of 8
        // gives slots 0 to 8.
        Nodes = new SurfaceNode2[lastNode + 1];
        FirstNodeIndex = 1;
        // Finds the first non-null node from 1 upward. If none exists, FirstNodeIndex stays 1.
        for (int j = 1; j <= lastNode; j++)
        {
            if (Model.Database.chd[j] == null)
                continue;
            FirstNodeIndex = j;
            break;
        }
        for (int n = FirstNodeIndex; n <= Model.Database.chd.Last; n++)
        {
            ZenviNia.Structure.StructNode node = Model.Database.chd[n];
            if (node == null) continue;
            rg.Point3d point = node.Coordinates;
            Nodes[n] = new SurfaceNode2(node.objectId, point);
        }
        int lastElement = Model.Database.chb.Last;
        for (int l = 1; l <= lastElement; l++)
        {
            ZenviNia.Structure.Elements.StructElem element = Model.Database.chb[l];
            // Elements flagged as dummies are skipped unless hidden ones were requested.
            if (element == null || (element.dummyFlag && !IncludeHidden))
                continue;
            SurfaceNode2 first = Nodes[element.nodeIds[0]];
            SurfaceNode2 second = Nodes[element.nodeIds[1]];
            // The reverse link and the Edge are added only when this call reports a positive
            // distance.
            double distance = first.AddNeighborByDistance(second, element.objectId);
            if (distance > 0)
            {
                second.AddNeighborByDistance(first, element.objectId);
                // Edges record the nodes' objectId values, not their positions in Nodes.
                Edges.Add(new Edge(distance, first.objectId, second.objectId));
            }
            // This count is the length of nodeIds, so two-node elements stop after their single
            // edge.
            int nodeCount = element.nodeIds.GetUpperBound(0) + 1;
            if (nodeCount <= 2) continue;
            SurfaceNode2 third = Nodes[element.nodeIds[2]];
            distance = second.AddNeighborByDistance(third, element.objectId);
            if (distance > 0)
            {
                third.AddNeighborByDistance(second, element.objectId);
                Edges.Add(new Edge(distance, second.objectId, third.objectId));
            }
            // A four-node element gets edges 1-2, 2-3, 3-4 and 4-1, and continue skips the
            // triangle closing below.
            if (nodeCount > 3)
            {
                SurfaceNode2 fourth = Nodes[element.nodeIds[3]];
                distance = third.AddNeighborByDistance(fourth, element.objectId);
                if (distance > 0)
                {
                    fourth.AddNeighborByDistance(third, element.objectId);
                    Edges.Add(new Edge(distance, third.objectId, fourth.objectId));
                }
                distance = first.AddNeighborByDistance(fourth, element.objectId);
                if (distance > 0)
                {
                    fourth.AddNeighborByDistance(first, element.objectId);
                    Edges.Add(new Edge(distance, first.objectId, fourth.objectId));
                }
                continue;
            }
            // A three-node element is closed with edge 1-3, giving the ring 1-2, 2-3, 3-1.
            distance = first.AddNeighborByDistance(third, element.objectId);
            if (distance <= 0)
                continue;
            third.AddNeighborByDistance(first, element.objectId);
            Edges.Add(new Edge(distance, first.objectId, third.objectId));
        }
        return true;
    }

    internal class Edge
    {
        internal double Length;
        internal int StartNode, EndNode;
        internal Edge(double length, int startNode, int endNode)
        {
            Length = length;
            StartNode = startNode;
            EndNode = endNode;
        }
    }

    internal class EdgeList : List<Edge>
    {
        internal void SortDescending()
        {
            Sort(compareDescending);
        }

        /// <summary>
        /// Returns -1 when a is longer, so the longest edge comes first. List.Sort is not stable,
        /// so edges of equal length may swap places.
        /// </summary>
        private static int compareDescending(Edge a, Edge b)
        {
            if (a.Length > b.Length)
                return -1;
            if (a.Length < b.Length)
                return 1;
            return 0;
        }

        internal void SortAscending()
        {
            Sort(compareAscending);
        }

        /// <summary>
        /// The mirror of compareDescending, so the shortest edge comes first.
        /// </summary>
        private static int compareAscending(Edge a, Edge b)
        {
            if (a.Length < b.Length)
                return -1;
            if (a.Length > b.Length)
                return 1;
            return 0;
        }
    }
}
