// Stand-in for the CAD program's SDK: views, viewports and display conduits. There is no renderer, so nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Display
{
    public enum PointStyle
    {
        None = 0,
        Simple = 1,
        ControlPoint = 2,
        ActivePoint = 3,
        X = 4,
        Circle = 5,
        Square = 6,
        Triangle = 7
    }

    // A parallel top view: client X grows with world X, client Y shrinks with world Y.
    public class RhinoViewport
    {
        private Plane m_cplane = Plane.WorldXY;

        internal RhinoViewport(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public Size Size { get; set; } = new Size(1000, 800);
        public Point3d CameraTarget { get; set; } = Point3d.Origin;
        public double PixelsPerUnit { get; set; } = 10.0;

        internal static RhinoViewport Active()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            return doc == null ? new RhinoViewport("Top") : doc.Views.ActiveView.ActiveViewport;
        }

        /// <summary>
        /// Always World XY here; the CAD program returns the viewport's current construction plane.
        /// </summary>
        public Plane ConstructionPlane()
        {
            return m_cplane;
        }

        /// <summary>
        /// Z and the camera direction are unused: with the default 1000 by 800 size, origin target
        /// and 10 pixels a unit, (3,2,5) maps to (530,380); the CAD program projects through the
        /// viewport's real, possibly perspective, camera.
        /// </summary>
        public Point2d WorldToClient(Point3d worldPoint)
        {
            return new Point2d(Size.Width / 2.0 + (worldPoint.X - CameraTarget.X) * PixelsPerUnit, Size.Height / 2.0 - (worldPoint.Y - CameraTarget.Y) * PixelsPerUnit);
        }

        public bool GetWorldToScreenScale(Point3d pointInFrustum, out double pixelsPerUnit)
        {
            // Always succeeds with the fixed PixelsPerUnit; in the CAD program's perspective views
            // the scale depends on the point's depth.
            pixelsPerUnit = PixelsPerUnit;
            return true;
        }
    }

    public class RhinoView
    {
        internal RhinoView(string name)
        {
            ActiveViewport = new RhinoViewport(name);
        }

        public RhinoViewport ActiveViewport { get; }
    }

    public class DisplayMaterial
    {
        public DisplayMaterial(Color diffuse)
        {
            Diffuse = diffuse;
        }

        public Color Diffuse { get; set; } = Color.White;
    }

    // Takes the draw calls and draws nothing.
    public class DisplayPipeline
    {
        public DisplayPipeline(RhinoViewport viewport)
        {
            Viewport = viewport;
        }

        public RhinoViewport Viewport { get; }
        public bool SupportsShading => false;
        public bool ShadingRequired { get; set; }
        public bool DepthTesting { get; private set; } = true;
        public bool DepthWriting { get; private set; } = true;

        public void EnableDepthTesting(bool enable) => DepthTesting = enable;
        public void EnableDepthWriting(bool enable) => DepthWriting = enable;

        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified) { }
        public void DrawArrow(Line line, Color color) { }
        public void DrawBrepShaded(Brep brep, DisplayMaterial material) { }
        public void DrawBrepWires(Brep brep, Color color) { }
        public void DrawCurve(Curve curve, Color color) { }
        public void DrawDot(Point3d worldPosition, string text, Color dotColor, Color textColor) { }
        public void DrawDottedLine(Point3d from, Point3d to, Color color) { }
        public void DrawExtrusionWires(Extrusion extrusion, Color color) { }
        public void DrawLine(Point3d from, Point3d to, Color color) { }
        public void DrawLine(Point3d from, Point3d to, Color color, int thickness) { }
        public void DrawLine(Line line, Color color) { }
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { }
        public void DrawMeshVertices(Mesh mesh, Color color) { }
        public void DrawMeshWires(Mesh mesh, Color color) { }
        public void DrawPoint(Point3d point, PointStyle style, int radius, Color color) { }
        public void DrawPolygon(IEnumerable<Point3d> points, Color color, bool filled) { }
    }

    public class DrawEventArgs : EventArgs
    {
        internal DrawEventArgs(RhinoViewport viewport)
        {
            Viewport = viewport;
            Display = new DisplayPipeline(viewport);
        }

        public RhinoViewport Viewport { get; }
        public DisplayPipeline Display { get; }
    }

    public class CalculateBoundingBoxEventArgs : DrawEventArgs
    {
        private BoundingBox m_box = BoundingBox.Empty;

        internal CalculateBoundingBoxEventArgs(RhinoViewport viewport) : base(viewport)
        {
        }

        public BoundingBox BoundingBox => m_box;

        public void IncludeBoundingBox(BoundingBox box)
        {
            m_box.Union(box);
        }
    }

    public class DisplayConduit
    {
        private static readonly List<DisplayConduit> s_enabled = new List<DisplayConduit>();
        private bool m_enabled;

        public bool Enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                m_enabled = value;
                if (value)
                    s_enabled.Add(this);
                else
                    s_enabled.Remove(this);
            }
        }

        protected virtual void CalculateBoundingBox(CalculateBoundingBoxEventArgs e) { }
        protected virtual void PreDrawObjects(DrawEventArgs e) { }
        protected virtual void PostDrawObjects(DrawEventArgs e) { }
        protected virtual void DrawForeground(DrawEventArgs e) { }
        protected virtual void DrawOverlay(DrawEventArgs e) { }

        // One frame: every enabled conduit in the order a redraw calls them. As in the CAD program, an
        // exception in a conduit is reported and does not stop the redraw.
        internal static void RunConduits(RhinoView view)
        {
            // Each conduit runs all its stages before the next conduit starts; the CAD program
            // runs one stage across every enabled conduit before moving to the next stage.
            foreach (DisplayConduit conduit in s_enabled.ToList())
            {
                try
                {
                    conduit.CalculateBoundingBox(new CalculateBoundingBoxEventArgs(view.ActiveViewport));
                    DrawEventArgs e = new DrawEventArgs(view.ActiveViewport);
                    conduit.PreDrawObjects(e);
                    conduit.PostDrawObjects(e);
                    conduit.DrawForeground(e);
                    conduit.DrawOverlay(e);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Display conduit " + conduit.GetType().Name + " failed: " + ex.Message);
                }
            }
        }
    }
}
