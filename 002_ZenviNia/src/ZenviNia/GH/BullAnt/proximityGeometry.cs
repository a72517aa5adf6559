/*
 * Grasshopper component that filters a list of test points, keeping those that lie within a given
 * distance of any input geometry. The geometry is first sorted by type into breps, curves, meshes,
 * planes and points. Each test point is then checked against curves, breps, meshes, planes and
 * points in that order and stops at its first hit, so each point is output at most once and in
 * input order. All three inputs must yield data, or no output is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;



namespace ZenviNia.GH.BullAnt
{
    public class proximityGeometry : GH_Component
    {
        public proximityGeometry() : base(StringTable.Get(59000), StringTable.Get(58678), StringTable.Get(58571), ComponentIdentifiers.Category, ComponentIdentifiers.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter(StringTable.Get(58601), StringTable.Get(58594), StringTable.Get(58596), GH_ParamAccess.list);
            pManager.AddPointParameter(StringTable.Get(58496), StringTable.Get(58503), StringTable.Get(58496), GH_ParamAccess.list);
            pManager.AddNumberParameter(StringTable.Get(58515), StringTable.Get(58493), StringTable.Get(58515), GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter(StringTable.Get(58495), StringTable.Get(58375), StringTable.Get(58495), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<IGH_GeometricGoo> things = new List<IGH_GeometricGoo>();
            List<GH_Point> pts = new List<GH_Point>();
            GH_Number dist = null;


            if (DA.GetDataList(0, things))
            {
                if (DA.GetDataList(1, pts))
                {
                    if (DA.GetData(2, ref dist))
                    {
                        //split geometry into distinct lists
                        List<Curve> crvs = new List<Curve>();
                        List<Brep> brps = new List<Brep>();
                        List<Mesh> msh = new List<Mesh>();
                        List<Plane> pln = new List<Plane>();
                        List<Point3d> pnt = new List<Point3d>();
                        // Casts are tried in the order brep, curve, mesh, plane, point, and an
                        // item that casts to several types goes only into the first matching list.
                        // Reordering these checks therefore changes which proximity test an item
                        // receives.
                        for (int i = 0; i < things.Count; i++)
                        {
                            Brep b = null;
                            if (things[i].CastTo(out b))
                            { brps.Add(b); continue; }
                            Curve c = null;
                            if (things[i].CastTo(out c))
                            { crvs.Add(c); continue; }
                            Mesh m = null;
                            if (things[i].CastTo(out m))
                            { msh.Add(m); continue; }
                            Plane pl = Plane.Unset;
                            if (things[i].CastTo(out pl))
                            { pln.Add(pl); continue; }
                            Point3d p = Point3d.Unset;
                            // An item matching none of the five types adds a warning for that item
                            // and is skipped, and the solve carries on.
                            if (things[i].CastTo(out p))
                            { pnt.Add(p); continue; }
                            else
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.Get(58393));
                        }
                        List<GH_Point> output = new List<GH_Point>();
                        // d serves both as the maximum search distance for the RhinoCommon
                        // ClosestPoint calls and as the strict threshold for planes and points.
                        // RhinoCommon applies that limit only when it is positive.
                        double d = dist.Value;
                        for (int j = 0; j < pts.Count; j++)
                        {
                            Point3d pt = pts[j].Value;
                            bool add = false;
                            // t and the other out values are discarded, since only whether a point
                            // was found within d matters.
                            double t;
                            for (int k = 0; k < crvs.Count; k++)
                            {
                                // With a positive maximum distance, Curve.ClosestPoint returns
                                // false when the curve is farther than d from pt.
                                if (crvs[k].ClosestPoint(pt, out t, d))
                                {
                                    output.Add(pts[j]);
                                    add = true; break;
                                }
                            }
                            // Once a point has matched, the add flag skips every later geometry
                            // group, which stops the point being added twice.
                            if (!add)
                            {
                                Point3d pt2 = Point3d.Unset;
                                ComponentIndex ci = new ComponentIndex();
                                Vector3d v;
                                for (int k = 0; k < brps.Count; k++)
                                {
                                    // Brep.ClosestPoint returns false when nothing on the brep
                                    // lies within d, and its point, component index, u, t and
                                    // normal outputs are ignored.
                                    if (brps[k].ClosestPoint(pt, out pt2, out ci, out double u, out t, d, out v))
                                    {
                                        output.Add(pts[j]); add = true; break;
                                    }
                                }
                            }
                            if (!add)
                            {
                                Point3d pt2 = Point3d.Unset;
                                for (int k = 0; k < msh.Count; k++)
                                {
                                    // Mesh.ClosestPoint returns the face index, or -1 when no face
                                    // lies within d.
                                    int face = msh[k].ClosestPoint(pt, out pt2, d);
                                    if (face != -1)
                                    { output.Add(pts[j]); add = true; break; }
                                }
                            }
                            if (!add)
                            {
                                for (int k = 0; k < pln.Count; k++)
                                {
                                    // A plane is unbounded, so this measures perpendicular
                                    // distance with a strict less-than. For example, with d = 2 a
                                    // point at (0,0,2) above the world XY plane is at distance 2
                                    // and is not kept.
                                    if (pln[k].ClosestPoint(pt).DistanceTo(pt) < d)
                                    { output.Add(pts[j]); add = true; break; }
                                }
                            }
                            if (!add)
                            {
                                for (int k = 0; k < pnt.Count; k++)
                                {
                                    // Point geometry uses the same strict test, so with d = 1 a
                                    // point 0.5 away is kept and one 1.0 away is not.
                                    if (pnt[k].DistanceTo(pt) < d)
                                    { output.Add(pts[j]); add = true; break; }
                                }
                            }
                        }
                        // The output holds the original GH_Point items, in their input order.
                        DA.SetDataList(0, output);
                    }
                }
            }
        }
        public override Guid ComponentGuid { get { return new Guid(StringTable.Get(60222)); } }
        protected override Bitmap Icon { get { return Properties.Resources.Icon09; } }
    }
}
