/*
 * Static helpers for a Rhino plugin that work on point objects and Breps: some only compute
 * (culling, octree boxes, random surface samples), and others prompt the user or scan the document
 * and then move point objects or add curves. The members share no state. ProjectFaceBorders calls
 * SamplePointsOnBrep once per face and feeds the samples to a Voronoi step. ReportSymmetricPoints
 * first prints its hits through _statementBoard and then moves them with _translateCopyPoints.
 * Every move goes through doc.Objects.Transform with deleteOriginal set to true, so the moved
 * object replaces the old one.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.ApplicationSettings;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

using ZenviNia;
using ZenviNia.Geometry;
using ZenviNia.SolviFen;


internal static class GeometryTools
{

    /// <summary>
    /// Builds one text line per point of pcA, in pcA order: the point's name, then, if the nearest
    /// point of pcB is closer than distancetol, that point's name and the distance. A point with no
    /// match still gets its own line. An empty pcA gives an empty string.
    /// </summary>
    internal static string DescribeClosePoints(RhinoDoc doc, PointObjectList pcA, PointObjectList pcB, double distancetol)
    {
        List<Point3d> pointsB = pcB.GetLocations();
        string resultString = "";

        for (int i = 0; i < pcA.Count; i++)
        {
            Point3d pA = pcA[i].PointGeometry.Location;
            resultString += doc.Objects.Find(pcA[i].Id).Attributes.Name;
            // The index returned here is used both into pointsB and into pcB, so both must list
            // the points in the same order.
            int pBindex = pcB.FindClosestIndex(pA);
            Vector3d dist = pointsB[pBindex] - pA;

            if (dist.Length < distancetol)
                resultString += ", " + doc.Objects.Find(pcB[pBindex].Id).Attributes.Name + ", " + dist.Length;
            resultString += "\n";
        }

        return resultString;
    }



    internal static List<Point3d> CullNearbyPoints(List<Point3d> Points, double distTol)
    {
        // RhinoCommon's SortAndCullPointList returns the points sorted, not in input order, after
        // dropping any point within distTol of one already kept.
        Point3d[] PointsA = Point3d.SortAndCullPointList(Points, distTol);
        List<Point3d> pA = new List<Point3d>(PointsA);
        return pA;
    }

    /// <summary>
    /// Fills an octree with the points and returns its boxes, plus the point indices that GetBoxes
    /// writes into Indices. The index given to the octree for each point is its position in the
    /// input list. With a valid basis, the points are mapped by a change of basis between world XY
    /// and basis. The tree is built in that space, and the boxes are mapped back with the reverse
    /// change of basis.
    /// </summary>
    internal static List<Box> BuildOctreeBoxes(List<Point3d> points, int maxPointsPerNode, Plane basis, Point3d pmax, bool radius, double dist, ref List<int> Indices)
    {
        List<Point3d> ptsLocal = new List<Point3d>(points.Count);
        double x = 0, y = 0, z = 0;
        // pmin stays at the world origin unless a bounding box is computed in a branch below, so
        // with a given pmax the octree always starts at (0,0,0).
        Point3d pmin = new Point3d(x, y, z);

        //if we have a custom plane i.e., basis is valid, we need to convert the points and pmax[if user given] to world Plane.
        if (basis.IsValid)
        {
            Transform toWorld = Transform.ChangeBasis(Plane.WorldXY, basis);
            for (int i = 0; i < points.Count; i++)
            {
                Point3d locpt = points[i];
                // Point3d is a struct, so the copy is transformed and then stored; points itself
                // is left unchanged.
                locpt.Transform(toWorld);
                ptsLocal.Add(locpt);

            }

            //if pmax is valid point transform it or assign a default value using bbox
            if (pmax.IsValid)
                pmax.Transform(toWorld);

            else
            {
                BoundingBox bbxLocal = new BoundingBox(ptsLocal);
                pmax = bbxLocal.Max;
                pmin = bbxLocal.Min;

            }

        }

        else
        {
            // Without a basis, ptsLocal refers to the caller's list itself, not a copy.
            ptsLocal = points;
            if (!pmax.IsValid)
            {
                BoundingBox pbbxLocal = new BoundingBox(ptsLocal);
                pmax = pbbxLocal.Max;
                pmin = pbbxLocal.Min;
            }

        }



        // When pmax is not valid, both corners come from the bounding box of the mapped points.
        NodeOctree mOctree = new NodeOctree(dist, maxPointsPerNode, pmin, pmax);

        for (int i = 0; i < ptsLocal.Count; i++)
        {

            mOctree.AddPoint(i, ptsLocal[i]);
        }
        List<Box> bxs = mOctree.GetBoxes(ref Indices, radius);

        if (basis.IsValid)
        {
            Transform toLocal = Transform.ChangeBasis(basis, Plane.WorldXY);
            for (int i = 0; i < bxs.Count; i++)
            {
                // Box is also a struct, so it is written back after being transformed.
                Box bx = bxs[i];
                bx.Transform(toLocal);
                bxs[i] = bx;

            }
        }

        return bxs;
    }


    /// <summary>
    /// Asks for point objects and three picks, then places each point on the ray from the first
    /// pick toward the third. Its distance from the first pick is scaled by d2/d1. Example: first
    /// pick (0,0,0), second at distance 2, third (6,0,0) gives scale 3, so a point at distance 1
    /// ends at (3,0,0). Points off that ray are moved onto it as well.
    /// </summary>
    internal static Result ScaleObjectsAlongLine(RhinoDoc doc)
    {
        GetObject getpts = new GetObject();
        getpts.GeometryFilter = ObjectType.Point;
        getpts.SetCommandPrompt("Select points ");
        getpts.GetMultiple(1, 0);

        if (getpts.CommandResult() != Result.Success)
            return getpts.CommandResult();

        GetPoint origin = new GetPoint();
        origin.SetCommandPrompt("First Point ");
        GetResult result = origin.Get();
        if (result != GetResult.Point) return Result.Failure;
        Point3d originPt = origin.Point();
        // Later picks show a rubber-band line from the first pick.
        origin.SetBasePoint(originPt, true);
        origin.DrawLineFromPoint(originPt, false);

        origin.SetCommandPrompt("Second Point ");
        result = origin.Get();
        if (result != GetResult.Point) return Result.Failure;
        Point3d origin1 = origin.Point();

        origin.SetCommandPrompt("Third Point ");
        result = origin.Get();
        if (result != GetResult.Point) return Result.Failure;
        Point3d origin2 = origin.Point();


        Vector3d dir = origin2 - originPt;
        double d1 = origin1.DistanceTo(originPt);
        double d2 = origin2.DistanceTo(originPt);
        double scale = d2 / d1;
        // The direction is unitized only after both distances are taken, so the spread uses the
        // raw picks.
        dir.Unitize();

        for (int i = 0; i < getpts.ObjectCount; i++)
        {

            Point3d p2 = getpts.Object(i).Point().Location;
            double dtopt = p2.DistanceTo(originPt);

            Point3d finalPoint = originPt + dir * (dtopt * scale);
            // The translation is the offset from the point's current location, so the object keeps
            // its identity while being moved.
            doc.Objects.Transform(getpts.Object(i).ObjectId, Transform.Translation(finalPoint - p2), true);
        }

        return Result.Success;
    }


    /// <summary>
    /// Returns random points on the Brep's faces, roughly one per pointDist squared of area. Points
    /// closer than pointDist/6 to any edge are rejected. No spacing is kept between the points
    /// themselves, and the unseeded Random makes each call differ.
    /// </summary>
    internal static List<Point3d> SamplePointsOnBrep(Brep brep, double pointDist)
    {
        AreaMassProperties areaP = AreaMassProperties.Compute(brep);
        // Example: area 100 and pointDist 2 give 100/2/2*1.3 = 32.5, cast down to 32 points.
        int pointsToGenerate = (int)(areaP.Area / pointDist / pointDist * 1.3);
        int pointsCount = 0;
        int edgeCount = brep.Edges.Count;

        List<Point3d> pointCollection = new List<Point3d>();
        if (pointsToGenerate < 1)
        {
            valleBex.printMessage("No point required for this object");
            // Too small an area returns an empty list, but an invalid bounding box below returns
            // null, so callers see two different empty cases.
            return pointCollection;

        }


        double minDistanceBrep = pointDist / 6;
        BoundingBox brepBounds = brep.GetBoundingBox(true);
        if (!brepBounds.IsValid)
            return null;

        // The vector's length is read before X is overwritten, so each axis grows by a tenth of
        // the box diagonal on both sides. Example: a flat 10×0×0 box grows by 1 on every axis,
        // giving it thickness 2 for the random samples.
        Vector3d extendBounds = brepBounds.Max - brepBounds.Min;
        extendBounds.X = 0.1 * extendBounds.Length;
        extendBounds.Y = extendBounds.X;
        extendBounds.Z = extendBounds.Y;
        brepBounds.Union(brepBounds.Min - extendBounds);
        brepBounds.Union(brepBounds.Max + extendBounds);

        double dx = brepBounds.Max.X - brepBounds.Min.X;
        double dy = brepBounds.Max.Y - brepBounds.Min.Y;
        double dz = brepBounds.Max.Z - brepBounds.Min.Z;

        Random grandRand = new Random();
        int misses = 0;
        // The loop ends once enough points have passed the face and edge tests, or once 100000
        // tries in a row have failed them, as on a face narrower than a third of pointDist, where
        // every point is too near an edge; then the points found so far are returned.
        while (pointsCount < pointsToGenerate && misses++ < 100000)
        {
            //Hit a random point within the bounds of the Brep
            //This boundary is a bit over-ambitious
            //but it is going to be fast!
            double rndx = brepBounds.Min.X + grandRand.NextDouble() * dx;
            double rndy = brepBounds.Min.Y + grandRand.NextDouble() * dy;
            double rndz = brepBounds.Min.Z + grandRand.NextDouble() * dz;

            Point3d rndpt = new Point3d(rndx, rndy, rndz);
            double distance = 0, uu = 0;

            Point3d closestPoint = Point3d.Unset;
            ComponentIndex ci = ComponentIndex.Unset;
            Vector3d normalAtTestPoint = Vector3d.Unset;

            //Get the closest point on Brep from the actual points and test if has minimm distance from its adjacent edges
            if (brep.ClosestPoint(rndpt, out closestPoint, out ci, out distance, out uu, 0.0, out normalAtTestPoint))
            {


                // A maximum distance of 0.0 means no distance limit, so a closest point is always
                // sought. Only hits whose nearest part is a face interior are kept; those landing
                // on an edge or vertex count as misses.
                if (ci.ComponentIndexType == ComponentIndexType.BrepFace)
                {
                    bool addPoint = true;
                    for (int j = 0; j < edgeCount; j++)
                    {
                        Curve edge = brep.Edges[j].DuplicateCurve();
                        if (edge != null)
                        {
                            // With a maximum distance, ClosestPoint returns true only if the edge
                            // is within minDistanceBrep, which rejects the point.
                            if (edge.ClosestPoint(closestPoint, out uu, minDistanceBrep) == true)
                            {
                                addPoint = false;
                                break;
                            }
                        }
                    }

                    if (addPoint)
                    {
                        pointsCount++;
                        // A success resets the miss counter, so the 100000 limit counts only
                        // consecutive failures.
                        misses = 0;
                        pointCollection.Add(closestPoint);
                    }
                }

            }

        }
        return pointCollection;
    }


    /// <summary>
    /// Needs every face to be planar; the check runs over all faces before any curve is added. For
    /// each face, it samples points and maps them and the joined border into plane coordinates. It
    /// then builds Voronoi segments in that plane, clips them to the border and adds them to the
    /// active document in world coordinates.
    /// </summary>
    internal static Result ProjectFaceBorders(Brep BreptoPlanes, double pointDist)
    {

        int BrepsFaces = BreptoPlanes.Faces.Count;
        List<Plane> PlanesPlanes = new List<Plane>();
        for (int i = 0; i < BrepsFaces; i++)
        {

            if (!BreptoPlanes.Faces[i].TryGetPlane(out Plane pln))
            {
                valleBex.printMessage("Supported Only for Planar Planes");
                return Result.Failure;

            }
            else
            {
                PlanesPlanes.Add(pln);
            }
        }

        double tolerance;
        double rhinotol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
        for (int i = 0; i < BrepsFaces; i++)
        {
            //Generate Points that adhear to curve
            BrepFace face = BreptoPlanes.Faces[i];
            Brep dupBrep = face.DuplicateFace(false);
            tolerance = rhinotol;
            List<Point3d> facePoints = SamplePointsOnBrep(dupBrep, pointDist);
            List<Curve> dupSQCurve = ZenviNia.SolviFen.SolviFen.duplicateBrepBorders(dupBrep);


            // Only the first joined curve is used as the face border, so holes that join into
            // other curves are ignored in the clipping.
            Curve[] cJoined = Curve.JoinCurves(dupSQCurve, tolerance);
            Curve brepCurve = cJoined[0];
            Plane localPlane = PlanesPlanes[i];
            // The face's plane becomes the XY plane here, so dropping Z below gives 2D sites.
            Transform localTransform = Transform.ChangeBasis(Plane.WorldXY, localPlane);
            brepCurve.Transform(localTransform);
            for (int j = 0; j < facePoints.Count; j++)
            {
                Point3d localPt = facePoints[j];
                localPt.Transform(localTransform);
                facePoints[j] = localPt;

            }
            List<Vector2d> pts = new List<Vector2d>();
            int ptCount = facePoints.Count;
            for (int j = 0; j < ptCount; j++)
                pts.Add(new Vector2d(facePoints[j].X, facePoints[j].Y));

            Outline vr = OutlineFactory.ComputeVoronoi(pts);

            Transform toWorldXY = Transform.ChangeBasis(localPlane, Plane.WorldXY);
            foreach (OutlineSegment vline in vr.m_lines)
            {
                Point3d p1 = new Point3d(vline.A.X, vline.A.Y, 0);
                Curve vc = null;

                Point3d p2 = new Point3d(vline.B.X, vline.B.Y, 0);
                vc = new LineCurve(p1, p2);

                // Containment is tested in the XY plane, where the border now lies. Cases: both
                // ends inside keeps the segment; one end inside cuts the other end at the first
                // crossing with the border. Both ends outside skips the segment, even if it passes
                // through the face. A point that lies on the border counts as not inside.
                PointContainment contained = brepCurve.Contains(p1);
                if (contained == PointContainment.Inside)
                {
                    contained = brepCurve.Contains(p2);
                    if (contained != PointContainment.Inside)
                    {
                        CurveIntersections intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(brepCurve, vc, tolerance, tolerance);
                        p2 = intersections[0].PointA;
                        vc = new Rhino.Geometry.LineCurve(p1, p2);
                    }

                }

                else
                {
                    contained = brepCurve.Contains(p2);
                    if (contained == PointContainment.Inside)
                    {

                        CurveIntersections intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(brepCurve, vc, tolerance, tolerance);
                        p1 = intersections[0].PointA;
                        vc = new Rhino.Geometry.LineCurve(p1, p2);

                    }
                    else continue;

                }

                if (vc != null)
                {
                    // The segment is mapped back by the reverse change of basis before being added
                    // to the document.
                    vc.Transform(toWorldXY);
                    RhinoDoc.ActiveDoc.Objects.AddCurve(vc);
                }

            }
        }

        return Result.Success;
    }


    /// <summary>
    /// Looks for document points near pt and near its three reflections in checkPlane. Each point
    /// found near one of the four targets is moved onto the matching reflection of pt1. Example in
    /// world XY: pt (2,3,0) and pt1 (4,5,0), so a point near (-2,3,0) moves to (-4,5,0). The
    /// RhinoObject passed in, if any, is left out of the search.
    /// </summary>
    internal static Result ReportSymmetricPoints(RhinoObject RhinoObject, RhinoDoc doc, Point3d pt, Point3d pt1, double CheckRadius, Plane checkPlane)
    {
        string CurveName = "";
        if (RhinoObject != null)
            CurveName = RhinoObject.Attributes.Name;
        if (string.IsNullOrEmpty(CurveName))
            CurveName = "Unnamed";

        Transform transFormLocaltoWorld = Transform.ChangeBasis(Plane.WorldXY, checkPlane);
        Transform reverseTransform = Transform.ChangeBasis(checkPlane, Plane.WorldXY);
        List<PointObject>[] pt_inRadius = new List<PointObject>[4];
        pt_inRadius[0] = new List<PointObject>();
        pt_inRadius[1] = new List<PointObject>();
        pt_inRadius[2] = new List<PointObject>();
        pt_inRadius[3] = new List<PointObject>();

        Point3d point = pt;
        point.Transform(transFormLocaltoWorld);
        Point3d[] copyPoints = new Point3d[4];

        copyPoints[0] = new Point3d(pt);
        // In plane coordinates, entry 1 negates X, entry 2 negates X and Y (a half turn about the
        // plane's Z axis) and entry 3 negates Y; each is then mapped back to world coordinates.
        copyPoints[1] = new Point3d(-point.X, point.Y, point.Z);
        copyPoints[2] = new Point3d(-point.X, -point.Y, point.Z);
        copyPoints[3] = new Point3d(point.X, -point.Y, point.Z);

        copyPoints[1].Transform(reverseTransform);
        copyPoints[2].Transform(reverseTransform);
        copyPoints[3].Transform(reverseTransform);


        Point3d[] returnPoints = new Point3d[copyPoints.Length];
        returnPoints[0] = pt1;
        Point3d point1 = pt1;
        point1.Transform(transFormLocaltoWorld);
        // pt1 gets the same three reflections, index for index, so returnPoints[i] is the target
        // for hits near copyPoints[i].
        Point3d point1_x = new Point3d(-(point1.X), point1.Y, point1.Z);
        Point3d point1_y = new Point3d(-(point1.X), -(point1.Y), point1.Z);
        Point3d point1_xy = new Point3d(point1.X, -(point1.Y), point1.Z);
        point1_x.Transform(reverseTransform);
        point1_y.Transform(reverseTransform);
        point1_xy.Transform(reverseTransform);
        returnPoints[1] = point1_x;
        returnPoints[2] = point1_y;
        returnPoints[3] = point1_xy;



        ObjectEnumeratorSettings Settings = new ObjectEnumeratorSettings();
        Settings.NormalObjects = true;
        Settings.ObjectTypeFilter = ObjectType.Point;
        var allPoints = doc.Objects.GetObjectList(Settings);

        foreach (var recA in allPoints)
        {

            if (RhinoObject == null || ((ModelComponent)recA).Id != ((ModelComponent)RhinoObject).Id)
            {

                PointObject recA_pt = (PointObject)(recA);
                // A point within CheckRadius of several targets is added to every matching list,
                // and it is selected in the document.
                for (int i = 0; i < 4; i++)
                {

                    double distance = copyPoints[i].DistanceTo(recA_pt.PointGeometry.Location);
                    if (distance < CheckRadius)
                    {
                        pt_inRadius[i].Add(recA_pt);
                        doc.Objects.Select(((ModelComponent)recA).Id);
                    }
                    else
                    {
                        continue;
                    }

                }

            }
            continue;
        }

        valleBex.printMessage("Planes with Hit for " + CurveName + ":");
        valleBex.printMessage("---------------------------------");
        // The labels are fixed per index, and each output line is a count followed by the names of
        // the matching points.
        string ptzero = _statementBoard("Center", pt_inRadius[0]) + ":   ";
        string ptone = _statementBoard("POS(+X)", pt_inRadius[1]) + ":   ";
        string pttwo = _statementBoard("NeG(-X)", pt_inRadius[2]) + ":   ";
        string ptThree = _statementBoard("Full (+/-X)", pt_inRadius[3]) + ":   ";

        valleBex.printMessage(ptzero);
        valleBex.printMessage(ptone);
        valleBex.printMessage(pttwo);
        valleBex.printMessage(ptThree);

        // Hits near pt itself are moved onto pt1, and hits near each reflection onto the matching
        // reflection of pt1.
        _translateCopyPoints(pt1, pt_inRadius[0], doc);
        _translateCopyPoints(returnPoints[1], pt_inRadius[1], doc);
        _translateCopyPoints(returnPoints[2], pt_inRadius[2], doc);
        _translateCopyPoints(returnPoints[3], pt_inRadius[3], doc);

        return Result.Success;
    }

    /// <summary>
    /// Builds "count label: " followed by each name and a comma, using "(no name)" for an empty
    /// name.
    /// </summary>
    private static string _statementBoard(string Label, List<PointObject> correspondingPtObjects)
    {
        int No = correspondingPtObjects.Count;
        string ResultString = No.ToString() + " " + Label + ": ";
        for (int i = 0; i < correspondingPtObjects.Count; i++)
        {
            string oName = ((RhinoObject)correspondingPtObjects[i]).Attributes.Name;
            if (oName != "")
                ResultString += oName + ", ";
            else
                ResultString += "(no name), ";
        }

        return ResultString;
    }

    private static void _translateCopyPoints(Point3d point, List<PointObject> adjacentPtObjects, RhinoDoc doc)
    {

        foreach (PointObject pointObject in adjacentPtObjects)
        {

            // Translating by target minus current location puts the point exactly on the target.
            Guid trans = doc.Objects.Transform(((ModelComponent)pointObject).Id, Transform.Translation(point - (pointObject.PointGeometry.Location)), true);
        }
    }
    /// <summary>
    /// Moves every normal point within a radius of the first pick along the direction from the
    /// first to the second pick. The shift falls off linearly with distance from the first pick.
    /// Example: radius 10 and a pick distance of 2 move a point at distance 5 by (1-5/10)*2 = 1. A
    /// point on the first pick moves the full 2, and points at 10 or farther stay put.
    /// </summary>
    internal static Rhino.Commands.Result PullPointsToward(RhinoDoc doc)
    {
        GetPoint origin = new GetPoint();
        // The default radius scales with SolviFen.mScaleFromCAD. The ScalingDistance option may
        // change it at either prompt.
        double defDist = 5 * SolviFen.mScaleFromCAD;
        double globolDist = defDist;

        OptionDouble dist = new OptionDouble(globolDist);
        origin.AddOptionDouble("ScalingDistance", ref dist, "InModelUnit");

        origin.SetCommandPrompt("First Point: ");

        GetResult result = origin.Get();
        // Choosing the option returns GetResult.Option; the new value is read and the same prompt
        // is repeated until a point or a cancel comes back.
        while (result == GetResult.Option)
        {
            globolDist = dist.CurrentValue;
            result = origin.Get();
        }
        if (origin.CommandResult() != Result.Success)
            return origin.CommandResult();

        origin.SetCommandPrompt("2nd Pt: ");
        // Point() still holds the first pick; changing the prompt does not clear it.
        Point3d originPt = origin.Point();

        result = origin.Get();
        while (result == GetResult.Option)
        {
            globolDist = dist.CurrentValue;
            result = origin.Get();
        }
        if (origin.CommandResult() != Result.Success)
            return origin.CommandResult();
        Point3d origin1 = origin.Point();


        Vector3d directionVector = origin1 - originPt;
        double dup_dist = directionVector.Length;

        directionVector.Unitize();


        ObjectEnumeratorSettings Settings = new ObjectEnumeratorSettings();
        Settings.ObjectTypeFilter = ObjectType.Point;
        Settings.NormalObjects = true;

        var allPoints = doc.Objects.GetObjectList(Settings);

        foreach (var recA in allPoints)
        {
            PointObject pro = recA as PointObject;
            if (pro != null)
            {
                double distance = pro.PointGeometry.Location.DistanceTo(originPt);
                if (distance < globolDist)
                    doc.Objects.Transform(((ModelComponent)pro).Id, Transform.Translation(directionVector * (1 - distance / globolDist) * dup_dist), true);
            }
        }
        doc.Views.Redraw();
        return Result.Success;
    }


}
