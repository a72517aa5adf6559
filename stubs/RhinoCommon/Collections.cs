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

        public RhinoList(int amount, T defaultValue)
        {
            m_items = Enumerable.Repeat(defaultValue, amount).ToList();
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public int Capacity
        {
            get { return m_items.Capacity; }
            set { m_items.Capacity = value; }
        }

        public T this[int index]
        {
            get { return m_items[index]; }
            set { m_items[index] = value; }
        }

        public T First
        {
            get { return m_items.Count > 0 ? m_items[0] : default(T); }
            set { m_items[0] = value; }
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

        public void InsertRange(int index, IEnumerable<T> collection)
        {
            m_items.InsertRange(index, collection);
        }

        public bool Remove(T item)
        {
            return m_items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            m_items.RemoveAt(index);
        }

        public void RemoveRange(int index, int count)
        {
            m_items.RemoveRange(index, count);
        }

        public int RemoveAll(Predicate<T> match)
        {
            return m_items.RemoveAll(match);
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

        public int FindIndex(Predicate<T> match)
        {
            return m_items.FindIndex(match);
        }

        public T Find(Predicate<T> match)
        {
            return m_items.Find(match);
        }

        public List<T> FindAll(Predicate<T> match)
        {
            return m_items.FindAll(match);
        }

        public bool Exists(Predicate<T> match)
        {
            return m_items.Exists(match);
        }

        public void Reverse()
        {
            m_items.Reverse();
        }

        public void Reverse(int index, int count)
        {
            m_items.Reverse(index, count);
        }

        public void Sort()
        {
            m_items.Sort();
        }

        public void Sort(Comparison<T> comparison)
        {
            m_items.Sort(comparison);
        }

        public void Sort(IComparer<T> comparer)
        {
            m_items.Sort(comparer);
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

        public Point3dList(params Point3d[] points) : base(points)
        {
        }

        public void Add(double x, double y, double z)
        {
            Add(new Point3d(x, y, z));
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

    public class CurveList : RhinoList<Curve>
    {
        public CurveList()
        {
        }

        public CurveList(IEnumerable<Curve> collection) : base(collection)
        {
        }

        public void Add(Line line)
        {
            Add(new LineCurve(line));
        }

        public void Add(Circle circle)
        {
            Add(new ArcCurve(circle));
        }

        public void Add(Arc arc)
        {
            Add(new ArcCurve(arc));
        }

        public void Add(Polyline polyline)
        {
            Add(new PolylineCurve(polyline));
        }

        public bool Transform(Transform xform)
        {
            bool ok = true;
            foreach (Curve c in m_items)
            {
                if (c != null)
                {
                    ok &= c.Transform(xform);
                }
            }
            return ok;
        }
    }
}
