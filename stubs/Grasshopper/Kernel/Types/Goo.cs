// Stand-in for the add-on's data wrappers ("goo"): the interfaces and the generic base classes.
using System;
using GH_IO;
using GH_IO.Serialization;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo : GH_ISerializable
    {
        bool IsValid { get; }
        string IsValidWhyNot { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        string ToString();
        bool CastFrom(object source);
        bool CastTo<T>(out T target);
        object ScriptVariable();
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
        Guid ReferenceID { get; set; }
        bool IsReferencedGeometry { get; }
        bool IsGeometryLoaded { get; }
        BoundingBox GetBoundingBox(Transform xform);
        IGH_GeometricGoo DuplicateGeometry();
        IGH_GeometricGoo Transform(Transform xform);
        IGH_GeometricGoo Morph(SpaceMorph xmorph);
        bool LoadGeometry();
        bool LoadGeometry(RhinoDoc doc);
        void ClearCaches();
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;

        protected GH_Goo()
        {
        }

        protected GH_Goo(T internal_data)
        {
            m_value = internal_data;
        }

        protected GH_Goo(GH_Goo<T> other)
        {
            if (other != null)
                m_value = other.m_value;
        }

        public virtual T Value
        {
            get => m_value;
            set => m_value = value;
        }

        /// <summary>
        /// In Grasshopper, IsValid, TypeName, TypeDescription and ToString are abstract, so each
        /// wrapper must supply them. This stub gives defaults instead: the value is valid whenever
        /// it is not null, the name is that of T, and ToString prints the value or "Null" plus the
        /// type name.
        /// </summary>
        public virtual bool IsValid => m_value != null;
        public virtual string IsValidWhyNot => IsValid ? string.Empty : TypeName + " holds no valid value";
        public virtual string TypeName => typeof(T).Name;
        public virtual string TypeDescription => "Wrapper for " + typeof(T).Name;

        /// <summary>
        /// Grasshopper leaves Duplicate abstract. This stub makes a shallow member-wise copy, so a
        /// reference-type value ends up shared between the original and the copy unless a subclass
        /// overrides this.
        /// </summary>
        public virtual IGH_Goo Duplicate()
        {
            var copy = (GH_Goo<T>)MemberwiseClone();
            return copy;
        }

        public override string ToString() => m_value == null ? "Null " + TypeName : m_value.ToString();

        public virtual bool CastFrom(object source)
        {
            if (source is T t)
            {
                m_value = t;
                return true;
            }
            if (source is GH_Goo<T> goo)
            {
                m_value = goo.m_value;
                return true;
            }
            return false;
        }

        public virtual bool CastTo<Q>(ref Q target)
        {
            if (this is Q self)
            {
                target = self;
                return true;
            }
            if (m_value is Q value)
            {
                target = value;
                return true;
            }
            return false;
        }

        bool IGH_Goo.CastTo<Q>(out Q target)
        {
            target = default(Q);
            return CastTo(ref target);
        }

        public virtual object ScriptVariable() => m_value;

        public virtual bool Write(GH_IWriter writer) => true;

        public virtual bool Read(GH_IReader reader) => true;
    }

    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        private Guid m_reference = Guid.Empty;

        protected GH_GeometricGoo()
        {
        }

        protected GH_GeometricGoo(T internal_data) : base(internal_data)
        {
        }

        protected GH_GeometricGoo(GH_GeometricGoo<T> other) : base(other)
        {
            if (other != null)
                m_reference = other.m_reference;
        }

        public abstract BoundingBox Boundingbox { get; }
        public abstract BoundingBox GetBoundingBox(Transform xform);
        public abstract IGH_GeometricGoo DuplicateGeometry();
        public abstract IGH_GeometricGoo Transform(Transform xform);
        public abstract IGH_GeometricGoo Morph(SpaceMorph xmorph);

        public virtual Guid ReferenceID
        {
            get => m_reference;
            set => m_reference = value;
        }

        public virtual bool IsReferencedGeometry => m_reference != Guid.Empty;
        public virtual bool IsGeometryLoaded => m_value != null;

        public virtual bool LoadGeometry() => LoadGeometry(RhinoDoc.ActiveDoc);

        /// Reloads the value from the document object this goo refers to.
        public virtual bool LoadGeometry(RhinoDoc doc)
        {
            if (!IsReferencedGeometry || doc == null)
                return IsGeometryLoaded;
            RhinoObject obj = doc.Objects.Find(m_reference);
            return obj != null && CastFrom(obj.Geometry);
        }

        public virtual void ClearCaches()
        {
        }

        public override IGH_Goo Duplicate() => DuplicateGeometry();

        /// The add-on's geometric goo is also cast through an out-parameter signature; it forwards to the
        /// ref form unless a subclass overrides it.
        public virtual bool CastTo<Q>(out Q target)
        {
            target = default(Q);
            return CastTo(ref target);
        }
    }
}

namespace Grasshopper.Kernel
{
    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    public interface IGH_BakeAwareData
    {
        bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid);
    }
}
