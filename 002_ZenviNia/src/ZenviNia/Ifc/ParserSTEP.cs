// The project's own STEP (ISO 10303-21) text helpers for the IFC object model: attribute tokenising, encoding, numbers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ZenviNia.STEP
{
    /// <summary>
    /// Static helpers that read and write ISO 10303-21 text: the Strip methods take attributes from
    /// a record one at a time through a shared cursor, and the Parse methods convert a field that
    /// has already been taken.
    /// </summary>
    public static class ParserSTEP
    {
        /// <summary>
        /// Returns the raw text of the next attribute (nested lists and strings kept whole) and moves pos past
        /// its separating comma.
        /// </summary>
        public static string StripField(string s, ref int pos, int len)
        {
            // Leading whitespace is skipped, so start points at the first real character of the
            // field.
            while (pos < len && char.IsWhiteSpace(s[pos]))
                pos++;
            int start = pos, depth = 0;
            while (pos < len)
            {
                char c = s[pos];
                if (c == '\'')
                {
                    pos++;
                    // Inside a quoted string a doubled quote is an escaped quote and is stepped
                    // over as a pair. The loop stops on the closing quote, and the pos++ at the
                    // end of the outer loop moves past it.
                    while (pos < len)
                    {
                        if (s[pos] == '\'')
                        {
                            if (pos + 1 < len && s[pos + 1] == '\'')
                                pos++;
                            else
                                break;
                        }
                        pos++;
                    }
                }
                else if (c == '(')
                    depth++;
                else if (c == ')')
                {
                    // A ')' at depth 0 closes the list that encloses the attribute, so it ends the
                    // field just as a top-level comma does.
                    if (depth == 0)
                        break;
                    depth--;
                }
                else if (c == ',' && depth == 0)
                    break;
                pos++;
            }
            string field = s.Substring(start, pos - start).Trim();
            // This step moves past the comma or ')' that ended the field. For example, on
            // "#12,'a''b',(1,2))" successive calls return "#12", "'a''b'" and "(1,2)", and the
            // last call also consumes the final ')'.
            if (pos < len)
                pos++;
            return field;
        }
        public static string StripString(string s, ref int pos, int len)
        {
            string f = StripField(s, ref pos, len);
            // An unset value ($), an omitted value (*) or anything not quoted gives "". Only
            // doubled quotes are unescaped here; backslash encodings stay as they are for Decode.
            if (f.Length < 2 || f[0] != '\'')
                return "";
            return f.Substring(1, f.Length - 2).Replace("''", "'");
        }
        public static int StripLink(string s, ref int pos, int len) { return ParseLink(StripField(s, ref pos, len)); }
        public static int ParseLink(string f)
        {
            int id;
            // "#12" gives 12. "$", "*" and any text without a '#' give 0.
            return f.StartsWith("#") && int.TryParse(f.Substring(1), out id) ? id : 0;
        }
        public static List<int> StripListLink(string s, ref int pos, int len) { return SplitList(StripField(s, ref pos, len)).ConvertAll(ParseLink); }
        public static double StripDouble(string s, ref int pos, int len) { return ParseDouble(StripField(s, ref pos, len)); }
        /// <summary>
        /// This is a case-insensitive match on ".T." alone, so ".F.", ".U." and "$" all read as
        /// false.
        /// </summary>
        public static bool StripBool(string s, ref int pos, int len) { return string.Compare(StripField(s, ref pos, len), ".T.", true) == 0; }
        /// <summary>
        /// For example, ".ELEMENT." becomes "ELEMENT".
        /// </summary>
        public static string StripEnum(string s, ref int pos, int len) { return StripField(s, ref pos, len).Trim('.'); }
        /// <summary>
        /// Reads a number, also inside a typed value such as IFCLENGTHMEASURE(2.5); $ and * give NaN.
        /// </summary>
        public static double ParseDouble(string f)
        {
            int open = f.IndexOf('(');
            // In "IFCLENGTHMEASURE(2.5)" open is 16, so the number is read from the text up to the
            // last ')', which is "2.5".
            if (open > 0)
                f = f.Substring(open + 1, f.LastIndexOf(')') - open - 1);
            double d;
            return double.TryParse(f, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : double.NaN;
        }
        /// <summary>
        /// Splits a STEP list "(a,b,(c,d))" into its top-level items.
        /// </summary>
        public static List<string> SplitList(string f)
        {
            List<string> items = new List<string>();
            f = f.Trim();
            if (f.Length < 2 || f[0] != '(')
                return items;
            // The first and last characters are taken to be the outer parentheses. "()" leaves an
            // empty inner string and so an empty list, and "(a,b,(c,d))" gives "a", "b" and
            // "(c,d)".
            string inner = f.Substring(1, f.Length - 2);
            int pos = 0;
            while (pos < inner.Length)
                items.Add(StripField(inner, ref pos, inner.Length));
            return items;
        }
        public static List<double> ParseDoubleList(string f) { return SplitList(f).ConvertAll(ParseDouble); }
        /// <summary>
        /// Each item is parsed as a double and rounded, so "2.6" becomes 3.
        /// </summary>
        public static List<int> ParseIntList(string f) { return SplitList(f).ConvertAll(x => (int)Math.Round(ParseDouble(x))); }
        /// <summary>
        /// Writes a number the STEP way: invariant culture, always with a decimal point; NaN is unset ($).
        /// </summary>
        public static string DoubleToString(double d)
        {
            if (double.IsNaN(d))
                return "$";
            // The "R" format gives text that parses back to the same double. 3 gives "3", which
            // becomes "3.", while 1E+20 already has an exponent and is kept as it is.
            string s = d.ToString("R", CultureInfo.InvariantCulture);
            return s.Contains(".") || s.Contains("E") ? s : s + ".";
        }
        public static string Encode(string s)
        {
            StringBuilder sb = new StringBuilder();
            // A null string is encoded as an empty one.
            foreach (char c in s ?? "")
            {
                if (c == '\'')
                    sb.Append("''");
                else if (c == '\\')
                    sb.Append("\\\\");
                else if (c < 32 || c > 126)
                    sb.Append("\\X2\\" + ((int)c).ToString("X4") + "\\X0\\");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
        public static string Decode(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length && s[i + 1] == '\\')
                {
                    sb.Append('\\');
                    i++;
                }
                else if (string.CompareOrdinal(s, i, "\\X2\\", 0, 4) == 0)
                {
                    // The hex digits run from after \X2\ up to \X0\, or to the end of the text
                    // when no \X0\ follows, and they are read four at a time as UTF-16 code units.
                    int end = s.IndexOf("\\X0\\", i + 4);
                    if (end < 0)
                        end = s.Length;
                    for (int j = i + 4; j + 4 <= end; j += 4)
                        sb.Append((char)Convert.ToInt32(s.Substring(j, 4), 16));
                    // This places i on the last character of \X0\, so the loop's i++ resumes just
                    // after it.
                    i = end + 3;
                }
                else if (string.CompareOrdinal(s, i, "\\X\\", 0, 3) == 0 && i + 5 <= s.Length)
                {
                    // The \X\hh form carries one character as two hex digits: \X\E9 gives é, and
                    // with the loop increment i moves forward by five.
                    sb.Append((char)Convert.ToInt32(s.Substring(i + 3, 2), 16));
                    i += 4;
                }
                else
                    sb.Append(s[i]);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns the next record of a STEP file, up to its ';' (outside strings), without comments.
        /// </summary>
        internal static string StripRecord(string text, ref int pos)
        {
            StringBuilder sb = new StringBuilder();
            while (pos < text.Length)
            {
                char c = text[pos++];
                if (c == ';')
                    break;
                // Comments are dropped, and an unclosed comment runs to the end of the text.
                if (c == '/' && pos < text.Length && text[pos] == '*')
                {
                    int end = text.IndexOf("*/", pos + 1);
                    pos = end < 0 ? text.Length : end + 2;
                    continue;
                }
                if (c == '\'')
                {
                    int end = pos;
                    // On a doubled quote, ++end moves onto the second quote and the end++ below
                    // moves past it, so only a single quote stops the scan. The whole quoted
                    // string, with its quotes, is then copied as it is, so a ';' or line break
                    // inside it survives.
                    while (end < text.Length && (text[end] != '\'' || (end + 1 < text.Length && text[end + 1] == '\'' && ++end > 0)))
                        end++;
                    sb.Append(text, pos - 1, Math.Min(end + 1, text.Length) - pos + 1);
                    pos = end + 1;
                    continue;
                }
                // Line breaks outside strings are removed so that a record split over several
                // lines reads as one line.
                if (c != '\r' && c != '\n')
                    sb.Append(c);
            }
            return sb.ToString().Trim();
        }
        /// <summary>
        /// A null or empty value is written as unset ($). Any other value is encoded and put in
        /// quotes.
        /// </summary>
        internal static string Quote(string s) { return string.IsNullOrEmpty(s) ? "$" : "'" + Encode(s) + "'"; }
    }
}
