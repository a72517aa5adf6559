/*
 * Keeps a section as one closed outline in mPerimeter and turns it into section properties, meshes
 * or an IFC profile. The outline comes from a polyline, or from the first polyline of a list, or
 * it is rebuilt from mName. genGeomXSectWorker computes mGeom only while it is null. It prefers
 * parsing mName whenever a name is set and falls back to mPerimeter only when the name is empty.
 * BuildIfcProfile reads mName on its own and can produce several rings, so its output does not
 * depend on mPerimeter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using ZenviNia.Ifc;

namespace ZenviNia.Structure.Props
{
    public class StructGeoPerim : StructGeomProperties
    {
        public Polyline Perimeter { get { return mPerimeter; } set { mPerimeter = value; } }
        private Polyline mPerimeter = null;
        /// <summary>
        /// The copy gets its own Polyline, so later edits to one outline do not change the other.
        /// </summary>
        internal StructGeoPerim(StructGeoPerim a) : base(a) { mPerimeter = a.mPerimeter == null ? null : new Polyline(a.mPerimeter); }
        internal StructGeoPerim(Polyline a, double b) { mPerimeter = new Polyline(a); }
        internal StructGeoPerim(List<Polyline> a, double b, double c)
        {
            // Only a[0] is used and closed by repeating its first point. An empty list leaves
            // mPerimeter null.
            if (a.Count > 0)
            {
                mPerimeter = new Polyline(a[0]);
                if (!mPerimeter.IsClosed)
                    mPerimeter.Add(mPerimeter[0]);
            }
        }
        internal StructGeoPerim(string a, double b) : base(a, b) { }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            if (mGeom == null)
            {
                // A non-empty name that splits into a single field generates nothing, so mGeom
                // stays null. The perimeter branch needs mPerimeter to be set.
                if (!string.IsNullOrEmpty(mName))
                {
                    string[] fields = mName.Split(StringTable.nqc(7563).ToCharArray());
                    if (fields.Length > 1)
                        generateFromName(tol);
                }
                else
                {
                    List<Curve> iCurves = new List<Curve>();
                    iCurves.Add(new PolylineCurve(mPerimeter));
                    mGeom = calcXSectFromCurve(iCurves, null, forceSecCentroid, tol);
                }
            }
        }
        internal override bool GenerateSectionMeshes(double a, ref Mesh b, ref Mesh c, ref Mesh d, ref Mesh e)
        {
            List<int> t1 = new List<int>();
            List<int> le = new List<int>();
            List<Point3d> pts = new List<Point3d>();
            if (mPerimeter == null)
                return false;
            Polyline p = mPerimeter;
            // Edges join each point to the next and then close from the last point back to point
            // 0. For a closed five-point square this gives 0-1 through 3-4, plus 4-0, whose two
            // ends coincide.
            int c1 = p.Count - 1;
            for (int i = 0; i < c1; i++)
            {
                pts.Add(mPerimeter[i]);
                le.Add(i);
                le.Add(i + 1);
            }
            pts.Add(mPerimeter[c1]);
            le.Add(c1);
            le.Add(0);
            // Both meshes get the same points and edges with empty triangle lists. d and e are
            // copies of b and c. When there is no perimeter, the method returns false and leaves
            // the ref meshes untouched.
            b = GeomXsect.BuildSectMesh(new StructBaseProperties.StructSectMesh(pts, t1, le), 1);
            c = GeomXsect.BuildSectMesh(new StructBaseProperties.StructSectMesh(pts, new List<int>(), le), 1);
            e = c.DuplicateMesh();
            d = b.DuplicateMesh();
            return true;
        }
        private void generateFromName(double tol)
        {
            string[] fields = mName.Split(StringTable.nqc(7588).ToCharArray());
            List<Point3d> pts = new List<Point3d>();
            double factor = 1;
            string[] coords = fields[2].Split(StringTable.nqc(7609).ToCharArray());
            // fields[2] holds the first point. coords[1] is negated into Y and coords[2] becomes
            // Z, both parsed with niDOT. double.Parse throws on text it cannot read.
            pts.Add(new Point3d(0, -double.Parse(coords[1], valleBex.niDOT) * factor, double.Parse(coords[2], valleBex.niDOT) * factor));
            for (int i = 3; i <= fields.GetUpperBound(0); i++)
            {
                if (string.IsNullOrEmpty(fields[i]))
                    break;
                coords = fields[i].Split(StringTable.nqc(7609).ToCharArray());
                // Reading stops at the first empty field or at a field whose first character
                // matches this token, ignoring case.
                if (string.Compare(coords[0].Substring(0, 1), StringTable.nqc(7497), true) == 0)
                    break;
                pts.Add(new Point3d(0, -double.Parse(coords[1], valleBex.niDOT) * factor, double.Parse(coords[2], valleBex.niDOT) * factor));
            }
            // The outline is closed only when its ends are more than tol apart. The section is
            // then computed with a fixed 0.005 tolerance and no forced centroid.
            if (pts[0].DistanceTo(pts[pts.Count - 1]) > tol)
                pts.Add(pts[0]);
            mPerimeter = new Polyline(pts);
            List<Curve> iCurves = new List<Curve>();
            iCurves.Add(new PolylineCurve(mPerimeter));
            mGeom = calcXSectFromCurve(iCurves, null, false, 0.005);
        }

        internal override IfcProfileDef BuildIfcProfile(DatabaseIfc m, string name, double unit, List<int> m_ls)
        {
            string[] fields = mName.Split(StringTable.nqc(984).ToCharArray());
            if (fields.Length < 4)
                return null;
            try
            {
                List<Polyline> polylines = new List<Polyline>();
                Polyline current = new Polyline();
                char[] separators = StringTable.nqc(989).ToCharArray();
                string field = fields[2];
                double x = 0, y = 0;
                // Each field loses its first two characters and its last one before being split
                // into X and Y. For example, a field of length 10 keeps characters 2 through 8.
                string[] coords = field.Substring(2, field.Length - 3).Split(separators);
                if (!double.TryParse(coords[0].Trim(), NumberStyles.Float | NumberStyles.AllowThousands, valleBex.niDOT, out x) || !double.TryParse(coords[1].Trim(), NumberStyles.Float | NumberStyles.AllowThousands, valleBex.niDOT, out y))
                    return null;
                current.Add(new Point3d(x, y, 0));
                for (int j = 3; j < fields.Length; j++)
                {
                    field = fields[j];
                    // A field starting with 'M' closes the current ring and starts a new one, and
                    // that field's point becomes the new ring's first point.
                    if (field[0] == 'M')
                    {
                        polylines.Add(current);
                        current = new Polyline();
                    }
                    coords = field.Substring(2, field.Length - 3).Split(separators);
                    if (!double.TryParse(coords[0].Trim(), NumberStyles.Float | NumberStyles.AllowThousands, valleBex.niDOT, out x) || !double.TryParse(coords[1].Trim(), NumberStyles.Float | NumberStyles.AllowThousands, valleBex.niDOT, out y))
                        return null;
                    current.Add(new Point3d(x, y, 0));
                }
                polylines.Add(current);
                BoundingBox bb = polylines[0].BoundingBox;
                // Every ring is moved by the same offset, which centres the first ring's bounding
                // box on the origin, so voids keep their place relative to the outline. A box from
                // (0,0) to (200,100) shifts everything by (-100,-50).
                Rhino.Geometry.Transform translation = Rhino.Geometry.Transform.Translation(-bb.Center.X, -bb.Center.Y, 0);
                List<IfcPolyline> rings = new List<IfcPolyline>();
                foreach (Polyline p in polylines)
                {
                    p.Transform(translation);
                    p.Add(p[0]);
                    rings.Add(new IfcPolyline(m, p));
                }
                m_ls.AddRange(rings.Select(r => r.StepId));
                IfcProfileDef profile = null;
                // A single ring gives a closed profile. With more rings, the first is the outer
                // boundary and the rest are voids. Any exception during parsing returns null.
                if (rings.Count == 1)
                    profile = new IfcArbitraryClosedProfileDef(name, rings[0]);
                else
                    profile = new IfcArbitraryProfileDefWithVoids(name, rings[0], rings.Skip(1));
                m_ls.Add(profile.StepId);
                return profile;
            }
            catch (Exception) { return null; }
        }
    }
}
