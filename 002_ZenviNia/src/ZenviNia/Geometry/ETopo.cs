/*
 * Two small value types: ETopo holds an integer From-To pair, and ETopoWithV groups a list of such
 * pairs under an index.
 */
using System.Collections.Generic;

namespace ZenviNia.Geometry
{
    public struct ETopoWithV
    {
        internal List<ETopo> Topos;
        internal int Index;

        internal ETopoWithV(int index)
        {
            Index = index;
            Topos = new List<ETopo>();
        }
    }

    public struct ETopo
    {
        internal int From;
        internal int To;

        internal ETopo(int from, int to)
        {
            From = from;
            To = to;
        }
    }
}
