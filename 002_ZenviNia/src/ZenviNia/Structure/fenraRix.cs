/*
 * Holds a line element with two endpoint node indices and its geometry fields, a six-value action
 * struct, and a static text parser for the definition strings the structure code reads. StructLine
 * copies its state field by field and answers endpoint queries from a two-slot index array.
 * TextParser reads a file as Latin-1, splits it into lines, optionally joins continuation lines,
 * and then breaks lines into tokens. It also edits "{key:value}" entries inside strings and parses
 * parenthesized coordinate lists with the dot-decimal format in valleBex.niDOT. Static fields in
 * TextParser change how lines are split and joined, so changing them affects every later call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Rhino.Geometry;
using System.IO;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using ZenviNia;
using Rhino;
using Rhino.Commands;
using Grasshopper.GUI;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
namespace ZenviNia.Structure
{
    /// <summary>
    /// Line element whose ends are identified by node indices in EndpointIndices, with cached
    /// directions, points and frame vectors that start out unset.
    /// </summary>
    public class StructLine : StructMergeableGeometry, IStructLine
    {
        internal double Thickness;
        /// <summary>
        /// Always returns null; no curve is stored on this object.
        /// </summary>
        public Curve CentLine { get { return null; } }
        internal ZenviNia.Structure.Elements.LineAttributes Attributes = new ZenviNia.Structure.Elements.LineAttributes();
        internal LINETYPE LineType = LINETYPE.LINE;
        /// <summary>
        /// Alias over LineType; reads and writes the same field.
        /// </summary>
        internal LINETYPE mLineType { get => LineType; set => LineType = value; }
        /// <summary>
        /// Two node indices, start then end; HasEndpointIndex and GetOppositeIndex read only slots
        /// 0 and 1 and treat null as having no endpoints.
        /// </summary>
        internal int[] EndpointIndices = null;
        /// <summary>
        /// Alias over EndpointIndices; both names share one array.
        /// </summary>
        internal int[] mArrTopologyIDs { get => EndpointIndices; set => EndpointIndices = value; }
        internal int Index = 0;
        internal Rhino.Geometry.Vector3d StartDirection = new Vector3d();
        internal Rhino.Geometry.Vector3d EndDirection = new Vector3d();
        /// <summary>
        /// Normal, Axis and Origin start as Unset, so callers can tell a missing frame from a zero
        /// vector.
        /// </summary>
        internal Rhino.Geometry.Vector3d Normal = Rhino.Geometry.Vector3d.Unset;
        internal Rhino.Geometry.Vector3d Axis = Rhino.Geometry.Vector3d.Unset;
        internal Rhino.Geometry.Point3d Origin = Rhino.Geometry.Point3d.Unset;
        internal double Offset = 0;
        /// <summary>
        /// Always two entries, one tangent per end; the copy constructor reads both slots.
        /// </summary>
        internal Rhino.Geometry.Vector3d[] Tangents = new Vector3d[2];
        internal string[] Labels = new string[2];
        internal Rhino.Geometry.Point3d StartPoint = Rhino.Geometry.Point3d.Unset;
        internal Rhino.Geometry.Point3d EndPoint = Rhino.Geometry.Point3d.Unset;
        internal Rhino.Geometry.Point3d MidPoint = Rhino.Geometry.Point3d.Unset;

        public StructLine(int id) : base(id) { }
        public StructLine(IStructLine line) : base((StructObj)line) { }
        public StructLine() { }
        /// <summary>
        /// Sets the inherited label after the base constructor assigns the id.
        /// </summary>
        internal StructLine(int ida, string sida) : base(ida) { label = sida; }
        /// <summary>
        /// Always returns null; no text is parsed here.
        /// </summary>
        internal static StructLine Parse(string strDef) { return null; }
        /// <summary>
        /// Field-by-field copy. EndpointIndices and Tangents go into new arrays, so edits to the
        /// copy do not reach l0. Attributes and Labels keep this instance's fresh defaults, and the
        /// base part comes from the parameterless base constructor. AddRange throws if
        /// l0.EndpointIndices is null.
        /// </summary>
        internal StructLine(StructLine l0)
        {
            LineType = l0.LineType;
            List<int> nodes = new List<int>();
            nodes.AddRange(l0.EndpointIndices);
            EndpointIndices = nodes.ToArray();
            Thickness = l0.Thickness;
            Index = l0.Index;
            StartDirection = l0.StartDirection;
            EndDirection = l0.EndDirection;
            Normal = l0.Normal;
            Offset = l0.Offset;
            Tangents = new Vector3d[2];
            Tangents[0] = l0.Tangents[0];
            Tangents[1] = l0.Tangents[1];
            StartPoint = l0.StartPoint;
            EndPoint = l0.EndPoint;
            MidPoint = l0.MidPoint;
            Axis = l0.Axis;
            Origin = l0.Origin;
        }
        /// <summary>
        /// True when i is in either endpoint slot. For [4, 9], both 4 and 9 give true.
        /// </summary>
        internal bool HasEndpointIndex(int i)
        {
            if (EndpointIndices == null)
                return false;
            if (EndpointIndices[0] == i)
                return true;
            return (EndpointIndices[1] == i);
        }
        /// <summary>
        /// Returns the index at the other end of the line. For [4, 9], 4 gives 9 and 9 gives 4; any
        /// other value, or a null array, gives -1.
        /// </summary>
        internal int GetOppositeIndex(int i)
        {
            if (EndpointIndices == null)
                return -1;
            if (i == EndpointIndices[0])
                return EndpointIndices[1];
            if (i == EndpointIndices[1])
                return EndpointIndices[0];
            return -1;
        }
        public enum LINETYPE { LINE, ARC_RADIUS, ARC_THIRD_PT }
    }
    /// <summary>
    /// Six doubles, three linear (x, y, z) and three paired (xx, yy, zz), kept in constructor
    /// order.
    /// </summary>
    public struct StructAction
    {
        public double x, y, z, xx, yy, zz;

        public StructAction(double x, double y, double z, double xx, double yy, double zz)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.xx = xx;
            this.yy = yy;
            this.zz = zz;
        }
        /// <summary>
        /// StructAction is a value type, so plain assignment already copies it; Duplicate gives the
        /// same result through an explicit call.
        /// </summary>
        public StructAction Duplicate()
        {
            return new StructAction(x, y, z, xx, yy, zz);
        }
    }
}

/// <summary>
/// Static helpers that turn raw definition text into lines, tokens, keyed values and coordinate
/// tuples.
/// </summary>
internal static class TextParser
{
    /// <summary>
    /// Line feed inserted between a line and the continuation line appended to it in
    /// JoinContinuationLines.
    /// </summary>
    internal static char ContinuationJoinChar = (char)10;
    internal static char NewlineChar = '\n';
    /// <summary>
    /// While this is '~', JoinContinuationLines passes lines through unchanged; any other character
    /// turns on joining.
    /// </summary>
    internal static char ContinuationChar = '~';
    /// <summary>
    /// CR and LF are separate split characters, so a CRLF pair produces an empty entry between the
    /// two lines.
    /// </summary>
    internal static char[] TokenSeparators =
      "\r\n".ToCharArray();
    /// <summary>
    /// Splits a name from a count written after a double quote. For "AB\"3,x", d=2 and e=4, so b=3
    /// and "AB" is returned. With no quote, b=1 and the text before the first comma comes back,
    /// e.g. "AB,x" gives "AB". A quote with no comma after it reads the count to the end of the
    /// string, and a count that fails to parse becomes 1.
    /// </summary>
    internal static string ExtractSuffixNumber(string a, ref int b)
    {
        int d = a.IndexOf((char)34);
        if (d < 0)
        {
            b = 1;
            int c = a.IndexOf((char)44);
            if (c < 0)
                return a;
            return a.Substring(0, c);
        }
        int e = a.IndexOf((char)44);
        string s = "";
        if (e < 0)
            s = a.Substring(d + 1);
        else
            s = a.Substring(d + 1, e - d - 1);
        if (!int.TryParse(s, out b))
            b = 1;
        return a.Substring(0, d);
    }
    /// <summary>
    /// Cuts at the first ';' if there is one; only when there is none does it cut at the first
    /// '&lt;'. So "a&lt;b;c" gives "a&lt;b".
    /// </summary>
    internal static string TruncateAtMarker(string a)
    {
        int c = a.IndexOf((char)59);
        if (c < 0)
        {
            c = a.IndexOf((char)60);
            if (c < 0)
                return a;
        }
        return a.Substring(0, c);
    }
    /// <summary>
    /// Splits with SplitArguments, drops the last b+1 tokens and joins the rest with '_'. For "P Q
    /// R S" with b=1 the result is "P_Q". JoinWithSeparator reads a[0], so at least one token must
    /// remain.
    /// </summary>
    internal static string JoinLeadingParts(string a, int b)
    {
        List<string> s = SplitArguments(a);
        List<string> s1 = s.GetRange(0, s.Count - b - 1);
        string time = JoinWithSeparator(s1);
        return time;
    }
    /// <summary>
    /// Joins with '_'. For ["A", "B", "C"] the result is "A_B_C"; the list must not be empty.
    /// </summary>
    internal static string JoinWithSeparator(List<string> a)
    {
        string time = a[0];
        int i = 1;
        while (i < a.Count)
        {
            time = time + "_" + a[i];
            i++;
        }
        return time;
    }
    /// <summary>
    /// Needs exactly three comma-separated numbers, read with valleBex.CurrentNumberFormat. Any
    /// other count, or any failed parse, returns Vector3d.Unset.
    /// </summary>
    internal static Rhino.Geometry.Vector3d ParseVector3d(string a)
    {
        string[] b = a.Split((char)44);
        if (b.GetUpperBound(0) == 2)
        {
            // The components are set one at a time, but v is returned only after all three parse;
            // any earlier failure falls through to Unset.
            Rhino.Geometry.Vector3d v = new Vector3d();
            double d;
            if (double.TryParse(b[0], NumberStyles.Any, valleBex.CurrentNumberFormat, out d))
            {
                v.X = d;
                if (double.TryParse(b[1], NumberStyles.Any, valleBex.CurrentNumberFormat, out d))
                {
                    v.Y = d;
                    if (double.TryParse(b[2], NumberStyles.Any, valleBex.CurrentNumberFormat, out d))
                    {
                        v.Z = d;
                        return v;
                    }
                }
            }
        }
        return Rhino.Geometry.Vector3d.Unset;
    }

    /// <summary>
    /// Returns the first run of letters anywhere in the string and skips any non-letters before it.
    /// "12ab3c" gives "ab"; a string with no letters gives "".
    /// </summary>
    internal static string ReadLeadingLetters(string a)
    {
        string t = "";
        int i = 0;
        int c = a.Length;
        char d;
        while (i < c)
        {
            d = a[i++];
            if (char.IsLetter(d))
            {
                t = d.ToString();
                while (i < c)
                {
                    d = a[i++];
                    if (!char.IsLetter(d))
                        return t;
                    t += d.ToString();
                }
                return t;
            }
        }
        return "";
    }
    /// <summary>
    /// Puts the character with code 1059 between a run of letters and a directly adjacent run of
    /// digits. "AB12C" becomes AB, marker, 12, marker, C. Any other character clears both flags, so
    /// "A-1" gets no marker.
    /// </summary>
    internal static string SeparateLettersAndDigits(string a)
    {
        string s = "";
        bool digit = false;
        bool letter = false;
        foreach (char c in a)
        {
            if (char.IsDigit(c))
            {
                digit = true;
                if (letter)
                {
                    letter = false;
                    s += ((char)1059).ToString() + c.ToString();
                }
                else
                    s += c.ToString();
            }
            else if (char.IsLetter(c))
            {
                letter = true;
                if (digit)
                {
                    digit = false;
                    s += ((char)1059).ToString() + c.ToString();
                }
                else
                    s += c.ToString();
            }
            else
            {
                digit = false;
                letter = false;
                s += c.ToString();
            }
        }
        return s;
    }
    /// <summary>
    /// Tracks parenthesis depth and returns the text before the first ')' that has no matching '('.
    /// "a(b)c)d" gives "a(b)c"; if no such ')' exists the result is "".
    /// </summary>
    public static string TextBeforeUnmatchedParen(string s)
    {
        int b = 0;
        int len = s.Length;
        for (int a = 0; a < len; a++)
        {
            if (s[a] == '(')
                ++b;
            if (s[a] == ')')
            {
                if (b == 0)
                    return s.Substring(0, a);
                --b;
            }
        }
        return "";
    }
    /// <summary>
    /// Splits on whitespace after removing tabs. A double-quoted span becomes one token that ends
    /// at its closing quote, so A "B C" D gives A, B C, D. Tokens are trimmed.
    /// </summary>
    internal static List<string> SplitArguments(string a)
    {
        string c = "";
        List<string> b = new List<string>();
        a = a.Replace("\t", "");
        int i = a.Length;
        int g = 0;
        while (g < i && char.IsWhiteSpace(a[g]))
            g++;
        for (; g < i; g++)
        {
            // Copies the quoted text into c and leaves g on the closing quote, so the check below
            // ends the token there.
            if (a[g] == '"')
            {
                g++;
                while (g < i && a[g] != '"')
                    c += a[g++].ToString();
            }
            if (!(g < i))
                break;
            // After the separator, g skips whitespace and then steps back one, so the loop's g++
            // lands on the next token's first character.
            if (char.IsWhiteSpace(a[g]) || a[g] == '"')
            {
                b.Add(c.Trim());
                c = "";
                g++;
                while (g < i && char.IsWhiteSpace(a[g]))
                    g++;
                if (g < i)
                    if (!char.IsWhiteSpace(a[g]))
                        g--;
            }
            else
                c += a[g].ToString();
        }
        if (c != "")
            b.Add(c.Trim());
        return b;
    }
    /// <summary>
    /// Splits on delim after removing tabs. A run of delimiters counts as one, so "a,,b" gives "a"
    /// and "b". Tokens are not trimmed, and an empty trailing token is not added.
    /// </summary>
    internal static List<string> SplitOnDelimiter(string a, char delim)
    {
        string c = "";
        List<string> b = new List<string>();
        a = a.Replace("\t", "");
        int i = a.Length;
        int g = 0;
        while (g < i && char.IsWhiteSpace(a[g]))
            g++;
        for (; g < i; g++)
        {
            if (a[g] == '"')
            {
                c = "";
                while (g < a.Length && a[g] != '"')
                    c += a[g++].ToString();
            }
            if (a[g] == delim)
            {
                b.Add(c);
                c = "";
                g++;
                // Skips the rest of the delimiter run, then steps back one so the loop increment
                // lands on the next non-delimiter.
                while (g < i && a[g] == delim)
                    g++;
                g--;
            }
            else if (g < i)
                c += a[g].ToString();
        }
        if (c != "")
            b.Add(c);
        return b;
    }
    /// <summary>
    /// Removes at most one leading and one trailing double quote, each checked on its own, so
    /// "\"abc" gives "abc".
    /// </summary>
    internal static string StripEnclosingQuotes(string s)
    {
        string z = s;
        if (s.StartsWith("\""))
            z = s.Substring(1);
        if (s.EndsWith("\""))
            z = z.Substring(0, z.Length - 1);
        return z;
    }
    /// <summary>
    /// Predicate that accepts every string.
    /// </summary>
    internal static bool AcceptAll(string s)
    {
        return true;
    }
    /// <summary>
    /// Returns true if NewlineChar appears before any non-whitespace character. While NewlineChar
    /// is '\n' it returns false without scanning.
    /// </summary>
    internal static bool StartsWithLineBreak(string s)
    {
        if (NewlineChar == '\n')
            return false;
        for (int a = 0; a < s.Length; a++)
        {
            if (s[a] == NewlineChar)
                return true;
            if (!char.IsWhiteSpace(s[a]))
                return false;
        }
        return false;
    }
    /// <summary>
    /// Returns null for a null or empty path or a missing file; otherwise reads the whole file as
    /// ISO-8859-1 and splits it into lines.
    /// </summary>
    internal static List<string> ReadTokensFromFile(string a)
    {
        if (!string.IsNullOrEmpty(a))
        {
            if (File.Exists(a))
            {
                using (System.IO.StreamReader reader = new System.IO.StreamReader(a, Encoding.GetEncoding("ISO-8859-1")))
                    return SplitTokens(reader.ReadToEnd());
            }
        }
        return null;
    }
    /// <summary>
    /// Removes tabs before splitting. For "a\r\nb" the lines are "a", "", "b".
    /// </summary>
    internal static List<string> SplitTokens(string a)
    {
        string n = a.Replace("\t", string.Empty);
        return JoinContinuationLines(n.Split(TokenSeparators));
    }
    /// <summary>
    /// When joining is on, each line is trimmed. While it ends with ContinuationChar, that
    /// character is dropped and the next trimmed line is appended after ContinuationJoinChar. The
    /// inner i++ uses up the appended lines, so they are not added again on their own. With
    /// ContinuationChar '\\', the lines "a \\" and "b" become "a " + LF + "b".
    /// </summary>
    internal static List<string> JoinContinuationLines(string[] a)
    {
        List<string> ss = new List<string>();
        string s;
        int j;
        if (ContinuationChar != '~')
        {
            string cl = ContinuationChar.ToString();
            j = a.GetUpperBound(0);
            for (int i = 0; i <= j; i++)
            {
                s = a[i];
                s = s.Trim();
                while (s.EndsWith(cl))
                {
                    s = s.Substring(0, s.Length - 1);
                    i++;
                    if (i > j)
                        break;
                    string sa = a[i];
                    sa = sa.Trim();
                    s = s + ContinuationJoinChar.ToString() + sa;
                }
                ss.Add(s);
            }
        }
        else
            ss.AddRange(a);
        return ss;
    }

    /// <summary>
    /// Returns everything after the first '(' with no further trimming, so "f(x,y)" gives "x,y)";
    /// with no '(' it returns "".
    /// </summary>
    internal static string TextAfterColon(string sa)
    {
        int a = sa.IndexOf('(');
        if (a < 0)
            return "";
        a++;
        string s = sa.Substring(a);
        return s;
    }
    /// <summary>
    /// Scans "{key:value}" entries and returns the value of the first one whose key matches sv,
    /// ignoring case. For "{A:1}{b:2}" and "B" the result is "2". Null or empty input gives "" and
    /// no match gives null. Keys are compared as written, including any spaces.
    /// </summary>
    internal static string GetKeyedValue(string s, string sv)
    {
        if (string.IsNullOrEmpty(s))
            return "";
        int a = 0;
        int b = s.Length;
        while (a < b)
        {
            string st, sn;
            st = "";
            sn = "";
            char c;
            while (a < b && !('{' == (c = s[a++]))) ;
            while (a < b && !(':' == (c = s[a++])))
                st += c;
            while (a < b && !('}' == (c = s[a++])))
                sn += c;
            if (string.Compare(st, sv, true) == 0)
                return sn;
        }
        return null;
    }
    /// <summary>
    /// Rebuilds the string, keeping text outside braces and every entry whose key does not match sv
    /// case-insensitively; every matching entry is dropped.
    /// </summary>
    internal static string RemoveKeyedEntry(string s, string sv)
    {
        int a = 0;
        int b = s.Length;
        string x = "";
        while (a < b)
        {
            string st, sn;
            st = "";
            sn = "";
            char c;
            while (a < b && !('{' == (c = s[a++])))
                x += c;
            while (a < b && !(':' == (c = s[a++])))
                st += c;
            while (a < b && !('}' == (c = s[a++])))
                sn += c;
            if (string.Compare(st, sv, true) != 0)
                x += "{" + st + ":" + sn + "}";
        }
        return x;
    }
    /// <summary>
    /// Rebuilds the string and puts n in place of the value of every entry whose key matches sv,
    /// keeping the stored key spelling. If nothing matched, "{sv:n}" is appended, e.g. "{a:1}" with
    /// "b" and "2" gives "{a:1}{b:2}".
    /// </summary>
    internal static string SetKeyedValue(string s, string sv, string n)
    {
        int a = 0;
        int b = s.Length;
        string x = "";
        bool f = false;
        while (a < b)
        {
            string st, sn;
            st = "";
            sn = "";
            char c;
            while (a < b && !('{' == (c = s[a++])))
                x += c;
            while (a < b && !(':' == (c = s[a++])))
                st += c;
            x += "{" + st + ":";
            while (a < b && !('}' == (c = s[a++])))
                sn += c;
            if (string.Compare(st, sv, true) == 0)
            {
                f = true;
                x += n + "}";
            }
            else
                x += sn + "}";
        }
        if (!f)
        {
            x += "{" + sv + ":" + n + "}";
        }
        return x;
    }
    /// <summary>
    /// Parses text shaped like "((x,y,z),(x,y,z))" into tuples, using the dot-decimal format in
    /// valleBex.niDOT. For example, "((1,2,3),(4,5,6))" gives two tuples.
    /// </summary>
    internal static Tuple<double, double, double>[] ParsePoint3dTuples(string polygon)
    {
        // Tuples go into a buffer that starts with 100 slots and grows to 10000 when full; the
        // result is cut to the parsed count.
        int arraySize = 100;
        int curIndex = 0;
        // Starts at index 2 to skip the opening "((".
        int mStringSize = 2;
        int polyLength = polygon.Length;
        Tuple<double, double, double>[] polyGmetry = new Tuple<double, double, double>[arraySize];
        // For "()" the result is the unfilled 100-slot buffer with all entries null, not an empty
        // array.
        if (polygon == "()")
            return polyGmetry;
        string temp = "";
        double pCoordX;
        double pCoordY;
        double pCoordZ;
        Tuple<double, double, double>[] tmp;

        while (true)
        {
            // For "((1,2,3),(4,5,6))", X ends at the comma at index 3, Y at index 5 and Z at the
            // ')' at index 7. Index 8 is then ',', and two steps over ",(" reach '4' at index 10.
            char current = polygon[mStringSize];
            pCoordX = 0;
            pCoordY = 0;
            pCoordZ = 0;

            while (true)
            {
                current = polygon[mStringSize];
                if (current == ',')
                {
                    pCoordX = double.Parse(temp, valleBex.niDOT);
                    temp = "";
                    break;
                }
                temp = temp + current.ToString();
                mStringSize++;
            }

            mStringSize++;

            for (; mStringSize < polyLength; mStringSize++)
            {
                current = polygon[mStringSize];
                if (current == ',')
                {
                    pCoordY = double.Parse(temp, valleBex.niDOT);
                    temp = "";
                    break;
                }
                temp = temp + current.ToString();
            }

            mStringSize++;

            for (; mStringSize < polyLength; mStringSize++)
            {
                current = polygon[mStringSize];
                if (current == ')')
                {
                    pCoordZ = double.Parse(temp, valleBex.niDOT);
                    temp = "";
                    if (curIndex == arraySize)
                    {
                        tmp = polyGmetry;
                        arraySize *= 100;
                        polyGmetry = new Tuple<double, double, double>[arraySize];
                        tmp.CopyTo(polyGmetry, 0);
                    }
                    polyGmetry[curIndex++] = new Tuple<double, double, double>(pCoordX, pCoordY, pCoordZ);
                    break;
                }
                temp = temp + current.ToString();
            }

            // The character after a tuple's ')' decides the next step: ')' ends the list;
            // otherwise it is taken to be ',' and the next two characters, ",(", are skipped.
            current = polygon[++mStringSize];

            if (current == ')')
                break;

            mStringSize++;
            mStringSize++;
        }
        Tuple<double, double, double>[] nTuple = new Tuple<double, double, double>[curIndex];
        for (int i = 0; i < curIndex; i++)
            nTuple[i] = polyGmetry[i];
        return nTuple;
    }
    /// <summary>
    /// Same scheme as ParsePoint3dTuples for pairs, e.g. "((1,2),(3,4))" gives two tuples; "()"
    /// again returns the 100-slot null buffer.
    /// </summary>
    internal static Tuple<double, double>[] ParsePoint2dTuples(string polygon)
    {
        int arraySize = 100;
        int curIndex = 0;
        int mStringSize = 2;
        int polyLength = polygon.Length;
        Tuple<double, double>[] polyGmetry = new Tuple<double, double>[arraySize];
        if (polygon == "()")
            return polyGmetry;
        string temp = "";
        double pCoordX;
        double pCoordY;
        Tuple<double, double>[] tmp;

        while (true)
        {
            char current = polygon[mStringSize];
            pCoordX = 0;
            pCoordY = 0;

            while (true)
            {
                current = polygon[mStringSize];
                if (current == ',')
                {
                    pCoordX = double.Parse(temp, valleBex.niDOT);
                    temp = "";
                    break;
                }
                temp = temp + current.ToString();
                mStringSize++;
            }

            mStringSize++;

            for (; mStringSize < polyLength; mStringSize++)
            {
                current = polygon[mStringSize];
                if (current == ')')
                {
                    pCoordY = double.Parse(temp, valleBex.niDOT);
                    temp = "";
                    if (curIndex == arraySize)
                    {
                        tmp = polyGmetry;
                        arraySize *= 100;
                        polyGmetry = new Tuple<double, double>[arraySize];
                        tmp.CopyTo(polyGmetry, 0);
                    }
                    polyGmetry[curIndex++] = new Tuple<double, double>(pCoordX, pCoordY);
                    break;
                }
                temp = temp + current.ToString();
            }

            // After a pair's ')', a further ')' ends the list; otherwise the index moves past ",("
            // to the next X.
            current = polygon[++mStringSize];

            if (current == ')')
                break;

            mStringSize++;
            mStringSize++;
        }
        Tuple<double, double>[] nTuple = new Tuple<double, double>[curIndex];
        for (int i = 0; i < curIndex; i++)
            nTuple[i] = polyGmetry[i];
        return nTuple;
    }
    /// <summary>
    /// Trims whitespace at both ends and requires the first remaining character to be '('. Each
    /// inner '(' then starts an X,Y,Z group read up to the commas and the closing ')'. Characters
    /// between groups are skipped, so "( (1,2,3) (4,5,6) )" gives two points. "(())" gives an empty
    /// list.
    /// </summary>
    internal static List<Tuple<double, double, double>> ParsePoint3dList(string s)
    {
        List<Tuple<double, double, double>> pts = new List<Tuple<double, double, double>>();
        if (s == "(())")
            return pts;
        string t = "";
        int j = s.Length;
        int i = 0;
        while (char.IsWhiteSpace(s[i]))
        {
            i += 1;
            if (!(i < j))
                break;
        }
        while (char.IsWhiteSpace(s[j - 1]))
            j -= 1;
        char c = s[i];
        if (c != '(')
            return pts;
        i += 1;
        while (i < j)
        {
            c = s[i];
            if (c == '(')
            {
                double X = 0;
                double Y = 0;
                double Z = 0;
                i++;
                for (; i < j; i++)
                {
                    c = s[i];
                    if (c == ',')
                    {
                        X = double.Parse(t, valleBex.niDOT);
                        t = "";
                        break;
                    }
                    t = t + c.ToString();
                }
                i++;
                for (; i < j; i++)
                {
                    c = s[i];
                    if (c == ',')
                    {
                        Y = double.Parse(t, valleBex.niDOT);
                        t = "";
                        break;
                    }
                    t = t + c.ToString();
                }
                i++;
                for (; i < j; i++)
                {
                    c = s[i];
                    if (c == ')')
                    {
                        Z = double.Parse(t, valleBex.niDOT);
                        t = "";
                        pts.Add(new Tuple<double, double, double>(X, Y, Z));
                        break;
                    }
                    t = t + c.ToString();
                }
            }
            // Moves past the group's ')', or past a character outside any group, before looking
            // for the next '('.
            i++;
        }
        return pts;
    }
    /// <summary>
    /// Reads the digits right after a leading '#', so "#123abc" gives 123. Strings shorter than two
    /// characters, or ones not starting with '#', give 0.
    /// </summary>
    internal static int ParseHashId(string s)
    {
        if (s.Length < 2)
            return 0;
        if (s[0] == '#')
        {
            int i = 1, j = s.Length;
            string t = "";
            while (i < j)
            {
                char c = s[i];
                if (!char.IsDigit(c))
                    break;
                t += c.ToString();
                i++;
            }
            return int.Parse(t);
        }
        return 0;
    }
}
