/*
 * Static fields hold three key strings and the plug-in GUID, each read from StringTable once, on
 * first use of the class.
 */
using System;

internal class PlugInConstants
{
    internal static string PrimaryKey;
    internal static string SecondaryKey;
    internal static string TertiaryKey;
    public static Guid PlugInGuid;

    public PlugInConstants()
    {
    }

    static PlugInConstants()
    {
        PrimaryKey = StringTable.Get(12090);
        SecondaryKey = StringTable.Get(12056);
        TertiaryKey = StringTable.Get(12100);
        PlugInGuid = new Guid(StringTable.Get(12266));
    }
}
