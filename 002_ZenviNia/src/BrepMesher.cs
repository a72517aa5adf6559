/*
 * Meshes the faces of a Brep by placing points along each face's edges and filling the inside with
 * strips of quads and fan triangles. MeshBrepFaces splits a shrunk copy of the Brep into
 * single-face Breps. addFace chains the three or four edge curves, divides each by
 * TargetEdgeLength, and passes the index rows to StitchTriangleBoundaries or StitchQuadBoundaries.
 * Those split the region into strips using seams from DivideEdgeVertices, recurse into leftover
 * triangles, and let AddMesh write the faces. Every vertex goes through GetOrAddVertex, which
 * merges near points, so shared edges reuse indices. NonPlanarFace is set by addFace and read by
 * BuildSeamCurve, so seams follow the face that is current when they are built.
 */
using System ;
using System.Collections.Generic ; 
using Rhino ;
using Rhino.Geometry ;
using ZenviNia.Geometry ; 

   /// <summary>
   /// One instance gathers the faces of every call into the same OutputMesh. OutputMesh is only
   /// created in the constructor, and VertexCount only grows, so meshing a second Brep adds to the
   /// first.
   /// </summary>
   internal class BrepMesher
  {  
    /// <summary>
    /// Spacing used to divide edges and seams. A curve of length L gets (int)(L / TargetEdgeLength
    /// + 0.5) segments, so 2.6 with a spacing of 1 gives 3 segments, and 0.4 gives 0.
    /// </summary>
    internal      double TargetEdgeLength ;
    /// <summary>
    /// GetOrAddVertex treats points closer than this as the same vertex. It is 0.001 times the CAD
    /// scale factor read in the constructor.
    /// </summary>
    internal      double VertexTolerance ;
    /// <summary>
    /// Starts empty. Vertices are written only by GetOrAddVertex and faces only by AddMesh.
    /// </summary>
    internal      Mesh OutputMesh ;
    /// <summary>
    /// The face of the current addFace call, or null when that face is planar. BuildSeamCurve bends
    /// seams onto it.
    /// </summary>
    internal      BrepFace NonPlanarFace = null ;
    /// <summary>
    /// Tolerance passed to the Brep–plane intersection in BuildSeamCurve. The constructor replaces
    /// this default.
    /// </summary>
    internal      double  IntersectionTolerance = 0.000001 ;
    /// <summary>
    /// Next free vertex index. It must equal the number of vertices GetOrAddVertex has written,
    /// because lookups scan only indices below it.
    /// </summary>
    internal      int VertexCount = 0 ;
    internal      int ReservedIndex = 0 ;
    internal      bool IsReady = false ;
    /// <summary>
    /// The first argument is stored as TargetEdgeLength and sets the division spacing. tolerance
    /// becomes IntersectionTolerance.
    /// </summary>
    internal      BrepMesher(double mMinimumAngle, double tolerance)
       { OutputMesh = new Mesh() ; TargetEdgeLength = mMinimumAngle ; IntersectionTolerance = tolerance ;
         double cadScale = ZenviNia.SolviFen.SolviFen.mScaleFromCAD ;
         VertexTolerance =0.001 * cadScale ; }

   
      /// <summary>
      /// Works on a duplicate, so the caller's Brep is not shrunk. Each face is copied out as a
      /// single-face Brep and meshed in index order.
      /// </summary>
      internal      void  MeshBrepFaces(Brep brep, double maximumLength) 
             {
                 int faceCount =brep.Faces.Count;
                 Brep shrunk = brep.DuplicateBrep();
                 shrunk.Faces.ShrinkFaces();
                 // faceCount comes from the input Brep. The duplicate has the same faces, so the
                 // indices line up.
                 for (int count = 0; count < faceCount; count++)
                     addFace(shrunk.Faces[count].DuplicateFace(false), maximumLength);
            }

        /// <summary>
        /// Faces with exactly three edges go to the triangle path and faces with four go to the
        /// quad path. Any other edge count adds nothing to the mesh.
        /// </summary>
        private void    addFace(Brep face, double maximumLength)
            {       
                        // Only the current face is kept, and only when it is non-planar. Seams on
                        // planar faces stay straight lines.
                        NonPlanarFace = null ;
                        if (face.Faces[0] != null)
                    if (!face.Faces[0].IsPlanar()) NonPlanarFace = face.Faces[0] ;
           
                 // Triangle path. It picks the two edges with the closest lengths as the rows that
                 // meet at a shared corner, and uses the third edge as the side that closes them.
                 if  (face.Edges.Count == 3)
                 {
                       // These names are only working labels. The swaps below reassign them.
                       Curve bottomLeftCrv =  face.Edges[0].DuplicateCurve() 
                       ,  bottomRightCrv =   face.Edges[1].DuplicateCurve()
                       , sideCrv   = face.Edges[2].DuplicateCurve() ;
                       double bottomLeftLength= bottomLeftCrv.GetLength() , bottomRightLength= bottomRightCrv.GetLength() , sideLength = sideCrv.GetLength() ;
                       
                       Curve swap ;
                       double swapLength ;
                       // The pair with the smallest length difference becomes bottomLeft and
                       // bottomRight. For lengths 10, 4 and 9: delta is 6, and |9−4| = 5 swaps
                       // bottomLeft and side to give 9, 4, 10 with delta 5. Then |10−9| = 1 swaps
                       // bottomRight and side, leaving the pair 9, 10 and side 4.
                       double delta = Math.Abs(bottomLeftLength - bottomRightLength);
                       double diff = Math.Abs(sideLength - bottomRightLength) ;
                       if (diff < delta) {
                                    delta = diff;
                                    swap = bottomLeftCrv;
                                    bottomLeftCrv = sideCrv;
                                    sideCrv = swap;
                                    swapLength = bottomLeftLength;
                                    bottomLeftLength = sideLength;
                                    sideLength = swapLength; }
                            diff = Math.Abs(sideLength - bottomLeftLength) ;
                            if (diff < delta) {
                                    swap = bottomRightCrv;
                                    bottomRightCrv = sideCrv;
                                    sideCrv = swap;
                                    swapLength = bottomRightLength;
                                    bottomRightLength = sideLength;
                                    sideLength = swapLength; }

                        // Makes bottomLeft the shorter of the pair. Later, bottomRight's point
                        // count is capped using bottomLeft's count.
                        if (bottomRightLength < bottomLeftLength) {
                                    swapLength = bottomLeftLength;
                                    bottomLeftLength = bottomRightLength;
                                    bottomRightLength = swapLength;
                                        swap = bottomLeftCrv;
                                        bottomLeftCrv = bottomRightCrv;
                                        bottomRightCrv = swap; }

                        // Compares the four endpoint pairings and reverses curves so both rows
                        // start at their shared corner. When d1 is the smallest, nothing is
                        // reversed. On ties, the earlier test wins.
                        double d1 =  bottomLeftCrv.PointAtStart.DistanceTo(bottomRightCrv.PointAtStart)
							,  d2 = bottomLeftCrv.PointAtStart.DistanceTo(bottomRightCrv.PointAtEnd)
							,  d3 =	bottomLeftCrv.PointAtEnd.DistanceTo(bottomRightCrv.PointAtStart)
							,  d4 = bottomLeftCrv.PointAtEnd.DistanceTo(bottomRightCrv.PointAtEnd);
						      double closest = Math.Min(d1, d2);
						      closest = Math.Min(closest, d3);
						      closest = Math.Min(closest, d4);
							if (closest == d2) bottomRightCrv.Reverse();
							else if (closest == d3) bottomLeftCrv.Reverse();
							else if (closest == d4) { bottomLeftCrv.Reverse(); bottomRightCrv.Reverse(); }

                        // Orients the side so it starts at bottomLeft's far end. It then runs
                        // toward bottomRight's far end.
                        if (bottomLeftCrv.PointAtEnd.DistanceTo(sideCrv.PointAtEnd) < bottomLeftCrv.PointAtEnd.DistanceTo(sideCrv.PointAtStart)) sideCrv.Reverse();
                        // The three corners: the shared start, bottomLeft's end, and bottomRight's
                        // end.
                        int start = GetOrAddVertex(bottomLeftCrv.PointAtStart);
                        int end = GetOrAddVertex(bottomLeftCrv.PointAtEnd);
                        int bottomRightEnd = GetOrAddVertex(bottomRightCrv.PointAtEnd);

                        List<int> a, b, c ;
                        a = new  List<int>() ; b = new  List<int>() ; c= new List<int>() ;
                        // With includeEnds false, DivideByCount returns only the segments−1
                        // interior points. It can return null, for example when segments rounds to
                        // 0, and the count is then taken as 0.
                        int segments = (int)(bottomLeftLength / TargetEdgeLength + 0.5); 
                        Point3d[] bottomLeftPts, bottomRightPts ,sidePts ;
                        bottomLeftPts = new Point3d[0] ; bottomRightPts = new Point3d[0]  ; sidePts = new Point3d[0] ;
                        bottomLeftCrv.DivideByCount( segments, false , out bottomLeftPts); 
                        int bottomLeftCount = bottomLeftPts == null ? 0 : bottomLeftPts.GetUpperBound(0) + 1  ;
                        // Row a runs from the shared corner, through its interior points, to
                        // bottomLeft's end.
                        a.Add(start) ;
                        for (int q = 0; q < bottomLeftCount; q++) a.Add(GetOrAddVertex(bottomLeftPts[q])) ;
                        a.Add(end) ;

                        segments = (int)(sideLength / TargetEdgeLength + 0.5); 
                        sideCrv.DivideByCount( segments, false , out sidePts); 
                        int sideCount = sidePts == null ? 0 : sidePts.GetUpperBound(0) + 1  ;
                        // Row c holds only the side's interior points, with no corner indices.
                        for (int q = 0; q < sideCount; q++) c.Add(GetOrAddVertex(sidePts[q])) ;
           
                        // The count on the longest edge is capped at bottomLeftCount + sideCount interior points.
                        // This keeps the third row from having more points than the other two rows
                        // can be stitched to.
                        segments =  Math.Min((int)(bottomRightLength / TargetEdgeLength + 0.5), bottomLeftCount + sideCount);
                        bottomRightCrv.DivideByCount( segments, false , out bottomRightPts); 
                        int bottomRightCount = bottomRightPts == null ? 0 : bottomRightPts.GetUpperBound(0) + 1  ;
                        // Row b starts at the same corner index as row a, so both rows share their
                        // first entry.
                        b.Add(start) ;
                        for (int q = 0; q < bottomRightCount; q++) b.Add(GetOrAddVertex(bottomRightPts[q])) ;
                        b.Add(bottomRightEnd) ;
                        // The three rows go to the stitcher in the order shorter pair edge, longer
                        // pair edge, side.
                        StitchTriangleBoundaries(a, b, c); 
                 }
                 else if (face.Edges.Count == 4) {
					// sort out crvs;
					var crvs = new Curve[4];
					// Quad path. The four edges are chained head to tail, and then rotated so the
					// longest edge comes first.
					for (int i =0 ; i <4 ;i++) crvs[i] = face.Edges[i].DuplicateCurve() ;

					// Chaining uses this fixed absolute tolerance, not VertexTolerance.
					var tempTol = 0.0001 ;
					// check crvs 13 coincident
					for (int i = 1; i <= 3; i++) {
						var pt1 = crvs[i-1].PointAtEnd;
						for (int j = i; j <= 3; j++) {
							if (pt1.DistanceTo(crvs[j].PointAtStart) < tempTol) {
								if ( j > i) {
									var temp = crvs[i] ;
									crvs[i] = crvs[j];
									crvs[j] = temp ; 
								}
								break ;
							}
							if (pt1.DistanceTo(crvs[j].PointAtEnd) < tempTol) {
								crvs[j].Reverse() ;
								if (j > i) {
									var temp = crvs[i] ;
									crvs[i] = crvs[j];
									crvs[j] = temp ; 
								}
								break ;
							}
						}
					}
					// After chaining, these four run bottomLeft → bottomRight → UpperRight →
					// UpperLeft around the face.
					Curve bottomLeftCrv = crvs[0] , bottomRightCrv = crvs[1] ,  UpperRightCrv = crvs[2] ,  UpperLeftCrv = crvs[3] , swap ;

					double bottomLeftLength = bottomLeftCrv.GetLength();
					double bottomRightLength = bottomRightCrv.GetLength() ;
					double upperRightLength = UpperRightCrv.GetLength();
					double upperLeftLength = UpperLeftCrv.GetLength() ;
		
					// Rotates the chain by one, two or three places so the longest edge becomes
					// bottomLeftCrv, keeping the cyclic order. On a tie, bottomRight is tested
					// first, then upperRight, then upperLeft. When bottomLeft alone is longest,
					// nothing moves.
					if (bottomRightLength >= Math.Max(bottomLeftLength, Math.Max(upperRightLength, upperLeftLength))) {
						swap = bottomLeftCrv;
						var swapLength = bottomLeftLength ;
						bottomLeftCrv = bottomRightCrv;
						bottomRightCrv = UpperRightCrv;
						UpperRightCrv = UpperLeftCrv ;
						UpperLeftCrv = swap ;
						bottomLeftLength = bottomRightLength;
						bottomRightLength = upperRightLength;
						upperRightLength = upperLeftLength;
						upperLeftLength = swapLength;
					}
					else if (upperRightLength >= Math.Max(bottomLeftLength, Math.Max(bottomRightLength, upperLeftLength))) {
						swap = bottomLeftCrv;
						var swapLength = bottomLeftLength ;
						bottomLeftCrv = UpperRightCrv;
						UpperRightCrv = swap;
						swap = UpperLeftCrv;
						UpperLeftCrv = bottomRightCrv ;
						bottomRightCrv = swap;
	
						bottomLeftLength = upperRightLength;
						upperRightLength = swapLength;
						swapLength = upperLeftLength;
						upperLeftLength = bottomRightLength;
						bottomRightLength = swapLength ;
					}
					else if (upperLeftLength >= Math.Max(bottomLeftLength, Math.Max(upperRightLength, bottomRightLength))) {
						swap = bottomLeftCrv;
						var swapLength = bottomLeftLength ;
						bottomLeftCrv = UpperLeftCrv;
						UpperLeftCrv = UpperRightCrv ;
						UpperRightCrv = bottomRightCrv ;
						bottomRightCrv = swap ;
		
						bottomLeftLength = upperLeftLength;
						upperLeftLength = upperRightLength;
						upperRightLength = bottomRightLength;
						bottomRightLength = swapLength;
					}

                    // The corners come from the chained curves' ends, so the four rows below meet
                    // at shared indices.
                    int bottomLeft = GetOrAddVertex( bottomLeftCrv.PointAtStart);
                    int bottomRight = GetOrAddVertex( bottomLeftCrv.PointAtEnd);
                    int upperRight = GetOrAddVertex( bottomRightCrv.PointAtEnd);
                    int upperLeft = GetOrAddVertex( UpperRightCrv.PointAtEnd);

                   List<int> bottomRow,rightRow,topRow, leftRow ; 
                   bottomRow =  new  List<int>() ; rightRow = new  List<int>() ; topRow= new  List<int>() ; leftRow = new List<int>() ;
 
                        int segments = (int)(bottomLeftLength / TargetEdgeLength + 0.5);
                        Point3d[] bottomLeftPts, bottomRightPts, upperRightPts, upperLeftPts;
                        bottomLeftPts = new Point3d[0]; bottomRightPts = new Point3d[0]; upperRightPts = new Point3d[0]; upperLeftPts = new Point3d[0];
                   
        
                   // Each row holds its start corner, the interior points, and its end corner. The
                   // four rows run the same way around the face.
                   bottomLeftCrv.DivideByCount( segments, false , out bottomLeftPts); 
                   int bottomLeftCount = bottomLeftPts == null ? 0 : bottomLeftPts.GetUpperBound(0) + 1  ;
                   bottomRow.Add(bottomLeft) ;
                   for (int i= 0; i < bottomLeftCount; i++) bottomRow.Add(GetOrAddVertex(bottomLeftPts[i])) ;
                   bottomRow.Add(bottomRight) ;

                   segments = (int)(bottomRightLength / TargetEdgeLength + 0.5); 
                   bottomRightCrv.DivideByCount( segments, false , out bottomRightPts); 
                   int bottomRightCount = bottomRightPts == null ? 0 : bottomRightPts.GetUpperBound(0) + 1  ;
                   rightRow.Add(bottomRight) ;
                   for (int i = 0; i < bottomRightCount; i++) rightRow.Add(GetOrAddVertex(bottomRightPts[i])) ;
                   rightRow.Add(upperRight) ;

                   segments = (int)(upperRightLength / TargetEdgeLength + 0.5);
                   UpperRightCrv.DivideByCount( segments, false , out upperRightPts); 
                   // Like bottomLeftCount and bottomRightCount, this counts every interior point.
                   int upperRightCount = upperRightPts == null ? 0 : upperRightPts.GetUpperBound(0) + 1;
                   topRow.Add(upperRight) ;
                   for (int i = 0; i < upperRightCount; i++) topRow.Add(GetOrAddVertex(upperRightPts[i])) ;
                   topRow.Add(upperLeft) ;

                   segments = (int)(upperLeftLength / TargetEdgeLength + 0.5);
                   UpperLeftCrv.DivideByCount( segments, false , out upperLeftPts); 
                   // This is taken the same way as upperRightCount.
                   int upperLeftCount = upperLeftPts == null ? 0 : upperLeftPts.GetUpperBound(0) + 1;
                   leftRow.Add(upperLeft) ;
                   for (int i = 0; i < upperLeftCount; i++) leftRow.Add(GetOrAddVertex(upperLeftPts[i])) ;
                   leftRow.Add(bottomLeft) ;
                   
                   // bottomRow is passed as the stitcher's top and topRow as its bottom. These two
                   // opposite rows therefore run in opposite directions.
                   StitchQuadBoundaries(bottomRow, rightRow, topRow, leftRow);
                 }
            }

        /// <summary>
        /// Returns a straight line from start to end, unless a non-planar face is current. In that
        /// case it cuts the face with the plane through start, end and the surface normal near the
        /// midpoint, so the seam lies on the surface.
        /// </summary>
        internal    Curve  BuildSeamCurve(Point3d start, Point3d end)
        {
            Point3d mid = BasicOpenNurbs.calcMidPoint( start, end) ;
            Curve seam  = new LineCurve(start, end) ;
            if (NonPlanarFace != null) 
                {
                    double t0 = 0 , t1 =0 ;
                    // Finds the surface parameters nearest the midpoint. The normal there is used
                    // to tilt the cutting plane.
                    NonPlanarFace.ClosestPoint(mid, out t0, out t1);
                    var normal = NonPlanarFace.NormalAt(t0, t1);
                    // The plane holds the chord and the normal. If the normal is parallel to the
                    // chord, the three points are collinear.
                    Plane plane = new Plane(start, end, start + normal);
                    Curve[] crvs = new Curve[0] ;
                    Point3d[] ptArray = new Point3d[0] ;
                    Rhino.Geometry.Intersect.Intersection.BrepPlane(NonPlanarFace.DuplicateFace(false), plane, IntersectionTolerance, out crvs, out ptArray);
                    // Only the first intersection curve is taken. A plane that misses the face
                    // leaves crvs empty, and then the straight line is kept.
                    if (crvs == null || crvs.Length == 0) return seam ;
                    seam = crvs[0] ; 
                    // t1 ends up as the parameter nearest start, and t0 as the one nearest end.
                    // The curve is trimmed between them in increasing order. A null Trim result
                    // leaves the whole intersection curve in place.
                    seam.ClosestPoint(start , out t1) ;
                    seam.ClosestPoint(end , out t0) ;
                    if (t0 < t1 ) seam = seam.Trim(t0, t1) ?? seam ; else seam = seam.Trim(t1 , t0) ?? seam ;

                   // Reverses the trimmed curve if needed so it starts at the end nearer start.
                   // DivideEdgeVertices depends on this order.
                   if (seam.PointAtEnd.DistanceTo(start) < seam.PointAtStart.DistanceTo(start))
                   { seam.Reverse(); }
                }
           
            return seam ;
        }
        /// <summary>
        /// Scans all stored vertices in order and returns the first one within VertexTolerance, so
        /// the lowest matching index wins. Each call costs time in proportion to the vertex count.
        /// </summary>
        internal    int  GetOrAddVertex(Point3d vert)
            {

                for (int count = 0; count < VertexCount; count++)
                    {
                    Point3d ptAtCount = OutputMesh.Vertices[count];
                    if (ptAtCount.DistanceTo(vert) < VertexTolerance)
                        return count;
                    }
                // Writes the new point at index VertexCount, which must be the mesh's next vertex
                // slot.
                OutputMesh.Vertices.SetVertex(VertexCount, vert);

                // Returns the index just written and then advances the count.
                return VertexCount++;
            }
        
        /// <summary>
        /// Returns the vertex indices along the seam from a to b, including both ends. For a seam
        /// of length 3.4 with a spacing of 1, len is 3, DivideByCount gives 2 interior parameters,
        /// and the result is [a, p1, p2, b]. When len is 0 or 1, the result is just [a, b].
        /// </summary>
        internal    List<int> DivideEdgeVertices(int a, int b) 
                {
                    Point3d v1  = OutputMesh.Vertices[a]  , v2  = OutputMesh.Vertices[b] ;
                    Curve crvHL = BuildSeamCurve(v1, v2);
                    double length = crvHL.GetLength() ;
                    int len = (int)(length / TargetEdgeLength + 0.5);
                    List<int> vertArrayHL = new List<int>(len + 1);
                    vertArrayHL.Add(a);
                    // DivideByCount with includeEnds false returns len−1 parameters. After the
                    // decrement, len is that count.
                    if (len > 1) {
                            double[] divisionParams = crvHL.DivideByCount(len, false);
                            len--;
                            for (int i = 0; i < (len); i++) vertArrayHL.Add(GetOrAddVertex( crvHL.PointAt(divisionParams[i])));
                        }
                        vertArrayHL.Add(b);
                    return vertArrayHL;
                }
   
        /// <summary>
        /// Fills a three-sided region. The rows are reordered so row1 is the longest. Seams are
        /// then drawn from row0's points to the matching row1 points, and whatever row1 has left
        /// over is split off as a smaller triangle.
        /// </summary>
        internal    void    StitchTriangleBoundaries(List<int> row0, List<int> row1, List<int> row2)
            {
            // After the branches below, count1 ≥ count0 ≥ count2. Each branch permutes the rows
            // and reverses them to keep their ends joined.
            int count0 = row0.Count, count1 = row1.Count, count2 = row2.Count;
            int temp = count1;
           
            List<int> swapRow = row1;

            // Rows are copied before Reverse, so the caller's lists are left unchanged.
            if (count0 > count1)
                {     
                if (count0 > count2)
                    {
                    if (count1 > count2)
                         { count1 = count0; 
                             row1 = row0; 
                           count0 = temp; 
                             row0 = swapRow; 
                             row2 = new List<int>(row2);
                             row2.Reverse(); 
                         }
                    else {
                           count1 = count0; 
                             row1 = new List<int>(row0);
                             row1.Reverse(); 
                           count0 = count2; 
                             row0 = row2; 
                           count2 = temp; 
                             row2 = new List<int>(swapRow);
                             row2.Reverse(); 
                         }
                    }
                else {
                        row0 = new List<int>(row0);
                        row0.Reverse(); 
                      count1 = count2; 
                        row1 = new List<int>(row2);
                        row1.Reverse(); 
                      count2 = temp; 
                        row2 = new List<int>(swapRow);
                        row2.Reverse(); 
                     }  
                }
            else if (count1 < count2)
                {
                    temp = count0 ;
                      swapRow = new List<int>(row0) ; 
                      swapRow.Reverse(); 
                      row0 = new List<int>(row1) ; 
                      row0.Reverse(); 
                    count0 = count1 ; 
                    count1 = count2 ; 
                      row1 = new List<int>(row2) ; 
                      row1.Reverse() ; 
                    count2 = temp ;
                      row2 = swapRow ;
                }
            else if (count0 < count2)
                {
                    temp = count0 ;
                      swapRow = new List<int>(row0) ; 
                      swapRow.Reverse(); 
                    count0 = count2 ; 
                      row0 = new List<int>(row2) ; 
                      row0.Reverse(); 
                    count2 = temp ;
                      row2 = swapRow ;
                      row1 = new List<int>(row1) ;
                      row1.Reverse(); 
                }

            // The first strip is just the shared corner row0[0]. Against the next list, AddMesh
            // fans it into triangles.
            List<List<int>> together = new List<List<int>>();
            
            together.Add(new List<int>(1));
                  together[0].Add(row0[0]);

            int i ; 
            // Seams join row0[i] to row1[i] for each interior index of row0.
            for (i = 1; i < count0-1; i++) together.Add(DivideEdgeVertices(row0[i], row1[i]));
            // If row1 has no points past index i, row2 closes the region as the last strip.
            if ( i >= count1 - 1)   together.Add(row2) ;
                else 
                    {
                    // Otherwise a seam from row2's first point to row1[i] closes the strips. The
                    // triangle made by that seam, row2, and row1 from i onward is stitched
                    // recursively. For example, counts 4, 6, 3 give seams at i = 1 and 2, then
                    // recurse with row1[3..5].
                    List<int> seam = DivideEdgeVertices(row2[0], row1[i]) ;
                    together.Add(seam);
                    List<int> row1Rest = new List<int>();
                    for (int index = i; index < count1; index++)
                    row1Rest.Add(row1[index]);
                    StitchTriangleBoundaries(seam, row2, row1Rest);
                    }
   
            var count = together.Count - 1;

            // Consecutive lists in together are joined as strips.
            for (i = 0; i < count; i++) AddMesh(together[i], together[i + 1]);
            }


        /// <summary>
        /// Fills a four-sided region whose rows run the same way around the loop. The rows are
        /// rotated so top has the most points. Strips of seams then join bottom to top, and any
        /// surplus points on top are stitched as corner triangles at the left and right.
        /// </summary>
        internal    void    StitchQuadBoundaries(List<int> top, List<int> upperRight, List<int> bottom, List<int> UpperLeft)
                            {
                                int topCount = top.Count ;
                                int upperRightCount = upperRight.Count ;
                                int bottomCount = bottom.Count  ;
                                int upperLeftCount = UpperLeft.Count;
                                int topRowCount = topCount;
                                List<int> topRow = top ;
                                // Each branch rotates the four rows by one, two or three places,
                                // keeping their cyclic order. Afterwards topCount is the largest
                                // count.
                                if (topCount > upperRightCount) {
                                    if (topCount > bottomCount) {
                                        if (topCount <= upperLeftCount) {
                                            topCount = upperLeftCount;
                                            top = UpperLeft;
                                            upperLeftCount = bottomCount;
                                            UpperLeft = bottom;
                                            bottomCount = upperRightCount;
                                            bottom = upperRight;
                                            upperRightCount = topRowCount;
                                            upperRight = topRow;
                                            }
                                    }
                                    else if (bottomCount > upperLeftCount) {
                                        topCount = bottomCount;
                                        top = bottom;
                                        bottomCount = topRowCount;
                                        bottom = topRow;
                                        topRowCount = upperRightCount;
                                        topRow = upperRight;
                                        upperRightCount = upperLeftCount;
                                        upperRight = UpperLeft;
                                        upperLeftCount = topRowCount;
                                        UpperLeft = topRow; }
                                    else {
                                        topCount = upperLeftCount;
                                        top = UpperLeft;
                                        upperLeftCount = bottomCount;
                                        UpperLeft = bottom;
                                        bottomCount = upperRightCount;
                                        bottom = upperRight;
                                        upperRightCount = topRowCount;
                                        upperRight = topRow; }
                                    }
                                else {
                                    if (upperRightCount > bottomCount) {
                                        if (upperRightCount > upperLeftCount) {
                                            topCount = upperRightCount;
                                            top = upperRight;
                                            upperRightCount = bottomCount;
                                            upperRight = bottom;
                                            bottomCount = upperLeftCount;
                                            bottom = UpperLeft;
                                            upperLeftCount = topRowCount;
                                            UpperLeft = topRow; }
                                        else {
                                            topCount = upperLeftCount;
                                            top = UpperLeft;
                                            upperLeftCount = bottomCount;
                                            UpperLeft = bottom;
                                            bottomCount = upperRightCount;
                                            bottom = upperRight;
                                            upperRightCount = topRowCount;
                                            upperRight = topRow; }
                                        }
                                    else {
                                        if (bottomCount > upperLeftCount) {
                                            topCount = bottomCount;
                                            top = bottom;
                                            bottomCount = topRowCount;
                                            bottom = topRow;
                                            topRowCount = upperRightCount;
                                            topRow = upperRight;
                                            upperRightCount = upperLeftCount;
                                            upperRight = UpperLeft;
                                            upperLeftCount = topRowCount;
                                            UpperLeft = topRow; }
                                        else {
                                            topCount = upperLeftCount;
                                            top = UpperLeft;
                                            upperLeftCount = bottomCount;
                                            UpperLeft = bottom;
                                            bottomCount = upperRightCount;
                                            bottom = upperRight;
                                            upperRightCount = topRowCount ;
                                            upperRight = topRow; }
                                        }
                            }

                        List<List<int>> together  = new List<List<int>>(bottomCount)  ; 
                        if (bottomCount == topCount)
                        {
                            // When both sides have only their two corners, a single strip joins
                            // top and the reversed bottom.
                            if (upperRightCount == 2  && upperLeftCount == 2) 
                            {
                                bottom = new List<int>(bottom) ;
                                bottom.Reverse();
                                AddMesh(top, bottom);
                            } 
                            else 
                            {
                            // UpperLeft runs from bottom's last point to top's first point, the
                            // same direction as the seams. That makes it the first strip.
                            together.Add(UpperLeft) ;
                            // When the top and bottom counts are equal, seams join
                            // bottom[bottomCount-1-i] to top[i], since the bottom row runs the opposite
                            // way.
                            for (int i = 1; i < topCount - 1; i++)
                                {
                                    together.Add(DivideEdgeVertices(bottom[bottomCount - 1 - i], top[i]));
                                
                                    }
                                // Reversed, upperRight runs from bottom[0] to top's last point,
                                // which makes it the final strip.
                                upperRight = new List<int>(upperRight) ;
                                upperRight.Reverse();
                                together.Add(upperRight);
                                for (int i = 0; i < topCount - 1; i++) AddMesh(together[i], together[i + 1]); 
                                }
                        

                        }
                        else if (upperRightCount == 2  && upperLeftCount == 2) 
                            {
                                bottom = new List<int>(bottom) ;
                                bottom.Reverse();
                                AddMesh(top, bottom);
                            } 
                        else {
                            // Splits the surplus of top over bottom between the two ends. With
                            // topCount 9 and bottomCount 4, tilesLeft is 2. The seams run from
                            // bottom[2], bottom[1] and bottom[0] to top[3], top[4] and top[5], and
                            // top[5..8] are left over for the right triangle.
                            int tilesLeft = (topCount - bottomCount) / 2 ;
                            List<int> arrayListLeft = new List<int> ();
                            for (int i = tilesLeft; i >= 0 ; i-- ) arrayListLeft.Add(top[i]);
                            // The first seam runs from the corner shared by UpperLeft and bottom
                            // to top[tilesLeft]. Top's first tilesLeft+1 points, taken in reverse,
                            // form the left triangle with UpperLeft.
                            List<int> seam = DivideEdgeVertices(UpperLeft[0], top[tilesLeft]);
                            if ( tilesLeft > 0)  StitchTriangleBoundaries(seam, UpperLeft, arrayListLeft);
                            together.Add(seam);
                            // Bottom is read from its end, because it runs opposite to top.
                            for (int i = 1; i < bottomCount; i++) together.Add(DivideEdgeVertices(bottom[bottomCount - i - 1], top[tilesLeft+i]));
                            int stripCount = together.Count - 1;
                            for (int i = 0; i < stripCount; i++) AddMesh(together[i], together[i + 1]);
                            List<int> right = new List<int>() ; 
                            // Top's points from the last seam's end onward, plus the reversed
                            // upperRight, bound the right triangle. The triangle is stitched only
                            // when top has points beyond that seam.
                            for (int i = tilesLeft+bottomCount - 1; i < topCount ; i++) right.Add(top[i]);
                            upperRight.Reverse() ; 
                            if (topCount - tilesLeft - bottomCount > 0)  StitchTriangleBoundaries(together[bottomCount-1], upperRight, right);
                        }

            }
                 
        /// <summary>
        /// Joins two index rows that run the same direction into one strip. Position j of one row
        /// pairs with position j of the other.
        /// </summary>
        private void       AddMesh(List<int> bottom, List<int> top)
            {   int count0 = bottom.Count ;
                int count1 = top.Count ;
                int minCount = System.Math.Min(count0, count1);
                int j ;
                // Each quad goes bottom[j], bottom[j−1], top[j−1], top[j], so face winding follows
                // the direction of the rows. A one-point bottom row, such as the corner strip in
                // StitchTriangleBoundaries, makes no quads and becomes a pure triangle fan.
                for (j = 1; j < minCount; j++)  OutputMesh.Faces.AddFace(bottom[j], bottom[j - 1], top[j - 1], top[j]);
                // When one row is longer, its leftover points fan out as triangles to the last
                // point of the shorter row. An empty row gives minCount of 0 and no faces.
                if (count0 > minCount) {
                    for (; j < count0; j++) 
                    {  OutputMesh.Faces.AddFace(bottom[j], bottom[j - 1], top[minCount - 1]); }
                }
                else if (count1 > minCount) {
                    for (; j < count1; j++) 
                    {  OutputMesh.Faces.AddFace(bottom[minCount - 1], top[j - 1], top[j]); }
                }
            }
       
    }
