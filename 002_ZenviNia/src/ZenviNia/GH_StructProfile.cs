/*
 * Wraps a StructBaseProperties value as Grasshopper geometric goo. Construction builds and caches
 * a Brep face, a preview mesh from that Brep, and a profile curve, all at the active document's
 * absolute tolerance and the MID cardinal point. Bounding boxes, casts and viewport drawing all
 * read these cached pieces, with the Brep taking precedence over the curve. Transform, morph,
 * geometry loading, serialization and baking do no work and return fixed results.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino;

using ZenviNia.Ifc;
using ZenviNia.Structure.Props;
using Grasshopper.Kernel.Special;

namespace ZenviNia
{
    public class GH_StructProfile : GH_GeometricGoo<StructBaseProperties>, IGH_BakeAwareData, IGH_PreviewData
    {
        public Curve mCurve = null;
        public Brep mBrep = null;
        public Mesh mMesh = null; 

        public GH_StructProfile()
        {
        }

        /// <summary>
        /// With a null value, all three cached pieces stay null, so the bounding box is Unset,
        /// casts fail and nothing is drawn.
        /// </summary>
        public GH_StructProfile(StructBaseProperties v) : base(v)
        {
            if (v == null)
                return;
            // Requires RhinoDoc.ActiveDoc to be set, because its tolerance drives both the face
            // and the profile build.
            this.mBrep = v.Face(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, IfcCardinalPointReference.MID, true);
            if (this.mBrep != null)
                this.mMesh = Mesh.CreateFromBrep(this.mBrep, MeshingParameters.Minimal)[0];
            mCurve = v.Profile(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, IfcCardinalPointReference.MID, true);
        }
        /// <summary>
        /// Rebuilds the Brep, mesh and curve from v.Value instead of reusing v's cached geometry
        /// objects.
        /// </summary>
        public GH_StructProfile(GH_StructProfile v) : this(v.Value)
        {}

        /// <summary>
        /// The Brep is used when present, otherwise the curve. An invalid transform, such as
        /// Transform.Unset, returns the quick box of the untransformed geometry. Otherwise a
        /// duplicate is transformed, so the cached geometry is left unchanged, and its accurate box
        /// is returned.
        /// </summary>
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            if (this.mBrep != null)
            {
                if (!xform.IsValid)
                    return this.mBrep.GetBoundingBox(false);
                Brep dup = this.mBrep.DuplicateBrep();
                dup.Transform(xform);
                return dup.GetBoundingBox(true);
            }
            if(this.mCurve != null)
            {
                if (!xform.IsValid)
                    return this.mCurve.GetBoundingBox(false);
                Curve crv = this.mCurve.DuplicateCurve();
                crv.Transform(xform);
                return crv.GetBoundingBox(true);
            }
            return BoundingBox.Unset;
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_StructProfile(this);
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

        public override BoundingBox Boundingbox 
        { 
            // Transform.Unset is not valid, so this always takes the untransformed path in
            // GetBoundingBox.
            get { return this.GetBoundingBox(Rhino.Geometry.Transform.Unset); }  
        }

        public BoundingBox CalculateBoundingBox() 
        {
            return Boundingbox;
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
        /// Brep targets are tried before curve targets, and every result is a duplicate, so callers
        /// cannot alter the cached geometry. For example, with both a Brep and a curve cached, a
        /// target of type object or IGH_Goo is assignable from GH_Brep and receives a GH_Brep. A
        /// GH_Curve target fails both Brep checks and receives the curve.
        /// </summary>
        public virtual bool CastTo<T>(ref T target)
        {
            if (this.mBrep != null)
            {
                if (typeof(T).IsAssignableFrom(Grasshopper.Kernel.GH_TypeLib.t_gh_brep))
                {
                    target = (T)((object)(new GH_Brep(this.mBrep.DuplicateBrep())));
                    return true;
                }
                if (typeof(T).IsAssignableFrom(Grasshopper.Kernel.GH_TypeLib.t_rc_brep))
                {
                    target = (T)((object)(this.mBrep.DuplicateBrep()));
                    return true;
                }
            }
            if (this.mCurve != null)
            {
                if (typeof(T).IsAssignableFrom(Grasshopper.Kernel.GH_TypeLib.t_gh_curve))
                {
                    target = (T)((object)(new GH_Curve(this.mCurve.DuplicateCurve())));
                    return true;
                }
                else if (typeof(T).IsAssignableFrom(Grasshopper.Kernel.GH_TypeLib.t_rc_curve))
                {
                    target = (T)((object)(this.mCurve.DuplicateCurve()));
                    return true;
                }
            }
            // Reached when no matching cached geometry exists, leaving target at its default
            // value.
            target = default(T);
            return false;
        }

        public override IGH_Goo Duplicate()
        {
            return new GH_StructProfile(this);
        }

        public override bool IsValid
        {
            get { return true; }
        }

        public override string TypeDescription
        {
            get { return "ZenviNia " + this.ToString(); }
        }
        public override string TypeName
        {
            // ToString is empty when Value is null, so the name is then just "Section".
            get { return "Section" + this.ToString(); }
        }
        #region Serialization
        /// <summary>
        /// Read and Write touch neither the reader nor the writer and report success.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            return true;
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            return true;
        }
        #endregion
        #region BakeAware
        /// <summary>
        /// Baking adds nothing to the document, returning Guid.Empty and false.
        /// </summary>
        public virtual bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = System.Guid.Empty;
            return false;
        }
        #endregion
        #region overrides
        public override string ToString()
        {
            return this.Value == null ? "" : this.Value.ToString();
        }
        BoundingBox IGH_PreviewData.ClippingBox
        {
            get { return this.Boundingbox; }
        }

        /// <summary>
        /// Shaded preview happens only when a mesh was built, which requires a Brep.
        /// </summary>
        void IGH_PreviewData.DrawViewportMeshes(GH_PreviewMeshArgs a)
        {
            if (this.mMesh != null)
                a.Pipeline.DrawMeshShaded(this.mMesh, a.Material);
        }
        /// <summary>
        /// Draws the Brep edges, or the curve when there is no Brep, but never both.
        /// </summary>
        void IGH_PreviewData.DrawViewportWires(GH_PreviewWireArgs a)
        {
            if (this.mBrep != null)
            {
                a.Pipeline.DrawBrepWires(this.mBrep, a.Color);
            }
            else if (this.mCurve != null)
                a.Pipeline.DrawCurve(this.mCurve, a.Color);
        }
        #endregion
    }
}
