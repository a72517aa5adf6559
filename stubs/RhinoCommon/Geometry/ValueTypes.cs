// Stand-in for the CAD program's SDK: geometry value types (points, vectors, planes, transforms, lines, arcs, boxes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Collections;

namespace Rhino.Geometry
{
    /// <summary>
    /// Value types for 3-D geometry: points, vectors, intervals, 4x4 transforms, planes, lines,
    /// boxes, circles, arcs, ellipses, rectangles and polylines. Transform.Apply does the matrix
    /// work for the Transform methods of points, planes, lines, boxes, circles and arcs. Plane
    /// orthonormalizes its axes on construction, and circles, arcs and boxes get their points
    /// through Plane.PointAt. Plane fitting uses the Jacobi eigen solver in LinAlg, and arcs and
    /// circles become rational quadratic NURBS curves. Coordinates written by ToString go through
    /// D, which formats each double with the invariant culture.
    /// </summary>
    internal static class Fmt
    {
        public static string D(double v)
        {
            return v.ToString(CultureInfo.InvariantCulture);
        }
    }

    public enum PlaneFitResult
    {
        Failure = -1,
        Success = 0,
        Inconclusive = 1
    }

    public enum PointContainment
    {
        Unset,
        Inside,
        Outside,
        Coincident
    }

    public enum ComponentIndexType
    {
        InvalidType = 0,
        BrepVertex = 1,
        BrepEdge = 2,
        BrepFace = 3,
        BrepTrim = 4,
        BrepLoop = 5,
        MeshVertex = 11,
        MeshTopologyVertex = 12,
        MeshTopologyEdge = 13,
        MeshFace = 14,
        PolycurveSegment = 31,
        PointCloudPoint = 41,
        NoType = 268435455
    }

    public struct ComponentIndex
    {
        public ComponentIndex(ComponentIndexType type, int index)
        {
            ComponentIndexType = type;
            Index = index;
        }

        public ComponentIndexType ComponentIndexType { get; set; }
        public int Index { get; set; }

        public static ComponentIndex Unset
        {
            get { return new ComponentIndex(ComponentIndexType.InvalidType, -1); }
        }
    }

    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public static Point2d Unset
        {
            get { return new Point2d(RhinoMath.UnsetValue, RhinoMath.UnsetValue); }
        }

        public static Point2d operator +(Point2d p, Vector2d v) { return new Point2d(p.X + v.X, p.Y + v.Y); }
        public static bool operator ==(Point2d a, Point2d b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point2d a, Point2d b) { return !(a == b); }

        public override bool Equals(object obj)
        {
            return obj is Point2d && this == (Point2d)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397);
        }

        public override string ToString()
        {
            return Fmt.D(X) + "," + Fmt.D(Y);
        }
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public override string ToString()
        {
            return Fmt.D(X) + "," + Fmt.D(Y);
        }
    }

    public struct Point3f
    {
        public Point3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public double DistanceTo(Point3f other)
        {
            return ((Point3d)this).DistanceTo(other);
        }

        public static implicit operator Point3d(Point3f p)
        {
            return new Point3d(p.X, p.Y, p.Z);
        }
        public static bool operator ==(Point3f a, Point3f b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Point3f a, Point3f b) { return !(a == b); }

        public override bool Equals(object obj)
        {
            return obj is Point3f && this == (Point3f)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        }

        public override string ToString()
        {
            return Fmt.D(X) + "," + Fmt.D(Y) + "," + Fmt.D(Z);
        }
    }

    public struct Vector3f
    {
        public Vector3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public override string ToString()
        {
            return Fmt.D(X) + "," + Fmt.D(Y) + "," + Fmt.D(Z);
        }
    }

    public struct Point3d : IEquatable<Point3d>, IComparable<Point3d>
    {
        double m_x, m_y, m_z;

        public Point3d(double x, double y, double z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }

        public Point3d(Point3f p) : this(p.X, p.Y, p.Z)
        {
        }

        public Point3d(Point3d p) : this(p.X, p.Y, p.Z)
        {
        }

        public Point3d(Vector3d v) : this(v.X, v.Y, v.Z)
        {
        }

        public double X { get { return m_x; } set { m_x = value; } }
        public double Y { get { return m_y; } set { m_y = value; } }
        public double Z { get { return m_z; } set { m_z = value; } }

        public double this[int i]
        {
            get { return i == 0 ? m_x : (i == 1 ? m_y : m_z); }
            set
            {
                if (i == 0) m_x = value;
                else if (i == 1) m_y = value;
                else m_z = value;
            }
        }

        public static Point3d Origin
        {
            get { return new Point3d(0, 0, 0); }
        }

        public static Point3d Unset
        {
            get { return new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue); }
        }

        public bool IsValid
        {
            get { return RhinoMath.IsValidDouble(m_x) && RhinoMath.IsValidDouble(m_y) && RhinoMath.IsValidDouble(m_z); }
        }

        public double DistanceTo(Point3d other)
        {
            double dx = other.m_x - m_x, dy = other.m_y - m_y, dz = other.m_z - m_z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public double DistanceToSquared(Point3d other)
        {
            double dx = other.m_x - m_x, dy = other.m_y - m_y, dz = other.m_z - m_z;
            return dx * dx + dy * dy + dz * dz;
        }

        public void Transform(Transform xform)
        {
            this = xform.Apply(this);
        }

        public static Point3d Interpolate(Point3d a, Point3d b, double t)
        {
            return new Point3d(a.m_x + (b.m_x - a.m_x) * t, a.m_y + (b.m_y - a.m_y) * t, a.m_z + (b.m_z - a.m_z) * t);
        }

        // Removes points closer than tolerance to a kept point; the result is sorted by x, then y, then z.
        public static Point3d[] SortAndCullPointList(IEnumerable<Point3d> points, double minimumDistance)
        {
            List<Point3d> sorted = points.ToList();
            sorted.Sort();
            List<Point3d> kept = new List<Point3d>();
            foreach (Point3d p in sorted)
            {
                bool near = false;
                for (int i = kept.Count - 1; i >= 0; i--)
                {
                    if (p.m_x - kept[i].m_x > minimumDistance)
                    {
                        break;
                    }
                    if (kept[i].DistanceTo(p) <= minimumDistance)
                    {
                        near = true;
                        break;
                    }
                }
                if (!near)
                {
                    kept.Add(p);
                }
            }
            return kept.ToArray();
        }

        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.m_x + v.X, p.m_y + v.Y, p.m_z + v.Z); }
        public static Point3d operator +(Point3d p, Point3d q) { return new Point3d(p.m_x + q.m_x, p.m_y + q.m_y, p.m_z + q.m_z); }
        public static Vector3d operator -(Point3d p, Point3d q) { return new Vector3d(p.m_x - q.m_x, p.m_y - q.m_y, p.m_z - q.m_z); }
        public static Point3d operator -(Point3d p, Vector3d v) { return new Point3d(p.m_x - v.X, p.m_y - v.Y, p.m_z - v.Z); }
        public static Point3d operator -(Point3d p) { return new Point3d(-p.m_x, -p.m_y, -p.m_z); }
        public static Point3d operator *(Point3d p, double s) { return new Point3d(p.m_x * s, p.m_y * s, p.m_z * s); }
        public static Point3d operator *(double s, Point3d p) { return new Point3d(p.m_x * s, p.m_y * s, p.m_z * s); }
        public static Point3d operator /(Point3d p, double s) { return new Point3d(p.m_x / s, p.m_y / s, p.m_z / s); }
        public static bool operator ==(Point3d a, Point3d b) { return a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z; }
        public static bool operator !=(Point3d a, Point3d b) { return !(a == b); }

        public static explicit operator Vector3d(Point3d p)
        {
            return new Vector3d(p.m_x, p.m_y, p.m_z);
        }

        public int CompareTo(Point3d other)
        {
            int c = m_x.CompareTo(other.m_x);
            if (c != 0) return c;
            c = m_y.CompareTo(other.m_y);
            if (c != 0) return c;
            return m_z.CompareTo(other.m_z);
        }

        public bool Equals(Point3d other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Point3d && this == (Point3d)obj;
        }

        public override int GetHashCode()
        {
            return m_x.GetHashCode() ^ (m_y.GetHashCode() * 397) ^ (m_z.GetHashCode() * 7919);
        }

        public override string ToString()
        {
            return Fmt.D(m_x) + "," + Fmt.D(m_y) + "," + Fmt.D(m_z);
        }
    }

    public struct Vector3d : IEquatable<Vector3d>
    {
        double m_x, m_y, m_z;

        public Vector3d(double x, double y, double z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }

        public Vector3d(Vector3d v) : this(v.X, v.Y, v.Z)
        {
        }

        public Vector3d(Point3d p) : this(p.X, p.Y, p.Z)
        {
        }

        public double X { get { return m_x; } set { m_x = value; } }
        public double Y { get { return m_y; } set { m_y = value; } }
        public double Z { get { return m_z; } set { m_z = value; } }

        public double this[int i]
        {
            get { return i == 0 ? m_x : (i == 1 ? m_y : m_z); }
            set
            {
                if (i == 0) m_x = value;
                else if (i == 1) m_y = value;
                else m_z = value;
            }
        }

        public static Vector3d XAxis { get { return new Vector3d(1, 0, 0); } }
        public static Vector3d YAxis { get { return new Vector3d(0, 1, 0); } }
        public static Vector3d ZAxis { get { return new Vector3d(0, 0, 1); } }
        public static Vector3d Zero { get { return new Vector3d(0, 0, 0); } }

        public static Vector3d Unset
        {
            get { return new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue); }
        }

        public bool IsValid
        {
            get { return RhinoMath.IsValidDouble(m_x) && RhinoMath.IsValidDouble(m_y) && RhinoMath.IsValidDouble(m_z); }
        }

        public bool IsZero
        {
            get { return m_x == 0.0 && m_y == 0.0 && m_z == 0.0; }
        }

        public double Length
        {
            get { return Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z); }
        }

        public double SquareLength
        {
            get { return m_x * m_x + m_y * m_y + m_z * m_z; }
        }

        public bool IsTiny(double tolerance)
        {
            return Math.Abs(m_x) <= tolerance && Math.Abs(m_y) <= tolerance && Math.Abs(m_z) <= tolerance;
        }

        public bool IsTiny()
        {
            return IsTiny(RhinoMath.ZeroTolerance);
        }

        public bool Unitize()
        {
            double l = Length;
            if (!(l > 0.0) || !IsValid)
            {
                return false;
            }
            m_x /= l;
            m_y /= l;
            m_z /= l;
            return true;
        }

        public bool Reverse()
        {
            m_x = -m_x;
            m_y = -m_y;
            m_z = -m_z;
            return true;
        }

        public bool Rotate(double angleRadians, Vector3d rotationAxis)
        {
            if (!rotationAxis.Unitize())
            {
                return false;
            }
            this = Rhino.Geometry.Transform.Rotation(angleRadians, rotationAxis, Point3d.Origin).Apply(this);
            return true;
        }

        // Sets this vector to one perpendicular to v (same choice as the SDK: |result| = |v|).
        public bool PerpendicularTo(Vector3d v)
        {
            int i, j, k;
            double a, b;
            double ax = Math.Abs(v.m_x), ay = Math.Abs(v.m_y), az = Math.Abs(v.m_z);
            if (ay > ax)
            {
                if (az > ay) { i = 2; j = 1; k = 0; a = v.m_z; b = -v.m_y; }
                else if (az >= ax) { i = 1; j = 2; k = 0; a = v.m_y; b = -v.m_z; }
                else { i = 1; j = 0; k = 2; a = v.m_y; b = -v.m_x; }
            }
            else if (az > ax) { i = 2; j = 0; k = 1; a = v.m_z; b = -v.m_x; }
            else if (az > ay) { i = 0; j = 2; k = 1; a = v.m_x; b = -v.m_z; }
            else { i = 0; j = 1; k = 2; a = v.m_x; b = -v.m_y; }
            Vector3d r = new Vector3d();
            r[i] = b;
            r[j] = a;
            r[k] = 0.0;
            this = r;
            return a != 0.0;
        }

        // 1: parallel, -1: anti-parallel, 0: neither (angle tolerance in radians).
        public int IsParallelTo(Vector3d other, double angleTolerance)
        {
            double ll = Length * other.Length;
            if (ll <= 0.0)
            {
                return 0;
            }
            double cos = (this * other) / ll;
            double c = Math.Cos(angleTolerance);
            if (cos >= c) return 1;
            if (cos <= -c) return -1;
            return 0;
        }

        public int IsParallelTo(Vector3d other)
        {
            return IsParallelTo(other, RhinoMath.DefaultAngleTolerance);
        }

        public bool IsPerpendicularTo(Vector3d other, double angleTolerance)
        {
            double ll = Length * other.Length;
            if (ll <= 0.0)
            {
                return false;
            }
            return Math.Abs((this * other) / ll) <= Math.Sin(angleTolerance);
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.m_y * b.m_z - a.m_z * b.m_y, a.m_z * b.m_x - a.m_x * b.m_z, a.m_x * b.m_y - a.m_y * b.m_x);
        }

        public static double Multiply(Vector3d a, Vector3d b)
        {
            return a * b;
        }

        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            if (!a.Unitize() || !b.Unitize())
            {
                return RhinoMath.UnsetValue;
            }
            double d = Math.Max(-1.0, Math.Min(1.0, a * b));
            return Math.Acos(d);
        }

        // Angle from a to b measured counter-clockwise about the plane normal, in [0, 2pi).
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
        {
            double ax = a * plane.XAxis, ay = a * plane.YAxis;
            double bx = b * plane.XAxis, by = b * plane.YAxis;
            if ((ax == 0 && ay == 0) || (bx == 0 && by == 0))
            {
                return RhinoMath.UnsetValue;
            }
            double ang = Math.Atan2(by, bx) - Math.Atan2(ay, ax);
            while (ang < 0) ang += 2 * Math.PI;
            while (ang >= 2 * Math.PI) ang -= 2 * Math.PI;
            return ang;
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z); }
        public static Vector3d operator -(Vector3d a) { return new Vector3d(-a.m_x, -a.m_y, -a.m_z); }
        public static Vector3d operator *(Vector3d a, double s) { return new Vector3d(a.m_x * s, a.m_y * s, a.m_z * s); }
        public static Vector3d operator *(double s, Vector3d a) { return new Vector3d(a.m_x * s, a.m_y * s, a.m_z * s); }
        public static double operator *(Vector3d a, Vector3d b) { return a.m_x * b.m_x + a.m_y * b.m_y + a.m_z * b.m_z; }
        public static Vector3d operator /(Vector3d a, double s) { return new Vector3d(a.m_x / s, a.m_y / s, a.m_z / s); }
        public static bool operator ==(Vector3d a, Vector3d b) { return a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z; }
        public static bool operator !=(Vector3d a, Vector3d b) { return !(a == b); }

        public bool Equals(Vector3d other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3d && this == (Vector3d)obj;
        }

        public override int GetHashCode()
        {
            return m_x.GetHashCode() ^ (m_y.GetHashCode() * 397) ^ (m_z.GetHashCode() * 7919);
        }

        public override string ToString()
        {
            return Fmt.D(m_x) + "," + Fmt.D(m_y) + "," + Fmt.D(m_z);
        }
    }

    public struct ControlPoint
    {
        public ControlPoint(Point3d location, double weight)
        {
            Location = location;
            Weight = weight;
        }

        public Point3d Location { get; set; }
        public double Weight { get; set; }

        public override string ToString()
        {
            return Location + "," + Fmt.D(Weight);
        }
    }

    public struct Interval : IEquatable<Interval>
    {
        double m_t0, m_t1;

        public Interval(double t0, double t1)
        {
            m_t0 = t0;
            m_t1 = t1;
        }

        public double T0 { get { return m_t0; } set { m_t0 = value; } }
        public double T1 { get { return m_t1; } set { m_t1 = value; } }

        public double this[int i]
        {
            get { return i <= 0 ? m_t0 : m_t1; }
            set
            {
                if (i <= 0) m_t0 = value;
                else m_t1 = value;
            }
        }

        public static Interval Unset
        {
            get { return new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue); }
        }

        public double Min { get { return Math.Min(m_t0, m_t1); } }
        public double Max { get { return Math.Max(m_t0, m_t1); } }
        public double Mid { get { return 0.5 * (m_t0 + m_t1); } }
        public double Length { get { return m_t1 - m_t0; } }
        public bool IsValid { get { return RhinoMath.IsValidDouble(m_t0) && RhinoMath.IsValidDouble(m_t1); } }
        public bool IsIncreasing { get { return IsValid && m_t0 < m_t1; } }

        public double ParameterAt(double normalizedParameter)
        {
            return m_t0 + (m_t1 - m_t0) * normalizedParameter;
        }

        public double NormalizedParameterAt(double intervalParameter)
        {
            double l = m_t1 - m_t0;
            return l == 0.0 ? 0.0 : (intervalParameter - m_t0) / l;
        }

        public bool IncludesParameter(double t)
        {
            return t >= Min && t <= Max;
        }

        public bool IncludesParameter(double t, bool strict)
        {
            return strict ? (t > Min && t < Max) : IncludesParameter(t);
        }

        public static bool operator ==(Interval a, Interval b) { return a.m_t0 == b.m_t0 && a.m_t1 == b.m_t1; }
        public static bool operator !=(Interval a, Interval b) { return !(a == b); }

        public bool Equals(Interval other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Interval && this == (Interval)obj;
        }

        public override int GetHashCode()
        {
            return m_t0.GetHashCode() ^ (m_t1.GetHashCode() * 397);
        }

        public override string ToString()
        {
            return Fmt.D(m_t0) + "," + Fmt.D(m_t1);
        }
    }

    public struct Transform : IEquatable<Transform>
    {
        public double M00, M01, M02, M03;
        public double M10, M11, M12, M13;
        public double M20, M21, M22, M23;
        public double M30, M31, M32, M33;

        public Transform(double diagonalValue)
        {
            this = new Transform();
            M00 = M11 = M22 = diagonalValue;
            M33 = 1.0;
        }

        public double this[int row, int column]
        {
            get
            {
                switch (row * 4 + column)
                {
                    case 0: return M00;
                    case 1: return M01;
                    case 2: return M02;
                    case 3: return M03;
                    case 4: return M10;
                    case 5: return M11;
                    case 6: return M12;
                    case 7: return M13;
                    case 8: return M20;
                    case 9: return M21;
                    case 10: return M22;
                    case 11: return M23;
                    case 12: return M30;
                    case 13: return M31;
                    case 14: return M32;
                    default: return M33;
                }
            }
            set
            {
                switch (row * 4 + column)
                {
                    case 0: M00 = value; break;
                    case 1: M01 = value; break;
                    case 2: M02 = value; break;
                    case 3: M03 = value; break;
                    case 4: M10 = value; break;
                    case 5: M11 = value; break;
                    case 6: M12 = value; break;
                    case 7: M13 = value; break;
                    case 8: M20 = value; break;
                    case 9: M21 = value; break;
                    case 10: M22 = value; break;
                    case 11: M23 = value; break;
                    case 12: M30 = value; break;
                    case 13: M31 = value; break;
                    case 14: M32 = value; break;
                    default: M33 = value; break;
                }
            }
        }

        public static Transform Identity
        {
            get { return new Transform(1.0); }
        }

        public static Transform Unset
        {
            get
            {
                Transform t = new Transform();
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        t[i, j] = RhinoMath.UnsetValue;
                    }
                }
                return t;
            }
        }

        public bool IsValid
        {
            get
            {
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        if (!RhinoMath.IsValidDouble(this[i, j]))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        internal Point3d Apply(Point3d p)
        {
            double x = M00 * p.X + M01 * p.Y + M02 * p.Z + M03;
            double y = M10 * p.X + M11 * p.Y + M12 * p.Z + M13;
            double z = M20 * p.X + M21 * p.Y + M22 * p.Z + M23;
            double w = M30 * p.X + M31 * p.Y + M32 * p.Z + M33;
            if (w != 0.0 && w != 1.0)
            {
                x /= w;
                y /= w;
                z /= w;
            }
            return new Point3d(x, y, z);
        }

        internal Vector3d Apply(Vector3d v)
        {
            return new Vector3d(M00 * v.X + M01 * v.Y + M02 * v.Z, M10 * v.X + M11 * v.Y + M12 * v.Z, M20 * v.X + M21 * v.Y + M22 * v.Z);
        }

        public static Transform Translation(Vector3d motion)
        {
            Transform t = Identity;
            t.M03 = motion.X;
            t.M13 = motion.Y;
            t.M23 = motion.Z;
            return t;
        }

        public static Transform Translation(double dx, double dy, double dz)
        {
            return Translation(new Vector3d(dx, dy, dz));
        }

        public static Transform Rotation(double angleRadians, Point3d rotationCenter)
        {
            return Rotation(angleRadians, Vector3d.ZAxis, rotationCenter);
        }

        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            return Rotation(Math.Sin(angleRadians), Math.Cos(angleRadians), rotationAxis, rotationCenter);
        }

        public static Transform Rotation(double sinAngle, double cosAngle, Vector3d rotationAxis, Point3d rotationCenter)
        {
            Vector3d a = rotationAxis;
            if (!a.Unitize())
            {
                return Identity;
            }
            double s = sinAngle, c = cosAngle, t = 1.0 - c;
            double x = a.X, y = a.Y, z = a.Z;
            Transform r = Identity;
            r.M00 = t * x * x + c; r.M01 = t * x * y - s * z; r.M02 = t * x * z + s * y;
            r.M10 = t * x * y + s * z; r.M11 = t * y * y + c; r.M12 = t * y * z - s * x;
            r.M20 = t * x * z - s * y; r.M21 = t * y * z + s * x; r.M22 = t * z * z + c;
            Vector3d rc = r.Apply(new Vector3d(rotationCenter));
            r.M03 = rotationCenter.X - rc.X;
            r.M13 = rotationCenter.Y - rc.Y;
            r.M23 = rotationCenter.Z - rc.Z;
            return r;
        }

        // Rotation that turns startDirection into endDirection about rotationCenter.
        public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d rotationCenter)
        {
            Vector3d a = startDirection, b = endDirection;
            if (!a.Unitize() || !b.Unitize())
            {
                return Identity;
            }
            Vector3d axis = Vector3d.CrossProduct(a, b);
            double s = axis.Length;
            double c = a * b;
            if (s < 1e-14)
            {
                if (c > 0)
                {
                    return Identity;
                }
                Vector3d p = new Vector3d();
                p.PerpendicularTo(a);
                return Rotation(0.0, -1.0, p, rotationCenter);
            }
            return Rotation(s, c, axis, rotationCenter);
        }

        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            Transform t = Identity;
            t.M00 = t.M11 = t.M22 = scaleFactor;
            t.M03 = anchor.X * (1 - scaleFactor);
            t.M13 = anchor.Y * (1 - scaleFactor);
            t.M23 = anchor.Z * (1 - scaleFactor);
            return t;
        }

        public static Transform Scale(Plane plane, double xScaleFactor, double yScaleFactor, double zScaleFactor)
        {
            Transform s = Identity;
            s.M00 = xScaleFactor;
            s.M11 = yScaleFactor;
            s.M22 = zScaleFactor;
            return PlaneToPlane(Plane.WorldXY, plane) * s * PlaneToPlane(plane, Plane.WorldXY);
        }

        public static Transform Mirror(Point3d pointOnMirrorPlane, Vector3d normalToMirrorPlane)
        {
            Vector3d n = normalToMirrorPlane;
            if (!n.Unitize())
            {
                return Identity;
            }
            Transform t = Identity;
            t.M00 = 1 - 2 * n.X * n.X; t.M01 = -2 * n.X * n.Y; t.M02 = -2 * n.X * n.Z;
            t.M10 = -2 * n.Y * n.X; t.M11 = 1 - 2 * n.Y * n.Y; t.M12 = -2 * n.Y * n.Z;
            t.M20 = -2 * n.Z * n.X; t.M21 = -2 * n.Z * n.Y; t.M22 = 1 - 2 * n.Z * n.Z;
            double d = 2 * (n * new Vector3d(pointOnMirrorPlane));
            t.M03 = d * n.X;
            t.M13 = d * n.Y;
            t.M23 = d * n.Z;
            return t;
        }

        public static Transform Mirror(Plane mirrorPlane)
        {
            return Mirror(mirrorPlane.Origin, mirrorPlane.ZAxis);
        }

        public static Transform PlanarProjection(Plane plane)
        {
            Vector3d n = plane.ZAxis;
            n.Unitize();
            Transform t = Identity;
            t.M00 = 1 - n.X * n.X; t.M01 = -n.X * n.Y; t.M02 = -n.X * n.Z;
            t.M10 = -n.Y * n.X; t.M11 = 1 - n.Y * n.Y; t.M12 = -n.Y * n.Z;
            t.M20 = -n.Z * n.X; t.M21 = -n.Z * n.Y; t.M22 = 1 - n.Z * n.Z;
            double d = n * new Vector3d(plane.Origin);
            t.M03 = d * n.X;
            t.M13 = d * n.Y;
            t.M23 = d * n.Z;
            return t;
        }

        // Maps plane-local coordinates (u, v, w) to world coordinates.
        static Transform LocalToWorld(Plane p)
        {
            Transform t = Identity;
            t.M00 = p.XAxis.X; t.M01 = p.YAxis.X; t.M02 = p.ZAxis.X; t.M03 = p.Origin.X;
            t.M10 = p.XAxis.Y; t.M11 = p.YAxis.Y; t.M12 = p.ZAxis.Y; t.M13 = p.Origin.Y;
            t.M20 = p.XAxis.Z; t.M21 = p.YAxis.Z; t.M22 = p.ZAxis.Z; t.M23 = p.Origin.Z;
            return t;
        }

        // Maps world coordinates to plane-local coordinates (orthonormal plane axes).
        static Transform WorldToLocal(Plane p)
        {
            Transform t = Identity;
            t.M00 = p.XAxis.X; t.M01 = p.XAxis.Y; t.M02 = p.XAxis.Z;
            t.M10 = p.YAxis.X; t.M11 = p.YAxis.Y; t.M12 = p.YAxis.Z;
            t.M20 = p.ZAxis.X; t.M21 = p.ZAxis.Y; t.M22 = p.ZAxis.Z;
            Vector3d o = new Vector3d(p.Origin);
            t.M03 = -(p.XAxis * o);
            t.M13 = -(p.YAxis * o);
            t.M23 = -(p.ZAxis * o);
            return t;
        }

        // Coordinates of a point relative to plane0 become its coordinates relative to plane1.
        public static Transform ChangeBasis(Plane plane0, Plane plane1)
        {
            return WorldToLocal(plane1) * LocalToWorld(plane0);
        }

        // Moves geometry lying on plane0 to the same position relative to plane1.
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            return LocalToWorld(plane1) * WorldToLocal(plane0);
        }

        public static Transform Multiply(Transform a, Transform b)
        {
            Transform r = new Transform();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double s = 0.0;
                    for (int k = 0; k < 4; k++)
                    {
                        s += a[i, k] * b[k, j];
                    }
                    r[i, j] = s;
                }
            }
            return r;
        }

        public static Transform operator *(Transform a, Transform b)
        {
            return Multiply(a, b);
        }

        public static Point3d operator *(Transform t, Point3d p)
        {
            return t.Apply(p);
        }

        public static bool operator ==(Transform a, Transform b)
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (a[i, j] != b[i, j])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static bool operator !=(Transform a, Transform b)
        {
            return !(a == b);
        }

        public bool Equals(Transform other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Transform && this == (Transform)obj;
        }

        public override int GetHashCode()
        {
            return M00.GetHashCode() ^ M11.GetHashCode() ^ M22.GetHashCode() ^ M03.GetHashCode() ^ M13.GetHashCode() ^ M23.GetHashCode();
        }

        public override string ToString()
        {
            List<string> rows = new List<string>();
            for (int i = 0; i < 4; i++)
            {
                rows.Add(Fmt.D(this[i, 0]) + "," + Fmt.D(this[i, 1]) + "," + Fmt.D(this[i, 2]) + "," + Fmt.D(this[i, 3]));
            }
            return string.Join(";", rows);
        }
    }

    public struct Plane : IEquatable<Plane>
    {
        Point3d m_origin;
        Vector3d m_x, m_y, m_z;

        public Plane(Point3d origin, Vector3d normal)
        {
            m_origin = origin;
            m_z = normal;
            m_z.Unitize();
            m_x = new Vector3d();
            m_x.PerpendicularTo(m_z);
            m_x.Unitize();
            m_y = Vector3d.CrossProduct(m_z, m_x);
            m_y.Unitize();
        }

        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            m_origin = origin;
            m_x = xDirection;
            m_x.Unitize();
            m_y = yDirection - (yDirection * m_x) * m_x;
            m_y.Unitize();
            m_z = Vector3d.CrossProduct(m_x, m_y);
            m_z.Unitize();
        }

        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this(origin, xPoint - origin, yPoint - origin)
        {
        }

        public Plane(Point3f origin, Point3f xPoint, Point3f yPoint) : this((Point3d)origin, (Point3d)xPoint, (Point3d)yPoint)
        {
        }

        public Point3d Origin { get { return m_origin; } set { m_origin = value; } }
        public double OriginX { get { return m_origin.X; } set { m_origin.X = value; } }
        public double OriginY { get { return m_origin.Y; } set { m_origin.Y = value; } }
        public double OriginZ { get { return m_origin.Z; } set { m_origin.Z = value; } }
        public Vector3d XAxis { get { return m_x; } set { m_x = value; } }
        public Vector3d YAxis { get { return m_y; } set { m_y = value; } }
        public Vector3d ZAxis { get { return m_z; } set { m_z = value; } }
        public Vector3d Normal { get { return m_z; } }

        public static Plane WorldXY
        {
            get { return new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis); }
        }

        public static Plane WorldYZ
        {
            get { return new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis); }
        }

        public static Plane WorldZX
        {
            get { return new Plane(Point3d.Origin, Vector3d.ZAxis, Vector3d.XAxis); }
        }

        public static Plane Unset
        {
            get
            {
                Plane p = new Plane();
                p.m_origin = Point3d.Unset;
                p.m_x = Vector3d.Unset;
                p.m_y = Vector3d.Unset;
                p.m_z = Vector3d.Unset;
                return p;
            }
        }

        public bool IsValid
        {
            get
            {
                if (!m_origin.IsValid || !m_x.IsValid || !m_y.IsValid || !m_z.IsValid)
                {
                    return false;
                }
                double tol = 1e-6;
                return Math.Abs(m_x.Length - 1) < tol && Math.Abs(m_y.Length - 1) < tol && Math.Abs(m_z.Length - 1) < tol
                    && Math.Abs(m_x * m_y) < tol && Math.Abs(m_y * m_z) < tol && Math.Abs(m_x * m_z) < tol;
            }
        }

        public Point3d PointAt(double u, double v)
        {
            return m_origin + u * m_x + v * m_y;
        }

        public Point3d PointAt(double u, double v, double w)
        {
            return m_origin + u * m_x + v * m_y + w * m_z;
        }

        public bool ClosestParameter(Point3d testPoint, out double s, out double t)
        {
            Vector3d d = testPoint - m_origin;
            s = d * m_x;
            t = d * m_y;
            return true;
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            double s, t;
            ClosestParameter(testPoint, out s, out t);
            return PointAt(s, t);
        }

        public double DistanceTo(Point3d testPoint)
        {
            return (testPoint - m_origin) * m_z;
        }

        public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
        {
            Vector3d d = ptSample - m_origin;
            ptPlane = new Point3d(d * m_x, d * m_y, d * m_z);
            return true;
        }

        public void Flip()
        {
            Vector3d t = m_x;
            m_x = m_y;
            m_y = t;
            m_z = -m_z;
        }

        public bool Transform(Transform xform)
        {
            Point3d o = xform.Apply(m_origin);
            Vector3d x = (xform.Apply(m_origin + m_x) - o);
            Vector3d y = (xform.Apply(m_origin + m_y) - o);
            if (x.Length == 0 || y.Length == 0)
            {
                return false;
            }
            Vector3d z = Vector3d.CrossProduct(x, y);
            Plane p = new Plane(o, x, y);
            // A mirror keeps the transformed axes; the normal follows the right-hand rule of x and y.
            if (z * p.m_z < 0)
            {
                p.m_z = -p.m_z;
            }
            this = p;
            return true;
        }

        public bool Rotate(double angle, Vector3d axis)
        {
            return Rotate(angle, axis, m_origin);
        }

        public bool Rotate(double angle, Vector3d axis, Point3d centerOfRotation)
        {
            return Transform(Rhino.Geometry.Transform.Rotation(angle, axis, centerOfRotation));
        }

        public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane)
        {
            double dev;
            return FitPlaneToPoints(points, out plane, out dev);
        }

        // Least squares plane: centroid and the eigenvector of the smallest eigenvalue of the covariance.
        public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane, out double maximumDeviation)
        {
            List<Point3d> pts = points == null ? new List<Point3d>() : points.ToList();
            plane = Unset;
            maximumDeviation = 0;
            if (pts.Count < 2)
            {
                return PlaneFitResult.Failure;
            }
            double cx = 0, cy = 0, cz = 0;
            foreach (Point3d p in pts)
            {
                cx += p.X;
                cy += p.Y;
                cz += p.Z;
            }
            Point3d c = new Point3d(cx / pts.Count, cy / pts.Count, cz / pts.Count);
            double[,] m = new double[3, 3];
            foreach (Point3d p in pts)
            {
                Vector3d d = p - c;
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        m[i, j] += d[i] * d[j];
                    }
                }
            }
            double[] ev;
            Vector3d[] evec;
            LinAlg.SymmetricEigen3(m, out ev, out evec);
            // ev sorted ascending
            if (ev[1] <= 1e-20 * Math.Max(1.0, ev[2]))
            {
                // points are collinear: any plane through the line fits
                Vector3d dir = evec[2];
                Vector3d n = new Vector3d();
                n.PerpendicularTo(dir);
                plane = new Plane(c, dir, Vector3d.CrossProduct(n, dir));
                return PlaneFitResult.Inconclusive;
            }
            Vector3d normal = evec[0];
            Vector3d xa = evec[2];
            plane = new Plane(c, xa, Vector3d.CrossProduct(normal, xa));
            foreach (Point3d p in pts)
            {
                maximumDeviation = Math.Max(maximumDeviation, Math.Abs(plane.DistanceTo(p)));
            }
            return PlaneFitResult.Success;
        }

        public static bool operator ==(Plane a, Plane b)
        {
            return a.m_origin == b.m_origin && a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
        }

        public static bool operator !=(Plane a, Plane b)
        {
            return !(a == b);
        }

        public bool Equals(Plane other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Plane && this == (Plane)obj;
        }

        public override int GetHashCode()
        {
            return m_origin.GetHashCode() ^ m_z.GetHashCode();
        }

        public override string ToString()
        {
            return "Origin=" + m_origin + " XAxis=" + m_x + ", YAxis=" + m_y + ", ZAxis=" + m_z;
        }
    }

    internal static class LinAlg
    {
        // Jacobi eigen decomposition of a symmetric 3x3 matrix; eigenvalues ascending.
        public static void SymmetricEigen3(double[,] a, out double[] values, out Vector3d[] vectors)
        {
            double[,] m = (double[,])a.Clone();
            double[,] v = new double[3, 3];
            for (int i = 0; i < 3; i++) v[i, i] = 1.0;
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = Math.Abs(m[0, 1]) + Math.Abs(m[0, 2]) + Math.Abs(m[1, 2]);
                if (off < 1e-300)
                {
                    break;
                }
                for (int p = 0; p < 2; p++)
                {
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (Math.Abs(m[p, q]) < 1e-300)
                        {
                            continue;
                        }
                        double theta = (m[q, q] - m[p, p]) / (2 * m[p, q]);
                        double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        if (theta == 0) t = 1;
                        double c = 1 / Math.Sqrt(t * t + 1), s = t * c;
                        for (int k = 0; k < 3; k++)
                        {
                            double mkp = m[k, p], mkq = m[k, q];
                            m[k, p] = c * mkp - s * mkq;
                            m[k, q] = s * mkp + c * mkq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double mpk = m[p, k], mqk = m[q, k];
                            m[p, k] = c * mpk - s * mqk;
                            m[q, k] = s * mpk + c * mqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = c * vkp - s * vkq;
                            v[k, q] = s * vkp + c * vkq;
                        }
                    }
                }
            }
            int[] idx = { 0, 1, 2 };
            Array.Sort(idx, (x, y) => m[x, x].CompareTo(m[y, y]));
            values = new double[3];
            vectors = new Vector3d[3];
            for (int i = 0; i < 3; i++)
            {
                values[i] = m[idx[i], idx[i]];
                vectors[i] = new Vector3d(v[0, idx[i]], v[1, idx[i]], v[2, idx[i]]);
                vectors[i].Unitize();
            }
        }

        // Solves a dense linear system by Gaussian elimination with partial pivoting (b may hold several columns).
        public static bool Solve(double[,] a, double[,] b)
        {
            int n = a.GetLength(0), m = b.GetLength(1);
            for (int c = 0; c < n; c++)
            {
                int p = c;
                for (int r = c + 1; r < n; r++)
                {
                    if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                }
                if (Math.Abs(a[p, c]) < 1e-300)
                {
                    return false;
                }
                if (p != c)
                {
                    for (int k = 0; k < n; k++) { double t = a[c, k]; a[c, k] = a[p, k]; a[p, k] = t; }
                    for (int k = 0; k < m; k++) { double t = b[c, k]; b[c, k] = b[p, k]; b[p, k] = t; }
                }
                for (int r = 0; r < n; r++)
                {
                    if (r == c) continue;
                    double f = a[r, c] / a[c, c];
                    if (f == 0.0) continue;
                    for (int k = c; k < n; k++) a[r, k] -= f * a[c, k];
                    for (int k = 0; k < m; k++) b[r, k] -= f * b[c, k];
                }
            }
            for (int r = 0; r < n; r++)
            {
                for (int k = 0; k < m; k++) b[r, k] /= a[r, r];
            }
            return true;
        }
    }

    public struct Line : IEquatable<Line>
    {
        Point3d m_from, m_to;

        public Line(Point3d from, Point3d to)
        {
            m_from = from;
            m_to = to;
        }

        public Line(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            m_from = new Point3d(x0, y0, z0);
            m_to = new Point3d(x1, y1, z1);
        }

        public Line(Point3d start, Vector3d span)
        {
            m_from = start;
            m_to = start + span;
        }

        public Line(Point3d start, Vector3d direction, double length)
        {
            Vector3d d = direction;
            d.Unitize();
            m_from = start;
            m_to = start + d * length;
        }

        public Point3d From { get { return m_from; } set { m_from = value; } }
        public Point3d To { get { return m_to; } set { m_to = value; } }

        public static Line Unset
        {
            get { return new Line(Point3d.Unset, Point3d.Unset); }
        }

        public bool IsValid
        {
            get { return m_from.IsValid && m_to.IsValid && m_from != m_to; }
        }

        public double Length
        {
            get { return m_from.DistanceTo(m_to); }
            set { m_to = m_from + UnitTangent * value; }
        }

        public Vector3d Direction
        {
            get { return m_to - m_from; }
        }

        public Vector3d UnitTangent
        {
            get
            {
                Vector3d d = Direction;
                d.Unitize();
                return d;
            }
        }

        public BoundingBox BoundingBox
        {
            get { return new BoundingBox(new[] { m_from, m_to }); }
        }

        public Point3d PointAt(double t)
        {
            double s = 1.0 - t;
            return new Point3d(s * m_from.X + t * m_to.X, s * m_from.Y + t * m_to.Y, s * m_from.Z + t * m_to.Z);
        }

        public double ClosestParameter(Point3d testPoint)
        {
            Vector3d d = Direction;
            double l2 = d.SquareLength;
            if (l2 <= 0.0)
            {
                return 0.0;
            }
            return ((testPoint - m_from) * d) / l2;
        }

        public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
        {
            double t = ClosestParameter(testPoint);
            if (limitToFiniteSegment)
            {
                t = Math.Max(0.0, Math.Min(1.0, t));
            }
            return PointAt(t);
        }

        public double DistanceTo(Point3d testPoint, bool limitToFiniteSegment)
        {
            return ClosestPoint(testPoint, limitToFiniteSegment).DistanceTo(testPoint);
        }

        public bool Extend(double startLength, double endLength)
        {
            Vector3d d = UnitTangent;
            if (d.IsZero)
            {
                return false;
            }
            Point3d f = m_from - d * startLength;
            m_to = m_to + d * endLength;
            m_from = f;
            return true;
        }

        public void Flip()
        {
            Point3d t = m_from;
            m_from = m_to;
            m_to = t;
        }

        public bool Transform(Transform xform)
        {
            m_from = xform.Apply(m_from);
            m_to = xform.Apply(m_to);
            return true;
        }

        public static bool operator ==(Line a, Line b) { return a.m_from == b.m_from && a.m_to == b.m_to; }
        public static bool operator !=(Line a, Line b) { return !(a == b); }

        public bool Equals(Line other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Line && this == (Line)obj;
        }

        public override int GetHashCode()
        {
            return m_from.GetHashCode() ^ (m_to.GetHashCode() * 31);
        }

        public override string ToString()
        {
            return m_from + "," + m_to;
        }
    }

    public struct Triangle3d
    {
        public Triangle3d(Point3d a, Point3d b, Point3d c)
        {
            A = a;
            B = b;
            C = c;
        }

        public Point3d A { get; set; }
        public Point3d B { get; set; }
        public Point3d C { get; set; }
    }

    public struct BoundingBox
    {
        Point3d m_min, m_max;

        public BoundingBox(Point3d min, Point3d max)
        {
            m_min = min;
            m_max = max;
        }

        public BoundingBox(IEnumerable<Point3d> points)
        {
            m_min = new Point3d(1, 0, 0);
            m_max = new Point3d(-1, 0, 0);
            bool first = true;
            if (points != null)
            {
                foreach (Point3d p in points)
                {
                    if (first)
                    {
                        m_min = p;
                        m_max = p;
                        first = false;
                    }
                    else
                    {
                        Grow(p);
                    }
                }
            }
        }

        void Grow(Point3d p)
        {
            m_min = new Point3d(Math.Min(m_min.X, p.X), Math.Min(m_min.Y, p.Y), Math.Min(m_min.Z, p.Z));
            m_max = new Point3d(Math.Max(m_max.X, p.X), Math.Max(m_max.Y, p.Y), Math.Max(m_max.Z, p.Z));
        }

        public Point3d Min { get { return m_min; } set { m_min = value; } }
        public Point3d Max { get { return m_max; } set { m_max = value; } }

        public static BoundingBox Empty
        {
            get { return new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0)); }
        }

        public static BoundingBox Unset
        {
            get { return new BoundingBox(Point3d.Unset, Point3d.Unset); }
        }

        public bool IsValid
        {
            get { return m_min.IsValid && m_max.IsValid && m_min.X <= m_max.X && m_min.Y <= m_max.Y && m_min.Z <= m_max.Z; }
        }

        public Point3d Center
        {
            get { return 0.5 * (m_min + m_max); }
        }

        public Vector3d Diagonal
        {
            get { return m_max - m_min; }
        }

        public void Union(BoundingBox other)
        {
            this = Union(this, other);
        }

        public void Union(Point3d point)
        {
            if (!point.IsValid)
            {
                return;
            }
            if (!IsValid)
            {
                m_min = point;
                m_max = point;
                return;
            }
            Grow(point);
        }

        public static BoundingBox Union(BoundingBox a, BoundingBox b)
        {
            if (!a.IsValid) return b;
            if (!b.IsValid) return a;
            BoundingBox r = a;
            r.Grow(b.m_min);
            r.Grow(b.m_max);
            return r;
        }

        public static BoundingBox Intersection(BoundingBox a, BoundingBox b)
        {
            if (!a.IsValid || !b.IsValid)
            {
                return Empty;
            }
            BoundingBox r = new BoundingBox(
                new Point3d(Math.Max(a.m_min.X, b.m_min.X), Math.Max(a.m_min.Y, b.m_min.Y), Math.Max(a.m_min.Z, b.m_min.Z)),
                new Point3d(Math.Min(a.m_max.X, b.m_max.X), Math.Min(a.m_max.Y, b.m_max.Y), Math.Min(a.m_max.Z, b.m_max.Z)));
            return r.IsValid ? r : Empty;
        }

        public bool Contains(Point3d point)
        {
            return Contains(point, false);
        }

        public bool Contains(Point3d point, bool strict)
        {
            if (!IsValid || !point.IsValid)
            {
                return false;
            }
            if (strict)
            {
                return point.X > m_min.X && point.X < m_max.X && point.Y > m_min.Y && point.Y < m_max.Y && point.Z > m_min.Z && point.Z < m_max.Z;
            }
            return point.X >= m_min.X && point.X <= m_max.X && point.Y >= m_min.Y && point.Y <= m_max.Y && point.Z >= m_min.Z && point.Z <= m_max.Z;
        }

        public bool Contains(BoundingBox box)
        {
            return Contains(box, false);
        }

        public bool Contains(BoundingBox box, bool strict)
        {
            return box.IsValid && Contains(box.m_min, strict) && Contains(box.m_max, strict);
        }

        public Point3d Corner(bool minX, bool minY, bool minZ)
        {
            return new Point3d(minX ? m_min.X : m_max.X, minY ? m_min.Y : m_max.Y, minZ ? m_min.Z : m_max.Z);
        }

        // Corners in the SDK's order: bottom rectangle counter-clockwise, then the top one.
        public Point3d[] GetCorners()
        {
            if (!IsValid)
            {
                return null;
            }
            return new[]
            {
                new Point3d(m_min.X, m_min.Y, m_min.Z), new Point3d(m_max.X, m_min.Y, m_min.Z),
                new Point3d(m_max.X, m_max.Y, m_min.Z), new Point3d(m_min.X, m_max.Y, m_min.Z),
                new Point3d(m_min.X, m_min.Y, m_max.Z), new Point3d(m_max.X, m_min.Y, m_max.Z),
                new Point3d(m_max.X, m_max.Y, m_max.Z), new Point3d(m_min.X, m_max.Y, m_max.Z)
            };
        }

        public Point3d ClosestPoint(Point3d point)
        {
            return new Point3d(RhinoMath.Clamp(point.X, m_min.X, m_max.X), RhinoMath.Clamp(point.Y, m_min.Y, m_max.Y), RhinoMath.Clamp(point.Z, m_min.Z, m_max.Z));
        }

        public void Inflate(double amount)
        {
            Inflate(amount, amount, amount);
        }

        public void Inflate(double xAmount, double yAmount, double zAmount)
        {
            if (!IsValid)
            {
                return;
            }
            m_min = new Point3d(m_min.X - xAmount, m_min.Y - yAmount, m_min.Z - zAmount);
            m_max = new Point3d(m_max.X + xAmount, m_max.Y + yAmount, m_max.Z + zAmount);
        }

        public bool Transform(Transform xform)
        {
            Point3d[] c = GetCorners();
            if (c == null)
            {
                return false;
            }
            this = new BoundingBox(c.Select(p => xform.Apply(p)));
            return true;
        }

        public Brep ToBrep()
        {
            return IsValid ? new Box(this).ToBrep() : null;
        }

        public override string ToString()
        {
            return Min + " - " + Max;
        }
    }

    public struct Box
    {
        Plane m_plane;
        Interval m_dx, m_dy, m_dz;

        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
        {
            m_plane = basePlane;
            m_dx = xSize;
            m_dy = ySize;
            m_dz = zSize;
        }

        public Box(BoundingBox bbox)
        {
            m_plane = Plane.WorldXY;
            m_dx = new Interval(bbox.Min.X, bbox.Max.X);
            m_dy = new Interval(bbox.Min.Y, bbox.Max.Y);
            m_dz = new Interval(bbox.Min.Z, bbox.Max.Z);
        }

        public Box(Plane basePlane, BoundingBox localBox) : this(basePlane, new Interval(localBox.Min.X, localBox.Max.X), new Interval(localBox.Min.Y, localBox.Max.Y), new Interval(localBox.Min.Z, localBox.Max.Z))
        {
        }

        public Plane Plane { get { return m_plane; } set { m_plane = value; } }
        public Interval X { get { return m_dx; } set { m_dx = value; } }
        public Interval Y { get { return m_dy; } set { m_dy = value; } }
        public Interval Z { get { return m_dz; } set { m_dz = value; } }

        public static Box Empty
        {
            get { return new Box(Plane.WorldXY, new Interval(0, 0), new Interval(0, 0), new Interval(0, 0)); }
        }

        public static Box Unset
        {
            get { return new Box(Plane.Unset, Interval.Unset, Interval.Unset, Interval.Unset); }
        }

        public bool IsValid
        {
            get { return m_plane.IsValid && m_dx.IsValid && m_dy.IsValid && m_dz.IsValid && m_dx.Min <= m_dx.Max && m_dy.Min <= m_dy.Max && m_dz.Min <= m_dz.Max; }
        }

        public BoundingBox BoundingBox
        {
            get { return IsValid ? new BoundingBox(GetCorners()) : BoundingBox.Empty; }
        }

        public Point3d[] GetCorners()
        {
            double x0 = m_dx.Min, x1 = m_dx.Max, y0 = m_dy.Min, y1 = m_dy.Max, z0 = m_dz.Min, z1 = m_dz.Max;
            Plane p = m_plane;
            return new[]
            {
                p.PointAt(x0, y0, z0), p.PointAt(x1, y0, z0), p.PointAt(x1, y1, z0), p.PointAt(x0, y1, z0),
                p.PointAt(x0, y0, z1), p.PointAt(x1, y0, z1), p.PointAt(x1, y1, z1), p.PointAt(x0, y1, z1)
            };
        }

        public bool Contains(Point3d point)
        {
            return Contains(point, false);
        }

        public bool Contains(Point3d point, bool strict)
        {
            Point3d l;
            m_plane.RemapToPlaneSpace(point, out l);
            return m_dx.IncludesParameter(l.X, strict) && m_dy.IncludesParameter(l.Y, strict) && m_dz.IncludesParameter(l.Z, strict);
        }

        public bool Transform(Transform xform)
        {
            Point3d[] c = GetCorners();
            Point3d o = xform.Apply(c[0]);
            Vector3d x = xform.Apply(c[1]) - o, y = xform.Apply(c[3]) - o, z = xform.Apply(c[4]) - o;
            double lx = x.Length, ly = y.Length, lz = z.Length;
            Plane p = new Plane(o, lx > 0 ? x : m_plane.XAxis, ly > 0 ? y : m_plane.YAxis);
            if (z * p.ZAxis < 0)
            {
                lz = -lz;
            }
            m_plane = p;
            m_dx = new Interval(0, lx);
            m_dy = new Interval(0, ly);
            m_dz = lz >= 0 ? new Interval(0, lz) : new Interval(lz, 0);
            return true;
        }

        // Six planar quads joined into a closed brep (built with the brep stand-in's own constructors).
        public Brep ToBrep()
        {
            if (!IsValid)
            {
                return null;
            }
            Point3d[] c = GetCorners();
            int[][] f =
            {
                new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 },
                new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 }
            };
            double tol = Math.Max(1e-9, 1e-9 * BoundingBox.Diagonal.Length);
            List<Brep> faces = new List<Brep>();
            foreach (int[] q in f)
            {
                Brep b = Brep.CreateFromCornerPoints(c[q[0]], c[q[1]], c[q[2]], c[q[3]], tol);
                if (b != null)
                {
                    faces.Add(b);
                }
            }
            Brep[] joined = Brep.JoinBreps(faces, tol);
            return joined != null && joined.Length > 0 ? joined[0] : null;
        }

        public override string ToString()
        {
            return "Box " + m_plane.Origin + " " + m_dx + " " + m_dy + " " + m_dz;
        }
    }

    public struct Sphere
    {
        public Sphere(Point3d center, double radius)
        {
            EquatorialPlane = new Plane(center, Vector3d.ZAxis);
            Radius = radius;
        }

        public Plane EquatorialPlane { get; set; }
        public double Radius { get; set; }

        public Point3d Center
        {
            get { return EquatorialPlane.Origin; }
            set
            {
                Plane p = EquatorialPlane;
                p.Origin = value;
                EquatorialPlane = p;
            }
        }

        public Point3d PointAt(double longitudeRadians, double latitudeRadians)
        {
            Plane p = EquatorialPlane;
            double c = Math.Cos(latitudeRadians);
            return p.Origin + Radius * (c * Math.Cos(longitudeRadians) * p.XAxis + c * Math.Sin(longitudeRadians) * p.YAxis + Math.Sin(latitudeRadians) * p.ZAxis);
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            Vector3d d = testPoint - Center;
            if (!d.Unitize())
            {
                return PointAt(0, 0);
            }
            return Center + d * Radius;
        }

        public RevSurface ToRevSurface()
        {
            Plane p = EquatorialPlane;
            Arc profile = new Arc(new Plane(p.Origin, p.XAxis, p.ZAxis), Radius, Math.PI);
            profile.StartAngle = -Math.PI / 2;
            profile.EndAngle = Math.PI / 2;
            return RevSurface.Create(new ArcCurve(profile), new Line(p.Origin, p.ZAxis), 0, 2 * Math.PI);
        }
    }

    public struct Circle
    {
        Plane m_plane;
        double m_radius;

        public Circle(Plane plane, double radius)
        {
            m_plane = plane;
            m_radius = radius;
        }

        public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.ZAxis), radius)
        {
        }

        public Circle(Arc arc)
        {
            m_plane = arc.Plane;
            m_radius = arc.Radius;
        }

        // Circle through three points; the plane's x axis points at the first one.
        public Circle(Point3d point1, Point3d point2, Point3d point3)
        {
            Point3d c;
            Vector3d n;
            if (!Arc.CircumCenter(point1, point2, point3, out c, out n))
            {
                this = Unset;
                return;
            }
            m_plane = new Plane(c, point1 - c, Vector3d.CrossProduct(n, point1 - c));
            m_radius = c.DistanceTo(point1);
        }

        public Plane Plane { get { return m_plane; } set { m_plane = value; } }
        public double Radius { get { return m_radius; } set { m_radius = value; } }
        public double Diameter { get { return 2 * m_radius; } set { m_radius = 0.5 * value; } }
        public Point3d Center { get { return m_plane.Origin; } set { m_plane.Origin = value; } }

        public static Circle Unset
        {
            get { return new Circle(Plane.Unset, RhinoMath.UnsetValue); }
        }

        public bool IsValid
        {
            get { return m_plane.IsValid && RhinoMath.IsValidDouble(m_radius) && m_radius > 0; }
        }

        public Point3d PointAt(double t)
        {
            return m_plane.PointAt(m_radius * Math.Cos(t), m_radius * Math.Sin(t));
        }

        public Vector3d TangentAt(double t)
        {
            Vector3d v = -Math.Sin(t) * m_plane.XAxis + Math.Cos(t) * m_plane.YAxis;
            v.Unitize();
            return v;
        }

        public bool ClosestParameter(Point3d testPoint, out double t)
        {
            double u, v;
            m_plane.ClosestParameter(testPoint, out u, out v);
            t = (u == 0 && v == 0) ? 0.0 : Math.Atan2(v, u);
            if (t < 0)
            {
                t += 2 * Math.PI;
            }
            return true;
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            double t;
            ClosestParameter(testPoint, out t);
            return PointAt(t);
        }

        public bool Transform(Transform xform)
        {
            Point3d p = xform.Apply(PointAt(0));
            if (!m_plane.Transform(xform))
            {
                return false;
            }
            m_radius = m_plane.Origin.DistanceTo(p);
            return true;
        }

        public NurbsCurve ToNurbsCurve()
        {
            return new Arc(this, 2 * Math.PI).ToNurbsCurve();
        }

        public override string ToString()
        {
            return "Circle " + Center + " r=" + Fmt.D(m_radius);
        }
    }

    public struct Arc
    {
        Plane m_plane;
        double m_radius;
        Interval m_angle;

        public Arc(Plane plane, double radius, double angleRadians)
        {
            m_plane = plane;
            m_radius = radius;
            m_angle = new Interval(0, angleRadians);
        }

        public Arc(Circle circle, double angleRadians)
        {
            m_plane = circle.Plane;
            m_radius = circle.Radius;
            m_angle = new Interval(0, angleRadians);
        }

        // Arc through three points (start, interior, end).
        public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint)
        {
            Point3d c;
            Vector3d n;
            if (!CircumCenter(startPoint, pointOnInterior, endPoint, out c, out n))
            {
                this = Unset;
                return;
            }
            Vector3d x = startPoint - c;
            m_plane = new Plane(c, x, Vector3d.CrossProduct(n, x));
            m_radius = x.Length;
            double am = AngleOf(m_plane, pointOnInterior), ae = AngleOf(m_plane, endPoint);
            if (am > ae)
            {
                // the interior point lies on the other way round: flip the plane so angles increase toward it
                m_plane = new Plane(c, x, -Vector3d.CrossProduct(n, x));
                ae = AngleOf(m_plane, endPoint);
            }
            m_angle = new Interval(0, ae);
        }

        // Arc starting at startPoint with the given start tangent, ending at endPoint.
        public Arc(Point3d pointA, Vector3d tangentA, Point3d pointB)
        {
            Vector3d chord = pointB - pointA;
            Vector3d t = tangentA;
            t.Unitize();
            Vector3d n = Vector3d.CrossProduct(t, chord);
            if (!n.Unitize())
            {
                this = Unset;
                return;
            }
            Vector3d toCenter = Vector3d.CrossProduct(n, t);
            // center = A + r*toCenter with |center - B| = r  ->  r = |chord|^2 / (2 chord.toCenter)
            double d = chord * toCenter;
            double r = chord.SquareLength / (2 * d);
            Point3d c = pointA + toCenter * r;
            Vector3d x = pointA - c;
            m_plane = new Plane(c, x, Vector3d.CrossProduct(n, x));
            m_radius = Math.Abs(r);
            m_angle = new Interval(0, AngleOf(m_plane, pointB));
        }

        internal static double AngleOf(Plane p, Point3d q)
        {
            double u, v;
            p.ClosestParameter(q, out u, out v);
            double a = Math.Atan2(v, u);
            if (a <= 1e-12)
            {
                a += 2 * Math.PI;
            }
            return a;
        }

        internal static bool CircumCenter(Point3d a, Point3d b, Point3d c, out Point3d center, out Vector3d normal)
        {
            Vector3d ab = b - a, ac = c - a;
            normal = Vector3d.CrossProduct(ab, ac);
            double n2 = normal.SquareLength;
            if (n2 < 1e-24 * Math.Max(1e-300, ab.SquareLength * ac.SquareLength))
            {
                center = Point3d.Unset;
                return false;
            }
            Vector3d v = (ac.SquareLength * Vector3d.CrossProduct(normal, ab) + ab.SquareLength * Vector3d.CrossProduct(ac, normal)) / (2 * n2);
            center = a + v;
            normal.Unitize();
            return true;
        }

        public Plane Plane { get { return m_plane; } set { m_plane = value; } }
        public double Radius { get { return m_radius; } set { m_radius = value; } }
        public Point3d Center { get { return m_plane.Origin; } set { m_plane.Origin = value; } }
        public double StartAngle { get { return m_angle.T0; } set { m_angle.T0 = value; } }
        public double EndAngle { get { return m_angle.T1; } set { m_angle.T1 = value; } }
        public Interval AngleDomain { get { return m_angle; } set { m_angle = value; } }
        public double Angle { get { return m_angle.Length; } set { m_angle.T1 = m_angle.T0 + value; } }
        public double Length { get { return Math.Abs(m_angle.Length * m_radius); } }
        public Point3d StartPoint { get { return PointAt(m_angle.T0); } }
        public Point3d MidPoint { get { return PointAt(m_angle.Mid); } }
        public Point3d EndPoint { get { return PointAt(m_angle.T1); } }

        public bool IsCircle
        {
            get { return Math.Abs(Math.Abs(m_angle.Length) - 2 * Math.PI) <= RhinoMath.ZeroTolerance; }
        }

        public bool IsValid
        {
            get { return m_plane.IsValid && RhinoMath.IsValidDouble(m_radius) && m_radius > 0 && m_angle.IsValid && m_angle.Length > 0 && m_angle.Length <= 2 * Math.PI + RhinoMath.ZeroTolerance; }
        }

        public static Arc Unset
        {
            get
            {
                Arc a = new Arc();
                a.m_plane = Plane.Unset;
                a.m_radius = RhinoMath.UnsetValue;
                a.m_angle = Interval.Unset;
                return a;
            }
        }

        // The arc's circle at angle t.
        public Point3d PointAt(double t)
        {
            return new Circle(m_plane, m_radius).PointAt(t);
        }

        public Vector3d TangentAt(double t)
        {
            return new Circle(m_plane, m_radius).TangentAt(t);
        }

        public double ClosestParameter(Point3d testPoint)
        {
            if (!IsValid)
            {
                return double.NaN;
            }
            double u, v;
            m_plane.ClosestParameter(testPoint, out u, out v);
            double a = (u == 0 && v == 0) ? m_angle.T0 : Math.Atan2(v, u);
            while (a < m_angle.T0) a += 2 * Math.PI;
            while (a > m_angle.T0 + 2 * Math.PI) a -= 2 * Math.PI;
            if (a <= m_angle.T1)
            {
                return a;
            }
            // outside the sweep: nearer end
            double d0 = PointAt(m_angle.T0).DistanceTo(testPoint), d1 = PointAt(m_angle.T1).DistanceTo(testPoint);
            return d0 <= d1 ? m_angle.T0 : m_angle.T1;
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            return PointAt(ClosestParameter(testPoint));
        }

        public bool Transform(Transform xform)
        {
            Point3d s = xform.Apply(StartPoint), m = xform.Apply(MidPoint), e = xform.Apply(EndPoint);
            if (IsCircle)
            {
                Circle c = new Circle(m_plane, m_radius);
                c.Transform(xform);
                m_plane = c.Plane;
                m_radius = c.Radius;
                return true;
            }
            Arc a = new Arc(s, m, e);
            if (!a.IsValid)
            {
                return false;
            }
            this = a;
            return true;
        }

        public bool Reverse()
        {
            m_angle = new Interval(-m_angle.T1, -m_angle.T0);
            m_plane.YAxis = -m_plane.YAxis;
            m_plane.ZAxis = -m_plane.ZAxis;
            return true;
        }

        // Exact rational quadratic representation, one span per quarter turn at most.
        public NurbsCurve ToNurbsCurve()
        {
            int spans = Math.Max(1, (int)Math.Ceiling(Math.Abs(Angle) / (Math.PI / 2) - 1e-9));
            double step = Angle / spans;
            double w = Math.Cos(step / 2);
            List<ControlPoint> cps = new List<ControlPoint>();
            List<double> knots = new List<double>();
            double a0 = m_angle.T0;
            cps.Add(new ControlPoint(PointAt(a0), 1.0));
            knots.Add(0);
            knots.Add(0);
            for (int i = 0; i < spans; i++)
            {
                double a1 = a0 + step;
                double am = a0 + step / 2;
                Point3d mid = m_plane.PointAt(m_radius / w * Math.Cos(am), m_radius / w * Math.Sin(am));
                cps.Add(new ControlPoint(mid, w));
                cps.Add(new ControlPoint(PointAt(a1), 1.0));
                double k = Length * (i + 1) / spans;
                knots.Add(k);
                knots.Add(k);
                a0 = a1;
            }
            return new NurbsCurve(2, true, cps, knots);
        }

        public override string ToString()
        {
            return "Arc " + Center + " r=" + Fmt.D(m_radius) + " " + m_angle;
        }
    }

    public struct Ellipse
    {
        public Ellipse(Plane plane, double radius1, double radius2)
        {
            Plane = plane;
            Radius1 = radius1;
            Radius2 = radius2;
        }

        public Plane Plane { get; set; }
        public double Radius1 { get; set; }
        public double Radius2 { get; set; }

        // The unit circle's rational curve stretched by the radii (an affine image stays exact).
        public NurbsCurve ToNurbsCurve()
        {
            NurbsCurve c = new Circle(Plane.WorldXY, 1.0).ToNurbsCurve();
            Transform t = Transform.Identity;
            t.M00 = Radius1;
            t.M11 = Radius2;
            c.Transform(Transform.PlaneToPlane(Plane.WorldXY, Plane) * t);
            return c;
        }
    }

    public struct Rectangle3d
    {
        Plane m_plane;
        Interval m_x, m_y;

        public Rectangle3d(Plane plane, Interval width, Interval height)
        {
            m_plane = plane;
            m_x = width;
            m_y = height;
        }

        public Plane Plane { get { return m_plane; } set { m_plane = value; } }

        public static Rectangle3d Unset
        {
            get { return new Rectangle3d(Plane.Unset, Interval.Unset, Interval.Unset); }
        }

        public bool IsValid
        {
            get { return m_plane.IsValid && m_x.IsValid && m_y.IsValid && m_x.Length != 0 && m_y.Length != 0; }
        }

        public Point3d Corner(int index)
        {
            switch (index)
            {
                case 0: return m_plane.PointAt(m_x.T0, m_y.T0);
                case 1: return m_plane.PointAt(m_x.T1, m_y.T0);
                case 2: return m_plane.PointAt(m_x.T1, m_y.T1);
                default: return m_plane.PointAt(m_x.T0, m_y.T1);
            }
        }

        // Rectangle from a closed four-sided polyline: plane through the first corner, x along the first side.
        public static Rectangle3d CreateFromPolyline(IEnumerable<Point3d> polyline, out double deviation, out double angleDeviation)
        {
            List<Point3d> pts = polyline.ToList();
            deviation = 0;
            angleDeviation = 0;
            if (pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) <= RhinoMath.ZeroTolerance)
            {
                pts.RemoveAt(pts.Count - 1);
            }
            if (pts.Count != 4)
            {
                return Unset;
            }
            Vector3d x = pts[1] - pts[0];
            Vector3d y = pts[3] - pts[0];
            if (x.Length == 0 || y.Length == 0)
            {
                return Unset;
            }
            Plane pl = new Plane(pts[0], x, y);
            Rectangle3d r = new Rectangle3d(pl, new Interval(0, x.Length), new Interval(0, (y * pl.YAxis)));
            for (int i = 0; i < 4; i++)
            {
                deviation = Math.Max(deviation, r.Corner(i).DistanceTo(pts[i]));
            }
            for (int i = 0; i < 4; i++)
            {
                Vector3d a = pts[(i + 1) % 4] - pts[i], b = pts[(i + 3) % 4] - pts[i];
                double ang = Vector3d.VectorAngle(a, b);
                if (ang != RhinoMath.UnsetValue)
                {
                    angleDeviation = Math.Max(angleDeviation, Math.Abs(ang - Math.PI / 2));
                }
            }
            return r;
        }
    }

    public class Polyline : Point3dList
    {
        public Polyline()
        {
        }

        public Polyline(int initialCapacity) : base(initialCapacity)
        {
        }

        public Polyline(IEnumerable<Point3d> collection) : base(collection)
        {
        }

        public bool IsClosed
        {
            get { return Count >= 4 && m_items[0] == m_items[Count - 1]; }
        }

        public bool IsClosedWithinTolerance(double tolerance)
        {
            return Count >= 4 && m_items[0].DistanceTo(m_items[Count - 1]) <= tolerance;
        }

        public int SegmentCount
        {
            get { return Math.Max(0, Count - 1); }
        }

        public double Length
        {
            get
            {
                double l = 0;
                for (int i = 1; i < Count; i++)
                {
                    l += m_items[i - 1].DistanceTo(m_items[i]);
                }
                return l;
            }
        }

        public Point3d PointAt(double t)
        {
            if (Count == 0)
            {
                return Point3d.Unset;
            }
            if (Count == 1)
            {
                return m_items[0];
            }
            int i = (int)Math.Floor(t);
            if (i < 0)
            {
                i = 0;
            }
            else if (i > Count - 2)
            {
                i = Count - 2;
            }
            return new Line(m_items[i], m_items[i + 1]).PointAt(t - i);
        }

        public double ClosestParameter(Point3d testPoint)
        {
            if (Count == 0)
            {
                return 0;
            }
            if (Count == 1)
            {
                return 0;
            }
            double best = double.MaxValue, bt = 0;
            for (int i = 0; i < Count - 1; i++)
            {
                Line l = new Line(m_items[i], m_items[i + 1]);
                double t = Math.Max(0, Math.Min(1, l.ClosestParameter(testPoint)));
                double d = l.PointAt(t).DistanceToSquared(testPoint);
                if (d < best)
                {
                    best = d;
                    bt = i + t;
                }
            }
            return bt;
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            return PointAt(ClosestParameter(testPoint));
        }

        // Removes vertices whose segment is shorter than the tolerance; returns the number removed.
        public int CollapseShortSegments(double tolerance)
        {
            int before = Count;
            if (Count < 3)
            {
                return 0;
            }
            bool closed = IsClosed;
            List<Point3d> pts = new List<Point3d> { m_items[0] };
            for (int i = 1; i < Count; i++)
            {
                if (pts[pts.Count - 1].DistanceTo(m_items[i]) > tolerance)
                {
                    pts.Add(m_items[i]);
                }
                else if (i == Count - 1 && pts.Count > 1)
                {
                    pts[pts.Count - 1] = m_items[i];
                }
            }
            if (closed && pts.Count > 1)
            {
                pts[pts.Count - 1] = pts[0];
            }
            m_items = pts;
            return before - Count;
        }

        public PolylineCurve ToPolylineCurve()
        {
            return new PolylineCurve(this);
        }

        public override string ToString()
        {
            return "Polyline " + Count + " points";
        }
    }
}
