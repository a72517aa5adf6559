// Geodesic sphere options and CGeodesic, the command-side name of the geodesic builder GeodesicMesh.
using System.Collections.Generic;
using Rhino.Geometry;

namespace ZenviNia.Tools.Geodesic
{
    /// <summary>
    /// Base solid of the geodesic sphere. The command lists them in this order and reads the
    /// picked list index back as the value.
    /// </summary>
    public enum GeoTYPE { ICOSAHEDRON, OCTAHEDRON, TETRAHEDRON }

    /// <summary>
    /// Subdivision class: ONE divides the base triangle edges, TWO runs the grid across them.
    /// </summary>
    public enum BuckyClassTYPE { ONE = 1, TWO = 2 }

    /// <summary>
    /// Builder driven by a CCommand; the work is done by GeodesicMesh, which holds the same steps
    /// under readable names. CCommand and GeodesicSettings carry the same fields in the same order.
    /// </summary>
    internal class CGeodesic : GeodesicMesh
    {
        internal CGeodesic(CCommand command) : base(ToSettings(command)) { }

        private static GeodesicSettings ToSettings(CCommand c)
        {
            return new GeodesicSettings
            {
                IsEnabled = c.ParabolicFlag,
                Radius = c.ParabolicRadius,
                Ratio = c.ParabolicFocus,
                Frequency = c.freq,
                BuckyClass = c.classt,
                GeoType = c.polyt,
                Divisions = c.filet,
                Label = c.filename,
                IsClosed = c.verbose_flag,
                IsNormalized = c.sphere_flag,
                Triangulate = c.buckyball,
                IsPreview = c.faceflag,
                IsSelected = c.suppress_status,
                Scale = c.E
            };
        }

        internal bool bucky_ball { get { return skipTriangleCenters; } }

        internal void topology() { ComputeFrequencyCounts(); }

        internal void spherical() { BuildVertexTable(); }

        internal void bucky_factor() { BuildFilteredEdges(); }

        internal void chord_factor() { BuildEdgeTable(); }

        internal void face_factor() { BuildFaceTable(); }

        internal List<Line> rhino_wire(Transform xform) { return GetSegmentLines(xform); }

        internal List<Line> rhino_bucky(Transform xform) { return GetOrientedSegmentLines(xform); }

        internal Brep rhinoBrep(Transform xform) { return CreateJoinedSphereBrep(xform); }

        internal Brep rhino_buckyFaces(Transform xform, double tol, double angTol)
        {
            return CreateSegmentBrep(xform, tol, angTol);
        }
    }
}
