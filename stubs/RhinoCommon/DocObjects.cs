// Stand-in for the CAD program's SDK: document objects, references, attributes, layers and blocks.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;
using Point = Rhino.Geometry.Point;

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType : uint
    {
        None = 0,
        Point = 1,
        PointSet = 2,
        Curve = 4,
        Surface = 8,
        Brep = 0x10,
        Mesh = 0x20,
        Light = 0x100,
        Annotation = 0x200,
        InstanceDefinition = 0x800,
        InstanceReference = 0x1000,
        TextDot = 0x2000,
        Grip = 0x4000,
        Detail = 0x8000,
        Hatch = 0x10000,
        MorphControl = 0x20000,
        SubD = 0x40000,
        BrepLoop = 0x80000,
        PolysrfFilter = 0x200000,
        EdgeFilter = 0x400000,
        PolyedgeFilter = 0x800000,
        MeshVertex = 0x01000000,
        MeshEdge = 0x02000000,
        MeshFace = 0x04000000,
        Cage = 0x08000000,
        Phantom = 0x10000000,
        ClipPlane = 0x20000000,
        Extrusion = 0x40000000,
        AnyObject = 0xFFFFFFFF
    }

    public enum ObjectColorSource
    {
        ColorFromLayer = 0,
        ColorFromObject = 1,
        ColorFromMaterial = 2,
        ColorFromParent = 3
    }

    public abstract class ModelComponent
    {
        public virtual Guid Id { get; set; } = Guid.NewGuid();
        public virtual string Name { get; set; } = "";
    }

    public class ObjectAttributes
    {
        private Dictionary<string, string> m_userStrings = new Dictionary<string, string>();

        public string Name { get; set; } = "";
        public int LayerIndex { get; set; }
        // Colours are kept as plain ARGB values, as the CAD program stores them (never a named colour).
        private Color m_objectColor = Color.FromArgb(Color.Black.ToArgb());
        public Color ObjectColor { get => m_objectColor; set => m_objectColor = Color.FromArgb(value.ToArgb()); }
        public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;

        public ObjectAttributes Duplicate()
        {
            ObjectAttributes copy = (ObjectAttributes)MemberwiseClone();
            copy.m_userStrings = new Dictionary<string, string>(m_userStrings);
            return copy;
        }

        /// <summary>
        /// m_userStrings is never filled, so this gives null for every key in this stub; the CAD
        /// program returns the string stored on the object under that key.
        /// </summary>
        public string GetUserString(string key)
        {
            return m_userStrings.TryGetValue(key, out string value) ? value : null;
        }
    }

    public class RhinoObject : ModelComponent
    {
        private ObjectAttributes m_attributes;

        internal RhinoObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes)
        {
            Document = doc;
            Geometry = geometry;
            m_attributes = attributes == null ? (doc == null ? new ObjectAttributes() : doc.CreateDefaultAttributes()) : attributes.Duplicate();
        }

        // Makes the document object that holds this kind of geometry.
        internal static RhinoObject Create(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes)
        {
            switch (geometry)
            {
                case Point _:
                    return new PointObject(doc, geometry, attributes);
                case PointCloud _:
                    return new PointCloudObject(doc, geometry, attributes);
                case Curve _:
                    return new CurveObject(doc, geometry, attributes);
                case Extrusion _:
                    return new ExtrusionObject(doc, geometry, attributes);
                case Brep _:
                    return new BrepObject(doc, geometry, attributes);
                case Mesh _:
                    return new MeshObject(doc, geometry, attributes);
                case TextDot _:
                    return new TextDotObject(doc, geometry, attributes);
                case InstanceReferenceGeometry _:
                    return new InstanceObject(doc, geometry, attributes);
                default:
                    return new RhinoObject(doc, geometry, attributes);
            }
        }

        public RhinoDoc Document { get; internal set; }
        public GeometryBase Geometry { get; internal set; }
        public uint RuntimeSerialNumber { get; internal set; }
        public bool IsDeleted { get; internal set; }
        public bool IsHidden { get; internal set; }
        internal bool IsSelectedState { get; set; }

        public ObjectAttributes Attributes
        {
            get { return m_attributes; }
            set { m_attributes = value == null ? new ObjectAttributes() : value.Duplicate(); }
        }

        public override string Name
        {
            get { return m_attributes.Name; }
            set { m_attributes.Name = value; }
        }

        public virtual ObjectType ObjectType => ObjectType.None;

        // Object types a selection filter may match this object with.
        internal virtual ObjectType FilterTypes => ObjectType;

        /// <summary>
        /// Only deletion and hiding count here; the CAD program also refuses objects that are
        /// locked or sit on a locked or hidden layer.
        /// </summary>
        public bool IsSelectable()
        {
            return !IsDeleted && !IsHidden;
        }

        /// <summary>
        /// checkSubObjects is ignored, so a selected sub-object such as a single face never counts;
        /// the CAD program reports selected sub-objects when that flag is set.
        /// </summary>
        public int IsSelected(bool checkSubObjects)
        {
            return IsSelectedState ? 1 : 0;
        }

        public int Select(bool on)
        {
            if (on && !IsSelectable())
                return 0;
            IsSelectedState = on;
            return on ? 1 : 0;
        }

        internal virtual string Describe()
        {
            return GetType().Name.Replace("Object", "") + " (" + (Geometry == null ? "none" : Geometry.GetType().Name) + ")";
        }

        public override string ToString()
        {
            return "#" + RuntimeSerialNumber + " " + Describe();
        }
    }

    public class PointObject : RhinoObject
    {
        internal PointObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes) : base(doc, geometry, attributes)
        {
        }

        public Point PointGeometry => (Point)Geometry;
        public override ObjectType ObjectType => ObjectType.Point;
        internal override string Describe() => "Point " + StandIn.CommandLine.Format(PointGeometry.Location);
    }

    public class PointCloudObject : RhinoObject
    {
        internal PointCloudObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes) : base(doc, geometry, attributes)
        {
        }

        public PointCloud PointCloudGeometry => (PointCloud)Geometry;
        public override ObjectType ObjectType => ObjectType.PointSet;
        internal override string Describe() => "PointCloud " + PointCloudGeometry.Count + " points";
    }

    public class CurveObject : RhinoObject
    {
        internal CurveObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes) : base(doc, geometry, attributes)
        {
        }

        public Curve CurveGeometry => (Curve)Geometry;
        public override ObjectType ObjectType => ObjectType.Curve;

        internal override string Describe()
        {
            Curve c = CurveGeometry;
            return "Curve (" + c.GetType().Name + ") length " + StandIn.CommandLine.Format(c.GetLength()) + (c.IsClosed ? " closed" : "");
        }
    }

    public class BrepObject : RhinoObject
    {
        internal BrepObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes) : base(doc, geometry, attributes)
        {
        }

        public Brep BrepGeometry => (Brep)Geometry;
        public override ObjectType ObjectType => ObjectType.Brep;
        internal override ObjectType FilterTypes => BrepGeometry.Faces.Count == 1 ? ObjectType.Brep | ObjectType.Surface : ObjectType.Brep | ObjectType.PolysrfFilter;

        internal override string Describe()
        {
            Brep b = BrepGeometry;
            return "Brep " + b.Faces.Count + " faces " + b.Edges.Count + " edges" + (b.IsSolid ? " closed" : " open");
        }
    }

    public class ExtrusionObject : RhinoObject
    {
        internal ExtrusionObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes) : base(doc, geometry, attributes)
        {
        }

        public Extrusion ExtrusionGeometry => (Extrusion)Geometry;
        public override ObjectType ObjectType => ObjectType.Extrusion;
        internal override ObjectType FilterTypes => ObjectType.Extrusion | ObjectType.Brep | ObjectType.Surface;

        internal override string Describe()
        {
            Brep b = ExtrusionGeometry.ToBrep();
            return "Extrusion " + (b == null ? 0 : b.Faces.Count) + " faces";
        }
    }

    public class MeshObject : RhinoObject
    {
        internal MeshObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes) : base(doc, geometry, attributes)
        {
        }

        public Mesh MeshGeometry => (Mesh)Geometry;
        public override ObjectType ObjectType => ObjectType.Mesh;
        internal override string Describe() => "Mesh " + MeshGeometry.Vertices.Count + " vertices " + MeshGeometry.Faces.Count + " faces";
    }

    public class TextDotObject : RhinoObject
    {
        internal TextDotObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes) : base(doc, geometry, attributes)
        {
        }

        public TextDot TextDotGeometry => (TextDot)Geometry;
        public override ObjectType ObjectType => ObjectType.TextDot;
        internal override string Describe() => "TextDot \"" + TextDotGeometry.Text + "\" at " + StandIn.CommandLine.Format(TextDotGeometry.Point);
    }

    public class InstanceObject : RhinoObject
    {
        internal InstanceObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes) : base(doc, geometry, attributes)
        {
        }

        internal InstanceReferenceGeometry Reference => (InstanceReferenceGeometry)Geometry;
        public override ObjectType ObjectType => ObjectType.InstanceReference;
        public Transform InstanceXform => Reference.Xform;
        public Point3d InsertionPoint => InstanceXform * Point3d.Origin;

        public InstanceDefinition InstanceDefinition => Document?.InstanceDefinitions.FindId(Reference.ParentIdefId);

        // Gives the definition's objects with this instance's placement (nested blocks are opened
        // when explodeNestedInstances is set).
        public void Explode(bool explodeNestedInstances, out RhinoObject[] pieces, out ObjectAttributes[] pieceAttributes, out Transform[] pieceTransforms)
        {
            List<RhinoObject> objects = new List<RhinoObject>();
            List<Transform> xforms = new List<Transform>();
            Collect(this, InstanceXform, explodeNestedInstances, objects, xforms);
            pieces = objects.ToArray();
            pieceAttributes = objects.Select(o => o.Attributes.Duplicate()).ToArray();
            pieceTransforms = xforms.ToArray();
        }

        private static void Collect(InstanceObject instance, Transform xform, bool nested, List<RhinoObject> objects, List<Transform> xforms)
        {
            InstanceDefinition definition = instance.InstanceDefinition;
            if (definition == null)
                return;
            foreach (RhinoObject piece in definition.GetObjects())
            {
                if (nested && piece is InstanceObject inner)
                {
                    Collect(inner, xform * inner.InstanceXform, true, objects, xforms);
                    continue;
                }
                objects.Add(piece);
                xforms.Add(xform);
            }
        }

        internal override string Describe()
        {
            InstanceDefinition definition = InstanceDefinition;
            return "Instance of " + (definition == null ? "?" : definition.Name) + " at " + StandIn.CommandLine.Format(InsertionPoint);
        }
    }

    public class RhinoReplaceObjectEventArgs : EventArgs
    {
        internal RhinoReplaceObjectEventArgs(RhinoDoc doc, RhinoObject oldObject, RhinoObject newObject)
        {
            Document = doc;
            OldRhinoObject = oldObject;
            NewRhinoObject = newObject;
        }

        public RhinoDoc Document { get; }
        public RhinoObject OldRhinoObject { get; }
        public RhinoObject NewRhinoObject { get; }
    }

    public class ObjRef : IDisposable
    {
        private readonly RhinoObject m_object;
        private readonly Guid m_id;

        public ObjRef(RhinoObject rhinoObject)
        {
            m_object = rhinoObject;
            m_id = rhinoObject.Id;
        }

        internal ObjRef(RhinoObject rhinoObject, ComponentIndex component) : this(rhinoObject)
        {
            GeometryComponentIndex = component;
        }

        public Guid ObjectId => m_id;
        public ComponentIndex GeometryComponentIndex { get; } = ComponentIndex.Unset;

        public RhinoObject Object()
        {
            return m_object;
        }

        private GeometryBase m_geometry;

        // The object's geometry as the CAD program hands it out: a copy, made once for this reference, so that a
        // command changing it leaves the document object as it was until the command replaces the object.
        public GeometryBase Geometry()
        {
            if (m_geometry == null && m_object?.Geometry != null)
                m_geometry = m_object.Geometry.Duplicate();
            return m_geometry;
        }

        public Point Point()
        {
            return Geometry() as Point;
        }

        public Curve Curve()
        {
            if (GeometryComponentIndex.ComponentIndexType == ComponentIndexType.BrepEdge)
                return Edge();
            return Geometry() as Curve;
        }

        public Brep Brep()
        {
            if (Geometry() is Extrusion extrusion)
                return extrusion.ToBrep();
            return Geometry() as Brep;
        }

        public Mesh Mesh()
        {
            return Geometry() as Mesh;
        }

        public BrepEdge Edge()
        {
            Brep brep = Brep();
            if (brep == null || GeometryComponentIndex.ComponentIndexType != ComponentIndexType.BrepEdge)
                return null;
            return brep.Edges[GeometryComponentIndex.Index];
        }

        /// <summary>
        /// Does nothing here; in RhinoCommon it releases the native reference the ObjRef holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ObjectEnumeratorSettings
    {
        public bool NormalObjects { get; set; } = true;
        public bool HiddenObjects { get; set; }
        public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;
    }

    public class Layer : ModelComponent
    {
        internal RhinoDoc m_doc;

        public int LayerIndex { get; internal set; } = -1;
        private Color m_color = Color.FromArgb(Color.Black.ToArgb());
        public Color Color { get => m_color; set => m_color = Color.FromArgb(value.ToArgb()); }
        public Guid ParentLayerId { get; set; } = Guid.Empty;
        public bool IsVisible { get; set; } = true;
        public bool IsLocked { get; set; }
        public bool IsDeleted { get; internal set; }
        public bool IsValid => !string.IsNullOrEmpty(Name);

        public string FullPath
        {
            get
            {
                Layer parent = ParentLayerId == Guid.Empty || m_doc == null ? null : m_doc.Layers.FindId(ParentLayerId);
                return parent == null ? Name : parent.FullPath + "::" + Name;
            }
        }

        public Layer[] GetChildren()
        {
            if (m_doc == null)
                return null;
            Layer[] children = m_doc.Layers.Where(l => !l.IsDeleted && l.ParentLayerId == Id).ToArray();
            return children.Length == 0 ? null : children;
        }

        internal void CopyFrom(Layer other)
        {
            Name = other.Name;
            Color = other.Color;
            ParentLayerId = other.ParentLayerId;
            IsVisible = other.IsVisible;
            IsLocked = other.IsLocked;
        }

        public override string ToString()
        {
            return FullPath;
        }
    }

    public class InstanceDefinition : ModelComponent
    {
        internal readonly List<RhinoObject> m_objects = new List<RhinoObject>();
        public int Index { get; internal set; }
        public string Description { get; internal set; } = "";
        public bool IsDeleted { get; internal set; }

        public RhinoObject[] GetObjects()
        {
            return m_objects.ToArray();
        }
    }
}

namespace Rhino.Geometry
{
    // Placement of a block definition.
    public class InstanceReferenceGeometry : GeometryBase
    {
        public InstanceReferenceGeometry(Guid instanceDefinitionId, Transform transform)
        {
            ParentIdefId = instanceDefinitionId;
            Xform = transform;
        }

        public Guid ParentIdefId { get; }
        public Transform Xform { get; private set; }

        public override GeometryBase Duplicate()
        {
            return new InstanceReferenceGeometry(ParentIdefId, Xform);
        }

        public override bool Transform(Transform xform)
        {
            Xform = xform * Xform;
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            BoundingBox box = BoundingBox.Empty;
            InstanceDefinition definition = RhinoDoc.ActiveDoc?.InstanceDefinitions.FindId(ParentIdefId);
            if (definition == null)
                return box;
            foreach (RhinoObject piece in definition.GetObjects())
            {
                GeometryBase copy = piece.Geometry.Duplicate();
                copy.Transform(Xform);
                box.Union(copy.GetBoundingBox(accurate));
            }
            return box;
        }
    }
}
