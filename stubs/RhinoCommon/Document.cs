// Stand-in for the CAD program's SDK: the document, the application, units, settings and document events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.PlugIns;
using Rhino.StandIn;

namespace Rhino
{
    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(RhinoDoc doc)
        {
            Document = doc;
        }

        public RhinoDoc Document { get; }
    }

    public class DocumentOpenEventArgs : DocumentEventArgs
    {
        public DocumentOpenEventArgs(RhinoDoc doc, string fileName, bool merge, bool reference) : base(doc)
        {
            FileName = fileName;
            Merge = merge;
            Reference = reference;
        }

        public string FileName { get; }
        public bool Merge { get; }
        public bool Reference { get; }
    }

    public class RhinoDoc
    {
        private static uint s_docSerial;
        private UnitSystem m_units = UnitSystem.Millimeters;
        internal uint m_objectSerial;

        public RhinoDoc()
        {
            RuntimeSerialNumber = ++s_docSerial;
            Objects = new ObjectTable(this);
            Layers = new LayerTable(this);
            InstanceDefinitions = new InstanceDefinitionTable(this);
            Views = new ViewTable(this);
            Layers.Add("Default", System.Drawing.Color.Black);
        }

        // Creates a new empty document and makes it the active one.
        public static RhinoDoc Create(string modelTemplateFileName)
        {
            // The template file name is ignored: unlike RhinoCommon, which builds the new document
            // from that template, this stub always starts from an empty document whose only layer
            // is "Default".
            RhinoDoc doc = new RhinoDoc();
            ActiveDoc = doc;
            return doc;
        }

        public static RhinoDoc ActiveDoc { get; set; }

        public uint RuntimeSerialNumber { get; }
        public string Name { get; set; } = "";
        public string Path { get; set; } = "";
        public ObjectTable Objects { get; }
        public LayerTable Layers { get; }
        public InstanceDefinitionTable InstanceDefinitions { get; }
        public ViewTable Views { get; }

        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180.0;

        public double ModelAngleToleranceDegrees
        {
            get { return ModelAngleToleranceRadians * 180.0 / Math.PI; }
            set { ModelAngleToleranceRadians = value * Math.PI / 180.0; }
        }

        public UnitSystem ModelUnitSystem
        {
            get { return m_units; }
            set
            {
                if (m_units == value)
                    return;
                m_units = value;
                RaiseDocumentPropertiesChanged(this);
            }
        }

        public ObjectAttributes CreateDefaultAttributes()
        {
            ObjectAttributes attributes = new ObjectAttributes();
            attributes.LayerIndex = Layers.CurrentLayerIndex;
            return attributes;
        }

        public static event EventHandler<DocumentEventArgs> DocumentPropertiesChanged;
        public static event EventHandler<DocumentOpenEventArgs> BeginOpenDocument;
        public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
        public static event EventHandler<RhinoReplaceObjectEventArgs> ReplaceRhinoObject;

        public static void RaiseDocumentPropertiesChanged(RhinoDoc doc)
        {
            DocumentPropertiesChanged?.Invoke(doc, new DocumentEventArgs(doc));
        }

        public static void RaiseBeginOpenDocument(RhinoDoc doc, string fileName, bool merge, bool reference)
        {
            BeginOpenDocument?.Invoke(doc, new DocumentOpenEventArgs(doc, fileName, merge, reference));
        }

        public static void RaiseEndOpenDocument(RhinoDoc doc, string fileName, bool merge, bool reference)
        {
            EndOpenDocument?.Invoke(doc, new DocumentOpenEventArgs(doc, fileName, merge, reference));
        }

        public static void RaiseReplaceRhinoObject(RhinoDoc doc, RhinoObject oldObject, RhinoObject newObject)
        {
            ReplaceRhinoObject?.Invoke(doc, new RhinoReplaceObjectEventArgs(doc, oldObject, newObject));
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? "Untitled" : Name;
        }
    }

    public static class RhinoApp
    {
        private static string s_prompt = "Command";

        public static Version Version => new Version(8, 0, 0, 0);
        public static int ExeVersion => Version.Major;
        public static int ExeServiceRelease => Version.Minor;
        /// <summary>
        /// This stub uses the date this assembly's file was last written, unlike RhinoCommon, which
        /// gives the program's own build date.
        /// </summary>
        public static DateTime BuildDate => File.GetLastWriteTimeUtc(typeof(RhinoApp).Assembly.Location).Date;
        /// <summary>
        /// This stub always reports false, unlike RhinoCommon, which reports whether the program is
        /// running as a cloud licensing node.
        /// </summary>
        public static bool IsCloudZooNode => false;
        /// <summary>
        /// This stub returns the current Windows user domain, unlike RhinoCommon, which reads the
        /// organization from the license.
        /// </summary>
        public static string LicenseUserOrganization => Environment.UserDomainName;

        public static string CommandPrompt
        {
            get { return s_prompt; }
            set { s_prompt = value ?? ""; }
        }

        public static void Write(string message)
        {
            // This stub writes to the process console, unlike RhinoCommon, which writes to the
            // program's command-line history.
            Console.Write(message);
        }

        public static object GetPlugInObject(Guid pluginId)
        {
            return PlugIn.Find(pluginId)?.GetPlugInObject();
        }

        public static object GetPlugInObject(string plugin)
        {
            return PlugIn.Find(plugin)?.GetPlugInObject();
        }

        // Runs a command macro: the first word names a registered command, the remaining words answer
        // its prompts ("_Enter" is an empty answer). Unknown commands are reported and fail.
        public static bool RunScript(string script, bool echo)
        {
            List<string> words = SplitScript(script);
            if (words.Count == 0)
                return false;
            string name = CleanScriptWord(words[0]);
            Command command = Command.Find(name);
            if (command == null)
            {
                Console.WriteLine("Unknown command: " + name);
                return false;
            }
            if (echo)
                Console.WriteLine("Command: " + script);
            List<string> answers = words.Skip(1).Select(CleanScriptWord).Select(w => string.Equals(w, "Enter", StringComparison.OrdinalIgnoreCase) ? "" : w).ToList();
            CommandLine.PushAnswers(answers);
            try
            {
                Result result = command.RunForHost(RhinoDoc.ActiveDoc);
                return result == Result.Success;
            }
            finally
            {
                CommandLine.DropPushedAnswers();
            }
        }

        private static string CleanScriptWord(string word)
        {
            if (word.StartsWith("\"", StringComparison.Ordinal))
                return word.Trim('"');
            return word.TrimStart('-', '_', '!');
        }

        private static List<string> SplitScript(string script)
        {
            List<string> words = new List<string>();
            int i = 0;
            while (i < script.Length)
            {
                if (char.IsWhiteSpace(script[i]))
                {
                    i++;
                    continue;
                }
                int start = i;
                if (script[i] == '"')
                {
                    int close = script.IndexOf('"', i + 1);
                    i = close < 0 ? script.Length : close + 1;
                }
                else
                {
                    while (i < script.Length && !char.IsWhiteSpace(script[i]))
                        i++;
                }
                words.Add(script.Substring(start, i - start));
            }
            return words;
        }
    }

    public class PersistentSettings
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        private bool TryGet<T>(string key, out T value)
        {
            if (m_values.TryGetValue(key, out object stored) && stored is T typed)
            {
                value = typed;
                return true;
            }
            value = default(T);
            return false;
        }

        public void SetBool(string key, bool value) => m_values[key] = value;
        public void SetDouble(string key, double value) => m_values[key] = value;
        public void SetString(string key, string value) => m_values[key] = value;

        public bool TryGetBool(string key, out bool value) => TryGet(key, out value);
        public bool TryGetDouble(string key, out double value) => TryGet(key, out value);
        public bool TryGetString(string key, out string value) => TryGet(key, out value);
        public double GetDouble(string key, double defaultValue) => TryGetDouble(key, out double v) ? v : defaultValue;
    }
}

namespace Rhino.ApplicationSettings
{
    public static class AppearanceSettings
    {
        public static System.Drawing.Color DefaultLayerColor { get; set; } = System.Drawing.Color.Black;
    }
}

namespace Rhino.NodeInCode
{
    internal static class NodeInCodeNamespace
    {
    }
}

namespace Rhino.Render
{
    internal static class RenderNamespace
    {
    }
}

namespace Rhino.Runtime.InteropWrappers
{
    internal static class InteropWrappersNamespace
    {
    }
}
