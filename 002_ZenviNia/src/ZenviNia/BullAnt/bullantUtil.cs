/*
 * Holds static Rhino command bodies. Each one prompts with GetObject or GetOption, reads
 * command-line options, passes the picked geometry to helper classes, and then adds objects to the
 * active document or replaces them there. The constructor records the instance and creates the
 * draw-option and license holders. Commands that read DrawOptionsHolder.Instance.DrawOptions need
 * that holder to exist already, and unload writes those same options to a settings file. Option
 * values live in one of three places: the shared DrawOptions, the PersistentSettings passed to
 * contour, or locals in the fillet and stream-line commands. Commands return a Result or an int,
 * where 0 equals Result.Success.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;

namespace ZenviNia.BullAnt
{
    public partial class BullAntUtil
    {
        /// <summary>
        /// Set by every constructor call, so it points at the most recently built BullAntUtil.
        /// </summary>
        internal static BullAntUtil Instance;
        internal int DefaultMode = 0;
        internal string DefaultPrompt = "";
        /// <summary>
        /// The two holders are created without keeping references. Later code reaches the draw
        /// options only through DrawOptionsHolder.Instance, so this constructor has to run before
        /// any command that reads them.
        /// </summary>
        public BullAntUtil()
        {
            Instance = this;
            new DrawOptionsHolder();
            new LicenseManager();
        }
        /// <summary>
        /// Saves the shared draw options, including any values the commands changed during the
        /// session, to the settings file named by the string table. It always reports success.
        /// </summary>
        public static bool unload()
        {
            DrawOptionsHolder.Instance.DrawOptions.SaveAppSettingsFile(StringTable.Get(60451));
            return true;
        }

        /// <summary>
        /// Has two branches. With the curves toggle on, it builds contours under the current layer
        /// from t1 and the range. With it off, it asks for objects and colours each one by its
        /// position in the selection. The layer values come from and go back to the supplied
        /// PersistentSettings.
        /// </summary>
        public static Rhino.Commands.Result contour(Rhino.PersistentSettings settings)
        {
            GetOption go = new GetOption();
            go.SetCommandPrompt(StringTable.Get(5068));
            go.AcceptNothing(true);
            OptionToggle blend = new OptionToggle(true, StringTable.Get(4934), StringTable.Get(6449));
            int idxBlend = go.AddOptionToggle(StringTable.Get(20744), ref blend);
            OptionToggle createCurves = new OptionToggle(true, StringTable.Get(20739), StringTable.Get(20763));
            int idxCurves = go.AddOptionToggle(StringTable.Get(20776), ref createCurves);

            // Defaults of 0 and 1 apply when no value is stored yet. The OptionDouble limits keep
            // both values inside 0 to 1.
            double t1 = settings.GetDouble(StringTable.Get(20773), 0);
            double t2 = settings.GetDouble(StringTable.Get(20785), 1);
            OptionDouble layer1 = new OptionDouble(t1, 0.0, 1.0);
            OptionDouble layer2 = new OptionDouble(t2, 0.0, 1.0);
            int idxLayer1 = go.AddOptionDouble(StringTable.Get(20713), ref layer1, StringTable.Get(20709));
            int idxLayer2 = go.AddOptionDouble(StringTable.Get(20722), ref layer2, StringTable.Get(20621));

            bool bBlend = true;
            bool bCreateCurves = true;
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            GetResult res = go.Get();
            // Each option click copies the changed toggle or number into its local, then prompts
            // again. Pressing Enter is allowed by AcceptNothing, so it ends the loop without a
            // cancel and the command carries on.
            while (res == GetResult.Option)
            {
                int idx = go.Option().Index;
                if (idx == idxBlend)
                    bBlend = blend.CurrentValue;
                else if (idx == idxCurves)
                    bCreateCurves = createCurves.CurrentValue;
                else if (idx == idxLayer1)
                {
                    t1 = layer1.CurrentValue;
                }
                else if (idx == idxLayer2)
                {
                    t2 = layer2.CurrentValue;
                }
                res = go.Get();
            }
            // Only a cancel stops here. Any other ending of the option loop, such as Enter, goes
            // on to store the values and run.
            if (res == GetResult.Cancel)
                return Result.Cancel;
            // Both values are written back once the option loop ends without a cancel. Only the
            // values changed before that point are stored.
            settings.SetDouble(StringTable.Get(20773), t1);
            settings.SetDouble(StringTable.Get(20785), t2);
            // The range is negative when t2 is below t1, so the gradient runs backwards across the
            // objects.
            double range = t2 - t1;
            if(bCreateCurves)
            {
                // The current layer is the parent whose sublayers are contoured.
                Layer current = doc.Layers.CurrentLayer;
                SolviFen.SolviFen.contourSubLayers(doc, current, bBlend, t1, range);
            }
            else
            {
                GetObject go2 = new GetObject();
                go2.SetCommandPrompt(StringTable.Get(20649));
                // At least one object must be picked, and there is no upper limit.
                go2.GetMultiple(1, 0);
                if (go2.CommandResult() != Rhino.Commands.Result.Success)
                    return go2.CommandResult();
                if(bBlend)
                {
                    for (int i = 0; i < go2.ObjectCount; ++i)
                    {
                        RhinoObject ro = go2.Object(i).Object();
                        ObjectAttributes att = ro.Attributes;
                        // Object i gets t1 + range * i / count. For example, with t1 = 0, t2 = 1
                        // and four objects, the values are 0, 0.25, 0.5 and 0.75. The last object
                        // therefore never reaches t2.
                        att.ObjectColor = valleBex.contourColour(t1 + range * i / go2.ObjectCount);
                        // Without switching the colour source to the object, the layer colour
                        // would still be shown and the new ObjectColor would have no visible
                        // effect.
                        att.ColorSource = ObjectColorSource.ColorFromObject;
                        doc.Objects.ModifyAttributes(ro.Id, att, true);
                    }
                }
                else
                {
                    for (int i = 0; i < go2.ObjectCount; ++i)
                    {
                        RhinoObject ro = go2.Object(i).Object();
                        ObjectAttributes att = ro.Attributes;
                        // Same spacing as the blended branch, mapped to grey instead of colour.
                        att.ObjectColor = valleBex.contourGrey(t1 + range * i / go2.ObjectCount);
                        att.ColorSource = ObjectColorSource.ColorFromObject;
                        doc.Objects.ModifyAttributes(ro.Id, att, true);
                    }
                }

                // Attributes are changed without an immediate redraw, so a single redraw after the
                // loop shows all of the new colours.
                doc.Views.Redraw();
            }
            return Result.Success;
        }

        public static Result curveZigZag()
        {
            return PolylineGeometry.DrawInterleavedLines(RhinoDoc.ActiveDoc);
        }

        /// <summary>
        /// Converts picked polylines into fitted polycurves and adds them as new objects, leaving
        /// the originals in place. The angle and tolerance options are stored in the shared
        /// DrawOptions as soon as the user changes them, so they carry over to later runs.
        /// </summary>
        public static int polylineToPolycurve()
        {
            GetObject go = new GetObject();
            go.GeometryFilter = ObjectType.Curve;
            go.SetCommandPrompt(StringTable.Get(20546));
            OptionDouble optMaxAng = new OptionDouble(DrawOptionsHolder.Instance.DrawOptions.dPl2PcAng, true, 0.0);
            int idxMaxAng = go.AddOptionDouble(StringTable.Get(20604), ref optMaxAng);
            // The stored tolerance is shown to the user in CAD units. The loop below converts the
            // user's entry back with mScaleFromCAD.
            OptionDouble optTol = new OptionDouble(DrawOptionsHolder.Instance.DrawOptions.dPl2PCTol * SolviFen.SolviFen.mScaleToCAD, true, 0);
            int idxTol = go.AddOptionDouble(StringTable.Get(20595), ref optTol);
            // GetMultiple returns Option each time an option is changed. OptionDouble updates
            // itself through the ref, and the loop copies the new value into DrawOptions before
            // asking again.
            while (go.GetMultiple(1, 0) == Rhino.Input.GetResult.Option)
            {
                if (go.OptionIndex() == idxMaxAng)
                    DrawOptionsHolder.Instance.DrawOptions.dPl2PcAng = optMaxAng.CurrentValue;
                else if (go.OptionIndex() == idxTol)
                    DrawOptionsHolder.Instance.DrawOptions.dPl2PCTol = optTol.CurrentValue * SolviFen.SolviFen.mScaleFromCAD;
            }
            // Any outcome other than success returns Failure, including a user cancel.
            if (go.CommandResult() != Rhino.Commands.Result.Success)
                return (int)Rhino.Commands.Result.Failure;
            int count = 0;
            // The angle is kept in degrees and converted to radians only for the fitting call.
            double maxAngle = DrawOptionsHolder.Instance.DrawOptions.dPl2PcAng * valleBex.DEGREES_TO_RADIANS;
            // The stored tolerance is scaled back to CAD units here to match the document geometry.
            // Any change to the unit handling has to account for both steps.
            double ptTol = DrawOptionsHolder.Instance.DrawOptions.dPl2PCTol * SolviFen.SolviFen.mScaleToCAD;
            // A zero tolerance, which the option's lower limit allows, falls back to the
            // document's absolute tolerance.
            if (ptTol <= 0) ptTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            for (int i = 0; i < go.ObjectCount; ++i)
            {
                ObjRef objref = go.Object(i);
                Curve crv = objref.Curve();
                if (crv != null)
                {
                    Polyline pl;
                    // Only curves that are exactly polylines are fitted. Other curves are reported
                    // by id and skipped.
                    if (crv.TryGetPolyline(out pl))
                    {
                        // The same tolerance is passed for both tolerance arguments of
                        // FitPolyCurve.
                        PolyCurve pc = PolylineGeometry.FitPolyCurve(pl, maxAngle, ptTol, ptTol);
                        if (pc == null)
                            valleBex.printMessage(StringTable.Get(20493) + go.Object(i).ObjectId.ToString());
                        else
                        {
                            RhinoDoc.ActiveDoc.Objects.AddCurve(pc);
                            ++count;
                        }
                    }
                    else
                        valleBex.printMessage(StringTable.Get(20514) + go.Object(i).ObjectId.ToString());
                }
            }
            // Reports how many curves were converted out of how many were picked. For example, 3
            // converted out of 5 picked gives the counts 3 and 5.
            valleBex.printMessage(count.ToString() + StringTable.Get(22470) + go.ObjectCount.ToString() + StringTable.Get(22049));
            // 0 is the value of Result.Success. A run that converts nothing returns Failure even
            // though nothing went wrong in the prompts.
            if (count > 0)
                return 0;
            return (int)Rhino.Commands.Result.Failure;
        }

        public static int meshResize()
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt(StringTable.Get(21865));
            go.GeometryFilter = ObjectType.Mesh;
            if (go.Get() != GetResult.Object)
                return (int)go.CommandResult();
            // The mesh is duplicated so that refinement works on a copy and not on the document's
            // object.
            Mesh m = go.Object(0).Mesh().DuplicateMesh();
            m = MeshUtilities.PromptMeshRefine(m);
            // If the refine prompt gives back null, the original mesh stays in the document
            // untouched.
            if (m == null)
                return (int)Rhino.Commands.Result.Failure;
            // The attributes are read before the delete, so the refined mesh keeps the original's
            // layer and colour. It is added as a new object with a new id.
            ObjectAttributes att = go.Object(0).Object().Attributes;
            RhinoDoc.ActiveDoc.Objects.Delete(go.Object(0).ObjectId, true);
            RhinoDoc.ActiveDoc.Objects.AddMesh(m, att);
            return (int)Rhino.Commands.Result.Success;
        }

        public static Result meshForceDensityRelax()
        {
            // Relaxes the picked mesh with no extra constraint input. The result goes into the
            // document with the original's attributes in place of the original.
            GetObject go = new GetObject();
            go.SetCommandPrompt(StringTable.Get(21774));
            go.GeometryFilter = ObjectType.Mesh;
            if (go.Get() != GetResult.Object)
                return go.CommandResult();
            ObjectAttributes att = go.Object(0).Object().Attributes;
            RhinoDoc.ActiveDoc.Objects.Delete(go.Object(0).ObjectId, true);
            Mesh m2 = MeshUtilities.RelaxMesh(go.Object(0).Mesh(), null);
            RhinoDoc.ActiveDoc.Objects.AddMesh(m2, att);
            return Result.Success;
        }

        /// <summary>
        /// An option lets the user pick a surface or brep to pass to the smoothing step as a reject
        /// boundary. If the user never uses the option, null is passed instead.
        /// </summary>
        public static int meshRepelVerts()
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt(StringTable.Get(21722));
            go.GeometryFilter = ObjectType.Mesh;
            int optIndex = go.AddOption(StringTable.Get(21643));
            Brep reject = null;
            // Each use of the option starts a nested pick. A later successful pick overwrites an
            // earlier one, and a cancelled pick keeps whatever was chosen before.
            while (go.Get() == GetResult.Option)
            {
                CommandLineOption clo = go.Option();
                if (optIndex == clo.Index)
                {
                    GetObject go2 = new GetObject();
                    go2.GeometryFilter = ObjectType.Surface | ObjectType.Brep;
                    go2.SetCommandPrompt(StringTable.Get(22792));
                    go2.Get();
                    if (go2.CommandResult() == Result.Success)
                        reject = go2.Object(0).Brep();
                }
            }
            if (go.CommandResult() != Rhino.Commands.Result.Success)
                return (int)go.CommandResult();
            Mesh m = MeshUtilities.PromptMeshSmooth(go.Object(0).Mesh(), reject);
            // Replace keeps the original object's id and attributes.
            RhinoDoc.ActiveDoc.Objects.Replace(go.Object(0).ObjectId, m);
            return 0;
        }

        public static int meshToBrep()
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt(StringTable.Get(16927));
            go.GeometryFilter = ObjectType.Mesh;
            // Several meshes can be converted in one run. Each is converted separately, and a
            // failure does not stop the others.
            if (go.GetMultiple(1, 0) != GetResult.Object)
                return (int)go.CommandResult();

            List<Guid> failed = new List<Guid>();
            for(int i=0; i<go.ObjectCount; i++)
            {
                ObjRef o = go.Object(i);
                Mesh me = o.Mesh().DuplicateMesh();
                // A copy is welded at 30 degrees (π/6) before conversion. The conversion call then
                // gets the model tolerance and a 60 degree (π/3) angle.
                me.Weld(Math.PI / 6);
                Brep brep = MeshBrepConverter.ConvertMeshToBrep(me, true, false, Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, Math.PI / 3);
                // A successful conversion replaces the mesh with the brep under the same id. A
                // failed mesh stays in the document, and its id is remembered.
                if (brep != null)
                    Rhino.RhinoDoc.ActiveDoc.Objects.Replace(o, brep);
                else
                    failed.Add(o.ObjectId);
            }
            if (failed.Count > 0)
            {
                // The meshes that could not be converted are selected at the end so the user can
                // find them, and a count is printed.
                Rhino.RhinoDoc.ActiveDoc.Objects.Select(failed);
                valleBex.printMessage(StringTable.Get(16858) + failed.Count.ToString() + StringTable.Get(16875));
            }
            return 0;
        }

        public static int meshDupEdge()
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt(StringTable.Get(16792));
            go.GeometryFilter = ObjectType.Mesh;
            if (go.Get() != GetResult.Object)
                return (int)go.CommandResult();
            // Adds one line curve for each edge returned by the helper, and leaves the mesh itself
            // unchanged.
            List<LineCurve> curves = MeshUtilities.GetAllEdgeLines(go.Object(0).Mesh());
            int count = curves.Count;
            for (int i = 0; i < count; ++i)
                Rhino.RhinoDoc.ActiveDoc.Objects.AddCurve(curves[i]);
            return 0;
        }

        /// <summary>
        /// The projection tolerance comes from the caller and is not a prompt option. The mesh is
        /// picked first, then the target surface or brep.
        /// </summary>
        public static int meshProjectVertices(double tol)
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt(StringTable.Get(16826));
            go.GeometryFilter = ObjectType.Mesh;
            if (go.Get() != GetResult.Object)
                return (int)go.CommandResult();

            GetObject go2 = new GetObject();
            go2.SetCommandPrompt(StringTable.Get(16756));
            go2.GeometryFilter = ObjectType.Surface | ObjectType.Brep;
            go2.Get();
            if (go2.CommandResult() != Result.Success)
                return (int)go2.CommandResult();

            Mesh m = go.Object(0).Mesh().DuplicateMesh();
            Brep brep = go2.Object(0).Brep();

            // The projection runs on a copy. The document mesh is replaced only if the result is
            // non-null and valid, so a bad projection leaves the original in place.
            m = MeshUtilities.ProjectVerticesToBreps(m, brep, tol);
            if (m == null || !m.IsValid)
            {
                valleBex.printMessage(StringTable.Get(16617));
                return (int)Rhino.Commands.Result.Failure;
            }
            Rhino.RhinoDoc.ActiveDoc.Objects.Replace(go.Object(0).ObjectId, m);
            return 0;
        }

        public static int meshShowNaked()
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt(StringTable.Get(16451));
            go.GeometryFilter = ObjectType.Mesh;
            if (go.Get() != GetResult.Object)
                return (int)go.CommandResult();

            Mesh m = go.Object(0).Mesh();
            MeshUtilities.GetBoundaryEdgeLines(m);
            // Adds a point object at each vertex returned as a boundary vertex. It redraws before
            // adding the edge curves.
            List<Point3d> nkdVerts = MeshUtilities.GetBoundaryVertices(m);
            int count = nkdVerts.Count;
            for (int i = 0; i < count; ++i)
                Rhino.RhinoDoc.ActiveDoc.Objects.AddPoint(nkdVerts[i]);
            Rhino.RhinoDoc.ActiveDoc.Views.Redraw();

            // Adds one line curve per boundary edge. The picked mesh is left unchanged.
            List<LineCurve> curves = MeshUtilities.GetBoundaryEdgeLines(m);
            count = curves.Count;
            for (int i = 0; i < count; ++i)
                Rhino.RhinoDoc.ActiveDoc.Objects.AddCurve(curves[i]);
            return 0;
        }

        public static int meshInflate()
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt(StringTable.Get(16414));
            go.GeometryFilter = ObjectType.Mesh;
            // Pressure and the draw toggle are read from and written to the shared DrawOptions.
            // Their values therefore carry over to later runs and are saved by unload.
            ggStructDrawRhinoOptions da = DrawOptionsHolder.Instance.DrawOptions;
            OptionDouble op = new OptionDouble(da.dMeshInflatePressure);
            int idxPressure = go.AddOptionDouble(StringTable.Get(16423), ref op, StringTable.Get(18317));
            OptionToggle tg = new OptionToggle(da.bMeshInflateDraw, StringTable.Get(18324), StringTable.Get(18349));
            int idxShow = go.AddOptionToggle(StringTable.Get(18340), ref tg);
            GetResult res = go.Get();
            while (res == GetResult.Option)
            {
                int idx = go.Option().Index;
                if (idxPressure == idx)
                    da.dMeshInflatePressure = op.CurrentValue;
                else if (idxShow == idx)
                    da.bMeshInflateDraw = tg.CurrentValue;
                res = go.Get();
            }
            if (go.CommandResult() != Rhino.Commands.Result.Success)
                return (int)go.CommandResult();
            Mesh m = go.Object(0).Mesh();
            double confact = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // Builds the model from the picked mesh, the stored pressure, the model tolerance and
            // the draw toggle. The other arguments are fixed values.
            StructuralMeshModel inflate = new StructuralMeshModel(m, da.dMeshInflatePressure, 1000, 0.25, 0.0, null, null, null,confact, da.bMeshInflateDraw);
            m = inflate.Relax();
            if (m == null)
                return (int)Rhino.Commands.Result.Failure;
            // The inflated mesh is added as a new object without attributes, and the original mesh
            // stays in place.
            RhinoDoc.ActiveDoc.Objects.AddMesh(m);
            return 0;
        }

        /// <summary>
        /// Picks curves, reading the Offset and Radius options on the way; null when cancelled.
        /// </summary>
        private static List<Curve> getCurvesWithFilletOptions(string prompt, out double offset, out double radius)
        {
            // Both out values must be assigned before the early null return, so they start at
            // zero.
            offset = 0.0;
            radius = 0.0;
            GetObject go = new GetObject();
            go.SetCommandPrompt(prompt);
            go.GeometryFilter = ObjectType.Curve;
            // The defaults of 1.0 for offset and 0.5 for radius are scaled into CAD units. Both
            // have a lower limit of 0.
            OptionDouble optOffset = new OptionDouble(1.0 * SolviFen.SolviFen.mScaleToCAD, true, 0.0);
            OptionDouble optRadius = new OptionDouble(0.5 * SolviFen.SolviFen.mScaleToCAD, true, 0.0);
            go.AddOptionDouble("Offset", ref optOffset);
            go.AddOptionDouble("Radius", ref optRadius);
            // The loop body is empty because each OptionDouble updates itself through its ref.
            // Picking simply resumes after every option change.
            while (go.GetMultiple(1, 0) == GetResult.Option)
            {
            }
            if (go.CommandResult() != Result.Success)
                return null;
            // The option values are read only after a successful pick. A cancel leaves offset and
            // radius at zero.
            offset = optOffset.CurrentValue;
            radius = optRadius.CurrentValue;
            List<Curve> curves = new List<Curve>();
            for (int i = 0; i < go.ObjectCount; i++)
                curves.Add(go.Object(i).Curve());
            return curves;
        }

        public static Result curveNetworkFillet()
        {
            double offset, radius;
            // Treats all the picked curves as one network for a single fillet call.
            List<Curve> curves = getCurvesWithFilletOptions("Select curve network to fillet", out offset, out radius);
            if (curves == null)
                return Result.Cancel;
            // The network fillet gets the offset, the radius, int.MaxValue and the model absolute
            // tolerance.
            List<Curve> result = FenraRix.curveNetworkFillet(curves, offset, radius, int.MaxValue, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            // A null or empty result adds nothing and returns Failure.
            if (result == null || result.Count == 0)
                return Result.Failure;
            foreach (Curve c in result)
                RhinoDoc.ActiveDoc.Objects.AddCurve(c);
            return Result.Success;
        }

        public static Result curvePolygonFillet()
        {
            double offset, radius;
            // Unlike the network command, each picked curve is filleted on its own.
            List<Curve> curves = getCurvesWithFilletOptions("Select closed polygons to fillet", out offset, out radius);
            if (curves == null)
                return Result.Cancel;
            int added = 0;
            foreach (Curve curve in curves)
            {
                // Each curve is filleted with the model's absolute and angle tolerances. A null
                // result skips that curve and the rest are still processed.
                Curve c = FenraRix.cellFillet(curve, offset, radius, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);
                if (c == null)
                    continue;
                RhinoDoc.ActiveDoc.Objects.AddCurve(c);
                added++;
            }
            // The command succeeds if at least one filleted curve was added.
            return added > 0 ? Result.Success : Result.Failure;
        }

        /// <summary>
        /// Chains the picked vector lines into stream lines over the picked mesh, at the spacing option.
        /// </summary>
        public static int vectorsToStreamLines()
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt("Select vector lines");
            go.GeometryFilter = ObjectType.Curve;
            OptionDouble optSpacing = new OptionDouble(1.0 * SolviFen.SolviFen.mScaleToCAD, true, 0.0);
            go.AddOptionDouble("Spacing", ref optSpacing);
            // As in the fillet prompt, the option updates itself through its ref, so the loop only
            // repeats the pick.
            while (go.GetMultiple(1, 0) == GetResult.Option)
            {
            }
            if (go.CommandResult() != Result.Success)
                return (int)go.CommandResult();
            List<Line> lines = new List<Line>();
            for (int i = 0; i < go.ObjectCount; i++)
            {
                Curve c = go.Object(i).Curve();
                // Each picked curve is reduced to the straight line between its end points, so
                // only its start and end matter as a vector. Null curves are skipped.
                if (c != null)
                    lines.Add(new Line(c.PointAtStart, c.PointAtEnd));
            }
            GetObject gm = new GetObject();
            gm.SetCommandPrompt("Select mesh the stream lines follow");
            gm.GeometryFilter = ObjectType.Mesh;
            if (gm.Get() != GetResult.Object)
                return (int)gm.CommandResult();
            // The spacing is passed in the units the user entered, which default to 1.0 scaled to
            // CAD. A null or empty result returns Failure without adding anything.
            List<Curve> streams = FenraRix.calcStreamLines(lines, gm.Object(0).Mesh(), optSpacing.CurrentValue);
            if (streams == null || streams.Count == 0)
                return (int)Result.Failure;
            foreach (Curve c in streams)
                RhinoDoc.ActiveDoc.Objects.AddCurve(c);
            return (int)Result.Success;
        }
    }
}
