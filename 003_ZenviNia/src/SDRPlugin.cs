/*
 * Plug-in entry point that Rhino loads at startup: OnLoad creates a BullAntUtil bound to this
 * plug-in, and OnShutdown calls BullAntUtil.unload.
 */
using System;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Input;
using Rhino.Input.Custom;

using ZenviNia.BullAnt;
using Rhino.Render;
using Eto.Forms;
using Eto.Drawing;
using ZenviNia.DALRONEXRhino.Plugin;

namespace ZenviNia
{
    public class SDRhinoPlugIn : Rhino.PlugIns.PlugIn
    {
        public override PlugInLoadTime LoadTime { get { return PlugInLoadTime.AtStartup; } }
        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {           
            try
            {
                new BullAntUtil(this);
                return LoadReturnCode.Success;
            }
            catch (Exception ex)
            {
                // Any exception during setup is appended to the error message, and the load fails
                // with ErrorNoDialog, so Rhino shows no error dialog.
                errorMessage += "XXX Error in SDR init " + ex.Message;
            }
            return LoadReturnCode.ErrorNoDialog;
        }
        protected override void OnShutdown()
        {
            BullAntUtil.unload();
        }
    }
    internal class ggAssemblyInfo
    {
        /// <summary>
        /// A fixed version string that Version returns; mName reads AppInfo.ProductId on every
        /// access.
        /// </summary>
        internal static string mVersion = "26.9.18.8";
        internal static string Version => mVersion;
        internal static string mName => AppInfo.ProductId;
    }
}
