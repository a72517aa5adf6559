using System;
using System.IO;
using System.Reflection;

/// <summary>
/// The product's name and version, read from this assembly.
/// </summary>
internal static class AppInfo
{
    internal static string ProductId => typeof(AppInfo).Assembly.GetName().Name;
    internal static string ProductVersion => typeof(AppInfo).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
}

namespace ZenviNia
{
    /// <summary>
    /// When this assembly was built: the time its file was written.
    /// </summary>
    internal static class Timestamp
    {
        internal static DateTime BuildAt => File.GetLastWriteTimeUtc(typeof(Timestamp).Assembly.Location);
    }
}
