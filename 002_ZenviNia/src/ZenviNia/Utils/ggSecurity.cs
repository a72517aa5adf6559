/*
 * Handles licensing for the plug-in. It finds a license folder, builds license request XML that
 * describes this machine and the plug-ins found on it, and checks an RSA-signed license XML
 * against this computer's MAC addresses and the requesting plug-in's expiry entry. Init must
 * resolve the folder and file paths before anything reads or writes them, and most entry points
 * call it first. Results are cached in the static mChecked and mExpiry fields, so repeated checks
 * return the stored outcome until mExpiry passes. When the local file fails and a shared license
 * file exists, validateFile asks a remote service for a timed license, writes the reply over the
 * local file and validates the reply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Eto.Forms;
using ZenviNia.GGWebServer;
using Rhino.Runtime;
using Rhino.UI;
using MsgBox = Eto.Forms.MessageBox;


namespace ZenviNia.Utils
{
    /// <summary>
    /// The constructor registers each new object in the static Instance. Static helpers such as
    /// generateLicenseXML call Init through Instance, so an object must be created before they run.
    /// </summary>
    internal class ggSecurity
    {
        /// <summary>
        /// Stores the last result of the document-folder comparison made in
        /// isRunningOnTrustedService(string).
        /// </summary>
        private bool mRunningOnTrustedService = false;
        /// <summary>
        /// Guards Init per instance. It is cleared again when the user cancels the folder prompt,
        /// so the next call asks once more.
        /// </summary>
        private bool mInitialized = false;
        public ggSecurity()
        {
            // Each construction replaces Instance, so the most recently created object is the one
            // the static methods use.
            Instance = this;
        }
        internal static ggSecurity Instance = null;
        /// <summary>
        /// This and the three file paths below stay empty strings until Init fills them.
        /// </summary>
        private static string mLicenseFolder = "";
        private static string mLicenseFileName = "";
        private static string mFloatingLicenseFileName = "";
        private static string mSigningLicenseFileName = "";
        /// <summary>
        /// RSA public key in the .NET XML key format, holding only a modulus and an exponent.
        /// validateSignature loads it to verify license signatures; it carries no private part, so
        /// it cannot sign.
        /// </summary>
        private static string xmlkey = "<RSAKeyValue><Modulus>44RUSmoO7sP6EWxaSoKSUIZFi07+itUFfok79WCDwkGwLmh5l3kKsCsFRnezuWXbrfT3xOkA+vYCnQS0xW/K7mKu+U+jwa2Plkr04GWrULqgvQLHzDFM+71wSJeRi4ljpo+ag1ec3BxLBc0wd9JzQZSsNaN3MiEyklfyN3daGDM=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// Time until which validateFile and validate reuse the cached mChecked outcome. Starting
        /// one day in the past forces a real check on first use.
        /// </summary>
        private static DateTime mExpiry { get; set; } = DateTime.UtcNow.AddDays(-1);
        /// <summary>
        /// Time of the last remote checkout attempt. validateFile waits at least one minute between
        /// attempts, and starting two minutes back lets the first attempt through.
        /// </summary>
        private static DateTime mLastNetworkCheck = DateTime.UtcNow.AddMinutes(-2);
        /// <summary>
        /// Separate throttle timestamp for the IFC fallback. validateLicenseFileIFC swaps it into
        /// mLastNetworkCheck while its own check runs.
        /// </summary>
        private static DateTime mLastIfcCheck = mLastNetworkCheck;


        /// <summary>
        /// Holds a MAC address as PhysicalAddress.ToString text. getMACAddress overwrites it when
        /// building requests, and validate overwrites it with each MAC entry of a license before
        /// comparing, so the starting value is used only if neither has run.
        /// </summary>
        internal static string strMACAdd= "alex";
        /// <summary>
        /// Element and attribute names shared by request generation and validation. Renaming any of
        /// them stops existing license files from being read.
        /// </summary>
        internal static string mTag = "ZenviNia";
        internal static string mTagMAC = "MAC";
        internal static string mTagRoot = "License";
        internal static string mTagPlugin = "Plug-in";
        internal static string mTagVer = "Version";
        /// <summary>
        /// Cached outcome of the last full validation. TAMPER is sticky: validateFile returns it at
        /// once without checking again.
        /// </summary>
        internal static VALIDATE mChecked = VALIDATE.EXPIRED;
        /// <summary>
        /// validate can set this in its expired branch, and validateFile shows it as a message box
        /// when no network checkout is attempted. validateFile clears it before each validation.
        /// </summary>
        internal static bool mMsgBox = false;

        internal void openFolder()
        {
            // Reveals the license folder, in Finder on macOS and in Explorer elsewhere. Launch
            // failures are ignored, leaving only the printed path.
            valleBex.printMessage("License Folder : " + mLicenseFolder);
            bool isOSX = false;
            isOSX = Rhino.Runtime.HostUtils.RunningOnOSX;
            try
            {
                if (isOSX)
                {
                    // open -R selects the folder in Finder instead of opening it.
                    ProcessStartInfo startInfo = new ProcessStartInfo("open", "-R \"" + mLicenseFolder + "\"") { UseShellExecute = true };
                    Process.Start(startInfo);
                }
                else
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo("explorer.exe", mLicenseFolder) { UseShellExecute = true };
                    Process.Start(startInfo);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Keeps the first adapter whose physical address text is non-empty. If none qualifies,
        /// strMACAdd holds the last adapter's empty text, or its previous value when there are no
        /// adapters, and a message is printed.
        /// </summary>
        internal static void getMACAddress()
        {
            try
            {

                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in adapters)
                {
                    // PhysicalAddress.ToString gives hex digits with no separators. Adapters
                    // without a hardware address give an empty string and are passed over.
                    strMACAdd = adapter.GetPhysicalAddress().ToString();
                    if ((strMACAdd != null) && (strMACAdd != string.Empty))
                        return;
                }
                valleBex.printMessage("No valid MAC address found!!!!");
            }
            catch (Exception ex)
            {
                valleBex.printMessage("Exception\n" + ex.StackTrace);
                valleBex.printMessage(ex.Message);
                valleBex.printMessage("No valid MAC address found!!!!");
            }
        }
        /// <summary>
        /// Compares strMACAdd, ignoring case, with every adapter that has a non-empty address. Any
        /// match returns true; an enumeration error returns false.
        /// </summary>
        internal static bool validateMACaddress()
        {
            try
            {
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in adapters)
                {
                    string str = adapter.GetPhysicalAddress().ToString();
                    if ((str != null) && (str != string.Empty))
                    {
                        if (string.Compare(strMACAdd, str, true) == 0) return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                valleBex.printMessage("Exception\n" + ex.StackTrace);
                valleBex.printMessage(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Removes only the per-machine license file; the shared and signing files stay. Returns
        /// false when the path does not exist, which includes the empty path before Init.
        /// </summary>
        internal static bool deleteLicenseFile()
        {
            if (System.IO.File.Exists(mLicenseFileName))
            {
                System.IO.File.Delete(mLicenseFileName);
                valleBex.printMessage("License File Deleted!");
                return true;
            }
            return false;
        }
        /// <summary>
        /// Full request: mins of 0 lists every detected plug-in with a 32-day expiry, writes it to
        /// disk and returns it.
        /// </summary>
        internal static string generateLicenseFileXML(string appName, string version)
        {
            return generateLicenseXML(appName, version, 0);
        }
        /// <summary>
        /// Builds the license request document. With mins above zero it returns, without writing
        /// any file, a short request holding the machine details and one entry for the app that
        /// expires mins minutes from now. validateFile sends that short form to the remote service.
        /// With mins of zero or less it adds an entry for every plug-in found on disk with a 32-day
        /// expiry, copies the text to the clipboard, writes it beside the license file and returns
        /// it.
        /// </summary>
        private static string generateLicenseXML(string nominatedName, string nominatedVersion, int mins)
        {
            // Resolves mLicenseFileName, which requires Instance to be set.
            Instance.Init();
            // Empty arguments fall back to the running assembly's name and version.
            string appname = string.IsNullOrEmpty(nominatedName) ? ggAssemblyInfo.mName : nominatedName;
            string appVersion = string.IsNullOrEmpty(nominatedVersion) ? ggAssemblyInfo.Version : nominatedVersion;
            getMACAddress();

            string filename = mLicenseFileName;

            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
            doc.AppendChild(xmldecl);
            XmlElement root = doc.CreateElement(mTagRoot);
            doc.AppendChild(root);

            // The machine name falls back to Unknown if reading it throws.
            XmlElement cNode = doc.CreateElement("ComputerName");
            cNode.InnerText = "Unknown";
            try
            {
                cNode.InnerText = System.Environment.MachineName;
            }
            catch (Exception)
            {
            }
            root.AppendChild(cNode);

            XmlElement dNode = doc.CreateElement("Domain");

            dNode.InnerText = System.Environment.UserDomainName;
            root.AppendChild(dNode);

            XmlElement mNode = doc.CreateElement(mTagMAC);
            mNode.InnerText = strMACAdd;
            root.AppendChild(mNode);

            // Example: a request at 09:00 UTC with mins of 25 expires at 09:25 the same day; with
            // mins of 0 it expires 32 days later.
            DateTime dtNow = DateTime.UtcNow;
            DateTime dtExp = dtNow.AddDays(32);
            if (mins > 0)
                dtExp = dtNow.AddMinutes(mins);
            // Request timestamp element; its name comes from StringEncryption.Decrypt.
            XmlElement dateNode = doc.CreateElement(StringEncryption.Decrypt("e"));
            dateNode.InnerText = valleBex.ggDateToString(dtNow);
            root.AppendChild(dateNode);
            XmlTextWriter xr;
            //Add gg tags and Bullant file checks
            HashSet<string> installedPlugins = new HashSet<string>();
            Dictionary<string, Guid> dictGUIDs = new Dictionary<string, Guid>();

            bool isBullant = string.Compare(appname, "BullAnt") == 0;
            if (mins > 0)
            {
                // The timed entry passes true as the second ggDateToString argument. It also uses
                // the running assembly's version rather than appVersion.
                string value = "A:" + valleBex.ggDateToString(dtExp, true);
                XmlElement child = doc.CreateElement(mTag);
                child.SetAttribute(mTagPlugin, appname);
                child.SetAttribute(mTagVer, ggAssemblyInfo.Version);
                child.InnerText = value;
                root.AppendChild(child);

                // Returned without touching the license file or the clipboard.
                System.IO.StringWriter sw = new System.IO.StringWriter();
                xr = new XmlTextWriter(sw);
                xr.Formatting = Formatting.Indented;
                doc.WriteTo(xr);
                xr.Flush();
                xr.Close();
                return sw.ToString();
            }
            string log = "";
            bool failed = false;
            // A request never overwrites an existing license file. It goes to the same path with
            // new appended, replacing any earlier request file there.
            if (System.IO.File.Exists(filename))
            {
                failed = true;
                filename += "new";
                if (System.IO.File.Exists(filename)) System.IO.File.Delete(filename);
            }
            failed = false;
            // One end date, shared by every plug-in entry added below.
            string endDate = valleBex.ggDateToString(dtExp);
            if (!string.IsNullOrEmpty(appname))
            {
                if (!installedPlugins.Contains(appname))
                {
                    XmlElement child = doc.CreateElement(mTag);
                    child.SetAttribute(mTagPlugin, appname);
                    child.SetAttribute(mTagVer, appVersion);
                    // Bullant entries are written as PERMANENT and all others as A: followed by
                    // the end date. validate reads the part after the colon as the date.
                    child.InnerText = string.Compare(appname, "Bullant", true) == 0 ? "PERMANENT" : "A:" + endDate;
                    root.AppendChild(child);
                    installedPlugins.Add(appname);
                }
            }
            // Rhino plug-in folders to scan. They are this assembly's folder plus any subfolder
            // whose name starts with rhino under the ZenviNia program folders and under each
            // direct subfolder of the per-user Programs folder.
            HashSet<string> dirList = new HashSet<string>();
            string plugInDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            dirList.Add(plugInDirectory);
            List<string> programMatches = new List<string>();
            programMatches.Add(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "ZenviNia"));
            programMatches.Add(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "ZenviNia"));
            string programFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenviNia", "Programs");
            programMatches.Add(programFolder);
            if (System.IO.Directory.Exists(programFolder))
                programMatches.AddRange(System.IO.Directory.GetDirectories(programFolder));
            foreach (var program in programMatches)
            {
                if (System.IO.Directory.Exists(program))
                {
                    System.IO.DirectoryInfo pInfo = new System.IO.DirectoryInfo(program);
                    System.IO.DirectoryInfo[] dInfos = pInfo.GetDirectories();
                    foreach (System.IO.DirectoryInfo di in dInfos)
                    {
                        string n = di.Name;
                        // The name is compared in lower case, so Rhino7 and rhino8 both match.
                        if (n.ToLower().StartsWith("rhino"))
                            dirList.Add(di.FullName);
                    }
                }
            }

            //MCNEEL
            string roamingPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros");
            // Per-user Rhino folders are searched recursively, but only gg-prefixed plug-ins and
            // Bullant are listed from there. The app itself is skipped because its entry was added
            // above.
            if (System.IO.Directory.Exists(roamingPath))
            {
                System.IO.DirectoryInfo localInfo = new System.IO.DirectoryInfo(roamingPath);
                var matches = localInfo.GetFiles("*.rhp", System.IO.SearchOption.AllDirectories);
                foreach (System.IO.FileInfo fileInfo in matches)
                {
                    string plugName = System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name);
                    if (string.Compare(appname, plugName, true) == 0)
                    {
                        continue;
                    }
                    if (installedPlugins.Contains(plugName))
                    {
                        continue;
                    }
                    if (plugName.StartsWith("gg") || string.Compare(plugName, "Bullant", true) == 0)
                    {
                        XmlElement child = doc.CreateElement(mTag);
                        child.SetAttribute(mTagPlugin, plugName);
                        string ver = getRhinoPluginVersion(plugName, fileInfo.FullName, dictGUIDs);
                        child.SetAttribute(mTagVer, ver);
                        child.InnerText = string.Compare(plugName, "Bullant", true) == 0 ? "PERMANENT" : "A:" + endDate;
                        root.AppendChild(child);
                        installedPlugins.Add(plugName);
                    }
                }
            }
            foreach (string directory in dirList)
            {
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(directory);
                if (dirInfo != null)
                {
                    // Unlike the roaming scan, every .rhp file here is listed whatever its prefix,
                    // and only the top level of each folder is searched.
                    System.IO.FileInfo[] fileArray = dirInfo.GetFiles("*.rhp");
                    foreach (System.IO.FileInfo fi in fileArray)
                    {
                        string plugName = System.IO.Path.GetFileNameWithoutExtension(fi.Name);
                        if (string.Compare(appname, plugName, true) == 0)
                        {
                            continue;
                        }
                        if (installedPlugins.Contains(plugName))
                        {
                            continue;
                        }
                        XmlElement child = doc.CreateElement(mTag);
                        child.SetAttribute(mTagPlugin, plugName);
                        string ver = getRhinoPluginVersion(plugName, fi.FullName, dictGUIDs);
                        child.SetAttribute(mTagVer, ver);
                        child.InnerText = string.Compare(plugName, "Bullant", true) == 0 ? "PERMANENT" : "A:" + endDate;
                        root.AppendChild(child);
                        installedPlugins.Add(plugName);
                    }
                }
            }

            // Autodesk subfolders are visited in descending name order. Once a name contains
            // navisworks, the Plugins folder under the Autodesk folder is probed for either
            // plug-in folder name and either DLL name. The first DLL found ends the search, and
            // its entry is always named ggNavisworksIFC.
            string mainFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Autodesk");
            if (System.IO.Directory.Exists(mainFolder))
            {
                System.IO.DirectoryInfo pInfo = new System.IO.DirectoryInfo(mainFolder);
                System.IO.DirectoryInfo[] di = pInfo.GetDirectories();
                foreach (var dd in di.OrderByDescending(x => x.Name))
                {
                    if (dd.Name.ToLower().Contains("navisworks"))
                    {
                        plugInDirectory = System.IO.Path.Combine(pInfo.FullName, "Plugins", "ggNavisworksIFC");
                        if (!System.IO.Directory.Exists(plugInDirectory))
                            plugInDirectory = System.IO.Path.Combine(pInfo.FullName, "Plugins", "ggNavisIFC");
                        if (System.IO.Directory.Exists(plugInDirectory))
                        {
                            string fileLib = System.IO.Path.Combine(plugInDirectory, "ggNavisworksIFC.dll");
                            if(!System.IO.File.Exists(fileLib))
                                fileLib = System.IO.Path.Combine(plugInDirectory, "ggNavisIFC.dll");
                            if (System.IO.File.Exists(fileLib))
                            {
                                XmlElement child = doc.CreateElement(mTag);
                                child.SetAttribute(mTagPlugin, "ggNavisworksIFC");
                                try
                                {
                                    // Assembly.LoadFrom loads the DLL into this process only to
                                    // read its version; a load failure records 0.0.0.0.
                                    System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(fileLib);
                                    child.SetAttribute(mTagVer, assembly.GetName().Version.ToString());
                                }
                                catch (Exception)
                                {
                                    child.SetAttribute(mTagVer, "0.0.0.0");
                                }
                                child.InnerText = "A:" + endDate;
                                root.AppendChild(child);
                                break;
                            }
                        }
                    }
                }
            }

            //Revit
            plugInDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "ZenviNia\\Revit");
            if (!System.IO.Directory.Exists(plugInDirectory))
            {
                plugInDirectory = @"C:\Program Files\ZenviNia\Revit";
            }
            if (System.IO.Directory.Exists(plugInDirectory))
            {
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(plugInDirectory);
                System.IO.FileInfo[] fileArray = di.GetFiles("*.dll");
                foreach (System.IO.FileInfo fi in fileArray)
                {
                    if (fi.Name.StartsWith("gg", true, System.Globalization.CultureInfo.CurrentCulture))
                    {
                        // Drops the .dll extension, then removes a trailing four-digit number so
                        // yearly builds share one entry. Example: ggTool2024.dll gives ggTool2024
                        // and then ggTool, while ggTool.dll keeps ggTool because Tool does not
                        // parse. Names shorter than four characters make Substring throw and are
                        // skipped by the catch.
                        string name = fi.Name.Substring(0, fi.Name.Length - 4);

                        try
                        {
                            string trimmed = name.Substring(0, name.Length - 4);
                            string trimmed2 = name.Substring(name.Length - 4, 4);
                            int ver;
                            if (int.TryParse(trimmed2, out ver))
                            {
                                name = trimmed;
                            }
                            // HashSet.Add returns false for a name already listed, which also
                            // folds several year builds into the first one found.
                            if (installedPlugins.Add(name))
                            {
                                XmlElement child = doc.CreateElement(mTag);
                                child.SetAttribute(mTagPlugin, name);
                                try
                                {
                                    var assembly = System.Reflection.Assembly.LoadFrom(fi.FullName);
                                    child.SetAttribute(mTagVer, assembly.GetName().Version.ToString());
                                }
                                catch (Exception)
                                {
                                    child.SetAttribute(mTagVer, "0.0.0.0");
                                }
                                child.InnerText = "A:" + endDate;
                                root.AppendChild(child);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }

            // The document is serialized once for the returned text and the clipboard, then again
            // straight to the file. Any failure other than a clipboard error returns the exception
            // message instead of XML.
            string ret = doc.OuterXml;
            string newCopy = "XXX Error, contact Alex at alex@vendor.example";
            try
            {
                System.IO.StringWriter sw = new System.IO.StringWriter();
                xr = new XmlTextWriter(sw);
                xr.Formatting = Formatting.Indented;
                doc.WriteTo(xr);
                ret = newCopy = sw.ToString();
                try
                {
                    // Clipboard errors are ignored so that the file is still written.
                    System.Windows.Forms.Clipboard.SetText(newCopy);
                }
                catch
                {
                }
                // filename may be the license path with new appended.
                xr = new XmlTextWriter(filename, System.Text.Encoding.UTF8);
                xr.Formatting = Formatting.Indented;
                doc.WriteTo(xr);
                xr.Flush();
                xr.Close();
                return ret;
            }
            catch (Exception ex)
            {
                valleBex.printMessage("Exception\n" + ex.StackTrace);
                valleBex.printMessage(ex.Message);
                return ex.Message;
            }
        }
        /// <summary>
        /// Reads the version by loading the .rhp file as an assembly. A load error or an empty
        /// version gives 0.0.0.0.
        /// </summary>
        private static string getRhinoPluginVersion(string pluginName, string pluginPath, Dictionary<string, Guid> installedPlugins)
        {
            string ver = "";
            var o = Rhino.RhinoApp.GetPlugInObject(pluginName);
            try
            {
                if (string.IsNullOrEmpty(ver))
                {
                    var assembly = System.Reflection.Assembly.LoadFrom(pluginPath);
                    ver = assembly.GetName().Version.ToString();
                }
            }
            catch
            {
            }
            if (string.IsNullOrEmpty(ver))
                return "0.0.0.0";
            return ver;
        }

        internal static void GenerateLicenseRequest()
        {
        }

        internal static bool checkLicenseFileLocation()
        {
            return true;
        }
        /// <summary>
        /// Validation outcomes. VALIDIFC marks a pass through the IFC fallback and makes
        /// ValidateLicenseFile run again. TAMPER stops validateFile early, INUSE comes from a
        /// server reply about current users, and NOFILE also covers exceptions raised while
        /// parsing.
        /// </summary>
        internal enum VALIDATE
        {
            EXPIRED,
            VALID,
            VALIDIFC,
            INVALID,
            NOFILE,
            NOSIG,
            TAMPER,
            INUSE
        }
        /// <summary>
        /// Main plug-in check. The log is printed only when the result is not VALID.
        /// </summary>
        internal VALIDATE validateLicenseFile()
        {
            string log = "";
            VALIDATE chk = ValidateLicenseFile(true, "", ref log);
            if (chk != VALIDATE.VALID && !string.IsNullOrEmpty(log))
                valleBex.printMessage(log);
            return chk;
        }
        /// <summary>
        /// Routes IFC-import checks to the ggImportIFC entry when the local license already names
        /// it or the shared file's License element has Mode set to IfcImport. Otherwise, or when
        /// there is no shared file, the default app is validated.
        /// </summary>
        internal VALIDATE validateLicenseFileIFCImport()
        {
            Init();
            VALIDATE chk = VALIDATE.VALID;
            string log = "";
            if (System.IO.File.Exists(mFloatingLicenseFileName))
            {
                if (System.IO.File.Exists(mLicenseFileName))
                {
                    string str = System.IO.File.ReadAllText(mLicenseFileName);
                    // This is a plain text search, so any occurrence of the name in the file
                    // counts, not only a plug-in attribute.
                    if (str.Contains("ggImportIFC"))
                    {
                        chk = validateFile(true, "ggImportIFC", ref log);
                        if (chk != VALIDATE.VALID && !string.IsNullOrEmpty(log))
                        {
                            // Resets the cached outcome after a failure that produced a log.
                            mChecked = VALIDATE.EXPIRED;
                            valleBex.printMessage(log);
                        }
                        return chk;
                    }
                }
                // The shared file must be well-formed XML. Nothing here catches a parse error, so
                // it reaches the caller.
                System.IO.StreamReader sr = new System.IO.StreamReader(mFloatingLicenseFileName, System.Text.Encoding.UTF8);
                string strLcns = sr.ReadToEnd();
                sr.Close();

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(strLcns);

                XmlNodeList xnl = doc.GetElementsByTagName("License");
                if (xnl.Count > 0)
                {
                    XmlAttribute mode = xnl[0].Attributes["Mode"];
                    if (mode != null && string.Compare(mode.Value, "IfcImport", true) == 0)
                    {
                        // MinValue lifts the one-minute throttle so this call may contact the
                        // server at once.
                        mLastNetworkCheck = DateTime.MinValue;
                        chk = validateFile(true, "ggImportIFC", ref log);
                        if (chk != VALIDATE.VALID && !string.IsNullOrEmpty(log))
                        {
                            mChecked = VALIDATE.EXPIRED;
                            valleBex.printMessage(log);
                        }
                        return chk;
                    }
                }
            }
            chk = validateFile(true, "", ref log);
            if (chk != VALIDATE.VALID && !string.IsNullOrEmpty(log))
            {
                valleBex.printMessage(log);
            }
            return chk;
        }

        internal VALIDATE validateLicenseFileIFC()
        {
            string log = "";
            VALIDATE chk = validateLicenseFileIFC(ref log);
            if (!string.IsNullOrEmpty(log))
                valleBex.printMessage(log);
            return chk;
        }
        /// <summary>
        /// A normal failure falls back to the solviFenIFC entry. mExpiry is moved into the past so
        /// the cached outcome is ignored, and the IFC timestamp is swapped into mLastNetworkCheck
        /// so the fallback's one-minute throttle is counted apart from the main check. On success
        /// mChecked becomes VALIDIFC and VALID is returned; on failure the first result comes back
        /// with the fallback's log.
        /// </summary>
        internal VALIDATE validateLicenseFileIFC(ref string log)
        {
            VALIDATE chk = validateFile(true, "", ref log);
            if (chk != VALIDATE.VALID)
            {
                // A cached VALIDIFC counts as a pass here, but not in ValidateLicenseFile.
                if (chk == VALIDATE.VALIDIFC)
                {
                    log = "";
                    return VALIDATE.VALID;
                }
                log = "";
                mExpiry = DateTime.UtcNow.AddMinutes(-1);
                DateTime tmp = mLastNetworkCheck;
                mLastNetworkCheck = mLastIfcCheck;
                // Runs through ValidateLicenseFile, so a VALIDIFC result gets the second pass
                // there.
                if (ValidateLicenseFile(true, "solviFenIFC", ref log) == VALIDATE.VALID)
                {
                    mChecked = VALIDATE.VALIDIFC;
                    chk = VALIDATE.VALID;
                }
                // Restores the main timestamp and records this IFC attempt.
                mLastNetworkCheck = tmp;
                mLastIfcCheck = DateTime.UtcNow;
            }
            return chk;
        }
        internal string trustedPath()
        {
            // A folder under the temp path whose name comes from StringEncryption.Decrypt.
            string ret = System.IO.Path.Combine(System.IO.Path.GetTempPath(), StringEncryption.Decrypt("[[[p\\leuauq\rnr"));
            return ret;
        }
        /// <summary>
        /// True only when hosted by Rhino.Inside in a process whose name contains compute, compared
        /// in lower case.
        /// </summary>
        internal bool isRunningOnTrustedService()
        {
            string processName = "";
            Version processVersion;
            Rhino.Runtime.HostUtils.GetCurrentProcessInfo(out processName, out processVersion);

            if (Rhino.Runtime.HostUtils.RunningAsRhinoInside)
            {
                if (processName.ToLower().Contains("compute"))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Also true when the document sits directly in trustedPath(). The folder comparison
        /// ignores case, and documents in subfolders do not match.
        /// </summary>
        internal bool isRunningOnTrustedService(string docFilePath)
        {
            if (isRunningOnTrustedService())
                return true;
            if (!string.IsNullOrEmpty(docFilePath))
            {
                string foundPath = System.IO.Path.GetDirectoryName(docFilePath);
                string trustedPath = this.trustedPath();
                return mRunningOnTrustedService = (string.Compare(trustedPath, foundPath, true) == 0);
            }
            return false;
        }
        internal VALIDATE validateLicenseFile(ref string log)
        {
            return ValidateLicenseFile(true, "", ref log);
        }
        /// <summary>
        /// A VALIDIFC outcome is not accepted for the main plug-in: mChecked is reset to EXPIRED
        /// and validateFile runs a second time.
        /// </summary>
        private VALIDATE ValidateLicenseFile(bool initiateShared, string appname, ref string log)
        {
            VALIDATE chk = validateFile(initiateShared, appname, ref log);
            if (chk == VALIDATE.VALIDIFC)
            {
                mChecked = VALIDATE.EXPIRED;
                chk = validateFile(initiateShared, appname, ref log);
            }
            return chk;
        }

        /// <summary>
        /// Rejects empty, missing or read-only folders, and any folder whose attributes cannot be
        /// read.
        /// </summary>
        private bool IsAcceptableFolder(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath) || !System.IO.Directory.Exists(folderPath))
                return false;
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(folderPath);
            try
            {
                // Check for valid directory existence
                if (!di.Exists)
                    return false;

                // Check attributes (e.g. Read-only folders)
                if (di.Attributes.HasFlag(System.IO.FileAttributes.ReadOnly))
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Resolves the license folder once per instance. The first acceptable folder among common
        /// app data, roaming app data and local app data gets a ZenviNia subfolder. If none
        /// qualifies, the LicenseDirectory setting or a folder the user picks is used as it is.
        /// Returns false only when the user cancels the picker, and in that case it runs again on
        /// the next call.
        /// </summary>
        internal bool Init()
        {
            if (mInitialized)
                return true;
            mInitialized = true;
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            HashSet<string> checkedFolders = new HashSet<string>();
            bool valid = IsAcceptableFolder(folderPath);
            if (!valid)
            {
                if (!string.IsNullOrEmpty(folderPath))
                    checkedFolders.Add(folderPath);
                folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                valid = IsAcceptableFolder(folderPath);
                if (!valid)
                {
                    if (!string.IsNullOrEmpty(folderPath))
                        checkedFolders.Add(folderPath);
                    folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    valid = IsAcceptableFolder(folderPath);
                    if (!valid)
                    {
                        // Before prompting, a folder saved by an earlier prompt is used if it
                        // still exists.
                        string nominatedLicenceDir = SolviFenUtil.Instance.GetSetting("LicenseDirectory", "");
                        if(string.IsNullOrEmpty(nominatedLicenceDir) || !System.IO.Directory.Exists(nominatedLicenceDir))
                        {
                            string mess = "Typical License Folder not detected, please select a folder plugin can use to save license file";
                            Rhino.UI.Dialogs.ShowMessage(mess, "Nominate Folder", Rhino.UI.ShowMessageButton.OK, Rhino.UI.ShowMessageIcon.Information);
                            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
                            System.Windows.Forms.DialogResult dr = folderBrowserDialog1.ShowDialog();
                            if(dr == System.Windows.Forms.DialogResult.OK)
                            {
                                mLicenseFolder = folderBrowserDialog1.SelectedPath;
                                // Saved so later sessions skip the prompt.
                                SolviFenUtil.Instance.SetSetting("LicenseDirectory", mLicenseFolder);
                            }
                            else
                            {
                                mInitialized = false;
                                return false;
                            }
                        }
                        else
                            mLicenseFolder = nominatedLicenceDir;
                    }
                }
            }
            // mLicenseFolder is static, so a folder set by an earlier instance or taken from the
            // setting is kept. Otherwise it becomes the chosen base folder plus ZenviNia.
            if (string.IsNullOrEmpty(mLicenseFolder))
                mLicenseFolder = System.IO.Path.Combine(folderPath, "ZenviNia");
            string appDataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZenviNia");
            // If the folder cannot be created, roaming app data\ZenviNia is used instead. A
            // failure there too is ignored, and the paths still point at it.
            if (!System.IO.Directory.Exists(mLicenseFolder))
            {
                try
                {
                    System.IO.DirectoryInfo dirInfo = System.IO.Directory.CreateDirectory(mLicenseFolder);
                }
                catch (Exception)
                {
                    mLicenseFolder = appDataFolder;
                    if (!System.IO.Directory.Exists(mLicenseFolder))
                    {
                        try
                        {
                            System.IO.DirectoryInfo dirInfo = System.IO.Directory.CreateDirectory(mLicenseFolder);
                        }
                        catch
                        { 
                        
                        }
                    }
                }
            }
            mLicenseFileName = System.IO.Path.Combine(mLicenseFolder, "MelmeBexLicense.xml");
            // License or shared files already in the roaming folder take precedence over an empty
            // chosen folder, so licenses saved there earlier are still found.
            if (!System.IO.File.Exists(mLicenseFileName))
            {
                if (System.IO.File.Exists(System.IO.Path.Combine(appDataFolder, "MelmeBexLicense.xml")) || System.IO.File.Exists(System.IO.Path.Combine(appDataFolder, "MelmeBexShared.xml")))
                {
                    mLicenseFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZenviNia");
                    mLicenseFileName = System.IO.Path.Combine(mLicenseFolder, "MelmeBexLicense.xml");
                }
            }

            // Set after any switch, so all three files share one folder.
            mFloatingLicenseFileName = System.IO.Path.Combine(mLicenseFolder, "MelmeBexShared.xml");
            mSigningLicenseFileName = System.IO.Path.Combine(mLicenseFolder, "MelmeBexSigning.xml");
            return true;
        }
        /// <summary>
        /// Central check behind the entry points. While mExpiry is in the future it returns the
        /// cached mChecked, and it returns TAMPER at any time; otherwise it validates the local
        /// license file. When that fails and a shared file exists, initiateShared is true and over
        /// a minute has passed since the last attempt, it requests a timed license from the remote
        /// service and validates the reply. Otherwise it may show the expiry message, and on
        /// EXPIRED it clears the cache.
        /// </summary>
        private VALIDATE validateFile(bool initiateShared, string appname, ref string log)
        {
            Init();
            if (mChecked == VALIDATE.TAMPER)
                return mChecked;
            // The cache returns whatever mChecked holds, not only VALID. Example: after validate
            // caches VALID for 25 minutes, calls within that window do not read the file.
            if (mExpiry > DateTime.UtcNow)
                return mChecked;
            mMsgBox = false;
            VALIDATE chk = validate("", appname, ref log);
            if (chk != VALIDATE.VALID)
            {
                try
                {
                    DateTime nextCheck = mLastNetworkCheck.AddMinutes(1);
                    // Example: a last attempt at 10:00:30 means no new attempt before 10:01:30.
                    if (System.IO.File.Exists(mFloatingLicenseFileName) & initiateShared && nextCheck < DateTime.UtcNow)
                    {
                        // Stamped before the request, so a slow or failing request still counts
                        // toward the one-minute wait.
                        mLastNetworkCheck = DateTime.UtcNow;
                        System.IO.StreamReader sr = new System.IO.StreamReader(mFloatingLicenseFileName, System.Text.Encoding.UTF8);
                        string strLcns = sr.ReadToEnd();
                        sr.Close();

                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(strLcns);

                        // User defaults to INVALIDNAME, and Firm defaults to the user value, when
                        // the shared file lacks them.
                        var xnl = doc.GetElementsByTagName("User");
                        string usr = "INVALIDNAME";
                        if (xnl.Count > 0) usr = xnl[0].InnerText;

                        string company = usr;
                        xnl = doc.GetElementsByTagName("Firm");
                        if (xnl.Count > 0) company = xnl[0].InnerText;

                        // ServicePointManager settings are process-wide, so this turns off the
                        // Expect: 100-continue header for every later HTTP request in the process.
                        System.Net.ServicePointManager.Expect100Continue = false;
                        try
                        {
                            // SOAP client over BasicHttpBinding with the default proxy. The using
                            // block disposes it even when the request fails.
                            EndpointAddress epa = new EndpointAddress("http://license.vendor.example/Service1.svc");
                            BasicHttpBinding bind = new BasicHttpBinding();
                            bind.UseDefaultWebProxy = true;
                            using (ServiceGGServerClient instance = new ServiceGGServerClient(bind, epa))
                            {
                                if (instance != null)
                                {
                                    valleBex.printMessage("Checking out " + company + " company license from remote server...");
                                    // Checkout length in minutes: 25 unless the shared file has a
                                    // Duration element. A non-numeric value throws and is
                                    // swallowed by the outer catch, so no request is sent.
                                    int duration = 25;
                                    xnl = doc.GetElementsByTagName("Duration");
                                    if (xnl.Count > 0) duration = int.Parse(xnl[0].InnerText);
                                    // duration is passed as mins, so this is the short timed
                                    // request. A Duration of zero or less would produce the full
                                    // request and write it to disk.
                                    string xmlToSend = generateLicenseXML(appname, "", duration);
                                    try
                                    {
                                        string appId = ggAssemblyInfo.mName;
                                        // Sends the shared file's User value, the request XML,
                                        // this plug-in's name and the current OS user name.
                                        string retXML = instance.LicenseRequest(usr, xmlToSend, appId, System.Environment.UserName);
                                        try
                                        {
                                            // Close can throw on a faulted channel; Abort then
                                            // releases it.
                                            instance.Close();
                                        }
                                        catch (Exception)
                                        {
                                            instance.Abort();
                                        }
                                        // A reply that starts with < is taken as license XML. It
                                        // replaces the local license file and is validated from
                                        // the reply text itself, so a failed write does not change
                                        // the result.
                                        if (retXML.StartsWith("<"))
                                        {
                                            try
                                            {
                                                System.IO.File.Delete(mLicenseFileName);
                                                System.IO.StreamWriter sw = new System.IO.StreamWriter(mLicenseFileName, false, System.Text.Encoding.UTF8);
                                                sw.Write(retXML);
                                                sw.Flush();
                                                sw.Close();
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            chk = validate(retXML, appname, ref log);
                                            if (chk == VALIDATE.VALID)
                                                valleBex.printMessage("Successful license check out for " + duration.ToString() + " minutes");
                                            else if (string.IsNullOrEmpty(log))
                                                log = "Invalid license file, please contact alex@vendor.example\r\n";
                                        }
                                        else
                                        {
                                            // Any other reply changes the result only when it
                                            // mentions current users; it then becomes INUSE with
                                            // the server text as the log.
                                            if (retXML.ToUpper().Contains("CURRENT USERS"))
                                            {
                                                chk = VALIDATE.INUSE;
                                                log = retXML;
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        instance.Abort();
                                    }
                                }
                                else
                                {
                                    valleBex.printMessage("!!! Unable to reach server");
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    else
                    {
                        // Reached whenever no checkout is attempted, including during the
                        // one-minute wait.
                        if (mMsgBox)
                        {
                            string title = "License Expiry";
                            MsgBox.Show(log, title, MessageBoxType.Error);
                        }
                        // Clears the cached state so the next call validates again.
                        if (chk == VALIDATE.EXPIRED)
                            licenseExpired();
                    }

                }
                catch (Exception ex)
                {
                    // Exceptions here are turned into log text, and chk keeps the local result.
                    log = ex.ToString() + " " + ex.Message + "\r\n";
                }
            }
            return chk;
        }
        /// <summary>
        /// Verifies the license's XML digital signature with the embedded public key. The first
        /// ds:Signature element is loaded, and a missing or malformed one ends in the catch. The
        /// signature must also pass signatureCoversDocument before CheckSignature is called.
        /// </summary>
        private bool validateSignature(XmlDocument doc, ref string log)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(xmlkey);
            SignedXml signedXml = new SignedXml(doc);
            try
            {
                // Indexing an empty node list yields null, and loading null throws, so a document
                // without a signature lands in the catch.
                XmlNode sig = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
                signedXml.LoadXml((XmlElement)sig);
            }
            catch
            {
                log = "XXX No valid signature found in license file! Please send (or resend) license request to alex@vendor.example, more details at http://www.vendor.example/installing/";
                return false;
            }
            // The signature has to cover the whole license document
            if (!signatureCoversDocument(signedXml))
            {
                log = "XXX Invalid signature";
                return false;
            }
            // Verify the signature
            if (signedXml.CheckSignature(rsa))
            {
                return true;
            }
            else
            {
                log = "XXX Invalid signature";
                return false;
            }
        }
        /// <summary>
        /// Accepts only signatures in which every Reference has an empty URI, which in XML-DSig
        /// means the whole containing document. A reference such as #id would sign one element and
        /// leave the rest, including MAC and expiry entries, unchecked. Such references are
        /// refused, as are null references and a SignedInfo with none.
        /// </summary>
        private static bool signatureCoversDocument(SignedXml signedXml)
        {
            if (signedXml.SignedInfo == null || signedXml.SignedInfo.References.Count == 0)
                return false;
            foreach (Reference reference in signedXml.SignedInfo.References)
            {
                if (reference == null || reference.Uri == null || reference.Uri.Length != 0)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Checks a license given as text, or read from the license file when lcns is empty. The
        /// steps are: the cached VALID, a clock check on the license folder, the signature, the
        /// first MAC entry that matches this computer, then the entry for appName with its support
        /// and expiry data. Log text is appended. Any exception, such as malformed XML or an entry
        /// without a Plug-in attribute, ends as NOFILE.
        /// </summary>
        private VALIDATE validate(string lcns, string appname, ref string log)
        {
            Init();
            try
            {
                // An empty appname means the running plug-in, though the log messages below use
                // the argument as passed.
                string appName = string.IsNullOrEmpty(appname) ? ggAssemblyInfo.mName : appname;
                DateTime dateTest = DateTime.UtcNow;
                string noLicFile = "Unlicensed!!! To activate full functionality please request a trial license by running command " + ZenviNia.JalroRel.Plugin.cmdReqLicenseStructDraw.mCmdName + "\r\n";

                // Only a cached VALID returns early here; any other cached state goes on to a full
                // check.
                if (mChecked == VALIDATE.VALID)
                {
                    if (dateTest < mExpiry)
                    {
                        return VALIDATE.VALID;
                    }
                }
                string strLcns = lcns;
                if (string.IsNullOrEmpty(lcns))
                {
                    if (System.IO.File.Exists(mLicenseFileName))
                    {
                        // A folder creation time more than a minute ahead of the current time is
                        // reported as expired. GetCreationTime returns local time, hence the
                        // conversion to UTC.
                        if (System.IO.Directory.GetCreationTime(mLicenseFolder).ToUniversalTime() > dateTest.Add(new TimeSpan(0, 1, 0)))
                        {
                            log = log + "XXX Previous License expired!\r\n" + noLicFile;
                            return VALIDATE.EXPIRED;
                        }
                        System.IO.StreamReader sr = new System.IO.StreamReader(mLicenseFileName, System.Text.Encoding.UTF8);
                        strLcns = sr.ReadToEnd();
                        sr.Close();
                    }
                }
                if (string.IsNullOrEmpty(strLcns))
                {
                    log = log + noLicFile;
                    return VALIDATE.NOFILE;
                }
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(strLcns);

                // The signature is checked before any entry is read.
                bool bValidSig = validateSignature(doc, ref log);
                if (!bValidSig)
                {
                    log = log + "\r\n" + noLicFile;
                    return VALIDATE.NOSIG;
                }
                DateTime dateMax = DateTime.UtcNow;

                // Each MAC element is tried in turn by loading it into strMACAdd. The first that
                // matches a local adapter decides the outcome, since every path after a match
                // returns.
                var xnl = doc.GetElementsByTagName(mTagMAC);
                if (xnl != null)
                {
                    for (int i = 0; i < xnl.Count; i++)
                    {
                        strMACAdd = xnl[i].InnerText;
                        XmlNode nd = xnl[i];
                        if (!validateMACaddress())
                        {
                            continue;
                        }
                        // xnl is reused for the plug-in entries. The outer loop never resumes,
                        // because this branch always returns.
                        xnl = doc.GetElementsByTagName(mTag);
                        if (xnl != null)
                        {
                            int n = xnl.Count;
                            for (int j = 0; j < xnl.Count; j++)
                            {
                                nd = xnl[j];
                                int bWarn = 100;
                                string reqApp = nd.Attributes[mTagPlugin].Value;
                                // Plug-in names are compared ignoring case, and entries for other
                                // plug-ins are skipped.
                                if (string.Compare(reqApp, appName, true) == 0)
                                {
                                    // Supported holds a last support date. A build stamped after
                                    // it is refused even when the license itself has not expired.
                                    System.Xml.XmlAttribute atSupport = nd.Attributes["Supported"];
                                    if (atSupport != null)
                                    {
                                        DateTime lastEdit = DateTime.Now.AddDays(5);
                                        valleBex.parseSSIDate(atSupport.Value, ref lastEdit);
                                        DateTime buildTime = Timestamp.BuildAt;
                                        {
                                            if (lastEdit < buildTime)
                                            {
                                                log = "XXX Unlicensed version beyond support and updates, please downgrade to build prior to (" + lastEdit.ToString("dd MMMM yyyy") + ") or contact Alex to renew!";
                                                return VALIDATE.EXPIRED;
                                            }
                                        }
                                    }
                                    string strPluginExpiry = nd.InnerText;
                                    // PERMANENT entries are cached as VALID for one day.
                                    if (string.Compare(strPluginExpiry, "PERMANENT", true) == 0)
                                    {
                                        mChecked = VALIDATE.VALID;
                                        mExpiry = dateTest.AddDays(1);
                                        return VALIDATE.VALID;
                                    }
                                    // Entries look like A:date or A:date:HHMM. Only the first
                                    // space-separated token decides, because both branches below
                                    // return.
                                    string[] strAry = strPluginExpiry.Split(" ".ToCharArray());
                                    int un = strAry.GetUpperBound(0);

                                    for (int k = 0; k <= un; k++)
                                    {
                                        string[] strSub = strAry[k].Split(":".ToCharArray());
                                        // A token without a colon throws here and ends as NOFILE.
                                        string strDate = strSub[1];

                                        valleBex.parseSSIDate(strDate, ref dateMax);
                                        TimeSpan diff = dateMax - dateTest;

                                        // TimeSpan.Days truncates, and one is added. Example: an
                                        // expiry 3 days 10 hours ahead gives Days 3 and leftDays
                                        // 4. An expiry 3 days past gives Days -3 and leftDays -2,
                                        // which is expired.
                                        int leftDays = diff.Days + 1;
                                        if (leftDays >= 0)
                                        {
                                            // A third part is an HHMM time on the expiry day.
                                            // Example: a token ending in :1430 expires at 14:30 on
                                            // that date and is cached until 14:31. A later current
                                            // time goes through licenseExpired and returns
                                            // EXPIRED.
                                            if (strSub.GetUpperBound(0) > 1)
                                            {
                                                string strSubDate = strSub[2];
                                                dateMax = new DateTime(dateMax.Year, dateMax.Month, dateMax.Day, int.Parse(strSubDate.Substring(0, 2)), int.Parse(strSubDate.Substring(2, 2)), 0);
                                                if (dateTest > dateMax)
                                                {
                                                    licenseExpired();
                                                    return VALIDATE.EXPIRED;
                                                }
                                                mExpiry = dateMax.AddMinutes(1);
                                                mChecked = VALIDATE.VALID;
                                                return VALIDATE.VALID;
                                            }
                                            // Fewer than eight days left triggers a warning. With
                                            // bWarn at 100, those leftDays values take the message
                                            // box branch.
                                            if (leftDays < 8)
                                            {
                                                if (bWarn >= leftDays)
                                                {
                                                    string mess = ggAssemblyInfo.mName + " plug-in soon to expire! Contact ZenviNia or reseller for renewal.  Days left: " + leftDays;
                                                    if (leftDays == bWarn)
                                                    {
                                                        valleBex.printMessage(mess);
                                                    }
                                                    else
                                                    {
                                                        MsgBox.Show(mess, "License Expiry", MessageBoxType.Warning);
                                                    }
                                                }
                                            }
                                            // Stores the remaining days in the drawing options and
                                            // caches VALID for 25 minutes from now.
                                            DrawOptionsHolder.Instance.DrawOptions.daysLicenceLeft = leftDays;
                                            mExpiry = DateTime.UtcNow.AddMinutes(25);
                                            mChecked = VALIDATE.VALID;
                                            return VALIDATE.VALID;
                                        }
                                        else
                                        {
                                            // validate does not cache an expired entry: mChecked
                                            // is left as it is, so the next call checks again.
                                            log = log + ggAssemblyInfo.mName + " license expired.  To renew contact ZenviNia or reseller.";
                                            if (bWarn < leftDays)
                                            {
                                                mMsgBox = true;
                                            }
                                            DrawOptionsHolder.Instance.DrawOptions.daysLicenceLeft = leftDays;
                                            return VALIDATE.EXPIRED;
                                        }
                                    }
                                }
                            }
                            // A matching MAC was found, but no entry names this plug-in.
                            log = log + appname + " Plugin not identified in license file...";
                            return VALIDATE.INVALID;

                        }
                    }
                    // No MAC entry matched any local adapter.
                    valleBex.printMessage("No matching MAC address matching license file.\r\nLicense files are validated to individual computers where license was requested.\r\nPlease run "+ ZenviNia.JalroRel.Plugin.cmdReqLicenseStructDraw.mCmdName + " or contact Alex for more information");
                    return VALIDATE.INVALID;
                }
            }
            catch (Exception)
            {
            }
            return VALIDATE.NOFILE;
        }

        /// <summary>
        /// Marks the cache as expired and its time as past, so the next validateFile call validates
        /// again. Always returns true.
        /// </summary>
        internal bool licenseExpired()
        {
            mChecked = VALIDATE.EXPIRED;
            mExpiry = DateTime.UtcNow.AddMinutes(-1);
            return true;
        }

        //Support
        internal bool updateLicenseFile()
        {
            // Installs a license file the user picks. The current file is backed up under its name
            // with old appended, and the picked text is rebuilt under a bare License root. The
            // result goes to the shared path when it has a Firm element and to the license path
            // otherwise, and is then validated.
            Init();
            Rhino.UI.OpenFileDialog openFileDialog1 = new Rhino.UI.OpenFileDialog();
            openFileDialog1.Filter = "ZenviNia License File (*.xml)|*.XML";
            if (!openFileDialog1.ShowOpenDialog()) return false;
            string errmsg = "Unable to update license file.  Manually copy target license file to :" + mLicenseFolder + ".  Note Folder may be hidden!";
            // If the user picks the live license file itself, it is first moved to the new name,
            // so the backup step below does not move away the file about to be read.
            if (string.Compare(openFileDialog1.FileName, mLicenseFileName, true) == 0)
            {
                if (System.IO.File.Exists(mLicenseFileName + "new"))
                    System.IO.File.Delete(mLicenseFileName + "new");
                System.IO.File.Move(openFileDialog1.FileName, mLicenseFileName + "new");
                openFileDialog1.FileName = mLicenseFileName + "new";
            }
            if (!System.IO.Directory.Exists(mLicenseFolder))
            {
                System.IO.DirectoryInfo info = System.IO.Directory.CreateDirectory(mLicenseFolder);
                if (!System.IO.Directory.Exists(mLicenseFolder))
                {
                    MsgBox.Show(errmsg, "Error", MessageBoxType.Error);
                    return false;
                }
            }
            // Keeps one previous license as a backup. If the rename left the file in place,
            // installation stops.
            if (System.IO.File.Exists(mLicenseFileName))
            {
                if (System.IO.File.Exists(mLicenseFileName + "old"))
                    System.IO.File.Delete(mLicenseFileName + "old");
                System.IO.File.Move(mLicenseFileName, mLicenseFileName + "old");
                if (System.IO.File.Exists(mLicenseFileName))
                {
                    return false;
                }
            }
            System.IO.StreamReader sr = new System.IO.StreamReader(openFileDialog1.FileName, System.Text.Encoding.UTF8);
            string strLcns2 = sr.ReadToEnd();
            sr.Close();

            // Rebuilds the document from its third line on, skipping further lines that start with
            // <Lic and empty lines, under a bare declaration and a License start tag. Example: the
            // lines declaration, <License>, <MAC>…, </License> keep everything from the MAC line
            // onward. Splitting on newline leaves any carriage returns on the kept lines. A file
            // of two lines or fewer leaves only the header, which fails to parse and goes to the
            // catch.
            string[] strAry2 = strLcns2.Split("\n".ToCharArray());
            string strNew = "<?xml version=\"1.0\"?>\n<License>\n";
            int i = 2;
            int n = strAry2.GetUpperBound(0) + 1;
            while (i < n && (strAry2[i].Trim().StartsWith("<Lic") || strAry2[i] == "")) i++;
            for (; i < n; i++)
            {
                if (strAry2[i] != "") strNew = strNew + strAry2[i] + "\n";
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(strNew);
                XmlTextWriter xr;
                XmlNodeList xnl = doc.GetElementsByTagName("Firm");
                // A Firm element marks a company license, which goes to the shared file.
                string file = xnl != null && xnl.Count > 0 ? mFloatingLicenseFileName : mLicenseFileName;

                // The target is overwritten without a backup when it is the shared file; only the
                // per-machine file was backed up above.
                xr = new XmlTextWriter(file, System.Text.Encoding.UTF8);
                xr.Formatting = Formatting.Indented;
                doc.WriteTo(xr);
                xr.Flush();
                xr.Close();
                if (System.IO.File.Exists(file))
                {
                    // The file text is passed as the log, so validation messages are appended
                    // after it. A cached outcome still inside mExpiry is returned as it is,
                    // without reading the new file.
                    if (validateFile(true, ggAssemblyInfo.mName, ref strLcns2) == VALIDATE.VALID)
                    {
                        Rhino.UI.Dialogs.ShowMessage("Successful License Installation", "Success", ShowMessageButton.OK, ShowMessageIcon.Information);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // On an exception, the picked text and any appended log are copied to the
                // clipboard for support.
                if (!string.IsNullOrEmpty(strLcns2))
                {
                    System.Windows.Forms.Clipboard.SetText(strLcns2);
                    Rhino.UI.Dialogs.ShowMessage("Error in License update.  Please paste Clipboard contents in email back to support@vendor.example", "Error", ShowMessageButton.OK, ShowMessageIcon.Error);
                }
                return false;
            }
            // Reached when validation did not return VALID.
            MsgBox.Show("Unsuccessful license installation, please run license request command again or contact Alex.", "Error", MessageBoxType.Error);
            return false;
        }
    }
}
