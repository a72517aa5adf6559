// Stand-in for the CAD program's SDK: process information.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Rhino.Runtime
{
    public static class HostUtils
    {
        public static bool RunningOnOSX => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

        // Set by a host that embeds the CAD program in another process; the stand-in host is the CAD program.
        public static bool RunningAsRhinoInside { get; set; }

        public static bool OleAlertsEnabled { get; private set; } = true;

        public static void DisplayOleAlerts(bool display)
        {
            OleAlertsEnabled = display;
        }

        public static void GetCurrentProcessInfo(out string processName, out Version processVersion)
        {
            Assembly entry = Assembly.GetEntryAssembly();
            processName = entry != null ? entry.GetName().Name : Process.GetCurrentProcess().ProcessName;
            processVersion = entry != null ? entry.GetName().Version : RhinoApp.Version;
        }
    }
}
