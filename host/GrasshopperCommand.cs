// The start's part for the visual-programming add-on: loads the plug-in's add-on classes and runs the `Grasshopper` command.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.StandIn;

public static class GrasshopperHost
{
    // The types of the assembly that load (those whose references are missing are left out).
    internal static Type[] LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            // Types that failed to load show up as null entries in e.Types; dropping them keeps
            // the loadable rest usable.
            return e.Types.Where(t => t != null).ToArray();
        }
    }

    /// <summary>
    /// Activator.CreateInstance(t) needs a public parameterless constructor, and
    /// GetConstructor(Type.EmptyTypes) finds only public ones. Abstract and open generic types are
    /// excluded because they cannot be instantiated.
    /// </summary>
    private static bool Creatable(Type t, Type baseType) =>
        !t.IsAbstract && !t.ContainsGenericParameters && baseType.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null;

    /// Does what the add-on does with a library it finds: priority load, library info, then its components.
    public static void Load(Assembly plugin)
    {
        Type[] types = LoadableTypes(plugin);
        // Priority classes run before anything else. An Abort from any of them returns at once, so
        // later priority classes, info classes and all components are skipped.
        foreach (Type t in types.Where(t => Creatable(t, typeof(GH_AssemblyPriority))))
        {
            var priority = (GH_AssemblyPriority)Activator.CreateInstance(t);
            GH_LoadingInstruction instruction = priority.PriorityLoad();
            if (instruction == GH_LoadingInstruction.Abort)
            {
                Console.WriteLine("Add-on library load aborted by " + t.Name);
                return;
            }
        }
        foreach (Type t in types.Where(t => Creatable(t, typeof(GH_AssemblyInfo))))
        {
            var info = (GH_AssemblyInfo)Activator.CreateInstance(t);
            Console.WriteLine("Add-on library " + info.Name + " " + info.AssemblyVersion);
        }
        int count = 0;
        // Sorting by full name with an ordinal comparison gives the same load order on every run.
        // A false result from AddProxy is not counted.
        foreach (Type t in types.Where(t => Creatable(t, typeof(GH_Component))).OrderBy(t => t.FullName, StringComparer.Ordinal))
        {
            try
            {
                if (Instances.ComponentServer.AddProxy(new GH_ObjectProxy(t)))
                    count++;
            }
            catch (Exception e)
            {
                // When a TargetInvocationException wraps the failure, the inner exception holds
                // the useful message; only one level is unwrapped.
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Console.WriteLine("Component " + t.Name + " not loaded: " + inner.Message);
            }
        }
        Console.WriteLine(count + " components loaded");
    }

    private static void ListComponents()
    {
        foreach (IGH_ObjectProxy proxy in Instances.ComponentServer.ObjectProxies.OrderBy(p => p.Desc.Name, StringComparer.OrdinalIgnoreCase))
        {
            // Hidden components are left out of the listing, but FindComponent can still find
            // them.
            if (proxy.Exposure == GH_Exposure.hidden)
                continue;
            Console.WriteLine("  " + proxy.Desc.Name + " (" + proxy.Desc.NickName + ") " + proxy.Desc.Category + "/" + proxy.Desc.SubCategory);
        }
    }

    /// The add-on document of one session: the components placed so far, numbered from 1 in placing order.
    public sealed class Definition
    {
        public readonly GH_Document Document = new GH_Document();
        /// <summary>
        /// The component at index i is number i+1 in the "&lt;N" and "&lt;N:K" wire answers that
        /// FindOutput reads. A component is added here only after all its inputs were answered.
        /// </summary>
        public readonly List<GH_Component> Components = new List<GH_Component>();
    }

    /// A component by Name, then NickName, then class name.
    private static IGH_ObjectProxy FindComponent(string name) =>
        Instances.ComponentServer.FindObjectByName(name, true, true)
        ?? Instances.ComponentServer.ObjectProxies.FirstOrDefault(p => string.Equals(p.Type.Name, name, StringComparison.OrdinalIgnoreCase));

    /// The `Grasshopper` command: one component placed in the session's document, its inputs typed on the command
    /// line or wired to an earlier component's output, solved, outputs printed and baked.
    public static void Run(RhinoDoc doc, Definition definition)
    {
        IGH_ObjectProxy proxy = null;
        // The prompt repeats until a component is found: Enter lists the components and asks
        // again, and cancel ends the command with nothing placed.
        while (proxy == null)
        {
            string name = CommandLine.Ask("Component name, nickname or class name (Enter lists them)");
            if (CommandLine.IsCancel(name))
                return;
            if (name.Length == 0)
            {
                ListComponents();
                continue;
            }
            proxy = FindComponent(name);
            if (proxy == null)
                Console.WriteLine("Unknown component: " + name);
        }
        GH_Component component;
        try
        {
            component = proxy.CreateInstance() as GH_Component;
        }
        catch (Exception e)
        {
            Console.WriteLine(proxy.Desc.Name + " could not be created: " + (e.InnerException ?? e).Message);
            return;
        }
        // A proxy whose instance is not a GH_Component ends the command without a message.
        if (component == null)
            return;
        Console.WriteLine("Component " + (definition.Components.Count + 1) + ": " + component.Name + " (" + proxy.Type.Name + ")");
        foreach (IGH_Param input in component.Params.Input)
        {
            if (!AskInput(doc, definition, input))
            {
                // On cancel, wires already added to this component's inputs are removed. Otherwise
                // the discarded component would stay a recipient of earlier components' outputs,
                // even though it never joins the document or the list.
                foreach (IGH_Param wired in component.Params.Input)
                    wired.RemoveAllSources();
                return;
            }
        }
        // The list grows before solving, so the printed number (Count + 1) matches the component's
        // wire number from now on.
        definition.Components.Add(component);
        definition.Document.AddObject(component, false);
        definition.Document.NewSolution(false);
        // Runtime messages are printed by severity, errors first, then warnings, then remarks.
        foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
        {
            foreach (string text in component.RuntimeMessages(level))
                Console.WriteLine(level + ": " + text);
        }
        if (!string.IsNullOrEmpty(component.Message))
            Console.WriteLine("Message: " + component.Message);
        foreach (IGH_Param output in component.Params.Output)
            PrintAndBake(doc, output);
    }

    /// The output named by a wire answer "N" or "N:K": output K (from 0) of component N (from 1); null when none.
    private static IGH_Param FindOutput(Definition definition, string reference)
    {
        string[] parts = reference.Split(':');
        int output = 0;
        // For example, "2:1" gives component 2, output 1, and "2" gives output 0. "2:x", "1:2:3",
        // "0" or a number above the component count give null, and "2:-1" parses but fails the
        // range check below.
        if (parts.Length > 2 || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int number)
            || parts.Length == 2 && !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out output)
            || number < 1 || number > definition.Components.Count)
            return null;
        List<IGH_Param> outputs = definition.Components[number - 1].Params.Output;
        return output >= 0 && output < outputs.Count ? outputs[output] : null;
    }

    private static string Describe(IGH_Param p)
    {
        string text = p.Name + " (" + p.TypeName + ", " + p.Access + (p.Optional ? ", optional" : "");
        if (p is Param_Integer ints && ints.HasNamedValues)
            text += ", " + string.Join(" ", ints.NamedValues.Select(v => v.Key + "=" + v.Value));
        // CollectData fills VolatileData from persistent data or wired sources, so the prompt can
        // show the current default. It also leaves that data in the parameter.
        p.CollectData();
        if (p.VolatileDataCount > 0)
            text += ", default " + string.Join(";", p.VolatileData.AllData(false).Select(g => g == null ? "<null>" : g.ToString()));
        return text + ")";
    }

    /// Reads one input: values separated by ';' (branches {0}, {1}, ... separated by '|'), "x,y,z" points,
    /// numbers, text, document object ids ("3 4", or "#3" on a generic input; "#3" on a text input gives the
    /// object's id), or a wire "<N" / "<N:K" from output K (first is 0) of placed component N; Enter keeps the
    /// default. Returns false on cancel.
    private static bool AskInput(RhinoDoc doc, Definition definition, IGH_Param p)
    {
        string line;
        // The loop repeats only after an unknown wire reference. Any other non-empty answer breaks
        // out to be parsed as values.
        while (true)
        {
            line = CommandLine.Ask(Describe(p));
            if (CommandLine.IsCancel(line))
                return false;
            if (line.Length == 0)
                return true;
            if (!line.StartsWith("<", StringComparison.Ordinal))
                break;
            IGH_Param source = FindOutput(definition, line.Substring(1).Trim());
            if (source != null)
            {
                // Clearing before wiring drops collected defaults, so only the wired output feeds
                // this input.
                p.ClearData();
                p.AddSource(source);
                Console.WriteLine(p.Name + " wired to " + source.Name + " of " + source.Owner.Name);
                return true;
            }
            Console.WriteLine("No such component output: " + line);
        }
        p.ClearData();
        string[] branches = line.Split('|');
        for (int b = 0; b < branches.Length; b++)
        {
            // Branch b gets path {b}. For example, "1;2|3" puts 1 and 2 in {0} and 3 in {1}.
            var path = new GH_Path(b);
            int index = 0;
            foreach (string part in branches[b].Split(';'))
            {
                foreach (object value in ParseValues(doc, p, part.Trim()))
                {
                    p.AddVolatileData(path, index++, value);
                    // AddVolatileData stores null when a value does not convert to the parameter's
                    // type. Checking the slot just filled (index - 1) reports which part failed.
                    if (p.VolatileData.get_Branch(path)[index - 1] == null)
                        Console.WriteLine("Could not read '" + part.Trim() + "' as " + p.TypeName);
                }
            }
        }
        return true;
    }

    private static bool IsGeometryInput(IGH_Param p) =>
        typeof(IGH_GeometricGoo).IsAssignableFrom(p.Type) && p.Type != typeof(GH_Point) && p.Type != typeof(GH_Plane);

    private static IEnumerable<object> ParseValues(RhinoDoc doc, IGH_Param p, string text)
    {
        if (text.Length == 0)
            yield break;
        string[] tokens = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // The caller passes trimmed, non-empty text, so there is at least one token here.
        bool marked = tokens.All(t => t.StartsWith("#"));
        var objects = new List<RhinoObject>();
        // Object ids are looked up for "#" tokens, for geometry inputs other than point and plane,
        // and for point inputs without a comma. So "3 4" names objects while "1,2,3" stays a
        // coordinate.
        if (doc != null && (marked || IsGeometryInput(p) || p.Type == typeof(GH_Point) && !text.Contains(",")))
        {
            foreach (string token in tokens)
            {
                if (uint.TryParse(token.TrimStart('#'), NumberStyles.Integer, CultureInfo.InvariantCulture, out uint id) && doc.Objects.Find(id) is RhinoObject obj)
                    objects.Add(obj);
            }
        }
        // Objects are used only when every token resolved. For example, "3 99" with no object 99
        // finds one object for two tokens, so the whole text falls through as a value.
        if (objects.Count == tokens.Length)
        {
            foreach (RhinoObject obj in objects)
                yield return p.Type == typeof(GH_String) ? (object)obj.Id : obj.Geometry.Duplicate();
            yield break;
        }
        // A generic input tries a number first, then a point, and otherwise keeps the text.
        if (p.Type == typeof(IGH_Goo))
        {
            if (CommandLine.TryParseNumber(text, out double number))
                yield return number;
            else if (CommandLine.TryParsePoint(text, out Point3d point))
                yield return point;
            else
                yield return text;
            yield break;
        }
        // Typed inputs get the raw text, and conversion is left to AddVolatileData.
        yield return text;
    }

    private static string Count(int n, string one, string many) => n + " " + (n == 1 ? one : many);

    private static void PrintAndBake(RhinoDoc doc, IGH_Param output)
    {
        IGH_Structure tree = output.VolatileData;
        // Count picks the singular only for exactly 1, giving "1 branch" but "0 items".
        Console.WriteLine(output.Name + ": " + Count(tree.PathCount, "branch", "branches") + ", " + Count(tree.DataCount, "item", "items"));
        foreach (GH_Path path in tree.Paths)
        {
            IList branch = tree.get_Branch(path);
            Console.WriteLine("  " + path + " " + Count(branch.Count, "item", "items"));
            for (int i = 0; i < branch.Count; i++)
            {
                var goo = branch[i] as IGH_Goo;
                Console.WriteLine("    [" + i + "] " + (goo == null ? "<null>" : goo.ToString()));
                // Only valid items that implement IGH_BakeAwareData are baked, with null
                // attributes and only when a document exists; all other items are printed only.
                if (goo is IGH_BakeAwareData bake && doc != null && goo.IsValid)
                    bake.BakeGeometry(doc, null, out Guid _);
            }
        }
    }
}
