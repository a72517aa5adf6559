// Stand-in for the add-on's data trees: paths, structures of goo per path, and the path-mapper lexer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IComparable<GH_Path>
    {
        private int[] m_indices;

        public GH_Path()
        {
            m_indices = new int[0];
        }

        public GH_Path(int index)
        {
            m_indices = new[] { index };
        }

        public GH_Path(params int[] indices)
        {
            m_indices = indices == null ? new int[0] : (int[])indices.Clone();
        }

        public GH_Path(GH_Path other)
        {
            m_indices = (int[])other.m_indices.Clone();
        }

        public int Length => m_indices.Length;
        public int[] Indices => (int[])m_indices.Clone();
        public int this[int index] => m_indices[index];

        public GH_Path AppendElement(int index)
        {
            var indices = new int[m_indices.Length + 1];
            m_indices.CopyTo(indices, 0);
            indices[m_indices.Length] = index;
            return new GH_Path(indices);
        }

        /// Parses "{0;1;2}" (braces optional; ',' also separates).
        public bool FromString(string path)
        {
            if (path == null)
                return false;
            string s = path.Trim().TrimStart('{').TrimEnd('}').Trim();
            if (s.Length == 0)
            {
                m_indices = new int[0];
                return true;
            }
            string[] parts = s.Split(';', ',');
            var indices = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out indices[i]))
                    return false;
            }
            m_indices = indices;
            return true;
        }

        public override string ToString() => "{" + string.Join(";", m_indices) + "}";

        public int CompareTo(GH_Path other)
        {
            if (other == null)
                return 1;
            int n = Math.Min(m_indices.Length, other.m_indices.Length);
            for (int i = 0; i < n; i++)
            {
                int c = m_indices[i].CompareTo(other.m_indices[i]);
                if (c != 0)
                    return c;
            }
            return m_indices.Length.CompareTo(other.m_indices.Length);
        }

        public override bool Equals(object obj) => obj is GH_Path p && CompareTo(p) == 0;

        public override int GetHashCode()
        {
            int h = 17;
            foreach (int i in m_indices)
                h = h * 31 + i;
            return h;
        }

        public static bool operator ==(GH_Path a, GH_Path b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        public static bool operator !=(GH_Path a, GH_Path b) => !(a == b);
    }

    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        int PathCount { get; }
        int DataCount { get; }
        IList get_Branch(GH_Path path);
        IGH_Goo get_DataItem(GH_Path path, int index);
        IGH_Goo get_FirstItem(bool skipNulls);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
    }

    public class GH_Structure<T> : IGH_Structure, IEnumerable<T> where T : IGH_Goo
    {
        private readonly SortedDictionary<GH_Path, List<T>> m_data = new SortedDictionary<GH_Path, List<T>>();

        public GH_Structure()
        {
        }

        public IList<GH_Path> Paths => m_data.Keys.ToList();
        public IList<List<T>> Branches => m_data.Values.ToList();
        public int PathCount => m_data.Count;
        public int DataCount => m_data.Values.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;

        public IEnumerable<T> AllData(bool skipNulls) => m_data.Values.SelectMany(b => b).Where(x => !skipNulls || x != null);
        IEnumerable<IGH_Goo> IGH_Structure.AllData(bool skipNulls) => AllData(skipNulls).Select(x => (IGH_Goo)x);

        public T get_FirstItem(bool skipNulls) => AllData(skipNulls).FirstOrDefault();

        IGH_Goo IGH_Structure.get_FirstItem(bool skipNulls) => get_FirstItem(skipNulls);

        public List<T> EnsurePath(GH_Path path)
        {
            if (!m_data.TryGetValue(path, out List<T> list))
            {
                list = new List<T>();
                m_data.Add(new GH_Path(path), list);
            }
            return list;
        }

        public List<T> get_Branch(GH_Path path) => m_data.TryGetValue(path, out List<T> list) ? list : null;

        IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);

        public T get_DataItem(GH_Path path, int index)
        {
            List<T> list = get_Branch(path);
            return list == null || index < 0 || index >= list.Count ? default(T) : list[index];
        }

        IGH_Goo IGH_Structure.get_DataItem(GH_Path path, int index) => get_DataItem(path, index);

        public void Append(T data) => Append(data, m_data.Count == 0 ? new GH_Path(0) : m_data.Keys.Last());

        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);

        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        public void Clear() => m_data.Clear();

        public IEnumerator<T> GetEnumerator() => AllData(false).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => PathCount + " branches, " + DataCount + " items";
    }

    /// The path mapper's masks: "{A;B}(i)" binds each path element to a name (or matches a number, or "*" for
    /// any remaining elements) and optionally the item index; the target mask rebuilds a path from those names,
    /// numbers and sums/differences of them, e.g. "{B;A+1}(i)". Also "path_index", "path_count", "item_count".
    public class GH_Lexer
    {
        private readonly List<string> m_path = new List<string>();
        private readonly string m_item;

        public GH_Lexer(string mask)
        {
            string s = (mask ?? "").Trim();
            int open = s.IndexOf('{');
            int close = s.IndexOf('}');
            if (open >= 0 && close > open)
            {
                foreach (string part in s.Substring(open + 1, close - open - 1).Split(';'))
                {
                    if (part.Trim().Length > 0)
                        m_path.Add(part.Trim());
                }
                s = s.Substring(close + 1).Trim();
            }
            int po = s.IndexOf('(');
            int pc = s.LastIndexOf(')');
            if (po >= 0 && pc > po)
                m_item = s.Substring(po + 1, pc - po - 1).Trim();
            IsValid = open >= 0 && close > open;
        }

        public bool IsValid { get; }

        private bool Match(GH_Path path, int item, Dictionary<string, int> vars)
        {
            int n = path.Length;
            bool rest = m_path.Count > 0 && m_path[m_path.Count - 1] == "*";
            int fixedCount = rest ? m_path.Count - 1 : m_path.Count;
            if (rest ? n < fixedCount : n != fixedCount)
                return false;
            for (int i = 0; i < fixedCount; i++)
            {
                if (!Bind(m_path[i], path[i], vars))
                    return false;
            }
            return m_item == null || Bind(m_item, item, vars);
        }

        private static bool Bind(string token, int value, Dictionary<string, int> vars)
        {
            if (token == "?" || token == "*")
                return true;
            if (int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out int literal))
                return literal == value;
            if (vars.TryGetValue(token, out int bound))
                return bound == value;
            vars[token] = value;
            return true;
        }

        private static int Evaluate(string expression, Dictionary<string, int> vars)
        {
            int total = 0;
            int sign = 1;
            var term = new StringBuilder();
            foreach (char ch in expression + "+")
            {
                if (ch == '+' || ch == '-')
                {
                    string t = term.ToString().Trim();
                    if (t.Length > 0)
                    {
                        int v = int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out int lit) ? lit
                            : vars.TryGetValue(t, out int bound) ? bound
                            : throw new FormatException("Unknown name '" + t + "' in mask");
                        total += sign * v;
                    }
                    sign = ch == '+' ? 1 : -1;
                    term.Clear();
                }
                else
                    term.Append(ch);
            }
            return total;
        }

        private GH_Path Build(GH_Path source, Dictionary<string, int> vars, List<int> rest)
        {
            var indices = new List<int>();
            foreach (string token in m_path)
            {
                if (token == "*")
                    indices.AddRange(rest);
                else
                    indices.Add(Evaluate(token, vars));
            }
            return new GH_Path(indices.ToArray());
        }

        public static bool PerformLexicalReplace(GH_Lexer find, GH_Lexer replace, GH_Structure<IGH_Goo> source, GH_Structure<IGH_Goo> target)
        {
            if (!find.IsValid || !replace.IsValid)
                return false;
            IList<GH_Path> paths = source.Paths;
            for (int p = 0; p < paths.Count; p++)
            {
                GH_Path path = paths[p];
                List<IGH_Goo> branch = source.get_Branch(path);
                int fixedCount = find.m_path.Count > 0 && find.m_path[find.m_path.Count - 1] == "*" ? find.m_path.Count - 1 : find.m_path.Count;
                var rest = path.Indices.Skip(fixedCount).ToList();
                for (int i = 0; i < branch.Count; i++)
                {
                    var vars = new Dictionary<string, int>
                    {
                        ["path_index"] = p,
                        ["path_count"] = paths.Count,
                        ["item_count"] = branch.Count,
                    };
                    GH_Path newPath = path;
                    if (find.Match(path, i, vars))
                        newPath = replace.Build(path, vars, rest);
                    if (replace.m_item != null && find.m_item != null && find.Match(path, i, vars))
                    {
                        List<IGH_Goo> list = target.EnsurePath(newPath);
                        int at = Evaluate(replace.m_item, vars);
                        while (list.Count <= at)
                            list.Add(null);
                        list[at] = branch[i];
                    }
                    else
                        target.Append(branch[i], newPath);
                }
            }
            return true;
        }
    }
}
