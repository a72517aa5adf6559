/*
 * Builds a Rhino mesh of quads and triangles from the three- and four-sided faces of a Brep,
 * aiming for node spacing near mSize. meshBrep hands each face to setSrfToMesh, which orders and
 * orients the boundary curves, divides them into lists of node indices and passes those to
 * meshFromTriEdgeNodes or meshFromQuadEdgeNodes. Those fill the interior with rows of nodes from
 * genNodesBetween, whose paths come from crvShortPath and follow the surface when the face is
 * curved, stitch neighbouring rows with connectNodes, and recurse into triangular leftovers. All
 * methods share mMesh, the counter mNextVert and the current face in mBrepFace, and every vertex
 * goes through finddOrCreateVert, so a point within mPointTol of an earlier one, on this or an
 * earlier face, reuses its index. setSrfToMesh sets mBrepFace before the fillers run, because
 * crvShortPath reads it.
 */
using System ;
using System.Collections.Generic ;

namespace ZenviNia.Geometry
{
  /// <summary>
  /// One instance accumulates every face it meshes into mMesh; nothing here resets mNextVert, so
  /// repeated meshBrep calls add to the same mesh.
  /// </summary>
  internal class GenMeshData
  {
    /// <summary>
    /// Count of vertices placed so far; finddOrCreateVert searches the indices below it and writes
    /// the next vertex at it.
    /// </summary>
    internal int mNextVert = 0 ;
    internal int mNextFace = 0 ;
    /// <summary>
    /// Target spacing: each edge and interior row is divided into round(length / mSize) segments.
    /// </summary>
    internal double mSize ;
    /// <summary>
    /// Distance under which finddOrCreateVert treats two points as one vertex.
    /// </summary>
    internal double mPointTol ;
    internal Rhino.Geometry.Mesh mMesh ;
    /// <summary>
    /// Set by setSrfToMesh to the current face only when that face is not planar; while null,
    /// crvShortPath returns straight lines.
    /// </summary>
    internal Rhino.Geometry.BrepFace mBrepFace = null ;
    /// <summary>
    /// Tolerance for the Brep-plane intersection in crvShortPath.
    /// </summary>
    internal double mTol = 1.0e-06 ;
    internal bool mTriangulate = false ;

    internal GenMeshData( double size )
    {
      mMesh = new() ;
      mSize = size ;
      double ScaleFromCAD = SolviFen.SolviFen.mScaleFromCAD ;
      // The merge tolerance scales with SolviFen.SolviFen.mScaleFromCAD.
      mPointTol = 0.001 * ScaleFromCAD ;
    }
    internal void meshBrep( Rhino.Geometry.Brep brep)
    {
      int n = brep.Faces.Count ;
      // Shrinking is done on a duplicate so the caller's Brep is left as it was; it pulls each
      // face's underlying surface toward its trim boundary, which bounds the intersections
      // crvShortPath later takes on that surface.
      Rhino.Geometry.Brep b = brep.DuplicateBrep() ;
      b.Faces.ShrinkFaces() ;
      for ( int i = 0 ; i < n ; i++ )
      {
        // Each face becomes a one-face Brep so setSrfToMesh can read its own edge loop through
        // Edges.
        Rhino.Geometry.Brep face = b.Faces[ i ].DuplicateFace( false ) ;
        setSrfToMesh( face ) ;
      }
    }
    /// <summary>
    /// Only faces with three or four edges are meshed; any other edge count adds nothing.
    /// </summary>
    private void setSrfToMesh( Rhino.Geometry.Brep face )
    {
      Rhino.Geometry.BrepFace srf = face.Faces[ 0 ] ;
      // Cleared first so a planar face never reuses the previous face's surface.
      mBrepFace = null ;
      if ( srf != null )
      {
        if ( !srf.IsPlanar() )
          mBrepFace = srf ;
      }
      int i, j ;
      double edgeLength1 = 0.0, edgeLength2 = 0.0, edgeLength3 = 0.0, edgeLength4 = 0.0 ;
      if ( face.Edges.Count == 3 )
      {
        Rhino.Geometry.Curve c1 = face.Edges[ 0 ].DuplicateCurve() ;
        Rhino.Geometry.Curve c2 = face.Edges[ 1 ].DuplicateCurve() ;
        Rhino.Geometry.Curve c3 = face.Edges[ 2 ].DuplicateCurve() ;
        edgeLength1 = c1.GetLength() ;
        edgeLength2 = c2.GetLength() ;
        edgeLength3 = c3.GetLength() ;
        Rhino.Geometry.Curve temp ;
        // The two edges with the closest lengths become c1 and c2 and the third becomes c3; for
        // lengths 5, 9, 6 the first test swaps to 6, 9, 5, the second to 6, 5, 9, and the length
        // sort below gives c1 = 5, c2 = 6, c3 = 9.
        double diff = Math.Abs( edgeLength1 - edgeLength2 ) ;
        double d1 = Math.Abs( edgeLength3 - edgeLength2 ) ;
        if ( d1 < diff )
        {
          diff = d1 ;
          temp = c1 ;
          c1 = c3 ;
          c3 = temp ;
          d1 = edgeLength1 ;
          edgeLength1 = edgeLength3 ;
          edgeLength3 = d1 ;
        }
        d1 = Math.Abs( edgeLength3 - edgeLength1 ) ;
        if ( d1 < diff )
        {
          temp = c2 ;
          c2 = c3 ;
          c3 = temp ;
          d1 = edgeLength2 ;
          edgeLength2 = edgeLength3 ;
          edgeLength3 = d1 ;
        }
        if ( edgeLength2 < edgeLength1 )
        {
          d1 = edgeLength1 ;
          edgeLength1 = edgeLength2 ;
          edgeLength2 = d1 ;
          temp = c1 ;
          c1 = c2 ;
          c2 = temp ;
        }
        // The nearest pair of endpoints marks the shared corner, and the reversals make c1 and c2
        // both start there; the equality tests find which distance Min kept, the earlier test
        // winning a tie, and nothing is reversed when the start-to-start distance is least.
        double d2 = c1.PointAtStart.DistanceTo( c2.PointAtStart ) ;
        double d3 = c1.PointAtStart.DistanceTo( c2.PointAtEnd ) ;
        double d4 = c1.PointAtEnd.DistanceTo( c2.PointAtStart ) ;
        double d5 = c1.PointAtEnd.DistanceTo( c2.PointAtEnd ) ;
        d2 = Math.Min( d2, d3 ) ;
        d2 = Math.Min( d2, d4 ) ;
        d2 = Math.Min( d2, d5 ) ;
        if ( d2 == d3 )
          c2.Reverse() ;
        else if ( d2 == d4 )
          c1.Reverse() ;
        else if ( d2 == d5 )
        {
          c1.Reverse() ;
          c2.Reverse() ;
        }
        // c3 is turned to start at c1's end, so it runs from V2 to V3.
        if ( c1.PointAtEnd.DistanceTo( c3.PointAtEnd ) < c1.PointAtEnd.DistanceTo( c3.PointAtStart ) )
          c3.Reverse() ;
        int nodeV1Id, nodeV2Id, nodeV3Id ;
        nodeV1Id = finddOrCreateVert( c1.PointAtStart ) ;
        nodeV2Id = finddOrCreateVert( c1.PointAtEnd ) ;
        nodeV3Id = finddOrCreateVert( c2.PointAtEnd ) ;
        // e1nodeIds runs V1 to V2 along c1, e2nodeIds V1 to V3 along c2 and e3nodeIds V2 to V3
        // along c3: the first two lists share their start and the third joins their ends, as
        // meshFromTriEdgeNodes reads them.
        List<int> e1nodeIds = new(), e2nodeIds = new(), e3nodeIds = new() ;
        // Rounds to nearest: length 10 with mSize 3 gives 3 segments, DivideByCount without ends
        // returns the 2 interior points, and e1nodeIds becomes V1, two points, V2.
        int nDivsEdge1 = (int) ( edgeLength1 / mSize + 0.5 ) ;
        Rhino.Geometry.Point3d[] pt1s = new Rhino.Geometry.Point3d[ 0 ],
                    pt2s = new Rhino.Geometry.Point3d[ 0 ],
                    pt3s = new Rhino.Geometry.Point3d[ 0 ],
                    pt3vs = new Rhino.Geometry.Point3d[ 0 ],
                    pt3hs = new Rhino.Geometry.Point3d[ 0 ] ;
        c1.DivideByCount( nDivsEdge1, false, out pt1s ) ;
        int nE1Divs = pt1s.GetUpperBound( 0 ) + 1 ;
        e1nodeIds.Add( nodeV1Id ) ;
        for ( i = 0 ; i < nE1Divs ; i++ )
          e1nodeIds.Add( finddOrCreateVert( pt1s[ i ] ) ) ;
        e1nodeIds.Add( nodeV2Id ) ;
        nDivsEdge1 = (int) ( edgeLength3 / mSize + 0.5 ) ;
        c3.DivideByCount( nDivsEdge1, false, out pt3vs ) ;
        int nE2Divs = pt3vs.GetUpperBound( 0 ) + 1 ;
        e3nodeIds.Add( nodeV2Id ) ;
        for ( i = 0 ; i < nE2Divs ; i++ )
          e3nodeIds.Add( finddOrCreateVert( pt3vs[ i ] ) ) ;
        e3nodeIds.Add( nodeV3Id ) ;

        // c2's segment count is capped at the total interior points of c1 and c3; with 2 and 1 of
        // those, c2 gets at most 3 segments.
        nDivsEdge1 = Math.Min( (int) ( edgeLength2 / mSize + 0.5 ), nE1Divs + nE2Divs ) ;
        c2.DivideByCount( nDivsEdge1, false, out pt2s ) ;
        int nE3Divs = pt2s.GetUpperBound( 0 ) + 1 ;
        e2nodeIds.Add( nodeV1Id ) ;
        for ( i = 0 ; i < nE3Divs ; i++ )
          e2nodeIds.Add( finddOrCreateVert( pt2s[ i ] ) ) ;
        e2nodeIds.Add( nodeV3Id ) ;
        meshFromTriEdgeNodes( e1nodeIds, e2nodeIds, e3nodeIds ) ;
      }
      else if ( face.Edges.Count == 4 )
      {
        Rhino.Geometry.Curve[] c = new Rhino.Geometry.Curve[ 4 ] ;
        for ( i = 0 ; i < 4 ; i++ )
          c[ i ] = face.Edges[ i ].DuplicateCurve() ;
        // Endpoints match within ten times the active document's absolute tolerance, so this needs
        // an open Rhino document.
        double tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * 10.0 ;
        // Chains the curves head to tail: for each slot i, the first later curve that starts, or
        // after reversal starts, at the end of curve i-1 is swapped into slot i; c[0] is never
        // reversed, so its direction sets the loop direction.
        for ( i = 1 ; i < 4 ; i++ )
        {
          Rhino.Geometry.Point3d pt1 = c[ i - 1 ].PointAtEnd ;
          for ( j = i ; j < 4 ; j++ )
          {
            if ( pt1.DistanceTo( c[ j ].PointAtStart ) < tol )
            {
              if ( j > i )
              {
                Rhino.Geometry.Curve temp = c[ i ] ;
                c[ i ] = c[ j ] ;
                c[ j ] = temp ;
              }
              break ;
            }
            else if ( pt1.DistanceTo( c[ j ].PointAtEnd ) < tol )
            {
              c[ j ].Reverse() ;
              if ( j > i )
              {
                Rhino.Geometry.Curve temp = c[ i ] ;
                c[ i ] = c[ j ] ;
                c[ j ] = temp ;
              }
              break ;
            }
          }//check for need to reverse
        }//ensure curves run boundory
        Rhino.Geometry.Curve ce1, ce2, ce3, ce4 ;
        ce1 = c[ 0 ] ;
        ce2 = c[ 1 ] ;
        ce3 = c[ 2 ] ;
        ce4 = c[ 3 ] ;
        edgeLength1 = ce1.GetLength() ;
        edgeLength2 = ce2.GetLength() ;
        edgeLength3 = ce3.GetLength() ;
        edgeLength4 = ce4.GetLength() ;
        Rhino.Geometry.Curve temp2 ;
        double tempLength ;
        // Rotates the loop, keeping its cyclic order and directions, so that a longest edge
        // becomes ce1; the three branches shift by one, two and three places.
        if ( edgeLength2 >= Math.Max( edgeLength1, Math.Max( edgeLength3, edgeLength4 ) ) )
        {
          temp2 = ce1 ;
          tempLength = edgeLength1 ;
          ce1 = ce2 ;
          ce2 = ce3 ;
          ce3 = ce4 ;
          ce4 = temp2 ;
          edgeLength1 = edgeLength2 ;
          edgeLength2 = edgeLength3 ;
          edgeLength3 = edgeLength4 ;
          edgeLength4 = tempLength ;
        }
        else if ( edgeLength3 >= Math.Max( edgeLength1, Math.Max( edgeLength2, edgeLength4 ) ) )
        {
          temp2 = ce1 ;
          tempLength = edgeLength1 ;
          ce1 = ce3 ;
          ce3 = temp2 ;
          temp2 = ce2 ;
          ce2 = ce4 ;
          ce4 = temp2 ;
          edgeLength1 = edgeLength3 ;
          edgeLength3 = tempLength ;
          tempLength = edgeLength2 ;
          edgeLength2 = edgeLength4 ;
          edgeLength4 = tempLength ;
        }
        else if ( edgeLength4 >= Math.Max( edgeLength1, Math.Max( edgeLength2, edgeLength3 ) ) )
        {
          temp2 = ce1 ;
          tempLength = edgeLength1 ;
          ce1 = ce4 ;
          ce4 = ce3 ;
          ce3 = ce2 ;
          ce2 = temp2 ;
          edgeLength1 = edgeLength4 ;
          edgeLength4 = edgeLength3 ;
          edgeLength3 = edgeLength2 ;
          edgeLength2 = tempLength ;
        }
        int nodeV1Id, nodeV2Id, nodeV3Id, nodeV4Id ;
        nodeV1Id = finddOrCreateVert( ce1.PointAtStart ) ;
        nodeV2Id = finddOrCreateVert( ce1.PointAtEnd ) ;
        nodeV3Id = finddOrCreateVert( ce2.PointAtEnd ) ;
        nodeV4Id = finddOrCreateVert( ce3.PointAtEnd ) ;
        List<int> e1nodeIds = new(), e2nodeIds = new(), e3nodeIds = new(), e4nodeIds = new() ;
        // Each list runs along its curve in loop order: V1 to V2, V2 to V3, V3 to V4, V4 to V1.
        int nDivsEdge1 = (int) ( edgeLength1 / mSize + 0.5 ) ;
        Rhino.Geometry.Point3d[] pt1s = new Rhino.Geometry.Point3d[ 0 ],
                    pt2s = new Rhino.Geometry.Point3d[ 0 ],
                    pt3s = new Rhino.Geometry.Point3d[ 0 ],
                    pt4s = new Rhino.Geometry.Point3d[ 0 ],
                    pt5s = new Rhino.Geometry.Point3d[ 0 ],
                    pt6s = new Rhino.Geometry.Point3d[ 0 ] ;
        ce1.DivideByCount( nDivsEdge1, false, out pt1s ) ;
        int nE1Divs = pt1s.GetUpperBound( 0 ) + 1 ;
        e1nodeIds.Add( nodeV1Id ) ;
        for ( i = 0 ; i < nE1Divs ; i++ )
          e1nodeIds.Add( finddOrCreateVert( pt1s[ i ] ) ) ;
        e1nodeIds.Add( nodeV2Id ) ;

        nDivsEdge1 = (int) ( edgeLength2 / mSize + 0.5 ) ;
        ce2.DivideByCount( nDivsEdge1, false, out pt2s ) ;
        int nE2Divs = pt2s.GetUpperBound( 0 ) + 1 ;
        e2nodeIds.Add( nodeV2Id ) ;
        for ( i = 0 ; i < nE2Divs ; i++ )
          e2nodeIds.Add( finddOrCreateVert( pt2s[ i ] ) ) ;
        e2nodeIds.Add( nodeV3Id ) ;

        nDivsEdge1 = (int) ( edgeLength3 / mSize + 0.5 ) ;
        ce3.DivideByCount( nDivsEdge1, false, out pt3s ) ;
        // Edges 3 and 4 list every interior point, the same as edges 1 and 2.
        int nE3Divs = pt3s.GetUpperBound( 0 ) + 1 ;
        e3nodeIds.Add( nodeV3Id ) ;
        for ( i = 0 ; i < nE3Divs ; i++ )
          e3nodeIds.Add( finddOrCreateVert( pt3s[ i ] ) ) ;
        e3nodeIds.Add( nodeV4Id ) ;

        nDivsEdge1 = (int) ( edgeLength4 / mSize + 0.5 ) ;
        ce4.DivideByCount( nDivsEdge1, false, out pt4s ) ;
        int nE4Divs = pt4s.GetUpperBound( 0 ) + 1 ;
        e4nodeIds.Add( nodeV4Id ) ;
        for ( i = 0 ; i < nE4Divs ; i++ )
          e4nodeIds.Add( finddOrCreateVert( pt4s[ i ] ) ) ;
        e4nodeIds.Add( nodeV1Id ) ;

        meshFromQuadEdgeNodes( e1nodeIds, e2nodeIds, e3nodeIds, e4nodeIds ) ;
      }
    }

    /// <summary>
    /// The path is a straight line on planar faces. On a curved face it is the intersection of the
    /// face with a plane through both points and the surface normal at the midpoint, trimmed
    /// between them and running from start; where that plane cuts no curve from the face, the
    /// straight line is kept.
    /// </summary>
    internal Rhino.Geometry.Curve crvShortPath( Rhino.Geometry.Point3d start, Rhino.Geometry.Point3d finish )
    {
      Rhino.Geometry.Point3d mid = BasicOpenNurbs.calcMidPoint( start, finish ) ;
      Rhino.Geometry.Curve rv = new Rhino.Geometry.LineCurve( start, finish ) ;
      if ( mBrepFace != null )
      {
        double u, v ;
        // The normal is taken at the surface point nearest the chord midpoint.
        mBrepFace.ClosestPoint( mid, out u, out v ) ;
        Rhino.Geometry.Vector3d normal = mBrepFace.NormalAt( u, v ) ;
        // The plane holds the chord and the normal, so it cuts the surface along a section through
        // both points.
        Rhino.Geometry.Plane plane = new( start, finish, start + normal ) ;
        Rhino.Geometry.Curve[] crv ;
        Rhino.Geometry.Point3d[] pts ;
        Rhino.Geometry.Intersect.Intersection.BrepPlane( mBrepFace.DuplicateFace( false ), plane, mTol, out crv, out pts ) ;
        // Only the first intersection curve is used; with none the straight line stays.
        if ( crv == null || crv.Length == 0 )
          return rv ;
        rv = crv[ 0 ] ;
        // u and v are reused as curve parameters, v for start and u for finish; Trim needs the
        // smaller first, and ?? keeps the whole curve when Trim returns null.
        rv.ClosestPoint( start, out v ) ;
        rv.ClosestPoint( finish, out u ) ;
        if ( u < v )
          rv = rv.Trim( u, v ) ?? rv ;
        else
          rv = rv.Trim( v, u ) ?? rv ;
        if ( rv.PointAtEnd.DistanceTo( start ) < rv.PointAtStart.DistanceTo( start ) )
          rv.Reverse() ;
      }
      return rv ;
    }


    internal int finddOrCreateVert( Rhino.Geometry.Point3d pt )
    {
      // Linear scan over every placed vertex, so n vertices cost on the order of n squared
      // distance checks; the first vertex within mPointTol wins.
      for ( int i = 0 ; i < mNextVert ; i++ )
      {
        Rhino.Geometry.Point3d node = mMesh.Vertices[ i ] ;
        if ( node.DistanceTo( pt ) < mPointTol )
          return i ;
      }
      // mNextVert equals the number of vertices placed, so SetVertex puts the point at the next
      // index.
      mMesh.Vertices.SetVertex( mNextVert, pt ) ;
      return mNextVert++ ;
    }
    /// <summary>
    /// Returns node indices along crvShortPath from node1 to node2, ends included. Length 7 with
    /// mSize 2 gives divs 4, DivideByCount without ends returns 3 parameters, and the list is
    /// node1, three new nodes, node2; with divs of 0 or 1 only the two end nodes come back.
    /// </summary>
    internal List<int> genNodesBetween( int node1, int node2 )
    {
      Rhino.Geometry.Point3d node1Loc = mMesh.Vertices[ node1 ] ;
      Rhino.Geometry.Point3d node2Loc = mMesh.Vertices[ node2 ] ;
      Rhino.Geometry.Curve c = crvShortPath( node1Loc, node2Loc ) ;
      double d = c.GetLength() ;
      int divs = (int) ( d / mSize + 0.5 ) ;
      List<int> nis = new( divs + 1 ) ;
      nis.Add( node1 ) ;
      if ( divs > 1 )
      {
        double[] tabs = c.DivideByCount( divs, false ) ;
        divs-- ;
        for ( int i = 0 ; i < divs ; i++ )
          nis.Add( finddOrCreateVert( c.PointAt( tabs[ i ] ) ) ) ;
      }
      nis.Add( node2 ) ;
      return nis ;
    }

    /// <summary>
    /// Fills a triangle whose first two lists start at a shared apex and whose third runs from the
    /// end of the first to the end of the second. Rungs from genNodesBetween join matching nodes of
    /// edges 1 and 2, and connectNodes stitches neighbouring rungs.
    /// </summary>
    internal void meshFromTriEdgeNodes( List<int> idsEdg1, List<int> idsEdg2, List<int> idsEdg3 )
    {
      int n1 = idsEdg1.Count ;
      int n2 = idsEdg2.Count ;
      int n3 = idsEdg3.Count ;
      int i ;
      // Every branch of this reordering leaves edge 2 with the largest node count, and each
      // Reverse acts on a copy, so the caller's lists are not changed.
      int temp = n2 ;
      List<int> tempL = idsEdg2 ;
      if ( n1 > n2 )
      {
        if ( n1 > n3 )
        {
          if ( n2 > n3 )
          {
            n2 = n1 ;
            idsEdg2 = idsEdg1 ;
            n1 = temp ;
            idsEdg1 = tempL ;
            idsEdg3 = new( idsEdg3 ) ;
            idsEdg3.Reverse() ;
          }
          else
          {
            n2 = n1 ;
            idsEdg2 = new( idsEdg1 ) ;
            idsEdg2.Reverse() ;
            n1 = n3 ;
            idsEdg1 = idsEdg3 ;
            n3 = temp ;
            idsEdg3 = new( tempL ) ;
            idsEdg3.Reverse() ;
          }
        }
        else
        {
          idsEdg1 = new( idsEdg1 ) ;
          idsEdg1.Reverse() ;
          n2 = n3 ;
          idsEdg2 = new( idsEdg3 ) ;
          idsEdg2.Reverse() ;
          n3 = temp ;
          idsEdg3 = new( tempL ) ;
          idsEdg3.Reverse() ;
        }
      }
      else if ( n2 >= n3 )
      {
        if ( n1 < n3 )
        {
          temp = n1 ;
          tempL = new( idsEdg1 ) ;
          tempL.Reverse() ;
          n1 = n3 ;
          idsEdg1 = new( idsEdg3 ) ;
          idsEdg1.Reverse() ;
          n3 = temp ;
          idsEdg3 = tempL ;
          idsEdg2 = new( idsEdg2 ) ;
          idsEdg2.Reverse() ;
        }
      }
      else
      {
        temp = n1 ;
        tempL = new( idsEdg1 ) ;
        tempL.Reverse() ;
        idsEdg1 = new( idsEdg2 ) ;
        idsEdg1.Reverse() ;
        n1 = n2 ;
        n2 = n3 ;
        idsEdg2 = new( idsEdg3 ) ;
        idsEdg2.Reverse() ;
        n3 = temp ;
        idsEdg3 = tempL ;
      }


      List<List<int>> nodeLists = new() ;
      // nodeLists[0] holds only the apex, so the first connectNodes call fans triangles from it.
      nodeLists.Add( new( 1 ) ) ;
      nodeLists[ 0 ].Add( idsEdg1[ 0 ] ) ;
      // The loop leaves i at n1 - 1, or at 1 when n1 is 2 or less.
      for ( i = 1 ; i < n1 - 1 ; i++ )
        nodeLists.Add( genNodesBetween( idsEdg1[ i ], idsEdg2[ i ] ) ) ;
      // With n1 = 4 and n2 = 6, rungs are made for i = 1 and 2; then 3 < 5, so a rung from the end
      // of edge 1 to edge2[3] closes this part and the triangle it forms with edge 3 and
      // edge2[3..5] is meshed recursively.
      if ( i < n2 - 1 )
      {
        List<int> idsEdg32 = genNodesBetween( idsEdg3[ 0 ], idsEdg2[ i ] ) ;
        nodeLists.Add( idsEdg32 ) ;
        List<int> idsEdg2b = new() ;
        for ( int k = i ; k < n2 ; k++ )
          idsEdg2b.Add( idsEdg2[ k ] ) ;
        meshFromTriEdgeNodes( idsEdg32, idsEdg3, idsEdg2b ) ;
      }
      else
        nodeLists.Add( idsEdg3 ) ;
      int j = nodeLists.Count - 1 ;
      for ( i = 0 ; i < j ; i++ )
        connectNodes( nodeLists[ i ], nodeLists[ i + 1 ] ) ;
    }

    /// <summary>
    /// Fills a four-sided region whose lists run head to tail around the loop, first rotating them
    /// so edge 1 has the most nodes. Equal counts on edges 1 and 3 give a grid of rows between
    /// them, undivided sides give a single strip, and otherwise the middle of edge 1 is gridded
    /// against edge 3 while its surplus nodes at both ends go to corner triangles through
    /// meshFromTriEdgeNodes.
    /// </summary>
    internal void meshFromQuadEdgeNodes( List<int> idsEdg1, List<int> idsEdg2, List<int> idsEdg3, List<int> idsEdg4 )
    {
      int n1 = idsEdg1.Count ;
      int n2 = idsEdg2.Count ;
      int n3 = idsEdg3.Count ;
      int n4 = idsEdg4.Count ;
      int i ;
      int temp = n1 ;
      List<int> tempL = idsEdg1 ;
      // Every branch is a rotation of the four lists, never a reflection, so the head-to-tail
      // order holds.
      if ( n1 > n2 )
      {
        if ( n1 > n3 )
        {
          if ( n1 > n4 )
          {
          }
          else
          {
            n1 = n4 ;
            idsEdg1 = idsEdg4 ;
            n4 = n3 ;
            idsEdg4 = idsEdg3 ;
            n3 = n2 ;
            idsEdg3 = idsEdg2 ;
            n2 = temp ;
            idsEdg2 = tempL ;
          }
        }
        else
        {
          if ( n3 > n4 )
          {
            n1 = n3 ;
            idsEdg1 = idsEdg3 ;
            n3 = temp ;
            idsEdg3 = tempL ;
            temp = n2 ;
            tempL = idsEdg2 ;
            n2 = n4 ;
            idsEdg2 = idsEdg4 ;
            n4 = temp ;
            idsEdg4 = tempL ;
          }
          else
          {
            n1 = n4 ;
            idsEdg1 = idsEdg4 ;
            n4 = n3 ;
            idsEdg4 = idsEdg3 ;
            n3 = n2 ;
            idsEdg3 = idsEdg2 ;
            n2 = temp ;
            idsEdg2 = tempL ;
          }
        }
      }
      else //n2 >= n1
      {
        if ( n2 > n3 )
        {

          if ( n2 > n4 )
          {
            n1 = n2 ;
            idsEdg1 = idsEdg2 ;
            n2 = n3 ;
            idsEdg2 = idsEdg3 ;
            n3 = n4 ;
            idsEdg3 = idsEdg4 ;
            n4 = temp ;
            idsEdg4 = tempL ;
          }
          else
          {
            n1 = n4 ;
            idsEdg1 = idsEdg4 ;
            n4 = n3 ;
            idsEdg4 = idsEdg3 ;
            n3 = n2 ;
            idsEdg3 = idsEdg2 ;
            n2 = temp ;
            idsEdg2 = tempL ;
          }
        }
        else
        {
          if ( n3 > n4 )
          {
            n1 = n3 ;
            idsEdg1 = idsEdg3 ;
            n3 = temp ;
            idsEdg3 = tempL ;
            temp = n2 ;
            tempL = idsEdg2 ;
            n2 = n4 ;
            idsEdg2 = idsEdg4 ;
            n4 = temp ;
            idsEdg4 = tempL ;
          }
          else
          {
            n1 = n4 ;
            idsEdg1 = idsEdg4 ;
            n4 = n3 ;
            idsEdg4 = idsEdg3 ;
            n3 = n2 ;
            idsEdg3 = idsEdg2 ;
            n2 = temp ;
            idsEdg2 = tempL ;
          }
        }
      }

      List<List<int>> nodeLists = new List<List<int>>( n3 ) ;
      if ( n3 == n1 )
      {
        // With both sides undivided, edge 3 reversed lines up with edge 1 and one row of quads
        // joins them.
        if ( n2 == 2 && n4 == 2 )
        {
          idsEdg3 = new( idsEdg3 ) ;
          idsEdg3.Reverse() ;
          connectNodes( idsEdg1, idsEdg3 ) ;
        }
        else
        {
          // Rows run from edge 3 toward edge 1: the first is edge 4 (V4 to V1), interior rows pair
          // edge3[n3-1-i] with edge1[i], and the last is edge 2 reversed (V3 to V2).
          nodeLists.Add( idsEdg4 ) ;
          for ( i = 1 ; i < n1 - 1 ; i++ )
            nodeLists.Add( genNodesBetween( idsEdg3[ n3 - 1 - i ], idsEdg1[ i ] ) ) ;
          idsEdg2 = new( idsEdg2 ) ;
          idsEdg2.Reverse() ;
          nodeLists.Add( idsEdg2 ) ;

          for ( i = 0 ; i < n1 - 1 ; i++ )
            connectNodes( nodeLists[ i ], nodeLists[ i + 1 ] ) ;
        }
      }
      else if ( n2 == 2 && n4 == 2 )
      {
        // Sides undivided but edge 1 has more nodes: connectNodes fans its extra nodes into
        // triangles on V3, the last node of reversed edge 3.
        idsEdg3 = new( idsEdg3 ) ;
        idsEdg3.Reverse() ;
        connectNodes( idsEdg1, idsEdg3 ) ;
      }
      else
      {
        // k splits the n1 - n3 surplus nodes of edge 1 between its ends; with n1 = 9 and n3 = 5, k
        // = 2, e1[2..6] is gridded against edge 3, and e1[0..2] and e1[6..8] go to the corner
        // triangles.
        int k = ( n1 - n3 ) / 2 ;
        List<int> tempLL = new() ;

        // tempLL runs from edge1[k] back to V1.
        for ( i = k ; i >= 0 ; i-- )
          tempLL.Add( idsEdg1[ i ] ) ;
        // The rung from V4 to edge1[k] is both the first grid row and one side of the corner
        // triangle at V1, whose other sides are edge 4 and tempLL.
        List<int> n4nIds = genNodesBetween( idsEdg4[ 0 ], idsEdg1[ k ] ) ;
        if ( k > 0 )
          meshFromTriEdgeNodes( n4nIds, idsEdg4, tempLL ) ;
        nodeLists.Add( n4nIds ) ;
        // Row i joins edge3[n3-1-i] to edge1[k+i], ending with V3 to edge1[k+n3-1].
        for ( i = 1 ; i < n3 ; i++ )
          nodeLists.Add( genNodesBetween( idsEdg3[ n3 - i - 1 ], idsEdg1[ k + i ] ) ) ;

        int j = nodeLists.Count - 1 ;
        for ( i = 0 ; i < j ; i++ )
          connectNodes( nodeLists[ i ], nodeLists[ i + 1 ] ) ;
        // tempLL runs from edge1[k+n3-1] to V2.
        tempLL = new() ;
        for ( i = k + n3 - 1 ; i < n1 ; i++ )
          tempLL.Add( idsEdg1[ i ] ) ;
        // This Reverse acts on idsEdg2 itself rather than a copy, turning it to run V3 to V2 as a
        // side of the corner triangle at V2 together with the last row and tempLL.
        idsEdg2.Reverse() ;
        if ( n1 - k - n3 > 0 )
          meshFromTriEdgeNodes( nodeLists[ n3 - 1 ], idsEdg2, tempLL ) ;
      }
    }
    /// <summary>
    /// Joins two node rows: quads pair nodes at equal positions up to the shorter row's length,
    /// then the longer row's extra nodes fan into triangles on the shorter row's last node. Rows of
    /// 4 and 2 nodes give one quad and two triangles; the vertex order line1[i], line1[i-1],
    /// line2[i-1], line2[i] fixes the face winding.
    /// </summary>
    private void connectNodes( List<int> line1, List<int> line2 )
    {
      int n1 = line1.Count ;
      int n2 = line2.Count ;
      int n = Math.Min( n1, n2 ) ;
      int i ;
      for ( i = 1 ; i < n ; i++ )
        mMesh.Faces.AddFace( line1[ i ], line1[ i - 1 ], line2[ i - 1 ], line2[ i ] ) ;
      if ( n1 > n )
      {
        while ( i < n1 )
        {
          mMesh.Faces.AddFace( line1[ i ], line1[ i - 1 ], line2[ n - 1 ] ) ;
          i++ ;
        }
      }
      else if ( n2 > n )
      {
        while ( i < n2 )
        {
          mMesh.Faces.AddFace( line1[ n - 1 ], line2[ i - 1 ], line2[ i ] ) ;
          i++ ;
        }
      }
    }
  }
}
