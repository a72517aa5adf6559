// Stand-in for the CAD program's SDK: Rhino.Collections (RhinoList<T>, Point3dList, CurveList).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Collections
{
    public class RhinoList<T> : IList<T>, IList
    {
        protected List<T> m_items;

        public RhinoList()
        {
            m_items = new List<T>();
        }

        public RhinoList(int initialCapacity)
        {
            m_items = new List<T>(Math.Max(0, initialCapacity));
        }

        public RhinoList(IEnumerable<T> collection)
        {
            m_items = collection == null ? new List<T>() : new List<T>(collection);
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public T this[int index]
        {
            get { return m_items[index]; }
            set { m_items[index] = value; }
        }

        public T Last
        {
            get { return m_items.Count > 0 ? m_items[m_items.Count - 1] : default(T); }
            set { m_items[m_items.Count - 1] = value; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            m_items.Add(item);
        }

        public void AddRange(IEnumerable<T> collection)
        {
            m_items.AddRange(collection);
        }

        public void Insert(int index, T item)
        {
            m_items.Insert(index, item);
        }

        public bool Remove(T item)
        {
            return m_items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            m_items.RemoveAt(index);
        }

        public void Clear()
        {
            m_items.Clear();
        }

        public bool Contains(T item)
        {
            return m_items.Contains(item);
        }

        public int IndexOf(T item)
        {
            return m_items.IndexOf(item);
        }

        public T[] ToArray()
        {
            return m_items.ToArray();
        }

        public List<T> GetRange(int index, int count)
        {
            return m_items.GetRange(index, count);
        }

        public List<TOutput> ConvertAll<TOutput>(Converter<T, TOutput> converter)
        {
            return m_items.ConvertAll(converter);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            m_items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        object IList.this[int index]
        {
            get { return m_items[index]; }
            set { m_items[index] = (T)value; }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return m_items; }
        }

        int IList.Add(object value)
        {
            m_items.Add((T)value);
            return m_items.Count - 1;
        }

        bool IList.Contains(object value)
        {
            return value is T && m_items.Contains((T)value);
        }

        int IList.IndexOf(object value)
        {
            return value is T ? m_items.IndexOf((T)value) : -1;
        }

        void IList.Insert(int index, object value)
        {
            m_items.Insert(index, (T)value);
        }

        void IList.Remove(object value)
        {
            if (value is T)
            {
                m_items.Remove((T)value);
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)m_items).CopyTo(array, index);
        }
    }

    public class Point3dList : RhinoList<Point3d>
    {
        public Point3dList()
        {
        }

        public Point3dList(int initialCapacity) : base(initialCapacity)
        {
        }

        public Point3dList(IEnumerable<Point3d> collection) : base(collection)
        {
        }

        public BoundingBox BoundingBox
        {
            get { return new BoundingBox(m_items); }
        }

        public int ClosestIndex(Point3d testPoint)
        {
            return ClosestIndexInList(m_items, testPoint);
        }

        public void Transform(Transform xform)
        {
            for (int i = 0; i < m_items.Count; i++)
            {
                m_items[i] = xform.Apply(m_items[i]);
            }
        }

        public static int ClosestIndexInList(IList<Point3d> list, Point3d testPoint)
        {
            int best = -1;
            double bd = double.MaxValue;
            for (int i = 0; i < list.Count; i++)
            {
                double d = list[i].DistanceToSquared(testPoint);
                if (d < bd)
                {
                    bd = d;
                    best = i;
                }
            }
            return best;
        }
    }

    /// <summary>
    /// Only the collection constructor is here; RhinoCommon's CurveList also has a parameterless
    /// and a capacity constructor, and Add overloads that take lines, arcs, circles and polylines
    /// and store them as curves.
    /// </summary>
    public class CurveList : RhinoList<Curve>
    {
        public CurveList(IEnumerable<Curve> collection) : base(collection)
        {
        }
    }
}
