/*
 * Relaxes a mesh by repeatedly moving each free vertex toward the weighted sum of its edge
 * neighbours, while some vertices stay fixed or are kept on curves or breps. The constructor welds
 * the mesh, classifies every vertex with a MeshNodeRestraint, applies prescribed displacements,
 * and turns each mesh edge into a pair of directed links whose strength can come from modifier
 * curves. relax then calls relaxMeshNodes in passes. Each pass computes moves from a snapshot of
 * the previous positions, clamps them to a shrinking step limit, and projects constrained vertices
 * back onto their curve or brep; passes stop once moves become small. The mesh is modified in
 * place and returned.
 */
using System;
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
using Eto.Forms;
using Rhino.UI;

namespace ZenviNia.Geometry
{
  class MeshRelaxer
  {
    /// <summary>
    /// Directed spring from vertex mV1 to vertex mV2; mStrength scales how strongly mV2 pulls on
    /// mV1.
    /// </summary>
    internal class MeshRelaxLink
    {
      internal int mV1, mV2;
      internal double mStrength = 1;
      internal MeshRelaxLink(int v1, int v2, double strength)
      {
        mV1 = v1;
        mV2 = v2;
        mStrength = strength;
      }
    }
    /// <summary>
    /// Adjacency list indexed by mesh vertex: mArrLinks[v] holds the links that start at v.
    /// </summary>
    internal class MeshRelaxLinkCollection
    {
      internal List<MeshRelaxLink>[] mArrLinks = null;

      internal MeshRelaxLinkCollection(int size)
      {
        mArrLinks = new List<MeshRelaxLink>[size];
        for (int i = 0; i < size; i++)
          mArrLinks[i] = new List<MeshRelaxLink>();
      }
      /// <summary>
      /// Every edge is stored twice, once in each direction, so each end vertex is pulled by the
      /// other; both indices must be below the size given to the constructor.
      /// </summary>
      internal bool addNewLink(int v1, int v2, double strength)
      {
        MeshRelaxLink mrl0 = new MeshRelaxLink(v1, v2, strength);
        mArrLinks[v1].Add(mrl0);
        mrl0 = new MeshRelaxLink(v2, v1, strength);
        mArrLinks[v2].Add(mrl0);
        return true;
      }
    }

    /// <summary>
    /// Records how a vertex may move. FREE moves freely and RESTRAINED never moves, while CURVE and
    /// BREP move but are projected back onto mCurve or mBrep after each step. A new instance is
    /// FREE, and each setter replaces the previous state.
    /// </summary>
    internal class MeshNodeRestraint
    {
      internal enum RESTRAINT { FREE, RESTRAINED, CURVE, BREP };
      internal Curve mCurve = null;
      internal Brep mBrep = null;
      RESTRAINT mRestraint = RESTRAINT.FREE;
      internal MeshNodeRestraint()
      {
      }
      internal RESTRAINT Restraint
      {
        get { return mRestraint; }
      }
      internal void Release()
      {
        mRestraint = RESTRAINT.FREE;
      }
      internal void Restrain()
      {
        mRestraint = RESTRAINT.RESTRAINED;
      }
      internal void SetCurve(Curve curve)
      {
        mRestraint = RESTRAINT.CURVE;
        mCurve = curve;
      }
      internal void SetBrep(Brep brep)
      {
        mRestraint = RESTRAINT.BREP;
        mBrep = brep;
      }
      public override string ToString()
      {
        return mRestraint.ToString();
      }
    }

    internal MeshRelaxLinkCollection mLinks = null;
    internal MeshNodeRestraint[] mRestraints = null;
    internal Mesh mMesh = null;
    internal int iVertCount;

    /// <summary>
    /// points, curves, breps, modifyCurves and displacements are read through Count without null
    /// checks, so each list must be non-null, even if empty.
    /// </summary>
    internal MeshRelaxer(Mesh mesh, List<Point3d> points, List<Curve> curves, List<Brep> breps, double tol, List<double> strengthFactors, List<Curve> modifyCurves, List<Curve> displacements, MeshRelaxParams p)
    {
      mMesh = MeshManipulator.weldMesh(mesh,2.1 * tol);
      iVertCount = mMesh.Vertices.Count;
      mLinks = new MeshRelaxLinkCollection(iVertCount);
      mRestraints = new MeshNodeRestraint[iVertCount];
      double dummy = 0;
      double dist = 0;
      Point3d cPoint = new Point3d();
      ComponentIndex ci = new ComponentIndex();
      Vector3d normal = new Vector3d();
      for (int i = 0; i < iVertCount; i++)
      {
        MeshNodeRestraint mrest = new MeshNodeRestraint();
        mRestraints[i] = mrest;
        bool bFound = true;
        Point3d pt = (Point3d)mMesh.Vertices[i];
        // Classification stops at the first match, checked in the order points, curves, breps,
        // then displacement curves.
        for (int k = 0; k < points.Count; k++)
        {
          if (pt.DistanceTo(points[k]) < tol)
          {
            mrest.Restrain();
            bFound = false;
            break;
          }
        }
        if (bFound)
        {
          for (int k = 0; k < curves.Count; k++)
          {
            Curve C = curves[k];
            if (C.ClosestPoint(pt, out dummy, tol))
            {
              mrest.SetCurve(C);
              bFound = false;
              break;
            }
          }
          if (bFound)
          {
            for (int k = 0; k < breps.Count; k++)
            {
              Brep brep = breps[k];
              if (brep.ClosestPoint(pt, out cPoint, out ci, out dist, out dummy, tol, out normal))
              {
                mrest.SetBrep(brep);
                bFound = false;
                break;
              }
            }
            if (bFound)
            {
              if (displacements.Count > 0)
              {
                for (int k = 0; k < displacements.Count; k++)
                {
                  // A displacement curve whose start lies within tol of the vertex moves the
                  // vertex to the curve's end point and fixes it there.
                  if(pt.DistanceTo(displacements[k].PointAtStart)<tol)
                  {
                    mMesh.Vertices.SetVertex(i, displacements[k].PointAtEnd);
                    mrest.Restrain();
                    break;
                  }
                }
              }
            }
          }

        }
      }

      for(int i=0;i<mMesh.TopologyEdges.Count;i++)
      {
        int[] facecounts=mMesh.TopologyEdges.GetConnectedFaces(i);
        double strength = 1;
        // A naked edge (one connected face) fixes both of its end vertices and gets no link,
        // unless p turns mRestrainEdge off. This also overrides a curve or brep restraint set
        // above. With edge restraint off, naked edges become ordinary links.
        if (facecounts.Length==1 && (p==null || p.mRestrainEdge))
        {
          IndexPair ip = mMesh.TopologyEdges.GetTopologyVertices(i);
          int mj =  mMesh.TopologyVertices.MeshVertexIndices(ip.I)[0];
          mRestraints[mj].Restrain();
          mj = mMesh.TopologyVertices.MeshVertexIndices(ip.J)[0];
          mRestraints[mj].Restrain();
        }
        else
        {
          IndexPair ip = mMesh.TopologyEdges.GetTopologyVertices(i);
          int v1 = mMesh.TopologyVertices.MeshVertexIndices(ip.I)[0];
          int v2= mMesh.TopologyVertices.MeshVertexIndices(ip.J)[0];
          Point3d cntrlPoint = new Point3d(mMesh.Vertices[v1]);
          // Strength changes only when both end vertices lie within tol of a modifier curve, and a
          // later matching curve overrides an earlier one. Curve k uses strengthFactors[k], or the
          // last factor when k is past the end; with three factors, curve 4 uses
          // strengthFactors[2].
          for (int k=0;k < modifyCurves.Count; k++)
          {
            Curve C = modifyCurves[k];
            if (C.ClosestPoint(cntrlPoint, out dummy, tol))
            {
              Point3d otherPoint = new Point3d(mMesh.Vertices[v2]);
              if(C.ClosestPoint(otherPoint, out dummy, tol))
                strength = strengthFactors[Math.Min(k, strengthFactors.Count-1)];

            }
          }
          if (v1 > iVertCount || v2 > iVertCount)
            valleBex.printMessage("XXX Problem");
          mLinks.addNewLink(v1, v2, strength);
        }
      }
    }
    internal Mesh relax(MeshRelaxParams p,bool draw)
    {
      double minRes = 0;
      double sumTrans = 0;
      if(p==null)
        p = new MeshRelaxParams();
      double limitMove = p.mMaxMove;
      // A maximum move below the tolerance is replaced by 2% of the bounding box diagonal; a
      // 50-unit diagonal gives a step limit of 1.
      if (limitMove < p.mTol)
      {
        BoundingBox bb = mMesh.GetBoundingBox(false);
        limitMove = bb.Max.DistanceTo(bb.Min) * 0.02;
      }
      relaxMeshNodes(p.mDamping, limitMove, ref minRes, ref sumTrans);
      double tolCheck = p.mTol / 4;
      ggMeshConduit gmc = new ggMeshConduit(mMesh);
      if(draw==true)
        gmc.Enabled = true;
      // Preflight passes run at the full step limit before any convergence test.
      for (int i = 0; i < p.mPreflightLoops; i++)
      {
        relaxMeshNodes(p.mDamping, limitMove, ref minRes, ref sumTrans);
        if(draw==true)
          RhinoDoc.ActiveDoc.Views.Redraw();
      }
      // Each pass ends the loop early once the largest computed move falls below a quarter of
      // mTol; otherwise the limit shrinks by mLimitationDecay. With limit 1, mTol 0.01 and decay
      // 0.5, at most seven passes run (limit 1 down to 0.015625) before the limit drops below
      // mTol. The limit test can only end the loop when the decay is below 1.
      while (limitMove > p.mTol)
      {
        relaxMeshNodes(p.mDamping, limitMove, ref minRes, ref sumTrans);
        if (minRes < tolCheck)
        {
          break;
        }
        if (draw == true)
          RhinoDoc.ActiveDoc.Views.Redraw();
        limitMove *= p.mLimitationDecay;
      }
      gmc.Enabled = false;
      return mMesh;
    }

    /// <summary>
    /// Runs one pass in which all moves are computed from origpts, the positions at the start of
    /// the pass, so the order in which vertices are visited does not change the result. maxResVec
    /// and sumNodeTrans return the largest and the summed damped move lengths, measured before
    /// clamping.
    /// </summary>
    private void relaxMeshNodes(double damping,double limitMove, ref double maxResVec, ref double sumNodeTrans)
    {
      maxResVec = 0;
      sumNodeTrans = 0;
      int iVertCount = mMesh.Vertices.Count;
      List<Point3d> origpts = new List<Point3d>(iVertCount);
      for (int i = 0; i < iVertCount; i++)
        origpts.Add((Point3d)mMesh.Vertices[i]);
      double dummy = 0;
      double dist = 0;
      Point3d cPoint = new Point3d();
      ComponentIndex ci = new ComponentIndex();
      Vector3d normal = new Vector3d();
      List<Vector3d> lastadds = new List<Vector3d>(iVertCount);
      for (int i = 0; i < iVertCount; i++)
      {
        Point3d curpt = origpts[i];
        MeshNodeRestraint mrest = mRestraints[i];
        // Fixed vertices keep their position and get no update.
        if (mrest.Restraint == MeshNodeRestraint.RESTRAINT.RESTRAINED)
        {
          lastadds.Add(new Vector3d(0, 0, 0));
          continue;
        }
        int iLinkCount = mLinks.mArrLinks[i].Count;
        Vector3d v = new Vector3d(0, 0, 0);
        // The move is the strength-weighted sum of the vectors to all linked neighbours, so a
        // vertex with no links gets a zero move. Example: neighbours 2 and 4 units away along x,
        // strength 1 and damping 0.5 give a move of 3 along x.
        for (int j = 0; j < iLinkCount; j++)
        {
          MeshRelaxLink link = mLinks.mArrLinks[i][j];
          Point3d pt2 = origpts[link.mV2];
          Vector3d v2 = new Vector3d(pt2.X - curpt.X, pt2.Y - curpt.Y, pt2.Z - curpt.Z) * link.mStrength;
          v = v + v2;
        }
        v = v * damping;
        double vLength = v.Length;
        // A move longer than limitMove is scaled down to exactly limitMove and keeps its
        // direction, so in the example above a limit of 1 moves the vertex 1 unit. vLength still
        // holds the unclamped 3, which feeds the convergence measures.
        if (vLength > limitMove)
          v = v * (limitMove / vLength);
        lastadds.Add(v);
        Point3d newPt = new Point3d(curpt.X + v.X, curpt.Y + v.Y, curpt.Z + v.Z);
        // Curve vertices snap to the closest point on their curve. Brep vertices take the brep's
        // closest point when ClosestPoint succeeds and otherwise keep the unprojected point.
        if (mrest.Restraint != MeshNodeRestraint.RESTRAINT.FREE)
        {

          if (mrest.Restraint == MeshNodeRestraint.RESTRAINT.CURVE)
          {
            mrest.mCurve.ClosestPoint(newPt, out dummy);
            newPt = mrest.mCurve.PointAt(dummy);
          }
          else
          {
            if (mrest.mBrep.ClosestPoint(newPt, out cPoint, out ci, out dist, out dummy, 0, out normal))
              newPt = cPoint;
          }
        }
        mMesh.Vertices.SetVertex(i, newPt);
        if (vLength > maxResVec)
          maxResVec = vLength;
        sumNodeTrans += vLength;
      }
      lastadds.Clear();
    }
  }
}
