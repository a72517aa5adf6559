/*
 * Point-editing and sampling routines that act on the active Rhino document. Some are interactive:
 * they prompt with GetObject or GetPoint and then translate point objects in place, by a linear
 * shear along a line, a radial falloff drag, or mirrored moves across a plane's axes. Others
 * compute geometry: a name-matching report between two point sets, octree leaf boxes around
 * points, random samples on a brep, and Voronoi edges clipped to each planar face. The octree
 * (when given a valid plane) and the Voronoi work use Transform.ChangeBasis to map into a plane's
 * local frame and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using ZenviNia.SolviFen;
using DALRONEX.Voronoi;

namespace ZenviNia.Geometry
{
    internal static class pointUtils
    {
        /// <summary>
        /// Builds a tab-separated report with one line per point in pointsToMatch. Each line holds
        /// that point's name, then the nearest secondSet point's name and the distance, the latter
        /// two only when that distance is below maxMove. Names come from objects looked up by Id in
        /// the active document.
        /// </summary>
        internal static string matchPointsName(RhinoPointObjList pointsToMatch, RhinoPointObjList secondSet, double maxMove)
        {
            List<Point3d> pointListB = secondSet.pointList();

            string str = "";
            PointCloud pc = new PointCloud();
            for (int i = 0; i < pointsToMatch.Count; i++)
            {
                Point3d A = pointsToMatch[i].PointGeometry.Location;
                int closest_index = 0;
                RhinoObject rhObj = RhinoDoc.ActiveDoc.Objects.Find(pointsToMatch[i].Id);
                str += rhObj.Attributes.Name;

                // closestPointIndex returns -1 for an empty secondSet; the Unset vector and the
                // index check keep pointListB from being indexed then.
                closest_index = secondSet.closestPointIndex(A);
                Vector3d VB = closest_index >= 0 ? pointListB[closest_index] - A : Vector3d.Unset;
                if (closest_index >= 0 && VB.Length < maxMove)
                    str += '\t' + RhinoDoc.ActiveDoc.Objects.Find(secondSet[closest_index].Id).Attributes.Name + '\t' + VB.Length.ToString();

                str += '\n';
            }
            return str;
        }
        internal static List<Point3d> sortPoints(List<Point3d> points)
        {
            // SortAndCullPointList sorts the points and drops those within the model absolute
            // tolerance of one another, so the result can be shorter than the input.
            Point3d[] sortedPoints = Point3d.SortAndCullPointList(points, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            List<Point3d> answer = new List<Point3d>(sortedPoints);
            return answer;
        }
        /// <summary>
        /// Returns the octree's leaf boxes, with per-leaf counts written into leafCounts by
        /// getLeaves and the empty flag passed on to it. With a valid basePlane the points are
        /// expressed in that plane's coordinates, the tree is built there, and each box is mapped
        /// back to world space at the end.
        /// </summary>
        internal static List<Box> ocTree(List<Point3d> origPoints, int maxLeafPoints, Plane basePlane, Point3d oppCrnr, bool empty, ref List<int> leafCounts)
        {
            List<Point3d> points = new List<Point3d>(origPoints.Count);
            // crnr0 stays at the origin unless world-space input comes without a valid oppCrnr,
            // where both corners come from the points' bounding box; in plane space an invalid
            // oppCrnr only sets crnr1 to the bounding-box maximum.
            Point3d crnr0 = new Point3d(0, 0, 0), crnr1 = oppCrnr;
            if (basePlane.IsValid)
            {
                Transform xf = Transform.ChangeBasis(Plane.WorldXY, basePlane);
                for (int i = 0; i < origPoints.Count; i++)
                {
                    Point3d pp = origPoints[i];
                    pp.Transform(xf);
                    points.Add(pp);
                }
                if (crnr1.IsValid)
                    crnr1.Transform(xf);
                else
                {
                    BoundingBox bb1 = new BoundingBox(points);
                    crnr1 = bb1.Max;
                }
            }
            else
            {
                // No copy is made here, so the caller's list is the one inserted.
                points = origPoints;
                if (!crnr1.IsValid)
                {
                    BoundingBox bb = new BoundingBox(points);
                    crnr0 = bb.Min;
                    crnr1 = bb.Max;
                }
            }
            NodeOctree tree = new NodeOctree(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, maxLeafPoints, crnr0, crnr1);

            for (int i = 0; i < points.Count; i++)
            {
                // Each point is inserted together with its index in the input list.
                tree.Insert(i, points[i]);
            }
            List<Box> answer = tree.getLeaves(ref leafCounts, empty);
            if (basePlane.IsValid)
            {
                Transform xf = Transform.ChangeBasis(basePlane, Plane.WorldXY);
                for (int i = 0; i < answer.Count; i++)
                {
                    Box bx = answer[i];
                    bx.Transform(xf);
                    answer[i] = bx;
                }
            }
            return answer;
        }
        /// <summary>
        /// Moves each selected point onto the ray from the base point toward the second reference
        /// point, at its own distance from the base scaled by targetDist/refDist. With the first
        /// reference 2 units from the base and the second 3 units, factor is 1.5, so a point 4
        /// units from the base ends 6 units along the ray, whatever its original direction.
        /// </summary>
        internal static Result shearLinePoints()
        {
            GetObject getPoints = new GetObject();
            getPoints.GeometryFilter = ObjectType.Point;
            getPoints.SetCommandPrompt("Select nodes for linear manipulation:");
            getPoints.GetMultiple(1, 0);
            // A cancelled or otherwise unsuccessful selection is passed straight back to the
            // caller.
            if (getPoints.CommandResult() != Result.Success)
                return getPoints.CommandResult();

            GetPoint gp = new GetPoint();
            gp.SetCommandPrompt("Select Base Point");
            GetResult result = gp.Get();
            if (result != GetResult.Point) return Result.Failure;
            Point3d pt0 = gp.Point();
            gp.SetBasePoint(pt0, true);
            gp.DrawLineFromPoint(pt0, false);
            gp.SetCommandPrompt("Select first reference point:");
            result = gp.Get();
            if (result != GetResult.Point) return Result.Failure;
            Point3d refPoint = gp.Point();

            gp.SetCommandPrompt("Select second reference point:");
            result = gp.Get();
            if (result != GetResult.Point) return Result.Failure;
            Point3d targetPoint = gp.Point();
            Vector3d direction = targetPoint - pt0;

            double refDist = refPoint.DistanceTo(pt0);
            double targetDist = targetPoint.DistanceTo(pt0);
            double factor = targetDist / refDist;

            // Unitized only after the distances are taken, so direction carries just the heading
            // and the length comes from dist * factor.
            direction.Unitize();
            for (int i = 0; i < getPoints.ObjectCount; i++)
            {
                Point3d pt = getPoints.Object(i).Point().Location;
                double dist = pt.DistanceTo(pt0);
                Point3d targetPt = pt0 + direction * (dist * factor);
                // Translating by target minus current position lands the object exactly on
                // targetPt.
                RhinoDoc.ActiveDoc.Objects.Transform(getPoints.Object(i).ObjectId, Transform.Translation(targetPt - pt), true);
            }

            return Result.Success;
        }
        /// <summary>
        /// Aims for about 1.3 points per size-by-size square of area: for area 100 and size 2, n is
        /// (int)(25 * 1.3) = 32. Random points in an enlarged bounding box are pulled to their
        /// closest point on the brep. A sample is kept only when it lands on a face and lies
        /// farther than size/6 from every edge. Returns an empty list when n is below one and null
        /// when the bounding box is invalid.
        /// </summary>
        internal static List<Point3d> randomPointsOnBrep(Brep brep, double size)
        {
            AreaMassProperties amp = AreaMassProperties.Compute(brep);
            double area = amp.Area;
            int edgeNr = brep.Edges.Count;
            int n = (int)((area / size / size) * 1.3);
            List<Point3d> points = new List<Point3d>();
            if (n < 1)
            {
                valleBex.printMessage("Target Size Distribution too large, run command again without object selected!\n");
                return points;
            }
            double sizeX = size / 6.0;
            BoundingBox bb = brep.GetBoundingBox(true);
            if (!bb.IsValid) return null;
            Vector3d v = bb.Max - bb.Min;

            // The box grows outward on both sides of every axis by a tenth of its diagonal; a
            // diagonal of 10 moves each side out by 1.
            double mhl = 0.1 * v.Length;
            v.X = 0.1 * v.Length;
            v.Y = v.X;
            v.Z = v.Y;
            bb.Union(bb.Min - v);
            bb.Union(bb.Max + v);

            double X = bb.Max.X - bb.Min.X;
            double Y = bb.Max.Y - bb.Min.Y;
            double Z = bb.Max.Z - bb.Min.Z;
            Random rand = new Random();
            int count = 0;
            while (count < n)
            {
                double randX = bb.Min.X + rand.NextDouble() * X;
                double randY = bb.Min.Y + rand.NextDouble() * Y;
                double randZ = bb.Min.Z + rand.NextDouble() * Z;

                Point3d startPoint = new Point3d(randX, randY, randZ);
                double u, v1, distance = 0;
                Point3d closestPoint;
                Vector3d normal;
                ComponentIndex ci;
                if (brep.ClosestPoint(startPoint, out closestPoint, out ci, out u, out v1, 0, out normal))
                {
                    // Samples that snap to an edge or vertex component are discarded.
                    if (ci.ComponentIndexType == ComponentIndexType.BrepFace)
                    {
                        bool ok = true;
                        for (int j = 0; j < edgeNr; j++)
                        {
                            Curve nc = brep.Edges[j].DuplicateCurve();
                            if (nc == null)
                                continue;
                            // With sizeX as the maximum distance, ClosestPoint succeeds only when
                            // this edge lies within size/6 of the sample, and that rejects the
                            // sample.
                            if (nc.ClosestPoint(closestPoint, out distance, sizeX))
                            {
                                ok = false;
                                break;
                            }
                        }
                        if (ok)
                        {
                            // count grows only for accepted samples, so the loop continues until n
                            // points pass both tests.
                            count++;
                            points.Add(closestPoint);
                        }
                    }
                }
            }
            return points;
        }
        /// <summary>
        /// Draws Voronoi cell edges on each face of a brep. Planarity is checked on all faces
        /// first, so one non-planar face returns Failure before any curve is added. Each face gets
        /// its own random seeds from randomPointsOnBrep, and its boundary is the first curve from
        /// joining its borders.
        /// </summary>
        internal static Result brepVoronoi(Brep brep, double size)
        {
            int faceNumber = brep.Faces.Count;
            List<Plane> planes = new List<Plane>();
            Transform Back_xf = new Transform();
            Plane plane = new Plane();
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            for (int n = 0; n < faceNumber; n++)
            {
                if (!brep.Faces[n].TryGetPlane(out plane))
                {
                    valleBex.printMessage("Non-planar surface detected, please review and try again!\n");
                    return Result.Failure;
                }
                planes.Add(plane);
            }
            Plane basePlane = Plane.WorldXY;
            for (int n = 0; n < faceNumber; n++)
            {
                BrepFace face = brep.Faces[n];
                Brep nb = face.DuplicateFace(false);
                List<Point3d> points = randomPointsOnBrep(nb, size);
                List<Curve> edges = SolviFen.SolviFen.duplicateBrepBorders(nb);
                Curve[] crvs = Curve.JoinCurves(edges, tol);
                Curve c = crvs[0];

                plane = planes[n];
                // This ChangeBasis maps world coordinates into the face plane's local frame, where
                // the face lies at Z = 0 and X, Y serve as 2D Voronoi input; the reverse mapping
                // is built after the graph.
                Back_xf = Transform.ChangeBasis(basePlane, plane);
                c.Transform(Back_xf);

                for (int i = 0; i < points.Count; i++)
                {  
                    Point3d rp = points[i];
                    rp.Transform(Back_xf);
                    points[i] = rp;
                }
                List<Vector2d> vpoints = new List<Vector2d>();
                int pointCount = points.Count;
                for (int i = 0; i < pointCount; i++)
                    vpoints.Add(new Vector2d(points[i].X, points[i].Y));

                GeometryBase[] b = new GeometryBase[] { c };
                // Edges are clipped to the boundary curve. An edge with both ends inside is kept
                // whole. With exactly one end inside, the outside end moves to the first
                // intersection with the curve. With neither end inside, the edge is skipped.
                VoronoiGraph vg = Fortune.ComputeVoronoiGraph(vpoints);
                Back_xf = Transform.ChangeBasis(plane, basePlane);
                foreach (object o in vg.Edges)
                {
                    VoronoiEdge ve = (VoronoiEdge)o;
                    Point3d vA = new Point3d(ve.VVertexA.X, ve.VVertexA.Y, 0);
                    Point3d vB = new Point3d(ve.VVertexB.X, ve.VVertexB.Y, 0);
                    Curve ray = new LineCurve(vA, vB);
                    PointContainment contain = c.Contains(vA);
                    if (contain == PointContainment.Inside)
                    {
                        contain = c.Contains(vB);
                        if (contain != PointContainment.Inside)
                        {
                            CurveIntersections ipCrvs = Intersection.CurveCurve(c, ray, tol, tol);
                            vB = ipCrvs[0].PointA;
                            ray = new LineCurve(vA, vB);
                        }
                    }
                    else
                    {
                        contain = c.Contains(vB);
                        if (contain == PointContainment.Inside)
                        {
                            CurveIntersections ipCrvs = Intersection.CurveCurve(c, ray, tol, tol);
                            vA = ipCrvs[0].PointA;
                            ray = new LineCurve(vA, vB);
                        }
                        else
                        {
                            continue;
                        }
                    }
                    if (ray != null)
                    {
                        // Each kept segment is mapped from the plane frame back to world space
                        // before being added to the document.
                        ray.Transform(Back_xf);
                        RhinoDoc.ActiveDoc.Objects.AddCurve(ray);
                    }
                }
            }
            
            return Result.Success;
        }
        /// <summary>
        /// Mirrors one point's move across the plane's X and Y axes. The old and new locations are
        /// taken into plane coordinates and reflected by negating X (index 1), both (2) or Y (3),
        /// then mapped back; index 0 is the unmirrored point. Point objects within tol of each old
        /// image are selected, reported and translated to the matching new image. A point within
        /// tol of two images sits in both lists and ends at the later target.
        /// </summary>
        internal static Result movePointsSymmetry(RhinoObject oobj, Point3d oldPoint, Point3d newPoint, double tol, Plane plane)
        {
            string name = "";
            if (oobj != null)
                name = oobj.Attributes.Name;
            if (string.IsNullOrEmpty(name))
                name = "NoName";
            Transform normXform = Transform.ChangeBasis(Plane.WorldXY, plane);
            Transform planeXform = Transform.ChangeBasis(plane, Plane.WorldXY);
            List<PointObject>[] pointLists = new List<PointObject>[4];
            pointLists[0] = new List<PointObject>();
            pointLists[1] = new List<PointObject>();
            pointLists[2] = new List<PointObject>();
            pointLists[3] = new List<PointObject>();

            Point3d oldPointCal = oldPoint;
            oldPointCal.Transform(normXform);
            Point3d[] oldPoints = new Point3d[4];
            oldPoints[0] = new Point3d(oldPoint);
            oldPoints[1] = new Point3d(-oldPointCal.X, oldPointCal.Y, oldPointCal.Z);
            oldPoints[2] = new Point3d(-oldPointCal.X, -oldPointCal.Y, oldPointCal.Z);
            oldPoints[3] = new Point3d(oldPointCal.X, -oldPointCal.Y, oldPointCal.Z);
            oldPoints[1].Transform(planeXform);
            oldPoints[2].Transform(planeXform);
            oldPoints[3].Transform(planeXform);

            Point3d[] newPoints = new Point3d[4];
            newPoints[0] = newPoint;
            Point3d newPointCal = newPoint;
            newPointCal.Transform(normXform);
            Point3d tmp = new Point3d(-newPointCal.X, newPointCal.Y, newPointCal.Z);
            tmp.Transform(planeXform);
            newPoints[1] = tmp;
            tmp = new Point3d(-newPointCal.X, -newPointCal.Y, newPointCal.Z);
            tmp.Transform(planeXform);
            newPoints[2] = tmp;
            tmp = new Point3d(newPointCal.X, -newPointCal.Y, newPointCal.Z);
            tmp.Transform(planeXform);
            newPoints[3] = tmp;

            Rhino.DocObjects.ObjectEnumeratorSettings settings = new Rhino.DocObjects.ObjectEnumeratorSettings();
            settings.NormalObjects = true;
            settings.ObjectTypeFilter = ObjectType.Point;
            IEnumerable<RhinoObject> pts = RhinoDoc.ActiveDoc.Objects.GetObjectList(settings);
            foreach (RhinoObject obj in pts)
            {
                // Skips the moved object itself when one is given.
                if (oobj == null || obj.Id != oobj.Id)
                {
                    PointObject ptObj = obj as PointObject;
                    for (int i = 0; i < 4; i++)
                    {
                        double dist = oldPoints[i].DistanceTo(ptObj.PointGeometry.Location);
                        if (dist < tol)
                        {
                            pointLists[i].Add(ptObj);
                            RhinoDoc.ActiveDoc.Objects.Select(obj.Id);
                        }
                    }
                }
            }

            valleBex.printMessage("Point " + name + " has moved, symmetry points below also moved!\n");
            valleBex.printMessage("To disable symmetry moves, please run command ggSymmetryPointWatcher\n");
            valleBex.printMessage(getPointNames("first", pointLists[0]) + "\n");
            valleBex.printMessage(getPointNames("second", pointLists[1]) + "\n");
            valleBex.printMessage(getPointNames("third", pointLists[2]) + "\n");
            valleBex.printMessage(getPointNames("fourth", pointLists[3]) + "\n");
            moveObjs(newPoint, pointLists[0]);
            moveObjs(newPoints[1], pointLists[1]);
            moveObjs(newPoints[2], pointLists[2]);
            moveObjs(newPoints[3], pointLists[3]);
            return Result.Success;
        }
        /// <summary>
        /// Formats the count and the semicolon-separated names for one quadrant, writing
        /// &lt;NoName&gt; for an empty name.
        /// </summary>
        private static string getPointNames(string quad, List<PointObject> points)
        {
            string answer = points.Count.ToString() + " point(s) to move in " + quad + " quadrant: ";
            for (int i = 0; i < points.Count; i++)
            {
                string test = points[i].Attributes.Name;
                if (test != "")
                    answer += test + "; ";
                else
                    answer += "<NoName>; ";
            }
            return answer;
        }
        /// <summary>
        /// Translating by target minus current location puts every listed object exactly at
        /// targetPoint, so several objects matched to one image end up coincident.
        /// </summary>
        private static void moveObjs(Point3d targetPoint, List<PointObject> objs)
        {
            for (int i = 0; i < objs.Count; i++)
                RhinoDoc.ActiveDoc.Objects.Transform(objs[i].Id, Transform.Translation(targetPoint - objs[i].PointGeometry.Location), true);
        }
        /// <summary>
        /// Drags normal point objects near an origin with a linear falloff: a point at distance d
        /// below the radius moves along the origin-to-target direction by length * (1 - d/dist).
        /// With radius 10, a target 2 away and d = 4, the point moves 1.2; points at or beyond the
        /// radius stay put. The radius starts at 5 * mScaleFromCAD and the command option can
        /// change it.
        /// </summary>
        internal static Result deformPointsByRadius()
        {
            GetPoint gp = new GetPoint();
            double dist = 5 * SolviFen.SolviFen.mScaleFromCAD;
            OptionDouble od = new OptionDouble(dist);
            gp.AddOptionDouble("InfluenseRadius", ref od, "Radius of influenc for Deformation");
            gp.SetCommandPrompt("Select Origin");
            GetResult result = gp.Get();
            // Each option change prompts again for the same point and picks up the new radius.
            while (result == GetResult.Option)
            {
                dist = od.CurrentValue;
                result = gp.Get();
            }
            if (gp.CommandResult() != Result.Success)
                return gp.CommandResult();
            gp.SetCommandPrompt("Select Target");
            // The origin is read before the second Get, since gp.Point() returns the target after
            // it.
            Point3d originPt = gp.Point();
            result = gp.Get();
            while (result == GetResult.Option)
            {
                dist = od.CurrentValue;
                result = gp.Get();
            }
            if (gp.CommandResult() != Result.Success)
                return gp.CommandResult();

            Point3d targetPt = gp.Point();
            Vector3d v = targetPt - originPt;
            double length = v.Length;
            v.Unitize();
            Rhino.DocObjects.ObjectEnumeratorSettings setting = new Rhino.DocObjects.ObjectEnumeratorSettings();
            setting.ObjectTypeFilter = ObjectType.Point;
            setting.NormalObjects = true;
            IEnumerable<RhinoObject> objs = RhinoDoc.ActiveDoc.Objects.GetObjectList(setting);
            foreach (RhinoObject obj in objs)
            {
                PointObject ptObj = obj as PointObject;
                if (ptObj != null)
                {
                    double d = ptObj.PointGeometry.Location.DistanceTo(originPt);
                    if (d < dist)
                        RhinoDoc.ActiveDoc.Objects.Transform(ptObj.Id, Transform.Translation(v * (1.0 - d / dist) * length), true);
                }
            }

            // One redraw after all transforms shows the moved points.
            RhinoDoc.ActiveDoc.Views.Redraw();
            return Result.Success;
        }
    }
}
