/*
 * Fills a bounding box with a repeating lattice of polyhedral cells, as Breps or as wireframe
 * edges, optionally kept to cells that lie inside or cut a set of boundary Breps. The static
 * CreatePattern picks a PatternBuilder subclass for the requested polyhedron type and hands off to
 * BuildPattern. BuildPattern sets two delegates and then steps a grid: placer decides whether a
 * grid position is accepted and calls emitter, which copies cell geometry into the results, the
 * wireframe model or the active Rhino document. Subclasses build their cell geometry in the
 * constructor and may override the three accept methods to place several solids per position, as
 * WeairePhelanPattern does. Each builder gathers results and wireLines over one run, while the
 * static bakeToDocument flag is shared by all builders and reset on every CreatePattern call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.DocObjects;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Eto.Forms;
using GH_IO.Serialization;
using ZenviNia;
using ZenviNia.Structure;
using ZenviNia.Structure.Elements;
using bullant.Properties;
using ZenviNia.Tools.PolyHedron;
using Rhino.Geometry.Intersect;
using System.Drawing;

/// <summary>
/// Subclasses must set template, or override every accept method, before BuildPattern runs, because
/// the base accept methods hand template straight to the emitter.
/// </summary>
internal class PatternBuilder {
    /// <summary>
    /// Called once per grid position with two transforms: the full placement, which is the
    /// transform times the translation or the translation alone when no valid transform is given,
    /// and the bare translation. BuildPattern ignores the returned bool.
    /// </summary>
    internal delegate bool PlacementTest(Transform placement, Transform translation);
    /// <summary>
    /// EmitBrep and EmitWireFrame place geometry with placement, while the intersecting variants
    /// test with translation only. A colour of Color.Empty leaves the baked object with its default
    /// attribute colour.
    /// </summary>
    internal delegate bool BrepEmitter(PolyhedronBase cell, Transform placement, System.Drawing.Color colour, Transform translation);

    protected Arrange arrangement;
    protected Nature nature;
    protected List<Brep> validBreps;
    /// <summary>
    /// Created only for WireFrame runs; EmitWireFrame uses its Database to look up nodes for edge
    /// endpoints and to record beam elements.
    /// </summary>
    private StructureModel structureModel;
    internal PlacementTest placer;
    internal BrepEmitter emitter;

    protected PolyhedronBase template = null;
    /// <summary>
    /// The constructor sets all four pitches to cellSize and replaces the tolerance default.
    /// rowOffset and staggerOffset stay zero unless a subclass changes them, and that decides which
    /// grid branch BuildPattern takes.
    /// </summary>
    protected double cellSize = 1, cellSizeX = 1, cellSizeY = 1, cellSizeZ = 1, rowOffset = 0, staggerOffset = 0, tolerance = 1e-05;
    protected bool skipCheck = false, useFilter = false;
    protected int validBrepCount = 0;
    /// <summary>
    /// Static, so it is shared by every builder; CreatePattern overwrites it on each call,
    /// including each recursive call made for All.
    /// </summary>
    private static bool bakeToDocument = true;
    /// <summary>
    /// Filled only by EmitBrep, so a WireFrame run returns it empty and delivers its output through
    /// the lines list.
    /// </summary>
    protected List<Brep> results = new List<Brep>();
    internal List<Line> wireLines = new List<Line>();
    /// <summary>
    /// Box around the cell geometry; WeairePhelanPattern uses it for a single intersection test per
    /// placement.
    /// </summary>
    internal Brep envelope = null;

    /// <summary>
    /// Gives the grid the same pitch on all three axes.
    /// </summary>
    internal PatternBuilder(double size, double tol) {
        cellSize = size;
        cellSizeX = cellSize;
        cellSizeY = cellSize;
        cellSizeZ = cellSize;
        tolerance = tol;
    }

    /// <summary>
    /// Hook run by BuildPattern after arrangement and nature are set and before the delegates are
    /// chosen, so an override can read both.
    /// </summary>
    protected virtual void Prepare() { }

    /// <summary>
    /// Returns null for SphenoidHendecahedron. All returns every pattern's cells together.
    /// </summary>
    internal static List<Brep> CreatePattern(Polys polyType, Arrange arrange, BoundingBox bounds, Nature natureType, List<Brep> boundaries, double size, Transform transform, double tol, ref List<Line> lines, bool addToDocument) {
        // Each call builds a fresh builder, so results and wireLines never carry over between
        // calls.
        PatternBuilder r = null;
        bakeToDocument = addToDocument;
        switch (polyType) {
            // Original is the first pattern, the one the Type input defaults to (value 0).
            case Polys.Original:
            case Polys.WeairePhelan:
                r = new WeairePhelanPattern(size, tol, natureType); break;
            case Polys.CantitruncatedCubic:
                r = new CrossCell(size, tol); break;
            case Polys.CantitruncatedAltCubic:
                r = new TruncatedCell(size, tol); break;
            case Polys.TruncatedAlternatedCubic:
                r = new CubeCluster(size, tol); break;
            case Polys.BitruncatedCubic:
                r = new OffsetCell(size, tol); break;
            // Octahedra and regular tetrahedra share one honeycomb: the tetrahedra are its gaps.
            case Polys.RegularTetrahedron:
            case Polys.RegularOctahedron:
                r = new TetraCellBase(size, tol); break;
            case Polys.RegularOctahedronWireDiag:
                r = new TetraCell(size, tol); break;
            case Polys.BiSymmetricHendecahedron:
                r = new PlaneCluster(size, tol); break;
            case Polys.SphenoidHendecahedron:
                // Returns before the messages below and without building anything, so callers must
                // handle null, as the All branch does.
                return null;
            case Polys.RhombicDodecahemioctahedronA:
                r = new SixPartCube(size, tol); break;
            case Polys.RhombicDodecahemioctahedronB:
                r = new FivePartCube(size, tol); break;
            case Polys.CuboctahedronOctahedron:
                r = new TwoPartCell(size, tol); break;
            case Polys.All:
                List<Brep> all = new List<Brep>();
                // Recurses over the enum values from WeairePhelan up to, but not including,
                // RegularTetrahedron, passing the same arguments. A null result becomes an empty
                // list so AddRange never sees null, and the same lines list gathers wireframe
                // edges from every pattern visited.
                for (Polys p = Polys.WeairePhelan; p < Polys.RegularTetrahedron; p++)
                    all.AddRange(CreatePattern(p, arrange, bounds, natureType, boundaries, size, transform, tol, ref lines, addToDocument) ?? new List<Brep>());
                return all;
        }
        // These messages are only printed; generation goes on for every type.
        if (polyType != Polys.RegularTetrahedron && polyType != Polys.RegularOctahedron) { valleBex.printMessage("Not regular tetra or octa");
            if (natureType == Nature.SingleFaces) {
                valleBex.printMessage("Single components not generally supported - please contact digitalbuild@garderel.com");
            }
        }
        return r.BuildPattern(bounds, natureType, boundaries, transform, arrange, ref lines);
    }

    protected List<Brep> BuildPattern(BoundingBox bounds, Nature natureType, List<Brep> boundaries, Transform transform, Arrange arrange, ref List<Line> lines) {
        // Both fields must be set before Prepare and before the delegate choice below, since both
        // read them.
        arrangement = arrange;
        nature = natureType;
        Prepare();
        // Defaults: every position is accepted and emitted as a Brep. With no usable boundary
        // these stand, except that WireFrame switches the emitter.
        emitter = EmitBrep;
        placer = AcceptAll;

        if (boundaries != null && boundaries.Count > 0) {
            int lc = boundaries.Count;
            validBrepCount = 0;  validBreps = new List<Brep>();
            for (int i = 0; i < lc; i++) {
                // Null boundaries are dropped here, and validBrepCount counts only the usable
                // ones, so the tests below never see a null. The boundaries are given in the
                // pattern's frame, where the intersection tests place cells by the bare
                // translation; Enclosing tests centres placed by the full transform, so for it a
                // copy moved by that transform is kept.
                if (boundaries[i] != null) { validBrepCount++; Brep b = boundaries[i]; if (arrangement == Arrange.Enclosing && transform.IsValid) { b = b.DuplicateBrep(); b.Transform(transform); } validBreps.Add(b); }
            }
            // Any arrangement other than Enclosing or Intersect keeps AcceptAll, so the boundaries
            // are then collected but not tested.
            if (arrangement == Arrange.Enclosing) placer = AcceptEnclosed; else if (arrangement == Arrange.Intersect) placer = AcceptIntersecting;
            if (nature == Nature.WireFrame) {
                structureModel = new StructureModel(tolerance);
                structureModel.Database.cib(tolerance);
                // For Intersect the test lives in the emitter, because the base AcceptIntersecting
                // passes every position straight on; for Enclosing the placer tests and the
                // emitter draws without condition.
                if (arrangement == Arrange.Intersect) emitter = EmitWireFrameIfIntersects; else emitter = EmitWireFrame;
            } else {
                if (arrangement == Arrange.Intersect) emitter = EmitIfIntersects; else emitter = EmitBrep;
            }
        } else {
            if (nature == Nature.WireFrame) {
                structureModel = new StructureModel(tolerance);
                structureModel.Database.cib(tolerance);
                emitter = EmitWireFrame;
            }
        }
        // The prompt is saved here and restored once generation ends.
        string pr = RhinoApp.CommandPrompt;
        RhinoApp.CommandPrompt = "Generating Array ";
        // The grid runs from the cell-aligned floor of the box minimum, less half a cell, up to
        // half a cell past the maximum, inclusive. With cellSizeX 2, Min.X 3.5 and Max.X 9: minX =
        // floor(1.75)*2 - 1 = 1 and maxX = 10, so columns sit at 1, 3, 5, 7 and 9.
        double maxX = bounds.Max.X + cellSizeX / 2;
        double maxY = bounds.Max.Y + cellSizeY / 2;
        double maxZ = bounds.Max.Z + cellSizeZ / 2;
        Point3d pt2 = bounds.Min;
        double minX = Math.Floor(pt2.X / cellSizeX) * cellSizeX - cellSizeX/2;
        double minY = Math.Floor(pt2.Y / cellSizeY) * cellSizeY - cellSizeY/2;
        double minZ = Math.Floor(pt2.Z / cellSizeZ) * cellSizeZ - cellSizeZ/2;
        // x holds the unstaggered column position and y the row start used by the transformed
        // stagger branch; dbl is the column value actually placed, which the stagger shifts.
        double x = minX, y = minY;
        Transform tr = new Transform();
        double dbl = minX;
        // Only in this branch are positions with dbl at minX or i at minY skipped. The first row
        // never gets cells, and the first column gets them only on rows where the stagger lifts
        // dbl above minX.
        if (rowOffset != 0 || staggerOffset != 0) {
            if (!transform.IsValid) {
                // Each column restarts at its unstaggered x, and rows here always begin at minY,
                // so rowOffset does not shift this branch. With cellSizeX 1 and staggerOffset
                // 0.25, a column at x = 3 places its rows alternately at 3, 3.25, 3, 3.25 and so
                // on.
                for (; dbl <= maxX; dbl = x) {
                    double i = minY;
                    bool reverse = false;
                    while (i <= maxY) {
                        double j = minZ;
                        while (j <= maxZ) {
                            if (dbl > minX && i > minY) {
                                tr = Transform.Translation(dbl, i, j);
                                placer(tr, tr);
                            }
                            j += cellSizeZ;
                        }
                        i += cellSizeY;
                        // After an even row dbl moves up by staggerOffset and after an odd row it
                        // moves back, so it never drifts more than one offset from x.
                        if (reverse) { reverse = false; dbl -= staggerOffset; }
                        else {reverse = true; dbl += staggerOffset; }
                    }
                    x += cellSizeX;
                }
            } else {
                while (dbl <= maxX) {
                    // Rows start at y, which advances by rowOffset per column, so column k begins
                    // k*rowOffset above minY; rows still at or below minY are skipped by the test
                    // below.
                    double i = y;
                    bool reverse = false;
                    while (i <= maxY) {
                        double j = minZ;
                        while (j <= maxZ) {
                            if (dbl > minX && i > minY) {
                                tr = Transform.Translation(dbl, i, j);
                                // transform * tr applies the grid translation first and then the
                                // given transform.
                                placer(transform * tr, tr);
                            }
                            j += cellSizeZ;
                        }
                        i += cellSizeY;
                        // As above, alternate rows swing x by staggerOffset and back.
                        if (reverse) { reverse = false; dbl -= staggerOffset; }
                        else {reverse = true; dbl += staggerOffset; }
                    }
                    x += cellSizeX;
                    // Resetting dbl to x drops any stagger left over from an odd number of rows.
                    dbl = x;
                    y += rowOffset;
                }
            }
        } else {
            // Plain grid: every position in range is offered to placer, the first row and column
            // included.
            if (!transform.IsValid) {
                while (dbl <= maxX) {
                    double i = minY;
                    while (i <= maxY) {
                        double j = minZ;
                        while (j <= maxZ) { tr = Transform.Translation(dbl, i, j); placer(tr, tr); j += cellSizeZ; }
                        i += cellSizeY;
                    }
                    dbl += cellSizeX;
                }
            } else {
                while (dbl <= maxX) {
                    double i = minY;
                    while (i <= maxY) {
                        double j = minZ;
                        while (j <= maxZ) { tr = Transform.Translation(dbl, i, j); placer(transform * tr, tr); j += cellSizeZ; }
                        i += cellSizeY;
                    }
                    dbl += cellSizeX;
                }
            }
        }
        // Only WireFrame runs fill wireLines. The lines are appended to the caller's list, which
        // may already hold lines from earlier recursive calls, and are added to the document as
        // LineCurve objects when bakeToDocument is set.
        if (nature == Nature.WireFrame) {
            if (bakeToDocument) {
                RhinoDoc rd = RhinoDoc.ActiveDoc;
                for (int i = 0; i < wireLines.Count; i++) {
                    lines.Add(wireLines[i]);
                    rd.Objects.AddCurve(new LineCurve(wireLines[i]));
                }
            } else { for (int i = 0; i < wireLines.Count; i++) lines.Add(wireLines[i]); }
        }
        RhinoApp.CommandPrompt = pr;
        return results;
    }

    /// <summary>
    /// Passes every position on; when arrangement is Intersect, the emitter chosen in BuildPattern
    /// performs the boundary test.
    /// </summary>
    protected virtual bool AcceptIntersecting(Transform placement, Transform translation) { return emitter(template, placement, System.Drawing.Color.Empty, translation); }

    /// <summary>
    /// Used when there are no boundaries, or when the arrangement is neither Enclosing nor
    /// Intersect.
    /// </summary>
    protected virtual bool AcceptAll(Transform placement, Transform translation) { return emitter(template, placement, System.Drawing.Color.Empty, translation); }

    /// <summary>
    /// Only the cell's centre is tested. A cell that pokes out of a boundary is kept if its centre
    /// is inside, and a cell mostly inside is dropped if its centre is outside.
    /// </summary>
    protected virtual bool AcceptEnclosed(Transform placement, Transform translation) {
        Point3d pt = template.CenterPoint;
        pt.Transform(placement); if (IsInsideAnyBrep(pt)) return emitter(template, placement, System.Drawing.Color.Empty, translation); return false;
    }

    /// <summary>
    /// Reads only the first validBrepCount entries, so with a count of 0 it tests nothing and
    /// returns false. Because strict containment is not requested, a point on a boundary surface
    /// within tolerance counts as inside.
    /// </summary>
    protected bool IsInsideAnyBrep(Point3d point) {
        for (int i = 0; i < validBrepCount; i++) {
            bool b = validBreps[i].IsPointInside(point, tolerance, false);
            if (b) return true;
        }
        return false;
    }

    /// <summary>
    /// Duplicates the cell so the template stays untransformed for the next position. The placed
    /// copy goes to results and, when baking, to the active document, with the object colour set
    /// only for a non-empty colour. Always returns true.
    /// </summary>
    protected bool EmitBrep(PolyhedronBase cell, Transform placement, System.Drawing.Color colour, Transform translation) {
        Brep br = cell.ResultBrep.DuplicateBrep();
        br.Transform(placement);
        results.Add(br);
        if (bakeToDocument) {
            ObjectAttributes attr = RhinoDoc.ActiveDoc.CreateDefaultAttributes();
            if (!colour.IsEmpty) { attr.ColorSource = ObjectColorSource.ColorFromObject; attr.ObjectColor = colour; }
            RhinoDoc.ActiveDoc.Objects.AddBrep(br, attr);
        }
        return true;
    }

    /// <summary>
    /// Tests a copy moved by the bare translation, which matches boundaries kept untransformed for
    /// Intersect, and stops at the first boundary that gives any curve or point. The emitted Brep
    /// then gets the full placement. A cell lying wholly inside a boundary touches none of its
    /// faces, so it gives nothing here and is not emitted.
    /// </summary>
    protected bool EmitIfIntersects(PolyhedronBase cell, Transform placement, System.Drawing.Color colour, Transform translation) {
        Brep br = cell.ResultBrep.DuplicateBrep();
        br.Transform(translation);
        for (int i = 0; i < validBrepCount; i++) {
            Brep b2 = validBreps[i];
            Curve[] intCurves = new Curve[0];
            Point3d[] intInpts = new Point3d[0];
            if (Intersection.BrepBrep(b2, br, tolerance, out intCurves, out intInpts)) {
                // GetUpperBound(0) >= 0 holds exactly when the array is non-empty.
                if (intCurves.GetUpperBound(0) >= 0 || intInpts.GetUpperBound(0) >= 0) {
                    return EmitBrep(cell, placement, colour, translation);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Turns a cell into beam elements in structureModel and lines in wireLines instead of a Brep;
    /// results is left alone and the method always returns true.
    /// </summary>
    protected bool EmitWireFrame(PolyhedronBase cell, Transform placement, System.Drawing.Color colour, Transform translation) {
        // nodeIndex goes by reference into chk, and elementIndex is replaced by the value cbf
        // returns; both restart at 1 for each cell.
        int elementIndex = 1, nodeIndex = 1;
        bool found = false;
        for (int i = 0; i < cell.EdgeLines.Count; i++) {
            // Edges get the full placement, so the wireframe lands where EmitBrep would put the
            // solid.
            Line l = new Line(cell.EdgeLines[i].From, cell.EdgeLines[i].To); l.Transform(placement);
            Point3d ptA = l.From, ptB = l.To;
            StructNode sn1 = structureModel.Database.chk(ptA, ref nodeIndex, out found), sn2 = structureModel.Database.chk(ptB, ref nodeIndex, out found);
            // An edge is recorded only when FindElement finds no element from sn1 to sn2's id. An
            // edge shared with a cell already emitted, and resolving to the same two nodes, is
            // therefore drawn once.
            if (sn1.FindElement(sn2.objectId) == null) {
                wireLines.Add(l);
                elementIndex = structureModel.Database.chb.cbf(elementIndex);
                StructElem se = new StructElem(elementIndex, MemberType.Beam, sn1.objectId, sn2.objectId);
                structureModel.Database.chu(se);
            }
        }
        return true;
    }

    /// <summary>
    /// Runs the same boundary test as EmitIfIntersects, then passes the cell to EmitWireFrame with
    /// the full placement; the Length &gt; 0 check here matches the GetUpperBound check there.
    /// </summary>
    protected bool EmitWireFrameIfIntersects(PolyhedronBase cell, Transform placement, System.Drawing.Color colour, Transform translation) {
        Brep br = cell.ResultBrep.DuplicateBrep();
        br.Transform(translation);
        for (int i = 0; i < validBrepCount; i++) {
            Brep b2 = validBreps[i];
            Curve[] intCurves = new Curve[0];
            Point3d[] intInpts = new Point3d[0];
            if (Intersection.BrepBrep(b2, br, tolerance, out intCurves, out intInpts)) {
                if (intCurves.Length > 0 || intInpts.Length > 0) { return EmitWireFrame(cell, placement, colour, translation); }
            }
        }
        return false;
    }
}
/// <summary>
/// Places eight solids per grid position, two Dodecahedron2 cells and six SnubCubeSolid cells. The
/// solids are arranged once in the constructor, so the accept overrides only apply the grid
/// placement. No template is set, so all three accept methods are overridden to pass this class's
/// own solids to the emitter.
/// </summary>
internal class WeairePhelanPattern : PatternBuilder {
    /// <summary>
    /// Copied from solid0 once it is built; the placements below use offsetA + radiusC and offsetB.
    /// </summary>
    double radiusA, radiusB, radiusC, offsetA, offsetB, radiusD, offsetC, offsetD, radiusE, offsetE;
    Dodecahedron2 dodecahedronA = null; Dodecahedron2 dodecahedronB = null;

    SnubCubeSolid solid0 = null, solid1 = null, solid2 = null, solid3 = null, solid4 = null, solid5 = null;
    /// <summary>
    /// One colour per solid, sampled at eight even steps from 0 to 1, in the same order the accept
    /// methods emit the solids.
    /// </summary>
    System.Drawing.Color colour0 = valleBex.contourColour(0), colour1 = valleBex.contourColour(1.0 / 7), colour2 = valleBex.contourColour(2.0 / 7), colour3 = valleBex.contourColour(3.0 / 7), colour4 = valleBex.contourColour(4.0 / 7), colour5 = valleBex.contourColour(5.0 / 7), colour6 = valleBex.contourColour(6.0 / 7), colour7 = valleBex.contourColour(1);

    internal WeairePhelanPattern(double size, double tol, Nature natureType) : base(size, tol) {
        nature = natureType;
        // solid0 is built with index 0 in both modes, because its dimensions position every other
        // solid.
        solid0 = new SnubCubeSolid(cellSize, 0, tol);
        radiusA = solid0.RadiusA; radiusB = solid0.RadiusB; radiusC = solid0.RadiusC; offsetA = solid0.OffsetA; offsetB = solid0.OffsetB; radiusD = solid0.RadiusD; offsetC = solid0.OffsetC; offsetD = solid0.OffsetD; radiusE = solid0.RadiusE; offsetE = solid0.OffsetE;
        dodecahedronA = new Dodecahedron2(cellSize, tol);
        dodecahedronB = new Dodecahedron2(cellSize, tol);
        // nature is set above, ahead of BuildPattern, so that SingleFaces builds each solid from
        // its own faces.
        if (nature == Nature.SingleFaces) {
            solid1 = new SnubCubeSolid(cellSize, 1, tol); solid2 = new SnubCubeSolid(cellSize, 2, tol); solid3 = new SnubCubeSolid(cellSize, 3, tol); solid4 = new SnubCubeSolid(cellSize, 4, tol); solid5 = new SnubCubeSolid(cellSize, 5, tol);
        } else {
            solid1 = new SnubCubeSolid(cellSize, tol); solid2 = new SnubCubeSolid(cellSize, tol); solid3 = new SnubCubeSolid(cellSize, tol); solid4 = new SnubCubeSolid(cellSize, tol); solid5 = new SnubCubeSolid(cellSize, tol);
        }
        // Rhino's a * b applies b first, so each solid is rotated about the origin and then
        // translated. solid0 and solid1 sit at x = offsetA + radiusC, offsetB above and below the
        // XY plane; solid2 and solid3 sit at z = offsetA + radiusC with y = ±offsetB; solid4 and
        // solid5 sit at y = offsetA + radiusC with x = ±offsetB.
        Transform tr = new Transform(), tr2 = new Transform(), tr3 = new Transform();
        tr = Transform.Translation(offsetA + radiusC, 0, offsetB); tr3 = Transform.Rotation(Math.PI, Vector3d.ZAxis, new Point3d());
        solid0.TransformGeometry(tr * tr3);
        tr3 = Transform.Rotation(-Math.PI / 2, Vector3d.ZAxis, new Point3d());
        tr = Transform.Translation(offsetA + radiusC, 0, -offsetB);
        solid1.TransformGeometry(tr * tr3);

        tr = Transform.Translation(0, offsetB, offsetA + radiusC); tr2 = Transform.Rotation(-Math.PI / 2, Vector3d.XAxis, new Point3d()); tr3 = Transform.Rotation(-Math.PI / 2, Vector3d.ZAxis, new Point3d());
        solid2.TransformGeometry(tr * tr2 * tr3);

        tr = Transform.Translation(0, -offsetB, offsetA + radiusC); tr3 = Transform.Rotation(Math.PI, Vector3d.ZAxis, new Point3d()); tr2 = Transform.Rotation(-Math.PI / 2, Vector3d.XAxis, new Point3d());
        solid3.TransformGeometry(tr * tr2 * tr3);

        tr = Transform.Translation(offsetB, offsetA + radiusC, 0); tr2 = Transform.Rotation(Math.PI / 2, Vector3d.YAxis, new Point3d()); tr3 = Transform.Rotation(-Math.PI / 2, Vector3d.ZAxis, new Point3d());
        solid4.TransformGeometry(tr * tr2 * tr3);

        tr = Transform.Translation(-offsetB, offsetA + radiusC, 0); tr2 = Transform.Rotation(Math.PI / 2, Vector3d.YAxis, new Point3d()); tr3 = Transform.Rotation(-Math.PI, Vector3d.ZAxis, new Point3d());
        solid5.TransformGeometry(tr * tr2 * tr3);

        // dodecahedronA stays at the origin, while dodecahedronB is given a quarter turn about Z
        // and moved to the diagonal point (2·offsetB, 2·offsetB, 2·offsetB).
        tr = Transform.Translation(2 * offsetB, 2 * offsetB, 2 * offsetB); tr2 = Transform.Rotation(Math.PI / 2, Vector3d.ZAxis, new Point3d());
        dodecahedronB.TransformGeometry(tr * tr2);
        // Taken after the moves above, so the envelope covers where all eight solids actually sit;
        // AcceptIntersecting tests this box instead of each solid.
        BoundingBox bb = dodecahedronA.ResultBrep.GetBoundingBox(true);
        bb.Union(dodecahedronB.ResultBrep.GetBoundingBox(true));
        bb.Union(solid0.ResultBrep.GetBoundingBox(true));
        bb.Union(solid1.ResultBrep.GetBoundingBox(true));
        bb.Union(solid2.ResultBrep.GetBoundingBox(true));
        bb.Union(solid3.ResultBrep.GetBoundingBox(true));
        bb.Union(solid4.ResultBrep.GetBoundingBox(true));
        bb.Union(solid5.ResultBrep.GetBoundingBox(true));
        envelope = bb.ToBrep();
    }
    /// <summary>
    /// Emits all eight solids, or only the six SnubCubeSolid cells in SingleFaces mode, each with
    /// its own colour. The emitter's return values are ignored, and true comes back whenever the
    /// constructor has built the solids.
    /// </summary>
    protected override bool AcceptAll(Transform placement, Transform translation) {
        if (dodecahedronA != null && solid0 != null) {
            if (nature != Nature.SingleFaces) emitter(dodecahedronA, placement, colour0, translation);
            emitter(solid0, placement, colour1, translation);
            emitter(solid1, placement, colour2, translation);
            emitter(solid2, placement, colour3, translation);
            emitter(solid3, placement, colour4, translation);
            emitter(solid4, placement, colour5, translation);
            emitter(solid5, placement, colour6, translation);
            if (nature != Nature.SingleFaces) emitter(dodecahedronB, placement, colour7, translation);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Tests the translated envelope once per placement, and the first boundary it touches sends
    /// every solid to the emitter. For Intersect that emitter is an intersecting variant, which
    /// tests each solid again and drops those touching no boundary themselves. An envelope lying
    /// wholly inside a boundary touches none of its faces and emits nothing.
    /// </summary>
    protected override bool AcceptIntersecting(Transform placement, Transform translation) {
        if (dodecahedronA != null) {
            if (solid0 != null) {
                Brep br = envelope.DuplicateBrep();
                br.Transform(translation);
                for (int i = 0; i < validBrepCount; i++) {
                    {
                        Brep b2 = validBreps[i];
                        Curve[] intCurves = new Curve[0];
                        Point3d[] intInpts = new Point3d[0];
                        if (Intersection.BrepBrep(b2, br, tolerance, out intCurves, out intInpts)) {
                            if (intCurves.GetUpperBound(0) >= 0 || intInpts.GetUpperBound(0) >= 0) {
                                if (nature != Nature.SingleFaces) emitter(dodecahedronA, placement, colour0, translation);
                                emitter(solid0, placement, colour1, translation);
                                emitter(solid1, placement, colour2, translation);
                                emitter(solid2, placement, colour3, translation);
                                emitter(solid3, placement, colour4, translation);
                                emitter(solid4, placement, colour5, translation);
                                emitter(solid5, placement, colour6, translation);
                                if (nature != Nature.SingleFaces) emitter(dodecahedronB, placement, colour7, translation);
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Each solid's centre is tested on its own, so one grid position can emit some solids and not
    /// others; true is returned even when none is inside.
    /// </summary>
    protected override bool AcceptEnclosed(Transform placement, Transform translation) {
        if (dodecahedronA != null) {
            if (solid0 != null) {
                Point3d pt = new Point3d();
                if (nature != Nature.SingleFaces) {
                    pt = dodecahedronA.CenterPoint; pt.Transform(placement);
                    if (IsInsideAnyBrep(pt)) emitter(dodecahedronA, placement, colour0, translation);
                }
                pt = solid0.CenterPoint; pt.Transform(placement);
                if (IsInsideAnyBrep(pt)) emitter(solid0, placement, colour1, translation);
                pt = solid1.CenterPoint; pt.Transform(placement);
                if (IsInsideAnyBrep(pt)) emitter(solid1, placement, colour2, translation);
                pt = solid2.CenterPoint; pt.Transform(placement);
                if (IsInsideAnyBrep(pt)) emitter(solid2, placement, colour3, translation);
                pt = solid3.CenterPoint; pt.Transform(placement);
                if (IsInsideAnyBrep(pt)) emitter(solid3, placement, colour4, translation);
                pt = solid4.CenterPoint; pt.Transform(placement);
                if (IsInsideAnyBrep(pt)) emitter(solid4, placement, colour5, translation);
                pt = solid5.CenterPoint; pt.Transform(placement);
                if (IsInsideAnyBrep(pt)) emitter(solid5, placement, colour6, translation);
                if (nature != Nature.SingleFaces) {
                    pt = dodecahedronB.CenterPoint; pt.Transform(placement);
                    if (IsInsideAnyBrep(pt)) emitter(dodecahedronB, placement, colour7, translation);
                }
                return true;
            }
            return false;
        }
        return false;
    }
}
/// <summary>
/// Single-cell pattern with a ChamferedCubeBrep as template, so the base accept methods and
/// emitters handle it unchanged; its envelope is the template's bounding box.
/// </summary>
internal class BoxPattern : PatternBuilder {
    internal BoxPattern(double size, double tol) : base(size, tol) {
        template = new ChamferedCubeBrep(cellSize, tol);
        BoundingBox bb = template.ResultBrep.GetBoundingBox(true);
        envelope = bb.ToBrep();
    }
}
