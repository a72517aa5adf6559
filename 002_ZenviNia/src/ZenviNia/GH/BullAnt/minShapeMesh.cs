/*
 * Gathers a mesh plus optional domains, a tolerance, element sizes, region curves, construction
 * curves, an optimise flag and relax parameters, and forwards all of them to BAC.minShapeMesh.
 * Unlike the hidden variants, it takes a list of element sizes, a separate construction-curve
 * input and a GH_MeshRelaxParams object such as MeshRelaxParamsSS_OBSOLETE outputs. It also passes
 * region curves on without filtering them.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Geometry;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;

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
    public class minShapeMesh : GH_Component
    {
        public minShapeMesh() : base(StringTable.nqc(52247), StringTable.nqc(52283), StringTable.nqc(52273), ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }
        /// <summary>
        /// Quarternary exposure places the component in the fourth toolbar section, so it is
        /// visible, unlike the hidden variants.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter(StringTable.nqc(62431), StringTable.nqc(62420), StringTable.nqc(62422), GH_ParamAccess.item);
            pManager.AddGeometryParameter(StringTable.nqc(62433), StringTable.nqc(62460), StringTable.nqc(62462), GH_ParamAccess.list);

            double tol = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            pManager.AddNumberParameter(StringTable.nqc(62353), StringTable.nqc(62379), StringTable.nqc(62381), GH_ParamAccess.item, tol);
            pManager.AddNumberParameter(StringTable.nqc(62272), StringTable.nqc(62298), StringTable.nqc(62300), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.nqc(62310), StringTable.nqc(62324), StringTable.nqc(62326), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.nqc(62153), StringTable.nqc(62173), StringTable.nqc(62175), GH_ParamAccess.list);
            pManager.AddBooleanParameter(StringTable.nqc(62047), StringTable.nqc(62038), StringTable.nqc(62056), GH_ParamAccess.item, false);
            pManager.AddGenericParameter(StringTable.nqc(61955), StringTable.nqc(62379), StringTable.nqc(61908), GH_ParamAccess.item);

            // Inputs 2 and 6 stay required but have defaults, so only the mesh has to be connected
            // for a solve to run.
            pManager[1].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[7].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter(StringTable.nqc(61824), StringTable.nqc(57707), StringTable.nqc(57711), GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh femMesh = null;
            List<IGH_GeometricGoo> cShapeDomains = new List<IGH_GeometricGoo>();
            // Starting value kept if input 2 supplies nothing; the registered default normally
            // provides the document tolerance anyway.
            double cShapeTolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            List<double> cShapeElementSizes = new List<double>();
            bool optimise = false;
            List<Curve> regionDelineation = new List<Curve>();
            List<Curve> constructionLines = new List<Curve>();
            // Without a mesh the method does nothing and the output stays empty.
            if (DA.GetData(0, ref femMesh))
            {
                if (!DA.GetDataList(1, cShapeDomains))
                    cShapeDomains = new List<IGH_GeometricGoo>();
                // The results of these reads are ignored; unset inputs rely on the starting values
                // declared above.
                DA.GetData(2, ref cShapeTolerance);
                DA.GetDataList(3, cShapeElementSizes);
                DA.GetDataList(4, regionDelineation);
                DA.GetDataList(5, constructionLines);
                DA.GetData(6, ref optimise);

                ZenviNia.Geometry.MeshRelaxParams mrp = null;
                GH_MeshRelaxParams mrpIn = null;
                // When no relax parameters are connected, mrp stays null and null is passed on.
                if (DA.GetData(7, ref mrpIn))
                    mrp = mrpIn.Value;

                List<GeometryBase> domains = GeometryConversion.ToGeometryBases(cShapeDomains);
                // An empty size list becomes [1.0], the same fallback the hidden variants use;
                // sizes 0.5 and 2.0 would instead go through as a two-element list.
                if (cShapeElementSizes==null ||cShapeElementSizes.Count==0)
                    cShapeElementSizes=new List<double>() { 1.0 };
                Mesh meshOut = BAC.minShapeMesh(femMesh, domains, cShapeTolerance, cShapeElementSizes, regionDelineation, constructionLines, mrp, optimise);
                // When the call returns null, nothing is written to the output.
                if (meshOut != null)
                    DA.SetData(0, new GH_Mesh(meshOut));
            }
        }
        public override Guid ComponentGuid
        {
            // Saved definitions resolve the component through this Guid, so the string it comes
            // from must not change.
            get { return new Guid(StringTable.nqc(57724)); }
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
