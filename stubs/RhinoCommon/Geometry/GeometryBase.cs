// Stand-in for the CAD program's SDK: CommonObject and GeometryBase (the base of every geometry class), Point, TextDot, SpaceMorph.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract class CommonObject : IDisposable
    {
        /// <summary>
        /// IsValid is always true in this stub unless a subclass overrides it, unlike RhinoCommon,
        /// which checks the underlying object.
        /// </summary>
        public virtual bool IsValid
        {
            get { return true; }
        }

        public bool Disposed { get; private set; }

        /// <summary>
        /// Dispose here only sets Disposed, while RhinoCommon also releases the native object
        /// behind the instance.
        /// </summary>
        public void Dispose()
        {
            Disposed = true;
        }
    }

    public abstract class GeometryBase : CommonObject
    {
        public abstract bool Transform(Transform xform);

        public abstract BoundingBox GetBoundingBox(bool accurate);

        public abstract GeometryBase Duplicate();

        public virtual BoundingBox GetBoundingBox(Transform xform)
        {
            GeometryBase g = Duplicate();
            g.Transform(xform);
            return g.GetBoundingBox(true);
        }

        // Box of the geometry in the plane's own coordinates.
        public virtual BoundingBox GetBoundingBox(Plane plane)
        {
            return GetBoundingBox(Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, plane));
        }

        public BoundingBox GetBoundingBox(Plane plane, out Box worldBox)
        {
            BoundingBox b = GetBoundingBox(plane);
            worldBox = b.IsValid ? new Box(plane, b) : Box.Empty;
            return b;
        }

        public bool Translate(Vector3d translationVector)
        {
            return Transform(Rhino.Geometry.Transform.Translation(translationVector));
        }

        public bool Scale(double scaleFactor)
        {
            return Transform(Rhino.Geometry.Transform.Scale(Point3d.Origin, scaleFactor));
        }
    }

    public class Point : GeometryBase
    {
        public Point(Point3d location)
        {
            Location = location;
        }

        public Point3d Location { get; set; }

        public override bool IsValid
        {
            get { return Location.IsValid; }
        }

        public override bool Transform(Transform xform)
        {
            Location = xform.Apply(Location);
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return new BoundingBox(Location, Location);
        }

        public override GeometryBase Duplicate()
        {
            return new Point(Location);
        }

        public override string ToString()
        {
            return Location.ToString();
        }
    }

    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location)
        {
            Text = text;
            Point = location;
        }

        public string Text { get; set; }
        public Point3d Point { get; set; }
        public int FontHeight { get; set; } = 14;

        public override bool Transform(Transform xform)
        {
            Point = xform.Apply(Point);
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return new BoundingBox(Point, Point);
        }

        public override GeometryBase Duplicate()
        {
            return new TextDot(Text, Point) { FontHeight = FontHeight };
        }
    }

    public abstract class SpaceMorph
    {
        public abstract Point3d MorphPoint(Point3d point);

        // Curves and points are morphed point by point (curves through a fine polyline).
        public bool Morph(GeometryBase geometry)
        {
            // Only points, polyline curves and NURBS curves are handled, the NURBS case by moving
            // control points alone; any other geometry, TextDot included, is left as it is and
            // gives false, whereas RhinoCommon's Morph also deforms meshes, surfaces and breps.
            Point p = geometry as Point;
            if (p != null)
            {
                p.Location = MorphPoint(p.Location);
                return true;
            }
            Curve c = geometry as Curve;
            PolylineCurve pc = c as PolylineCurve;
            if (pc != null)
            {
                for (int i = 0; i < pc.PointCount; i++)
                {
                    pc.SetPoint(i, MorphPoint(pc.Point(i)));
                }
                return true;
            }
            NurbsCurve nc = c as NurbsCurve;
            if (nc != null)
            {
                for (int i = 0; i < nc.Points.Count; i++)
                {
                    ControlPoint cp = nc.Points[i];
                    nc.Points[i] = new ControlPoint(MorphPoint(cp.Location), cp.Weight);
                }
                return true;
            }
            return false;
        }
    }
}
