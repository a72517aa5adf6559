/*
 * Holds IStructObj items keyed by a 1-based ID, where an item's ID decides its position.
 * StructureArrayAdvanced adds get-or-create by ID or by name on top of StructureArray. In
 * BindListStructProp, Add stores each item at slot ID-1 and fills any gap with Dummy placeholders.
 * The indexer and the lookups use 1-based positions. A name is looked up first in an optional
 * dictionary, then in the last item found, then by a case-insensitive scan.
 */
namespace ZenviNia.Structure
{
    public class StructureArrayAdvanced<T> : StructureArray<T> where T : class, IStructObj, new()
    {
        internal StructureArrayAdvanced(StructureModel m, int capacity) : base(m, capacity)
        {
        }
        internal StructureArrayAdvanced(StructureModel m) : base(m)
        {
        }
        internal StructureArrayAdvanced(int capacity) : base(capacity)
        {
        }
        /// <summary>
        /// Returns the existing item with this ID, or creates one with only its ID set and adds it.
        /// </summary>
        public T establishByID(int ID)
        {
            T t = getByID(ID);
            if (t == null)
            {
                t = new T();
                t.ID = ID;
                Add(t);
            }
            return t;
        }
        public T establishByName(string name)
        {
            T t = getByName(name);
            if (t != null)
                return t;
            t = new T();
            t.ID = base.FindFreeSlot(1);
            t.Name = name;
            Add(t);
            return t;
        }
    }
    public class BindListStructProp<T>: System.ComponentModel.BindingList<T> where T : class, IStructObj, new()
    {
        [field: System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public event System.EventHandler OnAdd;
        public new void Add(T item)
        {
            if (item == null)
                return;
            // Example: adding ID 5 to a two-item list appends dummies with IDs 3 and 4, then the
            // item at index 4. Adding ID 1 to a three-item list replaces Items[0].
            int ipos = item.ID - 1;
            int ucount = this.Count;
            if (ipos < ucount)
                this.Items[ipos] = item;
            else
            {
                while (ucount < ipos)
                {
                    T tdum = new T(); tdum.ID = ucount + 1; tdum.Dummy = true; base.Add(tdum); ucount++;
                }
                base.Add(item);
            }
            // Fires after both a replacement and an append, with null event args.
            OnAdd?.Invoke(this, null);
            StructObj sc = item as StructObj;
            if (sc != null)
                sc.model = m_Model;
        }
        /// <summary>
        /// Because positions follow IDs, this is also the highest ID the list can hold.
        /// </summary>
        public int Last
        {
            get { return Count; }
        }
        public T getByID(int ID)
        {
            return this[ID];
        }
        internal int FindFreeSlot(int start) {
            int ucount = this.Count;
            if (ucount < 1)
                return System.Math.Max(1, start);
            int iPos = start;
            // Returns the first position from start whose item is null or a Dummy. For [A, dummy,
            // B] with start 1, the result is 2.
            while (iPos <= ucount) { T t = this[iPos]; if (t == null || t.Dummy == true) return iPos; iPos++; }
            // When every slot is taken, returns the next position past the end, but never less
            // than start.
            return System.Math.Max(ucount + 1, start);
        }
        new public T this[int index]
        {
            get
            {
                // Out-of-range indexes return null, which getByID and FindFreeSlot treat as
                // absent.
                if (index < 1 || index > this.Count)
                    return null;
                return this.Items[index - 1];
            }
            set
            {
                // The index is ignored, and the item goes wherever its own ID places it.
                Add(value);
            }
        }
        public T establishByName(string name)
        {
            T t = getByName(name);
            if (t != null)
                return t;
            t = new T();
            t.ID = FindFreeSlot(1);
            t.Name = name;
            // Caches the new item so a repeated lookup of this name matches through m_LastItem
            // without a scan.
            m_LastItem = t;
            this.prevAvailableIndex = t.ID;
            Add(t);
            return t;
        }
        internal void RebuildNameIndex()
        {
            // For duplicate names the first one is kept, and null or empty names are skipped. Add
            // never updates this index, so later items are found only through the fallbacks.
            dic = new System.Collections.Generic.Dictionary<string, T>();
            int ucount = this.Count;
            for (int i = 1; i <= ucount; i++)
            {
                T t = this[i];
                if (t != null && !string.IsNullOrEmpty(t.Name) && !dic.ContainsKey(t.Name))
                    dic.Add(t.Name, t);
            }
        }
        public T getByName(string name)
        {
            // The dictionary match is case-sensitive, while both fallbacks ignore case.
            if (dic != null && dic.ContainsKey(name))
                return dic[name];
            if (m_LastItem != null)
                if (string.Compare(name, m_LastItem.Name, true) == 0)
                    return m_LastItem;
            int ucount = this.Count;
            for (int i = 1; i <= ucount; i++)
            {
                T t = this[i];
                if (t != null)
                {
                    if (string.Compare(t.Name, name, true) == 0)
                    {
                        prevAvailableIndex = i;
                        m_LastItem = t;
                        return t;
                    }
                }
            }
            return null;
        }
        private System.Collections.Generic.Dictionary<string, T> dic = null;
        /// <summary>
        /// Captured when the list is built and handed to every added StructObj.
        /// </summary>
        private StructureModel m_Model = ModelState.CurrentModel;
        private T m_LastItem = null;
        private int prevAvailableIndex = 0;
    }
}
