// Stand-in for the add-on's built-in data wrappers (numbers, text, points, curves, breps, meshes ...) and their casts.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using GH_IO.Serialization;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Grasshopper.Kernel.Types
{
    internal static class GooCast
    {
        /// Hands out make() when a V can be assigned to Q; make is only called when the types fit.
        internal static bool Give<Q, V>(ref Q target, Func<V> make)
        {
            if (!typeof(Q).IsAssignableFrom(typeof(V)))
                return false;
            V v = make();
            if (v == null)
                return false;
            target = (Q)(object)v;
            return true;
        }

        internal static bool Wants<Q, V>() => typeof(Q).IsAssignableFrom(typeof(V));

        internal static object Unwrap(object source)
        {
            while (source is IGH_Goo goo)
            {
                object inner = goo.ScriptVariable();
                if (ReferenceEquals(inner, source))
                    break;
                source = inner;
            }
            return source;
        }

        internal static bool ToDouble(object source, out double value)
        {
            source = Unwrap(source);
            value = 0;
            switch (source)
            {
                case double d: value = d; return true;
                case float f: value = f; return true;
                case int i: value = i; return true;
                case long l: value = l; return true;
                case short s: value = s; return true;
                case byte b: value = b; return true;
                case decimal m: value = (double)m; return true;
                case bool flag: value = flag ? 1 : 0; return true;
                case string text: return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                case Enum e: value = Convert.ToDouble(e, CultureInfo.InvariantCulture); return true;
            }
            return false;
        }

        internal static bool ToInt(object source, out int value)
        {
            value = 0;
            if (!ToDouble(source, out double d) || double.IsNaN(d) || Math.Abs(d) > int.MaxValue)
                return false;
            value = (int)Math.Round(d, MidpointRounding.AwayFromZero);
            return true;
        }

        internal static bool ToBool(object source, out bool value)
        {
            source = Unwrap(source);
            value = false;
            if (source is bool b)
            {
                value = b;
                return true;
            }
            if (source is string text)
            {
                switch (text.Trim().ToLowerInvariant())
                {
                    case "true": case "yes": case "y": case "on": value = true; return true;
                    case "false": case "no": case "n": case "off": value = false; return true;
                }
            }
            if (ToDouble(source, out double d))
            {
                value = d != 0;
                return true;
            }
            return false;
        }

        internal static bool ToPoint(object source, out Point3d point)
        {
            source = Unwrap(source);
            point = Point3d.Unset;
            switch (source)
            {
                case Point3d p: point = p; return true;
                case Point3f pf: point = new Point3d(pf); return true;
                case Rhino.Geometry.Point pg: point = pg.Location; return true;
                case Vector3d v: point = new Point3d(v.X, v.Y, v.Z); return true;
                case Plane pl: point = pl.Origin; return true;
                case string text: return ParseCoordinates(text, out point);
            }
            return false;
        }

        internal static bool ParseCoordinates(string text, out Point3d point)
        {
            point = Point3d.Unset;
            string[] parts = text.Trim().TrimStart('{', '(').TrimEnd('}', ')').Split(',');
            if (parts.Length < 2 || parts.Length > 3)
                return false;
            var v = new double[3];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    return false;
            }
            point = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        internal static Curve ToCurve(object source)
        {
            source = Unwrap(source);
            switch (source)
            {
                case Curve c: return c.DuplicateCurve();
                case Line l: return l.IsValid ? new LineCurve(l) : null;
                case Polyline pl: return pl.Count > 1 ? new PolylineCurve(pl) : null;
                case Circle ci: return new ArcCurve(ci);
                case Arc a: return new ArcCurve(a);
            }
            return null;
        }

        internal static Brep ToBrep(object source)
        {
            source = Unwrap(source);
            switch (source)
            {
                case Brep b: return b.DuplicateBrep();
                case Surface s: return Brep.CreateFromSurface(s);
                case Box box: return box.IsValid ? box.ToBrep() : null;
                case BoundingBox bb: return bb.IsValid ? bb.ToBrep() : null;
            }
            return null;
        }

        internal static Mesh ToMesh(object source)
        {
            source = Unwrap(source);
            if (source is Mesh m)
                return m.DuplicateMesh();
            Brep brep = ToBrep(source);
            if (brep == null)
                return null;
            Mesh[] parts = Mesh.CreateFromBrep(brep, MeshingParameters.Default);
            if (parts == null || parts.Length == 0)
                return null;
            var mesh = new Mesh();
            mesh.Append(parts);
            return mesh;
        }

        internal static BoundingBox Box(IEnumerable<Point3d> points) => new BoundingBox(new List<Point3d>(points));

        internal static BoundingBox Bounds(GeometryBase geometry) => geometry == null ? BoundingBox.Empty : geometry.GetBoundingBox(true);

        internal static BoundingBox Transformed(GeometryBase geometry, Transform xform)
        {
            if (geometry == null || !xform.IsValid)
                return Bounds(geometry);
            return Bounds(Moved(geometry, xform));
        }

        internal static T Moved<T>(T geometry, Transform xform) where T : GeometryBase
        {
            var copy = (T)geometry.Duplicate();
            copy.Transform(xform);
            return copy;
        }

        internal static T Morphed<T>(T geometry, SpaceMorph xmorph) where T : GeometryBase
        {
            var copy = (T)geometry.Duplicate();
            xmorph.Morph(copy);
            return copy;
        }

        internal static string F(double v) => v.ToString(CultureInfo.InvariantCulture);
        internal static string F(Point3d p) => "{" + F(p.X) + ", " + F(p.Y) + ", " + F(p.Z) + "}";
        internal static string F(Vector3d v) => "{" + F(v.X) + ", " + F(v.Y) + ", " + F(v.Z) + "}";

        internal static bool WriteXyz(GH_IWriter writer, Vector3d v)
        {
            writer.SetDouble("x", v.X);
            writer.SetDouble("y", v.Y);
            writer.SetDouble("z", v.Z);
            return true;
        }

        internal static Vector3d ReadXyz(GH_IReader reader) => new Vector3d(reader.GetDouble("x"), reader.GetDouble("y"), reader.GetDouble("z"));

        // The numbers as the items name(0), name(1), ...
        internal static bool WriteList(GH_IWriter writer, string name, double[] v)
        {
            for (int i = 0; i < v.Length; i++)
                writer.SetDouble(name, i, v[i]);
            return true;
        }

        internal static double[] ReadList(GH_IReader reader, string name, int count)
        {
            var v = new double[count];
            for (int i = 0; i < v.Length; i++)
                v[i] = reader.GetDouble(name, i);
            return v;
        }

        internal static double Tolerance => RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

        // A curve as its NURBS form (degree, control points x,y,z,weight, knots); a poly-curve as its segments.
        internal static bool WriteCurve(GH_IWriter writer, Curve curve)
        {
            if (curve is PolyCurve pc)
            {
                writer.SetInt32("segments", pc.SegmentCount);
                for (int i = 0; i < pc.SegmentCount; i++)
                    WriteCurve(writer.CreateChunk("segment", i), pc.SegmentCurve(i));
                return true;
            }
            // Every curve other than a poly-curve is stored as its NURBS form, so a line, arc or
            // polyline curve comes back as a NURBS curve. Grasshopper's own curve wrapper keeps
            // the curve type when it is stored.
            NurbsCurve n = curve.ToNurbsCurve();
            var cv = new List<double>();
            foreach (ControlPoint cp in n.Points)
                cv.AddRange(new[] { cp.Location.X, cp.Location.Y, cp.Location.Z, cp.Weight });
            writer.SetInt32("degree", n.Degree);
            writer.SetInt32("points", n.Points.Count);
            WriteList(writer, "cv", cv.ToArray());
            return WriteList(writer, "knots", new List<double>(n.Knots).ToArray());
        }

        internal static Curve ReadCurve(GH_IReader reader)
        {
            if (reader.ItemExists("segments"))
            {
                var pc = new PolyCurve();
                int count = reader.GetInt32("segments");
                for (int i = 0; i < count; i++)
                    pc.Append(ReadCurve(reader.FindChunk("segment", i)));
                return pc;
            }
            int n = reader.GetInt32("points");
            double[] cv = ReadList(reader, "cv", 4 * n);
            var pts = new Point3d[n];
            for (int i = 0; i < n; i++)
                pts[i] = new Point3d(cv[4 * i], cv[4 * i + 1], cv[4 * i + 2]);
            // A clamped curve of the right degree and size, then the stored weights and knots put in place.
            NurbsCurve c = NurbsCurve.Create(false, reader.GetInt32("degree"), pts);
            for (int i = 0; i < n; i++)
                c.Points[i] = new ControlPoint(pts[i], cv[4 * i + 3]);
            double[] knots = ReadList(reader, "knots", c.Knots.Count);
            for (int i = 0; i < knots.Length; i++)
                c.Knots[i] = knots[i];
            return c;
        }

        // A NURBS surface: degrees, control point counts, control points (u-major) and both knot lists.
        // (The SDK stand-in's surfaces are never rational: it has no weight setter, so weights are not stored.)
        internal static bool WriteSurface(GH_IWriter writer, NurbsSurface s)
        {
            int cu = s.Points.CountU, cv = s.Points.CountV;
            var pts = new List<double>();
            for (int u = 0; u < cu; u++)
            {
                for (int v = 0; v < cv; v++)
                {
                    Point3d p = s.Points.GetControlPoint(u, v).Location;
                    pts.AddRange(new[] { p.X, p.Y, p.Z });
                }
            }
            writer.SetInt32("degreeU", s.Degree(0));
            writer.SetInt32("degreeV", s.Degree(1));
            writer.SetInt32("countU", cu);
            writer.SetInt32("countV", cv);
            WriteList(writer, "cv", pts.ToArray());
            WriteList(writer, "knotsU", new List<double>(s.KnotsU).ToArray());
            return WriteList(writer, "knotsV", new List<double>(s.KnotsV).ToArray());
        }

        internal static NurbsSurface ReadSurface(GH_IReader reader)
        {
            int cu = reader.GetInt32("countU"), cv = reader.GetInt32("countV");
            NurbsSurface s = NurbsSurface.Create(3, false, reader.GetInt32("degreeU") + 1, reader.GetInt32("degreeV") + 1, cu, cv);
            double[] pts = ReadList(reader, "cv", 3 * cu * cv);
            for (int u = 0; u < cu; u++)
            {
                for (int v = 0; v < cv; v++)
                {
                    int i = 3 * (u * cv + v);
                    s.Points.SetControlPoint(u, v, new Point3d(pts[i], pts[i + 1], pts[i + 2]));
                }
            }
            double[] ku = ReadList(reader, "knotsU", s.KnotsU.Count), kv = ReadList(reader, "knotsV", s.KnotsV.Count);
            for (int i = 0; i < ku.Length; i++)
                s.KnotsU[i] = ku[i];
            for (int i = 0; i < kv.Length; i++)
                s.KnotsV[i] = kv[i];
            return s;
        }

        // A brep face by face, each with its normal: an untrimmed face (or a trimmed one off a plane) as its NURBS
        // surface, a trimmed planar face as its loop curves. Read back, the faces are rebuilt and joined.
        internal static bool WriteBrep(GH_IWriter writer, Brep brep)
        {
            writer.SetInt32("faces", brep.Faces.Count);
            for (int f = 0; f < brep.Faces.Count; f++)
            {
                BrepFace face = brep.Faces[f];
                GH_IWriter chunk = writer.CreateChunk("face", f);
                WriteXyz(chunk, face.NormalAt(face.Domain(0).Mid, face.Domain(1).Mid));
                // A trimmed face that is not planar is stored as its untrimmed surface, so its
                // trims are lost, and the faces are joined again within tolerance on reading
                // rather than restored with their topology. This is unlike Grasshopper, which
                // keeps a brep whole when it is stored.
                if (face.IsSurface || !face.TryGetPlane(out Plane _))
                {
                    WriteSurface(chunk.CreateChunk("surface"), face.UnderlyingSurface().ToNurbsSurface());
                    continue;
                }
                chunk.SetInt32("loops", face.Loops.Count);
                for (int l = 0; l < face.Loops.Count; l++)
                    WriteCurve(chunk.CreateChunk("loop", l), face.Loops[l].To3dCurve());
            }
            return true;
        }

        internal static Brep ReadBrep(GH_IReader reader)
        {
            var parts = new List<Brep>();
            int count = reader.GetInt32("faces");
            for (int f = 0; f < count; f++)
            {
                GH_IReader chunk = reader.FindChunk("face", f);
                Brep part;
                if (chunk.ChunkExists("surface"))
                    part = Brep.CreateFromSurface(ReadSurface(chunk.FindChunk("surface")));
                else
                {
                    var loops = new List<Curve>();
                    int n = chunk.GetInt32("loops");
                    for (int l = 0; l < n; l++)
                        loops.Add(ReadCurve(chunk.FindChunk("loop", l)));
                    Brep[] planar = Brep.CreatePlanarBreps(loops, Tolerance);
                    part = planar == null ? null : planar[0];
                }
                if (part == null)
                    continue;
                BrepFace face = part.Faces[0];
                if (face.NormalAt(face.Domain(0).Mid, face.Domain(1).Mid) * ReadXyz(chunk) < 0)
                    part.Flip();
                parts.Add(part);
            }
            if (parts.Count < 2)
                return parts.Count == 0 ? null : parts[0];
            Brep[] joined = Brep.JoinBreps(parts, Tolerance);
            return joined.Length == 1 ? joined[0] : Brep.MergeBreps(joined, Tolerance);
        }

        internal static bool Bake(RhinoDoc doc, ObjectAttributes att, GeometryBase geometry, out Guid id)
        {
            id = Guid.Empty;
            if (doc == null || geometry == null)
                return false;
            id = doc.Objects.Add(geometry, att ?? doc.CreateDefaultAttributes());
            return id != Guid.Empty;
        }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double number) : base(number) { }

        public override bool IsValid => !double.IsNaN(m_value) && !double.IsInfinity(m_value);
        public override string TypeName => "Number";
        public override string TypeDescription => "A double precision floating point number";
        public override IGH_Goo Duplicate() => new GH_Number(m_value);
        public override string ToString() => GooCast.F(m_value);

        public override bool CastFrom(object source)
        {
            if (!GooCast.ToDouble(source, out double d))
                return false;
            m_value = d;
            return true;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            double v = m_value;
            return base.CastTo(ref target)
                || GooCast.Give(ref target, () => (int)Math.Round(v, MidpointRounding.AwayFromZero))
                || GooCast.Give(ref target, () => v != 0)
                || GooCast.Give(ref target, () => (float)v)
                || GooCast.Give(ref target, () => GooCast.F(v))
                || GooCast.Give(ref target, () => new GH_Integer((int)Math.Round(v, MidpointRounding.AwayFromZero)))
                || GooCast.Give(ref target, () => new GH_Boolean(v != 0))
                || GooCast.Give(ref target, () => new GH_String(GooCast.F(v)))
                || GooCast.Give(ref target, () => new Interval(v, v))
                || GooCast.Give(ref target, () => new GH_Interval(new Interval(v, v)));
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetDouble("number", m_value);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            m_value = reader.GetDouble("number");
            return true;
        }
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int number) : base(number) { }

        public override bool IsValid => true;
        public override string TypeName => "Integer";
        public override string TypeDescription => "A 32-bit signed integer";
        public override IGH_Goo Duplicate() => new GH_Integer(m_value);
        public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);

        public override bool CastFrom(object source)
        {
            if (!GooCast.ToInt(source, out int i))
                return false;
            m_value = i;
            return true;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            int v = m_value;
            return base.CastTo(ref target)
                || GooCast.Give(ref target, () => (double)v)
                || GooCast.Give(ref target, () => (long)v)
                || GooCast.Give(ref target, () => (short)v)
                || GooCast.Give(ref target, () => v != 0)
                || GooCast.Give(ref target, () => v.ToString(CultureInfo.InvariantCulture))
                || GooCast.Give(ref target, () => new GH_Number(v))
                || GooCast.Give(ref target, () => new GH_Boolean(v != 0))
                || GooCast.Give(ref target, () => new GH_String(v.ToString(CultureInfo.InvariantCulture)));
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetInt32("number", m_value);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            m_value = reader.GetInt32("number");
            return true;
        }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) : base(value) { }

        public override bool IsValid => true;
        public override string TypeName => "Boolean";
        public override string TypeDescription => "A boolean value (True or False)";
        public override IGH_Goo Duplicate() => new GH_Boolean(m_value);
        public override string ToString() => m_value ? "True" : "False";

        public override bool CastFrom(object source)
        {
            if (!GooCast.ToBool(source, out bool b))
                return false;
            m_value = b;
            return true;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            bool v = m_value;
            return base.CastTo(ref target)
                || GooCast.Give(ref target, () => v ? 1 : 0)
                || GooCast.Give(ref target, () => v ? 1.0 : 0.0)
                || GooCast.Give(ref target, () => v ? "True" : "False")
                || GooCast.Give(ref target, () => new GH_Integer(v ? 1 : 0))
                || GooCast.Give(ref target, () => new GH_Number(v ? 1 : 0))
                || GooCast.Give(ref target, () => new GH_String(v ? "True" : "False"));
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("boolean", m_value);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            m_value = reader.GetBoolean("boolean");
            return true;
        }
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { }
        public GH_String(string text) : base(text) { }

        public override string TypeName => "Text";
        public override string TypeDescription => "A text string";
        public override IGH_Goo Duplicate() => new GH_String(m_value);
        public override string ToString() => m_value ?? "";

        public override bool CastFrom(object source)
        {
            object value = GooCast.Unwrap(source);
            switch (value)
            {
                case null: return false;
                case string s: m_value = s; return true;
                case double d: m_value = GooCast.F(d); return true;
                case Point3d p: m_value = GooCast.F(p); return true;
                case Vector3d v: m_value = GooCast.F(v); return true;
                case IConvertible c when !(value is Enum): m_value = c.ToString(CultureInfo.InvariantCulture); return true;
                case Enum e: m_value = e.ToString(); return true;
                case Guid g: m_value = g.ToString(); return true;
            }
            m_value = source is IGH_Goo goo ? goo.ToString() : value.ToString();
            return true;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            string v = m_value ?? "";
            return base.CastTo(ref target)
                || (GooCast.ToDouble(v, out double d) && (GooCast.Give(ref target, () => d) || GooCast.Give(ref target, () => new GH_Number(d))))
                || (GooCast.ToInt(v, out int i) && (GooCast.Give(ref target, () => i) || GooCast.Give(ref target, () => new GH_Integer(i))))
                || (GooCast.ToBool(v, out bool b) && (GooCast.Give(ref target, () => b) || GooCast.Give(ref target, () => new GH_Boolean(b))))
                || (Guid.TryParse(v, out Guid g) && (GooCast.Give(ref target, () => g) || GooCast.Give(ref target, () => new GH_Guid(g))))
                || (GooCast.ParseCoordinates(v, out Point3d p) && (GooCast.Give(ref target, () => p) || GooCast.Give(ref target, () => new GH_Point(p))));
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetString("string", m_value);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            m_value = reader.GetString("string");
            return true;
        }
    }

    public class GH_Guid : GH_Goo<Guid>
    {
        public GH_Guid() { }
        public GH_Guid(Guid id) : base(id) { }

        public override bool IsValid => m_value != Guid.Empty;
        public override string TypeName => "Guid";
        public override string TypeDescription => "A globally unique identifier";
        public override IGH_Goo Duplicate() => new GH_Guid(m_value);
        public override string ToString() => m_value.ToString();

        public override bool CastFrom(object source)
        {
            object value = GooCast.Unwrap(source);
            if (value is Guid g)
            {
                m_value = g;
                return true;
            }
            return value is string s && Guid.TryParse(s.Trim(), out m_value);
        }

        public override bool CastTo<Q>(ref Q target)
        {
            Guid v = m_value;
            return base.CastTo(ref target)
                || GooCast.Give(ref target, () => v.ToString())
                || GooCast.Give(ref target, () => new GH_String(v.ToString()));
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetGuid("guid", m_value);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            m_value = reader.GetGuid("guid");
            return true;
        }
    }

    public class GH_Colour : GH_Goo<Color>
    {
        public GH_Colour() { }
        public GH_Colour(Color colour) : base(colour) { }

        public override bool IsValid => true;
        public override string TypeName => "Colour";
        public override string TypeDescription => "An ARGB colour";
        public override IGH_Goo Duplicate() => new GH_Colour(m_value);
        public override string ToString() => m_value.A + "," + m_value.R + "," + m_value.G + "," + m_value.B;

        public override bool CastFrom(object source)
        {
            object value = GooCast.Unwrap(source);
            if (value is Color c)
            {
                m_value = c;
                return true;
            }
            if (value is string s)
            {
                string[] parts = s.Split(',');
                if (parts.Length == 3 || parts.Length == 4)
                {
                    var v = new int[parts.Length];
                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (!int.TryParse(parts[i].Trim(), out v[i]))
                            return false;
                    }
                    m_value = parts.Length == 3 ? Color.FromArgb(v[0], v[1], v[2]) : Color.FromArgb(v[0], v[1], v[2], v[3]);
                    return true;
                }
                Color named = Color.FromName(s.Trim());
                if (!named.IsKnownColor)
                    return false;
                m_value = named;
                return true;
            }
            if (GooCast.ToInt(value, out int argb))
            {
                m_value = Color.FromArgb(argb);
                return true;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            Color v = m_value;
            return base.CastTo(ref target)
                || GooCast.Give(ref target, () => v.ToArgb())
                || GooCast.Give(ref target, () => ToString());
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetInt32("argb", m_value.ToArgb());
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            m_value = Color.FromArgb(reader.GetInt32("argb"));
            return true;
        }
    }

    public class GH_Interval : GH_Goo<Interval>
    {
        public GH_Interval() { }
        public GH_Interval(Interval domain) : base(domain) { }

        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Domain";
        public override string TypeDescription => "A numeric interval";
        public override IGH_Goo Duplicate() => new GH_Interval(m_value);
        public override string ToString() => GooCast.F(m_value[0]) + " To " + GooCast.F(m_value[1]);

        public override bool CastFrom(object source)
        {
            object value = GooCast.Unwrap(source);
            if (value is Interval i)
            {
                m_value = i;
                return true;
            }
            if (value is string s)
            {
                string[] parts = s.ToLowerInvariant().Split(new[] { " to ", ",", ";" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2 && GooCast.ToDouble(parts[0], out double a) && GooCast.ToDouble(parts[1], out double b))
                {
                    m_value = new Interval(a, b);
                    return true;
                }
            }
            if (GooCast.ToDouble(value, out double d))
            {
                m_value = new Interval(Math.Min(0, d), Math.Max(0, d));
                return true;
            }
            return false;
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetDouble("t0", m_value[0]);
            writer.SetDouble("t1", m_value[1]);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            m_value = new Interval(reader.GetDouble("t0"), reader.GetDouble("t1"));
            return true;
        }
    }

    public class GH_Vector : GH_Goo<Vector3d>
    {
        public GH_Vector() { }
        public GH_Vector(Vector3d vector) : base(vector) { }

        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Vector";
        public override string TypeDescription => "A 3D vector";
        public override IGH_Goo Duplicate() => new GH_Vector(m_value);
        public override string ToString() => GooCast.F(m_value);

        public override bool CastFrom(object source)
        {
            object value = GooCast.Unwrap(source);
            if (value is Vector3d v)
            {
                m_value = v;
                return true;
            }
            if (value is Vector3f vf)
            {
                m_value = new Vector3d(vf.X, vf.Y, vf.Z);
                return true;
            }
            if (value is Line l)
            {
                m_value = l.Direction;
                return true;
            }
            if (!(value is Plane) && GooCast.ToPoint(value, out Point3d p))
            {
                m_value = new Vector3d(p);
                return true;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            Vector3d v = m_value;
            return base.CastTo(ref target)
                || GooCast.Give(ref target, () => new Point3d(v.X, v.Y, v.Z))
                || GooCast.Give(ref target, () => new GH_Point(new Point3d(v.X, v.Y, v.Z)));
        }

        public override bool Write(GH_IWriter writer) => GooCast.WriteXyz(writer, m_value);

        public override bool Read(GH_IReader reader)
        {
            m_value = GooCast.ReadXyz(reader);
            return true;
        }
    }

    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object value) : base(value) { }

        public override string TypeName => m_value == null ? "Null" : m_value.GetType().Name;
        public override string TypeDescription => "A wrapper around " + TypeName;
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(m_value);

        public override bool CastFrom(object source)
        {
            m_value = source is GH_ObjectWrapper w ? w.m_value : source;
            return true;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (base.CastTo(ref target))
                return true;
            if (m_value is IGH_Goo goo && goo.CastTo(out Q inner))
            {
                target = inner;
                return true;
            }
            IGH_Goo wrapped = GH_Convert.ToGoo(m_value);
            if (wrapped != null && !(wrapped is GH_ObjectWrapper) && wrapped.CastTo(out Q converted))
            {
                target = converted;
                return true;
            }
            return false;
        }

        // A value the add-on wraps in a goo of its own (geometry, numbers ...) is stored through that goo; other objects are not stored.
        public override bool Write(GH_IWriter writer)
        {
            IGH_Goo goo = GH_Convert.ToGoo(m_value);
            if (goo == null || goo is GH_ObjectWrapper || goo.GetType().GetConstructor(Type.EmptyTypes) == null)
                return true;
            writer.SetString("type", goo.GetType().AssemblyQualifiedName);
            writer.SetBoolean("goo", m_value is IGH_Goo);
            writer.SetBoolean("surface", m_value is Surface);
            return goo.Write(writer.CreateChunk("value"));
        }

        public override bool Read(GH_IReader reader)
        {
            m_value = null;
            if (!reader.ItemExists("type"))
                return true;
            var goo = (IGH_Goo)Activator.CreateInstance(Type.GetType(reader.GetString("type"), true));
            if (!goo.Read(reader.FindChunk("value")))
                return false;
            object value = reader.GetBoolean("goo") ? goo : goo.ScriptVariable();
            m_value = reader.GetBoolean("surface") && value is Brep b ? b.Faces[0].UnderlyingSurface() : value;
            return true;
        }
    }

    public class GH_Point : GH_GeometricGoo<Point3d>, IGH_BakeAwareData
    {
        public GH_Point() { m_value = Point3d.Unset; }
        public GH_Point(Point3d point) : base(point) { }
        public GH_Point(GH_Point other) : base(other) { }

        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Point";
        public override string TypeDescription => "A 3D point";
        public override string ToString() => GooCast.F(m_value);
        public override BoundingBox Boundingbox => new BoundingBox(m_value, m_value);

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            Point3d p = m_value;
            if (xform.IsValid)
                p.Transform(xform);
            return new BoundingBox(p, p);
        }

        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Point(this);

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            Point3d p = m_value;
            p.Transform(xform);
            return new GH_Point(p);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => new GH_Point(xmorph.MorphPoint(m_value));

        public override bool CastFrom(object source)
        {
            if (!GooCast.ToPoint(source, out Point3d p))
                return false;
            m_value = p;
            return true;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            Point3d v = m_value;
            return base.CastTo(ref target)
                || GooCast.Give(ref target, () => new Rhino.Geometry.Point(v))
                || GooCast.Give(ref target, () => new Vector3d(v))
                || GooCast.Give(ref target, () => new GH_Vector(new Vector3d(v)))
                || GooCast.Give(ref target, () => new Plane(v, Vector3d.ZAxis))
                || GooCast.Give(ref target, () => new GH_Plane(new Plane(v, Vector3d.ZAxis)))
                || GooCast.Give(ref target, () => new GH_String(GooCast.F(v)));
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = doc == null ? Guid.Empty : doc.Objects.AddPoint(m_value, att ?? doc.CreateDefaultAttributes());
            return obj_guid != Guid.Empty;
        }

        public override bool Write(GH_IWriter writer) => GooCast.WriteXyz(writer, new Vector3d(m_value));

        public override bool Read(GH_IReader reader)
        {
            m_value = new Point3d(GooCast.ReadXyz(reader));
            return true;
        }
    }

    public class GH_Plane : GH_GeometricGoo<Plane>
    {
        public GH_Plane() { m_value = Plane.WorldXY; }
        public GH_Plane(Plane plane) : base(plane) { }
        public GH_Plane(GH_Plane other) : base(other) { }

        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Plane";
        public override string TypeDescription => "A 3D plane";
        public override string ToString() => "O:" + GooCast.F(m_value.Origin) + " Z:" + GooCast.F(m_value.ZAxis);

        private IEnumerable<Point3d> Corners(Plane p)
        {
            yield return p.Origin + p.XAxis + p.YAxis;
            yield return p.Origin - p.XAxis + p.YAxis;
            yield return p.Origin - p.XAxis - p.YAxis;
            yield return p.Origin + p.XAxis - p.YAxis;
        }

        public override BoundingBox Boundingbox => GooCast.Box(Corners(m_value));

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            Plane p = m_value;
            if (xform.IsValid)
                p.Transform(xform);
            return GooCast.Box(Corners(p));
        }

        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Plane(this);

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            Plane p = m_value;
            p.Transform(xform);
            return new GH_Plane(p);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            Plane p = m_value;
            return new GH_Plane(new Plane(xmorph.MorphPoint(p.Origin), xmorph.MorphPoint(p.Origin + p.XAxis), xmorph.MorphPoint(p.Origin + p.YAxis)));
        }

        public override bool CastFrom(object source)
        {
            object value = GooCast.Unwrap(source);
            if (value is Plane pl)
            {
                m_value = pl;
                return true;
            }
            if (value is Curve c && c.TryGetPlane(out Plane cp))
            {
                m_value = cp;
                return true;
            }
            if (GooCast.ToPoint(value, out Point3d p))
            {
                m_value = new Plane(p, Vector3d.ZAxis);
                return true;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            Plane v = m_value;
            return base.CastTo(ref target)
                || GooCast.Give(ref target, () => v.Origin)
                || GooCast.Give(ref target, () => new GH_Point(v.Origin));
        }

        public override bool Write(GH_IWriter writer) => GooCast.WriteList(writer, "plane", new[] { m_value.Origin.X, m_value.Origin.Y, m_value.Origin.Z, m_value.XAxis.X, m_value.XAxis.Y, m_value.XAxis.Z, m_value.YAxis.X, m_value.YAxis.Y, m_value.YAxis.Z });

        public override bool Read(GH_IReader reader)
        {
            double[] v = GooCast.ReadList(reader, "plane", 9);
            m_value = new Plane(new Point3d(v[0], v[1], v[2]), new Vector3d(v[3], v[4], v[5]), new Vector3d(v[6], v[7], v[8]));
            return true;
        }
    }

    public class GH_Line : GH_GeometricGoo<Line>, IGH_BakeAwareData
    {
        public GH_Line() { m_value = Line.Unset; }
        public GH_Line(Line line) : base(line) { }
        public GH_Line(GH_Line other) : base(other) { }

        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Line";
        public override string TypeDescription => "A line segment";
        public override string ToString() => "Line (L:" + GooCast.F(m_value.Length) + ")";
        public override BoundingBox Boundingbox => GooCast.Box(new[] { m_value.From, m_value.To });

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            Line l = m_value;
            if (xform.IsValid)
                l.Transform(xform);
            return GooCast.Box(new[] { l.From, l.To });
        }

        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Line(this);

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            Line l = m_value;
            l.Transform(xform);
            return new GH_Line(l);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            var c = new LineCurve(m_value);
            xmorph.Morph(c);
            return new GH_Curve(c);
        }

        public override bool CastFrom(object source)
        {
            object value = GooCast.Unwrap(source);
            if (value is Line l)
            {
                m_value = l;
                return true;
            }
            if (value is Curve c && c.IsLinear())
            {
                m_value = new Line(c.PointAtStart, c.PointAtEnd);
                return true;
            }
            if (value is Polyline pl && pl.Count == 2)
            {
                m_value = new Line(pl[0], pl[1]);
                return true;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            Line v = m_value;
            return base.CastTo(ref target)
                || GooCast.Give(ref target, () => new LineCurve(v))
                || GooCast.Give(ref target, () => new GH_Curve(new LineCurve(v)))
                || GooCast.Give(ref target, () => new Vector3d(v.Direction))
                || GooCast.Give(ref target, () => new GH_Vector(v.Direction));
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = doc == null ? Guid.Empty : doc.Objects.AddLine(m_value.From, m_value.To, att ?? doc.CreateDefaultAttributes());
            return obj_guid != Guid.Empty;
        }

        public override bool Write(GH_IWriter writer) => GooCast.WriteList(writer, "line", new[] { m_value.From.X, m_value.From.Y, m_value.From.Z, m_value.To.X, m_value.To.Y, m_value.To.Z });

        public override bool Read(GH_IReader reader)
        {
            double[] v = GooCast.ReadList(reader, "line", 6);
            m_value = new Line(v[0], v[1], v[2], v[3], v[4], v[5]);
            return true;
        }
    }

    public class GH_Box : GH_GeometricGoo<Box>, IGH_BakeAwareData
    {
        public GH_Box() { m_value = Box.Unset; }
        public GH_Box(Box box) : base(box) { }
        public GH_Box(BoundingBox box) : base(new Box(Plane.WorldXY, new Interval(box.Min.X, box.Max.X), new Interval(box.Min.Y, box.Max.Y), new Interval(box.Min.Z, box.Max.Z))) { }
        public GH_Box(GH_Box other) : base(other) { }

        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Box";
        public override string TypeDescription => "An oriented box";
        public override string ToString() => "Box " + GooCast.F(m_value.X.Length) + " x " + GooCast.F(m_value.Y.Length) + " x " + GooCast.F(m_value.Z.Length);
        public override BoundingBox Boundingbox => m_value.BoundingBox;

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            Box b = m_value;
            if (xform.IsValid)
                b.Transform(xform);
            return GooCast.Box(b.GetCorners());
        }

        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Box(this);

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            Box b = m_value;
            b.Transform(xform);
            return new GH_Box(b);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            Brep brep = m_value.ToBrep();
            xmorph.Morph(brep);
            return new GH_Brep(brep);
        }

        public override bool CastFrom(object source)
        {
            object value = GooCast.Unwrap(source);
            switch (value)
            {
                case Box b: m_value = b; return true;
                case BoundingBox bb when bb.IsValid: m_value = new GH_Box(bb).m_value; return true;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            Box v = m_value;
            return base.CastTo(ref target)
                || GooCast.Give(ref target, () => v.BoundingBox)
                || GooCast.Give(ref target, () => v.ToBrep())
                || GooCast.Give(ref target, () => new GH_Brep(v.ToBrep()));
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid) => GooCast.Bake(doc, att, m_value.ToBrep(), out obj_guid);

        public override bool Write(GH_IWriter writer)
        {
            Plane p = m_value.Plane;
            return GooCast.WriteList(writer, "box", new[] { p.Origin.X, p.Origin.Y, p.Origin.Z, p.XAxis.X, p.XAxis.Y, p.XAxis.Z, p.YAxis.X, p.YAxis.Y, p.YAxis.Z, m_value.X.T0, m_value.X.T1, m_value.Y.T0, m_value.Y.T1, m_value.Z.T0, m_value.Z.T1 });
        }

        public override bool Read(GH_IReader reader)
        {
            double[] v = GooCast.ReadList(reader, "box", 15);
            var plane = new Plane(new Point3d(v[0], v[1], v[2]), new Vector3d(v[3], v[4], v[5]), new Vector3d(v[6], v[7], v[8]));
            m_value = new Box(plane, new Interval(v[9], v[10]), new Interval(v[11], v[12]), new Interval(v[13], v[14]));
            return true;
        }
    }

    public class GH_Curve : GH_GeometricGoo<Curve>, IGH_BakeAwareData
    {
        public GH_Curve() { }
        public GH_Curve(Curve curve) : base(curve) { }

        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => "Curve";
        public override string TypeDescription => "A curve";

        public override string ToString()
        {
            if (m_value == null)
                return "Null Curve";
            string kind = m_value.IsLinear() ? "Line-like Curve" : m_value.IsPolyline() ? "Polyline Curve" : m_value.IsClosed ? "Closed Curve" : "Curve";
            return kind + " (L:" + GooCast.F(Math.Round(m_value.GetLength(), 6)) + ")";
        }

        public override BoundingBox Boundingbox => GooCast.Bounds(m_value);
        public override BoundingBox GetBoundingBox(Transform xform) => GooCast.Transformed(m_value, xform);
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Curve(m_value?.DuplicateCurve()) { ReferenceID = ReferenceID };
        public override IGH_GeometricGoo Transform(Transform xform) => new GH_Curve(GooCast.Moved(m_value, xform));
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => new GH_Curve(GooCast.Morphed(m_value, xmorph));

        public override bool CastFrom(object source)
        {
            if (source is BrepEdge edge)
            {
                m_value = edge.DuplicateCurve();
                return true;
            }
            Curve c = GooCast.ToCurve(source);
            if (c == null)
                return false;
            m_value = c;
            return true;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            Curve v = m_value;
            if (base.CastTo(ref target))
                return true;
            if (v == null)
                return false;
            if (GooCast.Wants<Q, Line>() || GooCast.Wants<Q, GH_Line>())
            {
                if (!v.IsLinear())
                    return false;
                var line = new Line(v.PointAtStart, v.PointAtEnd);
                return GooCast.Give(ref target, () => line) || GooCast.Give(ref target, () => new GH_Line(line));
            }
            if (GooCast.Wants<Q, Polyline>())
                return v.TryGetPolyline(out Polyline pl) && GooCast.Give(ref target, () => pl);
            if (GooCast.Wants<Q, Brep>() || GooCast.Wants<Q, GH_Brep>())
            {
                Brep brep = v.IsClosed && v.IsPlanar() ? FirstPlanar(v) : null;
                return brep != null && (GooCast.Give(ref target, () => brep) || GooCast.Give(ref target, () => new GH_Brep(brep)));
            }
            return GooCast.Give(ref target, () => v.ToNurbsCurve());
        }

        private static Brep FirstPlanar(Curve c)
        {
            Brep[] breps = Brep.CreatePlanarBreps(c, RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            return breps == null || breps.Length == 0 ? null : breps[0];
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid) => GooCast.Bake(doc, att, m_value, out obj_guid);

        public override bool Write(GH_IWriter writer) => m_value == null || GooCast.WriteCurve(writer, m_value);

        public override bool Read(GH_IReader reader)
        {
            m_value = reader.ItemExists("segments") || reader.ItemExists("degree") ? GooCast.ReadCurve(reader) : null;
            return true;
        }
    }

    public class GH_Surface : GH_GeometricGoo<Brep>, IGH_BakeAwareData
    {
        public GH_Surface() { }
        public GH_Surface(Surface surface) : base(surface == null ? null : Brep.CreateFromSurface(surface)) { }
        public GH_Surface(Brep brep) : base(brep) { }

        public override bool IsValid => m_value != null && m_value.IsValid && m_value.Faces.Count == 1;
        public override string TypeName => "Surface";
        public override string TypeDescription => "A single-face surface";
        public override string ToString() => m_value == null ? "Null Surface" : m_value.Faces.Count == 1 ? "Surface" : "Polysurface";
        public override BoundingBox Boundingbox => GooCast.Bounds(m_value);
        public override BoundingBox GetBoundingBox(Transform xform) => GooCast.Transformed(m_value, xform);
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Surface(m_value?.DuplicateBrep()) { ReferenceID = ReferenceID };
        public override IGH_GeometricGoo Transform(Transform xform) => new GH_Surface(GooCast.Moved(m_value, xform));
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => new GH_Surface(GooCast.Morphed(m_value, xmorph));

        public override bool CastFrom(object source)
        {
            Brep b = GooCast.ToBrep(source);
            if (b == null || b.Faces.Count != 1)
                return false;
            m_value = b;
            return true;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            Brep v = m_value;
            return base.CastTo(ref target)
                || (v != null && (GooCast.Give(ref target, () => new GH_Brep(v.DuplicateBrep()))
                    || GooCast.Give(ref target, () => v.Faces[0].UnderlyingSurface())
                    || GooCast.Give(ref target, () => GooCast.ToMesh(v))
                    || GooCast.Give(ref target, () => new GH_Mesh(GooCast.ToMesh(v)))));
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid) => GooCast.Bake(doc, att, m_value, out obj_guid);

        public override bool Write(GH_IWriter writer) => m_value == null || GooCast.WriteBrep(writer, m_value);

        public override bool Read(GH_IReader reader)
        {
            m_value = reader.ItemExists("faces") ? GooCast.ReadBrep(reader) : null;
            return true;
        }
    }

    public class GH_Brep : GH_GeometricGoo<Brep>, IGH_BakeAwareData
    {
        public GH_Brep() { }
        public GH_Brep(Brep brep) : base(brep) { }

        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => "Brep";
        public override string TypeDescription => "A boundary representation (faces, edges, vertices)";

        public override string ToString()
        {
            if (m_value == null)
                return "Null Brep";
            int n = m_value.Faces.Count;
            return (m_value.IsSolid ? "Closed Brep" : "Open Brep") + " (" + n + (n == 1 ? " face)" : " faces)");
        }

        public override BoundingBox Boundingbox => GooCast.Bounds(m_value);
        public override BoundingBox GetBoundingBox(Transform xform) => GooCast.Transformed(m_value, xform);
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Brep(m_value?.DuplicateBrep()) { ReferenceID = ReferenceID };
        public override IGH_GeometricGoo Transform(Transform xform) => new GH_Brep(GooCast.Moved(m_value, xform));
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => new GH_Brep(GooCast.Morphed(m_value, xmorph));

        public override bool CastFrom(object source)
        {
            Brep b = GooCast.ToBrep(source);
            if (b == null)
                return false;
            m_value = b;
            return true;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            Brep v = m_value;
            return base.CastTo(ref target)
                || (v != null && v.Faces.Count == 1 && (GooCast.Give(ref target, () => new GH_Surface(v.DuplicateBrep())) || GooCast.Give(ref target, () => v.Faces[0].UnderlyingSurface())))
                || (v != null && (GooCast.Give(ref target, () => GooCast.ToMesh(v)) || GooCast.Give(ref target, () => new GH_Mesh(GooCast.ToMesh(v)))));
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid) => GooCast.Bake(doc, att, m_value, out obj_guid);

        public override bool Write(GH_IWriter writer) => m_value == null || GooCast.WriteBrep(writer, m_value);

        public override bool Read(GH_IReader reader)
        {
            m_value = reader.ItemExists("faces") ? GooCast.ReadBrep(reader) : null;
            return true;
        }
    }

    public class GH_Mesh : GH_GeometricGoo<Mesh>, IGH_BakeAwareData
    {
        public GH_Mesh() { }
        public GH_Mesh(Mesh mesh) : base(mesh) { }

        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => "Mesh";
        public override string TypeDescription => "A polygon mesh";
        public override string ToString() => m_value == null ? "Null Mesh" : "Mesh (V:" + m_value.Vertices.Count + " F:" + m_value.Faces.Count + ")";
        public override BoundingBox Boundingbox => GooCast.Bounds(m_value);
        public override BoundingBox GetBoundingBox(Transform xform) => GooCast.Transformed(m_value, xform);
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Mesh(m_value?.DuplicateMesh()) { ReferenceID = ReferenceID };
        public override IGH_GeometricGoo Transform(Transform xform) => new GH_Mesh(GooCast.Moved(m_value, xform));
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => new GH_Mesh(GooCast.Morphed(m_value, xmorph));

        public override bool CastFrom(object source)
        {
            Mesh m = GooCast.ToMesh(source);
            if (m == null)
                return false;
            m_value = m;
            return true;
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid) => GooCast.Bake(doc, att, m_value, out obj_guid);

        // Vertices (x,y,z) and faces (four corner indices, the last repeated for a triangle).
        public override bool Write(GH_IWriter writer)
        {
            if (m_value == null)
                return true;
            var v = new List<double>();
            for (int i = 0; i < m_value.Vertices.Count; i++)
            {
                Point3d p = m_value.Vertices.Point3dAt(i);
                v.AddRange(new[] { p.X, p.Y, p.Z });
            }
            var f = new List<double>();
            foreach (MeshFace face in m_value.Faces)
                f.AddRange(new double[] { face.A, face.B, face.C, face.D });
            writer.SetInt32("vertices", m_value.Vertices.Count);
            writer.SetInt32("faces", m_value.Faces.Count);
            // Only vertices, faces and a flag for normals are stored; on reading, the normals are
            // recomputed rather than read back. Grasshopper's own mesh wrapper keeps the stored
            // mesh data, normals included.
            writer.SetBoolean("normals", m_value.Normals.Count > 0);
            GooCast.WriteList(writer, "v", v.ToArray());
            return GooCast.WriteList(writer, "f", f.ToArray());
        }

        public override bool Read(GH_IReader reader)
        {
            m_value = null;
            if (!reader.ItemExists("vertices"))
                return true;
            var mesh = new Mesh();
            double[] v = GooCast.ReadList(reader, "v", 3 * reader.GetInt32("vertices"));
            for (int i = 0; i < v.Length; i += 3)
                mesh.Vertices.Add(new Point3d(v[i], v[i + 1], v[i + 2]));
            double[] f = GooCast.ReadList(reader, "f", 4 * reader.GetInt32("faces"));
            for (int i = 0; i < f.Length; i += 4)
                mesh.Faces.AddFace(new MeshFace((int)f[i], (int)f[i + 1], (int)f[i + 2], (int)f[i + 3]));
            if (reader.GetBoolean("normals"))
                mesh.Normals.ComputeNormals();
            m_value = mesh;
            return true;
        }
    }
}
