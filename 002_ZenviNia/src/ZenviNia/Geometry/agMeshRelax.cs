/*
 * Smooths a mesh by repeatedly moving each vertex that is not fixed toward the weighted positions
 * of its neighbours. MeshRelaxParams holds the step settings. The MeshRelaxer constructor welds
 * the mesh and classifies every vertex as free, fixed, or bound to a curve or brep. It also builds
 * a two-way weighted neighbour list from the mesh's topology edges. Relax runs a first pass, then
 * preflightLoops passes at the full step cap, then passes that shrink the cap by limDecay until
 * moves fall below a quarter of tol or the cap drops to tol. After each move, curve- or brep-bound
 * vertices are projected back onto their geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino;
using ZenviNia;
using ZenviNia.Geometry;

namespace ZenviNia.Geometry
{
    public class MeshRelaxParams
    {
        /// <summary>
        /// This default is read from the active document when the object is built, so creating one
        /// needs an open document.
        /// </summary>
        internal double tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;//< convergence (model units) 
        internal double damping = 1;//< force scale (model units per unit force)                              
        /// <summary>
        /// At 0, or at any value below tol, Relax derives the cap from the mesh bounding box
        /// instead.
        /// </summary>
        internal double maxMove = 0;//< max distance a node can move in one step (model units)	
        internal double limDecay = 0.95;//< damping factor when maxMove is passed 0.05–0.99 (lower = faster convergence, higher = safer)                     
        internal int preflightLoops = 20;//< number of loops before checking for slow-moving points to decay limDecay	
        internal bool restrainEdge = true;//< freeze edge vertices
        // The names MeshRelaxer reads the same settings by.
        internal double mTol => tol;
        internal double mDamping => damping;
        internal double mMaxMove => maxMove;
        internal double mLimitationDecay => limDecay;
        internal int mPreflightLoops => preflightLoops;
        internal bool mRestrainEdge => restrainEdge;
        public MeshRelaxParams() { }
        public MeshRelaxParams(double tol, double damping, double maxMove, double limDecay, int preflightLoops, bool restrainEdge)
        {
            this.tol = tol;
            this.damping = damping;
            this.maxMove = maxMove;
            // Only this constructor clamps limDecay; for example 1.2 becomes 0.99 and 0 becomes
            // 0.05. The default and direct field writes are not clamped.
            this.limDecay = Math.Max(0.05, Math.Min(0.99, limDecay));
            this.preflightLoops = preflightLoops;
            this.restrainEdge = restrainEdge;
        }
    }//relaxpara
}

internal class MeshRelaxer
{
    /// <summary>
    /// A vertex starts as FREE. Setting it free or restrained leaves any stored curve or brep in
    /// place, but relax reads that geometry only in the CURVE and BREP states.
    /// </summary>
    internal class VertexRestraint
    {
        internal Curve RestraintCurve = null;
        internal Brep RestraintBrep = null;
        internal enum RESTRAINT { FREE, RESTRAINED, CURVE, BREP };
        RESTRAINT state = RESTRAINT.FREE;
        internal RESTRAINT Restraint { get { return state; } }
        internal VertexRestraint() { }
        internal void SetFree() { state = RESTRAINT.FREE; }
        internal void SetRestrained() { state = RESTRAINT.RESTRAINED; }
        internal void SetCurveRestraint(Curve curve) { state = RESTRAINT.CURVE; RestraintCurve = curve; }
        internal void SetBrepRestraint(Brep brep) { state = RESTRAINT.BREP; RestraintBrep = brep; }
        public override string ToString()
        {
            return state.ToString();
        }
    }//vrt
    /// <summary>
    /// A link points one way from Source to Target; Weight scales how strongly Target pulls Source
    /// during relax.
    /// </summary>
    internal class WeightedLink
    {
        internal int Source, Target;
        internal double Weight = 1;
        internal WeightedLink(int source, int target, double weight) { Source = source; Target = target; Weight = weight; }
    }//edg

    internal class VertexLinks
    {
        internal List<WeightedLink>[] Adjacency;
        internal VertexLinks(int count)
        {
            Adjacency = new List<WeightedLink>[count];
            for (int j = 0; j < count; j++) Adjacency[j] = new List<WeightedLink>();
        }
        /// <summary>
        /// Stores the link in both directions so each end is pulled by the other. Calling it twice
        /// for the same pair doubles that pull. It always returns true.
        /// </summary>
        internal bool AddLink(int source, int target, double weight)
        {
            var d = new WeightedLink(source, target, weight);
            Adjacency[source].Add(d);
            d = new WeightedLink(target, source, weight);
            Adjacency[target].Add(d);
            return true;
        }
    }//lay
    internal VertexLinks Links;
    internal VertexRestraint[] VertexNodes;
    internal Mesh Mesh;
    internal int VertexCount;
    /// <summary>
    /// Every list argument is read through Count, so all of them must be non-null; only mrp may be
    /// null. Each vertex takes the first match in this order: points, curves, breps, then the start
    /// points of bcv.
    /// </summary>
    internal MeshRelaxer(Mesh mesh, List<Point3d> ptc, List<Curve> cvc, List<Brep> sfc, double tol, List<double> df, List<Curve> sac, List<Curve> bcv, MeshRelaxParams mrp)
    {
        // Vertices are welded at 2.1 times tol, for example 0.021 for a tol of 0.01.
        Mesh = MeshUtilities.WeldVertices(mesh, 2.1 * tol);
        VertexCount = Mesh.Vertices.Count;
        Links = new VertexLinks(VertexCount);
        VertexNodes = new VertexRestraint[VertexCount];

        double t = 0, t2 = 0; Point3d cp = new Point3d(); ComponentIndex c1 = new ComponentIndex(); Vector3d vn = new Vector3d();
        for (int j = 0; j < VertexCount; j++)
        {
            VertexRestraint wn = new VertexRestraint();

            VertexNodes[j] = wn;
            var fr = true;
            var v = new Point3d(Mesh.Vertices[j]);
            for (int f1 = 0; f1 < ptc.Count; f1++)
            {
                var pt2 = ptc[f1];
                if (v.DistanceTo(pt2) < tol) { wn.SetRestrained(); fr = false; break; }
            }
            if (fr)
            {
                for (int c = 0; c < cvc.Count; c++)
                {
                    var c2 = cvc[c];
                    if (c2.ClosestPoint(v, out t, tol)) { wn.SetCurveRestraint(c2); fr = false; break; }
                }
                if (fr)
                {
                    for (int c = 0; c < sfc.Count; c++)
                    {
                        var c2 = sfc[c];
                        if (c2.ClosestPoint(v, out cp, out c1, out t2, out t, tol, out vn)) { wn.SetBrepRestraint(c2); fr = false; break; }
                    }
                    if (fr)
                    {
                        // A vertex within tol of a bcv curve's start is moved to that curve's end
                        // and fixed there. The break only leaves this loop.
                        if (bcv.Count > 0)
                        {
                            for (int c = 0; c < bcv.Count; c++)
                            {
                                var c1c = bcv[c];
                                if (v.DistanceTo(c1c.PointAtStart) < tol)
                                {
                                    Mesh.Vertices.SetVertex(j, c1c.PointAtEnd); wn.SetRestrained(); break;
                                }
                            }
                        }
                    }
                }
            }
        }//nodc
        for (int k = 0; k < Mesh.TopologyEdges.Count; k++)
        {
            var faces = Mesh.TopologyEdges.GetConnectedFaces(k);
            var df2 = 1.0;
            // When edges are restrained, or when no parameters are given, an open edge fixes both
            // of its ends and adds no link. Every other edge becomes a link.
            if (faces.Length == 1 && (mrp == null || mrp.restrainEdge))
            {
                var nc = Mesh.TopologyEdges.GetTopologyVertices(k);
                var tv = Mesh.TopologyVertices.MeshVertexIndices(nc.I)[0];
                VertexNodes[tv].SetRestrained();
                tv = Mesh.TopologyVertices.MeshVertexIndices(nc.J)[0];
                VertexNodes[tv].SetRestrained();
            }
            else
            {
                var nc = Mesh.TopologyEdges.GetTopologyVertices(k);
                var tv = Mesh.TopologyVertices.MeshVertexIndices(nc.I)[0];
                var tv2 = Mesh.TopologyVertices.MeshVertexIndices(nc.J)[0];
                var p1 = new Point3d(Mesh.Vertices[tv]);
                // The link weight comes from the last sac curve that lies within tol of both edge
                // ends, and otherwise stays 1. The index is clamped to the last df entry, so with
                // df {2, 5} a match on sac[3] uses 5. An empty df fails on any match.
                for (int j2 = 0; j2 < sac.Count; j2++)
                {
                    var c2 = sac[j2];
                    if (c2.ClosestPoint(p1, out t, tol))
                    {
                        var cb = new Point3d(Mesh.Vertices[tv2]);
                        if (c2.ClosestPoint(cb, out t, tol)) df2 = df[Math.Min(j2, df.Count - 1)];
                    }
                }
                if (tv > VertexCount || tv2 > VertexCount) valleBex.printMessage("error  bad vertex");
                Links.AddLink(tv, tv2, df2);
            }
        }//edg
    }
    internal Mesh Relax(MeshRelaxParams mrp, bool livePreview)
    {
        if (mrp == null) mrp = new MeshRelaxParams();
        var push = mrp.maxMove;
        // For example, a bounding-box diagonal of 50 gives a cap of 1.
        if (push < mrp.tol)//no maxmove given use 2% of geometry bbox diag
        {
            BoundingBox bbox = Mesh.GetBoundingBox(false);
            push = bbox.Max.DistanceTo(bbox.Min) * 0.02;
        }
        relax(mrp.damping, push, out double maxhit, out double jb);
        var thr = mrp.tol / 4;
        var mb = new MeshConduit(Mesh);
        if (livePreview) mb.Enabled = true;
        // Preflight passes run at the full cap and never check for convergence.
        for (int i = 0; i < mrp.preflightLoops; i++)
        {
            relax(mrp.damping, push, out maxhit, out jb);
            if (livePreview) Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
        }
        // Each pass shrinks the cap by limDecay. With a cap of 1, tol 0.01 and limDecay 0.95, this
        // stops after at most 90 passes, since 0.95^90 is below 0.01. It ends sooner once maxhit
        // drops under tol / 4.
        while (push > mrp.tol)
        {
            relax(mrp.damping, push, out maxhit, out jb);
            if (maxhit < thr) break;
            if (livePreview) Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
            push *= mrp.limDecay;
        }
        mb.Enabled = false;
        return Mesh;
    }

    /// <summary>
    /// Positions are copied into pts1 first, so every vertex moves using its neighbours' positions
    /// from the start of the pass, whatever the vertex order. The move is har times the weighted
    /// sum of vectors to each neighbour, capped in length at maxMove.
    /// </summary>
    void relax(double har, double maxMove, out double maxhit, out double difference)
    {
        maxhit = 0;
        difference = 0;
        int fv = Mesh.Vertices.Count;
        List<Point3d> pts1 = new List<Point3d>(fv);
        for (int j = 0; j < fv; j++) pts1.Add(new Point3d(Mesh.Vertices[j]));
        double cu = 0, cn = 0; Point3d cr = new Point3d();
        ComponentIndex c1 = new ComponentIndex();
        Vector3d vu = new Vector3d();
        List<Vector3d> vl = new List<Vector3d>(fv);
        for (int j = 0; j < fv; j++)
        {
            var v = pts1[j];
            var v2 = VertexNodes[j];
            if (v2.Restraint != VertexRestraint.RESTRAINT.RESTRAINED)
            {
                var t = Links.Adjacency[j].Count;
                var vc = new Vector3d();
                for (int j1 = 0; j1 < t; j1++)
                {
                    var we = Links.Adjacency[j][j1];
                    var pr = pts1[we.Target];
                    var vs = new Vector3d(pr.X - v.X, pr.Y - v.Y, pr.Z - v.Z) * we.Weight; vc = vc + vs;
                }
                vc *= har;
                // jb is measured before the cap, so maxhit and difference report the full uncapped
                // pull. For example, with har 0.5 and two neighbours at offsets (1,0,0) and
                // (0,1,0), jb is 0.707 even when a cap of 0.2 shortens the actual move.
                var jb = vc.Length;
                if (jb > maxMove) vc *= maxMove / jb;
                vl.Add(vc);
                var pt2 = new Point3d(v.X + vc.X, v.Y + vc.Y, v.Z + vc.Z);
                if (v2.Restraint != VertexRestraint.RESTRAINT.FREE)
                {
                    // The else branch handles BREP, the only state left. If the brep projection
                    // fails, the unprojected point is kept.
                    if (v2.Restraint == VertexRestraint.RESTRAINT.CURVE)
                    {
                        v2.RestraintCurve.ClosestPoint(pt2, out cu);
                        pt2 = v2.RestraintCurve.PointAt(cu);
                    }
                    else
                    {
                        if (v2.RestraintBrep.ClosestPoint(pt2, out cr, out c1, out cn, out cu, 0.0, out vu)) pt2 = cr;
                    }
                }
                Mesh.Vertices.SetVertex(j, pt2);
                if (jb > maxhit) maxhit = jb;
                difference = difference + jb;
            }
            else vl.Add(new Vector3d());
        }//j
        vl.Clear();
    }//relax
}//cls
