/*
 * Static text helpers for reading line-based records: a file is read into lines, wrapped lines are
 * joined, and each line can be cut into whitespace or delimiter tokens with quote handling.
 * Keywords with an optional ".version" are taken from before the first '.' or ':', and the text
 * after ':' holds groups written "{tag:value}" that can be read, removed or set. Separate scanners
 * read "#n" record numbers and bracketed lists of 2D or 3D number tuples. The static fields at the
 * end configure openfile, splitLines, mergeLines and isComment, and are shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.IO;
using Rhino.Geometry;

namespace ZenviNia.Structure
{
  internal static class GGParser
  {
    /// <summary>
    /// Returns the text before the first '.', or before the first ':' when no '.' precedes it, or the
    /// whole text when neither occurs. Sets version to 1 unless the key ends at a '.', in which
    /// case the digits after the '.' give the version.
    /// </summary>
    internal static string getKeyWord(string text, ref int version)
    {
      int iPeriod = text.IndexOf(".");
      // With no '.', the first ':' becomes the cut point, and the final Substring cuts there; with
      // neither character the whole text is returned.
      if (iPeriod < 0)
      {
        version = 1;
        iPeriod = text.IndexOf(":");
        if (iPeriod < 0)
          return text;
      }
      else
      {
        // E.g. "BEAM:a.b" has ':' at 4 before '.' at 6, so "BEAM" is returned with version 1 and
        // the '.' is ignored.
        int iColon = text.IndexOf(":");
        if (iColon >= 0 && iColon < iPeriod)
        {
          version = 1;
          return text.Substring(0, iColon);
        }
        // The version text runs from after the '.' to the ':' or to the end. E.g. "BEAM.3:x" gives
        // iPeriod 4, iColon 6 and strPost "3", so version is 3 and "BEAM" is returned; non-numeric
        // text gives version 1.
        string strPost = "";
        if (iColon < 0)
          strPost = text.Substring(iPeriod + 1);
        else
          strPost = text.Substring(iPeriod + 1, iColon - iPeriod - 1);
        if (!int.TryParse(strPost, out version))
          version = 1;
      }
      return text.Substring(0, iPeriod);
    }

    /// <summary>
    /// Cuts at whichever of '.' and ':' comes first and ignores any version.
    /// </summary>
    internal static string getKeyWord(string text)
    {
      int iPeriod = text.IndexOf(".");
      int iColon = text.IndexOf(":");
      // With no '.', iPeriod is -1, so this test fails and the colon is looked up again below.
      if (iColon >= 0 && iColon < iPeriod)
        iPeriod = iColon;
      if (iPeriod < 0)
      {     
        iPeriod = text.IndexOf(":");
        if (iPeriod < 0)
          return text;
      }
      return text.Substring(0, iPeriod);
    }

    /// <summary>
    /// Tokenizes with split, then joins every token after field iField with tabs; gives "" when no
    /// tokens follow it.
    /// </summary>
    internal static string lineAfterField(string text, int iField)
    {
      List<string> tok = split(text);
      // Keeps the Count - iField - 1 tokens after field iField. E.g. with 6 tokens and iField 2,
      // tokens 3..5 are kept. If iField + 1 exceeds Count, GetRange throws.
      List<string> fields = tok.GetRange(iField + 1, tok.Count - iField - 1);
      if (fields.Count == 0)
        return "";
      return concatFields(fields);
    }

    /// <summary>
    /// Joins the fields with a tab between each pair; fields must hold at least one item since
    /// fields[0] is read, which lineAfterField checks first.
    /// </summary>
    internal static string concatFields(List<string> fields)
    {
      string post = fields[0];
      for (int iField = 1; iField < fields.Count; iField++)
        post += "\t" + fields[iField];
      return post;
    }

    /// <summary>
    /// Needs exactly three comma-separated numbers parsed with valleBex.ni. Any other count or any
    /// unparsable part gives Vector3d.Unset.
    /// </summary>
    internal static Vector3d parseVector(string str)
    {
      string[] sp = str.Split(",".ToCharArray());
      if (sp.GetUpperBound(0) == 2)
      {
        Vector3d vec = new Vector3d();
        double coord;
        // The parses are nested, so a vector is returned only when all three parts parse; a partly
        // filled vec is discarded.
        if (double.TryParse(sp[0], NumberStyles.Any, valleBex.ni, out coord))
        {
          vec.X = coord;
          if (double.TryParse(sp[1], NumberStyles.Any, valleBex.ni, out coord))
          {
            vec.Y = coord;
            if (double.TryParse(sp[2], NumberStyles.Any, valleBex.ni, out coord))
            {
              vec.Z = coord;
              return vec;
            }
          }
        }
      }
      return Vector3d.Unset;
    }

    /// <summary>
    /// Returns the first run of letters, as Char.IsLetter judges them, and "" when there is none.
    /// E.g. "IPE 200 HEA" gives "IPE".
    /// </summary>
    internal static string findDesignation(string str)
    {
      char ch;
      int cur = 0;
      int len = str.Length;
      while (cur < len)
      {
        ch = str[cur++];
        if (Char.IsLetter(ch))
        {
          // A letter run that reaches the end of the string is returned as well, so "12HEB"
          // gives "HEB".
          string post = ch.ToString();
          while (cur < len)
          {
            ch = str[cur++];
            if (!Char.IsLetter(ch))
              return post;
            post += ch.ToString();
          }
          return post;
        }
      }
      return "";
    }

    /// <summary>
    /// Puts a space at each switch between a letter run and a digit run. E.g. "HEB200A" becomes
    /// "HEB 200 A". Any other character clears both flags, so "IPE-200" stays unchanged. str must
    /// be non-empty, since str[0] is read.
    /// </summary>
    internal static string spaceAlphaNumeric(string str)
    {
      string result = "";
      char ch = str[0];
      bool bLetter = char.IsLetter(ch), bNumber = char.IsDigit(ch); 
      foreach (char c in str)
      {
        if (char.IsDigit(c))
        {
          bNumber = true;
          if (bLetter)
          {
            bLetter = false;
            result += " " + c.ToString();
          }
          else
            result += c.ToString();
        }
        else if (char.IsLetter(c))
        {
          bLetter = true;
          if (bNumber)
          {
            bNumber = false;
            result += " " + c.ToString();
          }
          else
            result += c.ToString();
        }
        else
        {
          bNumber = false;
          bLetter = false;
          result += c.ToString();
        }
      }
      return result; ;
    }

    /// <summary>
    /// Expects text that starts just after an opening bracket, and returns the part before the ')'
    /// that closes it. E.g. "a(b)c)d" gives "a(b)c". Returns "" when no such ')' exists.
    /// </summary>
    public static string matchCloseBracket(string text)
    {
      int inside = 0;
      int len = text.Length;
      for (int i = 0; i < len; i++)
      {
        char c = text[i];
        if (c == '(')
          inside++;
        if (c == ')')
        {
          if (inside == 0)
          {
            return text.Substring(0, i);
          }
          else
            inside--;
        }
      }
      return "";
    }

    /// <summary>
    /// Splits on runs of whitespace after removing '\r' and skipping leading whitespace. A
    /// double-quoted part is copied without its quotes, and its closing quote ends the token, so `a
    /// "b c" d` gives a, b c and d, and `""` gives an empty token. Tokens are trimmed.
    /// </summary>
    internal static List<string> split(string text)
    {
      string tok = "";
      List<string> toks = new List<string>();
      text = text.Replace("\r", "");
      int length = text.Length;
      int i = 0;
      while (i < length && Char.IsWhiteSpace(text[i]))
        i++;
      for (; i < length; i++)
      {
        // Copies up to the closing quote and leaves i on it, so the separator test below treats
        // that quote as the end of the token.
        if (text[i] == '"')
        {
          i++;
          while (i < length && text[i] != '"')
            tok += text[i++];
        }
        if (i >= length)
          break;
        if (i >= length)
          break;
        if (Char.IsWhiteSpace(text[i]) || text[i] == '"')
        {
          toks.Add(tok.Trim());
          tok = "";
          // Skips the whole whitespace run. It then steps back one, because the for loop's i++
          // would otherwise pass over the first character of the next token.
          i++;
          while (i < length && Char.IsWhiteSpace(text[i]))
            i++;
          if (i < length)
            if (!Char.IsWhiteSpace(text[i]))
              i--;

        }
        else
          tok += text[i];
      }

      // Adds the last token, which has no separator after it.
      if (tok != "")
        toks.Add(tok.Trim());
      return toks;
    }

    /// <summary>
    /// Splits on delim and treats a run of delimiters as one. Quoted parts keep both quotes and any
    /// delimiters inside them, so `"a,b",c` with ',' gives "\"a,b\"" and "c". Only leading
    /// whitespace of the whole text is skipped, and tokens are not trimmed.
    /// </summary>
    internal static List<string> splitIgnoreConsequtive(string text, char delim)
    {
      string tok = "";
      List<string> toks = new List<string>();
      text = text.Replace("\r", "");
      int length = text.Length;
      int i = 0;
      while (i < length && Char.IsWhiteSpace(text[i]))
        i++;
      for (; i < length; i++)
      {
        if (text[i] == '"')
        {
          // Keeps the opening quote. The closing quote is added by the else branch below, since it
          // is not the delimiter.
          tok += "\"";
          i++;
          while (i < text.Length && text[i] != '"')
            tok += text[i++];
        }
        if (i < length && text[i] == delim)
        {
          toks.Add(tok);
          tok = "";
          i++;
          while (i < length && text[i] == delim)
            i++;
          // Steps back so the for loop's i++ lands on the first character after the delimiter run.
          i--;
        }
        else if (i < length)
          tok += text[i];
      }

      if (tok != "")
        toks.Add(tok);
      return toks;
    }

    /// <summary>
    /// Removes one leading quote and one trailing quote, each on its own test, so text quoted at
    /// only one end loses just that quote.
    /// </summary>
    internal static string stripEndQuotes(string str)
    {
      string strPost = str;
      if (str.StartsWith("\""))
        strPost = str.Substring(1);
      if (str.EndsWith("\""))
        strPost = strPost.Substring(0, strPost.Length - 1);
      return strPost;
    }

    internal static bool isData(string str) { return true; }

    /// <summary>
    /// True when the first non-whitespace character is mCharComment. While mCharComment is '\n',
    /// the default, every line gives false.
    /// </summary>
    internal static bool isComment(string text)
    {
      if (mCharComment == '\n')
        return false;
      foreach (char c in text)
      {
        if (c == mCharComment)
          return true;
        if (!char.IsWhiteSpace(c))
          return false;
      }
      return false;
    }

    /// <summary>
    /// Returns null for an empty or null path and for a missing file. Otherwise reads the whole
    /// file as Windows-1252 text and splits it into merged lines.
    /// </summary>
    internal static List<string> openfile(string filepath) 
    {
      if (string.IsNullOrEmpty(filepath) || !File.Exists(filepath))
        return null;

      StreamReader reader = new StreamReader(filepath, Encoding.GetEncoding("windows-1252"));
      String str = reader.ReadToEnd();
      reader.Close();
      return splitLines(str);
    }
    /// <summary>
    /// Drops '\r' so CRLF and LF files give the same lines, splits on mDelimLines, and then joins
    /// wrapped lines.
    /// </summary>
    internal static List<string> splitLines(string rawstr)
    {
      string noCReturn = rawstr.Replace("\r", string.Empty);

      return mergeLines(noCReturn.Split(mDelimLines));
    }
    internal static List<string> mergeLines(string[] arrlines)
    {
      List<string> lines = new List<string>();
      string ln = null;
      int len = arrlines.GetUpperBound(0);
      // '~' in mCharLineWrap switches wrapping off, and the lines are copied untrimmed.
      if (mCharLineWrap != '~')
      {
        string strChar = mCharLineWrap.ToString();
        len = arrlines.GetUpperBound(0);
        for (int i = 0; i <= len; i++)
        {
          ln = arrlines[i];
          ln = ln.Trim();
          // Each line ending in the wrap character loses it and takes in the next trimmed line,
          // joined by mCharDelim. i advances past every consumed line. E.g. with wrap '&', lines
          // "A &", "B", "C" give "A \nB" and "C". A last line ending in the wrap character is kept
          // with that character removed.
          while (ln.EndsWith(strChar))
          {
            ln = ln.Substring(0, ln.Length - 1);
            i++;
            if (i > len)
              break;
            string str = arrlines[i];
            str = str.Trim();
            ln = ln + mCharDelim + str;
          }
          lines.Add(ln);
        }
      }
      else
        lines.AddRange(arrlines);
      return lines;
    }
    /// <summary>
    /// Returns the text after the first ':'. E.g. "BEAM.2:{m:S235}" gives "{m:S235}". Returns ""
    /// when there is no ':'.
    /// </summary>
    internal static string getSID(string text)
    {
      int iAt = text.IndexOf(":");
      if (iAt < 0)
        return "";
      iAt++;
      string strpost = text.Substring(iAt);
      return strpost;
    }
    /// <summary>
    /// Walks the "{tag:value}" groups in order, skipping text outside braces. Returns the value of
    /// the first group whose tag matches with case ignored. E.g. sid "{a:1}{B:2}" and tag "b" give
    /// "2". Returns "" for a null or empty sid and null when no tag matches.
    /// </summary>
    internal static string findSIDvalue(string sid, string tag)
    {
      if (string.IsNullOrEmpty(sid))
        return "";
      int iPosText = 0;
      int len = sid.Length;
      while (iPosText < len)
      {
        string tagPost = "", valuePost = "";
        char ch;
        while (iPosText < len && '{' != (ch = sid[iPosText++])) { }
        while (iPosText < len && ':' != (ch = sid[iPosText++])) tagPost += ch;
        while (iPosText < len && '}' != (ch = sid[iPosText++])) valuePost += ch;
        if (string.Compare(tagPost, tag, true) == 0)
          return valuePost;
      }
      return null;
    }
    /// <summary>
    /// Rebuilds sid without every group whose tag matches, with case ignored; text outside the
    /// groups is kept in place. An empty sid gives "".
    /// </summary>
    internal static string stripSIDvalue(string sid, string tag)
    {
      int iPosText = 0;
      int len = sid.Length;
      string prevold = "";
      while (iPosText < len)
      {
        string tagPost = "", valuePost = "";
        char ch;
        while (iPosText < len && '{' != (ch = sid[iPosText++])) prevold += ch;
        // The text after the last group has already been copied into prevold, so the loop can stop
        // here.
        if (iPosText >= len && sid[len - 1] != '{')
          break;
        while (iPosText < len && ':' != (ch = sid[iPosText++])) tagPost += ch;
        while (iPosText < len && '}' != (ch = sid[iPosText++])) valuePost += ch;
        if (string.Compare(tagPost, tag, true) != 0)
          prevold += "{" + tagPost + ":" + valuePost + "}";
      }
      return prevold;
    }

    /// <summary>
    /// Rebuilds sid with val in every group whose tag matches, keeping the stored tag's case, and
    /// appends "{tag:val}" when none matched. E.g. ("{A:1}", "a", "5") gives "{A:5}", and ("{a:1}",
    /// "b", "2") gives "{a:1}{b:2}".
    /// </summary>
    internal static string setSIDvalue(string sid, string tag, string val)
    {
      int iPosText = 0;
      int len = sid.Length;
      bool bFound = false;
      string prevold = "";
      while (iPosText < len)
      {
        string tagPost = "", valuePost = "";
        char ch;
        while (iPosText < len && '{' != (ch = sid[iPosText++])) prevold += ch;
        if (iPosText >= len && sid[len - 1] != '{')
          break;
        while (iPosText < len && ':' != (ch = sid[iPosText++])) tagPost += ch;
        prevold += "{" + tagPost + ":";
        while (iPosText < len && '}' != (ch = sid[iPosText++])) valuePost += ch;
        if (string.Compare(tagPost, tag, true) == 0)
        {
          bFound = true;
          prevold += val + "}";
        }
        else
          prevold += valuePost + "}";
      }
      if (!bFound)
        prevold += "{" + tag + ":" + val + "}";
      return prevold;
    }
    /// <summary>
    /// Reads a list written "((x,y,z),(x,y,z))" with no spaces; i starts at 2 to pass the two
    /// opening brackets. E.g. "((1,2,3),(4,5,6))" gives (1,2,3) and (4,5,6). Numbers are parsed
    /// with valleBex.niDOT, and double.Parse throws on text it cannot read.
    /// </summary>
    internal static Tuple<double, double, double>[] splitListSTPPoints(string s)
    {
      int len = 100;
      int jarr = 0;
      int i = 2;
      int lens = s.Length;
      Tuple<double, double, double>[] retVal = new Tuple<double, double, double>[len];
      if (s == "$")
        return retVal;
      string pt = "";
      while (true)
      {
        char c = s[i];
        double xPt = 0.0, yPt = 0.0, zPt = 0.0;
        while (true)
        {
          c = s[i];
          if (c == ',') { xPt = double.Parse(pt, valleBex.niDOT); pt = ""; break; }
          pt += c;
          i++;
        }
        i++;
        for (; i < lens; i++)
        {
          c = s[i];
          if (c == ',') { yPt = double.Parse(pt, valleBex.niDOT); pt = ""; break; }
          pt += c;
        }
        i++;
        for (; i < lens; i++)
        {
          c = s[i];
          if (c == ')')
          {
            zPt = double.Parse(pt, valleBex.niDOT); pt = "";
            // When the buffer is full its size grows a hundredfold (100 to 10000) and the filled
            // slots are copied over.
            if (jarr == len)
            {
              Tuple<double, double, double>[] old = retVal;
              len *= 100;
              retVal = new Tuple<double, double, double>[len];
              old.CopyTo(retVal, 0);
            }
            retVal[jarr++] = new Tuple<double, double, double>(xPt, yPt, zPt);
            break;
          }
          pt += c;
        }
        // After a point's ')' comes either the list's closing ')' or ",(". The two increments
        // below skip the ",(" to reach the next x.
        c = s[++i];
        if (c == ')')
          break;
        i++;

        i++;
      }
      // Copies only the jarr filled slots, so the result has exactly one entry per point read.
      Tuple<double, double, double>[] post = new Tuple<double, double, double>[jarr];
      for (int j = 0; j < jarr; j++)
        post[j] = retVal[j];
      return post;
    }

    /// <summary>
    /// Same scan as splitListSTPPoints, for pairs written "((x,y),(x,y))".
    /// </summary>
    internal static Tuple<double, double>[] splitListSTPPoints2d(string s)
    {
      int len = 100;
      int jarr = 0;
      int i = 2;
      int lens = s.Length;
      Tuple<double, double>[] retVal = new Tuple<double, double>[len];
      if (s == "$")
        return retVal;
      string pt = "";
      while (true)
      {
        char c = s[i];
        double xPt = 0.0, yPt = 0.0;
        while (true)
        {
          c = s[i];
          if (c == ',') { xPt = double.Parse(pt, valleBex.niDOT); pt = ""; break; }
          pt += c;
          i++;
        }
        i++;
        for (; i < lens; i++)
        {
          c = s[i];
          if (c == ')')
          {
            yPt = double.Parse(pt, valleBex.niDOT); pt = "";
            if (jarr == len)
            {
              Tuple<double, double>[] old = retVal;
              len *= 100;
              retVal = new Tuple<double, double>[len];
              old.CopyTo(retVal, 0);
            }
            retVal[jarr++] = new Tuple<double, double>(xPt, yPt);
            break;
          }
          pt += c;
        }
        c = s[++i];
        if (c == ')')
          break;
        i++;

        i++;
      }
      Tuple<double, double>[] post = new Tuple<double, double>[jarr];
      for (int j = 0; j < jarr; j++)
        post[j] = retVal[j];
      return post;
    }

    /// <summary>
    /// Reads "(x,y,z)" groups inside an outer bracket. Leading and trailing whitespace is trimmed
    /// first, and text that does not then start with '(' gives an empty list. Text between groups
    /// is skipped, because the outer loop acts only on '('. E.g. "( (1,0,0), (0,1,0) )" gives two
    /// tuples.
    /// </summary>
    internal static List<Tuple<double, double, double>> splitListSTPVectors(string s)
    {
      List<Tuple<double, double, double>> retVal = new List<Tuple<double, double, double>>();
      if (s == "$")
        return retVal;
      string dir = "";
      int lens = s.Length;
      int i = 0;
      while (Char.IsWhiteSpace(s[i]))
        if (++i >= lens)
          break;
      while (Char.IsWhiteSpace(s[lens-1]))
        lens--;
      char c = s[i];
      if (c != '(')
        return retVal;
      i++;

      for (; i < lens; i++)
      {
        c = s[i];
        if (c == '(')
        {
          i++;
          double xDir = 0.0, yDir = 0.0, zDir = 0.0;
          for (; i < lens; i++)
          {
            c = s[i];
            if (c == ',') { xDir = double.Parse(dir, valleBex.niDOT); dir = ""; break; }
            dir += c;
          }
          i++;
          for (; i < lens; i++)
          {
            c = s[i];
            if (c == ',') { yDir = double.Parse(dir, valleBex.niDOT); dir = ""; break; }
            dir += c;
          }
          i++;
          for (; i < lens; i++)
          {
            c = s[i];
            if (c == ')')
            {
              zDir = double.Parse(dir, valleBex.niDOT); dir = "";
              retVal.Add(new Tuple<double, double, double>(xDir, yDir, zDir));
              break;
            }
            dir += c;
          }
        }
      }
      return retVal;
    }

    /// <summary>
    /// Reads the digits after a leading '#'. E.g. "#12=LINE(...)" gives 12. Gives 0 for a line
    /// shorter than two characters or one that does not start with '#'.
    /// </summary>
    internal static int getSTPRecord(string line)
    {
      if (line.Length < 2)
        return 0;
      char c = line[0];
      if (c == '#')
      {
        int len = line.Length;
        int i = 1;
        string num = "";
        for (; i < len; i++)
        {
          c = line[i];
          if (char.IsDigit(c))
            num += c;
          else
          {
            break;
          }
        }
        return int.Parse(num);
      }
      else
        return 0;
    }
    /// <summary>
    /// Joins the pieces of a wrapped line in mergeLines.
    /// </summary>
    internal static char mCharDelim = '\n';
    /// <summary>
    /// '\n' makes isComment return false for every line.
    /// </summary>
    internal static char mCharComment = '\n';
    /// <summary>
    /// '~' switches line merging off in mergeLines.
    /// </summary>
    internal static char mCharLineWrap = '~';
    /// <summary>
    /// Line separators used by splitLines.
    /// </summary>
    internal static char[] mDelimLines = "\n".ToCharArray();
  }

}
