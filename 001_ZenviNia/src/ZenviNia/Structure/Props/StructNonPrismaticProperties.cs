/*
 * Builds a tapered section solid by lofting between two end profiles, with the second profile's
 * curves moved one unit along X. The outer outline, each pair of section curves and each end face
 * are made into Breps. These are joined, merged if needed, meshed, and then stored in mGeom. Both
 * profiles must already have their own mGeom, or nothing is generated.
 */
using System;
using System.Collections.Generic;


namespace ZenviNia.Structure.Props
{
    /// <summary>
    /// The geometry of this section varies between the two profiles and is built only from their
    /// geometry.
    /// </summary>
    public class StructNonPrismaticProperties :StructBaseProperties
    {
        /// <summary>
        /// These are the start and end profiles. The first stays at x = 0 and the second is placed
        /// at x = 1.
        /// </summary>
        internal StructBaseProperties firstProfile, secondProfile;

        internal StructNonPrismaticProperties(StructBaseProperties a, StructBaseProperties b)
        {
            firstProfile = a;
            secondProfile = b;
        }

        /// <summary>
        /// forceSecCentroid is not read here. tol goes to every join, merge and planar-face call.
        /// </summary>
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            // This unit shift along X is applied to each of the second profile's curves, so every
            // loft spans x = 0 to x = 1.
            Rhino.Geometry.Transform trans = Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(1, 0, 0));
            // The method returns early, leaving mGeom unchanged, if either profile or its geometry
            // is missing.
            if (firstProfile == null || secondProfile == null || firstProfile.mGeom == null || secondProfile.mGeom == null)
                return;
            Rhino.Geometry.Curve a = firstProfile.mGeom.GetOuterProfileCurve(Ifc.IfcCardinalPointReference.MID, false);
            Rhino.Geometry.Curve b = secondProfile.mGeom.GetOuterProfileCurve(Ifc.IfcCardinalPointReference.MID, false);
            b.Transform(trans);
            List<Rhino.Geometry.Curve> aS = firstProfile.mGeom.GetSectCurves(Ifc.IfcCardinalPointReference.MID, true), bS = secondProfile.mGeom.GetSectCurves(Ifc.IfcCardinalPointReference.MID, true);
            List<Rhino.Geometry.Curve> aST = firstProfile.mGeom.GetSectCurves(Ifc.IfcCardinalPointReference.MID, false), bST = secondProfile.mGeom.GetSectCurves(Ifc.IfcCardinalPointReference.MID, false);
            List<Rhino.Geometry.Curve> curves = new List<Rhino.Geometry.Curve>();
            curves.Add(a);
            curves.Add(b);
            // The open loft between the two outer outlines gives the side surface of the outer
            // solid.
            Rhino.Geometry.Brep[] bs2 = Rhino.Geometry.Brep.CreateFromLoft(curves, Rhino.Geometry.Point3d.Unset, Rhino.Geometry.Point3d.Unset, Rhino.Geometry.LoftType.Normal, false);
            Rhino.Geometry.Brep outerBrep = null, webBrep = null, flgBrep = null, innerBrep = null;
            if (bs2 != null)
            {
                // A single loft result is used as is. Several pieces are joined first, and merged
                // into one Brep if more than one is left.
                if (bs2.Length == 1)
                    outerBrep = bs2[0];
                else
                {
                    bs2 = Rhino.Geometry.Brep.JoinBreps(bs2, tol);
                    if (bs2 != null)
                        outerBrep = (bs2.Length == 1 ? bs2[0] : Rhino.Geometry.Brep.MergeBreps(bs2, tol));
                }
            }
            List<Rhino.Geometry.Brep> webBreps = new List<Rhino.Geometry.Brep>(aS.Count), flgBreps = new List<Rhino.Geometry.Brep>(aS.Count);
            Rhino.Geometry.MeshingParameters mp = Rhino.Geometry.MeshingParameters.Minimal;
            // The loop runs over bS but indexes aS, aST and bST with the same i, so curves are
            // paired by position. For example, at i = 0 it lofts aS[0] to the shifted bS[0] into
            // webBreps, and aST[0] to bST[0] into flgBreps.
            for (int i = 0; i < bS.Count; i++)
            {
                bS[i].Transform(trans);
                bST[i].Transform(trans);
                List<Rhino.Geometry.Curve> geo = new List<Rhino.Geometry.Curve>(2);
                geo.Add(aS[i]); geo.Add(bS[i]);
                List<Rhino.Geometry.Curve> flg = new List<Rhino.Geometry.Curve>(2);
                flg.Add(aST[i]); flg.Add(bST[i]);
                bs2 = Rhino.Geometry.Brep.CreateFromLoft(geo, Rhino.Geometry.Point3d.Unset, Rhino.Geometry.Point3d.Unset, Rhino.Geometry.LoftType.Normal, false);
                if (bs2 != null)
                    webBreps.AddRange(bs2);
                bs2 = Rhino.Geometry.Brep.CreateFromLoft(flg, Rhino.Geometry.Point3d.Unset, Rhino.Geometry.Point3d.Unset, Rhino.Geometry.LoftType.Normal, false);
                if (bs2 != null)
                    flgBreps.AddRange(bs2);
            }
            // Planar faces from the curves at both ends cap the lofted sides before the pieces are
            // joined.
            bs2 = Rhino.Geometry.Brep.CreatePlanarBreps(aS, tol);
            if (bs2 != null)
                webBreps.AddRange(bs2);
            bs2 = Rhino.Geometry.Brep.CreatePlanarBreps(bS, tol);
            if (bs2 != null)
                webBreps.AddRange(bs2);
            bs2 = Rhino.Geometry.Brep.JoinBreps(webBreps, tol);
            if (bs2 != null)
            {
                if (bs2.Length == 1)
                    webBrep = bs2[0];
                else
                    webBrep = Rhino.Geometry.Brep.MergeBreps(bs2, tol);
            }

            bs2 = Rhino.Geometry.Brep.CreatePlanarBreps(aST, tol);
            if (bs2 != null)
                flgBreps.AddRange(bs2);
            bs2 = Rhino.Geometry.Brep.CreatePlanarBreps(bST, tol);
            if (bs2 != null)
                flgBreps.AddRange(bs2);
            // The joined result of the curves fetched with the false flag is stored as innerBrep,
            // not as flgBrep.
            bs2 = Rhino.Geometry.Brep.JoinBreps(flgBreps, tol);
            if (bs2 != null)
            {
                if (bs2.Length == 1)
                    innerBrep = bs2[0];
                else
                    innerBrep = Rhino.Geometry.Brep.MergeBreps(bs2, tol);
            }
            // The list is cleared and reused, so flgBrep is lofted from the first curve pair only.
            curves.Clear();
            curves.Add(aS[0]); curves.Add(bS[0]);
            bs2 = Rhino.Geometry.Brep.CreateFromLoft(curves, Rhino.Geometry.Point3d.Unset, Rhino.Geometry.Point3d.Unset, Rhino.Geometry.LoftType.Normal, false);
            if (bs2 != null)
            {
                if (bs2.Length == 1)
                    flgBrep = bs2[0];
                else
                {
                    bs2 = Rhino.Geometry.Brep.JoinBreps(bs2, tol);
                    if (bs2 != null)
                        flgBrep = (bs2.Length == 1 ? bs2[0] : Rhino.Geometry.Brep.MergeBreps(bs2, tol));
                }
            }
            // The web and flange meshes join all the meshes that Mesh.CreateFromBrep returns. The
            // outer and inner meshes keep only the first one.
            Rhino.Geometry.Mesh webMesh = (webBrep == null ? null : MeshBrepConverter.JoinMeshes(Rhino.Geometry.Mesh.CreateFromBrep(webBrep, mp))), flgMesh = (flgBrep == null ? null : MeshBrepConverter.JoinMeshes(Rhino.Geometry.Mesh.CreateFromBrep(flgBrep, mp)));
            Rhino.Geometry.Mesh outerMesh = (outerBrep == null ? null : Rhino.Geometry.Mesh.CreateFromBrep(outerBrep, mp)[0]), innerMesh = (innerBrep == null ? null : Rhino.Geometry.Mesh.CreateFromBrep(innerBrep, mp)[0]);
            // The arguments are passed in the order name, meshes (web, flange, inner, outer), then
            // Breps in the same order.
            mGeom = new GeomXsect(mName, webMesh, flgMesh, innerMesh, outerMesh, webBrep, flgBrep, innerBrep, outerBrep);
        }
    }
}
