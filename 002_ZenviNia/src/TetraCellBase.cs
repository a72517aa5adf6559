/*
 * Lays out four copies of one solid with one colour each and emits them for a placement: the
 * template, a copy shifted in the XY plane, a copy mirrored across a horizontal plane, and a copy
 * both mirrored and shifted. Subclasses such as TetraCell replace the four parts after this
 * constructor runs. AcceptIntersecting tests the envelope, the union of the four bounding boxes,
 * against targets, while AcceptEnclosed tests each part's centre.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;

internal class TetraCellBase : PatternBuilder
{
    /// <summary>
    /// Typed as Octahedron and protected so that a subclass can assign a derived solid.
    /// </summary>
    protected Octahedron ShiftedPart;
    protected Octahedron MirroredPart;
    protected Octahedron ShiftedMirroredPart;
    protected Color BaseColour = ZenviNia.valleBex.contourColour(0);
    /// <summary>
    /// The colours are spaced at 0, 1/3, 2/3 and 1 and go, in that order, to the template, shifted,
    /// mirrored and shifted-mirrored parts.
    /// </summary>
    protected Color ColourOneThird = ZenviNia.valleBex.contourColour(0.333333333333333333);
    protected Color ColourTwoThirds = ZenviNia.valleBex.contourColour(0.66666666666666666);
    protected Color c4 = ZenviNia.valleBex.contourColour(1);
    internal TetraCellBase(double offset, double spacing) : base(offset, spacing)
    {
        template = new Octahedron(cellSize, spacing);
        ShiftedPart= new Octahedron(cellSize, spacing);
        MirroredPart = new Octahedron(cellSize, spacing);
        ShiftedMirroredPart = new Octahedron(cellSize, spacing);

        // half2 is half of offset, height is the height of an equilateral triangle of edge offset,
        // and halfDist is half the height of a regular tetrahedron, offset·√(2/3)/2. For offset 2
        // these are 1, about 1.732 and about 0.816, so the cell sizes are 2, about 3.464 and about
        // 3.266.
        double half2 = offset/2;
        double height = offset*Math.Sqrt(3)/2;
        double halfDist = offset*Math.Sqrt(2.0/3.0)/2;
        cellSizeX = half2*2;
        cellSizeY = height*2;
        cellSizeZ = halfDist*4;

        Transform m;
        // The shift by (-half2, height, 0) steps to the next row of a triangular lattice of edge
        // offset.
        m = Transform.Translation(-half2,height,0);
        ShiftedPart.TransformGeometry(m);
        // The mirror plane lies at z = halfDist, so z maps to 2·halfDist − z, and a point at z = 0
        // lands at half of cellSizeZ.
        Transform mirror = Transform.Mirror(new Plane(new Point3d(0,0,halfDist),Vector3d.ZAxis));
        MirroredPart.TransformGeometry(mirror);
        // m*mirror applies the mirror first and then the shift, so the fourth part sits above the
        // shifted one.
        ShiftedMirroredPart.TransformGeometry(m*mirror);

        BoundingBox BB = this.template.ResultBrep.GetBoundingBox(true);
        BB.Union(ShiftedPart.ResultBrep.GetBoundingBox(true));
        BB.Union(MirroredPart.ResultBrep.GetBoundingBox(true));
        BB.Union(ShiftedMirroredPart.ResultBrep.GetBoundingBox(true));

        this.envelope = BB.ToBrep();
    }

    override protected bool AcceptAll(Transform xf, Transform cs)
    {
        if (template==null)
            return(false);
        emitter(template, xf, BaseColour, cs);

        emitter(ShiftedPart, xf, ColourOneThird, cs);
        emitter(MirroredPart, xf, ColourTwoThirds, cs);

        return(emitter(ShiftedMirroredPart, xf, c4, cs));
    }

    override protected bool AcceptIntersecting(Transform xf, Transform cs)
    {
        if (template==null)
            return(false);
        // The envelope is duplicated so that the stored copy stays untransformed for later
        // placements.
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
                    emitter(template, xf, BaseColour, cs);
                    emitter(ShiftedPart, xf, ColourOneThird, cs);
                    emitter(MirroredPart, xf, ColourTwoThirds, cs);
                    return (emitter(ShiftedMirroredPart, xf, c4, cs));
                }
            }
        }
        return(false);
    }

    /// <summary>
    /// Emits each of the four parts whose centre lies inside any of the target shapes.
    /// </summary>
    override protected bool AcceptEnclosed(Transform xf, Transform cs)
    {
        Point3d p = template.CenterPoint;
        // count 0–3 picks the template, shifted, mirrored and shifted-mirrored part; each centre
        // is a value copy moved by xf alone and decides only its own part.
        for(int count=0;count<=3; count++)
        {
            if(count==0)
                p = template.CenterPoint;
            else if(count==1)
                p = ShiftedPart.CenterPoint;
            else if(count==2)
                p = MirroredPart.CenterPoint;
            else if(count==3)
                p = ShiftedMirroredPart.CenterPoint;
            p.Transform(xf);
            if(IsInsideAnyBrep(p))
            {
                if(count==0)
                    emitter(template, xf, BaseColour, cs);
                else if(count==1)
                    emitter(ShiftedPart, xf, ColourOneThird, cs);
                else if(count==2)
                    emitter(MirroredPart, xf, ColourTwoThirds, cs);
                else
                    emitter(ShiftedMirroredPart, xf, c4, cs);
            }
        }
        return true;
    }
}
