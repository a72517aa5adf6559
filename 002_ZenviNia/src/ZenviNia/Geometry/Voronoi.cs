// Project code: Voronoi diagram of points in the plane (DALRONEX.Voronoi, used by pointUtils and its twins).
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace DALRONEX.Voronoi
{
    /// <summary>
    /// One Voronoi edge: the part of the bisector of two sites shared by both their cells. Edges
    /// that run to infinity are cut where they leave a box three times the size of the sites'
    /// extent, so both vertices are always finite.
    /// </summary>
    public class VoronoiEdge
    {
        public Vector2d VVertexA;
        public Vector2d VVertexB;

        public VoronoiEdge(Vector2d a, Vector2d b)
        {
            VVertexA = a;
            VVertexB = b;
        }
    }

    public class VoronoiGraph
    {
        public List<VoronoiEdge> Edges = new List<VoronoiEdge>();
    }

    /// <summary>
    /// Computes the diagram cell by cell: each site's cell starts as the bounding box and is cut by
    /// the bisector with every other site, nearest first, until the next site is more than twice
    /// as far as the farthest cell corner. Each edge remembers which site cut it, so the edge
    /// between sites i and j is emitted once, from the cell of the lower index.
    /// </summary>
    public static class Fortune
    {
        public static VoronoiGraph ComputeVoronoiGraph(List<Vector2d> points)
        {
            VoronoiGraph graph = new VoronoiGraph();
            List<Vector2d> sites = DistinctSites(points);
            int n = sites.Count;
            if (n < 2)
                return graph;

            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (Vector2d s in sites)
            {
                minX = Math.Min(minX, s.X); maxX = Math.Max(maxX, s.X);
                minY = Math.Min(minY, s.Y); maxY = Math.Max(maxY, s.Y);
            }
            double size = Math.Max(maxX - minX, maxY - minY);
            double margin = size;
            minX -= margin; minY -= margin; maxX += margin; maxY += margin;
            double tiny = size * 1e-10;

            int[] order = new int[n];
            double[] dist = new double[n];
            for (int i = 0; i < n; i++)
            {
                Vector2d si = sites[i];
                for (int j = 0; j < n; j++)
                {
                    order[j] = j;
                    dist[j] = (sites[j].X - si.X) * (sites[j].X - si.X) + (sites[j].Y - si.Y) * (sites[j].Y - si.Y);
                }
                Array.Sort((double[])dist.Clone(), order);

                List<double[]> cell = new List<double[]>
                {
                    new double[] { minX, minY }, new double[] { maxX, minY },
                    new double[] { maxX, maxY }, new double[] { minX, maxY }
                };
                List<int> labels = new List<int> { -1, -1, -1, -1 };
                double maxR2 = FarthestCorner(cell, si);
                for (int k = 1; k < n; k++)
                {
                    int j = order[k];
                    if (dist[j] > 4 * maxR2)
                        break;
                    Clip(ref cell, ref labels, si, sites[j], j);
                    maxR2 = FarthestCorner(cell, si);
                }

                int m = cell.Count;
                for (int k = 0; k < m; k++)
                {
                    if (labels[k] <= i)
                        continue;
                    double[] a = cell[k], b = cell[(k + 1) % m];
                    if (Math.Abs(a[0] - b[0]) + Math.Abs(a[1] - b[1]) <= tiny)
                        continue;
                    graph.Edges.Add(new VoronoiEdge(new Vector2d(a[0], a[1]), new Vector2d(b[0], b[1])));
                }
            }
            return graph;
        }

        private static List<Vector2d> DistinctSites(List<Vector2d> points)
        {
            List<Vector2d> sorted = new List<Vector2d>(points);
            sorted.Sort((p, q) => p.X != q.X ? p.X.CompareTo(q.X) : p.Y.CompareTo(q.Y));
            List<Vector2d> sites = new List<Vector2d>(sorted.Count);
            foreach (Vector2d p in sorted)
            {
                if (double.IsNaN(p.X) || double.IsNaN(p.Y) || double.IsInfinity(p.X) || double.IsInfinity(p.Y))
                    continue;
                if (sites.Count > 0 && sites[sites.Count - 1].X == p.X && sites[sites.Count - 1].Y == p.Y)
                    continue;
                sites.Add(p);
            }
            return sites;
        }

        private static double FarthestCorner(List<double[]> cell, Vector2d s)
        {
            double r2 = 0;
            foreach (double[] v in cell)
                r2 = Math.Max(r2, (v[0] - s.X) * (v[0] - s.X) + (v[1] - s.Y) * (v[1] - s.Y));
            return r2;
        }

        /// <summary>
        /// Keeps the part of the cell nearer to a than to b. labels[k] names the site whose bisector
        /// carries the edge from vertex k to vertex k+1 (-1 for the bounding box).
        /// </summary>
        private static void Clip(ref List<double[]> cell, ref List<int> labels, Vector2d a, Vector2d b, int j)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double mx = (a.X + b.X) / 2, my = (a.Y + b.Y) / 2;
            int m = cell.Count;
            double[] side = new double[m];
            bool allIn = true;
            for (int k = 0; k < m; k++)
            {
                side[k] = (cell[k][0] - mx) * dx + (cell[k][1] - my) * dy;
                if (side[k] > 0)
                    allIn = false;
            }
            if (allIn)
                return;
            List<double[]> outCell = new List<double[]>(m + 1);
            List<int> outLabels = new List<int>(m + 1);
            for (int k = 0; k < m; k++)
            {
                int k1 = (k + 1) % m;
                bool inA = side[k] <= 0, inB = side[k1] <= 0;
                if (inA)
                {
                    outCell.Add(cell[k]);
                    outLabels.Add(labels[k]);
                    if (!inB)
                    {
                        outCell.Add(Cut(cell[k], cell[k1], side[k], side[k1]));
                        outLabels.Add(j);
                    }
                }
                else if (inB)
                {
                    outCell.Add(Cut(cell[k], cell[k1], side[k], side[k1]));
                    outLabels.Add(labels[k]);
                }
            }
            cell = outCell;
            labels = outLabels;
        }

        private static double[] Cut(double[] p, double[] q, double sp, double sq)
        {
            double t = sp / (sp - sq);
            return new double[] { p[0] + (q[0] - p[0]) * t, p[1] + (q[1] - p[1]) * t };
        }
    }
}
