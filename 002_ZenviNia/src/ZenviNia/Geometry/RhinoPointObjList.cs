/*
 * Wraps a list of Rhino point objects with helpers that all work from PointGeometry.Location. It
 * copies the list to an array or to a list of Point3d. It finds the nearest object, or its index,
 * by a linear scan. It can sort and cull the locations within a tolerance, and it sorts the
 * objects in place by X, then Y, then Z, in either direction.
 */
using Rhino.Geometry;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;

namespace ZenviNia.Geometry
{
    internal class RhinoPointObjList : List<PointObject>
    {
        internal RhinoPointObjList()
        {
            // Only presizes the backing store; Count stays zero.
            Capacity = 64;
        }
        internal RhinoPointObjList(PointObject[] points)
        {
            Capacity = points.Length;
            for (int i = 0; i < (points.Length); i++)
                Add(points[i]);
        }
        internal RhinoPointObjList(List<PointObject> points)
        {
            Capacity = (points.Count);
            for (int i = 0; i < (points.Count); i++)
                Add(points[i]);
        }
        /// <summary>
        /// Copies the elements in list order into a new array of exactly Count length.
        /// </summary>
        internal PointObject[] Array()
        {
            PointObject[] answer = new PointObject[Count];
            for (int i = 0; i < Count; i++)
                answer[i] = this[i];
            return answer;
        }
        internal List<Point3d> pointList()
        {
            List<Point3d> answer = new List<Point3d>();
            for (int i = 0; i < Count; i++)
                answer.Add(this[i].PointGeometry.Location);
            return answer;
        }
        /// <summary>
        /// Linear scan that keeps the nearest so far; the strict less-than keeps the earliest of
        /// equally distant points. Returns null on an empty list.
        /// </summary>
        internal PointObject closestPoint(Point3d point)
        {
            int NDups = Count;
            if (NDups < 1)
                return null;
            double mindist = this[0].PointGeometry.Location.DistanceTo(point);
            PointObject answer = this[0];
            for (int i = 1; i < NDups; i++)
            {
                double a = this[i].PointGeometry.Location.DistanceTo(point);
                if (a < mindist)
                {
                    mindist = a;
                    answer = this[i];
                }
            }
            return answer;
        }
        /// <summary>
        /// Same scan as closestPoint but returns the position; -1 marks an empty list, which
        /// callers check before indexing.
        /// </summary>
        internal int closestPointIndex(Point3d point)
        {
            int NDups = Count;
            if (NDups < 1)
                return -1;
            double mindist = this[0].PointGeometry.Location.DistanceTo(point);
            int answer = 0;
            for (int i = 1; i < NDups; i++)
            {
                double a = this[i].PointGeometry.Location.DistanceTo(point);
                if (a < mindist)
                {
                    mindist = a;
                    answer = i;
                }
            }
            return answer;
        }
        /// <summary>
        /// Works on a copy of the locations, so the stored objects keep their order; the returned
        /// points are sorted and near-duplicates within tolerance are culled.
        /// </summary>
        internal List<Point3d> SortPolyLine(double tolerance)
        {
            Point3d[] sortedpts = Point3d.SortAndCullPointList(pointList(), tolerance);
            List<Point3d> pts = new List<Point3d>(sortedpts);
            return pts;
        }
        internal void SortAscendingXYZ()
        {
            Sort(compare_points_ascending_xyz);
        }
        internal void SortDecendingXYZ()
        {
            Sort(compare_points_descending_xyz);
        }
        /// <summary>
        /// Lexicographic order on exact coordinates: X decides, Y breaks X ties, Z breaks X and Y
        /// ties. For (1,2,5) against (1,3,0), X ties and 2 &lt; 3, so the first sorts before. Only
        /// identical locations compare as 0.
        /// </summary>
        private static int compare_points_ascending_xyz(PointObject A, PointObject B)
        {
            Point3d a = A.PointGeometry.Location;
            Point3d b = B.PointGeometry.Location;
            if (a.X < b.X || a.X == b.X && (a.Y < b.Y || a.Y == b.Y && a.Z < b.Z))
                return -1;
            else if (b.X < a.X || b.X == a.X && (b.Y < a.Y || b.Y == a.Y && b.Z < a.Z))
                return 1;
            else
                return 0;
        }
        /// <summary>
        /// Same lexicographic key as the ascending comparer with a and b swapped, so the largest
        /// location sorts first.
        /// </summary>
        private static int compare_points_descending_xyz(PointObject A, PointObject B)
        {
            Point3d a = A.PointGeometry.Location;
            Point3d b = B.PointGeometry.Location;
            if (b.X < a.X || b.X == a.X && (b.Y < a.Y || b.Y == a.Y && b.Z < a.Z))
                return -1;
            else if (a.X < b.X || a.X == b.X && (a.Y < b.Y || a.Y == b.Y && a.Z < b.Z))
                return 1;
            else
                return 0;
        }
    }
}
