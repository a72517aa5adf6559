/*
 * Defines a surface node that keeps its neighbouring nodes in angular order around itself.
 * SortByAngle fits a plane through unit directions to the neighbours and turns its normal to agree
 * with ReferenceNormal. It then measures each neighbour's angle in that plane from 0 up to 2π and
 * sorts by it. It also hands the normal to neighbours not yet sorted and returns their ids, so a
 * caller can carry one orientation across a surface. AddNeighborByAngle uses the LocalPlane that
 * SortByAngle leaves, and FindPreviousNeighbor and FindNextNeighbor step around the sorted ring.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using ZenviNia.Structure;

internal class SurfaceNode2 : StructNode
{
    internal List<PositionedNode> Neighbors = new List<PositionedNode>();

    /// <summary>
    /// Cleared by AddNeighborIfNew and set by SortByAngle, which does nothing while it is true.
    /// </summary>
    internal bool IsSorted = false;

    internal bool IsVisited = false;

    internal Vector3d Normal = Vector3d.Unset;

    internal Vector3d Direction = Vector3d.Unset;


    /// <summary>
    /// Orients the fitted normal; a neighbour's SortByAngle sets it, and an unset value is filled
    /// with this node's own normal.
    /// </summary>
    internal Vector3d ReferenceNormal = Vector3d.Unset;

    internal Brep Surface = null;

    internal SurfaceNode2[] Branches = new SurfaceNode2[2];

    internal EdgeSegment[] SortedEdges;

    /// <summary>
    /// AddNeighborByDistance and AddNeighborByAngle raise it on every call, even for duplicates;
    /// AddNeighborIfNew raises it only when a neighbour is added.
    /// </summary>
    internal int Version = 0;

    internal Plane LocalPlane = Plane.Unset;

    internal Point3d[] Points;

    internal double ArcStart;

    internal double ArcEnd;

    public SurfaceNode2()
    {
    }

    internal SurfaceNode2(int num, Rhino.Geometry.Point3d pt)
        : base(num, pt)
    {
    }

    /// <summary>
    /// Appends with position 0 and returns the distance to the node; a node already present returns
    /// 0, as a coincident node would.
    /// </summary>
    internal double AddNeighborByDistance(SurfaceNode2 node, int tag)
    {
        Version++;
        PositionedNode pair = new PositionedNode(node, 0, tag);
        foreach (PositionedNode existing in Neighbors)
            if (existing.Node.objectId == pair.Node.objectId)
            { return 0; }
        Neighbors.Add(pair);
        return Coordinates.DistanceTo(pair.Node.Coordinates);

    }

    /// <summary>
    /// Projects the node onto LocalPlane and maps it into plane coordinates. acos of the unit
    /// vector's x part gives 0 to π, mirrored to 2π minus that when y is negative, so local
    /// (0,-1,0) yields 3π/2. The loop returns false on an id match only among entries placed before
    /// the insertion point.
    /// </summary>
    internal bool AddNeighborByAngle(SurfaceNode2 node, int tag)
    {
        Version++;
        Point3d p = LocalPlane.ClosestPoint(node.Coordinates);
        p.Transform(Transform.ChangeBasis(Plane.WorldXY, LocalPlane));
        Vector3d v = new Vector3d(p.X, p.Y, p.Z);
        v.Unitize();
        double radians = Math.Acos(v * Vector3d.XAxis);
        if (v.Y < 0)
            radians = 2 * Math.PI - radians;
        PositionedNode pair = new PositionedNode(node, radians, tag);
        int i = 0;
        for (; i < Neighbors.Count; i++)
        {
            if (Neighbors[i].Node.objectId == pair.Node.objectId)
                return false;
            if (radians < Neighbors[i].Position)
                break;
        }
        Neighbors.Insert(i, pair);
        return true;
    }
    /// <summary>
    /// IsSorted is cleared even when the node is already present and false is returned.
    /// </summary>
    internal bool AddNeighborIfNew(SurfaceNode2 node, int tag)
    {
        IsSorted = false;
        for (int i = 0; i < Neighbors.Count; i++)
            if (Neighbors[i].Node.objectId == node.objectId)
                return false;
        Version++;
        Neighbors.Add(new PositionedNode(node, 0, tag));
        return true;
    }

    internal List<int> SortByAngle()
    {
        if (!IsSorted)
        {
            Point3d center = Coordinates;
            List<Point3d> pts = new List<Point3d>();
            SortedEdges = new EdgeSegment[Neighbors.Count];
            Points = new Point3d[Neighbors.Count];
            for (int i = 0; i < Neighbors.Count; i++)
            {
                Point3d other = Neighbors[i].Node.Coordinates;
                Vector3d d = other - center;
                d.Unitize();
                pts.Add(center + d);
            }
            // Adding the centre gives the fit three points as soon as there are two neighbours.
            pts.Add(center);
            LocalPlane = new Plane();
            Vector3d z = ReferenceNormal;
            if (!z.IsValid)
                z = new Vector3d(0, 0, 1);
            // With fewer than two neighbours no plane is fitted, and z stays ReferenceNormal or
            // world Z.
            if (pts.Count > 2)
            {
                Plane.FitPlaneToPoints(pts, out LocalPlane);
                z = LocalPlane.ZAxis;
                z.Unitize();
            }
            if (ReferenceNormal.IsValid)
            {
                // IsParallelTo gives -1 for opposite directions, which are flipped; for
                // non-parallel vectors, an angle above 90 degrees flips z as well.
                int parallel = z.IsParallelTo(ReferenceNormal);
                if (parallel == -1) z.Reverse();
                else
                {
                    if (parallel == 0)
                    {
                        double radians = ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(z, ReferenceNormal);
                        if (radians > Math.PI / 2)
                            z.Reverse();
                    }
                }
            }
            else
                ReferenceNormal = z;
            Normal = z;
            // The plane is rebuilt at the centre around z alone, so the x axis that angles are
            // measured from is chosen by the Plane constructor.
            LocalPlane = new Plane(center, z);
            Transform toLocal = Transform.ChangeBasis(Plane.WorldXY, LocalPlane);
            for (int i = 0; i < Neighbors.Count; i++)
            {
                Point3d p = LocalPlane.ClosestPoint(pts[i]);
                p.Transform(toLocal);
                Vector3d v = new Vector3d(p.X, p.Y, p.Z);
                v.Unitize();
                double radians = Math.Acos(v * Vector3d.XAxis);
                if (v.Y < 0)
                    radians = 2 * Math.PI - radians;
                Neighbors[i].Position = radians;
            }
            Neighbors.Sort(PositionedNode.CompareByPosition);
            IsSorted = true;
            List<int> ret = new List<int>(Neighbors.Count);
            // Only neighbours not yet sorted receive z and are returned, so each node is handed on
            // while unsorted.
            for (int i = 0; i < Neighbors.Count; i++)
                if (!(Neighbors[i].Node.IsSorted))
                {
                    Neighbors[i].Node.ReferenceNormal = z;
                    ret.Add(Neighbors[i].Node.objectId);
                }
            return ret;
        }
        // Null, unlike an empty list, means the node was already sorted and nothing was
        // recomputed.
        return null;
    }

    public override string ToString()
    {
        string val = "Node " + objectId + " : ";
        for (int i = 0; i < Neighbors.Count; i++)
            val = val + Neighbors[i].Node.objectId + ", ";
        return val;
    }

    /// <summary>
    /// Returns the index before the neighbour with id num, wrapping from 0 to n-1; with 4
    /// neighbours, a match at 2 gives 1.
    /// </summary>
    internal int FindPreviousNeighbor(int num)
    {
        int n = Neighbors.Count;
        int i = 0;
        for (; i < n; i++)
            if (Neighbors[i].Node.objectId == num)
                break;
        if (i == 0)
            i = n;
        return i - 1;
    }

    /// <summary>
    /// Returns the index after the match, with the last wrapping to 0; with 4 neighbours, a match
    /// at 1 gives 2.
    /// </summary>
    internal int FindNextNeighbor(int num)
    {
        int n = Neighbors.Count;
        int i = 0;
        for (; i < n; i++)
            if (Neighbors[i].Node.objectId == num)
                break;
        if (i == n - 1)
            return 0;
        return i + 1;
    }




}
