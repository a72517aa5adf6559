/*
 * Holds fixed identifiers for the plug-in: a GUID and several settings and resource key strings,
 * all assigned once in the static constructor before the class is first used.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;

namespace ZenviNia
{
    public static class BullAntPlgn
    {
        internal static Guid PlugInId;
        internal static string SettingsKeyName;
        internal static string SettingsKeyAlias;
        internal static string ResourceKeyName;
        internal static string ResourceKeyAlias;
        internal static string ResourceKeySecondary;
        static BullAntPlgn()
        {
            PlugInId = new Guid("605fd9ce-0c7b-44db-b18b-5d5f3e5e2b1b");
            // SettingsKeyName and SettingsKeyAlias end up with identical text, as do
            // ResourceKeyName and ResourceKeySecondary, so either member of each pair reads the
            // same value.
            string r = "Structure.ggReplacementAnalysisCases";
            SettingsKeyName = r;
            SettingsKeyAlias = "Structure.ggReplacementAnalysisCases";
            ResourceKeyName = "ggCanCreateNacsStr2";
            ResourceKeyAlias = "ggCriteria";
            ResourceKeySecondary = "ggCanCreateNacsStr2";
        }

    }
}
