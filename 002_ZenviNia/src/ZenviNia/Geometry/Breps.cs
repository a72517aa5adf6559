/*
 * Provides Brep helpers for Rhino and Grasshopper: testing faces for planarity, building edge
 * surfaces from boundary curves, splitting faces at tangents, turning the walls of inner holes
 * into separate cap solids, recognizing prism-like solids, and rebuilding solids as Extrusion
 * objects. convertToExtrusion is the interactive path: it prompts for breps, pairs parallel planar
 * faces, rebuilds a candidate with extrude, and replaces the document object only if bounding box,
 * centroid and volume agree. extrude is the shared builder that also serves ExtrudeFaces.
 * Tolerances and the object table come from RhinoDoc.ActiveDoc, and several helpers shrink the
 * faces of the Brep they are given, so inputs are modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace ZenviNia.Geometry
{
    internal static class Breps
    {
        /// <summary>
        /// Tries the face as given, then again after shrinking it, then falls back to the plane of
        /// its outer loop. The fallback plane is accepted only if the whole face lies within tol of
        /// it. Returns Plane.Unset when every attempt fails. The shrink changes the caller's face.
        /// </summary>
        internal static Plane isPlanar(BrepFace brepFace, double tol)
        {
            Plane result = Plane.Unset;
            if (brepFace.TryGetPlane(out result, tol))
                return result;
            // Shrinking trims the underlying surface to the trimmed region, so unused and possibly
            // curved surface area no longer makes TryGetPlane fail.
            brepFace.ShrinkFace(BrepFace.ShrinkDisableSide.ShrinkAllSides);
            if (brepFace.TryGetPlane(out result, tol))
            {
                return result;
            }
            // A null loop curve means no fallback plane can be tested.
            Curve cr = brepFace.OuterLoop.To3dCurve();
            if (cr == null)
                return Plane.Unset;
            result = Curves.isPlanar(cr, tol);
            if (!result.IsValid)
                return Plane.Unset;
            // The box is measured in the plane's own coordinates, so Z is the signed distance from
            // the plane; with tol 0.001, a face reaching Z = -0.002 is rejected.
            BoundingBox bb = brepFace.GetBoundingBox(result);
            if (Math.Abs(bb.Min.Z) > tol || Math.Abs(bb.Max.Z) > tol)
                return Plane.Unset;
            return result;
        }
        /// <summary>
        /// Brep.CreateEdgeSurface takes two to four curves, so longer boundaries are first
        /// regrouped. Curves must be ordered head to tail for the tangent test to make sense.
        /// </summary>
        internal static Brep createBrepFromEdgeCurves(List<Curve> outerBound, double angTol)
        {
            List<Curve> cr = outerBound;
            // Consecutive curves that continue in the same direction are merged into one
            // PolyCurve. For example, a rectangle with two sides each split in half (six curves)
            // becomes four groups.
            if (outerBound.Count > 4)
            {//Contiguous Profile, or NurbsSurface divided only into 4 BrepFace
                List<Curve> cr2 = new List<Curve>();
                PolyCurve pc = new PolyCurve();
                pc.Append(outerBound[0]);
                foreach (Curve c in outerBound.Skip(1))
                {
                    // IsParallelTo returns 1 only for same-direction tangents; antiparallel (-1)
                    // or non-parallel (0) tangents start a new group. The last and first groups
                    // are never merged with each other.
                    if (c.TangentAtStart.IsParallelTo(pc.TangentAtEnd, angTol) == 1)
                        pc.Append(c);
                    else
                    {
                        cr2.Add(pc);
                        pc = new PolyCurve();
                        pc.Append(c);
                    }
                }
                cr2.Add(pc);
                cr = cr2;
            }
            // Still more than four sides after grouping means no edge surface can be built, and
            // null is returned.
            if (cr.Count > 4)
                return null;
            return Brep.CreateEdgeSurface(cr);
        }
        /// <summary>
        /// Works on a duplicate, so the input Brep is left unchanged. Faces are split at tangent
        /// breaks, shrunk to their trims, and Compact drops the elements that are no longer
        /// referenced.
        /// </summary>
        internal static Brep SplitFacesTangency(Brep brep, double kinkyThreshold)
        {
            Brep result = brep.DuplicateBrep();
            result.Faces.SplitFacesAtTangents();
            result.Faces.ShrinkFaces();
            result.Compact();
            return result;
        }
        /// <summary>
        /// Requires a manifold Brep. For every inner loop made of a single trim whose edge is
        /// shared, it takes the face on the other side of that edge (the wall of the hole) and caps
        /// it into a solid. The returned list holds the Brep with holes removed first, followed by
        /// one cap per hole. A failure on any hole, or a failed RemoveHoles, makes the whole call
        /// return null.
        /// </summary>
        internal static List<Brep> identifyVoids(Brep brep, double tol)
        { //Identifies single face caps to inner loops
            if (!brep.IsManifold)
                return null;
            Brep orig = brep.DuplicateBrep();
            // Holds the indexes of loops already covered, so that both ends of one through-hole
            // yield a single cap.
            HashSet<int> testedLoops = new HashSet<int>();
            List<Brep> result = new List<Brep>();
            for (int i = 0; i < orig.Faces.Count; i++)
            {
                BrepFace bf = orig.Faces[i];
                if (bf.Loops.Count > 1)
                {
                    for (int j = 0; j < bf.Loops.Count; j++)
                    {
                        BrepLoop bl = bf.Loops[j];
                        if (testedLoops.Contains(bl.LoopIndex))
                            continue;
                        // Outer loops are skipped, and so are inner loops built from several
                        // trims, which have no single opposing face.
                        if (bl.LoopType == BrepLoopType.Outer || bl.Trims.Count != 1)
                            continue;
                        BrepTrim bt = bl.Trims[0];
                        int[] iii = bt.Edge.AdjacentFaces();
                        // A naked edge has only one adjacent face, so there is no wall to cap.
                        if (iii.Length < 2)
                            continue;
                        // Picks whichever adjacent face is not the current face.
                        BrepFace bfOpposing = orig.Faces[iii[0] == bf.FaceIndex ? iii[1] : iii[0]];
                        Brep cap = null;
                        cap = bfOpposing.ToBrep();
                        // CapPlanarHoles returns null when the wall's openings cannot be closed
                        // with planar caps.
                        Brep planarCap = cap.CapPlanarHoles(tol);
                        if (planarCap == null)
                        {
                            Surface sf = bfOpposing.UnderlyingSurface();
                            NurbsSurface ns = sf as NurbsSurface;
                            if (ns != null)
                            {
                                int deg1 = ns.Degree(0);
                                int deg2 = ns.Degree(1);
                                // Degree 1 in either surface direction means the wall is straight
                                // along that direction, so it can be rebuilt as a straight
                                // extrusion of the loop curve.
                                if (deg1 == 1 || deg2 == 1)
                                {//linearly extruded
                                    Curve loopCrv = bl.To3dCurve();
                                    int[] iiiEgs = bfOpposing.AdjacentEdges();
                                    foreach (int k in iiiEgs)
                                    {
                                        BrepEdge be = brep.Edges[k];
                                        if (be.IsLinear(tol))
                                        {
                                            // The plane's normal runs along the straight edge, so
                                            // the wall's extent along the edge becomes the Z range
                                            // in this plane.
                                            Plane pln = new Plane(be.PointAtStart, be.PointAtEnd - be.PointAtStart);
                                            BoundingBox bb = bfOpposing.GetBoundingBox(pln);
                                            // Grows the box by one twentieth of its diagonal on
                                            // every side, so the rebuilt wall overshoots the
                                            // original; a diagonal of 10 adds 0.5 at each end.
                                            bb.Inflate(bb.Diagonal.Length / 20);
                                            // Moves the plane origin to the box's lowest corner,
                                            // so the projected loop sits just below the wall.
                                            pln = new Plane(pln.PointAt(bb.Min.X, bb.Min.Y, bb.Min.Z), pln.Normal);
                                            // Flattens the hole loop onto that plane. Only a
                                            // successful projection is extruded.
                                            if (loopCrv.Transform(Transform.PlanarProjection(pln)))
                                            {
                                                // The extrusion length is the inflated Z extent, so
                                                // it spans the full wall plus the margin at both
                                                // ends.
                                                Surface sfEx = Surface.CreateExtrusion(loopCrv, pln.Normal * (bb.Max.Z - bb.Min.Z));
                                                planarCap = sfEx.ToBrep();
                                                planarCap = planarCap.CapPlanarHoles(tol);
                                                // The first straight edge that yields a successful
                                                // projection decides the cap; remaining edges are
                                                // not tried.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            // One uncappable hole abandons the whole result, including caps
                            // already collected.
                            if (planarCap == null)
                                return null;
                        }
                        cap = planarCap;
                        // Marks the loops of every trim on every edge of the wall. This includes
                        // the matching inner loop at the other end of the hole, so that loop is
                        // skipped later.
                        int[] iis = bfOpposing.AdjacentEdges();
                        foreach (int i2 in iis)
                        {
                            BrepEdge be2 = orig.Edges[i2];
                            int[] ii2 = be2.TrimIndices();
                            foreach (int k in ii2)
                            {
                                BrepTrim bt2 = brep.Trims[k];
                                if (!testedLoops.Contains(bt2.Loop.LoopIndex))
                                    testedLoops.Add(bt2.Loop.LoopIndex);
                            }
                        }
                        result.Add(cap);
                    }
                }
            }
            // RemoveHoles fills the inner loops of the duplicate; this Brep without voids is
            // placed at index 0, ahead of the caps.
            Brep bfs = orig.RemoveHoles(tol);
            if (bfs != null)
            {
                result.Insert(0, bfs);
                return result;
            }
            return null;
        }
        /// <summary>
        /// Looks for a planar top face that touches every face except one parallel planar face,
        /// with side faces shaped like a straight sweep. Top and bottom boundary loops are matched
        /// by length and must coincide after a translation. On success, perimeter is the top loop
        /// with the largest bounding-box diagonal, the other top loops are added to inners, and
        /// path holds the offset computed for the last matched pair. Faces of b are shrunk in
        /// place.
        /// </summary>
        internal static bool detectExtrusion(Brep b, ref Curve perimeter, List<Curve> inners, ref Vector3d path, double tol, double angTol)
        {
            if (inners == null)
                inners = new List<Curve>();

            Plane pln = Plane.Unset;
            BrepFace faceBase = null;
            double maxArea = 0;
            List<double> areas = new List<double>();
            List<BrepFace> faces = new List<BrepFace>();
            List<Plane> planeNormals = new List<Plane>();
            List<Plane> orderedPlanes = new List<Plane>();
            int index = 0;
            Plane p = Plane.WorldXY;
            b.Faces.ShrinkFaces();
            // Collects area and planarity per face; faces whose area cannot be computed are
            // skipped.
            for(; index < b.Faces.Count; index++)
            {
                BrepFace bf = b.Faces[index];
                AreaMassProperties amp = AreaMassProperties.Compute(bf);
                if (amp == null)
                    continue;
                if (bf.TryGetPlane(out p, tol))
                {
                    // Insertion keeps areas, faces and planeNormals parallel and sorted by
                    // descending area. Inserting 30 into [50, 20] stops at index 1, giving [50,
                    // 30, 20]; an equal area goes before the existing entry.
                    int iii = 0;
                    while (iii < areas.Count && amp.Area < areas[iii])
                        iii++;
                    areas.Insert(iii, amp.Area);
                    faces.Insert(iii, bf);
                    planeNormals.Insert(iii, p);
                    // orderedPlanes is appended in face order with Plane.Unset for curved faces,
                    // so the loop below can look up a face's plane by its index.
                    orderedPlanes.Add(p);
                }
                else
                {
                    orderedPlanes.Add(Plane.Unset);
                    if (amp.Area > maxArea)
                    {
                        maxArea = amp.Area;
                        faceBase = bf;
                    }
                }
            }
            // A prism needs at least two planar faces.
            if (faces.Count < 2)
                return false;
            pln = planeNormals[0];
            faceBase = faces[0];
            // Candidate tops are tried from the largest planar face down.
            for (int i = 0; i < faces.Count; i++)
            {
                BrepFace bfTop = faces[i];
                Plane pln2 = planeNormals[i];
                int[] edgesTop = bfTop.AdjacentEdges();
                List<int> adjFaceIds = new List<int>(bfTop.AdjacentFaces());
                // A prism's top touches every face except itself and the opposite cap; a box has 6
                // faces, so its top must touch exactly 4.
                if (adjFaceIds.Count != (b.Faces.Count - 2))
                    continue;
                for (int j = 0; j < b.Faces.Count; j++)
                {
                    // After skipping the top and its neighbours, only the candidate opposite cap
                    // remains.
                    if (j == bfTop.FaceIndex || adjFaceIds.Contains(j))
                        continue;
                    // The opposite cap must be planar and parallel in either direction, because
                    // IsParallelTo returns -1 for antiparallel normals.
                    if (!orderedPlanes[j].IsValid || orderedPlanes[j].ZAxis.IsParallelTo(pln2.ZAxis, angTol) == 0)
                        continue;
                    faceBase = bfTop;
                    pln = pln2;
                    bool allLinear = true;
                    // Along a straight top edge, the side face must be degree 1 in both directions
                    // or planar. Along a curved top edge, it must be degree 1 in at least one
                    // direction, the sweep direction.
                    foreach (int i1 in edgesTop)
                    {
                        BrepEdge edge = b.Edges[i1];
                        int[] facesConnectedtoTop = edge.AdjacentFaces();
                        foreach (int i2 in facesConnectedtoTop)
                        {
                            if (i2 == bfTop.FaceIndex)
                                continue;
                            BrepFace f = b.Faces[i2];
                            if (edge.IsLinear(tol))
                            {
                                if (f.Degree(0) != 1 || f.Degree(1) != 1)
                                {
                                    Plane pln3 = Plane.WorldXY;
                                    if (!f.TryGetPlane(out pln3, tol))
                                        allLinear = false;
                                }
                            }
                            else if (f.Degree(0) != 1 && f.Degree(1) != 1)
                                allLinear = false;
                        }
                    }
                    if (!allLinear)
                        continue;

                    BrepFace faceB = b.Faces[j];
                    // Edge curves are joined once by default and again with tol, to close small
                    // gaps between pieces.
                    Curve[] bases = Curve.JoinCurves(bfTop.DuplicateFace(false).DuplicateEdgeCurves());
                    bases = Curve.JoinCurves(bases, tol);
                    if (bases == null || bases.Length == 0)
                        continue;
                    Curve[] testcrvs = Curve.JoinCurves(faceB.DuplicateFace(false).DuplicateEdgeCurves(), tol);
                    // Both caps must split into the same number of loops for a one-to-one match.
                    if (bases.Length != testcrvs.Length)
                        continue;
                    List<Curve> crvs = new List<Curve>(), crvs2 = new List<Curve>();
                    perimeter = bases[0];
                    BoundingBox bndBx = perimeter.GetBoundingBox(true);
                    double maxDiag = bndBx.Diagonal.Length;
                    // The loop with the largest bounding-box diagonal is taken as the outer
                    // boundary; crvs is sorted by ascending length.
                    foreach (Curve c in bases)
                    {
                        int ii = 0;
                        double d = c.GetLength();
                        bndBx = c.GetBoundingBox(true);
                        if (bndBx.Diagonal.Length > maxDiag)
                        {
                            maxDiag = bndBx.Diagonal.Length;
                            perimeter = c;
                        }
                        for (; ii < crvs.Count; ii++)
                        {
                            if (crvs[ii].GetLength() > d)
                            {
                                break;
                            }
                        }
                        crvs.Insert(ii, c);
                    }
                    // Sorts the bottom loops by ascending length so that index ik pairs loops of
                    // equal rank with the top.
                    foreach (Curve c in testcrvs)
                    {
                        int ii = 0;
                        double d = c.GetLength();
                        for (; ii < crvs2.Count; ii++)
                        {
                            if (crvs2[ii].GetLength() > d)
                            {
                                break;
                            }
                        }
                        crvs2.Insert(ii, c);
                    }
                    bool success = true;
                    for(int ik = 0; ik < crvs.Count; ik++)
                    {
                        Curve c1 = crvs[ik], c2 = crvs2[ik].DuplicateCurve();
                        double t = 0;
                        // The offset runs from the top loop's start to the nearest point on the
                        // bottom loop, which is the sweep vector for a true prism.
                        c2.ClosestPoint(c1.PointAtStart, out t);
                        Point3d pt = c2.PointAt(t);
                        path = pt - c1.PointAtStart;
                        // An offset shorter than tol leaves nothing to compare, so the pair is
                        // skipped.
                        if (path.Length < tol)
                            continue;
                        c2.Translate(-path);
                        // After c2 is moved back by the offset, any deviation above tol rejects
                        // this candidate pair of caps.
                        double d = Curves.getMaxDist(c1, c2, tol);
                        if (d > tol)
                            success = false;
                    }
                    if (success)
                    {
                        // Removes the perimeter by reference; the remaining top loops are the
                        // inner ones.
                        crvs.Remove(perimeter);
                        inners.AddRange(crvs);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Interactive command that returns the number of objects converted. Tolerances come from
        /// the active document, with the angle tolerance doubled and the VolumeTol option
        /// defaulting to twice the absolute tolerance.
        /// </summary>
        internal static int convertToExtrusion()
        {
            Rhino.Input.Custom.GetObject go = new Rhino.Input.Custom.GetObject();
            go.SetCommandPrompt("Select Objects to convert to Extrusion");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Brep;
            go.SubObjectSelect = true;
            double tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, angTol = 2*Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
            Rhino.Input.Custom.OptionDouble solidTol = new Rhino.Input.Custom.OptionDouble(2 * tol);
            go.AddOptionDouble("VolumeTol", ref solidTol);
            // GetMultiple returns Option when the user edits VolumeTol, so the prompt repeats
            // until objects are picked or the command ends.
            Rhino.Input.GetResult res = go.GetMultiple(1, 0);
            while (res == Rhino.Input.GetResult.Option)
                res = go.GetMultiple(1, 0);
            if (go.CommandResult() != Rhino.Commands.Result.Success)
                return 0;

            int converted = 0;
            // Clears the selection; each processed object is selected again at the end of its
            // pass, converted or not.
            Rhino.RhinoDoc.ActiveDoc.Objects.UnselectAll();
            double solidTolLimit = solidTol.CurrentValue;
            for (int i = 0; i < go.ObjectCount; i++)
            {
                Rhino.DocObjects.ObjRef orig = go.Object(i);
                // Works on a copy so that shrinking faces does not alter the document object.
                Brep b = orig.Brep().DuplicateBrep();
                if (b == null)
                    continue;
                b.Faces.ShrinkFaces();
                // Non-solids are left selected and skipped.
                if (!b.IsSolid)
                {
                    valleBex.printMessage("XX Solids only considered at the present, please request surfaces to Sam");
                    Rhino.RhinoDoc.ActiveDoc.Objects.Select(orig);
                    continue;
                }
                try
                {
                    List<Plane> planes = new List<Plane>(b.Faces.Count);
                    List<int> iis = new List<int>(b.Faces.Count);
                    Plane p;
                    for (int j = 0; j < b.Faces.Count; j++)
                    {
                        if (b.Faces[j].TryGetPlane(out p, tol))
                        {
                            planes.Add(p);
                            iis.Add(j);
                        }
                    }
                    if (planes.Count > 1)
                    {
                        bool continueLoop = false;
                        // j2 starts at j + 1, so each unordered pair of planar faces is tried
                        // once.
                        for (int ii = planes.Count - 1, j = 0; j < ii; j++)
                        {
                            // Stops scanning pairs once this object has been replaced.
                            if (continueLoop)
                                break;
                            Vector3d v = planes[j].ZAxis; v.Unitize();
                            for (int j2 = j + 1; j2 < planes.Count; j2++)
                            {
                                Vector3d v2 = planes[j2].ZAxis; v2.Unitize();
                                if (v.IsParallelTo(v2, angTol) == 0)
                                    continue;
                                BrepFace bf1 = b.Faces[iis[j]];
                                int[] iisEd = bf1.AdjacentEdges();
                                List<Curve> bounds = new List<Curve>(iisEd.Length);
                                for (int i2 = 0; i2 < iisEd.Length; i2++)
                                    bounds.Add(b.Edges[iisEd[i2]].DuplicateCurve());
                                // The boundary of the first face, joined into its outer loop and
                                // any hole loops, is the profile.
                                Curve[] crvs = Curve.JoinCurves(bounds);
                                if (crvs == null || crvs.Length == 0)
                                    continue;
                                // Takes the perpendicular offset between the two planes. A plane
                                // at z = 0 and a second origin at (3,4,10) give a closest point
                                // (3,4,0) and move (0,0,10).
                                Point3d pt = planes[j].ClosestPoint(planes[j2].Origin);
                                Vector3d move = planes[j2].Origin - pt;
                                Brep ext = extrude(crvs, move, tol);
                                if (ext == null)
                                    continue;
                                // The candidate must match the original's bounding-box corners
                                // within tol.
                                BoundingBox bbOrig = b.GetBoundingBox(true);
                                BoundingBox bbNew = ext.GetBoundingBox(true);
                                if (bbOrig.Min.DistanceTo(bbNew.Min) >= tol || bbOrig.Max.DistanceTo(bbNew.Max) >= tol)
                                    continue;
                                VolumeMassProperties vmp_orig = VolumeMassProperties.Compute(b);
                                VolumeMassProperties vmp_new = VolumeMassProperties.Compute(ext);
                                // Centroids must agree within tol, and volumes within the user's
                                // VolumeTol.
                                if (vmp_orig.Centroid.DistanceTo(vmp_new.Centroid) >= tol)
                                    continue;
                                if (Math.Abs(vmp_orig.Volume - vmp_new.Volume) >= solidTolLimit)
                                    continue;
                                Extrusion ext2 = new Extrusion();
                                Curve c2;
                                Plane profPln = planes[j];
                                // Flips the profile plane so its Z axis points along the extrusion
                                // direction.
                                if (profPln.ZAxis * move < 0)
                                    profPln.Flip();
                                // Expresses the world-space loops in the profile plane's frame for
                                // the Extrusion profiles.
                                Transform xfrm = Transform.ChangeBasis(Plane.WorldXY, profPln);
                                // The longest loop becomes the capped outer profile and every
                                // other loop becomes an inner profile.
                                if (crvs.Length > 1)
                                {
                                    double maxLength = crvs[0].GetLength();
                                    int maxIndex = 0;
                                    for (int ik = 1; ik < crvs.Length; ik++)
                                    {
                                        double d = crvs[ik].GetLength();
                                        if (d > maxLength)
                                        {
                                            maxLength = d;
                                            maxIndex = ik;
                                        }
                                    }
                                    c2 = crvs[maxIndex].DuplicateCurve(); c2.Transform(xfrm);
                                    ext2.SetOuterProfile(c2, true);
                                    for (int ik = 0; ik < crvs.Length; ik++)
                                    {
                                        if (ik == maxIndex)
                                            continue;
                                        c2 = crvs[ik].DuplicateCurve(); c2.Transform(xfrm);
                                        ext2.AddInnerProfile(c2);
                                    }
                                }
                                else
                                {
                                    c2 = crvs[0].DuplicateCurve(); c2.Transform(xfrm);
                                    ext2.SetOuterProfile(c2, true);
                                }
                                // The path runs from the profile plane's origin to the opposite cap.
                                // Its up direction is the profile plane's Y axis, which matches the
                                // basis change.
                                ext2.SetPathAndUp(profPln.Origin, profPln.Origin + move, profPln.YAxis);
                                // The document object is replaced by the new Extrusion, keeping
                                // its id.
                                converted++;
                                Rhino.RhinoDoc.ActiveDoc.Objects.Replace(orig.ObjectId, ext2);
                                continueLoop = true;
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Any exception leaves the object unchanged and still reselects it.
                Rhino.RhinoDoc.ActiveDoc.Objects.Select(orig);
            }
            valleBex.printMessage(converted.ToString() + " of " + go.ObjectCount.ToString() + " objects converted to Extrusions!");
            return converted;
        }

        /// <summary>
        /// Sweeps each curve along norm into a side surface, adds planar caps at the start and
        /// translated copies at the far end, and joins the pieces. Simplified curves are written
        /// back into the caller's array. Returns null if joining fails.
        /// </summary>
        internal static Brep extrude(Curve[] crvs, Vector3d norm, double tol)
        {
            List<Brep> bs = new List<Brep>(crvs.Length + 2);
            Brep b;
            for (int i = 0; i < crvs.Length; i++)
            {
                Curve c = crvs[i];
                // Merges segments within tol and the document's angle tolerance; when Simplify
                // returns null, the original curve is kept.
                Curve c2 = c.Simplify(CurveSimplifyOptions.Merge, tol, Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);
                if (c2 != null)
                {
                    c = c2;
                    crvs[i] = c2;
                }
                Surface s = Surface.CreateExtrusion(c, norm);
                if (s == null)
                    continue;
                b = s.ToBrep();
                if (b == null)
                    continue;
                bs.Add(b);
            }
            // Nested loops become planar faces with holes; an outer square plus an inner circle
            // gives one face with a hole.
            Brep[] planars = Brep.CreatePlanarBreps(crvs);
            if (planars != null && planars.Length != 0)
            {
                for (int i = 0; i < planars.Length; i++)
                {
                    b = planars[i];
                    bs.Add(b);
                    b = b.DuplicateBrep();
                    // The copy moved by norm closes the far end.
                    b.Transform(Transform.Translation(norm));
                    bs.Add(b);
                }
            }

            Brep[] joined = Brep.JoinBreps(bs, tol);
            if (joined == null)
                return null;
            if (joined.Length == 1)
                return joined[0];
            // When the join leaves several pieces, they are merged into one Brep rather than
            // returned separately.
            return Brep.MergeBreps(joined, tol);
        }
        /// <summary>
        /// Uses the normal at the middle of face 0's parameter domain, scaled to thickness;
        /// thickness 5 extrudes 5 units along that normal. Caps are always requested for multi-face
        /// input.
        /// </summary>
        internal static Brep ExtrudeFaces(Brep orig, double thickness, double tol)
        {
            Vector3d norm = orig.Faces[0].NormalAt(orig.Faces[0].Domain(0).Mid, orig.Faces[0].Domain(1).Mid);
            norm.Unitize();
            Brep result = ExtrudeFaces(orig, thickness * norm, true, tol);
            return result;
        }
        /// <summary>
        /// One face is extruded from all of its edges, outer and inner, joined into loops;
        /// capMultiple has no effect in that case. Several faces are extruded one by one,
        /// optionally capped, and merged, or null is returned if none succeeds.
        /// </summary>
        internal static Brep ExtrudeFaces(Brep orig, Vector3d path, bool capMultiple, double tol)
        {
            if (orig.Faces.Count == 1)
            {
                int[] iis = orig.Faces[0].AdjacentEdges();
                List<Curve> bounds = new List<Curve>(iis.Length);
                for (int i = 0; i < iis.Length; i++)
                    bounds.Add(orig.Edges[iis[i]].DuplicateCurve());
                Curve[] crvs = Curve.JoinCurves(bounds, tol);
                Brep b = extrude(crvs, path, tol);
                return b;
            }
            else
            {
                List<Brep> result = new List<Brep>(orig.Faces.Count);
                for (int i = 0; i < orig.Faces.Count; i++)
                {
                    int[] iis = orig.Faces[i].AdjacentEdges();
                    List<Curve> bounds = new List<Curve>(iis.Length);
                    for (int j = 0; j < iis.Length; j++)
                        bounds.Add(orig.Edges[iis[j]].DuplicateCurve());
                    Curve[] crvs = Curve.JoinCurves(bounds, tol);
                    Brep b = extrude(crvs, path, tol);
                    if (b != null)
                    {
                        if (capMultiple)
                        {
                            // Capping turns each open extrusion into a closed solid; the original
                            // is kept when capping fails.
                            Brep bisCapped = b.CapPlanarHoles(tol);
                            if (bisCapped != null)
                            {
                                // Flips an inward-facing solid so that its normals point outward.
                                if (bisCapped.SolidOrientation == BrepSolidOrientation.Inward)
                                    bisCapped.Flip();
                                b = bisCapped;
                            }
                        }
                        result.Add(b);
                    }
                }
                if (result.Count == 0)
                    return null;
                Brep merged = Brep.MergeBreps(result, tol);
                return merged;
            }
        }
    }
}
