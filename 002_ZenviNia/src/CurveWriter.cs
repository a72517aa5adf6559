// Project code: preview of proposed point moves with a yes/no confirmation (used by PointCloudTools).
using System.Collections.Generic;
using System.Drawing;
using Rhino;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

/// <summary>
/// A proposed move from one point to another, drawn as a coloured arrow (a ColoredSegment).
/// </summary>
internal class PointConnection : ColoredSegment
{
    internal PointConnection(Point3d from, Point3d to, Color colour) : base(from, to, colour) { }
}

internal static class CurveWriter
{
    /// <summary>
    /// Shows the moves as dotted arrows and asks whether to apply them. Enter accepts with the
    /// current Accept value (Yes by default); Escape or Accept=No declines. The preview is removed
    /// either way.
    /// </summary>
    internal static bool PreviewAndConfirm(RhinoDoc doc, List<PointConnection> lines)
    {
        ArrowConduit conduit = new ArrowConduit(new List<ColoredSegment>(lines), true);
        conduit.Enabled = true;
        doc.Views.Redraw();
        OptionToggle accept = new OptionToggle(true, "No", "Yes");
        GetOption go = new GetOption();
        go.SetCommandPrompt("Apply the " + lines.Count + " moves shown");
        go.AddOptionToggle("Accept", ref accept);
        go.AcceptNothing(true);
        GetResult result = go.Get();
        while (result == GetResult.Option)
            result = go.Get();
        conduit.Enabled = false;
        doc.Views.Redraw();
        return result == GetResult.Nothing && accept.CurrentValue;
    }
}
