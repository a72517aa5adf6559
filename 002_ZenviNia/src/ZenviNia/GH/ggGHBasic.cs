/*
 * Static helpers shared by components, covering tab names, help text, integer parameters with
 * named values, and file path checks. ResolveFilePath turns a missing path or a bare file name
 * into a path next to the saved Grasshopper document. It throws if that document has never been
 * saved.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ServiceModel;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;
using Rhino.Geometry; using ZenviNia.SolviFen;
using Rhino;
using ZenviNia.GGWebServer;
using ZenviNia.GGSystemUtil;

namespace ZenviNia.GH
{
    public static class ggGHBasic
    {    
        internal static string GetComponentCategory()
        {
            return "Category";
        }
        internal static string GetComponentSubCategory()
        {
            return "SubCategory";
        }
        /// <summary>
        /// ss must hold at least one element, since ss[0] is read unconditionally. For example,
        /// {"a","b"} ends with "First Item on Row 0: a\nFirst Item on Row 1: b\n".
        /// </summary>
        internal static string JoinIndexed(string[] ss)
        {
            string str = "Look in Values for a single \"dict_t\" which can be passed to GG component.\n";
            str += "Values provides other information useful for companion programs, like GGViewer or BullAntDesign.\n";
            str += "Values are accessed by passing each row along with goo name either as a string or an index, as shown below.\n";
            str += "First Item on Row 0: " + ss[0];
            for (int i = 1; i < ss.Length; i++)
                str += "\nFirst Item on Row " + i.ToString() + ": " + ss[i];
            return str + "\n";
        }

        /// <summary>
        /// isho is ignored, so this behaves exactly like AddNamedValues.
        /// </summary>
        internal static void AddNamedValuesOnce(Param_Integer p, string[] s, bool isho)
        {
            AddNamedValues(p, s);
        }
        /// <summary>
        /// Each name maps to its array position; for example, {"X","Y"} gives X=0 and Y=1.
        /// </summary>
        internal static void AddNamedValues(Param_Integer p, string[] s)
        {
            for (int i = 0; i < s.Length; i++)
                p.AddNamedValue(s[i], i);
        }

        internal static string WrapWithPrefix(string str)
        {
            return "GG_Boolean_Off Component earlier in solution uses " + str + ".";
        }
        internal static string WrapWithSuffix(string str)
        {
            return "IfcPropertySetTemplates Component with Templates to " + str + " not found earlier in solution.";
        }
        internal static bool IsPathMatchingExtension(string location, string reqextension, bool dir)
        {
            // The comparison ignores case, and Path.GetExtension includes the dot, so reqextension
            // must be given like ".ifc".
            bool ret = string.Compare(reqextension, Path.GetExtension(location), true) == 0;
            // When dir is true, the path must also exist, either as a file or as a directory.
            if (ret && dir) ret = Directory.Exists(location) || File.Exists(location);
            return ret;
        }
        internal static string ResolveFilePath(string location, GH_Document doc, string ifcpath, bool append)
        {
            string docPath = doc.FilePath;
            if (string.IsNullOrEmpty(location))
            {
                if (string.IsNullOrEmpty(docPath))
                    throw new Exception("Unable to find Input File location");
                // For example, an empty location with document "C:\p\model.gh" and ifcpath ".ifc"
                // gives "C:\p\model.ifc".
                location = Path.Combine(Path.GetDirectoryName(docPath), Path.GetFileNameWithoutExtension(docPath) + ifcpath);
            }
            else
            {
                string dir = Path.GetDirectoryName(location);
                if (string.IsNullOrEmpty(dir))
                {
                    if (string.IsNullOrEmpty(docPath))
                        throw new Exception("Unable to find Input File location");
                    // A bare name such as "out" is placed in the document's folder, giving
                    // "C:\p\out".
                    location = Path.Combine(Path.GetDirectoryName(docPath), location);
                }
            }
            // Only location is lowercased before the check, so "C:\p\out" becomes "C:\p\out.ifc"
            // while "wall.IFC" is left unchanged.
            if (append && !location.ToLower().EndsWith(ifcpath)) location += ifcpath;
            return location;
        }
    }
}
