/*
 * Provides Grasshopper components that build a polyhedron of a chosen enumerated type, plus a
 * helper parameter and a hidden pass-through component for picking that type. The current
 * component reads the type, radius, plane, a solid-or-wireframe switch and a tolerance. It asks
 * FenraRix for either one Brep or a list of lines, and remaps that result between the world XY
 * frame and the input plane when the plane is valid. A hidden variant does the same with four
 * inputs and takes its tolerance from the active document on every solve.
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
	/// Enum-backed parameter over the PolyHedronTYPE members; its fixed ComponentGuid is what saved
	/// definitions use to find it.
	/// </summary>
	public class ggParamPolyHedronType : ggEnumParam<PolyHedron.PolyHedronTYPE>
	{
		public ggParamPolyHedronType() : base("PolyHedron Type", "PolyHedron Type") { }
		public override Guid ComponentGuid => new Guid("{4B9CD5F6-C52D-4D09-B18D-97CFD79E72C6}");
	}
	/// <summary>
	/// Hidden pass-through that outputs the integer it receives as a plain int on a generic
	/// parameter rather than as an enum value.
	/// </summary>
	public class ssiPolyHedronType : GH_Component
	{
		public ssiPolyHedronType() : base("PolyHedron Type", "PolyHedron Type", "Determines the type of PolyHedron returned in the PolyHedron component", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
		{
		}

		public override GH_Exposure Exposure => GH_Exposure.hidden;

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			int index = pManager.AddIntegerParameter("Type", "Type", "Polyhedron Type", GH_ParamAccess.item, 0);
			pManager[index].Optional = true;
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter("PolyHedronType", "PolyHedronType", "Determines the type of PolyHedron returned in the PolyHedron component", GH_ParamAccess.item);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// The starting value of 1 survives only if GetData yields nothing; a wired value or
			// the input's default of 0 replaces it.
			GH_Integer type = new GH_Integer(1);
			DA.GetData(0, ref type);
			DA.SetData(0, type.Value);
		}
		/// <summary>
		/// Serialization defers entirely to the base component, so no extra state is saved.
		/// </summary>
		public override bool Write(GH_IO.Serialization.GH_IWriter writer)
		{
			return base.Write(writer);
		}

		public override Guid ComponentGuid => new Guid("{D7999A68-3437-4DA8-B0DE-7BC8A1E33638}");

		protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon22;
	}
	/// <summary>
	/// SolveInstance reads inputs by index, so the order registered here (type, radius, plane, brep
	/// switch, tolerance) must match those reads.
	/// </summary>
	public class Polyhedron : GH_Component
	{
		public Polyhedron() : base("PolyHedron", "PolyHedron", "Generates a polyhedron", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
		{
		}

		public override GH_Exposure Exposure => GH_Exposure.primary;

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			ggParamPolyHedronType polyHedronType = new ggParamPolyHedronType();
			// Persistent value 0 lets the type input work unwired; AddNamedValues then attaches
			// the enum's member names to this same parameter.
			polyHedronType.SetPersistentData(0);
			pManager.AddParameter(polyHedronType, "PolyHedronType", "T", "PolyHedronType", GH_ParamAccess.item);
			ggGHBasic.AddNamedValues(polyHedronType, Enum.GetNames(typeof(PolyHedron.PolyHedronTYPE)));

			pManager.AddNumberParameter("Radius", "R", "Radius", GH_ParamAccess.item, 1);
			pManager.AddPlaneParameter("Plane", "Pl", "Optional Plane to position Centre of Polyhedron", GH_ParamAccess.item, Plane.WorldXY);
			pManager.AddBooleanParameter("Brep", "Br", "If true a polyhedron solid otherwise wireframe", GH_ParamAccess.item, true);
			// Only the plane and the solid switch are flagged optional; radius and tolerance rely
			// on their registered defaults.
			pManager[2].Optional = true;
			pManager[3].Optional = true;
			// The default tolerance is fixed once, at registration: the document's absolute
			// tolerance if a document is open then, else 0.001.
			pManager.AddNumberParameter("Tolerance", "T", "Tolerance used when creating solids", GH_ParamAccess.item, RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGeometryParameter("Geometry", "G", "Geometry", GH_ParamAccess.list);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			int type = 0;
			if (DA.GetData(0, ref type))
			{
				PolyHedron.PolyHedronTYPE pht = PolyHedron.PolyHedronTYPE.Tetrahedron;
				// The integer is cast to the enum member with the same underlying value;
				// Tetrahedron is only the starting value.
				try
				{ pht = (PolyHedron.PolyHedronTYPE)type; }
				catch (Exception) { return; }
				double radius = 1;
				double tolerance = 0.001;
				bool brep = true;
				// Plane.Unset is invalid, so if no plane arrives the IsValid checks below leave
				// the geometry where the library built it.
				Plane pl = Plane.Unset;
				DA.GetData(1, ref radius);
				DA.GetData(2, ref pl);
				DA.GetData(3, ref brep);
				DA.GetData(4, ref tolerance);
				if (brep)
				{
					Brep b = FenraRix.getPolyhedron(pht, radius, tolerance);
					if (b != null)
					{
						// The transform is applied in place to the returned Brep before it is
						// wrapped for output.
						if (pl.IsValid)
							b.Transform(Transform.ChangeBasis(pl, Plane.WorldXY));
						DA.SetDataList(0, new List<GH_Brep>() { new GH_Brep(b) });
					}
				}
				else
				{
					// A valid plane positions the wireframe lines in the same way as the solid.
					List<Line> lns = FenraRix.getPolyhedronWireFrame(pht, radius, tolerance);
					if (lns != null)
					{
						List<GH_Line> lines = new List<GH_Line>(lns.Count);
						// The transform is computed once and reused for every line; Identity
						// leaves the lines unchanged when the plane is invalid.
						Transform xf = pl.IsValid ? Transform.ChangeBasis(pl, Plane.WorldXY) : Transform.Identity;
						for (int icounter = 0; icounter < lns.Count; icounter++)
						{
							Line ln = lns[icounter];
							// Line is a struct, so transforming the local copy does not alter the
							// entry in lns.
							ln.Transform(xf);
							lines.Add(new GH_Line(ln));
						}
						DA.SetDataList(0, lines);
					}
				}
			}
		}


		public override Guid ComponentGuid => new Guid("{DEE34BF4-72F8-4FEA-86E6-EAB19EBFE854}");

		protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon31;
	}
	/// <summary>
	/// Hidden variant with no tolerance input that reads through GH wrapper types, with its own
	/// GUID distinct from the current component's.
	/// </summary>
	public class Polyhedron_OBSOLETE : GH_Component
	{
		public Polyhedron_OBSOLETE() : base("PolyHedron", "PolyHedron", "Generates a polyhedron", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
		{
		}

		public override GH_Exposure Exposure => GH_Exposure.hidden;

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			ggParamPolyHedronType polyHedronType = new ggParamPolyHedronType();
			polyHedronType.SetPersistentData(0);
			pManager.AddParameter(polyHedronType, "PolyHedronType", "T", "PolyHedronType", GH_ParamAccess.item);
			ggGHBasic.AddNamedValues(polyHedronType, Enum.GetNames(typeof(PolyHedron.PolyHedronTYPE)));

			pManager.AddNumberParameter("Radius", "R", "Radius", GH_ParamAccess.item, 1);
			pManager.AddPlaneParameter("Plane", "Pl", "Optional Plane to position Centre of Polyhedron", GH_ParamAccess.item, Plane.WorldXY);
			pManager.AddBooleanParameter("Brep", "Br", "If true a polyhedron solid otherwise wireframe", GH_ParamAccess.item, true);
			pManager[2].Optional = pManager[3].Optional = true;
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGeometryParameter("Geometry", "G", "Geometry", GH_ParamAccess.list);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			int type = 0;
			if (DA.GetData(0, ref type))
			{
				PolyHedron.PolyHedronTYPE pht = PolyHedron.PolyHedronTYPE.Tetrahedron;
				try
				{ pht = (PolyHedron.PolyHedronTYPE)type; }
				catch (Exception) { return; }
				GH_Number radius = new GH_Number(1);
				GH_Boolean makeSolid = new GH_Boolean(true);
				GH_Plane pl = null;
				DA.GetData(1, ref radius);
				DA.GetData(2, ref pl);
				DA.GetData(3, ref makeSolid);

				// Tolerance is read from the active document on every solve, falling back to 0.001
				// when no document is open.
				double tolerance = Rhino.RhinoDoc.ActiveDoc == null ? 0.001 : Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
				if (makeSolid.Value)
				{
					Brep b = FenraRix.getPolyhedron(pht, radius.Value, tolerance);
					if (b != null)
					{
						// The null check is needed because pl stays null when the plane input
						// yields no data.
						if (pl != null && pl.IsValid)
							b.Transform(Transform.ChangeBasis(pl.Value, Plane.WorldXY));
						DA.SetDataList(0, new List<GH_Brep>() { new GH_Brep(b) });
					}
				}
				else
				{
					List<Line> lns = FenraRix.getPolyhedronWireFrame(pht, radius.Value, tolerance);
					if (lns != null)
					{
						List<GH_Line> lines = new List<GH_Line>(lns.Count);
						Transform xf = (pl != null && pl.IsValid) ? Transform.ChangeBasis(pl.Value, Plane.WorldXY) : Transform.Identity;
						for (int icounter = 0; icounter < lns.Count; icounter++)
						{
							Line ln = lns[icounter];
							ln.Transform(xf);
							lines.Add(new GH_Line(ln));
						}
						DA.SetDataList(0, lines);
					}
				}
			}
		}


		public override Guid ComponentGuid => new Guid("{E3C480EE-DD78-43E9-B30C-E85D03C1C03E}");

		protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon31;
	}
}
