/*
 * Declares two enumerations, one naming single polyhedron shapes and one naming polyhedral
 * arrangements.
 */
using Rhino.Geometry;
using System.Windows.Forms;
using Rhino;
namespace ZenviNia
{
    namespace Tools
    {
        namespace PolyHedron
        {
            /// <summary>
            /// Explicit values give each member a distinct number from 0 to 13: Tetrahedron = 4
            /// restarts counting, so Tetrakaidecahedron through TruncatedCuboctahedron take 5 to 9,
            /// filling the gap below RegularOctohedron = 10.
            /// </summary>
            public enum PolyHedronTYPE { Cube, Cuboctahedron, DiPyramid, Dodecahedron, RegularOctohedron= 10, Tetrahedron = 4, Tetrakaidecahedron, TruncatedCube, TruncatedTetrahedron, TruncatedOctahedron, TruncatedCuboctahedron, BiSymmetricHendecahedron = 11, SphenoidHendecahedron, RhombicDodecahemioctahedron }
            /// <summary>
            /// Members number 0 to 14 in declaration order, with All last at 14, so reordering
            /// changes their integer values.
            /// </summary>
            public enum Polys { WeairePhelan, BitruncatedCubic, CantitruncatedCubic, CantitruncatedAltCubic, TruncatedAlternatedCubic, RegularOctahedron, RegularOctahedronWireDiag,BiSymmetricHendecahedron,SphenoidHendecahedron,RhombicDodecahemioctahedronA,RhombicDodecahemioctahedronB,CuboctahedronOctahedron, RegularTetrahedron, Original, All }
        } // end of namespace PolyHedron
  } // end of namespace Tools
} // end of namespace ZenviNia
