/*
 * Builds one repeating cell from five solids (a large truncated cuboctahedron, three small cubes
 * and one rhombic solid) and emits them for each placement. The constructor places the parts once
 * and stores the union of their bounding boxes as the envelope. The three Accept methods then
 * reuse those fixed parts for every pair of placement transforms xf and cs. AcceptAll emits every
 * part, AcceptIntersecting emits every part only when the moved envelope crosses a target's
 * surface, and AcceptEnclosed tests each part's centre on its own.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;

internal class CrossCell : PatternBuilder
{
    private CubeBrep pentBoxSmall;
    private CubeBrep pentBoxSmall2;
    private CubeBrep pentBoxSmall3;
    private TruncatedCuboctahedron2 box5;
    private RhombicShapeBrep oct;
    /// <summary>
    /// c1 goes to the large solid, c2 is shared by the three small cubes, and c3 goes to the
    /// rhombic solid.
    /// </summary>
    private Color c1 = ZenviNia.valleBex.contourColour(0);
    private Color c2 = ZenviNia.valleBex.contourColour(0.5);
    private Color c3 = ZenviNia.valleBex.contourColour(1);
    internal CrossCell(double side, double spacing) : base(side, spacing)
    {
        box5 = new TruncatedCuboctahedron2(cellSize, spacing);
        // Each small cube is cellSize divided by TruncatedCuboctahedron2.OnePlusSqrt8, the same
        // base size the rhombic solid is scaled from below.
        pentBoxSmall = new CubeBrep(cellSize/TruncatedCuboctahedron2.OnePlusSqrt8, spacing);
        Transform r = Transform.Rotation(Math.PI/4, Vector3d.XAxis, new Point3d());
        Transform m = Transform.Translation(0,cellSize/2,cellSize/2);
        // Rotation comes before translation because the 45° turn is about the world origin;
        // applied after the move, it would swing the cube away from its place. The cube turns
        // about X and then moves half a cell along the two other axes, Y and Z.
        pentBoxSmall.TransformGeometry(r);
        pentBoxSmall.TransformGeometry(m);
        pentBoxSmall2 = new CubeBrep(cellSize/TruncatedCuboctahedron2.OnePlusSqrt8, spacing);
        // The second and third cubes repeat this for Y and Z, giving one cube per axis.
        r = Transform.Rotation(Math.PI/4, Vector3d.YAxis, new Point3d());
        pentBoxSmall2.TransformGeometry(r);
        m = Transform.Translation(cellSize/2,0,cellSize/2);
        pentBoxSmall2.TransformGeometry(m);

        pentBoxSmall3 = new CubeBrep(cellSize/TruncatedCuboctahedron2.OnePlusSqrt8, spacing);
        r = Transform.Rotation(Math.PI/4, Vector3d.ZAxis, new Point3d());
        pentBoxSmall3.TransformGeometry(r);
        m=Transform.Translation(cellSize/2,cellSize/2,0);
        pentBoxSmall3.TransformGeometry(m);

        // The rhombic solid is the small-cube size times 2√2 (about 2.83 times) and is moved by
        // half a cell on all three axes.
        oct = new RhombicShapeBrep(cellSize/TruncatedCuboctahedron2.OnePlusSqrt8*2*Math.Sqrt(2), spacing);
        m = Transform.Translation(cellSize/2,cellSize/2,cellSize/2);
        oct.TransformGeometry(m);

        // Bounding boxes are taken with accurate=true; AcceptIntersecting tests this box, not the
        // parts, against the targets.
        BoundingBox BB = this.pentBoxSmall.ResultBrep.GetBoundingBox(true);
        BB.Union(pentBoxSmall2.ResultBrep.GetBoundingBox(true));
        BB.Union(pentBoxSmall3.ResultBrep.GetBoundingBox(true));
        BB.Union(box5.ResultBrep.GetBoundingBox(true));
        BB.Union(oct.ResultBrep.GetBoundingBox(true));

        this.envelope = BB.ToBrep();
    }

    override protected bool AcceptAll(Transform xf, Transform cs)
    {
        emitter(box5, xf, c1, cs);

        emitter(pentBoxSmall, xf, c2, cs);
        emitter(pentBoxSmall2, xf, c2, cs);
        emitter(pentBoxSmall3, xf, c2, cs);
        return(emitter(oct, xf, c3, cs));
    }

    override protected bool AcceptIntersecting(Transform xf, Transform cs)
    {
        // The stored envelope is duplicated so that moving it by cs leaves the original unchanged
        // for the next placement.
        Brep scratch = this.envelope.DuplicateBrep();
        scratch.Transform(cs);
        for (int k = 0; k < validBrepCount; k++)
        {
            Brep tempBox = validBreps[k];
            Curve[] crossC;
            Point3d[] crossP;
            // BrepBrep returning true only means the computation ran, so the arrays are checked
            // for real crossings; GetUpperBound(0) >= 0 means an array holds at least one item. An
            // envelope lying wholly inside or outside a target crosses no surface and is not
            // accepted here.
            if(Rhino.Geometry.Intersect.Intersection.BrepBrep(tempBox, scratch, tolerance, out crossC, out crossP))
            {
                if (crossC.GetUpperBound(0) >= 0 || crossP.GetUpperBound(0)>=0)
                {
                    emitter(box5, xf, c1, cs);
                    emitter(pentBoxSmall, xf, c2, cs);
                    emitter(pentBoxSmall2, xf, c2, cs);
                    emitter(pentBoxSmall3, xf, c2, cs);
                    // The first crossing target decides: all parts are emitted once, and the
                    // result of the last emitter call is returned.
                    return (emitter(oct, xf, c3, cs));
                }
            }
        }
        return(false);
    }

    override protected bool AcceptEnclosed(Transform xf, Transform cs)
    {
        // Point3d is a value type, so transforming p moves only this copy and not the parts'
        // centres. count picks a part (0 large solid, 1–3 cubes, 4 rhombic solid), its centre is
        // moved by xf alone, and that part is emitted alone, so any subset of the five can be
        // emitted.
        Point3d p = box5.CenterPoint;
        for(int count=0;count<=4; count++)
        {
            if(count==0)
                p = box5.CenterPoint;
            else if(count==1)
                p = pentBoxSmall.CenterPoint;
            else if(count==2)
                p = pentBoxSmall2.CenterPoint;
            else if(count==3)
                p = pentBoxSmall3.CenterPoint;
            else if(count==4)
                p = oct.CenterPoint;
            p.Transform(xf);
            if(IsInsideAnyBrep(p))
            {
                if(count==0)
                    emitter(box5, xf, c1, cs);
                else if(count==1)
                    emitter(pentBoxSmall, xf, c2, cs);
                else if(count==2)
                    emitter(pentBoxSmall2, xf, c2, cs);
                else if(count==3)
                    emitter(pentBoxSmall3, xf, c2, cs);
                else if(count==4)
                    emitter(oct, xf, c3, cs);
            }
        }
        // Returns true whether or not any part was emitted.
        return true;
    }
}
