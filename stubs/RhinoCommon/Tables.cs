// Stand-in for the CAD program's SDK: the document's object, layer, block and view tables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;
using Point = Rhino.Geometry.Point;

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly RhinoDoc m_doc;
        private readonly List<RhinoObject> m_objects = new List<RhinoObject>();

        internal ObjectTable(RhinoDoc doc)
        {
            m_doc = doc;
        }

        public int Count => m_objects.Count(o => !o.IsDeleted);

        // Every added object prints "#serial Type summary"; the serial is what the getters accept.
        private Guid AddObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null)
                return Guid.Empty;
            RhinoObject obj = RhinoObject.Create(m_doc, geometry.Duplicate(), attributes);
            obj.RuntimeSerialNumber = ++m_doc.m_objectSerial;
            m_objects.Add(obj);
            Console.WriteLine(obj.ToString());
            return obj.Id;
        }
        public Guid Add(GeometryBase geometry, ObjectAttributes attributes) => AddObject(geometry, attributes);
        public Guid AddPoint(Point3d point) => AddObject(new Point(point), null);
        public Guid AddPoint(Point3d point, ObjectAttributes attributes) => AddObject(new Point(point), attributes);
        public Guid AddPointCloud(PointCloud cloud) => AddObject(cloud, null);
        public Guid AddLine(Point3d from, Point3d to) => AddObject(new LineCurve(from, to), null);
        public Guid AddLine(Point3d from, Point3d to, ObjectAttributes attributes) => AddObject(new LineCurve(from, to), attributes);
        public Guid AddLine(Line line) => AddObject(new LineCurve(line), null);
        public Guid AddPolyline(IEnumerable<Point3d> points, ObjectAttributes attributes) => AddObject(new PolylineCurve(points), attributes);
        public Guid AddCircle(Circle circle) => AddObject(new ArcCurve(circle), null);
        public Guid AddCurve(Curve curve) => AddObject(curve, null);
        public Guid AddBrep(Brep brep) => AddObject(brep, null);
        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => AddObject(brep, attributes);
        public Guid AddExtrusion(Extrusion extrusion) => AddObject(extrusion, null);
        public Guid AddExtrusion(Extrusion extrusion, ObjectAttributes attributes) => AddObject(extrusion, attributes);
        public Guid AddMesh(Mesh mesh) => AddObject(mesh, null);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => AddObject(mesh, attributes);
        public Guid AddSurface(Surface surface) => AddObject(Brep.CreateFromSurface(surface), null);
        public Guid AddTextDot(string text, Point3d location) => AddObject(new TextDot(text, location), null);
        public Guid AddTextDot(string text, Point3d location, ObjectAttributes attributes) => AddObject(new TextDot(text, location), attributes);

        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform, ObjectAttributes attributes)
        {
            InstanceDefinition definition = m_doc.InstanceDefinitions[instanceDefinitionIndex];
            if (definition == null)
                return Guid.Empty;
            return AddObject(new InstanceReferenceGeometry(definition.Id, instanceXform), attributes);
        }

        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform)
        {
            return AddInstanceObject(instanceDefinitionIndex, instanceXform, null);
        }

        public RhinoObject Find(Guid id)
        {
            return m_objects.FirstOrDefault(o => o.Id == id && !o.IsDeleted);
        }

        public RhinoObject Find(uint runtimeSerialNumber)
        {
            return m_objects.FirstOrDefault(o => o.RuntimeSerialNumber == runtimeSerialNumber && !o.IsDeleted);
        }

        public RhinoObject[] FindByLayer(Layer layer)
        {
            return m_objects.Where(o => !o.IsDeleted && o.Attributes.LayerIndex == layer.LayerIndex).ToArray();
        }

        public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings)
        {
            return m_objects.Where(o => !o.IsDeleted
                && (o.IsHidden ? settings.HiddenObjects : settings.NormalObjects)
                && (o.FilterTypes & settings.ObjectTypeFilter) != 0).ToList();
        }

        /// <summary>
        /// Both flags are ignored in this stub, unlike the real SDK, which uses them to decide
        /// whether selected lights and grips are included; here every selected object that is not
        /// deleted is returned.
        /// </summary>
        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips)
        {
            return m_objects.Where(o => !o.IsDeleted && o.IsSelectedState).ToList();
        }

        /// <summary>
        /// The quiet flag is ignored here, and unlike the real SDK each successful delete also
        /// writes "#serial deleted" to the console.
        /// </summary>
        public bool Delete(Guid objectId, bool quiet)
        {
            RhinoObject obj = Find(objectId);
            if (obj == null)
                return false;
            obj.IsDeleted = true;
            obj.IsSelectedState = false;
            Console.WriteLine("#" + obj.RuntimeSerialNumber + " deleted");
            return true;
        }

        /// <summary>
        /// The ignoreLayerMode flag has no effect in this stub, whereas the real SDK uses it to
        /// decide how the layer's settings affect hiding.
        /// </summary>
        public bool Hide(Guid objectId, bool ignoreLayerMode)
        {
            RhinoObject obj = Find(objectId);
            if (obj == null || obj.IsHidden)
                return false;
            obj.IsHidden = true;
            obj.IsSelectedState = false;
            return true;
        }

        public bool Hide(RhinoObject obj, bool ignoreLayerMode) => obj != null && Hide(obj.Id, ignoreLayerMode);

        public bool ModifyAttributes(Guid objectId, ObjectAttributes newAttributes, bool quiet)
        {
            RhinoObject obj = Find(objectId);
            if (obj == null || newAttributes == null)
                return false;
            obj.Attributes = newAttributes;
            return true;
        }

        // The new object keeps the id and serial; listeners get the old and new objects.
        public bool Replace(Guid objectId, GeometryBase geometry)
        {
            RhinoObject old = Find(objectId);
            if (old == null || geometry == null)
                return false;
            RhinoObject replacement = RhinoObject.Create(m_doc, geometry.Duplicate(), old.Attributes);
            replacement.Id = old.Id;
            replacement.RuntimeSerialNumber = old.RuntimeSerialNumber;
            replacement.IsHidden = old.IsHidden;
            replacement.IsSelectedState = old.IsSelectedState;
            m_objects[m_objects.IndexOf(old)] = replacement;
            old.IsDeleted = true;
            // Unlike the real SDK, a successful replace also writes the replacement's summary
            // followed by " (replaced)" to the console.
            Console.WriteLine(replacement.ToString() + " (replaced)");
            RhinoDoc.RaiseReplaceRhinoObject(m_doc, old, replacement);
            return true;
        }

        public bool Replace(ObjRef objref, GeometryBase geometry) => objref != null && Replace(objref.ObjectId, geometry);

        public bool Select(Guid objectId) => Select(objectId, true);

        public bool Select(Guid objectId, bool select)
        {
            RhinoObject obj = Find(objectId);
            return obj != null && obj.Select(select) == (select ? 1 : 0);
        }

        public bool Select(ObjRef objref) => objref != null && Select(objref.ObjectId, true);

        public int Select(IEnumerable<Guid> objectIds)
        {
            return objectIds.Count(id => Select(id, true));
        }

        public int UnselectAll()
        {
            int count = 0;
            foreach (RhinoObject obj in m_objects.Where(o => o.IsSelectedState))
            {
                obj.IsSelectedState = false;
                count++;
            }
            return count;
        }

        // deleteOriginal: the object is moved in place (same id); otherwise a moved copy is added.
        public Guid Transform(Guid objectId, Transform xform, bool deleteOriginal)
        {
            RhinoObject obj = Find(objectId);
            if (obj == null)
                return Guid.Empty;
            GeometryBase moved = obj.Geometry.Duplicate();
            if (!moved.Transform(xform))
                return Guid.Empty;
            if (deleteOriginal)
                return Replace(objectId, moved) ? objectId : Guid.Empty;
            return AddObject(moved, obj.Attributes);
        }

        public IEnumerator<RhinoObject> GetEnumerator()
        {
            return m_objects.Where(o => !o.IsDeleted).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class LayerTable : IEnumerable<Layer>
    {
        private readonly RhinoDoc m_doc;
        private readonly List<Layer> m_layers = new List<Layer>();
        private int m_current;

        internal LayerTable(RhinoDoc doc)
        {
            m_doc = doc;
        }

        public int Count => m_layers.Count;

        public Layer this[int index] => index >= 0 && index < m_layers.Count ? m_layers[index] : null;

        public int CurrentLayerIndex => m_current;
        public Layer CurrentLayer => m_layers[m_current];

        public bool SetCurrentLayerIndex(int layerIndex, bool quiet)
        {
            if (this[layerIndex] == null || m_layers[layerIndex].IsDeleted)
                return false;
            m_current = layerIndex;
            return true;
        }

        // Adds a copy of the layer; a sibling with the same name makes it fail (-1).
        public int Add(Layer layer)
        {
            if (layer == null || !layer.IsValid)
                return -1;
            if (m_layers.Any(l => !l.IsDeleted && l.ParentLayerId == layer.ParentLayerId && string.Equals(l.Name, layer.Name, StringComparison.OrdinalIgnoreCase)))
                return -1;
            Layer added = new Layer();
            added.CopyFrom(layer);
            if (layer.Id != Guid.Empty && FindId(layer.Id) == null)
                added.Id = layer.Id;
            added.m_doc = m_doc;
            added.LayerIndex = m_layers.Count;
            m_layers.Add(added);
            return added.LayerIndex;
        }

        public int Add(string layerName, Color layerColor)
        {
            Layer layer = new Layer();
            layer.Name = layerName;
            layer.Color = layerColor;
            return Add(layer);
        }

        public Layer FindId(Guid layerId)
        {
            return m_layers.FirstOrDefault(l => l.Id == layerId);
        }

        public int Find(Guid layerId, bool ignoreDeletedLayers)
        {
            Layer layer = m_layers.FirstOrDefault(l => l.Id == layerId && !(ignoreDeletedLayers && l.IsDeleted));
            return layer == null ? -1 : layer.LayerIndex;
        }

        // Full paths join parent and child names with "::".
        public int FindByFullPath(string layerPath, int notFoundReturnValue)
        {
            Layer layer = m_layers.FirstOrDefault(l => !l.IsDeleted && string.Equals(l.FullPath, layerPath, StringComparison.OrdinalIgnoreCase));
            return layer == null ? notFoundReturnValue : layer.LayerIndex;
        }

        public bool Modify(Layer newSettings, int layerIndex, bool quiet)
        {
            Layer layer = this[layerIndex];
            if (layer == null || newSettings == null)
                return false;
            if (!ReferenceEquals(layer, newSettings))
                layer.CopyFrom(newSettings);
            return true;
        }

        public IEnumerator<Layer> GetEnumerator()
        {
            return m_layers.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class InstanceDefinitionTable : IEnumerable<InstanceDefinition>
    {
        private readonly RhinoDoc m_doc;
        private readonly List<InstanceDefinition> m_definitions = new List<InstanceDefinition>();

        internal InstanceDefinitionTable(RhinoDoc doc)
        {
            m_doc = doc;
        }

        public InstanceDefinition this[int index] => index >= 0 && index < m_definitions.Count ? m_definitions[index] : null;

        // The geometry is stored relative to the base point; returns the new index, or -1 when the name is taken.
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        {
            // Unlike the real SDK, each new definition also writes a "Block name defined (n
            // objects)" line to the console.
            if (string.IsNullOrEmpty(name) || Find(name, true) != null)
                return -1;
            InstanceDefinition definition = new InstanceDefinition();
            definition.Name = name;
            definition.Description = description ?? "";
            definition.Index = m_definitions.Count;
            List<ObjectAttributes> attributeList = attributes == null ? new List<ObjectAttributes>() : attributes.ToList();
            int i = 0;
            Transform toOrigin = Geometry.Transform.Translation(Point3d.Origin - basePoint);
            foreach (GeometryBase piece in geometry)
            {
                GeometryBase copy = piece.Duplicate();
                copy.Transform(toOrigin);
                ObjectAttributes pieceAttributes = i < attributeList.Count ? attributeList[i] : null;
                definition.m_objects.Add(RhinoObject.Create(m_doc, copy, pieceAttributes));
                i++;
            }
            m_definitions.Add(definition);
            Console.WriteLine("Block " + name + " defined (" + definition.m_objects.Count + " objects)");
            return definition.Index;
        }

        public int Add(string name, string description, Point3d basePoint, GeometryBase geometry, ObjectAttributes attributes)
        {
            return Add(name, description, basePoint, new[] { geometry }, new[] { attributes });
        }

        public InstanceDefinition Find(string instanceDefinitionName, bool ignoreDeletedInstanceDefinitions)
        {
            return m_definitions.FirstOrDefault(d => string.Equals(d.Name, instanceDefinitionName, StringComparison.OrdinalIgnoreCase) && !(ignoreDeletedInstanceDefinitions && d.IsDeleted));
        }

        public InstanceDefinition Find(string instanceDefinitionName)
        {
            return Find(instanceDefinitionName, true);
        }

        public InstanceDefinition FindId(Guid id)
        {
            return m_definitions.FirstOrDefault(d => d.Id == id);
        }

        public IEnumerator<InstanceDefinition> GetEnumerator()
        {
            return m_definitions.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ViewTable : IEnumerable<RhinoView>
    {
        private readonly RhinoDoc m_doc;
        private readonly List<RhinoView> m_views = new List<RhinoView>();

        /// <summary>
        /// The stub creates a single view named "Perspective", and ActiveView always returns it,
        /// whereas the real SDK reports whichever view is active.
        /// </summary>
        internal ViewTable(RhinoDoc doc)
        {
            m_doc = doc;
            m_views.Add(new RhinoView("Perspective"));
        }

        public RhinoView ActiveView => m_views[0];

        // A redraw runs the enabled display conduits against each view (they draw nothing here).
        public void Redraw()
        {
            foreach (RhinoView view in m_views)
                DisplayConduit.RunConduits(view);
        }

        public IEnumerator<RhinoView> GetEnumerator()
        {
            return m_views.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
