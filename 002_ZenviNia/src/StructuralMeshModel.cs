/*
 * Builds a shell finite-element model from a Rhino mesh and relaxes it. The constructor prepares
 * the mesh, makes one node per vertex, and makes one triangle element per face. It fixes any node
 * lying within tolerance of a given point, curve or brep, and pins the end vertices of open edges.
 * Relax passes the nodes and elements to ShellSolver, with ApplyNodes wrapped in a LoadSet, then
 * copies the solved coordinates back into the mesh and returns it. The constructor must run first
 * because it fills Nodes, Elements and Mesh.
 */
using System.Collections.Generic;

using ZenviNia.Structure;
using Rhino.Geometry;

internal class StructuralMeshModel
{
    internal StructureArray<StructNode> Nodes;
    internal List<ShellSolver.TriangleElement> Elements;
    internal Mesh Mesh;

    /// <summary>
    /// Values the constructor stores unchanged and Relax passes straight to the ShellSolver
    /// constructor.
    /// </summary>
    internal double Stiffness, Density, Thickness, Weight;
    internal bool ShowProgress = false, HasRestraints = false;
    internal StructuralMeshModel(Mesh mesh, double stiffness, double density, double thickness, double weight, List<Point3d> points, List<Curve> curves, List<Brep> breps, double tolerance, bool showProgress)
    {
        ShowProgress = showProgress;
        Stiffness = stiffness; Density = density; Thickness = thickness; Weight = weight;
        Mesh = MeshUtilities.TriangulateQuads(mesh, false);
        Mesh = MeshUtilities.WeldVertices(Mesh, tolerance);
        var nvc = Mesh.Vertices.Count;
        Nodes = new StructureArray<StructNode>(nvc);
        // fr stays true until a restraint is found; points, then curves, then breps are tried, and
        // the first match within tolerance fixes the node and skips the rest.
        bool fr = true;
        double t = 0, t2 = 0;
        Point3d cp = new Point3d();
        ComponentIndex ci = new ComponentIndex();
        Vector3d vn = new Vector3d();
        for (int j1 = 0; j1 < nvc; j1++)
        {
            fr = true;
            var v = new Point3d(Mesh.Vertices[j1]);
            // Node numbers are the vertex index plus one, the same numbering the element index
            // arrays and the Nodes[tv2 + 1] lookups below use.
            var strNode = new StructNode(j1 + 1, v);
            if (points != null)
            {
                for (int c1 = 0; c1 < points.Count; c1++)
                {
                    var cp1 = points[c1];
                    var distance = v.DistanceTo(cp1);
                    if (distance < tolerance) { strNode.RestraintData = new StructNodeRestraint(true, true, true); fr = false; HasRestraints = true; break; }
                }
            }
            if (fr)
            {
                if (curves != null)
                {
                    for (int c1 = 0; c1 < curves.Count; c1++)
                    {
                        var cp1 = curves[c1];
                        // This overload returns false when the curve is farther than tolerance
                        // from the vertex, so only nearby curves fix the node.
                        if (cp1.ClosestPoint(v, out t, tolerance))
                        {
                            strNode.RestraintData = new StructNodeRestraint(true, true, true); fr = false; HasRestraints = true; break;
                        }
                    }
                }
                if (fr)
                {
                    if (breps != null)
                        for (int c1 = 0; c1 < breps.Count; c1++)
                        {
                            var cp1 = breps[c1];
                            if (cp1.ClosestPoint(v, out cp, out ci, out t2, out t, tolerance, out vn))
                            {
                                strNode.RestraintData = new StructNodeRestraint(true, true, true); fr = false; HasRestraints = true; break;
                            }
                        }
                }
            }
            Nodes.Add(strNode);
        }

        // Only A, B and C of each face are read, so the mesh must be triangular by this point;
        // slot 0 of each index array holds 0 ahead of the three node numbers.
        nvc = Mesh.Faces.Count;
        Elements = new List<ShellSolver.TriangleElement>(nvc + 1);
        for (int k = 0; k < nvc; k++)
        {
            var mf = Mesh.Faces.GetFace(k);
            Elements.Add(new ShellSolver.TriangleElement(new int[] { 0, mf.A + 1, mf.B + 1, mf.C + 1 }));
        }
        // An edge with exactly one connected face lies on the open boundary. Both of its ends get
        // Pin(), replacing any restraint assigned above.
        int nre = Mesh.TopologyEdges.Count;
        for (int j1 = 0; j1 < nre; j1++)
        {
            var mc = Mesh.TopologyEdges.GetConnectedFaces(j1);
            if (mc.Length == 1)
            {
                var pi = Mesh.TopologyEdges.GetTopologyVertices(j1);
                var tv2 = Mesh.TopologyVertices.MeshVertexIndices(pi.I)[0];
                Nodes[tv2 + 1].RestraintData = StructNodeRestraint.Pin();
                tv2 = Mesh.TopologyVertices.MeshVertexIndices(pi.J)[0];
                Nodes[tv2 + 1].RestraintData = StructNodeRestraint.Pin();
                HasRestraints = true;
            }
        }
    }
    internal Mesh Relax()
    {
        // The solver tolerance is a quarter of the document's absolute tolerance, for example 0.01
        // gives 0.0025.
        double t = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance / 4.0;
        {
            double t2 = 0.1;
            var cac = new MaterialSet(t2, 0.001, 0.0, 3, 20, t);

            var mb = new ElementSet.SectionParams(10, false);
            var mba = new MeshConduit(Mesh);
            if (ShowProgress) mba.Enabled = true;
            ShellSolver aa = new ShellSolver(cac, Density, Thickness, Weight, Stiffness, Nodes, Elements, new LoadSet(ApplyNodes), mb);
            bool sa = false;
            List<StructNode> sn = aa.SolveIteratively(out sa);
            int nna = sn.Count;
            // The solved nodes are written back by list position, which relies on SolveIteratively
            // returning them in vertex order.
            for (int j1 = 0; j1 < nna; j1++) Mesh.Vertices.SetVertex(j1, sn[j1].Coordinates);
            mba.Enabled = false;
        }
        MeshUtilities.CleanAndComputeNormals(Mesh);
        return Mesh;
    }

    /// <summary>
    /// The while with an unconditional break runs its body at most once, and only when ShowProgress
    /// is set. It copies the intermediate coordinates into the displayed mesh and redraws, and it
    /// returns true in every case.
    /// </summary>
    internal bool ApplyNodes(List<StructNode> nods)
    {
        bool aa = ShowProgress;
        while (aa)
        {
            for (int j = 0; j < nods.Count; j++)
            {
                bool wf = Mesh.Vertices.SetVertex(j, nods[j].Coordinates);
            }
            Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
            break;
        }
        return true;
    }
}//chcl
