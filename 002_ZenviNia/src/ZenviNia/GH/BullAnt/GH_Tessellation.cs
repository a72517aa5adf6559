/*
 * Two Grasshopper components take a list of Breps, a scale, three enum choices and a plane, and
 * pass them to FenraRix.packPolys, which returns packed Breps and also fills a list of lines. Both
 * components read the Brep list first and stop when it is empty. They read the remaining inputs
 * only after the scale at index 1 has been obtained. The tolerance is the active Rhino document's
 * absolute tolerance, or 0.001 when no document is open. The Nature value picks the output:
 * WireFrame sends the filled lines, and every other value sends the Breps. The two classes differ
 * only in how the enum inputs are registered and read.
 */
using System;
using System.Collections.Generic;

using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.Geometry;
using ZenviNia.Ifc;
using ZenviNia.Tools;
using ZenviNia.Properties;

namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Registers the three enum inputs as plain integer parameters with named values attached,
    /// lists the enum names in their descriptions, and reads each of them in SolveInstance without
    /// checking whether the read succeeded.
    /// </summary>
    public class Tessellation_OBSOLETE : GH_Component
    {
        ///<Summary>Constructor</Summary>
        public Tessellation_OBSOLETE() : base(Resources.v_26, Resources.v_40, Resources.v_25, ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        ///<Summary>Hidden</Summary>
        public override GH_Exposure Exposure { get { return  GH_Exposure.hidden; } }

        ///<Summary>Register Input Parameters.</Summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // ind holds the index of the Brep input, which is 0 here, so ind + 2 to ind + 5
            // address the type, arrangement, nature and plane inputs in the order they are added.
            int ind = pManager.AddBrepParameter(Resources.v_48, Resources.v_17, Resources.v_103, GH_ParamAccess.list);
            pManager.AddNumberParameter(Resources.v_22, Resources.v_11, Resources.v_109, GH_ParamAccess.item);
            string[] names = Enum.GetNames(typeof(PolyHedron.Polys));
            // The description and AddNamedValues use the same array from Enum.GetNames, which
            // lists names in the order of their underlying values, and the default is the integer
            // of Polys.Original.
            pManager.AddIntegerParameter(Resources.v_51, Resources.v_21, Resources.v_12 + ggGHBasic.JoinIndexed(names), GH_ParamAccess.item, (int)PolyHedron.Polys.Original);
            ggGHBasic.AddNamedValues(pManager[ind + 2] as Param_Integer, names);

            // The names array is reused for each enum, so each AddNamedValues call has to come
            // right after its own AddIntegerParameter and before the array is replaced.
            names = Enum.GetNames(typeof(PolyHedron.Arrange));
            pManager.AddIntegerParameter(Resources.v_35, Resources.v_49, Resources.v_13 + ggGHBasic.JoinIndexed(names), GH_ParamAccess.item, (int)PolyHedron.Arrange.Hexagonal);
            ggGHBasic.AddNamedValues(pManager[ind + 3] as Param_Integer, names);

            names = Enum.GetNames(typeof(PolyHedron.Nature));
            pManager.AddIntegerParameter(Resources.v_41, Resources.v_42, Resources.v_107 + ggGHBasic.JoinIndexed(names), GH_ParamAccess.item, (int)PolyHedron.Nature.Planar);
            ggGHBasic.AddNamedValues(pManager[ind + 4] as Param_Integer, names);
            // The plane defaults to WorldXY, so pln in SolveInstance holds that plane unless
            // another one is wired.
            pManager.AddPlaneParameter(Resources.v_8, Resources.v_39, Resources.v_102, GH_ParamAccess.item, Plane.WorldXY);

            // Only the Breps and the scale stay required; the three enum inputs and the plane may
            // be left empty and then fall back to their registered defaults.
            pManager[ind + 2].Optional = pManager[ind + 3].Optional = pManager[ind + 4].Optional = pManager[ind + 5].Optional = true;
        }

        ///<Summary>Register Output Parameters.</Summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter(Resources.v_82, Resources.v_104, Resources.v_52, GH_ParamAccess.list);
        }

        ///<summary>SolveInstance</summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Nothing is output when no Brep list arrives or the list is empty.
            List<Brep> breps = new List<Brep>();
            if (!DA.GetDataList(0, breps) || breps.Count <= 0)
                return;

            double xyScale = 1.0;
            PolyHedron.Polys type = PolyHedron.Polys.Original;
            PolyHedron.Arrange arrange = PolyHedron.Arrange.Hexagonal;
            PolyHedron.Nature nature = PolyHedron.Nature.Planar;
            // The tolerance is taken from the open Rhino document, with 0.001 used when
            // RhinoDoc.ActiveDoc is null.
            double tol = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            int val = 0;
            Plane pln = Plane.Unset;
            // All remaining reads and the output happen inside this block, so the component sets
            // no data when the scale cannot be read.
            if (DA.GetData(1, ref xyScale))
            {
                // The same val is reused for all three enum reads, and each read integer is cast
                // straight to its enum type.
                DA.GetData(2, ref val);
                try { type = (PolyHedron.Polys)val; }
                catch (Exception) { }
                DA.GetData(3, ref val);
                try { arrange = (PolyHedron.Arrange)val; }
                catch (Exception) { }

                DA.GetData(4, ref val);
                try { nature = (PolyHedron.Nature)val; }
                catch (Exception) { }

                DA.GetData(5, ref pln);

                List<Line> lines = new List<Line>();
                // packPolys receives the lines list by ref and fills it alongside the Breps it
                // returns; nature below decides which of the two is output.
                List<Brep> packed = ZenviNia.BullAnt.FenraRix.packPolys(type, arrange, nature, breps, xyScale, pln, tol, ref lines);
                // Each item is wrapped in GH_Line or GH_Brep before output 0 is set, so the single
                // geometry output carries either lines or Breps, never both.
                if (nature == PolyHedron.Nature.WireFrame)
                    DA.SetDataList(0, lines.ConvertAll(new Converter<Line, GH_Line>(delegate (Line a) { return new GH_Line(a); })));
                else
                    DA.SetDataList(0, packed.ConvertAll(new Converter<Brep, GH_Brep>(delegate (Brep a) { return new GH_Brep(a); })));
                
            }
        }

        ///<summary>Server Reference</summary>
        public override Guid ComponentGuid { get { return new Guid("{01190138-fc61-4e91-aa31-2d0dd82033a3}"); } } //Tesselate

        ///<summary>Icon</summary>
        protected override Bitmap Icon { get { return Properties.Resources.Icon32; } }
    }
    /// <summary>
    /// Follows the same flow as the integer-based component, but its enum inputs use the
    /// ggParamTessellationType, ggParamTessellationArrange and ggParamTessellationNature parameters
    /// with named values taken from the enums. Each enum is overwritten only when its input
    /// actually returns data.
    /// </summary>
    public class TessellationSS_OBSOLETE : GH_Component
    {
        ///<Summary>Constructor</Summary>
        public TessellationSS_OBSOLETE() : base(Resources.v_50, Resources.v_36, Resources.v_47, ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        ///<Summary>Hidden</Summary>
        public override GH_Exposure Exposure { get { return  GH_Exposure.hidden; } }

        ///<Summary>Register Input Parameters.</Summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter(Resources.v_6, Resources.v_33, Resources.v_69, GH_ParamAccess.list);
            pManager.AddNumberParameter(Resources.v_9, Resources.v_59, Resources.v_62, GH_ParamAccess.item);
            // Each custom parameter is created first so that AddNamedValues can be applied to the
            // same instance after it is registered.
            ggParamTessellationType type = new ggParamTessellationType();
            pManager.AddParameter(type, Resources.v_23, Resources.v_87, Resources.v_23, GH_ParamAccess.item);
            ggGHBasic.AddNamedValues(type, Enum.GetNames(typeof(PolyHedron.Polys)));
            ggParamTessellationArrange arrange = new ggParamTessellationArrange();
            pManager.AddParameter(arrange, Resources.v_89, Resources.v_63, Resources.v_89, GH_ParamAccess.item);
            ggGHBasic.AddNamedValues(arrange, Enum.GetNames(typeof(PolyHedron.Arrange)));
            ggParamTessellationNature nature = new ggParamTessellationNature();
            pManager.AddParameter(nature, Resources.v_23, Resources.v_60, Resources.v_61, GH_ParamAccess.item);
            ggGHBasic.AddNamedValues(nature, Enum.GetNames(typeof(PolyHedron.Nature)));
            // This plane input has no default, so pln stays Plane.Unset when nothing is wired and
            // is passed to packPolys in that state.
            pManager.AddPlaneParameter(Resources.v_0, Resources.v_68, Resources.v_75, GH_ParamAccess.item);

            // Fixed indices 2 to 5 are the type, arrangement, nature and plane inputs.
            pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = true;
        }

        ///<Summary>Register Output Parameters.</Summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter(Resources.v_1, Resources.v_56, Resources.v_67, GH_ParamAccess.list);
        }

        ///<summary>SolveInstance</summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Brep> breps = new List<Brep>();
            if (!DA.GetDataList(0, breps) || breps.Count <= 0)
                return;

            double xyScale = 1.0;
            PolyHedron.Polys type = PolyHedron.Polys.Original;
            PolyHedron.Arrange arrange = PolyHedron.Arrange.Hexagonal;
            PolyHedron.Nature nature = PolyHedron.Nature.Planar;
            double tol = RhinoDoc.ActiveDoc == null ? 0.001 :RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            int val = 0;
            Plane pln = Plane.Unset;
            if (DA.GetData(1, ref xyScale))
            {
                // When a read fails, the local default (Original, Hexagonal or Planar) stays in
                // place instead of a value left in val from an earlier read.
                if (DA.GetData(2, ref val))
                {
                    try { type = (PolyHedron.Polys)val; }
                    catch (Exception) { }
                }
                if (DA.GetData(3, ref val))
                {
                    try { arrange = (PolyHedron.Arrange)val; }
                    catch (Exception) { }
                }
                if (DA.GetData(4, ref val))
                {
                    try { nature = (PolyHedron.Nature)val; }
                    catch (Exception) { }
                }
                DA.GetData(5, ref pln);

                List<Line> lines = new List<Line>();
                // The output logic matches the integer-based component: packPolys fills lines by
                // ref, and nature chooses between lines and Breps.
                List<Brep> packed = ZenviNia.BullAnt.FenraRix.packPolys(type, arrange, nature, breps, xyScale, pln, tol, ref lines);
                if (nature == PolyHedron.Nature.WireFrame)
                    DA.SetDataList(0, lines.ConvertAll(new Converter<Line, GH_Line>(delegate (Line a) { return new GH_Line(a); })));
                else
                    DA.SetDataList(0, packed.ConvertAll(new Converter<Brep, GH_Brep>(delegate (Brep a) { return new GH_Brep(a); })));
                
            }
        }

        ///<summary>Server Reference</summary>
        public override Guid ComponentGuid { get { return new Guid("{8cbc6fe8-0042-4496-b549-81cc063ff314}"); } }

        ///<summary>Icon</summary>
        protected override Bitmap Icon { get { return Properties.Resources.Icon32; } }
    }
}
