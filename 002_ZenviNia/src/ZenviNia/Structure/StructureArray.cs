/*
 * StructureArray stores structure objects in an array indexed directly by their ID, with slot 0
 * never filled by Add, so lookup by ID is just a bounds check and an array read. Add grows the
 * array when an ID exceeds capacity and assigns the owning model to StructObj entries. Removal and
 * Reset can also delete the matching objects from the active Rhino document. Name lookups scan the
 * array, helped by a cached last hit and by a dictionary built on demand by BuildNameIndex. Reset
 * disposes the entries and clears both caches, and generic enumeration yields the non-null entries
 * in ID order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using ZenviNia.Ifc;

namespace ZenviNia.Structure
{
    public class StructureArray<T>: IEnumerable<T>, IStructureArray where T : class, IStructObj, IDisposable, new()
    {
        /// <summary>
        /// Array index equals object ID and the length is lastID + 1.
        /// </summary>
        T[] objs = new T[0];
        /// <summary>
        /// lastID is the highest usable slot (the capacity), not the highest occupied one; Last
        /// gives that.
        /// </summary>
        int lastID = 0;
        int lastIndex = 0;
        T lastObj = null;
        Dictionary<string, T> _dicName = null;
        /// <summary>
        /// The model defaults to the current model at construction unless a constructor taking a
        /// model replaces it.
        /// </summary>
        StructureModel mModel = ModelState.CurrentModel;
        /// <summary>
        /// initSize n provides slots 1..n; a negative size is treated as 0.
        /// </summary>
        public StructureArray(int initSize)
        {
            lastID = Math.Max(0,initSize);
            objs = new T[lastID + 1];
        }
        internal StructureArray(StructureModel m)
        {
            mModel = m;
            lastID = 0;
            objs = new T[0];
        }
        public StructureArray(StructureModel m, int initSize)
        {
            mModel = m;
            lastID = Math.Max(0, initSize);
            objs = new T[lastID + 1];
        }
        public T this[int index]
        {
            get { return getByID(index); }
            // The setter ignores the index and stores the value at its own ID, so a[5] = x with
            // x.ID 7 fills slot 7.
            set { Add(value); }
        }
        /// <summary>
        /// Name matching here ignores case, unlike getByName. The setter adds value at its own ID
        /// once for each matching entry and does nothing when no entry matches.
        /// </summary>
        public T this[string name]
        {
            get
            {
                for (int i = 1; i <= lastID; i++)
                {
                    T obj = objs[i];
                    if (obj != null && (string.Compare(obj.Name, name, true) == 0))
                        return obj;
                }
                return null;
            }
            set
            {
                for (int i = 1; i <= lastID; i++)
                {
                    T obj = objs[i];
                    if (obj != null && (string.Compare(obj.Name, name, true) == 0))
                        Add(value);
                }
            }
        }
        /// <summary>
        /// The array only grows: requests not larger than lastID return false, and existing entries
        /// are copied only when some slot is occupied.
        /// </summary>
        public bool resize(int newSize)
        {
            if (newSize <= lastID)
                return false;
            T[] temp = new T[newSize + 1];
            if (Last > 0)
                System.Array.Copy(objs, temp, lastID + 1);
            objs = temp;
            lastID = newSize;
            return true;
        }

        public T getByID(int ID)
        {
            // Out-of-range IDs return null instead of throwing.
            if (ID > lastID || ID < 0)
                return null;
            else
                return objs[ID];
        }
        /// <summary>
        /// Matching is case-sensitive. The name dictionary is used only after BuildNameIndex and is
        /// not updated by Add or removal, so objects added later are found by the cached last hit
        /// or the scan, and a hit from the scan becomes the new cached one.
        /// </summary>
        public T getByName(string name)
        {
            if (_dicName != null && _dicName.ContainsKey(name))
                return _dicName[name];
            if (lastObj != null && string.Compare(lastObj.Name, name) == 0)
                return lastObj;
            int len = lastID;
            for (int i = 1; i <= len; i++)
            {
                T obj = objs[i];
                if (obj != null && string.Compare(obj.Name, name) == 0)
                {
                    lastObj = obj;
                    return obj;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first empty slot at or above max(1, nextID), otherwise a slot past capacity:
        /// with lastID 10 and all slots full, nextID 3 gives 11 and nextID 15 gives 15.
        /// </summary>
        internal int FindFreeSlot(int nextID)
        {
            int len = lastID;
            for (int i = Math.Max(1, nextID); i <= len; i++)
            {
                if (objs[i] == null)
                    return i;
            }
            return Math.Max(lastID + 1, nextID);
        }
        // Older and obfuscated names of FindFreeSlot.
        internal int nextBlank(int nextID) { return FindFreeSlot(nextID); }
        internal int cbf(int nextID) { return FindFreeSlot(nextID); }
        /// <summary>
        /// When the slot is empty, newObj is stored at newObj.ID, which is not necessarily ID.
        /// </summary>
        public T establishByID(int ID, T newObj)
        {
            T obj = getByID(ID);
            if (obj == null)
            {
                obj = newObj;
                Add(obj);
            }
            return obj;
        }

        internal void AddAll(StructureArray<T> list)
        {
            foreach (T obj in list)
            {
                if (obj != null)
                    Add(obj);
            }
        }
        /// <summary>
        /// Null objects and IDs of 0 or less are rejected. An ID beyond capacity grows the array to
        /// (int)(ID * 1.15), e.g. ID 100 gives 115 slots, and any existing occupant of the slot is
        /// replaced.
        /// </summary>
        public bool Add(T obj)
        {
            if (obj == null)
                return false;
            if (obj.ID <= 0)
                return false;
            if (obj.ID > lastID)
            {
                int newSize = (int)(obj.ID * 1.15);
                resize(newSize);
            }
            objs[obj.ID] = obj;
            StructObj s = obj as StructObj;
            if (s != null)
                s.model = mModel;
            return true;
        }
        /// <summary>
        /// The slot is cleared and its object returned without disposal; only with deleteObjs is
        /// the cached last hit cleared and the Rhino object deleted, and that only when a document
        /// is active.
        /// </summary>
        internal T RemoveByID(int idx, bool deleteObjs)
        {
            if (idx < 0 || idx > lastID)
                return null;
            T s = objs[idx];
            if (s != null && deleteObjs)
            {
                if (s == lastObj)
                    lastObj = null;
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                if (doc != null)
                    s.deleteObj(doc);
            }
            objs[idx] = null;
            return s;
        }
        internal T Remove(int idx, bool deleteObjs) { return RemoveByID(idx, deleteObjs); }
        /// <summary>
        /// Count scans every slot, so it costs time proportional to capacity.
        /// </summary>
        public int Count
        {
            get
            {
                int ret = 0;
                int len = objs.Length;
                for (int i = 1; i < len; i++)
                {
                    if (objs[i] != null)
                        ret++;
                }
                return ret;
            }
        }
        /// <summary>
        /// Last is the highest occupied ID, or 0 when the array is empty.
        /// </summary>
        public int Last
        {
            get
            {
                int idx = lastID;
                while (idx > 0)
                {
                    if (objs[idx] != null)
                        return idx;
                    idx--;
                }
            return 0;
            }
        }
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            for (int counter = 1; counter <= lastID; counter++)
            {
                T obj = objs[counter];
                if (obj != null)
                    yield return obj;
            }
        }
        /// <summary>
        /// Non-generic enumeration returns the raw array, including slot 0 and the empty slots.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return objs.GetEnumerator();
        }

        /// <summary>
        /// Null or empty names are skipped and the lowest ID wins for duplicate names.
        /// </summary>
        internal void BuildNameIndex()
        {
            _dicName = new Dictionary<string, T>();
            int len = lastID;
            for (int i = 1; i <= len; i++)
            {
                T obj = objs[i];
                if (obj == null)
                    continue;
                if (!string.IsNullOrEmpty(obj.Name) && !_dicName.ContainsKey(obj.Name))
                    _dicName.Add(obj.Name, obj);
            }
        }
        /// <summary>
        /// Every entry is disposed; with deleteObjs its Rhino object is deleted first, if a
        /// document is active. The array is left with only the unused slot 0.
        /// </summary>
        public void Reset(StructureModel owner, bool deleteObjs)
        {
            mModel = owner;
            int last = lastID;
            lastIndex = 0;
            if (deleteObjs)
            {
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                for (int i = 1; i <= last; i++)
                {
                    T obj = objs[i];
                    if (obj != null)
                    {
                        if(doc != null)
                            obj.deleteObj(doc, true);
                        obj.Dispose();
                    }
                }
            }
            else
            {
                for (int i = 1; i <= last; i++)
                {
                    T obj = objs[i];
                    if(obj != null)
                        obj.Dispose();
                }
            }
            lastObj = null;
            _dicName = null;
            lastID = 0;
            objs = new T[1];
        }

        /// <summary>
        /// Entries come back in ascending ID order, with empty slots left out.
        /// </summary>
        public List<T> GetAll()
        {
            List<T> ret = new List<T>();
            int len = objs.Length;
            for (int i = 1; i < len; i++)
            {
                if (objs[i] != null)
                    ret.Add(objs[i]);
            }
            return ret;
        }

        /// <summary>
        /// IDs come back in ascending order, one for each occupied slot.
        /// </summary>
        public List<int> GetAllIDs()
        {
            List<int> ret = new List<int>();
            int len = objs.Length;
            for (int i = 1; i < len; i++)
            {
                if (objs[i] != null)
                    ret.Add(objs[i].ID);
            }
            return ret;
        }

    }
}
