using System;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Commands;

/// <summary>
/// After a point object is replaced, applies the same move to its symmetric partner points about
/// the mark plane, except during Move or Copy.
/// </summary>
class PointReplaceWatcher
{
    Plane m_MarkPlane;
    public void SetPlane(Plane p)
    {
        m_MarkPlane = p;
    }
    bool mMoveCommand = false;
    bool mMoveEnabled = true;
    /// <summary>
    /// Starts disabled; SetEnabled(true) or a completed replacement event turns it on.
    /// </summary>
    public PointReplaceWatcher() { SetEnabled(false); }
    internal void SubscribeEvents()
    {
        Rhino.Commands.Command.EndCommand += new System.EventHandler<Rhino.Commands.CommandEventArgs>(OnEndCommand);
        Rhino.Commands.Command.BeginCommand += new System.EventHandler<Rhino.Commands.CommandEventArgs>(OnBeginCommand);
        Rhino.RhinoDoc.ReplaceRhinoObject += new EventHandler<RhinoReplaceObjectEventArgs>(OnReplaceObject);
    }

    private void OnReplaceObject(object sender, RhinoReplaceObjectEventArgs e)
    {
        if (mMoveCommand || !mMoveEnabled)
            return;
        // Disabled while symmetrizing so that the replacements it makes itself do not re-enter
        // this handler; re-enabled afterwards, even on failure, because the exception is
        // swallowed.
        SetEnabled(false);
        try
        {
            Point opt = e.OldRhinoObject.Geometry as Point;
            Point npt = e.NewRhinoObject.Geometry as Point;
            RhinoDoc rdoc = e.Document;
            // The coincidence tolerance is scaled into document units by mScaleToCAD.
            if (opt != null && e != null)
                PointCloudTools.SymmetrizePointObjects(e.OldRhinoObject, rdoc, opt.Location, npt.Location, DrawOptionsHolder.Instance.DrawOptions.dcoincPointTol * ZenviNia.SolviFen.SolviFen.mScaleToCAD, m_MarkPlane);
        }
        catch (Exception) { }
        SetEnabled(true);
    }

    internal void SetEnabled(bool b)
    {
        mMoveEnabled = b;
    }
    private void OnBeginCommand(object sender, Rhino.Commands.CommandEventArgs e)
    {
        string name = e.CommandEnglishName;
        // Matching is case-insensitive and uses the English command name with its leading
        // underscore.
        if (string.Compare(name, "_move", true) == 0)
            mMoveCommand = true;
        if (string.Compare(name, "_copy", true) == 0)
            mMoveCommand = true;
    }
    private void OnEndCommand(object sender, Rhino.Commands.CommandEventArgs e)
    {
        // Every command that ends clears the flag, not just Move or Copy.
        mMoveCommand = false;
    }

}
