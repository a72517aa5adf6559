/*
 * Repeats the octahedron pack layout with RegularOctahedronWireDiag cells in place of
 * RegularOctahedron cells, keeping the inherited pack methods. The base constructor runs first and
 * builds its own cells and box; this constructor then replaces all four cells, redoes the same
 * placement and step values, and rebuilds mUnitBoundingBox from the new cells, so the fields hold
 * the WireDiag geometry once construction ends.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using RAP = Rhino.Geometry;

namespace ZenviNia.Tools.PolyHedron.PolyPacking
{
    internal class RegularOctohedronWireDiagPack : RegularOctohedronPack
    {
        internal RegularOctohedronWireDiagPack(double size, double tol) : base(size, tol)
        {
            mPoly = new RegularOctahedronWireDiag(mSize, tol);
            mRO1 = new RegularOctahedronWireDiag(mSize, tol);
            mRO2 = new RegularOctahedronWireDiag(mSize, tol);
            mRO3 = new RegularOctahedronWireDiag(mSize, tol);
            // Translation values.
            double half = size * 0.5;
            double thqrt = size * Math.Sqrt(3) * 0.5;
            double sfth = size * Math.Sqrt(2d / 3d) * 0.5;
            dX = half * 2d;
            dY = thqrt * 2d;
            dZ = sfth * 2d * 2d;
            // Translation copies.
            Transform ggUnitMove = RAP::Transform.Translation(-half, thqrt, 0);
            mRO1.Transform(ggUnitMove);
            Transform ggUnitMove2 = RAP::Transform.Mirror(
                                        new RAP::Plane(new Rhino.Geometry.Point3d(0, 0, sfth), Rhino.Geometry.Vector3d.ZAxis));
            mRO2.Transform(ggUnitMove2);
            mRO3.Transform(ggUnitMove * ggUnitMove2);
            /* Rebase the pack at the bottom corner for tiling cells.*/
            RAP::BoundingBox bBox = mPoly.mPoly.GetBoundingBox(accurate: true);
            bBox.Union(mRO1.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mRO2.mPoly.GetBoundingBox(accurate: true));
            bBox.Union(mRO3.mPoly.GetBoundingBox(accurate: true));
            // Rebuilt from the new cells so the box tested in unitPackIntersect matches their
            // geometry.
            mUnitBoundingBox = bBox.ToBrep();
        }
    }
}
