using System;

/// <summary>
/// The values come from the string resource table through LookupString, once, in the static
/// constructor.
/// </summary>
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
        PrimaryKey = StringResourceDecoder.LookupString(12090);
        SecondaryKey = StringResourceDecoder.LookupString(12056);
        TertiaryKey = StringResourceDecoder.LookupString(12100);
        // Any lookup that is not a valid GUID string throws here, so the type fails to initialise.
        PlugInGuid = new Guid(StringResourceDecoder.LookupString(12266));
    }
}
