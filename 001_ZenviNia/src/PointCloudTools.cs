/*
 * Static Rhino helpers that move point objects in the document and build geometry from points and
 * breps. The moving routines share one pattern: they compute a translation per point and collect
 * red PointConnection preview lines. CurveWriter.PreviewAndConfirm then shows the lines, and the
 * moves are applied through doc.Objects.Transform only when it returns true. Other routines split
 * points into boxes with a NodeOctree, scatter sample points over a brep, and draw clipped
 * segments across planar faces. Tiny-move checks read the tolerance of RhinoDoc.ActiveDoc rather
 * than the doc parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Rhino;
using Rhino.FileIO;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.UI;
using Rhino.Display;

using ZenviNia;
using ZenviNia.SolviFen;
using ZenviNia.Geometry;

static class PointCloudTools
{
    /// <summary>
    /// Builds one text line per column: the column's name, then, when the nearest beam point is
    /// closer than maxTol, " -&gt; " plus that beam's name and the distance. For example, a column
    /// 0.3 from its nearest beam with maxTol 0.5 gets the beam appended, while one 0.8 away gets
    /// its name alone.
    /// </summary>
    internal static string DescribeNearbyPoints(RhinoDoc doc, PointObjectList storyColumns, PointObjectList storyBeams, double maxTol)
    {
        List<Point3d> pts = storyBeams.GetLocations();
        string errStr = "";
        PointCloud cloud = new PointCloud();
        for (int i = 0; i < storyColumns.Count; i++)
        {
            Point3d col = storyColumns[i].PointGeometry.Location;
            RhinoObject rObj = doc.Objects.Find(storyColumns[i].Id);
            errStr = errStr + rObj.Attributes.Name;
            // The index from FindClosestIndex is used both into pts, from GetLocations, and into
            // storyBeams itself, so both must share one order.
            int count = storyBeams.FindClosestIndex(col);
            Vector3d diff = pts[count] - col;
            if (diff.Length < maxTol)
                errStr = errStr + " -> " + doc.Objects.Find(storyBeams[count].Id).Attributes.Name + " -> " + diff.Length;
            errStr = errStr + "\n";
        }
        return errStr;
    }

    /// <summary>
    /// Moves each column onto its nearest beam point when that point is closer than maxTol, after
    /// the user confirms a preview of the moves.
    /// </summary>
    internal static Result SnapPointObjectsToCloud(RhinoDoc doc, PointObjectList storyColumns, PointObjectList storyBeams, double maxTol)
    {
        List<Point3d> pts = storyBeams.GetLocations();
        // The array is indexed like storyColumns, so the second loop can apply each column's
        // vector by the same index.
        Vector3d[] vectors = new Vector3d[storyColumns.Count];
        List<PointConnection> lines = new List<PointConnection>();
        int count = 0;
        System.Drawing.Color c = System.Drawing.Color.FromArgb(255, 0, 0);
        for (int i = 0; i < storyColumns.Count; i++)
        {
            Point3d col = storyColumns[i].PointGeometry.Location;
            int index = 0;
            index = storyBeams.FindClosestIndex(col);
            Vector3d diff = pts[index] - col;
            if (diff.Length < maxTol)
            {
                // Moves smaller than the model's absolute tolerance are skipped, so a column
                // already on its beam point gets no preview line and no move.
                if (!diff.IsTiny(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance))
                {
                    vectors[i] = diff;
                    PointConnection nline = new PointConnection(col, pts[index], c);
                    lines.Add(nline);
                    count++;
                }
            }
        }
        // With nothing to move, a message reports the tolerance and the method returns Failure
        // without showing a preview.
        if (count == 0)
        {
            valleBex.printMessage("No lines within " + maxTol.ToString() + " found.");
            return Result.Failure;
        }
        // Only when the preview is confirmed are the recorded translations applied, each one
        // replacing the original object.
        if (CurveWriter.PreviewAndConfirm(doc, lines))
        {
            for (int i = 0; i < storyColumns.Count; i++)
            {
                if (vectors[i] != Vector3d.Unset)
                {
                    Transform xForm = Transform.Translation(vectors[i]);
                    doc.Objects.Transform(storyColumns[i].Id, xForm, true);
                }
            }
            return Result.Success;
        }
        return Result.Failure;

    }

    /// <summary>
    /// Moves each column to the closest point, closer than maxTol, on any of the given curves, and
    /// previews the moves for confirmation before applying them.
    /// </summary>
    internal static Result SnapPointObjectsToCurves(RhinoDoc doc, PointObjectList storyColumns, List<Curve> curves, double maxTol)
    {
        Vector3d[] vectors = new Vector3d[storyColumns.Count];
        List<PointConnection> lines = new List<PointConnection>();
        int count = 0;
        System.Drawing.Color c = System.Drawing.Color.FromArgb(255, 0, 0);
        for (int i = 0; i < storyColumns.Count; i++)
        {
            Vector3d diff = Vector3d.Unset;
            Point3d col = storyColumns[i].PointGeometry.Location;
            int index = 0;
            double p = 0;
            PointConnection line = null;
            // bestdist starts at maxTol and shrinks with each accepted hit, so later curves are
            // searched only within the best distance found so far.
            double bestdist = maxTol;
            for (int j = 0; j < curves.Count; j++)
            {
                Curve m = curves[j];
                // ClosestPoint with a maximum distance returns false when the curve lies farther
                // than bestdist, which skips distant curves without further work.
                if (m.ClosestPoint(col, out p, bestdist))
                {
                    Point3d pt = m.PointAt(p);
                    Vector3d cand = pt - col;
                    double lendiff = cand.Length;
                    // A candidate within model tolerance is rejected without lowering bestdist, so
                    // if a column already lies on one curve, a farther curve within maxTol can
                    // still be picked.
                    if (lendiff < bestdist)
                        if (!cand.IsTiny(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance))
                        {
                            diff = cand;
                            line = new PointConnection(col, pt, c);
                            bestdist = lendiff;
                        }
                }

            }
            // diff holds the nearest accepted curve hit, and line is set whenever diff is valid.
            if (diff.IsValid)
            {
                count++;
                vectors[i] = diff;
                lines.Add(line);
            }
        }
        if (count == 0)
        {
            valleBex.printMessage("No supports within " + maxTol.ToString() + " from the designed lab layout found.");
            return Result.Failure;
        }
        // Reports how many columns will move before the preview is shown.
        valleBex.printMessage(count.ToString() + " lines of length less than " + maxTol.ToString() + " found.");
        if (CurveWriter.PreviewAndConfirm(doc, lines))
        {
            for (int i = 0; i < storyColumns.Count; i++)
            {
                if (vectors[i].IsValid)
                    RhinoDoc.ActiveDoc.Objects.Transform(storyColumns[i].Id, Transform.Translation(vectors[i]), true);
            }
            return Result.Success;
        }
        return Result.Failure;

    }

    /// <summary>
    /// Spreads the columns evenly along the curve, treating points within resolution of each other
    /// as one group that moves together.
    /// </summary>
    internal static Result SpreadPointObjectsAlongCurve(RhinoDoc doc, Curve curve, PointObjectList storyColumns, bool order, double resolution)
    {
        List<Point3d> pts = storyColumns.GetCulledLocations(resolution);
        int count = pts.Count;
        // DivideByCount returns count parameters either way. With order false, there are count+1
        // segments without the ends; with order true, count-1 segments with the ends. For 3 points
        // that is 1/4, 1/2, 3/4 of the length, or the start, middle and end.
        int div = count + 1;
        if (order)
            div = count - 1;
        double p1 = pts[0].DistanceTo(curve.PointAtStart);
        double p2 = pts[0].DistanceTo(curve.PointAtEnd);
        // Reversing puts the curve's start at the end nearer the first culled point, so index 0
        // lands on the nearer end.
        if (p2 < p1)
            curve.Reverse();
        double[] par = curve.DivideByCount(div, order);
        List<PointConnection> lines = new List<PointConnection>();
        Vector3d[] vectors = new Vector3d[storyColumns.Count];
        for (int i = 0; i < storyColumns.Count; i++)
        {
            Point3d col = storyColumns[i].PointGeometry.Location;
            System.Drawing.Color c = System.Drawing.Color.FromArgb(255, 0, 0);
            int j = 0;
            // Each column takes the first culled point within resolution; a column matching none
            // is left where it is.
            for (; j < count; j++)
            {
                if (pts[j].DistanceTo(col) <= resolution)
                    break;
            }
            if (j == count)
                continue;
            Point3d pt = curve.PointAt(par[j]);
            // The vector runs from the culled point rather than from the column, so every column
            // in a group moves by the same amount and keeps its offset within the group.
            Vector3d diff = pt - pts[j];
            if (!diff.IsTiny(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance))
            {
                PointConnection nline = new PointConnection(pts[j], pt, c);
                lines.Add(nline);
                vectors[i] = diff;
            }
        }
        // A declined preview returns Failure before any object is moved.
        if (!CurveWriter.PreviewAndConfirm(doc, lines))
            return Result.Failure;
        Transform xForm = Transform.Identity;
        for (int i = 0; i < storyColumns.Count; i++)
        {
            if (vectors[i] != Vector3d.Unset)
            {
                PointObject pointCol = (PointObject)storyColumns[i];
                xForm = Transform.Translation(vectors[i]);
                RhinoDoc.ActiveDoc.Objects.Transform(pointCol.Id, xForm, true);
            }
        }
        return Result.Success;
    }

    /// <summary>
    /// Point3d.SortAndCullPointList sorts the points and drops those closer than tol to a kept
    /// point, and the result is copied into a new list.
    /// </summary>
    internal static List<Point3d> SortAndCullPoints(List<Point3d> pts, double tol)
    {
        Point3d[] swcpts = Point3d.SortAndCullPointList(pts, tol);
        List<Point3d> newPts = new List<Point3d>(swcpts);
        return newPts;
    }

    /// <summary>
    /// Builds octree boxes over the points, optionally in the frame of inPlane, and returns the
    /// boxes in world coordinates. closeToCubePtIndex is filled by ReportAllBoxes.
    /// </summary>
    internal static List<Box> BuildBoxesFromPoints(List<Point3d> inPts, int numPointsPerCube, Plane inPlane, Point3d inMin, bool closeToCubePts, double tol, ref List<int> closeToCubePtIndex)
    {

        List<Point3d> pts = new List<Point3d>(inPts.Count);
        double xMin = 0; double yMin = 0; double zMin = 0; // Initial Minimum point
        // min is the origin (of the plane's frame when a plane is given) unless a bounding box
        // replaces it.
        Point3d min = new Point3d(xMin, yMin, zMin);
        // A valid inMin serves as the far corner, while min stays at the origin (the plane's
        // origin in its own frame). Otherwise the points' bounding box supplies both corners.
        Point3d max = inMin;
        //check to see if a plane is given or not
        if (inPlane.IsValid == true)
        {
            // ChangeBasis with the two planes swapped gives inverse transforms, so the boxes built
            // in the plane's frame are taken back to world coordinates further down.
            Transform xFormToXY = Transform.ChangeBasis(Plane.WorldXY, inPlane);

            for (int i = 0; i < inPts.Count; i++)
            {
                Point3d pt = inPts[i];
                pt.Transform(xFormToXY);
                pts.Add(pt);
            }
            if (max.IsValid)
                max.Transform(xFormToXY);
            else
            {
                BoundingBox b = new BoundingBox(pts);
                min = b.Min;
                max = b.Max;
            }
        }
        else   // if the optional input plane is not given
        {
            // Without a plane the caller's list is used as is, not copied.
            pts = inPts; // same as old points
            if (!max.IsValid)
            {
                BoundingBox b = new BoundingBox(pts);
                min = b.Min;
                max = b.Max;
            }
        }


        // Building a tree

        NodeOctree root = new NodeOctree(tol, numPointsPerCube, min, max);


        // add points to octree
        for (int i = 0; i < pts.Count; i++)
            root.Insert(i, pts[i]);

        // requesting the output boxes from tree

        List<Box> boxOutput = root.ReportAllBoxes(ref closeToCubePtIndex, closeToCubePts);

        // checking for the plane
        if (inPlane.IsValid == true)
        {
            // Taking the boxes back uses the inverse of the transform that took the points into
            // the plane's frame.
            Transform xFormBack = Transform.ChangeBasis(inPlane, Plane.WorldXY);

            for (int i = 0; i < boxOutput.Count; i++)
            {
                // Box is a struct, so the transformed copy must be written back into the list.
                Box tempBox = boxOutput[i];
                tempBox.Transform(xFormBack);
                boxOutput[i] = tempBox;
            }
        }
        return boxOutput;
    }

    /// <summary>
    /// Rotates and scales the selected points about a picked base point, so that the second picked
    /// point would land on the third.
    /// </summary>
    internal static Result ScalePointsFromBase(RhinoDoc doc)
    {
        GetObject go = new GetObject();
        go.GeometryFilter = ObjectType.Point;
        go.SetCommandPrompt("Select multiple points");
        // GetMultiple(1, 0) requires at least one point and sets no upper limit.
        GetResult rc = go.GetMultiple(1, 0);

        if (go.CommandResult() != Result.Success)
            return go.CommandResult();

        GetPoint gp = new GetPoint();
        gp.SetCommandPrompt("Base point");
        rc = gp.Get();
        if (rc != GetResult.Point) return Result.Failure;
        Point3d startp = gp.Point();

        gp.SetBasePoint(startp, true);
        gp.DrawLineFromPoint(startp, false);
        gp.SetCommandPrompt("Second point");
        rc = gp.Get();
        if (rc != GetResult.Point) return Result.Failure;
        Point3d endp = gp.Point();

        gp.SetCommandPrompt("Third point");
        rc = gp.Get();
        if (rc != GetResult.Point)
            return Result.Failure;
        Point3d thirdp = gp.Point();
        // ratio is the distance to the third point over the distance to the second. For example,
        // with the base at the origin, the second point at (1,0,0) and the third at (0,2,0), the
        // ratio is 2, so (3,0,0) goes to (0,6,0) and (0,1,0) goes to (-2,0,0).
        Vector3d v = thirdp - startp;
        double curveLength = endp.DistanceTo(startp);
        double TotalLength = thirdp.DistanceTo(startp);
        double ratio = TotalLength / curveLength;
        v.Unitize();
        // The turn about the base that takes the direction of the second point onto the third.
        Transform turn = Transform.Rotation(endp - startp, v, startp);
        for (int i = 0; i < go.ObjectCount; i++)
        {
            Point3d oldpt = go.Object(i).Point().Location;
            double nPart = oldpt.DistanceTo(startp);
            // Each point keeps its direction from the base, turned with the second point onto the
            // third, at its old distance times ratio; points on the line to the second point land
            // on the ray toward the third.
            Point3d turned = oldpt;
            turned.Transform(turn);
            Vector3d dir = turned - startp;
            dir.Unitize();
            Point3d newpt = startp + dir * (nPart * ratio);
            // The move is a translation from the old location to the new one, applied through the
            // object table.
            doc.Objects.Transform(go.Object(i).ObjectId, Transform.Translation(newpt - oldpt), true);
        }

        return Result.Success;
    }

    /// <summary>
    /// Scatters random points over the brep's faces, about 1.3 per r by r square of area, keeping
    /// only points at least r/6 from every edge.
    /// </summary>
    internal static List<Point3d> SamplePointsOnBrep(Brep brep, double r)
    {
        AreaMassProperties breputil = AreaMassProperties.Compute(brep);
        double Abrep = breputil.Area;
        int edgeCount = brep.Edges.Count;
        // For example, an area of 100 with r 1 asks for 130 points; a result below 1 means r is
        // too large for the area.
        int k_samplePoint = ((int)(Abrep / r / r * 1.3));
        List<Point3d> inPts = new List<Point3d>();
        if (k_samplePoint < 1)
        {
            valleBex.printMessage("Radius is too big!!");
            return inPts;
        }
        // This tolerance is used only as the edge clearance; points are not checked against each
        // other, so two samples may lie close together.
        double samePointTol = r / 6;

        BoundingBox b = brep.GetBoundingBox(true);
        // An invalid bounding box returns null, while a too-large radius returns an empty list, so
        // callers see two different empty results.
        if (!b.IsValid)
            return null;
        // Each side of the box grows by a tenth of its diagonal, so random points outside the brep
        // still project onto its faces near the box's rim.
        Vector3d diff = b.Max - b.Min;
        double len = 0.1 * diff.Length;
        diff.X = 0.1 * diff.Length;
        diff.Y = diff.X;
        diff.Z = diff.Y;
        b.Union(b.Min - diff);
        b.Union(b.Max + diff);

        double xrange = b.Max.X - b.Min.X;
        double yrange = b.Max.Y - b.Min.Y;
        double zrange = b.Max.Z - b.Min.Z;
        Random rnd = new Random();
        int count = 0;
        int misses = 0;
        // The loop runs until enough face points pass the edge test, or until 100000 tries in a
        // row give no point, as on a face narrower than a third of r, where every point is too
        // near an edge; then the points found so far are returned.
        while (count < k_samplePoint && misses++ < 100000)
        {
            double xnew = b.Min.X + (rnd.NextDouble()) * xrange;
            double ynew = b.Min.Y + (rnd.NextDouble()) * yrange;
            double znew = b.Min.Z + (rnd.NextDouble()) * zrange;
            Point3d ptoutside = new Point3d(xnew, ynew, znew);

            double u = 0;
            double v = 0;
            Point3d p;
            Vector3d nvect;
            ComponentIndex ci;

            // A maximum distance of 0 places no limit on the search, so every random point gets a
            // closest point.
            if (brep.ClosestPoint(ptoutside, out p, out ci, out u, out v, 0, out nvect))
            {
                // Only hits whose closest component is a face are kept; points that project onto
                // an edge or vertex are discarded.
                if (ci.ComponentIndexType == ComponentIndexType.BrepFace)
                {
                    // tooclose stays true only when no edge lies within samePointTol of the point,
                    // and only then is the point kept and the miss count reset.
                    bool tooclose = true;
                    for (int i = 0; i < edgeCount; i++)
                    {
                        Curve curve = brep.Edges[i].DuplicateCurve();
                        if (curve != null)
                            if (curve.ClosestPoint(p, out v, samePointTol))
                            {
                                tooclose = false;
                                break;
                            }
                    }
                    if (tooclose)
                    {
                        count++;
                        misses = 0;
                        inPts.Add(p);
                    }
                }
            }
        }
        return inPts;

    }

    /// <summary>
    /// For each planar face, samples points, gets segments from PairFactory.Compute in the face's
    /// plane, clips them to the face outline and adds them to the active document as curves.
    /// </summary>
    internal static Result ProjectFaceOutlinesToCurves(Brep brep, double r)
    {
        int numFaces = brep.Faces.Count;
        List<Plane> pl = new List<Plane>();
        for (int i = 0; i < numFaces; i++)
        {
            Plane p;
            // All faces are checked first, so a single non-planar face stops the method before any
            // curve is added.
            if (!brep.Faces[i].TryGetPlane(out p))
            {
                valleBex.printMessage("Surface is not planar.");
                return Result.Failure;
            }
            pl.Add(p);
        }
        double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
        Plane wp = Plane.WorldXY;
        for (int i = 0; i < numFaces; i++)
        {
            BrepFace srf = brep.Faces[i];
            Brep ups = srf.DuplicateFace(false);
            List<Point3d> inPts = SamplePointsOnBrep(ups, r);
            List<Curve> exCrvs = SolviFen.duplicateBrepBorders(ups);
            Curve[] joinedCrvs = Curve.JoinCurves(exCrvs, tol);
            // Only the first joined curve serves as the boundary, so a face with holes is clipped
            // against that one loop alone.
            Curve exCrv = joinedCrvs[0];

            Plane cp = pl[i];
            // Moving the outline and the samples into the face plane's frame puts them on the XY
            // plane. That lets X and Y feed the 2D computation and lets Contains, which tests in
            // the XY plane, judge them.
            Transform xFormToCP = Transform.ChangeBasis(wp, cp);
            exCrv.Transform(xFormToCP);
            for (int j = 0; j < inPts.Count; j++)
            {
                Point3d pt = inPts[j];
                pt.Transform(xFormToCP);
                inPts[j] = pt;
            }
            List<Vector2d> points = new List<Vector2d>();
            int count = inPts.Count;
            for (int j = 0; j < count; j++)
                points.Add(new Vector2d(inPts[j].X, inPts[j].Y));

            // Each pair's pos1 and pos2 become the ends of one segment.
            PointPairCollection voronoi = PairFactory.Compute(points);
            Transform xFormBack = Transform.ChangeBasis(cp, wp);
            foreach (PointPair vertex in voronoi.vertices)
            {
                Point3d pt1 = new Point3d(vertex.pos1.X, vertex.pos1.Y, 0);
                Point3d pt2 = new Point3d(vertex.pos2.X, vertex.pos2.Y, 0);
                Curve craftedCrv = new LineCurve(pt1, pt2);
                Curve boundCrv = exCrv;
                // If both ends are inside, the segment is kept whole; if one end lies outside,
                // that end is replaced by the first boundary intersection.
                if (boundCrv.Contains(pt1) == PointContainment.Inside)
                {
                    if (boundCrv.Contains(pt2) != PointContainment.Inside)
                    {
                        CurveIntersections intersectionResult4 = Intersection.CurveCurve(boundCrv, craftedCrv, tol, tol);
                        pt2 = intersectionResult4[0].PointA;
                        craftedCrv = new LineCurve(pt1, pt2);
                    }
                }
                else
                {
                    // Segments with both ends outside are dropped, including ends lying exactly on
                    // the outline, since only Inside counts.
                    if (boundCrv.Contains(pt2) != PointContainment.Inside)
                        continue;
                    CurveIntersections intersectionResult5 = Intersection.CurveCurve(boundCrv, craftedCrv, tol, tol);
                    pt1 = intersectionResult5[0].PointA;
                    craftedCrv = new LineCurve(pt1, pt2);
                }
                if (craftedCrv != null)
                {
                    // Segments go back to world coordinates before being added.
                    craftedCrv.Transform(xFormBack);
                    RhinoDoc.ActiveDoc.Objects.AddCurve(craftedCrv);
                }
            }
        }
        return Result.Success;
    }

    /// <summary>
    /// Mirrors pt across the axes of trPl into four positions and bsP1 the same way. Point objects
    /// near each mirror of pt are then moved onto the matching mirror of bsP1, and the groups are
    /// reported.
    /// </summary>
    internal static Result SymmetrizePointObjects(RhinoObject col, RhinoDoc doc, Point3d pt, Point3d bsP1, double alignRad, Plane trPl) {
        string name = "";
        if (col != null)
            name = col.Attributes.Name;
        if (string.IsNullOrEmpty(name))
            name = "column";
        // The two transforms are inverses, so mirroring can be done by sign changes in the plane's
        // frame.
        Transform xFormToXY = Transform.ChangeBasis(Plane.WorldXY, trPl);
        Transform xFormBack = Transform.ChangeBasis(trPl, Plane.WorldXY);
        List<PointObject>[] ptList = new List<PointObject>[4]{
            new List<PointObject>(),
            new List<PointObject>(),
            new List<PointObject>(),
            new List<PointObject>()
        };
        //base points
        Point3d bPt = pt;
        bPt.Transform(xFormToXY);
        // For example, pt at (2,3,0) in the plane's frame gives (2,3,0), (-2,3,0), (-2,-3,0) and
        // (2,-3,0) before going back to world coordinates.
        Point3d[] bPts = new Point3d[4]{
            new Point3d(bPt),
            new Point3d(-bPt.X, bPt.Y, bPt.Z),
            new Point3d(-bPt.X, -bPt.Y, bPt.Z),
            new Point3d(bPt.X, -bPt.Y, bPt.Z)
        };
        bPts[0].Transform(xFormBack);
        bPts[1].Transform(xFormBack);
        bPts[2].Transform(xFormBack);
        bPts[3].Transform(xFormBack);
        //top points
        Point3d[] tPts = new Point3d[4];
        // tPts[0] is bsP1 itself; the other three are its mirrors, in the same order as bPts.
        tPts[0] = bsP1;
        Point3d tPt = bsP1;
        tPt.Transform(xFormToXY);
        Point3d mirrored = new Point3d(-tPt.X, tPt.Y, tPt.Z);
        mirrored.Transform(xFormBack);
        tPts[1] = mirrored;
        mirrored = new Point3d(-tPt.X, -tPt.Y, tPt.Z);
        mirrored.Transform(xFormBack);
        tPts[2] = mirrored;
        mirrored = new Point3d(tPt.X, -tPt.Y, tPt.Z);
        mirrored.Transform(xFormBack);
        tPts[3] = mirrored;

        ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
        settings.NormalObjects = true;
        settings.ObjectTypeFilter = ObjectType.Point;
        // Only normal point objects are listed, so the as PointObject cast below yields point
        // objects.
        IEnumerable<RhinoObject> testposs = doc.Objects.GetObjectList(settings);
        foreach (RhinoObject mpts in testposs)
        {
            // A null col excludes no point.
            if (col == null || mpts.Id != col.Id)
            {
                PointObject tpt = mpts as PointObject;
                // A point within alignRad of several mirrored positions joins each of those lists,
                // and is then moved once per list.
                for (int i = 0; i != 4; i++)
                {
                    double length = bPts[i].DistanceTo(tpt.PointGeometry.Location);
                    if (length < alignRad)
                    {
                        ptList[i].Add(tpt);
                        // Matched points are selected in the document as well as collected.
                        doc.Objects.Select(((PointObject)mpts).Id);
                    }
                }
            }
        }

        valleBex.printMessage("Object '" + name + "' has ");
        valleBex.printMessage("Supporting points are as follows:");
        valleBex.printMessage(massage("bottom-left: ", ptList[0]) + " \n");
        valleBex.printMessage(massage("bottom-right: ", ptList[1]) + " \n");
        valleBex.printMessage(massage("top-right: ", ptList[2]) + " \n");
        valleBex.printMessage(massage("top-left: ", ptList[3]) + " \n");

        // Each group moves onto the matching top point, with list 0 going to bsP1.
        goline(bsP1, ptList[0], doc);
        goline(tPts[1], ptList[1], doc);
        goline(tPts[2], ptList[2], doc);
        goline(tPts[3], ptList[3], doc);
        return Result.Success;
    }

    /// <summary>
    /// Builds a report line: the count, the label, a StringTable text, then the names separated by
    /// spaces, with a second StringTable text for each unnamed point.
    /// </summary>
    private static string massage(String direction, List<PointObject> ptIds)
    {
        int num = ptIds.Count;
        string dir = num.ToString() + " " + direction + StringTable.Get(12810);
        for (int i = 0; i < ptIds.Count; i++)
        {
            string name = ((RhinoObject)ptIds[i]).Attributes.Name;
            if (name != "")
                dir = dir + name + " ";
            else dir += StringTable.Get(12722);
        }
        return dir;
    }

    /// <summary>
    /// The translation from each point's location to bpt places the point exactly on bpt.
    /// </summary>
    private static void goline(Point3d bpt, List<PointObject> ptIds, RhinoDoc doc)
    {
        for (int i = 0; i < ptIds.Count; i++)
        {
            Guid id = doc.Objects.Transform(ptIds[i].Id, Transform.Translation(bpt - (ptIds[i]).PointGeometry.Location), true);
        }
    }

    /// <summary>
    /// Pushes every normal point near a picked base point along the direction to a second picked
    /// point, by an amount that falls off linearly with distance from the base.
    /// </summary>
    internal static Result PushPointsWithFalloff(RhinoDoc doc)
    {
        GetPoint gp = new GetPoint();
        // The default radius is 5 drawing units scaled by the SolviFen factor and can be changed
        // with the dist option at either prompt.
        double dist = 5 * SolviFen.mScaleFromCAD;
        OptionDouble opDist = new OptionDouble(dist);
        int op_Dist = gp.AddOptionDouble("dist", ref opDist, "");
        gp.SetCommandPrompt("Select base point.");
        GetResult rc = gp.Get();
        // Get returns Option when the user changes dist, so the loop picks up the new value and
        // prompts again until a point or a cancel comes back.
        while (rc == GetResult.Option)
        {
            dist = opDist.CurrentValue;
            rc = gp.Get();
        }
        if (gp.CommandResult() != Result.Success)
            return gp.CommandResult();

        gp.SetCommandPrompt("Select directional point.");
        // Read before the second Get, Point() still holds the base point.
        Point3d pt = gp.Point();
        rc = gp.Get();
        while (rc == GetResult.Option)
        {
            dist = opDist.CurrentValue;
            rc = gp.Get();
        }
        if (gp.CommandResult() != Result.Success)
            return gp.CommandResult();
        Point3d ptRatio = gp.Point();
        Vector3d unitVect = ptRatio - pt;
        // ratio, the picked distance, is the full push given to a point lying at the base.
        double ratio = unitVect.Length;
        unitVect.Unitize();
        //Getting All Point Objects
        ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
        settings.ObjectTypeFilter = ObjectType.Point;
        settings.NormalObjects = true;
        IEnumerable<RhinoObject> testposs = doc.Objects.GetObjectList(settings);

        foreach (RhinoObject pObj in testposs)
        {
            PointObject pt1 = pObj as PointObject;
            if (pt1 != null)
            {
                double length = pt1.PointGeometry.Location.DistanceTo(pt);
                // For example, with dist 5 and ratio 2, a point at the base moves 2, one at 2.5
                // moves 1, and one at 5 or farther does not move.
                if (length < dist)
                    doc.Objects.Transform(pt1.Id, Transform.Translation(unitVect * (1 - length / dist) * ratio), true);
            }
        }
        // Redraw shows the moved points once all transforms are done.
        doc.Views.Redraw();
        return Result.Success;
    }
}
