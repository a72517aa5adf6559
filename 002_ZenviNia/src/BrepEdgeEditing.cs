/*
 * Provides Rhino command routines for editing breps, plus two helpers for NURBS surfaces.
 * SplitBrepEdges splits edges wherever a vertex of another picked brep lies on them.
 * SelectIntersectingBreps selects breps that touch, or miss, a reference brep, and
 * ExtractIntersectionCurves adds the intersection curves and points with a cutter to the document.
 * CloseFaceAlongEdge moves one edge of a single planar face onto a splitter curve.
 * SerializeNurbsSurface turns a surface into text, and ConformNurbsSurface moves its control
 * points through a quad mesh. The commands prompt with GetObject, edit duplicated geometry and
 * write results back through RH_Doc.Objects.Replace, Add or Hide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Input;
using ZenviNia;
using ZenviNia.Geometry;
using Rhino.Input.Custom;
using ZenviNia.Ifc;
using Rhino.Geometry.Intersect;

using ZenviNia.SolviFen;

static class BrepEdgeEditing
{
    static internal int DefaultPrecision = 11;
    /// <summary>
    /// Works in two passes over copies of the picked breps. The first pass stores each brep's
    /// distinct edge endpoints and pools every endpoint from all breps. The second pass, for each
    /// brep, finds pooled points that lie within snap of one of its edges but are not its own
    /// vertices, and splits that edge there. For example, if a corner of one box lies halfway along
    /// an edge of another box, that edge is split into two halves.
    /// </summary>
    internal static Result SplitBrepEdges(RhinoDoc RH_Doc)
    {
        // The snap distance defaults to 0.005 model units scaled by SolviFen.mScaleToCAD and is the
        // radius used for every point match below.
        OptionDouble dSnap = new OptionDouble(0.005 * SolviFen.mScaleToCAD);

        GetObject gs = new GetObject();
        gs.SetCommandPrompt(StringTable.GetString(5594));
        gs.GeometryFilter = ObjectType.Surface | ObjectType.Brep;
        gs.AddOptionDouble(StringTable.GetString(5621), ref dSnap);
        // GetMultiple(1, 0) requires at least one object and sets no upper limit.
        Rhino.Input.GetResult getResult = gs.GetMultiple(1, 0);
        // The option is offered while picking; after each option change the objects are asked
        // for again.
        while (getResult == Rhino.Input.GetResult.Option)
            getResult = gs.GetMultiple(1, 0);
        if (gs.CommandResult() != Result.Success)
            return gs.CommandResult();

        double dTol = RH_Doc.ModelAbsoluteTolerance;
        double snap = dSnap.CurrentValue;
        List<ObjRef> group = new List<ObjRef>(gs.Objects());
        List<Brep> breps = new List<Brep>();
        List<List<Point3d>> pts = new List<List<Point3d>>();
        List<BoundingBox> boxes = new List<BoundingBox>();
        BoundingBox cutbox = BoundingBox.Unset;
        foreach (ObjRef obRef in group)
        {
            Brep brep = obRef.Brep();
            if (brep == null)
                continue;
            // Edits are made on a copy, and the document changes only through the Replace call at
            // the end.
            breps.Add(brep.DuplicateBrep());

            BoundingBox box = brep.GetBoundingBox(true);
            // The box is grown by ten snap radii so points just outside the brep still count for
            // it; with snap 0.005 each side moves out by 0.05.
            box.Inflate(10 * snap);
            cutbox.Union(box);
            boxes.Add(box);
        }
        // The combined box grows by a twentieth of its diagonal on every side, for example by 1
        // when the diagonal is 20, and becomes the extent of the shared vertex octree.
        cutbox.Inflate(cutbox.Diagonal.Length / 20);

        // This octree pools edge endpoints from every brep, and a point within snap of one already
        // stored is not added again.
        NodeOctree nodeOctreeVertices = new NodeOctree(dSnap.CurrentValue, cutbox);
        nodeOctreeVertices.AddPoints(pts.SelectMany(a => a));

        for (int i = 0; i < breps.Count; i++)
        {
            Brep brep = breps[i];
            BoundingBox box = boxes[i];
            // A per-brep octree removes repeats, so a corner shared by three edges is stored once
            // even though each edge reports it.
            NodeOctree solidOctree = new NodeOctree(snap, box);

            foreach (Curve crv in brep.DuplicateEdgeCurves())
            {
                if (solidOctree.FindPoint(crv.PointAtStart) == null)
                {
                    if (nodeOctreeVertices.FindPoint(crv.PointAtStart) == null)
                        nodeOctreeVertices.AddPoint(nodeOctreeVertices.NextPointId + 1, crv.PointAtStart);
                    solidOctree.AddPoint(solidOctree.NextPointId + 1, crv.PointAtStart);
                }
                if (solidOctree.FindPoint(crv.PointAtEnd) == null)
                {
                    if (nodeOctreeVertices.FindPoint(crv.PointAtEnd) == null)
                        nodeOctreeVertices.AddPoint(nodeOctreeVertices.NextPointId + 1, crv.PointAtEnd);
                    solidOctree.AddPoint(solidOctree.NextPointId + 1, crv.PointAtEnd);
                }
            }
            // pts[i] keeps brep i's distinct vertices for the second pass, where they mark points
            // that must not split this brep.
            pts.Add(solidOctree.GetAllPoints());
        }

        for (int i = 0; i < breps.Count; i++)
        {
            Brep brep = breps[i];
            BoundingBox box = boxes[i];
            List<Point3d> corners = pts[i];

            // The octree is rebuilt from the stored corners so that the brep's own vertices are
            // recognised and skipped.
            NodeOctree solidOctree = new NodeOctree(snap, box);
            solidOctree.AddPoints(corners);

            // Only pooled points inside this brep's inflated box are tested; if there are none,
            // the brep is left unchanged.
            List<Point3d> ptsIntersect = nodeOctreeVertices.GetPointsInBox(box);
            if (ptsIntersect.Count == 0)
                continue;

            // Holds one list of split parameters per edge, indexed in the same order as
            // brep.Edges.
            List<List<double>> ondividors = new List<List<double>>();
            for (int j = 0; j < brep.Edges.Count; j++)
                ondividors.Add(new List<double>());

            foreach (Point3d p in ptsIntersect)
            {
                // Skips points that are already vertices of this brep or were already used as
                // split points for it.
                if (solidOctree.FindPoint(p) != null)
                    continue;
                double t = 0;
                for (int j = 0; j < brep.Edges.Count; j++)
                {
                    BrepEdge crv = brep.Edges[j];
                    // With a maximum distance of snap, ClosestPoint succeeds only for edges within
                    // that distance. A point near two edges adds a parameter to each of them, and
                    // it is then stored so that near copies of it are skipped.
                    if (crv.ClosestPoint(p, out t, snap))
                    {
                        ondividors[j].Add(t);
                        solidOctree.AddPoint(solidOctree.NextPointId + 1, p);
                    }
                }
            }

            bool bSplit = false;
            int edgeCount = 0;
            for (int j = 0; j < ondividors.Count; j++)
            {
                List<double> splitParams = ondividors[j];
                if (splitParams.Count == 0)
                    continue;
                // All parameters collected for edge j are passed in a single call.
                edgeCount += brep.Edges.SplitEdgeAtParameters(j, splitParams);
                bSplit = true;
            }
            if (!bSplit)
                continue;

            // A brep with a single untrimmed planar face is rebuilt from its edge curves so the
            // face takes the split boundary. The rebuilt brep is used only if exactly one results;
            // otherwise the brep with split edges is kept.
            if (brep.Faces.Count == 1 && brep.Faces[0].IsSurface && brep.Faces[0].IsPlanar(dTol))
            {
                Brep[] rebuilt = Brep.CreatePlanarBreps(brep.DuplicateEdgeCurves(), dTol);
                if (rebuilt != null && rebuilt.Length == 1)
                    brep = rebuilt[0];
            }
            // The copy replaces the picked object with the id at the same index; if the replace
            // fails, the id is printed with a message.
            if (!RH_Doc.Objects.Replace(group[i].ObjectId, brep))
                valleBex.printMessage(StringTable.GetString(5562) + group[i].ObjectId.ToString());
        }
        return Result.Success;
    }

    /// <summary>
    /// First prompts for the set to test, then for one reference brep with a toggle. When the
    /// toggle is on, members that share any intersection curve or point with the reference are
    /// selected; when it is off, members with none are selected. Picked objects that give no brep
    /// are selected in both modes and a message is printed. The loop ends after one pass.
    /// </summary>
    internal static Result SelectIntersectingBreps(RhinoDoc RH_Doc)
    {
        GetObject gs = new GetObject();
        while (true)
        {
            gs.SetCommandPrompt(StringTable.GetString(6655));
            gs.GeometryFilter = ObjectType.Surface | ObjectType.Brep;
            Rhino.Input.GetResult getResult = gs.GetMultiple(1, 0);
            if (gs.CommandResult() != Result.Success)
                return gs.CommandResult();

            GetObject gs2 = new GetObject();
            gs2.DisablePreSelect();
            gs2.GeometryFilter = ObjectType.Surface | ObjectType.Brep;

            OptionToggle toggle = new OptionToggle(true, StringTable.GetString(6439), StringTable.GetString(6350));
            int toggleIndex = gs2.AddOptionToggle(StringTable.GetString(6364), ref toggle);
            // Each option change asks for the reference object again.
            Rhino.Input.GetResult gr = gs2.Get();
            while (gr == Rhino.Input.GetResult.Option)
                gr = gs2.Get();
            if (gs2.CommandResult() != Result.Success)
                return gs.CommandResult();

            Brep sel = gs2.Object(0).Brep();
            if (sel == null)
            {
                valleBex.printMessage(StringTable.GetString(6381));
                return Result.Failure;
            }

            double dTol = RH_Doc.ModelAbsoluteTolerance;
            Curve[] rc;
            Point3d[] pts;

            List<RhinoObject> unIntersected = new List<RhinoObject>();
            // Clears the selection first so that only the result set ends up selected.
            RH_Doc.Objects.UnselectAll();
            if (toggle.CurrentValue)
            {
                for (int i = 0; i < gs.ObjectCount; i++)
                {
                    RhinoObject r = gs.Object(i).Object();
                    Brep brep = gs.Object(i).Brep();
                    if (brep != null)
                    {
                        // If BrepBrep reports failure, the object stays unselected in either mode.
                        if (Intersection.BrepBrep(sel, brep, dTol, out rc, out pts))
                        {
                            if (rc.Length > 0 || pts.Length > 0)
                                r.Select(true);
                        }
                    }
                    else
                    {
                        unIntersected.Add(r);
                        r.Select(true);
                    }
                }
            }
            else
            {
                for (int i = 0; i < gs.ObjectCount; i++)
                {
                    RhinoObject r = gs.Object(i).Object();
                    Brep brep = gs.Object(i).Brep();
                    if (brep != null)
                    {
                        if (Intersection.BrepBrep(sel, brep, dTol, out rc, out pts))
                        {
                            // No curves and no points means the two breps do not touch within
                            // tolerance.
                            if (rc.Length == 0 && pts.Length == 0)
                                r.Select(true);
                        }
                    }
                    else
                    {
                        unIntersected.Add(r);
                        r.Select(true);
                    }
                }
            }
            if (unIntersected.Count > 0)
                valleBex.printMessage(StringTable.GetString(1997));
            RH_Doc.Views.Redraw();
            break;
        }
        return Result.Success;
    }

    /// <summary>
    /// Intersects each picked brep with a single cutter brep and adds the results to the document.
    /// Polycurve results are added one segment at a time. When the toggle is on, each segment is
    /// replaced by the straight line between its endpoints, so an arc from (0,0,0) to (2,0,0)
    /// becomes a line of length 2. Intersection points are added as point objects, and each
    /// processed brep is hidden.
    /// </summary>
    internal static Result ExtractIntersectionCurves(RhinoDoc RH_Doc)
    {
        GetObject cutoffs = new GetObject();
        while (true)
        {
            cutoffs.SetCommandPrompt(StringTable.GetString(1947));
            cutoffs.GeometryFilter = ObjectType.Surface | ObjectType.Brep;
            Rhino.Input.GetResult getResult = cutoffs.GetMultiple(1, 0);
            if (cutoffs.CommandResult() != Result.Success)
                return cutoffs.CommandResult();

            GetObject cutter = new GetObject();
            cutter.DisablePreSelect();
            cutter.GeometryFilter = ObjectType.Surface | ObjectType.Brep;

            OptionToggle toggle = new OptionToggle(false, StringTable.GetString(1870), StringTable.GetString(1886));
            cutter.AddOptionToggle(StringTable.GetString(1802), ref toggle);

            Rhino.Input.GetResult gr = cutter.Get();
            while (gr == Rhino.Input.GetResult.Option)
                gr = cutter.Get();
            if (cutter.CommandResult() != Result.Success)
                return cutoffs.CommandResult();

            Brep sel = cutter.Object(0).Brep();
            if (sel == null)
            {
                valleBex.printMessage(StringTable.GetString(1797));
                return Result.Failure;
            }

            double dTol = RH_Doc.ModelAbsoluteTolerance;
            Curve[] rc;
            Point3d[] pts;

            List<RhinoObject> unIntersected = new List<RhinoObject>();
            RH_Doc.Objects.UnselectAll();

            for (int i = 0; i < cutoffs.ObjectCount; i++)
            {
                RhinoObject r = cutoffs.Object(i).Object();
                // Each object is selected and the view redrawn before it is intersected.
                r.Select(true);
                RH_Doc.Views.Redraw();

                Brep brep = cutoffs.Object(i).Brep();
                if (brep != null)
                {
                    if (Intersection.BrepBrep(sel, brep, dTol, out rc, out pts))
                    {
                        if (toggle.CurrentValue)
                        {
                            for (int j = 0; j < rc.Length; j++)
                            {
                                Curve c = rc[j];
                                PolyCurve pc = c as PolyCurve;
                                if (pc != null)
                                {
                                    for (int k = 0; k < pc.SegmentCount; k++)
                                    {
                                        c = pc.SegmentCurve(k);
                                        RH_Doc.Objects.AddCurve(new LineCurve(c.PointAtStart, c.PointAtEnd));
                                    }
                                }
                                else
                                    RH_Doc.Objects.AddCurve(new LineCurve(c.PointAtStart, c.PointAtEnd));
                            }
                        }
                        else
                        {
                            for (int j = 0; j < rc.Length; j++)
                            {
                                Curve c = rc[j];
                                PolyCurve pc = c as PolyCurve;
                                if (pc != null)
                                {
                                    for (int k = 0; k < pc.SegmentCount; k++)
                                        RH_Doc.Objects.AddCurve(pc.SegmentCurve(k));
                                }
                                else
                                    RH_Doc.Objects.AddCurve(c);
                            }
                        }
                        foreach (Point3d p in pts)
                            RH_Doc.Objects.AddPoint(p);
                    }
                    // The brep is hidden once it has been processed, whether or not the
                    // intersection succeeded.
                    RH_Doc.Objects.Hide(r, true);
                }
                else
                {
                    // Objects that give no brep stay visible and selected, and a message is
                    // printed after the loop.
                    r.Select(true);
                    unIntersected.Add(r);
                }
            }
            if (unIntersected.Count > 0)
                valleBex.printMessage(StringTable.GetString(1709));
            RH_Doc.Views.Redraw();
            break;
        }
        return Result.Success;
    }

    /// <summary>
    /// The user picks an edge of a one-face brep and a splitter curve. The boundary pieces on
    /// either side of the edge are extended to the splitter and trimmed at their crossings with it.
    /// The part of the splitter between those crossings takes the place of the edge, and a planar
    /// brep built from the new loop replaces the object.
    /// </summary>
    internal static Result CloseFaceAlongEdge(RhinoDoc RH_Doc)
    {
        GetObject gsEdge = new GetObject();
        gsEdge.SetCommandPrompt(StringTable.GetString(1230));
        gsEdge.GeometryFilter = ObjectType.EdgeFilter;
        gsEdge.Get();
        if (gsEdge.CommandResult() != Result.Success)
            return gsEdge.CommandResult();

        GetObject goSplitterCrv = new GetObject();
        goSplitterCrv.DisablePreSelect();
        goSplitterCrv.GeometryFilter = ObjectType.Curve;
        Rhino.Input.GetResult gr = goSplitterCrv.Get();
        while (gr == Rhino.Input.GetResult.Option)
            gr = goSplitterCrv.Get();
        if (goSplitterCrv.CommandResult() != Result.Success)
            return gsEdge.CommandResult();

        BrepEdge edge1 = gsEdge.Object(0).Edge();
        // Only single-face breps are accepted, because the rebuild below makes one planar face.
        if (edge1.Brep.Faces.Count > 1)
        {
            valleBex.printMessage(StringTable.GetString(1270));
            return Result.Failure;
        }

        Curve edgeCurve = null;
        Curve neighbourCurve = null;

        int iEdge = 0;
        int iNeighbour = 0;
        int jSplitter = 0;
        bool bEdgeStart = false;
        bool bNeighbourStart = false;

        // Breaks the boundary into simple pieces (polycurve segments, polyline spans, or whole
        // curves) so that single sides can be matched against the edge.
        Curve[] toBeSplit = edge1.Brep.DuplicateEdgeCurves();
        List<Curve> crvs = new List<Curve>();
        foreach (Curve tbs in toBeSplit)
        {
            PolyCurve pc = tbs as PolyCurve;
            if (pc != null)
                crvs.AddRange(pc.Explode());
            else
            {
                Polyline pl = new Polyline();
                if (tbs.TryGetPolyline(out pl))
                {
                    for (int i = 1; i < pl.Count; i++)
                        crvs.Add(new LineCurve(pl[i - 1], pl[i]));
                }
                else
                    crvs.Add(tbs);
            }
        }
        Curve edgCrv = edge1.DuplicateCurve();
        Curve splitter = goSplitterCrv.Object(0).Curve().DuplicateCurve();
        // Orients the splitter to run the same way as the edge. For an edge from (0,0) to (10,0)
        // and a splitter from (10,1) to (0,1), d1 is 1+1=2 and d2 is about 10.05+10.05=20.1, so
        // the splitter is reversed to run from (0,1) to (10,1).
        double d1 = splitter.PointAtStart.DistanceTo(edgCrv.PointAtEnd) + splitter.PointAtEnd.DistanceTo(edgCrv.PointAtStart);
        double d2 = splitter.PointAtStart.DistanceTo(edgCrv.PointAtStart) + splitter.PointAtEnd.DistanceTo(edgCrv.PointAtEnd);
        if (d1 < d2)
            splitter.Reverse();

        // A closed edge is the whole loop, so the segment whose endpoints best match the
        // splitter's, in either direction, is used as the edge. If the curve is neither a
        // polycurve nor a polyline, the whole closed curve stays as the edge.
        if (edge1.IsClosed)
        {
            PolyCurve pc = edgCrv as PolyCurve;
            if (pc != null)
            {
                edgCrv = pc.SegmentCurve(0);
                double bestGap = Math.Min(edgCrv.PointAtStart.DistanceTo(splitter.PointAtStart) + edgCrv.PointAtEnd.DistanceTo(splitter.PointAtEnd), edgCrv.PointAtStart.DistanceTo(splitter.PointAtEnd) + edgCrv.PointAtEnd.DistanceTo(splitter.PointAtStart));
                for (int i = 1; i < pc.SegmentCount; i++)
                {
                    Curve c = pc.SegmentCurve(i);
                    double gap = Math.Min(c.PointAtStart.DistanceTo(splitter.PointAtStart) + c.PointAtEnd.DistanceTo(splitter.PointAtEnd), c.PointAtStart.DistanceTo(splitter.PointAtEnd) + c.PointAtEnd.DistanceTo(splitter.PointAtStart));
                    if (gap < bestGap)
                    {
                        edgCrv = c;
                        bestGap = gap;
                    }
                }
            }
            else
            {
                Polyline pl = new Polyline();
                if (edgCrv.TryGetPolyline(out pl))
                {
                    // The first polyline span is the starting candidate, and later spans replace
                    // it only when their endpoint gap is strictly smaller.
                    edgCrv = new LineCurve(pl[0], pl[1]);
                    double bestGap = Math.Min(pl[0].DistanceTo(splitter.PointAtStart) + pl[1].DistanceTo(splitter.PointAtEnd), pl[0].DistanceTo(splitter.PointAtEnd) + pl[1].DistanceTo(splitter.PointAtStart));
                    for (int i = 2; i < pl.Count; i++)
                    {
                        double gap = Math.Min(pl[i - 1].DistanceTo(splitter.PointAtStart) + pl[i].DistanceTo(splitter.PointAtEnd), pl[i - 1].DistanceTo(splitter.PointAtEnd) + pl[i].DistanceTo(splitter.PointAtStart));
                        if (gap < bestGap)
                        {
                            bestGap = gap;
                            edgCrv = new LineCurve(pl[i - 1], pl[i]);
                        }
                    }
                }
            }
        }

        double dTol = RH_Doc.ModelAbsoluteTolerance;
        // Each piece is classed against the edge's endpoints. A piece matching both endpoints, in
        // either direction, is the slot the splitter will fill. A piece touching the edge's end is
        // the neighbour, and a piece touching its start is the edge-side piece. The Start flags
        // record which of a piece's own ends touches. Later matches overwrite earlier ones.
        for (int j = 0; j < crvs.Count; j++)
        {
            Curve segment = crvs[j];
            if (segment.PointAtStart.DistanceTo(edgCrv.PointAtStart) < dTol && segment.PointAtEnd.DistanceTo(edgCrv.PointAtEnd) < dTol)
                jSplitter = j;
            else if (segment.PointAtEnd.DistanceTo(edgCrv.PointAtStart) < dTol && segment.PointAtStart.DistanceTo(edgCrv.PointAtEnd) < dTol)
                jSplitter = j;
            else if (segment.PointAtStart.DistanceTo(edgCrv.PointAtEnd) < dTol)
            {
                neighbourCurve = segment;
                iNeighbour = j;
            }
            else if (segment.PointAtEnd.DistanceTo(edgCrv.PointAtEnd) < dTol)
            {
                neighbourCurve = segment;
                iNeighbour = j;
                bNeighbourStart = true;
            }
            else if (segment.PointAtEnd.DistanceTo(edgCrv.PointAtStart) < dTol)
            {
                edgeCurve = segment;
                iEdge = j;
            }
            else if (segment.PointAtStart.DistanceTo(edgCrv.PointAtStart) < dTol)
            {
                edgeCurve = segment;
                iEdge = j;
                bEdgeStart = true;
            }
        }
        // Both sides are needed, since the splitter must meet both of them.
        if (edgeCurve == null || neighbourCurve == null)
            return Result.Failure;

        Plane pln = Plane.WorldXY;
        // The face plane is needed to flatten the splitter onto the face.
        if (!edge1.Brep.Faces[0].TryGetPlane(out pln, dTol))
        {
            valleBex.printMessage(StringTable.GetString(1207));
            return Result.Failure;
        }

        List<GeometryBase> geos = new List<GeometryBase>();
        BoundingBox bb = edge1.Brep.GetBoundingBox(true);

        Arc arc = Arc.Unset;
        // Line and arc splitters are flattened by projecting their endpoints (and, for an arc, its
        // midpoint) onto the plane; other curve types are used unchanged.
        if (splitter.IsLinear(dTol))
            splitter = new LineCurve(pln.ClosestPoint(splitter.PointAtStart), pln.ClosestPoint(splitter.PointAtEnd));
        else if (splitter.TryGetArc(out arc, dTol))
            splitter = new ArcCurve(new Arc(pln.ClosestPoint(splitter.PointAtStart), pln.ClosestPoint(splitter.PointAt(splitter.Domain.Mid)), pln.ClosestPoint(splitter.PointAtEnd)));

        // The box around the face and the splitter grows by its own diagonal in each direction,
        // for example by 10 per side when the diagonal is 10. The splitter is then extended to the
        // faces of that box so it reaches past both extended sides.
        bb.Union(splitter.GetBoundingBox(true));
        double diagonal = bb.Diagonal.Length;
        bb.Inflate(diagonal, diagonal, diagonal);

        Brep boxBrep = bb.ToBrep();
        geos.Add(boxBrep);
        splitter = splitter.Extend(CurveEnd.Both, CurveExtensionStyle.Smooth, geos);
        geos.Clear();
        geos.Add(splitter);

        // Each side is extended at the end that touched the edge, toward the splitter. If an
        // extension returns null, the unextended piece is used.
        Curve split1 = edgeCurve.Extend(bEdgeStart ? CurveEnd.Start : CurveEnd.End, CurveExtensionStyle.Smooth, geos);
        Curve split2 = neighbourCurve.Extend(bNeighbourStart ? CurveEnd.End : CurveEnd.Start, CurveExtensionStyle.Smooth, geos);
        if (split1 == null)
            split1 = edgeCurve;
        if (split2 == null)
            split2 = neighbourCurve;

        // Find the closest Intersection with the splitter
        CurveIntersections cix1 = Intersection.CurveCurve(split1, splitter, dTol, dTol);
        if (cix1 == null || cix1.Count == 0)
            return Result.Failure;

        // If the curves cross more than once, the crossing nearest to the edge's start point is
        // used.
        IntersectionEvent edgeCross = cix1[0];
        if (cix1.Count > 1)
        {
            Point3d ptEvalEdge = edge1.PointAtStart;
            double nearest = cix1[0].PointA.DistanceTo(ptEvalEdge);
            for (int i = 1; i < cix1.Count; i++)
            {
                if (cix1[i].PointA.DistanceTo(ptEvalEdge) < nearest)
                {
                    nearest = cix1[i].PointA.DistanceTo(ptEvalEdge);
                    edgeCross = cix1[i];
                }
            }
        }

        // We know the intersect on edge1 and the splitter
        if (bEdgeStart)
            split1 = split1.Trim(new Interval(edgeCross.ParameterA, split1.Domain.Max));
        else
            split1 = split1.Trim(new Interval(split1.Domain.Min, edgeCross.ParameterA));
        // The edge-side piece is cut off at the crossing, keeping its part away from the edge. The
        // splitter keeps only the part from this crossing onward.
        splitter = splitter.Trim(new Interval(edgeCross.ParameterB, splitter.Domain.Max));

        CurveIntersections cix2 = Intersection.CurveCurve(splitter, split2, dTol, dTol);
        if (cix2 == null || cix2.Count == 0)
            return Result.Failure;

        // Here PointA and ParameterA refer to the splitter and ParameterB to the neighbour,
        // because the splitter is the first argument. Among several crossings, the one nearest the
        // edge's end point is used.
        IntersectionEvent neighbourCross = cix2[0];
        if (cix2.Count > 1)
        {
            Point3d ptEvalEdge = edge1.PointAtEnd;
            double nearest = cix2[0].PointA.DistanceTo(ptEvalEdge);
            for (int i = 1; i < cix2.Count; i++)
            {
                if (cix2[i].PointA.DistanceTo(ptEvalEdge) < nearest)
                {
                    nearest = cix2[i].PointA.DistanceTo(ptEvalEdge);
                    neighbourCross = cix2[i];
                }
            }
        }
		// We know the intersect on neighbour and the splitter
        if (bNeighbourStart)
            split2 = split2.Trim(new Interval(split2.Domain.Min, neighbourCross.ParameterB));
        else
            split2 = split2.Trim(new Interval(neighbourCross.ParameterB, split2.Domain.Max));
        // After this trim, the splitter runs exactly from the edge-side crossing to the neighbour
        // crossing.
        splitter = splitter.Trim(new Interval(splitter.Domain.Min, neighbourCross.ParameterA));

        // The matched edge piece's slot receives the splitter, and the two side pieces are
        // replaced by their trimmed versions.
        crvs[jSplitter] = splitter;
        crvs[iEdge] = split1;
        crvs[iNeighbour] = split2;

        // The pieces must join into curves that give exactly one planar brep; otherwise the
        // command fails without changing the document.
        Brep[] joined = Brep.CreatePlanarBreps(Curve.JoinCurves(crvs), dTol);
        if (joined == null || joined.Length != 1)
            return Result.Failure;

        // The rebuilt face replaces the object that owns the picked edge.
        RhinoObject solidObject = RH_Doc.Objects.Find(gsEdge.Object(0).ObjectId);
        RH_Doc.Objects.Replace(solidObject.Id, joined[0]);
        RH_Doc.Views.Redraw();
        return Result.Success;
    }

    /// <summary>
    /// Writes the two degrees, then the control points row by row, with each location and weight
    /// followed by one separator string and each row ended by another. The U knots and then the V
    /// knots follow, each group ended the same way.
    /// </summary>
    internal static string SerializeNurbsSurface(NurbsSurface ns)
    {
        string str = "" + ns.Degree(0) + StringTable.GetString(2445) + ns.Degree(1) + StringTable.GetString(2447);
        for (int i = 0; i < ns.Points.CountU; i++)
        {
            for (int j = 0; j < ns.Points.CountV; j++)
            {
                ControlPoint ctrlP = ns.Points.GetControlPoint(i, j);
                str += ctrlP.Location + StringTable.GetString(2445) + ctrlP.Weight + StringTable.GetString(2445);
            }
            str += StringTable.GetString(2447);
        }
        str += StringTable.GetString(2447);
        for (int i = 0; i < ns.KnotsU.Count; i++)
            str += ns.KnotsU[i] + StringTable.GetString(2445);
        str += StringTable.GetString(2447);
        for (int i = 0; i < ns.KnotsV.Count; i++)
            str += ns.KnotsV[i] + StringTable.GetString(2445);
        str += StringTable.GetString(2447);

        return str;
    }

    /// <summary>
    /// Returns null for a null surface. A direction with only two control points is rebuilt to ten,
    /// so a 2×5 grid becomes 10×5 and the mesh has inner vertices that can move.
    /// </summary>
    internal static NurbsSurface ConformNurbsSurface(NurbsSurface ns, double dSmooth, List<GeometryBase> avoid, double dEdge, bool keepEdgeRows)
    {
        if (ns == null)
            return null;
        if (ns.Points.CountU == 2)
        {
            if (ns.Points.CountV == 2)
                ns = ns.Rebuild(ns.Degree(0), ns.Degree(1), 10, 10);
            else
                ns = ns.Rebuild(ns.Degree(0), ns.Degree(1), 10, ns.Points.CountV);
        }
        else if (ns.Points.CountV == 2)
            ns = ns.Rebuild(ns.Degree(0), ns.Degree(1), ns.Points.CountU, 10);

        // Control point (i, j) becomes mesh vertex i*CountV + j.
        Mesh mesh = new Mesh();
        for (int i = 0; i < ns.Points.CountU; i++)
        {
            for (int j = 0; j < ns.Points.CountV; j++)
                mesh.Vertices.Add(ns.Points.GetControlPoint(i, j).Location);
        }
        // Joins rows i-1 and i into quads; with CountV 5, i=1 and j=1, the first face is (0, 1, 6,
        // 5).
        for (int i = 1; i < ns.Points.CountU; i++)
        {
            int k = i * ns.Points.CountV;
            int l = k - ns.Points.CountV;
            for (int j = 1; j < ns.Points.CountV; j++)
                mesh.Faces.AddFace(l + j - 1, l + j, k + j, k + j - 1);
        }

        List<Point3d> vertices = new List<Point3d>();
        List<Curve> curves = new List<Curve>();
        List<Brep> breps = new List<Brep>();
        // Avoid geometry is sorted into points, curves and breps, and any other type is ignored.
        if (avoid != null)
        {
            int icount = avoid.Count;
            for (int i = 0; i < icount; i++)
            {
                if (avoid[i] is Point)
                    vertices.Add(((Point)avoid[i]).Location);
                else if (avoid[i] is Curve)
                    curves.Add((Curve)avoid[i]);
                else if (avoid[i] is Brep)
                    breps.Add((Brep)avoid[i]);
            }
        }
        // The built mesh replaces the input mesh, and its vertices are read back assuming the same
        // index order as above.
        mesh = MeshUtilities.TryBuildMesh(mesh, dSmooth, 1000, 0.25, 0, vertices, curves, breps, dEdge, keepEdgeRows);
        // The copy keeps the surface's degrees and knots; only the control point positions are
        // taken from the mesh.
        NurbsSurface conformed = new NurbsSurface(ns);
        int iVertex = 0;
        for (int i = 0; i < ns.Points.CountU; i++)
        {
            for (int j = 0; j < ns.Points.CountV; j++)
                conformed.Points.SetControlPoint(i, j, (Point3d)mesh.Vertices[iVertex++]);
        }
        return conformed;
    }
}
