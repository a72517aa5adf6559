/*
 * Holds one structural cross-section as profile curves and as several ready-made solids and
 * meshes. It hands out copies of them moved to a chosen cardinal point. BuildSection takes outer
 * and optional inner profile curves and brings them onto the world YZ plane. From them it builds
 * flat section faces and extrusions along a unit direction, in fillet and plain, capped and open
 * variants, and then derives nine cardinal offsets from the section's bounding box. Mesh variants
 * arrive only through the constructors, and the static BuildSectMesh sweeps an index description
 * of a section into a prism along X. The Get methods pick the nearest available variant, duplicate
 * it and translate it, while RotateSection and ApplyTransform change the stored geometry itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ZenviNia.Structure.Props
{
    public class GeomXsect
    {
        /// <summary>
        /// Two of the brep variants are flat section faces and four are swept solids. The fillet
        /// ones are built from the outer curves, and the plain ones from the inner curves when
        /// those are given. The capped ones are closed at their ends where the build succeeds.
        /// </summary>
        Rhino.Geometry.Brep sectionBrep, plainSectionBrep, cappedFilletBrep, filletBrep, cappedBrep, plainBrep;  
        /// <summary>
        /// Mesh counterparts of the four solid variants; this class never builds them, it only
        /// copies, rotates or transforms the ones given to a constructor.
        /// </summary>
        Rhino.Geometry.Mesh cappedFilletMesh, filletMesh, cappedMesh, plainMesh;
        internal string ProfileName;
        /// <summary>
        /// Each offset is a translation that carries its cardinal point of the section's bounding
        /// box to the origin. computeCardinalOffsets fills all but CentroidOffset, which stays zero
        /// unless copied from another instance.
        /// </summary>
        internal Vector3d TopLeftOffset = new Vector3d(0, 0, 0), TopMidOffset = new Vector3d(0, 0, 0), TopRightOffset = new Vector3d(0, 0, 0);
        internal Vector3d MidLeftOffset = new Vector3d(0, 0, 0), MidOffset = new Vector3d(0, 0, 0), MidRightOffset = new Vector3d(0, 0, 0);
        internal Vector3d BotLeftOffset = new Vector3d(0, 0, 0), BotMidOffset = new Vector3d(0, 0, 0), BotRightOffset = new Vector3d(0, 0, 0), CentroidOffset = new Vector3d(0, 0, 0);
        /// <summary>
        /// Profile curves on the world YZ plane; BuildSection appends to both lists without
        /// clearing them first.
        /// </summary>
        internal List<Curve> OuterCurves = new List<Curve>(), InnerCurves = new List<Curve>();
        /// <summary>
        /// Deep copy: every stored brep, mesh and curve is duplicated so this instance and g can be
        /// transformed independently, while the offset vectors are structs and copy by value. The
        /// curve lists of g must not be null here.
        /// </summary>
        internal GeomXsect(GeomXsect g)
        {
            BotLeftOffset = g.BotLeftOffset;
            BotMidOffset = g.BotMidOffset;
            BotRightOffset = g.BotRightOffset;
            MidOffset = g.MidOffset;
            MidLeftOffset = g.MidLeftOffset;
            MidRightOffset = g.MidRightOffset;
            TopLeftOffset = g.TopLeftOffset;
            TopMidOffset = g.TopMidOffset;
            TopRightOffset = g.TopRightOffset;
            CentroidOffset = g.CentroidOffset;
            if (g.sectionBrep != null)
                sectionBrep = g.sectionBrep.DuplicateBrep();
            if (g.plainSectionBrep != null)
                plainSectionBrep = g.plainSectionBrep.DuplicateBrep();
            if (g.cappedFilletBrep != null)
                cappedFilletBrep = g.cappedFilletBrep.DuplicateBrep();
            if (g.filletBrep != null)
                filletBrep = g.filletBrep.DuplicateBrep();
            if (g.cappedBrep != null)
                cappedBrep = g.cappedBrep.DuplicateBrep();
            if (g.plainBrep != null)
                plainBrep = g.plainBrep.DuplicateBrep();
            if (g.cappedFilletMesh != null)
                cappedFilletMesh = g.cappedFilletMesh.DuplicateMesh();
            if (g.filletMesh != null)
                filletMesh = g.filletMesh.DuplicateMesh();
            if (g.cappedMesh != null)
                cappedMesh = g.cappedMesh.DuplicateMesh();
            if (g.plainMesh != null)
                plainMesh = g.plainMesh.DuplicateMesh();
            OuterCurves = g.OuterCurves.ConvertAll<Curve>(delegate (Curve c) { return c.DuplicateCurve(); });
            InnerCurves = g.InnerCurves.ConvertAll<Curve>(delegate (Curve c) { return c.DuplicateCurve(); });
            ProfileName = g.ProfileName;
        }
        internal GeomXsect()
        { }
        /// <summary>
        /// Only the profile name is set; geometry stays null and the curve lists stay empty until
        /// BuildSection runs.
        /// </summary>
        internal GeomXsect(string l)
        {
            ProfileName = l;
        }
        /// <summary>
        /// Stores the given meshes by reference, without copying, in the order capped with fillets,
        /// fillets, capped, plain. Later in-place changes by ApplyTransform therefore reach the
        /// caller's mesh objects.
        /// </summary>
        internal GeomXsect(string l, Mesh m1, Mesh ii, Mesh j1, Mesh s1)
        {
            ProfileName = l;
            cappedFilletMesh = m1;
            filletMesh = ii;
            cappedMesh = j1;
            plainMesh = s1;
        }
        /// <summary>
        /// Adds the four solid breps in the same variant order as the meshes, again stored by
        /// reference.
        /// </summary>
        internal GeomXsect(string l, Mesh m1, Mesh ii, Mesh j1, Mesh s1, Brep b1, Brep b2, Brep b3, Brep b4)
          : this(l, m1, ii, j1, s1)
        {
            cappedFilletBrep = b1;
            filletBrep = b2;
            cappedBrep = b3;
            plainBrep = b4;
        }
        internal void Reset()
        { }
        /// <summary>
        /// Builds every brep variant and the cardinal offsets from outer profile curves crvs and
        /// optional inner curves crvs2, within tolerance tol. An empty crvs returns at once and
        /// leaves the instance untouched. The fillet flag is only passed on to
        /// computeCardinalOffsets.
        /// </summary>
        internal void BuildSection(List<Curve> crvs, List<Curve> crvs2, bool fillet, double tol)
        {
            int l = crvs.Count;
            if (l < 1)
                return;
            // Two change-of-basis transforms between the world XY and YZ planes, each the inverse
            // of the other. Profiles are re-expressed with the first for the planar and extrusion
            // work, and each result is carried back with the second.
            Transform trFromWorldXY = Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, Plane.WorldYZ);
            Transform trFromWorldYZ = Rhino.Geometry.Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY);
            List<Curve> crvs3 = new List<Curve>(l);
            List<Curve> curves2d = null;
            for (int i = 0; i < l; i++)
            {
                Curve c = crvs[i];
                // A curve counts as lying on the YZ plane when it is planar and both its start and
                // its mid-parameter point have |X| below tol. In that case the caller's curve
                // object itself goes into OuterCurves, and only a duplicate is re-expressed.
                if (c.IsPlanar(tol) && Math.Abs(c.PointAtStart.X) < tol && Math.Abs(c.PointAt(c.Domain.Mid).X) < tol)
                {
                    OuterCurves.Add(c);
                    c = c.DuplicateCurve();
                    c.Transform(trFromWorldXY);
                    crvs3.Add(c);
                }
                else
                {
                    Polyline p;
                    // Polylines are flattened vertex by vertex: each corner is replaced by its
                    // closest point on the YZ plane, which zeroes X and keeps Y and Z, so (3, 10,
                    // 20) becomes (0, 10, 20).
                    if (c.TryGetPolyline(out p))
                    {
                        Polyline p2 = new Polyline(p.Count);
                        for (int j = 0; j < p.Count; j++)
                            p2.Add(Plane.WorldYZ.ClosestPoint(p[j]));
                        PolylineCurve crv = new PolylineCurve(p2);
                        OuterCurves.Add(crv);
                        c = crv.DuplicateCurve();
                        c.Transform(trFromWorldXY);
                        crvs3.Add(c);
                    }
                    else
                    {
                        // Any other curve is converted to NURBS and projected straight onto the YZ
                        // plane along X.
                        NurbsCurve nc = c.ToNurbsCurve();
                        Transform t = Transform.PlanarProjection(Plane.WorldYZ);
                        nc.Transform(t);
                        OuterCurves.Add(nc);
                        c = nc.DuplicateCurve();
                        c.Transform(trFromWorldXY);
                        crvs3.Add(c);

                    }
                }
            }
            // Without inner curves, curves2d stays null, which later makes every plain variant a
            // copy of its fillet counterpart. InnerCurves then receives duplicates of all of
            // OuterCurves, including any left from an earlier call.
            if (crvs2 != null)
            {
                curves2d = new List<Curve>(crvs2.Count);
                for (int i = 0; i < crvs2.Count; i++)
                {
                    Curve c = crvs2[i];
                    // Inner curves use the same position test but Rhino's default planarity
                    // tolerance instead of tol. There is no polyline branch, so anything off the
                    // plane is projected as NURBS.
                    if (c.IsPlanar() && Math.Abs(c.PointAtStart.X) < tol && Math.Abs(c.PointAt(c.Domain.Mid).X) < tol)
                    {
                        InnerCurves.Add(c);
                        c = c.DuplicateCurve();
                        c.Transform(trFromWorldXY);
                        curves2d.Add(c);
                    }
                    else
                    {
                        NurbsCurve nc = c.ToNurbsCurve();
                        Transform t = Transform.PlanarProjection(Plane.WorldYZ);
                        nc.Transform(t);
                        InnerCurves.Add(nc);
                        c = nc.DuplicateCurve();
                        c.Transform(trFromWorldXY);
                        curves2d.Add(c);
                    }
                }
            }
            else
                for (int i = 0; i < OuterCurves.Count; i++)
                    InnerCurves.Add(OuterCurves[i].DuplicateCurve());
            int ll = crvs3.Count;
            if (ll > 0)
            {
                // filletBrep is an open surface: only the first working curve is extruded, one
                // unit along Y in the working frame, and then carried back.
                Surface s = Surface.CreateExtrusion(crvs3[0], Vector3d.YAxis);
                if (s != null)
                {
                    s.Transform(trFromWorldYZ);
                    filletBrep = s.ToBrep();
                }
            }
            // plainBrep comes from the first inner curve in the same way, or, with no inner
            // curves, duplicates filletBrep.
            if (curves2d != null)
            {
                if (curves2d.Count > 0)
                {
                    Surface s = Surface.CreateExtrusion(curves2d[0], Vector3d.YAxis);
                    if (s != null)
                    {
                        s.Transform(trFromWorldYZ);
                        plainBrep = s.ToBrep();
                    }
                }
            }
            else if (filletBrep != null)
                plainBrep = filletBrep.DuplicateBrep();
            // createPlanarBrep receives duplicates of the working curves, and those same
            // duplicates, still in the working frame, are reused as extrusion profiles below.
            List<Curve> crvs6 = crvs3.ConvertAll<Curve>(delegate (Curve c) { return c.DuplicateCurve(); });
            sectionBrep = createPlanarBrep(crvs6, tol);
            if (sectionBrep != null)
            {
                sectionBrep.Transform(trFromWorldYZ);
                // The profile with the largest bounding-box diagonal becomes the outer boundary
                // and the rest become holes. For a hollow section with diagonals 141 and 113, the
                // 141 curve goes outside.
                List<Curve> crvs7 = crvs6.OrderByDescending(x => x.GetBoundingBox(true).Diagonal.Length).ToList();

                // SetOuterProfile with true asks for end caps. The path runs one unit from the
                // origin along Z in the working frame, with Y as the up direction, and the solid
                // is then carried back like the section face.
                Extrusion e1 = new Extrusion();
                e1.SetOuterProfile(crvs7[0], true);
                foreach (var cr in crvs7.Skip(1))
                    e1.AddInnerProfile(cr);
                e1.SetPathAndUp(Point3d.Origin, new Point3d(0, 0, 1), Vector3d.YAxis);
                cappedFilletBrep = e1.ToBrep();
                cappedFilletBrep.Transform(trFromWorldYZ);
            }
            else
            {
                // When no planar face could be made, the first working curve is extruded along X
                // as an open surface instead, so this variant has no caps in that case.
                Surface s = Surface.CreateExtrusion(crvs3[0], Vector3d.XAxis);
                cappedFilletBrep = s.ToBrep();
                cappedFilletBrep.Transform(trFromWorldYZ);
            }
            // An inward-facing solid is flipped so a closed result ends with outward normals.
            if (cappedFilletBrep != null && cappedFilletBrep.SolidOrientation == BrepSolidOrientation.Inward)
                cappedFilletBrep.Flip();
            if (curves2d != null)
            {
                crvs6 = curves2d.ConvertAll<Curve>(delegate (Curve c) { return c.DuplicateCurve(); });
                plainSectionBrep = createPlanarBrep(crvs6, tol);
                if (plainSectionBrep != null)
                {
                    // The flat inner face is extruded while still in the working frame, and only
                    // afterwards are the solid and the face carried back.
                    cappedBrep = BrepUtilities.ExtrudeFaces(plainSectionBrep, Vector3d.YAxis, true, tol);
                    cappedBrep.Transform(trFromWorldYZ);
                    plainSectionBrep.Transform(trFromWorldYZ);
                }
                else
                {
                    // Without a planar face, the first working curve from crvs3 is extruded along
                    // Z, and its planar openings are capped after it is carried back.
                    Surface s = Surface.CreateExtrusion(crvs3[0], Vector3d.ZAxis);
                    cappedBrep = s.ToBrep();
                    cappedBrep.Transform(trFromWorldYZ);
                    if (cappedBrep != null)
                        cappedBrep = cappedBrep.CapPlanarHoles(tol);
                }
                if (cappedBrep != null && cappedBrep.SolidOrientation == BrepSolidOrientation.Inward)
                    cappedBrep.Flip();
            }
            else
            {
                // Without inner curves, the plain section face and capped solid are copies of the
                // fillet ones.
                if (sectionBrep != null)
                    plainSectionBrep = sectionBrep.DuplicateBrep();
                if (cappedFilletBrep != null)
                    cappedBrep = cappedFilletBrep.DuplicateBrep();
            }
            // Offsets come last because they read the bounding box of sectionBrep, which by now is
            // back in world coordinates.
            computeCardinalOffsets(fillet, tol);
        }
        /// <summary>
        /// Builds planar faces from the profiles. A single face is returned as is and several are
        /// merged into one brep. A failed build gives null, which BuildSection treats as having no
        /// section face.
        /// </summary>
        private Brep createPlanarBrep(IEnumerable<Curve> profs, double tol)
        {
            Brep[] pp = Brep.CreatePlanarBreps(profs, tol);
            if (pp == null)
                return null;
            return (pp.Length == 1) ? pp[0] : Brep.MergeBreps(pp, tol);
        }
        /// <summary>
        /// Rotates all stored geometry by angle radians about the world X axis through the origin,
        /// which turns the section within its plane. Each object is duplicated and the rotated copy
        /// replaces the field, so objects a caller handed in stay where they were. Offsets are
        /// recomputed only when sect is true; otherwise they still describe the unrotated section.
        /// Returns true in every case.
        /// </summary>
        internal bool RotateSection(double angle, bool sect, bool fillet, double tol)
        {
            Transform rot = Transform.Rotation(angle, new Vector3d(1, 0, 0), new Point3d(0, 0, 0));
            if (sectionBrep != null)
            {
                sectionBrep = sectionBrep.DuplicateBrep();
                sectionBrep.Transform(rot);
            }
            if (plainSectionBrep != null)
            {
                plainSectionBrep = plainSectionBrep.DuplicateBrep();
                plainSectionBrep.Transform(rot);
            }
            if (cappedFilletBrep != null)
            {
                cappedFilletBrep = cappedFilletBrep.DuplicateBrep();
                cappedFilletBrep.Transform(rot);
            }
            if (filletBrep != null)
            {
                filletBrep = filletBrep.DuplicateBrep();
                filletBrep.Transform(rot);
            }
            if (cappedBrep != null)
            {
                cappedBrep = cappedBrep.DuplicateBrep();
                cappedBrep.Transform(rot);
            }
            if (plainBrep != null)
            {
                plainBrep = plainBrep.DuplicateBrep();
                plainBrep.Transform(rot);
            }
            if (cappedFilletMesh != null)
            {
                cappedFilletMesh = cappedFilletMesh.DuplicateMesh();
                cappedFilletMesh.Transform(rot);
            }
            if (cappedMesh != null)
            {
                cappedMesh = cappedMesh.DuplicateMesh();
                cappedMesh.Transform(rot);
            }
            if (filletMesh != null)
            {
                filletMesh = filletMesh.DuplicateMesh();
                filletMesh.Transform(rot);
            }
            if (plainMesh != null)
            {
                plainMesh = plainMesh.DuplicateMesh();
                plainMesh.Transform(rot);
            }
            if (OuterCurves != null)
                for (int i = 0; i < OuterCurves.Count; i++)
                {
                    Curve c = OuterCurves[i].DuplicateCurve();
                    c.Transform(rot);
                    OuterCurves[i] = c;
                }
            if (InnerCurves != null)
                for (int i = 0; i < InnerCurves.Count; i++)
                {
                    Curve c = InnerCurves[i].DuplicateCurve();
                    c.Transform(rot);
                    InnerCurves[i] = c;
                }
            if (sect)
                computeCardinalOffsets(fillet, tol);
            return true;
        }
        /// <summary>
        /// Returns translated copies of the inner curves when fillets is false and inner curves
        /// exist, otherwise of the outer curves; it returns null only when the chosen list is null.
        /// </summary>
        public List<Curve> GetSectCurves(ZenviNia.Ifc.IfcCardinalPointReference ip, bool fillets)
        {
            Transform trslation = getTranslationTransform(ip);
            List<Curve> cl = (!fillets && InnerCurves != null) ? InnerCurves : OuterCurves;
            if (cl != null)
            {
                List<Curve> curves = new List<Curve>(cl.Count);
                for (int i = 0; i < cl.Count; i++)
                {
                    Curve c = cl[i].DuplicateCurve();
                    c.Transform(trslation);
                    curves.Add(c);
                }
                return curves;
            }
            return null;
        }

        /// <summary>
        /// The plain face is preferred when fillets is false. Every other case, including a missing
        /// plain face, falls back to sectionBrep, and the result is null when that is missing too.
        /// </summary>
        public Brep GetBrepSect(ZenviNia.Ifc.IfcCardinalPointReference ip, bool fillets)
        {
            if (!fillets && plainSectionBrep != null)
            {
                Brep b = plainSectionBrep.DuplicateBrep();
                b.Transform(getTranslationTransform(ip));
                return b;
            }
            if (sectionBrep == null)
                return null;
            Brep brep = sectionBrep.DuplicateBrep();
            brep.Transform(getTranslationTransform(ip));
            return brep;
        }
        /// <summary>
        /// Picks the first available variant in the order capped with fillets, capped, fillets,
        /// plain, then translates a copy. With cap and fillets both true but no cappedFilletBrep,
        /// the result is cappedBrep; with both false, only plainBrep can be returned.
        /// </summary>
        public Brep GetBrep(ZenviNia.Ifc.IfcCardinalPointReference ip, bool cap, bool fillets)
        {
            Transform trslation = getTranslationTransform(ip);
            Brep b = null;
            if (cap && fillets && cappedFilletBrep != null)
                b = cappedFilletBrep.DuplicateBrep();
            else if (cap && cappedBrep != null)
                b = cappedBrep.DuplicateBrep();
            else if (fillets && filletBrep != null)
                b = filletBrep.DuplicateBrep();
            else if (plainBrep != null)
                b = plainBrep.DuplicateBrep();
            if (b == null)
                return null;
            b.Transform(trslation);
            return b;
        }
        /// <summary>
        /// Uses the same variant order as GetBrep. The DEFAULT cardinal point skips the
        /// translation, whose transform would be the identity anyway.
        /// </summary>
        public Mesh GetMesh(ZenviNia.Ifc.IfcCardinalPointReference ip, bool cap, bool fillets)
        {
            Mesh m = null;
            if (cap && fillets && cappedFilletMesh != null)
                m = cappedFilletMesh.DuplicateMesh();
            else if (cap && cappedMesh != null)
                m = cappedMesh.DuplicateMesh();
            else if (fillets && filletMesh != null)
                m = filletMesh.DuplicateMesh();
            else if (plainMesh != null)
                m = plainMesh.DuplicateMesh();
            if (m == null)
                return null;
            if (ip != ZenviNia.Ifc.IfcCardinalPointReference.DEFAULT)
                m.Transform(getTranslationTransform(ip));
            return m;
        }
        /// <summary>
        /// Returns the first outer curve when fillets is true, else the first inner curve. The
        /// empty check covers OuterCurves only, so InnerCurves must hold a curve when fillets is
        /// false.
        /// </summary>
        public Curve GetOuterProfileCurve(ZenviNia.Ifc.IfcCardinalPointReference ip, bool fillets)
        {
            if (OuterCurves == null || OuterCurves.Count == 0)
                return null;
            Curve crv = (fillets ? OuterCurves[0].DuplicateCurve() : InnerCurves[0].DuplicateCurve());
            if (ip != ZenviNia.Ifc.IfcCardinalPointReference.DEFAULT)
                crv.Transform(getTranslationTransform(ip));
            return crv;
        }


        /// <summary>
        /// Chooses the list strictly by fillets, with no null fallback, and for DEFAULT copies the
        /// curves without transforming them.
        /// </summary>
        public List<Curve> getProfileCurves(ZenviNia.Ifc.IfcCardinalPointReference ip, bool fillets)
        {
            List<Curve> l = new List<Curve>(OuterCurves.Count);
            List<Curve> crvs = fillets ? OuterCurves : InnerCurves;
            if (ip == ZenviNia.Ifc.IfcCardinalPointReference.DEFAULT)
            {
                for (int i = 0; i < crvs.Count; i++)
                    l.Add(crvs[i].DuplicateCurve());
                return l;
            }
            Transform t = getTranslationTransform(ip);
            for (int i = 0; i < crvs.Count; i++)
            {
                Curve c = crvs[i].DuplicateCurve();
                c.Transform(t);
                l.Add(c);
            }
            return l;
        }
        /// <summary>
        /// Takes the bounding box of sectionBrep, or of the first outer curve when no face exists.
        /// Each offset negates the Y and Z of its point and keeps X at zero; only MidOffset negates
        /// the full centre, X included. For Y from -50 to 50 and Z from 0 to 200, TopLeftOffset is
        /// (0, 50, -200), which moves the corner (y -50, z 200) to the origin, and BotMidOffset is
        /// (0, 0, 0).
        /// </summary>
        private void computeCardinalOffsets(bool sort, double tol)
        {
            double scale = 1;
            BoundingBox b = BoundingBox.Empty;
            if (sectionBrep != null)
                b = sectionBrep.GetBoundingBox(true);
            else
                b = OuterCurves[0].GetBoundingBox(true);
            Point3d pt = b.Center;
            MidOffset = new Vector3d(b.Center);
            MidOffset.Reverse();Point3d p1 = b.Min, p2 = b.Max;
            // Left and right use the minimum and maximum Y, bottom and top the minimum and maximum
            // Z.
            TopLeftOffset = new Vector3d(0, -p1.Y, -p2.Z) * scale;
            TopMidOffset = new Vector3d(0, -pt.Y, -p2.Z) * scale;
            TopRightOffset = new Vector3d(0, -p2.Y, -p2.Z) * scale;
            MidLeftOffset = new Vector3d(0, -p1.Y, -pt.Z) * scale;
            MidRightOffset = new Vector3d(0, -p2.Y, -pt.Z) * scale;
            BotLeftOffset = new Vector3d(0, -p1.Y, -p1.Z) * scale;
            BotMidOffset = new Vector3d(0, -pt.Y, -p1.Z) * scale;
            BotRightOffset = new Vector3d(0, -p2.Y, -p1.Z) * scale;
        }
        /// <summary>
        /// Width of the section face along Y; sectionBrep must exist, or this throws.
        /// </summary>
        internal double GetYExtent()
        { return sectionBrep.GetBoundingBox(true).Max.Y - sectionBrep.GetBoundingBox(true).Min.Y; }
        /// <summary>
        /// Depth of the section face along Z, with the same requirement.
        /// </summary>
        internal double GetZExtent()
        { return sectionBrep.GetBoundingBox(true).Max.Z - sectionBrep.GetBoundingBox(true).Min.Z; }
        /// <summary>
        /// Maps a cardinal point to a translation by its stored offset. DEFAULT and any value
        /// without a case give a unit scale, which is the identity, and CENTROID is the identity
        /// too while CentroidOffset is zero.
        /// </summary>
        private Transform getTranslationTransform(ZenviNia.Ifc.IfcCardinalPointReference ip)
        {
            switch (ip)
            {
                case ZenviNia.Ifc.IfcCardinalPointReference.CENTROID:
                    return Rhino.Geometry.Transform.Translation(CentroidOffset);
                case ZenviNia.Ifc.IfcCardinalPointReference.MID:
                    return Rhino.Geometry.Transform.Translation(MidOffset);
                case ZenviNia.Ifc.IfcCardinalPointReference.DEFAULT:
                    return Transform.Scale(Plane.WorldXY, 1, 1, 1);
                case ZenviNia.Ifc.IfcCardinalPointReference.BOTLEFT:
                    return Rhino.Geometry.Transform.Translation(BotLeftOffset);
                case ZenviNia.Ifc.IfcCardinalPointReference.BOTMID:
                    return Rhino.Geometry.Transform.Translation(BotMidOffset);
                case ZenviNia.Ifc.IfcCardinalPointReference.BOTRIGHT:
                    return Rhino.Geometry.Transform.Translation(BotRightOffset);
                case ZenviNia.Ifc.IfcCardinalPointReference.MIDLEFT:
                    return Rhino.Geometry.Transform.Translation(MidLeftOffset);
                case ZenviNia.Ifc.IfcCardinalPointReference.MIDRIGHT:
                    return Rhino.Geometry.Transform.Translation(MidRightOffset);
                case ZenviNia.Ifc.IfcCardinalPointReference.TOPLEFT:
                    return Rhino.Geometry.Transform.Translation(TopLeftOffset);
                case ZenviNia.Ifc.IfcCardinalPointReference.TOPMID:
                    return Rhino.Geometry.Transform.Translation(TopMidOffset);
                case ZenviNia.Ifc.IfcCardinalPointReference.TOPRIGHT:
                    return Rhino.Geometry.Transform.Translation(TopRightOffset);
            }
            return Transform.Scale(Plane.WorldXY, 1, 1, 1);
        }
        /// <summary>
        /// Builds a prism mesh of length l along X. The n face points are added twice, first at x =
        /// 0 and then at x = l, each keeping only its Y and Z. mFaceConns is read in groups of four
        /// indices for the end faces and mSideConns in pairs for the sides, and null input gives
        /// null.
        /// </summary>
        internal static Mesh BuildSectMesh(StructBaseProperties.StructSectMesh sectmesh, double l)
        {
            if (sectmesh == null)
                return null;
            int i = sectmesh.mFacePoints.Count;
            int i1 = i;
            Mesh m = new Mesh();
            int j = 0;
            for (; j < i1; j++)
            {
                Point3d pt = sectmesh.mFacePoints[j];
                m.Vertices.Add(new Point3d(0, pt.Y, pt.Z));
            }
            j = 0;
            for (; j < i1; j++)
            {
                Point3d pt = sectmesh.mFacePoints[j];
                m.Vertices.Add(new Point3d(l, pt.Y, pt.Z));
            }
            i1 = sectmesh.mFaceConns.Count;
            j = 0;
            // Near end faces use the indices as given.
            for (; j < i1; j += 4)
                m.Faces.AddFace(sectmesh.mFaceConns[j], sectmesh.mFaceConns[j + 1], sectmesh.mFaceConns[j + 2], sectmesh.mFaceConns[j + 3]);
            int ij = i;
            i1 = sectmesh.mSideConns.Count;
            int k = 0;
            // Each side pair (a, b) becomes the quad a, b, n+b, n+a joining an edge at x = 0 to
            // its copy at x = l; with four face points, the pair (0, 1) gives 0, 1, 5, 4.
            for (; k < i1; k += 2)
                m.Faces.AddFace(sectmesh.mSideConns[k], sectmesh.mSideConns[k + 1], ij + sectmesh.mSideConns[k + 1], ij + sectmesh.mSideConns[k]);
            i1 = sectmesh.mFaceConns.Count;
            j = 0;
            // Far end faces reuse the same groups shifted by n.
            for (; j < i1; j += 4)
                m.Faces.AddFace(ij + sectmesh.mFaceConns[j], ij + sectmesh.mFaceConns[j + 1], ij + sectmesh.mFaceConns[j + 2], ij + sectmesh.mFaceConns[j + 3]);
            return m;
        }
        /// <summary>
        /// Transforms every stored object in place, without duplicating, so objects held by
        /// reference from a caller change too, and the cardinal offsets are not recomputed. Returns
        /// true in every case.
        /// </summary>
        internal bool ApplyTransform(Rhino.Geometry.Transform xform)
        {
            if (sectionBrep != null)
                sectionBrep.Transform(xform);
            if (plainSectionBrep != null)
                plainSectionBrep.Transform(xform);
            if (cappedFilletBrep != null)
                cappedFilletBrep.Transform(xform);
            if (filletBrep != null)
                filletBrep.Transform(xform);
            if (cappedBrep != null)
                cappedBrep.Transform(xform);
            if (plainBrep != null)
                plainBrep.Transform(xform);
            if (cappedFilletMesh != null)
                cappedFilletMesh.Transform(xform);
            if (filletMesh != null)
                filletMesh.Transform(xform);
            if (cappedMesh != null)
                cappedMesh.Transform(xform);
            if (plainMesh != null)
                plainMesh.Transform(xform);
            if (OuterCurves != null)
                for (int i = 0; i < OuterCurves.Count; i++)
                    OuterCurves[i].Transform(xform);
            if (InnerCurves != null)
                for (int i = 0; i < InnerCurves.Count; i++)
                    InnerCurves[i].Transform(xform);
            return true;
        }
    }
}
