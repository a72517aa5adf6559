/*
 * Fills a bounding box with copies of one polyhedral cell laid on a regular grid, which can be
 * skewed and reoriented. The static packPolys picks a pack for the requested pattern, and the
 * instance packPolys sets up two handlers. mUnitPack decides whether a grid position is kept:
 * always, when the cell's origin lies inside a given object, or when the cell touches one.
 * mAddPoly turns a kept cell into a Brep in mBreps or into welded edges in a StructureModel. The
 * grid walk calls mUnitPack once per position; wireframe edges are then copied into the caller's
 * line list and, when document adding is on, into the active Rhino document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino;
using ZenviNia.Structure;
using System.Drawing;
using Rhino.Collections;
using Rhino.DocObjects;
using ZenviNia.Structure.Elements;

namespace ZenviNia.Tools.PolyHedron.PolyPacking
{
    /// <summary>
    /// Subclasses supply the cell and the grid: dX, dY and dZ default to the size, and dXy and dYx
    /// start at zero, so the plain rectangular walk runs unless they are changed.
    /// </summary>
    internal class PolyPack
    {
        protected Polyhedra mPoly = null;
        protected double mSize = 1.0;
        protected Arrange mArr;
        /// <summary>
        /// Static, so it is shared by every pack; the static packPolys writes it on each call,
        /// including each recursive call for All.
        /// </summary>
        private static bool mDocumentAdd = true;
        protected Nature mNature;
        /// <summary>
        /// Grid steps along X, Y and Z; the constructor sets all three to the cell size.
        /// </summary>
        protected double dX = 1.0;
        protected double dY = 1.0;
        protected double dZ = 1.0;
        /// <summary>
        /// Skew offsets: dYx shifts every other Y row along X, and dXy moves each X column's Y
        /// start in the oriented walk; while both are zero, the rectangular loops run instead.
        /// </summary>
        protected double dXy = 0.0;
        protected double dYx = 0.0;
        protected double mTol = 1e-05;
        protected bool oX = false;
        protected bool oY = false;
        /// <summary>
        /// Count of non-null objects copied into mObjs; the containment and intersection tests loop
        /// only this far.
        /// </summary>
        protected int mLastObj = 0;
        protected List<Brep> mObjs;
        /// <summary>
        /// Placed cell Breps returned to the caller; the wireframe adders here leave it untouched.
        /// </summary>
        protected List<Brep> mBreps = new List<Brep>();
        /// <summary>
        /// Edges recorded by the wireframe adder, each kept once per node pair, and handed back
        /// through the lines argument.
        /// </summary>
        internal List<Line> mPerimCurves = new List<Line>();
        internal Brep mUnitBoundingBox = null;
        /// <summary>
        /// Node and element database that welds wireframe edges; it is created only for WireFrame
        /// nature, the only mode that reads it.
        /// </summary>
        private StructureModel sm;
        /// <summary>
        /// Adds one cell: xform places the result, intersectPos places the copy used for
        /// intersection tests, and an empty color means default attributes.
        /// </summary>
        internal delegate bool fAddPoly(Polyhedra poly, Transform xform, System.Drawing.Color color, Transform intersectPos);
        internal fUnitPack mUnitPack;
        internal fAddPoly mAddPoly;
       
        /// <summary>
        /// Handles one grid position and decides whether a cell goes there; it receives the
        /// placement transform and the unoriented grid translation.
        /// </summary>
        internal delegate bool fUnitPack(Transform xform, Transform intersectPos);
      
        /// <summary>
        /// Equal steps make the default grid cubic with spacing size; tol is used for node welding,
        /// containment and intersection.
        /// </summary>
        internal PolyPack(double size, double tol)
        {
            mSize = size;
            dX = mSize;
            dY = mSize;
            dZ = mSize;
            mTol = tol;
        }
        /// <summary>
        /// Hook run at the start of each pack; the base does nothing, and every handler reads
        /// mPoly, so a pack must have it set by the time the walk starts.
        /// </summary>
        protected virtual void initPolygons()
        { }
        /// <summary>
        /// Returns null for SphenoidHendecahedron. All returns every pattern's cells together.
        /// </summary>
        internal static List<Brep> packPolys(Polys polyType, Arrange arr, BoundingBox bbox, Nature nature, List<Brep> objs, double size, Transform orient, double tol, ref List<Line> lines, bool documentAdd)
        {
            PolyPack polypack =null;
            mDocumentAdd = documentAdd;

            switch (polyType)
            {
                // Original is the first pattern, the one the Type input defaults to (value 0).
                case Polys.Original:
                // Original falls through to the WeairePhelan pack, the only pack given the nature
                // in its constructor.
                case Polys.WeairePhelan:
                    polypack = new WeairePhelan(size, tol, nature);
                    break;
                case Polys.CantitruncatedCubic:
                    polypack = new CantitruncatedCubic(size, tol);
                    break;
                case Polys.CantitruncatedAltCubic:
                    polypack = new CantitruncatedAltCubic(size, tol);
                    break;
                case Polys.TruncatedAlternatedCubic:
                    polypack = new TruncatedAlternatedCubic(size, tol);
                    break;
                case Polys.BitruncatedCubic:
                    polypack = new BitruncatedCubic(size, tol);
                    break;
                // Octahedra and regular tetrahedra share one honeycomb: the tetrahedra are its gaps.
                case Polys.RegularTetrahedron:
                case Polys.RegularOctahedron:
                    polypack = new RegularOctohedronPack(size, tol);
                    break;
                case Polys.RegularOctahedronWireDiag:
                    polypack= new RegularOctohedronWireDiagPack(size, tol);
                    break;
                case Polys.BiSymmetricHendecahedron:
                    polypack= new BiSymmetricHendecahedronPack(size, tol);
                    break;
                case Polys.SphenoidHendecahedron:
		            return null;
                case Polys.RhombicDodecahemioctahedronA:
		            polypack= new RhombicDodecahemioctahedronPackA(size, tol);
                    break;
                case Polys.RhombicDodecahemioctahedronB:
		            polypack= new RhombicDodecahemioctahedronPackB(size, tol);
                    break;
                case Polys.CuboctahedronOctahedron:
                    polypack= new CuboctahedronOctahedron(size, tol);
                    break;
                case Polys.All:
                    List<Brep> all = new List<Brep>();
                    // Walks the enum from WeairePhelan up to, but not including,
                    // RegularTetrahedron, packing each into the same box and line list; a null
                    // result adds nothing.
                    for (Polys p = Polys.WeairePhelan; p < Polys.RegularTetrahedron; p++)
                        all.AddRange(packPolys(p, arr, bbox, nature, objs, size, orient, tol, ref lines, documentAdd) ?? new List<Brep>());
                    return all;
            }
            // The notice goes by the requested value, so Original and RegularTetrahedron print it
            // even though they build the same packs as WeairePhelan and RegularOctahedron.
            if (polyType != Polys.WeairePhelan && polyType != Polys.RegularOctahedron)
            {
                valleBex.printMessage("!!!!! Command under Construction.  Please Check results carefully and report any problems!\n");
                if (nature == Nature.SingleFaces)
                    valleBex.printMessage("!!!! Warning: Single Faces not developed for all polygon packing yet!!!\n");
            }
            return polypack.packPolys(bbox, nature, objs, orient, arr, ref lines);
        }
        /// <summary>
        /// Sets up the handlers for this arrangement and nature, walks the grid and returns mBreps;
        /// objs may be null or empty, and then every grid position is kept.
        /// </summary>
        protected List<Brep> packPolys(BoundingBox bbox, Nature nature, List<Brep> objs, Transform orient, Arrange arr, ref List<Line> lines)
        {
            mArr = arr;
            mNature = nature;
            initPolygons();            
            // Defaults for the no-object case: keep every position and add Breps; WireFrame
            // replaces the adder below.
            mAddPoly = (fAddPoly)addPolygonBrep;
            mUnitPack = unitPack;
            if (objs != null && objs.Count > 0)
            {
                int iCnt = objs.Count;
                mLastObj = 0;
                mObjs = new List<Brep>();
                for (int i = 0; i < iCnt; i++)
                {
                    // Nulls are skipped, so mLastObj counts only the kept objects; if all are
                    // null, Enclosing and Intersect keep no cells.
                    if (objs[i] != null)
                    {
                        mLastObj++;
                        // The objects are given in the packing's frame, where the intersect tests
                        // place cells by intersectPos; Enclosing tests points placed by orient,
                        // so for it a copy moved by orient is kept.
                        Brep obj = objs[i];
                        if (mArr == Arrange.Enclosing && orient.IsValid)
                        {
                            obj = obj.DuplicateBrep();
                            obj.Transform(orient);
                        }
                        mObjs.Add(obj);
                    }
                }
                // Any other arrangement keeps the default unitPack, which places every position
                // even when objects are given.
                if (mArr == Arrange.Enclosing)
                    mUnitPack = unitPackEnclose;
                else if (mArr == Arrange.Intersect)
                    mUnitPack = unitPackIntersect;
                if (mNature == Nature.WireFrame)
                {
                    // A new model for each pack, so edges are welded only against this pack's own
                    // cells.
                    sm = new StructureModel(mTol);
                    sm.mDatabase.setTrees(mTol);
                    if (mArr == Arrange.Intersect)
                        mAddPoly = addPolygonWireFrameIntersect;
                    else
                        mAddPoly = addPolygonWireFrame;
                }
                else
                {
                    if (mArr == Arrange.Intersect)
                        mAddPoly = addPolygonBrepIntersect;
                    else
                        mAddPoly = addPolygonBrep;
                }
            }
            else
            {
                // Without objects there is nothing to test against, so every position is packed,
                // as welded edges here or as Breps by default.
                if (mNature == Nature.WireFrame)
                {
                    sm = new StructureModel(mTol);
                    sm.mDatabase.setTrees(mTol);
                    mAddPoly = addPolygonWireFrame;
                }
            }
            // The prompt is swapped only for the walk and restored before returning.
            string sPrompt=RhinoApp.CommandPrompt;
            RhinoApp.CommandPrompt="Computing Packing....";
            
            // Limits lie half a step past the box maximum, and starts are the box minimum floored
            // to a multiple of the step and then moved back half a step. For example, with dX = 2,
            // Min.X = 3.5 and Max.X = 7, the start is floor(1.75) * 2 - 1 = 1 and the limit is 8,
            // so X takes 1, 3, 5 and 7.
            double x = bbox.Max.X + dX / 2.0;
            double y = bbox.Max.Y + dY / 2.0;
            double z = bbox.Max.Z + dZ / 2.0;
            Point3d pt0 = bbox.Min;
            double dLoopX = (Math.Floor(pt0.X / dX) * dX)-dX/2;
            double dbLoopY = (Math.Floor(pt0.Y / dY) * dY)-dY/2;
            double dbLoopZ = (Math.Floor(pt0.Z / dZ) * dZ)-dZ/2;
            // dbLoopX0 keeps each column's unskewed X so the zig-zag drift is dropped when the
            // next column starts; dbLoopY0 is the Y start, and only the oriented skew moves it.
            double dbLoopX0 = dLoopX;
            double dbLoopY0 = dbLoopY;
            Transform unit = Transform.Unset;
            double dbX = dLoopX;
            double dbY, dbZ;
            if ((dYx != 0.0) || (dXy != 0.0))
            {
                // An invalid orient, such as Transform.Unset, means the grid is used as it is, and
                // the same translation serves for placing and for testing.
                if (!orient.IsValid)
                {
                    while (dbX <= x)
                    {
                        dbY = dbLoopY0;
                        bool oTemp = false;
                        while (dbY <= y)
                        {
                            dbZ = dbLoopZ;
                            while (dbZ <= z)
                            {
                                // Only positions strictly past the starting X and Y are used: the
                                // first Y row is always skipped, and in the first column so is
                                // every row that dYx does not push above the start.
                                if (dbX > dLoopX && dbY > dbLoopY)
                                {
                                    unit = Transform.Translation(dbX, dbY,  dbZ);
                                    mUnitPack(unit, unit);
                                }
                                dbZ += dZ;
                            }
                            dbY += dY;
                            // Rows alternate between the column's X and X + dYx: with dYx = 0.5
                            // and a column at 1, the rows sit at 1, 1.5, 1, 1.5 and so on.
                            if (oTemp)
                            {
                                oTemp = false;
                                dbX -= dYx;
                            }
                            else
                            {
                                oTemp = true;
                                dbX += dYx;
                            }
                        }
                        // The next column restarts from the unskewed X, discarding the last row's
                        // offset.
                        dbLoopX0 += dX;
                        dbX = dbLoopX0;
                    }
                }
                else
                {
                    while (dbX <= x)
                    {
                        dbY = dbLoopY0;
                        bool oTemp = false;
                        while (dbY <= y)
                        {
                            dbZ = dbLoopZ;
                            while (dbZ <= z)
                            {
                                if (dbX > dLoopX && dbY > dbLoopY)
                                {
                                    unit = Transform.Translation(dbX, dbY, dbZ);
                                    // Placement applies orient after the grid translation, while
                                    // the plain translation is passed on for the intersect tests
                                    // against the unmoved objects.
                                    mUnitPack(orient * unit, unit);
                                }
                                dbZ += dZ;
                            }
                            dbY += dY;
                            // Zig-zags by dYx as in the unoriented loops above.
                            if (oTemp)
                            {
                                oTemp = false;
                                dbX -= dYx;
                            }
                            else
                            {
                                oTemp = true;
                                dbX += dYx;
                            }
                        }
                        dbLoopX0 += dX;
                        dbX = dbLoopX0;
                        // In the oriented skew, Y starts drift by dXy on each X column.
                        dbLoopY0 += dXy;
                    }
                }
            }
            else
            {
                if (!orient.IsValid)
                {
                    // Rectangular walk: every position from the starts up to the limits is passed
                    // on, with no row or column skipped.
                    while (dbX <= x)
                    {
                        dbY = dbLoopY;
                        while (dbY <= y)
                        {
                            dbZ = dbLoopZ;
                            while (dbZ <= z)
                            {
                                unit = Transform.Translation(dbX, dbY, dbZ);
                                mUnitPack(unit, unit);
                                dbZ += dZ;
                            }
                            dbY += dY;
                        }
                        dbX += dX;
                    }
                }
                else
                {
                    while (dbX <= x)
                    {
                        // dbLoopY0 equals dbLoopY here, since no skew changes it.
                        dbY = dbLoopY0;
                        while (dbY <= y)
                        {
                            dbZ = dbLoopZ;
                            while (dbZ <= z)
                            {
                                unit = Transform.Translation(dbX, dbY, dbZ);
                                mUnitPack(orient * unit, unit);
                                dbZ += dZ;
                            }
                            dbY += dY;
                        }
                        dbX += dX;
                    }
                }
            }
            // Edges reach the caller's list in the order they were recorded; with document adding
            // on, each also becomes a LineCurve in the active document.
            if (mNature == Nature.WireFrame)
            {
                if (mDocumentAdd)
                {
                    RhinoDoc doc = RhinoDoc.ActiveDoc;
                    for (int i = 0; i < mPerimCurves.Count; i++)
                    {
                        lines.Add(mPerimCurves[i]);
                        doc.Objects.AddCurve(new LineCurve(mPerimCurves[i]));
                    }
                }
                else
                {
                    for (int i = 0; i < mPerimCurves.Count; i++)
                        lines.Add(mPerimCurves[i]);
                }
            }
            RhinoApp.CommandPrompt = sPrompt;
            // In WireFrame mode the adders here add no Breps, so the edges come back only through
            // lines.
            return mBreps;
        }
        protected virtual bool unitPackIntersect(Transform xform, Transform intersectPos)
        {
            // Same as unitPack; whether the cell touches an object is decided inside mAddPoly, and
            // an empty Color means default attributes.
            return mAddPoly(mPoly, xform, new System.Drawing.Color(), intersectPos);
        }
        protected virtual bool unitPack(Transform xform, Transform intersectPos)
        {
            return mAddPoly(mPoly, xform, new System.Drawing.Color(), intersectPos);
        }
        /// <summary>
        /// Keeps a position only when the cell's mOrig, moved by xform, lies inside one of the
        /// objects or within mTol of its surface; no other point of the cell is checked.
        /// </summary>
        protected virtual bool unitPackEnclose(Transform xform, Transform intersectPos)
        {
            Point3d pt = mPoly.mOrig;
            pt.Transform(xform);
            if (checkPointEnclosed(pt))
                return mAddPoly(mPoly, xform, new System.Drawing.Color(), intersectPos);
            return false;
        }
        protected bool checkPointEnclosed(Point3d pt)
        {
            // Stops at the first object that holds the point; when mLastObj is zero, the result is
            // false.
            for (int i = 0; i < mLastObj; i++)
            {
                if (mObjs[i].IsPointInside(pt, mTol, false))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Ignores intersectPos and returns true; each call transforms a fresh duplicate, so
        /// mPoly.mPoly is not moved here.
        /// </summary>
        protected bool addPolygonBrep(Polyhedra polygon, Transform xform, Color color, Transform intersectPos)
        {
            Brep brep = polygon.mPoly.DuplicateBrep();
            brep.Transform(xform);
            mBreps.Add(brep);
            if (mDocumentAdd)
            {
                ObjectAttributes attr = RhinoDoc.ActiveDoc.CreateDefaultAttributes();
                // new Color() is empty, so cells from the unitPack handlers take the document's
                // default colour.
                if (!color.IsEmpty)
                {
                    attr.ColorSource = ObjectColorSource.ColorFromObject;
                    attr.ObjectColor = color;
                }
                Guid guid=RhinoDoc.ActiveDoc.Objects.AddBrep(brep, attr);
            }
            return true;
        }
        /// <summary>
        /// Tests a copy moved by intersectPos but places the kept cell with xform. The cell is kept
        /// on the first object whose surfaces it crosses or touches; a cell wholly inside an object
        /// without touching its boundary yields no curves or points and is skipped.
        /// </summary>
        protected bool addPolygonBrepIntersect(Polyhedra polygon, Transform xform, Color color, Transform intersectPos)
        {
            Brep brep = polygon.mPoly.DuplicateBrep();
            brep.Transform(intersectPos);
            for (int i = 0; i < mLastObj; i++)
            {
                Brep objBrep = mObjs[i];
                Curve[] ptCurves;
                Point3d[] pts;
                // A false result moves on to the next object rather than rejecting the cell.
                bool b = Rhino.Geometry.Intersect.Intersection.BrepBrep(objBrep, brep, mTol, out ptCurves, out pts);
                if (b)
                {
                    // GetUpperBound(0) below zero means an empty array: with no curves, touching
                    // points alone are enough.
                    if (ptCurves.GetUpperBound(0) < 0)
                    {
                        if (pts.GetUpperBound(0) >= 0)
                            return addPolygonBrep(polygon, xform, color, intersectPos);
                    }
                    else
                    {
                        return addPolygonBrep(polygon, xform, color, intersectPos);
                    }
                }
            }
            return false;
        }
        protected bool addPolygonWireFrame(Polyhedra poly, Transform xform, Color color, Transform intersectPos)
        {
            // iID0 and iID1 start at 1 for each cell and are passed to the id lookups and updated
            // from them as the edges are processed.
            int iID0 = 1;
            int iID1 = 1;
            bool bParallel;
            for (int i = 0; i < poly.mPerimLines.Count; i++)
            {
                // The end points are copied, so transforming the line leaves the cell's own
                // perimeter lines in place.
                Line l = new Line(new Point3d(poly.mPerimLines[i].From), new Point3d(poly.mPerimLines[i].To));
                l.Transform(xform);
                Point3d pt0 = l.From;
                Point3d pt1 = l.To;
                StructNode node0 = sm.mDatabase.findOrCreateNode(pt0, ref iID1, out bParallel);
                StructNode node1 = sm.mDatabase.findOrCreateNode(pt1, ref iID1, out bParallel);
                // An edge is recorded only when isConnectedTo finds no element between the two
                // nodes, so an edge shared by neighbouring cells whose ends resolve to the same
                // nodes is kept once.
                if (node0.isConnectedTo(node1.mID) == null)
                {
                    mPerimCurves.Add(l);
                    StructElem elem = new StructElem(sm.mDatabase.mArrElements.nextBlank(iID0), StructElem.eLineDist.Chord, node0.mID, node1.mID);
                    iID0 = elem.mID;
                    sm.mDatabase.addElement(elem);
                }
            }
            return true;
        }
        /// <summary>
        /// Uses the same contact rule as addPolygonBrepIntersect, checked by array lengths, and
        /// then adds the cell's edges placed by xform.
        /// </summary>
        protected bool addPolygonWireFrameIntersect(Polyhedra polygon, Transform xform, Color color, Transform intersectPos)
        {
            Brep brep = polygon.mPoly.DuplicateBrep();
            brep.Transform(intersectPos);
            for (int i = 0; i < mLastObj; i++)
            {
                Brep objBrep = mObjs[i];
                Curve[] ptCurves;
                Point3d[] pts;
                bool b = Rhino.Geometry.Intersect.Intersection.BrepBrep(objBrep, brep, mTol, out ptCurves, out pts);
                if (b)
                {
                    if ((ptCurves.Length != 0) || (pts.Length != 0))
                        return addPolygonWireFrame(polygon, xform, color, intersectPos);
                }
            }
            return false;
        }
    }
}
