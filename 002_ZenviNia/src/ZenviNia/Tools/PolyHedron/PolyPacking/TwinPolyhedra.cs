// Packing cells of the Polyhedra family whose solid is built by the same solid in the PolyhedronBase family.
using System.Collections.Generic;
using Rhino.Geometry;

namespace ZenviNia.Tools.PolyHedron.PolyPacking
{
    /// <summary>
    /// Takes over the joined solid, edge lines and centre of its PolyhedronBase twin, which is
    /// built at the same size, so both families give the same cell.
    /// </summary>
    internal abstract class TwinPolyhedra : Polyhedra
    {
        protected TwinPolyhedra(double size, PolyhedronBase twin) : base(size)
        {
            mPoly = twin.ResultBrep;
            mPerimLines = new List<Line>(twin.EdgeLines);
            mOrig = twin.CenterPoint;
        }
    }

    /// <summary>
    /// Cuboctahedron with vertices at (0, ±size/2, ±size/2) and permutations: width size, edge
    /// size/√2.
    /// </summary>
    internal class Cuboctahedron : TwinPolyhedra
    {
        internal Cuboctahedron(double size, double tol) : base(size, new Cuboctahedron2(size, tol)) { }
    }

    /// <summary>
    /// Truncated cuboctahedron of overall width size; its edge is size/ξ.
    /// </summary>
    internal class TruncatedCuboctahedron : TwinPolyhedra
    {
        /// <summary>
        /// Width over edge length of the truncated cuboctahedron, 1 + 2√2.
        /// </summary>
        internal static double ξ = TruncatedCuboctahedron2.OnePlusSqrt8;

        internal TruncatedCuboctahedron(double size, double tol) : base(size, new TruncatedCuboctahedron2(size, tol)) { }
    }

    /// <summary>
    /// Truncated octahedron with vertices at the permutations of (0, ±size/4, ±size/2): the cell
    /// of the body-centred cubic packing with cube edge size; its edge is size·√2/4.
    /// </summary>
    internal class TruncatedOctahedron : TwinPolyhedra
    {
        internal TruncatedOctahedron(double size, double tol) : base(size, new RhombicShapeBrep(size, tol)) { }
    }
}
