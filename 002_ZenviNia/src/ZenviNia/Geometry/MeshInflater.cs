/*
 * Builds an inflation model from a mesh and runs it through the IsoMemGreen solver. The
 * constructor triangulates and welds the mesh, turns each vertex into a StructNode numbered from
 * 1, and fixes vertices that lie near given points, curves or breps or on a naked edge. It also
 * lists each triangle as a CstRec of 1-based node numbers. solve must follow construction: it
 * hands nodes and faces to the solver, with drawResult as the progress callback, and writes the
 * returned node positions back into the same mesh, which it returns.
 */
using System.Collections.Generic;

using Rhino;
using Rhino.Display;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Collections;

using Grasshopper.Kernel;

using ZenviNia.Structure;
using ZenviNia.Analysis;
using ZenviNia.SolviFen;
using static ZenviNia.Analysis.IsoMemGreen;
using Rhino.UI;

namespace ZenviNia.Geometry
{
  class MeshInflater 
  {
    /// <summary>
    /// When true, the conduit is shown and drawResult writes intermediate positions into mMesh and
    /// redraws the views.
    /// </summary>
    internal bool mRedraw = false;
    internal StructureArray<StructNode> mNodes = null;
    internal List<CstRec> mFaces = null;
    internal Mesh mMesh = null;

    internal double mPressure;
    internal double mE;
    internal double mPoisson;
    internal double mDensity;
    /// <summary>
    /// Becomes true as soon as any vertex receives a restraint, either from the supports or from a
    /// naked edge.
    /// </summary>
    internal bool mGlobRestraint = false;

    internal MeshInflater(Mesh msh, double pressure, double E, double poisson,double density, List<Point3d> points, List<Curve> curves, List<Brep> breps, double tol, bool redraw)
    {
      mRedraw = redraw;
      mPressure = pressure;
      mE = E;
      mPoisson = poisson;
      mDensity = density;
      mMesh = MeshManipulator.triangulateMesh(msh, false);
      // Welding by tol merges coincident vertices, so neighbouring faces share nodes and the
      // topology edges below can tell naked edges from shared ones.
      mMesh = MeshManipulator.weldMesh(mMesh, tol);
      int iVertCount = mMesh.Vertices.Count;
      mNodes = new StructureArray<StructNode>(iVertCount);
      bool bFound = true;
      double dummy = 0;
      double dist = 0;
      Point3d cPoint = new Point3d();
      ComponentIndex ci = new ComponentIndex();
      Vector3d normal = new Vector3d();
      for (int i = 0; i < iVertCount; i++)
      {
        bFound = true;
        Point3d pt = (Point3d)mMesh.Vertices[i];
        // Node numbers start at 1: vertex i becomes node i + 1, and the face list and the pinning
        // code below use the same offset.
        StructNode node = new StructNode(i + 1, pt);
        // Support tests run in the order points, curves, breps; the first hit within tol sets the
        // first three restraint flags and skips the remaining tests for this vertex.
        if (points != null)
        {
          for (int k = 0; k < points.Count; k++)
          {
            Point3d pt2= points[k];
            double dist2 = pt.DistanceTo(pt2);
            if (dist2 < tol)
            {
              node.mRestraint = new StructNodeRestraint(true, true, true, false, false, false);
              bFound = false;
              mGlobRestraint = true;
              break;
            }
          }
        }
        if (bFound)
        {
          if (curves != null)
          {
            for (int k = 0; k < curves.Count; k++)
            {
              Curve C = curves[k];
              if (C.ClosestPoint(pt, out dummy, tol))
              {
                node.mRestraint = new StructNodeRestraint(true, true, true, false, false, false);
                bFound = false;
                mGlobRestraint = true;
                break;
              }
            }
          }
          if (bFound)
          {
            if (breps != null)
            {
              for (int k = 0; k < breps.Count; k++)
              {
                Brep brep = breps[k];
                if(brep.ClosestPoint(pt, out cPoint, out ci, out dist, out dummy, tol, out normal))
                {
                  node.mRestraint = new StructNodeRestraint(true, true, true, false, false, false);
                  bFound = false;
                  mGlobRestraint = true;
                  break;
                }

              }
            }
          }
        }
        mNodes.Add(node);
      }
      iVertCount = mMesh.Faces.Count;
      mFaces = new List<CstRec>(iVertCount+1);
      for (int i = 0; i < iVertCount; i++)
      {
        MeshFace mf = mMesh.Faces.GetFace(i);
        // Only A, B and C are used, which is enough because the mesh was triangulated; the leading
        // 0 comes before the three 1-based node numbers.
        mFaces.Add(new CstRec(new int[] { 0, mf.A + 1, mf.B + 1, mf.C + 1 }));
      }
      iVertCount = mMesh.TopologyEdges.Count;
      for(int i=0;i< iVertCount; i++)
      {
        int[] facecounts = mMesh.TopologyEdges.GetConnectedFaces(i);
        
        // An edge with one connected face is a naked edge; both of its end vertices are pinned,
        // replacing any support restraint set above.
        if (facecounts.Length == 1)
        {
          IndexPair ip = mMesh.TopologyEdges.GetTopologyVertices(i);
          int mj = mMesh.TopologyVertices.MeshVertexIndices(ip.I)[0];
          mNodes[mj + 1].mRestraint = StructNodeRestraint.Pin();
          mj = mMesh.TopologyVertices.MeshVertexIndices(ip.J)[0];
          mNodes[mj + 1].mRestraint = StructNodeRestraint.Pin();
          mGlobRestraint = true;
        }
      }
    }
    internal Mesh solve()
    {
      // The last solver setting is a quarter of the document's absolute tolerance.
      nlpParams param = new nlpParams(1.0 / 10, 1e-3, 0, 3, 20, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance / 4);
      nlProbSolver.RefreshDisplay refreshDisp = new nlProbSolver.RefreshDisplay(10, false);
      ggMeshConduit gmc = new ggMeshConduit(mMesh);
      if (mRedraw == true)
        gmc.Enabled = true;
      IsoMemGreen en = new IsoMemGreen(param, mE, mPoisson, mDensity, mPressure, mNodes, mFaces, new DrawResult(drawResult), refreshDisp);
      bool bDummy = false;
      // The returned list is copied back by index, so node i must correspond to mesh vertex i, as
      // set up in the constructor.
      List<StructNode> nodes = en.calculate(out bDummy);
      int iCount = nodes.Count;
      for (int i = 0; i < iCount; i++)
        mMesh.Vertices.SetVertex(i, nodes[i].mPoint);
      gmc.Enabled = false;
      // Vertices were changed in place, so the mesh is flagged dirty before the same instance held
      // in mMesh is returned.
      MeshManipulator.flagDirtyMesh(mMesh);
      return mMesh;
    }
    /// <summary>
    /// Solver callback for intermediate results; it always returns true and does nothing else when
    /// mRedraw is false.
    /// </summary>
    internal bool drawResult(List<StructNode> nodes)
    {
      if (mRedraw == true)
      {
        for (int i = 0; i < nodes.Count; i++)
          mMesh.Vertices.SetVertex(i, nodes[i].mPoint);
        RhinoDoc.ActiveDoc.Views.Redraw();
      }
      return true;
    }
  }
}
