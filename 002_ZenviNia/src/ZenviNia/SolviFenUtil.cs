/*
 * Holds plugin-wide services for the Rhino plugin: a single current instance, the structural
 * analysis model and typed access to the plugin's persistent settings. It also has helpers for
 * saving app settings on unload, importing a license, composing a support e-mail, and copying the
 * _CreateUser and _UpdateUser files into the common Rhino application data folder. The constructor
 * binds the settings store to the given plugin or, when none is given, to the plugin found by its
 * identifier.
 */
using ZenviNia.Geometry;
using ZenviNia.Ifc;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ZenviNia
{
    public class SolviFenUtil
    {
		/// <summary>
		/// Each construction replaces the static instance, so Instance refers to the most recently
		/// created utility.
		/// </summary>
		static SolviFenUtil mInstance;
		public static SolviFenUtil Instance { get { return mInstance; } private set { mInstance = value; } }
		internal Structure.StructureAnalysisModel structureModel = new Structure.StructureAnalysisModel();
		Rhino.PlugIns.PlugIn mPlugin = null;
		public SolviFenUtil(Rhino.PlugIns.PlugIn rcPlugin)
		{
			Instance = this;

			if (rcPlugin == null)
			{
				object x = Rhino.RhinoApp.GetPlugInObject(PluginIdentifiers.PluginGuid);
				mPlugin = x as Rhino.PlugIns.PlugIn;

			}
			else
				mPlugin = rcPlugin;

			// Constructs a LicenseManager and keeps no reference to it.
			new LicenseManager();
		}
		public bool IsRunningOnOSX()
		{
			return Rhino.Runtime.HostUtils.RunningOnOSX;
		}
		/// <summary>
		/// Copies the executing assembly's _CreateUser file into the common Rhino application data
		/// folder under the assembly name plus Pk.lic, and its _UpdateUser file under its own name.
		/// It creates the folder when needed and overwrites existing copies. Every failure is
		/// swallowed, so a missing or locked file leaves the other copy unaffected.
		/// </summary>
		private void copyOutLockFile()
		{
			try {
				string strCommonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);


				string strRhinoAppData = Path.Combine(strCommonAppData, "McNeel\\Rhinoceros", "7.0" + Rhino.RhinoApp.Version.Major.ToString());





				string assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;



				string fileName = Path.GetFileNameWithoutExtension(assemblyLocation);
				string directory = Path.GetDirectoryName(assemblyLocation);

				string fileName_CreateUser = fileName + "_CreateUser";
				string fileName_UpdateUser = fileName + "_UpdateUser";

				string strPrivateKeyFilePath_CreateUser = fileName + "Pk.lic";

				string returnFile_CreateUser = Path.Combine(directory, fileName_CreateUser);
				string returnFile_UpdateUser = Path.Combine(directory, fileName_UpdateUser);
				if (!File.Exists(returnFile_UpdateUser)) returnFile_UpdateUser = Path.Combine(directory, fileName_UpdateUser.Replace("7.0", ""));
				if (File.Exists(returnFile_CreateUser))
				{
					try
					{
						if (!Directory.Exists(strRhinoAppData)) Directory.CreateDirectory(strRhinoAppData);
						File.Copy(returnFile_CreateUser, Path.Combine(strRhinoAppData, strPrivateKeyFilePath_CreateUser), true);
					}
					catch { }
				}

				if (File.Exists(returnFile_UpdateUser))
				{
					try
					{
						if (!Directory.Exists(strRhinoAppData)) Directory.CreateDirectory(strRhinoAppData);
						File.Copy(returnFile_UpdateUser, Path.Combine(strRhinoAppData, fileName_UpdateUser), true);
					}
					catch { }
				}

			}
			catch { }
		}

		public void SaveAppSettings()
		{
			try
			{
				string strPath = DrawOptionsHolder.Instance.DrawOptions.SaveAppSettingsFile(AppInfo.ProductId);
				valleBex.printMessage("App settings file saved: " + strPath);
			}
			catch (Exception ex)
			{
				valleBex.printMessage("ZenviNiaUtil.SaveAppSettings Error:  " + ex.Message + " " + ex.StackTrace);
			}
		}
		/// <summary>
		/// Saves the app settings and always reports success; a failed save is only printed as a
		/// message by SaveAppSettings.
		/// </summary>
		public bool unload()
		{
			SaveAppSettings();

			return true;
		}
		 
		/// <summary>
		/// Returns 0 when the license file was imported and 3 otherwise.
		/// </summary>
		public int updateLicense()
		{

			return (LicenseManager.Instance.ImportLicenseFile()) ? 0 : 3;
		}
		/// <summary>
		/// Collects the Rhino version, service release and build date into an error report body,
		/// then starts a process with a mailto link carrying that subject and body, so the system's
		/// mail handler opens it.
		/// </summary>
		public Rhino.Commands.Result requestSupport()
		{
			int ServiceReleaseNumber = Rhino.RhinoApp.ExeServiceRelease;

			int VersionNumber = Rhino.RhinoApp.ExeVersion;

			string ServiceReleaseDate = Rhino.RhinoApp.BuildDate.ToString("yyyy-MM-dd");

			string VersionMajor = Rhino.RhinoApp.Version.ToString();

			string VersionStirng = string.Format("Rhino Version:{0}.{1} Rhino Version Number:{2} Rhino Date:{3}", VersionNumber.ToString(), ServiceReleaseNumber.ToString(), VersionMajor, ServiceReleaseDate);
			string emailbody = "";

			emailbody = emailbody + "An error has occured. Please send this error report to ZenviNia." + Environment.NewLine;
			emailbody = emailbody + "Product: " + AppInfo.ProductId + AppInfo.ProductVersion.ToString() + Environment.NewLine;
			emailbody = emailbody + "---------------------------------------" + Environment.NewLine + VersionStirng + Environment.NewLine + "---------------------------------------" + Environment.NewLine;
			emailbody = emailbody + "Or you can report directly from Alterra from the forum." + Environment.NewLine;
			emailbody = emailbody + "Description of the problem:" + Environment.NewLine;

			Process p = new Process();

			string url = "mailto:Support@bullant.com.au";

			url = url + "?subject=Alterra_Error_Report&body=" + emailbody;

			p.StartInfo.FileName = url;
			p.Start();

			return Result.Success;
		}
		public Rhino.Commands.Result requestLicense()
		{
			LicenseManager.DoNothing();


			return Result.Success;
		}


		/// <summary>
		/// Returns the stored string for the key. When none is stored, it writes defaultValue into
		/// the settings and returns it, so later reads see the default. The loop runs at most once
		/// and acts as a null check: without a plugin or settings store, the default is returned
		/// and nothing is stored.
		/// </summary>
		public string GetSetting(string key, string defaultValue)
        {
            var settings = mPlugin?.Settings;
            while(settings != null)
            {
                if (settings.TryGetString(key, out string v))
                    return v;
                settings.SetString(key, defaultValue);
                break;
            }
            return defaultValue;
        }
        /// <summary>
        /// Does nothing when there is no plugin or settings store.
        /// </summary>
        public void SetSetting(string key, string value)
        {
            var settings = mPlugin?.Settings;
            while (settings != null)
            {
                settings.SetString(key, value);
                break;
            }
        }
        /// <summary>
        /// Same lookup as the string overload: a missing double is stored as defaultValue before it
        /// is returned.
        /// </summary>
        public double GetSetting(string key, double defaultValue)
        {
            var settings = mPlugin?.Settings;
            while (settings != null)
            {
                if (settings.TryGetDouble(key, out double v))
                    return v;
                settings.SetDouble(key, defaultValue);
                break;
            }
            return defaultValue;
        }
        public void SetSetting(string key, double value)
        {
            var settings = mPlugin?.Settings;
            while (settings != null)
            {
                settings.SetDouble(key, value);
                break;
            }
        }
        /// <summary>
        /// Bool counterpart of the same lookup; for example, a first read of a key with
        /// defaultValue false stores false and returns it.
        /// </summary>
        public bool GetSetting(string key, bool defaultValue)
        {
            var settings = mPlugin?.Settings;
            while (settings != null)
            {
                if (settings.TryGetBool(key, out bool v))
                    return v;
                settings.SetBool(key, defaultValue);
                break;
            }
            return defaultValue;
        }
		public void SetSetting(string key, bool value)
		{
			var settings = mPlugin?.Settings;
			while (settings != null)
			{
				settings.SetBool(key, value);
				break;
			}
		}
	}
}
