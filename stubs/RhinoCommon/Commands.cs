// Stand-in for the CAD program's SDK: commands, plug-ins and their load/run entry points for the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Rhino.Commands
{
    public enum Result
    {
        Success = 0,
        Cancel = 1,
        Nothing = 2,
        Failure = 3,
        UnknownCommand = 4,
        CancelModelessDialog = 5,
        ExitRhino = 0x0FFFFFFF
    }

    public enum RunMode
    {
        Interactive = 0,
        Scripted = 1
    }

    [Flags]
    public enum Style
    {
        None = 0,
        Hidden = 1,
        ScriptRunner = 2,
        Transparent = 4,
        DoNotRepeat = 8,
        NotUndoable = 16
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommandStyleAttribute : Attribute
    {
        public CommandStyleAttribute(Style styles)
        {
            Styles = styles;
        }

        public Style Styles { get; }
    }

    public class CommandEventArgs : EventArgs
    {
        internal CommandEventArgs(Command command, RhinoDoc doc, Result result)
        {
            CommandEnglishName = command.EnglishName;
            CommandId = command.Id;
            Document = doc;
            CommandResult = result;
        }

        public string CommandEnglishName { get; }
        public Guid CommandId { get; }
        public RhinoDoc Document { get; }
        public Result CommandResult { get; }
    }

    public abstract class Command
    {
        private static readonly List<Command> s_commands = new List<Command>();

        public abstract string EnglishName { get; }

        public virtual Guid Id
        {
            get
            {
                GuidAttribute attribute = GetType().GetCustomAttribute<GuidAttribute>();
                return attribute == null ? GetType().GUID : new Guid(attribute.Value);
            }
        }

        public PersistentSettings Settings { get; } = new PersistentSettings();

        public static event EventHandler<CommandEventArgs> BeginCommand;
        public static event EventHandler<CommandEventArgs> EndCommand;

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        // The host's way in: BeginCommand, RunCommand, EndCommand (with the result).
        public Result RunForHost(RhinoDoc doc)
        {
            BeginCommand?.Invoke(this, new CommandEventArgs(this, doc, Result.Success));
            Result result = Result.Failure;
            try
            {
                // Every run is told RunMode.Interactive here, even when its answers were pushed by
                // a script; the CAD program passes RunMode.Scripted for commands run from a script
                // or started with a leading dash, so code that branches on the mode only takes its
                // interactive path in this stub.
                result = RunCommand(doc, RunMode.Interactive);
            }
            finally
            {
                EndCommand?.Invoke(this, new CommandEventArgs(this, doc, result));
            }
            return result;
        }

        // Commands the host has registered, found by English name (case-insensitive) for typed lines and scripts.
        public static void Register(Command command)
        {
            s_commands.RemoveAll(c => string.Equals(c.EnglishName, command.EnglishName, StringComparison.OrdinalIgnoreCase));
            s_commands.Add(command);
        }

        public static Command Find(string englishName)
        {
            return s_commands.FirstOrDefault(c => string.Equals(c.EnglishName, englishName, StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace Rhino.PlugIns
{
    public enum LoadReturnCode
    {
        Success = 1,
        ErrorShowDialog = 0,
        ErrorNoDialog = -1
    }

    public enum PlugInLoadTime
    {
        Disabled = 0,
        AtStartup = 1,
        WhenNeeded = 2,
        WhenNeededIgnoreDockingBars = 6,
        WhenNeededOrOptionsDialog = 10,
        WhenNeededOrTabbedDockBar = 18
    }

    public class PlugInInfo
    {
        internal PlugInInfo(PlugIn plugIn)
        {
            Id = plugIn.Id;
            Name = plugIn.Name;
            Version = plugIn.Version;
            FileName = plugIn.Assembly.Location;
            IsLoaded = plugIn.IsLoaded;
        }

        public Guid Id { get; }
        public string Name { get; }
        public string Version { get; }
        public string FileName { get; }
        public bool IsLoaded { get; }
    }

    public abstract class PlugIn
    {
        private static readonly List<PlugIn> s_plugIns = new List<PlugIn>();

        protected PlugIn()
        {
            s_plugIns.Add(this);
        }

        internal Assembly Assembly => GetType().Assembly;

        // The plug-in id is the assembly's [Guid]; the name its title (or file name).
        public Guid Id
        {
            get
            {
                GuidAttribute attribute = Assembly.GetCustomAttribute<GuidAttribute>();
                return attribute == null ? GetType().GUID : new Guid(attribute.Value);
            }
        }

        public string Name
        {
            get
            {
                AssemblyTitleAttribute title = Assembly.GetCustomAttribute<AssemblyTitleAttribute>();
                return title != null && !string.IsNullOrEmpty(title.Title) ? title.Title : Assembly.GetName().Name;
            }
        }

        public string Version => Assembly.GetName().Version.ToString();
        public bool IsLoaded { get; private set; }
        public PersistentSettings Settings { get; } = new PersistentSettings();
        public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;

        protected virtual LoadReturnCode OnLoad(ref string errorMessage)
        {
            return LoadReturnCode.Success;
        }

        protected virtual void OnShutdown()
        {
        }

        // The scripting object other plug-ins may ask for; none unless a plug-in supplies one.
        public virtual object GetPlugInObject()
        {
            return null;
        }

        // The host's way in to the protected load and shutdown.
        public LoadReturnCode LoadForHost(ref string errorMessage)
        {
            LoadReturnCode code = OnLoad(ref errorMessage);
            IsLoaded = code == LoadReturnCode.Success;
            return code;
        }

        public void ShutdownForHost()
        {
            if (!IsLoaded)
                return;
            OnShutdown();
            IsLoaded = false;
        }

        public static PlugInInfo GetPlugInInfo(Guid pluginId)
        {
            PlugIn plugIn = Find(pluginId);
            return plugIn == null ? null : new PlugInInfo(plugIn);
        }

        public static PlugIn Find(Guid pluginId)
        {
            return s_plugIns.LastOrDefault(p => p.Id == pluginId);
        }

        public static PlugIn Find(string name)
        {
            return s_plugIns.LastOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
