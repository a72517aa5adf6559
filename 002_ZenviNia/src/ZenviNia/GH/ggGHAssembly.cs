/*
 * Sets up the plugin when Grasshopper priority-loads the assembly. It registers a category icon,
 * short name and symbol, applies SolviFen scales to the active Rhino document if there is one, and
 * subscribes the shared event handler to Rhino document events. The isLoaded flag limits setup to
 * the first call. An exception shows a message box and aborts loading.
 */
using Grasshopper.Kernel;
using ZenviNia.SolviFen;
namespace ZenviNia.GH
{
    public class ggGHAssembly : Grasshopper.Kernel.GH_AssemblyPriority
    {
        public static ggGHAssembly Instance { get; private set; }
        internal ggGHEventHandler mEventHandler = new ggGHEventHandler();
        internal bool mInsideRevit = false;
        internal bool isLoaded = false;
        public ggGHAssembly()
        {
            // Instance always refers to the most recently constructed object.
            Instance = this;
        }

        public override GH_LoadingInstruction PriorityLoad()
        {
            if (!isLoaded)
            {
                // This is set before the try block, so a later call after a failed attempt skips
                // setup and returns Proceed.
                isLoaded = true;
                try
                {
                    Grasshopper.Kernel.GH_ComponentServer server = Grasshopper.Instances.ComponentServer;
                    server.AddCategoryIcon("MelmeBex", Properties.Resources.SSIAnt);
                    server.AddCategoryShortName("MelmeBex", "GG");
                    server.AddCategorySymbolName("MelmeBex", 'G');
                    Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
                    // With no open document, scale setup is skipped here.
                    if (doc != null)
                        SolviFen.SolviFen.setScales(doc);
                    Rhino.RhinoDoc.DocumentPropertiesChanged += mEventHandler.RhinoDocPropChange;
                    Rhino.RhinoDoc.EndOpenDocument += mEventHandler.RhinoDocOpenEnd;
                    // The object is created only for its constructor's side effects and is then
                    // discarded.
                    BullAnt.BullAntUtil _ = new BullAnt.BullAntUtil();
                    return GH_LoadingInstruction.Proceed;
                }
                catch (System.Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Error in establishing BullAnt, please contact Alex.  " + e.Message + " " + e.StackTrace);
                    return GH_LoadingInstruction.Abort;
                }
            }
            else return GH_LoadingInstruction.Proceed;
        }
    }
}
