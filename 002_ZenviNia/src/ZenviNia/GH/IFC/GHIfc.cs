/*
 * Wraps an IFC entity as Grasshopper geometric data that can be previewed and measured in Rhino.
 * Subclasses fill the point, mesh, Brep, extrusion and curve lists in one of two ways: by
 * overriding GenerateGeometry and passing geometry to processGeometry, or, as the profile wrapper
 * does, by adding curves directly and setting IsGeometryProcessed. The draw methods generate
 * geometry only while IsGeometryProcessed is false, so whichever draw runs first decides the
 * meshing quality. The bounding box is kept in BoundingBoxCache once it is valid. Transform,
 * morph, bake and load requests are declined. Text output is STEP, JSON or XML, chosen from the
 * entity type and its database format.
 */
using System;
using System.Runtime.Remoting;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino;
using Rhino.DocObjects;
using ZenviNia.Ifc;
using ZenviNia.SolviFen;

namespace ZenviNia.GH.IFC
{
    public class GH_IFCGEntity : GH_IFCEntity, IGH_BakeAwareData, IGH_PreviewData
    {
        /// <summary>
        /// Geometry lists are already scaled into CAD units by processGeometry, and both the draw
        /// methods and calcBoundingBox read them.
        /// </summary>
        internal List<Point3d> Points = new List<Point3d>();
        internal List<Mesh> Meshes = new List<Mesh>();
        internal List<Brep> Breps = new List<Brep>();
        internal List<Extrusion> Extrusions = new List<Extrusion>();
        /// <summary>
        /// Each mesh here is added in the same step as its extrusion, so index i matches
        /// Extrusions[i]. The mesh is used for shaded display, and the extrusion is used for wires
        /// and bounds.
        /// </summary>
        internal List<Mesh> ExtrusionMeshes = new List<Mesh>();
        internal List<Curve> Curves = new List<Curve>();
        /// <summary>
        /// This flag is set at the start of processGeometry, even when the input is null or an
        /// exception stops the loop, so the draw methods do not try to generate again.
        /// </summary>
        internal bool IsGeometryProcessed = false;
        internal bool IsGeometryCached = false;

        /// <summary>
        /// Unset is invalid, so the first CalculateBoundingBox computes the box. An Empty result is
        /// also invalid, so an entity with no geometry is measured again on every call.
        /// </summary>
        public BoundingBox BoundingBoxCache = BoundingBox.Unset;
        public GH_IFCGEntity() { }
        /// <summary>
        /// The lists and flags of this class start fresh in the copy, so it rebuilds its geometry
        /// on its first draw.
        /// </summary>
        public GH_IFCGEntity(GH_IFCGEntity ic) : base(ic)
        { }
        internal GH_IFCGEntity(BaseClassIfc a) : base(a) { }
        virtual internal void GenerateGeometry(MeshingParameters meshParams, IfcProduct.GeometryCache geoCache)
        { }
        /// <summary>
        /// These overloads pass Minimal meshing parameters. Those parameters only matter for
        /// extrusions, because extrusions are the only geometry that gets meshed.
        /// </summary>
        protected void processGeometry(Curve curve)
        {
            processGeometry(curve, MeshingParameters.Minimal);
        }
        protected void processGeometry(Mesh mesh)
        {
            processGeometry(mesh, MeshingParameters.Minimal);
        }
        protected void processGeometry(GeometryBase geometry, MeshingParameters meshingParameters)
        {
            // A single null geometry returns here before the list overload runs, so
            // IsGeometryProcessed stays unchanged.
            if (geometry == null)
                return;
            processGeometry(new List<GeometryBase>() { geometry }, meshingParameters);
        }
        protected void processGeometry(IEnumerable<GeometryBase> geometry, MeshingParameters meshingParameters)
        {
            IsGeometryProcessed = true;
            // Any exception ends processing silently, and items sorted into the lists before it
            // stay there.
            try
            {
                if (geometry == null)
                    return;
                // The scale factor is the database's ScaleSI times the CAD scale. For example,
                // 0.001 × 1000 gives 1, which leaves the size unchanged.
                double convert = Value.Database.ScaleSI * SolviFen.SolviFen.mScaleToCAD;
                foreach (GeometryBase a in geometry)
                {
                    if (a == null)
                        continue;
                    // The item is scaled on a duplicate so that the caller's geometry is not
                    // changed.
                    GeometryBase b = a.Duplicate();
                    b.Scale(convert);
                    if (b is Extrusion)
                    {
                        Extrusion extrusion = (Extrusion)b;
                        // An extrusion that cannot be meshed is kept as a Brep, so it is still
                        // drawn shaded through DrawBrepShaded and measured.
                        Mesh mesh = Mesh.CreateFromSurface(extrusion, meshingParameters);
                        if (mesh == null)
                            Breps.Add(extrusion.ToBrep());
                        else
                        {
                            Extrusions.Add(extrusion);
                            ExtrusionMeshes.Add(mesh);
                        }
                        continue;
                    }
                    else if (b is Brep)
                    {
                        Breps.Add((Brep)b);
                        continue;
                    }
                    else if (b is Mesh)
                    {
                        Meshes.Add((Mesh)b);
                        continue;
                    }
                    else if (b is Curve)
                    {
                        Curves.Add((Curve)b);
                        continue;
                    }
                    else if (b is Point)
                        Points.Add(((Point)b).Location);
                }
#pragma warning disable CA1031
            }
            catch (Exception) { }
#pragma warning restore CA1031
        }
        public BaseClassIfc StpEntity { get { return Value; } }
        public override bool CastFrom(object source)
        {
            return false;
        }
        virtual internal Brep convertBrep() { return null; }
        virtual internal Mesh CreateMesh() { return null; }
        public override IGH_Goo Duplicate()
        {
            return new GH_IFCGEntity(this);
        }
        public override bool IsValid
        {
            get { return true; }
        }
        public override string ToString()
        {
            // A null entity yields null rather than text.
            BaseClassIfc entity = Value;
            if (entity == null)
                return null;
            // Spatial elements always give STEP text. Other entities give JSON when they have no
            // database or a JSON database, XML for an XML database, and STEP otherwise.
            if (!(entity is IfcSpatialElement))
            {
                if (entity.mDatabase == null || entity.mDatabase.Format == FormatIfcSerialization.JSON)
                    return entity.getJson(null, new BaseClassIfc.SetJsonOptions()).ToString();
                if (entity.mDatabase.Format == FormatIfcSerialization.XML)
                    return entity.StringXML(new XmlDocument(), "", null, new Dictionary<string, System.Xml.XmlElement>()).OuterXml;
            }
            return entity.StringSTEP();
        }


        BoundingBox IGH_PreviewData.ClippingBox

        {
            get
            {
                BoundingBox bb = CalculateBoundingBox();
                return bb;
            }
        }

        void IGH_PreviewData.DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            DrawShadedMeshes(args);
        }

        void IGH_PreviewData.DrawViewportWires(GH_PreviewWireArgs args)
        {
            DrawWires(args);
        }

        /// <summary>
        /// Baking is declined: the method reports false and returns an empty Guid.
        /// </summary>
        public virtual bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = Guid.Empty;
            return false;
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_IFCGEntity(this);
        }

        /// <summary>
        /// Transform and Morph return null, so the data cannot be moved or deformed.
        /// </summary>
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

        /// <summary>
        /// The data reports itself as loaded and not referenced, so it is never read from a Rhino
        /// document.
        /// </summary>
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

        public override BoundingBox GetBoundingBox(Transform tr)
        {
            return CalculateBoundingBox(tr);
        }

        /// <summary>
        /// This returns the cached box when it is valid and otherwise computes and stores a new
        /// one.
        /// </summary>
        protected BoundingBox CalculateBoundingBox()
        {
            if (!BoundingBoxCache.IsValid)
                BoundingBoxCache = calcBoundingBox();
            return BoundingBoxCache;
        }
        /// <summary>
        /// Builds the geometry with minimal meshing before measuring it. Extrusions that failed to
        /// mesh are measured through their Breps, and meshed extrusions are measured directly.
        /// </summary>
        protected virtual BoundingBox calcBoundingBox()
        {
            GenerateGeometry(MeshingParameters.Minimal, DocumentWatcher.instance.geometryCache);
            // The box starts as Empty so that the first union takes the first geometry's box.
            // ExtrusionMeshes are not measured, because their extrusions already are.
            BoundingBox bb = BoundingBox.Empty;
            foreach (Mesh m in Meshes)
                bb.Union(m.GetBoundingBox(false));
            foreach (Brep b in Breps)
                bb.Union(b.GetBoundingBox(false));
            foreach (Extrusion e in Extrusions)
                bb.Union(e.GetBoundingBox(false));
            foreach (Point3d p in Points)
                bb.Union(p);
            foreach (Curve c in Curves)
                bb.Union(c.GetBoundingBox(false));
            return bb;
        }
        public virtual BoundingBox CalculateBoundingBox(Transform tr)
        {
            // BoundingBox is a struct, so transforming this copy leaves BoundingBoxCache
            // unchanged.
            BoundingBox bb = CalculateBoundingBox();
            bb.Transform(tr);
            return bb;
        }
        public override BoundingBox Boundingbox
        {
            get { return CalculateBoundingBox(); }
        }

        virtual internal void DrawShadedMeshes(GH_PreviewMeshArgs args)
        {
            // Generation comes before the shading check, so geometry is built even on pipelines
            // that cannot shade.
            if (!IsGeometryProcessed)
                GenerateGeometry(args.MeshingParameters, DocumentWatcher.instance.geometryCache);
            if (!args.Pipeline.SupportsShading)
                return;

            foreach (Mesh m in Meshes)
                args.Pipeline.DrawMeshShaded(m, args.Material);

            foreach (Mesh m in ExtrusionMeshes)
                args.Pipeline.DrawMeshShaded(m, args.Material);

            foreach (Brep b in Breps)
                args.Pipeline.DrawBrepShaded(b, args.Material);
        }
        virtual internal void DrawWires(GH_PreviewWireArgs args)
        {
            // Wires use render-quality meshing if this draw is the first to generate geometry.
            MeshingParameters mp = MeshingParameters.QualityRenderMesh;
            if (!IsGeometryProcessed)
                GenerateGeometry(mp, DocumentWatcher.instance.geometryCache);

            foreach (Brep b in Breps)
            {
                args.Pipeline.DrawBrepWires(b, args.Color);
            }
            foreach (Extrusion e in Extrusions)
                args.Pipeline.DrawExtrusionWires(e, args.Color);
            foreach (Mesh m in Meshes)
            {
                // Mesh edges are drawn only when Grasshopper's mesh-edge preview setting is on.
                if (Grasshopper.CentralSettings.PreviewMeshEdges)
                    args.Pipeline.DrawMeshWires(m, args.Color);
            }
            foreach (Curve c in Curves)
                args.Pipeline.DrawCurve(c, args.Color);
            
            foreach (Point3d pt in Points)
                args.Pipeline.DrawPoint(pt, Rhino.Display.PointStyle.X, 5, args.Color);
        }
    }
    /// <summary>
    /// A profile wrapper builds its single outline curve in the constructor instead of through
    /// GenerateGeometry.
    /// </summary>
    public class GH_IFCProfileDef : GH_IFCGEntity
    {
        public GH_IFCProfileDef() { }
        internal GH_IFCProfileDef(IfcProfileDef a) : base(a)
        {
            Curve c = a.Curve(new IfcRepresentationItem.GeometryGenerateOptions(a.Database), null);
            // The loop body runs at most once, and it adds the curve only when Curve returned one.
            while (c != null)
            {
                Curves.Add(c);
                break;
            }
            // Marking the entity as processed stops the draw methods from calling
            // GenerateGeometry. The curve is added directly and is not scaled by processGeometry.
            IsGeometryProcessed = true;
        }
        /// <summary>
        /// A copy recreates its curve from the same profile instead of copying the list.
        /// </summary>
        internal GH_IFCProfileDef(GH_IFCProfileDef a) : this((IfcProfileDef)a.Value)
        {
        }
        /// <summary>
        /// Open cross profiles get their own wrapper type. Every other profile uses this class.
        /// </summary>
        internal static GH_IFCProfileDef Wrap(IfcProfileDef a)
        {
            if (a is IfcOpenCrossProfileDef)
                return new GH_IFCOpenCrossProfileDef((IfcOpenCrossProfileDef)a);
            return new GH_IFCProfileDef(a);
        }
        internal override Brep convertBrep()
        {
            // This builds planar Breps from all the profile's curves at the options' tolerance and
            // returns the first one. It returns null for non-profiles or when no Brep forms.
            if (Value is IfcProfileDef)
            {
                IfcProfileDef a = (IfcProfileDef)Value;
                IfcRepresentationItem.GeometryGenerateOptions opts = new IfcRepresentationItem.GeometryGenerateOptions(a.Database);
                List<Curve> crvs = a.Curves(opts, null);
                Brep[] b = Brep.CreatePlanarBreps(crvs, opts.Tolerance);
                if (b != null && b.Length > 0)
                    return b[0];
            }
            return null;
        }
    }
    public class GH_IFCOpenCrossProfileDef : GH_IFCProfileDef
    {
        public GH_IFCOpenCrossProfileDef() { }
        public GH_IFCOpenCrossProfileDef(IfcOpenCrossProfileDef p) : base(p) { }
    }
}
