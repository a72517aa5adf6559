/*
 * Holds a three-part catalogue index. Parse reads "a.b.c", while ToString writes "a : b : c", so
 * the output cannot be fed back to Parse.
 */
using System;
using System.Xml.Serialization;
using ZenviNia.Catalogue;

namespace ZenviNia.SectionCatalogue
{
    public class CatalogueIndex
    {
        public int regIndex = 0, typeIndex = 0, serialIndex = 0;
        public CatalogueIndex()
        { }
        internal CatalogueIndex(int a, int b, int c)
        {
            regIndex = a;
            typeIndex = b;
            serialIndex = c;
        }

        /// <summary>
        /// Example: "2.5.17" gives 2, 5, 17, and parts after the third are ignored. Fewer than
        /// three parts throws IndexOutOfRangeException, and non-numeric parts throw
        /// FormatException.
        /// </summary>
        public static CatalogueIndex Parse(string str)
        {
            string[] tmp = str.Split(".".ToCharArray());
            CatalogueIndex ci = new CatalogueIndex(int.Parse(tmp[0]), int.Parse(tmp[1]), int.Parse(tmp[2]));
            return ci;
        }
        public override string ToString()
        {
            return regIndex.ToString() + " : " + typeIndex.ToString() + " : " + serialIndex.ToString();
        }
    }
}
