/*
 * Provides the Tessellation Grasshopper component, which packs a list of input Breps according to
 * a fill factor and a plane. Alongside it are three enum-backed parameters and three hidden
 * integer pass-through components that pick the shape set, the arrangement and the return nature.
 * SolveInstance requires the shapes and the fill factor, casts three integer inputs to the Polys,
 * Arrange and Nature enums, and hands everything to FenraRix.packPolys. That call returns Breps
 * and also fills a line list through a ref argument. The Nature value decides which of the two
 * reaches the single output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using ZenviNia.Tools;
using ZenviNia.BullAnt;

namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Enum parameter over PolyHedron.Polys; like the two enum parameters below, its fixed
    /// ComponentGuid is what saved definitions use to find it.
    /// </summary>
    public class ggParamTessellationType : ggEnumParam<PolyHedron.Polys>
    {
        public ggParamTessellationType() : base("Tessellation Type", "Tessellation Type") { }
        public override Guid ComponentGuid => new Guid("{E5F54436-CA9E-4D9E-A6F4-6B9CB76348D1}");
    }
    /// <summary>
    /// Hidden pass-through that outputs the integer it receives as a plain int on a generic
    /// parameter; the input default of 0 supplies a value when nothing is wired.
    /// </summary>
    public class ssiTessellationType : GH_Component
    {
        public ssiTessellationType() : base("Tessellation Type", "Tessellation Type", "Determines the type of tessellation returned from the Tessellation component", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Type", "Type", "Tessellation Type", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Tessellation Type", "Tessellation Type", "Determines the type of tessellation returned from the Tessellation component", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The initial 1 is replaced whenever GetData yields data, including the input's
            // default of 0.
            GH_Integer type = new GH_Integer(1);
            DA.GetData(0, ref type);
            DA.SetData(0, type.Value);
        }
        /// <summary>
        /// Write only calls the base implementation, so these pass-through components keep no extra
        /// saved state.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            return base.Write(writer);
        }

        public override Guid ComponentGuid => new Guid("{56725545-7933-492C-B069-B668725F083E}");

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon32;
    }
    /// <summary>
    /// Enum parameter over PolyHedron.Arrange, used the same way as the Polys parameter above.
    /// </summary>
    public class ggParamTessellationArrange : ggEnumParam<PolyHedron.Arrange>
    {
        public ggParamTessellationArrange() : base("Tessellation Arrange", "Tessellation Arrange") { }
        public override Guid ComponentGuid => new Guid("{6D43A1B8-E64D-433C-82FE-49F69CC40F00}");
    }
    /// <summary>
    /// Same pass-through pattern for the arrangement integer; its input is not flagged optional but
    /// carries a default of 0.
    /// </summary>
    public class ssiTessellationArrange : GH_Component
    {
        public ssiTessellationArrange() : base("Tessellation Arrange", "Tessellation Arrange", "Determines the type of tessellation arrangement used by the Tessellation component", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Arrangement", "Arrangement", "Tessellation Arrangement", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Tessellation Arrangement", "Tessellation Arrangement", "Determines the type of tessellation arrangement used by the Tessellation component", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Integer arrange = new GH_Integer(1);
            DA.GetData(0, ref arrange);
            DA.SetData(0, arrange.Value);
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            return base.Write(writer);
        }

        public override Guid ComponentGuid => new Guid("{4AFCB0BB-7F38-42EF-AAF9-A88B78D4FC65}");

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon32;
    }
    /// <summary>
    /// Enum parameter over PolyHedron.Nature.
    /// </summary>
    public class ggParamTessellationNature : ggEnumParam<PolyHedron.Nature>
    {
        public ggParamTessellationNature() : base("Tessellation Nature", "Tessellation Nature") { }
        public override Guid ComponentGuid => new Guid("{F1048524-CD13-49B7-AA87-DC35231AF771}");
    }
    /// <summary>
    /// Same pass-through pattern for the nature integer; here the input is also flagged optional.
    /// </summary>
    public class ssiTessellationNature : GH_Component
    {
        public ssiTessellationNature() : base("Tessellation Nature", "Tessellation Nature", "Determines whether tessellation returned from Tessellation component is a WireFrame or Analysis Mesh", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int index = pManager.AddIntegerParameter("Nature", "Nature", "Determines whether tessellation returned from Tessellation component is a WireFrame or Analysis Mesh", GH_ParamAccess.item, 0);
            pManager[index].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Tessellation Nature", "Tessellation Nature", "trol the position of the XY plane. By default Tessellation will draw from the centre.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Integer nature = new GH_Integer(1);
            DA.GetData(0, ref nature);
            DA.SetData(0, nature.Value);
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            return base.Write(writer);
        }

        public override Guid ComponentGuid => new Guid("{A8D7876F-081B-4D21-8D2F-B7F9FA85B0E2}");

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon32;
    }
    /// <summary>
    /// SolveInstance reads inputs by index, so the order registered here (shapes 0, fill factor 1,
    /// type 2, arrangement 3, nature 4, plane 5, tolerance 6) must match those reads.
    /// </summary>
    public class Tessellation : GH_Component
    {
        public Tessellation() : base("Tessellation", "Tessellation", "Packs a series of solid geometry to fill an enclosing surface according to specified criteria", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Shapes", "Shapes", "PolyHedron or any other geometry.\r\n\trBrepCreatePlatonicSolid to generate PolyHedrons\r\n\trBrepCreateArchimedeanSolid to generate SemiRegularPolyHedrons", GH_ParamAccess.list);
            pManager.AddNumberParameter("Fill Factor", "Fill Factor", "minimum percentage of bounding box that must be filled. Attempts to achieve set factor may require search test investigation of the Fill Factor vs. Shape size vs. Bounding Box parameter space", GH_ParamAccess.item);
            {
                // Each scoped block has its own names array. The names are joined into the
                // description text through JoinIndexed, and AddNamedValues attaches them to the
                // parameter just added, which is found by index.
                string[] names = Enum.GetNames(typeof(PolyHedron.Polys));
                pManager.AddIntegerParameter("Type", "T", "Select between single PolyHedron (single selection) and Semi Regular PolyHedron (multiple selection, able to cycle through semiregular polyhedrons if SemiRegularShape available from Shapes) option " + ggGHBasic.JoinIndexed(names), GH_ParamAccess.item, 0);
				// pManager[2] is the integer parameter added on the line above; the as cast would
				// yield null if that parameter were of another type.
				ggGHBasic.AddNamedValues(pManager[2] as Param_Integer, names);
			}
			{
                string[] names = Enum.GetNames(typeof(PolyHedron.Arrange));
                pManager.AddIntegerParameter("Arrangement", "Arrangement", "Packing algorithm (many possible approaches, these are inspiration in ggTessellation.cs). " + ggGHBasic.JoinIndexed(names), GH_ParamAccess.item, 0);
				ggGHBasic.AddNamedValues(pManager[3] as Param_Integer, names);
            }
			{
                string[] names = Enum.GetNames(typeof(PolyHedron.Nature));
                pManager.AddIntegerParameter("Nature", "Nature", "Geometric return type. " + ggGHBasic.JoinIndexed(names), GH_ParamAccess.item, 0);
                ggGHBasic.AddNamedValues(pManager[4] as Param_Integer, names);
            }
            pManager.AddPlaneParameter("Plane", "Pl", "Orientation of structure to Pack. Active Z axis is direction of packing, XY plane are bounds of tessellation", GH_ParamAccess.item, Plane.WorldXY);
            // Type, arrangement, nature and plane are optional. Shapes and fill factor are
            // required, and tolerance relies on its default.
            pManager[5].Optional = pManager[4].Optional = pManager[3].Optional = pManager[2].Optional = true;
            // The default tolerance is fixed at registration: the document's absolute tolerance if
            // a document is open then, else 0.001.
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance used when creating solids", GH_ParamAccess.item, RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Outputs a set of WireFrame lines of similar polyhedrons organized according to input selections", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Brep> breps = new List<Brep>();
            double numberFeedback = 1;
            // Nothing is output unless at least one Brep and a fill factor arrive. Because of
            // short-circuit evaluation, the fill factor is read only after the shapes list is
            // known to be non-empty.
            if (DA.GetDataList(0, breps) && breps.Count > 0 && DA.GetData(1, ref numberFeedback))
            {
                PolyHedron.Polys polys = PolyHedron.Polys.All;
                PolyHedron.Arrange arrange = PolyHedron.Arrange.Grid;
                PolyHedron.Nature nature = PolyHedron.Nature.WireFrame;
                // temp is shared by the three reads, so if an input yielded no data, the value
                // from the previous read would be cast instead. With each input defaulting to 0,
                // each read normally supplies its own value.
                int temp = 0;
                DA.GetData(2, ref temp);
                try { polys = (PolyHedron.Polys)temp; } catch (Exception) { }
                DA.GetData(3, ref temp);
                try { arrange = (PolyHedron.Arrange)temp; } catch (Exception) { }
                DA.GetData(4, ref temp);
                try { nature = (PolyHedron.Nature)temp; } catch (Exception) { }
                // Plane.Unset stands only until input 5 supplies a plane (its default is WorldXY);
                // the plane is then passed unchanged to packPolys.
                Plane pl = Plane.Unset;
                DA.GetData(5, ref pl);
                // Fallback used only when input 6 yields nothing; a wired or default value
                // overwrites it.
                double tolerance = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                DA.GetData(6, ref tolerance);
                // packPolys fills this list through the ref argument, alongside the Brep list it
                // returns.
                List<Line> lines = new List<Line>();
                List<Brep> tesses = FenraRix.packPolys(polys, arrange, nature, breps, numberFeedback, pl, tolerance, ref lines);
                // WireFrame sends the line list to the output and leaves the returned Breps
                // unused; every other Nature sends the Breps and leaves the lines unused.
                switch (nature)
                {
                    case PolyHedron.Nature.WireFrame:
                        DA.SetDataList(0, lines.ConvertAll(x => new GH_Line(x)));
                        break;
                    default:
                        DA.SetDataList(0, tesses.ConvertAll(x => new GH_Brep(x)));
                        break;
                }
            }
        }


        public override Guid ComponentGuid => new Guid("{657BCEEE-2804-4ADA-BE9A-9A8965137CCB}");

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon32;
    }
}
