/*
 * Builds a two-part cell from two rhombic solids of size cellSize, the template and a copy moved
 * by half of offset along all three axes, and emits them for a placement. The envelope is their
 * combined bounding box. AcceptAll emits both, AcceptIntersecting emits both when the moved
 * envelope crosses a target's surface, and AcceptEnclosed decides for each part by its centre.
 */
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;

internal class OffsetCell : PatternBuilder
{
    private RhombicShapeBrep oct2;
    /// <summary>
    /// c2 (input 0) colours the template and c1 (input 1) colours the moved copy.
    /// </summary>
    private Color c2 = ZenviNia.valleBex.contourColour(0);
    private Color c1 = ZenviNia.valleBex.contourColour(1);
    internal OffsetCell(double offset, double spacing) : base (offset, spacing)
    {

        template = new RhombicShapeBrep(cellSize, spacing);

        oct2 = new RhombicShapeBrep(cellSize, spacing);
        Transform mT;
        // The shift uses the constructor argument offset, not cellSize; with offset 4 the copy
        // moves by (2, 2, 2).
        mT = Transform.Translation(offset/2,offset/2,offset/2);

        oct2.TransformGeometry(mT);

        BoundingBox BB = this.template.ResultBrep.GetBoundingBox(true);
        BB.Union(oct2.ResultBrep.GetBoundingBox(true));

        this.envelope = BB.ToBrep();
    }

    override protected bool AcceptAll(Transform xf, Transform cs)
    {
        if (template==null)
            return(false);
        emitter(template, xf, c2, cs);

        return(emitter(oct2, xf, c1, cs));
    }

    override protected bool AcceptIntersecting(Transform xf, Transform cs)
    {
        if (template==null)
            return(false);
        Brep scratch = this.envelope.DuplicateBrep();
        scratch.Transform(cs);
        // Stops at the first target whose surface the envelope crosses, emits both parts and
        // returns the second emitter result. It returns false when no target is crossed or
        // validBrepCount is zero.
        for (int k = 0; k < validBrepCount; k++)
        {
            Brep tempBox = validBreps[k];
            Curve[] crossC;
            Point3d[] crossP;
            if(Rhino.Geometry.Intersect.Intersection.BrepBrep(tempBox, scratch, tolerance, out crossC, out crossP))
            {
                if (crossC.GetUpperBound(0) >= 0 || crossP.GetUpperBound(0)>=0)
                {
                    emitter(template, xf, c2, cs);
                    return (emitter(oct2, xf, c1, cs));
                }
            }
        }
        return(false);
    }

    /// <summary>
    /// Emits each of the two parts whose centre lies inside any of the target shapes. The method
    /// returns false.
    /// </summary>
    override protected bool AcceptEnclosed(Transform xf, Transform cs)
    {
        Point3d p = template.CenterPoint;
        for(int count=0;count<=1; count++)
        {
            if(count==0)
                p = template.CenterPoint;
            else
                p = oct2.CenterPoint;
            // p is a value copy moved by xf alone, so the parts' own centres stay unchanged.
            p.Transform(xf);
            if(IsInsideAnyBrep(p))
            {
                if(count==0)
                    emitter(template, xf, c2, cs);
                else
                    emitter(oct2, xf, c1, cs);
            }
        }
        return false;
    }
}
