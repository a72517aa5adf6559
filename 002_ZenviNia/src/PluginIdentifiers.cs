/*
 * Holds the plugin's title, version and author strings and its Guid, all set only by their field
 * initializers here.
 */
using System;

internal class PluginIdentifiers
{
    internal static string PluginTitle = "Summary";
    internal static string PluginVersion = "Loading";
    internal static string PluginAuthor = "Code";
    public static System.Guid PluginGuid = new System.Guid("00b9a846-9bba-48f2-b787-e1eeb72047b7");
}
