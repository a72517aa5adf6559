/*
 * Turns a list of object GUIDs from the active Rhino document into four data trees describing the
 * contents of their block instances. SolveInstance resolves each GUID and passes the instance to
 * breakBlock, starting with an identity transform and the branch path of the input plus the item
 * index. breakBlock appends each non-block piece's transformed copy, layer name and object name
 * under that path. It then recurses into nested instances under extended paths. The outputs are
 * written only after every input has resolved to a block instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.DocObjects;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Breaks Rhino block instance into constituent geometry
    /// </summary>
    public class BreakBlocks : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the BreakBlocks class.
        /// </summary>
        public BreakBlocks() : base("Break Block", "BreakBlk", "Break Rhino blocks into constituent geometry", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        /// <summary>
        /// Exposure for component if placed on ribbon bar
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Registers the input parameters.
        /// </summary>
        /// <param name="pManager">The manager.</param>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Identifier", "I", "List instance definition GUIDs", GH_ParamAccess.list);
        }
        /// <summary>
        /// Registers the output parameters.
        /// </summary>
        /// <param name="pManager">The manager.</param>
        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry within block instances", GH_ParamAccess.list);
            pManager.AddTextParameter("Layer", "L", "Rhino Layer of each item of geometry", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "N", "Name", GH_ParamAccess.item);
            pManager.AddTextParameter("Block Name", "BN", "Block Name", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_String> names = new List<GH_String>();
            if (DA.GetDataList(0, names))
            {
                GH_Structure<IGH_GeometricGoo> geometry0 = new GH_Structure<IGH_GeometricGoo>();
                GH_Structure<GH_String> layers0 = new GH_Structure<GH_String>();
                GH_Structure<GH_String> objectNames0 = new GH_Structure<GH_String>();
                GH_Structure<GH_String> blockNames0 = new GH_Structure<GH_String>();
                for (int j = 0; j < names.Count; j++)
                {
                    GH_Path treepath = DA.ParameterTargetPath(0).AppendElement(j);
                    // Text that is not in GUID format makes the Guid constructor throw a
                    // FormatException.
                    Guid guid = new Guid(names[j].Value);
                    RhinoObject ro = Rhino.RhinoDoc.ActiveDoc.Objects.Find(guid);
                    if (ro == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Guid " + names[j].Value + " is not associated with any object in the model");
                        // Returning here skips the SetDataTree calls below, so results already
                        // gathered for earlier inputs are not output either.
                        return;
                    }
                    if (!(ro is InstanceObject instObj))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Guid " + names[j].Value + " is does not refer to a Rhino block");
                        return;
                    }
                    // A uniform scale of 1 about the origin is the identity, so top-level pieces
                    // are placed by their explode transforms alone.
                    breakBlock(instObj, Transform.Scale(Point3d.Origin, 1), treepath, geometry0, layers0, blockNames0, objectNames0);
                }
                // Each tree has one branch per instance: the input index appended to the input
                // path, plus one element per nesting level.
                DA.SetDataTree(0, geometry0);
                DA.SetDataTree(1, layers0);
                DA.SetDataTree(2, objectNames0);
                DA.SetDataTree(3, blockNames0);
            }
        }
        private void breakBlock(InstanceObject toBreak, Transform xForm, GH_Path treepath, GH_Structure<IGH_GeometricGoo> geometry0, GH_Structure<GH_String> layers0, GH_Structure<GH_String> blockNames0, GH_Structure<GH_String> objectNames0)
        {
            // Nested instances are collected here and broken only after every direct piece of this
            // instance has been appended.
            List<InstanceObject> tobreaks = new List<InstanceObject>();
            RhinoObject[] objs = new RhinoObject[0];
            ObjectAttributes[] atts = new ObjectAttributes[0];
            Transform[] xfs = new Transform[0];
            // The definition name is added once per instance, nested ones included, so this tree
            // holds one name per branch while the geometry tree holds one item per piece.
            blockNames0.Append(new GH_String(toBreak.InstanceDefinition.Name), treepath);
            // Passing false explodes one level only, so nested blocks come back as InstanceObject
            // pieces; objs, atts and xfs are parallel arrays indexed by piece.
            toBreak.Explode(false, out objs, out atts, out xfs); //Explode Rhino block instances
            Transform xFormCombo;
            for (int i = 0; i < objs.Length; ++i)
            {
                RhinoObject ro = objs[i];
                if (ro is InstanceObject io)
                    tobreaks.Add(io);
                else
                {
                    // The piece is placed by this instance's transform xfs[i] and then by the
                    // parents' transform xForm.
                    GeometryBase single = ro.Geometry.Duplicate();
                    single.Transform(xForm * xfs[i]);
                    geometry0.Append(GH_Convert.ToGeometricGoo(single), treepath);
                    // The piece's layer index is resolved to a name through the active document's
                    // layer table.
                    layers0.Append(new GH_String(Rhino.RhinoDoc.ActiveDoc.Layers[atts[i].LayerIndex].Name), treepath);
                    objectNames0.Append(new GH_String(atts[i].Name), treepath);
                }
            }
            // Under Transform multiplication, toBreak.InstanceXform is applied first and then
            // xForm, so deeper levels inherit the accumulated placement.
            xFormCombo = xForm * toBreak.InstanceXform;
            // Nested instance i gets branch treepath + i. For example, with input path {0} and
            // input index 2, the second nested block becomes {0;2;1}.
            if (tobreaks.Count > 0)
                for (int i = 0; i < tobreaks.Count; ++i)
                    breakBlock(tobreaks[i], xFormCombo, treepath.AppendElement(i), geometry0, layers0, blockNames0, objectNames0);
        }

        /// <summary>
        /// Recursive walk over raw definition objects rather than exploded pieces, carrying one
        /// accumulated transform and writing n1 and n2 as the name entries for every piece it
        /// appends.
        /// </summary>
        private void breakBlockEnumerable(RhinoObject[] objs, Transform xForm, GH_Path treepath, GH_Structure<IGH_GeometricGoo> geometry0, GH_Structure<GH_String> layers0, string n1, GH_Structure<GH_String> objectNames0, string n2, GH_Structure<GH_String> blockNames0)
        {
            List<InstanceObject> tobreaks = new List<InstanceObject>();
            for (int i = 0; i < objs.Length; ++i)
            {
                RhinoObject ro = objs[i];
                if (ro is InstanceObject io)
                    tobreaks.Add(io);
                else
                {
                    // Duplicating keeps the transform from changing the document's own object
                    // geometry.
                    GeometryBase single = ro.Geometry.Duplicate();                    
                    single.Transform(xForm);
                    geometry0.Append(GH_Convert.ToGeometricGoo(single), treepath);
                    layers0.Append(new GH_String(Rhino.RhinoDoc.ActiveDoc.Layers[ro.Attributes.LayerIndex].Name), treepath);
                    // n1 and n2 are appended without a path argument, unlike the geometry and
                    // layer entries.
                    objectNames0.Append(new GH_String(n1));
                    blockNames0.Append(new GH_String(n2));
                }
            }
            if (tobreaks.Count > 0)
                for (int i = 0; i < tobreaks.Count; ++i)
                {
                    InstanceObject io = tobreaks[i];
                    InstanceDefinition insDef = io.InstanceDefinition;
                    if (insDef == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unable to find block instance definition");
                        // A missing definition stops processing of the remaining nested instances
                        // at this level, not just the current one.
                        return;
                    }
                    // Here io.InstanceXform * xForm applies xForm first and then the nested
                    // instance transform. The definition name goes in as n1 and the instance name
                    // as n2.
                    breakBlockEnumerable(insDef.GetObjects(), io.InstanceXform * xForm, treepath.AppendElement(i), geometry0, layers0, insDef.Name, objectNames0, io.Name, blockNames0);
                }
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon08;
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{FAB01926-8335-463C-9C73-07A6ED47C770}");
    }
}
