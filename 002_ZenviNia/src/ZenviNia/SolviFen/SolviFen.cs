/*
 * Keeps the unit-scale state for the Rhino model and provides helpers for meshing, layers, lofting
 * and sweeping. setScales fills the four public static scale fields from the document's unit
 * system; until it runs, they hold the identity transform and 1.0, and every caller shares them.
 * Brep meshing can weld vertices through an octree or simply append the per-face meshes. The layer
 * helpers find or create layers, colour whole layer subtrees by recursion, and test whether two
 * objects' layers share a tree. The loft and sweep helpers wrap RhinoCommon calls and add seam
 * alignment, capping and retry paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Collections;

namespace ZenviNia.SolviFen
{
    public static class SolviFen
    {
        /// <summary>
        /// Scales about the world origin by mScaleFromCAD and is rebuilt on each successful
        /// setScales call; its partner below applies the reciprocal.
        /// </summary>
        public static Transform mXformFromCAD = Transform.Identity;
        public static Transform mXformToCAD = Transform.Identity;
        /// <summary>
        /// Reciprocal pair of factors: for a millimetre model, mScaleFromCAD becomes 0.001 (model
        /// units to metres) and mScaleToCAD becomes 1000.
        /// </summary>
        public static double mScaleToCAD = 1.0;
        public static double mScaleFromCAD = 1.0;
        // Definition names given to double angle and double channel sections, which are not parsed back.
        internal const string DOUBLE_ANGLE = nameof(DOUBLE_ANGLE), DOUBLE_CHANNEL = nameof(DOUBLE_CHANNEL);

        /// <summary>
        /// Maps the active document's model units to Units.Length; metres, any other unit system,
        /// and having no active document all give Metre.
        /// </summary>
        public static Units.Length ActiveUnits
        { 
            get
            { 
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                if (doc != null)
                {
                    UnitSystem us = doc.ModelUnitSystem;
                    if (us == UnitSystem.Millimeters)
                        return Units.Length.Millimetre;
                    else if (us == UnitSystem.Centimeters)
                        return Units.Length.Centimetre;
                    else if (us == UnitSystem.Inches)
                        return Units.Length.inch;
                    else if (us == UnitSystem.Feet)
                        return Units.Length.Foot;
                }
                return Units.Length.Metre;
            } 
        }
        /// <summary>
        /// Returns false for a null document without touching the scale fields; otherwise the
        /// result comes from the unit-system overload.
        /// </summary>
        public static bool setScales(RhinoDoc doc)
        {
            if (doc == null)
                return false;
            return setScales(doc.ModelUnitSystem);
        }
        public static bool setScales(UnitSystem unitSystem)
        {
            try
            {
                // Custom units have no known factor to metres, so model units are treated as
                // metres.
                if (unitSystem == UnitSystem.CustomUnits)
                    mScaleFromCAD = 1;
                else
                    mScaleFromCAD = RhinoMath.UnitScale(unitSystem, UnitSystem.Meters);
                // Set after mScaleFromCAD so the two factors stay reciprocal, and both transforms
                // below are built from them.
                mScaleToCAD = 1 / mScaleFromCAD;

                mXformFromCAD = Transform.Scale(Point3d.Origin, mScaleFromCAD);
                mXformToCAD = Transform.Scale(Point3d.Origin, mScaleToCAD);
                return true;
            }
            catch (Exception)
            {
                // Any exception from the conversion is reported only as a false return.
                return false;
            }
        }
        internal static double GetScaleFromCAD()
        {
            return mScaleFromCAD;
        }
        
        /// <summary>
        /// Gathers the brep's naked edges, joins them into loops, and returns the loop with the
        /// largest bounding-box diagonal first, followed by the others in join order; returns null
        /// when the join yields no curves. Reads the active document's tolerance, so an active
        /// document is required.
        /// </summary>
        public static List<Curve> duplicateBrepBorders(Brep brep)
        {
            List<Curve> crvs = new List<Curve>();
            for (int i = 0; i < brep.Edges.Count; i++)
            {
                BrepEdge edge = brep.Edges[i];
                // An edge with exactly one trim belongs to a single face, so it lies on the open
                // boundary; interior edges shared by two faces are skipped.
                if (edge.TrimCount == 1)
                    crvs.Add(edge.DuplicateCurve());
            }

            // The 1e-5 floor keeps joining possible when the document tolerance is zero or very
            // small.
            double joinTol = Math.Max(1e-5, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            Curve[] joined = Curve.JoinCurves(crvs, joinTol);
            if (joined == null || joined.Length == 0)
                return null;

            //use the biggest extents
            BoundingBox bbox = joined[0].GetBoundingBox(false);
            int maxExtIndex = 0;
            int lastIndex = joined.GetUpperBound(0);
            double maxExt = bbox.Max.DistanceTo(bbox.Min);
            for (int i = 1; i <= lastIndex; ++i)
            {
                // Each later curve is measured across its own box, so the pick favours the
                // largest diagonal.
                BoundingBox curBox = joined[i].GetBoundingBox(false);
                double newExt = curBox.Max.DistanceTo(curBox.Min);
                // The strict comparison means ties keep the earlier curve, so with equal diagonals
                // the first joined curve stays in front.
                if (newExt > maxExt)
                {
                    maxExt = newExt;
                    maxExtIndex = i;
                }
            }
            // Example: diagonals of 3, 10 and 4 give the order joined[1], joined[0], joined[2].
            List<Curve> outerBounds = new List<Curve>();
            outerBounds.Add(joined[maxExtIndex]);
            for(int i = 0; i <= lastIndex; i++)
            {
                if (i != maxExtIndex)
                    outerBounds.Add(joined[i]);
            }
            return outerBounds;
        }
        /// <summary>
        /// Starts from the Minimal preset on each read and sets a fixed grid-based setup: aspect
        /// ratio 5, 16 to 400 grid cells, and a 20 degree grid angle. The zero values turn off
        /// minimum tolerance, relative tolerance and maximum edge length.
        /// </summary>
        public static MeshingParameters MeshingParameters
        {
            get
            {
                MeshingParameters mp = MeshingParameters.Minimal;
                mp.JaggedSeams = false;
                mp.SimplePlanes = true;
                mp.RefineGrid = true;
                mp.GridAspectRatio = 5;
                mp.GridMinCount = 16;
                mp.GridMaxCount = 400;
                // 20 degrees in radians, about 0.349.
                mp.GridAngle = 20.0 * Math.PI / 180;
                mp.MinimumTolerance = 0;
                mp.RelativeTolerance = 0;
                mp.MaximumEdgeLength = 0;
                mp.ComputeCurvature = false;
                mp.GridAmplification = 1.0;
                return mp;
            }
        }
        /// <summary>
        /// Meshes the brep and welds coincident vertices within the parameters' tolerance; returns
        /// null when meshing produces nothing. Both branches mesh and weld the same way; they
        /// differ only in the edge-length adjustment.
        /// </summary>
        public static Mesh BrepToMesh(Brep b, MeshingParameters meshingParameters)
        {
            if(meshingParameters.MinimumEdgeLength < meshingParameters.Tolerance)
            {
                // Writes into the caller's parameters object: with tolerance 0.01 and a minimum
                // edge length of 0, the minimum edge length becomes 0.05.
                meshingParameters.MinimumEdgeLength = 5 * meshingParameters.Tolerance;
                Mesh[] meshs = Mesh.CreateFromBrep(b, meshingParameters);
                if (meshs == null || meshs.Length == 0)
                    return null;
                return combineVertices(meshs, meshingParameters.Tolerance);
            }
            else
            {
                Mesh[] meshs = Mesh.CreateFromBrep(b, meshingParameters);
                if (meshs == null || meshs.Length == 0)
                    return null;
                return combineVertices(meshs, meshingParameters.Tolerance);
            }
        }
        /// <summary>
        /// Merges all meshes into one new mesh, sharing any vertex that the octree finds within tol
        /// of one already added. Faces are then re-indexed, and faces that collapse are reduced or
        /// dropped.
        /// </summary>
        private static Mesh combineVertices(Mesh[] meshs, double tol)
        {
            Mesh combined = new Mesh();
            BoundingBox bounds = BoundingBox.Empty;
            foreach (Mesh m1 in meshs)
                bounds.Union(m1.GetBoundingBox(false));
            // The octree spans the union of all mesh boxes, so every vertex queried lies inside
            // its bounds.
            ZenviNia.Geometry.NodeOctree tree = new ZenviNia.Geometry.NodeOctree(tol, bounds);
            // Next free vertex index in the combined mesh; it runs across all meshes, so a vertex
            // from a later mesh can reuse an earlier mesh's vertex.
            int index = 0;
            foreach (Mesh m in meshs)
            {
                Point3d[] pts = m.Vertices.ToPoint3dArray();
                // Maps each local vertex index of the current mesh, in order, to its index in the
                // combined mesh; faces are translated through it.
                List<int> allIndexes = new List<int>();
                foreach (Point3d p3d in pts)
                {
                    ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation> closest = tree.FindPoint(p3d);
                    // With no nearby node the point becomes a new combined vertex and is
                    // registered in the tree under its new index; otherwise the stored index is
                    // reused.
                    if (closest == null)
                    {
                        allIndexes.Add(index);
                        combined.Vertices.Add(p3d);
                        ZenviNia.Geometry.PointLocation nld = new ZenviNia.Geometry.PointLocation(p3d);
                        tree.AddNode(new ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation>(index++, nld));
                    }
                    else
                        allIndexes.Add(closest.Item);
                }

                foreach (MeshFace mf in m.Faces)
                {
                    int Aindex = allIndexes[mf.A];
                    int Bindex = allIndexes[mf.B];
                    int Cindex = allIndexes[mf.C];
                    if (mf.IsQuad)
                    {
                        int Dindex = allIndexes[mf.D];
                        // A quad whose fourth corner is distinct is kept when A and B differ and B
                        // and C differ. If A equals B it becomes triangle A,C,D, and if B equals C
                        // it becomes A,B,D. For example, mapped corners (5,5,7,9) give triangle
                        // (5,7,9).
                        if (Dindex != Aindex && Dindex != Bindex && Dindex != Cindex)
                        {
                            if (Aindex == Bindex)
                            {
                                Bindex = Cindex;
                                Cindex = Dindex;
                            }
                            else if (Bindex == Cindex)
                                Cindex = Dindex;
                            else
                            {
                                combined.Faces.AddFace(Aindex, Bindex, Cindex, Dindex);
                                continue;
                            }
                        }
                    }
                    // Reached by triangles and by quads whose fourth corner repeats another; such
                    // a quad is tested as triangle A,B,C. The face is added only if all three
                    // indices differ, otherwise it is dropped.
                    if (Aindex != Bindex && Bindex != Cindex && Cindex != Aindex)
                        combined.Faces.AddFace(Aindex, Bindex, Cindex);
                }
            }
            return combined;
        }
        /// <summary>
        /// Meshes with zero tolerance and zero grid counts, using the given aspect ratio and
        /// minimum edge length, then appends every face mesh into the first one. No vertices are
        /// welded, so shared edges keep duplicate vertices; returns null when meshing yields
        /// nothing.
        /// </summary>
        public static Mesh BrepToMesh(Brep b, double ratio, double minEdgeLen)
        {
            MeshingParameters mp = MeshingParameters.Minimal;
            mp.GridAngle = 0;
            mp.GridAspectRatio = ratio;
            mp.GridMaxCount = 0;
            mp.GridMinCount = 0;
            mp.JaggedSeams = false;
            mp.MaximumEdgeLength = 0;
            mp.MinimumEdgeLength = minEdgeLen;
            mp.MinimumTolerance = 0;
            mp.RefineGrid = false;
            mp.SimplePlanes = true;
            mp.Tolerance = 0;
            mp.ComputeCurvature = false;
            mp.GridAmplification = 1.0;
            Mesh[] meshs = Mesh.CreateFromBrep(b, mp);
            if (meshs == null || meshs.Length == 0)
                return null;
            // GetUpperBound(0) + 1 is the array length.
            int count = meshs.GetUpperBound(0) + 1;
            Mesh[] meshs2 = meshs;

            Mesh mesh = meshs2[0];
            int mi = 1;
            while (mi < count)
            {
                mesh.Append(meshs2[mi]);
                mi++;
            }
            return mesh;
        }
        public static Layer findLayer(RhinoDoc doc, string name, Layer container, bool createLayer)
        {
            // Color.Empty makes a newly created layer take the application's default layer colour.
            return findLayer(doc, name, container, createLayer, Color.Empty);
        }
        /// <summary>
        /// Compares the trimmed name case-insensitively against the container's direct children
        /// only. A null container skips the search, so only creation can return a layer. Returns
        /// null when nothing matches and createLayer is false.
        /// </summary>
        public static Layer findLayer(RhinoDoc doc, string name, Layer container, bool createLayer, Color color)
        {
            string testName = name.Trim();
            if (container != null)
            {
                Layer[] children = container.GetChildren();
                if (children != null && children.Length > 0)
                {
                    foreach (Layer layer in children)
                    {
                        if (String.Compare(testName, layer.Name, true) == 0)
                            return layer;
                    }
                }
            }
            if (createLayer)
                return CreateLayer(doc, testName, container, color);
            return null;
        }
        /// <summary>
        /// Recolours every descendant of parent. Direct children are sorted by name and spread
        /// evenly over [lo, lo + diff], either as contour colours or as greys. A child that has its
        /// own children passes its slice down by recursion. Example: lo 0, diff 1 and three
        /// children give values 0, 1/3 and 2/3, and the second child's subtree gets the range 1/3
        /// to 2/3. Returns false only for a null parent.
        /// </summary>
        public static bool contourSubLayers(RhinoDoc doc, Layer parent, bool color, double lo, double diff)
        {
            if (parent == null)
                return false;
            LayerList children = new LayerList();
            Guid parentId = parent.Id;
            // Direct children are found by scanning the whole layer table for a matching
            // ParentLayerId, skipping invalid entries.
            for (int i = 0; i < doc.Layers.Count; i++)
            {
                Layer child = doc.Layers[i];
                if (child != null)
                    if (child.ParentLayerId == parentId && child.IsValid)
                        children.Add(child);
            }
            children.SortByName();
            if (color)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    Layer child = children[i];
                    child.Color = valleBex.contourColour(lo + diff * i / children.Count);
                    // Writes the changed colour back into the document's layer table.
                    doc.Layers.Modify(child, child.LayerIndex, true);
                    bool hasChildren = false;
                    // A second full scan of the table checks whether this child has any valid
                    // child of its own before recursing.
                    for (int j = 0; j < doc.Layers.Count; j++)
                    {
                        Layer ch2 = doc.Layers[j];
                        if (ch2 != null)
                            if (ch2.ParentLayerId == child.Id && ch2.IsValid)
                            {
                                hasChildren = true;
                                break;
                            }
                    }
                    if (hasChildren)
                    {
                        double newLo = lo + (diff * i) / children.Count;
                        double newHi = lo + (diff * (i + 1.0)) / children.Count;
                        contourSubLayers(doc, child, color, newLo, newHi - newLo);
                    }
                }
            }
            else
            {
                for (int i = 0; i < children.Count; i++)
                {
                    Layer child = children[i];
                    // Grey value 0.3 + 0.7 * (lo + diff * (i+1)/(n+2)); with lo 0, diff 1 and n =
                    // 2 the children get 0.475 and 0.65, so neither end of the range is used.
                    child.Color = valleBex.contourGrey(0.3 + 0.7 * (lo + diff * ((i + 1.0) / (children.Count + 2.0))));
                    doc.Layers.Modify(child, child.LayerIndex, true);
                    bool hasChildren = false;
                    for (int j = 0; j < doc.Layers.Count; j++)
                    {
                        Layer ch2 = doc.Layers[j];
                        if (ch2 != null)
                            if (ch2.ParentLayerId == child.Id && ch2.IsValid)
                            {
                                hasChildren = true;
                                break;
                            }
                    }
                    if (hasChildren)
                    {
                        double newLo = lo + (diff * i) / children.Count;
                        double newHi = lo + (diff * (i + 1.0)) / children.Count;
                        contourSubLayers(doc, child, color, newLo, newHi - newLo);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Searches the layer tree outward from obj2's layer for obj1's layer, down through
        /// children and up through parents. Climbing to a top-level layer and descending again
        /// reaches every layer in that tree, so the result is true when both layers sit under the
        /// same top-level layer, or are the same layer. Uses obj1's document for both objects.
        /// </summary>
        public static bool CommonParent(RhinoObject obj1, RhinoObject obj2)
        {
            RhinoDoc doc = obj1.Document;
            return CommonParent(doc, doc.Layers[obj2.Attributes.LayerIndex], -1, obj1.Attributes.LayerIndex);
        }
        /// <summary>
        /// noLook holds the index of the layer the walk just came from, so neither the child loop
        /// nor the parent step goes straight back. A child is searched with its parent as noLook
        /// and cannot climb back, and a parent is searched with the child as noLook and skips that
        /// branch.
        /// </summary>
        private static bool CommonParent(RhinoDoc doc, Layer layer, int noLook, int test)
        {
            if (layer.LayerIndex == test)
                return true;
            Layer[] children = layer.GetChildren();
            if(children != null && children.Length != 0)
            {
                foreach (Layer child in children)
                {
                   if(child.LayerIndex != noLook && CommonParent(doc, child, layer.LayerIndex, test))
                        return true;
                }
            }
            Guid parent = layer.ParentLayerId;
            if (parent != Guid.Empty)
            {
                // Deleted layers are ignored; a negative index means the parent was not found, so
                // the upward step is skipped.
                int parentindex = doc.Layers.Find(parent, true);
                if (parentindex >= 0 && parentindex != noLook)
                {
                    if (CommonParent(doc, doc.Layers[parentindex], layer.LayerIndex, test))
                        return true;
                }
            }
            return false;
        }
        public static Layer CreateLayer(RhinoDoc doc, string name, Layer parent, Color col)
        {
            // Defaults to a visible layer.
            return CreateLayer(doc, name, parent, col, true, Guid.Empty);
        }
        public static Layer CreateLayer(RhinoDoc doc, string name, Layer parent, Color col, bool visible)
        {
            return CreateLayer(doc, name, parent, col, visible, Guid.Empty);
        }

        /// <summary>
        /// Returns an existing layer or adds a new one, then applies colour and visibility.
        /// Delimiters are stripped from the name, so it cannot be read as a nested path. With no
        /// parent, the name is looked up as a full path and a match is reused. With a parent, a
        /// non-deleted child of the same name (ignoring case) is reused. The last parameter is
        /// never read; Guid.Empty is passed on, so layer Ids are not replaced.
        /// </summary>
        public static Layer CreateLayer(RhinoDoc doc, string layerName, Layer parent, Color col, bool visible, Guid unusedGuid)
        {
            Layer createdLayer = null;
            string testLayerName = layerName.Trim().Replace(valleBex.pathDelimiter, "").Replace(valleBex.Delimiter, "");
            if (parent == null)
            {
                int index = doc.Layers.FindByFullPath(testLayerName, -1);
                if (index > -1)
                    createdLayer = doc.Layers[index];
            }
            else
            {
                Layer[] children = parent.GetChildren();
                if (children != null && children.Length > 0)
                {
                    foreach (Layer child in children)
                    {
                        if (!child.IsDeleted && String.Compare(child.Name, testLayerName, true) == 0)
                        {
                            // A matched child keeps its own name; only its colour and visibility
                            // are updated.
                            assignLayerParameters(child, col, visible, Guid.Empty);
                            return child;
                        }
                    }
                }
            }
            if (createdLayer == null)
            {
                if (parent == null)
                {
                    int layerIndex = doc.Layers.Add(testLayerName, col);
                    createdLayer = doc.Layers[layerIndex];
                    assignLayerParameters(createdLayer, testLayerName, col, visible, Guid.Empty);
                }
                else
                {
                    // A child layer needs its own Id and ParentLayerId before Add, so that the
                    // table places it under parent; the layer is then re-read from the table by
                    // index before its settings are applied.
                    Layer layer = new Layer();
                    layer.Id = Guid.NewGuid();
                    layer.Name = testLayerName;
                    layer.ParentLayerId = parent.Id;
                    createdLayer = layer;
                    int index = doc.Layers.Add(createdLayer);
                    createdLayer = doc.Layers[index];
                    assignLayerParameters(createdLayer, testLayerName, col, visible, Guid.Empty);
                }
            }
            else
                assignLayerParameters(createdLayer, testLayerName, col, visible, Guid.Empty);
            return createdLayer;
        }
        /// <summary>
        /// Renames only when the stored name differs, replacing delimiter-like characters with "~".
        /// An exception from setting the name is swallowed, so colour and visibility are still
        /// applied.
        /// </summary>
        private static void assignLayerParameters(Layer layer, string name, Color col, bool visible, Guid guid)
        {
            if (String.Compare(layer.Name, name) != 0)
            {
                try
                {
                    layer.Name = name.Replace(valleBex.pathDelimiter, "~").Replace(valleBex.pathReplacer, "~").Replace(valleBex.Ast, "~").Replace(valleBex.BackSlash, "~");
                }
                catch (Exception) { }
            }
            assignLayerParameters(layer, col, visible, guid);
        }
        private static void assignLayerParameters(Layer layer, Color col, bool visible, Guid guid)
        {
            // Color.Empty selects the application's default layer colour.
            layer.Color = col.IsEmpty ? Rhino.ApplicationSettings.AppearanceSettings.DefaultLayerColor : col;
            layer.IsVisible = visible;
            // Guid.Empty leaves the layer's Id unchanged; every call in this class passes
            // Guid.Empty.
            if (guid != Guid.Empty)
                layer.Id = guid;
        }
        /// <summary>
        /// Returns at once, so debug text passed here is discarded.
        /// </summary>
        public static void printDebug(string str)
        {
            return;
        }
        /// <summary>
        /// Writes to the Rhino command line with no newline added.
        /// </summary>
        public static void printMessage(string msg)
        {
            RhinoApp.Write(msg);
        }
        /// <summary>
        /// Makes a tight, open loft through the curves. A single result is returned as is, and
        /// several pieces are merged into one brep with tol. Returns null when lofting fails.
        /// </summary>
        internal static Brep LoftCurvesToBrep(List<Curve> crvs, double tol)
        {
            Brep[] breps = Brep.CreateFromLoft(crvs, Point3d.Unset, Point3d.Unset, LoftType.Tight, false);
            if (breps == null)
                return null;
            if (breps.Length == 1)
                return breps[0];
            return Brep.MergeBreps(breps, tol);
        }
        /// <summary>
        /// Adds a block definition named name, with its base point at the world origin, holding the
        /// object's geometry on the given layer, and then deletes the original object; no instance
        /// reference is inserted. If the definition cannot be added, null is returned and the
        /// object is kept.
        /// </summary>
        internal static InstanceDefinition ReplaceObjectWithInstance(RhinoDoc doc, RhinoObject ro, string name, int layerindex)
        {
            ObjectAttributes oa = doc.CreateDefaultAttributes();
            oa.LayerIndex = layerindex;
            int ii = doc.InstanceDefinitions.Add(name, "", Point3d.Origin, ro.Geometry, oa);
            if (ii < 0)
                return null;
            doc.Objects.Delete(ro.Id, true);
            return doc.InstanceDefinitions[ii];
        }
        /// <summary>
        /// Sweeps one profile along pathCurve; a closed path gives a closed sweep, and the
        /// road-like up direction is set only when the vector is valid. Takes the first brep, caps
        /// it when asked and the path is open, and falls back to the uncapped brep when capping
        /// returns null. Returns null for a null path or a failed sweep.
        /// </summary>
        internal static Brep SweepSingleRail(Curve pathCurve, Curve baseCurve, bool capOpenEnds, Vector3d roadlikeUpDirection, double tolerance, double angleTolerance)
        {
            if (pathCurve == null)
                return null;
            {
                SweepOneRail sweep = new SweepOneRail();
                sweep.ClosedSweep = pathCurve.IsClosed;
                sweep.SweepTolerance = tolerance;
                sweep.AngleToleranceRadians = angleTolerance;
                sweep.MiterType = 1;
                if (roadlikeUpDirection.IsValid)
                    sweep.SetRoadlikeUpDirection(roadlikeUpDirection);
                Brep[] breps = sweep.PerformSweep(pathCurve, baseCurve);
                if (breps != null && breps.Length != 0)
                {
                    Brep b = capOpenEnds && !pathCurve.IsClosed ? breps[0].CapPlanarHoles(tolerance) : breps[0];
                    return b == null ? breps[0] : b;
                }
            }
            return null;
        }
        /// <summary>
        /// Tries the sweep along the given path first. A PolyCurve path that fails is retried with
        /// its segments replaced by arcs, and then with a smooth curve fitted to that result. Other
        /// path types get a single attempt, and null means every attempt failed.
        /// </summary>
        internal static Brep SweepWithFallback(Curve path, List<Curve> crvs, bool capOpenEnds, Vector3d roadlikeUpDirection, double tolerance, double angleTolerance)
        {
            Brep b = SweepProfilesAlongRail(path, crvs, capOpenEnds, roadlikeUpDirection, tolerance, angleTolerance);
            if (b == null)
            {
                PolyCurve pc = path as PolyCurve;
                if (pc != null)
                {
                    PolyCurve contracted = PolylineGeometry.ReplaceSegmentsWithArcs(pc, tolerance, angleTolerance);
                    b = SweepProfilesAlongRail(contracted, crvs, capOpenEnds, roadlikeUpDirection, tolerance, angleTolerance);
                    if (b == null)
                    {
                        Curve contractedSpline = PolylineGeometry.FitSmoothCurve(contracted, tolerance, angleTolerance);
                        if(contractedSpline != null)
                            b = SweepProfilesAlongRail(contractedSpline, crvs, capOpenEnds, roadlikeUpDirection , tolerance, angleTolerance);
                    }
                }
            }
            return b;
        }
        /// <summary>
        /// Sweeps all profiles at once, with global shape blending only when there are exactly two.
        /// A result of several breps counts as failure and returns null. A single brep is capped
        /// when asked and the path is open, keeping the uncapped brep if capping fails.
        /// </summary>
        private static Brep SweepProfilesAlongRail(Curve path, List<Curve> crvs, bool capOpenEnds, Vector3d roadlikeUpDirection, double tolerance, double angleTolerance)
        {
            SweepOneRail sweep = new SweepOneRail();
            sweep.ClosedSweep = path.IsClosed;
            sweep.SweepTolerance = tolerance;
            sweep.AngleToleranceRadians = angleTolerance;

            sweep.MiterType = 1;
            sweep.GlobalShapeBlending = crvs.Count == 2;
            if (roadlikeUpDirection.IsValid)
                sweep.SetRoadlikeUpDirection(roadlikeUpDirection);
            Brep[] breps = sweep.PerformSweep(path, crvs);
            Brep capped = null;
            if (breps != null)
            {
                if (breps.Length == 1)
                {
                    if (capOpenEnds && !path.IsClosed)
                        capped = breps[0].CapPlanarHoles(tolerance);
                    if (capped != null)
                        return capped;
                    else
                        return breps[0];
                }
            }
            return null;
        }
        /// <summary>
        /// Requires at least one curve, and all curves must match the first one's closedness;
        /// otherwise a message is printed and null returned. The first curve is passed through
        /// unchanged, and later curves are copied. Each closed copy is reversed and has its seam
        /// moved to follow the previous curve, so the loft does not twist. crvsOut receives the
        /// curves actually lofted.
        /// </summary>
        internal static Brep PrepareAndLoft(List<Curve> crvsIn, LoftType lt, bool close, double tol, out List<Curve> crvsOut)
        {
            crvsOut = new List<Curve>();
            bool closed = crvsIn[0].IsClosed;
            crvsOut.Add(crvsIn[0]);
            Point3d startPt = crvsIn[0].PointAtStart;
            Vector3d startVect = crvsIn[0].TangentAtStart;
            for (int i = 1; i < crvsIn.Count; i++)
            {
                if (closed != crvsIn[i].IsClosed)
                {
                    valleBex.printMessage("loft curves incompatible");
                    return null;
                }
            }
            for (int i = 1; i < crvsIn.Count; i++)
            {
                Curve c2 = crvsIn[i].DuplicateCurve();
                if (c2.IsClosed)
                {
                    // The point nearest the previous start becomes the candidate seam, so seams
                    // line up from curve to curve.
                    c2.ClosestPoint(startPt, out double t);
                    Point3d newStartPt = c2.PointAt(t);
                    Vector3d startTangent = c2.TangentAt(t);
                    // With a 90 degree tolerance, -1 means the tangents point more than 90 degrees
                    // apart. The copy is then reversed, and the parameter is found again because
                    // reversing changes the parameterisation.
                    if (startVect.IsParallelTo(startTangent, Math.PI / 2) < 0)
                    {
                        c2.Reverse();
                        c2.ClosestPoint(newStartPt, out t);
                        startTangent = c2.TangentAt(t);
                    }
                    Point3d end = c2.PointAtStart;
                    double startDiff = end.DistanceTo(newStartPt);
                    double len = c2.GetLength();
                    // The seam moves only if the current start is more than 1% of the length away;
                    // for a length of 200 that is more than 2 units.
                    if (startDiff > 0.01 * len)
                        c2.ChangeClosedCurveSeam(t);
                    // Each closed curve is aligned to the previous aligned curve, not to the
                    // first, so alignment carries down the list.
                    startPt = newStartPt;
                    startVect = startTangent;
                }
                else
                {
                    // Open curves keep their direction; their start only sets the reference for
                    // the next curve.
                    startPt = c2.PointAtStart;
                    startVect = c2.TangentAtStart;
                }
                crvsOut.Add(c2);
            }
            return LoftAndJoin(crvsOut, lt, close, tol);
        }
        /// <summary>
        /// Lofts the curves. Several pieces are joined with tol and the first joined brep is taken,
        /// and kinked faces are split on the result. Returns null when lofting fails or the join
        /// returns null.
        /// </summary>
        internal static Brep LoftAndJoin(List<Curve> crvs, LoftType lt, bool close, double tol)
        {
            Brep[] lofts = Brep.CreateFromLoft(crvs, Point3d.Unset, Point3d.Unset, lt, close);
            Brep b = null;
            if (lofts != null && lofts.Length > 0)
            {
                if (lofts.Length == 1)
                    b = lofts[0];
                else
                {
                    Brep[] joined = Brep.JoinBreps(lofts, tol);
                    if (joined != null)
                        b = joined[0];
                }

            }
            if (b != null)
                b.Faces.SplitKinkyFaces();
            return b;
        }
        internal enum ContourMode
        {
            Default,
            Alternate,
            Extended,
        }

        /// <summary>
        /// Holds a lower and upper bound, an offset and a colour; the constructor assigns x, y and
        /// z to Lower, Upper and Offset in that order.
        /// </summary>
        internal class ContourStyle
        {
            internal double Lower;
            internal double Upper;
            internal double Offset;
            internal Color Colour;

            internal ContourStyle(double x, double y, double z, Color color)
            {
                Lower = x;
                Upper = y;
                Offset = z;
                Colour = color;
            }
        }
    }
}
