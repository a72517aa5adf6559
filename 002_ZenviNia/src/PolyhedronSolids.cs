// PolyhedronBase solids whose geometry is built by the same solid in the Polyhedra family.
using System.Collections.Generic;
using Rhino.Geometry;
using ZenviNia.Tools.PolyHedron;

/// <summary>
/// Takes over the joined solid, edge lines and centre of its Polyhedra twin, built at the same
/// size, so both families give the same cell.
/// </summary>
internal abstract class PolyhedraTwinSolid : PolyhedronBase
{
    protected PolyhedraTwinSolid(double size, Polyhedra twin) : base(size)
    {
        ResultBrep = twin.mPoly;
        EdgeLines = new List<Line>(twin.mPerimLines);
        CenterPoint = twin.mOrig;
    }
}

/// <summary>
/// Fourteen-faced Weaire–Phelan cell (two hexagons, twelve pentagons). perm 0 is the closed cell;
/// perms 1 to 6 keep subsets of its faces. The ten size-scaled ratios are exposed for placing the
/// cells of a unit.
/// </summary>
internal class SnubCubeSolid : PolyhedraTwinSolid
{
    internal double RadiusA, RadiusB, RadiusC, OffsetA, OffsetB, RadiusD, OffsetC, OffsetD, RadiusE, OffsetE;

    internal SnubCubeSolid(double size, double tol) : this(size, 0, tol) { }

    internal SnubCubeSolid(double size, int perm, double tol) : this(size, new Tetrakaidecahedron(size, perm, tol)) { }

    private SnubCubeSolid(double size, Tetrakaidecahedron cell) : base(size, cell)
    {
        RadiusA = cell.x1; RadiusB = cell.x2; RadiusC = cell.x3; OffsetA = cell.x4; OffsetB = cell.x5;
        RadiusD = cell.x6; OffsetC = cell.x7; OffsetD = cell.x8; RadiusE = cell.x9; OffsetE = cell.x10;
    }
}

/// <summary>
/// Eleven-faced cell symmetric about two planes (the bisymmetric hendecahedron), spanning
/// 4·size across and 4·size high.
/// </summary>
internal class DomeSolid : PolyhedraTwinSolid
{
    internal DomeSolid(double size, double tol) : base(size, new BiSymmetricHendecahedron(size, tol)) { }
}

/// <summary>
/// Eleven-faced sphenoid cell (the sphenoid hendecahedron).
/// </summary>
internal class HalfDomeSolid : PolyhedraTwinSolid
{
    internal HalfDomeSolid(double size, double tol) : base(size, new SphenoidHendecahedron(size, tol)) { }
}

/// <summary>
/// Cell of the rhombic dodecahemioctahedron packing: an octahedral body of 2·size across with its
/// centre point as a shared vertex.
/// </summary>
internal class TruncatedOctahedronSolid : PolyhedraTwinSolid
{
    internal TruncatedOctahedronSolid(double size, double tol) : base(size, new RhombicDodecahemioctahedron(size, tol)) { }
}
