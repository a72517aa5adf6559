// The start: does the CAD program's part — creates the document, loads ZenviNia.dll and its commands, reads command lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Rhino.StandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        HostSession session = HostSession.Start();
        session.RunLines();
        return 0;
    }
}

// One session of the CAD program with the plug-in loaded. The plug-in is loaded once per process (as the
// CAD program does); each Start makes a new active document.
public sealed class HostSession
{
    private static PlugIn s_plugIn;
    private static Assembly s_assembly;
    private static LoadReturnCode s_loadResult;
    private static List<Command> s_plugInCommands = new List<Command>();
    private static bool s_addOnLoaded;
    private bool m_exited;
    private readonly GrasshopperHost.Definition m_definition = new GrasshopperHost.Definition();

    private HostSession()
    {
    }

    public RhinoDoc Doc => RhinoDoc.ActiveDoc;
    public PlugIn PlugIn => s_plugIn;
    public Assembly PlugInAssembly => s_assembly;
    public LoadReturnCode LoadResult => s_loadResult;
    public IList<string> CommandNames => s_plugInCommands.Select(c => c.EnglishName).ToList();
    public bool HasExited => m_exited;

    // The plug-in next to Host.exe (its original folder, also when a test runner shadow-copies it).
    public static HostSession Start()
    {
        string folder = Path.GetDirectoryName(new Uri(typeof(HostSession).Assembly.CodeBase).LocalPath);
        return Start(Path.Combine(folder, "ZenviNia.dll"));
    }

    public static HostSession Start(string plugInPath)
    {
        RhinoDoc.Create(null);
        DrawingCommands.Register();
        HostEtoPlatform.Start();
        if (s_plugIn == null)
            LoadPlugIn(plugInPath);
        if (!s_addOnLoaded && s_assembly != null)
        {
            s_addOnLoaded = true;
            GrasshopperHost.Load(s_assembly);
        }
        return new HostSession();
    }

    // As the CAD program loads a plug-in: create the PlugIn subclass, create and register each command,
    // then call the plug-in's load.
    private static void LoadPlugIn(string path)
    {
        if (!File.Exists(path))
        {
            Console.WriteLine("Plug-in not found: " + path);
            return;
        }
        // A plug-in already in the process (for instance referenced by a test) is not loaded a second time.
        string name = AssemblyName.GetAssemblyName(path).Name;
        s_assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(path);
        Type[] types = GrasshopperHost.LoadableTypes(s_assembly);
        Type plugInType = types.FirstOrDefault(t => !t.IsAbstract && typeof(PlugIn).IsAssignableFrom(t));
        if (plugInType == null)
        {
            Console.WriteLine("No plug-in class in " + Path.GetFileName(path));
            return;
        }
        s_plugIn = (PlugIn)Activator.CreateInstance(plugInType);
        s_plugInCommands = new List<Command>();
        foreach (Type t in types.Where(t => !t.IsAbstract && !t.ContainsGenericParameters && typeof(Command).IsAssignableFrom(t)).OrderBy(t => t.FullName, StringComparer.Ordinal))
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                continue;
            try
            {
                Command command = (Command)Activator.CreateInstance(t, true);
                if (s_plugInCommands.Any(c => string.Equals(c.EnglishName, command.EnglishName, StringComparison.OrdinalIgnoreCase)))
                    Console.WriteLine("Command name " + command.EnglishName + " is taken; " + t.FullName + " replaces it");
                Command.Register(command);
                s_plugInCommands.RemoveAll(c => string.Equals(c.EnglishName, command.EnglishName, StringComparison.OrdinalIgnoreCase));
                s_plugInCommands.Add(command);
            }
            catch (Exception e)
            {
                Console.WriteLine("Command " + t.Name + " not created: " + Inner(e).Message);
            }
        }
        string message = "";
        try
        {
            s_loadResult = s_plugIn.LoadForHost(ref message);
        }
        catch (Exception e)
        {
            s_loadResult = LoadReturnCode.ErrorNoDialog;
            message += Inner(e).Message;
        }
        Console.WriteLine("Plug-in " + s_plugIn.Name + " " + s_plugIn.Version + " load: " + s_loadResult + (string.IsNullOrEmpty(message) ? "" : " (" + message + ")"));
        Console.WriteLine(s_plugInCommands.Count + " commands: " + string.Join(" ", s_plugInCommands.Select(c => c.EnglishName).OrderBy(n => n, StringComparer.OrdinalIgnoreCase)));
    }

    private static Exception Inner(Exception e)
    {
        while (e is TargetInvocationException && e.InnerException != null)
            e = e.InnerException;
        return e;
    }

    // Runs a registered command (the plug-in's or the CAD program's own) on the active document and prints
    // its result. An exception in the command is reported, as the CAD program does, and gives Failure.
    public Result Run(string commandName)
    {
        Command command = Command.Find(commandName);
        if (command == null)
        {
            Console.WriteLine("Unknown command: " + commandName);
            return Result.UnknownCommand;
        }
        Result result;
        try
        {
            result = command.RunForHost(Doc);
        }
        catch (Exception e)
        {
            Exception inner = Inner(e);
            Console.WriteLine("Error in " + command.EnglishName + ": " + inner.GetType().Name + ": " + inner.Message);
            Console.Error.WriteLine(inner.ToString());
            result = Result.Failure;
        }
        Console.WriteLine(command.EnglishName + ": " + result);
        return result;
    }

    // One command line: a command name, Grasshopper or Exit. Blank lines and lines starting with '#' are
    // skipped. Returns false once the session has exited.
    public bool Execute(string line)
    {
        if (m_exited)
            return false;
        string name = line.Trim().TrimStart('_', '-', '!');
        if (name.Length == 0 || line.TrimStart().StartsWith("#", StringComparison.Ordinal))
            return true;
        if (string.Equals(name, "Exit", StringComparison.OrdinalIgnoreCase))
        {
            Shutdown();
            return false;
        }
        if (string.Equals(name, "Grasshopper", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                GrasshopperHost.Run(Doc, m_definition);
            }
            catch (Exception e)
            {
                Exception inner = Inner(e);
                Console.WriteLine("Error in Grasshopper: " + inner.GetType().Name + ": " + inner.Message);
                Console.Error.WriteLine(inner.ToString());
            }
            return true;
        }
        Run(name);
        return true;
    }

    // Reads command lines from the command line until Exit or the end of input, then shuts the plug-in down.
    public void RunLines()
    {
        while (!m_exited)
        {
            string line = CommandLine.Ask("Command");
            if (line == null)
                break;
            Execute(line);
        }
        Shutdown();
    }

    public void Shutdown()
    {
        if (m_exited)
            return;
        m_exited = true;
        if (s_plugIn == null)
            return;
        try
        {
            s_plugIn.ShutdownForHost();
        }
        catch (Exception e)
        {
            Console.WriteLine("Error in plug-in shutdown: " + Inner(e).Message);
        }
        s_plugIn = null;
        s_plugInCommands = new List<Command>();
        Console.WriteLine("Plug-in shut down");
    }
}
