/*
 * Small records for viewport display (arrows with start, end and color, and text at a point), plus
 * a conduit that draws a list of arrows. The conduit keeps the caller's list by reference, so
 * edits to it show on the next redraw. After document objects are drawn, with depth testing off,
 * it walks the list and skips null entries. For each arrow it draws either a dotted
 * start-to-finish line plus an arrow, or the arrow alone.
 */
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;
using Rhino.Display;


namespace ZenviNia.SolviFen
{
    internal class ggDisplayArrow
    {


        internal Point3d mStart;
        internal Point3d mFinish;
        internal System.Drawing.Color mColor;
        internal ggDisplayArrow(Point3d start, Point3d finish, System.Drawing.Color color)
        {
            mStart = start;
            mFinish = finish;
            mColor = color;
        }
    }

    internal class ggDisplayText
    {


        internal Point3d mPoint;
        internal string mText;

        internal ggDisplayText(string text, Point3d point)
        {
            mPoint = point;
            mText = text;
        }

    }

    internal class ggVectorConduit : Rhino.Display.DisplayConduit
    {
        internal List<ggDisplayArrow> mArrows = new List<ggDisplayArrow>();
        internal bool mDrawDotted = true;
        /// <summary>
        /// A null list is accepted here but makes drawing throw at mArrows.Count.
        /// </summary>
        internal ggVectorConduit(List<ggDisplayArrow> arrows, bool drawDotted) : base()
        {
            mArrows = arrows;
            mDrawDotted = drawDotted;
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            e.Display.EnableDepthTesting(false);
            e.Display.EnableDepthWriting(false);
            // Dotted mode shows the full start-to-finish span, so the real end point stays visible
            // next to the short arrow.
            if (mDrawDotted)
            {
                for (int i = 0; i < mArrows.Count; i++)
                {
                    ggDisplayArrow arr = mArrows[i];
                    if (arr != null)
                    {
                        e.Display.DrawDottedLine(arr.mStart, arr.mFinish, arr.mColor);
                        // The arrow is a fixed 0.75-unit line from mStart toward mFinish, whatever
                        // their distance: start (0,0,0) and finish (10,0,0) give an arrow ending
                        // at (0.75,0,0).
                        e.Display.DrawArrow(new Rhino.Geometry.Line(arr.mStart,(arr.mFinish - arr.mStart), 0.75), arr.mColor);

                    }
                }
                
            }
            else
            {
                for (int i = 0; i < mArrows.Count; i++)
                {
                    ggDisplayArrow arrow = mArrows[i];
                    if (arrow != null) e.Display.DrawArrow(new Rhino.Geometry.Line(arrow.mStart, (arrow.mFinish - arrow.mStart),0.75), arrow.mColor);

                }
            }
            // Depth state is turned back on so later drawing in the frame depth-tests normally.
            e.Display.EnableDepthTesting(true);
            e.Display.EnableDepthWriting(true);
        }
    }
}
