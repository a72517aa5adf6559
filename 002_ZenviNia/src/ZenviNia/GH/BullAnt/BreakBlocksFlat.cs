using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.DocObjects;
using Grasshopper.Kernel.Types;

namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Breaks Rhino block instance into constituent geometry
    /// </summary>
    public class BreakBlocksFlat : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the BreakBlocksFlat class.
        /// </summary>
        public BreakBlocksFlat() : base("Break Block (flat)", "BreakBlkSlice", "Flattened breaking of single Rhino block instance", ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        /// <summary>
        /// Exposure for component if placed on ribbon bar
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// Registers the input parameters.
        /// </summary>
        /// <param name="pManager">The manager.</param>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Identifier", "ID", "Identifier", GH_ParamAccess.item);
        }
        /// <summary>
        /// Registers the output parameters.
        /// </summary>
        /// <param name="pManager">The manager.</param>
        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry within block instances", GH_ParamAccess.item);
            pManager.AddTextParameter("Layer", "L", "Rhino Layer of each item of geometry", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "N", "If attached, the association name of the block instance", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_String name = null;
            if (DA.GetData(0, ref name))
            {
                // Item access: the component runs once per identifier, and non-GUID text throws
                // FormatException.
                Guid guid = new Guid(name.Value);
                RhinoObject ro = Rhino.RhinoDoc.ActiveDoc.Objects.Find(guid);
                if (ro == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, @"GUID - " + name.Value + " - is not associated with any object in the model");
                    return;
                }
                if (!(ro is InstanceObject))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, @"GUID - " + name.Value + " - is does not refer to a Rhino block");
                    return;
                }
                InstanceObject io = (InstanceObject)ro;
                List<IGH_GeometricGoo> geometry0 = new List<IGH_GeometricGoo>();
                List<GH_String> layers0 = new List<GH_String>();
                List<GH_String> objectNames0 = new List<GH_String>();
                RhinoObject[] objs = new RhinoObject[0];
                ObjectAttributes[] atts = new ObjectAttributes[0];
                Transform[] xfs = new Transform[0];
                // Explode with true flattens all nesting, returning leaf objects with transforms
                // in xfs that already combine every nesting level.
                io.Explode(true, out objs, out atts, out xfs); //Explode Rhino block instances
                for (int i = 0; i < objs.Length; ++i)
                {
                    GeometryBase single = objs[i].Geometry.Duplicate();
                    // Applying xfs[i] places each leaf in model space, since the definition
                    // geometry is stored untransformed.
                    single.Transform(xfs[i]);
                    IGH_GeometricGoo goo = GH_Convert.ToGeometricGoo(single);
                        if (goo == null)
                            valleBex.printMessage("Unable to convert geometry "+ single.ToString());
                    // A null goo is still added so geometry, layer and name lists keep the same
                    // length and index.
                    geometry0.Add(goo);
                    // LayerIndex is used directly as an index into the active document's layer
                    // table.
                    layers0.Add(new GH_String(Rhino.RhinoDoc.ActiveDoc.Layers[atts[i].LayerIndex].Name));
                    objectNames0.Add(new GH_String(atts[i].Name));
                }
                DA.SetDataList(0, geometry0);
                DA.SetDataList(1, layers0);
                DA.SetDataList(2, objectNames0);
            }
        }
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{E70DA26A-924E-4E6E-8360-1DC5666F8911}");
        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon08;
    }
}
