/*
 * Wraps a void search on an enclosure in a Grasshopper component: one Brep goes in, and the result
 * of the geometry library's void identification is split across two outputs. The library call uses
 * the active Rhino document's absolute tolerance. Its returned list is read by position: the first
 * Brep is the outer solid and every later Brep is a void shell. When nothing comes back, the input
 * shape is passed through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;

namespace ZenviNia.GH.BullAnt
{
	public class IdentifyVoids : GH_Component
	{
		public IdentifyVoids() : base("Identify Voids", "iVoids", "Identify void volumes in enclosure and return outer solid and void shells", ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory)
		{
		}
		public override GH_Exposure Exposure => GH_Exposure.primary;

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddBrepParameter("Shell", "Shell", "Enclosure to find voids in", GH_ParamAccess.item);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddBrepParameter("Solid", "Solid", "Outside Solid", GH_ParamAccess.item);
			pManager.AddBrepParameter("Voids", "Voids", "Voids", GH_ParamAccess.list);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			GH_Brep shape = null;
			if (DA.GetData(0, ref shape))
			{
				List<Brep> breps = ZenviNia.Geometry.Breps.identifyVoids(shape.Value, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
				// A null list and an empty list are both treated as no result. The original shape
				// then goes to Solid, so downstream wiring still gets geometry, and Voids gets no
				// data.
				if (breps == null || breps.Count == 0)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "No solids returned");
					DA.SetData(0, shape);
				}
				else
				{
					DA.SetData(0, breps[0]);
					DA.SetDataList(1, breps.Skip(1));
				}
			}
		}

		public override Guid ComponentGuid => new Guid("{9F0EC526-9C1A-4D76-9C8D-D7BABF9BE9D0}");

		protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon08;
	}
}
