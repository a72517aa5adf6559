/*
 * Provides a Grasshopper integer parameter base that holds enum values as integers and can load
 * them from several saved layouts, plus one concrete insertion-point parameter and one
 * insertion-point goo type. ggEnumParam.Read first takes enum data out of an "ItemList" chunk or a
 * single-item form, then lets Param_Integer read the rest, and finally rebuilds or extends
 * PersistentData from what it took. Enum names are matched ignoring case and stored as their
 * integer values through Convert.ToInt32.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using ZenviNia.Ifc;

namespace ZenviNia.GH
{
    /// <summary>
    /// TEnum must be a struct implementing IConvertible so parsed enum values can pass through
    /// Convert.ToInt32.
    /// </summary>
    public abstract class ggEnumParam<TEnum> : Grasshopper.Kernel.Parameters.Param_Integer where TEnum : struct, IConvertible
    {
        string mChunkName, mItemName;
        protected ggEnumParam()
        {
            // By default the enum's type name is the chunk name searched for inside each saved
            // item.
            mItemName = mChunkName = typeof(TEnum).Name;
        }
        protected ggEnumParam(string chunkName, string itemName)
        {
            mChunkName = chunkName;
            mItemName = itemName;
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            GH_IO.Serialization.GH_IReader chunk = null;
            List<int> items = new List<int>();
            // An "ItemList" chunk is removed from the reader before base.Read runs, so the base
            // integer reader never processes it; its content is decoded further down.
            if(reader.ChunkExists("ItemList"))
            {
                chunk = reader.FindChunk("ItemList");
                if (chunk != null)
                    reader.RemoveChunk("ItemList");
            }
            else
            {
                // Without a direct hit, chunks are scanned from last to first, matching "ItemList"
                // ignoring case, for a form whose first sub-chunk holds exactly one item named
                // "Item" with an enum name as text.
                for (int i = reader.ChunkCount - 1; i >= 0; i--)
                {
                    if (string.Compare(reader.Chunks[i].Name, "ItemList", true) == 0)
                    {
                        GH_IO.Serialization.GH_Chunk c1 = reader.Chunks[i] as GH_IO.Serialization.GH_Chunk;
                        GH_IO.Serialization.GH_Chunk c2 = c1.Chunks[0] as GH_IO.Serialization.GH_Chunk;
                        if (c2.ItemCount == 1)
                        {
                            GH_IO.Types.GH_Item gi = c2.Items[0];
                            if (string.Compare(gi.Name, "Item", true) == 0)
                            {
                                string item = gi._string;
                                if (item != null)
                                {
                                    TEnum val;
                                    // Parsing ignores case, so any casing of a member name yields
                                    // that member's integer; text that Enum.TryParse rejects adds
                                    // nothing.
                                    if (Enum.TryParse<TEnum>(item, true, out val))
                                        items.Add(Convert.ToInt32(val));
                                }
                            }
                        }
                    }
                }
            }
            // Any exception from the base read is swallowed so that loading continues.
            try
            {
                base.Read(reader);
            }
            catch (Exception)
            {
                //handle already base serialized objects
            }
            // Single items found above are appended to branch {0} after the base read, adding to
            // whatever it loaded there.
            if(items.Count > 0)
            {
                List<GH_Integer> ints = PersistentData.EnsurePath(new GH_Path(0));
                for (int i = 0; i < items.Count; i++)
                    ints.Add(new GH_Integer(items[i]));
            }
            else if(chunk != null)
            {
                // The ItemList layout replaces everything the base read produced.
                PersistentData.Clear();
                int c = 0;
                // Without a "count" value the parameter stays empty, yet the read still reports
                // success.
                if (!chunk.TryGetInt32("count", ref c))
                    return true;

                // Branch i is stored as a "branch" chunk with index i holding a path string such
                // as "{0;1}", which FromString turns into that path, plus an item count.
                for (int i = 0; i < c; i++)
                {
                    GH_IO.Serialization.GH_IReader tmpChunk = chunk.FindChunk("branch", i);
                    string pathstring = tmpChunk.GetString("path");
                    GH_Path path = new GH_Path();
                    path.FromString(pathstring);
                    List<GH_Integer> temp = PersistentData.EnsurePath(path);
                    int ic = tmpChunk.GetInt32("count");
                    for (int j = 0; j < ic; j++)
                    {
                        GH_IO.Serialization.GH_IReader elementChunk = tmpChunk.FindChunk("item", j);
                        // A missing item chunk becomes a null entry so later items keep their
                        // positions.
                        if (elementChunk == null)
                        {
                            temp.Add(null);
                            continue;
                        }
                        // Three item layouts are handled: a string stored under mChunkName parsed
                        // as an enum name, with null on failure; a sub-chunk whose items are tried
                        // as enum names; and plain items read directly as int32.
                        GH_IO.Serialization.GH_IReader itemChunk = elementChunk.FindChunk(mChunkName);
                        if (itemChunk != null)
                        {
                            if (itemChunk.ItemExists(mChunkName))
                            {
                                string item = itemChunk.GetString(mChunkName);
                                TEnum val;
                                if (Enum.TryParse<TEnum>(item, true, out val))
                                    temp.Add(new GH_Integer(Convert.ToInt32(val)));
                                else
                                    temp.Add(null);
                            }
                            else
                            {
                                foreach (GH_IO.Types.GH_Item ghi in itemChunk.Items)
                                {
                                    TEnum val;
                                    // Here a failed name parse falls back to the item's stored
                                    // integer instead of null.
                                    if (Enum.TryParse<TEnum>(ghi._string, true, out val))
                                        temp.Add(new GH_Integer(Convert.ToInt32(val)));
                                    else
                                        temp.Add(new GH_Integer(ghi._int32));
                                }
                            }
                        }
                        else
                        {
                            foreach (GH_IO.Types.GH_Item ghi in elementChunk.Items)
                            {
                                temp.Add(new GH_Integer(ghi._int32));
                            }
                        }
                    }
                }
            }

            // Read reports success on every path, including after a swallowed base exception.
            return true;
        }
    }

    /// <summary>
    /// Integer parameter for InsertPoint values using the default chunk naming; its Guid must stay
    /// fixed for saved files to find it.
    /// </summary>
    public class ParameterInsertPoint : ggEnumParam<InsertPoint>
    {
        public ParameterInsertPoint() : base() { }
        public override Guid ComponentGuid { get { return new Guid("BB0E4AEB-DB6E-4E51-8CC2-8E9BC3E0E068"); } }
    }
    /// <summary>
    /// Goo wrapper for IfcCardinalPointReference; the parameterless constructor starts at DEFAULT.
    /// </summary>
    public class GH_StructPropInsertPoint : GH_SSIEnum<IfcCardinalPointReference>
    {
        public GH_StructPropInsertPoint(IfcCardinalPointReference value) : base(value) { }
        public GH_StructPropInsertPoint() : base(IfcCardinalPointReference.DEFAULT) { }
    }
}
