/*
 * Holds interactive Rhino commands for working with brep surfaces, plus two helpers for NURBS
 * surfaces. The command methods each prompt for objects with GetObject, work on
 * RhinoDoc.ActiveDoc, and change the document directly by replacing, selecting, hiding or adding
 * objects. One command splits brep edges wherever another selected brep has a vertex close to
 * them. Two commands intersect many breps with one chosen brep: one selects by the result and the
 * other adds the intersection geometry. One command moves a naked edge of a single planar face
 * onto a chosen curve. The two NURBS helpers return a text dump of a surface and build an inflated
 * copy of a surface from a control-point mesh.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input.Custom;
using System.Collections.Generic;

namespace ZenviNia.Geometry
{
    /// <summary>
    /// The Result methods share no state with one another; each runs its own prompts and edits the
    /// document itself.
    /// </summary>
    internal static class srfUtils
    {
        /// <summary>
        /// Works in two passes. The first pass collects the distinct edge endpoints of each brep,
        /// and also adds them to one global octree. The second pass takes the global points that
        /// lie inside a brep's inflated box but are not its own vertices, and splits that brep's
        /// edges wherever such a point lies within the seek tolerance of an edge.
        /// </summary>
        internal static Result SplitBrepEdgesByBreps()
        {
            // The default seek tolerance is 0.005 multiplied by the SolviFen scale factor, and the
            // user can change it through the command option.
            OptionDouble tolerance = new OptionDouble(0.005 * SolviFen.SolviFen.mScaleToCAD);
            GetObject rc = new GetObject();
            rc.SetCommandPrompt("Select multiple suface's for intersection:");
            rc.GeometryFilter = ObjectType.Surface | ObjectType.Brep;
            rc.AddOptionDouble("Seek Tolerance", ref tolerance);
            // A maximum of 0 lets the user pick any number of objects. Picking the option returns
            // GetResult.Option, so the loop prompts again until the user makes a selection or
            // cancels.
            Rhino.Input.GetResult rc_res = rc.GetMultiple(1, 0);
            while (rc_res == Rhino.Input.GetResult.Option)
                rc_res = rc.GetMultiple(1, 0);
            if (rc.CommandResult() != Result.Success)
                return rc.CommandResult();

            RhinoDoc doc = RhinoDoc.ActiveDoc;
            double minimumEdgeLength = doc.ModelAbsoluteTolerance;
            double maxTol = tolerance.CurrentValue;

            List<ObjRef> objref = new List<ObjRef>(rc.Objects());
            List<Brep> breps = new List<Brep>();
            List<List<Point3d>> points = new List<List<Point3d>>();
            List<BoundingBox> bboxes = new List<BoundingBox>();
            BoundingBox master = BoundingBox.Unset;
            foreach (ObjRef r in objref)
            {
                Brep brep = r.Brep();
                if (brep != null)
                {
                    breps.Add(brep.DuplicateBrep());
                    BoundingBox bbox = brep.GetBoundingBox(true);
                    // Each box grows by ten times the seek tolerance, so points just outside a
                    // brep still count as candidates for its edges.
                    bbox.Inflate(10 * maxTol);
                    master.Union(bbox);
                    bboxes.Add(bbox);
                }
            }
            // The union box then grows by one twentieth of its diagonal so that every endpoint
            // fits inside the global octree's bounds.
            master.Inflate(master.Diagonal.Length / 20);
            NodeOctree oct = new NodeOctree(tolerance.CurrentValue, master);
            oct.AddRange(points.SelectMany(x => x));
            for (int i = 0; i < breps.Count; i++)
            {
                Brep brep = breps[i];
                BoundingBox bbox = bboxes[i];
                // A per-brep octree removes duplicate endpoints: edges that share a vertex give
                // the same point, and that point is recorded only once for this brep.
                NodeOctree testOct = new NodeOctree(maxTol, bbox);
                foreach (Curve c in brep.DuplicateEdgeCurves())
                {
                    if (testOct.Find(c.PointAtStart) == null)
                    {
                        // A point is added to the global octree only when no point already lies
                        // within tolerance, so a vertex that several breps share is stored once.
                        if (oct.Find(c.PointAtStart) == null)
                            oct.Insert(oct.mHighest + 1, c.PointAtStart);
                        testOct.Insert(testOct.mHighest + 1, c.PointAtStart);
                    }
                    if (testOct.Find(c.PointAtEnd) == null)
                    {
                        if (oct.Find(c.PointAtEnd) == null)
                            oct.Insert(oct.mHighest + 1, c.PointAtEnd);
                        testOct.Insert(testOct.mHighest + 1, c.PointAtEnd);
                    }
                }
                // points[i] holds the distinct vertices of brep i, in the same order as breps and
                // bboxes.
                points.Add(testOct.Points());
            }
            for (int i = 0; i < breps.Count; i++)
            {
                Brep brep = breps[i];
                BoundingBox bbox = bboxes[i];
                List<Point3d> pc = points[i];
                // The octree is rebuilt from this brep's own vertices so that the pass below can
                // skip points the brep already has.
                NodeOctree testOct = new NodeOctree(maxTol, bbox);
                testOct.AddRange(pc);
                // These are the candidate split points, taken from every brep and limited to this
                // brep's inflated box.
                List<Point3d> pts = oct.IncludedPoints(bbox);
                if (pts.Count == 0)
                    continue;
                List<List<double>> dblss = new List<List<double>>();
                for (int j = 0; j < brep.Edges.Count; j++)
                    dblss.Add(new List<double>());
                foreach (Point3d pt in pts)
                {
                    // A point is tested only if it is not already a vertex of this brep, and not
                    // already used for a split in this pass.
                    if (testOct.Find(pt) == null)
                    {
                        double t = 0;
                        for (int j = 0; j < brep.Edges.Count; j++)
                        {
                            BrepEdge c = brep.Edges[j];
                            // ClosestPoint succeeds only when the edge comes within maxTol of the
                            // point, and t receives the edge parameter of that closest point.
                            // Because the Find check runs before this loop, one point can add a
                            // parameter to several edges.
                            if (c.ClosestPoint(pt, out t, maxTol))
                            {
                                dblss[j].Add(t);
                                // The point is inserted after a match so that a later copy of the
                                // same point within tolerance is not used again.
                                testOct.Insert(testOct.mHighest + 1, pt);
                            }
                        }
                    }
                }
                bool element = false;
                int count = 0;
                for (int j = 0; j < dblss.Count; j++)
                {
                    List<double> pars = dblss[j];
                    if (pars.Count == 0)
                        continue;
                    // Each edge that collected parameters is split at all of them in one call, and
                    // breps with no split are left alone.
                    count += brep.Edges.SplitEdgeAtParameters(j, pars);
                    element = true;
                }
                if (element == false)
                    continue;
                // A brep with a single untrimmed planar face is rebuilt as a planar brep from its
                // split edge curves. The rebuilt brep is used only if exactly one results;
                // otherwise the split brep is kept.
                if (brep.Faces.Count == 1 && brep.Faces[0].IsSurface && brep.Faces[0].IsPlanar(minimumEdgeLength))
                {
                    Brep[] planarBrep = Brep.CreatePlanarBreps(brep.DuplicateEdgeCurves(), minimumEdgeLength);
                    if (planarBrep != null && planarBrep.Length == 1)
                        brep = planarBrep[0];
                }
                // The edited copy replaces the document object at index i of objref; a failed
                // replace only prints a message.
                if (!doc.Objects.Replace(objref[i].ObjectId, brep))
                    valleBex.printMessage("XXX Error replacing brep " + objref[i].ObjectId.ToString());
            }
            return Result.Success;
        }
        /// <summary>
        /// Selects, from a first set of breps, those that do or do not intersect a second, single
        /// brep, depending on the toggle. The user's existing selection is cleared first.
        /// </summary>
        internal static Result selectIntersectingSrfWithSingle()
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt("Select multiple suface's for intersection:");
            go.GeometryFilter = ObjectType.Surface | ObjectType.Brep;
            go.GetMultiple(1, 0);
            if (go.CommandResult() != Result.Success)
                return go.CommandResult();

            GetObject rc = new GetObject();
            rc.DisablePreSelect();
            rc.GeometryFilter = ObjectType.Surface | ObjectType.Brep;
            // When the toggle is true ("Intersect"), breps that touch the sample are selected;
            // when it is false, breps that do not touch it are selected.
            OptionToggle toggle = new OptionToggle(true, "Intersect", "Non-Intersect");
            int rSelectType = rc.AddOptionToggle("Select", ref toggle);
            Rhino.Input.GetResult rc_res = rc.Get();
            while (rc_res == Rhino.Input.GetResult.Option)
                rc_res = rc.Get();
            if (rc.CommandResult() != Result.Success)
                return go.CommandResult();

            Brep sample = rc.Object(0).Brep();
            if (sample == null)
            {
                valleBex.printMessage("Surfaces must have brep form.  Command aborted...");
                return Result.Failure;
            }
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            Curve[] pCurves = new Curve[0];
            Point3d[] pPoints = new Point3d[0];
            List<RhinoObject> noBreps = new List<RhinoObject>();
            RhinoDoc.ActiveDoc.Objects.UnselectAll();
            if (toggle.CurrentValue)
            {
                for (int i = 0; i < go.ObjectCount; i++)
                {
                    RhinoObject rhobj = go.Object(i).Object();
                    Brep pBrep = go.Object(i).Brep();
                    if (pBrep != null)
                    {
                        if (Intersection.BrepBrep(sample, pBrep, tolerance, out pCurves, out pPoints))
                        {
                            // A brep counts as intersecting when the call succeeds and returns at
                            // least one curve or one point.
                            if (pCurves.Length != 0 || pPoints.Length != 0)
                                rhobj.Select(true);
                        }
                    }
                    else
                    {
                        // Objects that have no brep form cannot be tested, so they are selected in
                        // both modes and reported below.
                        noBreps.Add(rhobj);
                        rhobj.Select(true);
                    }
                }
            }
            else
            {
                for (int i = 0; i < go.ObjectCount; i++)
                {
                    RhinoObject rhobj = go.Object(i).Object();
                    Brep pBrep = go.Object(i).Brep();
                    if (pBrep != null)
                    {
                        if (Intersection.BrepBrep(sample, pBrep, tolerance, out pCurves, out pPoints))
                        {
                            // If Intersection.BrepBrep returns false, the object is not selected
                            // in either mode.
                            if (pCurves.Length == 0 && pPoints.Length == 0)
                                rhobj.Select(true);
                        }
                    }
                    else
                    {
                        noBreps.Add(rhobj);
                        rhobj.Select(true);
                    }
                }
            }
            if (noBreps.Count > 0)
                valleBex.printMessage("Surfaces without brep form for intersection also selected!\n");
            RhinoDoc.ActiveDoc.Views.Redraw();
            return Rhino.Commands.Result.Success;
        }
        /// <summary>
        /// Intersects each brep in a first set with a single sample brep and adds the results to
        /// the document. Each source brep is selected and the view redrawn while it is worked on,
        /// and the brep is hidden afterwards.
        /// </summary>
        internal static Result intersectManySrfWithSingleProgress()
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt("Select multiple suface's for intersection:");
            go.GeometryFilter = ObjectType.Surface | ObjectType.Brep;
            go.GetMultiple(1, 0);
            if (go.CommandResult() != Result.Success)
                return go.CommandResult();

            GetObject rc = new GetObject();
            rc.DisablePreSelect();
            rc.GeometryFilter = ObjectType.Surface | ObjectType.Brep;
            // The off value is "Curve" and the on value is "Line", so CurrentValue being true
            // means the results are added as straight chords.
            OptionToggle rdCurveToggle = new OptionToggle(false, "Curve", "Line");
            int rSelectType = rc.AddOptionToggle("ResultType", ref rdCurveToggle);
            Rhino.Input.GetResult rc_res = rc.Get();
            while (rc_res == Rhino.Input.GetResult.Option)
                rc_res = rc.Get();
            if (rc.CommandResult() != Result.Success)
                return go.CommandResult();

            Brep sample = rc.Object(0).Brep();
            if (sample == null)
            {
                valleBex.printMessage("Surfaces must have brep form.  Command aborted...");
                return Result.Failure;
            }
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            Curve[] pCurves = new Curve[0];
            Point3d[] pPoints = new Point3d[0];
            List<RhinoObject> noBreps = new List<RhinoObject>();
            RhinoDoc.ActiveDoc.Objects.UnselectAll();
            for (int i = 0; i < go.ObjectCount; i++)
            {
                RhinoObject rhobj = go.Object(i).Object();
                // Selecting the object and redrawing on each pass shows which object is being
                // processed. Selections add up over the loop, since nothing deselects them.
                rhobj.Select(true);
                RhinoDoc.ActiveDoc.Views.Redraw();
                Brep pBrep = go.Object(i).Brep();
                if (pBrep != null)
                {
                    if (Intersection.BrepBrep(sample, pBrep, tolerance, out pCurves, out pPoints))
                    {
                        if (rdCurveToggle.CurrentValue)
                        {
                            for (int j = 0; j < pCurves.Length; j++)
                            {
                                Curve c = pCurves[j];
                                PolyCurve pc = c as PolyCurve;
                                if (pc != null)
                                {
                                    for (int k = 0; k < pc.SegmentCount; k++)
                                    {
                                        c = pc.SegmentCurve(k);
                                        RhinoDoc.ActiveDoc.Objects.AddCurve(new LineCurve(c.PointAtStart, c.PointAtEnd));
                                    }
                                }
                                else
                                    RhinoDoc.ActiveDoc.Objects.AddCurve(new LineCurve(c.PointAtStart, c.PointAtEnd));
                            }
                        }
                        else
                        {
                            // In curve mode a polycurve is added segment by segment, and any other
                            // curve is added as it is.
                            for (int j = 0; j < pCurves.Length; j++)
                            {
                                Curve c = pCurves[j];
                                PolyCurve pc = c as PolyCurve;
                                if (pc != null)
                                {
                                    for (int k = 0; k < pc.SegmentCount; k++)
                                        RhinoDoc.ActiveDoc.Objects.AddCurve(pc.SegmentCurve(k));
                                }
                                else
                                    RhinoDoc.ActiveDoc.Objects.AddCurve(c);
                            }
                        }
                        // Point intersections are added as point objects in both modes.
                        for (int j = 0; j < pPoints.Length; j++)
                            RhinoDoc.ActiveDoc.Objects.AddPoint(pPoints[j]);
                    }
                    // The source brep is hidden once it has been processed, whether or not the
                    // intersection succeeded.
                    RhinoDoc.ActiveDoc.Objects.Hide(rhobj, true);
                }
                else
                {
                    // Objects with no brep form stay selected and visible, and are reported after
                    // the loop.
                    rhobj.Select(true);
                    noBreps.Add(rhobj);
                }
            }
            if (noBreps.Count > 0)
                valleBex.printMessage("Surface's without brep form for intersection selected!\n");
            RhinoDoc.ActiveDoc.Views.Redraw();
            return Rhino.Commands.Result.Success;
        }
        /// <summary>
        /// Replaces a picked edge of a single-face planar brep with a chosen curve. The curve is
        /// extended, and the two neighbouring edge segments are extended and trimmed so that they
        /// meet it. The edited boundary is then joined and rebuilt into a planar brep, which
        /// replaces the original object.
        /// </summary>
        internal static Result alignEdge()
        {

            GetObject rc = new GetObject();
            rc.SetCommandPrompt("Select Surface Edge to align");
            rc.GeometryFilter = ObjectType.EdgeFilter;
            rc.Get();
            if (rc.CommandResult() != Result.Success)
                return rc.CommandResult();

            GetObject rc2 = new GetObject();
            rc2.DisablePreSelect();
            rc2.GeometryFilter = ObjectType.Curve;
            Rhino.Input.GetResult rc2_res = rc2.Get();
            while (rc2_res == Rhino.Input.GetResult.Option)
                rc2_res = rc2.Get();
            if (rc2.CommandResult() != Result.Success)
                return rc.CommandResult();

            BrepEdge selected = rc.Object(0).Edge();
            // Only single-face breps are accepted, so the edges found below form one boundary.
            if (selected.Brep.Faces.Count > 1)
            {
                valleBex.printMessage("Command only works on naked edges and planar brep!");
                return Rhino.Commands.Result.Failure;
            }
            List<Curve> curves = new List<Curve>();
            Curve before = null, after = null;
            int beforeIndex = 0, afterIndex = 0, alignmentIndex = 0;
            bool reverseAfter = false, reverseBefore = false;
            // Edge curves are broken into single segments: polycurves are exploded and polylines
            // become one line per span. This lets the picked edge and its neighbours be matched
            // segment by segment.
            Curve[] cs = selected.Brep.DuplicateEdgeCurves();
            List<Curve> ccs = new List<Curve>();
            foreach (Curve c in cs)
            {
                PolyCurve pc = c as PolyCurve;
                if (pc != null)
                    ccs.AddRange(pc.Explode());
                else
                {
                    Polyline pl = new Polyline();
                    if (c.TryGetPolyline(out pl))
                    {
                        for (int i = 1; i < pl.Count; i++)
                            ccs.Add(new LineCurve(pl[i - 1], pl[i]));
                    }
                    else
                        ccs.Add(c);
                }
            }
            Curve end = selected.DuplicateCurve();
            Curve alignment = rc2.Object(0).Curve().DuplicateCurve();
            // d1 sums the distances when the curve runs against the edge, and d2 when it runs with
            // it. For example, with the edge from (0,0) to (10,0) and the curve from (10,1) to
            // (0,1), d1 is 1+1=2 and d2 is about 20.1, so the curve is reversed.
            double d1 = alignment.PointAtStart.DistanceTo(end.PointAtEnd) + alignment.PointAtEnd.DistanceTo(end.PointAtStart);
            double d2 = alignment.PointAtStart.DistanceTo(end.PointAtStart) + alignment.PointAtEnd.DistanceTo(end.PointAtEnd);
            if (d1 < d2)
                alignment.Reverse();
            // A closed edge has no single start and end. It is reduced to the one segment or
            // polyline span that best matches the curve's endpoints.
            if (selected.IsClosed)
            {
                PolyCurve pc= end as PolyCurve;
                if (pc != null)
                {
                    end = pc.SegmentCurve(0);
                    // Each candidate is scored as the smaller of its two endpoint-distance sums,
                    // one for each orientation, so the direction of a segment does not matter.
                    double d = Math.Min(end.PointAtStart.DistanceTo(alignment.PointAtStart) + end.PointAtEnd.DistanceTo(alignment.PointAtEnd),
                        end.PointAtStart.DistanceTo(alignment.PointAtEnd) + end.PointAtEnd.DistanceTo(alignment.PointAtStart));
                    for (int i = 1; i < pc.SegmentCount; i++)
                    {
                        Curve temp = pc.SegmentCurve(i);
                        double d1a = Math.Min(temp.PointAtStart.DistanceTo(alignment.PointAtStart) + temp.PointAtEnd.DistanceTo(alignment.PointAtEnd),
                            temp.PointAtStart.DistanceTo(alignment.PointAtEnd) + temp.PointAtEnd.DistanceTo(alignment.PointAtStart));
                        if (d1a < d)
                        {
                            end = temp;
                            d = d1a;
                        }
                    }
                }
                else
                {
                    Polyline pl = new Polyline();
                    if (end.TryGetPolyline(out pl))
                    {
                        // The first span is the starting best match, and later spans replace it
                        // only when their score is strictly smaller.
                        end = new LineCurve(pl[0], pl[1]);
                        double d = Math.Min(pl[0].DistanceTo(alignment.PointAtStart) + pl[1].DistanceTo(alignment.PointAtEnd),
                            pl[0].DistanceTo(alignment.PointAtEnd) + pl[1].DistanceTo(alignment.PointAtStart));
                        for (int i = 2; i < pl.Count; i++)
                        {
                            double d1a = Math.Min(pl[i-1].DistanceTo(alignment.PointAtStart) + pl[i].DistanceTo(alignment.PointAtEnd),
                                pl[i - 1].DistanceTo(alignment.PointAtEnd) + pl[i].DistanceTo(alignment.PointAtStart));
                            if (d1a < d)
                            {
                                d = d1a;
                                end = new LineCurve(pl[i - 1], pl[i]);
                            }
                        }
                    }
                }
            }

            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // Each segment is classified against the edge's endpoints. A segment that matches both
            // endpoints is the edge itself. A segment touching the edge's end is "after", and one
            // touching its start is "before". The reverse flags record when the neighbour's
            // touching end is its end or its start, against the expected direction.
            for (int i = 0; i < ccs.Count; i++)
            {
                Curve c = ccs[i];
                if (c.PointAtStart.DistanceTo(end.PointAtStart) < tolerance && c.PointAtEnd.DistanceTo(end.PointAtEnd) < tolerance)
                    alignmentIndex = i;
                else if (c.PointAtEnd.DistanceTo(end.PointAtStart) < tolerance && c.PointAtStart.DistanceTo(end.PointAtEnd) < tolerance)
                    alignmentIndex = i;
                else if (c.PointAtStart.DistanceTo(end.PointAtEnd) < tolerance)
                {
                    after = c;
                    afterIndex = i;
                }
                else if (c.PointAtEnd.DistanceTo(end.PointAtEnd) < tolerance)
                {
                    after = c;
                    afterIndex = i;
                    reverseAfter = true;
                }
                else if (c.PointAtEnd.DistanceTo(end.PointAtStart) < tolerance)
                {
                    before = c;
                    beforeIndex = i;
                }
                else if (c.PointAtStart.DistanceTo(end.PointAtStart) < tolerance)
                {
                    before = c;
                    beforeIndex = i;
                    reverseBefore = true;
                }
            }
            // Both neighbours are needed, because the new curve is joined to the boundary through
            // them.
            if (before == null || after == null)
                return Result.Failure;
            Plane selectedPlane = Plane.WorldXY, alignmentPlane = Plane.WorldXY;
            // The face's plane is used to flatten the curve. A face that is not planar stops the
            // command.
            if (!selected.Brep.Faces[0].TryGetPlane(out alignmentPlane, tolerance))
            {
                valleBex.printMessage("XXX Non planar surface!");
                return Rhino.Commands.Result.Failure;
            }
            List<GeometryBase> list = new List<GeometryBase>();
            BoundingBox bb = selected.Brep.GetBoundingBox(true);
            Arc arc = Arc.Unset;
            // Lines and arcs are projected onto the face plane by their endpoints, and arcs also
            // by their mid-domain point. Other curves are used as they are.
            if (alignment.IsLinear(tolerance))
                alignment = new LineCurve(alignmentPlane.ClosestPoint(alignment.PointAtStart), alignmentPlane.ClosestPoint(alignment.PointAtEnd));
            else if (alignment.TryGetArc(out arc, tolerance))
                alignment = new ArcCurve(new Arc(alignmentPlane.ClosestPoint(alignment.PointAtStart), alignmentPlane.ClosestPoint(alignment.PointAt(alignment.Domain.Mid)), alignmentPlane.ClosestPoint(alignment.PointAtEnd)));
            bb.Union(alignment.GetBoundingBox(true));
            double diagonal = bb.Diagonal.Length;
            // The box is grown by its own diagonal on each axis, so extending the curve to it
            // carries the curve well past both neighbours.
            bb.Inflate(diagonal, diagonal, diagonal);
            Brep box = bb.ToBrep();
            list.Add(box);
            alignment = alignment.Extend(CurveEnd.Both, CurveExtensionStyle.Smooth, list);
            list.Clear();
            list.Add(alignment);
            // Each neighbour is extended from the end that touched the picked edge until it
            // reaches the curve. If extension fails, the unextended segment is used.
            Curve e1 = before.Extend(reverseBefore ? CurveEnd.Start : CurveEnd.End, CurveExtensionStyle.Smooth, list);
            Curve e2 = after.Extend(reverseAfter ? CurveEnd.End : CurveEnd.Start, CurveExtensionStyle.Smooth, list);
            if (e1 == null)
                e1 = before;
            if (e2 == null)
                e2 = after;
            // Both tolerances are the model absolute tolerance. If there is no intersection, the
            // command fails and the document is not changed.
            CurveIntersections ci1 = Intersection.CurveCurve(e1, alignment, tolerance, tolerance);
            if (ci1 == null || ci1.Count == 0)
                return Rhino.Commands.Result.Failure;
            IntersectionEvent cie = ci1[0];
            // When there are several hits, the one nearest the picked edge's start point is used.
            if (ci1.Count > 1)
            {
                Point3d pt = selected.PointAtStart;
                double min = ci1[0].PointA.DistanceTo(pt);
                for (int i = 1; i < ci1.Count; i++)
                {
                    if (ci1[i].PointA.DistanceTo(pt) < min)
                    {
                        min = ci1[i].PointA.DistanceTo(pt);
                        cie = ci1[i];
                    }
                }
            }
            // A neighbour that is not reversed ends where the edge starts, so it keeps the part
            // from its start up to the hit. A reversed one keeps the part from the hit to its end.
            e1 = e1.Trim(reverseBefore ? new Interval(cie.ParameterA, e1.Domain.Max) : new Interval(e1.Domain.Min, cie.ParameterA));
            // The curve runs from the edge's start toward its end, so the part before the first
            // hit is cut away.
            alignment = alignment.Trim(new Interval(cie.ParameterB, alignment.Domain.Max));
            CurveIntersections ci2 = Intersection.CurveCurve(alignment, e2, tolerance, tolerance);
            if (ci2 == null || ci2.Count == 0)
                return Rhino.Commands.Result.Failure;
            cie = ci2[0];
            if (ci2.Count > 1)
            {
                // For the second neighbour, the hit nearest the picked edge's end point is used.
                Point3d pt = selected.PointAtEnd;
                double min = ci2[0].PointA.DistanceTo(pt);
                for (int i = 1; i < ci2.Count; i++)
                {
                    if (ci2[i].PointA.DistanceTo(pt) < min)
                    {
                        min = ci2[i].PointA.DistanceTo(pt);
                        cie = ci2[i];
                    }
                }
            }
            // This mirrors the first trim: an "after" segment that is not reversed starts at the
            // edge's end, so it keeps the part from the hit onward.
            e2 = e2.Trim(reverseAfter ? new Interval(e2.Domain.Min, cie.ParameterB) : new Interval(cie.ParameterB, e2.Domain.Max));
            alignment = alignment.Trim(new Interval(alignment.Domain.Min, cie.ParameterA));
            // The trimmed curve takes the picked edge's place, and the trimmed neighbours replace
            // the originals, before all segments are joined.
            ccs[alignmentIndex] = alignment;
            ccs[beforeIndex] = e1;
            ccs[afterIndex] = e2;
            // The command succeeds only when the joined boundary gives exactly one planar brep,
            // which then replaces the object the edge was picked from.
            Brep[] b = Brep.CreatePlanarBreps(Curve.JoinCurves(ccs));
            if (b == null || b.Length != 1)
                return Rhino.Commands.Result.Failure;
            RhinoObject rhobj = RhinoDoc.ActiveDoc.Objects.Find(rc.Object(0).ObjectId);
            RhinoDoc.ActiveDoc.Objects.Replace(rhobj.Id, b[0]);
            RhinoDoc.ActiveDoc.Views.Redraw();
            return Rhino.Commands.Result.Success;
        }
        /// <summary>
        /// Returns plain text: first the two degrees, then one line per U row of control points,
        /// each written as its location and weight, then a blank line, then the U knots and the V
        /// knots on separate lines.
        /// </summary>
        internal static string NurbsReport(NurbsSurface ns)
        {
            string ds = ns.Degree(0).ToString() + " " + ns.Degree(1).ToString() + "\n";
            for (int i = 0; i < ns.Points.CountU; i++)
            {
                for (int j = 0; j < ns.Points.CountV; j++)
                {
                    Rhino.Geometry.ControlPoint p = ns.Points.GetControlPoint(i, j);
                    // Within a row the index goes along V, so a surface with 3×4 control points
                    // gives 3 lines of 4 entries each.
                    ds += p.Location.ToString() + " " + p.Weight.ToString() + " ";
                }
                ds += "\n";
            }
            ds += "\n";
            for (int i = 0; i < ns.KnotsU.Count; i++)
                ds += ns.KnotsU[i].ToString() + " ";
            ds += "\n";
            for (int i = 0; i < ns.KnotsV.Count; i++)
                ds += ns.KnotsV[i].ToString() + " ";
            ds += "\n";
            return ds;
        }
        /// <summary>
        /// Builds a quad mesh whose vertices are the surface's control points, inflates it with
        /// MeshManipulator.inflateMesh, and writes the moved vertices back as control points of a
        /// new surface. Returns null for null input.
        /// </summary>
        internal static NurbsSurface inflateSurface(NurbsSurface nsrf, double pressure, List<GeometryBase> restraints, double restraintProximity, bool redraw)
        {
            if (nsrf == null)
                return null;
            NurbsSurface nsrff = nsrf;
            // A direction with only 2 control points is rebuilt to 10 in that direction and keeps
            // its degrees. This gives the mesh interior vertices to move.
            if (nsrff.Points.CountU == 2)
            {
                if (nsrff.Points.CountV == 2)
                    nsrff = nsrff.Rebuild(nsrff.Degree(0), nsrff.Degree(1), 10, 10);
                else
                    nsrff = nsrff.Rebuild(nsrff.Degree(0), nsrff.Degree(1), 10, nsrff.Points.CountV);
            }
            else if (nsrff.Points.CountV == 2)
                nsrff = nsrff.Rebuild(nsrff.Degree(0), nsrff.Degree(1), nsrff.Points.CountU, 10);
            Mesh mesh = new Mesh();

            // Vertex index is i*CountV + j. The write-back loop below relies on this same order,
            // so the two loops must stay in step.
            for (int i = 0; i < nsrff.Points.CountU; i++)
            {
                for (int j = 0; j < nsrff.Points.CountV; j++)
                    mesh.Vertices.Add(nsrff.Points.GetControlPoint(i, j).Location);
            }
            // Each face joins row j-1 to row j. For example, with CountV = 3 and j = 1, index is 3
            // and before is 0, giving faces (0,1,4,3) and (1,2,5,4).
            for (int j = 1; j < nsrff.Points.CountU; j++)
            {
                int index = j * nsrff.Points.CountV;
                int before = index - nsrff.Points.CountV;
                for (int i = 1; i < nsrff.Points.CountV; i++)
                    mesh.Faces.AddFace(before + i - 1, before + i, index + i, index + i - 1);
            }

            List<Point3d> pts = new List<Point3d>();
            List<Curve> curves = new List<Curve>();
            List<Brep> breps = new List<Brep>();
            if (restraints != null)
            {
                int count = restraints.Count;
                for (int i = 0; i < count; i++)
                {
                    GeometryBase geo = restraints[i];
                    // Restraints are sorted by type into points, curves and breps. Geometry of any
                    // other type is ignored.
                    if (geo is Point)
                        pts.Add(((Point)geo).Location);
                    else if (geo is Curve)
                        curves.Add((Curve)geo);
                    else if (geo is Brep)
                        breps.Add((Brep)geo);
                }
            }
            mesh = MeshManipulator.inflateMesh(mesh, pressure, 1000, 0.25, 0, pts, curves, breps, restraintProximity, redraw);

            // The copy keeps the rebuilt surface's degrees, knots and weights, and only the
            // control point locations are replaced.
            NurbsSurface temp = new NurbsSurface(nsrff);
            int vertexIndex = 0;
            for (int i = 0; i < nsrff.Points.CountU; i++)
            {
                for (int k = 0; k < nsrff.Points.CountV; k++)
                    temp.Points.SetControlPoint(i, k, mesh.Vertices[vertexIndex++]);
            }
            return temp;

        }

        /// <summary>
        /// A mutable static field, so a change made by any caller applies everywhere the field is
        /// read.
        /// </summary>
        internal static int maxNurbsDegree = 11;
    }
}
