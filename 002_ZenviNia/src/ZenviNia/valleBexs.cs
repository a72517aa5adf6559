/*
 * Collects shared helpers and reflection-based XML settings storage for a Rhino plug-in. valleBex
 * is a static toolbox: number-format switching, compact date strings, feet-inch parsing, tab and
 * delimiter splitting, colour packing and HSV ramps, and name-based GUIDs following RFC 4122
 * versions 3 and 5. ggSettings turns the non-public fields declared on a concrete subclass into
 * XML elements and back, switching the thread culture to en-US while it converts. It reads each
 * field with valleBex.FromString. appSettings builds on it: its parameterless constructor loads a
 * per-application XML file from the roaming profile, and its string constructor fills fields from
 * XML text produced by getXMLString.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Rhino;
using Newtonsoft.Json;

namespace ZenviNia
{
    public static class valleBex
    {
        /// <summary>
        /// Number format that extractInitialNumber parses with; setDot and setComma swap it. All
        /// three formats are cloned, so edits to them stay local to these fields.
        /// </summary>
        public static NumberFormatInfo CurrentNumberFormat = (NumberFormatInfo)new CultureInfo("en-AU").NumberFormat.Clone();
        /// <summary>
        /// en-AU uses '.' as decimal separator, fr-FR below uses ','.
        /// </summary>
        public static NumberFormatInfo niDOT = (NumberFormatInfo)new CultureInfo("en-AU").NumberFormat.Clone();
        public static NumberFormatInfo niCOMMA = (NumberFormatInfo)new CultureInfo("fr-FR").NumberFormat.Clone();
        public static void warningsOLE(bool enable)
        {
            Rhino.Runtime.HostUtils.DisplayOleAlerts(enable);   
        }
        public static string ASCII(string s)
        {
            return Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(s));
        }
        /// <summary>
        /// Conversion factors held in mutable static fields, not constants; for instance 180 *
        /// DEGREES_TO_RADIANS gives π.
        /// </summary>
        public static double DEGREES_TO_RADIANS = (2.0 * Math.PI) / 360.0;
        public static double RADIANS_TO_DEGREES = 360.0 / (2.0 * Math.PI);
        public static double TWOPI = 2.0 * Math.PI;
        public static double HALFPI = 0.5 * Math.PI;
        // Separators and keywords of section designations and layer paths. Those whose text the sources do
        // not give come from the hidden string table.
        public static NumberFormatInfo ni = niDOT;
        public static string mPlus = "+", mCross = "X", mDegree = "\u00B0", Ast = "*", BackSlash = "\\", pathDelimiter = "::";
        /// <summary>
        /// Each key is the field's own name via nameof, so renaming one of these fields changes
        /// which StringTable entry it loads; they are resolved once, when the class is first used.
        /// </summary>
        public static string mMetric = StringTable.Get(nameof(mMetric)), mZ = StringTable.Get(nameof(mZ)), gkh = StringTable.Get(nameof(gkh)),
            ng = StringTable.Get(nameof(ng)), gl = StringTable.Get(nameof(gl)), he = StringTable.Get(nameof(he)),
            Delimiter = StringTable.Get(nameof(Delimiter)), pathReplacer = StringTable.Get(nameof(pathReplacer));
        /// <summary>
        /// Returns the format that was in effect so the caller can restore it by assigning
        /// CurrentNumberFormat; nothing restores it automatically.
        /// </summary>
        public static NumberFormatInfo setDot()
        {
            NumberFormatInfo n = CurrentNumberFormat;
            CurrentNumberFormat = niDOT;
            return n;
        }
        /// <summary>
        /// Comma counterpart of setDot, with the same save-and-restore contract.
        /// </summary>
        public static NumberFormatInfo setComma()
        {
            NumberFormatInfo n = CurrentNumberFormat;
            CurrentNumberFormat = niCOMMA;
            return n;
        }
        public static void SetClipboardText(string text)
        {
            // Null or empty text leaves the clipboard as it is.
            if (string.IsNullOrEmpty(text))
                return;

            Eto.Forms.Clipboard.Instance.Text = text;
        }
        public static void printMessage(string msg)
        {
            // Always appends a newline, so a message that already ends in one leaves a blank line
            // on the command line.
            RhinoApp.Write(msg + "\n");
        }
        /// <summary>
        /// Reads a compact date of year, month and day digits (yyyyMMdd), optionally followed by a
        /// space and hour and minute digits (HHmm); seconds are always zero. Returns false only
        /// when the first token is shorter than 8 characters, leaving date unchanged; non-digits or
        /// out-of-range values throw from int.Parse or the DateTime constructor.
        /// </summary>
        public static bool parseSSIDate(string dateString, ref DateTime date)
        {
            string[] strs = dateString.Split(' ');
            string lhs = strs[0];
            string rhs = "";
            if (strs.GetUpperBound(0) > 0)
                rhs = strs[1];
            if (lhs.Length < 8)
                return false;
            // Year, month and day are cut from fixed positions at the start of the whole string.
            date = new DateTime(int.Parse(dateString.Substring(0, 4)), int.Parse(dateString.Substring(4, 2)), int.Parse(dateString.Substring(6, 2)));
            if (rhs != "")
                date = new DateTime(date.Year, date.Month, date.Day, int.Parse(rhs.Substring(0, 2)), int.Parse(rhs.Substring(2, 2)), 0);
            return true;
        }
        /// <summary>
        /// Produces the format parseSSIDate reads: month, day, hour and minute are zero-padded by
        /// hand to two digits, the year is written as is, and incTime adds a space and HHmm.
        /// </summary>
        public static string ggDateToString(DateTime ggDate, bool incTime = false)
        {
            string mstr = "";
            if (ggDate.Month < 10)
                mstr = "0";
            string datestr = "";
            if (ggDate.Day < 10)
                datestr = "0";
            string result = ggDate.Year.ToString() + mstr + ggDate.Month.ToString() + datestr + ggDate.Day.ToString();
            if (incTime)
            {
                string hourstr = "";
                string minutestr = "";
                if (ggDate.Hour < 10)
                    hourstr = "0";
                if (ggDate.Minute < 10)
                    minutestr = "0";
                result += " " + hourstr + ggDate.Hour.ToString() + minutestr + ggDate.Minute.ToString();
            }
            return result;
        }
        /// <summary>
        /// Converts feet-inch text to decimal feet. Example -2'6-3/4": the sign gives -1, feet 2,
        /// inches 6 + 3/4 = 6.75, result -(2 + 6.75/12) = -2.5625.
        /// </summary>
        public static double FractionalFeetToNumber(string value)
        {
            double mult = 1;
            // Inch marks are stripped first, so only the foot mark, dash and slash divide the
            // value.
            value = value.Trim().Replace("\"", "");
            if (String.IsNullOrEmpty(value))
                return 0;

            // Only a leading minus is a sign; a later '-' separates whole inches from the
            // fraction.
            if (value[0] == '-')
            {
                mult = -1;
                value = value.Substring(1);
            }
            //Feet
            double feet = 0;
            int ix = value.IndexOf('\'');
            if (ix >= 0)
            {
                // TryParse uses the thread's current culture; a part that fails to parse stays
                // zero instead of failing the whole value.
                if (ix > 0)
                    double.TryParse(value.Substring(0, ix).Trim(), out feet);

                value = value.Substring(ix + 1);
            }

            //Inches
            double inch = 0;
            string fractionPart = "";

            ix = value.IndexOf('-');
            //Fractional inches "6-3/4""
            if (ix >= 0)
            {
                //Whole inches "6"
                if (ix > 0)
                    double.TryParse(value.Substring(0, ix).Trim(), out inch);

                fractionPart = value.Substring(ix + 1);
            }
            else
            {
                // Without a dash, a slash after the first character marks a bare fraction such as
                // 3/4; otherwise the remainder is whole inches.
                ix = value.IndexOf('/');
                if (ix > 0) //Fractional inches only "3/4""
                    fractionPart = value;
                else //Whole inches only "6""
                    double.TryParse(value.Trim(), out inch);
            }

            //Fractional inches: 3/4, 1/2 etc.
            if (!String.IsNullOrEmpty(fractionPart))
            {
                ix = fractionPart.IndexOf('/');
                if (ix > 0)
                {
                    double top = 0;
                    double bot = 0;
                    // Both numerator and denominator must parse, or the fraction is ignored.
                    if (double.TryParse(fractionPart.Substring(0, ix).Trim(), out top) &&
                        double.TryParse(fractionPart.Substring(ix + 1).Trim(), out bot))
                    {
                        inch += top / bot;
                    }
                }
            }

            //Convert feet to inches and sum
            return mult * (feet + (inch / 12));
        }
        /// <summary>
        /// Skips to the first character belonging to the StringTable character set, then grows a
        /// substring one character at a time while it still parses under CurrentNumberFormat,
        /// keeping the last good value. Example "ab12.5x": start 2; "1", "12", "12." and "12.5"
        /// parse, "12.5x" fails at length 5, so the result is 12.5 and index is 2 + 5 = 7. If even
        /// the first character fails, the result is 0.
        /// </summary>
        public static double extractInitialNumber(string str, ref int index)
        {
            double value = 0;
            double result = 0;
            int i = 0;
            string numberChars = StringTable.nqc(34955);
            // Input containing none of those characters runs past the end and throws
            // IndexOutOfRangeException.
            while (!numberChars.Contains(str[i].ToString()))
                i++;
            int start = i;
            i = 1;
            int maxLength = str.Length - start;
            while (i <= maxLength && double.TryParse(str.Substring(start, i), NumberStyles.Any, CurrentNumberFormat, out value))
            {
                result = value;
                i++;
            }
            // index is start plus the length of the first failing substring, or plus maxLength + 1
            // when the number runs to the end of the string.
            index = start + i;
            return result;
        }
        /// <summary>
        /// Turns a wildcard pattern into regex syntax with five replacements taken from StringTable
        /// pairs. They run in order, each on the previous result: the third one outputs the same
        /// text the second one searches for, so the second one never rewrites what the third
        /// produces.
        /// </summary>
        public static string RegexPattern(string pattern)
        {
            string result = pattern.Replace(StringTable.nqc(34907), StringTable.nqc(34901));
            result = result.Replace(StringTable.nqc(34920), StringTable.nqc(34922));
            result = result.Replace(StringTable.nqc(34835), StringTable.nqc(34920));
            result = result.Replace(StringTable.nqc(36729), StringTable.nqc(36211));
            result = result.Replace(StringTable.nqc(36102), StringTable.nqc(46600));
            return result;
        }
        public static bool WildCardMatch(string pattern, string text, bool caseSensitive)
        {
            string regPattern = RegexPattern(pattern);
            // A new Regex is built on every call; IsMatch succeeds on a match anywhere in text
            // unless the translated pattern is anchored.
            Regex regex = new Regex(regPattern, caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
            return regex.IsMatch(text);
        }
        /// <summary>
        /// Splits tab-separated text. Each tab closes the current field even when it is empty, so
        /// "a\t\tb" gives "a", "" and "b", while a trailing empty field is not added.
        /// </summary>
        public static string[] split(string text)
        {
            string curr = "";
            List<string> res = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                if (text[i] == '"')
                {
                    curr = "";
                    while (i < text.Length && text[i] != '"')
                        curr += text[i++];
                }
                if (text[i] == '\t')
                {
                    res.Add(curr);
                    curr = "";
                }
                else
                {
                    // A backslash starts a skip over the rest of its line and the tabs that
                    // follow, with nothing added to the field.
                    if (text[i] == '\\')
                    {
                        while (++i < text.Length && text[i] != '\n');
                        while (++i < text.Length && text[i] == '\t');
                    }
                    else
                        curr += text[i];
                }
                i++;
            }
            if (curr != "")
                res.Add(curr);
            return res.ToArray();
        }
        /// <summary>
        /// Splits on any character in delims but keeps only non-empty fields, so runs of delimiters
        /// collapse: "a,,b" with ',' gives "a" and "b", and leading or trailing delimiters add
        /// nothing.
        /// </summary>
        public static string[] splitIgnoreConsequtive(string text, char[] delims)
        {
            string curr = "";
            List<string> res = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                if (text[i] == '"')
                {
                    curr = "";
                    while (i < text.Length && text[i] != '"')
                        curr += text[i++];
                }
                bool split = false;
                char next = text[i];
                for (int j = 0; j < delims.Length; j++)
                    if (next == delims[j])
                    {
                        split = true;
                        break;
                    }
                if (split)
                {
                    if (curr != "")
                    {
                        res.Add(curr);
                        curr = "";
                    }
                }
                else
                    curr += text[i];
                i++;
            }
            if (curr != "")
                res.Add(curr);
            return res.ToArray();
        }
        /// <summary>
        /// Looks up a public Parse(string) method on the type and invokes it, so the result follows
        /// the thread's current culture; this is why the settings readers switch to en-US first.
        /// Exceptions thrown by Parse arrive wrapped in TargetInvocationException.
        /// </summary>
        public static object FromString(Type type, string value)
        {
            MethodInfo method = type.GetMethod("Parse", new Type[] { typeof(string) });
            if (method == null)
                throw new InvalidOperationException(" does not provide a static Parse(string) method.");

            return method.Invoke(null, new object[] { value });
        }
        /// <summary>
        /// Only paths starting with '.' are resolved; others are returned unchanged and an empty a
        /// gives "". b counts as a file when it has an extension, and then its folder is the base;
        /// otherwise b is the folder itself. Example: a ".\\x.xml" with b naming a file in folder P
        /// gives the full path of P\\x.xml.
        /// </summary>
        internal static string ResolvePath(string a, string b)
        {

            if (string.IsNullOrEmpty(a))
                return "";
            if(a[0]=='.')
            { 
                string s = Path.HasExtension(b) ? Path.GetDirectoryName(b) : b;
                string cmb = Path.Combine(s, a);
                return Path.GetFullPath(cmb);
            }
            return a;
        }
        public static int ToRGB(System.Drawing.Color color)
        {
            // Packs the colour as R + 256·G + 65536·B, the Windows COLORREF layout, dropping
            // alpha; R 255, G 128, B 0 gives 255 + 32768 = 33023. Color.Empty maps to 0, the same
            // as black.
            return color.IsEmpty ? 0 : color.B * 256 * 256 + color.G * 256 + color.R;
        }
        public static Color ColorFromRGB(int i)
        {
            // Negative values give Color.Empty.
            if (i < 0)
                return Color.Empty;

            // Splits the int into its high, middle and low bytes by dividing by 65536 and 256, and
            // passes them in that order to Color.FromArgb; a value above 16777215 makes the high
            // part exceed 255, which FromArgb rejects with ArgumentException.
            int blue = i / (256 * 256);
            i = i % (256 * 256);
            int green = i / 256;
            int red = i % 256;
            return Color.FromArgb(blue, green, red);
        }
        public static string colorString(System.Drawing.Color color)
        {
            // Produces C# source text that recreates the colour without alpha, or the text "null"
            // for Color.Empty.
            string s = "null";
            if (color != System.Drawing.Color.Empty)
                s = "System.Drawing.Color.FromArgb(" + string.Format("{0},{1},{2}", color.R, color.G, color.B) + ")";
            return s;

        }
        /// <summary>
        /// Maps 0..1 onto hue 270 at 0 down to hue 0 at 1, at full saturation and value; values
        /// outside that range clamp to the ends. Example 0.5: hue 135 falls in sector 2 with f =
        /// 0.25, giving RGB (0, 255, 63).
        /// </summary>
        public static Color contourColour(double percent)
        {
            if (percent <= 0.0)
                return HSVtoRGB(270, 100, 100);
            else if (percent >= 1.0)
                return HSVtoRGB(0, 100, 100);
            return HSVtoRGB((1 - percent) * 270, 100, 100);
        }
        /// <summary>
        /// Linear grey ramp: 0 or less is black, above 1 is white, and 0.5 gives (int)127.5 = 127
        /// for each channel.
        /// </summary>
        public static Color contourGrey(double percent)
        {
            if (percent <= 0.0)
                return Color.FromArgb(0, 0, 0);
            if (percent > 1)
                return Color.FromArgb(255, 255, 255);
            int i = (int)(255*percent);
            return Color.FromArgb(i, i, i);
        }
        /// <summary>
        /// Takes H in degrees and S and V in percent, each clamped first. H/60 picks one of six
        /// sectors i, f is the position inside the sector, and p, q and t are the low, falling and
        /// rising channel levels; the default case covers sector 5.
        /// </summary>
        public static Color HSVtoRGB(double H, double S, double V)
        {
            H = Math.Max(0, Math.Min(360, H));
            S = Math.Max(0, Math.Min(100, S));
            V = Math.Max(0, Math.Min(100, V));

            double R, G, B;

            S /= 100;
            V /= 100;
            // Zero saturation means grey, with every channel equal to V.
            if (S == 0)
            {
                R = V;
                G = V;
                B = V;
            }
            else
            {

                H /= 60;
                int i = (int)Math.Floor(H);
                double f = H - i;
                double p = V * (1 - S);
                double q = V * (1 - S * f);
                double t = V * (1 - S * (1 - f));

                switch (i)
                {
                    case 0: R = V; G = t; B = p; break;
                    case 1: R = q; G = V; B = p; break;
                    case 2: R = p; G = V; B = t; break;
                    case 3: R = p; G = q; B = V; break;
                    case 4: R = t; G = p; B = V; break;
                    default: R = V; G = p; B = q; break;
                }
            }
            // Channels are truncated, not rounded: V 100 gives 255, while 0.999 gives 254.
            return Color.FromArgb((int)(R * 255), (int)(G * 255), (int)(B * 255));
        }
        /// <summary>
        /// Name-based UUIDs in the manner of RFC 4122: the same namespace and name always give the
        /// same Guid. Version 5 (SHA-1) is the default.
        /// </summary>
        public static Guid Create(Guid namespaceId, string name) => valleBex.Create(namespaceId, name, 5);
        public static Guid Create(Guid namespaceId, string name, int version)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            // Names are hashed as their UTF-8 bytes.
            return valleBex.Create(namespaceId, Encoding.UTF8.GetBytes(name), version);
        }
        public static Guid Create(Guid namespaceId, byte[] nameBytes) => valleBex.Create(namespaceId, nameBytes, 5);
        public static Guid Create(Guid namespaceId, byte[] nameBytes, int version)
        {
            if (version != 3 && version != 5)
                throw new ArgumentOutOfRangeException(nameof(version), "version must be either 3 or 5.");
            byte[] r = namespaceId.ToByteArray();
            // Guid.ToByteArray stores the first three fields little-endian; the swap puts them in
            // the big-endian order that is hashed, and the swap at the end turns the result back
            // for new Guid(byte[]).
            valleBex.SwapGuidByteOrder(r);
            byte[] o = ((IEnumerable<byte>)r).Concat<byte>((IEnumerable<byte>)nameBytes).ToArray<byte>();
            byte[] hash;
            using (HashAlgorithm hashAlgorithm = version != 3 ? (HashAlgorithm)SHA1.Create() : (HashAlgorithm)MD5.Create())
                hash = hashAlgorithm.ComputeHash(o);
            byte[] numArray = new byte[16];
            // Only the first 16 hash bytes are kept: SHA-1 yields 20, MD5 exactly 16.
            Array.Copy((Array)hash, 0, (Array)numArray, 0, 16);
            // The high nibble of byte 6 becomes the version number (5 gives 0x5_), and byte 8
            // keeps its low six bits with its top bits set to the variant 10.
            numArray[6] = (byte)((uint)numArray[6] & 15U | (uint)(byte)(version << 4));
            numArray[8] = (byte)((uint)numArray[8] & 63U | 128U);
            valleBex.SwapGuidByteOrder(numArray);
            return new Guid(numArray);
        }
        /// <summary>
        /// Reverses bytes 0–3, 4–5 and 6–7 in place; applying it twice restores the array.
        /// </summary>
        internal static void SwapGuidByteOrder(byte[] a)
        {
            valleBex.swap(a, 0, 3);
            valleBex.swap(a, 1, 2);
            valleBex.swap(a, 4, 5);
            valleBex.swap(a, 6, 7);
        }
        private static void swap(byte[] a, int b, int c)
        {
            byte num = a[b];
            a[b] = a[c];
            a[c] = num;
        }
    }
    /// <summary>
    /// Stores settings as XML by reflection: each non-public field declared directly on the
    /// concrete subclass, instance or static, maps to an element named after the field. Because of
    /// NonPublic and DeclaredOnly, public fields and fields of intermediate base classes are not
    /// stored.
    /// </summary>
    public abstract class ggSettings
    {
        protected ggSettings() { }
        /// <summary>
        /// Returns true only after reading an existing file. A missing file is created from the
        /// current field values and the method returns false. Reading runs under en-US so numbers
        /// come back with the same separators convertToXML wrote.
        /// </summary>
        public bool ReadSettings(string filePath)
        {
            try
            {
                if (System.IO.File.Exists(filePath))
                {
                    CultureInfo prevCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(filePath);

                    FieldInfo[] fis = this.GetType().GetFields(BindingFlags.NonPublic |
                                                                         BindingFlags.Instance |
                                                                         BindingFlags.Static |
                                                                         BindingFlags.DeclaredOnly |
                                                                         BindingFlags.GetProperty);
                    foreach (FieldInfo fi in fis)
                    {
                        XmlNodeList nodes = xmlDoc.GetElementsByTagName(fi.Name);
                        if (nodes != null)
                        {
                            // A field with no matching element ends the read with false; fields
                            // handled before it keep their new values and later ones are
                            // untouched.
                            if (nodes.Count <= 0)
                                return false;

                            try
                            {
                                string value = nodes[0].InnerText;
                                // Strings are assigned directly and other types go through
                                // FromString; a failed conversion is swallowed and the field keeps
                                // its value.
                                if (String.Compare(fi.FieldType.Name, "String", true) != 0)
                                {
                                    object obj = valleBex.FromString(fi.FieldType, value);
                                    fi.SetValue(this, obj);
                                }
                                else
                                    fi.SetValue(this, value);
                            }
                            catch (Exception e)
                            {
                                string msg = e.Message;
                            }
                        }
                    }
                    System.Threading.Thread.CurrentThread.CurrentCulture = prevCulture;
                    return true;
                }
                else
                    SaveSettingsFile(filePath);
            }
            catch (Exception e)
            {
                // Errors such as malformed XML are printed to the Rhino command line and the
                // method returns false.
                string msg = e.Message;
                valleBex.printMessage("exception:\n" + e.StackTrace + "\n");
                valleBex.printMessage(e.Message + "\n");
            }
            return false;
        }
        /// <summary>
        /// Write errors are swallowed, and the path is returned whether or not the file was
        /// written.
        /// </summary>
        public string SaveSettingsFile (string filePath)
        {
            XmlDocument doc = convertToXML();
            try
            {
                XmlTextWriter textWriter = new XmlTextWriter(filePath, System.Text.Encoding.UTF8);
                textWriter.Formatting = System.Xml.Formatting.Indented;
                try
                {
                    doc.WriteTo(textWriter);
                }
                finally
                {
                    // The finally block flushes and closes the writer so the file is released even
                    // when WriteTo throws.
                    textWriter.Flush();
                    textWriter.Close();
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }

            return filePath;
        }
        /// <summary>
        /// Builds a document whose root is named after the runtime type, with one child per field
        /// holding its ToString text; fields whose value is null are omitted.
        /// </summary>
        protected XmlDocument convertToXML()
        {
            CultureInfo prevCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under en-US, ToString writes numbers with '.' decimals whatever the user's locale.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            XmlDocument doc = new XmlDocument();

            string name = this.GetType().Name;
            XmlNode root;
            try
            {
                XmlElement xe = doc.CreateElement(name);

                root = doc.AppendChild(xe);

            }
            catch (Exception e)
            {
                valleBex.printMessage("Failed to create tag <" + name + ">\n" + e.StackTrace);
                // A type name that is not a valid XML name, such as a generic name with a
                // backtick, makes CreateElement throw; the error is printed and rethrown.
                throw(e);
            }

            FieldInfo[] fieldInfoAll = this.GetType().GetFields(BindingFlags.NonPublic |
                                                                 BindingFlags.Instance |
                                                                 BindingFlags.Static |
                                                                 BindingFlags.DeclaredOnly |
                                                                 BindingFlags.GetProperty);
            FieldInfo[] fis = fieldInfoAll;
            for (int i=0; i< fis.Length; i++)
            {
                FieldInfo fi = fis[i];
                object val = fi.GetValue(this);
                if (val != null)
                {
                    try
                    {
                        XmlElement xe = doc.CreateElement(fi.Name);
                        XmlNode valnode = root.AppendChild(xe);
                        string value = val.ToString();
                        valnode.InnerText = value;

                    }
                    catch (Exception e)
                    {
                        valleBex.printMessage("exception:\n" + e.StackTrace + "\n");
                        valleBex.printMessage(e.Message + "\n");
                    }
                }
            }

            System.Threading.Thread.CurrentThread.CurrentCulture = prevCulture;
            return doc;
        }
    }
    /// <summary>
    /// The parameterless constructor loads ZenviNia.xml from the roaming settings folder, creating
    /// it from defaults when absent. It runs after the subclass's field initializers but before the
    /// subclass's constructor body, so assignments in that body overwrite loaded values.
    /// </summary>
    public abstract class appSettings : ggSettings
    {
        public appSettings()
        {
            GetAppSettingsFile("ZenviNia");
        }
        public appSettings(string xmlString)
        {
            // An empty string leaves all fields at their initial values.
            if(xmlString!="")
            { 
                CultureInfo prevCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlString);

                FieldInfo[] fis = this.GetType().GetFields(BindingFlags.NonPublic |
                                                                     BindingFlags.Instance |
                                                                     BindingFlags.Static |
                                                                     BindingFlags.DeclaredOnly |
                                                                     BindingFlags.GetProperty);
                foreach(FieldInfo fi in fis)
                {
                    XmlNodeList nodes = xmlDoc.GetElementsByTagName(fi.Name);
                    if (nodes != null)
                        try
                        {
                            // Unlike ReadSettings, a missing element is skipped and reading
                            // continues with the next field.
                            if (nodes.Count > 0)
                            {
                                object value;
                                if (fi.FieldType == typeof(string))
                                    value = nodes[0].InnerText;
                                else
                                    value = valleBex.FromString(fi.FieldType, nodes[0].InnerText);
                                fi.SetValue(this, value);
                            }
                        }
                        catch (Exception e)
                        {
                            string msg = e.Message;
                        }
                }
                System.Threading.Thread.CurrentThread.CurrentCulture = prevCulture;
            }
        }
        /// <summary>
        /// Returns ReadSettings' result for app + ".xml" in the roaming settings folder.
        /// </summary>
        public bool GetAppSettingsFile(string app)
        {
            string filepath = BuildSettingsFilePath(app);
            return ReadSettings(filepath);
        }
        public string getXMLString ()
        {
            // Serializes the same XML as the settings file, unindented, into a string that the
            // string constructor can read back.
            XmlDocument doc = convertToXML();
            StringWriter sw = new StringWriter();
            XmlTextWriter xw = new XmlTextWriter(sw);
            {
                doc.WriteTo(xw);
            }

            return sw.ToString();
        }
        /// <summary>
        /// Returns the target path even when the write failed, because SaveSettingsFile swallows
        /// errors.
        /// </summary>
        public string SaveAppSettingsFile (string app)
        {
            string filepath = BuildSettingsFilePath(app);
            SaveSettingsFile(filepath);
            return filepath;
        }
        /// <summary>
        /// Settings live in a ZenviNia folder under the user's roaming application data, which is
        /// created on demand. Any failure returns an empty string.
        /// </summary>
        internal string BuildSettingsFilePath(string a)
        {
            try
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZenviNia");
                if(!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);
                // For example, app "ZenviNia" gives ZenviNia\ZenviNia.xml under the
                // ApplicationData folder.
                string filePath = Path.Combine(path, a + ".xml");

                return filePath;
            }
            catch (Exception)
            { }
            // With an empty path, ReadSettings finds no file and its save attempt fails silently,
            // so loading returns false.
            return "";
       }
    }
}
