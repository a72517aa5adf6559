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
    /// Static holder of plug-in commands; the constructor also performs the stored-date check and
    /// stores the latest run date.
    /// </summary>
    public class BullAntUtil
    {
        /// <summary>
        /// Set by the parameterless constructor, so the most recently constructed instance wins.
        /// </summary>
        internal static BullAntUtil Instance;
        internal int Counter = 0;
        internal string Status = "";
        internal DocumentScaleWatcher Worker = null;

        /// <summary>
        /// Runs the date check first through this(), then subscribes to document events; any
        /// failure while subscribing is swallowed so the plug-in still loads.
        /// </summary>
        public BullAntUtil(PlugIn RhinoPlugin) : this()
        {
            try
            {
                Worker = new DocumentScaleWatcher();
                Worker.SubscribeDocumentEvents();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Order matters: AppContext and License must exist before DrawOptionsHolder and
        /// License.ValidationState are used below.
        /// </summary>
        public BullAntUtil()
        {
            Instance = this;
            new AppContext();
            new License();
            DateTime today = DateTime.Today;
            // The decoded value is expected as yyyyMMdd: four digits of year, two of month, the
            // rest day. A shorter or non-numeric string throws here and aborts construction.
            string stored = DateCodec.Decode(AppContext.DrawOptionsHolder.Options.binary);
            DateTime lastRun = new DateTime(int.Parse(stored.Substring(0, 4)), int.Parse(stored.Substring(4, 2)), int.Parse(stored.Substring(6)));
            // Only moves the stored date forward; a stored date later than today means the clock
            // went back, and the state is marked TAMPER instead of saving.
            if (today.CompareTo(lastRun) >= 0)
            {
                // The three parts are padded by format strings and joined, so the result must keep
                // the same 4+2+2 layout the parse above relies on.
                string encoded = today.Year.ToString(StringResourceDecoder.LookupString(10462)) + today.Month.ToString(StringResourceDecoder.LookupString(12093)) + today.Day.ToString(StringResourceDecoder.LookupString(12093));
                AppContext.DrawOptionsHolder.Options.binary = DateCodec.Encode(encoded);
            }
            else
                License.ValidationState = License.VALIDATE.TAMPER;
        }

        /// <summary>
        /// Persists the option settings when the plug-in unloads; always reports success.
        /// </summary>
        public static bool unload()
        {
            ggStructDrawRhinoOptions rhinoOptions = AppContext.DrawOptionsHolder.Options;
            rhinoOptions.SaveAppSettingsFile("");
            return true;
        }
        /// <summary>
        /// Colours objects across the Min..Max range. Min and Max are remembered in the persistent
        /// settings between runs.
        /// </summary>
        public static Result contour(PersistentSettings settings)
        {

            GetOption go = new GetOption();
            go.SetCommandPrompt("Contour the selected points by single planar/vertical distance?");
            go.AcceptNothing(true);

            OptionToggle groupContourSets = new OptionToggle(true, ggLanguage.ON, ggLanguage.OFF);
            int optGroupContourSets = go.AddOptionToggle("Group", ref groupContourSets);

            OptionToggle contourToPlane = new OptionToggle(true, "Plane", "World");
            int optContourPlane = go.AddOptionToggle("ContourBy", ref contourToPlane);

            double minContourDist = settings.GetDouble("MinContour", 0);
            double maxContourDist = settings.GetDouble("MaxContour", 1);

            // Both values are limited to the 0..1 range by the option bounds.
            OptionDouble minContour = new OptionDouble(minContourDist, 0, 1);
            OptionDouble maxContour = new OptionDouble(maxContourDist, 0, 1);
            int optValueMin = go.AddOptionDouble("Min", ref minContour, StringResourceDecoder.LookupString(8200));
            int optValueMax = go.AddOptionDouble("Max", ref maxContour, StringResourceDecoder.LookupString(14912));

            bool bContourByPlane = true;
            bool bGroupContourSets = true;

            RhinoDoc doc = RhinoDoc.ActiveDoc;
            GetResult res = go.Get();
            // Each option pick only updates the local copy; the loop ends on any non-option
            // result, including Nothing since AcceptNothing is on.
            while (res == GetResult.Option)
            {
                int opt_index = go.Option().Index;
                if (opt_index == optGroupContourSets)
                {
                    bGroupContourSets = groupContourSets.CurrentValue;
                }
                else if (opt_index == optContourPlane)
                {
                    bContourByPlane = contourToPlane.CurrentValue;
                }
                else if (opt_index == optValueMin)
                {
                    minContourDist = minContour.CurrentValue;
                }
                else if (opt_index == optValueMax)
                {
                    maxContourDist = maxContour.CurrentValue;
                }
                res = go.Get();
            }
            settings.SetDouble("MinContour", minContourDist);
            settings.SetDouble("MaxContour", maxContourDist);

            // May be zero or negative if Max is set below Min; every object then gets the same or
            // a reversed colour ramp.
            double totalDistance = maxContourDist - minContourDist;

            // Grouped mode colours by sub-layer of the current layer and never asks for objects.
            if (bGroupContourSets)
            {
                Layer drawLayer = doc.Layers.CurrentLayer;
                SolviFen.SolviFen.contourSubLayers(doc, drawLayer, bContourByPlane, minContourDist, totalDistance);
            }
            else
            {
                GetObject pointsToContour = new GetObject();
                pointsToContour.SetCommandPrompt("Select Objects to contour");
                pointsToContour.GetMultiple(1, 0);
                if (pointsToContour.CommandResult() != Result.Success)
                    return pointsToContour.CommandResult();
                if (bContourByPlane)
                {
                    for (int i = 0; i < pointsToContour.ObjectCount; i++)
                    {
                        RhinoObject ro = pointsToContour.Object(i).Object();
                        ObjectAttributes oa = ro.Attributes;
                        // Value steps evenly by selection order, from Min up to but not reaching
                        // Max. Example: Min 0, Max 1, 4 objects gives 0, 0.25, 0.5, 0.75.
                        oa.ObjectColor = valleBex.contourColour(minContourDist + (totalDistance * i / pointsToContour.ObjectCount));
                        oa.ColorSource = ObjectColorSource.ColorFromObject;
                        doc.Objects.ModifyAttributes(ro.Id, oa, true);
                    }
                }
                else
                {
                    for (int i = 0; i < pointsToContour.ObjectCount; i++)
                    {
                        RhinoObject ro = pointsToContour.Object(i).Object();
                        ObjectAttributes oa = ro.Attributes;
                        oa.ObjectColor = valleBex.contourGrey(minContourDist + (totalDistance * i / pointsToContour.ObjectCount));
                        oa.ColorSource = ObjectColorSource.ColorFromObject;
                        doc.Objects.ModifyAttributes(ro.Id, oa, true);
                    }
                }
                doc.Views.Redraw();
            }
            return Result.Success;
        }

        public static Result curveZigZag()
        {
            return CurveTools.CurveZigZag(Rhino.RhinoDoc.ActiveDoc);
        }
        /// <summary>
        /// Converts selected polylines into polycurves within an angle and a distance tolerance;
        /// returns 0 when at least one converted.
        /// </summary>
        public static int polylineToPolycurve()
        {
            GetObject pointsToContour = new GetObject();
            pointsToContour.GeometryFilter = Rhino.DocObjects.ObjectType.Curve;
            pointsToContour.SetCommandPrompt(ggLanguage.commandPrompt);
            OptionDouble maxDev = new OptionDouble(AppContext.DrawOptionsHolder.Options.dPl2PcAng, true, 0);
            int optMaxDev = pointsToContour.AddOptionDouble(ggLanguage.maximumAngle, ref maxDev);
            // The tolerance is stored in internal units and shown in document units, hence the
            // scale to CAD here and from CAD when stored.
            OptionDouble spacing = new OptionDouble(AppContext.DrawOptionsHolder.Options.dPl2PCTol * SolviFen.SolviFen.mScaleToCAD, true, 0);
            int optSpacing = pointsToContour.AddOptionDouble(ggLanguage.tol, ref spacing);

            while (pointsToContour.GetMultiple(1, 0) == GetResult.Option)
            {
                if (pointsToContour.OptionIndex() == optMaxDev)
                    AppContext.DrawOptionsHolder.Options.dPl2PcAng = maxDev.CurrentValue;
                else if (pointsToContour.OptionIndex() == optSpacing)
                    AppContext.DrawOptionsHolder.Options.dPl2PCTol = spacing.CurrentValue * SolviFen.SolviFen.mScaleFromCAD;
                pointsToContour.GetMultiple(1, 0);
            }

            if (pointsToContour.CommandResult() != Result.Success)
                return (int)Result.Failure;
            Polyline pl;
            int numPolyline = 0;
            // Stored angle is in degrees; the converter takes radians.
            double maxDev1 = AppContext.DrawOptionsHolder.Options.dPl2PcAng * valleBex.DEGREES_TO_RADIANS;
            double tol = AppContext.DrawOptionsHolder.Options.dPl2PCTol * SolviFen.SolviFen.mScaleFromCAD;
            // A zero tolerance falls back to the document absolute tolerance.
            if (tol <= 0)
                tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            for (int i = 0; i < pointsToContour.ObjectCount; i++)
            {
                Curve c = pointsToContour.Object(i).Curve();
                if (c != null)
                {
                    // Curves that are not polylines are reported by id and skipped.
                    if (c.TryGetPolyline(out pl))
                    {
                        PolyCurve pc = CurveTools.PolylineToPolycurve(pl, maxDev1, tol, tol);
                        if (pc == null)
                            valleBex.printMessage(ggLanguage.polylineConversionFail + pointsToContour.Object(i).ObjectId.ToString());
                        else
                        {
                            RhinoDoc.ActiveDoc.Objects.AddCurve(pc);                            
                            numPolyline++;
                        }
                    }
                    else
                        valleBex.printMessage(ggLanguage.convertPolylineError + pointsToContour.Object(i).ObjectId.ToString());
                }
            }
            valleBex.printMessage(numPolyline.ToString() + "/" + pointsToContour.ObjectCount.ToString() + " " + ggLanguage.Converted);
            if (numPolyline > 0)
                return 0;
            return (int)Result.Failure;
        }
        /// <summary>
        /// Replaces the picked mesh with a resized copy, keeping its attributes. The copy is made
        /// first so the original stays intact if resizing fails.
        /// </summary>
        public static int meshResize()
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt(ggLanguage.commandMeshResize);
            go.GeometryFilter = ObjectType.Mesh;
            GetResult gr = go.Get();
            while (gr == GetResult.Option)
                gr = go.Get();
            if (go.CommandResult() != Result.Success)
                return (int)go.CommandResult();

            Mesh meshIn = go.Object(0).Mesh().DuplicateMesh();
            meshIn = MeshTools.Resize(meshIn);
            if (meshIn == null)
                return (int)Result.Failure;
            ObjectAttributes oa = go.Object(0).Object().Attributes;
            // Delete happens only after a non-null result, so a failed resize leaves the document
            // unchanged.
            RhinoDoc.ActiveDoc.Objects.Delete(go.Object(0).ObjectId, true);
            RhinoDoc.ActiveDoc.Objects.AddMesh(meshIn, oa);
            return 0;
        }
        /// <summary>
        /// The source object is deleted before relaxation, yet its mesh is still read through the
        /// object reference afterwards.
        /// </summary>
        public static Result meshForceDensityRelax()
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt(ggLanguage.commandMeshFORelax);
            go.GeometryFilter = ObjectType.Mesh;
            GetResult gr = go.Get();
            while (gr == GetResult.Option)
                gr = go.Get();
            if (go.CommandResult() != Result.Success)
                return go.CommandResult();

            ObjectAttributes oa = go.Object(0).Object().Attributes;
            RhinoDoc.ActiveDoc.Objects.Delete(go.Object(0).ObjectId, true);

            Mesh mesh = MeshTools.ForceDensityRelax(go.Object(0).Mesh(), null);

            RhinoDoc.ActiveDoc.Objects.AddMesh(mesh, oa);
            return Result.Success;
        }
        /// <summary>
        /// The Obstacles option optionally picks one surface or brep to pass as containment; null
        /// means none.
        /// </summary>
        public static int meshRepelVerts()
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt(ggLanguage.commandMeshRepel);
            go.GeometryFilter = ObjectType.Mesh;
            int optObstacles = go.AddOption(ggLanguage.Obstacles);
            Brep BrepContainment = null;
            GetResult gr = go.Get();
            while (gr == GetResult.Option)
            {
                CommandLineOption clo = go.Option();
                if (optObstacles == clo.Index)
                {
                    GetObject goContainment = new GetObject();
                    goContainment.GeometryFilter = Rhino.DocObjects.ObjectType.Surface | Rhino.DocObjects.ObjectType.Brep;
                    goContainment.SetCommandPrompt(ggLanguage.commandSurfaceErosionContainment);
                    goContainment.Get();
                    if (goContainment.CommandResult() == Result.Success)
                        BrepContainment = goContainment.Object(0).Brep();
                }
                gr = go.Get();
            }
            if (go.CommandResult() != Result.Success)
                return (int)go.CommandResult();

            Mesh mesh = MeshTools.RepelVertices(go.Object(0).Mesh(), BrepContainment);
            RhinoDoc.ActiveDoc.Objects.Replace(go.Object(0).ObjectId, mesh);
            return 0;
        }
        /// <summary>
        /// Tries to cap each selected mesh into a brep; failed ones are collected and selected so
        /// the user can find them.
        /// </summary>
        public static int meshToBrep()
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt(ggLanguage.commandMeshClose);
            go.GeometryFilter = ObjectType.Mesh;
            GetResult gr = go.GetMultiple(1, 0);
            while (gr == GetResult.Option)
                gr = go.Get();
            if (go.CommandResult() != Result.Success)
                return (int)go.CommandResult();
            List<Guid> deselect = new List<Guid>();
            for (int i = 0; i < go.ObjectCount; i++)
            {
                ObjRef or = go.Object(i);
                Mesh m = or.Mesh().DuplicateMesh();
                // Welds at 30 degrees on a copy before capping; the edge angle passed for capping
                // is 60 degrees.
                m.Weld(Math.PI / 6);
                Brep b = MeshBrepConverter.CapMeshMaxEdge(m, true, false, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, Math.PI / 3);
                if (b != null)
                    RhinoDoc.ActiveDoc.Objects.Replace(or, b);
                else
                    deselect.Add(or.ObjectId);
            }
            if (deselect.Count > 0)
            {
                RhinoDoc.ActiveDoc.Objects.Select(deselect);
                valleBex.printMessage(ggLanguage.meshCloseConversionFailed + deselect.Count.ToString() + ggLanguage.conversionFailedSelected );
            }
            return 0;
        }
        public static int meshDupEdge()
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt(ggLanguage.commandMeshNaked);
            go.GeometryFilter = ObjectType.Mesh;
            GetResult gr = go.Get();
            while (gr == GetResult.Option)
                gr = go.Get();
            if (go.CommandResult() != Result.Success)
                return (int)go.CommandResult();

            List<LineCurve> meshElement = MeshTools.DuplicateEdges(go.Object(0).Mesh());
            int numPoint = meshElement.Count;
            for (int i = 0; i < numPoint; i++)
                RhinoDoc.ActiveDoc.Objects.AddCurve(meshElement[i]);
            return 0;
        }
        /// <summary>
        /// Projects mesh vertices onto a chosen surface or brep; the original mesh is replaced only
        /// when the result is valid.
        /// </summary>
        public static int meshProjectVertices(double tol)
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt(ggLanguage.commandMeshProjectEdge);
            go.GeometryFilter = ObjectType.Mesh;
            GetResult gr = go.Get();
            while (gr == GetResult.Option)
                gr = go.Get();
            if (go.CommandResult() != Result.Success)
                return (int)go.CommandResult();

            GetObject goObs = new GetObject();
            goObs.SetCommandPrompt(ggLanguage.commandMeshProjectEdge);
            goObs.GeometryFilter = ObjectType.Surface | ObjectType.Brep;
            goObs.Get();
            if (goObs.CommandResult() != Result.Success)
                return (int)goObs.CommandResult();

            Mesh mesh1 = go.Object(0).Mesh().DuplicateMesh();
            Brep b = goObs.Object(0).Brep();
            Mesh newMesh = MeshTools.ProjectVertices(mesh1, b, tol);
            if (newMesh == null || !newMesh.IsValid)
            {
                valleBex.printMessage(ggLanguage.commandMeshProjectEdgeProblem);
                return (int)Result.Failure;
            }
            RhinoDoc.ActiveDoc.Objects.Replace(go.Object(0).ObjectId, newMesh);
            return 0;
        }
        public static int meshShowNaked()
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt(ggLanguage.commandmeshShowNaked);
            go.GeometryFilter = ObjectType.Mesh;
            GetResult gr = go.Get();
            while (gr == GetResult.Option)
                gr = go.Get();
            if (go.CommandResult() != Result.Success)
                return (int)go.CommandResult();

            Mesh mesh = go.Object(0).Mesh();
            MeshTools.NakedEdges(mesh);
            List<Point3d> meshElement = MeshTools.NakedVertices(mesh);
            int numPoint = meshElement.Count;
            for (int i = 0; i < numPoint; i++)
                RhinoDoc.ActiveDoc.Objects.AddPoint(meshElement[i]);
            RhinoDoc.ActiveDoc.Views.Redraw();
            List<LineCurve> meshElement1 = MeshTools.NakedEdges(mesh);
            numPoint = meshElement1.Count;
            for (int i = 0; i < numPoint; i++)
                RhinoDoc.ActiveDoc.Objects.AddCurve(meshElement1[i]);
            return 0;
        }
        /// <summary>
        /// Inflates a mesh and adds the result as a new object; the original stays. Pressure and
        /// the draw toggle persist in the options.
        /// </summary>
        public static int meshInflate()
        {
            int i = 0, n = 0;
            GetObject go = new GetObject();
            go.SetCommandPrompt(ggLanguage.Inflate);
            go.GeometryFilter = ObjectType.Mesh;
            ggStructDrawRhinoOptions ro = AppContext.DrawOptionsHolder.Options;
            OptionDouble pres = new OptionDouble(ro.dMeshInflatePressure);
            i = go.AddOptionDouble("Pressure", ref pres, ggLanguage.InflatePressure);
            OptionToggle draw = new OptionToggle(ro.bMeshInflateDraw, ggLanguage.Yes, ggLanguage.No);
            n = go.AddOptionToggle(ggLanguage.drawInterval, ref draw);

            GetResult gr = go.Get();
            while (gr == GetResult.Option)
            {
                int opt = go.Option().Index;
                if (i == opt)
                    ro.dMeshInflatePressure = pres.CurrentValue;
                else if (n == opt)
                    ro.bMeshInflateDraw = draw.CurrentValue;
                gr = go.Get();
            }
            if (go.CommandResult() != Result.Success)
                return (int)go.CommandResult();

            Mesh mesh = go.Object(0).Mesh();
            double dTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // Fixed run settings: 1000 and 0.25 with a zero value, plus document tolerance for
            // convergence.
            MeshInflater inflation = new MeshInflater(mesh, ro.dMeshInflatePressure, 1000, 0.25, 0.0, null, null, null,
          dTol, ro.bMeshInflateDraw);
            mesh = inflation.Inflate();
            if (mesh == null)
                return (int)Result.Failure;
            RhinoDoc.ActiveDoc.Objects.AddMesh(mesh);
            return 0;
        }
        public static int pointsToCurveSpaced()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            double dScale = SolviFen.SolviFen.mScaleToCAD;
            GetObject pointsToContour = new GetObject();
            pointsToContour.SetCommandPrompt(ggLanguage.commandPointsToPoints);
            pointsToContour.GeometryFilter = Rhino.DocObjects.ObjectType.Point;
            pointsToContour.GetMultiple(1, 0);

            if (pointsToContour.CommandResult() != Result.Success)
                return (int)pointsToContour.CommandResult();

            ggStructDrawRhinoOptions ro = AppContext.DrawOptionsHolder.Options;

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

            OptionToggle includeEnds = new OptionToggle(ro.pointsOnCurveIncludeEnds, ggLanguage.Include, ggLanguage.Exclude);
            int optIncludeEnds = go.AddOptionToggle(ggLanguage.Ends, ref includeEnds);

            // The duplicate tolerance is stored in internal units and shown in document units via
            // dScale.
            double removeduplicates = ro.dcoincPointTol * dScale;
            OptionDouble pointSpacing = new OptionDouble(removeduplicates);
            int optPointSpacing = go.AddOptionDouble(ggLanguage.pointIgnoreTol, ref pointSpacing, StringResourceDecoder.LookupString(3852));
            GetResult gr = go.Get();
            // A typed number sets the duplicate tolerance directly.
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
            // Saved back before the cancel check, so a changed value persists even when the
            // command is cancelled.
            ro.dcoincPointTol = removeduplicates / dScale;
            if (go.CommandResult() != Result.Success)
                return (int)go.CommandResult();

            Curve c = go.Object(0).Curve();
            return (int)PointCloudTools.SpreadPointObjectsAlongCurve(doc, c, tempPs1, ro.pointsOnCurveIncludeEnds, removeduplicates);
        }
        /// <summary>
        /// Snaps selected points onto one or more path curves, moving each no further than the max
        /// move.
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

            ggStructDrawRhinoOptions ro = AppContext.DrawOptionsHolder.Options;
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

            double maxMove = ro.dMaxMoveNode * dScale;
            OptionDouble maxMoveOption = new OptionDouble(maxMove);
            int optMaxMove = go.AddOptionDouble(ggLanguage.MaxNodeMove, ref maxMoveOption, ggLanguage.MaxNodeMove);
            GetResult gr = go.GetMultiple(1, 0);

            // Optional: Preselect the contour curve if one is
            // already selected
            go.EnablePreSelect(true, true);
            // A typed number is taken as the max move; the value is saved in internal units on
            // each change.
            while (gr == GetResult.Option || gr == GetResult.Number)
            {
                CommandLineOption clo = go.Option();
                if (clo.Index == optMaxMove)
                {
                    maxMove = maxMoveOption.CurrentValue;
                }
                else
                    maxMove = go.Number();
                ro.dMaxMoveNode = (maxMove / dScale);
                gr = go.GetMultiple(1, 0);
            }

            // Object count stays zero when the loop exits on cancel, giving an empty curve list.
            List<Curve> pathCurves = new List<Curve>();
            for (int i = 0; i < go.ObjectCount; i++)
                pathCurves.Add(go.Object(i).Curve());
            return (int)PointCloudTools.SnapPointObjectsToCurves(doc, tempPs1, pathCurves, maxMove);
        }
        /// <summary>
        /// Sections a brep with a plane and adds planar breps filled from the section curves; false
        /// if no section or no planar result.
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
                    if (casI[i].TryGetPolyline(out pl))
                    {
                        // Duplicate vertices are culled from polyline sections first so planar
                        // brep creation is not handed zero-length segments.
                        casI[i] = new PolylineCurve(CurveTools.CullDuplicatePoints(pl, tol));
                    }
                }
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
        /// Reads lines of six comma or space separated values: x, y, z then red, green, blue.
        /// Reading stops at the first empty line or end of file.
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
                char[] delim = ", ".ToCharArray();
                while (text != null && text != "")
                {
                    // Consecutive delimiters give empty fields, so a line with ", " between values
                    // shifts the indices.
                    string[] array = text.Split(delim);

                    pointCloud1.Add(new Rhino.Geometry.Point3d(double.Parse(array[0]), double.Parse(array[1]), double.Parse(array[2])), System.Drawing.Color.FromArgb(int.Parse(array[3]), int.Parse(array[4]), int.Parse(array[5])));
                    text = reader.ReadLine();
                }
                reader.Close();
                if (pointCloud1.Count > 0)
                {
                    RhinoDoc.ActiveDoc.Objects.AddPointCloud(pointCloud1);
                    return Rhino.Commands.Result.Success;
                }
            }

            return Rhino.Commands.Result.Failure;
        }
        /// <summary>
        /// Snaps the first point set onto a second set of points, within the max move.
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

            ggStructDrawRhinoOptions ro = AppContext.DrawOptionsHolder.Options;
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

            go.DisablePreSelect();
            double maxMove = ro.dMaxMoveNode * dScale;
            OptionDouble maxMoveOption = new OptionDouble(maxMove);
            int optMaxMove = go.AddOptionDouble(ggLanguage.MaxNodeMove, ref maxMoveOption, ggLanguage.MaxNodeMove);
            GetResult gr = go.GetMultiple(1, 0);
            while (gr == GetResult.Option)
            {
                CommandLineOption clo = go.Option();
                if (clo.Index == optMaxMove)
                {
                    maxMove = maxMoveOption.CurrentValue;
                    ro.dMaxMoveNode = maxMove / dScale;
                }
                go.EnablePreSelect(true, true);
                gr = go.GetMultiple(1, 0);
            }

            if (go.CommandResult() != Result.Success)
                return (int)go.CommandResult();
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
        /// Reports the closest pair among at least two selected points by brute force over every
        /// pair, n(n-1)/2 distances; 5 points give 10.
        /// </summary>
        public static int pointsClosestGap()
        {
            double dScale = SolviFen.SolviFen.mScaleToCAD;
            ggStructDrawRhinoOptions ro = AppContext.DrawOptionsHolder.Options;
            double dCoinc = (ro.dcoincPointTol * dScale);
            GetObject go = new GetObject();
            go.SetCommandPrompt(ggLanguage.commandPointClosest);
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Point;
            OptionDouble tol = new OptionDouble(dCoinc);
            int tolOption = go.AddOptionDouble(ggLanguage.PointCloseTol, ref tol, ggLanguage.ObjectIgnore);
            GetResult gr = go.GetMultiple(2, 0);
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
            for (int i = 0; i < go.ObjectCount - 1; i++)
            {
                Point3d pi = go.Object(i).Point().Location;
                for (int j = i + 1; j < go.ObjectCount; j++)
                {
                    double mag = go.Object(j).Point().Location.DistanceTo(pi);
                    if (mag < min)
                    {
                        // Names are shown, so unnamed points show as blank in the message.
                        first = go.Object(i).Object().Attributes.Name;
                        second = go.Object(j).Object().Attributes.Name;
                        min = mag;
                    }
                }
            }
            valleBex.printMessage(ggLanguage.closestPoints + min.ToString()
                + ggLanguage.ggDividerComma + first + ggLanguage.and + second + ggLanguage.ggDividerClosing);
            return 0;
        }
        public static int pointsLineShear(RhinoDoc doc)
        {
            return (int)PointCloudTools.ScalePointsFromBase(doc);
        }
        public static int generateLicense()
        {
            License.GenerateTempLicense();
            return 0;
        }
        public static int openLicenseFolder()
        {
            License.Current.OpenLicenseFolder();
            return 0;
        }
        public static int updateLicense()
        {
            bool b = License.Current.ValidateLicense();
            if (b)
                return 0;
            // 3 matches the integer value of Result.Failure used elsewhere in this class.
            return 3;// Result.Failure.
        }
        public static int mechThread()
        {
            string test = "Hello Allan";
            valleBex.printMessage(test);
            return (int)Result.Cancel;
        }
        public static int selectIntersectManyWithSingle(RhinoDoc doc)
        {
            return (int)SurfaceIntersections.SelectIntersectOnTarget(doc);
        }
        public static int intersectManySrfWithSingle(RhinoDoc doc)
        {
            return (int)SurfaceIntersections.IntersectOnTarget(doc);
        }
        public static int splitBrepEdgesByBreps(RhinoDoc doc)
        {
            return (int)SurfaceIntersections.SplitBrepEdgesBySurface(doc);
        }
        public static int alignEdge(RhinoDoc doc)
        {
            return (int)SurfaceIntersections.AlignEdgeToTarget(doc);
        }

        /// <summary>
        /// Spacing starts at one unit scaled to the document; a typed number or the option both set
        /// it.
        /// </summary>
        public static int voronoiRandom()
        {
            double maxD = 1 * SolviFen.SolviFen.mScaleToCAD;
            double minD = maxD;
            double dScale = SolviFen.SolviFen.mScaleToCAD;
            GetObject gs = new GetObject();
            gs.SetCommandPrompt("Select extent to generate points within");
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
            return (int)PointCloudTools.ProjectFaceOutlinesToCurves(gs.Object(0).Brep(), minD);
        }
        /// <summary>
        /// Samples points on a surface or brep at the chosen spacing and adds each as a point
        /// object.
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
        /// Builds two triangles A-B-pt and B-C-pt where pt is as far from A, B and C as A is from
        /// B. The circle from spheres A and B is cut with sphere C.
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
                Sphere sA = new Sphere(A, d);
                Sphere sB = new Sphere(B, d);
                Sphere sC = new Sphere(C, d);
                Circle C1 = Circle.Unset;
                double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                // The curve-surface tolerance is a fixed 10 units, not the document tolerance.
                double dTol = 10;
                Rhino.Geometry.Intersect.SphereSphereIntersection ss = Rhino.Geometry.Intersect.Intersection.SphereSphere(sA, sB, out C1);
                if (ss == Rhino.Geometry.Intersect.SphereSphereIntersection.Circle)
                {
                    RevSurface revSurface = sC.ToRevSurface();
                    Rhino.Geometry.Intersect.CurveIntersections cis = Rhino.Geometry.Intersect.Intersection.CurveSurface(new ArcCurve(C1), revSurface, dTol, dTol);
                    Point3d pt;
                    if (cis.Count == 1)
                    {
                        pt = cis[0].PointA;
                        RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(A, B, pt, tol));
                        RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(B, C, pt, tol));
                        return Result.Success;

                    }
                    else if (cis.Count == 2)
                    {
                        Guid pointOne = RhinoDoc.ActiveDoc.Objects.AddPoint(cis[0].PointA);
                        Guid pointTwo = RhinoDoc.ActiveDoc.Objects.AddPoint(cis[1].PointA);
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
                        // With no single or double hit, the circle and sphere are left in the
                        // document for inspection and the command fails.
                        RhinoDoc.ActiveDoc.Objects.AddCircle(C1);
                        RhinoDoc.ActiveDoc.Objects.AddSurface(revSurface);
                    }

                }
            }
            return Result.Failure;
        }
        /// <summary>
        /// Finds points on a brep where the circle of equal distance from A and B crosses it, then
        /// builds triangle A-B-chosen point.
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
            return DomeGenerator.CreateShell();
        }
        /// <summary>
        /// Builds a three-triangle strip A-B-pt, B-ptTest-pt, B-C-ptTest where every edge length
        /// matches |AB|. pt lies on circle C1, ptTest on circle C2.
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
                double dTol = tol * 10;
                Rhino.Geometry.Intersect.SphereSphereIntersection ss = Rhino.Geometry.Intersect.Intersection.SphereSphere(sA, sB, out C1);
                if (ss == Rhino.Geometry.Intersect.SphereSphereIntersection.Circle)
                {
                    ss = Rhino.Geometry.Intersect.Intersection.SphereSphere(sB, sC, out C2);
                    if (ss == Rhino.Geometry.Intersect.SphereSphereIntersection.Circle)
                    {
                        Guid o1 = RhinoDoc.ActiveDoc.Objects.AddCircle(C1);
                        Guid o2 = RhinoDoc.ActiveDoc.Objects.AddCircle(C2);
                        GetPoint gr = new GetPoint();
                        gr.SetCommandPrompt(ggLanguage.Pnt4);
                        // Both picks are constrained to C1; the first should lie closer than d to
                        // C2, the second further than d, so the answer lies between them.
                        gr.Constrain(C1);
                        gr.Get();
                        GetPoint tapBack = new GetPoint();
                        tapBack.Constrain(C1);
                        tapBack.Get();
                        double parTemp;
                        C1.ClosestParameter(gr.Point(), out parTemp);
                        double parTemp2;
                        C2.ClosestParameter(tapBack.Point(), out parTemp2);
                        double d1 = C2.ClosestPoint(gr.Point()).DistanceTo(gr.Point());
                        double d2 = C2.ClosestPoint(tapBack.Point()).DistanceTo(tapBack.Point());
                        if (d2 < d || d1 > d) // d1>point to sphere
                        {
                            valleBex.printMessage(ggLanguage.getInOut);
                            return Result.Failure;
                        }
                        // Bisection on C1's parameter: keeps the end nearer than d on the parTemp
                        // side and the further one on parTemp2 until the C2 distance is within 10
                        // times tolerance of d.
                        double par = (parTemp2 + parTemp) / 2;
                        Point3d pt = C1.PointAt(par);
                        Point3d ptTest = C2.ClosestPoint(pt);
                        double dTemp = ptTest.DistanceTo(pt);
                        double dRange = Math.Abs(parTemp2 - parTemp);
                        // Stops once the bracket is narrower than 0.0001 in parameter; falling out
                        // without a match leaves the helper circles in place and fails.
                        while (dRange > 0.0001)
                        {
                            if (Math.Abs(dTemp - d) < dTol)
                            {

                                RhinoDoc.ActiveDoc.Objects.Delete(o1, true);
                                RhinoDoc.ActiveDoc.Objects.Delete(o2, true);

                                RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(A, B, pt, tol));
                                RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(B, ptTest, pt, tol));
                                RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(B, C, ptTest, tol));
                                //Triangle1 is A, B, pt OR B, pt, ptTest
                                //         2 is B, C pt OR C, pt, ptTest
                                return Result.Success;
                            }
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
        /// Success only when at least one extrusion was converted.
        /// </summary>
        public static Result convertExtrusions(RhinoDoc doc)
        {
            int numberExtrusions = ExtrusionConverter.ConvertExtrusions(doc);
            if (numberExtrusions > 0)
                return Result.Success;
            return Result.Failure;
        }
    }
}
