/*
 * Keeps a set of distinct objects as the keys of a Hashtable, with every value set to one shared
 * placeholder. Membership, removal and counting come straight from the table's key operations, and
 * enumeration follows the table's hash order rather than insertion order.
 */
using System;
using System.Collections.Generic;

namespace DALRONEX.Data
{
    public class HashSet : System.Collections.IEnumerable, System.Collections.ICollection
    {
        System.Collections.Hashtable Table = new System.Collections.Hashtable();
        /// <summary>
        /// Shared value for every key, so only whether a key is present carries meaning.
        /// </summary>
        object Empty = new object();

        public HashSet()
        {
           
        }
        public void Add(object O)
        {
            // Indexer assignment overwrites instead of throwing on duplicates, so re-adding leaves
            // Count unchanged; a null key throws.
            Table[O] = Empty;
        }
        public void AddRange(System.Collections.IEnumerable List)
        {
            foreach (object O in List)
                Add(O);
        }
        public void Remove(object O)
        {
            Table.Remove(O);
        }
        public bool Contains(object O)
        {
            return Table.ContainsKey(O);
        }
        public void Clear()
        {
            Table.Clear();
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return Table.Keys.GetEnumerator();
        }

        public int Count
        {
            get
            {
                return Table.Count;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return Table.IsSynchronized;
            }
        }

        public void CopyTo(Array array, int index)
        {
            Table.Keys.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get
            {
                return Table.SyncRoot;
            }
        }
    }
}
