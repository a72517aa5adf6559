/*
 * A list of Rhino layers that reserves room for 64 entries, can be filled from an array, and sorts
 * itself by layer name in descending order.
 */
using System;
using System.Collections.Generic;
using Rhino.DocObjects;


namespace ZenviNia.SolviFen
{
    internal class RhinoLayerObjList : List<Layer>
    {
        internal RhinoLayerObjList() : base() { this.Capacity = 64; }
        internal RhinoLayerObjList(Layer[] layers) : base()
        {
            this.Capacity = 64;
            for (int i = 0; i < layers.Length; i++)
                this.Add(layers[i]);
        }

        internal void SortNames()
        {
            this.Sort(compareLayersName);
        }

        private static int compareLayersName(Layer A, Layer B)
        {
            // The arguments are swapped, so names sort descending: "Walls" comes before "Doors".
            return string.Compare(B.Name, A.Name);
        }

        private static int compareLayersIndex(Layer A, Layer B)
        {
            // Higher layer index comes first: index 5 against 2 returns -1.
            if (A.LayerIndex < B.LayerIndex) return 1;
            else if (A.LayerIndex > B.LayerIndex) return -1;
            return 0;
        }
    }
}
