/*
 * Builds a grid of four-sided patch surfaces from two curve sets. Curves of the first input are
 * taken in consecutive pairs as rails, and every curve of the second input is intersected with
 * both rails. Each pair of neighbouring cross curves is cut at matching intersections into four
 * edges, which become one edge surface. For each rail pair, SolveInstance first closes the seam
 * between the last and first cross curve, then walks the cross curves in order, reusing each
 * curve's intersections as the left side of the next strip. Patches from all bands go to one list
 * output.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Grasshopper.Kernel.Types;

namespace ZenviNia.GH.BullAnt
{
    /// <summary>
    /// Hidden from the component panels. Both inputs are read with list access, so one solve sees
    /// every curve of each set.
    /// </summary>
    public class CurveBandBrep : GH_Component
    {
        public CurveBandBrep() : base(StringTable.nqc(46485), StringTable.nqc(46485), StringTable.nqc(46515), ComponentIdentifiers.FallbackLabel, ComponentIdentifiers.SecondaryName) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter(StringTable.nqc(46421), StringTable.nqc(47880), StringTable.nqc(46421), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.nqc(46421), StringTable.nqc(47893), StringTable.nqc(46421), GH_ParamAccess.list);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddBrepParameter(StringTable.nqc(47822), StringTable.nqc(47822), StringTable.nqc(47822), GH_ParamAccess.list);

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Curve> tsfI = new List<GH_Curve>(), tsfJ = new List<GH_Curve>();
            if (DA.GetDataList(0, tsfI) && DA.GetDataList(1, tsfJ))
            {
                List<Curve> tsfLICurve = new List<Curve>(), tsfLJCurve = new List<Curve>();
                for (int i = 0; i < tsfI.Count; i++)
                    tsfLICurve.Add(tsfI[i].Value);
                for (int j = 0; j < tsfJ.Count; j++)
                    tsfLJCurve.Add(tsfJ[j].Value);

                // nI is one less than the rail count, which keeps i + 1 in range. With five rails
                // the loop runs for i = 0 and i = 2, pairing curves 0–1 and 2–3 and leaving curve
                // 4 unused.
                int nI = tsfLICurve.Count - 1, nJ = tsfLJCurve.Count;
                // Working copy of the cross curves. It is replaced by a rotated copy after each
                // band, so the input list is not reordered.
                List<Curve> srfAdd1 = new List<Curve>(tsfLJCurve.Count);
                for (int j = 0; j < tsfLJCurve.Count; j++)
                    srfAdd1.Add(tsfLJCurve[j]);

                // Serves as both the intersection and the overlap tolerance, and falls back to
                // 0.001 when no Rhino document is open.
                double tol = default(double);
                if (Rhino.RhinoDoc.ActiveDoc != null)
                    tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                else
                    tol = 0.001;

                List<Brep> Breps = new List<Brep>();

                for (int i = 0; i < nI; i += 2)
                {
                    Curve srfCurve0 = tsfLICurve[i];
                    Curve srfCurve1 = tsfLICurve[i + 1];
                    // AC starts as the last cross curve and BD as the first, so the first strip of
                    // each band spans the seam between the end and the start of the cross-curve
                    // order.
                    Curve AC = srfAdd1[srfAdd1.Count - 1];
                    Curve BD = srfAdd1[0];

                    Rhino.Geometry.Intersect.CurveIntersections fiAc = Rhino.Geometry.Intersect.Intersection.CurveCurve(srfCurve0, AC, tol, tol);
                    Rhino.Geometry.Intersect.CurveIntersections fiFC = Rhino.Geometry.Intersect.Intersection.CurveCurve(srfCurve1, AC, tol, tol);

                    Rhino.Geometry.Intersect.CurveIntersections fiAB = Rhino.Geometry.Intersect.Intersection.CurveCurve(srfCurve0, BD, tol, tol);
                    Rhino.Geometry.Intersect.CurveIntersections fiDB = Rhino.Geometry.Intersect.Intersection.CurveCurve(srfCurve1, BD, tol, tol);

                    // Only as many patches are built as the shortest of the four intersection
                    // lists allows. A cross curve that misses a rail gives a count of zero and no
                    // patches for that strip.
                    int n = Math.Min(Math.Min(fiAB.Count, fiDB.Count), Math.Min(fiAc.Count, fiFC.Count));

                    // The seam strip pairs hit j - 1 on the last cross curve with hit j on the
                    // first, an offset of one across the seam. For this reason j starts at 1 and
                    // the seam gives n - 1 patches.
                    for (int j = 1; j < n; j++)
                    {
                        // The edges run around the quad in order: AC, rail 0, BD, rail 1. Each
                        // edge is trimmed between the parameters where it meets its two
                        // neighbouring curves.
                        List<Curve> srfAdd = new List<Curve>(4) {
                            AC.Trim(fiFC[j - 1].ParameterB, fiAc[j - 1].ParameterB),
                            srfCurve0.Trim(fiAc[j - 1].ParameterA, fiAB[j].ParameterA),
                            BD.Trim(fiDB[j].ParameterB, fiAB[j].ParameterB),
                            srfCurve1.Trim(fiFC[j - 1].ParameterA, fiDB[j].ParameterA)
                        };
                        Brep Srf = Brep.CreateEdgeSurface(srfAdd);
                        Breps.Add(Srf);
                    }

                    // Steps through the remaining cross curves. The old right side becomes the new
                    // left side and its intersections are reused, so each cross curve is
                    // intersected with each rail once per band.
                    for (int m = 1; m < nJ; m++)
                    {
                        fiAc = fiAB;
                        fiFC = fiDB;

                        AC = BD;
                        BD = srfAdd1[m];
                        fiAB = Rhino.Geometry.Intersect.Intersection.CurveCurve(srfCurve0, BD, tol, tol);
                        fiDB = Rhino.Geometry.Intersect.Intersection.CurveCurve(srfCurve1, BD, tol, tol);
                        n = Math.Min(Math.Min(fiAB.Count, fiDB.Count), Math.Min(fiAc.Count, fiFC.Count));

                        // Away from the seam, hits are matched by equal index, so each strip gives
                        // n patches.
                        for (int j = 0; j < n; j++)
                        {
                            List<Curve> srfAdd = new List<Curve>(4) {
                                AC.Trim(fiFC[j].ParameterB, fiAc[j].ParameterB),
                                srfCurve0.Trim(fiAc[j].ParameterA, fiAB[j].ParameterA),
                                BD.Trim(fiDB[j].ParameterB, fiAB[j].ParameterB),
                                srfCurve1.Trim(fiFC[j].ParameterA, fiDB[j].ParameterA)
                            };
                            Brep Srf = Brep.CreateEdgeSurface(srfAdd);
                            Breps.Add(Srf);
                        }
                    }
                    // After each band the second-list order is rotated left by four, so the next
                    // band starts its seam four curves further on; with fewer than four
                    // second-list curves the shift wraps around the list count.
                    List<Curve> rotated = srfAdd1;
                    srfAdd1 = new List<Curve>(srfAdd1.Count);
                    for (int k = 0; k < rotated.Count; k++)
                        srfAdd1.Add(rotated[(k + 4) % rotated.Count]);
                }
                // Patches from every band are returned together in one flat list.
                DA.SetDataList(0, Breps);
            }
        }

        public override Guid ComponentGuid { get { return new Guid(StringTable.nqc(47765)); } }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon10;
    }
}
