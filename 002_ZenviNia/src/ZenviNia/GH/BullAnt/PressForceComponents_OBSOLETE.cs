/*
 * Holds two hidden Grasshopper components whose SolveInstance bodies collect a mesh, optional
 * domain geometry, a tolerance, one element size, region curves and an optimise flag, and hand
 * them to BAC.minShapeMesh. Each fills gaps itself: the tolerance falls back to the document
 * tolerance or 0.001, and the element size falls back to 1.0. Null or invalid region curves are
 * dropped. Both pass an empty construction-curve list and null relax parameters, the two values
 * the current minShapeMesh component takes as extra inputs. A mesh is written to the output only
 * when the call returns one.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino;

using GH_IO.Serialization;

using GH_Number = Grasshopper.Kernel.Types.GH_Number;
using GH_Boolean = Grasshopper.Kernel.Types.GH_Boolean;
using GH_Point = Grasshopper.Kernel.Types.GH_Point;
using GH_Integer = Grasshopper.Kernel.Types.GH_Integer;
using GH_Box = Grasshopper.Kernel.Types.GH_Box;
using GH_Vector = Grasshopper.Kernel.Types.GH_Vector;
using GH_Curve = Grasshopper.Kernel.Types.GH_Curve;
using GH_Mesh = Grasshopper.Kernel.Types.GH_Mesh;
using GH_Path = Grasshopper.Kernel.Data.GH_Path;
using GH_Plane = Grasshopper.Kernel.Types.GH_Plane;

using BAC = ZenviNia.BullAnt.FenraRix;

namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Hidden variant whose tolerance and element-size inputs have no registered defaults.
    /// </summary>
    public class minShapeMeshSS2_OBSOLETE : GH_Component
    {
        public minShapeMeshSS2_OBSOLETE() : base(StringTable.nqc(49498), StringTable.nqc(49439), StringTable.nqc(49429), ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int p = pManager.AddMeshParameter(StringTable.nqc(49373), StringTable.nqc(49289), StringTable.nqc(50383), GH_ParamAccess.item);
            int p1 = pManager.AddGeometryParameter(StringTable.nqc(50394), StringTable.nqc(50389), StringTable.nqc(50391), GH_ParamAccess.list);
            int p2 = pManager.AddNumberParameter(StringTable.nqc(50314), StringTable.nqc(50308), StringTable.nqc(50310), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.nqc(50361), StringTable.nqc(50354), StringTable.nqc(50356), GH_ParamAccess.item);
            pManager.AddCurveParameter(StringTable.nqc(50269), StringTable.nqc(50283), StringTable.nqc(50286), GH_ParamAccess.list);
            pManager.AddBooleanParameter(StringTable.nqc(50218), StringTable.nqc(50209), StringTable.nqc(50211), GH_ParamAccess.item, false);
            // Only the mesh is required; because inputs 2 and 3 have no defaults here,
            // SolveInstance supplies fallback values for them.
            pManager[1].Optional = pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter(StringTable.nqc(52187), StringTable.nqc(52181), StringTable.nqc(52183), GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Mesh femMesh = null;
            List<IGH_GeometricGoo> cShapeDomains = new List<IGH_GeometricGoo>();
            GH_Number cShapeTolerance = null;
            GH_Number cShapeElementSize = null;
            List<double> cShapeElementSizes = new List<double>(1);
            GH_Boolean optimise = new GH_Boolean(false);
            List<GH_Curve> regionDelineation = new List<GH_Curve>();
            // Evaluated at solve time and used only when input 2 gives no value.
            double optimizationTolerance = RhinoDoc.ActiveDoc != null ? RhinoDoc.ActiveDoc.ModelAbsoluteTolerance : 0.001;
            if (!DA.GetData(0, ref femMesh))
                return;
            // An unconnected domain input resets the list to empty, so the conversion below always
            // receives a list.
            if (!DA.GetDataList(1, cShapeDomains))
                cShapeDomains = new List<IGH_GeometricGoo>();
            if (!DA.GetData(2, ref cShapeTolerance))
                cShapeTolerance = new GH_Number(optimizationTolerance);
            // The call expects a list of sizes, so the single value is wrapped; with nothing
            // connected the list is [1.0], and an input of 0.5 gives [0.5].
            if (DA.GetData(3, ref cShapeElementSize))
                cShapeElementSizes.Add(cShapeElementSize.Value);
            else
                cShapeElementSizes.Add(1.0);
            DA.GetDataList(4, regionDelineation);
            // A missing flag is set explicitly to false before optimise.Value is read below.
            if (!DA.GetData(5, ref optimise))
                optimise = new GH_Boolean(false);
            List<GeometryBase> domains = GeometryConversion.ToGeometryBases(cShapeDomains);
            List<Curve> domainEdges = new List<Curve>();
            int i = 0;
            // Null or invalid entries are skipped, so for inputs [valid, null, invalid] only the
            // first curve reaches domainEdges.
            for (; i < regionDelineation.Count; i++)
            {
                GH_Curve domain = regionDelineation[i];
                if (domain != null && domain.IsValid)
                    domainEdges.Add(domain.Value);
            }
            // This component has no construction-curve or relax-parameter input, so an empty curve
            // list and null are passed in those positions.
            Mesh meshOut = BAC.minShapeMesh(femMesh.Value, domains, cShapeTolerance.Value, cShapeElementSizes, domainEdges, new List<Curve>(), null, optimise.Value);
            // When the call returns null, no output is written at all.
            if (meshOut != null)
                DA.SetData(0, new Grasshopper.Kernel.Types.GH_Mesh(meshOut));
        }
        public override Guid ComponentGuid
        {
            get { return new Guid(StringTable.nqc(52196)); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon24;
            }
        }
    }
    /// <summary>
    /// Older variant with the same solve logic as minShapeMeshSS2_OBSOLETE but its own Guid and
    /// parameter names. Here the tolerance input is registered with the document tolerance as its
    /// default.
    /// </summary>
    public class minShapeMeshSS_OBSOLETE : GH_Component
    {
        public override Guid ComponentGuid
        {
            get { return new Guid(StringTable.nqc(65208)); }
        }
        public minShapeMeshSS_OBSOLETE()
         : base(StringTable.nqc(49291), StringTable.nqc(49306), StringTable.nqc(49296), ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int p = pManager.AddMeshParameter(StringTable.nqc(49342), StringTable.nqc(49331), StringTable.nqc(49333), GH_ParamAccess.item);
            int p1 = pManager.AddGeometryParameter(StringTable.nqc(49180), StringTable.nqc(49175), StringTable.nqc(49193), GH_ParamAccess.list);

            // Sampled once at registration, so later changes to the document tolerance do not
            // affect existing instances.
            double tol = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            pManager.AddNumberParameter(StringTable.nqc(51148), StringTable.nqc(51142), StringTable.nqc(51160), GH_ParamAccess.item, tol);
            pManager.AddNumberParameter(StringTable.nqc(51195), StringTable.nqc(51095), StringTable.nqc(51113), GH_ParamAccess.item);
            pManager.AddCurveParameter(StringTable.nqc(51122), StringTable.nqc(51008), StringTable.nqc(51011), GH_ParamAccess.list);
            pManager.AddBooleanParameter(StringTable.nqc(65342), StringTable.nqc(65220), StringTable.nqc(65222), GH_ParamAccess.item, false);
            (pManager[1]).Optional = (pManager[2]).Optional = (pManager[3]).Optional = (pManager[4]).Optional = (pManager[5]).Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter(StringTable.nqc(65264), StringTable.nqc(65158), StringTable.nqc(65176), GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Mesh femMesh = null;
            List<IGH_GeometricGoo> cShapeDomains = new List<IGH_GeometricGoo>();
            GH_Number cShapeTolerance = null;
            GH_Number cShapeElementSize = null;
            List<double> cShapeElementSizes = new List<double>(1);
            GH_Boolean optimise = new GH_Boolean(false);
            List<GH_Curve> regionDelineation = new List<GH_Curve>();
            // Used only when input 2 yields nothing despite its registered default.
            double optimizationTolerance = RhinoDoc.ActiveDoc != null ? RhinoDoc.ActiveDoc.ModelAbsoluteTolerance : 0.001;
            if (!DA.GetData(0, ref femMesh))
                return;
            if (!DA.GetDataList(1, cShapeDomains))
                cShapeDomains = new List<IGH_GeometricGoo>();
            if (!DA.GetData(2, ref cShapeTolerance))
                cShapeTolerance = new GH_Number(optimizationTolerance);
            if (DA.GetData(3, ref cShapeElementSize))
                cShapeElementSizes.Add(cShapeElementSize.Value);
            else
                cShapeElementSizes.Add(1.0);
            DA.GetDataList(4, regionDelineation);
            // Unlike the SS2 variant, the result of this read is not checked; optimise starts as
            // false before it.
            DA.GetData(5, ref optimise);
            List<GeometryBase> domains = GeometryConversion.ToGeometryBases(cShapeDomains);
            // The bound counts every curve that was read, including null or invalid ones, which
            // the loop then skips.
            int cshapeSteps = regionDelineation.Count;
            List<Curve> domainEdges = new List<Curve>();
            int i = 0;
            for (; i < cshapeSteps; i++)
            {
                GH_Curve domain = regionDelineation[i];
                if (domain != null && domain.IsValid)
                    domainEdges.Add(domain.Value);
            }
            // Same call as in minShapeMeshSS2_OBSOLETE, with an empty construction-curve list and
            // null relax parameters.
            Mesh meshOut = BAC.minShapeMesh(femMesh.Value, domains, cShapeTolerance.Value, cShapeElementSizes, domainEdges, new List<Curve>(), null, optimise.Value);
            if (meshOut != null)
                DA.SetData(0, new Grasshopper.Kernel.Types.GH_Mesh(meshOut));
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon24;
            }
        }
    }
}
