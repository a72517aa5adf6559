/*
 * Assembles eight solids into one cell and emits them for a placement: two truncated cuboctahedra,
 * two chamfered cubes and four truncated tetrahedra. The cell's X period is √2 times its Y and Z
 * periods. The constructor sizes every part from cellSize, rotates the parts and then translates
 * them. The second cuboctahedron and the third and fourth tetrahedra get one extra shared shift of
 * half a period on each axis, forming a second set offset from the first. AcceptAll and
 * AcceptIntersecting emit all parts, and AcceptEnclosed tests each part by its centre.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;

internal class TruncatedCell : PatternBuilder
{
    private TruncatedCuboctahedron2 pentBoxBig;
    private TruncatedCuboctahedron2 pentBoxBig2;
    private ChamferedCubeBrep pentBoxSmall;
    private ChamferedCubeBrep pentBoxSmall2;
    private TruncatedTetrahedronBrep pentaTria;
    private TruncatedTetrahedronBrep pentaTria2;
    private TruncatedTetrahedronBrep pentaTria3;
    private TruncatedTetrahedronBrep pentaTria4;
    /// <summary>
    /// Eight colours in roughly even steps of one seventh from 0 to 1; AcceptAll uses c1 to c8 in
    /// the order the parts are listed there.
    /// </summary>
    private Color c1 = ZenviNia.valleBex.contourColour(0);
    private Color c2 = ZenviNia.valleBex.contourColour(0.14);
    private Color c3 = ZenviNia.valleBex.contourColour(0.28);
    private Color c4 = ZenviNia.valleBex.contourColour(0.43);
    private Color c5 = ZenviNia.valleBex.contourColour(0.57);
    private Color c6 = ZenviNia.valleBex.contourColour(0.71);
    private Color c7 = ZenviNia.valleBex.contourColour(0.86);
    private Color c8 = ZenviNia.valleBex.contourColour(1);
    internal TruncatedCell(double offset, double spacing) : base(offset, spacing)
    {
        Transform scale = Transform.Scale(Plane.WorldXY, 1, 1, 1);
        // s5 and sTria are the divisors of cellSize that size the chamfered cubes and the
        // truncated tetrahedra; both are built from TruncatedCuboctahedron2.OnePlusSqrt8.
        double s5 = TruncatedCuboctahedron2.OnePlusSqrt8 * ChamferedCubeBrep.ChamferFactor;
        double sTria = TruncatedCuboctahedron2.OnePlusSqrt8/3 * Math.Sqrt(2);
        pentBoxBig = new TruncatedCuboctahedron2(cellSize, spacing);
        pentaTria = new TruncatedTetrahedronBrep(cellSize/sTria, spacing);
        pentaTria2 = new TruncatedTetrahedronBrep(cellSize/sTria, spacing);
        pentBoxSmall = new ChamferedCubeBrep(cellSize/s5, spacing);
        pentBoxBig2 = new TruncatedCuboctahedron2(cellSize, spacing);
        pentaTria3 = new TruncatedTetrahedronBrep(cellSize/sTria, spacing);
        pentaTria4 = new TruncatedTetrahedronBrep(cellSize/sTria, spacing);
        pentBoxSmall2 = new ChamferedCubeBrep(cellSize/s5, spacing);

        Transform tX;

        // One 45° turn about X is shared by both cuboctahedra and both chamfered cubes. It is
        // applied before any translation because it turns about the world origin.
        tX = Transform.Rotation(Math.PI/4, Vector3d.XAxis, new Point3d());

        pentBoxBig.TransformGeometry(tX);
        pentBoxSmall.TransformGeometry(tX);
        pentBoxBig2.TransformGeometry(tX);
        pentBoxSmall2.TransformGeometry(tX);

        // All three periods come from cellSize·(1 + 1/s5); Y and Z divide it by √2 and X does not,
        // so cellSizeX = √2·cellSizeZ. If cellSize·(1 + 1/s5) is 14.14, X is 14.14 and Y and Z are
        // 10.
        cellSizeZ = cellSize*(1+1/s5)/Math.Sqrt(2);
        cellSizeY = cellSizeZ;
        cellSizeX = cellSize*(1+1/s5);
        // depth, cellSize / OnePlusSqrt8 · (1 + 3/√2), about 3.12 times that base size, sets the X
        // shift of tetrahedra 2 and 4 below.
        double depth = cellSize/TruncatedCuboctahedron2.OnePlusSqrt8*(1+3/Math.Sqrt(2));

        // The first chamfered cube moves half a period along Y and Z; the second moves half the X
        // period along X, the same distance as off below.
        Transform tS = Transform.Translation(0,cellSizeZ/2,cellSizeZ/2);
        pentBoxSmall.TransformGeometry(tS);
        Transform tS2 = Transform.Translation(cellSize*(1+1/s5)/2,0,0);
        pentBoxSmall2.TransformGeometry(tS2);

        // Tetrahedra 1 and 3 turn +45° about Z and 2 and 4 turn −45°, then all four turn 90° about
        // Y. The Z turn must come first because these rotations do not commute.
        tX = Transform.Rotation(Math.PI/4, Vector3d.ZAxis, new Point3d());

        pentaTria.TransformGeometry(tX);
        pentaTria3.TransformGeometry(tX);

        tX = Transform.Rotation(-Math.PI/4, Vector3d.ZAxis, new Point3d());

        pentaTria2.TransformGeometry(tX);
        pentaTria4.TransformGeometry(tX);

        tX = Transform.Rotation(Math.PI/2, Vector3d.YAxis, new Point3d());

        pentaTria2.TransformGeometry(tX);
        pentaTria4.TransformGeometry(tX);
        pentaTria.TransformGeometry(tX);
        pentaTria3.TransformGeometry(tX);

        // Tetrahedra 2 and 4 move by (depth/2, 0, cellSizeZ/2), and tetrahedra 1 and 3 move by
        // (off/2, myst, 0).
        tS = Transform.Translation(depth/2,0,cellSizeZ/2);
        pentaTria2.TransformGeometry(tS);
        pentaTria4.TransformGeometry(tS);

        // off equals cellSizeX/2 and myst equals cellSizeZ/2, which is also cellSizeY/2.
        double off = cellSize*(1/s5+1)/2;
        double myst = cellSizeZ/2;
        tS2 = Transform.Translation(off/2,myst,0);
        pentaTria.TransformGeometry(tS2);
        pentaTria3.TransformGeometry(tS2);

        // Applied last, this shift by (off, myst, myst) carries the second cuboctahedron and
        // tetrahedra 3 and 4 half a period on every axis, on top of their earlier placement.
        Transform tS3 = Transform.Translation(off, myst, myst);
        pentBoxBig2.TransformGeometry(tS3);
        pentaTria3.TransformGeometry(tS3);
        pentaTria4.TransformGeometry(tS3);

        BoundingBox BB = this.pentBoxBig.ResultBrep.GetBoundingBox(true);
        BB.Union(pentBoxBig2.ResultBrep.GetBoundingBox(true));
        BB.Union(pentBoxSmall.ResultBrep.GetBoundingBox(true));
        BB.Union(pentBoxSmall2.ResultBrep.GetBoundingBox(true));
        BB.Union(pentaTria.ResultBrep.GetBoundingBox(true));
        BB.Union(pentaTria2.ResultBrep.GetBoundingBox(true));
        BB.Union(pentaTria3.ResultBrep.GetBoundingBox(true));
        BB.Union(pentaTria4.ResultBrep.GetBoundingBox(true));

        this.envelope = BB.ToBrep();
    }

    override protected bool AcceptAll(Transform xf, Transform cs)
    {
        emitter(pentBoxBig, xf, c1, cs);

        emitter(pentaTria, xf, c2, cs);
        emitter(pentaTria2, xf, c3, cs);
        emitter(pentBoxSmall, xf, c4, cs);
        emitter(pentBoxBig2, xf, c5, cs);
        emitter(pentaTria3, xf, c6, cs);
        emitter(pentaTria4, xf, c7, cs);
        emitter(pentBoxSmall2, xf, c8, cs);
        // Returns true regardless of the emitter results.
        return(true);
    }

    override protected bool AcceptIntersecting(Transform xf, Transform cs)
    {
        Brep scratch = this.envelope.DuplicateBrep();
        scratch.Transform(cs);
        for (int k = 0; k < validBrepCount; k++)
        {
            Brep tempBox = validBreps[k];
            Curve[] crossC;
            Point3d[] crossP;
            // The first target whose surface the envelope crosses triggers emission of all eight
            // parts and a true result; with no crossing the method returns false.
            if(Rhino.Geometry.Intersect.Intersection.BrepBrep(tempBox, scratch, tolerance, out crossC, out crossP))
            {
                if (crossC.GetUpperBound(0) >= 0 || crossP.GetUpperBound(0)>=0)
                {
                    emitter(pentBoxBig, xf, c1, cs);
                    emitter(pentaTria, xf, c2, cs);
                    emitter(pentaTria2, xf, c3, cs);
                    emitter(pentBoxSmall, xf, c4, cs);
                    emitter(pentBoxBig2, xf, c5, cs);
                    emitter(pentaTria3, xf, c6, cs);
                    emitter(pentaTria4, xf, c7, cs);
                    emitter(pentBoxSmall2, xf, c8, cs);
                    return (true);
                }
            }
        }
        return(false);
    }

    override protected bool AcceptEnclosed(Transform xf, Transform cs)
    {
        Point3d p = pentBoxBig.CenterPoint;
        // count 0–7 picks the parts in the same order as AcceptAll. Each centre is a value copy
        // moved by xf alone, and each part is emitted only on its own test.
        for(int count=0;count<=7; count++)
        {
            if (count == 0)
                p = pentBoxBig.CenterPoint;
            else if (count == 1)
                p = pentaTria.CenterPoint;
            else if (count == 2)
                p = pentaTria2.CenterPoint;
            else if (count == 3)
                p = pentBoxSmall.CenterPoint;
            else if (count == 4)
                p = pentBoxBig2.CenterPoint;
            else if (count == 5)
                p = pentaTria3.CenterPoint;
            else if (count == 6)
                p = pentaTria4.CenterPoint;
            else if (count == 7)
                p = pentBoxSmall2.CenterPoint;
            p.Transform(xf);
            if(IsInsideAnyBrep(p))
            {
                if (count == 0)
                    emitter(pentBoxBig, xf, c1, cs);
                else if (count == 1)
                    emitter(pentaTria, xf, c2, cs);
                else if (count == 2)
                    emitter(pentaTria2, xf, c2, cs);
                else if (count == 3)
                    emitter(pentBoxSmall, xf, c3, cs);
                else if (count == 4)
                    emitter(pentBoxBig2, xf, c4, cs);
                else if (count == 5)
                    emitter(pentaTria3, xf, c5, cs);
                else if (count == 6)
                    emitter(pentaTria4, xf, c5, cs);
                else if (count == 7)
                    emitter(pentBoxSmall2, xf, c6, cs);
            }
        }
        return true;
    }
}
