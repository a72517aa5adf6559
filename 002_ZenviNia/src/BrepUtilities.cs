/*
 * Provides brep helpers for Rhino: rejoining a brep from its faces, a boolean difference that
 * retries at other tolerances, finding a plane for a nearly planar face, building edge surfaces,
 * splitting faces at tangents, and separating single-loop holes into their own solids. It also
 * recognizes prism-shaped solids as extrusions, and runs an interactive command that replaces such
 * brep objects in a document with Extrusion objects. TryBooleanDifference falls back on JoinFaces
 * for invalid pieces. ConvertToExtrusions, ExtrudeFaces and ExtrudeAlongNormal all build their
 * solids through ExtrudeCurves. Failures are mostly reported as null, Plane.Unset or false.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;

internal static class BrepUtilities
{
    /// <summary>
    /// Duplicates each face as a stand-alone brep without meshes and joins them again at the given
    /// tolerance. Faces whose duplicate is null are dropped. The result counts only when the join
    /// produces exactly one brep; if the faces fall apart into two or more pieces, null is
    /// returned.
    /// </summary>
    internal static Brep JoinFaces(Brep brep, double tolerance)
    {
        List<Brep> faces = new List<Brep>();
        foreach (BrepFace face in brep.Faces)
        {
            Brep duplicate = face.DuplicateFace(false);
            if (duplicate != null)
                faces.Add(duplicate);
        }
        Brep[] joined = Brep.JoinBreps(faces, tolerance);
        return joined != null && joined.Length == 1 ? joined[0] : null;
    }
    /// <summary>
    /// Tries the difference at the given tolerance first. If that fails and the two breps share no
    /// intersection curve, the cutter misses, so the original brep instance is returned unchanged
    /// in a one-item list. Otherwise it retries at a tenth of the tolerance and then at double it,
    /// e.g. 0.01, then 0.001, then 0.02. It returns null when every attempt fails.
    /// </summary>
    internal static List<Brep> BooleanDifference(Brep brep, Brep cutter, double tolerance)
    {
        List<Brep> result = TryBooleanDifference(brep, cutter, tolerance);
        return result != null ? result : !Intersects(brep, cutter, tolerance) ? new List<Brep> { brep } : TryBooleanDifference(brep, cutter, tolerance / 10) ?? TryBooleanDifference(brep, cutter, 2 * tolerance);
    }
    /// <summary>
    /// Returns either a list in which every piece is a closed solid with outward normals, or null.
    /// It returns null when Rhino gives no pieces or when any single piece is not solid. In that
    /// case solid pieces already collected are discarded as well.
    /// </summary>
    private static List<Brep> TryBooleanDifference(Brep brep, Brep cutter, double tolerance)
    {
        Brep[] pieces = Brep.CreateBooleanDifference(brep, cutter, tolerance);
        if (pieces == null || pieces.Length == 0)
            return null;
        bool allSolid = true;
        List<Brep> result = new List<Brep>();
        foreach (Brep piece in pieces)
        {
            Brep candidate = piece;
            // An invalid piece is rebuilt by rejoining its faces, and the rebuild is used only if
            // it comes out valid; otherwise the invalid piece goes on to the solid test.
            if (!candidate.IsValid)
            {
                Brep rebuilt = JoinFaces(piece, tolerance);
                if (rebuilt != null && rebuilt.IsValid)
                    candidate = rebuilt;
            }
            if (!candidate.IsSolid)
                allSolid = false;
            else
            {
                // Flips inward-facing solids so every piece added to the result has outward
                // normals.
                if (candidate.SolidOrientation == BrepSolidOrientation.Inward)
                    candidate.Flip();
                result.Add(candidate);
            }
        }
        return allSolid ? result : null;
    }
    /// <summary>
    /// Counts only intersection curves: breps that meet at isolated points, or an intersection call
    /// that fails, both give false.
    /// </summary>
    internal static bool Intersects(Brep first, Brep second, double tolerance)
    {
        Curve[] curves = new Curve[0];
        Point3d[] points = new Point3d[0];
        return Intersection.BrepBrep(first, second, tolerance, out curves, out points) && curves.Length != 0;
    }
    /// <summary>
    /// Tries three ways to find a plane, from cheapest to most lenient. First it tests the face
    /// directly. Then it tests the face after shrinking its surface. Finally it fits a plane to a
    /// polyline of the outer boundary and accepts it only if the whole face stays within
    /// planarTolerance of it. It returns Plane.Unset when no plane is found.
    /// </summary>
    internal static Plane GetFacePlane(BrepFace face, double distanceTolerance, double planarTolerance)
    {
        Plane plane = Plane.Unset;
        if (face.TryGetPlane(out plane, planarTolerance))
            return plane;
        // Shrinking changes the caller's face in place: its surface is cut down to the trimmed
        // area, which can let a face pass the planarity test after failing the first one.
        face.ShrinkFace(BrepFace.ShrinkDisableSide.ShrinkAllSides);
        if (face.TryGetPlane(out plane, planarTolerance))
            return plane;
        Curve boundary = face.OuterLoop.To3dCurve();
        if (boundary == null)
            return Plane.Unset;
        Polyline polyline = PolylineGeometry.ConvertToPolyline(boundary, distanceTolerance, planarTolerance, distanceTolerance, RhinoMath.ToRadians(10));
        plane = PolylineGeometry.FitPolylinePlaneWithTolerance(polyline, planarTolerance, -1);
        if (!plane.IsValid)
            return Plane.Unset;
        // The box is measured in the plane's own coordinates, so Z is the distance from the plane.
        // With planarTolerance 0.01, a face spanning Z from -0.004 to 0.006 is accepted, while one
        // reaching Z 0.02 gives Plane.Unset.
        var box = face.GetBoundingBox(plane);
        return Math.Abs(box.Min.Z) > planarTolerance || Math.Abs(box.Max.Z) > planarTolerance ? Plane.Unset : plane;
    }
    /// <summary>
    /// Brep.CreateEdgeSurface needs at most four edges. When more than four curves are given,
    /// consecutive curves whose tangents run in the same direction at the joint are merged into
    /// polycurves. For example, five segments where the second continues straight on from the first
    /// become four edges. Only tangent directions are compared, and the last curve is never merged
    /// with the first. If more than four edges remain, it returns null.
    /// </summary>
    internal static Brep CreateEdgeSurface(List<Curve> curves, double angleTolerance)
    {
        List<Curve> edges = curves;
        if (curves.Count > 4)
        {
            var merged = new List<Curve>();
            var current = new PolyCurve();
            current.Append(curves[0]);
            foreach (var curve in curves.Skip(1))
            {
                // IsParallelTo returns 1 only for the same direction; opposite (-1) or
                // non-parallel (0) tangents start a new edge.
                if (curve.TangentAtStart.IsParallelTo(current.TangentAtEnd, angleTolerance) == 1)
                    current.Append(curve);
                else
                {
                    merged.Add(current);
                    current = new PolyCurve();
                    current.Append(curve);
                }
            }
            merged.Add(current);
            edges = merged;
        }
        return edges.Count > 4 ? null : Brep.CreateEdgeSurface(edges);
    }
    /// <summary>
    /// Works on a duplicate, so the input brep is left unchanged. Faces are split at tangent
    /// changes, shrunk to their trims, and Compact drops the unused parts the split leaves behind.
    /// </summary>
    internal static Brep SplitFacesAtTangents(Brep brep, double tolerance)
    {
        Brep result = brep.DuplicateBrep();
        result.Faces.SplitFacesAtTangents();
        result.Faces.ShrinkFaces();
        result.Compact();
        return result;
    }
    /// <summary>
    /// Treats each inner loop built from a single trim as the rim of a hole whose wall is the face
    /// across that trim's edge. It turns each wall into a closed solid, either by capping its
    /// planar openings or by extruding the loop through a wall that is straight in one direction.
    /// The result holds the body with its holes removed at index 0, followed by one solid per hole.
    /// It returns null for a non-manifold brep, for any hole that cannot be closed, or when
    /// RemoveHoles fails.
    /// </summary>
    internal static List<Brep> ExtractHoles(Brep brep, double tolerance)
    {
        if (!brep.IsManifold)
            return null;
        Brep copy = brep.DuplicateBrep();
        HashSet<int> handledLoops = new HashSet<int>();
        List<Brep> result = new List<Brep>();
        for (int faceIndex = 0; faceIndex < copy.Faces.Count; faceIndex++)
        {
            BrepFace face = copy.Faces[faceIndex];
            // A face with a single loop has only its outer boundary and so contains no hole.
            if (face.Loops.Count <= 1)
                continue;
            for (int loopIndex = 0; loopIndex < face.Loops.Count; loopIndex++)
            {
                BrepLoop loop = face.Loops[loopIndex];
                if (handledLoops.Contains(loop.LoopIndex))
                    continue;
                // Only inner loops made of one trim are taken, such as a circular hole edge that
                // is one closed curve; holes bounded by several edges are skipped.
                if (loop.LoopType == BrepLoopType.Outer || loop.Trims.Count != 1)
                    continue;
                BrepTrim trim = loop.Trims[0];
                int[] edgeFaces = trim.Edge.AdjacentFaces();
                // An edge with fewer than two faces is naked and has no wall face on its other
                // side.
                if (edgeFaces.Length < 2)
                    continue;
                // Picks whichever of the edge's two faces is not the current face; that face is
                // the hole's wall.
                BrepFace holeFace = copy.Faces[edgeFaces[0] == face.FaceIndex ? edgeFaces[1] : edgeFaces[0]];
                Brep hole = null;
                hole = holeFace.ToBrep();
                // Capping closes planar openings; for example, a cylindrical wall with circular
                // rims becomes a solid cylinder. It returns null when the openings are not planar.
                Brep capped = hole.CapPlanarHoles(tolerance);
                if (capped == null)
                {
                    Surface surface = holeFace.UnderlyingSurface();
                    NurbsSurface nurbs = surface as NurbsSurface;
                    // Degree 1 in a parameter direction means the wall is made of straight lines
                    // in that direction, so it can be rebuilt as an extrusion of the loop.
                    if (nurbs != null && (nurbs.Degree(0) == 1 || nurbs.Degree(1) == 1))
                    {
                        Curve loopCurve = loop.To3dCurve();
                        int[] holeEdges = holeFace.AdjacentEdges();
                        foreach (int edgeIndex in holeEdges)
                        {
                            BrepEdge edge = brep.Edges[edgeIndex];
                            if (edge.IsLinear(tolerance))
                            {
                                // The plane's normal runs along a straight edge of the wall, which
                                // is the direction the wall is straight in.
                                Plane plane = new Plane(edge.PointAtStart, edge.PointAtEnd - edge.PointAtStart);
                                BoundingBox box = holeFace.GetBoundingBox(plane);
                                // Inflate grows each side by a twentieth of the box diagonal; for
                                // example, a diagonal of 10 gives 0.5 of margin on every side.
                                box.Inflate(box.Diagonal.Length / 20);
                                // Moves the plane origin to the box's low corner along the normal,
                                // so the projected loop sits just beyond one end of the wall.
                                plane = new Plane(plane.PointAt(box.Min.X, box.Min.Y, box.Min.Z), plane.Normal);
                                if (loopCurve.Transform(Transform.PlanarProjection(plane)))
                                {
                                    // The extrusion spans the inflated box height, covering the
                                    // wall's full length along the edge with margin at both ends,
                                    // and the open ends are then capped. The loop stops at the
                                    // first straight edge whose projection succeeds.
                                    Surface extrusion = Surface.CreateExtrusion(loopCurve, plane.Normal * (box.Max.Z - box.Min.Z));
                                    capped = extrusion.ToBrep();
                                    capped = capped.CapPlanarHoles(tolerance);
                                    break;
                                }
                            }
                        }
                    }
                    // One hole that cannot be closed aborts the whole extraction.
                    if (capped == null)
                        return null;
                    hole = capped;
                }
                else
                    hole = capped;
                // Marks every loop that touches the wall's edges as handled. A through hole
                // therefore produces a single solid even though it leaves an inner loop on two
                // faces, such as the top and bottom.
                int[] adjacentEdges = holeFace.AdjacentEdges();
                foreach (int edgeIndex in adjacentEdges)
                {
                    BrepEdge edge = copy.Edges[edgeIndex];
                    int[] trimIndices = edge.TrimIndices();
                    foreach (int trimIndex in trimIndices)
                    {
                        BrepTrim edgeTrim = brep.Trims[trimIndex];
                        if (!handledLoops.Contains(edgeTrim.Loop.LoopIndex))
                            handledLoops.Add(edgeTrim.Loop.LoopIndex);
                    }
                }
                result.Add(hole);
            }
        }
        // The body without holes is taken from the working copy and placed at index 0, ahead of
        // the hole solids.
        var body = copy.RemoveHoles(tolerance);
        if (body == null)
            return null;
        result.Insert(0, body);
        return result;
    }
    /// <summary>
    /// Checks whether the brep is a prism: a planar cap face that touches every other face except
    /// one opposite planar face parallel to it. The side faces must be straight where the cap edges
    /// are straight, and the cap and opposite face must have loops that match after a translation.
    /// On success, profile is the cap loop with the largest bounding-box diagonal and innerProfiles
    /// receives the other cap loops. When innerProfiles is null, a local list is used and the
    /// caller receives no inner profiles.
    /// </summary>
    internal static bool TryGetExtrusionProfile(Brep brep, ref Curve profile, List<Curve> innerProfiles, ref Vector3d direction, double tolerance, double angleTolerance)
    {
        if (innerProfiles == null)
            innerProfiles = new List<Curve>();
        Plane basePlane = Plane.Unset;
        BrepFace baseFace = null;
        double largestArea = 0;
        List<double> areas = new List<double>();
        List<BrepFace> planarFaces = new List<BrepFace>();
        List<Plane> planarPlanes = new List<Plane>();
        List<Plane> facePlanes = new List<Plane>();
        int faceIndex = 0;
        Plane plane = Plane.WorldXY;
        // Shrinking changes the faces of the brep that was passed in.
        brep.Faces.ShrinkFaces();
        for (; faceIndex < brep.Faces.Count; faceIndex++)
        {
            BrepFace face = brep.Faces[faceIndex];
            AreaMassProperties properties = AreaMassProperties.Compute(face);
            if (properties == null)
                continue;
            // Planar faces are kept in order of decreasing area; areas 5, 12 and 8 are stored as
            // 12, 8, 5. facePlanes instead follows face index and holds Plane.Unset for each
            // non-planar face.
            if (face.TryGetPlane(out plane, tolerance))
            {
                int position = 0;
                while (position < areas.Count && properties.Area < areas[position])
                    position++;
                areas.Insert(position, properties.Area);
                planarFaces.Insert(position, face);
                planarPlanes.Insert(position, plane);
                facePlanes.Add(plane);
            }
            else
            {
                facePlanes.Add(Plane.Unset);
                if (properties.Area > largestArea)
                {
                    largestArea = properties.Area;
                    baseFace = face;
                }
            }
        }
        // At least two planar faces are needed to form the two caps.
        if (planarFaces.Count < 2)
            return false;
        basePlane = planarPlanes[0];
        baseFace = planarFaces[0];
        for (int candidateIndex = 0; candidateIndex < planarFaces.Count; candidateIndex++)
        {
            BrepFace candidate = planarFaces[candidateIndex];
            Plane candidatePlane = planarPlanes[candidateIndex];
            int[] edgeIndices = candidate.AdjacentEdges();
            List<int> adjacentFaces = new List<int>(candidate.AdjacentFaces());
            // Adjacency to Faces.Count - 2 faces means the candidate touches every face except
            // itself and exactly one other, which is the opposite cap.
            if (adjacentFaces.Count != brep.Faces.Count - 2)
                continue;
            for (int otherIndex = 0; otherIndex < brep.Faces.Count; otherIndex++)
            {
                if (otherIndex == candidate.FaceIndex || adjacentFaces.Contains(otherIndex))
                    continue;
                if (facePlanes[otherIndex].IsValid)
                {
                    // Parallel and antiparallel normals are both accepted, as the two caps of a
                    // solid normally face away from each other.
                    if (facePlanes[otherIndex].ZAxis.IsParallelTo(candidatePlane.ZAxis, angleTolerance) != 0)
                    {
                        baseFace = candidate;
                        basePlane = candidatePlane;
                        bool sidesValid = true;
                        foreach (int edgeIndex in edgeIndices)
                        {
                            BrepEdge edge = brep.Edges[edgeIndex];
                            int[] edgeFaces = edge.AdjacentFaces();
                            // A side face along a straight cap edge must be degree 1 in both
                            // directions or else planar. Along a curved cap edge, it must be
                            // degree 1 in at least one direction, which a ruled wall is.
                            foreach (int edgeFace in edgeFaces)
                            {
                                if (edgeFace == candidate.FaceIndex)
                                {
                                    continue;
                                }
                                BrepFace side = brep.Faces[edgeFace];
                                if (edge.IsLinear(tolerance))
                                {
                                    if (side.Degree(0) != 1 || side.Degree(1) != 1)
                                    {
                                        Plane sidePlane = Plane.WorldXY;
                                        if (!side.TryGetPlane(out sidePlane, tolerance))
                                            sidesValid = false;
                                    }
                                }
                                else if (side.Degree(0) != 1 && side.Degree(1) != 1)
                                    sidesValid = false;
                            }
                        }
                        if (sidesValid)
                        {
                            BrepFace opposite = brep.Faces[otherIndex];
                            // The edge curves are joined once without a tolerance, and the result
                            // is joined again with it, giving closed loops such as an outer
                            // boundary and one loop per hole.
                            Curve[] loops = Curve.JoinCurves(candidate.DuplicateFace(false).DuplicateEdgeCurves());
                            loops = Curve.JoinCurves(loops, tolerance);
                            if (loops != null && loops.Length > 0)
                            {
                                Curve[] oppositeLoops = Curve.JoinCurves(opposite.DuplicateFace(false).DuplicateEdgeCurves(), tolerance);
                                // Both caps must have the same number of loops, e.g. an outer
                                // boundary plus two holes on each side.
                                if (loops.Length == oppositeLoops.Length)
                                {
                                    List<Curve> sortedLoops = new List<Curve>();
                                    List<Curve> sortedOppositeLoops = new List<Curve>();
                                    profile = loops[0];
                                    BoundingBox box = profile.GetBoundingBox(true);
                                    double largestDiagonal = box.Diagonal.Length;
                                    foreach (Curve loop in loops)
                                    {
                                        int position = 0;
                                        double length = loop.GetLength();
                                        box = loop.GetBoundingBox(true);
                                        if (box.Diagonal.Length > largestDiagonal)
                                        {
                                            largestDiagonal = box.Diagonal.Length;
                                            profile = loop;
                                        }
                                        // Insertion sort by length in ascending order: a loop goes
                                        // after any loop of equal length, so the i-th shortest cap
                                        // loop is paired with the i-th shortest opposite loop.
                                        for (; position < sortedLoops.Count; position++)
                                        {
                                            if (sortedLoops[position].GetLength() > length)
                                            {
                                                break;
                                            }
                                        }
                                        sortedLoops.Insert(position, loop);
                                    }
                                    foreach (Curve oppositeLoop in oppositeLoops)
                                    {
                                        int position = 0;
                                        double length = oppositeLoop.GetLength();
                                        for (; position < sortedOppositeLoops.Count; position++)
                                        {
                                            if (sortedOppositeLoops[position].GetLength() > length)
                                            {
                                                break;
                                            }
                                        }
                                        sortedOppositeLoops.Insert(position, oppositeLoop);
                                    }
                                    bool matches = true;
                                    for (int index = 0; index < sortedLoops.Count; index++)
                                    {
                                        Curve loop = sortedLoops[index];
                                        Curve oppositeLoop = sortedOppositeLoops[index].DuplicateCurve();
                                        double parameter = 0;
                                        // The offset from the loop's start to the closest point on
                                        // its partner is used as the extrusion direction. Loops
                                        // closer than tolerance are skipped. Other partners are
                                        // moved back by this offset and must then lie within
                                        // tolerance in Hausdorff distance. direction ends up
                                        // holding the offset of the last, longest loop.
                                        oppositeLoop.ClosestPoint(loop.PointAtStart, out parameter);
                                        Point3d closest = oppositeLoop.PointAt(parameter);
                                        direction = closest - loop.PointAtStart;
                                        if (direction.Length < tolerance)
                                        {
                                            continue;
                                        }
                                        oppositeLoop.Translate(-direction);
                                        double deviation = PolylineGeometry.CurveHausdorffDistance(loop, oppositeLoop, tolerance);
                                        if (deviation > tolerance)
                                            matches = false;
                                    }
                                    if (matches)
                                    {
                                        // The outer profile is removed from the sorted list, and
                                        // the remaining loops become the inner profiles.
                                        sortedLoops.Remove(profile);
                                        innerProfiles.AddRange(sortedLoops);
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Interactive command that asks for breps and a volume tolerance, then tries to replace each
    /// solid brep with an Extrusion. For each selected brep, it takes pairs of parallel planar
    /// faces and extrudes the first face's loops to the second plane. It accepts the result only
    /// when bounding box, centroid and volume all agree with the original within tolerance. It
    /// returns the number converted and prints that count against the number of selected objects.
    /// </summary>
    internal static int ConvertToExtrusions(RhinoDoc doc)
    {
        GetObject getObject = new GetObject();
        getObject.SetCommandPrompt(StringTable.GetString(4564));
        getObject.GeometryFilter = Rhino.DocObjects.ObjectType.Brep;
        getObject.SubObjectSelect = true;
        double tolerance = 0.0001;
        double angleTolerance = RhinoMath.ToRadians(1);
        if (doc != null)
        {
            tolerance = doc.ModelAbsoluteTolerance;
            // The document's angle tolerance is doubled for the parallel-face test, and the volume
            // option defaults to twice the absolute tolerance.
            angleTolerance = 2.0 * doc.ModelAngleToleranceRadians;
        }
        OptionDouble volumeTolerance = new OptionDouble(2.0 * tolerance);
        getObject.AddOptionDouble(StringTable.GetString(6241), ref volumeTolerance);
        GetResult result = GetResult.NoResult;
        result = getObject.GetMultiple(1, 0);
        // Choosing an option returns GetResult.Option, so the prompt repeats until objects are
        // picked or the command is cancelled.
        while (result == GetResult.Option)
            result = getObject.GetMultiple(1, 0);
        if (getObject.CommandResult() != Rhino.Commands.Result.Success)
            return 0;
        int converted = 0;
        // Everything is unselected first, and each processed object is selected again at the end
        // of its iteration. Objects skipped because their brep was null are not reselected.
        doc.Objects.UnselectAll();
        double maxVolumeDifference = volumeTolerance.CurrentValue;
        for (int objectIndex = 0; objectIndex < getObject.ObjectCount; objectIndex++)
        {
            ObjRef objRef = getObject.Object(objectIndex);
            Brep brep = objRef.Brep().DuplicateBrep();
            if (brep == null)
                continue;
            brep.Faces.ShrinkFaces();
            // Only closed solids can be compared by volume and centroid; any other brep just gets
            // a message.
            if (!brep.IsSolid)
                ZenviNia.valleBex.printMessage(StringTable.GetString(6153));
            else
            {
                try
                {
                    List<Plane> planes = new List<Plane>(brep.Faces.Count);
                    List<int> planeFaceIndices = new List<int>(brep.Faces.Count);
                    Plane plane;
                    for (int faceIndex = 0; faceIndex < brep.Faces.Count; faceIndex++)
                    {
                        if (brep.Faces[faceIndex].TryGetPlane(out plane, tolerance))
                        {
                            planes.Add(plane);
                            planeFaceIndices.Add(faceIndex);
                        }
                    }
                    if (planes.Count > 1)
                    {
                        bool replaced = false;
                        // Stops searching once the brep has been replaced, so each object is
                        // converted at most once.
                        for (int last = planes.Count - 1, first = 0; first < last; first++)
                        {
                            if (replaced)
                            {
                                break;
                            }
                            plane = planes[first];
                            Vector3d normal = plane.ZAxis;
                            normal.Unitize();
                            for (int second = first + 1; second < planes.Count; second++)
                            {
                                plane = planes[second];
                                Vector3d otherNormal = plane.ZAxis;
                                otherNormal.Unitize();
                                if (normal.IsParallelTo(otherNormal, angleTolerance) != 0)
                                {
                                    BrepFace face = brep.Faces[planeFaceIndices[first]];
                                    int[] edgeIndices = face.AdjacentEdges();
                                    List<Curve> edgeCurves = new List<Curve>(edgeIndices.Length);
                                    for (int edgeIndex = 0; edgeIndex < edgeIndices.Length; edgeIndex++)
                                        edgeCurves.Add(brep.Edges[edgeIndices[edgeIndex]].DuplicateCurve());
                                    Curve[] loops = Curve.JoinCurves(edgeCurves);
                                    if (loops != null && loops.Length > 0)
                                    {
                                        plane = planes[first];
                                        // The offset is the perpendicular vector between the two
                                        // planes. For example, a first plane at z=0 and a second
                                        // plane origin at (3,4,10) give start (3,4,0) and offset
                                        // (0,0,10).
                                        Point3d start = plane.ClosestPoint(planes[second].Origin);
                                        plane = planes[second];
                                        Vector3d offset = plane.Origin - start;
                                        Brep extruded = ExtrudeCurves(loops, offset, tolerance);
                                        if (extruded != null)
                                        {
                                            BoundingBox originalBox = brep.GetBoundingBox(true);
                                            BoundingBox extrudedBox = extruded.GetBoundingBox(true);
                                            // Both bounding-box corners must match within
                                            // tolerance, then the centroids, then the volumes
                                            // within the user's volume tolerance; this rejects,
                                            // for example, a pair of parallel faces that only
                                            // bound part of the solid.
                                            if (originalBox.Min.DistanceTo(extrudedBox.Min) < tolerance && originalBox.Max.DistanceTo(extrudedBox.Max) < tolerance)
                                            {
                                                VolumeMassProperties originalVolume = VolumeMassProperties.Compute(brep);
                                                VolumeMassProperties extrudedVolume = VolumeMassProperties.Compute(extruded);
                                                if (originalVolume.Centroid.DistanceTo(extrudedVolume.Centroid) < tolerance)
                                                {
                                                    if (Math.Abs(originalVolume.Volume - extrudedVolume.Volume) < maxVolumeDifference)
                                                    {
                                                        Extrusion extrusion = new Extrusion();
                                                        Curve profile;
                                                        Plane profilePlane = planes[first];
                                                        // A negative dot product means the plane normal
                                                        // points away from the offset, so the plane is
                                                        // flipped to make the path run along its normal.
                                                        if (profilePlane.ZAxis * offset < 0)
                                                            profilePlane.Flip();
                                                        // Maps world geometry into the profile plane's local
                                                        // coordinates, so each profile lies in that plane's
                                                        // XY.
                                                        Transform toPlane = Transform.ChangeBasis(Plane.WorldXY, profilePlane);
                                                        // The longest joined loop is used as the outer
                                                        // profile, and every other loop is added as an inner
                                                        // profile.
                                                        if (edgeCurves.Count > 1)
                                                        {
                                                            double longestLength = loops[0].GetLength();
                                                            int longestIndex = 0;
                                                            for (int loopIndex = 1; loopIndex < loops.Length; loopIndex++)
                                                            {
                                                                double length = loops[loopIndex].GetLength();
                                                                if (length > longestLength)
                                                                {
                                                                    longestLength = length;
                                                                    longestIndex = loopIndex;
                                                                }
                                                            }
                                                            profile = loops[longestIndex].DuplicateCurve();
                                                            profile.Transform(toPlane);
                                                            extrusion.SetOuterProfile(profile, true);
                                                            for (int loopIndex = 0; loopIndex < loops.Length; loopIndex++)
                                                                if (loopIndex != longestIndex)
                                                                {
                                                                    profile = loops[loopIndex].DuplicateCurve();
                                                                    profile.Transform(toPlane);
                                                                    extrusion.AddInnerProfile(profile);
                                                                }
                                                        }
                                                        else
                                                        {
                                                            profile = loops[0].DuplicateCurve();
                                                            profile.Transform(toPlane);
                                                            extrusion.SetOuterProfile(profile, true);
                                                        }
                                                        // The path runs from the profile plane origin by the
                                                        // offset, and the plane's Y axis sets the profile's
                                                        // up direction.
                                                        extrusion.SetPathAndUp(profilePlane.Origin, profilePlane.Origin + offset, profilePlane.YAxis);
                                                        converted++;
                                                        if (doc != null)
                                                        {
                                                            // Replace keeps the object's id, swapping the brep
                                                            // geometry for the extrusion.
                                                            doc.Objects.Replace(objRef.ObjectId, extrusion);
                                                            replaced = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            doc.Objects.Select(objRef);
        }
        ZenviNia.valleBex.printMessage(converted.ToString() + StringTable.GetString(8130) + getObject.ObjectCount.ToString() + StringTable.GetString(8171));
        return converted;
    }

    /// <summary>
    /// Builds a solid by extruding each curve along direction and adding a planar cap at both ends.
    /// The result is one joined brep, or a merge of the joined pieces when they do not join into
    /// one. It returns null when joining returns null.
    /// </summary>
    internal static Brep ExtrudeCurves(Curve[] curves, Vector3d direction, double tolerance)
    {
        List<Brep> parts = new List<Brep>(curves.Length + 2);
        for (int index = 0; index < curves.Length; index++)
        {
            Curve curve = curves[index];
            // Each curve is simplified by merging segments within 5 degrees. It is written back
            // into the caller's array so the caps come from the same curves as the side surfaces
            // and their edges line up for joining.
            var simplified = curve.Simplify(CurveSimplifyOptions.Merge, tolerance, RhinoMath.ToRadians(5));
            if (simplified != null)
            {
                curve = simplified;
                curves[index] = simplified;
            }
            Surface surface = Surface.CreateExtrusion(curve, direction);
            if (surface == null)
                continue;
            Brep side = surface.ToBrep();
            if (side != null)
                parts.Add(side);
        }
        // Each planar cap is added once at the curves' position and once as a copy moved by
        // direction, forming the bottom and top.
        Brep[] caps = Brep.CreatePlanarBreps(curves, tolerance);
        if (caps != null && caps.Length > 0)
            for (int index = 0; index < caps.Length; index++)
            {
                Brep cap = caps[index];
                parts.Add(cap);
                cap = cap.DuplicateBrep();
                cap.Transform(Transform.Translation(direction));
                parts.Add(cap);
            }
        Brep[] joined = Brep.JoinBreps(parts, tolerance);
        return joined == null ? null : joined.Length == 1 ? joined[0] : Brep.MergeBreps(joined, tolerance);
    }
    /// <summary>
    /// Uses the first face's normal at the middle of its parameter domain, scaled to distance, as
    /// the extrusion vector; a distance of 5 moves 5 units along that normal, and a negative
    /// distance extrudes the opposite way.
    /// </summary>
    internal static Brep ExtrudeAlongNormal(Brep brep, double distance, double tolerance)
    {
        Vector3d normal = brep.Faces[0].NormalAt(brep.Faces[0].Domain(0).Mid, brep.Faces[0].Domain(1).Mid);
        normal.Unitize();
        return ExtrudeFaces(brep, distance * normal, true, tolerance);
    }
    /// <summary>
    /// A single face is extruded as one solid from its joined edge loops; ExtrudeCurves already
    /// adds both end caps there. Each face of a multi-face brep is extruded on its own. It is
    /// optionally capped and turned to face outward, and the parts are merged into one brep without
    /// being joined. It returns null when no part is built.
    /// </summary>
    internal static Brep ExtrudeFaces(Brep brep, Vector3d direction, bool cap, double tolerance)
    {
        if (brep.Faces.Count == 1)
        {
            int[] edgeIndices = brep.Faces[0].AdjacentEdges();
            List<Curve> edgeCurves = new List<Curve>(edgeIndices.Length);
            for (int edgeIndex = 0; edgeIndex < edgeIndices.Length; edgeIndex++)
                edgeCurves.Add(brep.Edges[edgeIndices[edgeIndex]].DuplicateCurve());
            Curve[] loops = Curve.JoinCurves(edgeCurves, tolerance);
            Brep extruded = ExtrudeCurves(loops, direction, tolerance);
            return extruded;
        }
        List<Brep> parts = new List<Brep>(brep.Faces.Count);
        for (int faceIndex = 0; faceIndex < brep.Faces.Count; faceIndex++)
        {
            int[] faceEdges = brep.Faces[faceIndex].AdjacentEdges();
            List<Curve> faceCurves = new List<Curve>(faceEdges.Length);
            for (int edgeIndex = 0; edgeIndex < faceEdges.Length; edgeIndex++)
                faceCurves.Add(brep.Edges[faceEdges[edgeIndex]].DuplicateCurve());
            Curve[] faceLoops = Curve.JoinCurves(faceCurves, tolerance);
            Brep part = ExtrudeCurves(faceLoops, direction, tolerance);
            if (part != null)
            {
                if (cap)
                {
                    Brep capped = part.CapPlanarHoles(tolerance);
                    if (capped != null)
                    {
                        if (capped.SolidOrientation == BrepSolidOrientation.Inward)
                            capped.Flip();
                        part = capped;
                    }
                }
                parts.Add(part);
            }
        }
        return parts.Count == 0 ? null : Brep.MergeBreps(parts, tolerance);
    }
}
