/*
 * Defines four hidden Grasshopper components that work against Rhino's active document or convert
 * input text. FractionalToDouble turns fractional-feet text into a number through valleBex.
 * ObjectsByColor and ObjectsByLayer enumerate document objects once with default
 * ObjectEnumeratorSettings and sort their ids into one branch per requested colour or layer name.
 * CreateBlock finds a block instance by id, explodes it, and outputs its transformed geometry with
 * layer and name lists aligned to it. Each component reads RhinoDoc.ActiveDoc at solve time, so
 * results follow whichever document is active when Grasshopper recomputes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ZenviNia.Ifc;

using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper;
using Rhino.Geometry.Collections;
using Grasshopper.Kernel.Parameters;

namespace ZenviNia.GH.BullAnt
{
    public class FractionalToDouble : GH_Component
    {
      /// <summary>
      /// Name, nickname and description come from StringTable.nqc lookups; category and subcategory
      /// come from ComponentIdentifiers.
      /// </summary>
      public FractionalToDouble() : base(StringTable.nqc(36319), StringTable.nqc(36231), StringTable.nqc(46800), ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
      /// <summary>
      /// Hidden exposure keeps the component off the toolbar panels, while definitions that already
      /// contain it still load it.
      /// </summary>
      public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
      protected override void RegisterInputParams(GH_InputParamManager pManager)
      {
        pManager.AddTextParameter("Fractional Feet", "Fractional Feet", "Fractional Feet", GH_ParamAccess.item);
      }
      protected override void RegisterOutputParams(GH_OutputParamManager pManager)
      {
        pManager.AddNumberParameter("Number", "Number", "Number", GH_ParamAccess.item);
      }
      /// <summary>
      /// Returns without output when the input is empty. The text is passed unchanged to
      /// valleBex.FractionalFeetToNumber.
      /// </summary>
      protected override void SolveInstance(IGH_DataAccess DA)
      {
        string value = "";
        if(!DA.GetData(0, ref value))
          return;
        DA.SetData( 0, valleBex.FractionalFeetToNumber(value));
      }
      /// <summary>
      /// This Guid identifies the component in saved definitions; changing it stops existing files
      /// from finding it.
      /// </summary>
      public override Guid ComponentGuid
      {
        get { return new Guid("F0BA6756-E07B-402B-B51E-363753FA3FD3"); }
      }
      protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon35; } }
    }
    public class ObjectsByColor : GH_Component
    {
      public ObjectsByColor() : base(StringTable.nqc(36245), StringTable.nqc(36164), StringTable.nqc(36186), ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
      public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
      protected override void RegisterInputParams(GH_InputParamManager pManager)
      {
        pManager.AddColourParameter("Colours", "Colours", "Colours to search", GH_ParamAccess.list);
      }
      protected override void RegisterOutputParams(GH_OutputParamManager pManager)
      {
        pManager.AddGenericParameter("Objects", "Objects", "Objects", GH_ParamAccess.list);
      }
      protected override void SolveInstance(IGH_DataAccess DA)
      {
        List<GH_Colour> cols = new List<GH_Colour>();
        // Nothing is output when the colour input has no data.
        if(DA.GetDataList(0, cols))
        {
          // colours and ids are parallel lists: ids[i] collects objects whose colour equals
          // colours[i], and index i later becomes output branch {i}.
          List<System.Drawing.Color> colours = new List<System.Drawing.Color>(cols.Count);
          List<List<GH_Guid>> ids = new List<List<GH_Guid>>(cols.Count);
          for(int i = 0; i < cols.Count; i++)
          {
            colours.Add(cols[i].Value);
            ids.Add(new List<GH_Guid>());
          }
          foreach(RhinoObject ro in RhinoDoc.ActiveDoc.Objects.GetObjectList(new ObjectEnumeratorSettings()))
          {
            System.Drawing.Color col;
            // Only objects coloured by object use their own colour; every other colour source,
            // such as by material or by parent, falls back to the layer colour.
            if(ro.Attributes.ColorSource == ObjectColorSource.ColorFromObject)
              col = ro.Attributes.ObjectColor;
            else
              col = RhinoDoc.ActiveDoc.Layers[ro.Attributes.LayerIndex].Color;
            // An object goes to the first matching entry only; with red at input indices 0 and 2,
            // every red object lands in ids[0] and none in ids[2].
            for(int i = 0; i < colours.Count; i++)
            {
              if(col == colours[i])
              {
                ids[i].Add(new GH_Guid(ro.Id));
                break;
              }
            }
          }
          GH_Structure<GH_Guid> tree = new GH_Structure<GH_Guid>();
          for(int i = 0; i < ids.Count; i++)
          {
            if(ids.Count > 0)
              tree.AppendRange(ids[i], new GH_Path(i));
          }
          // The result is written as a tree even though the output was registered with list
          // access.
          DA.SetDataTree(0, tree);
        }
      }
      public override Guid ComponentGuid
      {
        get { return new Guid("D6D54111-BFE7-4F82-A270-3B343A281F4F"); }
      }
      protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon04; } }
    }
    public class ObjectsByLayer : GH_Component
    {
      /// <summary>
      /// All five constructor strings come from StringTable.nqc, with one lookup shared by category
      /// and subcategory.
      /// </summary>
      public ObjectsByLayer() : base(StringTable.nqc(36150), StringTable.nqc(36050), StringTable.nqc(36072), StringTable.nqc(36015), StringTable.nqc(36015)) { }
      public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
      protected override void RegisterInputParams(GH_InputParamManager pManager)
      {
        pManager.AddTextParameter("Layers", "Layers", "Layers to search", GH_ParamAccess.list);
      }
      protected override void RegisterOutputParams(GH_OutputParamManager pManager)
      {
        pManager.AddGenericParameter("Objects", "Objects", "Objects", GH_ParamAccess.list);
      }
      protected override void SolveInstance(IGH_DataAccess DA)
      {
        List<GH_String> layers = new List<GH_String>();
        if(DA.GetDataList(0, layers))
        {
          List<string> layerStrings = new List<string>(layers.Count);
          GH_Structure<GH_Guid> tree = new GH_Structure<GH_Guid>();
          List<List<GH_Guid>> ids = new List<List<GH_Guid>>();
          for(int i = 0; i < layers.Count; i++)
          {
            layerStrings.Add(layers[i].Value);
            ids.Add(new List<GH_Guid>());
          }
          foreach(RhinoObject ro in RhinoDoc.ActiveDoc.Objects.GetObjectList(new ObjectEnumeratorSettings()))
          {
            // Only the layer's own Name is compared, not its parent path, so same-named sublayers
            // under different parents all match.
            string name = RhinoDoc.ActiveDoc.Layers[ro.Attributes.LayerIndex].Name;
            for(int i = 0; i < layerStrings.Count; i++)
            {
              // string.Compare without options is case-sensitive and culture-based; an object is
              // added under the first matching input name only.
              if(string.Compare(name, layerStrings[i]) == 0)
              {
                ids[i].Add(new GH_Guid(ro.Id));
                break;
              }
            }
          }
          // Branch {i} holds the ids for the i-th layer name, following input order.
          for(int i = 0; i < ids.Count; i++)
          {
            if(ids.Count > 0)
              tree.AppendRange(ids[i], new GH_Path(i));
          }
          DA.SetDataTree(0, tree);
        }
      }
      public override Guid ComponentGuid
      {
        get { return new Guid("39F9C7F2-ED20-4473-A2D0-AEA56FFD0E20"); }
      }
      protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon04; } }
    }
    public class CreateBlock : GH_Component
    {
      public CreateBlock() : base(StringTable.nqc(35876), StringTable.nqc(35892), StringTable.nqc(46025), ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
      public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
      protected override void RegisterInputParams(GH_InputParamManager pManager)
      {
        pManager.AddTextParameter("Block Reference", "Block Reference", "Block Reference", GH_ParamAccess.item);
      }
      protected override void RegisterOutputParams(GH_OutputParamManager pManager)
      {
        pManager.AddGeometryParameter("Geometry", "Geometry", "List of goemetry in block", GH_ParamAccess.item);
        pManager.AddTextParameter("Layers", "Layers", "List of layer associated to each geometry in block", GH_ParamAccess.item);
        pManager.AddTextParameter("Names", "Names", "List of name associated to each geometry in block", GH_ParamAccess.item);
      }
      protected override void SolveInstance(IGH_DataAccess DA)
      {
        GH_String block = null;
        if (DA.GetData(0, ref block))
        {
          // The input must be Guid text; new Guid throws on any other format before the document
          // lookup runs.
          Guid id = new Guid(block.Value);
          RhinoObject ro = RhinoDoc.ActiveDoc.Objects.Find(id);
          if (ro == null)
          {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Guid:" + block.Value +" doesn't exist in Rhino" );
            return;
          }
          else if (ro as InstanceObject == null)
          {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Guid:" + block.Value + " doesn't exist in Rhino" );
            return;
          }
          List<IGH_GeometricGoo> geometry = new List<IGH_GeometricGoo>();
          List<GH_String> layers = new List<GH_String>();
          List<GH_String> names = new List<GH_String>();
          // These empty arrays only satisfy the out parameters; Explode replaces them.
          RhinoObject[] rhinoObjs = new RhinoObject[0];
          ObjectAttributes[] rhinoAttribs = new ObjectAttributes[0];
          Transform[] rhinoTransforms = new Transform[0];
          (ro as InstanceObject).Explode(true, out rhinoObjs, out rhinoAttribs, out rhinoTransforms);
          for (int i = 0; i < rhinoObjs.Length; i++)
          {
            // Geometry is duplicated before transforming so the document's block geometry is left
            // unchanged.
            GeometryBase obj = rhinoObjs[i].Geometry.Duplicate();
            obj.Transform(rhinoTransforms[i]);
            IGH_GeometricGoo goo = GH_Convert.ToGeometricGoo(obj);
            // Geometry that cannot become goo is reported but still added as null, which keeps
            // geometry, layers and names aligned index by index.
            if (goo == null)
              valleBex.printMessage("Unsupported Geometry:" + obj.ToString());
            geometry.Add(goo);
            // Layer names come from the active document's layer table through each exploded
            // object's own attributes.
            Layer layer = RhinoDoc.ActiveDoc.Layers[rhinoAttribs[i].LayerIndex];
            layers.Add(new GH_String(layer.Name));
            names.Add(new GH_String(rhinoAttribs[i].Name));
          }
          // The three outputs are set as lists although they were registered with item access.
          DA.SetDataList(0, geometry);
          DA.SetDataList(1, layers);
          DA.SetDataList(2, names);
        }
      }
      public override Guid ComponentGuid
      {
        get { return new Guid("CB1D5AFB-BBD2-4993-AFA2-883B7A3C14F4"); }
      }
      protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon08; } }
    }
}
