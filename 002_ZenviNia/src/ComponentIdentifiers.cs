/*
 * Holds static identifiers for one component: a fixed Guid, two names that both get the same
 * relative design folder path, and three labels looked up in StringTable when the static
 * constructor runs.
 */
using System;

internal static class ComponentIdentifiers
{
    internal static Guid ComponentGuid;
    internal static string PrimaryName, SecondaryName;
    internal static string DefaultLabel, AlternateLabel, FallbackLabel;
    // The category that ggGHAssemblyPriority registers, and the subcategory paired with it elsewhere.
    internal static string Category = "ZenviNia";
    /// <summary>
    /// SubCategory reads AlternateLabel on each access, so it follows any later change to that
    /// field.
    /// </summary>
    internal static string SubCategory => AlternateLabel;
    static ComponentIdentifiers()
    {
        ComponentGuid = new Guid("67aadf92-95db-4310-9dde-bc6bcdb46072");
        string strDESIGN = "Data\\design\\";
        PrimaryName = strDESIGN;
        SecondaryName = strDESIGN;
        // DefaultLabel and FallbackLabel use the same StringTable key, so they start out equal.
        DefaultLabel = StringTable.nqc(39686);
        AlternateLabel = StringTable.nqc(39696);
        FallbackLabel = StringTable.nqc(39686);
    }
}
