// Stand-in for the CAD program's command line: one typed answer a line, read from In, echoed to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.StandIn
{
    public static class CommandLine
    {
        private static TextReader s_in;
        private static readonly Queue<string> s_pushed = new Queue<string>();

        public static TextReader In
        {
            get { return s_in ?? Console.In; }
            set { s_in = value; }
        }

        // Returns null at the end of input.
        public static string ReadLine()
        {
            if (s_pushed.Count > 0)
                return s_pushed.Dequeue();
            string line = In.ReadLine();
            return line?.Trim();
        }

        // Answers from a script (RhinoApp.RunScript) are read before the typed lines.
        public static void PushAnswers(IEnumerable<string> answers)
        {
            foreach (string answer in answers)
                s_pushed.Enqueue(answer);
        }

        public static void DropPushedAnswers()
        {
            s_pushed.Clear();
        }

        // Prints the prompt, reads one answer and echoes it, so a replayed session reads like a typed one.
        // (A person typing at a terminal sees the answer already, so it is not echoed then.)
        public static string Ask(string prompt)
        {
            Console.Write(prompt + ": ");
            bool typed = s_pushed.Count == 0 && s_in == null && !Console.IsInputRedirected;
            string line = ReadLine();
            if (!typed || line == null)
                Console.WriteLine(line ?? "");
            return line;
        }

        public static bool IsCancel(string line)
        {
            return line == null || string.Equals(line, "cancel", StringComparison.OrdinalIgnoreCase);
        }

        public static bool TryParseNumber(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        // "x,y,z" or "x,y" (z = 0).
        public static bool TryParsePoint(string text, out Point3d point)
        {
            point = Point3d.Unset;
            string[] parts = text.Split(',');
            if (parts.Length < 2 || parts.Length > 3)
                return false;
            double[] v = new double[3];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!TryParseNumber(parts[i].Trim(), out v[i]))
                    return false;
            }
            point = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        public static string Format(double value)
        {
            return Math.Round(value, 6).ToString("0.######", CultureInfo.InvariantCulture);
        }

        public static string Format(Point3d p)
        {
            return Format(p.X) + "," + Format(p.Y) + "," + Format(p.Z);
        }
    }
}
