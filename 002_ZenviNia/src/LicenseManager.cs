/*
 * Manages the plugin's license: it builds a license request, checks a signed license file, asks a
 * license server for short leases and imports license files picked by the user. Initialize picks a
 * writable data folder and sets the shared file paths, and every check starts by calling it.
 * ReadLicense checks an XML license's RSA signature, its MAC entries and its product item, then
 * caches a good result in ValidUntil and LicenseStatus. CheckLicense tries ReadLicense first,
 * then, if a network license file exists, asks the server for a lease built by
 * CreateLicenseRequest, with at most one attempt per minute. The public Validate methods wrap
 * CheckLicense and print or return its message.
 */
using ZenviNia.GGWebServer;
using Rhino;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.Text;
using System.Xml;

/// <summary>
/// Keeps its state mostly in static fields, so all callers share one license state; the constructor
/// only records the instance used by the static request builders.
/// </summary>
internal class LicenseManager
{
    /// <summary>
    /// Set by the constructor; CreateLicenseRequest calls Instance.Initialize, so a LicenseManager
    /// must be constructed before BuildLicenseRequest or a server check runs.
    /// </summary>
    internal static LicenseManager Instance = null;
    /// <summary>
    /// Filled by Initialize with the chosen per-machine, roaming, local or user-picked folder; all
    /// license file paths are built from it.
    /// </summary>
    private static string dataFolder = "";
    private static string licenseFilePath = "";
    private static string networkLicenseFilePath = "";
    private static string reserveFilePath = "";
    private static string alternateFilePath = "";
    /// <summary>
    /// Public RSA key in XML form, loaded by VerifySignature to check every license document.
    /// </summary>
    private static string publicKeyXml = StringTable.nqc(29218);
    /// <summary>
    /// Cache horizon: while it lies in the future, CheckLicense and ReadLicense return the stored
    /// LicenseStatus without reading any file. It starts one day in the past so the first check
    /// always reads the license.
    /// </summary>
    private static DateTime ValidUntil { get; set; } = DateTime.UtcNow.AddDays(-1);
    /// <summary>
    /// Time of the last server attempt; CheckLicense waits at least one minute between attempts. It
    /// starts two minutes back, so the first attempt is not held back.
    /// </summary>
    private static DateTime lastServerCheck = DateTime.UtcNow.AddMinutes(-2);
    /// <summary>
    /// Time of the last online refresh; ValidateAndRefresh swaps it into lastServerCheck for its
    /// retry so the throttle counts from that refresh.
    /// </summary>
    private static DateTime lastOnlineCheck = lastServerCheck;
    /// <summary>
    /// Shared MAC address text: LoadMacAddress fills it from the machine, and ReadLicense
    /// overwrites it with each MAC entry it tests, so its value depends on which ran last.
    /// </summary>
    internal static string MacAddress = StringTable.nqc(28975);
    internal static string LicenseItemElement = StringTable.nqc(28965);
    internal static string MacElementName = StringTable.nqc(28977);
    internal static string RootElementName = StringTable.nqc(28981);
    internal static string ProductAttributeName = StringTable.nqc(28877);
    internal static string ValueAttributeName = StringTable.nqc(28869);
    /// <summary>
    /// Last validation outcome, reused while ValidUntil is in the future; TAMPER blocks every later
    /// CheckLicense call.
    /// </summary>
    internal static VALIDATE LicenseStatus = VALIDATE.NOFILE;
    /// <summary>
    /// Set by ReadLicense when an expired item should raise a dialog, read by CheckLicense and
    /// cleared at the start of each check.
    /// </summary>
    internal static bool ShowExpiryWarning = false;

    /// <summary>
    /// True only when neither license file existed at Initialize on a supported Rhino version;
    /// ImportLicenseFile clears it for its check and then restores it.
    /// </summary>
    internal bool IsFirstRun = false;
    internal string Organization = "";
    /// <summary>
    /// Set only by IsInstalledFrom when the plugin's path lies in the temp folder.
    /// </summary>
    private bool installedFromTempFolder = false;
    /// <summary>
    /// Guards Initialize so the folder search and any folder dialog run once; it is reset only when
    /// the user cancels the folder dialog.
    /// </summary>
    private bool initialized = false;

    internal LicenseManager()
    {
        Instance = this;
    }

    /// <summary>
    /// Prints the data folder path and asks the OS shell to show it, using a different program and
    /// argument form on macOS. Launch errors are ignored.
    /// </summary>
    internal void OpenDataFolder()
    {
        ZenviNia.valleBex.printMessage(StringTable.nqc(110) + dataFolder);
        bool onMac = HostUtils.RunningOnOSX;
        try
        {
            if (onMac)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(StringTable.nqc(1668), StringTable.nqc(1681) + dataFolder + StringTable.nqc(2556)) { UseShellExecute = true };
                Process.Start(startInfo);
            }
            else
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(StringTable.nqc(2544), dataFolder) { UseShellExecute = true };
                Process.Start(startInfo);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Takes the physical address of the first network interface whose address text is not empty,
    /// in the order the OS lists them. If all are empty, MacAddress ends up holding the last empty
    /// value and a message is printed; with no interfaces it keeps its old value.
    /// </summary>
    internal static void LoadMacAddress()
    {
        try
        {
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                MacAddress = networkInterface.GetPhysicalAddress().ToString();
                if (!string.IsNullOrEmpty(MacAddress))
                    return;
            }
            ZenviNia.valleBex.printMessage(StringTable.nqc(2433));
        }
        catch (Exception e)
        {
            ZenviNia.valleBex.printMessage(StringTable.nqc(2488) + e.StackTrace);
            ZenviNia.valleBex.printMessage(e.Message);
            ZenviNia.valleBex.printMessage(StringTable.nqc(2433));
        }
    }

    /// <summary>
    /// Compares the current MacAddress, ignoring case, with each interface's address, so a license
    /// matches if any adapter on the machine carries the licensed MAC. Empty adapter addresses are
    /// skipped, so an empty MacAddress never matches.
    /// </summary>
    internal static bool MatchesMacAddress()
    {
        try
        {
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                string address = networkInterface.GetPhysicalAddress().ToString();
                if (!string.IsNullOrEmpty(address) && string.Compare(MacAddress, address, true) == 0)
                    return true;
            }
            return false;
        }
        catch (Exception e)
        {
            ZenviNia.valleBex.printMessage(StringTable.nqc(2401) + e.StackTrace);
            ZenviNia.valleBex.printMessage(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns true only when the local license file existed and was deleted; a missing file or a
    /// failed delete gives false, and a failed delete also prints the path.
    /// </summary>
    internal static bool DeleteLicenseFile()
    {
        if (File.Exists(licenseFilePath))
        {
            try
            {
                File.Delete(licenseFilePath);
                ZenviNia.valleBex.printMessage(StringTable.nqc(2189));
                return true;
            }
            catch
            {
                ZenviNia.valleBex.printMessage(StringTable.nqc(2215) + licenseFilePath);
            }
        }
        return false;
    }

    /// <summary>
    /// Removes the network license file if present and prints the outcome; the result is false on
    /// every path.
    /// </summary>
    internal static bool DeleteSignedLicenseFile()
    {
        if (File.Exists(networkLicenseFilePath))
        {
            try
            {
                File.Delete(networkLicenseFilePath);
                ZenviNia.valleBex.printMessage(StringTable.nqc(2156));
            }
            catch
            {
                ZenviNia.valleBex.printMessage(StringTable.nqc(2065) + networkLicenseFilePath);
            }
        }
        return false;
    }

    /// <summary>
    /// Builds the full request for manual licensing: minutes 0 selects the 32-day request that
    /// lists every detected product.
    /// </summary>
    internal static string BuildLicenseRequest(string product, string version)
    {
        return CreateLicenseRequest(product, version, 0);
    }

    /// <summary>
    /// Returns the request as indented XML holding the machine name, the organization or domain,
    /// the MAC, the current date, host flags and one item per product. With minutes above zero it
    /// returns early with only the main product, leased until now plus minutes, and skips the
    /// clipboard. With zero it scans install, package and program folders, adding each product name
    /// once through the products set.
    /// </summary>
    private static string CreateLicenseRequest(string product, string version, int minutes)
    {
        // Needs the data folder paths, and Instance must already exist.
        Instance.Initialize();
        // An empty product or version argument falls back to the running plugin's own id and
        // version.
        string productId = string.IsNullOrEmpty(product) ? AppInfo.ProductId : product;
        string productVersion = string.IsNullOrEmpty(version) ? AppInfo.ProductVersion : version;
        // Refreshes MacAddress from the machine, since ReadLicense may have left it holding a
        // value read from a license file.
        LoadMacAddress();
        string licensePath = licenseFilePath;

        XmlDocument document = new XmlDocument();
        XmlDeclaration declaration = document.CreateXmlDeclaration(StringTable.nqc(3913), null, null);
        document.AppendChild(declaration);
        XmlElement root = document.CreateElement(RootElementName);
        document.AppendChild(root);

        XmlElement computer = document.CreateElement(StringTable.nqc(3933));
        // A fixed default stays in place if the machine name cannot be read.
        computer.InnerText = StringTable.nqc(3946);
        try
        {
            computer.InnerText = Environment.MachineName;
        }
        catch (Exception)
        {
        }
        root.AppendChild(computer);

        // Only one of the two elements is written: the organization when Rhino has one, otherwise
        // the user's Windows domain.
        string organization = RhinoApp.LicenseUserOrganization;
        if (!string.IsNullOrEmpty(organization))
        {
            XmlElement organizationElement = document.CreateElement(StringTable.nqc(3877));
            organizationElement.InnerText = organization;
            root.AppendChild(organizationElement);
        }
        else
        {
            XmlElement domainElement = document.CreateElement(StringTable.nqc(3715));
            domainElement.InnerText = Environment.UserDomainName;
            root.AppendChild(domainElement);
        }

        XmlElement macElement = document.CreateElement(MacElementName);
        macElement.InnerText = MacAddress;
        root.AppendChild(macElement);

        DateTime now = DateTime.UtcNow;
        // Default lease is 32 days; a positive minutes value replaces it, so minutes = 25 gives an
        // expiry 25 minutes from now.
        DateTime expiry = now.AddDays(32);
        if (minutes > 0)
            expiry = now.AddMinutes(minutes);

        XmlElement dateElement = document.CreateElement(StringEncryption.Decrypt(StringTable.nqc(3738)));
        dateElement.InnerText = ZenviNia.valleBex.ggDateToString(now, false);
        root.AppendChild(dateElement);

        XmlElement hostElement = document.CreateElement(StringTable.nqc(3705));
        // Version attribute joins major and minor, so Rhino 8.5 gives "8", a separator and "5".
        hostElement.SetAttribute(StringTable.nqc(3711), RhinoApp.Version.Major.ToString() + StringTable.nqc(3599) + RhinoApp.Version.Minor.ToString());
        if (RhinoApp.IsCloudZooNode)
            hostElement.SetAttribute(StringTable.nqc(3585), StringTable.nqc(3602));
        if (HostUtils.RunningOnOSX)
            hostElement.SetAttribute(StringTable.nqc(12728), StringTable.nqc(3602));
        root.AppendChild(hostElement);

        HashSet<string> products = new HashSet<string>();
        Dictionary<string, Guid> pluginIds = new Dictionary<string, Guid>();

        // Short lease path used by CheckLicense: one item for the requested product, tagged with
        // the plugin's own version whatever product was asked for.
        if (minutes > 0)
        {
            string content = StringTable.nqc(12721) + ZenviNia.valleBex.ggDateToString(expiry, true);
            XmlElement item = document.CreateElement(LicenseItemElement);
            item.SetAttribute(ProductAttributeName, productId);
            item.SetAttribute(ValueAttributeName, AppInfo.ProductVersion);
            item.InnerText = content;
            root.AppendChild(item);
            // Serialized here and returned at once, so the folder scans below and the clipboard
            // copy do not run for server leases.
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            writer.Formatting = Formatting.Indented;
            document.WriteTo(writer);
            writer.Flush();
            writer.Close();
            return stringWriter.ToString();
        }

        // Only a sibling path, made by adding a suffix to the license file name, is deleted here;
        // the license file itself is left alone, and licensePath is a local copy.
        if (File.Exists(licensePath))
        {
            licensePath += StringTable.nqc(12500);
            if (File.Exists(licensePath))
                File.Delete(licensePath);
        }

        string expiryText = ZenviNia.valleBex.ggDateToString(expiry, false);
        // The set is still empty at this point, so this adds the main product whenever productId
        // is not empty. One special product name gets a fixed body instead of a dated one.
        if (!string.IsNullOrEmpty(productId) && !products.Contains(productId))
        {
            XmlElement item = document.CreateElement(LicenseItemElement);
            item.SetAttribute(ProductAttributeName, productId);
            item.SetAttribute(ValueAttributeName, productVersion);
            item.InnerText = string.Compare(productId, StringTable.nqc(12342), true) == 0 ? StringTable.nqc(14286) : StringTable.nqc(12721) + expiryText;
            root.AppendChild(item);
            products.Add(productId);
        }

        // The set keeps folder paths distinct; the plugin's own assembly folder always comes
        // first.
        HashSet<string> folders = new HashSet<string>();
        string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        folders.Add(folder);

        // Roots searched two levels deep: both Program Files trees, a per-user local folder, and
        // every subfolder of that local folder. Subfolders whose lower-case name starts with a
        // given prefix are added as product folders.
        List<string> installRoots = new List<string>();
        installRoots.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringTable.nqc(14296)));
        installRoots.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringTable.nqc(14296)));
        string localRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringTable.nqc(14295), StringTable.nqc(14155));
        installRoots.Add(localRoot);
        if (Directory.Exists(localRoot))
            installRoots.AddRange(Directory.GetDirectories(localRoot));
        foreach (string installRoot in installRoots)
        {
            if (!Directory.Exists(installRoot))
                continue;
            foreach (DirectoryInfo directory in new DirectoryInfo(installRoot).GetDirectories())
            {
                if (directory.Name.ToLower().StartsWith(StringTable.nqc(14148)))
                    folders.Add(directory.FullName);
            }
        }

        // Package files under the roaming folder are searched recursively. Those under a folder
        // for the current Rhino major version (for Rhino 8: separator, "8", suffix, separator)
        // come first, then the rest, each in descending path order. Because a name is added only
        // once, the version-specific copy of a package wins.
        string packagesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.nqc(15684), StringTable.nqc(15707));
        if (Directory.Exists(packagesFolder))
        {
            DirectoryInfo packages = new DirectoryInfo(packagesFolder);
            IOrderedEnumerable<FileInfo> packageFiles = packages.GetFiles(StringTable.nqc(15720), SearchOption.AllDirectories).OrderByDescending(file => file.FullName);
            string versionFolder = Path.DirectorySeparatorChar.ToString() + RhinoApp.Version.Major.ToString() + StringTable.nqc(15726) + Path.DirectorySeparatorChar.ToString();
            List<FileInfo> preferred = new List<FileInfo>();
            List<FileInfo> others = new List<FileInfo>();
            foreach (FileInfo file in packageFiles)
            {
                if (file.FullName.Contains(versionFolder))
                    preferred.Add(file);
                else
                    others.Add(file);
            }
            preferred.AddRange(others.OrderByDescending(file => file.FullName));
            foreach (FileInfo file in preferred)
            {
                string name = Path.GetFileNameWithoutExtension(file.Name);
                // Skips the main product, already listed with its own version, and any name
                // already added.
                if (string.Compare(productId, name, true) == 0 || products.Contains(name))
                    continue;
                // From packages only names with a given prefix, or the one special name, become
                // items.
                if (name.StartsWith(StringTable.nqc(15713)) || string.Compare(name, StringTable.nqc(12342), true) == 0)
                {
                    XmlElement item = document.CreateElement(LicenseItemElement);
                    item.SetAttribute(ProductAttributeName, name);
                    item.SetAttribute(ValueAttributeName, GetPluginVersion(name, file.FullName, pluginIds));
                    item.InnerText = string.Compare(name, StringTable.nqc(12342), true) == 0 ? StringTable.nqc(14286) : StringTable.nqc(12721) + expiryText;
                    root.AppendChild(item);
                    products.Add(name);
                }
            }
        }

        // Every matching file in the collected folders becomes an item unless its name is already
        // listed; unlike packages, there is no prefix filter here.
        foreach (string path in folders)
        {
            DirectoryInfo directory = new DirectoryInfo(path);
            foreach (FileInfo file in directory.GetFiles(StringTable.nqc(15720)))
            {
                string name = Path.GetFileNameWithoutExtension(file.Name);
                if (string.Compare(productId, name, true) == 0 || products.Contains(name))
                    continue;
                XmlElement item = document.CreateElement(LicenseItemElement);
                item.SetAttribute(ProductAttributeName, name);
                item.SetAttribute(ValueAttributeName, GetPluginVersion(name, file.FullName, pluginIds));
                item.InnerText = string.Compare(name, StringTable.nqc(12342), true) == 0 ? StringTable.nqc(14286) : StringTable.nqc(12721) + expiryText;
                root.AppendChild(item);
                products.Add(name);
            }
        }

        // Searches program subfolders in descending name order and adds at most one item: the
        // first one holding one of the two candidate assemblies wins, through the break.
        string programFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringTable.nqc(15716));
        if (Directory.Exists(programFolder))
        {
            DirectoryInfo programDirectory = new DirectoryInfo(programFolder);
            foreach (DirectoryInfo directory in programDirectory.GetDirectories().OrderByDescending(subDirectory => subDirectory.Name))
            {
                if (!directory.Name.ToLower().Contains(StringTable.nqc(15743)))
                    continue;
                // Tries a second subfolder name when the first is missing, and likewise a second
                // assembly file name.
                folder = Path.Combine(directory.FullName, StringTable.nqc(15537), StringTable.nqc(15448));
                if (!Directory.Exists(folder))
                    folder = Path.Combine(directory.FullName, StringTable.nqc(15537), StringTable.nqc(15486));
                if (!Directory.Exists(folder))
                    continue;
                string assemblyPath = Path.Combine(folder, StringTable.nqc(15365));
                if (!File.Exists(assemblyPath))
                    assemblyPath = Path.Combine(folder, StringTable.nqc(15401));
                if (File.Exists(assemblyPath))
                {
                    XmlElement item = document.CreateElement(LicenseItemElement);
                    item.SetAttribute(ProductAttributeName, StringTable.nqc(15448));
                    try
                    {
                        // The version comes from loading the assembly; if loading fails, a fixed
                        // placeholder version is written instead.
                        Assembly assembly = Assembly.LoadFrom(assemblyPath);
                        item.SetAttribute(ValueAttributeName, assembly.GetName().Version.ToString());
                    }
                    catch (Exception)
                    {
                        item.SetAttribute(ValueAttributeName, StringTable.nqc(15410));
                    }
                    item.InnerText = StringTable.nqc(12721) + expiryText;
                    root.AppendChild(item);
                    break;
                }
            }
        }

        // Uses a fixed path when the folder is not under Program Files.
        folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringTable.nqc(9104));
        if (!Directory.Exists(folder))
            folder = StringTable.nqc(9123);
        if (Directory.Exists(folder))
        {
            DirectoryInfo directory = new DirectoryInfo(folder);
            foreach (FileInfo file in directory.GetFiles(StringTable.nqc(9031)))
            {
                if (!file.Name.StartsWith(StringTable.nqc(15713), true, CultureInfo.CurrentCulture))
                    continue;
                // Drops the last four characters, the extension length this code assumes. If the
                // remaining name then ends in four digits, as in Abc1234, those digits are dropped
                // too, giving Abc. A name shorter than four characters makes Substring throw, and
                // the empty catch skips that file.
                string name = file.Name.Substring(0, file.Name.Length - 4);
                try
                {
                    string baseName = name.Substring(0, name.Length - 4);
                    string suffix = name.Substring(name.Length - 4, 4);
                    int year;
                    if (int.TryParse(suffix, out year))
                        name = baseName;
                    // HashSet.Add returns false for a name already listed, so versions differing
                    // only in the digit suffix produce one item.
                    if (products.Add(name))
                    {
                        XmlElement item = document.CreateElement(LicenseItemElement);
                        item.SetAttribute(ProductAttributeName, name);
                        try
                        {
                            Assembly assembly = Assembly.LoadFrom(file.FullName);
                            item.SetAttribute(ValueAttributeName, assembly.GetName().Version.ToString());
                        }
                        catch (Exception)
                        {
                            item.SetAttribute(ValueAttributeName, StringTable.nqc(15410));
                        }
                        item.InnerText = StringTable.nqc(12721) + expiryText;
                        root.AppendChild(item);
                    }
                }
                catch
                {
                }
            }
        }

        try
        {
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            writer.Formatting = Formatting.Indented;
            document.WriteTo(writer);
            string request = stringWriter.ToString();
            // The full request is copied to the clipboard for the user to send and is also
            // returned. If writing fails, the exception message is returned in its place.
            ZenviNia.valleBex.SetClipboardText(request);
            return request;
        }
        catch (Exception e)
        {
            ZenviNia.valleBex.printMessage(StringTable.nqc(8978) + e.StackTrace);
            ZenviNia.valleBex.printMessage(e.Message);
            return e.Message;
        }
    }

    /// <summary>
    /// Uses Rhino's registered plugin info when the name has an id in pluginIds; otherwise it loads
    /// the file and reads its assembly version. Any failure or empty version gives a fixed
    /// placeholder.
    /// </summary>
    private static string GetPluginVersion(string name, string path, Dictionary<string, Guid> pluginIds)
    {
        string version = "";
        try
        {
            Guid pluginId;
            if (pluginIds.TryGetValue(name, out pluginId))
            {
                Rhino.PlugIns.PlugInInfo info = Rhino.PlugIns.PlugIn.GetPlugInInfo(pluginId);
                if (info != null)
                    return info.Version;
            }
            Assembly assembly = Assembly.LoadFrom(path);
            version = assembly.GetName().Version.ToString();
        }
        catch
        {
        }
        if (string.IsNullOrEmpty(version))
            return StringTable.nqc(9546);
        return version;
    }

    internal static void DoNothing()
    {
    }

    internal static bool IsSupported()
    {
        return true;
    }

    /// <summary>
    /// Checks without a product argument, so the plugin's own id is used, and may contact the
    /// server. Any message is printed, even when the result is VALID.
    /// </summary>
    internal VALIDATE ValidateLicense()
    {
        string message = "";
        VALIDATE result = ValidateWithRetry(true, "", ref message);
        if (!string.IsNullOrEmpty(message))
            ZenviNia.valleBex.printMessage(message);
        return result;
    }

    /// <summary>
    /// Unlike ValidateLicense, this goes through ValidateLicenseFile, which retries the server on a
    /// flagged network license.
    /// </summary>
    internal VALIDATE ValidateLicenseWithReport()
    {
        string message = "";
        VALIDATE result = ValidateLicenseFile(ref message);
        if (!string.IsNullOrEmpty(message))
            ZenviNia.valleBex.printMessage(message);
        return result;
    }

    /// <summary>
    /// With a network license file, it checks the license and may lease from the server for a fixed
    /// product name. A VALID result clears the message. A non-valid result with no message is
    /// returned as is. Otherwise the status is set to EXPIRED, and if the file's first matching
    /// element carries a given attribute value, it retries once with the throttle bypassed. Without
    /// a network file, only the local license is checked for the plugin's own id.
    /// </summary>
    internal VALIDATE ValidateLicenseFile(ref string message)
    {
        Initialize();
        VALIDATE result = VALIDATE.VALID;
        if (File.Exists(networkLicenseFilePath))
        {
            result = CheckLicense(true, StringTable.nqc(9553), ref message);
            if (result == VALIDATE.VALID)
            {
                message = "";
                return result;
            }
            if (string.IsNullOrEmpty(message))
                return result;
            // Set before the retry so a cached VALID status cannot be returned by CheckLicense.
            LicenseStatus = VALIDATE.EXPIRED;

            StreamReader reader = new StreamReader(networkLicenseFilePath, Encoding.UTF8);
            string content = reader.ReadToEnd();
            reader.Close();
            XmlDocument document = new XmlDocument();
            document.LoadXml(content);
            XmlNodeList nodes = document.GetElementsByTagName(StringTable.nqc(9583));
            if (nodes.Count > 0)
            {
                XmlAttribute attribute = nodes[0].Attributes[StringTable.nqc(11804)];
                if (attribute != null && string.Compare(attribute.Value, StringTable.nqc(23360), true) == 0)
                {
                    // MinValue plus one minute is always in the past, so the retry is not held
                    // back by the one-minute throttle.
                    lastServerCheck = DateTime.MinValue;
                    result = CheckLicense(true, StringTable.nqc(9553), ref message);
                    if (result != VALIDATE.VALID && !string.IsNullOrEmpty(message))
                    {
                        LicenseStatus = VALIDATE.EXPIRED;
                        ZenviNia.valleBex.printMessage(message);
                    }
                    return result;
                }
            }
            return result;
        }
        // Without a network license file, CheckLicense never contacts the server even with true
        // here, so false only makes that explicit.
        result = CheckLicense(false, AppInfo.ProductId, ref message);
        if (result != VALIDATE.VALID && !string.IsNullOrEmpty(message))
            ZenviNia.valleBex.printMessage(message);
        return result;
    }

    internal VALIDATE ValidateOnline()
    {
        string message = "";
        VALIDATE result = ValidateAndRefresh(ref message);
        if (!string.IsNullOrEmpty(message))
            ZenviNia.valleBex.printMessage(message);
        return result;
    }

    /// <summary>
    /// Turns a VALIDIFC result into VALID. On any other failure it expires the cache and retries
    /// once with the throttle timed from the last online refresh; it then restores the previous
    /// lastServerCheck and records this refresh.
    /// </summary>
    internal VALIDATE ValidateAndRefresh(ref string message)
    {
        VALIDATE result = CheckLicense(true, "", ref message);
        if (result != VALIDATE.VALID)
        {
            if (result == VALIDATE.VALIDIFC)
            {
                message = "";
                return VALIDATE.VALID;
            }
            message = "";
            // A time in the past makes CheckLicense skip its cache and read the license again.
            ValidUntil = DateTime.UtcNow.AddMinutes(-1);
            DateTime previousCheck = lastServerCheck;
            lastServerCheck = lastOnlineCheck;
            if (ValidateWithRetry(true, StringTable.nqc(23215), ref message) == VALIDATE.VALID)
            {
                // Marks a lease won by this refresh, so a later ValidateWithRetry sees VALIDIFC
                // and checks again.
                LicenseStatus = VALIDATE.VALIDIFC;
                result = VALIDATE.VALID;
            }
            lastServerCheck = previousCheck;
            lastOnlineCheck = DateTime.UtcNow;
        }
        return result;
    }

    internal string GetTempFolder()
    {
        // The temp subfolder name is stored encrypted and decrypted on each call.
        string folder = Path.Combine(Path.GetTempPath(), StringEncryption.Decrypt(StringTable.nqc(23218)));
        return folder;
    }

    internal bool IsRunningUnderHost()
    {
        string processName = "";
        Version processVersion;
        HostUtils.GetCurrentProcessInfo(out processName, out processVersion);
        // True only when Rhino runs inside another process whose lower-case name contains a given
        // token.
        if (HostUtils.RunningAsRhinoInside && processName.ToLower().Contains(StringTable.nqc(22966)))
            return true;
        return false;
    }

    /// <summary>
    /// Returns true at once when hosted inside that process. Otherwise it compares the folder of
    /// path with the temp folder, ignoring case, and stores the answer in installedFromTempFolder;
    /// an empty path gives false and leaves the field unchanged.
    /// </summary>
    internal bool IsInstalledFrom(string path)
    {
        if (IsRunningUnderHost())
            return true;
        if (string.IsNullOrEmpty(path))
            return false;
        string folder = Path.GetDirectoryName(path);
        string tempFolder = GetTempFolder();
        bool result = string.Compare(tempFolder, folder, true) == 0;
        installedFromTempFolder = result;
        return result;
    }

    internal VALIDATE ValidateSilently(ref string message)
    {
        return ValidateWithRetry(true, "", ref message);
    }

    /// <summary>
    /// A VALIDIFC result marks a lease from ValidateAndRefresh; the status is set to EXPIRED and
    /// the check repeats once, so the caller gets a fresh result.
    /// </summary>
    private VALIDATE ValidateWithRetry(bool contactServer, string product, ref string message)
    {
        VALIDATE result = CheckLicense(contactServer, product, ref message);
        if (result == VALIDATE.VALIDIFC)
        {
            LicenseStatus = VALIDATE.EXPIRED;
            result = CheckLicense(contactServer, product, ref message);
        }
        return result;
    }

    /// <summary>
    /// Judges a folder writable only from its existence and its ReadOnly attribute; no write is
    /// attempted. Errors reading the attributes count as not writable.
    /// </summary>
    private bool IsWritableFolder(string folder)
    {
        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            return false;
        DirectoryInfo directory = new DirectoryInfo(folder);
        try
        {
            if (!directory.Exists)
                return false;
            if (directory.Attributes.HasFlag(FileAttributes.ReadOnly))
                return false;
            return true;
        }
        catch
        {
            return false;
        }
    }

    internal bool IsRhinoVersionSupported()
    {
        Version version = RhinoApp.Version;
        // Needs Rhino 9 or later, or Rhino 8 with minor above 32: 8.33 passes, 8.32 fails and 9.0
        // passes.
        return version.Major > 8 || (version.Major == 8 && version.Minor > 32);
    }

    /// <summary>
    /// Finds the data folder and sets all license file paths once. Folders are tried in order:
    /// per-machine, roaming, local, a saved setting, then a folder dialog. It returns false when
    /// the user cancels the dialog or an error occurs.
    /// </summary>
    internal bool Initialize()
    {
        if (initialized)
            return true;
        try
        {
            bool supported = IsRhinoVersionSupported();
            // Set before any dialog so calls made during setup return early instead of starting a
            // second search.
            initialized = true;
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!IsWritableFolder(folder))
            {
                folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (!IsWritableFolder(folder))
                {
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (!IsWritableFolder(folder))
                    {
                        string savedFolder = ZenviNia.SolviFenUtil.Instance.GetSetting(StringTable.nqc(24115), "");
                        if (string.IsNullOrEmpty(savedFolder) || !Directory.Exists(savedFolder))
                        {
                            Rhino.UI.Dialogs.ShowMessage(StringTable.nqc(24025), StringTable.nqc(23886), Rhino.UI.ShowMessageButton.OK, Rhino.UI.ShowMessageIcon.Information);
                            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                dataFolder = dialog.SelectedPath;
                                ZenviNia.SolviFenUtil.Instance.SetSetting(StringTable.nqc(24115), dataFolder);
                            }
                            else
                            {
                                // Cleared so the next call asks for a folder again.
                                initialized = false;
                                return false;
                            }
                        }
                        else
                            dataFolder = savedFolder;
                    }
                }
            }
            // A folder already chosen from the setting or the dialog is kept; otherwise a fixed
            // subfolder of the first writable base folder is used.
            if (string.IsNullOrEmpty(dataFolder))
                dataFolder = Path.Combine(folder, StringTable.nqc(23840));
            string roamingFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.nqc(23840));
            if (!Directory.Exists(dataFolder))
            {
                try
                {
                    Directory.CreateDirectory(dataFolder);
                }
                catch (Exception)
                {
                    // If the folder cannot be created, the roaming subfolder is used instead; a
                    // failure there is ignored, and later file access will fail.
                    dataFolder = roamingFolder;
                    if (!Directory.Exists(dataFolder))
                    {
                        try
                        {
                            Directory.CreateDirectory(dataFolder);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            licenseFilePath = Path.Combine(dataFolder, StringTable.nqc(23861));
            if (!File.Exists(licenseFilePath))
            {
                // Licenses left in the roaming subfolder take priority: if either license file
                // exists there and the local license file is absent from the chosen folder, the
                // data folder switches to roaming.
                if (File.Exists(Path.Combine(roamingFolder, StringTable.nqc(23861))) || File.Exists(Path.Combine(roamingFolder, StringTable.nqc(23767))))
                {
                    dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.nqc(23840));
                    licenseFilePath = Path.Combine(dataFolder, StringTable.nqc(23861));
                }
            }
            // Set after the possible switch, so the network, alternate and reserve paths all share
            // the final data folder.
            networkLicenseFilePath = Path.Combine(dataFolder, StringTable.nqc(23767));
            alternateFilePath = Path.Combine(dataFolder, StringTable.nqc(23638));
            reserveFilePath = Path.Combine(dataFolder, StringTable.nqc(23673));
            // IsFirstRun is only computed on a supported Rhino version; otherwise it keeps its old
            // value.
            if (supported)
                IsFirstRun = !File.Exists(networkLicenseFilePath) && !File.Exists(licenseFilePath);
        }
        catch (Exception e)
        {
            ZenviNia.valleBex.printMessage(StringTable.nqc(23670) + e.Message + StringTable.nqc(23577) + e.StackTrace);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Order of checks: TAMPER status is final, then the cached status while ValidUntil is in the
    /// future, then the local license file via ReadLicense. After that, when a network license file
    /// exists, the server may be contacted at most once a minute. Without a network file or server
    /// contact, it may show the expiry dialog and, on EXPIRED, calls ExpireLicense, which deletes
    /// the local file.
    /// </summary>
    private VALIDATE CheckLicense(bool contactServer, string product, ref string message)
    {
        Initialize();
        if (LicenseStatus == VALIDATE.TAMPER)
            return LicenseStatus;
        // Returns the cached status while the cache is live, even if it is not VALID.
        if (ValidUntil > DateTime.UtcNow)
            return LicenseStatus;
        ShowExpiryWarning = false;
        VALIDATE result = ReadLicense("", product, ref message);
        if (result == VALIDATE.VALID)
            return result;
        try
        {
            // Example: a failed attempt 40 seconds ago gives nextCheck 20 seconds ahead, so the
            // server is skipped and the ReadLicense result is returned.
            DateTime nextCheck = lastServerCheck.AddMinutes(1);
            if (File.Exists(networkLicenseFilePath) && contactServer && nextCheck < DateTime.UtcNow)
            {
                // Stamped before the call, so a failing server is still tried at most once a
                // minute.
                lastServerCheck = DateTime.UtcNow;
                StreamReader reader = new StreamReader(networkLicenseFilePath, Encoding.UTF8);
                string content = reader.ReadToEnd();
                reader.Close();
                XmlDocument document = new XmlDocument();
                document.LoadXml(content);
                XmlNodeList nodes = document.GetElementsByTagName(StringTable.nqc(17369));
                // A fixed default id is used when the element is absent, and the display name
                // defaults to the id.
                string licenseId = StringTable.nqc(17374);
                if (nodes.Count > 0)
                    licenseId = nodes[0].InnerText;
                string licenseName = licenseId;
                nodes = document.GetElementsByTagName(StringTable.nqc(17393));
                if (nodes.Count > 0)
                    licenseName = nodes[0].InnerText;
                ServicePointManager.Expect100Continue = false;
                try
                {
                    EndpointAddress endpoint = new EndpointAddress(StringTable.nqc(17398));
                    BasicHttpBinding binding = new BasicHttpBinding();
                    binding.UseDefaultWebProxy = true;
                    using (ServiceGGServerClient client = new ServiceGGServerClient(binding, endpoint))
                    {
                        ZenviNia.valleBex.printMessage(StringTable.nqc(17314) + licenseName + StringTable.nqc(17197));
                        // Lease length in minutes, 25 unless the network license gives its own
                        // value. A non-numeric value throws here, and the outer catch turns it
                        // into the message.
                        int minutes = 25;
                        nodes = document.GetElementsByTagName(StringTable.nqc(17114));
                        if (nodes.Count > 0)
                            minutes = int.Parse(nodes[0].InnerText);
                        string request = CreateLicenseRequest(product, "", minutes);
                        try
                        {
                            // The server's reply must start with a given prefix to be read as a
                            // license. It is checked in memory by ReadLicense and is not written
                            // to disk.
                            string response = client.LicenseRequest(licenseId, request, AppInfo.ProductId, Environment.UserName);
                            try
                            {
                                // Close can throw when the channel has faulted; Abort then frees
                                // it without waiting.
                                client.Close();
                            }
                            catch (Exception)
                            {
                                client.Abort();
                            }
                            if (response.StartsWith(StringTable.nqc(16739)))
                            {
                                result = ReadLicense(response, product, ref message);
                                if (result == VALIDATE.VALID)
                                    ZenviNia.valleBex.printMessage(StringTable.nqc(16695) + minutes.ToString() + StringTable.nqc(16624));
                                else if (string.IsNullOrEmpty(message))
                                    message = StringTable.nqc(16521);
                            }
                            else if (response.ToUpper().Contains(StringTable.nqc(16565)))
                            {
                                // A reply containing a given marker, in any case, means the
                                // license is busy; the reply text is passed on as the message.
                                result = VALIDATE.INUSE;
                                message = response;
                            }
                        }
                        catch (Exception e)
                        {
                            ZenviNia.valleBex.printMessage(StringTable.nqc(16501) + e.Message + StringTable.nqc(16412) + e.StackTrace);
                            client.Abort();
                        }
                    }
                }
                catch (Exception e)
                {
                    ZenviNia.valleBex.printMessage(StringTable.nqc(18395) + e.Message + StringTable.nqc(16412) + e.StackTrace);
                }
            }
            else
            {
                // Reached when there is no network file, contactServer is false, or the throttle
                // is active.
                if (ShowExpiryWarning)
                {
                    string caption = StringTable.nqc(18389);
                    Eto.Forms.MessageBox.Show(message, caption, Eto.Forms.MessageBoxType.Error);
                }
                if (result == VALIDATE.EXPIRED)
                    ExpireLicense();
            }
        }
        catch (Exception e)
        {
            message = StringTable.nqc(18404) + e.Message + StringTable.nqc(16412) + e.StackTrace + StringTable.nqc(18314);
            ZenviNia.valleBex.printMessage(message);
        }
        return result;
    }

    /// <summary>
    /// Loads the public key, takes the first signature element with the given name and namespace,
    /// and checks it with the key. If the element is absent or cannot be loaded, the catch reports
    /// failure; a failed signature check sets a different message.
    /// </summary>
    private bool VerifySignature(XmlDocument document, ref string message)
    {
        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
        rsa.FromXmlString(publicKeyXml);
        SignedXml signedXml = new SignedXml(document);
        try
        {
            XmlNode signatureNode = document.GetElementsByTagName(StringTable.nqc(18271), StringTable.nqc(18299))[0];
            signedXml.LoadXml((XmlElement)signatureNode);
        }
        catch
        {
            message = StringTable.nqc(18193);
            return false;
        }
        if (signedXml.CheckSignature(rsa))
            return true;
        message = StringTable.nqc(17997);
        return false;
    }

    /// <summary>
    /// Checks licenseText, or the local file when it is empty, and returns VALID, EXPIRED, INVALID,
    /// NOSIG or NOFILE. Most branches append to message instead of replacing it, so callers such as
    /// GetLicenseDump collect every message. An exception is printed and gives NOFILE.
    /// </summary>
    private VALIDATE ReadLicense(string licenseText, string product, ref string message)
    {
        Initialize();
        try
        {
            string productId = string.IsNullOrEmpty(product) ? AppInfo.ProductId : product;
            DateTime now = DateTime.UtcNow;
            string contactInfo = string.Concat(StringTable.nqc(18005), PluginIdentifiers.PluginVersion, StringTable.nqc(17793));
            // The status is reused only while it is VALID and the cache is live; callers that
            // clear ValidUntil force a real read.
            if (LicenseStatus == VALIDATE.VALID && now < ValidUntil)
                return VALIDATE.VALID;

            string text = licenseText;
            if (string.IsNullOrEmpty(licenseText) && File.Exists(licenseFilePath))
            {
                // If the data folder's creation time is more than one minute in the future, the
                // license counts as expired, for example when the system clock is earlier than the
                // folder's creation.
                if (Directory.GetCreationTime(dataFolder).ToUniversalTime() > now.Add(new TimeSpan(0, 1, 0)))
                {
                    message = string.Concat(message, StringTable.nqc(17783), contactInfo);
                    return VALIDATE.EXPIRED;
                }
                StreamReader reader = new StreamReader(licenseFilePath, Encoding.UTF8);
                text = reader.ReadToEnd();
                reader.Close();
            }
            if (string.IsNullOrEmpty(text))
            {
                message = string.Concat(message, contactInfo);
                return VALIDATE.NOFILE;
            }

            XmlDocument document = new XmlDocument();
            document.LoadXml(text);
            // Nothing in the document is read until the whole document passes the signature check.
            if (!VerifySignature(document, ref message))
            {
                message = string.Concat(message, StringTable.nqc(17793), contactInfo);
                return VALIDATE.NOSIG;
            }

            DateTime expiry = DateTime.UtcNow;
            XmlNodeList macNodes = document.GetElementsByTagName(MacElementName);
            // Tries each MAC entry in turn, storing it in the shared MacAddress. The first entry
            // that matches this machine decides the result, and later entries are not tried.
            for (int macIndex = 0; macIndex < macNodes.Count; macIndex++)
            {
                MacAddress = macNodes[macIndex].InnerText;
                if (!MatchesMacAddress())
                    continue;

                XmlNodeList items = document.GetElementsByTagName(LicenseItemElement);
                for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
                {
                    XmlNode item = items[itemIndex];
                    int warningDays = 100;
                    string itemProduct = item.Attributes[ProductAttributeName].Value;
                    if (string.Compare(itemProduct, productId, true) != 0)
                        continue;

                    // When an item has this attribute, its date must not be earlier than this
                    // build's timestamp. An unparsable value keeps the default of now plus five
                    // days. An earlier date expires the license and deletes the local file.
                    XmlAttribute buildAttribute = item.Attributes[StringTable.nqc(17687)];
                    if (buildAttribute != null)
                    {
                        DateTime maintenanceDate = DateTime.Now.AddDays(5);
                        ZenviNia.valleBex.parseSSIDate(buildAttribute.Value, ref maintenanceDate);
                        DateTime buildDate = ZenviNia.Timestamp.BuildAt;
                        if (maintenanceDate < buildDate)
                        {
                            ExpireLicense();
                            DeleteLicenseFile();
                            message = string.Concat(StringTable.nqc(17697), maintenanceDate.ToString(StringTable.nqc(17545)), StringTable.nqc(17560));
                            message = string.Concat(message, StringTable.nqc(17516));
                            return VALIDATE.EXPIRED;
                        }
                    }

                    string content = item.InnerText;
                    // An item whose body equals a fixed token is valid without a date; the result
                    // is cached for one day.
                    if (string.Compare(content, StringTable.nqc(19407), true) == 0)
                    {
                        LicenseStatus = VALIDATE.VALID;
                        ValidUntil = now.AddDays(1);
                        return VALIDATE.VALID;
                    }

                    // Splits the body first into periods and then the first period into fields:
                    // fields[1] is the expiry date and an optional fields[2] is a four-digit time.
                    string[] periods = content.Split(StringTable.nqc(19422).ToCharArray());
                    string[] fields = periods[0].Split(StringTable.nqc(19411).ToCharArray());
                    ZenviNia.valleBex.parseSSIDate(fields[1], ref expiry);
                    // TimeSpan.Days truncates toward zero. Expiry 3.5 days ahead gives 3 + 1 = 4.
                    // Six hours ago gives 0 + 1 = 1, still valid. 1.5 days ago gives -1 + 1 = 0,
                    // still valid. 2.5 days ago gives -2 + 1 = -1, expired.
                    int daysLeft = (expiry - now).Days + 1;
                    if (daysLeft >= 0)
                    {
                        // An item with a time, as server leases have, ends at that hour and minute
                        // of the expiry day; for example, "1430" means 14:30. The cache then runs
                        // until one minute after that time.
                        if (fields.GetUpperBound(0) > 1)
                        {
                            string time = fields[2];
                            expiry = new DateTime(expiry.Year, expiry.Month, expiry.Day, int.Parse(time.Substring(0, 2)), int.Parse(time.Substring(2, 2)), 0);
                            if (now > expiry)
                            {
                                DeleteLicenseFile();
                                ExpireLicense();
                                return VALIDATE.EXPIRED;
                            }
                            ValidUntil = expiry.AddMinutes(1);
                            LicenseStatus = VALIDATE.VALID;
                            return VALIDATE.VALID;
                        }
                        // In the last week a warning is shown in a dialog, for example when
                        // daysLeft is 4.
                        if (daysLeft < 8 && daysLeft <= warningDays)
                        {
                            string warning = string.Concat(AppInfo.ProductId, StringTable.nqc(19433), daysLeft.ToString());
                            if (daysLeft == warningDays)
                                ZenviNia.valleBex.printMessage(warning);
                            else
                                Eto.Forms.MessageBox.Show(warning, StringTable.nqc(19389), Eto.Forms.MessageBoxType.Warning);
                        }
                        DrawOptionsHolder.Instance.DrawOptions.daysLicenceLeft = daysLeft;
                        // Date-only licenses are read again at least every 25 minutes, so an
                        // expiry takes effect within that time.
                        ValidUntil = DateTime.UtcNow.AddMinutes(25);
                        LicenseStatus = VALIDATE.VALID;
                        return VALIDATE.VALID;
                    }
                    message = string.Concat(message, AppInfo.ProductId, StringTable.nqc(19276));
                    // Since warningDays is 100 and daysLeft is negative here, this branch does not
                    // set the flag as the code stands.
                    if (warningDays < daysLeft)
                        ShowExpiryWarning = true;
                    DrawOptionsHolder.Instance.DrawOptions.daysLicenceLeft = daysLeft;
                    return VALIDATE.EXPIRED;
                }
                // The MAC matched but no item names the product, so the result is INVALID without
                // trying later MAC entries.
                message = string.Concat(message, product, StringTable.nqc(19210));
                return VALIDATE.INVALID;
            }
            // No MAC entry matched any adapter on this machine.
            ZenviNia.valleBex.printMessage(string.Concat(StringTable.nqc(19236), PluginIdentifiers.PluginVersion, StringTable.nqc(19123)));
            return VALIDATE.INVALID;
        }
        catch (Exception e)
        {
            ZenviNia.valleBex.printMessage(StringTable.nqc(19048));
            ZenviNia.valleBex.printMessage(e.Message);
            ZenviNia.valleBex.printMessage(e.StackTrace);
        }
        return VALIDATE.NOFILE;
    }

    /// <summary>
    /// Deletes the local license file and expires the cached status; later checks read the license
    /// again and may contact the server.
    /// </summary>
    internal bool ExpireLicense()
    {
        DeleteLicenseFile();
        LicenseStatus = VALIDATE.EXPIRED;
        ValidUntil = DateTime.UtcNow.AddMinutes(-1);
        return true;
    }

    /// <summary>
    /// Lets the user pick a license file and rebuilds its XML by skipping the first two lines, any
    /// following lines that are empty or start with a given prefix, and every later empty line. The
    /// result goes to the network path when it contains a given element, otherwise to the local
    /// path, and is then checked at once.
    /// </summary>
    internal bool ImportLicenseFile()
    {
        Initialize();
        Rhino.UI.OpenFileDialog dialog = new Rhino.UI.OpenFileDialog();
        dialog.Filter = StringTable.nqc(18928);
        if (!dialog.ShowOpenDialog())
            return false;

        string folderError = string.Concat(StringTable.nqc(18856), dataFolder, StringTable.nqc(18787));
        // A file picked at the license path itself is first moved aside under a suffixed name, so
        // deleting the old license below does not remove the source.
        if (string.Compare(dialog.FileName, licenseFilePath, true) == 0)
        {
            string movedPath = string.Concat(licenseFilePath, StringTable.nqc(18713));
            if (File.Exists(movedPath))
                File.Delete(movedPath);
            File.Move(dialog.FileName, movedPath);
            dialog.FileName = movedPath;
        }
        if (!Directory.Exists(dataFolder))
        {
            Directory.CreateDirectory(dataFolder);
            if (!Directory.Exists(dataFolder))
            {
                Eto.Forms.MessageBox.Show(folderError, StringTable.nqc(18717), Eto.Forms.MessageBoxType.Error);
                return false;
            }
        }
        // An old license that cannot be deleted aborts the import, so a stale file is never
        // checked in place of the new one.
        if (File.Exists(licenseFilePath))
        {
            DeleteLicenseFile();
            if (File.Exists(licenseFilePath))
                return false;
        }

        StreamReader reader = new StreamReader(dialog.FileName, Encoding.UTF8);
        string text = reader.ReadToEnd();
        reader.Close();
        string[] lines = text.Split(StringTable.nqc(18707).ToCharArray());
        string xml = StringTable.nqc(18709);
        // Index 2 skips the first two lines of the picked file; for example, with two header lines
        // and one blank line, reading starts at the fourth line.
        int index = 2;
        int count = lines.GetUpperBound(0) + 1;
        while (index < count && (lines[index].Trim().StartsWith(StringTable.nqc(18742)) || lines[index] == ""))
            index++;
        for (; index < count; index++)
        {
            if (lines[index] != "")
                xml = string.Concat(xml, lines[index], StringTable.nqc(18707));
        }

        try
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            XmlNodeList nodes = document.GetElementsByTagName(StringTable.nqc(18635));
            string target = (nodes != null && nodes.Count != 0) ? networkLicenseFilePath : licenseFilePath;
            XmlTextWriter writer = new XmlTextWriter(target, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            document.WriteTo(writer);
            writer.Flush();
            writer.Close();
            if (File.Exists(target))
            {
                // IsFirstRun is cleared only for this check and restored after it.
                bool firstRun = IsFirstRun;
                IsFirstRun = false;
                // text is reused as the message buffer, so on failure it holds the file content
                // plus the check messages, and that is what is printed or copied.
                VALIDATE result = CheckLicense(true, AppInfo.ProductId, ref text);
                IsFirstRun = firstRun;
                if (result == VALIDATE.VALID)
                {
                    Rhino.UI.Dialogs.ShowMessage(StringTable.nqc(18624), StringTable.nqc(18584), Rhino.UI.ShowMessageButton.OK, Rhino.UI.ShowMessageIcon.Information);
                    return true;
                }
                if (!string.IsNullOrEmpty(text))
                    ZenviNia.valleBex.printMessage(text);
            }
        }
        catch (Exception)
        {
            // On an XML or write error the text is copied to the clipboard and an error dialog is
            // shown.
            if (!string.IsNullOrEmpty(text))
            {
                ZenviNia.valleBex.SetClipboardText(text);
                Rhino.UI.Dialogs.ShowMessage(StringTable.nqc(18605), StringTable.nqc(18717), Rhino.UI.ShowMessageButton.OK, Rhino.UI.ShowMessageIcon.Error);
            }
            return false;
        }
        Eto.Forms.MessageBox.Show(StringTable.nqc(18471), StringTable.nqc(18717), Eto.Forms.MessageBoxType.Error);
        return false;
    }

    /// <summary>
    /// Returns the network license content followed by the validation result, with any validation
    /// messages appended in between by ValidateWithRetry through the ref argument. Any exception
    /// message is added to the dump instead of being thrown.
    /// </summary>
    internal string GetLicenseDump()
    {
        ShowExpiryWarning = false;
        string dump = "";
        try
        {
            if (File.Exists(networkLicenseFilePath))
            {
                StreamReader reader = new StreamReader(networkLicenseFilePath, Encoding.UTF8);
                string content = reader.ReadToEnd();
                dump = dump + content + StringTable.nqc(20400);
                reader.Close();
                VALIDATE result = ValidateWithRetry(true, "", ref dump);
                dump = dump + StringTable.nqc(20290) + result.ToString() + StringTable.nqc(20400);
            }
            else
            {
                dump = dump + StringTable.nqc(29494) + networkLicenseFilePath + StringTable.nqc(20400);
            }
        }
        catch (Exception e)
        {
            dump = dump + StringTable.nqc(29421) + e.Message + StringTable.nqc(20400);
        }
        return dump;
    }

    /// <summary>
    /// Builds a report for support, but only when a network license exists. The local license text
    /// and its ReadLicense result are added first; the local file is then moved to a temp file
    /// while GetLicenseDump runs, so that dump checks only the network license, and afterwards the
    /// temp file is moved back.
    /// </summary>
    internal string BuildDebugReport()
    {
        string report = StringTable.nqc(29427) + DateTime.Now.ToString(StringTable.nqc(29328)) + StringTable.nqc(29345);
        // GetTempFileName creates an empty file, which is deleted just before the move so
        // File.Move does not fail on an existing file.
        string tempPath = Path.GetTempFileName();
        if (File.Exists(networkLicenseFilePath))
        {
            if (File.Exists(licenseFilePath))
            {
                StreamReader reader = new StreamReader(licenseFilePath, Encoding.UTF8);
                string text = reader.ReadToEnd();
                reader.Close();
                report = report + StringTable.nqc(29350) + licenseFilePath + StringTable.nqc(29260);
                report += text;
                report += StringTable.nqc(29265);
                VALIDATE result = ReadLicense(text, "", ref report);
                report = report + StringTable.nqc(29303) + result.ToString();
                try
                {
                    File.Delete(tempPath);
                    File.Move(licenseFilePath, tempPath);
                }
                catch
                {
                }
            }
            report = report + StringTable.nqc(29208) + networkLicenseFilePath;
            report += GetLicenseDump();
            if (File.Exists(tempPath))
            {
                try
                {
                    File.Move(tempPath, licenseFilePath);
                }
                catch
                {
                }
            }
        }
        return report;
    }

    /// <summary>
    /// Outcomes of every check. VALIDIFC marks a lease from ValidateAndRefresh and makes
    /// ValidateWithRetry check again. TAMPER makes CheckLicense stop at once. INUSE comes from a
    /// busy reply from the license server.
    /// </summary>
    internal enum VALIDATE : int
    {
        EXPIRED = 0,
        VALID = 1,
        VALIDIFC = 2,
        INVALID = 3,
        NOFILE = 4,
        NOSIG = 5,
        TAMPER = 6,
        INUSE = 7,
        INCAPABLE = 8,
    }
}
