/*
 * Runs once when Grasshopper loads the plugin. It registers the "ZenviNia" tab's icon and names,
 * sets SolviFen scales from the active Rhino document, and hooks Rhino document events to a
 * DocumentWatcher. The watcher calls SolviFen.setScales again whenever a document is opened or its
 * properties change. It also keeps a per-solution geometry cache and the runtime ID of the last
 * canvas document it handled.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using ZenviNia.Ifc;
using ZenviNia.Exchange;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using ZenviNia.SolviFen;
using Grasshopper;
namespace ZenviNia.GH
{
    public class ggGHAssemblyPriority : GH_AssemblyPriority
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private static ggGHAssemblyPriority _Instance;
        /// <summary>
        /// The constructor sets this, so it holds the most recently constructed priority object.
        /// </summary>
        public static ggGHAssemblyPriority Instance { get => _Instance; private set => _Instance = value; }
        /// <summary>
        /// Creating the watcher here also sets DocumentWatcher.instance, because its constructor
        /// assigns that static.
        /// </summary>
        internal DocumentWatcher documentWatcher = new DocumentWatcher();
        internal bool isReady = false;
        internal bool priorityLoadDone = false;
        public ggGHAssemblyPriority() => Instance = this;
        public override GH_LoadingInstruction PriorityLoad()
        {
            // The flag makes repeated calls return Proceed without subscribing the handlers below
            // a second time.
            if (priorityLoadDone) return GH_LoadingInstruction.Proceed;
            priorityLoadDone = true;
            try
            {
                Grasshopper.Kernel.GH_ComponentServer cs = Grasshopper.Instances.ComponentServer;
                cs.AddCategoryIcon("ZenviNia", Properties.Resources.Icon35);
                cs.AddCategoryShortName("ZenviNia", "GG");
                cs.AddCategorySymbolName("ZenviNia", 'G');
                // ActiveDoc can be null at load time; scales are then set by the EndOpenDocument
                // handler once a document opens.
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                if (doc != null) SolviFen.SolviFen.setScales(doc);
                // These are static Rhino events, so the handlers stay attached to this watcher for
                // the rest of the session.
                RhinoDoc.DocumentPropertiesChanged += new EventHandler<DocumentEventArgs>(documentWatcher.OnDocumentPropertiesChanged);
                RhinoDoc.EndOpenDocument += new EventHandler<DocumentOpenEventArgs>(documentWatcher.OnDocumentOpened);
                ZenviNia.BullAnt.BullAntUtil util = new ZenviNia.BullAnt.BullAntUtil();
                return GH_LoadingInstruction.Proceed;
            }
            catch (Exception e)
            {
                string str = "An unexpected error occurred. Message: " + e.Message + "\nStack Trace: " + e.StackTrace;
                MessageBox.Show(str);
                // Abort tells Grasshopper to stop loading this assembly after the error has been
                // shown.
                return GH_LoadingInstruction.Abort;
            }
        }        

    }
}
internal class DocumentWatcher
{
    /// <summary>
    /// Holds the most recently constructed watcher, which is set by the constructor.
    /// </summary>
    internal static DocumentWatcher instance;
    internal DocumentWatcher() => instance = this;
    internal IfcProduct.GeometryCache geometryCache = null;
    internal ulong lastDocumentId = 0;
    public void OnDocumentPropertiesChanged(object sender, DocumentEventArgs e) { ZenviNia.SolviFen.SolviFen.setScales(e.Document); }
    public void OnDocumentOpened(object sender, DocumentOpenEventArgs e) { ZenviNia.SolviFen.SolviFen.setScales(e.Document); }
    private bool mEditorIdleSubscribed = true;
    /// <summary>
    /// Each solution start discards the previous cache, so cached IFC geometry lasts for a single
    /// solution.
    /// </summary>
    public void OnSolutionStarted(object sender, GH_SolutionEventArgs e) { geometryCache = new IfcProduct.GeometryCache(); }
    public void OnDocumentAdded(GH_DocumentServer sender, GH_Document doc) { }
    public void OnDocumentRemoved(GH_DocumentServer sender, GH_Document doc) { }
    public void OnCanvasDocumentChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e) { HandleDocumentChange(e.NewDocument); }
    internal void HandleDocumentChange(GH_Document tmp)
    {
        if (tmp == null) return;
        string name = string.IsNullOrEmpty(tmp.FilePath) ? "" : System.IO.Path.GetFileName(tmp.FilePath);
        ulong currentRuntimeID = tmp.RuntimeID;
        // Reselecting the same document is a no-op; only a different RuntimeID updates
        // lastDocumentId.
        if (currentRuntimeID == lastDocumentId) return;
        lastDocumentId = currentRuntimeID;
    }
}
