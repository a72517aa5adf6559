using System;
using Rhino;
using Rhino.DocObjects;
using Rhino.Commands;

/// <summary>
/// Calls SolviFen.setScales again when a document is opened or its properties change, so that scale
/// factors follow the document units.
/// </summary>
class DocumentScaleWatcher
{
    System.Collections.Generic.List <Guid> mLastMTR = new System.Collections.Generic.List<Guid>();
    public DocumentScaleWatcher(){}
    /// <summary>
    /// These are static events, so each call adds another handler; call it only once.
    /// </summary>
    internal void SubscribeDocumentEvents()
    {
        Rhino.RhinoDoc.DocumentPropertiesChanged += new EventHandler<DocumentEventArgs>(onDocumentPropertiesChanged);
        Rhino.RhinoDoc.EndOpenDocument += new EventHandler<DocumentOpenEventArgs>(onEndOpenDoc);
    }

    private void onEndOpenDoc(object sender, DocumentOpenEventArgs e)
    {
        ZenviNia.SolviFen.SolviFen.setScales(e.Document);
    }
    private void onDocumentPropertiesChanged(object sender, DocumentEventArgs e)
    {
        ZenviNia.SolviFen.SolviFen.setScales(e.Document);
    }
}
