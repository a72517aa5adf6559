// Stand-in for the add-on's canvas, object attributes, capsules, fonts and preview arguments (no editor window here).
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.GUI
{
    public class GH_CanvasMouseEvent : EventArgs
    {
        /// <summary>
        /// Nothing in the stub ever sets this property, so it always reads MouseButtons.None. In
        /// the add-on, the event reports the button that was actually pressed.
        /// </summary>
        public MouseButtons Button { get; }
    }
}

namespace Grasshopper.GUI.Canvas
{
    public enum GH_ObjectResponse
    {
        Ignore = 0,
        Capture = 1,
        Release = 2,
        Handled = 3,
    }

    public enum GH_Palette
    {
        Normal = 0,
        Hidden = 1,
        Locked = 2,
        Warning = 3,
        Error = 4,
        Black = 5,
        White = 6,
        Grey = 7,
        Transparent = 8,
    }

    public enum GH_CanvasChannel
    {
        Groups = 10,
        Wires = 20,
        Objects = 30,
        Overlay = 40,
    }

    public class GH_Viewport
    {
        public float Zoom { get; set; } = 1f;
        /// <summary>
        /// The stub uses a fixed square two million units wide, centred on the origin, and nothing
        /// ever changes it, so IsVisible treats almost any rectangle as on screen. In the add-on,
        /// the visible region follows the canvas as it is panned and zoomed.
        /// </summary>
        public RectangleF VisibleRegion { get; set; } = new RectangleF(-1e6f, -1e6f, 2e6f, 2e6f);

        public bool IsVisible(ref RectangleF rec, float padding)
        {
            RectangleF padded = RectangleF.Inflate(rec, padding, padding);
            return padded.IntersectsWith(VisibleRegion);
        }
    }

    public class GH_Canvas
    {
        public Graphics Graphics { get; set; }
        public GH_Viewport Viewport { get; } = new GH_Viewport();
    }

    public class GH_CanvasDocumentChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Nothing in the stub ever sets this property, so it always reads null. In the add-on, the
        /// event carries the document the canvas has switched to.
        /// </summary>
        public Kernel.GH_Document NewDocument { get; }
    }

    /// A rectangle with optional text and grips; Render paints it into the given graphics.
    public class GH_Capsule : IDisposable
    {
        private readonly RectangleF m_box;
        private readonly RectangleF m_textBox;
        private readonly string m_text;

        private GH_Capsule(RectangleF box, RectangleF textBox, GH_Palette palette, string text)
        {
            m_box = box;
            m_textBox = textBox;
            Palette = palette;
            m_text = text;
        }

        public GH_Palette Palette { get; }
        public Rectangle Box => Rectangle.Round(m_box);
        public float OutputGrip { get; private set; } = float.NaN;

        public static GH_Capsule CreateCapsule(RectangleF box, GH_Palette palette) => new GH_Capsule(box, box, palette, null);

        public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textbox, GH_Palette palette, string text) => new GH_Capsule(box, textbox, palette, text);

        public void AddOutputGrip(float y) => OutputGrip = y;

        /// <summary>
        /// The stub paints a plain rectangle in a few fixed colours. The add-on draws a rounded
        /// capsule whose colours come from the palette.
        /// </summary>
        public void Render(Graphics graphics, bool selected, bool locked, bool hidden)
        {
            if (graphics == null || Palette == GH_Palette.Transparent)
                return;
            Color fill = locked ? Color.Gainsboro : hidden ? Color.LightGray : Palette == GH_Palette.Black ? Color.Black : Color.Silver;
            using (var brush = new SolidBrush(fill))
                graphics.FillRectangle(brush, m_box);
            using (var pen = new Pen(selected ? Color.Green : Color.Black))
                graphics.DrawRectangle(pen, Box);
            if (!string.IsNullOrEmpty(m_text))
                graphics.DrawString(m_text, Kernel.GH_FontServer.Standard, Palette == GH_Palette.Black ? Brushes.White : Brushes.Black, m_textBox.Location);
        }

        public void Dispose()
        {
        }
    }
}

namespace Grasshopper.Kernel
{
    public static class GH_FontServer
    {
        private static Font s_standard;

        public static Font Standard => s_standard ?? (s_standard = new Font(FontFamily.GenericSansSerif, 8f));

        public static Size MeasureString(string text, Font font)
        {
            using (var bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                SizeF size = g.MeasureString(text ?? "", font);
                return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
            }
        }
    }

    public interface IGH_Attributes
    {
        IGH_DocumentObject DocObject { get; }
        RectangleF Bounds { get; set; }
        PointF Pivot { get; set; }
        bool Selected { get; set; }
        void ExpireLayout();
        void PerformLayout();
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
    }

    public abstract class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
    {
        protected GH_Attributes(T owner)
        {
            Owner = owner;
        }

        public T Owner { get; }
        public IGH_DocumentObject DocObject => Owner;
        public RectangleF Bounds { get; set; }
        public PointF Pivot { get; set; }
        public bool Selected { get; set; }
        public virtual bool HasInputGrip => true;
        public virtual bool TooltipEnabled => true;
        public PointF OutputGrip => new PointF(Bounds.Right, Bounds.Top + Bounds.Height / 2);

        public virtual void ExpireLayout()
        {
        }

        public void PerformLayout() => Layout();

        /// Sizes the object to its nickname.
        protected virtual void Layout()
        {
            Size size = GH_FontServer.MeasureString(Owner.NickName, GH_FontServer.Standard);
            Bounds = new RectangleF(Pivot.X, Pivot.Y, size.Width + 10, Math.Max(20, size.Height + 6));
        }

        protected virtual void PrepareForRender(GH_Canvas canvas)
        {
        }

        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects || graphics == null)
                return;
            using (GH_Capsule capsule = GH_Capsule.CreateTextCapsule(Bounds, Bounds, GH_Palette.Normal, Owner.NickName))
                capsule.Render(graphics, Selected, false, false);
        }

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel)
        {
            PrepareForRender(canvas);
            Render(canvas, canvas.Graphics, channel);
        }

        public virtual GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e) => GH_ObjectResponse.Ignore;

        public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }

    public class GH_PreviewArgs
    {
        public GH_PreviewArgs(DisplayPipeline pipeline)
        {
            Pipeline = pipeline;
        }

        public DisplayPipeline Pipeline { get; }
    }

    public class GH_PreviewWireArgs : GH_PreviewArgs
    {
        public GH_PreviewWireArgs(DisplayPipeline pipeline, Color color, int thickness) : base(pipeline)
        {
            Color = color;
            Thickness = thickness;
        }

        public Color Color { get; }
        public int Thickness { get; }
    }

    public class GH_PreviewMeshArgs : GH_PreviewArgs
    {
        public GH_PreviewMeshArgs(DisplayPipeline pipeline, DisplayMaterial material, MeshingParameters meshingParameters) : base(pipeline)
        {
            Material = material;
            MeshingParameters = meshingParameters;
        }

        public DisplayMaterial Material { get; }
        public MeshingParameters MeshingParameters { get; }
    }
}

namespace Grasshopper.Kernel.Attributes
{
    public class GH_ObjectAttributes : GH_Attributes<IGH_DocumentObject>
    {
        public GH_ObjectAttributes(IGH_DocumentObject owner) : base(owner)
        {
        }
    }
}
