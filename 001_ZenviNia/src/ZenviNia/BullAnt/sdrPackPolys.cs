using Rhino.Commands;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace ZenviNia.BullAnt
{
    public class sdrPackPolys
    {
        /// <summary>
        /// Reads the packing settings from the stored draw options, lets the user change them, then
        /// collects a region as a picked box or as picked objects and passes everything to
        /// PolyPack.packPolys. It returns a Rhino Result cast to int, and it writes the chosen
        /// settings back into options before the region is picked.
        /// </summary>
        public static int packPolys()
        {
            string[] names = Enum.GetNames(typeof(Tools.PolyHedron.Polys));
            string[] namesArr = Enum.GetNames(typeof(Tools.PolyHedron.Arrange));
            string[] namesNature = Enum.GetNames(typeof(Tools.PolyHedron.Nature));

            ggStructDrawRhinoOptions options = DrawOptionsHolder.Instance.DrawOptions;

            // The stored list index preselects the polyhedron shown in the option list.
            Int32 opIdxPoly = options.iPackPoly;
            Rhino.Input.Custom.GetOption go = new Rhino.Input.Custom.GetOption();
            go.SetCommandPrompt("Preview Polyhedron");
            int idxSelPoly = go.AddOptionList("Pollyhedron", names, opIdxPoly);
            int idxSelNature = go.AddOptionList("Nature", namesNature, options.iPackNature);
            bool bBox = options.bPolyBox;
            bool bWorld = options.bPolyWorld;
            Rhino.Input.Custom.OptionToggle toggleBox = new Rhino.Input.Custom.OptionToggle(bBox, StringTable.Get(12206), StringTable.Get(12223));
            int idxBox = go.AddOptionToggle("PreviewBoundingBox", ref toggleBox);
            Rhino.Input.Custom.OptionToggle toggleWorld = new Rhino.Input.Custom.OptionToggle(bWorld, StringTable.Get(12208), StringTable.Get(11824));
            int idxWorld = go.AddOptionToggle("useWorldPlane", ref toggleWorld);
            double SS = ZenviNia.SolviFen.SolviFen.mScaleToCAD;
            double dSize = options.dPackPolySize * SS;
            
            Rhino.Input.Custom.OptionDouble intSize = new Rhino.Input.Custom.OptionDouble(dSize);
            int iSize = go.AddOptionDouble("PolyhedronSize", ref intSize);
            // With AcceptNothing, pressing Enter ends the loop below, which runs until go.Get
            // returns anything other than Option.
            go.AcceptNothing(true);
            Rhino.Input.GetResult t = go.Get();
            while (t == Rhino.Input.GetResult.Option)
            {
                int i = go.Option().Index;
                // Toggle and double values are read from their option objects, while list choices
                // come from go.Option() itself.
                if (i == idxBox) bBox = toggleBox.CurrentValue;
                else if (i == idxSelNature) options.iPackNature = go.Option().CurrentListOptionIndex;
                else if (i == iSize) dSize = intSize.CurrentValue;
                else if (i == idxWorld) bWorld = toggleWorld.CurrentValue;
                else if (i == idxSelPoly) options.iPackPoly = go.Option().CurrentListOptionIndex;

                t = go.Get();
            }
            options.bPolyWorld = bWorld;
            options.dPackPolySize = dSize / SS;
            options.bPolyBox = bBox;

            // Both transforms are overwritten in either branch below.
            Transform transWorldCP = new Transform(), transCPWorld = Transform.Scale(Plane.WorldXY, 1, 1, 1);
            Plane currentWorkPlane = Plane.Unset;
            if (!bWorld)
            {
                currentWorkPlane = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();
                // These two are inverse changes of basis between the world frame and the active
                // construction plane. Geometry is moved with transWorldCP, and the packer receives
                // transCPWorld.
                transWorldCP = Transform.ChangeBasis(Plane.WorldXY, currentWorkPlane);
                transCPWorld = Transform.ChangeBasis(currentWorkPlane, Plane.WorldXY);
            }
            else
            {
                transCPWorld = Transform.Identity;
                transWorldCP = Transform.Identity;
            }

            // The prompt is saved so it can be restored after packing.
            string PreviousCommandPrompt = Rhino.RhinoApp.CommandPrompt;
            Brep brep = null;
            Box boxSelect = Box.Unset;
            BoundingBox bbox = BoundingBox.Empty;
            List<Brep> breps = null;
            // The arrangement starts from the stored choice and can be changed in the object
            // picker below.
            Tools.PolyHedron.Arrange poly = (Tools.PolyHedron.Arrange)options.iPackArr;

            if (bBox)
            {
                // If the box pick fails, the method returns Failure, but the settings chosen above
                // are already written.
                if (Rhino.Input.RhinoGet.GetBox(out boxSelect) != Result.Success)
                    return (int)Result.Failure;
                brep = boxSelect.ToBrep();
                if (!bWorld)
                    brep.Transform(transWorldCP);
                bbox = brep.GetBoundingBox(true);

            }
            else
            {
                int idxOptPoly = options.iPackArr;
                string prompt = promptPolyToPack(poly);
                Rhino.Input.Custom.GetObject go1 = new Rhino.Input.Custom.GetObject();
                go1.SetCommandPrompt(prompt);
                int idxArr = go1.AddOptionList("Packing", namesArr, idxOptPoly);
                // GetMultiple(1, 0) requires at least one object and sets no upper limit.
                Rhino.Input.GetResult res = go1.GetMultiple(1, 0);
                while (res == Rhino.Input.GetResult.Option)
                {
                    // After an option click, these settings keep the objects already picked when
                    // the prompt restarts.
                    go1.EnablePreSelect(true, true);
                    go1.EnableClearObjectsOnEntry(false);

                    int i = go1.Option().Index;
                    if (i == idxArr) poly = (Tools.PolyHedron.Arrange)go1.Option().CurrentListOptionIndex;

                    res = go1.GetMultiple(1, 0);
                }
                // Cancel or any other unsuccessful result is passed back as the return value.
                if (go1.CommandResult() != Result.Success)
                    return (int)go1.CommandResult();
                options.iPackArr = (int)poly;

                // In BoundingBox mode no solids are gathered, only the bounding box of the picked
                // objects, and the list passed on is null.
                if (poly == Tools.PolyHedron.Arrange.BoundingBox)
                    breps = null;
                else
                    breps = new List<Brep>();

                // bbox starts Empty and grows by Union with each object's box.
                for (int i = 0; i < go1.ObjectCount; i++)
                {
                    if (poly != Tools.PolyHedron.Arrange.BoundingBox)
                    {
                        brep = go1.Object(i).Brep();
                        if (brep != null)
                        {
                            if (!bWorld)
                            {
                                // GetBoundingBox(currentWorkPlane) measures in plane coordinates,
                                // which matches the frame the brep is moved into on the next line.
                                bbox.Union(brep.GetBoundingBox(currentWorkPlane));
                                brep.Transform(transWorldCP);
                            }
                            else
                                bbox.Union(brep.GetBoundingBox(true));
                            breps.Add(brep);
                        }
                    }
                    else
                    {
                        // In BoundingBox mode any geometry counts, not only objects that convert
                        // to a Brep.
                        GeometryBase geo = go1.Object(i).Geometry();
                        if (geo != null)
                        {
                            if (!bWorld)
                                bbox.Union(geo.GetBoundingBox(currentWorkPlane));
                            else
                                bbox.Union(geo.GetBoundingBox(true));
                        }
                    }
                }
            }

            Rhino.RhinoApp.CommandPrompt = "Packing Polyhedron";
            Tools.PolyHedron.Nature form = (Tools.PolyHedron.Nature)options.iPackNature;
            Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
            Tools.PolyHedron.Polys pol = (Tools.PolyHedron.Polys)options.iPackPoly;
            List<Line> lines = new List<Line>();
            double absoluteTolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // breps is null in BoundingBox mode. lines is filled by reference but is not used
            // afterwards in this method.
            Tools.PolyHedron.PolyPacking.PolyPack.packPolys(pol, poly, bbox, form, breps, dSize, transCPWorld, absoluteTolerance, ref lines, true);
            Rhino.RhinoApp.CommandPrompt = PreviousCommandPrompt;
            return (int)Result.Success;
        }
        /// <summary>
        /// Picks the object-selection prompt for the arrangement. Any arrangement other than
        /// BoundingBox and Enclosing gets the last prompt.
        /// </summary>
        private static string promptPolyToPack(Tools.PolyHedron.Arrange poly)
        {
            if (poly == Tools.PolyHedron.Arrange.BoundingBox)
                return "Generate Point/Line/Circle Array within BoundingBox";
            else if (poly == Tools.PolyHedron.Arrange.Enclosing)
                return "Generate Circle/Sphere to Enclosing";

            return "Pack Polyhedron to Enclosing";
        }
    }
}
