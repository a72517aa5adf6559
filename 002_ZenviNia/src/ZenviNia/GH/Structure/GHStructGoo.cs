/*
 * Provides Grasshopper data wrappers for structural objects, structural property parameters and
 * structural profile shapes. GH_StructObj exposes an object's ID through integer casts and saves
 * only its display text, and it cannot be read back. GH_StructProfileShape builds a face Brep, a
 * preview mesh and an outline curve from profile properties once, in its constructor. It then
 * answers bounding-box, preview and Brep or curve cast requests from those fields. The static
 * convert turns any goo back into profile properties, either by taking the wrapped value or by
 * parsing the goo's text.
 */
using System;
using Grasshopper.Kernel.Types;
using ZenviNia.Structure.Props;
using Grasshopper.Kernel;
using ZenviNia.Ifc;
using Rhino.DocObjects;
using Rhino;
using Rhino.Geometry;
using GH_IO.Serialization;

namespace ZenviNia.GH.Structure
{
    /// <summary>
    /// This generic base refuses every cast and reports itself valid. Write reports success without
    /// storing anything, and Read reports failure.
    /// </summary>
    public abstract class GH_GG_Goo<T> : GH_Goo<T>
    {
        public GH_GG_Goo() : base()
        { }
        public GH_GG_Goo(T a) : base(a)
        { }
        public override bool CastTo<T0>(ref T0 target)
        {
            target = default(T0);
            return false;
        }
        public override string ToString()
        {
            // ToString delegates entirely to the wrapped value.
            return Value.ToString();
        }
        public override bool IsValid
        {
            get { return true; }
        }
        public override bool Read(GH_IReader reader)
        {
            return false;
        }

        public override bool Write(GH_IWriter writer)
        {
            return true;
        }
    }
    /// <summary>
    /// This wraps a structural object. Its identity for casting is the object's ID.
    /// </summary>
    public class GH_StructObj : GH_Goo<ZenviNia.Structure.StructObj>
    {
        public GH_StructObj()
        {
            Value = null;
        }

        internal GH_StructObj(ZenviNia.Structure.StructObj a)
        {
            Value = a;
        }
        internal GH_StructObj(GH_StructObj a)
        {
            // The copy shares the same StructObj instance, not a clone.
            this.Value = a.Value;
        }

        /// <summary>
        /// Targets are tested in order with IsAssignableFrom. A target typed as object or IGH_Goo
        /// therefore matches the first test and receives a GH_Integer. Value must be non-null here,
        /// because its ID is read.
        /// </summary>
        public override bool CastTo<T>(ref T target)
        {
            if (typeof(T).IsAssignableFrom(GH_TypeLib.t_gh_int))
            {
                object obj = new GH_Integer(this.Value.ID);
                target = (T)obj;
                return true;
            }
            if (typeof(T).IsAssignableFrom(GH_TypeLib.t_int16))
            {
                // The ID is converted to the requested width with a plain cast.
                object obj = (Int16)(this.Value.ID);
                target = (T)obj;
                return true;
            }
            if (typeof(T).IsAssignableFrom(GH_TypeLib.t_int32))
            {
                object obj = (Int32)(this.Value.ID);
                target = (T)obj;
                return true;
            }
            if (typeof(T).IsAssignableFrom(GH_TypeLib.t_int64))
            {
                object obj = (Int64)(this.Value.ID);
                target = (T)obj;
                return true;
            }

            target = default(T);
            return false;
        }
        public override string ToString()
        {
            // A null value gives an empty string.
            if (Value == null)
                return "";
            string a = Value.ToString();
            // The object's Name is used only when its own text is empty and the name is not.
            if (string.IsNullOrEmpty(a))
            {
                if (!string.IsNullOrEmpty(Value.Name))
                    return Value.Name;
            }
            // Every '#' is removed, so "#5" becomes "5".
            return a.Replace("#", "");
        }
        public override IGH_Goo Duplicate()
        {
            return new GH_StructObj(this);
        }
        public override bool IsValid
        {
            get
            {
                if (Value != null)
                    return true;
                return false;
            }
        }
        public override string TypeDescription
        {
            get { return "IfcStruct identification"; }
        }

        public override string TypeName
        {
            get { return "Struct"; }
        }
        /// <summary>
        /// Read restores nothing and reports failure, so saved data cannot rebuild the object.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            return false;
        }
        public override bool Write(GH_IWriter writer)
        {
            // Only the display text is written, under the chunk "GGInt" and key "GMInt". The ID
            // itself is not stored.
            GH_IWriter mWriter = writer.CreateChunk("GGInt");
            mWriter.SetString("GMInt", ToString());
            return true;
        }
    }
    /// <summary>
    /// This adds no behaviour. The inherited Duplicate returns a plain GH_StructObj.
    /// </summary>
    public class GH_StructProp : GH_StructObj
    {
        internal GH_StructProp(ZenviNia.Structure.StructObj a) : base(a)
        {
        }

        internal GH_StructProp() : base()
        {
        }
    }
}

/// <summary>
/// This wraps section parameters for export. Duplicate shares the same Parameters value, and the
/// text is fixed.
/// </summary>
internal class GH_Structure : GH_Goo<StructPropSec.Parameters>
{
    public GH_Structure(StructPropSec.Parameters a) : base(a)
    {

    }
    public override IGH_Goo Duplicate()
    {
        return new GH_Structure(this.Value);
    }
    public override bool IsValid
    {
        get { return true; }
    }
    public override string ToString()
    {
        return "Structural Property";
    }
    public override string TypeDescription
    {
        get { return "IfcProperty used in IFC Export"; }
    }

    public override string TypeName
    {
        get { return "St.Prop"; }
    }
}

namespace ZenviNia.GH.Structure
{
    /// <summary>
    /// This holds a profile's face Brep, a preview mesh and an outline curve, all computed once in
    /// the constructor.
    /// </summary>
    public class GH_StructProfileShape : GH_GeometricGoo<StructBaseProperties>, IGH_BakeAwareData, IGH_PreviewData
    {
        public Curve mCurve = null;
        public Brep mBrep = null;
        public Mesh mMesh = null;
        public GH_StructProfileShape() { }
        public GH_StructProfileShape(StructBaseProperties v)
            : base(v)
        {
            // The active document's absolute tolerance is used when a document is open. Otherwise
            // the tolerance is 0.0001.
            double tol = 0.0001;
            RhinoDoc rd = RhinoDoc.ActiveDoc;
            if (rd != null)
                tol = rd.ModelAbsoluteTolerance;
            if (v != null)
            {
                // The geometry is built about the MID cardinal point. A mesh is made only when a
                // face Brep exists, and the first mesh returned is kept.
                mBrep = v.Face(tol, IfcCardinalPointReference.MID, true);
                if (mBrep != null)
                    mMesh = Mesh.CreateFromBrep(mBrep, MeshingParameters.Minimal)[0];
                // The outline curve is built even when a Brep exists, so curve casts are still
                // possible when the Brep is null.
                mCurve = v.Profile(tol, IfcCardinalPointReference.MID, true);
            }
        }
        /// <summary>
        /// The copy rebuilds all geometry from the same properties instead of duplicating the
        /// fields.
        /// </summary>
        public GH_StructProfileShape(GH_StructProfileShape v)
            : this(v.Value)
        { }

        /// <summary>
        /// The Brep is measured if present, otherwise the curve, otherwise the result is Unset. An
        /// invalid transform returns the quick untransformed box. A valid one transforms a
        /// duplicate and measures it accurately.
        /// </summary>
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            if (mBrep != null)
            {
                if (!xform.IsValid)
                    return mBrep.GetBoundingBox(false);
                Brep b = mBrep.DuplicateBrep();
                b.Transform(xform);
                return b.GetBoundingBox(true);
            }
            if (mCurve != null)
            {
                if (!xform.IsValid)
                    return mCurve.GetBoundingBox(false);
                Curve c = mCurve.DuplicateCurve();
                c.Transform(xform);
                return c.GetBoundingBox(true);
            }
            return BoundingBox.Unset;
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_StructProfileShape(this);
        }

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            return null;
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xMorph)
        {
            return null;
        }

        public override bool LoadGeometry()
        {
            return false;
        }

        public override bool LoadGeometry(RhinoDoc doc)
        {
            return false;
        }

        public BoundingBox CalculateBoundingBox()
        {
            return Boundingbox;
        }

        public override BoundingBox Boundingbox
        {
            get
            {
                // Identity is a valid transform, so this path always duplicates the geometry and
                // takes an accurate box.
                return GetBoundingBox(global::Rhino.Geometry.Transform.Identity);
            }
        }

        public override bool IsGeometryLoaded
        {
            get { return true; }
        }

        public override bool IsReferencedGeometry
        {
            get { return false; }
        }

        public override Guid ReferenceID
        {
            get { return Guid.Empty; }
            set { }
        }

        public override bool CastFrom(object source)
        {
            return false;
        }
        /// <summary>
        /// Brep targets are tried before curve targets, and each returns a duplicate, so callers
        /// cannot change the stored geometry. An object target receives a GH_Brep when a Brep
        /// exists, and a GH_Curve otherwise.
        /// </summary>
        public override bool CastTo<T>(ref T target)
        {
            if (mBrep != null)
            {
                if (typeof(T).IsAssignableFrom(GH_TypeLib.t_gh_brep))
                {
                    object obj = new GH_Brep(mBrep.DuplicateBrep());
                    target = (T)obj;
                    return true;
                }
                if (typeof(T).IsAssignableFrom(GH_TypeLib.t_rc_brep))
                {
                    object obj = mBrep.DuplicateBrep();
                    target = (T)obj;
                    return true;
                }
            }
            if (mCurve != null)
            {
                if (typeof(T).IsAssignableFrom(GH_TypeLib.t_gh_curve))
                {
                    object obj = new GH_Curve(mCurve.DuplicateCurve());
                    target = (T)obj;
                    return true;
                }
                if (typeof(T).IsAssignableFrom(GH_TypeLib.t_rc_curve))
                {
                    object obj = mCurve.DuplicateCurve();
                    target = (T)obj;
                    return true;
                }
            }
            target = default(T);
            return false;
        }
        public override IGH_Goo Duplicate()
        {
            return new GH_StructProfileShape(this);
        }
        public override bool IsValid
        {
            get { return true; }
        }
        public override string TypeDescription
        {
            // The description and name include the value's text, which is empty when there is no
            // value.
            get { return "Structural Profile Shape" + this.ToString(); }
        }

        public override string TypeName
        {
            get { return "Profile Shape " + this.ToString(); }

        }

        /// <summary>
        /// Read and Write both report success but store and restore nothing.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            return true;
        }

        public override bool Write(GH_IWriter writer)
        {
            return true;
        }

        /// <summary>
        /// Baking is declined: the method reports false and returns an empty Guid.
        /// </summary>
        public virtual bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = Guid.Empty;
            return false;
        }
        public override string ToString()
        {
            if (this.Value == null)
                return "";
            return this.Value.ToString();
        }

        #region IGH_PreviewData Members

        BoundingBox IGH_PreviewData.ClippingBox
        {
            get
            {
                return Boundingbox;
            }
        }

        void IGH_PreviewData.DrawViewportMeshes(GH_PreviewMeshArgs a)
        {
            // Shaded preview draws only the mesh, which exists only when a Brep was built.
            if (mMesh != null)
            {
                a.Pipeline.DrawMeshShaded(mMesh, a.Material);
            }
        }

        void IGH_PreviewData.DrawViewportWires(GH_PreviewWireArgs a)
        {
            // Wire preview shows the Brep's edges. It falls back to the outline curve only when
            // there is no Brep.
            if (mBrep != null)
            {
                a.Pipeline.DrawBrepWires(mBrep, a.Color);
            }
            else if (mCurve != null)
            {
                a.Pipeline.DrawCurve(mCurve, a.Color);
            }
        }
        #endregion
        /// <summary>
        /// This returns the wrapped properties directly when the goo is a profile shape. Otherwise
        /// it parses the goo's text with StructBaseProperties.Parse.
        /// </summary>
        public static StructBaseProperties convert(IGH_Goo goo)
        {
            GH_StructProfileShape gsp = goo as GH_StructProfileShape;
            if (gsp != null)
                return gsp.Value;
            // goo must not be null, because its ToString is called here.
            string str = goo.ToString();
            return StructBaseProperties.Parse(str);
        }
    }
}
