/*
 * Defines a fixed set of twelve named shape choices as an enum, with no behavior of its own.
 */
using Rhino.Collections;
using Rhino.Runtime;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace ZenviNia.Tools.PolyHedron
{
	/// <summary>
	/// Members take implicit integer values 0 through 11 in declaration order, so reordering or
	/// inserting members changes any value stored or cast as a number.
	/// </summary>
	public enum Polys
	{
		WeairePhelan,
		BitruncatedCubic,
		CantitruncatedCubic,
		CantitruncatedAltCubic,
		TruncatedAlternatedCubic,
		RegularOctahedron,
		RegularOctahedronWireDiag,
		BiSymmetricHendecahedron,
		SphenoidHendecahedron,
		RhombicDodecahemioctahedronA,
		RhombicDodecahemioctahedronB,
		/// <summary>
		/// This is the last member, at value 11; appending new members after it leaves the existing
		/// values unchanged.
		/// </summary>
		CuboctahedronOctahedron
	}
}
