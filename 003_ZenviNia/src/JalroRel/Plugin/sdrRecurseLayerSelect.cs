/*
 * Selects every selectable object on the active document's current layer and on all layers nested
 * beneath it, then redraws the views. selectLayerObjectsAndChildren selects one layer's objects
 * and then recurses into each layer whose parent id matches, so the whole subtree is walked
 * depth-first.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using ZenviNia.BullAnt;

namespace ZenviNia.JalroRel.Plugin
{
	public class sdrRecurseLayerSelect : Rhino.Commands.Command
	{
		public override Guid Id { get {return new Guid("{2CF5D51B-DC07-49b9-A342-81CBB60A8643}");} }
		public override string EnglishName{get {return "ggUtilSelectLayerObjectsSub"; }}
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // The command works on RhinoDoc.ActiveDoc rather than on the doc argument.
            selectLayerObjectsAndChildren(RhinoDoc.ActiveDoc.Layers.CurrentLayer);
            RhinoDoc.ActiveDoc.Views.Redraw();
            return Result.Success;
        }
        private void selectLayerObjectsAndChildren(Layer layer)
        {
            RhinoObject[] rhobjs = RhinoDoc.ActiveDoc.Objects.FindByLayer(layer);
            if (rhobjs != null)
            {
                foreach (var rhobj in rhobjs)
                {
                    // Null entries and objects that report themselves not selectable are skipped.
                    if (rhobj != null && rhobj.IsSelectable())
                        RhinoDoc.ActiveDoc.Objects.Select(rhobj.Id);
                }
            }
            Guid parentId = layer.Id;
            // Each call scans the whole layer table for direct children. For example, with current
            // layer A, child B and grandchild C, A's scan finds B, B's scan finds C, and C's scan
            // finds nothing, which ends the recursion.
            for (int i = 0; i < RhinoDoc.ActiveDoc.Layers.Count; i++)
            {
                Layer child = RhinoDoc.ActiveDoc.Layers[i];
                if(child != null)
                    if (child.ParentLayerId == parentId)
                        selectLayerObjectsAndChildren(child);
            }
        }
    }
}
