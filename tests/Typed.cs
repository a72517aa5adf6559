using System;
using System.IO;
using Rhino.StandIn;

namespace ZenviNia.Tests
{
    /// <summary>
    /// Drives the plug-in as the host does: a fresh document, then typed command lines; returns what was printed.
    /// </summary>
    internal static class Typed
    {
        internal static HostSession Session;

        internal static string Run(params string[] lines)
        {
            Session = HostSession.Start();
            CommandLine.In = new StringReader(string.Join("\n", lines) + "\n");
            TextWriter old = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                string line;
                while ((line = CommandLine.ReadLine()) != null)
                    Session.Execute(line);
            }
            finally
            {
                Console.SetOut(old);
                CommandLine.In = null;
            }
            return output.ToString();
        }
    }
}
