/*
 * A Grasshopper goo type carries an IFC entity (BaseClassIfc) through a definition and converts it
 * outward only. CastTo yields the entity's StepId as a GH_Integer or a .NET integer. When the
 * instance is a GH_IFCGEntity, CastTo can also yield a single curve, a Brep built from closed
 * curves, or a mesh. CastFrom accepts nothing. ToString renders the entity as STEP, XML or JSON
 * text, while the geometric members expose no geometry and serialization stores nothing.
 */
using System;

using System.Collections.Generic;
using ZenviNia.Ifc;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino.Geometry;


namespace ZenviNia.GH.IFC
{
    public class GH_IFCEntity : GH_GeometricGoo<BaseClassIfc>
    {
        public GH_IFCEntity() : base() { }
        /// <summary>
        /// The copy constructor passes the same entity reference, so Duplicate returns a new
        /// wrapper around one shared entity rather than a copy of it.
        /// </summary>
        internal GH_IFCEntity(GH_IFCEntity other) : base(other.Value) { }
        internal GH_IFCEntity(BaseClassIfc other) : base(other) { }
        public BaseClassIfc StpEntity { get { return Value; } }                       
        /// <summary>
        /// The checks run in a fixed order and the first match wins. typeof(Q).IsAssignableFrom
        /// accepts the listed type or any base type or interface of it, so a request for object or
        /// IGH_Goo returns a GH_Integer holding StepId before any geometry branch is reached.
        /// </summary>
        public override bool CastTo<Q>(out Q target)
        {
            // A null entity casts to nothing.
            if (Value == null)
            {
                target = default(Q);
                return false;
            }
            if (typeof(Q).IsAssignableFrom(typeof(GH_Integer)))
            {
                object o = new GH_Integer(Value.StepId);
                target = (Q)o;
                return true;
            }
            if(typeof(Q).IsAssignableFrom(typeof(Int16)))
            {
                object o = (Int16)Value.StepId;
                target = (Q)o;
                return true;
            }
            if (typeof(Q).IsAssignableFrom(typeof(Int32)))
            {
                object o = (Int32)Value.StepId;
                target = (Q)o;
                return true;
            }
            if (typeof(Q).IsAssignableFrom(typeof(Int64)))
            {
                object o = (Int64)Value.StepId;
                target = (Q)o;
                return true;
            }
            // Geometry casts apply only to the GH_IFCGEntity subtype; a plain GH_IFCEntity ends
            // with false after the integer checks.
            if (this is GH_IFCGEntity)
            {
                GH_IFCGEntity item = this as GH_IFCGEntity;
                if (typeof(Q).IsAssignableFrom(typeof(GH_Curve)))
                {
                    // Only an entity with exactly one curve casts to a curve, and the curve is
                    // duplicated before it is returned. With zero or several curves the cast falls
                    // through to the Brep and mesh checks and then to false.
                    if (item.Curves.Count == 1)
                    {
                        object o = new GH_Curve(item.Curves[0].DuplicateCurve());
                        target = (Q)o;
                        return true;
                    }
                }
                if (typeof(Q).IsAssignableFrom(typeof(Curve)))
                {
                    if (item.Curves.Count == 1)
                    {
                        object o = item.Curves[0].DuplicateCurve();
                        target = (Q)o;
                        return true;
                    }
                }
                if (typeof(Q).IsAssignableFrom(typeof(GH_Brep)))
                {
                    // CloseCurvesToBrep may return null, in which case this branch does not return
                    // and the later checks run.
                    Brep brep = item.CloseCurvesToBrep();
                    if (brep != null)
                    {
                        object o = new GH_Brep(brep);
                        target = (Q)o;
                        return true;
                    }
                }
                if (typeof(Q).IsAssignableFrom(typeof(Brep)))
                {
                    Brep brep = item.CloseCurvesToBrep();
                    if (brep != null)
                    {
                        object o = brep;
                        target = (Q)o;
                        return true;
                    }
                }
                if (typeof(Q).IsAssignableFrom(typeof(GH_Mesh)))
                {
                    Mesh brep = item.CreateMesh();
                    // If CreateMesh gives nothing and exactly one mesh is stored, that stored mesh
                    // is wrapped instead.
                    if (brep == null && item.Meshes.Count == 1)
                        brep = item.Meshes[0];
                    if (brep != null)
                    {
                        object o = new GH_Mesh(brep);
                        target = (Q)o;
                        return true;
                    }
                }
                if (typeof(Q).IsAssignableFrom(typeof(Mesh)))
                {
                    // For a plain Mesh target only CreateMesh is consulted.
                    Mesh brep = item.CreateMesh();
                    if (brep != null)
                    {
                        object o = brep;
                        target = (Q)o;
                        return true;
                    }
                }
            }
            target = default(Q);
            return false;
        }        
        /// <summary>
        /// Always returns false, so no other data converts into this type.
        /// </summary>
        public override bool CastFrom(object source) { return false; }
        public override IGH_Goo Duplicate() { return new GH_IFCEntity(this); }
        /// <summary>
        /// IsValid reports true even when Value is null.
        /// </summary>
        public override bool IsValid { get { return true; } }
        /// <summary>
        /// The type name and description come from the entity's STEP class name, with a fixed text
        /// used for an empty container.
        /// </summary>
        public override string TypeDescription { get { return Value != null ? Value.StepClassName : ("Reference Container Null"); } }
        public override string TypeName { get { return Value != null ? Value.StepClassName : ("Reference Container Null"); } }
        /// <summary>
        /// Read and Write report success without touching the archive, so the entity is neither
        /// saved with a definition nor restored from one.
        /// </summary>
        public override bool Read(GH_IReader reader) { return true; }
        public override bool Write(GH_IWriter writer) { return true; }
        public override string ToString()
        {
            BaseClassIfc value = Value;
            if (value == null)
                return null;
            // Spatial elements always print as STEP, whatever the database format.
            if (value is IfcSpatialElement)
                return value.StringSTEP(); 
            // With no database, db?.Format is null, matches neither XML nor JSON, and falls
            // through to STEP.
            DatabaseIfc db = value?.Database;
            if (db?.Format == FormatIfcSerialization.XML)
                return value.getXML(new System.Xml.XmlDocument(), "", null, new Dictionary<string, System.Xml.XmlElement>()).OuterXml;
            else if (db?.Format == FormatIfcSerialization.JSON)
                return value.getJson(null, new BaseClassIfc.SetJsonOptions()).ToString();
            else
                return value.StringSTEP();
        }
        /// <summary>
        /// No geometry is exposed: duplication, transform and morph return null and the bounding
        /// boxes are empty, so previews and transforms have nothing to act on.
        /// </summary>
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return null;
        }
        public override BoundingBox Boundingbox
        {
            get
            {
                return BoundingBox.Empty;
            }
        }
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            return null;
        }
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            return BoundingBox.Empty;
        }        
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            return null;
        }
    }
}
