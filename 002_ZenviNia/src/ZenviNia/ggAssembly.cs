/*
 * Holds static plugin-wide values: a name string, a version string computed on first access, and a
 * shared options reference that starts as null.
 */
using System;
namespace ZenviNia
{
    internal class ggAssembly
    {
        internal static string mName = "BullAnt";
        internal static string Version { get { 
                try
                {
                    if (string.IsNullOrEmpty(mVersion))
                    {
                        // The placeholder is stored first, so if reading the assembly version
                        // throws, it is returned and later calls do not retry.
                        mVersion = "0.0.0.0";
                        try
                        {
                            mVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception) { }
                return mVersion; } }
        private static string mVersion = "";
        internal static ZenviNia.ggStructDrawRhinoOptions mOptions = null;

    }
}
