/*
 * Routes Rhino and Grasshopper events to plugin code and holds the component category names and an
 * icon bitmap. A Rhino document property change and the end of a document open both pass the
 * affected document to SolviFen.setScales. A canvas document switch is forwarded to
 * DocumentChangedHandler, which tracks the active Grasshopper document by its runtime ID.
 */
using System;

using System.Windows.Forms;
using System.ServiceModel;
using System.Drawing;
using System.IO;

using GH_IO.Serialization;

using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters.Hints;

using ZenviNia.Ifc;
using ZenviNia.Structure;
using ZenviNia.GH.BullAnt;
using ZenviNia.SolviFen;

using Rhino; 
using Rhino.Geometry;
using Rhino.FileIO;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry.Intersect;
using Rhino.Runtime;


namespace ZenviNia.GH
{
    internal class ggGHEventHandler
    {
        internal static ggGHEventHandler Instance;
        /// <summary>
        /// Each construction overwrites the static Instance, so it refers to the most recently
        /// created handler.
        /// </summary>
        internal ggGHEventHandler() { Instance = this; }
        public void RhinoDocPropChange(object sender, DocumentEventArgs e) { SolviFen.SolviFen.setScales(e.Document); }
        public void RhinoDocOpenEnd(object sender, DocumentOpenEventArgs e) { SolviFen.SolviFen.setScales(e.Document); }
        public void OnSolutionEnd(object sender, GH_SolutionEventArgs e)
        {
        }
        public void OnDocumentAdded(GH_DocumentServer sender, GH_Document doc)
        {   }
        public void OnDocumentRemoved(GH_DocumentServer sender, GH_Document doc) { }
        public void OnDocumentChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e)
        { DocumentChangedHandler(e.NewDocument); }
        /// <summary>
        /// Runtime ID of the last non-null Grasshopper document seen; it is 0 until the first one
        /// arrives.
        /// </summary>
        internal ulong mActiveId = 0;
        /// <summary>
        /// A null document leaves mActiveId unchanged. If the new document's RuntimeID equals the
        /// stored one, the method returns early; otherwise the new ID is stored.
        /// </summary>
        internal void DocumentChangedHandler(GH_Document newDocument)
        {
            if (newDocument != null)
            {   string newFileName = string.IsNullOrEmpty(newDocument.FilePath) ? "" : Path.GetFileName(newDocument.FilePath);
                ulong id = newDocument.RuntimeID;
                if (id == mActiveId)
                    return;
                mActiveId = id;
            }
        }
        bool mInitDocChangedRequired = true;
    }
    internal class ggGH
    {
        internal static String mGHCat = "ZenviNia";
        internal static String mGHSubCat = "BullAnt";
        internal static System.Drawing.Bitmap mTribLoad = ZenviNia.Properties.Resources.TributoryLoad;
    }
}
