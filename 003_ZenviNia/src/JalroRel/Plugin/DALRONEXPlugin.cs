/*
 * Defines further Rhino commands. Two license commands and ggCreateThread only forward to
 * BullAntUtil helpers. The rest work inline: drawing a line along each selected object's longest
 * bounding-box side, opening a toolbar file after copying it into the user profile, splitting
 * objects by a picked planar face, copying sorted unique object names to the clipboard,
 * intersecting a brep with the active construction plane, hiding the layers of picked objects, and
 * prefixing the names of the current layer's direct sub-layers. Messages go through
 * valleBex.printMessage, and most of the inline commands use RhinoDoc.ActiveDoc rather than the
 * doc argument.
 */
using System;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Display;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

using ZenviNia.BullAnt;
using ZenviNia.RURhino;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using System.Xml.Linq;
using System.Reflection;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using System.Text;

namespace ZenviNia.JalroRel.Plugin
{
    public class cmdReqLicenseStructDraw : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{61D1F54A-FE87-47a4-B2BC-ED3F1215EAA9}"); } }
        public override string EnglishName { get { return mCmdName; } }
        /// <summary>
        /// The name sits in an internal static field so other code in the assembly can read it;
        /// EnglishName returns whatever the field holds at the moment Rhino asks.
        /// </summary>
        internal static string mCmdName = "ggZZLicenseRequest";
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)ZenviNia.BullAnt.BullAntUtil.generateLicense();
        }
    }
    public class cmdUpdateLicense : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{794D6440-B913-4f78-AA34-5828A3767714}"); } }
        public override string EnglishName { get { return "ggZZLicenseUpdate"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)ZenviNia.BullAnt.BullAntUtil.updateLicense();
        }
    }
    public class cmdCreateThread : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{2D7ECA94-ED4C-41f3-AEAF-FE3681CBBEFC}"); } }
        public override string EnglishName { get { return "ggCreateThread"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)BullAntUtil.mechThread();
        }
    }
    public class cmdVerCommand : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{BE008684-075D-4c03-A331-B81A3E006396}"); } }
        public override string EnglishName { get { return "ggVersion"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // AssemblyName.ToString already yields the full display name, including version,
            // culture and public key token, so the version appears twice in the message.
            valleBex.printMessage(assembly.GetName() + " Version " + assembly.GetName().Version.ToString() + "\n");
            return Result.Success;
        }
    }
    [CommandStyle(Style.Hidden)]
    public class SDRAxisCommand : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{81CEAA02-EBC3-4acd-8EBB-3E59D43156D5}"); } }
        public override string EnglishName { get { return "ggAA"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            GetObject go = new GetObject();
            go.GeometryFilter = ObjectType.Surface | ObjectType.Brep;
            go.GetMultiple(1, 0);

            Rhino.Geometry.BoundingBox bb;

            for (int i = 0; i < go.ObjectCount; i++)
            {
                bb = new BoundingBox();
                Rhino.Geometry.Brep brep = go.Object(i).Brep();
                // GetBoundingBox(true) asks for the tight, accurate box, so the axis spans the
                // real extents rather than a padded box.
                bb = brep.GetBoundingBox(true);
                Point3d max = bb.Max;
                Point3d min = bb.Min;
                // The line runs along the longest box side, through the midpoints of the other
                // two. Example: X 0..10, Y 0..20, Z 0..5. Y beats X, and Z does not beat Y, so the
                // line goes from (5,0,2.5) to (5,20,2.5).
                if ((max.Y - min.Y) > (max.X - min.X))
                {
                    // Y already exceeds X in extent here, so X is centred in both sub-cases.
                    double x = ((max.X + min.X) / 2.0);                    	
                    if ((max.Z - min.Z) > (max.Y - min.Y))
                    {
                        double y = ((max.Y + min.Y) / 2.0);
                        Rhino.RhinoDoc.ActiveDoc.Objects.AddLine(new Rhino.Geometry.Point3d(x, y, min.Z), new Rhino.Geometry.Point3d(x, y, max.Z));
                    }
                    else
                    {
                        double z = ((max.Z + min.Z) / 2.0);
                        Rhino.RhinoDoc.ActiveDoc.Objects.AddLine(new Rhino.Geometry.Point3d(x, min.Y, z), new Rhino.Geometry.Point3d(x, max.Y, z));
                    }
                }
                else
                {
                    // Here X is at least as long as Y, so Y is centred in both sub-cases; when all
                    // sides tie, the line falls to the X direction.
                    double y = ((max.Y + min.Y) / 2.0);
                    if ((max.Z - min.Z) > (max.X - min.X))
                    {
                        double x = ((max.X + min.X) / 2.0);
                        Rhino.RhinoDoc.ActiveDoc.Objects.AddLine(new Rhino.Geometry.Point3d(x, y, min.Z), new Rhino.Geometry.Point3d(x, y, max.Z));
                    }
                    else
                    {
                        double z = ((max.Z + min.Z) / 2.0);
                        Rhino.RhinoDoc.ActiveDoc.Objects.AddLine(new Rhino.Geometry.Point3d(min.X, y, z), new Rhino.Geometry.Point3d(max.X, y, z));
                    }
                }
            }
            return Result.Success;
        }
    }
    /// <summary>
    /// ScriptRunner style is required for a command that calls RhinoApp.RunScript, as this one does
    /// to open the toolbar collection.
    /// </summary>
    [CommandStyle(Style.ScriptRunner)]
    public class SDRLoadToolbarsCommand : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{F5148DF9-88FA-47ab-ADDC-FE12EC022F67}"); } }
        public override string EnglishName { get { return "ggLoadToolbars"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Two locations are used: a shared copy under common application data and a per-user
            // copy under roaming application data, each in a ZenviNia folder.
            string commonpath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            commonpath = System.IO.Path.Combine(commonpath, "ZenviNia");
            string appdata = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string filename1= System.IO.Path.Combine(appdata, "ZenviNia");
            filename1 = System.IO.Path.Combine(filename1, "ZenviNia.rui");

            string filename2= System.IO.Path.Combine(commonpath, "ZenviNia.rui");
            // An existing per-user file is left as is, so edits to it survive; only when it is
            // absent is the shared file copied in.
            if (System.IO.File.Exists(filename1))
            {
            }
            else
            {
                if (System.IO.File.Exists(filename2))
                {
                    // File.Copy does not create missing folders, so the per-user ZenviNia
                    // directory is created first.
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filename1));
                    System.IO.File.Copy(filename2, filename1, true);
                }
                else
                    valleBex.printMessage("XX Missing ZenviNia Rhino User Interface file!");
            }
            // The path is quoted so that spaces in the profile path survive the script parser, and
            // _Enter closes the Toolbar prompt.
            RhinoApp.RunScript("-_Toolbar _Collection _Open \"" + filename1 + "\" _Enter", true);
            return Result.Success;
        }
    }
    public class ggSplitByPlaneCommand : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{98CBA85A-0F64-4B2C-B197-7F6C246159BC}"); } }
        public override string EnglishName { get { return "ggSplitByPlane"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            GetObject gO = new GetObject();
            gO.SetCommandPrompt("Select Objects to split :");
            gO.EnablePreSelect(true, true);
            gO.GeometryFilter = Rhino.DocObjects.ObjectType.Surface|Rhino.DocObjects.ObjectType.Brep;
            // Accepts one or more surfaces or breps with no upper limit, including objects already
            // selected before the command started.
            gO.GetMultiple(1, 0);
            if(gO.CommandResult() == Rhino.Commands.Result.Success)
            {
                GetObject gO2 = new GetObject();
                gO2.SetCommandPrompt("Select Object in splitting plane :");
                gO2.DisablePreSelect();
                gO2.GeometryFilter = Rhino.DocObjects.ObjectType.Surface|Rhino.DocObjects.ObjectType.Brep;
                // Any outcome other than a picked object ends the command with that result.
                if (gO2.Get() != GetResult.Object)
                    return gO2.CommandResult();
                Rhino.Geometry.Brep bb = gO2.Object(0).Brep();
                Rhino.Geometry.Plane pl = Plane.WorldXY;
                double tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                // Only the first face of the second object defines the plane, and only when it is
                // planar within model tolerance; otherwise nothing is split and Success is still
                // returned.
                if (bb.Faces[0].TryGetPlane(out pl, tol))
                {
                    for (int i = 0; i < gO.ObjectCount; i++)
                    {
                        Rhino.DocObjects.RhinoObject iObj = gO.Object(i).Object();
                        // Attributes are copied before the split so that the pieces keep the
                        // original layer, colour and name.
                        Rhino.DocObjects.ObjectAttributes oa = iObj.Attributes.Duplicate();
                        bb = gO.Object(i).Brep();
                        Rhino.Geometry.BoundingBox bbox = bb.GetBoundingBox(false);
                        // A plane surface sized to this object's bounding box is built for each
                        // object, so the cutter reaches across the object wherever the picked face
                        // was.
                        Rhino.Geometry.Brep spb = Rhino.Geometry.PlaneSurface.CreateThroughBox(pl, bbox).ToBrep();
                        Rhino.Geometry.Brep[] a = bb.Split(spb, tol);
                        // The original is replaced only when the split yields two or more pieces;
                        // otherwise it stays untouched.
                        if (a != null && a.Length > 1)
                        {
                            for (int j = 0; j < a.Length; j++)
                            {
                                Rhino.RhinoDoc.ActiveDoc.Objects.AddBrep(a[j], oa);
                            }
                            // The original is deleted only after all of its pieces are added; the
                            // true argument makes the delete quiet.
                            Rhino.RhinoDoc.ActiveDoc.Objects.Delete(iObj.Id, true);
                        }
                    }
                }
            }
            return Result.Success;
        }
    }
    public class ggExtractObjectNamesCommand : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("c980d720-904d-4eb1-83af-936689fbec5c"); } }
        public override string EnglishName { get { return "ggExtractObjectNames"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // The HashSet drops duplicate names, and unnamed objects are skipped.
            HashSet<string> data = new HashSet<string>();
            foreach (var inst in doc.Objects)
            {
                if(!String.IsNullOrEmpty(inst.Name))
                    data.Add(inst.Name);
            }
            // With no names found, the command fails and leaves the clipboard as it was.
            if (data.Count == 0)
            {
                valleBex.printMessage("No objects identified with a name");
                return Result.Failure;
            }
            var sorted = new List<string>(data);
            // Ordering uses the default string comparer, so it follows the current culture; names
            // B, A, B end up as "A" and "B" on two lines.
            var sort = from v in sorted orderby v ascending select v;
            var result = string.Join(Environment.NewLine, sort);
            // Eto's clipboard receives the text, replacing whatever text it held.
            Clipboard.Instance.Text = result;
            return Result.Success;
        }
    }

    public class ggIntersectByActivePlane : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("2F702CD4-3393-4B6E-9B76-B09D6CE5C085"); } }
        public override string EnglishName { get { return "ggIntersectByPlane"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            GetObject gO = new GetObject();
            gO.SetCommandPrompt("Select Object to split :");
            gO.EnablePreSelect(true, true);
            gO.GeometryFilter = Rhino.DocObjects.ObjectType.Brep;
            gO.Get();
            if (gO.CommandResult() == Rhino.Commands.Result.Success)
            {
                Rhino.Geometry.Brep bb = gO.Object(0).Brep();
                // The plane is the active viewport's construction plane, so the same object gives
                // different cuts in different views.
                Rhino.Geometry.Plane pl = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();
                // Success comes only when the helper returns true; a cancelled pick and a false
                // return both give Failure.
                if(BullAntUtil.AddBrepIntersect(bb, pl, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance))
                    return Result.Success;
            }
            return Result.Failure;
        }
    }

    public class sdrTurnOffLayersByObject : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{8F32509B-F257-40b9-B8E4-93E54C87872E}"); } }
        public override string EnglishName { get { return "ggTurnOffLayersByObject"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt("Select Objects to hide layer :");
            go.EnablePreSelect(true, true);
            go.GetMultiple(1, 0);
            // Keeps prompting until the user cancels or finishes without a pick, so several rounds
            // of hiding can happen in one run.
            while(go.CommandResult() == Result.Success)
            {
                // The current layer cannot be hidden, so each picked object on it only raises an
                // error dialog, once per such object.
                int clayer = RhinoDoc.ActiveDoc.Layers.CurrentLayerIndex;
                for(int i=0; i< go.ObjectCount; i++)
                {
                    Rhino.DocObjects.RhinoObject o = go.Object(i).Object();
                    if (o != null)
                    {
                        Rhino.DocObjects.ObjectAttributes attributes = o.Attributes;
                        int index = attributes.LayerIndex;
                        if (index == clayer)
                            Rhino.UI.Dialogs.ShowMessage("Cannot hide current Layer!", "Error", Rhino.UI.ShowMessageButton.OK, Rhino.UI.ShowMessageIcon.Error);
                        else
                        {
                            Rhino.DocObjects.Layer layer = RhinoDoc.ActiveDoc.Layers[index];
                            layer.IsVisible = false;
                            // The change is written back through Modify with quiet set to true;
                            // objects sharing a layer just repeat the same change.
                            RhinoDoc.ActiveDoc.Layers.Modify(layer, index, true);
                        }
                    }
                }
                // Later rounds ignore anything still pre-selected, so each round needs fresh
                // picks.
                go.DisablePreSelect();
                // The redraw shows the newly hidden layers before the next prompt.
                RhinoDoc.ActiveDoc.Views.Redraw();
                go.GetMultiple(1, 0); 
            }
            return Result.Success;
        }
    }

    public class sdrPrefixLayers : Rhino.Commands.Command
    {
        public override Guid Id { get { return new Guid("{BE458481-A33C-4468-95C4-6D8A7FB82FD1}"); } }
        public override string EnglishName { get { return "ggUtilPrefixSubLayers"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // The prefix offered by default is the current layer's name, and the prompt does not
            // accept an empty reply.
            Layer parent = RhinoDoc.ActiveDoc.Layers.CurrentLayer;
            string prefix = parent.Name;
            Result rc = Rhino.Input.RhinoGet.GetString("Sub Layer Prefix:", false, ref prefix);
            if (rc != Result.Success)return rc;

            Guid parentId = parent.Id;
            for (int il = 0; il < RhinoDoc.ActiveDoc.Layers.Count; il++)
            {
                Rhino.DocObjects.Layer cl = RhinoDoc.ActiveDoc.Layers[il];
                // Only direct children of the current layer match, and deeper sub-layers keep
                // their names; null entries are skipped.
                if (cl != null && cl.ParentLayerId == parentId)
                {
                    // Prefix and name are joined by a space, so parent prefix "Walls" and child
                    // "Brick" give "Walls Brick"; running the command again adds the prefix a
                    // second time.
                    cl.Name = prefix + " " + cl.Name;
                    RhinoDoc.ActiveDoc.Layers.Modify(cl, il, true);
                }
            }
            RhinoDoc.ActiveDoc.Views.Redraw();
            return Result.Success;
        }
    }
}
