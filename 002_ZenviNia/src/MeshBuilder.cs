using System;
using System.Collections.Generic;
using System.Linq;
using ZenviNia.Ifc;

/// <summary>
/// Handles the creation of faces. Keeps track of the vertex points and indices for a polygon face mesh model used for export to IFC
/// </summary>
internal class MeshBuilder
{
    // Keeps track of point geometry (list of points and list of indices) no dulpications
    internal ZenviNia.Geometry.NodeOctree Octree = null;
    internal List<Vertex> Points = new List<Vertex>();
    internal List<IndexedFace> Faces = new List<IndexedFace>();

    /// <summary>
    /// Creates an octree to handle keeping track of the point geometry (list of points and list of indices) no dulpications
    /// Initializes the model to have a null element so we can use 1 based instead of 0 based for easy export to STEP format
    /// </summary>
    internal MeshBuilder(double tol, Rhino.Geometry.BoundingBox bbox)
    {
        // The null placeholder makes each Vertex.Index match the 1 based position in the exported
        // point list, e.g. the first real point gets Index 1.
        Points.Add(null);
        Octree = new ZenviNia.Geometry.NodeOctree(tol, bbox);
    }

    /// <summary>
    /// Adds a point to the point cloud model, or returns the existing point at that location
    /// </summary>
    internal Vertex FindOrAddPoint(Rhino.Geometry.Point3d v)
    {
        return FindOrAddPointWithTag(v, -1);
    }
    /// <summary>
    /// As above but tags a newly added point
    /// </summary>
    internal Vertex FindOrAddPointWithTag(Rhino.Geometry.Point3d v, int colourIndex)
    {
        // Points within the octree tolerance are merged, so the returned vertex can lie slightly
        // away from v.
        ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation> node = Octree.FindPoint(v);
        if (node != null)
            return Points[node.Item];
        // The tag is only set on a new point; a merged point keeps the tag it was created with.
        Vertex ret = new Vertex(Points.Count, v) { Tag = colourIndex };
        Points.Add(ret);
        Octree.AddPoint(ret.Index, v);
        return ret;
    }
    /// <summary>
    /// Converts the point cloud model to an IfcCartesianPointList3D and returns it with the faces as a triangulated or polygonal face set
    /// </summary>
    /// <param name="db"></param>
    /// <param name="stepIds">Collects the step ids of the created entities, may be null</param>
    /// <param name="closed">Marks the face set as closed</param>
    /// <returns></returns>
    internal IfcTessellatedFaceSet ToIfcTessellatedFaceSet(DatabaseIfc db, List<int> stepIds, bool closed)
    {
        //Make a list of all the points used in the model (skipping the null entry)
        List<Rhino.Geometry.Point3d> pts = new List<Rhino.Geometry.Point3d>();
        // Skipping the placeholder keeps list position n equal to Vertex index n under 1 based IFC
        // indexing.
        foreach (Vertex pt in Points.Skip(1)) { pts.Add(pt.Point); }

        IfcCartesianPointList3D pointlist = new IfcCartesianPointList3D(db, pts);

        // One face with more than three indices or with a hole makes the whole set polygonal.
        IndexedFace complexFace = Faces.Where(x => x.Indices.Count > 3 || x.Voids.Count > 0).FirstOrDefault();
        if (complexFace == null)
        {
            //if no polygon faces then create as Facets... 
            //get a list of triangle facets defined by point indices (Tuple)
            List<Tuple<int, int, int>> ff = Faces.ConvertAll(x => new Tuple<int, int, int>(x.Indices[0], x.Indices[1], x.Indices[2]));

            //create an IfcTriangulatedFaceSet IFC object
            IfcTriangulatedFaceSet tFacets = new IfcTriangulatedFaceSet(pointlist, ff);
            if (stepIds != null)
            {
                // Ids are added in creation order, point list first, so dependencies come before
                // the set that uses them.
                stepIds.Add(pointlist.StepId);
                stepIds.Add(tFacets.StepId);
            }
            if (closed)
                tFacets.Closed = true;
            return tFacets;
        }
        else
        {
            //create a list of 'Faces' defines by a list of indices
            List<IfcIndexedPolygonalFace> faces = Faces.ConvertAll(x => x.ToIfcFace(db));

            //create an IfcPolygonalFaceSet object
            IfcPolygonalFaceSet pFaces = new IfcPolygonalFaceSet(pointlist, faces);
            if (closed)
                pFaces.Closed = true;
            if (stepIds != null)
            {
                stepIds.Add(pointlist.StepId);
                // In the polygonal case each face is its own entity, so face ids come between the
                // point list and the set.
                stepIds.AddRange(faces.ConvertAll(x => x.StepId));
                stepIds.Add(pFaces.StepId);
            }
            return pFaces;
        }
    }
    /// <summary>
    /// Creates a face representation using standard IFC classes (IfcFace etc) instead of a mesh with point coordinates and index face sets
    /// </summary>
    internal List<IfcFace> BuildIfcFaces(DatabaseIfc db)
    {
        //Converted equivalent points for export
        List<IfcCartesianPoint> Building3dFaceIndicesCartesianPoint = new List<IfcCartesianPoint>();
        // Slot 0 stays null so that a Vertex index can look up its IFC point directly.
        Building3dFaceIndicesCartesianPoint.Add(null);
        foreach (Vertex ps in Points.Skip(1)) // Points[0] should be null and we want IFC model in 1 based indexing so skip 1
        {
            IfcCartesianPoint pt = new IfcCartesianPoint(db, ps.Point);
            // The list is padded with nulls up to ps.Index, so a gap in the indices cannot cause
            // an out-of-range write.
            while (Building3dFaceIndicesCartesianPoint.Count <= ps.Index)
                Building3dFaceIndicesCartesianPoint.Add(null);
            Building3dFaceIndicesCartesianPoint[ps.Index] = pt; // Shoud wqork out the same
        }
        List<IfcFace> ret = new List<IfcFace>();

        // Create faces from the indexed faces but build them out from the point locations using IFC classes
        foreach (IndexedFace ff in Faces)
        {
            List<int> indices = ff.Indices;
            List<IfcCartesianPoint> points = new List<IfcCartesianPoint>();
            // Starting from the last index also drops a closing vertex that repeats the first one,
            // e.g. 1,2,3,1 becomes 1,2,3.
            int prevIndex = indices.Last(); // Don't add duplicates
            foreach (int i in indices)
            {
                if (prevIndex == i) continue; //Shouldn't be any duplicates just in case
                points.Add(Building3dFaceIndicesCartesianPoint[i]);
                prevIndex = i;
            }
            // A face left with fewer than three distinct points is skipped, and its holes are
            // skipped with it.
            if (points.Count > 2) //Must have an outer loop to make a surface, if there's only an inner hole then do nothing or all subsequent faces fail....
            {
                IfcPolyLoop pl = new IfcPolyLoop(points);
                IfcFaceOuterBound outerLoop = new IfcFaceOuterBound(pl, true);
                IfcFace f = new IfcFace(outerLoop);
                foreach (List<int> ind in ff.Voids)
                {
                    // Hole loops are used as stored and are not checked for repeated points.
                    pl = new IfcPolyLoop(ind.Select(x => Building3dFaceIndicesCartesianPoint[x]));
                    IfcFaceBound innerLoop = new IfcFaceBound(pl, true);
                    f.Bounds.Add(innerLoop);
                }
                ret.Add(f);
            }
        }
        return ret;
    }
}
