// Stand-in for the add-on's application side: the component server, settings, and the plug-in's load classes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        /// <summary>
        /// The stub's server starts empty and gains proxies only through AddProxy. The add-on's
        /// server holds every object class from the plug-ins it has loaded.
        /// </summary>
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
    }

    public static class CentralSettings
    {
        /// <summary>
        /// In the stub this is a plain in-memory flag that is never read from or saved to the
        /// add-on's stored settings.
        /// </summary>
        public static bool PreviewMeshEdges { get; set; } = true;
    }
}

namespace Grasshopper.Kernel
{
    public interface IGH_ObjectProxy
    {
        Guid Guid { get; }
        Type Type { get; }
        IGH_InstanceDescription Desc { get; }
        GH_Exposure Exposure { get; }
        IGH_DocumentObject CreateInstance();
    }

    /// Describes an object class found in a loaded plug-in; a first instance supplies its names and id.
    public class GH_ObjectProxy : IGH_ObjectProxy
    {
        public GH_ObjectProxy(Type type)
        {
            Type = type;
            IGH_DocumentObject prototype = CreateInstance();
            Guid = IdOf(prototype);
            Exposure = prototype.Exposure;
            Desc = new GH_InstanceDescription(prototype);
        }

        // An id read from the plug-in's hidden string table is only a placeholder, not a Guid: such a class is
        // keyed by a Guid made from its full name instead.
        private static Guid IdOf(IGH_DocumentObject prototype)
        {
            try
            {
                return prototype.ComponentGuid;
            }
            catch (FormatException)
            {
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                    return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(prototype.GetType().FullName)));
            }
        }

        public Guid Guid { get; }
        public Type Type { get; }
        public IGH_InstanceDescription Desc { get; }
        public GH_Exposure Exposure { get; }

        public IGH_DocumentObject CreateInstance() => (IGH_DocumentObject)Activator.CreateInstance(Type);

        public override string ToString() => Desc.Name + " (" + Desc.NickName + ")";
    }

    public class GH_ComponentServer
    {
        private readonly Dictionary<string, Bitmap> m_icons = new Dictionary<string, Bitmap>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> m_shortNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, char> m_symbols = new Dictionary<string, char>(StringComparer.OrdinalIgnoreCase);
        private readonly List<IGH_ObjectProxy> m_proxies = new List<IGH_ObjectProxy>();

        public IList<IGH_ObjectProxy> ObjectProxies => m_proxies.AsReadOnly();

        public void AddCategoryIcon(string category, Bitmap icon) => m_icons[category] = icon;
        public void AddCategoryShortName(string category, string shortName) => m_shortNames[category] = shortName;
        public void AddCategorySymbolName(string category, char symbol) => m_symbols[category] = symbol;
        public string GetCategoryShortName(string category) => m_shortNames.TryGetValue(category, out string name) ? name : category;
        public char GetCategorySymbolName(string category) => m_symbols.TryGetValue(category, out char symbol) ? symbol : (string.IsNullOrEmpty(category) ? ' ' : category[0]);

        public bool AddProxy(IGH_ObjectProxy proxy)
        {
            if (m_proxies.Exists(p => p.Guid == proxy.Guid && p.Type == proxy.Type))
                return false;
            m_proxies.Add(proxy);
            return true;
        }

        public IGH_ObjectProxy FindObjectByName(string name, bool ignoreCase, bool nickname)
        {
            StringComparison cmp = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return m_proxies.Find(p => string.Equals(p.Desc.Name, name, cmp))
                ?? (nickname ? m_proxies.Find(p => string.Equals(p.Desc.NickName, name, cmp)) : null);
        }
    }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    public abstract class GH_AssemblyInfo
    {
        private Assembly Assembly => GetType().Assembly;

        public virtual string Name => Assembly.GetName().Name;
        public virtual string Description => "";
        public virtual Bitmap Icon => null;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string Version => Assembly.GetName().Version.ToString();
        public virtual string AssemblyVersion => Version;
    }
}
