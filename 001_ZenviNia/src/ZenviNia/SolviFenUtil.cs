/*
 * Central helper for the plug-in. The constructor records itself as the shared Instance, finds the
 * PlugIn whose Settings back the typed GetSetting/SetSetting pairs, and creates a License. Other
 * methods save application settings on unload, map license validity to a status code, and hand off
 * support and license requests. Each GetSetting returns the stored value, or stores the default
 * and returns it, so a key exists after its first read.
 */
using System;
using System.Diagnostics;

using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;

namespace ZenviNia
{
    public class SolviFenUtil
    {
        /// <summary>
        /// Reassigned by every construction, so it points at the most recently created instance.
        /// </summary>
        public static SolviFenUtil Instance { get; private set; }

        internal ZenviNia.Structure.StructureAnalysisModel structureModel = new ZenviNia.Structure.StructureAnalysisModel();
        private PlugIn mPlugIn = null;

        /// <summary>
        /// A null rcPlugin makes the constructor look the plug-in up by PlugInConstants.PlugInGuid.
        /// The as-cast leaves mPlugIn null if that object is not a PlugIn, and every settings
        /// method then falls back to defaults.
        /// </summary>
        public SolviFenUtil(PlugIn rcPlugin)
        {
            Instance = this;
            if (rcPlugin != null)
                mPlugIn = rcPlugin;
            else
                mPlugIn = RhinoApp.GetPlugInObject(PlugInConstants.PlugInGuid) as PlugIn;
            // The License object is not stored; only the effects of its constructor remain.
            new License();
        }

        public bool IsRunningOnOSX()
        {
            return Rhino.Runtime.HostUtils.RunningOnOSX;
        }

        public void SaveAppSettings()
        {
            // Any failure while saving is caught and printed with its message and stack trace, so
            // unload still proceeds.
            try
            {
                string path = AppContext.DrawOptionsHolder.StructureSettings.SaveAppSettingsFile(LicenseConstants.ApplicationName);
                valleBex.printMessage(StringResourceDecoder.LookupString(11430) + path);
            }
            catch (Exception ex)
            {
                valleBex.printMessage(StringResourceDecoder.LookupString(11443) + ex.Message + StringResourceDecoder.LookupString(11406) + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns true whether or not saving succeeded, because SaveAppSettings catches its own
        /// exceptions.
        /// </summary>
        public bool unload()
        {
            SaveAppSettings();
            return true;
        }

        /// <summary>
        /// Callers get 0 for a valid license and 3 for anything else; no other codes are produced.
        /// </summary>
        public int updateLicense()
        {
            return License.Current.IsValid() ? 0 : 3;
        }

        public Result requestSupport()
        {
            string exeVersion = RhinoApp.ExeVersion.ToString();
            string serviceRelease = RhinoApp.ExeServiceRelease.ToString();
            string buildDate = RhinoApp.BuildDate.ToString(StringResourceDecoder.LookupString(11396));
            string version = RhinoApp.Version.ToString();
            string rhinoDetails = string.Format(StringResourceDecoder.LookupString(11503), exeVersion, serviceRelease, version, buildDate);

            // The body is assembled from looked-up fragments around the application name, its
            // version and the Rhino details built above.
            string body = "";
            body += StringResourceDecoder.LookupString(11465);
            body += StringResourceDecoder.LookupString(9010) + LicenseConstants.ApplicationName + LicenseConstants.VersionNumber.ToString() + StringResourceDecoder.LookupString(9060);
            body += StringResourceDecoder.LookupString(9078) + rhinoDetails + StringResourceDecoder.LookupString(9053);
            body += StringResourceDecoder.LookupString(9126);
            body += StringResourceDecoder.LookupString(9214);

            Process process = new Process();
            string target = StringResourceDecoder.LookupString(8746);
            target += StringResourceDecoder.LookupString(8830) + body;
            // The looked-up prefix joined with the body is started as a process, so what opens
            // depends entirely on those strings. Start throws if it cannot start, so Success is
            // returned only after a start succeeds.
            process.StartInfo.FileName = target;
            process.Start();
            return Result.Success;
        }

        public Result requestLicense()
        {
            License.RequestLicense();
            return Result.Success;
        }

        public string GetSetting(string key, string defaultValue)
        {
            PersistentSettings settings = null;
            if (mPlugIn != null)
                settings = mPlugIn.Settings;
            if (settings != null)
            {
                string value;
                // A missing key gets the default written back, so later reads return it even if a
                // caller passes a different default. With no plug-in or settings object, nothing
                // is stored and the default is returned every time.
                if (settings.TryGetString(key, out value))
                    return value;
                settings.SetString(key, defaultValue);
            }
            return defaultValue;
        }

        public void SetSetting(string key, string value)
        {
            PersistentSettings settings = null;
            if (mPlugIn != null)
                settings = mPlugIn.Settings;
            // Writes are dropped silently when there is no plug-in or settings object.
            if (settings == null)
                return;
            settings.SetString(key, value);
        }

        public double GetSetting(string key, double defaultValue)
        {
            PersistentSettings settings = null;
            if (mPlugIn != null)
                settings = mPlugIn.Settings;
            if (settings != null)
            {
                double value;
                if (settings.TryGetDouble(key, out value))
                    return value;
                settings.SetDouble(key, defaultValue);
            }
            return defaultValue;
        }

        public void SetSetting(string key, double value)
        {
            PersistentSettings settings = null;
            if (mPlugIn != null)
                settings = mPlugIn.Settings;
            if (settings == null)
                return;
            settings.SetDouble(key, value);
        }

        public bool GetSetting(string key, bool defaultValue)
        {
            PersistentSettings settings = null;
            if (mPlugIn != null)
                settings = mPlugIn.Settings;
            if (settings != null)
            {
                bool value;
                if (settings.TryGetBool(key, out value))
                    return value;
                settings.SetBool(key, defaultValue);
            }
            return defaultValue;
        }

        public void SetSetting(string key, bool value)
        {
            PersistentSettings settings = null;
            if (mPlugIn != null)
                settings = mPlugIn.Settings;
            if (settings == null)
                return;
            settings.SetBool(key, value);
        }
    }
}
