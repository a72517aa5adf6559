/*
 * Pairs a cuboctahedron of edge offset with an octahedron of edge offset/√2, then tilts and moves
 * the octahedron to the half-offset point on all three axes, and emits both for a placement. The
 * envelope is their combined bounding box. AcceptAll emits both, AcceptIntersecting emits both
 * when the moved envelope crosses a target surface, and AcceptEnclosed decides for each part by
 * its centre.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;

internal class TwoPartCell : PatternBuilder
{
    private Cuboctahedron2 pentaPyr;
    private Octahedron tetPyr;
    private Color c1 = ZenviNia.valleBex.contourColour(0);
    private Color c2 = ZenviNia.valleBex.contourColour(1);
    internal TwoPartCell(double offset, double spacing) : base(offset, spacing)
    {

        pentaPyr = new Cuboctahedron2(offset, spacing);
        // For offset 2 the octahedron edge is about 1.414 and the shift below is 1.
        double edgeSecondary = offset/Math.Sqrt(2);
        tetPyr = new Octahedron(edgeSecondary,spacing);

        // E1 = atan(√2) ≈ 54.74°. A turn by E1 about X, then 45° about Z, carries the direction
        // (0, 0, 1) to (1, −1, 1)/√3, a cube body diagonal. This holds only in that order, and
        // both turns are about the origin, so they must come before the move.
        double E1 = Math.Atan(Math.Sqrt(2));
        Transform rT = Transform.Rotation(E1, Vector3d.XAxis, new Point3d());
        Transform mT;

        double shift = offset/2;

        mT = Transform.Translation(shift, shift, shift);

        tetPyr.TransformGeometry(rT);
        tetPyr.TransformGeometry(Transform.Rotation(Math.PI/4, Vector3d.ZAxis,Point3d.Origin));
        tetPyr.TransformGeometry(mT);

        BoundingBox BB = this.pentaPyr.ResultBrep.GetBoundingBox(true);
        BB.Union(tetPyr.ResultBrep.GetBoundingBox(true));

        this.envelope = BB.ToBrep();

    }

    override protected bool AcceptAll(Transform xf, Transform cs)
    {
        emitter(pentaPyr, xf, c1, cs);

        return(emitter(tetPyr, xf, c2, cs));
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
            if(Rhino.Geometry.Intersect.Intersection.BrepBrep(tempBox, scratch, tolerance, out crossC, out crossP))
            {
                if (crossC.GetUpperBound(0) >= 0 || crossP.GetUpperBound(0)>=0)
                {
                    emitter(pentaPyr, xf, c1, cs);
                    // The result is that of the octahedron's emitter call.
                    return (emitter(tetPyr, xf, c2, cs));
                }
            }
        }
        return(false);
    }

    override protected bool AcceptEnclosed(Transform xf, Transform cs)
    {
        // p is a value copy moved by xf alone; count 0 tests the cuboctahedron and count 1 the
        // octahedron, each emitted on its own.
        Point3d p = pentaPyr.CenterPoint;
        for(int count=0;count <= 1; count++)
        {
            if(count==0)
                p = pentaPyr.CenterPoint;
            else
                p = tetPyr.CenterPoint;
            p.Transform(xf);
            if(IsInsideAnyBrep(p))
            {
                if(count==0)
                    emitter(pentaPyr, xf, c1, cs);
                else
                    emitter(tetPyr, xf, c2, cs);
            }
        }
        return true;
    }
}
