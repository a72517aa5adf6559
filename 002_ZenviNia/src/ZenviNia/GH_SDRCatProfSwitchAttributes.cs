/*
 * Draws a catalogue-profile object on the Grasshopper canvas as two joined boxes: a label box
 * sized to the owner's nickname on the left, and a fixed-width box on the right that carries the
 * output grip and shows the profile's name. Layout sets only the overall bounds. PrepareForRender
 * builds the two capsules from those bounds only when they are missing, and ExpireLayout disposes
 * them so they are rebuilt. A left double-click clears the layout and asks the owner to solve
 * again, so the displayed name is refreshed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ZenviNia.Ifc;

namespace ZenviNia
{
    public class GH_SDRCatProfSwitchAttributes : GH_Attributes<GH_SDRCatalogueProfile>
    {
        /// <summary>
        /// Cached capsules, built lazily in PrepareForRender from Bounds and disposed in
        /// ExpireLayout; while they are null nothing stale can be drawn.
        /// </summary>
        protected GH_Capsule mObjectCapsule;
        protected GH_Capsule mSwithCapsule;

        /// <summary>
        /// Fixed width of the right-hand box; Layout adds it to the label width, and
        /// PrepareForRender takes it off again to split the bounds.
        /// </summary>
        const float kwidth = 180 ;

        public GH_SDRCatProfSwitchAttributes(GH_SDRCatalogueProfile owner) : base(owner)
        {
            PerformLayout();
        }
        
        public override void ExpireLayout()
        {
            // Disposing and nulling both capsules makes the next PrepareForRender rebuild them
            // from the new Bounds; otherwise they would keep their old size and position.
            if (mObjectCapsule is object)
            {
                mObjectCapsule.Dispose();
                mObjectCapsule = null;
            }
            if (mSwithCapsule is object)
            {
                mSwithCapsule.Dispose();
            }
            mSwithCapsule = null ;
            base.ExpireLayout();
        }

        protected override void Layout()
        {
            // The label part is the nickname width plus 10, but at least 20. A 50-pixel nickname
            // gives 60 + 180 = 240 wide; a 5-pixel one gives 20 + 180 = 200. Height is always 30.
            Size size = GH_FontServer.MeasureString(Owner.NickName, GH_FontServer.Standard);
            Bounds = new RectangleF(Pivot.X, Pivot.Y, Math.Max(20, size.Width + 10) + kwidth, 30);
        }

        protected override void PrepareForRender(GH_Canvas iCanvas)
        {
            if (mObjectCapsule is null)
            {
                RectangleF bounds = Bounds;
                // The left capsule takes all of Bounds except the trailing kwidth strip.
                bounds.Width -= kwidth;
                mObjectCapsule = GH_Capsule.CreateTextCapsule(bounds, bounds, GH_Palette.Hidden, Owner.NickName);
            }
            if (mSwithCapsule is null)
            {
                RectangleF bounds = Bounds;
                // The right capsule is the last kwidth units of Bounds, so the two capsules meet
                // edge to edge.
                bounds.X = bounds.Right - kwidth;
                bounds.Width = kwidth;
                mSwithCapsule = GH_Capsule.CreateCapsule(bounds, GH_Palette.Normal);
                // The grip is placed at the vertical position the base attributes compute for the
                // output grip, so wires attach where Grasshopper expects them.
                mSwithCapsule.AddOutputGrip(this.OutputGrip.Y);
            }
        }

        protected override void Render(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
        {
            // Drawing happens only on the Objects channel, and only when Bounds, grown by a
            // 10-unit margin, is in the viewport.
            bool objectsChannel = channel == GH_CanvasChannel.Objects;
            if (objectsChannel)
            {
                RectangleF bounds = this.Bounds;
                bool visible = canvas.Viewport.IsVisible(ref bounds, 10f);
                if (visible)
                {
                    this.mObjectCapsule.Render(canvas.Graphics, this.Selected, this.Owner.Locked, true);
                    this.mSwithCapsule.Render(canvas.Graphics, this.Selected, this.Owner.Locked, false);
                    // At zoom 0.4 or below the text would be too small to read, so only the
                    // capsules are drawn.
                    bool zoomedIn = canvas.Viewport.Zoom > 0.4;  
                    if (zoomedIn)
                    {
                        Rectangle r = this.mSwithCapsule.Box;
                        // The text is drawn only when the owner's profileDef holds an
                        // IfcProfileDef. It reads "NA" when ProfileName is null or empty, and
                        // otherwise shows the Name property, offset 4 and 3 units from the box
                        // corner.
                        IfcProfileDef prof = Owner.profileDef is null ? null : Owner.profileDef.Value as IfcProfileDef;
                        if(prof is object)
                            canvas.Graphics.DrawString(string.IsNullOrEmpty(prof.ProfileName) ? "NA" : prof.Name, GH_FontServer.Standard, Brushes.Black, r.X + 4, r.Y + 3);
                    }
                }
            }          
        }
        public override GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e)
        {
            return base.RespondToKeyUp(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // The cached capsules are dropped before the owner's solution is expired, so the
                // next redraw lays out against the recomputed profile.
                this.ExpireLayout();
                base.Owner.ExpireSolution(true);
                return GH_ObjectResponse.Handled;
            }
            return GH_ObjectResponse.Ignore;
        }

        /// <summary>
        /// With no input grip, wires cannot connect into this object.
        /// </summary>
        public override bool HasInputGrip
        {
            get
            {
                return false;
            }
        }

        public override bool TooltipEnabled
        {
            get
            {
                return false;
            }
        }
    }
}
