/*
 * Holds the bodies of Rhino plug-in commands for point, curve, surface and license work. Most
 * point commands share one pattern. A GetObject prompt loops while the user changes options and
 * writes the edited value back into the shared DrawOptionsHolder.Instance.DrawOptions, divided by
 * SolviFen.SolviFen.mScaleToCAD, so it is shown multiplied by that scale on the next run. The
 * selection then goes to PointCloudTools or BrepEdgeEditing, and the Result comes back cast to
 * int. The sphere commands build triangular faces whose new corner lies at the picked A–B distance
 * from the earlier points.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Input;
using Rhino.Commands;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.Collections;
namespace ZenviNia.BullAnt
{
    /// <summary>
    /// Static holder of plug-in commands.
    /// </summary>
    public partial class BullAntUtil
    {
        internal int Counter = 0;
        internal string Status = "";
        /// <summary>
        /// Stays null if the DocumentScaleWatcher constructor throws; if only the subscription
        /// throws, it still holds the watcher.
        /// </summary>
        internal DocumentScaleWatcher Worker = null;

        /// <summary>
        /// Runs the parameterless constructor first through this(), then subscribes to document events; any
        /// failure while subscribing is swallowed so the plug-in still loads.
        /// </summary>
        public BullAntUtil(PlugIn RhinoPlugin) : this()
        {
            try
            {
                // The watcher is assigned before subscribing, so a failed subscription still
                // leaves Worker set.
                Worker = new DocumentScaleWatcher();
                Worker.SubscribeDocumentEvents();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Takes point objects, then one curve, and spreads the points along the curve through
        /// PointCloudTools.SpreadPointObjectsAlongCurve, with the ends flag and a tolerance in
        /// document units; any non-success prompt result is returned as its int code.
        /// </summary>
        public static int pointsToCurveSpaced()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            double dScale = SolviFen.SolviFen.mScaleToCAD;
            GetObject pointsToContour = new GetObject();
            pointsToContour.SetCommandPrompt(ggLanguage.commandPointsToPoints);
            pointsToContour.GeometryFilter = Rhino.DocObjects.ObjectType.Point;
            // At least one point is required, with no upper limit.
            pointsToContour.GetMultiple(1, 0);

            if (pointsToContour.CommandResult() != Result.Success)
                return (int)pointsToContour.CommandResult();

            ggStructDrawRhinoOptions ro = DrawOptionsHolder.Instance.DrawOptions;

            // Only PointObject instances are kept; anything the cast turns into null is skipped.
            List<Rhino.DocObjects.PointObject> ps = new List<Rhino.DocObjects.PointObject>(pointsToContour.ObjectCount);
            for (int i = 0; i < pointsToContour.ObjectCount; i++)
            {
                Rhino.DocObjects.PointObject pt = pointsToContour.Object(i).Object() as Rhino.DocObjects.PointObject;
                if (pt != null)
                    ps.Add(pt);
            }            
            PointObjectList tempPs1 = new PointObjectList(ps);
            List<Point3d> ptsTemp1 = tempPs1.GetPoints(0.01);

            GetObject go = new GetObject();
            go.GeometryFilter = ObjectType.Curve;
            go.SetCommandPrompt("Select a curve to spaced points onto");

            // The toggle starts from the stored choice, so the ends setting carries over between
            // runs.
            OptionToggle includeEnds = new OptionToggle(ro.pointsOnCurveIncludeEnds, ggLanguage.Include, ggLanguage.Exclude);
            int optIncludeEnds = go.AddOptionToggle(ggLanguage.Ends, ref includeEnds);

            // Stored value times scale gives document units, e.g. stored 0.005 with scale 1000
            // shows 5.
            double removeduplicates = ro.dcoincPointTol * dScale;
            OptionDouble pointSpacing = new OptionDouble(removeduplicates);
            int optPointSpacing = go.AddOptionDouble(ggLanguage.pointIgnoreTol, ref pointSpacing, StringTable.Get(3852));
            GetResult gr = go.Get();
            // Prompts again after every option change or typed number; a typed number replaces the
            // tolerance directly, and the ends toggle is copied into the shared options at once.
            while (gr == GetResult.Option || gr == GetResult.Number)
            {
                if (gr == GetResult.Number)
                    removeduplicates = go.Number();
                int opt_index = go.Option().Index;
                if (optPointSpacing == opt_index)
                    removeduplicates = pointSpacing.CurrentValue;
                if (optIncludeEnds == opt_index)
                    ro.pointsOnCurveIncludeEnds = includeEnds.CurrentValue;
                gr = go.Get();
            }
            // Converted back before the success check, e.g. 5 / 1000 stores 0.005, so the edited
            // tolerance is kept even if the curve pick is then cancelled.
            ro.dcoincPointTol = removeduplicates / dScale;
            if (go.CommandResult() != Result.Success)
                return (int)go.CommandResult();

            // Only the first picked curve is used.
            Curve c = go.Object(0).Curve();
            return (int)PointCloudTools.SpreadPointObjectsAlongCurve(doc, c, tempPs1, ro.pointsOnCurveIncludeEnds, removeduplicates);
        }
        /// <summary>
        /// Takes point objects, then one or more curves, and snaps each point toward the curves
        /// through PointCloudTools.SnapPointObjectsToCurves, limited by a maximum move in document
        /// units.
        /// </summary>
        public static int pointsToCurveNearest()
        {
            double dScale = SolviFen.SolviFen.mScaleToCAD;
            GetObject pointsToContour = new GetObject();
            pointsToContour.SetCommandPrompt(ggLanguage.commandPointsToPoints);
            pointsToContour.GeometryFilter = Rhino.DocObjects.ObjectType.Point;
            pointsToContour.GetMultiple(1, 0);
            if (pointsToContour.CommandResult() != Result.Success)
                return (int)pointsToContour.CommandResult();

            ggStructDrawRhinoOptions ro = DrawOptionsHolder.Instance.DrawOptions;
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            List<Rhino.DocObjects.PointObject> ps = new List<Rhino.DocObjects.PointObject>(pointsToContour.ObjectCount);
            for (int i = 0; i < pointsToContour.ObjectCount; i++)
            {
                Rhino.DocObjects.PointObject pt = pointsToContour.Object(i).Object() as Rhino.DocObjects.PointObject;
                if (pt != null)
                    ps.Add(pt);
            }
            PointObjectList tempPs1 = new PointObjectList(ps);
            List<Point3d> ptsTemp1 = tempPs1.GetPoints(0.01);

            GetObject go = new GetObject();
            go.GeometryFilter = ObjectType.Curve;
            go.SetCommandPrompt("Select join path curves to snap points onto");

            // Same scaling as the tolerance above: stored dMaxMoveNode times the CAD scale.
            double maxMove = ro.dMaxMoveNode * dScale;
            OptionDouble maxMoveOption = new OptionDouble(maxMove);
            int optMaxMove = go.AddOptionDouble(ggLanguage.MaxNodeMove, ref maxMoveOption, ggLanguage.MaxNodeMove);
            GetResult gr = go.GetMultiple(1, 0);

            // Optional: Preselect the contour curve if one is
            // already selected
            go.EnablePreSelect(true, true);
            // Preselection is turned on only after the first curve prompt has returned, so it
            // affects the prompts repeated in this loop.
            while (gr == GetResult.Option || gr == GetResult.Number)
            {
                CommandLineOption clo = go.Option();
                // Any result other than the max-move option is read as a typed number, and either
                // way the value is stored back divided by the scale on every pass.
                if (clo.Index == optMaxMove)
                {
                    maxMove = maxMoveOption.CurrentValue;
                }
                else
                    maxMove = go.Number();
                ro.dMaxMoveNode = (maxMove / dScale);
                gr = go.GetMultiple(1, 0);
            }

            // Every picked curve becomes a snap target.
            List<Curve> pathCurves = new List<Curve>();
            for (int i = 0; i < go.ObjectCount; i++)
                pathCurves.Add(go.Object(i).Curve());
            return (int)PointCloudTools.SnapPointObjectsToCurves(doc, tempPs1, pathCurves, maxMove);
        }
        /// <summary>
        /// Sections the brep with the plane and adds planar breps built from the section curves to
        /// the active document. Returns false when the intersection reports failure or
        /// CreatePlanarBreps returns null; otherwise it returns true after adding whatever breps
        /// came back.
        /// </summary>
        public static bool AddBrepIntersect(Brep b, Plane intersectPlane, double tol)
        {
            Curve[] casI = new Curve[0];
            Point3d[] ptsI = new Point3d[0];
            if (Rhino.Geometry.Intersect.Intersection.BrepPlane(b, intersectPlane, tol, out casI, out ptsI))
            {
                Polyline pl;
                for (int i = 0; i < casI.Length; i++)
                {
                    pl = null;
                    // Sections that can be read as polylines are rebuilt with vertices closer than
                    // tol merged; other curves are kept as returned.
                    if (casI[i].TryGetPolyline(out pl))
                    {
                        casI[i] = new PolylineCurve(PolylineGeometry.CullDuplicatePoints(pl, tol));
                    }
                }
                // All section curves go into one call, so the breps come from the whole set rather
                // than from each curve alone.
                Brep[] bs = Brep.CreatePlanarBreps(casI, tol);
                    if (bs == null)
                        return false;
                    foreach (Brep br in bs)
                        RhinoDoc.ActiveDoc.Objects.AddBrep(br);
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Reads a text file with one point per line as x, y, z, r, g, b into a single coloured
        /// point cloud. Reading stops at end of file or at the first empty line. Returns Failure
        /// when the dialog is cancelled or no point was read.
        /// </summary>
        public static Result importPointCloud()
        {
            Rhino.UI.OpenFileDialog OpenFileDialog = new Rhino.UI.OpenFileDialog();
            OpenFileDialog.Filter = ggLanguage.importPointCloud;
            if (OpenFileDialog.ShowOpenDialog())
            {
                Rhino.Geometry.PointCloud pointCloud1 = new Rhino.Geometry.PointCloud();
                System.IO.StreamReader reader = new System.IO.StreamReader(OpenFileDialog.FileName);
                string text = reader.ReadLine();
                // Both comma and space act as separators.
                char[] delim = ", ".ToCharArray();
                while (text != null && text != "")
                {
                    // Empty fields are dropped, so ", " between values counts as one separator.
                    string[] array = text.Split(delim, StringSplitOptions.RemoveEmptyEntries);

                    // A line "1.5, 2, 0, 255, 0, 0" adds point (1.5, 2, 0) coloured red; a line
                    // with fewer than six fields or a non-numeric field throws here and ends the
                    // command.
                    pointCloud1.Add(new Rhino.Geometry.Point3d(double.Parse(array[0]), double.Parse(array[1]), double.Parse(array[2])), System.Drawing.Color.FromArgb(int.Parse(array[3]), int.Parse(array[4]), int.Parse(array[5])));
                    text = reader.ReadLine();
                }
                reader.Close();
                // Nothing is added to the document for a file whose first line is empty.
                if (pointCloud1.Count > 0)
                {
                    RhinoDoc.ActiveDoc.Objects.AddPointCloud(pointCloud1);
                    return Rhino.Commands.Result.Success;
                }
            }

            return Rhino.Commands.Result.Failure;
        }
        /// <summary>
        /// Takes the point objects to move, then a target set of point objects, and snaps the first
        /// set onto the second through PointCloudTools.SnapPointObjectsToCloud, within a maximum
        /// move in document units.
        /// </summary>
        public static int pointsToPointSetNearest()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            double dScale = SolviFen.SolviFen.mScaleToCAD;
            GetObject pointsToContour = new GetObject();
            pointsToContour.SetCommandPrompt(ggLanguage.commandPointsToPoints);
            pointsToContour.GeometryFilter = Rhino.DocObjects.ObjectType.Point;
            pointsToContour.GetMultiple(1, 0);
            if (pointsToContour.CommandResult() != Result.Success)
                return (int)pointsToContour.CommandResult();

            ggStructDrawRhinoOptions ro = DrawOptionsHolder.Instance.DrawOptions;
            List<Rhino.DocObjects.PointObject> ps = new List<Rhino.DocObjects.PointObject>(pointsToContour.ObjectCount);
            for (int i = 0; i < pointsToContour.ObjectCount; i++)
            {
                Rhino.DocObjects.PointObject pt = pointsToContour.Object(i).Object() as Rhino.DocObjects.PointObject;
                if (pt != null)
                    ps.Add(pt);
            }
            PointObjectList tempPs1 = new PointObjectList(ps);

            GetObject go = new GetObject();
            go.GeometryFilter = ObjectType.Point;
            go.SetCommandPrompt("Select a line of points to snap onto");

            // Preselection is off for the first target prompt, so objects already selected are not
            // taken silently as targets; it is turned back on after any option change.
            go.DisablePreSelect();
            double maxMove = ro.dMaxMoveNode * dScale;
            OptionDouble maxMoveOption = new OptionDouble(maxMove);
            int optMaxMove = go.AddOptionDouble(ggLanguage.MaxNodeMove, ref maxMoveOption, ggLanguage.MaxNodeMove);
            GetResult gr = go.GetMultiple(1, 0);
            // Only option results repeat the prompt; a typed number is not treated as a max-move
            // value here.
            while (gr == GetResult.Option)
            {
                CommandLineOption clo = go.Option();
                if (clo.Index == optMaxMove)
                {
                    maxMove = maxMoveOption.CurrentValue;
                    // The stored value changes only when the max-move option itself was edited.
                    ro.dMaxMoveNode = maxMove / dScale;
                }
                go.EnablePreSelect(true, true);
                gr = go.GetMultiple(1, 0);
            }

            if (go.CommandResult() != Result.Success)
                return (int)go.CommandResult();
            // Only PointObject instances from the target pick are kept.
            List<Rhino.DocObjects.PointObject> ps1 = new List<Rhino.DocObjects.PointObject>(go.ObjectCount);
            for (int i = 0; i < go.ObjectCount; i++)
            {
                Rhino.DocObjects.PointObject pt = go.Object(i).Object() as Rhino.DocObjects.PointObject;
                if (pt != null)
                    ps1.Add(pt);
            }
            PointObjectList pointsToSnap = new PointObjectList(ps1);
            return (int)PointCloudTools.SnapPointObjectsToCloud(doc, tempPs1, pointsToSnap, maxMove);
        }
        /// <summary>
        /// Reports the smallest distance between any two of the picked points and the names of that
        /// pair. At least two points must be picked. The tolerance option is edited and saved to
        /// dcoincPointTol divided by the scale.
        /// </summary>
        public static int pointsClosestGap()
        {
            double dScale = SolviFen.SolviFen.mScaleToCAD;
            ggStructDrawRhinoOptions ro = DrawOptionsHolder.Instance.DrawOptions;
            double dCoinc = (ro.dcoincPointTol * dScale);
            GetObject go = new GetObject();
            go.SetCommandPrompt(ggLanguage.commandPointClosest);
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Point;
            OptionDouble tol = new OptionDouble(dCoinc);
            int tolOption = go.AddOptionDouble(ggLanguage.PointCloseTol, ref tol, ggLanguage.ObjectIgnore);
            GetResult gr = go.GetMultiple(2, 0);
            // Applies to the prompts repeated in the option loop, not to the first one.
            go.EnablePreSelect(true, true);
            while (gr == GetResult.Option)
            {
                CommandLineOption clo = go.Option();
                int iOption = clo.Index;
                if (tolOption == iOption)
                {
                    dCoinc = tol.CurrentValue;
                    ro.dcoincPointTol = dCoinc / dScale;
                }
                gr = go.GetMultiple(2, 0);
            }
            if (go.CommandResult() != Result.Success)
                return (int)go.CommandResult();
            double min = double.MaxValue;
            string first = "", second = "";
            // Checks every unordered pair once: for 3 points the pairs are (0,1), (0,2) and (1,2).
            // Because the test is a strict <, a tie keeps the first pair found.
            for (int i = 0; i < go.ObjectCount - 1; i++)
            {
                Point3d pi = go.Object(i).Point().Location;
                for (int j = i + 1; j < go.ObjectCount; j++)
                {
                    double mag = go.Object(j).Point().Location.DistanceTo(pi);
                    if (mag < min)
                    {
                        // Unnamed objects give a null name, which string concatenation prints as
                        // empty.
                        first = go.Object(i).Object().Attributes.Name;
                        second = go.Object(j).Object().Attributes.Name;
                        min = mag;
                    }
                }
            }
            valleBex.printMessage(ggLanguage.closestPoints + min.ToString()
                + ggLanguage.ggDividerComma + first + ggLanguage.and + second + ggLanguage.ggDividerClosing);
            // 0 is the int value of Result.Success.
            return 0;
        }
        public static int pointsLineShear(RhinoDoc doc)
        {
            return (int)PointCloudTools.ScalePointsFromBase(doc);
        }
        /// <summary>
        /// Builds a license request for this product id and version and always returns 0.
        /// </summary>
        public static int generateLicense()
        {
            LicenseManager.BuildLicenseRequest(AppInfo.ProductId, AppInfo.ProductVersion);
            return 0;
        }
        public static int openLicenseFolder()
        {
            LicenseManager.Instance.OpenDataFolder();
            return 0;
        }
        public static int updateLicense()
        {
            // 0 only when validation reports VALID; every other outcome gives 3.
            bool b = LicenseManager.Instance.ValidateLicense() == LicenseManager.VALIDATE.VALID;
            if (b)
                return 0;
            return 3;// Result.Failure.
        }
        /// <summary>
        /// Prints a fixed message and returns Result.Cancel as an int.
        /// </summary>
        public static int mechThread()
        {
            string test = "Hello Allan";
            valleBex.printMessage(test);
            return (int)Result.Cancel;
        }
        /// <summary>
        /// This method and the three after it pass the document to a BrepEdgeEditing routine and
        /// cast its Result to int.
        /// </summary>
        public static int selectIntersectManyWithSingle(RhinoDoc doc)
        {
            return (int)BrepEdgeEditing.SelectIntersectingBreps(doc);
        }
        public static int intersectManySrfWithSingle(RhinoDoc doc)
        {
            return (int)BrepEdgeEditing.ExtractIntersectionCurves(doc);
        }
        public static int splitBrepEdgesByBreps(RhinoDoc doc)
        {
            return (int)BrepEdgeEditing.SplitBrepEdges(doc);
        }
        public static int alignEdge(RhinoDoc doc)
        {
            return (int)BrepEdgeEditing.CloseFaceAlongEdge(doc);
        }

        /// <summary>
        /// Picks a surface or brep and a spacing, then passes the first picked brep and the spacing
        /// to PointCloudTools.ProjectFaceOutlinesToCurves.
        /// </summary>
        public static int voronoiRandom()
        {
            // The spacing starts at one unit times the CAD scale, e.g. 1000 when the scale is
            // 1000.
            double maxD = 1 * SolviFen.SolviFen.mScaleToCAD;
            double minD = maxD;
            double dScale = SolviFen.SolviFen.mScaleToCAD;
            GetObject gs = new GetObject();
            gs.SetCommandPrompt("Select extent to generate points within");
            gs.GeometryFilter = Rhino.DocObjects.ObjectType.Surface | Rhino.DocObjects.ObjectType.Brep;
            // The option has a lower limit of 0; typed numbers are also accepted, but zero is
            // refused.
            OptionDouble dValue = new OptionDouble(minD, true, 0);
            gs.AddOptionDouble(ggLanguage.PointSpacing, ref dValue);
            gs.AcceptNumber(true, false);
            GetResult gr = gs.Get();
            while (gr == GetResult.Option || gr == GetResult.Number)
            {
                // An option result reads the option's value; a number result reads the typed
                // value.
                if (gr == GetResult.Option)
                    minD = dValue.CurrentValue;
                else
                    minD = gs.Number();
                gr = gs.Get();
            }
            if (gs.CommandResult() != Result.Success)
                return (int)gs.CommandResult();
            return (int)PointCloudTools.ProjectFaceOutlinesToCurves(gs.Object(0).Brep(), minD);
        }
        /// <summary>
        /// Same prompt and spacing rules as voronoiRandom, but samples points on the first picked
        /// brep with PointCloudTools.SamplePointsOnBrep and adds each as a point object; returns 0
        /// after a successful pick.
        /// </summary>
        public static int srfRandomPoints()
        {
            double maxD = 1 * SolviFen.SolviFen.mScaleToCAD;
            double minD = 1 * SolviFen.SolviFen.mScaleToCAD;
            double dScale = SolviFen.SolviFen.mScaleToCAD;
            GetObject gs = new GetObject();
            gs.SetCommandPrompt(ggLanguage.getSurface);
            gs.GeometryFilter = Rhino.DocObjects.ObjectType.Surface | Rhino.DocObjects.ObjectType.Brep;
            OptionDouble dValue = new OptionDouble(minD, true, 0);
            gs.AddOptionDouble(ggLanguage.PointSpacing, ref dValue);
            gs.AcceptNumber(true, false);
            GetResult gr = gs.Get();
            while (gr == GetResult.Option || gr == GetResult.Number)
            {
                if (gr == GetResult.Option)
                    minD = dValue.CurrentValue;
                else
                    minD = gs.Number();
                gr = gs.Get();
            }
            if (gs.CommandResult() != Result.Success)
                return (int)gs.CommandResult();
            List<Point3d> pts = PointCloudTools.SamplePointsOnBrep(gs.Object(0).Brep(), minD);
            int num = pts.Count;
            for (int i = 0; i < num; i++)
                RhinoDoc.ActiveDoc.Objects.AddPoint(pts[i]);
            return 0;
        }
        /// <summary>
        /// Takes points A, B and C and looks for a point at distance d = |AB| from all three. It
        /// then adds triangle A, B, pt, which has all sides d, and triangle B, C, pt. If A and B
        /// coincide, the spheres give no circle and the result is Failure.
        /// </summary>
        public static Result srfTriangulate()
        {
            Point3d A;
            Result res = RhinoGet.GetPoint(ggLanguage.triangulatePoints1, false, out A);
            if (res == Result.Success)
            {
                Point3d B, C;
                res = RhinoGet.GetPoint(ggLanguage.triangulatePoint2, false, out B);
                if (res != Result.Success)
                    return Result.Failure;
                res = RhinoGet.GetPoint(ggLanguage.triangulatePoint3, false, out C);
                if (res != Result.Success)
                    return Result.Failure;
                double d = B.DistanceTo(A);
                // Equal radii make sA ∩ sB the circle of points at distance d from both A and B,
                // e.g. A = (0,0,0) and B = (1,0,0) give the circle in plane x = 0.5 with radius
                // √0.75 ≈ 0.866.
                Sphere sA = new Sphere(A, d);
                Sphere sB = new Sphere(B, d);
                Sphere sC = new Sphere(C, d);
                Circle C1 = Circle.Unset;
                double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                // The curve-surface tolerance is the document's, so hits close together on a small
                // model stay apart.
                double dTol = tol;
                Rhino.Geometry.Intersect.SphereSphereIntersection ss = Rhino.Geometry.Intersect.Intersection.SphereSphere(sA, sB, out C1);
                if (ss == Rhino.Geometry.Intersect.SphereSphereIntersection.Circle)
                {
                    // The sphere is turned into a surface so the circle can be intersected with it
                    // as a curve.
                    RevSurface revSurface = sC.ToRevSurface();
                    Rhino.Geometry.Intersect.CurveIntersections cis = Rhino.Geometry.Intersect.Intersection.CurveSurface(new ArcCurve(C1), revSurface, dTol, dTol);
                    Point3d pt;
                    // One hit is used directly; two hits need a user choice; any other count adds
                    // the circle and sphere surface for inspection and falls through to Failure.
                    if (cis.Count == 1)
                    {
                        pt = cis[0].PointA;
                        RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(A, B, pt, tol));
                        RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(B, C, pt, tol));
                        return Result.Success;

                    }
                    else if (cis.Count == 2)
                    {
                        // Temporary point objects show the two candidates and are deleted whether
                        // or not the user picks.
                        Guid pointOne = RhinoDoc.ActiveDoc.Objects.AddPoint(cis[0].PointA);
                        Guid pointTwo = RhinoDoc.ActiveDoc.Objects.AddPoint(cis[1].PointA);
                        // The corner is the user's picked location, not either hit itself; a
                        // cancelled pick still returns Success, with no faces added.
                        if (RhinoGet.GetPoint(ggLanguage.triangulateSelect, false, out pt) == Result.Success)
                        {
                            RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(A, B, pt, tol));
                            RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(B, C, pt, tol));
                        }
                        RhinoDoc.ActiveDoc.Objects.Delete(pointOne, true);
                        RhinoDoc.ActiveDoc.Objects.Delete(pointTwo, true);
                        return Result.Success;
                    }
                    else
                    {
                        RhinoDoc.ActiveDoc.Objects.AddCircle(C1);
                        RhinoDoc.ActiveDoc.Objects.AddSurface(revSurface);
                    }

                }
            }
            return Result.Failure;
        }
        /// <summary>
        /// Takes points A and B and a brep, then intersects the circle of points at distance |AB|
        /// from both with the brep. The hits are shown as temporary points, and one triangle A, B,
        /// pick is added. Returns 0 once the intersection succeeds, even if the final pick is
        /// cancelled, and 3 in every other case.
        /// </summary>
        public static int srfSphereIntersect()
        {
            Point3d A;
            Result res = RhinoGet.GetPoint(ggLanguage.triangulatePoints1, false, out A);
            if (res == Result.Success)
            {
                Point3d B;
                res = RhinoGet.GetPoint(ggLanguage.Pnt2, false, out B);
                if (res != Result.Success)
                    return 3;
                ObjRef or = null;
                // The call's own result is not checked; a null ObjRef is what marks a cancelled or
                // empty pick.
                RhinoGet.GetOneObject(ggLanguage.getSrfCircleIntersction, false, ObjectType.Brep, out or);
                if (or == null)
                    return 3;
                Brep face = or.Brep();

                double d = B.DistanceTo(A);
                Sphere sA = new Sphere(A, d);
                Sphere sB = new Sphere(B, d);
                Circle C1 = new Circle();
                double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                Rhino.Geometry.Intersect.SphereSphereIntersection ss = Rhino.Geometry.Intersect.Intersection.SphereSphere(sA, sB, out C1);
                if (ss == Rhino.Geometry.Intersect.SphereSphereIntersection.Circle)
                {
                    Point3d[] pts = new Point3d[0];
                    Curve[] cvs = new Curve[0];
                    if (Rhino.Geometry.Intersect.Intersection.CurveBrep(new ArcCurve(C1), face, tol, out cvs, out pts))
                    {
                        List<Guid> ptObs = new List<Guid>();
                        // n equals pts.Length; curve overlaps in cvs are not shown.
                        int n = pts.GetUpperBound(0) + 1;
                        for (int i = 0; i < n; i++)
                            ptObs.Add(RhinoDoc.ActiveDoc.Objects.AddPoint(pts[i]));
                        Point3d sel;
                        if (RhinoGet.GetPoint(ggLanguage.triangulateSelect, false, out sel) == Result.Success)
                        {
                            RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(A, B, sel, tol));
                        }
                        for (int i = 0; i < n; i++)
                            RhinoDoc.ActiveDoc.Objects.Delete(ptObs[i], true);
                        return 0;

                    }
                }
            }
            return 3;
        }
        public static Result GenerateGeodesicDome()
        {
            return GeodesicSettings.RunCommand();
        }
        /// <summary>
        /// Takes A, B and C with d = |AB|. C1 holds the points at distance d from A and B, and C2
        /// the points at distance d from B and C. A point pt on C1 is then searched whose closest
        /// point ptTest on C2 is also d away. The three added faces are A, B, pt, then B, ptTest,
        /// pt, whose sides all come out near d, then B, C, ptTest.
        /// </summary>
        public static Result srfSphereSphereIntersect()
        {
            Point3d A;
            Result res = RhinoGet.GetPoint(ggLanguage.Pnt1, false, out A);
            if (res == Result.Success)
            {
                Point3d B, C;
                res = RhinoGet.GetPoint(ggLanguage.Pnt2, false, out B);
                if (res != Result.Success)
                    return Result.Failure;
                res = RhinoGet.GetPoint(ggLanguage.Pnt3, false, out C);
                if (res != Result.Success)
                    return Result.Failure;
                double d = B.DistanceTo(A);
                Sphere sA = new Sphere(A, d);
                Sphere sB = new Sphere(B, d);
                Sphere sC = new Sphere(C, d);
                Circle C1 = new Circle();
                Circle C2 = new Circle();
                double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                // The bisection accepts a distance within ten times the model tolerance of d.
                double dTol = tol * 10;
                Rhino.Geometry.Intersect.SphereSphereIntersection ss = Rhino.Geometry.Intersect.Intersection.SphereSphere(sA, sB, out C1);
                if (ss == Rhino.Geometry.Intersect.SphereSphereIntersection.Circle)
                {
                    ss = Rhino.Geometry.Intersect.Intersection.SphereSphere(sB, sC, out C2);
                    if (ss == Rhino.Geometry.Intersect.SphereSphereIntersection.Circle)
                    {
                        Guid o1 = RhinoDoc.ActiveDoc.Objects.AddCircle(C1);
                        Guid o2 = RhinoDoc.ActiveDoc.Objects.AddCircle(C2);
                        // Two picks constrained to C1 bracket the search: the first should lie
                        // within d of C2 and the second at least d away.
                        GetPoint gr = new GetPoint();
                        gr.SetCommandPrompt(ggLanguage.Pnt4);
                        gr.Constrain(C1);
                        gr.Get();
                        GetPoint tapBack = new GetPoint();
                        tapBack.Constrain(C1);
                        tapBack.Get();
                        double parTemp;
                        C1.ClosestParameter(gr.Point(), out parTemp);
                        double parTemp2;
                        C1.ClosestParameter(tapBack.Point(), out parTemp2);
                        double d1 = C2.ClosestPoint(gr.Point()).DistanceTo(gr.Point());
                        double d2 = C2.ClosestPoint(tapBack.Point()).DistanceTo(tapBack.Point());
                        // Requires d1 ≤ d ≤ d2; otherwise the user gets the in/out message and the
                        // helper circles stay in the document.
                        if (d2 < d || d1 > d) // d1>point to sphere
                        {
                            valleBex.printMessage(ggLanguage.getInOut);
                            return Result.Failure;
                        }
                        // Bisection on C1's parameter: with bounds 0.2 and 1.0 the first trial is
                        // 0.6; if that point is nearer than d, the lower bound moves to 0.6 and
                        // the next trial is 0.8.
                        double par = (parTemp2 + parTemp) / 2;
                        Point3d pt = C1.PointAt(par);
                        Point3d ptTest = C2.ClosestPoint(pt);
                        double dTemp = ptTest.DistanceTo(pt);
                        double dRange = Math.Abs(parTemp2 - parTemp);
                        // Ends when the bracket is no wider than 0.0001 in parameter; reaching
                        // that without a match returns Failure and leaves both circles in the
                        // document.
                        while (dRange > 0.0001)
                        {
                            if (Math.Abs(dTemp - d) < dTol)
                            {

                                // The helper circles are removed only on success.
                                RhinoDoc.ActiveDoc.Objects.Delete(o1, true);
                                RhinoDoc.ActiveDoc.Objects.Delete(o2, true);

                                RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(A, B, pt, tol));
                                RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(B, ptTest, pt, tol));
                                RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(B, C, ptTest, tol));
                                //Triangle1 is A, B, pt OR B, pt, ptTest
                                //         2 is B, C pt OR C, pt, ptTest
                                return Result.Success;
                            }
                            // A too-near point replaces the near-side bound; a too-far or equal
                            // one replaces the far-side bound.
                            if (dTemp < d)
                            {
                                parTemp = par;
                                d1 = dTemp;
                            }
                            else
                            {
                                parTemp2 = par;
                                d2 = dTemp;
                            }
                            par = (parTemp2 + parTemp) / 2;
                            pt = C1.PointAt(par);
                            ptTest = C2.ClosestPoint(pt);
                            dTemp = ptTest.DistanceTo(pt);
                            dRange = Math.Abs(parTemp2 - parTemp);
                        }
                    }
                }
            }
            return Result.Failure;
        }
        /// <summary>
        /// Success when BrepUtilities.ConvertToExtrusions reports at least one conversion; zero or
        /// a negative count gives Failure.
        /// </summary>
        public static Result convertExtrusions(RhinoDoc doc)
        {
            int numberExtrusions = BrepUtilities.ConvertToExtrusions(doc);
            if (numberExtrusions > 0)
                return Result.Success;
            return Result.Failure;
        }
    }
}
