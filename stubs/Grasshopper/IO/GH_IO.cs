// Stand-in for the add-on's serialization library (GH_IO): named chunks of typed items held in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using GH_IO.Types;

namespace GH_IO
{
    public interface GH_ISerializable
    {
        bool Write(Serialization.GH_IWriter writer);
        bool Read(Serialization.GH_IReader reader);
    }
}

namespace GH_IO.Types
{
    public class GH_Item
    {
        private readonly object m_value;

        public GH_Item(string name, int index, object value)
        {
            Name = name;
            Index = index;
            m_value = value;
        }

        public string Name { get; }
        public int Index { get; }
        public bool HasIndex => Index >= 0;

        public string _string => m_value == null ? null : Convert.ToString(m_value, CultureInfo.InvariantCulture);
        public int _int32 => m_value is string s ? int.Parse(s, CultureInfo.InvariantCulture) : Convert.ToInt32(m_value, CultureInfo.InvariantCulture);
        public double _double => m_value is string s ? double.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDouble(m_value, CultureInfo.InvariantCulture);
        public bool _boolean => m_value is string s ? bool.Parse(s) : Convert.ToBoolean(m_value, CultureInfo.InvariantCulture);
        public Guid _guid => m_value is Guid g ? g : Guid.Parse(_string);

        public override string ToString() => Name + (HasIndex ? "(" + Index + ")" : "") + "=" + _string;
    }
}

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        GH_IWriter CreateChunk(string name);
        GH_IWriter CreateChunk(string name, int index);
        void SetString(string name, string value);
        void SetInt32(string name, int value);
        void SetDouble(string name, double value);
        void SetDouble(string name, int index, double value);
        void SetBoolean(string name, bool value);
        void SetGuid(string name, Guid value);
    }

    public interface GH_IReader
    {
        string Name { get; }
        int ChunkCount { get; }
        List<GH_IReader> Chunks { get; }
        List<GH_Item> Items { get; }
        bool ChunkExists(string name);
        GH_IReader FindChunk(string name);
        GH_IReader FindChunk(string name, int index);
        bool RemoveChunk(string name);
        bool ItemExists(string name);
        string GetString(string name);
        int GetInt32(string name);
        double GetDouble(string name);
        double GetDouble(string name, int index);
        bool GetBoolean(string name);
        Guid GetGuid(string name);
        bool TryGetInt32(string name, ref int value);
    }

    /// A node of the archive: items and sub-chunks, each keyed by a name and an optional index.
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly List<GH_Item> m_items = new List<GH_Item>();
        private readonly List<GH_Chunk> m_chunks = new List<GH_Chunk>();

        public GH_Chunk(string name) : this(name, -1) { }

        public GH_Chunk(string name, int index)
        {
            Name = name;
            Index = index;
        }

        public string Name { get; }
        public int Index { get; }
        public int ChunkCount => m_chunks.Count;
        public int ItemCount => m_items.Count;
        public List<GH_IReader> Chunks => m_chunks.ConvertAll(c => (GH_IReader)c);
        public List<GH_Item> Items => new List<GH_Item>(m_items);

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public GH_IWriter CreateChunk(string name) => CreateChunk(name, -1);

        public GH_IWriter CreateChunk(string name, int index)
        {
            var chunk = new GH_Chunk(name, index);
            m_chunks.Add(chunk);
            return chunk;
        }

        private void SetItem(string name, int index, object value)
        {
            int at = m_items.FindIndex(i => Same(i.Name, name) && i.Index == index);
            var item = new GH_Item(name, index, value);
            if (at >= 0)
                m_items[at] = item;
            else
                m_items.Add(item);
        }

        public void SetString(string name, string value) => SetItem(name, -1, value);
        public void SetInt32(string name, int value) => SetItem(name, -1, value);
        public void SetDouble(string name, double value) => SetItem(name, -1, value);
        public void SetDouble(string name, int index, double value) => SetItem(name, index, value);
        public void SetBoolean(string name, bool value) => SetItem(name, -1, value);
        public void SetGuid(string name, Guid value) => SetItem(name, -1, value);

        public bool ChunkExists(string name) => m_chunks.Exists(c => Same(c.Name, name));
        public GH_IReader FindChunk(string name) => m_chunks.Find(c => Same(c.Name, name));
        public GH_IReader FindChunk(string name, int index) => m_chunks.Find(c => Same(c.Name, name) && c.Index == index);

        public bool RemoveChunk(string name) => m_chunks.RemoveAll(c => Same(c.Name, name)) > 0;

        public bool ItemExists(string name) => m_items.Exists(i => Same(i.Name, name));
        public GH_Item FindItem(string name) => m_items.Find(i => Same(i.Name, name));
        public GH_Item FindItem(string name, int index) => m_items.Find(i => Same(i.Name, name) && i.Index == index);

        private GH_Item Need(string name, int index)
        {
            GH_Item item = index < 0 ? FindItem(name) : FindItem(name, index);
            if (item == null)
                throw new KeyNotFoundException("Item '" + name + "' does not exist in chunk '" + Name + "'");
            return item;
        }

        public string GetString(string name) => Need(name, -1)._string;
        public int GetInt32(string name) => Need(name, -1)._int32;
        public double GetDouble(string name) => Need(name, -1)._double;
        public double GetDouble(string name, int index) => Need(name, index)._double;
        public bool GetBoolean(string name) => Need(name, -1)._boolean;
        public Guid GetGuid(string name) => Need(name, -1)._guid;

        public bool TryGetInt32(string name, ref int value) => TryGet(name, i => i._int32, ref value);

        // The item's value read as a T; false (value untouched) when there is no such item or its text does not parse.
        private bool TryGet<T>(string name, Func<GH_Item, T> read, ref T value)
        {
            GH_Item item = FindItem(name);
            if (item == null)
                return false;
            try
            {
                value = read(item);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public override string ToString() => Name + " (" + ItemCount + " items, " + ChunkCount + " chunks)";
    }

    /// An in-memory archive: objects are written into named top-level chunks and read back from them.
    public class GH_Archive
    {
        /// <summary>
        /// The archive lives only as this tree of chunks in memory. GH_IO's own archive can also be
        /// serialized to XML or binary; this stub has no such step.
        /// </summary>
        private readonly GH_Chunk m_root = new GH_Chunk("Archive");

        public GH_IWriter CreateTopLevelNode(string name)
        {
            m_root.RemoveChunk(name);
            return m_root.CreateChunk(name);
        }

        public bool AppendObject(GH_ISerializable obj, string name) => obj.Write(CreateTopLevelNode(name));

        public bool ExtractObject(GH_ISerializable obj, string name)
        {
            GH_IReader chunk = m_root.FindChunk(name);
            return chunk != null && obj.Read(chunk);
        }
    }
}
